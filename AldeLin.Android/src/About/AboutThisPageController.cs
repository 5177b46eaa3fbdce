/*
 * Fills an about view for a page with its object ID, name, web-service URL and the logged-in user.
 * The constructor resolves the URL into `_WebserviceURL` before the view can call back, so the
 * click handler opens that same URL.
 */
using AldeLin.Login;
using AldeLin.Model.Configuration;
using AldeLin.Settings;
using AldeLin.Utils;
using AldeLin.ViewModelController;

namespace AldeLin.About
{
	public class AboutThisPageController : ControllerBase
	{
		private IAboutThisPageView _View;
		/// <summary>
		/// Written once by GetPageUrl during construction and read only by OnWebServiceURLClicked.
		/// </summary>
		private string _WebserviceURL;

		public AboutThisPageController(IAboutThisPageView view, Page page)
			: base(view)
		{
			_View = view;

			LoginConfiguration lc = SessionManager.Instance.LoginConfiguration;

			string username;
			// When `IsO365Auth` is set, the user shown is `O365UserID`; otherwise it is the plain
			// `Username`.
			if (lc.IsO365Auth)
				username = lc.O365UserID;
			else
				username = lc.Username;

			// The last argument is true only for non-O365 logins.
			_View.Init(page.ObjectID, page.Name, GetPageUrl(page), username, lc.Domain, OnWebServiceURLClicked, !lc.IsO365Auth);
		}

		private string GetPageUrl(Page page) 
		{
			_WebserviceURL = SessionManager.Instance.ServerCaller.GetWebServiceURL(page);
			return _WebserviceURL;
		}


		private void OnWebServiceURLClicked()
		{
			MNPlatform.Inst.ExtraActionHelper.ShowWebSite(_WebserviceURL);
		}
	}
}

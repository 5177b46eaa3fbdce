/*
 * Fills the about-this-page view with the page's object ID, name and web service URL, plus the
 * user name and domain from the current session's login configuration. The URL is also stored, so
 * the link callback opens the same address the view shows. SessionManager.Instance is dereferenced
 * without a null check.
 */
using AldeLin.Login;
using AldeLin.Model.Configuration;
using AldeLin.Utils;
using AldeLin.ViewModelController;

namespace AldeLin.About
{
    public class AboutThisPageController : ControllerBase
    {
        IAboutThisPageView _View;
        private string _WebserviceURL;

        public AboutThisPageController(IAboutThisPageView view, Page page)
            : base(view)
        {
            _View = view;
            LoginConfiguration loginConfiguration = SessionManager.Instance.LoginConfiguration;
            string username;
            // With O365 authentication the O365 user ID is shown instead of Username, and the last
            // Init argument becomes false.
            if (loginConfiguration.IsO365Auth) username = loginConfiguration.O365UserID;
            else username = loginConfiguration.Username;
            _View.Init(page.ObjectID, page.Name, GetPageUrl(page), username, loginConfiguration.Domain, OnWebServiceURLClicked, !loginConfiguration.IsO365Auth);
        }

        /// <summary>
        /// Besides returning the URL, this stores it in _WebserviceURL, which
        /// OnWebServiceURLClicked later reads. The constructor calls it before the view can raise
        /// that callback.
        /// </summary>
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

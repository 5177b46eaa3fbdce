/*
 * Holds the values an about page shows and routes its open-URL command to a callback given to
 * Init; Destroy raises OnDestroy once, then clears that event and the callback.
 */
using System;
using GalaSoft.MvvmLight;
using AldeLin.Common.ViewModelController;
using GalaSoft.MvvmLight.Command;

namespace AldeLin.About
{
    public class AboutThisPageViewModel : MNViewModelBase, IAboutThisPageView
    {


		#region members

		public Action _OnWebServiceURLClicked = null;

		public string PageID { get; set; }
		public string ServiceName { get; set; }
		public string WebServiceURL { get; set; }
        public string UserName { get; set; }
        public string Domain { get; set; }
        public RelayCommand OpenWebServiceURLCommand { get; set; }

		#endregion

		#region constructors

		public AboutThisPageViewModel() : base()
        {
            // The command exists before Init runs, so executing it earlier does nothing until a
            // callback is supplied.
            OpenWebServiceURLCommand = new RelayCommand(OnOpenWebServiceURLCommand);
		}

		#endregion

		#region public methods
		public void Init(int objectId, string serviceName, string webServiceUrl, string userName, string domain, Action onWebServiceURLClicked, bool isDomainVisible)
		{
			// The numeric id is kept as text, so 42 becomes "42".
			this.PageID = Convert.ToString(objectId);
			this.ServiceName = serviceName;
            this.WebServiceURL = webServiceUrl;
            this.UserName = userName;
            this.Domain = domain;
			this._OnWebServiceURLClicked = onWebServiceURLClicked;
            this.DomainIsVisible = isDomainVisible;
		}


        public void OnOpenWebServiceURLCommand()
        {
            if(this._OnWebServiceURLClicked!=null)
                this._OnWebServiceURLClicked();
        }




		#endregion public methods
		public override void Destroy()
		{
			base.Destroy();

			// Handlers run once and the event is then emptied, so a second Destroy call notifies
			// nobody.
			if (OnDestroy != null)
				OnDestroy();
			OnDestroy = null;

			// With the callback dropped, later command executions do nothing.
			this._OnWebServiceURLClicked = null;
        }







		#region Properties

		public event Action OnDestroy;



		public bool DomainIsVisible { get; set; }

		#endregion
	}
}

/*
 * Holds the license text the view shows. Destroy runs the base teardown, then fires OnDestroy so
 * the subscribed view can clear itself.
 */
using System;
using AldeLin.Common.ViewModelController;

namespace AldeLin.About
{
    public class OpenSourceLicenseViewModel : MNViewModelBase, IOpenSourceLicenseView
    {
        #region Properties

        public string Licences { get; private set; }

        #endregion

        #region Events

        public event Action OnDestroy;

        #endregion

        #region Construction

        public OpenSourceLicenseViewModel()
        {
            Licences = string.Empty;
        }

        #endregion

        #region Methods

        public void Init(string licences)
        {
            Licences = licences;
            // Licences has a private setter, so this notification is what tells bindings the text
            // changed.
            RaisePropertyChanged(() => Licences);
        }

        public override void Destroy()
        {
            base.Destroy();
            OnDestroy?.Invoke();
            // Clearing the event drops every handler, so a repeated Destroy call notifies nobody.
            OnDestroy = null;
        }

        #endregion
    }
}

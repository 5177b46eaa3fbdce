/*
 * Holds what the about dialog shows and turns the controller's callbacks into bindable commands.
 * Init must run before the view reads anything: it copies the texts and the web and email flag,
 * wraps each callback in a command and then refreshes every binding at once. Destroy tells the
 * OnDestroy subscribers once and drops the commands.
 */
using System;
using AldeLin.ViewModelController;
using GalaSoft.MvvmLight.Command;

namespace AldeLin.About
{
    /// <summary>
    /// The about dialog: versions, device id and the buttons of the about controller.
    /// </summary>
    public class AboutViewModel : ProgressViewModelBase, IAboutView
    {
        public event Action OnDestroy;

        public string Version { get; private set; }
        public string DeviceId { get; private set; }
        public string SchemaVersion { get; private set; }
        public bool DisplayWebAndEmail { get; private set; }

        public RelayCommand WebButtonCommand { get; private set; }
        public RelayCommand EmailButtonCommand { get; private set; }
        public RelayCommand OpenSourceLicenceCommand { get; private set; }
        public RelayCommand LicenseServerCheckCommand { get; private set; }

        public void Init(string appVersion, string deviceID, string schemaVersion, Action webClicked, Action emailClicked, Action openSourceLicenceClicked, Action privacyButtonCLickedAction, bool displayWebAndEmail, Action licenseServerCheckAction)
        {
            Version = appVersion;
            DeviceId = deviceID;
            SchemaVersion = schemaVersion;
            DisplayWebAndEmail = displayWebAndEmail;
            // A null callback gives a command that does nothing. The true keeps the lambda alive,
            // since MvvmLight otherwise holds it by a weak reference and these closures have no
            // other owner.
            WebButtonCommand = new RelayCommand(() => webClicked?.Invoke(), true);
            EmailButtonCommand = new RelayCommand(() => emailClicked?.Invoke(), true);
            OpenSourceLicenceCommand = new RelayCommand(() => openSourceLicenceClicked?.Invoke(), true);
            LicenseServerCheckCommand = new RelayCommand(() => licenseServerCheckAction?.Invoke(), true);
            // An empty name raises one change that covers every property.
            RaisePropertyChanged(string.Empty);
        }

        public override void Destroy()
        {
            base.Destroy();
            OnDestroy?.Invoke();
            OnDestroy = null;
            WebButtonCommand = null;
            EmailButtonCommand = null;
            OpenSourceLicenceCommand = null;
            LicenseServerCheckCommand = null;
        }
    }
}

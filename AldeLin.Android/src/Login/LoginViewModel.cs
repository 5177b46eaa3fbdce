/*
 * Exposes commands and visibility flags for binding and forwards user actions to delegates
 * supplied by the hosting screen. Init stores those delegates and builds the title bar view model.
 * SetLoginConfig stores the labels and the configuration, whose setter raises change notifications
 * for the dependent properties before LoginConfigChanged fires. The login and configuration
 * commands are disabled while the progress indicator is visible, and Destroy clears the delegate
 * fields after the base cleanup.
 */
namespace AldeLin.Login
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using GalaSoft.MvvmLight.Command;
    using AldeLin.Utils;
    using AldeLin.ViewModelController;

    public class LoginViewModel : ProgressViewModelBase, ILoginView
    {
        public RelayCommand LoginButtonCommand { get; set; }
        public RelayCommand AboutButtonCommand { get; set; }
        public RelayCommand ShowLoginConfigsButtonCommand { get; set; }

        public TitlebarDescriptorViewModel TitlebarDescriptor { get; set; }

        public string UserNameOrIdLabel { get; private set; }
        public string UserNameOrId { get; private set; }

        private LoginConfiguration _LoginConfiguration;

        private Action<string, string, MNRect> _DelLogin;
        private Action<string> _HandleCalendarDel;
        private Action _DelShowLoginConfigs;
        private Action _DelShowInfo;
        private Action<string, MNRect> _DelEnterPressed;

        public Action<MemoryStream> FileAction;
        public Action LoginConfigChanged;

        public LoginViewModel()
        {
            // The login and configuration-list commands share CanExecuteLogin, so both are
            // disabled while progress is shown. The about command has no condition.
            LoginButtonCommand = new RelayCommand(OnLoginButtonCommand, CanExecuteLogin);
            AboutButtonCommand = new RelayCommand(OnAboutButtonCommand);
            ShowLoginConfigsButtonCommand = new RelayCommand(OnShowLoginConfigsButtonCommand, CanExecuteLogin);
        }

        /// <summary>
        /// Must run before the login, about or configuration commands fire, because their handlers
        /// call the stored delegates without null checks.
        /// </summary>
        public void Init(Action<string, string, MNRect> delLogin, Action delShowLoginConfigs, Action delShowInfo, Action<MemoryStream> fileAction,
            Action<string> handleCalendarDel, Action onLoaded, TitlebarDescriptor titlebar, Action<string, MNRect> onEnterPressed)
        {
            TitlebarDescriptor = new TitlebarDescriptorViewModel(titlebar);
            RaisePropertyChanged(nameof(TitlebarDescriptor));

            _DelLogin = delLogin;
            _DelShowInfo = delShowInfo;
            _DelShowLoginConfigs = delShowLoginConfigs;
            FileAction = fileAction;
            _HandleCalendarDel = handleCalendarDel;
            SetOnLoadedDelegate(onLoaded);
            _DelEnterPressed = onEnterPressed;
        }

        public bool IsMainMenuVisible { get { return true; } }

        public bool IsCloseButtonVisible { get { return false; } }

        /// <summary>
        /// The label and value are stored before the configuration so that the notifications raised
        /// by its setter carry the new text. Passing an equal configuration again raises no
        /// notifications, but LoginConfigChanged still fires.
        /// </summary>
        public void SetLoginConfig(LoginConfiguration loginConfiguration, string userLabelTitle, string userValue)
        {
            UserNameOrIdLabel = userLabelTitle;
            UserNameOrId = userValue;
            this.LoginConfiguration = loginConfiguration;
            if (LoginConfigChanged != null)
                LoginConfigChanged();
        }

        public LoginConfiguration LoginConfiguration
        {
            get
            {
                return _LoginConfiguration;
            }
            set
            {
                // When the value is equal nothing is raised. On a change, the visibility and
                // user-name properties are raised too, because they are read from the
                // configuration.
                if (_LoginConfiguration == value)
                {
                    return;
                }
                _LoginConfiguration = value;
                RaisePropertyChanged(nameof(this.LoginConfiguration));
                RaisePropertyChanged(nameof(this.IsUserNameVisible));
                RaisePropertyChanged(nameof(this.IsPasswordAndDomainVisible));
                RaisePropertyChanged(nameof(this.UserNameOrId));
                RaisePropertyChanged(nameof(this.UserNameOrIdLabel));
            }
        }

        private bool CanExecuteLogin()
        {
            return !IsProgressVisible;
        }

        public void OnLoginButtonCommand()
        {
            // Passes only the configuration's password, so LoginConfiguration must be set before
            // this command runs.
            _DelLogin(LoginConfiguration.Password, null, null);
        }

        private void OnAboutButtonCommand()
        {
            _DelShowInfo();
        }

        public void OnShowLoginConfigsButtonCommand()
        {
            _DelShowLoginConfigs();
        }

        public void OnEnterPressed()
        {
            if (_DelEnterPressed != null)
            {
                // GetLoginButtonRect returns null, so both arguments passed here are null.
                _DelEnterPressed(null, GetLoginButtonRect());
            }
        }

        public bool IsUserNameVisible
        {
            get
            {
                return LoginConfiguration == null || !LoginConfiguration.IsConnectedToDemo;
            }
        }

        public bool IsPasswordAndDomainVisible
        {
            get
            {
                // Because && binds tighter than ||, this is true when there is no configuration,
                // or when it is neither a demo connection nor O365 authentication.
                return LoginConfiguration == null || !LoginConfiguration.IsConnectedToDemo && !LoginConfiguration.IsO365Auth;
            }
        }

        public string GetPassword()
        {
            return this.LoginConfiguration.Password;
        }

        public MNRect GetLoginButtonRect()
        {
            return null;
        }

        public void HandleCalendarAction(string absoluteUri)
        {
            // Forwards the URI to the calendar delegate stored by Init.
            ActionHelper.Call(_HandleCalendarDel, absoluteUri);
        }

        public void ShowTitlebarChanges(IList<TitlebarProperty> titlebarProperties)
        {
            TitlebarDescriptor.Update(titlebarProperties);
        }

        /// <summary>
        /// Clears each delegate field after the base cleanup. The on-loaded delegate given to
        /// SetOnLoadedDelegate is not touched here.
        /// </summary>
        public override void Destroy()
        {
            base.Destroy();

            _DelShowInfo = null;
            _DelLogin = null;
            FileAction = null;
            _DelShowLoginConfigs = null;
            _HandleCalendarDel = null;
            _DelEnterPressed = null;
            LoginConfigChanged = null;
        }
    }
}

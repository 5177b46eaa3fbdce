/*
 * View model for a login configuration screen that holds a LoginConfiguration and an action button
 * label, raising property-change notifications when SetConfiguration updates them, and exposes
 * help and actions commands. Both commands call the delegates stored by Init, so Init has to run
 * before either command executes. Destroy runs the base cleanup, notifies OnDestroy subscribers,
 * then drops the commands and delegates.
 */
using System;
using AldeLin.ViewModelController;
using GalaSoft.MvvmLight.Command;
using AldeLin.Utils;

namespace AldeLin.Login
{
    public class LoginConfigurationViewModel : ProgressViewModelBase, ILoginConfigurationView
    {
        public LoginConfiguration LoginConfiguration { get; set; }
        public RelayCommand HelpButtonCommand { get; set; }
        /// <summary>
        /// On phones this is the full platform screen width; on other devices it is fixed at 450.
        /// </summary>
        public double MaxWidth
        {
            get
            {
                if (IsPhone)
                    return MNPlatform.Inst.PlatformBehavior.ScreenWidth;
                    
                return 450;
            }
        }
        private string _ActionButtonString;
        private Action<MNRect> _ActionsClickedDel;
        private Action _HelpClickedDel;
        public event Action OnDestroy;

        public string ActionButtonString
        {
            get
            {
                return _ActionButtonString;
            }
            set
            {
                // Assigning the same string again raises no notification.
                if (value != _ActionButtonString)
                {
                    _ActionButtonString = value;
                    RaisePropertyChanged("ActionButtonString");
                }
            }
        }

        /// <summary>
        /// Hard-coded to false, so connection reuse is never shown.
        /// </summary>
        public bool IsConnectionReuseVisible
        {
            get
            {
                return false;
            }
        }

        public LoginConfigurationViewModel()
        {
            // The false is MvvmLight's keepTargetAlive (the command holds its handler weakly); the
            // help button is always enabled.
            HelpButtonCommand = new RelayCommand(OnHelpButtonCommand, false);
            // The MNRect command parameter is passed unchanged to the actions delegate.
            ActionsButtonCommand = new RelayCommand<MNRect>(OnActionsButtonCommand);
        }


        public void Init(Action<MNRect> actionsClickedDel, Action helpClickDel)
        {
            _ActionsClickedDel = actionsClickedDel;
            _HelpClickedDel = helpClickDel;
        }

        /// <summary>
        /// The auto-property raises nothing by itself, so this method raises the LoginConfiguration
        /// change explicitly after setting the label.
        /// </summary>
        public void SetConfiguration(LoginConfiguration config, string actionButtonString)
        {
            this.LoginConfiguration = config;
            ActionButtonString = actionButtonString;
            RaisePropertyChanged("LoginConfiguration");
        }

        public LoginConfiguration GetConfiguration()
        {
            return this.LoginConfiguration;
        }

        public RelayCommand<MNRect> ActionsButtonCommand { get; set; }
        public void OnActionsButtonCommand(MNRect rect)
        {
            _ActionsClickedDel(rect);
        }

        void OnHelpButtonCommand()
        {
            _HelpClickedDel();
        }

        public override void Destroy()
        {
            base.Destroy();
            // Subscribers run after the base cleanup. Clearing the event afterwards means a second
            // Destroy invokes none of them.
            OnDestroy?.Invoke();
            OnDestroy = null;
            ActionsButtonCommand = null;
            HelpButtonCommand = null;
            _ActionsClickedDel = null;
            _HelpClickedDel = null;
        }
    }
}

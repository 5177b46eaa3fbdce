/*
 * Lock-screen view model that exposes bindable state for a PIN, password or O365 unlock prompt and
 * forwards every user action to callbacks handed in by Init. Each property setter raises a change
 * notification under its own name, so a bound view refreshes right away. UpdateLabels works out
 * which controls are shown and what the switch button says for the current AuthType, and it runs
 * both from Init and from SetAuthenticationType. Destroy notifies OnDestroy subscribers and then
 * drops every stored callback and command.
 */
using System;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using AldeLin.Resources.Strings;
using AldeLin.Utils;
using AldeLin.ViewModelController;
using Xamarin.Forms;

namespace AldeLin.Lock
{
    public class LockViewModel : ProgressViewModelBase, ILockView
    {
        /// <summary>
        /// Callbacks set by Init and run by the command handlers below; each stays null until Init
        /// stores it and is cleared again by Destroy.
        /// </summary>
        private Action _CloseOrLogoutClicked;

        private Action<string> _PinChanged;

        private Action _SwitchModeClicked;

        private Action _UnlockButtonClicked;
        /// <summary>
        /// Public so the view can attach its own focus routine; UpdateLabels calls it whenever a
        /// typed entry should take focus.
        /// </summary>
        public Action SetFocus;
        private Action _DelEnterPressed;

        private string _Password;

        private bool _SwitchButtonVisible;

        private bool _PasswordVisible;

        private bool _PinLeftLabelVisible;

        private string _PinLeftLabel;

        private string _AuthLabel;

        private string _SwitchButtonLabel;

        private MNInputScope _InputScope;

        public string LogoPath { get; set; }

        public string PageImagePath { get; set; }

        public string Password
        {
            get
            {
                return this._Password;
            }
            set
            {
                this._Password = value;
                RaisePropertyChanged("Password");
            }
        }

        public string CancelButtonString { get; set; }

        public bool IsSwitchButtonVisible
        {
            get
            {
                return this._SwitchButtonVisible;
            }
            set
            {
                this._SwitchButtonVisible = value;
                RaisePropertyChanged("IsSwitchButtonVisible");
            }
        }

        public bool PasswordVisible
        {
            get
            {
                return this._PasswordVisible;
            }
            set
            {
                this._PasswordVisible = value;
                RaisePropertyChanged("PasswordVisible");
            }
        }

        public bool PinLeftLabelVisible
        {
            get
            {
                return this._PinLeftLabelVisible;
            }
            set
            {
                this._PinLeftLabelVisible = value;
                RaisePropertyChanged("PinLeftLabelVisible");
            }
        }

        public string PinLeftLabel
        {
            get
            {
                return this._PinLeftLabel;
            }
            set
            {
                this._PinLeftLabel = value;
                RaisePropertyChanged("PinLeftLabel");
            }
        }

        public string AuthLabel
        {
            get
            {
                return this._AuthLabel;
            }
            set
            {
                this._AuthLabel = value;
                RaisePropertyChanged("AuthLabel");
            }
        }

        public string SwitchButtonLabel
        {
            get
            {
                return this._SwitchButtonLabel;
            }
            set
            {
                this._SwitchButtonLabel = value;
                RaisePropertyChanged("SwitchButtonLabel");
            }
        }

        public MNInputScope InputScope
        {
            get
            {
                return this._InputScope;
            }
            set
            {
                this._InputScope = value;
                RaisePropertyChanged("InputScope");
            }
        }

        public RelayCommand UnlockButtonCommand { get; set; }

        public RelayCommand CloseOrLogoutButtonCommand { get; set; }

        public RelayCommand SwitchCommand { get; set; }

        public event Action OnDestroy;

        /// <summary>
        /// The false argument tells MvvmLight not to keep the command's target alive. Password
        /// starts as an empty string, so a bound entry begins blank instead of null.
        /// </summary>
        public LockViewModel()
        {
            this.SwitchCommand = new RelayCommand(new Action(this.OnSwitchModeClicked), false);
            this.UnlockButtonCommand = new RelayCommand(new Action(this.OnUnlockButtonClicked), false);
            this.CloseOrLogoutButtonCommand = new RelayCommand(new Action(this.OnCloseOrLogoutButtonClicked), false);
            this.Password = string.Empty;
        }

        /// <summary>
        /// Must run before the commands can reach any caller logic, because the handlers only
        /// forward to the callbacks stored here. LogoPath and PageImagePath both get logoPath.
        /// Labels are worked out last, so PinLeftLabelVisible, set to false just above, is
        /// recomputed for the given authType.
        /// </summary>
        public void Init(AuthType authType, Action onUnlockButtonClicked, Action onCloseOrLoguoutClicked, Action switchModeClicked, Action<string> pinChanged, string logoPath, bool allowSwitch, string authLabel, MNInputScope inputScope, string cancelButtonString, Action onEnterPressed, Action onLoaded)
        {
            this._PinChanged = pinChanged;
            this._SwitchModeClicked = switchModeClicked;
            this._UnlockButtonClicked = onUnlockButtonClicked;
            this._CloseOrLogoutClicked = onCloseOrLoguoutClicked;
            this.LogoPath = logoPath;
            this.IsSwitchButtonVisible = allowSwitch;
            this.PinLeftLabelVisible = false;
            this.InputScope = inputScope;
            this.CancelButtonString = cancelButtonString;
            this.PageImagePath = logoPath;
            this._DelEnterPressed = onEnterPressed;
            this.SetOnLoadedDelegate(onLoaded);
            this.UpdateLabels(authType, authLabel);
        }

        public void OnPinChanged(string pin)
        {
            ActionHelper.Call(this._PinChanged, pin);
        }

        /// <summary>
        /// GetPin and GetPassword both read the one Password field, because PIN and password share
        /// a single entry.
        /// </summary>
        public string GetPin()
        {
            return this.Password;
        }

        public void OnEnterPressed()
        {
            ActionHelper.Call(this._DelEnterPressed);
        }

        public string GetPassword()
        {
            return this.Password;
        }

        private void OnSwitchModeClicked()
        {
            ActionHelper.Call(this._SwitchModeClicked);
        }

        private void OnCloseOrLogoutButtonClicked()
        {
            ActionHelper.Call(this._CloseOrLogoutClicked);
        }

        private void OnUnlockButtonClicked()
        {
            ActionHelper.Call(this._UnlockButtonClicked);
        }

        /// <summary>
        /// Switches the prompt to another mode without a new Init. The new labels and visibility
        /// come from UpdateLabels, which also clears any text already typed.
        /// </summary>
        public void SetAuthenticationType(AuthType authType, bool allowSwitch, string authLabel, MNInputScope inputScope)
        {
            this.IsSwitchButtonVisible = allowSwitch;
            this.InputScope = inputScope;
            RaisePropertyChanged("IsSwitchButtonVisible");
            this.UpdateLabels(authType, authLabel);
        }

        /// <summary>
        /// Every mode clears Password and first shows the entry. For PIN, the switch button offers
        /// the password, the remaining-tries label shows only if PinLeftLabel already has text,
        /// focus is requested, and the early return skips the last assignment. Other modes hide
        /// that label. O365 also hides the entry and asks for no focus, while any other type
        /// requests focus. Both then offer a switch back to PIN. For example, authType PIN with
        /// PinLeftLabel "2" leaves PinLeftLabelVisible true.
        /// </summary>
        private void UpdateLabels(AuthType authType, string authLabel)
        {
            this.AuthLabel = authLabel;
            this.PasswordVisible = true;
            this.Password = string.Empty;
            string switchButtonLabel;
            if (authType == AuthType.PIN)
            {
                this.SwitchButtonLabel = Strings.PIN_USE_PASSWORD;
                this.PinLeftLabelVisible = !string.IsNullOrEmpty(this.PinLeftLabel);
                ActionHelper.Call(this.SetFocus);
                return;
            }
            else
            {
                this.PinLeftLabelVisible = false;
                if (authType == AuthType.O365)
                {
                    this.PasswordVisible = false;
                }
                else
                {
                    ActionHelper.Call(this.SetFocus);
                }
                switchButtonLabel = Strings.PIN_USE_PIN;
            }
            this.SwitchButtonLabel = switchButtonLabel;
        }

        /// <summary>
        /// Clears the typed value and shows pinLeft in the remaining label no matter which mode is
        /// active. The final notification repeats the one the PinLeftLabel setter already raised.
        /// </summary>
        public void SetPinLabel(string pinLeft)
        {
            this.Password = string.Empty;
            this.PinLeftLabel = pinLeft;
            this.PinLeftLabelVisible = true;
            base.RaisePropertyChanged("PinLeftLabel");
        }

        /// <summary>
        /// Base cleanup runs first, then OnDestroy subscribers are called once. After that, the
        /// callbacks, commands and events are set to null, so the view model keeps no references to
        /// the caller or the view. A bound view must not run the commands after this point, because
        /// they are null. A second Destroy finds no subscribers to call.
        /// </summary>
        public override void Destroy()
        {
            base.Destroy();
            Action onDestroy = this.OnDestroy;
            if (onDestroy != null)
            {
                onDestroy();
            }
            this._PinChanged = null;
            this._SwitchModeClicked = null;
            this.SwitchCommand = null;
            this._UnlockButtonClicked = null;
            this._CloseOrLogoutClicked = null;
            this.CloseOrLogoutButtonCommand = null;
            this.UnlockButtonCommand = null;
            this.SetFocus = null;
            this.OnDestroy = null;
            this._DelEnterPressed = null;
        }
    }
}

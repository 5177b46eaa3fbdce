/*
 * Shows a one-field lock screen: a label naming the credential, a masked text box and a label for
 * what the last try left. Every change of the text goes to the pin-changed callback and Enter to
 * the enter callback, both stored by Init. SetAuthenticationType relabels and clears the box, and
 * SetPinLabel shows the remaining-tries text.
 */
using System;
using System.Windows.Forms;
using AldeLin.Utils;
using AldeLin.Utils.BackgroundWorkHelper;
using AldeLin.ViewModelController;
using Resco.UIElements;
using Resco.UIElements.Controls;

namespace AldeLin.Lock
{
    /// <summary>
    /// The lock screen: the PIN or the password of the login configuration, and what the last try left (the PIN's
    /// tries). The dialog's menu unlocks, logs out or closes; Enter unlocks.
    /// </summary>
    public class LockForm : UserControlWithProgressBase, ILockView
    {
        private readonly UIElementPanelControl _Panel = new UIElementPanelControl();
        private readonly UILabel _AuthLabel = new UILabel();
        private readonly UITextBox _Password = new UITextBox();
        private readonly UILabel _PinLabel = new UILabel();
        private Action<string> _PinChanged;
        private Action _EnterPressed;

        public LockForm()
        {
            _AuthLabel.AutoSize = false;
            _AuthLabel.Name = "_AuthLabel";
            _AuthLabel.Layout = new ElementLayout(0, 0, 5, 5, 0, 0, 228, 24);
            _Password.Name = "_Password";
            _Password.Layout = new ElementLayout(0, 0, 5, 33, 0, 0, 228, 26);
            _Password.PasswordChar = '*';
            // Fires on every change, so the callback sees the text after each keystroke.
            _Password.TextChanged += (s, e) => ActionHelper.Call(_PinChanged, _Password.Text);
            _Password.KeyDown += (s, e) =>
            {
                // Only Enter is acted on; other keys just type.
                if (e.KeyCode == Keys.Enter)
                    ActionHelper.Call(_EnterPressed);
            };
            _PinLabel.AutoSize = false;
            _PinLabel.Name = "_PinLabel";
            _PinLabel.Layout = new ElementLayout(0, 0, 5, 63, 0, 0, 228, 24);
            _Panel.Children.Add(_AuthLabel);
            _Panel.Children.Add(_Password);
            _Panel.Children.Add(_PinLabel);
            _Panel.Dock = DockStyle.Fill;
            Controls.Add(_Panel);
            // The tops 5, 33 and 63 with heights 24, 26 and 24 stack the three elements 4 pixels
            // apart, ending at 87 inside the 92-pixel height.
            Size = new System.Drawing.Size(238, 92);
            ApplyLayout(_AuthLabel);
            ApplyLayout(_Password);
            ApplyLayout(_PinLabel);
        }

        public void Init(AuthType authType, Action onUnlockButtonClicked, Action onCloseOrLoguoutClicked, Action switchModeClicked, Action<string> pinChanged, string logoPath, bool allowSwitch, string authLabel, MNInputScope inputScope, string cancelButtonString, Action onEnterPressed, Action onLoaded)
        {
            // The callbacks are stored before SetAuthenticationType clears the box, so any
            // TextChanged the clearing raises already reaches them.
            _PinChanged = pinChanged;
            _EnterPressed = onEnterPressed;
            SetAuthenticationType(authType, allowSwitch, authLabel, inputScope);
        }

        public void SetAuthenticationType(AuthType authType, bool allowSwitch, string authLabel, MNInputScope mnInputScope)
        {
            _AuthLabel.Text = authLabel;
            // Clearing means text typed under one credential is not carried over when the mode
            // changes.
            _Password.Text = string.Empty;
        }

        public void SetPinLabel(string pinLeft)
        {
            _PinLabel.Text = pinLeft;
        }

        public string GetPassword()
        {
            return _Password.Text;
        }

        public string GetPin()
        {
            // PIN and password share the one text box, so both getters return the same text.
            return _Password.Text;
        }
    }
}

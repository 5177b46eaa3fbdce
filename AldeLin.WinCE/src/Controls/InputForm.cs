using System;
using System.Windows.Forms;

using AldeLin;

using Microsoft.WindowsCE.Forms;
using Resco.UIElements;
using Resco.UIElements.Controls;

namespace AldeLin.Controls
{
    /// <summary>
    /// UserControl for entering a single value
    /// </summary>
    public partial class InputForm : MNUserControl, IInputView
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public InputForm()
        {
            // Create the child controls first, because the resource and scale steps below act on
            // them.
            InitializeComponent();

            // Language Support.
            ResourceHandler labelHandler = new ResourceHandler(this);
            // Runs after the designer text is set, so the localized text replaces the designer
            // text.
            labelHandler.ApplyResources();

            ApplyScale();
        }

        /// <summary>
        /// Make sure we scale the controls on different CEs
        /// </summary>
        private void ApplyScale()
        {
            // The designer layouts are fixed pixel values laid out at 96 DPI, such as the text box
            // at 5,53 and 228x26.
            ApplyLayout(_Description);
            ApplyLayout(_NewValue);
            ApplyLayout(btnDeleteValue);
        }

        /// <summary>
        /// Set the initial value and the description shown to the user
        /// </summary>
        /// <param name="value">Value</param>
        /// <param name="description">Description</param>
        public void Init(string value, string description, bool isPassword, string checkboxLabel, bool checkboxEditable)
        {
            _NewValue.Text = value;
            _NewValue.PasswordChar = isPassword ? '*' : '\0';
            _Description.Text = description;
        }

        public void SetDescription(string description)
        {
            _Description.Text = description;
        }

        /// <summary>
        /// This form has no check box, so it is never checked.
        /// </summary>
        public bool IsCheckboxChecked
        {
            get { return false; }
        }

        public string Value
        {
            get
            {
                // Until Init is called this returns the designer text "newValue".
                return _NewValue.Text;
            }
        }

        /// <summary>
        /// Enable Virtual Keyboard, if setting is enabled for this device.
        /// </summary>
        private void Value_GotFocus(object sender, EventArgs e)
        {
            // Show input panel if enabled. Panel is disabled if we don't want to show it.
            inputPanel.Enabled = !SessionManager.Instance.SettingsByLogin.LoadSettingBool("DisableVirtualKeyboard", false);
        }

        /// <summary>
        /// Disable Virtual Keyboard
        /// </summary>
        private void Value_LostFocus(object sender, EventArgs e)
        {
            // Hiding the keyboard on leaving the text box keeps it from staying open over other
            // screens.
            if (inputPanel.Enabled)
            {
                inputPanel.Enabled = false;
            }
        }

        public override void Destroy()
        {
            base.Destroy();
        }

        protected override void Dispose(bool disposing)
        {
            // The components container owns the input panel, so disposing it also releases the
            // keyboard panel.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}

/*
 * Edits one field's value as text inside a panel that, for multiline fields, shrinks while the
 * soft input panel is shown. Init must run before editing, because it creates the IFieldValue that
 * validation uses and sets the text, maximum length and read-only state. Every text change is
 * validated through FieldValue.SetEditable, and the border turns red when that throws a
 * FormatException. Focus and click show the input panel unless the DisableVirtualKeyboard login
 * setting is true. Losing focus or calling Destroy hides it.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using AldeLin.Card.FieldValues;
using AldeLin.Model.Configuration;
using AldeLin.Utils;

namespace AldeLin.Card.ModifyControl
{
    public partial class TextControl : MNUserControl, ITextEditorView
    {
        /// <summary>
        /// Written only by Validate and read by ShowHideErrorBorder to choose the border color.
        /// </summary>
        private bool IsError = false;
        private IFieldValue FieldValue;

        public TextControl()
        {
            InitializeComponent();
            ApplyScale();
        }

        private void ApplyScale()
        {
            MNUserControl.ApplyLayout(_TextBox);
        }

        public void Init(string text, bool barcodingEnabled, Field field, bool isReadOnly, Func<string, bool> validate, string barcodeImagePath)
        {
            // Only fields of type Text stay multiline. Other fields become single-line, so
            // OnInputPanelChanged leaves the panel height unchanged for them.
            if (field.Type != FieldType.Text)
            {
                _TextBox.Multiline = false;
            }

            FieldValue = FieldValueFactory.Create(field);
            SetText(text);
            SetDataLength(field.DataLength);
            _TextBox.ReadOnly = isReadOnly;
            // The input panel is enabled only for editable fields, and only when the login setting
            // does not disable the virtual keyboard.
            _InputPanel.Enabled = !isReadOnly && !SessionManager.Instance.SettingsByLogin.LoadSettingBool("DisableVirtualKeyboard", false);            
            
            //fix for CE6, multiline and scroll
            _TextBox.Paint += OnPaint;
        }

        void OnPaint(object sender, Resco.UIElements.UIPaintEventArgs e, Rectangle rect)
        {
            // The handler removes itself first, so it runs once, on the first paint after Init.
            _TextBox.Paint -= OnPaint;

            //CE 6 bug correction, it needs two updates
            OnInputPanelChanged(null, null);
        }

        private void SetText(String value)
        {
            // Text is shown through InsertCR and read back through RemoveCR in the Text getter.
            // Selecting all of it means the first keystroke replaces the whole value.
            _TextBox.Text = AldeLin.Utils.StringHelper.InsertCR(value);
            _TextBox.SelectionStart = 0;
            _TextBox.SelectionLength = _TextBox.Text.Length;
        }

        public String Text
        {
            get
            {
                return AldeLin.Utils.StringHelper.RemoveCR(_TextBox.Text);
            }
            set
            {
                SetText(value);
            }
        }

        public int DataLength
        {
            get
            {
                return _TextBox.MaxLength;
            }
        }

        /// <summary>
        /// A data length of zero applies no limit and leaves the control's current MaxLength in
        /// place.
        /// </summary>
        private void SetDataLength(int dataLength)
        {
            if (dataLength != 0)
            {
                _TextBox.MaxLength = dataLength;
            }
        }

        void OnTextBoxGotFocus(object sender, EventArgs e)
        {
            // Gaining focus has the same effect as a click.
            OnValueClicked(sender, null);
        }

        void OnTextBoxLostFocus(object sender, EventArgs e)
        {
            if (_InputPanel.Enabled)
            {
                _InputPanel.Enabled = false;
            }
        }

        private void OnValueClicked(object sender, Resco.UIElements.UIMouseEventArgs e)
        {
            // The DisableVirtualKeyboard setting is read again on every click or focus.
            _InputPanel.Enabled = !SessionManager.Instance.SettingsByLogin.LoadSettingBool("DisableVirtualKeyboard", false);
        }

        private void OnValueTextChanged(object sender, EventArgs e)
        {
            Validate(_TextBox.Text); //validate before return
            ShowHideErrorBorder();
        }

        private void ShowHideErrorBorder()
        {
            _TextBox.BorderColor = this.IsError ? Color.Red : SystemColors.GrayText;
            _TextBox.FocusedBackground.BorderColor = this.IsError ? Color.Red : SystemColors.GrayText;
        }

        public void Validate(String value)
        {
            if (!this.ValidateValue(value))
            {
                this.IsError = true;
            }
            else
            {
                this.IsError = false;
            }
        }

        private bool ValidateValue(String value)
        {
            // A null value counts as valid, so IsError is cleared.
            if (value == null) //ignore change
                return true;

            try
            {
                // Only a FormatException marks the value invalid. Any other exception from
                // SetEditable reaches the caller.
                FieldValue.SetEditable(value, false);
                return true;
            }
            catch (FormatException)
            {
                return false;
            }
        }

        private void OnInputPanelChanged(object sender, EventArgs e)
        {
            if (_TextBox.Multiline)
            {
                if (_InputPanel.Enabled)
                {
                    // With the panel open, the text panel gets whatever height is left. For
                    // example, a control 372 high with an input panel 80 high gives a text panel
                    // 292 high, and the caret is scrolled back into view.
                    _Panel.Height = this.Height - _InputPanel.Bounds.Height;
                    _TextBox.ScrollToCaret();
                }
                else
                {
                    _Panel.Height = this.Height;
                }
            }
        }

        /// <summary>
        /// Free native resources
        /// </summary>
        public override void Destroy()
        {
            // After the base cleanup, the input panel is hidden so it does not stay open once the
            // control is gone.
            base.Destroy();

            if (_InputPanel.Enabled)
            {
                _InputPanel.Enabled = false;
            }
        }
    }
}

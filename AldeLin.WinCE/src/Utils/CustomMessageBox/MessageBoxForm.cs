using System;
using System.Drawing;
using System.Windows.Forms;
using AldeLin.Utils.Modal;
using Resco.UIElements;
using Resco.UIElements.Controls;

namespace AldeLin.Utils.CustomMessageBox
{
    /// <summary>
    /// Modal question box: a title, the message, an optional check box and one button per
    /// ModalDialogButton, side by side. The button at index i closes the box with the dialog
    /// result ConvertIndexToDialogResult(i); ConvertDialogResultToIndex turns it back.
    /// </summary>
    public class MessageBoxForm : Form
    {
        private const int MARGIN = 6;
        private const int BUTTON_HEIGHT = 28;

        private readonly UIElementPanelControl _Panel;
        private readonly UILabel _TitleLabel;
        private readonly UILabel _MessageLabel;
        private readonly UICheckBox _CheckBox;

        private MessageBoxForm(string message, string title, ModalDialogButton[] buttons, string checkBoxText)
        {
            Text = title;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            ControlBox = false;
            StartPosition = FormStartPosition.CenterScreen;
            ClientSize = new Size(Math.Min(Screen.PrimaryScreen.WorkingArea.Width, 240 * MNUserControl.Scale), 160 * MNUserControl.Scale);

            _Panel = new UIElementPanelControl { Dock = DockStyle.Fill, BackColor = SystemColors.Window };
            _Panel.SuspendElementLayout();
            int width = ClientSize.Width - 2 * MARGIN;

            _TitleLabel = new UILabel
            {
                Text = title ?? string.Empty,
                AutoSize = false,
                Font = new Font(Font, FontStyle.Bold),
                Layout = new ElementLayout(HAlignment.Left, VAlignment.Top, MARGIN, MARGIN, 0, 0, width, 20 * MNUserControl.Scale)
            };
            int top = MARGIN + _TitleLabel.Layout.Size.Height + MARGIN;

            _MessageLabel = new UILabel { Text = message ?? string.Empty, AutoSize = false, WordWrap = true };
            int messageHeight = UIElementHeight(_MessageLabel, width);
            _MessageLabel.Layout = new ElementLayout(HAlignment.Left, VAlignment.Top, MARGIN, top, 0, 0, width, messageHeight);
            top += messageHeight + MARGIN;
            _Panel.Children.Add(_TitleLabel);
            _Panel.Children.Add(_MessageLabel);

            if (checkBoxText != null)
            {
                _CheckBox = new UICheckBox { Text = checkBoxText, Layout = new ElementLayout(HAlignment.Left, VAlignment.Top, MARGIN, top, 0, 0, width, 24 * MNUserControl.Scale) };
                _Panel.Children.Add(_CheckBox);
                top += _CheckBox.Layout.Size.Height + MARGIN;
            }

            int count = Math.Max(buttons.Length, 1);
            int buttonWidth = (width - (count - 1) * MARGIN) / count;
            for (int i = 0; i < buttons.Length; i++)
            {
                var button = new UIButton
                {
                    Text = buttons[i].Text,
                    Tag = ConvertIndexToDialogResult(i),
                    Layout = new ElementLayout(HAlignment.Left, VAlignment.Top, MARGIN + i * (buttonWidth + MARGIN), top, 0, 0, buttonWidth, BUTTON_HEIGHT * MNUserControl.Scale)
                };
                button.Click += OnButtonClicked;
                _Panel.Children.Add(button);
            }
            top += BUTTON_HEIGHT * MNUserControl.Scale + MARGIN;

            _Panel.ResumeElementLayout(false);
            Controls.Add(_Panel);
            ClientSize = new Size(ClientSize.Width, Math.Min(top, Screen.PrimaryScreen.WorkingArea.Height));
        }

        private static int UIElementHeight(UILabel label, int width)
        {
            Size size = TextRenderer.MeasureText(label.Text, label.Font, new Size(width, int.MaxValue), TextFormatFlags.WordBreak);
            return Math.Max(size.Height, label.Font.Height) + 2;
        }

        private void OnButtonClicked(object sender, UIMouseEventArgs e)
        {
            DialogResult = (DialogResult)((UIButton)sender).Tag;
        }

        /// <summary>
        /// Shows the box modally and returns the result of the button pressed (DialogResult.None
        /// when the box is closed otherwise); checkBoxValue tells whether the check box, if any, was
        /// checked.
        /// </summary>
        public static DialogResult Show(Form owner, string message, string title, ModalDialogButton[] buttons, string checkBoxText, out bool checkBoxValue)
        {
            using (var form = new MessageBoxForm(message, title, buttons ?? new ModalDialogButton[0], checkBoxText))
            {
                DialogResult result = owner != null ? form.ShowDialog(owner) : form.ShowDialog();
                checkBoxValue = form._CheckBox != null && form._CheckBox.Checked;
                return result;
            }
        }

        /// <summary>
        /// The result that the button at the index gives: the first button OK, the second Cancel,
        /// and so on through the DialogResult values.
        /// </summary>
        private static DialogResult ConvertIndexToDialogResult(int index)
        {
            return (DialogResult)(index + 1);
        }

        /// <summary>
        /// The index of the button that gave the result; -1 when no button closed the box.
        /// </summary>
        public static int ConvertDialogResultToIndex(DialogResult result)
        {
            return (int)result - 1;
        }
    }
}

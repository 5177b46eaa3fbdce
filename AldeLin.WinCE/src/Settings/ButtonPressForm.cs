using System;
using System.Drawing;
using System.Windows.Forms;

namespace AldeLin.Settings
{
    /// <summary>
    /// Shows the name of the shortcut being set while the user presses its button; the key
    /// itself reaches the controller through the key events of the view.
    /// </summary>
    public class ButtonPressForm : MNUserControl, IButtonPressView
    {
        private Label _ShortcutName;
        private Action<int> _KeyPressed;

        public ButtonPressForm()
        {
            _ShortcutName = new Label { Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleCenter, Font = new Font("Tahoma", 10F, FontStyle.Bold) };
            Controls.Add(_ShortcutName);
        }

        public void SetKeyPressed(Action<int> keyPressed)
        {
            _KeyPressed = keyPressed;
        }

        public void Init(string shortcutName)
        {
            _ShortcutName.Text = shortcutName;
        }

        public override void Destroy()
        {
            _KeyPressed = null;
            base.Destroy();
        }
    }
}

/*
 * Waits for a key press to assign to the named shortcut, and hands the key code to the callback
 * when the key is released.
 */
using AldeLin.ViewModelController;
using System;
using AldeLin.Common.ViewModelController;

namespace AldeLin.Settings
{
    public class ButtonPressController : ControllerBase
    {
        private IButtonPressView _View;
        private Action<int> _KeySelected;

        public ButtonPressController(IButtonPressView view, string shortcutName, Action<int> keySelected)
            : base(view)
        {
            _View = view;
            _View.SetShortcutName(shortcutName);
            _KeySelected = keySelected;
        }

        /// <summary>
        /// Replaces the base handling entirely, so barcode and global shortcut keys are captured
        /// too. Every KeyUp is consumed, even when there is no callback.
        /// </summary>
        protected override bool OnKeyEventOccured(MNKeyEventData keyEventData)
        {
            if (keyEventData.EventType == MNKeyEventType.KeyUp)
            {
                if (_KeySelected != null)
                {
                    _KeySelected(keyEventData.KeyCode);
                }
                return true;
            }
            else
            {
                return false;
            }
        }

        public override void Destroy()
        {
            base.Destroy();
            // After this, later key events reach no callback.
            _KeySelected = null;
        }
    }
}

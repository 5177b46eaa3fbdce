/*
 * Shows the shortcut name in a view, waits for a key, and hands that key's code to the keySelected
 * callback.
 */
using AldeLin.Common.ViewModelController;
using AldeLin.ViewModelController;

namespace AldeLin.Settings
{
    public class ButtonPressController : ControllerBase
    {
        private IButtonPressView _View;
        private System.Action<int> _KeySelected;

        public ButtonPressController(IButtonPressView view, string shortcutName, System.Action<int> keySelected):
            base(view)
        {
            _View = view;
            _View.Init(shortcutName);
            _KeySelected = keySelected;
        }

        protected override bool OnKeyEventOccured(MNKeyEventData keyEventData)
        {
            // Only key-up events are reported and consumed; any other event returns false and is
            // passed on.
            if (keyEventData.EventType == MNKeyEventType.KeyUp)
            {
                if (_KeySelected != null)
                {
                    _KeySelected(keyEventData.KeyCode);
                }
                return true;
            }
            return false;
        }

        public override void Destroy()
        {
            base.Destroy();
            // Clearing the callback after destroy stops a late key event from reporting a key.
            _KeySelected = null;
        }
    }
}

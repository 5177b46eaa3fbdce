using System;
using AldeLin.Common.ViewModelController;

namespace AldeLin.Settings
{
    /// <summary>
    /// Waits for one key press to assign to a shortcut; the key itself reaches the controller
    /// through the view's key event handler.
    /// </summary>
    public class ButtonPressViewModel : MNViewModelBase, IButtonPressView
    {
        private Action<int> _KeyPressed;

        public event Action OnDestroy;

        public string ShortcutName { get; private set; }

        public void Init(string shortcutName)
        {
            ShortcutName = shortcutName;
            RaisePropertyChanged(nameof(ShortcutName));
        }

        public void SetKeyPressed(Action<int> keyPressed)
        {
            _KeyPressed = keyPressed;
        }

        public override void Destroy()
        {
            base.Destroy();
            OnDestroy?.Invoke();
            OnDestroy = null;
            _KeyPressed = null;
        }
    }
}

using AldeLin.Shortcut;
using AldeLin.ViewModelController;

namespace AldeLin.Card.ModifyControl
{
    /// <summary>
    /// Drives a checkbox editor view. The view is initialized with its checked state and label, and
    /// certain global shortcut keys toggle the check.
    /// </summary>
    public class BooleanEditorController : EditorControllerBase
    {
        private IBooleanEditorView _View;

        public BooleanEditorController(IBooleanEditorView view, bool isChecked, string text)
            : base(view)
        {
            this._View = view;
            this._View.Init(isChecked, text);
        }

        public override bool OnKeyUp(int key)
        {
            // The result is null when the key is not mapped to a global shortcut, and that case
            // falls through to the base handler.
            var globalShortcut = SessionManager.Instance.ShortcutSettingsManager.GetGlobal(key);
            if (globalShortcut != null)
            {
                // Up, Down and both extra-action shortcuts all toggle the checkbox; returning true
                // marks the key as handled so the base handler does not also see it.
                if (globalShortcut == GlobalShortcut.Up ||
                    globalShortcut == GlobalShortcut.Down ||
                    globalShortcut == GlobalShortcut.FirstExtraAction ||
                    globalShortcut == GlobalShortcut.SecondExtraAction
                )
                {
                    _View.IsChecked = !_View.IsChecked;
                    return true;
                }
            }
            return base.OnKeyUp(key);
        }
    }
}

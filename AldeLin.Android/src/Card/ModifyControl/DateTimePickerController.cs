/*
 * Binds a date, time or date-time editor view to two callbacks, one that sets the current value
 * and one that clears it. Each public constructor hands the initial values and callbacks to its
 * own view type. The controller keeps the callbacks so that OnKeyUp can fire them from global
 * shortcut keys until Destroy drops them.
 */
using System;
using AldeLin.Data;
using AldeLin.Card.FieldValues;
using AldeLin.Forms;
using AldeLin.Model.Configuration;
using AldeLin.Model;
using AldeLin.Shortcut;
using AldeLin.Card.Widget;

namespace AldeLin.Card.ModifyControl
{
    public class DateTimePickerController : ViewModelController.ControllerBase
    {
        private Action _Current;
        private Action _Clear;

        /// <summary>
        /// Shared by the public constructors; clear may be null, which OnKeyUp checks, while
        /// current is invoked without a check.
        /// </summary>
        private DateTimePickerController(IViewBase view, Action current, Action clear)
            : base(view)
        {
            _Current = current;
            _Clear = clear;
        }

        public DateTimePickerController(IDateEditorView view, DateTime? date, Action current, Action clear)
            : this(view, current, clear)
        {
            view.InitWithDate(date, current, clear);
        }

        public DateTimePickerController(ITimeEditorView view, DateTime? time, Action current, Action clear)
            : this(view, current, clear)
        {
            view.InitWithTime(time, current, clear);
        }

        public DateTimePickerController(IDateTimeEditorView view, DateTime? date, DateTime? time, Action current, Action clear)
            : this(view, current, clear)
        {
            view.Init(date, time, current, clear);
        }

        public override bool OnKeyUp(int key)
        {
            // When both shortcut settings are off, the key is reported as unhandled without
            // consulting the base controller.
            if (!SessionManager.Instance.ShortcutSettingsManager.ShortcutEnabled &&
                !SessionManager.Instance.ShortcutSettingsManager.CloseWindowOnEnterEscEnabled)
            {
                return false;
            }

            var shortcut = SessionManager.Instance.ShortcutSettingsManager.GetGlobal(key);

            if (shortcut.HasValue)
            {
                if (shortcut.Value == Shortcut.GlobalShortcut.Current)
                {
                    _Current();
                    return true;
                }
                if (shortcut.Value == Shortcut.GlobalShortcut.Clear && _Clear != null)
                {
                    _Clear();
                    return true;
                }
            }

            // Keys with no global shortcut, or the Clear shortcut when no clear callback exists,
            // fall through to the base handling.
            return base.OnKeyUp(key);
        }

        public override void Destroy()
        {
            // Drops the callback references before the base teardown.
            _Current = null;
            _Clear = null;

            base.Destroy();
        }
    }
}

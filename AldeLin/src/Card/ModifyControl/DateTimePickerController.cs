/*
 * Controls date, time or date-and-time picker views. A private constructor stores the "current"
 * and "clear" callbacks, and each public overload, chosen by the view interface type, hands the
 * initial values and callbacks to that view. Shortcut keys can then run the callbacks, and Destroy
 * drops them.
 */
using System;
using AldeLin.Model.Configuration;
using AldeLin.Shortcut;
using AldeLin.Utils;
using AldeLin.ViewModelController;

namespace AldeLin.Card.ModifyControl
{
    public class DateTimeEventArgs : EventArgs
    {
        public DateTime DateOrTime { get; set; }
    }

    public class DateTimePickerController : EditorControllerBase
    {
        private Action _Current, _Clear;

        /// <summary>
        /// Shared by the public overloads, which cast to IViewBase to reach it and then call the
        /// init method specific to their view.
        /// </summary>
        private DateTimePickerController(IViewBase view, Action current, Action clear) : base(view)
        {
            _Current = current;
            _Clear = clear;
        }

        public DateTimePickerController(IDateEditorView view, DateTime? date, Action current, Action clear) : this((IViewBase)view, current, clear)
        {
            view.InitWithDate(date, current, clear);
        }

        public DateTimePickerController(ITimeEditorView view, DateTime? time, Action current, Action clear) : this((IViewBase)view, current, clear)
        {
            view.InitWithTime(time, current, clear);
        }

        public DateTimePickerController(IDateTimeEditorView view, DateTime? date, DateTime? time, Action current, Action clear) : this((IViewBase)view, current, clear)
        {
            view.Init(date, time, current, clear);
        }

        /// <summary>
        /// Shortcuts are ignored entirely when disabled. Current always runs _Current, which must
        /// be non-null. Clear runs only if a callback was supplied; otherwise the key falls through
        /// to the base handler.
        /// </summary>
        public override bool OnKeyUp(int key)
        {
            if (SessionManager.Instance.ShortcutSettingsManager.ShortcutEnabled)
            {
                var shortcut = SessionManager.Instance.ShortcutSettingsManager.GetGlobal(key);
                if (shortcut.HasValue)
                {
                    if (shortcut.Value == GlobalShortcut.Current)
                    {
                        _Current();
                        return true;
                    }
                    if (shortcut.Value == GlobalShortcut.Clear)
                    {
                        if (_Clear != null)
                        {
                            _Clear();
                            return true;
                        }
                    }
                }
            }
            return base.OnKeyUp(key);
        }

        /// <summary>
        /// Releases the callbacks, and whatever they capture, before the base teardown.
        /// </summary>
        public override void Destroy()
        {
            _Current = null;
            _Clear = null;
            base.Destroy();
        }
    }
}

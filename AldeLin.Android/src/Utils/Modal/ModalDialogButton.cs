/*
 * Abstract base for a modal dialog button: it pairs a ModalDialogButtonType with an optional
 * Action and an optional NoCloseAction, both taking an MNRect. The constructors chain, so each one
 * sets the type and then adds one more callback. Text maps the known types to localized strings
 * and falls back to the protected _Text for any other type. _Text is not assigned here, so it
 * stays null unless a derived class sets it. Destroy clears only the callbacks.
 */
using System;
using AldeLin.Resources.Strings;
using AldeLin.ViewModelController;

namespace AldeLin.Utils.Modal
{
    public abstract class ModalDialogButton
    {
        public ModalDialogButtonType Type { get; private set; }
        public Action<MNRect> Action { get; private set; }
        public Func<MNRect, bool> NoCloseAction { get; private set; }
        protected string _Text;

        /// <summary>
        /// Both callbacks stay null when only the type is given.
        /// </summary>
        public ModalDialogButton(ModalDialogButtonType type)
        {
            Type = type;
        }

        public ModalDialogButton(ModalDialogButtonType type, Action<MNRect> action) : this(type)
        {
            Action = action;
        }

        /// <summary>
        /// NoCloseAction is set only by this overload.
        /// </summary>
        public ModalDialogButton(ModalDialogButtonType type, Action<MNRect> action, Func<MNRect, bool> noCloseAction) : this(type, action)
        {
            NoCloseAction = noCloseAction;
        }

        public string Text
        {
            get
            {
                switch (Type)
                {
                    case ModalDialogButtonType.OK:
                        return Strings.OK_BUTTON_TEXT;

                    case ModalDialogButtonType.Cancel:
                        return Strings.CANCEL_BUTTON_TEXT;

                    // BarcodeCancel shows the same label as Cancel.
                    case ModalDialogButtonType.BarcodeCancel:
                        return Strings.CANCEL_BUTTON_TEXT;

                    case ModalDialogButtonType.Yes:
                        return Strings.YES_BUTTON_TEXT;

                    case ModalDialogButtonType.No:
                        return Strings.NO_BUTTON_TEXT;

                    case ModalDialogButtonType.Apply:
                        return Strings.APPLY_BUTTON_TEXT;

                    case ModalDialogButtonType.Close:
                        return Strings.CLOSE_BUTTON_TEXT;

                    case ModalDialogButtonType.Reset:
                        return Strings.RESET_BUTTON_TEXT;

                    case ModalDialogButtonType.Now:
                        return Strings.CURRENT_BUTTON_TEXT;

                    // Types with no fixed label use _Text, which is null unless a derived class
                    // assigns it.
                    default:
                        return _Text;
                }
            }
        }

        /// <summary>
        /// Only the callbacks are released, so Type and Text still work after this call.
        /// </summary>
        public void Destroy()
        {
            Action = null;
            NoCloseAction = null;
        }
    }
}

/*
 * Describes one modal dialog button: its kind, a click action that receives a rect, an optional
 * second handler that returns a bool, and its label. Text maps each kind to a fixed localized
 * string, except Apply and unmatched kinds, which can show custom text. IsAccept, IsDeny and
 * IsReset group the kinds into the roles that the list helper searches for. Every constructor
 * chains down to the type-only one, so Type is always set first.
 */
using System;
using AldeLin.Resources.Strings;
using AldeLin.ViewModelController;

namespace AldeLin.Utils.Modal
{
    public abstract class ModalDialogButton
    {
        #region Properties

        /// <summary>
        /// Set only by the constructors; it decides both the label and the accept, deny or reset
        /// role.
        /// </summary>
        public ModalDialogButtonType Type { get; private set; }

        public Action<MNRect> Action { get; private set; }

        /// <summary>
        /// Optional handler that the Round and Text subclasses pass through unchanged; Destroy
        /// clears it along with Action.
        /// </summary>
        public Func<MNRect, bool> NoCloseAction { get; private set; }
        
        public String Text
        {
            get
            {
                switch (Type)
                {
                    case ModalDialogButtonType.OK:
                        return Strings.OK_BUTTON_TEXT;

                    case ModalDialogButtonType.Cancel:
                        return Strings.CANCEL_BUTTON_TEXT;

                    case ModalDialogButtonType.BarcodeCancel:
                        return Strings.CANCEL_BUTTON_TEXT;

                    case ModalDialogButtonType.Yes:
                        return Strings.YES_BUTTON_TEXT;

                    case ModalDialogButtonType.No:
                        return Strings.NO_BUTTON_TEXT;

                    case ModalDialogButtonType.Apply:
                        // Apply is the only fixed kind whose label can be overridden: with _Text
                        // "Save" it shows "Save", and with null or empty text it shows the stock
                        // Apply text.
                        return (string.IsNullOrEmpty(_Text)) ? Strings.APPLY_BUTTON_TEXT : _Text;

                    case ModalDialogButtonType.Close:
                        return Strings.CLOSE_BUTTON_TEXT;

                    case ModalDialogButtonType.Reset:
                        return Strings.RESET_BUTTON_TEXT;

                    case ModalDialogButtonType.Now:
                        return Strings.CURRENT_BUTTON_TEXT;

                    // Any other kind, such as Other from the text subclass, shows _Text, which
                    // stays null unless a text constructor set it.
                    default:
                        return _Text;
                }
            }
        }

        /// <summary>
        /// GetAcceptButton in the list helper picks the first button where this is true, so OK,
        /// Apply and Yes all act as confirming buttons.
        /// </summary>
        public bool IsAccept
        {
            get
            {
                return (Type == ModalDialogButtonType.OK) || (Type == ModalDialogButtonType.Apply) ||
                       (Type == ModalDialogButtonType.Yes);
            }
        }

        /// <summary>
        /// BarcodeCancel has the Cancel label but is not a deny button, so it is never picked as
        /// the cancel button.
        /// </summary>
        public bool IsDeny
        {
            get
            {
                return (Type == ModalDialogButtonType.Cancel) || (Type == ModalDialogButtonType.No) ||
                       (Type == ModalDialogButtonType.Close);
            }
        }

        /// <summary>
        /// Now counts as a reset here, but the helper's GetResetButton matches only the Reset type,
        /// so it never returns a Now button.
        /// </summary>
        public bool IsReset
        {
            get { return (Type == ModalDialogButtonType.Reset) || (Type == ModalDialogButtonType.Now); }
        }

        #endregion

        #region Member Variables

        protected String _Text;

        #endregion

        /// <summary>
        /// Leaves Action and NoCloseAction null.
        /// </summary>
        public ModalDialogButton(ModalDialogButtonType type)
        {
            Type = type;
        }

        public ModalDialogButton(ModalDialogButtonType type, Action<MNRect> action) : this(type)
        {
            Action = action;
        }

        public ModalDialogButton(string text, ModalDialogButtonType type) : this(type)
        {
            _Text = text;
        }

        public ModalDialogButton(ModalDialogButtonType type, Action<MNRect> action, Func<MNRect, bool> noCloseAction) : this(type, action)
        {
            NoCloseAction = noCloseAction;
        }

        /// <summary>
        /// Called for each button by DialogInfo.Destroy, so the button no longer holds the
        /// delegates or anything they capture.
        /// </summary>
        public void Destroy()
        {
            Action = null;
            NoCloseAction = null;
        }
    }
}

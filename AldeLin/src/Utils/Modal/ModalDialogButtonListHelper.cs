/*
 * Builds the stock button lists that are passed to dialogs and finds buttons in them by role. Each
 * factory returns a new list of round buttons with the accepting button first and attaches any
 * action it is given. The cancel-like button gets no action unless one is passed in. The finders
 * accept a null list and return the first matching button or null. DialogInfo in the dialog
 * handler uses the finders to choose the buttons it presses on close, accept and reset.
 */
using System.Collections.Generic;
using System.Linq;
using AldeLin.ViewModelController;

namespace AldeLin.Utils.Modal
{
    public static class ModalDialogButtonListHelper
    {
        /// <summary>
        /// okAction may be null; the button stores it as given.
        /// </summary>
        public static List<ModalDialogButton> GetOKButton(System.Action<MNRect> okAction)
        {
            return new List<ModalDialogButton>()
            {
                new ModalDialogButtonRound(ModalDialogButtonType.OK, okAction)
            };
        }

        /// <summary>
        /// Close counts as a deny button, so closing through the cancel path finds it.
        /// </summary>
        public static List<ModalDialogButton> GetCloseButton()
        {
            return new List<ModalDialogButton>()
            {
                new ModalDialogButtonRound(ModalDialogButtonType.Close)
            };
        }

        public static List<ModalDialogButton> GetCancelButton()
        {
            return new List<ModalDialogButton>()
            {
                new ModalDialogButtonRound(ModalDialogButtonType.Cancel)
            };
        }

        public static List<ModalDialogButton> GetOKCancelButtons(System.Action<MNRect> okAction)
        {
            return new List<ModalDialogButton>()
            {
                new ModalDialogButtonRound(ModalDialogButtonType.OK, okAction),
                new ModalDialogButtonRound(ModalDialogButtonType.Cancel)
            };
        }

        public static List<ModalDialogButton> GetOKCancelButtons(System.Action<MNRect> okAction, System.Action<MNRect> cancelAction)
        {
            return new List<ModalDialogButton>()
            {
                new ModalDialogButtonRound(ModalDialogButtonType.OK, okAction),
                new ModalDialogButtonRound(ModalDialogButtonType.Cancel, cancelAction)
            };
        }

        /// <summary>
        /// The OK button carries both the plain action and the no-close function; Cancel has
        /// neither.
        /// </summary>
        public static List<ModalDialogButton> GetOKCancelButtons(System.Action<MNRect> okAction, System.Func<MNRect, bool> noCloseAction)
        {
            return new List<ModalDialogButton>()
            {
                new ModalDialogButtonRound(ModalDialogButtonType.OK, okAction, noCloseAction),
                new ModalDialogButtonRound(ModalDialogButtonType.Cancel)
            };
        }

        /// <summary>
        /// The argument order is the reverse of the overload above: OK gets a null Action and only
        /// the no-close function, and Cancel runs closeAction.
        /// </summary>
        public static List<ModalDialogButton> GetOKCancelButtons(System.Func<MNRect, bool> noCloseAction, System.Action<MNRect> closeAction)
        {
            return new List<ModalDialogButton>()
            {
                new ModalDialogButtonRound(ModalDialogButtonType.OK, null, noCloseAction),
                new ModalDialogButtonRound(ModalDialogButtonType.Cancel, closeAction)
            };
        }

        /// <summary>
        /// Yes is an accept button and No is a deny button, so these close the same way as OK and
        /// Cancel.
        /// </summary>
        public static List<ModalDialogButton> GetYesNoButtons(System.Action<MNRect> okAction)
        {
            return new List<ModalDialogButton>()
            {
                new ModalDialogButtonRound(ModalDialogButtonType.Yes, okAction),
                new ModalDialogButtonRound(ModalDialogButtonType.No)
            };
        }

        /// <summary>
        /// Apply has no custom text here, so it shows the stock Apply label.
        /// </summary>
        public static List<ModalDialogButton> GetApplyCancelButtons(System.Action<MNRect> okAction)
        {
            return new List<ModalDialogButton>()
            {
                new ModalDialogButtonRound(ModalDialogButtonType.Apply, okAction),
                new ModalDialogButtonRound(ModalDialogButtonType.Cancel)
            };
        }
        
        /// <summary>
        /// Order matters: for [OK, Cancel] this returns OK, and when there are two accept buttons
        /// the earlier one wins.
        /// </summary>
        public static ModalDialogButton GetAcceptButton(IEnumerable<ModalDialogButton> buttons)
        {
            if (buttons == null)
                return null;
            return buttons.FirstOrDefault(b => b.IsAccept);
        }

        public static ModalDialogButton GetDenyButton(IEnumerable<ModalDialogButton> buttons)
        {
            if (buttons == null)
                return null;
            return buttons.FirstOrDefault(b => b.IsDeny);
        }

        /// <summary>
        /// Matches only the Reset type, unlike IsReset, which also covers Now.
        /// </summary>
        public static ModalDialogButton GetResetButton(IEnumerable<ModalDialogButton> buttons)
        {
            if (buttons == null)
                return null;
            return buttons.FirstOrDefault(b => b.Type == ModalDialogButtonType.Reset);
        }
    }
}

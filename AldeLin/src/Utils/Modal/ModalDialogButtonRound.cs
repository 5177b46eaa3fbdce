/*
 * Round-styled button that adds no state; each constructor forwards to the base constructor, and
 * the type-only one passes a null action explicitly.
 */
using AldeLin.ViewModelController;

namespace AldeLin.Utils.Modal
{
    public class ModalDialogButtonRound : ModalDialogButton
    {
        public ModalDialogButtonRound(ModalDialogButtonType type, System.Action<MNRect> action) : base(type, action)
        {
        }

        public ModalDialogButtonRound(ModalDialogButtonType type) : base(type, null)
        {
        }

        public ModalDialogButtonRound(ModalDialogButtonType type, System.Action<MNRect> action,
            System.Func<MNRect, bool> noCloseAction) : base(type, action, noCloseAction)
        {
        }
    }
}

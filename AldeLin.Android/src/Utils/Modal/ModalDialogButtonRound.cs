/*
 * Dialog button subclass that only passes each of its three constructor forms through to
 * ModalDialogButton and adds no behaviour of its own.
 */
using System;
using AldeLin.ViewModelController;

namespace AldeLin.Utils.Modal
{

    public class ModalDialogButtonRound : ModalDialogButton
    {
        public ModalDialogButtonRound(ModalDialogButtonType type, Action<MNRect> action) : base(type, action)
        {
        }

        /// <summary>
        /// The cast to Action&lt;MNRect&gt; fixes which base constructor the null binds to, and the
        /// button gets no action.
        /// </summary>
        public ModalDialogButtonRound(ModalDialogButtonType type) : base(type, (Action<MNRect>) null)
        {
        }

        public ModalDialogButtonRound(ModalDialogButtonType type, Action<MNRect> action, Func<MNRect, bool> noCloseAction) : base(type, action, noCloseAction)
        {
        }
    }

}

/*
 * Builds modal dialog buttons either from a caption or from a button type. Each constructor passes
 * the click action and an optional no-close check on to the base button. Caption buttons are
 * always created with the Other type, and the two-argument caption constructor passes null for the
 * no-close check.
 */
using System;

using AldeLin.ViewModelController;

namespace AldeLin.Utils.Modal
{
    public class ModalDialogButtonText : ModalDialogButton
    {
        public ModalDialogButtonText(string text, Action<MNRect> action, Func<MNRect, bool> noCloseAction)
            : base(ModalDialogButtonType.Other, action, noCloseAction)
        {
            // Only the caption constructors set the text. The type-only constructors leave it to
            // the base class.
            _Text = text;
        }

        public ModalDialogButtonText(string text, Action<MNRect> action)
            : this(text, action, null)
        {
        }

        public ModalDialogButtonText(ModalDialogButtonType type)
            : base (type)
        {
        }
        
        public ModalDialogButtonText(ModalDialogButtonType type, Action<MNRect> action)
            : base(type, action)
        {
        }

        public ModalDialogButtonText(ModalDialogButtonType type, Action<MNRect> action, Func<MNRect, bool> noCloseAction)
            : base(type, action, noCloseAction)
        {
        }

    }
}

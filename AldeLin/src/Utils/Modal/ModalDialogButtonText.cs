/*
 * Label-centred button variant. Constructors that take text but no type use Other, which has no
 * case in Text, so the given string is what shows. Constructors that take a type keep that type's
 * own rules for the label.
 */
using System;
using AldeLin.ViewModelController;

#pragma warning disable CS0809

namespace AldeLin.Utils.Modal
{
    public class ModalDialogButtonText : ModalDialogButton
    {
        
        public ModalDialogButtonText(string text, Action<MNRect> action, System.Func<MNRect, bool> noCloseAction) : base(ModalDialogButtonType.Other, action, noCloseAction)
        {
            _Text = text;
        }

        /// <summary>
        /// With a fixed type such as OK, Text ignores the stored _Text; only Apply and unmatched
        /// types show it.
        /// </summary>
        public ModalDialogButtonText(String text, ModalDialogButtonType type, Action<MNRect> action, System.Func<MNRect, bool> noCloseAction) : base(type, action, noCloseAction)
        {
            _Text = text;
        }

        /// <summary>
        /// Creates a button of type Other with no no-close function.
        /// </summary>
        public ModalDialogButtonText(string text, Action<MNRect> action) : this(text, action, null)
        {

        }

        public ModalDialogButtonText(ModalDialogButtonType type) : base(type)
        {

        }

        public ModalDialogButtonText(string text, ModalDialogButtonType type) : base(text, type)
        {

        }

        public ModalDialogButtonText(ModalDialogButtonType type, Action<MNRect> action) : base(type, action)
        {

        }

        public ModalDialogButtonText(ModalDialogButtonType type, Action<MNRect> action, Func<MNRect, bool> noCloseAction) : base(type, action, noCloseAction)
        {

        }
    }
}

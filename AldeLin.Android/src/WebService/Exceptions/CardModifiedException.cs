/*
 * Exception whose parameterless and inner-exception constructors take their message from a
 * localized string resource, and which carries a settable Handled flag for code that catches it.
 */
using System;

namespace AldeLin.WebService.Exceptions
{
    public class CardModifiedException : Exception
    {
        /// <summary>
        /// Set by the code that catches or throws the exception (false by default); nothing in this
        /// class reads it.
        /// </summary>
        public bool Handled { get; set;}

        public CardModifiedException() : base(Resources.Strings.Strings.ERROR_CARD_HAS_MODIFIED_BY_OTHER_USER) { }

        public CardModifiedException(string message) : base(message) { }

        public CardModifiedException(string message, Exception innerException) : base(message, innerException) { }

        public CardModifiedException(Exception innerException) : base(Resources.Strings.Strings.ERROR_CARD_HAS_MODIFIED_BY_OTHER_USER, innerException) { }
    }
}

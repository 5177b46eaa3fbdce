/*
 * Exception for a card that another user has changed. Its default message is the resource text for
 * that case, and it carries three flags that callers can read: Handled, OnListItem and
 * IsKeyUpdateNeeded.
 */
using System;
using AldeLin.Resources.Strings;

namespace AldeLin.WebService.Exceptions
{
    public class CardModifiedException : Exception
    {
        public bool Handled { get; set; }

        /// <summary>
        /// True if the error happened while manipulating a card the came from a List/RelatedRecord.
        /// </summary>

        public bool OnListItem { get; private set; }

        public bool IsKeyUpdateNeeded { get; set; }

        public CardModifiedException() : base(Strings.ERROR_CARD_HAS_MODIFIED_BY_OTHER_USER) { }

        /// <summary>
        /// Passes onListItem as false. Only the two-argument constructor below sets OnListItem, so
        /// every other constructor leaves it false.
        /// </summary>
        public CardModifiedException(string message) : this(message, false) { }

        public CardModifiedException(string message, bool onListItem) : base(message)
        {
            OnListItem = onListItem;
        }

        public CardModifiedException(string message, Exception innerException) : base(message, innerException) { }

        public CardModifiedException(Exception innerException) : base(Strings.ERROR_CARD_HAS_MODIFIED_BY_OTHER_USER, innerException) { }
    }
}

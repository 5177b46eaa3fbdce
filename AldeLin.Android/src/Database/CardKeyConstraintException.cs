/*
 * Raised when a card's key fields collide with a card already in the client database. The message
 * is built once for the base Exception and lists the page name, every card id, and each key field
 * name and value. ToString rebuilds that same text from the stored properties.
 */
using System;
using System.Collections.Generic;
using System.Text;
using AldeLin.Card;
using AldeLin.Model.Configuration;

namespace AldeLin.Database
{
    public class CardKeyConstraintException : Exception
    {
        public IList<OfflineCardId> CardIds { get; private set; }
        public Dictionary<string, string> Keys { get; private set; }
        public Page Page { get; private set; }

        /// <summary>
        /// The message is built before the constructor body runs. A null page, cardIds or keys
        /// therefore throws inside CreateErrorMessage, and this exception is never created.
        /// </summary>
        public CardKeyConstraintException(Page page, IList<OfflineCardId> cardIds, Dictionary<string, string> keys)
            : base(CreateErrorMessage(page, cardIds, keys))
        {
            Page = page;
            CardIds = cardIds;
            Keys = keys;
        }

        static string CreateErrorMessage(Page page, IList<OfflineCardId> cardIds, Dictionary<string, string> keys)
        {
            var sb = new StringBuilder();
            sb.AppendLine(Resources.Strings.Strings.ERROR_ITEM_ALREADY_EXISTS_IN_CLIENT_DB);
            sb.AppendLine();

            sb.AppendLine("Page = " + page.Name);
            foreach (var item in cardIds)
            {
                sb.AppendLine("Card Id = " + item.Value);
            }

            foreach (var item in keys)
            {
                sb.AppendLine(string.Format("Field Name = {0}, Value = {1}", item.Key, item.Value));
            }

            return sb.ToString();
        }

        /// <summary>
        /// Returns only the built message, without the type name or stack trace that the default
        /// Exception.ToString adds.
        /// </summary>
        public override string ToString()
        {
            return CreateErrorMessage(Page, CardIds, Keys);
        }
    }
}

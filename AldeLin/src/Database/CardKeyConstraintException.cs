/*
 * Exception for a card that clashes with one already stored in the client database under the same
 * keys. It keeps the page, the card ids and the key field names with their values, and builds its
 * message from them: a localized header, a blank line, the page name, then one line per card id
 * and one per key. ToString returns that same text, rebuilt from the properties, instead of the
 * default type name and stack trace.
 */
using AldeLin.Card;
using AldeLin.Model.Configuration;
using AldeLin.Resources.Strings;
using System;
using System.Collections.Generic;
using System.Text;

namespace AldeLin.Database
{
    public class CardKeyConstraintException : Exception
    {
        public IList<OfflineCardId> CardIds { get; private set; }
        public Dictionary<string, string> Keys { get; private set; }
        public Page Page { get; private set; }

        public CardKeyConstraintException(Page page, IList<OfflineCardId> cardIds, Dictionary<string, string> keys)
            : base(CreateErrorMessage(page, cardIds, keys))
        {
            Page = page;
            CardIds = cardIds;
            Keys = keys;
        }

        private static string CreateErrorMessage(Page page, IList<OfflineCardId> cardIds, Dictionary<string, string> keys)
        {
            var buffer = new StringBuilder();
            buffer.AppendLine(Strings.ERROR_ITEM_ALREADY_EXISTS_IN_CLIENT_DB);
            buffer.AppendLine();
            buffer.AppendLine("Page = " + page.Name);
            foreach (var cardId in cardIds)
            {
                buffer.AppendLine("Card Id = " + cardId.Value);
            }
            foreach (var keyValue in keys)
            {
                buffer.AppendLine(string.Format("Field Name = {0}, Value = {1}", keyValue.Key, keyValue.Value));
            }
            return buffer.ToString();
        }

        public override string ToString()
        {
            return CreateErrorMessage(Page, CardIds, Keys);
        }

    }
}

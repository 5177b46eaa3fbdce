/*
 * Exception for a card that could not be found. It can build a message naming the page and the
 * record identifier, which may be an offline id, a filter list, field values or a key. It can also
 * decide whether it refers to a given card. The identifier constructors chain to the
 * inner-exception constructor, then store the page and id and a ready-made message that Message
 * returns ahead of any other form. DoesBelongToCard caches each answer in DoesBelongToCardValue,
 * and Message reads that value to choose its fallback format.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AldeLin.Card;
using AldeLin.Model;
using AldeLin.Resources.Strings;

namespace AldeLin.WebService.Exceptions
{
    public class CardNotFoundException : Exception
    {
        /// <summary>
        /// Set only by the identifier constructors. When it is non-empty it wins over the base and
        /// inner messages.
        /// </summary>
        private string _MessageWithIdentifier;

        public string PageName { get; private set; }

        public OfflineCardId CardId { get; private set; }

        public string Key { get; private set; }

        /// <summary>
        /// Falls back in this order: the identifier message, then the inner message, then the base
        /// message. With base "A" and inner "B", the result is "A (B)" if DoesBelongToCardValue is
        /// true and just "B" otherwise. That flag stays false until DoesBelongToCard or
        /// SetDoesBelongToCard runs.
        /// </summary>
        public override string Message
        {
            get
            {
                if (!string.IsNullOrEmpty(_MessageWithIdentifier))
                {
                    return _MessageWithIdentifier;
                }
                if (InnerException != null)
                {
                    return DoesBelongToCardValue 
                        ? string.Format("{0} ({1})", base.Message, InnerException.Message) 
                        : InnerException.Message;
                }
                
                return base.Message;
            }
        }

        #region DoesBelongToCard

        public bool DoesBelongToCardValue { get; private set; }
        /// <summary>
        /// Once SetDoesBelongToCard raises this flag, DoesBelongToCard returns the stored value and
        /// skips every check.
        /// </summary>
        private bool _IsDoesBelongToCardValueSetManually;

        public CardNotFoundException() : base(Strings.ERROR_NO_CARD_IN_GETCARD) { }

        public CardNotFoundException(string message) : base(message) { }

        /// <summary>
        /// The base message is the no-card text and the inner exception is kept, but Message
        /// returns the identifier text instead. For page "Customer" and an id whose Value is 5, the
        /// identifier part is "(Customer, 5)", placed after the deleted-by-other-user text.
        /// </summary>
        public CardNotFoundException(string pageName, OfflineCardId cardId, Exception innerException) : this(innerException)
        {
            PageName = pageName;
            CardId = cardId;
            _MessageWithIdentifier = CreateMessageWithIdentifier(CreateIdentifierMessage(pageName, cardId));
        }

        public CardNotFoundException(string pageName, IList<FilterCriteria> filters, Exception innerException)
            : this(innerException)
        {
            PageName = pageName;
            _MessageWithIdentifier = CreateMessageWithIdentifier(CreateIdentifierMessage(pageName, filters));
        }

        /// <summary>
        /// Each field and value pair becomes a FilterCriteriaCommon, so it goes through the same
        /// formatting as the common-filter overload. The list must not be null, because Select is
        /// called on it directly.
        /// </summary>
        public CardNotFoundException(string pageName, IList<FieldAndValue> fieldNameAndValues, Exception innerException) : this(innerException)
        {
            PageName = pageName;
            _MessageWithIdentifier = CreateMessageWithIdentifier(CreateIdentifierMessage(pageName, 
                fieldNameAndValues.Select(fv => new FilterCriteriaCommon(fv.Field.Name, fv.Value))));
        }

        public CardNotFoundException(string pageName, IList<FilterCriteriaCommon> filters, Exception innerException) : this(innerException)
        {
            PageName = pageName;
            _MessageWithIdentifier = CreateMessageWithIdentifier(CreateIdentifierMessage(pageName, filters));
        }

        public CardNotFoundException(string pageName, string key, Exception innerException) : this(innerException)
        {
            PageName = pageName;
            Key = key;
            _MessageWithIdentifier = CreateMessageWithIdentifier(CreateIdentifierMessage(pageName, key));
        }

        private CardNotFoundException(string message, Exception innerException) : base(message, innerException) { }

        public CardNotFoundException(Exception innerException) : base(Strings.ERROR_NO_CARD_IN_GETCARD, innerException) { }

        private static string CreateIdentifierMessage(string pageName, OfflineCardId cardId)
        {
            // A null cardId leaves the second part empty, giving "(Customer, )".
            return string.Format("({0}, {1})", pageName, cardId == null ? string.Empty : cardId.Value.ToString());
        }

        private static string CreateIdentifierMessage(string pageName, IList<FilterCriteria> filters)
        {
            var filtersString = string.Empty;
            if (filters != null)
            {
                foreach (var filterCriteria in filters)
                {
                    // Writes field, operator and quoted value with no spaces, for example
                    // "No='10000'" or "Name LIKE'A'". A ", " follows each entry except the one
                    // that compares equal to the last element. A null list gives "(Page, )".
                    filtersString += string.Format("{0}{1}'{2}'", filterCriteria.Field, GetFilterOperatorString(filterCriteria.SearchType), filterCriteria.FieldValue.GetEditable());
                    if (filterCriteria != filters.Last())
                    {
                        filtersString += ", ";
                    }
                }    
            }
            return string.Format("({0}, {1})", pageName, filtersString);
        }

        private static string CreateIdentifierMessage(string pageName, IEnumerable<FilterCriteriaCommon> filters)
        {
            var filtersString = string.Empty;
            if (filters != null)
            {
                foreach (var filterCriteria in filters)
                {
                    // Same layout as the FilterCriteria overload, but it reads FieldName and the
                    // raw Value instead of an editable form of the field value.
                    filtersString += string.Format("{0}{1}'{2}'", filterCriteria.FieldName,
                        GetFilterOperatorString(filterCriteria.SearchType), filterCriteria.Value);
                    if (filterCriteria != filters.Last())
                    {
                        filtersString += ", ";
                    }
                }
            }
            return string.Format("({0}, {1})", pageName, filtersString);
        }

        private static string CreateIdentifierMessage(string pageName, string key)
        {
            // A null key is written as an empty string.
            return string.Format("({0}, {1})", pageName, key ?? string.Empty);
        }

        private static string CreateMessageWithIdentifier(string idPart)
        {
            // The identifier part follows the deleted-by-other-user resource text, separated by
            // one space.
            return string.Format("{0} {1}", Strings.ERROR_CARD_HAS_DELETED_BY_OTHER_USER, idPart);
        }

        /// <summary>
        /// Instruct the instance to claim itself as belonging to a card, ignoring the usual checks based on the exception's inner values.
        /// </summary>

        public void SetDoesBelongToCard(bool value)
        {
            _IsDoesBelongToCardValueSetManually = true;
            DoesBelongToCardValue = value;
        }

        public bool DoesBelongToCard(Card.Card card)
        {
            // A value from SetDoesBelongToCard short-circuits every check below.
            if (_IsDoesBelongToCardValueSetManually)
            {
                return DoesBelongToCardValue;
            }

            // Offline pages are matched by page name and offline card id; other pages are matched
            // by searching message text for the card's keys.
            if (card.Page.IsOffline)
            {
                // An exception built without a page name, such as from a plain message or inner
                // exception, counts as belonging to any offline card.
                if (PageName == null)
                {
                    DoesBelongToCardValue = true;
                    return DoesBelongToCardValue;
                }
                else if (card.Page.Name != PageName)
                {
                    DoesBelongToCardValue = false;
                    return DoesBelongToCardValue;
                }
                else if (card.OfflineCardId == null && CardId == null)
                {
                    DoesBelongToCardValue = true;
                    return DoesBelongToCardValue;
                }
                else if (card.OfflineCardId != null && CardId != null && card.OfflineCardId.Value == CardId.Value)
                {
                    DoesBelongToCardValue = true;
                    return DoesBelongToCardValue;
                }
            }
            else
            {
                if (InnerException != null)
                {
                    // True only when every key of the card occurs as a substring of the inner
                    // message. Keys "C001" and "2" against "Customer C001 not found" give false,
                    // because "2" is absent. Substring matching means key "1" also matches "10". A
                    // card with no keys always gives true.
                    DoesBelongToCardValue = !(card.GetKeys().Any(key => !(InnerException.Message.Contains(key))));
                    return DoesBelongToCardValue;
                }
                else
                {
                    // Without an inner exception, the keys are searched in this exception's own
                    // Message. That is the identifier text when it is set, otherwise the base
                    // message.
                    DoesBelongToCardValue = !(card.GetKeys().Any(key => !Message.Contains(key)));
                    return DoesBelongToCardValue;
                }
            }

            // Reached on an offline page when the names match but only one id is null or the two
            // values differ.
            DoesBelongToCardValue = false;
            return DoesBelongToCardValue;
        }

        private static string GetFilterOperatorString(FilterSearchType filterSearchType)
        {
            switch (filterSearchType)
            {
                // Begin-match and any-match filters are both shown as LIKE, and any search type
                // not listed falls back to "=".
                case FilterSearchType.BeginMatch:
                case FilterSearchType.AnyMatch:
                    return "LIKE";
                case FilterSearchType.Equal:
                    return "=";
                case FilterSearchType.NotEqual:
                    return "<>";
                case FilterSearchType.Greater:
                    return ">";
                case FilterSearchType.GreaterOrEqual:
                    return ">=";
                case FilterSearchType.Less:
                    return "<";
                case FilterSearchType.LessOrEqual:
                    return "<=";
                default:
                    return "=";
            }
        }

        #endregion DoesBelongToCard
    }
}

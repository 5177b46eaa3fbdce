/*
 * Identifies a card by its page name plus either an offline card id or an online key, and defines
 * equality so that ids referring to the same card compare equal. The constructors build it from
 * raw values, from a Card or from change log items, where the parent flag picks the parent's
 * fields. Online ids are compared by the unique id that NAVKeyHelper derives from the key, and
 * offline ids by their card id value. GetHashCode splits on IsOffline in the same way, so hashed
 * collections agree with ==.
 */
using System;
using AldeLin.Offline;

namespace AldeLin.Card
{
    public class UnifiedCardId
    {
        /// <summary>
        /// A null CardId on one side counts as equal to a card id of this value on the other side
        /// in ==.
        /// </summary>
        public const int EMPTY_CARD_ID = 0;

        /// <summary>
        /// Card Id
        /// </summary>
        public OfflineCardId CardId { get; private set; }

        /// <summary>
        /// Name of the brought page
        /// </summary>
        public string PageName { get; private set; }

        /// <summary>
        /// Online card NAV Key
        /// </summary>
        public string Key { get; set; }

        /// <summary>
        /// Denotes offline/online
        /// </summary>
        public bool IsOffline { get; private set; }

        public UnifiedCardId(string pageName, OfflineCardId cardId, string key, bool isOffline)
        {
            this.CardId = cardId;
            this.PageName = pageName;
            this.Key = key;
            IsOffline = isOffline;
        }

        public UnifiedCardId(string pageName, int cardId, string key, bool isOffline) : this(pageName, new OfflineCardId(cardId), key, isOffline)
        {
        }

        public UnifiedCardId(Card card) : this(card.Page.Name, card.OfflineCardId, card.Key, card.Page.IsOffline)
        {
        }

        public UnifiedCardId(JSChangeLogItem changeLogItem) : this(changeLogItem, false, true)
        {
        }

        /// <summary>
        /// When parent is false, the result is always offline with a null key and the isOffline
        /// argument is ignored; only when parent is true are the parent page, parent card id,
        /// parent key and the given isOffline used.
        /// </summary>
        public UnifiedCardId(JSChangeLogItem jsChangeLogItem, bool parent, bool isOffline) : this((parent ? jsChangeLogItem.ParentPageName : jsChangeLogItem.PageName),
                                                                                                   (parent ? new OfflineCardId(jsChangeLogItem.ParentOfflineCardId) : new OfflineCardId(jsChangeLogItem.OfflineCardId)),
                                                                                                   (parent ? jsChangeLogItem.ParentNAVKey : null), (parent ? isOffline : true))
        {
        }

        public UnifiedCardId(ChangeLogItem changeLogItem) : this(changeLogItem, false, true)
        {
        }
        /// <summary>
        /// Follows the same parent rule as the JSChangeLogItem constructor above.
        /// </summary>
        public UnifiedCardId(ChangeLogItem changeLogItem, bool parent, bool isOffline) : this((parent ? changeLogItem.ParentPageName : changeLogItem.PageName),
                                                                                              (parent ? changeLogItem.ParentCardId : changeLogItem.CardId),
                                                                                              (parent ? changeLogItem.ParentCardKey : null), (parent ? isOffline : true))
        {
        }

        #region Equals, GetHashCode, ==, !=
        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;

            if (Object.ReferenceEquals(this, obj))
                return true;

            if (obj is UnifiedCardId == false)
                return false;

            UnifiedCardId igid = (UnifiedCardId)obj;

            // Delegating to operator == keeps Equals and == in agreement.
            return this == igid;
        }

        public override int GetHashCode()
        {
            if (this.IsOffline == false)
            {
                // Only the unique id from the key takes part for online ids, matching the
                // comparison in ==, so two keys giving the same unique id also hash alike.
                object uniqueId = NAVKeyHelper.GetUniqueIdFromKey(this.Key);
                return this.PageName.GetHashCode() + (uniqueId == null ? 0 : uniqueId.GetHashCode());
            }
            // A null CardId adds 0, the same as a card id equal to EMPTY_CARD_ID, which keeps the
            // hash consistent with == treating these two as equal.
            return this.PageName.GetHashCode() + (CardId == null ? 0 : CardId.Value);
        }

        public static bool operator ==(UnifiedCardId x, UnifiedCardId y)
        {
            // Casting to object keeps the null checks from calling this operator again and
            // recursing.
            if (((object)x == null) || ((object)y == null))
            {
                return (((object)x == null) && ((object)y == null));
            }

            if (Object.ReferenceEquals(x, y))
                return true;

            if (x.PageName != y.PageName)
                return false;

            if (x.IsOffline != y.IsOffline)
                return false;

            // Online ids ignore CardId entirely.
            if (x.IsOffline == false)
                return NAVKeyHelper.GetUniqueIdFromKey(x.Key) == NAVKeyHelper.GetUniqueIdFromKey(y.Key);

			// x: ordinary, y: ordinary
			if (x.CardId != null && y.CardId != null)
				return x.CardId.Value == y.CardId.Value;

			// x: old empty one, y: old empty one
			if (x.CardId == null && y.CardId == null)
				return true;

			// x: ordinary, y: old empty one
			if (x.CardId != null && y.CardId == null)
				return x.CardId.Value == EMPTY_CARD_ID;

			// x: old empty one, y: ordinary
			return y.CardId.Value == EMPTY_CARD_ID;
		}

		public static bool operator !=(UnifiedCardId x, UnifiedCardId y)
        {
            return !(x == y);
        }
        #endregion

        public override string ToString()
        {
            return String.Format("UnifiedCardId = {0} - {1} - {2}", PageName, CardId, Key);
        }
    }
}

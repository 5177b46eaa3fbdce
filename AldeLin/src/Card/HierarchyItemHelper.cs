/*
 * Builds and walks chains of change-log hierarchy items, where each item points to its parent and
 * may hold a page, card id, list page, field and relation number. CalculateHierarchyItem rebuilds
 * the owner part of a chain for a change-log item, and loads an offline owner card into the card
 * cache when it is missing. The other methods walk from an item up to the root, to find or list
 * parent cards or to flatten the chain into one string id.
 */
using System;
using System.Collections.Generic;
using AldeLin.Offline;
using AldeLin.Model.Configuration;
using System.Text;

namespace AldeLin.Card
{
    public static class HierarchyItemHelper
    {
        private const string CHAIN_SEPARATOR = "@#%$_";

        /// <summary>
        /// Makes an item for the card, holding the given field's name and the relation's number,
        /// under the given parent.
        /// </summary>
        public static ChangeLogHierarchyItem CreateCardHierarchyItem(Card card, Relation relation, Field field, ChangeLogHierarchyItem parentHierarchyItem)
        {
            return new ChangeLogHierarchyItem
            {
                ParentHierarchy = parentHierarchyItem,
                PageName = card.Page.Name,
                UnifiedCardId = card.UnifiedCardId,
                FieldName = field.Name,
                RelationNo = relation.No
            };
        }

        /// <summary>
        /// Returns null when the change-log item names no parent page. Otherwise the new owner item
        /// takes the parent of the matching item in the current chain (or none), and gets its field
        /// name and relation number from the owner card. For a FlowFieldList field it is wrapped in
        /// one more item that carries only the actual card's page as ListPageName.
        /// </summary>
        public static ChangeLogHierarchyItem CalculateHierarchyItem(CardCache cardCache, UnifiedCardId rootId, UnifiedCardId actualId, JSChangeLogItem jsChangeLogItem, ChangeLogHierarchyItem currentHierarchyItem)
        {
            if (String.IsNullOrEmpty(jsChangeLogItem.ParentPageName))
                return null;

            // The search starts at an item for the root card placed on top of the current chain,
            // so the root card itself can match.
            ChangeLogHierarchyItem expectedOwnerHierarchy = new ChangeLogHierarchyItem
                {
                    ParentHierarchy = currentHierarchyItem,
                    PageName = rootId.PageName,
                    UnifiedCardId = rootId
                };

            ChangeLogHierarchyItem ownerHierarchy = FindHierarchyItemInHierarchy(jsChangeLogItem, expectedOwnerHierarchy);
            
            // The configuration of the parent page supplies the last argument, the offline flag,
            // for the owner's id.
            UnifiedCardId ownerCardId = new UnifiedCardId(jsChangeLogItem, true, SessionManager.Instance.Configuration.GetPageByName(jsChangeLogItem.ParentPageName).IsOffline);

            ownerHierarchy = new ChangeLogHierarchyItem
            {
                ParentHierarchy = ownerHierarchy != null ? ownerHierarchy.ParentHierarchy : null,
                PageName = ownerCardId.PageName,
                UnifiedCardId = ownerCardId
            };

            // An offline owner can be loaded on demand, but an online owner must already be in the
            // cache, or this throws.
            if (!cardCache.Contains(ownerCardId))
            {
                if (ownerCardId.IsOffline)
                {
                    Card offlineOwnerCard = new CardDownloader().Load(new CardLoadParam(ownerCardId.PageName, ownerCardId.CardId) { FillRelatedVisibleValues = false, NotDeletedOnly = true }).Current.Card;
                    cardCache.Add(offlineOwnerCard, ownerHierarchy);
                }
                else
                    throw new Exception("CardCache does not contain online parent card: " + ownerCardId.PageName + " - " + ownerCardId.Key);
            }

            CardItem field = cardCache.Get(ownerCardId).Card.GetCardItemByField(jsChangeLogItem.ParentFieldName);
            HierarchyType hierarchyType = CardHierarchyBuilder.GetHierarchyType(field);

            ownerHierarchy.FieldName = jsChangeLogItem.ParentFieldName;
            // Fields without a relation get relation number 0.
            ownerHierarchy.RelationNo = (field.Relation != null) ? field.Relation.No : 0;

            if (hierarchyType == HierarchyType.FlowFieldList)
            {
                return new ChangeLogHierarchyItem
                {
                    ParentHierarchy = ownerHierarchy,
                    ListPageName = actualId.PageName
                };
            }

            return ownerHierarchy;
        }

        /// <summary>
        /// Recurses toward the root and returns the first item that has a page name and whose card
        /// id equals the id built from the change-log item, or null.
        /// </summary>
        private static ChangeLogHierarchyItem FindHierarchyItemInHierarchy(JSChangeLogItem jsChangeLogItem, ChangeLogHierarchyItem hierarchyItem)
        {
            if (hierarchyItem == null)
                return null;
            if (!String.IsNullOrEmpty(hierarchyItem.PageName) && hierarchyItem.UnifiedCardId == new UnifiedCardId(jsChangeLogItem, true, true))
                return hierarchyItem;

            return FindHierarchyItemInHierarchy(jsChangeLogItem, hierarchyItem.ParentHierarchy);
        }

        /// <summary>
        /// Makes two passes up the chain. The first finds this card's item and returns the nearest
        /// item above it that has a field name; for a chain of start item, card item, then an item
        /// with FieldName "F", it returns the "F" item. If the card is absent or nothing above it
        /// has a field, the second pass returns the first item with a field name, counting from the
        /// start item itself, or null.
        /// </summary>
        public static ChangeLogHierarchyItem FindParentCardHierarchyItem(Card card, ChangeLogHierarchyItem hierarchyItem)
        {
            if (hierarchyItem == null)
                return null;

            ChangeLogHierarchyItem cardHierarchyItem = null;
            ChangeLogHierarchyItem parentCandidate = hierarchyItem;
            do
            {
                if (cardHierarchyItem == null)
                {
                    if (parentCandidate.UnifiedCardId == card.UnifiedCardId)
                        cardHierarchyItem = parentCandidate;
                }
                else
                {
                    if (parentCandidate.FieldName != null)
                        return parentCandidate;
                }
                parentCandidate = parentCandidate.ParentHierarchy;
            }
            while (parentCandidate != null);

            parentCandidate = hierarchyItem;
            do
            {
                if (parentCandidate.FieldName != null)
                    return parentCandidate;
                parentCandidate = parentCandidate.ParentHierarchy;
            }
            while (parentCandidate != null);

            return null;
        }

        /// <summary>
        /// True when any item from the start up to the root holds this card's id; a null item gives
        /// false.
        /// </summary>
        public static bool IsParentCard(Card card, ChangeLogHierarchyItem hierarchyItem)
        {
            if (hierarchyItem == null)
                return false;

            ChangeLogHierarchyItem currentItem = hierarchyItem;
            do
            {
                if (currentItem.UnifiedCardId == card.UnifiedCardId)
                    return true;
                currentItem = currentItem.ParentHierarchy;
            }
            while (currentItem != null);

            return false;
        }

        /// <summary>
        /// Ids are listed nearest first, and items without a page name are skipped.
        /// </summary>
        public static IList<UnifiedCardId> GetParentCards(ChangeLogHierarchyItem hierarchyItem)
        {
            List<UnifiedCardId> retValue = new List<UnifiedCardId>();

            if (hierarchyItem == null)
                return retValue;

            ChangeLogHierarchyItem currentItem = hierarchyItem;
            do
            {
                if (currentItem.PageName != null)
                    retValue.Add(currentItem.UnifiedCardId);
                currentItem = currentItem.ParentHierarchy;
            }
            while (currentItem != null);

            return retValue;
        }

        /// <summary>
        /// The start item must not be null. Ids are joined from the start item to the root, so two
        /// results are equal only when every level gives the same id.
        /// </summary>
        public static String CalculateFullChainId(ChangeLogHierarchyItem hierarchyItem)
        {
            StringBuilder sb = new StringBuilder(CalculateChainId(hierarchyItem));
            for (ChangeLogHierarchyItem item = hierarchyItem.ParentHierarchy; item != null; item = item.ParentHierarchy)
                sb.Append(CalculateChainId(item));
            return sb.ToString();
        }

        /// <summary>
        /// Five parts, each after a CHAIN_SEPARATOR (S here), with null parts left empty; for
        /// example, card 5, page "P", no list page, field "F" and relation 2 give "S5SPSSFS2". The
        /// card part is CardId when it is set and otherwise the unique id from the key.
        /// </summary>
        private static String CalculateChainId(ChangeLogHierarchyItem hierarchyItem)
        {
            StringBuilder sb = new StringBuilder(CHAIN_SEPARATOR);

            if (hierarchyItem.UnifiedCardId != null)
            {
                if (hierarchyItem.UnifiedCardId.CardId != null)
                    sb.Append(hierarchyItem.UnifiedCardId.CardId.Value);
                else
                    sb.Append(NAVKeyHelper.GetUniqueIdFromKey(hierarchyItem.UnifiedCardId.Key));
            }
            sb.Append(CHAIN_SEPARATOR);

            if (hierarchyItem.PageName != null)
                sb.Append(hierarchyItem.PageName);
            sb.Append(CHAIN_SEPARATOR);

            if (hierarchyItem.ListPageName != null)
                sb.Append(hierarchyItem.ListPageName);
            sb.Append(CHAIN_SEPARATOR);

            if (hierarchyItem.FieldName != null)
                sb.Append(hierarchyItem.FieldName);
            sb.Append(CHAIN_SEPARATOR);

            sb.Append(hierarchyItem.RelationNo);

            return sb.ToString();
        }
    }
}

/*
 * Turns stored change-log entries into display items. Each item gets a parent hierarchy, and a
 * first line (the title) and second line (what changed) from its card and page.
 * `LoadChangeLogItems` fills every item eagerly and shares a card cache, so each card is
 * downloaded once. The other loader only attaches hierarchies, and `FillVisibleChangeLogItem` can
 * fill those items later one at a time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AldeLin.Card;
using AldeLin.Configuration.Ini;
using AldeLin.Database;
using AldeLin.Model.Configuration;
using AldeLin.Offline;
using AldeLin.Resources.Strings;
using AldeLin.WebService.Exceptions;

namespace AldeLin.Synchronization
{
    public class ChangeLogItemLoader
    {
        public IList<VisibleChangeLogItem> LoadChangeLogItems(UploadNeededType uploadNeededType)
        {
            IList<KeyValuePair<ChangeLogItem, ChangeLogHierarchyItem>> changeLogItemsWithHierarchy = SessionManager.Instance.DatabaseManager.GetChangeLogItemsWithHierarchy(uploadNeededType);
            List<VisibleChangeLogItem> result = new List<VisibleChangeLogItem>(changeLogItemsWithHierarchy.Count);
            // Per-call cache keyed by card identity. A null value records a card already found to
            // be missing.
            Dictionary<UnifiedCardId, Card.Card> cards = new Dictionary<UnifiedCardId, Card.Card>();

            foreach (KeyValuePair<ChangeLogItem, ChangeLogHierarchyItem> pair in changeLogItemsWithHierarchy)
            {
                VisibleChangeLogItem visibleChangeLogItem = new VisibleChangeLogItem(pair.Key);
                FillVisibleChangeLogItem(visibleChangeLogItem, pair.Value, cards, false);
                // Marked filled even when the fill returned early because its card was missing.
                visibleChangeLogItem.Filled = true;
                result.Add(visibleChangeLogItem);

            }

            return result;
        }

        public IList<VisibleChangeLogItem> LoadChangeLogItemsWithoutModifiedValues(UploadNeededType uploadNeededType)
        {
            IList<ChangeLogItem> changeLogItems = SessionManager.Instance.DatabaseManager.GetChangeLogItems(uploadNeededType, false);
            List<VisibleChangeLogItem> result = new List<VisibleChangeLogItem>(changeLogItems.Count);

            foreach (ChangeLogItem item in changeLogItems)
            {
                VisibleChangeLogItem visibleChangeLogItem = new VisibleChangeLogItem(item);
                // A negative `HierarchyId` means the item has no parent, so no hierarchy is looked
                // up.
                if (visibleChangeLogItem.HierarchyId >= 0)
                {
                    visibleChangeLogItem.ParentHierarchy = SessionManager.Instance.DatabaseManager.GetHierarchyItems(visibleChangeLogItem.HierarchyId);
                }
                result.Add(visibleChangeLogItem);
            }

            return result;
        }

        /// <summary>
        /// No cache is used here, so each call may download the card again.
        /// </summary>
        public void FillVisibleChangeLogItem(VisibleChangeLogItem visibleChangeLogItem, bool forceFillFirstSecondLine)
        {
            FillVisibleChangeLogItem(visibleChangeLogItem, null, null, forceFillFirstSecondLine);
        }

        public void FillVisibleChangeLogItem(VisibleChangeLogItem visibleChangeLogItem, ChangeLogHierarchyItem hierachyItem, IDictionary<UnifiedCardId, Card.Card> cards, bool forceFillFirstSecondLine)
        {
            // An existing `ParentHierarchy` is kept. A supplied `hierachyItem` is preferred over a
            // database lookup.
            if (visibleChangeLogItem.HierarchyId >= 0 && visibleChangeLogItem.ParentHierarchy == null)
            {
                if (hierachyItem == null)
                    visibleChangeLogItem.ParentHierarchy = SessionManager.Instance.DatabaseManager.GetHierarchyItems(visibleChangeLogItem.HierarchyId);
                else
                    visibleChangeLogItem.ParentHierarchy = hierachyItem;
            }

            Page page = SessionManager.Instance.Configuration.GetPageByName(visibleChangeLogItem.PageName);
            Card.Card card = null;
            UnifiedCardId unifiedCardId = null;
            bool alreadyFound = false;
            if (cards != null)
            {
                unifiedCardId = new UnifiedCardId(visibleChangeLogItem);
                alreadyFound = cards.TryGetValue(unifiedCardId, out card);
            }
            if (card == null)
            {
                // A cached key with a null card means an earlier load failed, so the item is left
                // unfilled instead of retrying.
                if (alreadyFound)
                    return;

                try
                {
                    // Only `CardNotFoundException` is absorbed; any other failure from the
                    // download propagates to the caller.
                    card = new CardDownloader().Load(new CardLoadParam(page, visibleChangeLogItem.CardId)).Current.Card;
                    if (cards != null)
                        cards[unifiedCardId] = card;
                }
                catch (CardNotFoundException)
                {
                    if (cards != null)
                        cards[unifiedCardId] = null;
                    return;
                }
            }

            // Lines are recomputed when forced, or when either one is missing; otherwise existing
            // text is kept.
            if (forceFillFirstSecondLine || (string.IsNullOrEmpty(visibleChangeLogItem.FirstLine) || string.IsNullOrEmpty(visibleChangeLogItem.SecondLine)))
            {
                visibleChangeLogItem.FirstLine = CreateFirstLine(card, visibleChangeLogItem.ParentHierarchy, visibleChangeLogItem.Type);
                visibleChangeLogItem.SecondLine = CreateSecondLine(page, visibleChangeLogItem.ModifiedValues, visibleChangeLogItem.Type);
            }
        }

        /// <summary>
        /// `card` must be non-null, since `card.Page` is read on every handled path. Any change-log
        /// type not listed throws.
        /// </summary>
        public static string CreateFirstLine(Card.Card card, ChangeLogHierarchyItem parentHierarchy, CLType type)
        {
            if (type == CLType.Creation)
            {
                // A creation with no parent uses the page's list title without card data; one
                // under a parent uses a list title built from the card.
                if (parentHierarchy == null)
                    return List.ListTitleHelper.GetTitle(card.Page, null);
                return GetTitle(card.Page, card, true);
            }

            if (type == CLType.Deletion
                || type == CLType.Update
                || type == CLType.FunctionCall
                || type == CLType.BlobUpload
                || type == CLType.BlobDeletion
                || type == CLType.OnOpen
                || type == CLType.OnClose)
                return GetTitle(card.Page, card, false);

            throw new Exception("First line calculation: unhandled changelog type = " + type);
        }

        public static string CreateSecondLine(Page page, IList<ChangeLogModifiedValue> modifiedValues, CLType type)
        {
            if (type == CLType.Creation)
            {
                return string.Format(Strings.CHANGE_LOG_ITEM_CREATE_SECOND_LINE, page.LocalizedName);
            }

            if (type == CLType.Deletion)
            {
                return string.Format(Strings.CHANGE_LOG_ITEM_DELETE_SECOND_LINE, page.LocalizedName);
            }

            if (type == CLType.Update)
            {
                System.Text.StringBuilder sb = new System.Text.StringBuilder();
                // Only values still awaiting upload are shown.
                IList<ChangeLogModifiedValue> filteredModifiedValues = modifiedValues.Where(mv => mv.IsUploadNeeded).ToList();

                for (int i = 0; i < filteredModifiedValues.Count; i++)
                {
                    ChangeLogModifiedValue modifiedValue = filteredModifiedValues[i];
                    if (modifiedValue.IsUploadNeeded)
                    {
                        Field field = page.GetFieldByName(modifiedValue.FieldName);
                        // Uses the stored caption if present, otherwise the field's localized
                        // name. Nulls print as empty text. For example, Qty changing from 1 to 2
                        // gives `Qty : 1 -> 2`.
                        sb.AppendFormat("{0} : {1} -> {2}", modifiedValue.FieldCaption ?? field.LocalizedName, modifiedValue.OriginalVisibleValue == null ? string.Empty : modifiedValue.OriginalVisibleValue, modifiedValue.NewVisibleValue == null ? string.Empty : modifiedValue.NewVisibleValue);
                        // A newline goes between entries but not after the last, so two changes
                        // give exactly two lines.
                        if (i < filteredModifiedValues.Count - 1)
                            sb.AppendLine();
                    }
                }

                return sb.ToString();
            }

            if (type == CLType.FunctionCall)
            {
                // Function calls and blob changes expect at least one modified value and describe
                // only the first one.
                ChangeLogModifiedValue modifiedValue = modifiedValues[0];
                Field field = page.GetFieldByName(modifiedValue.FieldName);
                return string.Format(Strings.CHANGE_LOG_ITEM_FUNCTION_PREFIX, modifiedValue.FieldCaption ?? field.LocalizedName);
            }

            if (type == CLType.BlobUpload)
            {
                ChangeLogModifiedValue modifiedValue = modifiedValues[0];
                Field field = page.GetFieldByName(modifiedValue.FieldName);
                return string.Format(Strings.CHANGE_LOG_ITEM_IMAGE_PREFIX, modifiedValue.FieldCaption ?? field.LocalizedName);
            }

            if (type == CLType.BlobDeletion)
            {
                ChangeLogModifiedValue modifiedValue = modifiedValues[0];
                Field field = page.GetFieldByName(modifiedValue.FieldName);
                // Blob deletion reuses the delete wording, but names the field instead of the
                // page.
                return string.Format(Strings.CHANGE_LOG_ITEM_DELETE_SECOND_LINE, modifiedValue.FieldCaption ?? field.LocalizedName);
            }

            if (type == CLType.OnOpen)
            {
                return string.Format(Strings.CHANGE_LOG_ITEM_FUNCTION_PREFIX, page.OnOpenFunctionName);
            }

            if (type == CLType.OnClose)
            {
                return string.Format(Strings.CHANGE_LOG_ITEM_FUNCTION_PREFIX, page.OnCloseFunctionName);
            }

            throw new Exception("Second line calculation: unhandled changelog type = " + type);
        }

        /// <summary>
        /// Creation titles come from the list title helper; all other types use the card title
        /// helper. A null card falls back to a title built from the page alone.
        /// </summary>
        static string GetTitle(Page page, Card.Card card, bool isCreation)
        {
            if (isCreation)
            {
                if (card == null)
                    return List.ListTitleHelper.GetTitle(page, null);
                return List.ListTitleHelper.GetTitle(page, card, null);
            }

            if (card == null)
                return Card.CardTitleHelper.GetTitle(page);
            return Card.CardTitleHelper.GetTitle(card);
        }
    }
}

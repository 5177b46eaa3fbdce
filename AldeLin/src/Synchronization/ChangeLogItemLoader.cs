/*
 * Builds the display form of stored change log items. Each item is wrapped, its parent and child
 * hierarchy chains are attached, the card it refers to is loaded, and a title (first line) and a
 * change description (second line) are computed. LoadChangeLogItems reads the items with their
 * hierarchies in one query and shares a card cache across the batch, so items for the same card
 * load it once. The short FillVisibleChangeLogItem overload works without a cache and reads
 * hierarchies from the database itself. CreateFirstLine and CreateSecondLine branch on the change
 * type and throw for a type they do not handle.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using AldeLin.Card;
using AldeLin.Database;
using AldeLin.List;
using AldeLin.Model.Configuration;
using AldeLin.Offline;
using AldeLin.Resources.Strings;
using AldeLin.WebService;
using AldeLin.WebService.Exceptions;
using AldeLin.Utils;

namespace AldeLin.Synchronization
{
    public class ChangeLogItemLoader
    {
        public ChangeLogItemLoader()
        {
        }

        /// <summary>
        /// Fills every item, including both lines, and marks it Filled; the cards dictionary lives
        /// only for this call.
        /// </summary>
        public IList<VisibleChangeLogItem> LoadChangeLogItems(UploadNeededType uploadNeededType)
        {
            IList<ChangeLogItemWithHierarchies> changeLogItemWithHierarchiesList = SessionManager.Instance.DatabaseManager.GetChangeLogItemsWithHierarchies(uploadNeededType);
            IList<VisibleChangeLogItem> changeLogItems = new List<VisibleChangeLogItem>(changeLogItemWithHierarchiesList.Count);
            IDictionary<UnifiedCardId, AldeLin.Card.Card> cards = new Dictionary<UnifiedCardId, AldeLin.Card.Card>();
            foreach (ChangeLogItemWithHierarchies item in changeLogItemWithHierarchiesList)
            {
                VisibleChangeLogItem visibleChangeLogItem = new VisibleChangeLogItem(item.ChangeLogItem);
                FillVisibleChangeLogItem(visibleChangeLogItem, item.ParentHierachyItem, item.ChildHierachyItem, cards, false);
                visibleChangeLogItem.Filled = true;
                changeLogItems.Add(visibleChangeLogItem);
            }
            return changeLogItems;
        }

        /// <summary>
        /// Lighter load: attaches only the parent hierarchy, loads no card, computes no lines and
        /// does not set Filled.
        /// </summary>
        public IList<VisibleChangeLogItem> LoadChangeLogItemsWithoutModifiedValues(UploadNeededType uploadNeededType)
        {
            IList<ChangeLogItem> changeLogItems = SessionManager.Instance.DatabaseManager.GetChangeLogItems(uploadNeededType, false);
            IList<VisibleChangeLogItem> visibleChangeLogItems = new List<VisibleChangeLogItem>(changeLogItems.Count);
            foreach(ChangeLogItem changeLogItem in changeLogItems)
            {
                VisibleChangeLogItem visibleChangeLogItem = new VisibleChangeLogItem(changeLogItem);
                // The hierarchy lookup runs only for a HierarchyId of 0 or more.
                if (visibleChangeLogItem.HierarchyId >= 0)
                {
                    visibleChangeLogItem.ParentHierarchy = SessionManager.Instance.DatabaseManager.GetHierarchyItems(visibleChangeLogItem.HierarchyId);
                }
                visibleChangeLogItems.Add(visibleChangeLogItem);
            }
            return visibleChangeLogItems;
        }

        // First & second line calculation
        public void FillVisibleChangeLogItem(VisibleChangeLogItem visibleChangeLogItem, bool forceFillFirstSecondLine)
        {
            // With null hierarchies and no cache, the full overload reads both hierarchies from
            // the database and loads the card without caching it.
            FillVisibleChangeLogItem(visibleChangeLogItem, null, null, null, forceFillFirstSecondLine);
        }

        public void FillVisibleChangeLogItem(VisibleChangeLogItem visibleChangeLogItem, ChangeLogHierarchyItem hierarchyItem, ChangeLogHierarchyItem childHierarchyItem, IDictionary<UnifiedCardId, AldeLin.Card.Card> cards, bool forceFillFirstSecondLine)
        {
            // A hierarchy already attached is kept; otherwise the preloaded one is used, with a
            // database read when none was passed.
            if (visibleChangeLogItem.HierarchyId >= 0 && visibleChangeLogItem.ParentHierarchy == null)
            {
                if (hierarchyItem == null)
                    visibleChangeLogItem.ParentHierarchy = SessionManager.Instance.DatabaseManager.GetHierarchyItems(visibleChangeLogItem.HierarchyId);
                else
                    visibleChangeLogItem.ParentHierarchy = hierarchyItem;
            }
            if (visibleChangeLogItem.ChildHierarchyId >= 0 && visibleChangeLogItem.ChildParentHierarchy == null)
            {
                if (childHierarchyItem == null)
                    visibleChangeLogItem.ChildParentHierarchy = SessionManager.Instance.DatabaseManager.GetHierarchyItems(visibleChangeLogItem.ChildHierarchyId);
                else
                    visibleChangeLogItem.ChildParentHierarchy = childHierarchyItem;
            }
            Page page = SessionManager.Instance.Configuration.GetPageByName(visibleChangeLogItem.PageName);

            //no dataset are referred
            if (visibleChangeLogItem.Type == CLType.ListRefresh)
            {
                // ListRefresh needs no card; CreateFirstLine then returns the page's localized
                // name. Existing lines are kept unless forced or one of them is empty, and both
                // are recomputed together.
                if (forceFillFirstSecondLine || string.IsNullOrEmpty(visibleChangeLogItem.FirstLine) || string.IsNullOrEmpty(visibleChangeLogItem.SecondLine))
                {
                    visibleChangeLogItem.FirstLine = CreateFirstLine(null, page, visibleChangeLogItem.ParentHierarchy, visibleChangeLogItem.Type);
                    visibleChangeLogItem.SecondLine = CreateSecondLine(page, visibleChangeLogItem.ModifiedValues, visibleChangeLogItem.Type);
                }
                return;
            }

            AldeLin.Card.Card siblingCard = null;
            bool contans = false;
            // The cache maps a card id to its loaded card, or to null when an earlier load found
            // no card.
            if (cards != null)
            {
                UnifiedCardId unifiedCardId = new UnifiedCardId(visibleChangeLogItem);
                contans = cards.TryGetValue(unifiedCardId, out siblingCard);
            }
            if (siblingCard == null)
            {
                // A cached null records an earlier failed load, so the item is left unfilled
                // without another download. Example: three items for a card that no longer exists
                // cause one load attempt; the other two return here.
                if (contans)
                    return;

                try
                {
                    CardDownloader cardDownloader = new CardDownloader();
                    CardLoadParam param = new CardLoadParam(page, visibleChangeLogItem.CardId);
                    // Loads the card for the item's page and card id; any exception other than
                    // CardNotFoundException reaches the caller.
                    ModificationResult result = cardDownloader.Load(param);
                    siblingCard = result.Current.Card;
                    if (cards != null)
                    {
                        UnifiedCardId unifiedCardId = new UnifiedCardId(visibleChangeLogItem);
                        cards[unifiedCardId] = siblingCard;
                    }
                }
                catch (CardNotFoundException)
                {
                    // Caching null lets later items for the same card skip the load.
                    if (cards != null)
                    {
                        UnifiedCardId unifiedCardId = new UnifiedCardId(visibleChangeLogItem);
                        cards[unifiedCardId] = null;
                    }
                    // An item whose card cannot be found keeps its old first and second lines.
                    return;
                }
            }

            if (forceFillFirstSecondLine || string.IsNullOrEmpty(visibleChangeLogItem.FirstLine) || string.IsNullOrEmpty(visibleChangeLogItem.SecondLine))
            {
                visibleChangeLogItem.FirstLine = CreateFirstLine(siblingCard, page, visibleChangeLogItem.ParentHierarchy, visibleChangeLogItem.Type);
                visibleChangeLogItem.SecondLine = CreateSecondLine(page, visibleChangeLogItem.ModifiedValues, visibleChangeLogItem.Type);
            }
        }

        /// <summary>
        /// card is dereferenced for every type except ListRefresh, so it must be non-null there;
        /// page is used only for ListRefresh.
        /// </summary>
        public static string CreateFirstLine(AldeLin.Card.Card card, Page page, ChangeLogHierarchyItem parentHierarchy, CLType type)
        {
            if(type == CLType.Creation)
            {
                // With no parent hierarchy, the title is the list title of the card's page alone;
                // with one, it is built from the card itself.
                if (parentHierarchy == null)
                    return ListTitleHelper.GetTitle(card.Page, null);
                else
                    return GetTitle(card.Page, card, true);
            }
            else if (type == CLType.Deletion || type == CLType.Update || type == CLType.FunctionCall || type == CLType.BlobUpload 
                || type == CLType.BlobDeletion || type == CLType.OnOpen || type == CLType.OnClose || type == CLType.CardRefresh)
            {
                return GetTitle(card.Page, card, false);
            }
            else if (type == CLType.ListRefresh)
            {
                return page.LocalizedName;
            }

            // Any other type is rejected rather than given an empty line.
            throw new Exception("First line calculation: unhandled changelog type = " + type.ToString());
        }

        public static string CreateSecondLine(Page page, IList<ChangeLogModifiedValue> modifiedValues, CLType type)
        {
            if(type == CLType.Creation)
            {
                return string.Format(Strings.CHANGE_LOG_ITEM_CREATE_SECOND_LINE, page.LocalizedName);
            }
            else if(type == CLType.Deletion)
            {
                return string.Format(Strings.CHANGE_LOG_ITEM_DELETE_SECOND_LINE, page.LocalizedName);
            }
            else if(type == CLType.Update)
            {
                // Builds one line per modified value that still needs upload, as caption : old ->
                // new, with a line break only between entries. Example: Qty 1 to 2 and Price 5 to
                // 6 give "Qty : 1 -> 2" and "Price : 5 -> 6" on two lines; with none left the
                // result is an empty string.
                StringBuilder modifyValueText = new StringBuilder();
                IList<ChangeLogModifiedValue> upModifiedValues = modifiedValues.Where(mv => mv.IsUploadNeeded).ToList();
                for (int i = 0; i < upModifiedValues.Count; ++i)
                {
                    ChangeLogModifiedValue mv = upModifiedValues[i];
                    if (mv.IsUploadNeeded)
                    {
                        Field field = page.GetFieldByName(mv.FieldName);
                        // A stored caption wins over the field's localized name; a null old or new
                        // value shows as empty text.
                        modifyValueText.AppendFormat("{0} : {1} -> {2}",
                                                     mv.FieldCaption ?? field.LocalizedName,
                                                     mv.OriginalVisibleValue == null ? string.Empty : mv.OriginalVisibleValue,
                                                     mv.NewVisibleValue == null ? string.Empty : mv.NewVisibleValue);
                        if (i < upModifiedValues.Count - 1)
                            modifyValueText.AppendLine();
                    }
                }
                return modifyValueText.ToString();
            }
            else if(type == CLType.FunctionCall || type == CLType.BlobUpload || type == CLType.BlobDeletion)
            {
                string fieldText;
                // Only the first modified value names the field; with none, the text falls back to
                // "Unknown field".
                if (modifiedValues != null && modifiedValues.Count > 0)
                {
                    ChangeLogModifiedValue mv = modifiedValues[0];
                    Field field = page.GetFieldByName(mv.FieldName);
                    fieldText = mv.FieldCaption ?? field.LocalizedName;
                }
                else
                    fieldText = "Unknown field";

                if (type == CLType.FunctionCall)
                    return string.Format(Strings.CHANGE_LOG_ITEM_FUNCTION_PREFIX, fieldText);
                if (type == CLType.BlobUpload)
                    return string.Format(Strings.CHANGE_LOG_ITEM_IMAGE_PREFIX, fieldText);
                // BlobDeletion reuses the deletion format with the field text in place of the page
                // name.
                return string.Format(Strings.CHANGE_LOG_ITEM_DELETE_SECOND_LINE, fieldText);
            }
            else if(type == CLType.OnOpen)
            {
                return string.Format(Strings.CHANGE_LOG_ITEM_FUNCTION_PREFIX, page.OnOpenFunctionName);
            }
            else if(type == CLType.OnClose)
            {
                return string.Format(Strings.CHANGE_LOG_ITEM_FUNCTION_PREFIX, page.OnCloseFunctionName);
            }
            else if(type == CLType.CardRefresh)
            {
                return Strings.CARD_REFRESH;
            }
            else if(type == CLType.ListRefresh)
            {
                return Strings.LIST_REFRESH;
            }

            throw new Exception("Second line calculation: unhandled changelog type = " + type.ToString());
        }

        /// <summary>
        /// Creation titles come from the list title helper and other types from the card title
        /// helper; a null card falls back to a page-only title.
        /// </summary>
        private static string GetTitle(Page page, AldeLin.Card.Card card, bool isCreation)
        {
            string title;
            if (isCreation)
            {
                if (card == null)
                    title = ListTitleHelper.GetTitle(page, null);
                else
                    title = ListTitleHelper.GetTitle(page, card, null);
            }
            else
            {
                if (card == null)
                    title = CardTitleHelper.GetTitle(page);
                else
                    title = CardTitleHelper.GetTitle(card, false);
            }
            return title;
        }
    }
}

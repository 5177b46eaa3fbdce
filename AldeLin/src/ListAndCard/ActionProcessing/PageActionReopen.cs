/*
 * Reopens the chain of pages that leads to a change-log item which failed to synchronize, so the
 * item appears within its parents. Reopen closes pages through PageActionClose from index 2 and
 * builds a ChangeLogOpenInfo cursor over the item's hierarchy. ReopenCard and ReopenList then call
 * each other. Each call appends one page at the current opened count and advances the cursor. The
 * chain ends when the change-log item itself opens as a SyncFailed card. Parent cards open as
 * SyncFailedParent, and intermediate lists open read-only. Their predefined filters are computed
 * from the parent card and handed to the next card. A load failure calls PageInfosManager.Close(2)
 * and rethrows the error wrapped with the change-log item.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AldeLin.ViewModelController;
using AldeLin.Synchronization;
using AldeLin.Model;
using AldeLin.Model.Configuration;
using AldeLin.Card;
using AldeLin.Offline;
using AldeLin.WebService.Exceptions;
using AldeLin.List;
using AldeLin.List.Filter;
using AldeLin.Barcode;
using AldeLin.Resources.Strings;
using AldeLin.Utils;

namespace AldeLin.ListAndCard.ActionProcessing
{
    class PageActionReopen : PageActionBase
    {
        public PageActionReopen(IList<PageControllerBase> controllers, IProgressView progressView) : base(controllers, progressView)
        { }

        public void Reopen(VisibleChangeLogItem item)
        {
            ProgressView.ProgressMessage = Strings.PLEASE_WAIT;

            // A false result ends the reopen without opening anything.
            if (!new PageActionClose(InitParams).Close(2, false))
                return; //There is no visible context

            ChangeLogOpenInfo openInfo = new ChangeLogOpenInfo(item);

            // When the platform does not reopen failed parents, the cursor skips straight to the
            // change-log item, so only that card is opened.
            if (!MNPlatform.Inst.PlatformBehavior.ReopenFailedParents)
            {
                while (!openInfo.IsCurrentItemChangeLog)
                    openInfo.MoveToNext();
            }

            // If the current entry is neither the change-log item nor a hierarchy entry with a
            // page name, nothing is opened.
            if (openInfo.IsCurrentItemChangeLog || openInfo.CurrentHierarchyItem.PageName != null)
                ReopenCard(openInfo, null);
        }

        /// <summary>
        /// Recursive: each call opens one card and then moves on. Recursion ends on the change-log
        /// item, which opens as the failed card the user repairs (its toolbar restarts, reverts or
        /// uploads the change); parent cards open as its read-only parents.
        /// </summary>
        private void ReopenCard(ChangeLogOpenInfo openInfo, IList<FilterCriteria> predefinedFilters)
        {
            Card.Card card;
            try
            {
                CardDownloader cd = new CardDownloader();

                Page page = SessionManager.Instance.Configuration.GetPageByName(openInfo.CurrentPageName);

                // An offline id marks a locally created card. Its local base copy is always loaded
                // first.
                if (openInfo.CurrentUnifiedCardId.IsOffline) //new card
                {
                    var atBaseCard = cd.Load(new CardLoadParam(page, openInfo.CurrentUnifiedCardId.CardId)).Current.Card;

                    // A creation entry opens the local card as loaded, because the server holds no
                    // copy of it yet.
                    if (openInfo.IsCurrentItemChangeLog && openInfo.CurrentChangLogItem.Type == CLType.Creation)
                        card = atBaseCard;
                    else
                    {
                        if (openInfo.IsCurrentItemChangeLog)
                        {
                            IList<FilterCriteria> filters;
                            try
                            {
                                // Filters come first from the copy in the backup database. If that
                                // card is not found there, they come from the local base card. If
                                // that also fails, both errors are logged and the first not-found
                                // exception is rethrown.
                                filters = cd.Load(new CardLoadParam(page, openInfo.CurrentUnifiedCardId.CardId) { DbManager = SessionManager.Instance.BackupDatabaseManager}).Current.Card.GetFilters();
                            }
                            catch (CardNotFoundException ex)
                            {
                                Trace.LogError(ex);
                                try
                                {
                                    filters = atBaseCard.GetFilters();
                                }
                                catch (Exception ex2)
                                {
                                    Trace.LogError(ex2);
                                    throw ex;
                                }
                            }

                            // ForceOnline downloads the server state with the change-log item's
                            // modified values applied.
                            card = cd.LoadOrDownload(new CardDownloadParam(page)
                            {
                                ProgressView = ProgressView,
                                ListPage = page,
                                Filters = filters,
                                ModifiedValues = openInfo.CurrentChangLogItem.ModifiedValues,
                                ForceOnline = true,
                                DownloadCacheableImages = true
                            }).Current.Card;
                        }
                        else
                        {
                            //downloaded card, but list was not downloaded
                            Page listPage = SessionManager.Instance.Configuration.GetPageByName(openInfo.CurrentHierarchyItem.ListPageName);

                            // A parent card created locally is fetched with its own filters under
                            // the list page named in the hierarchy entry.
                            card = cd.LoadOrDownload(new CardDownloadParam(page)
                            {
                                ProgressView = ProgressView,
                                ListPage = listPage,
                                Filters = atBaseCard.GetFilters(),
                                DownloadCacheableImages = true
                            }).Current.Card;
                        }
                    }
                }
                else
                {
                    // Cards with an online id are downloaded directly by key.
                    card = cd.Download(page, openInfo.CurrentUnifiedCardId.Key);
                }
            }
            catch (Exception ex)
            {
                PageInfosManager.Close(2);
                throw new SynchronizationReopeningException(ex, openInfo.ChangeLogItem);
            }

            // The page type and parent hierarchy depend on whether this card is the change-log
            // item. The change-log item takes the hierarchy stored on the item; a parent takes its
            // hierarchy entry's parent.
            CardPageInfo cardPageInfo = AddCardPage(PageInfosManager.GetOpenedCount(),
                TagNameHelper.GetCardTagNameByCard(card), 
                openInfo.IsCurrentItemChangeLog ? CardControllerType.SyncFailed : CardControllerType.SyncFailedParent, card,
                openInfo.IsCurrentItemChangeLog ? openInfo.CurrentChangLogItem.ParentHierarchy : openInfo.CurrentHierarchyItem.ParentHierarchy,
                CardTitleHelper.GetTitle(card, true), AddType.AddedExisting, false, false, null, ListAndCardControllerBase.FavoriteMenu.No, null, false, null);
            // Non-null only when this card is reached through ReopenList, which passes the filters
            // it used for the list.
            cardPageInfo.PredefinedFilters = predefinedFilters;
            
            // The failed card carries the change-log item, and the recursion stops here.
            if (openInfo.IsCurrentItemChangeLog)
                cardPageInfo.FailedChangeLogItem = openInfo.ChangeLogItem;
            else 
            {
                openInfo.MoveToNext();

                // The next entry opens as a card when it names a page. Otherwise a child list is
                // opened under the card just added.
                if (openInfo.IsCurrentItemChangeLog || openInfo.CurrentHierarchyItem.PageName != null)
                    ReopenCard(openInfo, null);
                else
                    ReopenList(openInfo, card);
            }
        }

        private void ReopenList(ChangeLogOpenInfo openInfo, Card.Card card)
        {
            Field parentField;
            Page parentPage;
            // Derives the child list's predefined filters, and outputs the parent field and the
            // page to list, from the card and the current hierarchy entry.
            IList<FilterCriteria> predefinedFilters = FilterHelper.CalculateChildListPredefinedFilter(card, openInfo.CurrentHierarchyItem, out parentField, out parentPage);

            IList<ListItem> listItems;
            try
            {
                listItems = new ListDownloader().LoadOrDownload(new ListDownloadParam(parentPage)
                {
                    ProgressView = ProgressView,
                    PredefinedFilters = predefinedFilters,
                    ParentCardHierarchyItem = openInfo.PreviousHierarchyItem, 
                    ForceDownload = true,
                    IsConnectedOffline = IsStartedInConnectedOfflineMode
                });
            }
            catch (Exception ex)
            {
                PageInfosManager.Close(2);
                throw new SynchronizationReopeningException(ex, openInfo.ChangeLogItem);
            }

            // The list filter holds only the predefined criteria, each wrapped as a Predefined
            // entry.
            List.Filter.ListFilter listFilter = new List.Filter.ListFilter(predefinedFilters.Select(pf => new ListFilterCriteria(pf, ListFilterType.Predefined, false)).ToList(), null);

            IList<IList<BarcodeFieldInfo>> barcodeFieldInfos;
            Field barcodingField;
            ListController.CollectBarcodeFields(parentPage, listFilter, null, out barcodeFieldInfos, out barcodingField);

            ListQuickFilterSettings listQuickFilterSettings = PageActionBase.CreateListQuickFilterSettings(parentPage, openInfo.PreviousHierarchyItem, null);

            ListPageInfo addedListPageInfo = new ListPageInfo(new ListPageInfoConstructorParam(
                PageInfosManager.GetOpenedCount(), parentPage, TagNameHelper.GetListTagNameByPage(parentPage), listItems, listFilter, barcodeFieldInfos, barcodingField, 
                listQuickFilterSettings) { 
                    HierarchyItem = openInfo.CurrentHierarchyItem.ParentHierarchy, 
                    IsAdded = true, 
                    HasFavoriteMenu = ListAndCardControllerBase.FavoriteMenu.No,
                    ParentFieldCaption = ListAndCardPageInfo.GetFieldCaptionByFC(null, parentField),
                    SelectionInfo = new ListSelectionInfo() { MultiSelectMode = false },
                });            
            // Intermediate lists are read-only. They exist only to place the failed item in
            // context.
            addedListPageInfo.ReadOnly = true;
            
            PageInfosManager.Add(addedListPageInfo);

            // The cursor advances past the list, and the next card receives the same predefined
            // filters.
            openInfo.MoveToNext();
            ReopenCard(openInfo, predefinedFilters);
        }
    }
}

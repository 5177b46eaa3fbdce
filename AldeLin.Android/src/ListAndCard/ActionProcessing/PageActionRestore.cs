/*
 * Rebuilds the stack of open pages from a saved PagesState, one page index at a time. Restore sets
 * the index to the home page (0) and starts a chain: ProcessNext moves to the next index and hands
 * it to AddList, AddCard or AddSynchPage. Each of those registers a page info with
 * PageInfosManager, then calls ProcessNext again, passing its own hierarchy item as the next
 * page's parent. The chain ends at the first index with no saved list or card, except that index 1
 * may hold the sync page. Every page's selection and focus flags come from comparing saved indices
 * with _PageIndex, so it must already point at the page being built.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AldeLin.Card;
using AldeLin.Card.FieldValues;
using AldeLin.Database;
using AldeLin.Favorite;
using AldeLin.List;
using AldeLin.List.Filter;
using AldeLin.Model;
using AldeLin.Model.Configuration;
using AldeLin.Offline;
using AldeLin.Resources.Strings;
using AldeLin.State;
using AldeLin.Synchronization;
using AldeLin.Utils;
using AldeLin.ViewModelController;

namespace AldeLin.ListAndCard.ActionProcessing
{
    public class PageActionRestore : PageActionOpen
    {
        /// <summary>
        /// Index of the page being restored: 0 for home, raised by one in each ProcessNext call;
        /// the Is... properties and SetSelectionInfo read it.
        /// </summary>
        private int _PageIndex;
        /// <summary>
        /// Saved state for the whole restore, set once by Restore and read by every later step.
        /// </summary>
        private PagesState _State;
        /// <summary>
        /// When false, lists that have saved filters and no InitialRefresh get an empty item list
        /// instead of being loaded or downloaded.
        /// </summary>
        private bool _LoadLists;

        /// <summary>
        /// These five properties each compare one saved page index with _PageIndex, so they answer
        /// only for the page being built right now.
        /// </summary>
        private bool IsPageSelected
        {
            get { return _State.SelectedIndex == _PageIndex; }
        }

        private bool IsFirstVisiblePage
        {
            get { return _State.FirstVisibleIndex == _PageIndex; }
        }

        private bool IsLastUserSetBarcodeFocus
        {
            get { return _State.LastUserSetBarcodeFocusPageIndex == _PageIndex; }
        }

        private bool IsCurrentFocusedPage
        {
            get { return _State.CurrentFocusedPageIndex == _PageIndex; }
        }

        private bool IsLastUserSetFocusedPage
        {
            get { return _State.LastUserSetFocusedPageIndex == _PageIndex; }
        }

        public PageActionRestore(IList<PageControllerBase> controllers, IProgressView progressView)
            : base(controllers, progressView)
        {
        }

        /// <summary>
        /// Runs synchronously through recursion, so when it returns, or when
        /// CreationCanceledException leaves it from AddCard, every page the chain reached has been
        /// added.
        /// </summary>
        public void Restore(PagesState state, bool loadLists)
        {
            _ProgressView.ProgressMessage = Strings.PLEASE_WAIT;
            // _PageIndex must be 0 before SetSelectionInfo below, so that the home flags are
            // computed for index 0.
            _PageIndex = 0;
            _State = state;
            _LoadLists = loadLists;

            // Home is page 0 and is already open, so it only gets selection flags and its saved
            // focused row; no page info is added for it.
            var homeInfo = PageInfosManager.GetOpened(0);
            SetSelectionInfo(homeInfo);
            homeInfo.FocusedRowIndex = state.HomeState.FocusedRowIndex;
            
            // A focus result with no target is queued ahead of all restored pages.
            Result.Items.Add(new SetFocusResultItem(null));
            // Home has no hierarchy item, so the first restored page gets no parent.
            ProcessNext(null);
        }
        
        /// <summary>
        /// Advances to the next index and restores it. Lists are checked before cards, so an index
        /// saved in both is restored as a list. Example: Lists has 1 and Cards has 2 and 4; indices
        /// 1 and 2 are restored, index 3 ends the chain, and 4 is never reached.
        /// </summary>
        private void ProcessNext(ChangeLogHierarchyItem parentHierarchyItem)
        {
            _PageIndex++;

            if (_State.Lists.ContainsKey(_PageIndex))
            {
                AddList(_State.Lists[_PageIndex], parentHierarchyItem);
                return;
            }
            if (_State.Cards.ContainsKey(_PageIndex))
            {
                AddCard(_State.Cards[_PageIndex], parentHierarchyItem);
                return;
            }

            // The sync page is restored only directly after home; if index 1 holds neither a list
            // nor a card and there is no sync state, nothing after home is restored.
            if (_PageIndex == 1 && _State.SynchronizationState != null)
            {
                AddSynchPage(_State.SynchronizationState.IsPendingOnlySet);
            }
        }
        
        /// <summary>
        /// Builds a ListPageInfo for the saved list, looking up the page named in the state in the
        /// session configuration.
        /// </summary>
        private void AddList(ListState state, ChangeLogHierarchyItem parentHierarchyItem)
        {
            var page = SessionManager.Instance.Configuration.GetPageByName(state.PageName);
            var currentParentHierarchyItem = CreateParentHierarchyItem(state.ParentHierarchyItem, parentHierarchyItem);

            ListFilter listFilter;
            IList<ListItem> listItems = null;
            // With no saved filters of either kind, the list gets an empty filter and null items,
            // and nothing is loaded here.
            if (state.PredefinedFilters == null && state.ConfiguredFilters == null)
            {
                listFilter = new ListFilter();
            }
            else
            {
                listItems = DownloadListItems(page, state, currentParentHierarchyItem, out listFilter);
            }

            // A saved favorite id switches the favorite menu to HideFromFavorites and is passed
            // on; without one the menu offers AddToFavorites.
            var listInfo = new ListPageInfo(_PageIndex, state.TagName, page, listItems,
                listFilter, null,
                GetCreationFilters(page, listFilter), currentParentHierarchyItem, true, state.OpenedByDefaultDrillDown,
                false, null,
                state.FavoriteId.HasValue ? ListAndCardControllerBase.FavoriteMenu.HideFromFavorites : ListAndCardControllerBase.FavoriteMenu.AddToFavorites,
                state.FavoriteId.HasValue ? new FavoriteId(state.FavoriteId.Value) : null,
                state.ParentFieldCaption);
            listInfo.ReadOnly = state.ReadOnly;

            SetSelectionInfo(listInfo);
            listInfo.HasBarcodeFocus = state.HasBarcodeFocus;
            listInfo.IsLastUserSetBarcodeFocus = IsLastUserSetBarcodeFocus;
            listInfo.FocusedRowIndex = state.FocusedRowIndex;
            PageInfosManager.Add(listInfo);

            // The list's own hierarchy item (null when the state has none) becomes the parent for
            // the next page.
            ProcessNext(currentParentHierarchyItem);
        }

        /// <summary>
        /// Rebuilds the predefined and configured criteria from the saved state, returns them
        /// through filter, and decides how the items are obtained. A kind with no saved filters
        /// reaches the new ListFilter as null.
        /// </summary>
        private IList<ListItem> DownloadListItems(Page page, ListState state, ChangeLogHierarchyItem currentParentHierarchyItem, out ListFilter filter)
        {
            var allCriteriaFilters = new List<ListFilterCriteria>();
            
            List<ListFilterCriteria> pagePredefinedCriteriaFilters = null;
            if (state.PredefinedFilters != null)
            {
                pagePredefinedCriteriaFilters = new List<ListFilterCriteria>();
                foreach (var stateFilter in state.PredefinedFilters)
                {
                    var field = page.GetFieldByName(stateFilter.Filter);
                    var pagePredefFieldValue = FieldValueFactory.Create(field);
                    pagePredefFieldValue.SetReal(stateFilter.Criteria, false);
                    pagePredefinedCriteriaFilters.Add(new ListFilterCriteria(field, pagePredefFieldValue, stateFilter.SearchType, stateFilter.Type, stateFilter.IsOwn, stateFilter.IsPagePredefined));
                }

                allCriteriaFilters.AddRange(pagePredefinedCriteriaFilters);
            }
            
            // Only the first saved filter marked IsOwn matters: its Type drives a single
            // AddOwnCriteria call, however many own filters were saved.
            var stateOwnPredefFilters = state.PredefinedFilters != null ? state.PredefinedFilters.FirstOrDefault(pf => pf.IsOwn) : null;
            if (stateOwnPredefFilters != null)
            {
                if (pagePredefinedCriteriaFilters == null)
                {
                    pagePredefinedCriteriaFilters = new List<ListFilterCriteria>();
                }

                OwnFilterHelper.AddOwnCriteria(pagePredefinedCriteriaFilters, page, isPagePredefined:true, filterType:stateOwnPredefFilters.Type);
            }

            List<ListFilterCriteria> configuredCriteriaFilters = null;
            if (state.ConfiguredFilters != null)
            {
                configuredCriteriaFilters = new List<ListFilterCriteria>();
                foreach (var stateFilter in state.ConfiguredFilters)
                {
                    var field = page.GetFieldByName(stateFilter.Filter);
                    var confPredefFieldValue = FieldValueFactory.Create(field);
                    confPredefFieldValue.SetReal(stateFilter.Criteria, true);
                    configuredCriteriaFilters.Add(new ListFilterCriteria(field, confPredefFieldValue, stateFilter.SearchType, stateFilter.Type, stateFilter.IsOwn, stateFilter.IsPagePredefined));
                }

                allCriteriaFilters.AddRange(configuredCriteriaFilters);
            }

            // As above, the first own configured filter's Type drives one AddOwnCriteria call on
            // the configured list.
            var stateOwnConfigFilters = state.ConfiguredFilters != null ? state.ConfiguredFilters.FirstOrDefault(pf => pf.IsOwn) : null;
            if (stateOwnConfigFilters != null)
            {
                if (configuredCriteriaFilters == null)
                {
                    configuredCriteriaFilters = new List<ListFilterCriteria>();
                }

                OwnFilterHelper.AddOwnCriteria(configuredCriteriaFilters, page, isPagePredefined:true, filterType:stateOwnConfigFilters.Type);
            }

            filter = new ListFilter(pagePredefinedCriteriaFilters, configuredCriteriaFilters);

            IList<ListItem> listItems;
            // Three outcomes: null when the saved list asks for an initial refresh, loaded or
            // downloaded items when lists are to be loaded, and an empty list otherwise;
            // InitialRefresh wins over _LoadLists.
            if (state.InitialRefresh)
            {
                listItems = null;
            }
            else if (_LoadLists)
            {
                // With a saved sync state the download is forced; otherwise ForceDownload keeps
                // its default. Both calls pass copies of the real filter values and the list's
                // parent hierarchy item.
                if (_State.SynchronizationState != null)
                {
                    listItems = new ListDownloader().LoadOrDownload(new ListDownloadParam(page) { ProgressView = _ProgressView, PredefinedFilters = filter.RealPredefinedCopies, ConfiguredFilters = filter.RealConfiguredCopies, ParentCardHierarchyItem = currentParentHierarchyItem, ForceDownload = true, IsConnectedOffline = false });
                }
                else
                {
                    listItems = new ListDownloader().LoadOrDownload(new ListDownloadParam(page) { ProgressView = _ProgressView, PredefinedFilters = filter.RealPredefinedCopies, ConfiguredFilters = filter.RealConfiguredCopies, ParentCardHierarchyItem = currentParentHierarchyItem, IsConnectedOffline = false });
                }
            }
            else
            {
                listItems = new List<ListItem>();
            }

            return listItems;
        }

        /// <summary>
        /// Rebuilds one saved card page. It obtains the Card by creating, loading or downloading
        /// it, depending on the card type and page. It then replays saved edits and workflow stage
        /// states onto the card and registers a CardPageInfo.
        /// </summary>
        private void AddCard(CardState state, ChangeLogHierarchyItem parentHierarchyItem)
        {
            _ProgressView.ProgressMessage = Strings.PLEASE_WAIT;

            Page page = SessionManager.Instance.Configuration.GetPageByName(state.PageName);
            Page listPage = state.ListPageName == null
                ? null
                : SessionManager.Instance.Configuration.GetPageByName(state.ListPageName);
            OfflineCardId offlineCardId = null;
            if (state.OfflineCardId != null)
            {
                offlineCardId = new OfflineCardId(state.OfflineCardId.Value);
            }
            ChangeLogHierarchyItem currentParentHierarchyItem = CreateParentHierarchyItem(state.ParentHierarchyItem,
                parentHierarchyItem);

            // Context for card creation: the last opened card and, if one exists, the card listed
            // just before it, nearest first.
            var currentHierarchy = new List<Card.Card>();
            CardPageInfo parentCardInfo = PageInfosManager.GetOpenedCards().LastOrDefault();
            if (parentCardInfo != null)
            {
                currentHierarchy.Add(parentCardInfo.Card);
                CardPageInfo parentCardInfo2 = PageInfosManager.GetOpenedCards().TakeWhile(ci => ci != parentCardInfo).LastOrDefault();
                if (parentCardInfo2 != null)
                {
                    currentHierarchy.Add(parentCardInfo2.Card);
                }
            }

            IList<ListFilterCriteria> predefFilters = new List<ListFilterCriteria>();
            // The last opened list's predefined criteria are later copied onto the card info; with
            // no open list, an empty list is used.
            ListPageInfo parentListInfo = PageInfosManager.GetOpenedLists().LastOrDefault();
            if (parentListInfo != null)
            {
                predefFilters = parentListInfo.Filter.Predefined;
            }

            var filters = new List<FilterCriteria>();
            // Saved card filters become criteria on the card's own page, each matched to a field
            // by name.
            foreach (var stateFilter in state.Filters)
            {
                var field = page.GetFieldByName(stateFilter.Filter);
                var fieldValue = FieldValueFactory.Create(field);
                fieldValue.SetReal(stateFilter.Criteria, true);
                filters.Add(new FilterCriteria(field, fieldValue, stateFilter.SearchType));
            }

            ChangeLogItem failedChangeLogItem = null;
            bool creationCanceled = false;
            Card.Card card;
            // Card-type cards on offline pages get a new card when no offline id was saved;
            // otherwise the stored card is loaded, skipping deleted ones. Online pages are handled
            // in the else branch.
            if (state.Type == CardControllerType.Card)
            {
                if (page.IsOffline)
                {
                    if (offlineCardId == null)
                    {
                        card =
                            new CardCreator().Create(page, listPage, currentHierarchy, filters, currentParentHierarchyItem, _ProgressView, false, out creationCanceled).Current.Card;
                    }
                    else
                    {
                        card =
                            new CardDownloader().Load(new CardLoadParam(page, offlineCardId) {NotDeletedOnly = true}).Current.Card;
                    }
                }
                else
                {
                    // An online card is downloaded only if every key field has a filter with a
                    // value; otherwise a new card is created. Example: keys A and B with a valued
                    // filter only for A leads to creation. A page with no key fields counts as
                    // fully keyed.
                    bool filtersContainAllKeys = true;
                    foreach (var keyField in page.Fields.Where(field => field.IsKeyField))
                    {
                        var keyFilter = filters.Where(filter => filter.Field.Name == keyField.Name).FirstOrDefault();
                        if (keyFilter == null || !keyFilter.FieldValue.HasValue)
                        {
                            filtersContainAllKeys = false;
                            break;
                        }
                    }

                    if (!filtersContainAllKeys)
                    {
                        card =
                            new CardCreator().Create(page, listPage, currentHierarchy, filters, currentParentHierarchyItem, _ProgressView, false, out creationCanceled)
                                .Current.Card;
                    }
                    else
                    {
                        card =
                            new CardDownloader().LoadOrDownload(new CardDownloadParam(page) { ProgressView = _ProgressView, ListPage = listPage, Filters = filters, DownloadCacheableImages = true, IsConnectedOffline = false }).Current.Card;
                    }
                }
            }
            else if (state.Type == CardControllerType.Report)
            {
                card =
                            new CardDownloader().LoadOrDownload(new CardDownloadParam(page) { ProgressView = _ProgressView, ListPage = listPage, Filters = filters, DownloadCacheableImages = true, IsConnectedOffline = false }).Current.Card;
            }
            else
            {
                // For other types, the failed change-log entry is looked up by id in the first
                // open sync page; without a saved id or a sync page it stays null.
                if (state.FailedChangeLogItemId != null)
                {
                    SyncPageInfo syncInfo =
                        PageInfosManager.GetAllOpened().Where(ri => ri is SyncPageInfo).Cast<SyncPageInfo>().FirstOrDefault();
                    if (syncInfo != null)
                    {
                        IList<VisibleChangeLogItem> logItems = syncInfo.ChangeLogItems;
                        failedChangeLogItem =
                            logItems.Where(ci => ci.Id == state.FailedChangeLogItemId.Value).FirstOrDefault();
                    }
                }

                // A SyncFailed card whose change-log entry is not on the sync page restored earlier
                // is not restored, and the chain stops here.
                if (state.Type == CardControllerType.SyncFailed && failedChangeLogItem == null)
                {
                    return;
                }

                // A failed creation is loaded by its saved offline id without downloading. A
                // failed change of another type is downloaded with the entry's modified values,
                // using the card page itself as list page.
                if (state.Type == CardControllerType.SyncFailed &&
                    failedChangeLogItem.Type == CLType.Creation)
                {
                    card =
                        new CardDownloader().Load(new CardLoadParam(page, offlineCardId) { NotDeletedOnly = true }).Current.Card;
                }
                else if (state.Type == CardControllerType.SyncFailed)
                {
                    card =
                            new CardDownloader().LoadOrDownload(new CardDownloadParam(page) { ProgressView = _ProgressView, ListPage = page, Filters = filters, ModifiedValues = failedChangeLogItem.ModifiedValues, DownloadCacheableImages = true, IsConnectedOffline = false }).Current.Card;
                }
                else
                {
                    // Remaining types download like a report; any failed entry matched above is
                    // still stored on the card info.
                    card =
                            new CardDownloader().LoadOrDownload(new CardDownloadParam(page) { ProgressView = _ProgressView, ListPage = listPage, Filters = filters, DownloadCacheableImages = true, IsConnectedOffline = false }).Current.Card;
                }

            }

            // Saved field edits are replayed onto the card items matched by field name; if several
            // edits share a name, only the first is applied. Items without a saved edit keep the
            // values just obtained.
            foreach (var item in card.Items)
            {
                var modifiedItem = state.ModifiedItems.Where(mi => mi.FieldName == item.Field.Name).FirstOrDefault();
                if (modifiedItem != null)
                {
                    item.SetRestoredValues(modifiedItem.ValueRealOriginal, modifiedItem.ValueRealModified, true);
                    item.GetVisibleValue();
                }
            }

            // Workflow state is rebuilt as field name to stage to FieldState; a later entry with
            // the same field name or stage replaces an earlier one.
            var wizardsStates = new Dictionary<string, Dictionary<uint, WorkflowWizardHelper.FieldState>>();
            if (state.WorkFlowState != null &&  state.WorkFlowState.FieldStates != null)
            {
                foreach (var workFlowFieldStates in state.WorkFlowState.FieldStates)
                {
                    var fieldStates = new Dictionary<uint, WorkflowWizardHelper.FieldState>();
                    foreach (var fieldState in workFlowFieldStates.StageStates)
                    {
                        fieldStates[fieldState.Stage] = new WorkflowWizardHelper.FieldState(fieldState.IsMandatory, fieldState.IsValidated, fieldState.MandatoryState);
                    }
                    wizardsStates[workFlowFieldStates.FieldName] = fieldStates;
                }
            }

            // A card saved without a workflow state gets stage 0 and zero counts.
            var cardInfo = new CardPageInfo(_PageIndex, state.TagName, state.Type, card,
                currentParentHierarchyItem,
                null, AddType.AddedExisting, state.OpenedByDefaultDrillDown, false, null,
                state.FavoriteId.HasValue ? ListAndCardControllerBase.FavoriteMenu.HideFromFavorites : ListAndCardControllerBase.FavoriteMenu.AddToFavorites,
                state.FavoriteId.HasValue ? new FavoriteId(state.FavoriteId.Value) : null,
                state.NavigationPossible,
                state.SelectedCacheableImageIndex,
                wizardsStates, state.WorkFlowState?.CurrentStage ?? 0, state.WorkFlowState?.PreviousClickedCount ?? 0, state.WorkFlowState?.StageRestarted ?? 0);
            // ToList makes a new list of the same criteria objects, so later additions to the
            // parent list's filter do not reach the card info.
            cardInfo.PredefinedFilters = predefFilters.Cast<FilterCriteria>().ToList();
            cardInfo.FailedChangeLogItem = failedChangeLogItem;

            // Flags come from the saved indices compared with this card's _PageIndex.
            SetSelectionInfo(cardInfo);
            cardInfo.HasBarcodeFocus = state.HasBarcodeFocus;
            cardInfo.BarcodeFocusFieldName = state.BarcodeFocusFieldName;
            cardInfo.IsLastUserSetBarcodeFocus = IsLastUserSetBarcodeFocus;
            cardInfo.FocusedRowIndex = state.FocusedRowIndex;
            PageInfosManager.Add(cardInfo);
            
            // A cancelled creation still leaves its card page registered. The exception then stops
            // the chain before any later page and propagates out of Restore.
            if (creationCanceled)
            {
                throw new CreationCanceledException();
            }

            ProcessNext(currentParentHierarchyItem);
        }

        /// <summary>
        /// Adds the sync page with the change-log items to show; the pending-only flag picks
        /// OnlyUploadingNow over UploadingNow and is also kept on the page info.
        /// </summary>
        private void AddSynchPage(bool isPendingOnlySet)
        {
            _ProgressView.ProgressMessage = Strings.PLEASE_WAIT;

            var synchInfo = new SyncPageInfo(_PageIndex,
                PageModificationType.Added,
                new ChangeLogItemLoader().LoadChangeLogItems(isPendingOnlySet ? UploadNeededType.OnlyUploadingNow : UploadNeededType.UploadingNow), isPendingOnlySet);
            SetSelectionInfo(synchInfo);
            PageInfosManager.Add(synchInfo);
            // The sync page carries no hierarchy item, so the page after it starts without a
            // parent.
            ProcessNext(null);
        }

        /// <summary>
        /// Turns a saved hierarchy state into a ChangeLogHierarchyItem chained to the parent built
        /// for the previous page. A null state gives null, and the parent is then dropped.
        /// </summary>
        private static ChangeLogHierarchyItem CreateParentHierarchyItem(ParentHierarchyItemState currentHierarchyState, ChangeLogHierarchyItem parentHierarchyItem)
        {
            if (currentHierarchyState == null) { return null; }

            ChangeLogHierarchyItem currentParentHierarchyItem = new ChangeLogHierarchyItem();

            currentParentHierarchyItem.Id = currentHierarchyState.Id;
            // A UnifiedCardId is set only with a page name and a card id or key; its offline flag
            // is read from that page's configuration. Example: a PageName set with CardId 7 and
            // Key null gives an id with OfflineCardId 7 and no key.
            if (!string.IsNullOrEmpty(currentHierarchyState.PageName) && (currentHierarchyState.CardId != null || currentHierarchyState.Key != null))
            {
                currentParentHierarchyItem.UnifiedCardId = new UnifiedCardId(
                    currentHierarchyState.PageName,
                    currentHierarchyState.CardId != null ? new OfflineCardId((int)currentHierarchyState.CardId) : null,
                    currentHierarchyState.Key,
                    SessionManager.Instance.Configuration.GetPageByName(currentHierarchyState.PageName).IsOffline);
            }
            currentParentHierarchyItem.PageName = currentHierarchyState.PageName;
            currentParentHierarchyItem.ListPageName = currentHierarchyState.ListPageName;
            currentParentHierarchyItem.FieldName = currentHierarchyState.FieldName;
            currentParentHierarchyItem.RelationNo = currentHierarchyState.RelationNo;
            // Without a parent (the first page, or the page after the sync page) the item is a
            // root.
            if (parentHierarchyItem != null)
            {
                currentParentHierarchyItem.ParentHierarchyId = parentHierarchyItem.Id;
                currentParentHierarchyItem.ParentHierarchy = parentHierarchyItem;
            }
            return currentParentHierarchyItem;
        }

        /// <summary>
        /// Does the same conversion as the configured-filter loop in DownloadListItems, but adds no
        /// own-filter criteria. state.ConfiguredFilters must not be null, since foreach over null
        /// throws NullReferenceException.
        /// </summary>
        public static List<ListFilterCriteria> CreateConfiguredFilters(Page page, ListState state)
        {
            var configuredCriteriaFilters = new List<ListFilterCriteria>();
            foreach (var stateFilter in state.ConfiguredFilters)
            {
                var field = page.GetFieldByName(stateFilter.Filter);
                var confPredefFieldValue = FieldValueFactory.Create(field);
                confPredefFieldValue.SetReal(stateFilter.Criteria, true);
                configuredCriteriaFilters.Add(new ListFilterCriteria(field, confPredefFieldValue, stateFilter.SearchType, stateFilter.Type, stateFilter.IsOwn, stateFilter.IsPagePredefined));
            }

            return configuredCriteriaFilters;
        }

        /// <summary>
        /// Must run after _PageIndex is set for pageInfo's page, since all four flags compare saved
        /// indices with it. Each index is used once per restore, so each flag can land on at most
        /// one page.
        /// </summary>
        private void SetSelectionInfo(PageInfo pageInfo)
        {
            pageInfo.IsSelected = IsPageSelected;
            pageInfo.IsFirstVisible = IsFirstVisiblePage;
            pageInfo.IsCurrentFocused = IsCurrentFocusedPage;
            pageInfo.IsLastUserSetFocused = IsLastUserSetFocusedPage;
        }

    }
}

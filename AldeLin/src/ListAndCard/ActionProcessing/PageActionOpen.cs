/*
 * Opens pages on the app's page stack: cards chosen from a list row, a calendar entry, a favorite,
 * a lookup field or a page directly, as well as lists, lookup lists and the sync page. Most entry
 * points follow the same order. They check the online call for the target page, then close every
 * page from the target index onward with PageActionClose and stop if that returns false. They then
 * load or download data through CardDownloader or ListDownloader, build a page info, add it
 * through AddCardPage or PageInfosManager.Add, and finally run field control. Static helpers build
 * lookup-list results, insert an empty row and work out which row is selected.
 */
using AldeLin.Barcode;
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
using AldeLin.WebService.Exceptions;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;

namespace AldeLin.ListAndCard.ActionProcessing
{
    [SuppressMessage("ReSharper", "ConditionIsAlwaysTrueOrFalse")]
    public class PageActionOpen : PageActionBase
    {
        /// <summary>
        /// Both constructors only hand their arguments to PageActionBase, which supplies
        /// ProgressView, PageInfosManager, InitParams and Result to the methods below.
        /// </summary>
        public PageActionOpen(PageActionParams actionParams) : base(actionParams) { }
        public PageActionOpen(IList<PageControllerBase> controllers, IProgressView progressView) : base(controllers,
            progressView) { }

        #region OpenCardByListItem

        /// <summary>
        /// Same as the four-argument overload, with the default drill-down always opened.
        /// </summary>
        public void OpenCardByListItem(ListItem listItem, CardOpenByListItemParam param, bool isInitialCall)
        {
            OpenCardByListItem(listItem, param, isInitialCall, true);
        }

        /// <summary>
        /// Opens the card behind a list row at ListPageIndex + 1, replacing any pages after the
        /// list. A report list downloads the report, and any other list loads or downloads the
        /// row's card. Edited values of the row are copied into the card. If the row and the card
        /// disagree on any field, the list row is refreshed afterwards. Only the initial call
        /// records TypeInfo and runs field control.
        /// </summary>
        public void OpenCardByListItem(ListItem listItem, CardOpenByListItemParam param, bool isInitialCall, bool openDefaultDrillDown)
        {
            // this can be a heavy operation if it is needed to refresh the opened card from database.
            ProgressView.ProgressMessage = Strings.PLEASE_WAIT;
            // The online check happens before any page is closed, so nothing is lost if it throws.
            CheckOnlineCall(param.CardPage,
                DontAskOrRememberHelper.MakeSettingsId(DontAskOrRememberHelper.Id.OnlineCallOpenCardByListItem, param.CardPage));
            // Closes everything to the right of the list page. When Close returns false, nothing
            // is loaded or opened.
            if (!new PageActionClose(InitParams).Close(param.ListPageIndex + 1, false)) {
                return;
            }
            // Fetched after the close, because the close only removes pages above the list and
            // leaves this index in place.
            var listPageInfo = (ListPageInfo)PageInfosManager.GetOpened(param.ListPageIndex);

            ModificationResult modificationResult = null;
            string infoFromWebService = null;
            // On CardNotFoundException the error is logged. It becomes a generic exception with
            // the no-card message, unless a card is already held that the exception does not
            // belong to. In that case the original exception is rethrown.
            try {
                if (param.ListPage.IsReportPage) {
                    // report always downloads data
                    modificationResult = new CardDownloader().DownloadReport(ProgressView, param.CardPage, param.ListPage, param.CardHierarchyItem);
                } else {
                    // Identifies the card by the row's offline id and filters. Parent cards come
                    // from the list's hierarchy. Only cards that are not deleted are accepted, and
                    // the web service's info text comes back through infoFromWebService.
                    modificationResult = new CardDownloader().LoadOrDownload(new CardDownloadParam(param.CardPage) {
                        ProgressView = ProgressView,
                        ListPage = param.ListPage,
                        CardId = listItem.OfflineCardId,
                        Filters = listItem.GetFilters(),
                        DownloadCacheableImages = true,
                        CallOnOpenFunction = true,
                        NotDeletedOnly = true,
                        ParentCards = GetParentCards(param.ListPageIndex, param.ListHierarchyItem),
                        ParentHierarchy = param.CardHierarchyItem,
                        IsConnectedOffline = IsStartedInConnectedOfflineMode
                    }, out infoFromWebService);
                }
            } catch (CardNotFoundException ex) {
                Trace.LogError(ex);

                if (modificationResult != null && modificationResult.Current.Card != null &&
                    !ex.DoesBelongToCard(modificationResult.Current.Card)) {
                    // if it doesn't belong to the card probably the address is different.
                } else {
                    throw new Exception(Strings.ERROR_NO_CARD_IN_GETCARD);
                }
                throw;
            }

            // Stores the row identifier and list page info in TypeInfo only for the first call of
            // this action, not for repeated calls.
            if (isInitialCall) {
                TypeInfo.Parameter = new PageActionTypeInfoParamOpenCardByListItem(listItem.Identifier);
                TypeInfo.PageInfo = listPageInfo;
            }

            // deal with editable flow fields: only in case they are different to their real value.
            bool? listItemHasModifiedValue = null;
            // An edited row field is compared by its OriginalValue, and an unedited one by its
            // current Value, against the card's real modified value. For example, an unedited row
            // showing "5" for a card that loads "7" sets the flag.
            foreach (ListItemField listItemField in listItem.Values) {
                // Row fields with no matching card item are skipped.
                CardItem cardItem = modificationResult.Current.Card.GetCardItemByField(listItemField.Field);

                if (cardItem != null) {
                    var isChanged = listItemField.IsModified;
                    if (listItemHasModifiedValue == null) {
                        var cardItemValue = cardItem.ValueModified.GetReal();
                        if (isChanged &&
                            cardItemValue != listItemField.OriginalValue ||
                            (isChanged == false &&
                             cardItemValue != listItemField.Value)) {
                            listItemHasModifiedValue = true;
                        }
                    }

                    // Edited row values are restored into the card even after a difference has
                    // been found, so the card always shows what the user typed in the list.
                    if (listItemField.IsModified) {
                        cardItem.SetRestoredModifiedValue(listItemField.Value, false);
                    }
                }
            }

            // Set through the out parameter: false for report lists and true otherwise.
            var isNavigationPossible = false;
            CardPageInfo cardPageInfo = CreateCardPageInfo(param.ListPageIndex, param.ListPage,
                    modificationResult.Current.Card, param.CardHierarchyItem, out isNavigationPossible);
            // Carries over the barcode the list was filtered by, if any.
            cardPageInfo.BarcodeFromList = param.BarcodeFromList;
            AddCardPage(cardPageInfo, isNavigationPossible, openDefaultDrillDown, false, infoFromWebService);

            SpreadModificationResult(modificationResult, param.ListPageIndex - 1);

            // this has to be after the card was opened 
            if (listItemHasModifiedValue != null && 
                new ListItemsManager(listPageInfo, false).ModifyItem(modificationResult.Current.Card, 
                TagNameHelper.GetCardTagNameByListItem(listPageInfo.Page.RelatedPage, listItem))) {
                listPageInfo.SetModificationTypeToModified();
            }

            // Field control uses the card's index, which is one past the list page.
            if (isInitialCall) {
                ExecuteFieldControlWithOnOpenResultHandling(param.ListPageIndex + 1, infoFromWebService);
            }
        }

        /// <summary>
        /// Opens the card for a calendar entry as the first page. Unlike the other card openers,
        /// this one downloads before closing pages. The close reports its own modification result,
        /// which is spread before the new card is added. The card's own result is spread after the
        /// card is added.
        /// </summary>
        public void OpenCardOfCalendar(Page page, string key, OfflineCardId cardId)
        {
            ProgressView.ProgressMessage = Strings.PLEASE_WAIT;

            CheckOnlineCall(page,
                DontAskOrRememberHelper.MakeSettingsId(DontAskOrRememberHelper.Id.OnlineCallOpenCardByKey, page));

            string infoFromWebService;

            var modificationResult = new CardDownloader().LoadOrDownload(new CardDownloadParam(page) {
                ProgressView = ProgressView,
                CardId = cardId,
                Key = key,
                DownloadCacheableImages = true,
                CallOnOpenFunction = true,
                IsConnectedOffline = IsStartedInConnectedOfflineMode
            }, out infoFromWebService);

            ModificationResult modalModificationResult;
            // Close with an out parameter hands back what changed on the pages being closed, for
            // example on a modal card.
            if (!new PageActionClose(InitParams).Close(1, false, out modalModificationResult)) {
                return;
            }

            SpreadModificationResult(modalModificationResult, 1);
            AddCardPage(1, TagNameHelper.GetCardTagNameByCard(modificationResult.Current.Card), CardControllerType.Normal, modificationResult.Current.Card,
                null, null, AddType.AddedExisting, false, false, null, ListAndCardControllerBase.FavoriteMenu.Add, null, false, true, infoFromWebService);
            SpreadModificationResult(modificationResult, 1);

            ExecuteFieldControlWithOnOpenResultHandling(1, infoFromWebService);
        }


        /// <summary>
        /// Public form for callers that do not need the navigation flag.
        /// </summary>
        public static CardPageInfo CreateCardPageInfo(int listPageIndex, Page listPage, Card.Card card, ChangeLogHierarchyItem cardHierarchyItem)
        {
            bool isNavigationPossible;
            return CreateCardPageInfo(listPageIndex, listPage, card, cardHierarchyItem, out isNavigationPossible);
        }

        /// <summary>
        /// Builds the info for a card placed one past the list: listPageIndex 1 puts the card at 2.
        /// Report lists get the Report controller type and no navigation. Other lists get Normal
        /// and allow navigation.
        /// </summary>
        private static CardPageInfo CreateCardPageInfo(int listPageIndex, Page listPage, Card.Card card, ChangeLogHierarchyItem cardHierarchyItem, out bool isNavigationPossible)
        {
            isNavigationPossible = !listPage.IsReportPage;
            return PageActionBase.CreateCardPageInfo(listPageIndex + 1, TagNameHelper.GetCardTagNameByCard(card), listPage.IsReportPage ? CardControllerType.Report : CardControllerType.Normal, card, cardHierarchyItem, AddType.AddedExisting, false, true, FlowFieldListOpenType.WithScrollOrReplace, ListAndCardControllerBase.FavoriteMenu.Add, null, isNavigationPossible);
        }

        /// <summary>
        /// Opens a list as page 1. Data is loaded only when the page auto-refreshes on open or has
        /// a saved default filter, and downloaded only when isListRefreshNeeded is also true.
        /// Without a download the items list is null, or empty when loading was needed but no
        /// refresh was asked for.
        /// </summary>
        public void OpenList(Page page, bool isListRefreshNeeded)
        {
            // this can be a heavy operation if it is needed to refresh the opened card from database.
            ProgressView.ProgressMessage = Strings.PLEASE_WAIT;

            var savedFilter = FilterHelper.GetDefaultFilter(page.Name, null);

            // Example: a page without auto-refresh and without a saved filter opens with no items
            // and no online call.
            var loadingNeeded = page.AutoRefreshOnOpen || savedFilter != null;

            if (loadingNeeded && isListRefreshNeeded) {
                CheckOnlineCall(page,
                    DontAskOrRememberHelper.MakeSettingsId(DontAskOrRememberHelper.Id.OnlineCallOpenList, page));

            }
            if (!new PageActionClose(InitParams).Close(1, false)) {
                return;
            }

            ListFilter lastUsedListFilter;
            // The last-used filter option decides below whether the own criteria are added when no
            // saved filter exists.
            var lastUsedListFilterOption = SessionManager.Instance.LastUsedFilterOptionManager.GetDefault(page.Name, null);
            IList<ListItem> listItems = null;

            bool saveLastUsedListFilter = false;
            if (loadingNeeded) {
                ListFilter predefinedFilters = null;
                // With a saved filter, lastUsedListFilter holds the saved criteria.
                // predefinedFilters holds only the own and page predefined criteria and is the
                // fallback if downloading with the saved filter fails.
                if (savedFilter != null) {
                    lastUsedListFilter = new ListFilter(savedFilter.PredefinedFilters, savedFilter.ConfiguredFilters);

                    predefinedFilters = new ListFilter();
                    // The saved filter gets own criteria only when the page forces an own field.
                    // The fallback filter always gets them.
                    if (OwnFilterHelper.HasForcedOwnField(page)) {
                        OwnFilterHelper.AddOwnCriteria(lastUsedListFilter, page, ListFilterType.ConfiguredSingle);
                    }
                    OwnFilterHelper.AddOwnCriteria(predefinedFilters, page, ListFilterType.ConfiguredSingle);

                    FilterHelper.AddPagePredefinedFilters(page, predefinedFilters);
                } else {
                    lastUsedListFilter = new ListFilter();
                    // Own criteria are added when no last-used option exists, when that option
                    // included an own filter, or when the page forces an own field.
                    if (lastUsedListFilterOption == null || lastUsedListFilterOption.ConfiguredFilters.Any(f => f.IsOwn) || OwnFilterHelper.HasForcedOwnField(page)) {
                        OwnFilterHelper.AddOwnCriteria(lastUsedListFilter, page, ListFilterType.ConfiguredSingle);
                    }
                }

                FilterHelper.AddPagePredefinedFilters(page, lastUsedListFilter);
                // Without a refresh the list starts empty, and saveLastUsedListFilter stays false,
                // so unread tracking is skipped.
                if (isListRefreshNeeded) {
                    // The out argument replaces lastUsedListFilter with the fallback filter when
                    // the first download failed, so later steps use the filter that actually
                    // produced the items.
                    listItems = DownloadListWithRetry(page, lastUsedListFilter, predefinedFilters, null, out lastUsedListFilter);
                    saveLastUsedListFilter = true;
                } else {
                    listItems = new List<ListItem>();
                }
            } else {
                lastUsedListFilter = new ListFilter();
                if (lastUsedListFilterOption == null || lastUsedListFilterOption.ConfiguredFilters.Any(f => f.IsOwn) || OwnFilterHelper.HasForcedOwnField(page)) {
                    OwnFilterHelper.AddOwnCriteria(lastUsedListFilter, page, ListFilterType.ConfiguredSingle);
                }
                FilterHelper.AddPagePredefinedFilters(page, lastUsedListFilter);
            }

            IList<IList<BarcodeFieldInfo>> barcodeCombinedFields;
            Field barcodeCombinedTagAppropriateField;
            // Barcode fields are collected against the final applied filter.
            ListController.CollectBarcodeFields(page, lastUsedListFilter, null, out barcodeCombinedFields, out barcodeCombinedTagAppropriateField);

            // prepare page info
            var listQuickFilterSettings = CreateListQuickFilterSettingsWithLastUsedFilter(page, null, lastUsedListFilterOption);

            if (saveLastUsedListFilter) {
                HandleListUnreadStateTrackingForListItems(page, false, null, 1, lastUsedListFilter, listItems);
            }

            var listPageInfo = new ListPageInfo(new ListPageInfoConstructorParam(1, page,
                TagNameHelper.GetListTagNameByPage(page), listItems, lastUsedListFilter, barcodeCombinedFields, barcodeCombinedTagAppropriateField, listQuickFilterSettings) {
                CreationFilters = GetCreationFilters(page, lastUsedListFilter),
                IsAdded = true,
                SelectionInfo = new ListSelectionInfo() {
                    MultiSelectMode = false
                },
                IsMapMode = MNPlatform.Inst.PlatformBehavior.IsMapViewSupported && savedFilter != null && 
                    savedFilter.ViewType == ListViewType.Map
            });
            PageInfosManager.Add(listPageInfo);
        }

        /// <summary>
        /// Downloads with filter first. On any exception without a fallback, the exception
        /// propagates. With a fallback, the error text is shown in a message box and the download
        /// is repeated with filterWithoutDefault. appliedFilter reports which filter produced the
        /// items, and a second failure is not caught.
        /// </summary>
        private IList<ListItem> DownloadListWithRetry(Page page, ListFilter filter, ListFilter filterWithoutDefault, ChangeLogHierarchyItem hierarchyItem, out ListFilter appliedFilter)
        {
            try {
                appliedFilter = filter;

                return new ListDownloader().LoadOrDownload(new ListDownloadParam(page) {
                    ProgressView = ProgressView,
                    PredefinedFilters = filter.RealPredefined,
                    ConfiguredFilters = filter.RealConfigured,
                    IsConnectedOffline = IsStartedInConnectedOfflineMode
                });
            } catch (Exception ex) {
                if (filterWithoutDefault == null) {
                    throw;
                }

                // there was a problem with the default filter, retry with the filter from the web service
                ShowMessageBox(null, Strings.ERROR_TITLE, ex.Message, true);
                appliedFilter = filterWithoutDefault;

                return new ListDownloader().LoadOrDownload(new ListDownloadParam(page) {
                    ProgressView = ProgressView,
                    PredefinedFilters = filterWithoutDefault.RealPredefined,
                    ConfiguredFilters = filterWithoutDefault.RealConfigured,
                    IsConnectedOffline = IsStartedInConnectedOfflineMode
                });
            }
        }

        /// <summary>
        /// Opens a favorite as page 1. RFID pages are handed to PageActionRFID. Otherwise the
        /// stored criteria are turned into filter criteria, and the favorite is opened as a list, a
        /// card or a report according to its type.
        /// </summary>
        public void OpenFavorite(FavoriteId favoriteId)
        {
            FavoriteItem item = SessionManager.Instance.FavoritesManager.Get(favoriteId);
            Page page = SessionManager.Instance.Configuration.GetPageByName(item.PageName);

            if (page.IsRFIDPage) {
                new PageActionRFID(InitParams).OpenList(page);
                return;
            }

            // Defaults to the list setting. Card and report favorites switch it, so each type
            // remembers its own online-call answer.
            DontAskOrRememberHelper.Id onlineCallDontAskRememberSettings =
                DontAskOrRememberHelper.Id.OnlineCallOpenFavoriteList;
            if (item.Type == FavoriteItem.FavoriteType.List) {
                onlineCallDontAskRememberSettings = DontAskOrRememberHelper.Id.OnlineCallOpenFavoriteList;
            } else if (item.Type == FavoriteItem.FavoriteType.Card) {
                onlineCallDontAskRememberSettings = DontAskOrRememberHelper.Id.OnlineCallOpenFavoriteCard;
            } else if (item.Type == FavoriteItem.FavoriteType.Report) {
                onlineCallDontAskRememberSettings = DontAskOrRememberHelper.Id.OnlineCallOpenFavoriteReport;
            }

            CheckOnlineCall(page, DontAskOrRememberHelper.MakeSettingsId(onlineCallDontAskRememberSettings, page));
            
            if (!new PageActionClose(InitParams).Close(1, false)) {
                return;
            }

            ProgressView.ProgressMessage = Strings.PLEASE_WAIT;

            var filterCriterias = new List<ListFilterCriteria>();

            // filterCriterias could be null as well if there aren't any filter criterias stored for this
            // e.g string empty list is parsed as null
            if (item.FilterCriterias != null) {
                foreach (FilterCriteriaXml filterCriteria in item.FilterCriterias) {
                    Field field = null;
                    try {
                        field = page.GetFieldByName(filterCriteria.Filter);
                    } catch (KeyNotFoundException exc) {
                        Trace.LogError(exc);
                        throw new FavoriteCardNoReachableException(item.Id);
                    }

                    IFieldValue fieldValue;

                    // The criterion is read as a real value first. If that throws, it is read as
                    // an editable value instead.
                    try {
                        fieldValue = FieldValueFactory.CreateWithRealValue(field, filterCriteria.Criteria, true);
                    } catch (Exception) {
                        fieldValue = FieldValueFactory.CreateWithEditableValue(field, filterCriteria.Criteria, true);
                    }

                    // Missing optional attributes default to a Predefined type, not own and not
                    // page-predefined.
                    filterCriterias.Add(new ListFilterCriteria(field, fieldValue, filterCriteria.SearchType,
                        filterCriteria.Type.HasValue ? filterCriteria.Type.Value : ListFilterType.Predefined,
                        filterCriteria.IsOwn.HasValue && filterCriteria.IsOwn.Value,
                        filterCriteria.IsPagePredefined.HasValue && filterCriteria.IsPagePredefined.Value));
                }
            }

            if (item.Type == FavoriteItem.FavoriteType.List) {
                // The favorite's own view type sets map mode, but a saved default filter overrides
                // it with its own view type.
                var listNeedsToBeOpenedInMapMode = item.ListViewType.HasValue &&
                item.ListViewType.Value == ListViewType.Map;

                // OwnSet adds the own criterion as a predefined one to the favorite's criteria.
                if (item.OwnSet.HasValue && item.OwnSet.Value) {
                    OwnFilterHelper.AddOwnCriteria(filterCriterias, page, true, ListFilterType.Predefined);
                }

                var savedFilter = FilterHelper.GetDefaultFilter(page.Name, item.Name);
                ListFilter predefinedFilters = null;

                ListFilter filter;
                // A saved filter is combined with the favorite's criteria added as predefined.
                // Without a saved filter, only the favorite's criteria are used.
                if (savedFilter != null) {
                    filter = new ListFilter(savedFilter.PredefinedFilters, savedFilter.ConfiguredFilters);
                    filter.AddPredefined(filterCriterias);

                    listNeedsToBeOpenedInMapMode = savedFilter.ViewType == ListViewType.Map;
                } else {
                    filter = new ListFilter(filterCriterias, null);
                }
                // The fallback for a failed download is an empty filter plus the page predefined
                // filters. It exists only when a saved filter or favorite criteria exist, and it
                // drops both of them.
                if (savedFilter != null || filterCriterias.Count > 0) {
                    predefinedFilters = new ListFilter();
                }

                FilterHelper.AddPagePredefinedFilters(page, filter);
                FilterHelper.AddPagePredefinedFilters(page, predefinedFilters);

                var listItems = DownloadListWithRetry(page, filter, predefinedFilters, null, out filter);
                IList<IList<BarcodeFieldInfo>> barcodeCombinedFields;
                Field barcodeCombinedTagAppropriateField;
                ListController.CollectBarcodeFields(page, filter, null, out barcodeCombinedFields, out barcodeCombinedTagAppropriateField);

                var lastUsedListFilterOption = SessionManager.Instance.LastUsedFilterOptionManager.GetDefault(page.Name, item.Name);
                var listQuickFilterSettings = CreateListQuickFilterSettingsWithLastUsedFilter(page, null, lastUsedListFilterOption);

                // Unread tracking is keyed by the favorite id.
                HandleListUnreadStateTrackingForListItems(page, false, favoriteId, 1, filter, listItems);

                var listPageInfo = new ListPageInfo(new ListPageInfoConstructorParam(1, page, 
                    TagNameHelper.GetListTagNameByFavoriteId(favoriteId), listItems, filter, barcodeCombinedFields, 
                    barcodeCombinedTagAppropriateField, listQuickFilterSettings) {
                    CreationFilters = GetCreationFilters(page, filter),
                    IsAdded = true,
                    HasFavoriteMenu = ListAndCardControllerBase.FavoriteMenu.Remove,
                    FavoriteId = favoriteId,
                    SelectionInfo = new ListSelectionInfo() {
                        MultiSelectMode = false
                    },
                    IsMapMode = MNPlatform.Inst.PlatformBehavior.IsMapViewSupported && listNeedsToBeOpenedInMapMode
                });
                PageInfosManager.Add(listPageInfo);
                return;
            }
            // Card favorites use their criteria as the card's filters. A CardNotFoundException
            // becomes FavoriteCardNoReachableException when no card is held or the exception
            // belongs to that card, and is rethrown otherwise.
            if (item.Type == FavoriteItem.FavoriteType.Card) {
                Card.Card card = null;
                string infoExtracted;

                try {
                    card =
                        new CardDownloader().LoadOrDownload(new CardDownloadParam(page) {
                            ProgressView = ProgressView,
                            Filters = filterCriterias.Cast<FilterCriteria>().ToList(),
                            DownloadCacheableImages = true,
                            CallOnOpenFunction = true,
                            IsConnectedOffline = IsStartedInConnectedOfflineMode
                        }, out infoExtracted).Current.Card;
                } catch (CardNotFoundException exc) {
                    if (card == null || exc.DoesBelongToCard(card)) {
                        throw new FavoriteCardNoReachableException(item.Id);
                    }
                    throw;
                }
                AddCardPage(1, null, CardControllerType.Normal, card, null, item.Name, AddType.AddedExisting, false, false, null,
                    ListAndCardControllerBase.FavoriteMenu.Remove, item, false, infoExtracted);
                ExecuteFieldControlWithOnOpenResultHandling(1, infoExtracted);
            }
            // Report favorites pass their criteria as modified values (field name plus real value)
            // with SetDefaultToModified. The report's field control runs without the web service
            // info.
            if (item.Type == FavoriteItem.FavoriteType.Report) {
                string infoExtracted;
                Card.Card card = new CardDownloader().LoadOrDownload(new CardDownloadParam(page) {
                    ProgressView = ProgressView,
                    ModifiedValues = filterCriterias.Select(f => new ChangeLogModifiedValue {
                        FieldName = f.Field.Name,
                        NewValue = f.FieldValue.GetReal(),
                    }).ToList(),
                    SetDefaultToModified = true,
                    DownloadCacheableImages = true,
                    CallOnOpenFunction = true,
                    IsConnectedOffline = IsStartedInConnectedOfflineMode
                }, out infoExtracted).Current.Card;
                AddCardPage(1, null, CardControllerType.Report, card, null, item.Name, AddType.AddedExisting, false, false, null,
                    ListAndCardControllerBase.FavoriteMenu.Remove, item, false, null);
                new PageActionFieldControl(InitParams).Execute();
            }
        }

        #endregion

        #region OpenLookupCard

        /// <summary>
        /// Opens the card a lookup field points to, after any pages right of the current card are
        /// closed. If a card with the same tag name is already open, nothing is added. Otherwise
        /// the new card goes to the end of the stack, and field control runs only on the initial
        /// call.
        /// </summary>
        public void OpenLookupCard(int cardPageIndex, CardItem item, bool initial)
        {
            CardPageInfo cardPageInfo = PageInfosManager.GetOpenedCard(cardPageIndex);
            	
			//First check online call  
            CheckOnlineCall(item.Relation.RelatedPage, 
                DontAskOrRememberHelper.MakeSettingsId(DontAskOrRememberHelper.Id.OnlineCallOpenLookupCard, cardPageInfo.Card.Page, item.Field, item.Relation.RelatedPage));
            
            if (!new PageActionClose(InitParams).Close(cardPageIndex + 1, false)) {
                return;
            }
            IList<FilterCriteria> typeLookupFilters;
            // Downloads by the field's modified value and returns the lookup filters that the tag
            // name is built from.
            Card.Card card = CardHierarchyBuilder.DownloadLookupCard(cardPageInfo.Card, item,
                CardItemValueType.Modified, onRelatedPage: true, isConnectedOffline: IsStartedInConnectedOfflineMode,
                progressView: ProgressView, predefinedFilters: out typeLookupFilters);

            string tagName = TagNameHelper.GetCardTagNameByFilters(card, item.Relation.RelatedPage.RelatedPage, typeLookupFilters);
            foreach (CardPageInfo it in PageInfosManager.GetOpenedCards()) {
                if (it.TagName == tagName) {
                    // the card is already opened
                    return;
                }
            }

            // The open count is used as the index, so the card lands right after the last open
            // page.
            AddCardPage(PageInfosManager.GetOpenedCount(), tagName, CardControllerType.Normal, card, null, null,
                AddType.AddedExisting, false, false, null, ListAndCardControllerBase.FavoriteMenu.Add, null, false, null);
            if (initial) {
                new PageActionFieldControl(InitParams).Execute();
            }
        }

        #endregion

        #region OpenCard

        public void OpenCard(Page page)
        {
			//First check online call  
            CheckOnlineCall(page, 
                DontAskOrRememberHelper.MakeSettingsId(DontAskOrRememberHelper.Id.OnlineCallOpenCard, page));
            if (!new PageActionClose(InitParams).Close(1, false)) {
                return;
            }
            // this can be a heavy operation if it is needed to refresh the opened card from database.
            ProgressView.ProgressMessage = Strings.PLEASE_WAIT;
            ModificationResult modificationResult = null;
            string infoFromWebservice;
            var filter = new ListFilter(null, null);
            FilterHelper.AddPagePredefinedFilters(page, filter);
            try {
                modificationResult = new CardDownloader().LoadOrDownload(new CardDownloadParam(page) {
                    ProgressView = ProgressView,
                    DownloadCacheableImages = true,
                    Filters = filter.RealPredefinedCopies,
                    CallOnOpenFunction = true,
                    NotDeletedOnly = true,
                    IsConnectedOffline = IsStartedInConnectedOfflineMode
                }, out infoFromWebservice);
            } catch (CardNotFoundException ex) {
                Trace.LogError(ex);

                if (modificationResult != null && modificationResult.Current.Card != null &&
                    !ex.DoesBelongToCard(modificationResult.Current.Card)) {
                    // if it doesn't belong to the card probably the address is different.
                } else {
                    throw new Exception(Strings.ERROR_NO_CARD_IN_GETCARD);
                }

                throw;
            }

            AddCardPage(1, TagNameHelper.GetCardTagNameByCard(modificationResult.Current.Card),
                        CardControllerType.Normal, modificationResult.Current.Card, null,
                CardTitleHelper.GetTitle(modificationResult.Current.Card, true), AddType.AddedExisting, false, false, null,
                ListAndCardControllerBase.FavoriteMenu.No, null, false, infoFromWebservice);

            ExecuteFieldControlWithOnOpenResultHandling(1, infoFromWebservice);
        }

        #endregion

        /// <summary>
        /// Short form: the result is applied only to a visible card, with no owner rows and no
        /// forced reset.
        /// </summary>
        public void OpenLookupList(int cardPageIndex, CardItem cardItem, LookupListDialogState modalState, bool selectionNeeded, string caption, bool initial)
        {
            OpenLookupList(cardPageIndex, cardItem, modalState, selectionNeeded, initial, false, caption, null, false);
        }

        /// <summary>
        /// Prepares a lookup list for a card field and queues it in Result.Items rather than
        /// opening a page. A function field, or a JS on-pressed field on an offline templated page,
        /// is executed first, but only when there are no owner rows or exactly one.
        /// </summary>
        public void OpenLookupList(int cardPageIndex, CardItem cardItem, LookupListDialogState modalState, bool selectionNeeded, bool initial, bool applyIfCardNotVisible, string caption, IList<ListItem> ownerListItems, bool forceShowReset)
        {
            CardPageInfo cardPageInfo = PageInfosManager.GetOpenedCard(cardPageIndex);
            ProgressView.ProgressMessage = Strings.PLEASE_WAIT;
            var functionOrOnPressed = cardItem.Field.IsFunction;
            var isOnPressedExecute = cardPageInfo.Page.IsOffline && cardPageInfo.Page.HasTemplate &&
                                     cardItem.Field.JSOnPressedDefined;

            CheckOnlineCall(cardItem.Relation.RelatedPage,
                DontAskOrRememberHelper.MakeSettingsId(DontAskOrRememberHelper.Id.OnlineCallOpenLookupList, cardPageInfo.Card.Page, cardItem.Field, cardItem.Relation.RelatedPage));

            // With several owner rows, the function or script is skipped, and the list is also
            // downloaded without the card's predefined filters.
            if ((functionOrOnPressed ||
                isOnPressedExecute) &&
                (ownerListItems == null || ownerListItems.Count == 1)) {
                try {
                    bool refreshExecuted = false;
                    if (functionOrOnPressed) {
                        new FunctionExecuter().Execute(cardPageInfo.Card.Page, cardItem.Field.Name, cardItem.Field.FunctionName, cardPageInfo.Card.Key, cardPageInfo.Card.GetFilters(), null);
                        // Only Refresh-type function fields mark the card for refresh and count as
                        // a refresh for field control.
                        if (cardItem.Field.MobileType == MobileType.Refresh) {
                            cardPageInfo.IsRefreshNeeded = true;
                            refreshExecuted = true;
                        }
                    } else if (isOnPressedExecute) {
                        var modificationResultDetail = new PageActionFunctionExecution(InitParams).ExecuteOnPressedScriptOrOperation(cardPageInfo, cardItem.Field, false, false, null);
                        HandleRefreshedCurrentCard(cardPageInfo, modificationResultDetail);
                        refreshExecuted = true;
                    }
                    if (initial && refreshExecuted) {
                        new PageActionFieldControl(InitParams).Execute();
                    }

                    // The executed function or script may have closed the card, and then no list
                    // is prepared.
                    if (!PageInfosManager.IsOpened(cardPageInfo)) {
                        return;
                    }
                } catch (CardNotFoundException ex) {
                    Trace.LogError(ex);

                    // When the missing card is this one, its page is closed before the generic
                    // no-card error is thrown.
                    if (ex.DoesBelongToCard(cardPageInfo.Card)) {
                        // in case this is a card page info close
                        new PageActionClose(InitParams).Close(cardPageIndex, true);
                        throw new Exception(Strings.ERROR_NO_CARD_IN_GETCARD);
                    } else {
                        throw;
                    }
                }
            }
            // The list is forced to download for SyncFailed cards. Configured filters are restored
            // from the modal state when one is given.
            LookupListResult lookupListResult = DownloadLookupList(cardPageInfo.Card, cardItem, (ownerListItems == null || ownerListItems.Count == 1) ? FilterHelper.GetCardPredefinedFilters(cardPageInfo.Card, cardItem.Relation) : null, onRelatedPage: true, forceDownload: (cardPageInfo.Type == CardControllerType.SyncFailed), selectionNeeded: selectionNeeded, configuredFilters: modalState != null ? PageActionRestore.CreateConfiguredFilters(cardItem.Relation.RelatedPage, modalState.ListState) : null, isConnectedOfflineEnabled: IsStartedInConnectedOfflineMode, progressView: ProgressView);
            Result.Items.Add(new LookupListResultItem(cardPageInfo, lookupListResult, applyIfCardNotVisible, caption, ownerListItems, forceShowReset));
        }

        /// <summary>
        /// Opens the first row's card hidden and prepares the lookup list on it with selection on
        /// and owner rows passed. The hidden card is always closed again in finally, even when
        /// preparing fails.
        /// </summary>
        public void OpenLookupListOnListItems(IList<ListItem> listItems, CardItem cardItem, CardOpenByListItemParam openParam, LookupListDialogState modalState, bool initial, string caption, bool forceShowReset)
        {
            CardPageInfo modalCardPageInfo = OpenAndHideCardByListItem(listItems[0], openParam);
            if (modalCardPageInfo == null) {
                return;
            }
            try {
                OpenLookupList(modalCardPageInfo.Index, cardItem, modalState, true, initial, true, caption, listItems, forceShowReset);
            } finally {
                new PageActionClose(InitParams).CloseFast(modalCardPageInfo.Index);
            }
        }

        /// <summary>
        /// Builds a ListPageInfo for a lookup field's related page. It is downloaded when
        /// card-derived filters exist, the related page auto-refreshes, or a saved filter exists.
        /// Otherwise only the filter is prepared and items stay null. The selected row comes back
        /// as an index when downloaded, and as raw values otherwise.
        /// </summary>
        public static LookupListResult DownloadLookupList(Card.Card card, CardItem cardItem, IList<FilterCriteria> predefinedFilters, bool onRelatedPage, bool forceDownload, bool selectionNeeded, IList<ListFilterCriteria> configuredFilters, bool isConnectedOfflineEnabled, IProgressView progressView)
        {
            Relation relation = cardItem.Relation;
            Page relatedPage = relation.RelatedPage;
            // Pages without a temporary offline key are downloaded online only.
            var onlineOnly = !relatedPage.HasTemporaryOfflineKey;

            List<string> selectedListItemInfos = CalculateLookupListSelectedValues(card, cardItem, selectionNeeded, relation);

            // The card's page and field are passed as the parent hierarchy for the download and
            // kept on the resulting page info.
            var cardHierarchyItem = new ChangeLogHierarchyItem();
            cardHierarchyItem.PageName = card.Page.Name;
            cardHierarchyItem.FieldName = cardItem.Field.Name;


            var savedFilter = FilterHelper.GetDefaultFilter(relatedPage.Name, card.Page.Name, cardItem.Field.Name, onRelatedPage, null, true);            
            var lastUsedListFilterOption = SessionManager.Instance.LastUsedFilterOptionManager.GetDefault(relatedPage.Name, card.Page.Name, cardItem.Field.Name, onRelatedPage, null);
            
            // set default filters
            if ((predefinedFilters != null && predefinedFilters.Count > 0) ||
                (relatedPage.AutoRefreshOnOpen || savedFilter != null)) {
                var predefinedFilterCriterias = new List<ListFilterCriteria>();
                ListFilter predefinedListFilters = null;
                // A fallback filter exists only with a saved filter. It starts from the
                // card-derived criteria, and own and page predefined criteria are added. Without a
                // saved filter, a failed download propagates.
                if (predefinedFilters != null) {
                    var predefinedListFilterCriterias = predefinedFilters.Select(pf => new ListFilterCriteria(pf, ListFilterType.Predefined, false)).ToList();
                    predefinedFilterCriterias.AddRange(predefinedListFilterCriterias);

                    if (savedFilter != null) {
                        predefinedListFilters = new ListFilter(predefinedListFilterCriterias, null);
                    }
                }

                var variableFilterCriterias = new List<ListFilterCriteria>();
                if (savedFilter != null) {
                    if (savedFilter.PredefinedFilters != null) {
                        predefinedFilterCriterias.AddRange(savedFilter.PredefinedFilters);
                    }

                    if (predefinedListFilters == null) {
                        predefinedListFilters = new ListFilter(null, null);
                    }
                    OwnFilterHelper.AddOwnCriteria(predefinedListFilters, relatedPage, ListFilterType.ConfiguredSingle);
                    FilterHelper.AddPagePredefinedFilters(relatedPage, predefinedListFilters);
                    // A forced own field adds the own criterion directly into the saved filter's
                    // configured list.
                    if (OwnFilterHelper.HasForcedOwnField(relatedPage)) {
                        OwnFilterHelper.AddOwnCriteria(savedFilter.ConfiguredFilters, relatedPage, false, ListFilterType.ConfiguredSingle);
                    }

                    if (savedFilter.ConfiguredFilters != null) {
                        variableFilterCriterias.AddRange(savedFilter.ConfiguredFilters);
                    }
                }

                // Passed configured filters replace a saved one on the same field name. For
                // example, a saved Status=Open and a passed Status=Closed leave only
                // Status=Closed. Only the first match is removed.
                if (configuredFilters != null) {
                    foreach (var configuredFilter in configuredFilters) {
                        var existingFilter = variableFilterCriterias.FirstOrDefault(f => f.Field.Name == configuredFilter.Field.Name);
                        if (existingFilter != null) {
                            variableFilterCriterias.Remove(existingFilter);
                        }
                        variableFilterCriterias.Add(configuredFilter);
                    }
                }

                ListFilter filter = new ListFilter(predefinedFilterCriterias, variableFilterCriterias);
                FilterHelper.AddPagePredefinedFilters(relatedPage, filter);

                // This checks the forced own field of the card's page, not the related page.
                if (lastUsedListFilterOption == null || lastUsedListFilterOption.ConfiguredFilters.Any(f => f.IsOwn) || OwnFilterHelper.HasForcedOwnField(card.Page)) {
                    OwnFilterHelper.AddOwnCriteria(filter, relatedPage, ListFilterType.ConfiguredSingle);
                }

                IList<ListItem> listItems;
                ListFilter appliedFilter;
                try {
                    listItems = new ListDownloader().LoadOrDownload(new ListDownloadParam(relatedPage) {
                        ProgressView = progressView,
                        PredefinedFilters = filter.PredefinedCopies.Cast<FilterCriteria>().ToList(),
                        ConfiguredFilters = filter.ConfiguredCopies.Cast<FilterCriteria>().ToList(),
                        ParentCardHierarchyItem = cardHierarchyItem,
                        ForceDownload = forceDownload,
                        OnlineOnly = onlineOnly,
                        IsConnectedOffline = isConnectedOfflineEnabled
                    });
                    appliedFilter = filter;
                } catch (Exception exc) {
                    Trace.LogError(exc);
                    // The first error is logged before the retry, and the retry itself is not
                    // caught.
                    if (predefinedListFilters == null) {
                        throw;
                    }

                    // there was a problem with the default filter, retry with the filter from the web service
                    listItems = new ListDownloader().LoadOrDownload(new ListDownloadParam(relatedPage) {
                        ProgressView = progressView,
                        PredefinedFilters = predefinedListFilters.PredefinedCopies.Cast<FilterCriteria>().ToList(),
                        ConfiguredFilters = predefinedListFilters.ConfiguredCopies.Cast<FilterCriteria>().ToList(),
                        ParentCardHierarchyItem = cardHierarchyItem,
                        ForceDownload = forceDownload,
                        OnlineOnly = onlineOnly,
                        IsConnectedOffline = isConnectedOfflineEnabled
                    });
                    appliedFilter = predefinedListFilters;
                }
                // The empty row is added before the selection is computed, so indexes already
                // include it.
                listItems = AddEmptyListItemIfNeeded(listItems, relation, appliedFilter);

                int? selectedListItemIndex = null;
                if (selectionNeeded) {
                    selectedListItemIndex = CalculateSelectedListItemIndex(listItems, relation, selectedListItemInfos);
                }

                IList<IList<BarcodeFieldInfo>> relatedPageBarcodeCombinedFields;
                Field relatedPageBarcodeCombinedTagAppropriateField;
                ListController.CollectBarcodeFields(relatedPage, appliedFilter, null, out relatedPageBarcodeCombinedFields,
                    out relatedPageBarcodeCombinedTagAppropriateField);

                // Lookup lists use index 0, an empty tag name and default quick filter settings
                // instead of last-used ones.
                var listPageInfo = new ListPageInfo(new ListPageInfoConstructorParam(0, relatedPage, "",
                    listItems, appliedFilter, relatedPageBarcodeCombinedFields, relatedPageBarcodeCombinedTagAppropriateField, ListController.CreateDefaultQuickFilterSettings(relatedPage)) {
                    HierarchyItem = cardHierarchyItem,
                    IsMapMode = MNPlatform.Inst.PlatformBehavior.IsMapViewSupported && savedFilter != null &&
                        savedFilter.ViewType == ListViewType.Map
                });
                return new LookupListResult {
                    ListPageInfo = listPageInfo,
                    CardItem = cardItem,
                    Card = card,
                    ForceDownload = forceDownload,
                    OnRelatedPage = onRelatedPage,
                    SelectionInfo = new LookupSelectionInfo {
                        SelectedIndex = selectedListItemIndex,
                        Relation = relation
                    }
                };
            }
            else {
                // Without loading, only the configured filters and possibly the own criteria are
                // kept. The selection stays as raw values, to be matched once rows exist.
                ListFilter appliedFilter = new ListFilter(null, configuredFilters);
                if (lastUsedListFilterOption == null || lastUsedListFilterOption.ConfiguredFilters.Any(f => f.IsOwn) || OwnFilterHelper.HasForcedOwnField(card.Page)) {
                    OwnFilterHelper.AddOwnCriteria(appliedFilter, relatedPage, ListFilterType.ConfiguredSingle);
                }
                
                IList<IList<BarcodeFieldInfo>> relatedPageBarcodeCombinedFields;
                Field relatedPageBarcodeCombinedTagAppropriateField;
                ListController.CollectBarcodeFields(relatedPage, appliedFilter, null, out relatedPageBarcodeCombinedFields,
                    out relatedPageBarcodeCombinedTagAppropriateField);

                var listPageInfo = new ListPageInfo(new ListPageInfoConstructorParam(0, 
                    relatedPage, "", null, appliedFilter,
                    relatedPageBarcodeCombinedFields, relatedPageBarcodeCombinedTagAppropriateField,
                    ListController.CreateDefaultQuickFilterSettings(relatedPage)) {
                    HierarchyItem = cardHierarchyItem, 
                    IsMapMode = MNPlatform.Inst.PlatformBehavior.IsMapViewSupported && savedFilter != null &&
                            savedFilter.ViewType == ListViewType.Map
                });
                return new LookupListResult {
                    ListPageInfo = listPageInfo,
                    CardItem = cardItem,
                    Card = card,
                    ForceDownload = forceDownload,
                    OnRelatedPage = onRelatedPage,
                    SelectionInfo = new LookupSelectionInfo {
                        SelectedValues = selectedListItemInfos,
                        Relation = relation
                    }
                };
            }
        }

        /// <summary>
        /// Returns null when no selection is wanted. Otherwise it returns the field's modified real
        /// value followed by any additional code values that the related page's code fields need,
        /// in the same order used for matching.
        /// </summary>
        private static List<string> CalculateLookupListSelectedValues(Card.Card card, CardItem cardItem, bool selectionNeeded, Relation relation)
        {
            List<string> selectedListItemInfos = null;
            if (selectionNeeded) {
                selectedListItemInfos = new List<string> {
                    cardItem.ValueModified.GetReal()
                };
                selectedListItemInfos.AddRange(CardHierarchyBuilder.CollectAdditionalCodeValues(card, relation, CardItemValueType.Modified));
            }
            return selectedListItemInfos;
        }

        /// <summary>
        /// Only for non-null lists whose related code field is neither an option nor a boolean.
        /// These always get a new list. The empty row is inserted at 0 unless the list is empty
        /// while a configured filter is set, and the other rows are renumbered. Example: rows
        /// indexed 0,1,2 become 1,2,3 after the empty row.
        /// </summary>
        public static IList<ListItem> AddEmptyListItemIfNeeded(IList<ListItem> listItems, Relation relation, ListFilter filter)
        {
            if (listItems != null && relation.RelatedPgCodeField.IsOption == false && !relation.RelatedPgCodeField.IsBoolean) {
                var newListItems = new List<ListItem>(listItems);
                if (listItems.Count > 0 || (listItems.Count == 0 && !filter.IsConfiguredSet(false))) {
                    newListItems.Insert(0, new EmptyListItem(0, string.Format("<{0}>", Strings.RELATED_PAGE_EMPTY_ITEM_TITLE)));

                    for (int i = 1; i < newListItems.Count; ++i) {
                        newListItems[i].Index = i;
                    }
                }
                return newListItems;
            }
            return listItems;
        }

        /// <summary>
        /// Takes the relation and the selected values from the selection info.
        /// </summary>
        public static int? CalculateSelectedListItemIndex(IList<ListItem> listItems, LookupSelectionInfo lookupSelectionInfo,
            IDictionary<int, QuickActionResult> selectedListItemInfos, IList<ListItem> originalListItems, out bool relocated)
        {
            return CalculateSelectedListItemIndex(listItems, lookupSelectionInfo.Relation, lookupSelectionInfo.SelectedValues,
                selectedListItemInfos, originalListItems, out relocated);
        }

        /// <summary>
        /// Form without relocation data, for a freshly downloaded list.
        /// </summary>
        public static int? CalculateSelectedListItemIndex(IList<ListItem> listItems, Relation relation, List<string> selectedValues)
        {
            bool relocated;
            return CalculateSelectedListItemIndex(listItems, relation, selectedValues, null, null, out relocated);
        }

        /// <summary>
        /// Finds the row to select. No rows gives null. One row gives 0. An empty row plus one real
        /// row gives 1. Otherwise the first non-empty row whose code fields all equal
        /// selectedValues wins, and its own Index is returned. Failing that, a previously selected
        /// row is searched by identifier, and 0 is the last resort.
        /// </summary>
        public static int? CalculateSelectedListItemIndex(IList<ListItem> listItems,
            Relation relation,
            IList<string> selectedValues, 
            IDictionary<int, QuickActionResult> selectedListItemInfos, IList<ListItem> originalListItems, out bool relocated)
        {
            relocated = false;

            if (listItems.Count == 0) {
                return null;
            }

            if (listItems.Count == 1) {
                return 0;
            }

            if (listItems.Count == 2 && listItems[0] is EmptyListItem) {
                return 1;
            }

            if (selectedValues != null) {
                for (var i = 0; i < listItems.Count; i++) {
                    var listItem = listItems[i];
                    if (listItem is EmptyListItem == false) {
                        var valueIsFound = true;
                        for (var j = 0; j < selectedValues.Count; ++j) {
                            // The j-th selected value is compared with the row value at the j-th
                            // related code field's index. An empty selectedValues list therefore
                            // matches the first non-empty row.
                            if (listItem.Values[relation.RelatedPgCodeFields[j].Index].Value != selectedValues[j]) {
                                valueIsFound = false;
                                break;
                            }
                        }
                        if (valueIsFound) {
                            return listItem.Index;
                        }
                    }
                }
            }

            // see if the selected item is in the newly opened list. This is a relocation.
            if (selectedListItemInfos != null && selectedListItemInfos.Count > 0) {
                // The entry's key is the row's position in originalListItems. Its identifier is
                // looked up in the new list. Example: a row at 5 that is found at 3 returns 3 with
                // relocated true.
                var key = selectedListItemInfos.First();

                var selectedListItem = originalListItems[key.Key];
                var selectedListItemIdentifier = selectedListItem.Identifier;
                var listItemsManager = new ListItemsManager(null, listItems, listCloningNeeded: false);
                var listItem = listItemsManager.FindListItemByIdentifier(selectedListItemIdentifier);

                if (listItem != null) {
                    relocated = !(listItem.Index == key.Key);
                    return listItem.Index;
                }
            }

            return 0;
        }

        /// <summary>
        /// Returns the criteria a new record created from this list should get: predefined criteria
        /// that are not of the Filter kind, plus an equality criterion on the own field when the
        /// page has one that the predefined filters do not already cover.
        /// </summary>
        protected IList<FilterCriteria> GetCreationFilters(Page page, ListFilter filter)
        {
            Field ownFilterField;
            IFieldValue ownFilterValue;
            OwnFilterHelper.GetOwnFieldAndValue(page, out ownFilterField, out ownFilterValue);

            var creationFilters = new List<FilterCriteria>(filter.PredefinedCopies
                .Where(pf => pf.Type == ListFilterType.Predefined && pf.FilterType != CriteriaFilterType.Filter)
                .Cast<FilterCriteria>());

            if (ownFilterField != null && !filter.Predefined.Any(f => f.Field.Name == ownFilterField.Name)) {
                creationFilters.Add(new FilterCriteria(ownFilterField, ownFilterValue, FilterSearchType.Equal));
            }
            return creationFilters;
        }

        public void OpenSync()
        {
            OpenSync(true);
        }

        /// <summary>
        /// Replaces all pages with the sync page at index 1. It is given the change log items that
        /// still need uploading, and pendingOnly is passed through unchanged.
        /// </summary>
        public void OpenSync(bool pendingOnly)
        {
            if (!new PageActionClose(InitParams).Close(1, false)) {
                return;
            }

            var syncPageInfo = new SyncPageInfo(1, PageModificationType.Added, new ChangeLogItemLoader().LoadChangeLogItems(UploadNeededType.UploadedNeeded), pendingOnly);
            PageInfosManager.Add(syncPageInfo);
        }
    }
}

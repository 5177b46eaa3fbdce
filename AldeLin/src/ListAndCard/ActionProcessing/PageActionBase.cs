using System;
using System.Collections.Generic;
using System.Linq;
using AldeLin.Card;
using AldeLin.Database;
using AldeLin.Favorite;
using AldeLin.List;
using AldeLin.List.Filter;
using AldeLin.Model;
using AldeLin.Model.Configuration;
using AldeLin.Offline;
using AldeLin.Resources.Strings;
using AldeLin.Utils;
using AldeLin.ViewModelController;
using AldeLin.WebService.Exceptions;

namespace AldeLin.ListAndCard.ActionProcessing
{
    /// <summary>
    /// Base of every page action. An action started by PageActionStarter gets its own
    /// PageActionParams (a PageInfosManager over the current controllers, the progress view and an
    /// empty result); an action created inside another one shares the owner's params, so all of
    /// them work on the same page infos and add to the same result.
    /// </summary>
    public abstract class PageActionBase
    {
        #region Construction

        protected PageActionBase(PageActionParams actionParams)
        {
            InitParams = actionParams;
        }

        protected PageActionBase(IList<PageControllerBase> controllers, IProgressView progressView)
        {
            InitParams = new PageActionParams
            {
                PageInfosManager = new PageInfosManager(controllers),
                ProgressView = progressView,
                Result = new PageActionResult(),
                RefreshedInfos = new List<RefreshedInfo>(),
                TypeInfo = new PageActionTypeInfo()
            };
        }

        #endregion

        #region Params

        public PageActionParams InitParams { get; private set; }

        public PageInfosManager PageInfosManager { get { return InitParams.PageInfosManager; } }
        public IProgressView ProgressView { get { return InitParams.ProgressView; } }
        public PageActionResult Result { get { return InitParams.Result; } }
        public bool IsStartedInConnectedOfflineMode { get { return InitParams.IsStartedInConnectedOfflineMode; } }

        public List<RefreshedInfo> RefreshedInfos
        {
            get
            {
                if (InitParams.RefreshedInfos == null)
                    InitParams.RefreshedInfos = new List<RefreshedInfo>();
                return InitParams.RefreshedInfos;
            }
        }

        public IList<string> EnabledFieldControlCommands { get { return InitParams.EnabledFieldControlCommands; } }
        public int? EnabledFieldControlCommandsPageIndex { get { return InitParams.EnabledFieldControlCommandsPageIndex; } }

        public PageActionTypeInfo TypeInfo
        {
            get
            {
                if (InitParams.TypeInfo == null)
                    InitParams.TypeInfo = new PageActionTypeInfo();
                return InitParams.TypeInfo;
            }
            set { InitParams.TypeInfo = value; }
        }

        /// <summary>
        /// An action that must never run inside the connected-offline transaction overrides this.
        /// </summary>
        public virtual bool ForceNotStartedInConnectedOfflineMode { get { return false; } }

        #endregion

        #region Online call check

        protected void CheckOnlineCall(string settingsId)
        {
            CheckOnlineCall(null, settingsId);
        }

        protected void CheckOnlineCall(Page page, string settingsId)
        {
            bool isOnlineCallChecked = InitParams.IsOnlineCallChecked;
            CheckOnlineCall(page, settingsId, ProgressView, ref isOnlineCallChecked, null);
            InitParams.IsOnlineCallChecked = isOnlineCallChecked;
        }

        public static void CheckOnlineCall(Page page, string settingsId, IProgressView progressView, object owner)
        {
            bool isOnlineCallChecked = false;
            CheckOnlineCall(page, settingsId, progressView, ref isOnlineCallChecked, owner);
        }

        /// <summary>
        /// An offline page needs no server call in offline or auto mode; every other call reaches
        /// the server. While the strict auto mode still has changes to upload, an online call is
        /// refused. In auto mode without connection the user is asked once per action (a ticked
        /// answer is remembered under settingsId); a No throws OnlineCallCanceledException.
        /// </summary>
        public static void CheckOnlineCall(Page page, string settingsId, IProgressView progressView,
            ref bool isOnlineCallChecked, object owner)
        {
            if (isOnlineCallChecked)
                return;

            ConnectionStateManager csm = ConnectionStateManager.Inst;
            if (page != null && page.IsOffline && csm.IsOffline)
                return;

            if (csm.IsOnlineCallDisabledInStrictMode)
                throw new OnlineCallCanceledException();

            if (csm.IsAutoOnlineOfflineMode && !csm.IsConnected && settingsId != null)
            {
                AnswerStored stored = DontAskOrRememberHelper.LoadSetting(settingsId);
                if (stored == AnswerStored.NO)
                    throw new OnlineCallCanceledException();
                if (stored != AnswerStored.YES)
                {
                    bool answer = progressView.ShowQuestionWithCheckbox(Strings.WARNING_TITLE, Strings.NO_CONNECTION_TEXT,
                        Strings.QUESTION_DIALOG_REMEMBER, (yes, isChecked) =>
                        {
                            if (isChecked)
                                DontAskOrRememberHelper.SaveSetting(settingsId, yes);
                        }, owner);
                    if (!answer)
                        throw new OnlineCallCanceledException();
                }
            }

            isOnlineCallChecked = true;
        }

        #endregion

        #region Messages

        /// <summary>
        /// immediately: shown now by the progress view. Otherwise the message goes into the result
        /// and is shown when the action is over; a message of a hidden (temporary) card is
        /// collected in HiddenCardErrorMessage instead.
        /// </summary>
        public void ShowMessageBox(CardPageInfo cardPageInfo, string title, string text, bool immediately)
        {
            if (immediately || cardPageInfo == null)
            {
                ProgressView.Show(title, text);
                return;
            }

            if (!cardPageInfo.IsVisible)
            {
                if (InitParams.HiddenCardErrorMessage == null)
                    InitParams.HiddenCardErrorMessage = new System.Text.StringBuilder();
                else
                    InitParams.HiddenCardErrorMessage.AppendLine();
                InitParams.HiddenCardErrorMessage.Append(text);
                return;
            }

            Result.Items.Add(new MessageBoxResultItem(cardPageInfo, title, text));
        }

        #endregion

        #region Hierarchy

        /// <summary>
        /// Walks back from pageIndex toward page 1 (0 is home) and collects at most as many open
        /// cards as the hierarchy item names parents, nearest first.
        /// </summary>
        protected IList<Card.Card> GetParentCards(int pageIndex, ChangeLogHierarchyItem hierarchyItem)
        {
            List<Card.Card> cards = new List<Card.Card>();

            IList<UnifiedCardId> ids = HierarchyItemHelper.GetParentCards(hierarchyItem);
            if (ids.Count == 0)
                return cards;

            for (int i = Math.Min(pageIndex, PageInfosManager.GetOpenedCount()) - 1; i >= 1; i--)
            {
                CardPageInfo cardPageInfo = PageInfosManager.GetOpened(i) as CardPageInfo;
                if (cardPageInfo == null)
                    continue;

                cards.Add(cardPageInfo.Card);
                if (cards.Count >= ids.Count)
                    break;
            }
            return cards;
        }

        /// <summary>
        /// The hierarchy item of a card opened from a list: the list's own hierarchy item, or a new
        /// root item for the list page when the list has none.
        /// </summary>
        public static ChangeLogHierarchyItem CreateCardHierarchyItem(Page listPage, ChangeLogHierarchyItem listHierarchyItem)
        {
            if (listHierarchyItem != null)
                return listHierarchyItem;

            return new ChangeLogHierarchyItem { ListPageName = listPage.Name };
        }

        protected bool IsCardOpened(Card.Card card, int beforeIndex)
        {
            string tagName = TagNameHelper.GetCardTagNameByCard(card);
            for (int i = 1; i < beforeIndex && i < PageInfosManager.GetOpenedCount(); i++)
            {
                CardPageInfo cardPageInfo = PageInfosManager.GetOpened(i) as CardPageInfo;
                if (cardPageInfo != null && cardPageInfo.TagName == tagName)
                    return true;
            }
            return false;
        }

        #endregion

        #region Adding card pages

        public static CardPageInfo CreateCardPageInfo(int index, string tagName, CardControllerType type, Card.Card card,
            ChangeLogHierarchyItem hierarchyItem, AddType addType, bool isDefaultDrillDown, bool isReplaceNeeded,
            FlowFieldListOpenType? openType, ListAndCardControllerBase.FavoriteMenu favoriteMenu, FavoriteItem favoriteItem,
            bool isNavigationPossible)
        {
            return CreateCardPageInfo(index, tagName, type, card, hierarchyItem, null, addType, isDefaultDrillDown,
                isReplaceNeeded, openType, favoriteMenu, favoriteItem, isNavigationPossible);
        }

        private static CardPageInfo CreateCardPageInfo(int index, string tagName, CardControllerType type, Card.Card card,
            ChangeLogHierarchyItem hierarchyItem, string title, AddType addType, bool isDefaultDrillDown, bool isReplaceNeeded,
            FlowFieldListOpenType? openType, ListAndCardControllerBase.FavoriteMenu favoriteMenu, FavoriteItem favoriteItem,
            bool isNavigationPossible)
        {
            return new CardPageInfo(new CardPageInfoConstructorParam(index,
                tagName ?? TagNameHelper.GetCardTagNameByCard(card), card, type, addType)
            {
                HierarchyItem = hierarchyItem,
                Title = title ?? CardTitleHelper.GetTitle(card, true),
                IsDefaultDrillDown = isDefaultDrillDown,
                IsReplaceNeeded = isReplaceNeeded,
                OpenType = openType,
                HasFavoriteMenu = favoriteMenu,
                FavoriteId = (favoriteItem != null) ? favoriteItem.Id : null,
                IsNavigationPossible = isNavigationPossible,
                IsRead = UnreadStateTrackingManager.IsUnreadStateTrackingEnabled(card.Page) ? SessionManager.Instance.UnreadTrackingManager.IsRead(card) : (bool?)null
            });
        }

        protected CardPageInfo AddCardPage(int index, string tagName, CardControllerType type, Card.Card card,
            ChangeLogHierarchyItem hierarchyItem, string title, AddType addType, bool isDefaultDrillDown, bool isReplaceNeeded,
            FlowFieldListOpenType? openType, ListAndCardControllerBase.FavoriteMenu favoriteMenu, FavoriteItem favoriteItem,
            bool isNavigationPossible, string infoFromWebService)
        {
            return AddCardPage(index, tagName, type, card, hierarchyItem, title, addType, isDefaultDrillDown, isReplaceNeeded,
                openType, favoriteMenu, favoriteItem, isNavigationPossible, false, infoFromWebService);
        }

        /// <summary>
        /// Closes the pages from index on and opens the card there. openDefaultDrillDown also opens
        /// the card's default drill-down after it.
        /// </summary>
        protected CardPageInfo AddCardPage(int index, string tagName, CardControllerType type, Card.Card card,
            ChangeLogHierarchyItem hierarchyItem, string title = null, AddType addType = AddType.AddedExisting,
            bool isDefaultDrillDown = false, bool isReplaceNeeded = false, FlowFieldListOpenType? openType = null,
            ListAndCardControllerBase.FavoriteMenu favoriteMenu = ListAndCardControllerBase.FavoriteMenu.Add,
            FavoriteItem favoriteItem = null, bool isNavigationPossible = false, bool openDefaultDrillDown = false,
            string infoFromWebService = null, bool listOpened = false)
        {
            CardPageInfo cardPageInfo = CreateCardPageInfo(index, tagName, type, card, hierarchyItem, title, addType,
                isDefaultDrillDown, isReplaceNeeded, openType, favoriteMenu, favoriteItem, isNavigationPossible);
            AddCardPage(cardPageInfo, isNavigationPossible, openDefaultDrillDown, listOpened, infoFromWebService);
            return cardPageInfo;
        }

        protected void AddCardPage(CardPageInfo cardPageInfo, bool isNavigationPossible, bool openDefaultDrillDown,
            bool listOpened, string infoFromWebService)
        {
            if (cardPageInfo.Index < PageInfosManager.GetOpenedCount())
                PageInfosManager.Close(cardPageInfo.Index);
            PageInfosManager.Add(cardPageInfo);

            if (openDefaultDrillDown)
                new PageActionFlowFieldOpen(InitParams).OpenDefaultDrillDown(cardPageInfo, false, infoFromWebService);
        }

        /// <summary>
        /// Runs the field controls of the opened pages; the value returned by the card's on-open
        /// function (if any) is the field control of the page at pageIndex.
        /// </summary>
        protected FieldControlResult ExecuteFieldControlWithOnOpenResultHandling(int pageIndex, string infoFromOnOpen)
        {
            if (string.IsNullOrEmpty(infoFromOnOpen))
                return new PageActionFieldControl(InitParams).Execute();
            return new PageActionFieldControl(InitParams).Execute(pageIndex, infoFromOnOpen);
        }

        #endregion

        #region Spreading modifications

        /// <summary>
        /// Applies every entry of the modification result to the opened pages from 1 up to
        /// lastIndex: lists drop deleted cards and update modified rows, opened cards of a deleted
        /// card are closed and of an updated card are refreshed.
        /// </summary>
        protected void SpreadModificationResult(ModificationResult modificationResult)
        {
            SpreadModificationResult(modificationResult, PageInfosManager.GetOpenedCount() - 1);
        }

        protected void SpreadModificationResult(ModificationResult modificationResult, int lastIndex)
        {
            if (modificationResult == null)
                return;

            List<ModificationResultEntry> entries = new List<ModificationResultEntry>();
            if (modificationResult.Current != null && modificationResult.Current.Card != null)
                entries.Add(modificationResult.Current);
            entries.AddRange(modificationResult.Others.Where(e => e.Card != null));

            foreach (ModificationResultEntry entry in entries)
            {
                string tagName = TagNameHelper.GetCardTagNameByCard(entry.Card);
                for (int i = 1; i <= lastIndex && i < PageInfosManager.GetOpenedCount(); i++)
                {
                    PageInfo pageInfo = PageInfosManager.GetOpened(i);
                    ListPageInfo listPageInfo = pageInfo as ListPageInfo;
                    if (listPageInfo != null)
                    {
                        if (listPageInfo.Page.RelatedPage == null || listPageInfo.Page.RelatedPage.Name != entry.Card.Page.Name)
                            continue;

                        ListItemsManager manager = new ListItemsManager(listPageInfo, false);
                        bool changed;
                        if (entry.IsDeleted)
                            changed = manager.RemoveItem(entry.Card);
                        else if (entry.Types.Contains(CardModificationType.Creation))
                            changed = manager.AddItem(entry.Card) == ListItemAddResult.Added;
                        else
                            changed = manager.ModifyItem(entry.Card, tagName);
                        if (changed)
                            listPageInfo.SetModificationTypeToModified();
                        continue;
                    }

                    CardPageInfo cardPageInfo = pageInfo as CardPageInfo;
                    if (cardPageInfo == null || cardPageInfo.TagName != tagName)
                        continue;

                    if (entry.IsDeleted)
                        cardPageInfo.CloseNeeded = true;
                    else if (entry.IsUpdated)
                        cardPageInfo.IsRefreshNeeded = true;
                }
            }
        }

        /// <summary>
        /// A created card becomes a row of the list it was created from.
        /// </summary>
        protected void SpreadCardCreation(Card.Card card, ListPageInfo listPageInfo)
        {
            if (listPageInfo == null)
                return;
            if (new ListItemsManager(listPageInfo, false).AddItem(card) == ListItemAddResult.Added)
                listPageInfo.SetModificationTypeToModified();
        }

        /// <summary>
        /// A deleted card disappears from every opened list.
        /// </summary>
        protected void SpreadCardDeletion(Card.Card card)
        {
            foreach (ListPageInfo listPageInfo in PageInfosManager.GetOpenedLists().ToList())
            {
                if (new ListItemsManager(listPageInfo, false).RemoveItem(card))
                    listPageInfo.SetModificationTypeToModified();
            }
        }

        /// <summary>
        /// Updates the rows of the saved card in the opened lists (found by the card's old tag
        /// name) and the other opened pages of the same card; the other entries of the result are
        /// spread as well. Returns false when the card page itself is no longer open.
        /// </summary>
        protected bool SpreadCurrentAndOtherCardUpdate(CardPageInfo cardPageInfo, ModificationResult modificationResult,
            string oldTagName, bool delayedCreationOver, string newPageKey)
        {
            SpreadCurrentCardUpdate(cardPageInfo, modificationResult, oldTagName, delayedCreationOver, newPageKey);

            ModificationResult others = new ModificationResult { Current = null };
            others.Others.AddRange(modificationResult.Others);
            SpreadModificationResult(others);

            return PageInfosManager.IsOpened(cardPageInfo);
        }

        protected void SpreadCurrentCardUpdate(CardPageInfo cardPageInfo, ModificationResult modificationResult,
            string oldTagName, bool delayedCreationOver, string newPageKey)
        {
            Card.Card card = cardPageInfo.Card;
            foreach (ListPageInfo listPageInfo in PageInfosManager.GetOpenedLists().ToList())
            {
                if (listPageInfo.Index >= cardPageInfo.Index)
                    continue;

                ListItemsManager manager = new ListItemsManager(listPageInfo, false);
                bool changed = delayedCreationOver
                    ? manager.AddItem(card) == ListItemAddResult.Added
                    : manager.ModifyItem(card, oldTagName);
                if (changed)
                    listPageInfo.SetModificationTypeToModified();
            }

            foreach (CardPageInfo other in PageInfosManager.GetOpenedCards().ToList())
            {
                if (other != cardPageInfo && (other.TagName == oldTagName || other.TagName == cardPageInfo.TagName))
                    other.IsRefreshNeeded = true;
            }
        }

        public void MergeModifiedCard(CardPageInfo cardPageInfo, Card.Card modifiedCard, bool editedByBarcodeScan)
        {
            string oldTagName, newPageKey;
            MergeModifiedCard(cardPageInfo, modifiedCard, editedByBarcodeScan, out oldTagName, out newPageKey);
        }

        /// <summary>
        /// Takes the saved card's values into the opened card. A field the user edited meanwhile
        /// and that the server changed too is a conflict: CardModifiedException.
        /// </summary>
        public void MergeModifiedCard(CardPageInfo cardPageInfo, Card.Card modifiedCard, bool editedByBarcodeScan,
            out string oldTagName, out string newPageKey)
        {
            oldTagName = cardPageInfo.TagName;

            IList<string> conflicts = cardPageInfo.Card.FinishUpdate(modifiedCard);

            cardPageInfo.SetCard(cardPageInfo.Card, TagNameHelper.GetCardTagNameByCard(cardPageInfo.Card));
            newPageKey = cardPageInfo.Card.Key;
            cardPageInfo.SetModificationTypeToModified(editedByBarcodeScan);

            if (conflicts.Count > 0)
                throw new CardModifiedException();
        }

        /// <summary>
        /// A card that an action reloaded replaces the opened one, and the lists before it get the
        /// new values.
        /// </summary>
        protected void HandleRefreshedCurrentCard(CardPageInfo cardPageInfo, ModificationResult modificationResult)
        {
            if (modificationResult == null || modificationResult.Current == null || modificationResult.Current.Card == null)
                return;

            if (modificationResult.IsCurrentDeleted)
            {
                SpreadCardDeletion(cardPageInfo.Card);
                cardPageInfo.CloseNeeded = true;
                return;
            }

            if (modificationResult.IsCurrentUpdated)
            {
                string oldTagName = cardPageInfo.TagName;
                cardPageInfo.Card.Replace(modificationResult.Current.Card);
                cardPageInfo.SetCard(cardPageInfo.Card, TagNameHelper.GetCardTagNameByCard(cardPageInfo.Card));
                cardPageInfo.SetModificationTypeToModified();
                SpreadCurrentCardUpdate(cardPageInfo, modificationResult, oldTagName, false, cardPageInfo.Card.Key);
            }

            ModificationResult others = new ModificationResult { Current = null };
            others.Others.AddRange(modificationResult.Others);
            SpreadModificationResult(others);
        }

        /// <summary>
        /// A card read again from the server or the database replaces the opened one.
        /// </summary>
        protected void HandleRefreshedCurrentCard(CardPageInfo cardPageInfo, Card.Card refreshedCard)
        {
            HandleRefreshedCurrentCard(cardPageInfo,
                new ModificationResult(refreshedCard, cardPageInfo.HierarchyItem, CardModificationType.Update));
        }

        /// <summary>
        /// Unsaved edits of the card are saved before an action that needs the stored card (a
        /// function or a drill-down).
        /// </summary>
        protected void PerformUpdateOnModifiedCardItems(CardPageInfo cardPageInfo)
        {
            if (cardPageInfo.Card.GetModifiedItems().Count == 0)
                return;
            new PageActionUpdate(InitParams).Update(cardPageInfo.Index, cardPageInfo.EditedByBarcodeScan, false, true, false);
        }

        #endregion

        #region Change log refreshes

        protected void AddRefreshListToChangeLog(ListPageInfo listPageInfo, CardPageInfo initiatorCardPageInfo)
        {
            SessionManager.Instance.DatabaseManager.AddRefreshListToChangeLog(listPageInfo.Page,
                listPageInfo.Filter.RealPredefinedCopies, listPageInfo.Filter.RealConfiguredCopies,
                initiatorCardPageInfo.Page, initiatorCardPageInfo.Card.OfflineCardId, listPageInfo.HierarchyItem);
        }

        protected static void AddRefreshListToChangeLog(Page page, ChangeLogHierarchyItem hierarchyItem,
            IList<FilterCriteria> predefinedFilters, IList<FilterCriteria> configuredFilters, Card.Card initiatorCard)
        {
            SessionManager.Instance.DatabaseManager.AddRefreshListToChangeLog(page, predefinedFilters, configuredFilters,
                initiatorCard.Page, initiatorCard.OfflineCardId, hierarchyItem);
        }

        protected void AddRefreshCardToChangeLog(CardPageInfo cardPageInfo, CardPageInfo initiatorCardPageInfo)
        {
            AddRefreshCardToChangeLog(cardPageInfo.Card, cardPageInfo.HierarchyItem, initiatorCardPageInfo.Card);
        }

        protected static void AddRefreshCardToChangeLog(Card.Card card, ChangeLogHierarchyItem hierarchyItem, Card.Card initiatorCard)
        {
            // A card of an online page has no offline id: the change log (replayed offline) keeps no refresh of it.
            if (card.OfflineCardId == null)
                return;
            SessionManager.Instance.DatabaseManager.AddRefreshCardToChangeLog(card.Page, card.OfflineCardId,
                initiatorCard.Page, initiatorCard.OfflineCardId, hierarchyItem);
        }

        #endregion

        #region Lists

        /// <summary>
        /// Quick filter settings of a newly opened list: the list's defaults, with the unread
        /// filter of the last used filter option.
        /// </summary>
        protected static ListQuickFilterSettings CreateListQuickFilterSettingsWithLastUsedFilter(Page page,
            ChangeLogHierarchyItem hierarchyItem, SavedFilter lastUsedFilter)
        {
            ListQuickFilterSettings settings = ListController.CreateDefaultQuickFilterSettings(page, hierarchyItem, null);
            if (lastUsedFilter != null && UnreadStateTrackingManager.IsUnreadStateTrackingEnabledForList(page, false))
                settings.IsUnreadFilterOn = lastUsedFilter.IsUnreadFilterOn;
            return settings;
        }

        public static ListQuickFilterSettings CreateListQuickFilterSettings(Page page, ChangeLogHierarchyItem hierarchyItem,
            FavoriteId favoriteId)
        {
            return ListController.CreateDefaultQuickFilterSettings(page, hierarchyItem, favoriteId);
        }

        /// <summary>
        /// Sets the read state of the downloaded rows when the list tracks unread state.
        /// </summary>
        protected void HandleListUnreadStateTrackingForListItems(Page page, bool isRefresh, FavoriteId favoriteId,
            int listPageIndex, ListFilter filter, IList<ListItem> listItems)
        {
            if (listItems == null || !UnreadStateTrackingManager.IsUnreadStateTrackingEnabledForList(page, false))
                return;

            ListController.UpdateListItemIsReadState(page, listItems);
        }

        protected void HandleListUnreadStateTracking(ListPageInfo listPageInfo, IList<ListItem> listItems)
        {
            HandleListUnreadStateTrackingForListItems(listPageInfo.Page, true, listPageInfo.FavoriteId, listPageInfo.Index,
                listPageInfo.Filter, listItems);
        }

        protected static void ResetBeforeBarcodingInfo(ListPageInfo listPageInfo)
        {
            if (listPageInfo != null && listPageInfo.BeforeBarcodingInfo != null)
                listPageInfo.ResetBeforeBarcodingInfo();
        }

        #endregion

        #region Actions on list items

        /// <summary>
        /// Opens the card of the list item right after the list, hidden, so an action can run on it.
        /// </summary>
        protected CardPageInfo OpenAndHideCardByListItem(ListItem listItem, CardOpenByListItemParam openParam)
        {
            new PageActionOpen(InitParams).OpenCardByListItem(listItem, openParam, false, false);
            CardPageInfo cardPageInfo = PageInfosManager.GetOpenedCard(openParam.ListPageIndex + 1);
            cardPageInfo.ShowHide(false);
            return cardPageInfo;
        }

        /// <summary>
        /// Opens the list item's card hidden with a separate params (a copy of the opened pages), so
        /// that the action on it can fail without touching the owner's pages.
        /// </summary>
        protected PageActionParams AddDummyCardPageInfo(ListPageInfo listPageInfo, IList<ListItem> listItems,
            int? listItemIndex, CardOpenByListItemParam openParam)
        {
            PageInfosManager dummyManager = new PageInfosManager(new List<PageControllerBase>());
            for (int i = 0; i <= openParam.ListPageIndex; i++)
                dummyManager.Add(PageInfosManager.GetOpened(i));

            PageActionParams dummyParams = new PageActionParams
            {
                PageInfosManager = dummyManager,
                ProgressView = ProgressView,
                Result = new PageActionResult(),
                IsOnlineCallChecked = InitParams.IsOnlineCallChecked,
                IsStartedInConnectedOfflineMode = InitParams.IsStartedInConnectedOfflineMode,
                RefreshedInfos = new List<RefreshedInfo>(),
                TypeInfo = TypeInfo
            };

            new PageActionOpen(dummyParams).OpenCardByListItem(listItems[listItemIndex.Value], openParam, false, false);
            CardPageInfo dummyCard = dummyManager.GetOpened(dummyManager.GetOpenedCount() - 1) as CardPageInfo;
            if (dummyCard != null)
                dummyCard.ShowHide(false);
            return dummyParams;
        }

        public void StoreDummyErrorMessages(PageActionBase dummyPageAction)
        {
            foreach (MessageBoxResultItem item in dummyPageAction.Result.MessagesBoxes)
                ShowMessageBox(item.CardPageInfo, item.Title, item.Text, false);

            if (dummyPageAction.InitParams.HiddenCardErrorMessage != null &&
                dummyPageAction.InitParams.HiddenCardErrorMessage != InitParams.HiddenCardErrorMessage)
            {
                if (InitParams.HiddenCardErrorMessage == null)
                    InitParams.HiddenCardErrorMessage = new System.Text.StringBuilder();
                else
                    InitParams.HiddenCardErrorMessage.AppendLine();
                InitParams.HiddenCardErrorMessage.Append(dummyPageAction.InitParams.HiddenCardErrorMessage);
            }
        }

        /// <summary>
        /// The pages refreshed by the action on the temporary card are refreshed on the owner's
        /// pages too (matched by index up to the list).
        /// </summary>
        public void StoreDummyRefreshes(CardOpenByListItemParam openParam, PageActionParams dummyPageActionParams)
        {
            if (dummyPageActionParams.RefreshedInfos == null)
                return;

            foreach (RefreshedInfo refreshedInfo in dummyPageActionParams.RefreshedInfos)
            {
                RefreshedInfo info = refreshedInfo;
                if (refreshedInfo.PageInfo != null)
                {
                    if (refreshedInfo.PageInfo.Index > openParam.ListPageIndex ||
                        refreshedInfo.PageInfo.Index >= PageInfosManager.GetOpenedCount())
                        continue;
                    info = new RefreshedInfo(PageInfosManager.GetOpened(refreshedInfo.PageInfo.Index));
                }
                if (!PageActionFieldControl.ContainsRefreshedPage(info.PageInfo, RefreshedInfos) || info.PageInfo == null)
                    RefreshedInfos.Add(info);
            }

            ListPageInfo listPageInfo = PageInfosManager.GetOpened(openParam.ListPageIndex) as ListPageInfo;
            if (listPageInfo != null && !PageActionFieldControl.ContainsRefreshedPage(listPageInfo, RefreshedInfos))
                RefreshedInfos.Add(new RefreshedInfo(listPageInfo));
        }

        /// <summary>
        /// Records the outcome of the previous list item in the list's selection.
        /// </summary>
        public static void StoreLastExecutedListItemResult(ListPageInfo listPageInfo, IList<ListItem> listItems,
            int? lastExecutedListItemIndex, Exception lastEx)
        {
            if (!lastExecutedListItemIndex.HasValue || listPageInfo.SelectionInfo == null)
                return;

            if (listPageInfo.SelectionInfo.SelectedListItemInfos == null)
                listPageInfo.SelectionInfo.SelectedListItemInfos = new Dictionary<int, QuickActionResult>();
            listPageInfo.SelectionInfo.SelectedListItemInfos[listItems[lastExecutedListItemIndex.Value].Index] =
                (lastEx == null) ? QuickActionResult.Executed : QuickActionResult.Failed;
        }

        public static MultiExecutionResult<int?> CreateMultiExecutionSucessResult(ref int? countOfSuccess)
        {
            countOfSuccess = (countOfSuccess ?? 0) + 1;
            return new MultiExecutionResult<int?> { Result = countOfSuccess };
        }

        /// <summary>
        /// The previous item failed (lastEx): after the last item the error is shown and the run
        /// ends; otherwise the user is asked whether to go on, and a No ends the run. The failed
        /// rows are handed to failedAction. Returns true when there was an error; result is null
        /// when the run goes on with the current item.
        /// </summary>
        protected bool HandleMultiExecutionError(ListPageInfo listPageInfo, IList<ListItem> listItems,
            Action<IDictionary<int, QuickActionResult>> failedAction, int? listItemIndex, int? countOfSuccess,
            Exception lastEx, Func<string, string> lastErrorMessage, Func<string, string> continueQuestion,
            out MultiExecutionResult<int?> result)
        {
            result = null;
            if (lastEx == null)
                return false;

            if (!listItemIndex.HasValue)
            {
                if (countOfSuccess.HasValue && countOfSuccess.Value > 0)
                    RefreshListAfterMultipleExecutionFinished(listPageInfo, false);
                ProgressView.Show(Strings.ERROR_TITLE, lastErrorMessage(lastEx.Message));
                CallFailedAction(listPageInfo, failedAction);
                result = new MultiExecutionResult<int?> { Result = countOfSuccess, Break = true };
                return true;
            }

            if (!ProgressView.ShowYesNoQuestion(Strings.ERROR_TITLE, continueQuestion(lastEx.Message)))
            {
                if (countOfSuccess.HasValue && countOfSuccess.Value > 0)
                    RefreshListAfterMultipleExecutionFinished(listPageInfo, false);
                CallFailedAction(listPageInfo, failedAction);
                result = new MultiExecutionResult<int?> { Result = countOfSuccess, Break = true };
            }
            return true;
        }

        /// <summary>
        /// After the last item (listItemIndex null): the list is refreshed when asked, the success
        /// message is shown and failed rows are handed to failedAction.
        /// </summary>
        protected bool HandleMultiExecutionFinish(ListPageInfo listPageInfo, IList<ListItem> listItems,
            CardOpenByListItemParam openParam, int? listItemIndex, int? countOfSuccess, bool refreshList,
            Func<string> successMessage, out MultiExecutionResult<int?> result)
        {
            result = null;
            if (listItemIndex.HasValue)
                return false;

            if (refreshList)
                RefreshListAfterMultipleExecutionFinished(listPageInfo, false);
            if (countOfSuccess.HasValue && countOfSuccess.Value > 0)
                Result.Items.Add(new ToastResultItem(null, successMessage(), true, true));
            CallFailedAction(listPageInfo, failedAction: null);

            result = new MultiExecutionResult<int?> { Result = countOfSuccess, Break = true };
            return true;
        }

        private static void CallFailedAction(ListPageInfo listPageInfo, Action<IDictionary<int, QuickActionResult>> failedAction)
        {
            if (failedAction == null || listPageInfo.SelectionInfo == null || listPageInfo.SelectionInfo.SelectedListItemInfos == null)
                return;

            IDictionary<int, QuickActionResult> failed = listPageInfo.SelectionInfo.SelectedListItemInfos
                .Where(kvp => kvp.Value == QuickActionResult.Failed).ToDictionary(kvp => kvp.Key, kvp => kvp.Value);
            if (failed.Count > 0)
                failedAction(failed);
        }

        protected void RefreshListAfterMultipleExecutionFinished(ListPageInfo listPageInfo, bool forceDownload)
        {
            if (!PageInfosManager.IsOpened(listPageInfo))
                return;
            new PageActionRefresh(InitParams).RefreshListSimple(listPageInfo, forceDownload);
        }

        /// <summary>
        /// Runs an action of type T on the hidden card of one list item, then closes that card.
        /// </summary>
        protected void ExecuteOnListItem<T>(ListItem listItem, Field field, CardOpenByListItemParam openParam,
            Func<PageActionParams, T> createPageAction, Action<T, CardPageInfo> execute) where T : PageActionBase
        {
            CardPageInfo cardPageInfo = OpenAndHideCardByListItem(listItem, openParam);
            T pageAction = createPageAction(InitParams);
            execute(pageAction, cardPageInfo);
            if (PageInfosManager.IsOpened(cardPageInfo))
                new PageActionClose(InitParams).CloseOpenedByListItem(cardPageInfo.Index);
        }

        #endregion
    }
}

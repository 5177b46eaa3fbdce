/*
 * Rebuilds the stack of opened pages from a saved app state: the home page is always added first,
 * then saved list, card and sync pages are restored one after another in their saved order.
 * Restore resets the shared index fields and calls ProcessNext, which advances _PageIndexA and
 * looks that index up among saved lists, then cards, then the sync state; each Add method adds its
 * page info and calls ProcessNext again, passing its own hierarchy item as the parent, until an
 * index has no saved page. Cards loaded along the way are collected in one shared list so later
 * pages can reuse them instead of loading them again. After the chain, a pending push-notification
 * command and calendar card open are run, TypeInfo records what was added, and on any exception
 * the added pages are cleared and the exception is rethrown.
 */
using AldeLin.Barcode;
using AldeLin.Card;
using AldeLin.Card.FieldValues;
using AldeLin.Favorite;
using AldeLin.Home;
using AldeLin.List;
using AldeLin.List.Filter;
using AldeLin.Login;
using AldeLin.Model;
using AldeLin.Model.Configuration;
using AldeLin.Offline;
using AldeLin.Resources.Strings;
using AldeLin.Settings;
using AldeLin.State;
using AldeLin.Synchronization;
using AldeLin.Utils;
using AldeLin.ViewModelController;
using AldeLin.WebService.Parser;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace AldeLin.ListAndCard.ActionProcessing
{
	using Card = AldeLin.Card.Card;

	public class PageActionRestore : PageActionOpen
	{
		/// <summary>
		/// Counts restored pages that are visible; it is advanced together with _PageIndexA, but
		/// only for visible pages and for the sync page.
		/// </summary>
		private int _PageIndexV;
		/// <summary>
		/// Index of the page currently being restored, counting hidden pages too. It is the key
		/// into the saved Lists and Cards dictionaries, the page index given to each page info, and
		/// the value FixFocuses matches against.
		/// </summary>
		private int _PageIndexA;
		/// <summary>
		/// Saved pages state for the current Restore call. ProcessNext, DownloadListItems and
		/// FixFocuses read it, and FixFocuses also edits its focus entries in place.
		/// </summary>
		private PagesState _State;
		/// <summary>
		/// When false, lists that are not marked for initial refresh are restored with an empty
		/// item list instead of being loaded.
		/// </summary>
		private bool _LoadLists;

		public PageActionRestore(IList<PageControllerBase> controllers, IProgressView progressView)
			: base(controllers, progressView)
		{
		}

		/// <summary>
		/// Only the new-version path walks the saved pages; any other state, including null, gets
		/// just the home page plus whatever the push command or calendar open adds.
		/// </summary>
		public void Restore(AppState state, bool loadLists,
            Configuration configuration, CurrentConnectionMode currentConnectionMode, string pushNotificationCommand, bool isRFIDEnabled, Calendar.CalendarCardOpenInfo calendarOpen)
		{
			ProgressView.ProgressMessage = Strings.PLEASE_WAIT;

			// Only a state whose Version equals 6 is treated as restorable page by page; a null
			// state takes the same path as an old version.
			bool isNewVersion = (state != null && state.Version == 6);

            // Icons for all configured pages are prepared before any page info is built.
            AldeLin.Utils.UI.IconFactory.Instance.LoadOrCreateIcons(SessionManager.Instance.FileHelper, configuration.Pages);

			HomePageInfo home = new HomePageInfo(MNPlatform.Inst.PlatformBehavior.IsHomeGroupItemSelectable, 
                                                 HomeController.CollectGroups(configuration, currentConnectionMode, isRFIDEnabled), isNewVersion, true);
			// The home page goes into PageInfosManager before anything else, so later checks that
			// look for "more than one opened page" mean pages beyond home.
			this.PageInfosManager.Add(home);

			if (!isNewVersion)
			{
				// A null state means nothing was saved, so only a real version mismatch is logged.
				if (state != null)
				{
					Trace.LogError("Invalid app state version: " + state.Version);
				}

				TypeInfo.Type = PageActionType.AddHome;

				try
				{
                    ExecutePushNotificationCommand(pushNotificationCommand, currentConnectionMode);
                    ExecuteCalendarCardOpen(calendarOpen, configuration);

                    // More than one opened page means the push command or calendar open added
                    // something after home.
                    if (this.PageInfosManager.GetOpenedCount() > 1)
                    {
						TypeInfo.Type = PageActionType.AddHomeAndPages;
					}
				}
				catch
				{
					Trace.LogError("Restore error");

					// Pages added during the attempt are dropped with Clear(1) before the original
					// exception propagates to the caller.
					this.PageInfosManager.Clear(1);
					throw;
				}

				return;
			}

			// ProcessNext pre-increments _PageIndexA, so starting from zero makes the first
			// looked-up saved index 1.
			_PageIndexV = 0;
			_PageIndexA = 0;
			_State = state.Pages;
			_LoadLists = loadLists;

			try
			{
				// Shared cache of every card loaded during this restore; AddCard and
				// AddManuallyAddedItemsToList append to it and FindLoadedCard searches it.
				List<Card> loadedCards = new List<Card>();

                // The first restored page has no parent hierarchy item; later pages receive the
                // item of the page before them.
                ProcessNext(null, configuration, loadedCards);

				// The page just after home is remembered before the push command and calendar open
				// run, so it can be told whether they opened something of their own.
				PageInfo oldestOpenedPageBeforeExecutePushNotificationCommand = this.PageInfosManager.GetOpenedCount() > 1
					? this.PageInfosManager.GetOpened(1) : null;

                ExecutePushNotificationCommand(pushNotificationCommand, currentConnectionMode);
                ExecuteCalendarCardOpen(calendarOpen, configuration);

                if (this.PageInfosManager.GetOpenedCount() > 1)
                {
                    // Type becomes AddHomeAndPages when pages exist beyond home and either nothing
                    // was restored before the commands or a different page now sits after home.
                    // Example: a restored list sits after home and the push command opens nothing,
                    // so the same object is found there and TypeInfo.Type is not changed here.
                    if (oldestOpenedPageBeforeExecutePushNotificationCommand == null ||
                        oldestOpenedPageBeforeExecutePushNotificationCommand != this.PageInfosManager.GetOpened(1))
                    {
						TypeInfo.Type = PageActionType.AddHomeAndPages;
                    }
				}
			}
			catch
			{
				Trace.LogError("Restore error");

				this.PageInfosManager.Clear(1);

				// On failure the action reports only the home page, matching what remains after
				// Clear(1).
				TypeInfo.Type = PageActionType.AddHome;

				throw;
			}

            // The saved state is attached only when the page-by-page restore finished without an
            // exception; FixFocuses may already have corrected its focus entries.
            TypeInfo.Parameter = new PageActionTypeInfoParamRestore(state);
        }

        /// <summary>
        /// Lists are checked before cards, and the sync state only at index 1, so each index
        /// restores at most one page. The chain stops at the first index with no saved page.
        /// Example: Lists {1, 3} and Cards {2} restore list, card, list, then index 4 finds nothing
        /// and returns; a gap such as Lists {1, 3} alone stops after index 1.
        /// </summary>
        private void ProcessNext(ChangeLogHierarchyItem parentHierarchyItem, Configuration configuration, IList<Card> loadedCards)
		{
			_PageIndexA++;

			ListState listState;
			if(_State.Lists.TryGetValue(_PageIndexA, out listState))
			{
				if (listState.IsVisible)
				{
					_PageIndexV++;
				}

				AddList(listState, parentHierarchyItem, configuration, loadedCards);
				return;
			}

			CardState cardState;
			if (_State.Cards.TryGetValue(_PageIndexA, out cardState))
			{
				if (cardState.IsVisible)
				{
					_PageIndexV++;
				}

				AddCard(cardState, parentHierarchyItem, configuration, loadedCards);
				return;
			}

			// The sync page is only restored at the first index, and only when no list or card is
			// saved there.
			if (_PageIndexA == 1 && _State.SynchronizationState != null)
			{
				_PageIndexV++;

				AddSynchPage(_State.SynchronizationState, configuration, loadedCards);
				return;
			}
		}

        /// <summary>
        /// Rebuilds one list page: restores its filters and items, reapplies saved selections and
        /// edited values, adds manually added and RFID items, builds the page info, then continues
        /// the chain with this list's hierarchy item as the parent.
        /// </summary>
        private void AddList(ListState state, ChangeLogHierarchyItem parentHierarchyItem, Configuration configuration, IList<Card> loadedCards)
		{
			Trace.LogDebug("PageActionRestore::AddList: called, page = {0}, _LoadLists = {1}, InitialRefresh = {2}", state.PageName, _LoadLists.ToString(), state.InitialRefresh.ToString());

			// A page missing from the configuration throws, which sends Restore into its catch and
			// clears everything restored so far.
			Page page = configuration.GetPageByName(state.PageName);
			if(page == null)
				throw new Exception("List restore error: page is missing (" + state.PageName + ")");

			// The saved hierarchy item of this list is linked to the one passed down from the
			// previous page.
			ChangeLogHierarchyItem list2ParentHierarchyItem = CreateParentHierarchyItem(state.ParentHierarchyItem, parentHierarchyItem, configuration);
			ListFilter filter;
			IList<ListItem> listItems = DownloadListItems(configuration, page, state, list2ParentHierarchyItem, out filter);

			Dictionary<int, QuickActionResult> selections = null;
			// In multi-select mode the saved selections are matched to the freshly loaded items,
			// and the dictionary is keyed by each found item's current Index with its quick action
			// result as the value.
			if (state.IsMultiSelectMode)
			{
				List<KeyValuePair<ListItemIdentifier, QuickActionResult>> idSelections = new List<KeyValuePair<ListItemIdentifier, QuickActionResult>>();
				foreach (SelectedListItemState selectedItem in state.SelectedItems)
				{
					ListItemIdentifier id = new ListItemIdentifier(selectedItem);
					idSelections.Add(new KeyValuePair<ListItemIdentifier, QuickActionResult>(id, (QuickActionResult)selectedItem.QuickActionResult));
				}

				ListItemsManager listItemsManager = new ListItemsManager(null, listItems, false);
				var listItemAndResults = listItemsManager.FindListItemsByIdentifier<QuickActionResult>(idSelections);
				// ToDictionary throws if two found items share the same Index.
				selections = listItemAndResults.Select(li => li).ToList().ToDictionary(li => li.Key.Index, li => li.Value);
			}

			// Each saved modification pairs a list of field names with a list of real values
			// matched by position.
			List<KeyValuePair<ListItemIdentifier, KeyValuePair<List<string>, List<string>>>> idModifications =
				new List<KeyValuePair<ListItemIdentifier, KeyValuePair<List<string>, List<string>>>>();

			foreach (ListItemModifiedValuesState modifiedValues in state.ModifiedValues)
			{
				ListItemIdentifier id = new ListItemIdentifier(modifiedValues);
				idModifications.Add(new KeyValuePair<ListItemIdentifier, KeyValuePair<List<string>, List<string>>>(id, 
					new KeyValuePair<List<string>, List<string>>(modifiedValues.FieldNames, modifiedValues.Values)));
			}

			FavoriteId favoriteId = state.FavoriteId != null ? new FavoriteId(state.FavoriteId.Value) : null;

			// Saved edits are only reapplied when items were loaded; a null item list comes from
			// an initial-refresh list.
			if (listItems != null)
			{
				ListItemsManager listItemsManager = new ListItemsManager(null, listItems, false);
				foreach (var listItemAndModifications in listItemsManager.FindListItemsByIdentifier<KeyValuePair<List<string>, List<string>>>(idModifications).ToList())
				{
					// Field names and values are read at the same position i, so the two lists
					// must be the same length. Example: names [A, B] with values [x, y] set A to x
					// and B to y.
					for(int i = 0; i < listItemAndModifications.Value.Key.Count; i++)
					{
						string fieldName = listItemAndModifications.Value.Key[i];
						string fieldValueRealModified = listItemAndModifications.Value.Value[i];

						listItemAndModifications.Key.GetFieldByName(fieldName).ModifyValue(fieldValueRealModified);
					}
				}
			}
			// Passed by ref because a null item list is replaced with a new list when manually
			// added items exist.
			AddManuallyAddedItemsToList(state, loadedCards, page, ref listItems);

            // Runs after manually added items are handled, on the possibly replaced item list.
            RestoreRFIDListItems(state, page, listItems);

			IList<IList<BarcodeFieldInfo>> barcodeFieldSets;
			Field focusedFieldForTimerUpdate;

			// Barcode field sets and the field to focus for timer updates are taken from the page
			// and its restored filter.
			ListController.CollectBarcodeFields(page, filter, null, out barcodeFieldSets, out focusedFieldForTimerUpdate);

			ListQuickFilterSettings quickFilterSettings = PageActionBase.CreateListQuickFilterSettings(page, list2ParentHierarchyItem, favoriteId);

			// Unread-state tracking is set up with this page's index and the restored filter and
			// items.
			HandleListUnreadStateTrackingForListItems(page, false, favoriteId, _PageIndexA, filter, listItems);

			// HasFavoriteMenu is shown only when the list was not opened from a favorite.
			ListPageInfo pageInfo = new ListPageInfo(new ListPageInfoConstructorParam(_PageIndexA, page, state.TagName,
				listItems, filter, barcodeFieldSets, focusedFieldForTimerUpdate, quickFilterSettings)
			{
				CreationFilters = GetCreationFilters(page, (ListFilter)filter),
				HierarchyItem = list2ParentHierarchyItem,
				IsAdded = true,
				IsDefaultDrillDown = state.OpenedByDefaultDrillDown,
				HasFavoriteMenu = (state.FavoriteId == null) ? ListAndCardControllerBase.FavoriteMenu.Show : ListAndCardControllerBase.FavoriteMenu.Hide,
				FavoriteId = favoriteId,
				ParentFieldCaption = state.ParentFieldCaption,
                SelectionInfo = new ListSelectionInfo
				{
					MultiSelectMode = state.IsMultiSelectMode,
					SelectedListItemInfos = selections,
				},
				IsRestored = true
			});
			pageInfo.ReadOnly = state.ReadOnly;
			pageInfo.ShowHide(state.IsVisible);

			// A list with no loaded items gets no unread count.
			if (listItems == null)
			{
				pageInfo.UnreadCount = null;
			}

			// Pages are added in the same order as their saved indices because each Add method
			// adds itself before calling ProcessNext.
			this.PageInfosManager.Add(pageInfo);

			// Must run before ProcessNext, because FixFocuses matches on _PageIndexA, which still
			// holds this list's index here.
			FixFocuses(page, listItems);

            ProcessNext(list2ParentHierarchyItem, configuration, loadedCards);
        }

		/// <summary>
		/// Adds saved manually added items that the loaded list lacks, loading each one as a card
		/// and recording it in loadedCards for later reuse.
		/// </summary>
		private void AddManuallyAddedItemsToList(ListState state, IList<Card> loadedCards, Page page, ref IList<ListItem> listItems)
		{
			if(state.ManuallyAddedItems == null || state.ManuallyAddedItems.Count == 0)
			{
				return;
			}

			// Only used for its identifier, to recognise saved entries that refer to the empty
			// placeholder item.
			EmptyListItem emptyListItem = new EmptyListItem();
			if (listItems == null)
			{
				listItems = new List<ListItem>();
			}
			ListItemsManager listItemsManager = new ListItemsManager(page, listItems, false);

			foreach (ListItemIdState listItemId in state.ManuallyAddedItems)
			{
				ListItemIdentifier id = new ListItemIdentifier(listItemId);
				if (id == emptyListItem.Identifier)
				{
					//Important: EmptyListItem is not a real list item! Its id is a special id, its key values are changed!
					//If we search for this EmptyListItem id, we will find EVERYTHING!Because this id is a special id, and 
					//its KeyValues is always the same. No real ListItem has this key values: "0".
					continue;
				}

				// Items already in the list are skipped, so reloading a list that still contains
				// them adds no duplicates.
				ListItem listItem = listItemsManager.FindListItemByIdentifier(id);
				if (listItem != null)
				{
					continue;
				}

				Card card;
                // For an offline page the card is loaded from the related page by its saved
                // offline card id; otherwise it is found by key filters.
                if (page.IsOffline)
                {
                    CardDownloader downloader = new CardDownloader();

                    card = downloader.Load(new CardLoadParam(page.RelatedPage, new OfflineCardId(listItemId.OfflineCardId.Value))
                    {
                        NotDeletedOnly = true
                    }).Current.Card;
                }
				else
				{
					CardDownloader downloader = new CardDownloader();
					List<FilterCriteria> filters = new List<FilterCriteria>();
					foreach (Field field in page.RelatedPage.KeyFields)
					{
						// Saved key values line up with KeyFields by position. Example: key fields
						// [No, LineNo] with saved values ["A", "2"] give filters No = A and LineNo
						// = 2.
						IFieldValue fieldValue = FieldValueFactory.CreateWithRealValue(field, listItemId.KeyValues[page.RelatedPage.KeyFields.ToList().IndexOf(field)]);
						filters.Add(new FilterCriteria(field, fieldValue));
					}
					card = downloader.LoadOrDownload(new CardDownloadParam(page.RelatedPage)
					{
						ProgressView = ProgressView,
						ListPage = page,
						Filters = filters,
						DownloadCacheableImages = true,
						IsConnectedOffline = false
					}).Current.Card;
				}

				// The card goes both into the list and into loadedCards, so a later card page with
				// the same identity can reuse it.
				listItemsManager.AddItem(card);
				loadedCards.Add(card);
			}
		}

        /// <summary>
        /// Puts back RFID data that the page has no field to store, and only for items that are
        /// RFID list items.
        /// </summary>
        private void RestoreRFIDListItems(ListState state, Page page, IList<ListItem> listItems)
        {
            if (state.RFIDItemsWithNotPersistedInfo == null || state.RFIDItemsWithNotPersistedInfo.Count == 0)
			{
				return;
			}

			// With no items there is nothing to match the saved RFID entries against.
			if(listItems == null || listItems.Count == 0)
			{
				return;
			}

			ListItemsManager listItemsManager = new ListItemsManager(page, listItems, false);

			foreach (RFIDListItemState rfidListItem in state.RFIDItemsWithNotPersistedInfo)
			{
				// Items that are not RFID list items give null through the as cast and are skipped
				// like missing ones.
				AldeLin.RFID.RFIDListItem listItem = listItemsManager.FindListItemByIdentifier(new ListItemIdentifier(rfidListItem.Id)) as AldeLin.RFID.RFIDListItem;
				if (listItem == null)
				{
					continue;
				}

				// Hexa and text are only restored when the page lacks a field for them and the
				// saved text is non-empty.
				if (page.RFIDHexaField == null && !string.IsNullOrEmpty(rfidListItem.Hexa))
				{
					listItem.SetRFIDHexa(rfidListItem.Hexa);
				}

				if (page.RFIDGS1Field == null && !string.IsNullOrEmpty(rfidListItem.Text))
				{
					listItem.SetRFIDText(rfidListItem.Text);
				}

				// A failure reason is only restored for an item whose status is Failed.
				if (page.RFIDFailedReasonField == null && listItem.GetRFIDStatus() == AldeLin.RFID.RFIDItemStatus.Failed)
				{
					listItem.SetRFIDFailedReason(rfidListItem.FailedReason);
				}
			}
		}

		/// <summary>
		/// Corrects the saved open-item focus for this list after reloading, and handles only the
		/// first entry whose page index matches _PageIndexA.
		/// </summary>
		private void FixFocuses(Page page, IList<ListItem> listItems)
		{
			if(_State.FocusState.ListItemOpenFocusState == null)
			{
				return;
			}

			for (int i = 0; i < _State.FocusState.ListItemOpenFocusState.ListPageIndices.Count; i++)
			{
				// ListPageIndices and Focuses are parallel lists, so an entry is removed from both
				// at the same position.
				if (_State.FocusState.ListItemOpenFocusState.ListPageIndices[i] == _PageIndexA)
				{
					ListItemIdentifier id = new ListItemIdentifier(_State.FocusState.ListItemOpenFocusState.Focuses[i]);
					ListItemsManager listItemsManager = new ListItemsManager(page, listItems, false);
					ListItem listItem = listItemsManager.FindListItemByIdentifier(id);
					// If the focused item is no longer in the list, its focus entry is removed.
					if (listItem == null)
					{
						_State.FocusState.ListItemOpenFocusState.ListPageIndices.RemoveAt(i);
						_State.FocusState.ListItemOpenFocusState.Focuses.RemoveAt(i);
						break;
					}

					// Items can move when the list is reloaded. Example: a focus saved at Index 5
					// whose item is now at 3 is changed to 3.
					if (listItem.Index != id.Index)
					{
						_State.FocusState.ListItemOpenFocusState.Focuses[i].Index = listItem.Index;
					}

					break;
				}
			}
		}

        /// <summary>
        /// Rebuilds the predefined and configured filters from the saved state, then loads items
        /// according to InitialRefresh and _LoadLists.
        /// </summary>
        private IList<ListItem> DownloadListItems(Configuration configuration, Page page, ListState state, ChangeLogHierarchyItem currentParentHierarchyItem, out ListFilter filter)
		{
			List<ListFilterCriteria> fullFilter = new List<ListFilterCriteria>();

			List<ListFilterCriteria> predefinedFilters = null;
			if (state.PredefinedFilters != null)
			{
				predefinedFilters = new List<ListFilterCriteria>();
				foreach (StateFilter predefined in state.PredefinedFilters)
				{
					IFieldValue fieldValue;
					Field field;
					field = page.GetFieldByName(predefined.Filter);
					fieldValue = RestoreFieldValue(field, predefined.FieldValue);
					predefinedFilters.Add(new ListFilterCriteria(field, fieldValue,
						predefined.SearchType, predefined.Type, predefined.IsOwn, predefined.IsPagePredefined));
				}
				fullFilter.AddRange(predefinedFilters);
			}

			StateFilter predefinedOwnFilter = null;
			// The first saved predefined filter marked IsOwn decides which own-criteria type
			// OwnFilterHelper adds to the predefined list.
			if (state.PredefinedFilters != null)
			{
				predefinedOwnFilter = state.PredefinedFilters.FirstOrDefault(pf => pf.IsOwn);
			}

			if (predefinedOwnFilter != null)
			{
				if (predefinedFilters == null)
				{
					predefinedFilters = new List<ListFilterCriteria>();
				}

				OwnFilterHelper.AddOwnCriteria(predefinedFilters, page, true, predefinedOwnFilter.Type);
			}

			List<ListFilterCriteria> configuredFilters = null;
			if (state.ConfiguredFilters != null)
			{
				configuredFilters = new List<ListFilterCriteria>();
				foreach (StateFilter fou in state.ConfiguredFilters)
				{
					IFieldValue fieldValue;
					Field field;
					field = page.GetFieldByName(fou.Filter);
					fieldValue = RestoreFieldValue(field, fou.FieldValue);
					configuredFilters.Add(new ListFilterCriteria(field, fieldValue,
						fou.SearchType, fou.Type, fou.IsOwn, fou.IsPagePredefined));
				}

				fullFilter.AddRange(configuredFilters);
			}

			StateFilter configuredOwnFilter = null;
			if (state.ConfiguredFilters != null)
			{
				// The configured filters get their own criteria in the same way, from the first
				// configured filter marked IsOwn.
				configuredOwnFilter = state.ConfiguredFilters.FirstOrDefault(pf => pf.IsOwn);
			}

			if (configuredOwnFilter != null)
			{
				if (configuredFilters == null)
				{
					configuredFilters = new List<ListFilterCriteria>();
				}

				OwnFilterHelper.AddOwnCriteria(configuredFilters, page, true, configuredOwnFilter.Type);
			}

			// Either part may be null when the saved state had no filters of that kind and no own
			// filter.
			filter = new ListFilter(predefinedFilters, configuredFilters);

			IList<ListItem> listItems;

			// An initial-refresh list gets no items; the null is returned to AddList, which then
			// skips edits and clears the unread count.
			if (state.InitialRefresh)
			{
				listItems = null;
			}
			else if (_LoadLists)
			{
				// With a saved sync state, the request sets ForceDownload; the request without one
				// omits it.
				if (_State.SynchronizationState != null)
				{
					listItems = new ListDownloader().LoadOrDownload(new ListDownloadParam(page) {
                        ProgressView = ProgressView,
						PredefinedFilters = filter.RealPredefinedCopies,
						ConfiguredFilters = filter.RealConfiguredCopies,
						ParentCardHierarchyItem = currentParentHierarchyItem,
						ForceDownload = true,
                        IsConnectedOffline = false,
                        Configuration = configuration
                    });
				}
				else
				{
					listItems = new ListDownloader().LoadOrDownload(new ListDownloadParam(page) {
                        ProgressView = ProgressView,
                        PredefinedFilters = filter.RealPredefinedCopies,
						ConfiguredFilters = filter.RealConfiguredCopies,
						ParentCardHierarchyItem = currentParentHierarchyItem,
                        IsConnectedOffline = false,
                        Configuration = configuration
                    });
				}
			}
			else
			{
				// When lists are not to be loaded, the page starts with an empty, non-null item
				// list.
				listItems = new List<ListItem>();
			}

            return listItems;
		}

        /// <summary>
        /// Rebuilds one card page: picks how to get the card from its controller type, reapplies
        /// saved field edits, field control and workflow state, adds the page info, then continues
        /// the chain.
        /// </summary>
        private void AddCard(CardState state, ChangeLogHierarchyItem parentHierarchyItem, Configuration configuration, IList<Card> loadedCards)
		{
			ProgressView.ProgressMessage = Strings.PLEASE_WAIT;

			Page page = configuration.GetPageByName(state.PageName);
			if (page == null)
				throw new Exception("Card restore error: page is missing (" + state.PageName + ")");

			// The list page is optional and is null when none was saved.
			Page listPage = state.ListPageName == null ? null : configuration.GetPageByName(state.ListPageName);

			OfflineCardId offlineCardId = null;
			if (state.OfflineCardId != null)
			{
				offlineCardId = new OfflineCardId(state.OfflineCardId.Value);
			}

			ChangeLogHierarchyItem card2ParentHierarchyItem = CreateParentHierarchyItem(state.ParentHierarchyItem, parentHierarchyItem, configuration);

			List<Card> detailRelatedCards = new List<Card>();

			// Up to two of the most recently opened cards are passed when creating a new card, the
			// latest first.
			var lastDetail = this.PageInfosManager.GetOpenedCards().LastOrDefault();
			if (lastDetail != null)
			{
				detailRelatedCards.Add(lastDetail.Card);

				// TakeWhile stops at the latest card, so the last of the cards before it is the
				// second most recent.
				var secondLasDetail = this.PageInfosManager.GetOpenedCards().TakeWhile(ci => ci != lastDetail).LastOrDefault();
				if (secondLasDetail != null)
				{
					detailRelatedCards.Add(secondLasDetail.Card);
				}
			}

			IList<FilterCriteria> predefinedFilters = new List<FilterCriteria>();
			// The predefined filters of the latest opened list are reused for the card's
			// visibility rules and page info.
			var lastList = this.PageInfosManager.GetOpenedLists().LastOrDefault();
			if (lastList != null)
			{
				predefinedFilters = lastList.Filter.Predefined.Cast<FilterCriteria>().ToList();
			}

			List<FilterCriteria> filters = new List<FilterCriteria>();
			// Saved filters are rebuilt against this card's page and identify the card to reuse or
			// download.
			foreach (StateFilter stateFilter in state.Filters)
			{
				Field field = page.GetFieldByName(stateFilter.Filter);
				IFieldValue fieldValue = RestoreFieldValue(field, stateFilter.FieldValue);
				filters.Add(new FilterCriteria(field, fieldValue, stateFilter.SearchType));
			}

			Card card = null;
			VisibleChangeLogItem failedChangeLogItem = null;
			bool isCreationCanceled = false;

			// For a CardView page, a missing offline id or an empty key means a new card is
			// created; otherwise an already loaded card is reused, or the card is loaded and
			// cached.
			if (state.Type == CardControllerType.CardView)
			{
				if (page.IsOffline)
				{
					if (offlineCardId == null)
					{
						card = new CardCreator().Create(page, listPage, detailRelatedCards, filters, card2ParentHierarchyItem,
							ProgressView, out isCreationCanceled).Current.Card;
					}
					else
					{
						card = FindLoadedCard(page, offlineCardId, loadedCards);
						if (card == null)
						{
							card = new CardDownloader().Load(new CardLoadParam(page, offlineCardId)
							{
								NotDeletedOnly = true,
							}).Current.Card;

							loadedCards.Add(card);
						}
					}
				}
				else
				{
					if (String.IsNullOrEmpty(state.Key))
					{
						card = new CardCreator().Create(page, listPage, detailRelatedCards, filters, card2ParentHierarchyItem,
							ProgressView, out isCreationCanceled).Current.Card;
					}
					else
					{
						card = FindLoadedCard(page, filters, loadedCards);
						if (card == null)
						{
							card = new CardDownloader().LoadOrDownload(new CardDownloadParam(page)
							{
								ProgressView = ProgressView,
								ListPage = listPage,
								Filters = filters,
								DownloadCacheableImages = true,
								IsConnectedOffline = false
							}).Current.Card;

							loadedCards.Add(card);
						}
					}
				}
			}
			else if (state.Type == CardControllerType.Report)
			{
				card = FindLoadedCard(page, filters, loadedCards);
				if (card == null)
				{
					card = new CardDownloader().LoadOrDownload(new CardDownloadParam(page)
					{
						ProgressView = ProgressView,
						ListPage = listPage,
						Filters = filters,
						DownloadCacheableImages = true,
						IsConnectedOffline = false
					}).Current.Card;

					loadedCards.Add(card);
				}
			}
			else
			{
				// Other types look for their failed change-log entry on the sync page, which can
				// only have been restored earlier at index 1.
				if (state.FailedChangeLogItemId != null)
				{
					SyncPageInfo syncInfo = this.PageInfosManager.GetAllOpened().Where(ri => (ri is SyncPageInfo)).Cast<SyncPageInfo>().FirstOrDefault();
					if (syncInfo != null)
					{
						failedChangeLogItem = syncInfo.ChangeLogItems.Where(ci => ci.Id == state.FailedChangeLogItemId.Value).FirstOrDefault();
					}
				}

				// A SyncFailed card whose change-log entry is not on the sync page restored earlier
				// is not restored, and the chain stops here.
				if (state.Type == CardControllerType.SyncFailed && failedChangeLogItem == null)
				{
					return;
				}

				// A failed creation is loaded from the offline store by id; any other failed
				// change is downloaded with the entry's modified values applied. Neither result is
				// cached in loadedCards.
				if (state.Type == CardControllerType.SyncFailed && failedChangeLogItem.Type == CLType.Creation)
				{
					card = new CardDownloader().Load(new CardLoadParam(page, offlineCardId)
					{
						NotDeletedOnly = true,
					}).Current.Card;
				}
				else if (state.Type == CardControllerType.SyncFailed)
				{
					card = new CardDownloader().LoadOrDownload(new CardDownloadParam(page)
					{
						ProgressView = ProgressView,
						ListPage = page,
						Filters = filters,
						ModifiedValues = failedChangeLogItem.ModifiedValues,
						DownloadCacheableImages = true,
						IsConnectedOffline = false
					}).Current.Card;
				}
				else
				{
					card = FindLoadedCard(page, filters, loadedCards);
					if (card == null)
					{
						card = new CardDownloader().LoadOrDownload(new CardDownloadParam(page)
						{
							ProgressView = ProgressView,
							ListPage = listPage,
							Filters = filters,
							DownloadCacheableImages = true,
							IsConnectedOffline = false
						}).Current.Card;

						loadedCards.Add(card);
					}
				}
			}

			// Saved edits are matched by field name, and the first saved entry per field is used.
			foreach (CardItem item in card.Items)
			{
				CardStateModifiedItem modifiedItem = state.ModifiedItems.Where(mi => mi.FieldName == item.Field.Name).FirstOrDefault();
				if (modifiedItem != null)
				{
					item.SetRestoredValues(modifiedItem.ValueRealOriginal, modifiedItem.ValueRealModified, true);
					item.GetVisibleValue();
				}
			}

			// The field control comes from the card's FieldControl field value when the page has
			// one; otherwise a default one is created.
			var fieldControlField = card.Page.GetFieldByMobileType(MobileType.FieldControl);
			FieldsControl fieldControl = null;
			if (fieldControlField == null)
			{
				fieldControl = new FieldsControl();
			}
			else
			{
				FieldsControlParser fieldsControlParser = new FieldsControlParser();
				fieldControl = fieldsControlParser.Parse(card.GetCardItemByField(fieldControlField.Name).ValueModified.GetReal());
			}

			Dictionary<string, Dictionary<uint, WorkflowWizardHelper.FieldState>> fieldStates = new Dictionary<string, Dictionary<uint, WorkflowWizardHelper.FieldState>>();
			WorkflowWizardHelper workflowWizardHelper = null;
			// Workflow state is rebuilt as field name to stage to field state. Example: field A
			// saved with stages 1 and 2 gives fieldStates[A] = {1, 2}; a repeated field name or
			// stage replaces the earlier entry.
			if (state.WorkFlowState != null && state.WorkFlowState.FieldStates != null)
			{
				foreach (WorkFlowFieldStates workFlowFieldStates in state.WorkFlowState.FieldStates)
				{
					Dictionary<uint, WorkflowWizardHelper.FieldState> stageStates = new Dictionary<uint, WorkflowWizardHelper.FieldState>();
					foreach (WorkFlowFieldStageState stageState in workFlowFieldStates.StageStates)
					{
						stageStates[stageState.Stage] = new WorkflowWizardHelper.FieldState(stageState.IsMandatory, stageState.IsValidated, stageState.MandatoryState);
					}

					fieldStates[workFlowFieldStates.FieldName] = stageStates;
				}

				// A workflow wizard helper is only created when at least one field state was
				// saved; otherwise it stays null.
				if (fieldStates.Count > 0)
				{
					CardItemVisibilityHelper cardItemVisibility = new CardItemVisibilityHelper(card, state.Type, failedChangeLogItem, predefinedFilters);
					cardItemVisibility.FieldControl = fieldControl;
					workflowWizardHelper = new WorkflowWizardHelper(card, cardItemVisibility, fieldStates, state.WorkFlowState.CurrentStage, state.WorkFlowState.PreviousClickedCount, state.WorkFlowState.StageRestarted, state.WorkFlowState.IsNewCreated);

					// The visibility helper and the wizard helper refer to each other, so the link
					// is set after both exist.
					cardItemVisibility.WorkflowWizardHelper = workflowWizardHelper;
				}
			}

			string favoriteTitle = null;
			// The title comes from the favorite only if it still exists; otherwise it stays null.
			if (state.FavoriteId != null)
			{
				FavoriteItem item = SessionManager.Instance.FavoritesManager.Get(new FavoriteId(state.FavoriteId.Value));
				if (item != null)
				{
					favoriteTitle = item.Name;
				}
			}

			// IsRead is only set when unread tracking is enabled for the card's page, and is null
			// otherwise.
			CardPageInfo pageInfo = new CardPageInfo(new CardPageInfoConstructorParam(_PageIndexA, state.TagName, card, state.Type, AddType.AddedExisting)
			{
				HierarchyItem = card2ParentHierarchyItem,
				Title = favoriteTitle,
				IsDefaultDrillDown = state.OpenedByDefaultDrillDown,
				HasFavoriteMenu = (state.FavoriteId == null) ? ListAndCardControllerBase.FavoriteMenu.Show : ListAndCardControllerBase.FavoriteMenu.Hide,
				FavoriteId = state.FavoriteId != null ? new FavoriteId(state.FavoriteId.Value) : null,
				IsNavigationPossible = state.NavigationEnabled,
				SelectedCacheableImageIndex = state.SelectedCacheableImageIndex,
				FieldControl = fieldControl,
				WorkflowWizardHelper = workflowWizardHelper,
				IsRead = UnreadStateTrackingManager.IsUnreadStateTrackingEnabled(card.Page) ? SessionManager.Instance.UnreadTrackingManager.IsRead(card) : (bool?)null
			});
			pageInfo.PredefinedFilters = predefinedFilters;
			pageInfo.FailedChangeLogItem = failedChangeLogItem;

			pageInfo.ShowHide(state.IsVisible);
			this.PageInfosManager.Add(pageInfo);

			// A canceled creation throws after the page was added; Restore's catch then clears the
			// pages, so no later saved pages are restored.
			if (isCreationCanceled)
			{
				throw new CreationCanceledException();
			}

			ProcessNext(card2ParentHierarchyItem, configuration, loadedCards);
		}

        /// <summary>
        /// Opens the sync page through a separate PageActionOpen that shares this action's init
        /// parameters, then continues the chain without a parent hierarchy item.
        /// </summary>
        private void AddSynchPage(SynchronizationState state, Configuration configuration, IList<Card> loadedCards)
        {
            ProgressView.ProgressMessage = Strings.PLEASE_WAIT;

            PageActionOpen pa = new PageActionOpen(this.InitParams);
			pa.OpenSync(state.IsPendingOnlySet);

            ProcessNext(null, configuration, loadedCards);
        }

		/// <summary>
		/// Copies a saved hierarchy item and links it to the parent's item. A null saved item gives
		/// null, so the next page in the chain gets no parent.
		/// </summary>
		private static ChangeLogHierarchyItem CreateParentHierarchyItem(ParentHierarchyItemState currentHierarchyState, ChangeLogHierarchyItem parentHierarchyItem, Configuration configuration)
		{
			if (currentHierarchyState == null) return null;

			ChangeLogHierarchyItem result = new ChangeLogHierarchyItem();

			result.Id = currentHierarchyState.Id;

			// A card id is only built when a page name is set and either an offline id or a key
			// was saved; the page must then exist in the configuration.
			if (!String.IsNullOrEmpty(currentHierarchyState.PageName) && (currentHierarchyState.CardId != null || currentHierarchyState.Key != null))
			{
				result.UnifiedCardId = new UnifiedCardId(currentHierarchyState.PageName,
                    currentHierarchyState.CardId != null ? new OfflineCardId(currentHierarchyState.CardId.Value) : null,
					currentHierarchyState.Key,
                    configuration.GetPageByName(currentHierarchyState.PageName).IsOffline);
			}

			result.PageName = currentHierarchyState.PageName;
			result.ListPageName = currentHierarchyState.ListPageName;
			result.FieldName = currentHierarchyState.FieldName;
			result.RelationNo = currentHierarchyState.RelationNo;

			if (parentHierarchyItem != null)
			{
				result.ParentHierarchyId = parentHierarchyItem.Id;
				result.ParentHierarchy = parentHierarchyItem;
			}

			return result;
		}

		/// <summary>
		/// Builds configured list filters from a saved list state without adding own criteria; the
		/// state's ConfiguredFilters must not be null, as the foreach reads it directly.
		/// </summary>
		public static List<ListFilterCriteria> CreateConfiguredFilters(Page page, ListState state)
		{
			List<ListFilterCriteria> configuredFilters = new List<ListFilterCriteria>();
			foreach (StateFilter fou in state.ConfiguredFilters)
			{
				IFieldValue fieldValue;
				Field field;
				field = page.GetFieldByName(fou.Filter);
				fieldValue = RestoreFieldValue(field, fou.FieldValue);
				configuredFilters.Add(new ListFilterCriteria(field, fieldValue,
					fou.SearchType, fou.Type, fou.IsOwn, fou.IsPagePredefined));
			}

			return configuredFilters;
		}

		/// <summary>
		/// An empty command does nothing; a command whose init result is not Ok only adds a toast
		/// to the result and is not executed.
		/// </summary>
		private void ExecutePushNotificationCommand(string command, CurrentConnectionMode currentConnectionMode)
		{
			if (String.IsNullOrEmpty(command))
			{
				return;
			}

            Trace.LogInfo("[::] ExecutePushNotificationCommand (restore): command = {0}", command ?? "");

			PageActionFieldControl pa = new PageActionFieldControl(this.InitParams);
			FieldsControl fieldsControl = null;
			if (pa.ExecutePushNotificationCommandInit(command, currentConnectionMode, out fieldsControl).Key != PushNotificationCommandResult.Ok)
			{
                this.Result.Items.Add(new ToastResultItem(null, Strings.PUSH_NOTIFICATION_CAN_NOT_EXECUTED));
				return;
			}

            pa.ExecutePushNotificationCommand(fieldsControl);
		}

        /// <summary>
        /// Opens the calendar's card by page name, key and card id when calendar open info was
        /// passed.
        /// </summary>
        private void ExecuteCalendarCardOpen(Calendar.CalendarCardOpenInfo calendarOpen, Configuration configuration)
        {
            if (calendarOpen == null)
                return;

            Trace.LogInfo("[::] ExecuteCalendarCardOpen (restore): calendarOpen = {0}", calendarOpen.PageName ?? "");

            var page = configuration.GetPageByName(calendarOpen.PageName);
            var pa = new PageActionOpen(this.InitParams);
            pa.OpenCardOfCalendar(page, calendarOpen.NAVKey, calendarOpen.CardId);
        }

        /// <summary>
        /// Creates an empty value for the field, rebuilds its processed and original expression
        /// parts, and passes the plain saved value only when no processed expression exists.
        /// Example: a state with Value "10" and no expressions restores "10"; a state with a
        /// processed expression passes null as the value.
        /// </summary>
        private static IFieldValue RestoreFieldValue(Field field, FieldValueState fieldValueState)
		{
			if (fieldValueState == null)
			{
				return null;
			}

			IFieldValue fieldValue = FieldValueFactory.Create(field);
			List<IExpressionPart> expressionProcessed = null;
			if (fieldValueState.ExpressionProcessed != null && fieldValueState.ExpressionProcessed.Count > 0)
			{
				expressionProcessed = new List<IExpressionPart>();
				foreach (ExpressionPartState item in fieldValueState.ExpressionProcessed)
				{
					expressionProcessed.Add(RestoreExpressionPart(item, field, fieldValue));
				}
			}

			List<IExpressionPart> expressionOriginal = null;
			if (fieldValueState.ExpressionOriginal != null && fieldValueState.ExpressionOriginal.Count > 0)
			{
				expressionOriginal = new List<IExpressionPart>();
				foreach (ExpressionPartState item in fieldValueState.ExpressionOriginal)
				{
					expressionOriginal.Add(RestoreExpressionPart(item, field, fieldValue));
				}
			}

			fieldValue.Restore(expressionProcessed == null ? fieldValueState.Value : null, expressionProcessed, expressionOriginal);

			return fieldValue;
		}

		/// <summary>
		/// Nested values are restored with the same field, so expression parts can nest to any
		/// depth.
		/// </summary>
		private static IExpressionPart RestoreExpressionPart(ExpressionPartState expressionPartState, Field field, IFieldValue fieldValue)
		{
			return fieldValue.CreateExpressionPart(expressionPartState.Type, expressionPartState.OperatorType,
				expressionPartState.OriginalOperator, RestoreFieldValue(field, expressionPartState.FieldValue));
		}

		/// <summary>
		/// Matches loaded cards by their unified id against an offline id on the given page.
		/// </summary>
		private static Card FindLoadedCard(Page page, OfflineCardId offlineCardId, IList<Card> loadedCards)
		{
			var cardRef = new UnifiedCardId(page.Name, offlineCardId, null, isOffline: true);

			foreach (Card card in loadedCards)
			{
				UnifiedCardId toCompareId = new UnifiedCardId(card);
				if (cardRef == toCompareId)
				{
					return card;
				}
			}
			// Important: no such a loaded card
			return null;
		}

        /// <summary>
        /// Matches loaded cards by page name and by equal filters, as decided by
        /// FilterHelper.CompareFilters, and returns the first match.
        /// </summary>
        private static Card FindLoadedCard(Page page, List<FilterCriteria> filters, IList<Card> loadedCards)
		{
			foreach (Card card in loadedCards)
			{
				if (page.Name != card.Page.Name)
				{
					continue;
				}

				if (FilterHelper.CompareFilters(card.GetFilters(), filters))
				{
					return card;
				}
			}
			// Important: no such a loaded card
			return null;
		}
	}
}

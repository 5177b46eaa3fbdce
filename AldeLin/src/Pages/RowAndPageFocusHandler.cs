/*
 * Keeps, for every page keyed by its A index, which row has the keyboard focus: home group and
 * item, list item, card group or field, or sync row. It also tracks which page owns the focus
 * through the base class's `_FocusedPageIndex`. Home, list and card event handlers work out a new
 * `RowFocusInfo` and apply it either through `SetFocusToPage` or directly through
 * `CallRemoveFocus` and `CallSetFocus`. Those two store the entry and then invoke the remove and
 * set callbacks given to the constructor. Focus is always removed from the old row or page before
 * it is set on the new one. `GetState` and `SetState` round-trip the whole map, and `Destroy`
 * drops the callbacks.
 */
using System;
using AldeLin.List;
using System.Collections.Generic;
using AldeLin.Model.Configuration;
using AldeLin.ListAndCard.ActionProcessing;
using System.Linq;
using AldeLin.Card;
using AldeLin.Home;

namespace AldeLin.Pages
{
   internal class RowAndPageFocusHandler : FocusHandlerBase
   {
      /// <summary>
      /// Focus per page, keyed by A index, with key 0 holding the home page throughout. Several
      /// handlers edit these entries in place, so the object passed to a callback is the same
      /// instance that stays stored here.
      /// </summary>
      private Dictionary<int, RowFocusInfo> _FocusedInfoByPageIndexA = new Dictionary<int, RowFocusInfo>();
      /// <summary>
      /// Receives the page index, `false` when the whole page loses focus or null when only the row
      /// does, and the info being removed.
      /// </summary>
      private Action<int, bool?, RowFocusInfo> _RemoveFocus;
      /// <summary>
      /// Receives the page index, `true` when the whole page gains focus or null when only the row
      /// changes, and the info now stored for that page.
      /// </summary>
      private Action<int, bool?, RowFocusInfo> _SetFocus;

      public bool IsEnabled
      {
         // Reads the shortcut setting from the session manager singleton at every access, so the
         // value follows runtime changes.
         get { return SessionManager.Instance.ShortcutSettingsManager.ShortcutEnabled; }
      }

      /// <summary>
      /// `getPageInfos` goes only to the base class; the two callbacks are the handler's only way
      /// of reporting focus changes outward.
      /// </summary>
      public RowAndPageFocusHandler(Func<IList<PageInfo>> getPageInfos, Action<int, bool?, RowFocusInfo> removeFocus, Action<int, bool?, RowFocusInfo> setFocus)
         : base(getPageInfos)
      {
         _RemoveFocus = removeFocus;
         _SetFocus = setFocus;
      }

      #region Home


      public void HandleHomeItemClicked(HomePageInfo homePageInfo, int groupIndex, int itemIndex, PageInfoLists pageInfos)
      {
         // A click always targets a concrete group and item, so no default calculation is needed.
         var focusInfo = new RowFocusInfo { HomeGroupIndex = groupIndex, HomeItemIndex = itemIndex };
         // Nothing is done when the home page already owns the focus and its stored info equals
         // the clicked position under `RowFocusInfo`'s `==`.
         if (_FocusedPageIndex.CurrentIndexA == 0 && GetFocusInfoA(0) == focusInfo)
            return;

         SetFocusToPage(homePageInfo, focusInfo, pageInfos);
      }

      public void HandleHomeFavoritesChanged(HomePageInfo homePageInfo, PageInfoLists pageInfos)
      {
         // This edits the stored home entry in place rather than a copy.
         var currentRowFocusInfo = GetFocusInfoA(0);
         if (homePageInfo.IsGroupItemSelectable)
         {
            if (currentRowFocusInfo.HomeGroupIndex == 0)
            {
               // Clamps the item index to the new favourites count. For example, with focus on
               // item 4 and group 0 shrunk to 3 items, focus goes to item 0; an empty group gives
               // null.
               currentRowFocusInfo.HomeItemIndex = homePageInfo.Groups[0].Count > 0
                                                    ? (currentRowFocusInfo.HomeItemIndex < homePageInfo.Groups[0].Count
                                                          ? currentRowFocusInfo.HomeItemIndex
                                                          : 0)
                                                    : null;
               // With group 0 emptied, focus falls to group 1's header, or to its item 0 when that
               // group is hidden on purpose and its header can't take focus.
               if (currentRowFocusInfo.HomeItemIndex == null
                   && homePageInfo.Groups.Count > 1)
               {
                  currentRowFocusInfo.HomeGroupIndex = 1;
                  if (homePageInfo.Groups[1].IsHiddenOnPurpose)
                  {
                     currentRowFocusInfo.HomeItemIndex = 0;
                  }
               }
            }
         }
         SetFocusToPage(homePageInfo, currentRowFocusInfo, pageInfos);
      }

      public void HandleHomeGroupOpenedClosed(HomePageInfo homePageInfo, int groupIndex, PageInfoLists pageInfos)
      {
         if (!homePageInfo.IsGroupItemSelectable)
            return;

         // Works on a copy so the stored entry is still unchanged when `SetFocusToPage` compares
         // it with the new info.
         var focusInfo = GetFocusInfoA(0).Copy();
         // Opening or closing a group always lands on that group's header row.
         focusInfo.HomeItemIndex = null;
         focusInfo.HomeGroupIndex = groupIndex;

         SetFocusToPage(homePageInfo, focusInfo, pageInfos);
      }

      public void HandleHomeRowFocusMove(HomePageInfo homePageInfo, bool up, PageInfoLists pageInfos)
      {
         // Without a stored home entry the arrow key does nothing.
         var oldFocus = GetFocusInfoA(0);
         if (oldFocus == null)
            return;

         var newFocus = oldFocus.Copy();

         // `HomeGroupIndex.Value` assumes the stored home focus always names a group.
         var currentHomeRowId = new HomeRowId(oldFocus.HomeGroupIndex.Value, oldFocus.HomeItemIndex);
         // Finds the `RowIds` key of the current row by value; neighbouring rows are then reached
         // by key ±1.
         var keyValueRow = homePageInfo.RowIds.FirstOrDefault(x => x.Value == currentHomeRowId);
         HomeRowId newHomeRowId;
         // When no neighbouring key exists, `TryGetValue` leaves `newHomeRowId` at its default,
         // and the null check further down then re-applies the unchanged copy.
         if (homePageInfo.RowIds.TryGetValue(keyValueRow.Key + (up ? -1 : +1), out newHomeRowId))
         {
            var newGroup = homePageInfo.Groups[newHomeRowId.GroupId];
            // A collapsed group shows only its header, so any item index in it is dropped in
            // favour of a header row.
            if (!newGroup.IsExpanded)
            {
               // If the neighbour still lies in the current group, the move jumps to the header of
               // the previous or next group, unless the first or last group has been reached.
               if (newGroup.RowId.GroupId == currentHomeRowId.GroupId)
               {
                  if (up && newHomeRowId.GroupId > 0)
                     newHomeRowId = new HomeRowId(newHomeRowId.GroupId - 1, null);
                  else if (!up && newHomeRowId.GroupId + 1 < homePageInfo.Groups.Count)
                     newHomeRowId = new HomeRowId(newHomeRowId.GroupId + 1, null);
               }
               else
               {
                  newHomeRowId = new HomeRowId(newHomeRowId.GroupId, null);
               }

               // Forces the header form whatever branch ran above.
               newHomeRowId = new HomeRowId(newHomeRowId.GroupId, null);
            }

            // Rejects the move when the neighbour's group is invisible, or when the target is the
            // header of a group hidden on purpose. Focus then stays where it was.
            if (newGroup.IsVisible && !(newHomeRowId.ItemIndex == null && newGroup.IsHiddenOnPurpose))
               newFocus.HomeGroupIndex = newHomeRowId.GroupId;
            else
               newHomeRowId = null;
         }

         if (newHomeRowId != null)
         {
            newFocus.HomeGroupIndex = newHomeRowId.GroupId;
            newFocus.HomeItemIndex = newHomeRowId.ItemIndex;
         }

         SetFocusToPage(homePageInfo, newFocus, pageInfos);
      }

      public int? GetHomeGroupFocusedIndex()
      {
         // Assumes a home entry exists; a missing entry throws here.
         return GetFocusInfoA(0).HomeGroupIndex;
      }

      public int? GetHomeItemFocusedIndex()
      {
         return GetFocusInfoA(0).HomeItemIndex;
      }

      public void HandleHomeGoOnlineOfflineFinished(HomePageInfo homePageInfo, PageInfoLists pageInfos)
      {
         // Drops the home entry first so a fresh default is used instead of a position that may no
         // longer exist.
         _FocusedInfoByPageIndexA.Remove(0);
         var focusInfo = CreateFocusInfo(homePageInfo);
         // Clearing the current-page flag makes `SetFocusToPage` skip removing focus from the old
         // page and treat this as a first focus.
         _FocusedPageIndex.IsCurrentIndexSet = false;
         SetFocusToPage(homePageInfo, focusInfo, pageInfos);
      }

      #endregion

      #region List

      public int? GetListRowFocusedIndexA(int pageIndexA)
      {
         var focusInfo = GetFocusInfoA(pageIndexA);
         // A missing entry and an entry with no list row both report null.
         if (focusInfo == null || focusInfo.ListItemId == null)
            return null;
         return focusInfo.ListItemId.Index;
      }

      public void GetCardRowFocusedInfoA(int pageIndexA, out string groupId, out string fieldName)
      {
         var focusInfo = GetFocusInfoA(pageIndexA);
         // Without an entry both outputs are null, so callers need not tell a missing entry from
         // an empty one.
         if (focusInfo == null)
         {
            groupId = null;
            fieldName = null;
            return;
         }

         groupId = focusInfo.CardGroupId;
         fieldName = focusInfo.CardItemFieldName;
      }

      public void HandleListItemClicked(ListPageInfo listPageInfo, ListItemIdentifier listItemId, PageInfoLists pageInfos)
      {
         // Replaces the page's focus outright with the clicked row; the overload used marks this
         // page as the last one the user chose.
         var focusInfo = new RowFocusInfo { ListItemId = listItemId };
         SetFocusToPage(listPageInfo, focusInfo, pageInfos);
      }

      public void HandleListBarcodeClicked(ListPageInfo listPageInfo, PageInfoLists pageInfos)
      {
         // Keeps the row already focused on this list; only a page without an entry falls back to
         // its first visible item.
         var focusInfo = GetFocusInfoA(listPageInfo.Index);
         if (focusInfo == null)
            focusInfo = CalculateNewListFocusInfo(listPageInfo);

         SetFocusToPage(listPageInfo, focusInfo, true, pageInfos);
      }

      public void HandleListAdded(ListPageInfo listPageInfo, bool isRestore, bool setFocusToPage, PageInfoLists pageInfos)
      {//when page is created, like OpenListPageFromCard, do not call this method, call HandlePageSelectedDirectly when needed
         // A restored page reuses its saved row; a new page, or a restore with nothing saved,
         // starts on the first visible item.
         RowFocusInfo focusInfo = null;
         if (isRestore)
            focusInfo = GetFocusInfoA(listPageInfo.Index);
         if (focusInfo == null)
            focusInfo = CalculateNewListFocusInfo(listPageInfo);

         // When the page must not take focus, the entry is only stored so a later page switch can
         // pick it up.
         if (setFocusToPage)
            SetFocusToPage(listPageInfo, focusInfo, true, pageInfos);
         else
            _FocusedInfoByPageIndexA[listPageInfo.Index] = focusInfo;
      }

      public void HandleListUpdated(ListPageInfo listPageInfo, ListFocusInfo updatedFocusInfo, PageActionTypeInfo typeInfo, PageInfoLists pageInfos)
      {
         // Assumes the page already has an entry; `focusInfo` is dereferenced without a null
         // check.
         var focusInfo = GetFocusInfoA(listPageInfo.Index);
         var oldListItemId = focusInfo.ListItemId;
         var newListItemId = oldListItemId;

         // Cases are tried in order, and the first match decides the new row: empty list, explicit
         // focus from the update, no previous items, a refresh of this list or a delete on the
         // following page, item-level actions, and otherwise the first item.
         if ((listPageInfo.VisibleListItems == null) || (listPageInfo.VisibleListItems.Count == 0))
            newListItemId = null;
         else if (updatedFocusInfo != null && updatedFocusInfo.RowFocusListItemId != null)
            newListItemId = updatedFocusInfo.RowFocusListItemId;
         else if (listPageInfo.OriginalVisibleListItems == null || listPageInfo.OriginalVisibleListItems.Count == 0)
            newListItemId = listPageInfo.VisibleListItems[0].Identifier;
         else if ((typeInfo.Type == PageActionType.RefreshList && typeInfo.PageInfo == listPageInfo && !((PageActionTypeInfoParamListRefresh)typeInfo.Parameter).IsFilterChanged) ||
                  ((typeInfo.Type == PageActionType.DeleteCardsByListItems || typeInfo.Type == PageActionType.DeleteCard) && typeInfo.PageInfo.Index == listPageInfo.Index + 1))
         {
            // Keeps the same identifier unless its `Index` is past the last visible item's
            // `Index`. For example, focus on Index 9 after a refresh leaving Indices 0–6 moves to
            // the item with Index 6.
            if (focusInfo.ListItemId.Index > listPageInfo.VisibleListItems.Last().Index)
               newListItemId = listPageInfo.VisibleListItems.Last().Identifier;
         }
         else if (typeInfo.Type == PageActionType.UpdateOnListItems || typeInfo.Type == PageActionType.ExecuteFunctionOnListItems ||
            typeInfo.Type == PageActionType.DeleteCardsByListItems || typeInfo.Type == PageActionType.DeleteRFIDItems ||
            typeInfo.Type == PageActionType.OpenLookupListOnListItems)
         {
            if (oldListItemId != null)
            {
               // Looks the old row up by identifier in the new visible items, since positions may
               // have shifted.
               var newCurrentListItem = new ListItemsManager(listPageInfo.Page, listPageInfo.VisibleListItems).FindListItemByIdentifier(oldListItemId);
               if (newCurrentListItem != null)
               {
                  newListItemId = newCurrentListItem.Identifier;
               }
               else if (focusInfo.ListItemId.Index > listPageInfo.VisibleListItems.Last().Index)
               {
                  newListItemId = listPageInfo.VisibleListItems.Last().Identifier;
               }
               else
               {
                  // A vanished row inside the list is replaced by whatever now sits at its old
                  // visible position. For example, deleting the item at position 2 focuses the
                  // item that used to be at position 3.
                  newListItemId = listPageInfo.VisibleListItems[oldListItemId.VisibleIndex.Value].Identifier;
               }
            }
            else
            {
               newListItemId = listPageInfo.VisibleListItems[0].Identifier;
            }
         }
         else
         {
            newListItemId = listPageInfo.VisibleListItems[0].Identifier;
         }

         SetNewListItemIdAfterListChange(listPageInfo, pageInfos, focusInfo, oldListItemId, newListItemId);
      }

      private void SetNewListItemIdAfterListChange(ListPageInfo listPageInfo, PageInfoLists pageInfos, RowFocusInfo focusInfo, ListItemIdentifier oldListItemId, ListItemIdentifier newListItemId)
      {
         // If this list isn't the focused page, only the stored id changes and no callback fires.
         if (!_FocusedPageIndex.IsCurrentIndexSet || _FocusedPageIndex.CurrentIndexA != listPageInfo.Index)
            focusInfo.ListItemId = newListItemId;
         else
         {
            // Four transitions follow: nothing to nothing, gaining a row, losing a row, or
            // switching rows. In each case removal runs before the id is overwritten, because
            // `CallRemoveFocus` reads the stored entry.
            if (oldListItemId == null && newListItemId == null)
               return;
            if (oldListItemId == null && newListItemId != null)
            {
               focusInfo.ListItemId = newListItemId;
               CallSetFocus(listPageInfo.Index, false, focusInfo);
               return;
            }
            if (oldListItemId != null && newListItemId == null)
            {
               CallRemoveFocus(listPageInfo.Index, false, pageInfos);
               focusInfo.ListItemId = newListItemId;
               return;
            }

            // Re-fires even when the identifiers compare equal, if their `Index` differs, so the
            // focus marker follows the row to its new position.
            if (oldListItemId != newListItemId ||
               (oldListItemId == newListItemId && oldListItemId.Index != newListItemId.Index))
            {
               CallRemoveFocus(listPageInfo.Index, false, pageInfos);
               focusInfo.ListItemId = newListItemId;
               CallSetFocus(listPageInfo.Index, false, focusInfo);
            }
         }
      }

      public void HandleListRowFocusMove(ListPageInfo listPageInfo, bool up, PageInfoLists pageInfos)
      {
         var focusInfo = GetFocusInfoA(listPageInfo.Index);
         // Without a focused row the arrow key does nothing; a first row is never chosen here.
         if (focusInfo == null || focusInfo.ListItemId == null)
            return;

         // A list that has become empty loses its row focus instead of moving it.
         if (listPageInfo.VisibleListItems.Count == 0)
         {
            CallRemoveFocus(listPageInfo.Index, false, pageInfos);
            focusInfo.ListItemId = null;
            return;
         }

         var listItemsManager = new ListItemsManager(listPageInfo.Page, listPageInfo.VisibleListItems);
         int currentTmpIndex;
         // `currentTmpIndex` receives the position of the focused row among the visible items.
         var currentListItem = listItemsManager.FindListItemByIdentifier(focusInfo.ListItemId, out currentTmpIndex);
         if (currentListItem == null)
         {
            // If the focused row is gone, its position is derived from its old `Index`, clamped to
            // the last position. For example, Index 7 in a five-item list gives position 4.
            if (focusInfo.ListItemId.Index > (listPageInfo.VisibleListItems.Count - 1))
               currentTmpIndex = listPageInfo.VisibleListItems.Count - 1;
            else
               currentTmpIndex = focusInfo.ListItemId.Index;
         }

         ListItemIdentifier newIdentifier;
         if (up)
         {
            // At the first item, moving up stops.
            if (listPageInfo.VisibleListItems.Count == 0 || focusInfo.ListItemId == listPageInfo.VisibleListItems[0].Identifier)
               return;

            newIdentifier = listPageInfo.VisibleListItems[currentTmpIndex - 1].Identifier;
         }
         else
         {
            // At the last item, moving down stops; the position test also covers a vanished row
            // that was clamped to the end.
            if (listPageInfo.VisibleListItems.Count == 0 || focusInfo.ListItemId == listPageInfo.VisibleListItems[listPageInfo.VisibleListItems.Count - 1].Identifier
               || currentTmpIndex >= listPageInfo.VisibleListItems.Count - 1)
               return;

            newIdentifier = listPageInfo.VisibleListItems[currentTmpIndex + 1].Identifier;
         }

         // Remove, assign, then set, so the remove callback still sees the old row.
         CallRemoveFocus(listPageInfo.Index, false, pageInfos);
         focusInfo.ListItemId = newIdentifier;
         CallSetFocus(listPageInfo.Index, false, focusInfo);
      }

      public void HandleListRowFilterChange(ListPageInfo listPageInfo, PageInfoLists pageInfos)
      {
         var focusInfo = GetFocusInfoA(listPageInfo.Index);
         // A missing focus entry is treated like a null ListItemId.
         var oldListItemId = focusInfo == null ? null : focusInfo.ListItemId;
         var newListItemId = oldListItemId;
         if (focusInfo == null || focusInfo.ListItemId == null)
         {
            // With no previous row, focus starts on the first visible item; with no items either,
            // there is nothing to update.
            if (listPageInfo.VisibleListItems.Count > 0)
               newListItemId = listPageInfo.VisibleListItems[0].Identifier;
            else
               return;
         }
         else
         {
            if (listPageInfo.VisibleListItems.Count == 0)
            {
               newListItemId = null;
            }
            else
            {
               var listItemsManager = new ListItemsManager(listPageInfo.Page, listPageInfo.VisibleListItems);
               int currentTmpIndex;
               var currentListItem = listItemsManager.FindListItemByIdentifier(focusInfo.ListItemId, out currentTmpIndex);
               // Because the found item is itself among the visible items, its distance is zero
               // and it is normally chosen. Stable `OrderBy` leaves ties in list order.
               if (currentListItem == null)// current identifier was deleted
                  newListItemId = listPageInfo.VisibleListItems.First().Identifier;
               else
                  newListItemId = listPageInfo.VisibleListItems
                     .OrderBy(vli => Math.Abs(vli.Index - currentListItem.Index))
                     .First().Identifier;
            }
         }

         // Creates and stores an entry so the shared helper has an object to write the new id
         // into.
         if (focusInfo == null)
         {
            focusInfo = new RowFocusInfo();
            _FocusedInfoByPageIndexA[listPageInfo.Index] = focusInfo;
         }

         SetNewListItemIdAfterListChange(listPageInfo, pageInfos, focusInfo, oldListItemId, newListItemId);
      }

      public void HandleListLookupOpen(ListPageInfo listPageInfo, LookupSelectionInfo lookupSelectionInfo, PageInfoLists pageInfos)
      {
         // Without items the lookup opens with no row focus and no callbacks.
         if (listPageInfo.ListItems == null || listPageInfo.ListItems.Count == 0)
            return;

         // `SelectedIndex` indexes `ListItems`, not the visible items; with no selection the page
         // gets focus with no row.
         var newFocusInfo = new RowFocusInfo
         {
            ListItemId = lookupSelectionInfo.SelectedIndex == null ? null : listPageInfo.ListItems[lookupSelectionInfo.SelectedIndex.Value].Identifier
         };

         // The new info is also written under key 0 before it is applied to this page's own index.
         _FocusedInfoByPageIndexA[0] = newFocusInfo;
         SetFocusToPage(listPageInfo, newFocusInfo, true, pageInfos);
      }

      public void HandleListLookupRefresh(ListPageInfo listPageInfo, ListFocusInfo updatedFocusInfo)
      {
         var focusInfo = GetFocusInfoA(listPageInfo.Index);
         // If the lookup list emptied while a row was focused, that row is cleared and the remove
         // callback is called directly with a null page flag.
         if ((listPageInfo.ListItems == null || listPageInfo.ListItems.Count == 0) &&
            focusInfo != null && focusInfo.ListItemId != null)
         {
            focusInfo.ListItemId = null;
            _RemoveFocus(listPageInfo.Index, null, focusInfo);
         }

         var hasSelectedItem = listPageInfo.SelectionInfo.SelectedListItemInfos != null &&
            listPageInfo.SelectionInfo.SelectedListItemInfos.Count > 0;
         var originalHasSelectedItem = listPageInfo.OriginalSelectionInfo.SelectedListItemInfos != null &&
            listPageInfo.OriginalSelectionInfo.SelectedListItemInfos.Count > 0;
         // True when the previously selected item is the row that currently has focus. Selection
         // keys are compared with `ListItemId.Index` because they index `ListItems`.
         var alreadySelectedItemIsFocused = focusInfo != null && focusInfo.ListItemId != null &&
            originalHasSelectedItem &&
            listPageInfo.OriginalSelectionInfo.SelectedListItemInfos.First().Key == focusInfo.ListItemId.Index;
         if (hasSelectedItem && (!originalHasSelectedItem || alreadySelectedItemIsFocused))
         {// this is false when the newly selected item is already selected, the pin and the border get messed up
            if (focusInfo == null)
               focusInfo = new RowFocusInfo();
            focusInfo.ListItemId = listPageInfo.ListItems[listPageInfo.SelectionInfo.SelectedListItemInfos.First().Key].Identifier;
            // Marks this page as focused directly, without calling remove on whichever page held
            // focus before.
            _FocusedPageIndex.CurrentIndexA = listPageInfo.Index;
            CallSetFocus(listPageInfo.Index, false, focusInfo);
         }
         else if (updatedFocusInfo != null && updatedFocusInfo.RowFocusListItemId != null)
         {
            // Assumes an entry exists whenever the update carries an explicit row.
            focusInfo.ListItemId = updatedFocusInfo.RowFocusListItemId;
            CallSetFocus(listPageInfo.Index, false, focusInfo);
         }
      }

      public void HandleListOpenedListItemIdSet(int listIndexA, ListItemIdentifier openedListItemIdentifier)
      {
         // Only records which row was opened, creating the entry if needed; no callbacks fire.
         var focusInfo = GetFocusInfoA(listIndexA);
         if (focusInfo == null)
         {
            focusInfo = new RowFocusInfo();
            _FocusedInfoByPageIndexA[listIndexA] = focusInfo;
         }
         focusInfo.ListItemId = openedListItemIdentifier;
      }

      public void HandleListShowHideFilters(ListPageInfo listPageInfo, Field oldBarcodeField, Field newBarcodeField,
         bool barcodeFocusSet, PageInfoLists pageInfos)
      {
         // Acts only when a barcode field has just appeared and barcode focus was requested, and
         // then it re-applies the page's stored or default focus.
         if (barcodeFocusSet && oldBarcodeField == null && newBarcodeField != null)
            SetFocusToPage(listPageInfo, true, pageInfos);
      }
      #endregion

      #region Card

      public void HandleCardBarcodeClicked(CardPageInfo cardPageInfo, Field field, PageInfoLists pageInfos)
      {
         // Focus goes to the field by name only; the group id stays null.
         SetFocusToCard(cardPageInfo, field, true, pageInfos);
      }
      
      public void HandleCardBarcodeFocusSet(CardPageInfo cardPageInfo, Field field, PageInfoLists pageInfos)
      {
         SetFocusToCard(cardPageInfo, field, true, pageInfos);
      }

      public void HandleCardExtraActionClicked(CardPageInfo cardPageInfo, Field field, PageInfoLists pageInfos)
      {
         SetFocusToCard(cardPageInfo, field, true, pageInfos);
      }

      public void HandleCardFlowFieldListClicked(CardPageInfo cardPageInfo, PageInfoLists pageInfos)
      {
         // Keeps the card's existing focus and computes a default only when none is stored.
         var focusInfo = GetFocusInfoA(cardPageInfo.Index);
         if (focusInfo == null)
            focusInfo = CalculateNewCardFocusInfo(cardPageInfo);

         SetFocusToPage(cardPageInfo, focusInfo, true, pageInfos);
      }

      public void HandleCardItemClicked(CardPageInfo cardPageInfo, Field field, PageInfoLists pageInfos)
      {
         SetFocusToCard(cardPageInfo, field, true, pageInfos);
      }

      public bool HandleCardAdded(CardPageInfo cardPageInfo, bool isRestore, string barcodeFocusFieldName, bool setFocusToPage, PageInfoLists pageInfos)
      {// when page is created, like OpenListPageFromCard, do not call this method, call HandlePageSelectedDirectly when needed
         // Invisible cards get no entry, and the caller learns this from the false result.
         if (!cardPageInfo.IsVisible)
            return false;

         RowFocusInfo focusInfo = null;
         if (isRestore)
            focusInfo = GetFocusInfoA(cardPageInfo.Index);
         if (focusInfo == null)
            focusInfo = CalculateNewCardFocusInfo(cardPageInfo);

         // do not check focusInfo.CardItemFieldName, since restored card page focus is by tag
         if (setFocusToPage)
            SetFocusToPage(cardPageInfo, focusInfo, pageInfos);
         else
            _FocusedInfoByPageIndexA[cardPageInfo.Index] = focusInfo;
         return true;
      }

      public void HandleCardUpdated(CardPageInfo cardPageInfo, PageInfoLists pageInfos)
      {
         // Invisible cards keep their stale focus untouched.
         if (!cardPageInfo.IsVisible)
            return;

         // Assumes an entry exists, because `focusInfo` is dereferenced directly.
         var focusInfo = GetFocusInfoA(cardPageInfo.Index);
         // A field name means a field row is focused; otherwise the stored group header is.
         var hasFieldFocus = !string.IsNullOrEmpty(focusInfo.CardItemFieldName);
         if (hasFieldFocus)
         {
            // Visibility means presence in `FlatInfo`. If the focused row is still shown, nothing
            // changes.
            if (IsFieldVisible(focusInfo.CardItemFieldName, cardPageInfo.ItemGroupsDefinition.FlatInfo))
               return;
         }
         else
         {
            if (IsGroupVisible(focusInfo.CardGroupId, cardPageInfo.ItemGroupsDefinition.FlatInfo))
               return;
         }

         string newFocusedGroupId = null;
         Field newFocusedField = null;
         bool foundVisible = false;

         // The search runs forward from the current row to the end, then wraps from the start up
         // to the current row. Group headers are tried before the fields of a group.
         if (hasFieldFocus)
         {
            var currentFieldWasFound = false;
            foreach (var groupDef in cardPageInfo.ItemGroupsDefinition.RowDefinitions)
            {
               // Groups after the one holding the current field are tried header first, then their
               // fields.
               if (currentFieldWasFound)
               {
                  if (IsGroupVisible(groupDef.Id, cardPageInfo.ItemGroupsDefinition.FlatInfo))
                  {
                     newFocusedGroupId = groupDef.Id;
                     newFocusedField = null;
                     foundVisible = true;
                     break;
                  }

                  foreach (var field in groupDef.Fields)
                  {
                     if (IsFieldVisible(field.Name, cardPageInfo.ItemGroupsDefinition.FlatInfo))
                     {
                        newFocusedGroupId = groupDef.Id;
                        newFocusedField = field;
                        foundVisible = true;
                        break;
                     }
                  }
               }
               else
               {
                  // In groups before and including the current field, only the fields after it
                  // count; the matching field itself just starts the search.
                  foreach (var field in groupDef.Fields)
                  {
                     if (!currentFieldWasFound)
                     {
                        if (field.Name == focusInfo.CardItemFieldName)
                           currentFieldWasFound = true;
                     }
                     else
                     {
                        if (IsFieldVisible(field.Name, cardPageInfo.ItemGroupsDefinition.FlatInfo))
                        {
                           newFocusedGroupId = groupDef.Id;
                           newFocusedField = field;
                           foundVisible = true;
                           break;
                        }
                     }
                  }
               }


               if (foundVisible)
                  break;
            }

            // The wrap-around pass scans from the first group and stops on reaching the current
            // field. For example, with groups G1[a,b] and G2[c], hidden b and no G2 header shown,
            // the forward pass picks field c.
            if (!foundVisible)
            {
               currentFieldWasFound = false;
               foreach (var groupDef in cardPageInfo.ItemGroupsDefinition.RowDefinitions)
               {
                  if (IsGroupVisible(groupDef.Id, cardPageInfo.ItemGroupsDefinition.FlatInfo))
                  {
                     newFocusedGroupId = groupDef.Id;
                     newFocusedField = null;
                     foundVisible = true;
                     break;
                  }

                  foreach (var field in groupDef.Fields)
                  {
                     if (field.Name == focusInfo.CardItemFieldName)
                     {
                        currentFieldWasFound = true;
                        break;
                     }
                     else
                     {
                        if (IsFieldVisible(field.Name, cardPageInfo.ItemGroupsDefinition.FlatInfo))
                        {
                           newFocusedGroupId = groupDef.Id;
                           newFocusedField = field;
                           foundVisible = true;
                           break;
                        }
                     }
                  }

                  if (currentFieldWasFound || foundVisible)
                     break;
               }
            }
         }
         else
         {
            // A group-header focus skips everything up to and including the current group, then
            // tries each later group.
            var currentGroupWasFound = false;
            foreach (var groupDef in cardPageInfo.ItemGroupsDefinition.RowDefinitions)
            {
               if (!currentGroupWasFound)
               {
                  if (groupDef.Id == focusInfo.CardGroupId)
                     currentGroupWasFound = true;
               }
               else
               {
                  foundVisible = TryToSetFocusToGroupOrCard(groupDef, cardPageInfo.ItemGroupsDefinition.FlatInfo, out newFocusedGroupId, out newFocusedField);
                  if (foundVisible)
                     break;
               }
            }
            // Wrap-around pass for group focus, ending at the current group.
            if (!foundVisible)
            {
               foreach (var groupDef in cardPageInfo.ItemGroupsDefinition.RowDefinitions)
               {
                  if (groupDef.Id == focusInfo.CardGroupId)
                     break;

                  foundVisible = TryToSetFocusToGroupOrCard(groupDef, cardPageInfo.ItemGroupsDefinition.FlatInfo, out newFocusedGroupId, out newFocusedField);
                  if (foundVisible)
                     break;
               }
            }
         }

         // Callbacks fire only when this card is the page that currently holds focus.
         var assignCurrentPage = _FocusedPageIndex.IsCurrentIndexSet && _FocusedPageIndex.CurrentIndexA == cardPageInfo.Index;
         if (foundVisible)
         {
            focusInfo.CardItemFieldName = newFocusedField == null ? null : newFocusedField.Name;
            focusInfo.CardGroupId = newFocusedGroupId;
            if (assignCurrentPage)
               CallSetFocus(cardPageInfo.Index, false, focusInfo);
         }
         else
         {
            // With nothing visible the card keeps an empty entry.
            focusInfo.CardItemFieldName = null;
            focusInfo.CardGroupId = null;
            if (assignCurrentPage)
            {
               // If this card holds focus, focus moves to the nearest earlier V page that accepts
               // it. `MovePageFocusV` returns null for a page that is already current or when
               // there are no pages, so the loop keeps walking down.
               var indexV = GetPageIndexVA(_FocusedPageIndex.CurrentIndexA, pageInfos).Value;
               for (int i = indexV - 1; i >= 0; i--)
               {
                  if (MovePageFocusV(i, pageInfos).HasValue)
                     break;
               }
            }
         }
      }

      private static bool TryToSetFocusToGroupOrCard(CardItemGroupDefinition groupDef, List<CardItemGroupOrItemId> flatInfo, out string newFocusedGroupId, out Field newFocusedField)
      {
         // Prefers the group's header and otherwise takes its first visible field; the outputs are
         // null when neither is shown.
         if (IsGroupVisible(groupDef.Id, flatInfo))
         {
            newFocusedGroupId = groupDef.Id;
            newFocusedField = null;
            return true;
         }

         foreach (var field in groupDef.Fields)
         {
            if (IsFieldVisible(field.Name, flatInfo))
            {
               newFocusedGroupId = groupDef.Id;
               newFocusedField = field;
               return true;
            }
         }

         newFocusedGroupId = null;
         newFocusedField = null;
         return false;
      }

      private static bool IsFieldVisible(string fieldName, List<CardItemGroupOrItemId> flatInfo)
      {
         // Linear scan of the flat visible-row list for a field row with this name.
         return flatInfo.Any(grOrItemId => grOrItemId.Field != null && grOrItemId.Field.Name == fieldName);
      }

      private static bool IsGroupVisible(string groupId, List<CardItemGroupOrItemId> flatInfo)
      {
         // Linear scan for any row, header or field, carrying this group id.
         return flatInfo.Any(grOrItemId => grOrItemId.GroupId == groupId);
      }

      public void HandleCardDelayedCreationFinished(CardPageInfo cardPageInfo, PageInfoLists pageInfos)
      {
         // Acts only on the transition out of the delayed-creation phase, comparing the original
         // card with the current one.
         if (cardPageInfo.OriginalCard.IsInDelayedCreationPhase() && !cardPageInfo.Card.IsInDelayedCreationPhase())
         {
            var focusInfo = CalculateNewCardFocusInfo(cardPageInfo);
            // A default that lands on a group header instead of a field leaves focus as it is.
            if (focusInfo.CardItemFieldName == null)
               return;

            SetFocusToPage(cardPageInfo, focusInfo, pageInfos);
         }
      }

      public void HandleCardRowFocusMove(CardPageInfo cardPageInfo, bool up, PageInfoLists pageInfos, out CardItemGroupOrItemId newGroupOrFieldInfo)
      {
         var focusInfo = GetFocusInfoA(cardPageInfo.Index);
         newGroupOrFieldInfo = null;
         // Finds the flat row matching both the stored group id and the stored field name, or the
         // header when no field is stored, and then takes the row before or after it.
         foreach (var info in cardPageInfo.ItemGroupsDefinition.FlatInfo)
         {
            if (info.GroupId == focusInfo.CardGroupId)
            {
               if ((info.Field == null && focusInfo.CardItemFieldName == null)
                  || (info.Field != null && focusInfo.CardItemFieldName != null && info.Field.Name == focusInfo.CardItemFieldName))
               {
                  if (up)
                  {
                     // The first row can't move up and the last can't move down, so these cases
                     // return with a null result.
                     if (cardPageInfo.ItemGroupsDefinition.FlatInfo.First() == info)
                        return;
                     newGroupOrFieldInfo = cardPageInfo.ItemGroupsDefinition.FlatInfo[cardPageInfo.ItemGroupsDefinition.FlatInfo.IndexOf(info) - 1];
                  }
                  else
                  {
                     if (cardPageInfo.ItemGroupsDefinition.FlatInfo.Last() == info)
                        return;
                     newGroupOrFieldInfo = cardPageInfo.ItemGroupsDefinition.FlatInfo[cardPageInfo.ItemGroupsDefinition.FlatInfo.IndexOf(info) + 1];
                  }
                  break;
               }
               
            }
         }

         // If the current row isn't in `FlatInfo`, nothing moves.
         if (newGroupOrFieldInfo == null)
            return;

         // A fresh `RowFocusInfo` is built for the new row, so the old entry is still stored when
         // the remove callback reads it.
         CallRemoveFocus(cardPageInfo.Index, false, pageInfos);
         var newFocusInfo = new RowFocusInfo();
         newFocusInfo.CardGroupId = newGroupOrFieldInfo.GroupId;
         newFocusInfo.CardItemFieldName = newGroupOrFieldInfo.Field == null ? null : newGroupOrFieldInfo.Field.Name;
         CallSetFocus(cardPageInfo.Index, false, newFocusInfo);

      }
      
      public void HandleCardGroupOpenedClosed(CardPageInfo pageInfo, string groupId, PageInfoLists pageInfos)
      {
         // Copied so the comparison inside `SetFocusToPage` sees a difference. The entry must
         // already exist, or `Copy` is called on null.
         var focusInfo = GetFocusInfoA(pageInfo.Index).Copy();
         focusInfo.CardItemFieldName = null;
         focusInfo.CardGroupId = groupId;

         SetFocusToPage(pageInfo, focusInfo, pageInfos);
      }

      #endregion
      
      #region Home, List and Card

      public void HandleHomeAdded(HomePageInfo homePageInfo, PageInfoLists pageInfos)
      {// when page is restored, do not call this method, call HandlePageSelectedDirectly when needed
         // A newly added home page always starts from the computed default, never from saved
         // focus.
         var focusInfo = CreateFocusInfo(homePageInfo);

         SetFocusToPage(homePageInfo, focusInfo, pageInfos);
      }

      private static RowFocusInfo CreateFocusInfo(HomePageInfo homePageInfo)
      {
         var focusInfo = new RowFocusInfo();
         // With fewer than two groups every index stays null. Otherwise group 0 is used if it has
         // items, else group 1.
         if (homePageInfo.Groups.Count > 1)
         {
            focusInfo.HomeGroupIndex = homePageInfo.Groups[0].Count > 0 ? 0 : 1;
            // A group hidden on purpose can't focus its header, so an item is picked instead: item
            // 1 when it has more than one, else item 0. For example, an empty group 0 and a hidden
            // group 1 with 3 items give group 1, item 1.
            if (homePageInfo.Groups[focusInfo.HomeGroupIndex.Value].IsHiddenOnPurpose)
               focusInfo.HomeItemIndex = homePageInfo.Groups[focusInfo.HomeGroupIndex.Value].Count > 1 ? 1 : 0;
            else
               focusInfo.HomeItemIndex = null;
         }
         return focusInfo;
      }

      public void HandleSyncAdded(SyncPageInfo syncPageInfo, PageInfoLists pageInfos)
      {// when page is restored, do not call this method, call HandlePageSelectedDirectly when needed
         // Sync pages start with an empty focus.
         SetFocusToPage(syncPageInfo, new RowFocusInfo(), pageInfos);
      }
      
      public bool HandlePageClosed(PageInfoLists currentPageInfos, int indexA, int firstVisiblePageIndexA, int lastVisiblePageIndexA)
      {
         // Drops entries for the closed page and for every page after it; `ToList` avoids changing
         // the dictionary while enumerating its keys.
         foreach (var key in _FocusedInfoByPageIndexA.Keys.Where(k => k >= indexA).ToList())
            _FocusedInfoByPageIndexA.Remove(key);

         // If focus was on or after the closed page, it moves to the last V page before it.
         // Clearing the flag first makes `MovePageFocusV` skip removing focus from the page that
         // is gone.
         if (_FocusedPageIndex.IsCurrentIndexSet && _FocusedPageIndex.CurrentIndexA >= indexA)
         {
            _FocusedPageIndex.IsCurrentIndexSet = false;
            MovePageFocusA(currentPageInfos.V.Where(pi => pi.Index < indexA).Last().Index, currentPageInfos);
            // True tells the caller that the focus moved to another page.
            return true;
         }
         return false;
      }

      public void HandleSelectionChange(int firstVisiblePageIndexA, int lastVisiblePageIndexA, PageInfoLists pageInfos)
      {
         // Until a user has chosen a page, a change in the visible window does nothing.
         if (!_FocusedPageIndex.IsLastUserSetIndexSet)
            return;

         FillPageInfos(pageInfos, false);

         if (firstVisiblePageIndexA <= _FocusedPageIndex.LastUserSetIndexA && _FocusedPageIndex.LastUserSetIndexA <= lastVisiblePageIndexA &&
            pageInfos.A.Count > _FocusedPageIndex.LastUserSetIndexA)
         {// previous focused page is visible now
            // Passes `false` for `isLastUserSet` here and below, so `LastUserSetIndexA` keeps
            // pointing at the user's page and focus can return there when it scrolls back into
            // view.
            if (!_FocusedPageIndex.IsCurrentIndexSet || _FocusedPageIndex.CurrentIndexA != _FocusedPageIndex.LastUserSetIndexA)
               SetFocusToPage(pageInfos.A[_FocusedPageIndex.LastUserSetIndexA], false, pageInfos);
            return;
         }
         else if (firstVisiblePageIndexA > _FocusedPageIndex.LastUserSetIndexA)
         {// previous focused page isn't visible, new first is
            // The window moved past the user's page, so focus goes to the first visible page from
            // the left.
            for(int i = firstVisiblePageIndexA; i <= lastVisiblePageIndexA; i++)
            {
               if (pageInfos.A[i].IsVisible)
               {
                  SetFocusToPage(pageInfos.A[i], false, pageInfos);
                  return;
               }
            }
         }
         else
         {// previous focused page isn't visible, last one is
            // Otherwise it goes to the last visible page scanning from the right, skipping indices
            // beyond the page list.
            for (int i = lastVisiblePageIndexA; i >= firstVisiblePageIndexA; i--)
            {
               if (i < pageInfos.A.Count && pageInfos.A[i].IsVisible)
               {
                  SetFocusToPage(pageInfos.A[i], false, pageInfos);
                  return;
               }
            }
         }

         // No visible page could take focus.
         _FocusedPageIndex.IsCurrentIndexSet = false;

         // Forgets the user's page once its index no longer exists.
         if (_FocusedPageIndex.LastUserSetIndexA > pageInfos.A.Count - 1)
            _FocusedPageIndex.IsLastUserSetIndexSet = false;
      }

      public void HandlePageSelected(PageInfo pageInfo, PageInfoLists pageInfos)
      {
         // This overload changes `LastUserSetIndexA` only to the value it already holds, so plain
         // selection never moves the user's page.
         SetFocusToPage(pageInfo, pageInfos);
      }

      public void HandlePageSelectedDirectly(PageInfo pageInfo, PageInfoLists pageInfos)
      {
         // Requires a stored entry for the page; the dictionary indexer throws otherwise.
         SetFocusToPage(pageInfo, _FocusedInfoByPageIndexA[pageInfo.Index], true, pageInfos);
      }

      public int? HandlePageAndRowFocusMove(bool left, PageInfoLists pageInfos)
      {
         // Works in V positions: one step left or right, with null returned at either end.
         var currentPageIndexV = GetPageIndexVA(_FocusedPageIndex.CurrentIndexA, pageInfos).Value;
         int newIndexV;
         if (!left)
         {
            if (currentPageIndexV >= pageInfos.V.Count - 1)
               return null;
            newIndexV = currentPageIndexV + 1;
         }
         else
         {
            if (currentPageIndexV == 0)
               return null;
            newIndexV = currentPageIndexV - 1;
         }
         return MovePageFocusV(newIndexV, pageInfos);
      }

      private int? MovePageFocusA(int indexA, PageInfoLists pageInfos)
      {
         // Converts an A index to its V position before moving.
         return MovePageFocusV(GetPageIndexVA(indexA, pageInfos).Value, false, pageInfos);
      }

      private int? MovePageFocusV(int indexV, PageInfoLists pageInfos)
      {
         return MovePageFocusV(indexV, false, pageInfos);
      }

      /// <param name="justOpened">defines if the page was just opened now, and this focus change is happening because page just showed up</param>
      private int? MovePageFocusV(int indexV, bool justOpened, PageInfoLists pageInfos)
      {
         // Refreshes page data through the base class before any index conversion.
         FillPageInfos(pageInfos, true);

         // The V index is converted to an A index before the clamp below, so an out-of-range index
         // is converted unclamped.
         var indexA = GetPageIndexAV(indexV, pageInfos);
         // Null means there was no move: either there are no pages or the target already holds
         // focus.
         if (pageInfos.V.Count == 0 || indexA == _FocusedPageIndex.CurrentIndexA)
            return null;
         if (pageInfos.V.Count - 1 < indexV)
            indexV = pageInfos.V.Count - 1;
         // Any page move counts as the user's choice.
         _FocusedPageIndex.LastUserSetIndexA = indexA;
         var updateWholePage = true;
         if (_FocusedPageIndex.IsCurrentIndexSet)
         {
            updateWholePage = indexA != _FocusedPageIndex.CurrentIndexA;
            var currentPageIndexV = GetPageIndexVA(_FocusedPageIndex.CurrentIndexA, pageInfos).Value;
            // Removes focus from the old page only when its V position is still within range.
            if (pageInfos.V.Count > currentPageIndexV)
               CallRemoveFocus(_FocusedPageIndex.CurrentIndexA, updateWholePage, pageInfos);
         }

         var focusInfo = GetFocusInfoA(indexA);
         // Uses the page's saved row, or the default row for its kind.
         if (focusInfo == null)
            focusInfo = CalculateNewPageFocusInfo(pageInfos.A[indexA]);

         CallSetFocus(indexA, updateWholePage, focusInfo);
         // The page becomes current only after the set callback has run.
         _FocusedPageIndex.CurrentIndexA = indexA;

         return indexV;
      }
      
      #endregion

      #region Private methods

      private void SetFocusToCard(CardPageInfo pageInfo, Field field, bool isLastUserSet, PageInfoLists pageInfos)
      {
         var focusInfo = new RowFocusInfo();
         // The group id stays null, so card focus set here is identified by field name alone.
         focusInfo.CardItemFieldName = field.Name;
         SetFocusToPage(pageInfo, focusInfo, isLastUserSet, pageInfos);
      }

      private void SetFocusToPage(PageInfo pageInfo, PageInfoLists pageInfos)
      {
         var focusInfo = FindOrCreateAndStoreFocusIfNeeded(pageInfo);
         // Uses stored or default focus and keeps whether this page is already the user's page.
         SetFocusToPage(pageInfo, focusInfo, _FocusedPageIndex.IsLastUserSetIndexSet && pageInfo.Index == _FocusedPageIndex.LastUserSetIndexA, pageInfos);
      }

      private void SetFocusToPage(PageInfo pageInfo, bool isLastUserSet, PageInfoLists pageInfos)
      {
         var focusInfo = FindOrCreateAndStoreFocusIfNeeded(pageInfo);
         SetFocusToPage(pageInfo, focusInfo, isLastUserSet, pageInfos);
      }

      private RowFocusInfo FindOrCreateAndStoreFocusIfNeeded(PageInfo pageInfo)
      {
         RowFocusInfo focusInfo;
         // Home and sync pages have no default here, so the result is null and `CallSetFocus`
         // later stores that null.
         if (!_FocusedInfoByPageIndexA.TryGetValue(pageInfo.Index, out focusInfo)) // add focusInfo for pageIndex if missing
         {
            if (pageInfo is CardPageInfo)
               focusInfo = CalculateNewCardFocusInfo((CardPageInfo)pageInfo);
            else if (pageInfo is ListPageInfo)
               focusInfo = CalculateNewListFocusInfo((ListPageInfo)pageInfo);
            if (focusInfo != null)
               _FocusedInfoByPageIndexA[pageInfo.Index] = focusInfo;
         }
         return focusInfo;
      }

      private void SetFocusToPage(PageInfo pageInfo, RowFocusInfo focusInfo, PageInfoLists pageInfos)
      {
         SetFocusToPage(pageInfo, focusInfo, true, pageInfos);
      }

      private void SetFocusToPage(PageInfo pageInfo, RowFocusInfo newFocusInfo, bool isLastUserSet, PageInfoLists pageInfos)
      {
         // True only when another page held focus, so the remove and set callbacks then change
         // focus for the whole page.
         var updateWholePage = _FocusedPageIndex.IsCurrentIndexSet && (pageInfo.Index != _FocusedPageIndex.CurrentIndexA);
         // Removal runs when no page has focus yet, when pages switch, or when the same page gets
         // info that differs from its stored entry.
         if (!_FocusedPageIndex.IsCurrentIndexSet || updateWholePage ||
            (pageInfo.Index == _FocusedPageIndex.CurrentIndexA &&
             _FocusedInfoByPageIndexA.ContainsKey(pageInfo.Index) &&
             (_FocusedInfoByPageIndexA[pageInfo.Index] != newFocusInfo)))
         {
            // For example, moving from page 2 to page 3 calls remove on page 2 with `false` and
            // then set on page 3 with `true`. A new row on page 2 passes null both times.
            if (_FocusedPageIndex.IsCurrentIndexSet)
               CallRemoveFocus(_FocusedPageIndex.CurrentIndexA, updateWholePage, pageInfos);

            _FocusedPageIndex.CurrentIndexA = pageInfo.Index;
         }

         if (isLastUserSet)
            _FocusedPageIndex.LastUserSetIndexA = pageInfo.Index;

         // The set callback always fires, even when neither page nor row changed.
         CallSetFocus(pageInfo.Index, updateWholePage, newFocusInfo);
      }

      private static RowFocusInfo CalculateNewPageFocusInfo(PageInfo pageInfo)
      {
         // Default per page kind: the first visible list item, the first visible card field, or an
         // empty info.
         if (pageInfo is ListPageInfo)
            return CalculateNewListFocusInfo((ListPageInfo)pageInfo);
         if (pageInfo is CardPageInfo)
            return CalculateNewCardFocusInfo((CardPageInfo)pageInfo);
         return new RowFocusInfo();
      }

      private static RowFocusInfo CalculateNewListFocusInfo(ListPageInfo pageInfo)
      {
         var focusInfo = new RowFocusInfo();
         // A list with no visible items gets an info with no row.
         if (pageInfo.VisibleListItems != null && pageInfo.VisibleListItems.Count > 0)
            focusInfo.ListItemId = pageInfo.VisibleListItems[0].Identifier;
         return focusInfo;
      }

      private static RowFocusInfo CalculateNewCardFocusInfo(CardPageInfo pageInfo)
      {//this has to check if editableFields is actually visible, otherwise it would lead to trying to focus invisible field
         RowFocusInfo newFocusInfo = new RowFocusInfo();
         // Only the first editable field is considered; later editable fields are never tried.
         Field firstField = pageInfo.EditableFields.FirstOrDefault();
         if (firstField == null)
         {
            #region root group focus
            // Falls back to the first flat row's group as a header focus, when that row has a
            // group id.
            if (pageInfo.ItemGroupsDefinition.FlatInfo.Count > 0 && pageInfo.ItemGroupsDefinition.FlatInfo[0].GroupId != null)
            {
               newFocusInfo.CardGroupId = pageInfo.ItemGroupsDefinition.FlatInfo[0].GroupId;
            }
            return newFocusInfo;
            #endregion
         }
         // The first editable field is focused only if it appears in `FlatInfo`, meaning it is
         // shown.
         if (!pageInfo.ItemGroupsDefinition.FlatInfo.Any(gi => gi.Field != null && gi.Field.Name == firstField.Name))
         {
            #region root group focus
            if (pageInfo.ItemGroupsDefinition.FlatInfo.Count > 0 && pageInfo.ItemGroupsDefinition.FlatInfo[0].GroupId != null)
            {
               newFocusInfo.CardGroupId = pageInfo.ItemGroupsDefinition.FlatInfo[0].GroupId;
            }
            return newFocusInfo;
            #endregion
         }
         newFocusInfo.CardItemFieldName = firstField.Name;
         return newFocusInfo;
      }

      public ListItemIdentifier RecalculateFocusOnList(ListPageInfo listPageInfo)
      {
         // Read-only: returns the identifier of the focused row as found in the current visible
         // items, without changing stored state.
         var focusInfo = GetFocusInfoA(listPageInfo.Index);
         if (focusInfo == null || focusInfo.ListItemId == null)
            return null;

         // A placeholder `EmptyListItem` in first place counts as an empty list.
         if (listPageInfo.VisibleListItems == null || listPageInfo.VisibleListItems.Count == 0 || listPageInfo.VisibleListItems[0] is EmptyListItem)
            return null;

         // Passes no page to `ListItemsManager`; the lookup works from the visible items alone.
         var newListItem = new ListItemsManager(null, listPageInfo.VisibleListItems).FindListItemByIdentifier(focusInfo.ListItemId);
         if (newListItem == null)
            return null;
         return newListItem.Identifier;
      }
      #endregion

      #region dts control info

      private RowFocusInfo GetFocusInfoA(int pageIndexA)
      {
         RowFocusInfo focusInfo;
         // Null stands for "no entry"; callers treat it as having no focus.
         if (_FocusedInfoByPageIndexA.TryGetValue(pageIndexA, out focusInfo))
            return focusInfo;

         return null;
      }

      private void CallRemoveFocus(int pageIndex, bool removePageFocus, PageInfoLists pageInfos)
      {//pageIndex is inernal index (A)
         // Pages past the end or already closed get no callback; only their entry is dropped.
         if (pageIndex >= pageInfos.A.Count || pageInfos.A[pageIndex].ModificationType == PageModificationType.Closed)
         {
            _FocusedInfoByPageIndexA.Remove(pageIndex);
            return;
         }
         // Requires an entry for an open page, and this is the info handed to the remove callback.
         var focusInfo = _FocusedInfoByPageIndexA[pageIndex];
         // `false` means the whole page loses focus; null means only the row does.
         _RemoveFocus(pageIndex, removePageFocus ? false : (bool?)null, focusInfo);
      }

      private void CallSetFocus(int pageIndex, bool setPageFocus, RowFocusInfo focusInfo)
      {
         // Stored before the callback so anything read during the callback already sees the new
         // info.
         _FocusedInfoByPageIndexA[pageIndex] = focusInfo;
         _SetFocus(pageIndex, setPageFocus ? true : (bool?)null, focusInfo);
      }

      public void GetHomeFocusInfo(out bool hasFocus, out int? groupIndex, out int? itemIndex)
      {
         // Home is always page 0.
         hasFocus = _FocusedPageIndex.IsCurrentIndexSet && _FocusedPageIndex.CurrentIndexA == 0;
         var focusInfo = GetFocusInfoA(0);
         if (focusInfo != null)
         {
            groupIndex = focusInfo.HomeGroupIndex;
            itemIndex = focusInfo.HomeItemIndex;
         }
         else
         {
            groupIndex = null;
            itemIndex = null;
         }
      }

      public void GetListFocusInfoA(int indexA, out bool hasFocus, out ListItemIdentifier focusedListItemId)
      {
         hasFocus = _FocusedPageIndex.IsCurrentIndexSet && _FocusedPageIndex.CurrentIndexA == indexA;
         // Same result as `GetFocusInfoA`, written with a key check.
         var focusInfo = _FocusedInfoByPageIndexA.ContainsKey(indexA) ? _FocusedInfoByPageIndexA[indexA] : null;
         if (focusInfo != null)
         {
            focusedListItemId = focusInfo.ListItemId;
         }
         else
         {
            focusedListItemId = null;
         }
      }

      public void GetCardFocusInfoA(int indexA, out bool hasFocus, out string focusedFieldName, out string rowFocusedGroupId)
      {
         hasFocus = _FocusedPageIndex.IsCurrentIndexSet && _FocusedPageIndex.CurrentIndexA == indexA;
         var focusInfo = GetFocusInfoA(indexA);
         if (focusInfo == null)
         {
            focusedFieldName = null;
            rowFocusedGroupId = null;
         }
         else
         {
            focusedFieldName = focusInfo.CardItemFieldName;
            rowFocusedGroupId = focusInfo.CardGroupId;
         }
      }

      public bool GetSyncFocusInfoA(int indexA)
      {
         // Sync pages track only whether they own the focus.
         return _FocusedPageIndex.IsCurrentIndexSet && _FocusedPageIndex.CurrentIndexA == indexA;
      }

      #endregion

      #region State

      public State.RowFocusIndexState GetState()
      {
         // Writes parallel lists, `PageIndices` and `PagesFocusInfos`, in the same order as the
         // dictionary keys, plus the base page-focus state.
         var res = new State.RowFocusIndexState();
         res.PageFocusState = base.GetState();
         foreach (var key in _FocusedInfoByPageIndexA.Keys)
         {
            res.PageIndices.Add(key);
            // Builds new state objects instead of keeping the live `RowFocusInfo` instances, which
            // other handlers edit in place.
            res.PagesFocusInfos.Add
            (
               new State.RowFocusState
               {
                  HomeGroupIndex = _FocusedInfoByPageIndexA[key].HomeGroupIndex,
                  HomeItemIndex = _FocusedInfoByPageIndexA[key].HomeItemIndex,
                  ListItemId = _FocusedInfoByPageIndexA[key].ListItemId == null ? null : new State.ListItemIdState(_FocusedInfoByPageIndexA[key].ListItemId),
                  CardItemFieldName = _FocusedInfoByPageIndexA[key].CardItemFieldName,
                  CardGroupId = _FocusedInfoByPageIndexA[key].CardGroupId,
                  SyncRowId = _FocusedInfoByPageIndexA[key].SyncRowId == null ? null
                     : new State.SyncRowIdState { Index = _FocusedInfoByPageIndexA[key].SyncRowId.Index, ChangeLogId = _FocusedInfoByPageIndexA[key].SyncRowId.ChangeLogId },
               }
            );
         }
         return res;
      }

      public void SetState(State.RowFocusIndexState state)
      {
         // A null state leaves the current focus untouched.
         if (state == null)
            return;

         // Restores the base page-focus state before the per-page rows.
         SetState(state.PageFocusState);
         // Reads both lists by position, so `PagesFocusInfos` must be at least as long as
         // `PageIndices`. Entries missing from the state are kept, not cleared.
         for (int i = 0; i < state.PageIndices.Count; i++)
         {
            var cs = state.PagesFocusInfos[i];
            _FocusedInfoByPageIndexA[state.PageIndices[i]] = new RowFocusInfo
            {
               HomeGroupIndex = cs.HomeGroupIndex,
               HomeItemIndex = cs.HomeItemIndex,
               ListItemId = cs.ListItemId == null ? null : new ListItemIdentifier(cs.ListItemId.OfflineCardId == null ? null : new Card.OfflineCardId(cs.ListItemId.OfflineCardId.Value), cs.ListItemId.KeyValues == null ? null : cs.ListItemId.KeyValues, cs.ListItemId.Index),
               CardItemFieldName = cs.CardItemFieldName,
               CardGroupId = cs.CardGroupId,
               SyncRowId = cs.SyncRowId == null ? null : new SyncRowId(cs.SyncRowId.Index, cs.SyncRowId.ChangeLogId)
            };
         }
      }

      public override string ToString()
      {
         // Produces the base string followed by " | i = key, f = info" for each entry, with the
         // whole text wrapped in "[ROW " and "]".
         var sb = new System.Text.StringBuilder("[ROW " + base.ToString());

         sb.Append("| Fields: ");
         foreach (var key in _FocusedInfoByPageIndexA.Keys)
         {
            sb.AppendFormat(" | i = {0}, f = {1}", key, _FocusedInfoByPageIndexA[key]);
         }
         sb.Append("]");
         return sb.ToString();
      }

      #endregion

      public override void Destroy()
      {
         // Dropping the callbacks means any later call through this handler that reaches them
         // throws instead of notifying.
         _RemoveFocus = null;
         _SetFocus = null;
         base.Destroy();
      }
   }
}

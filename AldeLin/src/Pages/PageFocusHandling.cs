/*
 * Tracks, for each list page, which list item is opened as a card on the page right after it and
 * whether that item is visible in the list. The record is stored under the list page's index in
 * the full page list. Page events such as list updates, cards added or finishing delayed creation,
 * closed pages and row filter changes adjust these records. Placing or dropping a visible focus
 * through SetFocusToList and RemoveFocus is reported through the two constructor callbacks, while
 * HandleListUpdated edits records without callbacks. GetState and SetState copy the records to and
 * from a state object.
 */
using AldeLin.List;
using AldeLin.ListAndCard.ActionProcessing;
using System;
using System.Collections.Generic;
using System.Linq;

namespace AldeLin.Pages
{
    internal class OpenListItemFocusHandler : PageInfoHandlerBase
    {
        /// <summary>
        /// Called with the list page index and the item identifier when a visible focus is dropped;
        /// _SetFocus gets the same arguments when a visible focus is placed.
        /// </summary>
        private Action<int, ListItemIdentifier> _RemoveFocus;
        private Action<int, ListItemIdentifier> _SetFocus;

        /// <summary>
        /// Keyed by list page index in the full page list (A). An entry may hold a null or
        /// invisible item, which GetOpenedRowListItemIdA treats as no opened row.
        /// </summary>
        private Dictionary<int, OpenListItemFocusInfo> _FocusInfoByIndexA = new Dictionary<int,OpenListItemFocusInfo>();

        public OpenListItemFocusHandler(Func<IList<PageInfo>> getPageInfos, Action<int, ListItemIdentifier> removeFocus, Action<int, ListItemIdentifier> setFocus)
            : base(getPageInfos)
        {
            this._RemoveFocus = removeFocus;
            this._SetFocus = setFocus;
        }

        #region Page events

        /// <summary>
        /// Copies the list's reported open item into the stored record, creating the record if
        /// absent, without invoking either callback. A null update is ignored. An update without
        /// open item info keeps the stored id but marks it invisible.
        /// </summary>
        public void HandleListUpdated(ListPageInfo listPageInfo, ListFocusInfo updatedFocusInfo)
        {
            if (updatedFocusInfo == null)
                return;

            OpenListItemFocusInfo openListItemFocusInfo = this.GetFocusInfo(listPageInfo.Index);
            if (openListItemFocusInfo == null)
            {
                openListItemFocusInfo = new OpenListItemFocusInfo();
                this._FocusInfoByIndexA[listPageInfo.Index] = openListItemFocusInfo;
            }

            if (updatedFocusInfo.OpenListItemFocusInfo != null)
            {
                openListItemFocusInfo.ListItemId = updatedFocusInfo.OpenListItemFocusInfo.ListItemId;
                openListItemFocusInfo.IsVisible = updatedFocusInfo.OpenListItemFocusInfo.IsVisible;
            }
            else
                openListItemFocusInfo.IsVisible = false;
        }

        /// <summary>
        /// Returns the opened item's identifier only when it is found and visible in the preceding
        /// list. Cards still in delayed creation return null here and are handled by
        /// HandleCardDelayedCreationFinished.
        /// </summary>
        public ListItemIdentifier HandleCardAdded(CardPageInfo cardPageInfo, ListFocusInfo updatedListFocusInfo, PageInfoLists pageInfos)
        {
            if (cardPageInfo.Card.IsInDelayedCreationPhase())
                return null; // Handle after delayed creation is finished

            return this.SetFocusByCard(cardPageInfo, updatedListFocusInfo,pageInfos);
        }

        /// <summary>
        /// Example with pages List0, Card1, List2, Card3: closing Card1 starts at 0, reports
        /// removal of List0's visible focus and drops keys 0 to 3. Closing List2 drops keys 2 and 3
        /// with no callbacks. Records at or after the start index are discarded because those
        /// indices no longer match their pages.
        /// </summary>
        public void HandlePageClosed(int indexA, PageInfoLists pageInfosWithClosed)
        {
            int fromRemoveIndexA;
            bool fromRemovePageChanged;
            // A closed card directly after its list also ends that list's opened item, so the
            // list's own record is included.
            if (pageInfosWithClosed.A[indexA] is CardPageInfo && pageInfosWithClosed.A[indexA - 1] is ListPageInfo)
            {
                fromRemoveIndexA = indexA - 1;
                fromRemovePageChanged = true;
            }
            else
            {
                fromRemoveIndexA = indexA;
                fromRemovePageChanged = false;
            }

            // ToList snapshots the keys so entries can be removed while looping.
            foreach (int k in this._FocusInfoByIndexA.Keys.Where(k => k >= fromRemoveIndexA).ToList())
            {
                if (fromRemovePageChanged && k == fromRemoveIndexA && this.GetFocusInfo(k).IsVisible)
                    this._RemoveFocus(k, this.GetFocusInfo(k).ListItemId);
                // Closed pages will be removed

                this._FocusInfoByIndexA.Remove(k);
            }
        }

        /// <summary>
        /// True only when this call completes the move out of delayed creation (the original card
        /// was delayed, the current card is not) and the card's item is visible in the list.
        /// </summary>
        public bool HandleCardDelayedCreationFinished(CardPageInfo cardPageInfo, ListFocusInfo updatedListFocusInfo, PageInfoLists pageInfos)
        {
            return
                cardPageInfo.OriginalCard.IsInDelayedCreationPhase() && !cardPageInfo.Card.IsInDelayedCreationPhase() && 
                this.SetFocusByCard(cardPageInfo, updatedListFocusInfo, pageInfos) != null;
        }

        /// <summary>
        /// Without a stored record, focus is derived from the card page that follows the list, if
        /// any. With one, the stored item is looked up again among the filtered items so its
        /// visibility can change.
        /// </summary>
        public void HandleListRowFilterChange(ListPageInfo listPageInfo, PageInfoLists pageInfos)
        {
            OpenListItemFocusInfo openListItemFocusInfo = this.GetFocusInfo(listPageInfo.Index);
            if (openListItemFocusInfo == null)
            {
                // No following page means no opened card, so nothing is set.
                if (pageInfos.A.Count <= listPageInfo.Index + 1)
                    return;

                this.SetFocusByCard((CardPageInfo)pageInfos.A[listPageInfo.Index + 1], null, pageInfos);
            }
            else
            {
                ListFocusInfo newListFocusInfo = new ListFocusInfo(listPageInfo.Index);

                ListItemIdentifier listItemId;
                bool isVisible;
                // Null page index, id and card make RecalculateFocus use only the stored record's
                // id.
                this.RecalculateFocus(listPageInfo, null, null, null, out listItemId, out isVisible);

                // Callbacks fire only when the id or the visibility differs, so an unchanged focus
                // is not removed and set again.
                bool changeListFocusNeeded = openListItemFocusInfo.ListItemId != listItemId || openListItemFocusInfo.IsVisible != isVisible;

                newListFocusInfo.OpenListItemFocusInfo = new ListOpenListItemFocusInfo(listItemId, isVisible);

                // The old focus is removed from the stored state before that state is updated.
                if (changeListFocusNeeded)
                    this.SetFocusToList(listPageInfo.Index, listItemId, isVisible);

                // Keeps the stored record in step when SetFocusToList was skipped; after it ran,
                // this writes the same values again.
                this.HandleListUpdated(listPageInfo, newListFocusInfo);
            }
        }

        #endregion

        /// <summary>
        /// The list is taken to sit right before the card. Any focus stored for that index is
        /// cleared first, even when that page turns out not to be a list. An update from the list
        /// is applied next, then replaced by the card's own item when that item is found. Returns
        /// the item's identifier only when it is visible, else null.
        /// </summary>
        private ListItemIdentifier SetFocusByCard(CardPageInfo cardPageInfo, ListFocusInfo updatedListFocusInfo, PageInfoLists pageInfos)
        {
            if (cardPageInfo.Card.IsInDelayedCreationPhase())
                return null;

            int listIndexA = cardPageInfo.Index - 1;
            this.RemoveFocus(listIndexA);

            ListPageInfo listPageInfo = pageInfos.A[cardPageInfo.Index - 1] as ListPageInfo;
            if (listPageInfo == null)
                return null;

            if (updatedListFocusInfo != null)
                this.SetFocusToList(listPageInfo.Index, updatedListFocusInfo.OpenListItemFocusInfo == null ? null : updatedListFocusInfo.OpenListItemFocusInfo.ListItemId, updatedListFocusInfo.OpenListItemFocusInfo != null ? updatedListFocusInfo.OpenListItemFocusInfo.IsVisible : false);

            // The card's offline id and keys identify its row in the list; the final 0 is passed
            // as is.
            ListItemIdentifier listItemId = new ListItemIdentifier(cardPageInfo.Card.OfflineCardId, cardPageInfo.Card.GetKeys(), 0);
            ListItem listItem = new ListItemsManager(null, listPageInfo.ListItems, false).FindListItemByIdentifier(listItemId);
            if (listItem == null)
                return null;

            // An item without a visible index keeps its stored focus but is not reported through
            // _SetFocus.
            bool isVisible = listItem.Identifier.VisibleIndex != null;
            this.SetFocusToList(listPageInfo.Index, listItem.Identifier, isVisible);

            if (!isVisible)
                return null;

            return listItem.Identifier;
        }

        /// <summary>
        /// Reuses the removed record object when one existed. Removal comes before setting, so the
        /// callbacks see a remove before a set for the same list.
        /// </summary>
        private void SetFocusToList(int listIndexA, ListItemIdentifier listItemId, bool isVisible)
        {
            OpenListItemFocusInfo oldFocusInfo = this.RemoveFocus(listIndexA);
            OpenListItemFocusInfo openListItemFocusInfo = oldFocusInfo != null ? oldFocusInfo : new OpenListItemFocusInfo();
            openListItemFocusInfo.ListItemId = listItemId;
            openListItemFocusInfo.IsVisible = isVisible;

            this._FocusInfoByIndexA[listIndexA] = openListItemFocusInfo;
            if (isVisible)
                this._SetFocus(listIndexA, listItemId);
        }

        /// <summary>
        /// Reports the drop only if the old focus was visible. Returns the removed record, or null
        /// when there was none.
        /// </summary>
        private OpenListItemFocusInfo RemoveFocus(int listIndexA)
        {
            OpenListItemFocusInfo openListItemFocusInfo = this.GetFocusInfo(listIndexA);
            if (openListItemFocusInfo == null)
                return null;

            if (openListItemFocusInfo.IsVisible)
                this._RemoveFocus(listIndexA, openListItemFocusInfo.ListItemId);

            this._FocusInfoByIndexA.Remove(listIndexA);
            return openListItemFocusInfo;
        }

        public ListItemIdentifier GetOpenedRowListItemIdA(int pageIndexA)
        {
            OpenListItemFocusInfo openListItemFocusInfo = this.GetFocusInfo(pageIndexA);
            if (openListItemFocusInfo != null && openListItemFocusInfo.IsVisible)
                return openListItemFocusInfo.ListItemId;

            return null;
        }

        /// <summary>
        /// Works out the opened item for a list without changing stored state. The candidate id is
        /// openedListItemId when listItemOpenPageIndex names this list, else the stored id, else an
        /// id built from nextCardPageInfo. The candidate is matched against the current items: a
        /// match gives a clone of the found identifier, with visibility following its VisibleIndex.
        /// An empty or null item list, or no match, gives null and false.
        /// </summary>
        public void RecalculateFocus(ListPageInfo listPageInfo, int? listItemOpenPageIndex, ListItemIdentifier openedListItemId, 
            CardPageInfo nextCardPageInfo, out ListItemIdentifier listItemId, out bool isVisible)
        {
            listItemId = null;
            isVisible = false;

            if (listPageInfo.ListItems == null || listPageInfo.ListItems.Count == 0)
                return;

            ListItemIdentifier id;
            if (listItemOpenPageIndex.HasValue && listItemOpenPageIndex.Value == listPageInfo.Index)
                id = openedListItemId;
            else
            {
                OpenListItemFocusInfo openListItemFocusInfo;
                if (!this._FocusInfoByIndexA.TryGetValue(listPageInfo.Index, out openListItemFocusInfo) || openListItemFocusInfo.ListItemId == null)
                {
                    if (nextCardPageInfo == null)
                        return;

                    id = new ListItemIdentifier(nextCardPageInfo.Card.OfflineCardId, nextCardPageInfo.Card.GetKeys(), 0);
                }
                else
                    id = openListItemFocusInfo.ListItemId;
            }

            ListItem listItem = new ListItemsManager(null, listPageInfo.ListItems, false).FindListItemByIdentifier(id);
            if (listItem == null)
                return;

            isVisible = listItem.Identifier != null && listItem.Identifier.VisibleIndex != null;
            listItemId = listItem.Identifier != null ? listItem.Identifier.Clone() : null;
        }

        /// <summary>
        /// Returns a clone so callers cannot alter the stored identifier.
        /// </summary>
        public void GetOpenedListItemId(int indexA, out ListItemIdentifier listItemId, out bool isVisible)
        {
            OpenListItemFocusInfo focusInfo = this.GetFocusInfo(indexA);
            if (focusInfo == null)
            {
                listItemId = null;
                isVisible = false;
            }
            else
            {
                listItemId = focusInfo.ListItemId != null ? focusInfo.ListItemId.Clone() : null;
                isVisible = focusInfo.IsVisible;
            }
        }

        private OpenListItemFocusInfo GetFocusInfo(int indexA)
        {
            OpenListItemFocusInfo listItemFocusInfo;
            if (this._FocusInfoByIndexA.TryGetValue(indexA, out listItemFocusInfo))
                return listItemFocusInfo;

            return null;
        }

        #region State

        /// <summary>
        /// Indices and focuses are written as two parallel lists in dictionary enumeration order;
        /// position i in one matches position i in the other.
        /// </summary>
        public State.ListItemOpenFocusState GetState()
        {
            State.ListItemOpenFocusState state = new State.ListItemOpenFocusState();
            foreach (KeyValuePair<int, OpenListItemFocusInfo> kv in this._FocusInfoByIndexA)
            {
                state.ListPageIndices.Add(kv.Key);
                state.Focuses.Add(new State.OpenedListItemFocusState(kv.Value.ListItemId, kv.Value.IsVisible));
            }

            return state;
        }

        /// <summary>
        /// Merges entries into the current records by position without clearing other indices,
        /// building fresh identifiers from the stored focus states. Focuses needs at least as many
        /// entries as ListPageIndices.
        /// </summary>
        public void SetState(State.ListItemOpenFocusState state)
        {
            for (int i = 0; i < state.ListPageIndices.Count; i++)
            {
                this._FocusInfoByIndexA[state.ListPageIndices[i]] = new OpenListItemFocusInfo()
                {
                    ListItemId = new ListItemIdentifier(state.Focuses[i]),
                    IsVisible = state.Focuses[i].IsVisible
                };
            }
        }

        #endregion

        /// <summary>
        /// Clears both callbacks before the base clears the page source; an event handled
        /// afterwards that reaches a callback throws NullReferenceException.
        /// </summary>
        public override void Destroy()
        {
            this._RemoveFocus = null;
            this._SetFocus = null;

            base.Destroy();
        }

        /// <summary>
        /// Mutable per-list record; SetFocusToList refills the object returned by RemoveFocus
        /// instead of allocating a new one.
        /// </summary>
        private class OpenListItemFocusInfo
        {
            public ListItemIdentifier ListItemId { get; set; }
            public bool IsVisible { get; set; }
        }
    }

    public class PageFocusInfo
    {
        public int PageIndex { get; private set; }
        public bool HasPageFocus { get; set; }
        public bool IsSelected { get; set; }

        public PageFocusInfo(int pageIndex)
        {
            this.PageIndex = pageIndex;
        }
    }

    public class HomeFocusInfo : PageFocusInfo
    {
        public HomeFocusInfo(int pageIndex)
            : base(pageIndex)
        {
        }
        public int? RowFocusGroupIndex { get; set; }
        public int? RowFocusItemIndex { get; set; }
    }

    public class ListFocusInfo : PageFocusInfo
    {
        public ListFocusInfo(int pageIndex)
            : base(pageIndex)
        {
        }

        public ListItemIdentifier RowFocusListItemId { get; set; }

        public ListOpenListItemFocusInfo OpenListItemFocusInfo { get; set; }

        public bool HasBarcodeFocus { get; set; }
        public string BarcodeFocusFieldName { get; set; }
    }

    public class ListOpenListItemFocusInfo
    {
        public ListOpenListItemFocusInfo(ListItemIdentifier listItemId, bool isVisible)
        {
            this.ListItemId = listItemId;
            this.IsVisible = isVisible;
        }

        public ListItemIdentifier ListItemId { get; private set; }
        public bool IsVisible { get; private set; }
        /// <summary>
        /// Position of the opened item, given only when an id exists and is visible; otherwise
        /// null.
        /// </summary>
        public int? Index
        {
            get
            {
                if (this.ListItemId == null || !this.IsVisible)
                    return null;

                return this.ListItemId.Index;
            }
        }
    }

    public class CardFocusInfo : PageFocusInfo
    {
        public CardFocusInfo(int pageIndex)
            : base(pageIndex)
        {
        }

        public bool HasBarcodeFocus { get; set; }
        public string BarcodeFocusFieldName { get; set; }
        public bool IsScrollNeededToBarcodeFocusedField { get; set; }
        public BarcodeFocusSetType BarcodeFocusSetType { get; set; }

        public string RowFocusFieldName { get; set; }
        public string RowFocusGroupId { get; set; }
    }
}

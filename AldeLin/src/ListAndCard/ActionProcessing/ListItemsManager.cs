using System.Collections.Generic;
using System.Linq;
using AldeLin.Card;
using AldeLin.List;
using AldeLin.Model;
using AldeLin.Model.Configuration;
using AldeLin.RFID;

namespace AldeLin.ListAndCard.ActionProcessing
{
    /// <summary>
    /// A class provides handling capabilities for ListItems.
    /// </summary>
    public class ListItemsManager
    {
        /// <summary>
        /// List of the managed items
        /// </summary>
        private IList<ListItem> _Items;

        /// <summary>
        /// Connected Page object of the items in <see cref="_Items"/>
        /// </summary>
        private Page _Page;

        /// <summary>
        /// If set then operations apply in this list page. 
        /// <see cref="_Items"/> is set from this <see cref="ListPageInfo"/>
        /// </summary>
        private ListPageInfo _ListPageInfo;
        /// <summary>
        /// Create a <see cref="ListItemsManager"/> instance defined from the given <see cref="ListPageInfo"/>.
        /// Items collection in the listPageInfo maybe can modify.
        /// </summary>
        /// <param name="listPageInfo"></param>
        /// <param name="listCloningNeeded"></param>
        public ListItemsManager(ListPageInfo listPageInfo, bool listCloningNeeded) : this(listPageInfo.Page, listPageInfo.ListItems, listCloningNeeded)
        {
            // Remembered only after the chained constructor has run; while it is set, changes
            // first clone the page's items and then work on that page's own list.
            _ListPageInfo = listPageInfo;
        }

        /// <summary>
        /// Create a <see cref="ListItemsManager"/> instance defined from the given items and page.
        /// <param name="listCloningNeeded"><see langword="true"/> if passed <paramref name="items"/> cannot modify, else <see langword="false"/></param>
        /// </summary>
        /// <param name="page"></param>
        /// <param name="items"><see cref="IList{T}" /> of the managed <see cref="ListItem"/></param>
        public ListItemsManager(Page page, IList<ListItem> items, bool listCloningNeeded = false)
        {
            // With cloning, changes here leave the caller's list untouched. Without it, every
            // change is made directly on the passed list.
            if (listCloningNeeded)
                _Items = new List<ListItem>(items);
            else
                _Items = items;
            _Page = page;
        }

        #region Remove/Add/Modify
        /// <summary>
        /// Check whether exists a <see cref="ListItem"/> for the passed <paramref name="card"/> and remove it
        /// </summary>
        /// <param name="card"></param>
        /// <returns><see langword="true"/> if removed, <see langword="false"/> other case</returns>
        public bool RemoveItem(Card.Card card)
        {
            // The lookup runs on the current list before any cloning. Its Index is then used as
            // the position in the list that RemoveAt works on.
            var foundItem = FindListItemByCard(card);
            if (foundItem == null)
                return false;

            if (_ListPageInfo != null)
            {
                // The page clones its items before the removal, so the list it held before is not
                // changed; the manager then continues on the page's new list.
                _ListPageInfo.CloneItems();
                _Items = _ListPageInfo.ListItems;
            }

            // Rows after the removed one move up by one, so each stored Index is rewritten to
            // match its new position. Example: removing index 2 from 5 rows gives the old rows 3
            // and 4 the indices 2 and 3.
            _Items.RemoveAt(foundItem.Index);
            //The other items after the found struck out should be updated with decreased index value
            for (int i = foundItem.Index; i < _Items.Count; i++)
                _Items[i].Index = i;

            if (_ListPageInfo != null &&
                _ListPageInfo.SelectionInfo != null && _ListPageInfo.SelectionInfo.SelectedListItemInfos != null)
            {
                // Selections are keyed by row index. The removed row's own entry is dropped first,
                // so it is not carried over to the row that takes its place.
                _ListPageInfo.SelectionInfo.SelectedListItemInfos.Remove(foundItem.Index);

                // Entries that have to move are gathered first, because the dictionary cannot be
                // changed while it is being enumerated.
                var itemIndicesChanged = new List<KeyValuePair<int, QuickActionResult>>();
                
                foreach (var kvp in _ListPageInfo.SelectionInfo.SelectedListItemInfos)
                    if (kvp.Key >= foundItem.Index)
                        itemIndicesChanged.Add(new KeyValuePair<int, QuickActionResult>(kvp.Key, kvp.Value));

                foreach (var itemChanged in itemIndicesChanged)
                {
                    // Each later selection is moved down one key to follow its row. Example: a
                    // selection at key 4 becomes key 3 after row 2 is removed.
                    _ListPageInfo.SelectionInfo.SelectedListItemInfos.Remove(itemChanged.Key);
                    _ListPageInfo.SelectionInfo.SelectedListItemInfos[itemChanged.Key - 1] = itemChanged.Value;
                }
            }

            return true;
        }

        /// <summary>
        /// Add a new item to the list created from the given card, if the card belongs to the related page.
        /// </summary>
        /// <param name="card">The card of the item to be added</param>
        /// <returns>Whether the item was added or the reason why it was not added</returns>
        public ListItemAddResult AddItem(Card.Card card)
        {
            // Only cards of the page that this list shows can become rows. The same page check is
            // used by the lookups by card.
            if (card.Page.Name != _Page.RelatedPage.Name)
                return ListItemAddResult.NotAddedDifferentPage;
            // A card that is still in its delayed creation phase gets no row yet; the result tells
            // the caller why.
            if (card.IsInDelayedCreationPhase())
                return ListItemAddResult.NotAddedDelayedCreation;

            if (_ListPageInfo != null)
            {
                // As in removal, the page's items are cloned before they change, and the manager
                // switches to the clone.
                _ListPageInfo.CloneItems();
                _Items = _ListPageInfo.ListItems;
            }

            // A list that was never loaded starts out empty. It is handed back to the page so that
            // the page and the manager share the same instance.
            if (_Items == null)
            {
                _Items = new List<ListItem>();
                if (_ListPageInfo != null)
                    _ListPageInfo.SetListItems(_Items);
            }
            // The new row goes at the end, so its index is the current count. It is flagged as
            // manually added.
            ListItem listItem = CreateListItemFromCard(card, _Items.Count);
            listItem.IsManuallyAdded = true;
            _Items.Add(listItem);

            return ListItemAddResult.Added;
        }

        /// <summary>
        /// Modify a found item by card with update according to the card
        /// </summary>
        /// <remarks>This is for continuous Card Specification. (<paramref name="card"/>.)Key has a unique value in a card form before update (for example rename)</remarks>
        /// <param name="card">The card of the modified item </param>
        /// <param name="oldTagName">The old tag name of the modified item before update, <c>null</c> if unchanged</param>
        /// <returns>Found <see langword="true"/> and has modified <see langword="false"/> if not found even the same</returns>
        public bool ModifyItem(Card.Card card, string oldTagName)
        {
            ListItemIdentifier id;
            // The identifier of the modified row is not needed by this overload.
            return ModifyItem(card, oldTagName, out id);
        }

        /// <summary>
        /// Modify a found item by card with update according to the card
        /// </summary>
        /// <remarks>This is for continuous Card Specification. (<paramref name="card"/>.)Key has a unique value in a card form before update (for example rename)</remarks>
        /// <param name="card">The card of the modified item </param>
        /// <param name="oldTagName">The old tag name of the modified item before update, <c>null</c> if unchanged</param>
        /// <param name="id">Original found </param>
        /// <returns>Found <see langword="true"/> and has modified <see langword="false"/> if not found even the same</returns>
        public bool ModifyItem(Card.Card card, string oldTagName, out ListItemIdentifier id)
        {
            FoundItem found;
            // When the card's tag name has changed, the row can only be found by its old name.
            // That name is matched in the form that includes the page name, so the related page
            // has to be set.
            if (oldTagName == null)
                found = FindListItemByCard(card);
            else
                found = FindListItemByCardTagName(oldTagName, false);
            
            if (found == null)
            {
                id = null;
                return false;
            }
            
            //The code should work with immutable collections. So that found object can be returned, the found item should be clonned and update that instance.
            id = found.Item.Identifier;
            // The row is never changed in place. A clone is updated and put in the same slot, so
            // anyone still holding the old row object keeps its old values.
            ListItem cloneOfFoundItem = found.Item.Clone();
            UpdateListItemByCard(cloneOfFoundItem, card);

            //Modified item is reinserted in the list (no change with position but objects in the list has been modified)
            int foundListItemIndex = _Items.IndexOf(found.Item);
            _Items.RemoveAt(foundListItemIndex);
            _Items.Insert(foundListItemIndex, cloneOfFoundItem);
            
            return true;
        }
        #endregion Remove/Add/Modify

        #region Gets
        /// <summary>
        /// Get the first <see cref="ListItem"/> if exists, <c>null</c> if empty
        /// </summary>
        /// <returns>The first <see cref="ListItem"/> in the list if any or <c>null</c></returns>
        public ListItem GetFirstListItem()
        {
            // An empty list gives null rather than an exception. The same holds for the last row.
            if (_Items.Count == 0)
                return null;

            return _Items[0];
        }

        /// <summary>
        /// Get the neighborhood item before the item with the given tag name
        /// </summary>
        /// <param name="tagName"></param>
        /// <returns>The previous <see cref="ListItem"/> if exists, the first item if the found is the first in the list, <see langword="null"/> if not found</returns>
        public ListItem GetPreviousListItem(string tagName)
        {
            return GetNeighborhoodListItem(tagName, false);
        }

        /// <summary>
        /// Get the neighborhood item after the item with the given tag name
        /// </summary>
        /// <param name="tagName"></param>
        /// <returns>The next <see cref="ListItem"/> if exists, the last item if the found is the last in the list, <see langword="null"/> if not found</returns>
        public ListItem GetNextListItem(string tagName)
        {
            return GetNeighborhoodListItem(tagName, true);
        }

        /// <summary>
        /// Get the neighborhood item before or after the item with the given tag name
        /// </summary>
        /// <param name="tagName"></param>
        /// <param name="next"><see langword="true"/> if the returned item is next to, <see langword="false"/> if it should be previous</param>
        /// <returns>The neighborhood <see cref="ListItem"/> if exists, the found item itself if it is the last (for <paramref name="next"/>) or the first (for not <paramref name="next"/>) in the list, <see langword="null"/> if not found</returns>
        private ListItem GetNeighborhoodListItem(string tagName, bool next)
        {
            // This lookup compares tag names without the page name, the same form that the lookup
            // by card uses.
            FoundItem neighboard = FindListItemByCardTagName(tagName, true);
            if (neighboard == null)
                return null;

            if (next)
            {
                // At either end of the list, the found row itself is returned. Moving next from
                // the last row, or back from the first, therefore stays where it is and never goes
                // out of range.
                if (neighboard.Index == _Items.Count - 1)
                    return _Items[_Items.Count - 1];
                else
                    return _Items[neighboard.Index + 1];
            }
            else
            {
                if (neighboard.Index == 0)
                    return _Items[0];
                else
                    return _Items[neighboard.Index - 1];
            }
        }

        /// <summary>
        /// Get the last item of the list
        /// </summary>
        /// <returns>The last item of the list if <see cref="_Items"/> has any, otherwise <see langword="null"/></returns>
        public ListItem GetLastListItem()
        {
            if (_Items.Count == 0)
                return null;

            return _Items[_Items.Count - 1];
        }
        #endregion Gets

        #region Contains
        /// <summary>
        /// Get whether the given <paramref name="card"/> represents <see cref="ListItem"/> in the managed items
        /// </summary>
        /// <param name="card"></param>
        /// <returns><see langword="true"/> if the given <paramref name="card"/> represents in the managed list, otherwise <see langword="false"/></returns>
        public bool Contains(Card.Card card)
        {
            return FindListItemByCard(card) != null;
        }
        #endregion Contains

        #region Find
        /// <summary>
        /// Find a list item in <see cref="_Items"/> by card tag name.
        /// </summary>
        /// <param name="card"> The card to be found.</param>
        /// <returns>Found item and its index in <see cref="_Items"/> or <c>null</c> if not found.</returns>
        private FoundItem FindListItemByCard(Card.Card card)
        {
            // A card from another page is never matched, even when its tag name is equal.
            if (card.Page.Name != _Page.RelatedPage.Name)
                return null;

            // The card's tag name is built without the page name so that it can be compared with
            // the rows in that same form.
            string cardTagName = TagNameHelper.GetCardTagNameByCard(card, true);

            FoundItem found = FindListItemByCardTagName(cardTagName, true);

            return found;
        }

        /// <summary>
        /// Find a list item in <see cref="_Items"/> by card tag name.
        /// </summary>
        /// <param name="cardTagName"> Card tag name without the Page name (see withoutPage flag)</param>
        /// <param name="withoutPage"><see langword="true"/> if the tag name string does not contain the Page name, otherwise <see langword="false"/></param>
        /// <returns>Found item and its index in <see cref="_Items"/> or <c>null</c> if not found.</returns>
        private FoundItem FindListItemByCardTagName(string cardTagName, bool withoutPage)
        {
            // Tag names that include the page name need the related page to build each row's name,
            // so without it nothing can be found. A missing list also finds nothing.
            if (_Items == null || !withoutPage && _Page.RelatedPage == null)
                return null;
            int i = 0;
            // The first row whose tag name matches wins. The index returned is its position in the
            // list.
            foreach (ListItem item in _Items)
            {
                string itemCardTagName = withoutPage ? TagNameHelper.GetCardTagNameByListItem(item) : TagNameHelper.GetCardTagNameByListItem(_Page.RelatedPage, item);
                if (cardTagName == itemCardTagName)
                {
                    return new FoundItem { Item = item, Index = i };
                }
                i++;
            }
            return null;
        }

        /// <summary>
        /// Find a list item in <see cref="_Items"/> by <see cref="ListItemIdentifier"/>. Assumed that <paramref name="identifier"/> is parsed from tag name of <see cref="_Items"/>
        /// </summary>
        /// <param name="identifier"><see cref="ListItemIdentifier"/> of the searched item</param>
        /// <returns>The found <see cref="ListItem"/>, <c>null</c> if not found</returns>
        public ListItem FindListItemByIdentifier(ListItemIdentifier identifier)
        {
            int index;
            return FindListItemByIdentifier(identifier, out index);
        }

        /// <summary>
        /// Find a list item in <see cref="_Items"/> by <see cref="ListItemIdentifier"/>. Assumed that <paramref name="identifier"/> is parsed from tag name of <see cref="_Items"/>
        /// <param name="identifier"><see cref="ListItemIdentifier"/> of the searched item</param>
        /// <param name="index">The found <see cref="ListItem"/>s index, <c>-1</c> if not found</param>
        /// </summary>
        /// <returns>The found <see cref="ListItem"/>, <c>null</c> if not found</returns>
        public ListItem FindListItemByIdentifier(ListItemIdentifier identifier, out int index)
        {
            // A single identifier is wrapped as a list of one, with a bool that is not used, so
            // that it can share the search over many identifiers.
            var identifiers = new List<KeyValuePair<ListItemIdentifier, bool>>();
            identifiers.Add(new KeyValuePair<ListItemIdentifier, bool>(identifier, false));
            List<KeyValuePair<KeyValuePair<ListItem, bool>, int>> foundList = FindListItemsWithIndexByIdentifier<bool>(identifiers);
            if (foundList.Count == 0)
            {
                index = -1;
                return null;
            }

            // With one identifier there is at most one result. Its int is the position of the row
            // in the list.
            var found = foundList.First();
            index = found.Value;
            return found.Key.Key;
        }

        /// <summary>
        /// Find the listed items identified by the given identifiers
        /// </summary>
        /// <param name="identifiers"><see cref="IList"/> of <see cref="ListItemIdentifier"/>.</param>
        /// <returns>Found <see cref="ListItems"/>? Empty list is not found or managed list empty</returns>
        public List<KeyValuePair<ListItem, T>> FindListItemsByIdentifier<T>(IList<KeyValuePair<ListItemIdentifier, T>> identifiers)
        {
            return FindListItemsWithIndexByIdentifier<T>(identifiers)
                .Select(li => li.Key)
                .ToList();
        }

        /// <summary>
        /// Find the listed items identified by the given identifiers
        /// </summary>
        /// <param name="identifiers"><see cref="IList"/> of <see cref="ListItemIdentifier"/>.</param>
        /// <returns>Found <see cref="ListItems"/> with indices by <see cref="ListItemIdentifier.Index"/> value. Empty list if not found or managed list empty.</returns>
        private List<KeyValuePair<KeyValuePair<ListItem, T>, int>> FindListItemsWithIndexByIdentifier<T>(IList<KeyValuePair<ListItemIdentifier, T>> identifiers)
        {
            // Each result pairs the row and the caller's value with the row's position, in the
            // order in which the identifiers were matched. Identifiers that match no row are left
            // out.
            var foundListItemAndParams = new List<KeyValuePair<KeyValuePair<ListItem, T>, int>>();
            if (_Items == null)
                return foundListItemAndParams;

            // A working copy in which matched rows are set to null, so that no row is returned for
            // two identifiers.
            List<ListItem> listItemsForSearch = new List<ListItem>(_Items);
            List<int> listItemIndicesFoundByIndex = new List<int>();

            // Quick search assumes that each identifier's Index is still the position of its row
            // and checks only that slot. It stays in use until the first identifier that is not
            // found there.
            bool quickSearch = true;
            foreach (var id in identifiers)
            {
                if (quickSearch)
                {
                    // An Index past the end of the list simply falls back to the full search.
                    if (id.Key.Index < _Items.Count)
                    {
                        ListItem quickSearchItem = _Items[id.Key.Index];
                        if (id.Key == quickSearchItem.Identifier)
                        {
                            HandleFoundSelectedListItem(listItemIndicesFoundByIndex, foundListItemAndParams, quickSearchItem, id.Value, id.Key.Index);
                            continue;
                        }
                    }

                    // Rows already matched by quick search are only recorded as indices. They are
                    // set to null here before the full search starts, so they cannot be matched a
                    // second time.
                    foreach (int i in listItemIndicesFoundByIndex)
                        listItemsForSearch[i] = null;

                    quickSearch = false; //It was failed, so regular search should walk on entire list (only the not-null items, the null items are nulled by quick search algorithm)
                }
                // The full search walks the rest of the list for this and every later identifier.
                // It matches by IsEqualsWithListItem rather than by slot and stops at the first
                // free row that matches.
                for (int i = 0; i < listItemsForSearch.Count; i++)
                {
                    ListItem listItem = listItemsForSearch[i];
                    if (listItem == null)
                        continue;

                    if (id.Key.IsEqualsWithListItem(listItem))
                    {
                        HandleFoundSelectedListItem(listItemsForSearch, foundListItemAndParams, i, listItem, id.Value);
                        break;
                    }
                }
            }

            return foundListItemAndParams;
        }

        /// <summary>
        /// Handle a found listItem with its params
        /// </summary>
        /// <param name="listItemsForSearch"></param>
        /// <param name="foundListItemAndParams"></param>
        /// <param name="listItem"></param>
        /// <param name="param"></param>
        /// <param name="i"></param>
        private static void HandleFoundSelectedListItem<T>(List<ListItem> listItemsForSearch, List<KeyValuePair<KeyValuePair<ListItem, T>, int>> foundListItemAndParams, int i, ListItem listItem, T param)
        {
            foundListItemAndParams.Add(new KeyValuePair<KeyValuePair<ListItem, T>, int>(
                new KeyValuePair<ListItem, T>(listItem, param), i));
            // Setting the slot to null keeps later identifiers from picking the same row.
            listItemsForSearch[i] = null;
        }

        /// <summary>
        /// Handle a found listItem with its params
        /// </summary>
        /// <param name="indicesToRemove"></param>
        /// <param name="foundListItemAndParams"></param>
        /// <param name="listItem"></param>
        /// <param name="param"></param>
        /// <param name="listItemIndex"></param>
        private static void HandleFoundSelectedListItem<T>(List<int> indicesToRemove, List<KeyValuePair<KeyValuePair<ListItem, T>, int>> foundListItemAndParams, ListItem listItem, T param, int listItemIndex)
        {
            foundListItemAndParams.Add(new KeyValuePair<KeyValuePair<ListItem, T>, int>(
                new KeyValuePair<ListItem, T>(listItem, param), listItemIndex));
            // Here the slot is only recorded; it is set to null when quick search gives way to the
            // full search.
            indicesToRemove.Add(listItemIndex);
            
        }

        /// <summary>
        /// Find the listed items identified by the given identifiers
        /// </summary>
        /// <param name="filters"><see cref="IList"/> of <see cref="FilterCriteria"/>.</param>
        /// <returns>Found <see cref="ListItems"/>? Empty <see cref="List"/> is not found or managed list empty</returns>
        public List<FoundListItems> FindListItemsByValues(IList<FilterCriteria> filters)
        {
            //it contains indices of items which does not contains a FilterCriteria
            //Key is a bitmap of indices which does not contain the FilterCriteria
            //Value is list of ListItem which did not contain filter values under the index
            var emptyCountByFilterCriteriaIndex = new Dictionary<int, List<ListItem>>();
            List<int> filterIndices = GetFilterFieldIndices(_Items.FirstOrDefault(), filters);

            // A row qualifies when each filter either matches its field exactly or finds that
            // field empty. Any other value rules the row out.
            foreach (ListItem item in _Items)
            {
                bool found = true;
                int emptyCount = 0;
                int emptyDefinedBitmap = 0;
                for (int i = 0; i < filters.Count; ++i)
                {
                    FilterCriteria filter = filters[i];
                    ListItemField fieldValue = item.Values[filterIndices[i]];
                    if (fieldValue.Value == filter.FieldValue.GetReal()) continue;
                    //else
                    if (fieldValue.Value.Length == 0)
                    {
                        // Filter i sets bit i when it was satisfied only by an empty field.
                        // Example: with empty fields for filters 0 and 2, the bitmap is 5, binary
                        // 101. A row that matches every filter fully gets 0.
                        emptyDefinedBitmap = emptyDefinedBitmap | (1 << i);
                        emptyCount++;
                        continue;
                    }
                    //else
                    found = false;
                    break;
                }

                if (found)
                {
                    List<ListItem> foundLines;
                    // Rows are grouped by bitmap, so all rows that were empty for the same set of
                    // filters end up in one group.
                    if (!emptyCountByFilterCriteriaIndex.TryGetValue(emptyDefinedBitmap, out foundLines))
                    {
                        foundLines = new List<ListItem>();
                        emptyCountByFilterCriteriaIndex[emptyDefinedBitmap] = foundLines;
                    }
                    foundLines.Add(item);
                }
            }
            //transform from one Dictionary<int, List<ListItem>> to Dictionary<List<FilterCriteria>, List<ListItem>>
            var convertToListOfFilterCriteria = new Dictionary<List<FilterCriteria>, List<ListItem>>();
            foreach (var kv in emptyCountByFilterCriteriaIndex)
            {
                // Each bitmap is turned back into the filters it names. Each group gets its own
                // new list as its key, so the groups stay separate.
                var críterias = new List<FilterCriteria>();
                for (int i = 0; i < filters.Count; ++i)
                {
                    int mask = 1 << i;
                    if ((kv.Key & mask) > 0)//does not equals to 0
                    {
                        críterias.Add(filters[i]);
                    }
                }
                convertToListOfFilterCriteria[críterias] = kv.Value;
            }

            // Groups are sorted by how many filters matched only an empty field. Full matches
            // therefore come first and the loosest matches last.
            return convertToListOfFilterCriteria
                .OrderBy(r => r.Key.Count)
                .Select(r => new FoundListItems {EmptyMatchedFilters = r.Key, ListItems = r.Value}).ToList();
        }

        /// <summary>
        /// Gives, for each filter, the position of its field in the given row, in the same order as
        /// the filters. With a null row it returns an empty list.
        /// </summary>
        private static List<int> GetFilterFieldIndices(ListItem item, IList<FilterCriteria> filters)
        {
            List<int> filterIndices = new List<int>();
            if (item == null)
                return filterIndices;

            foreach (FilterCriteria filter in filters)
            {
                int indexObsolete;
                item.GetFieldByName(filter.Field.Name, out indexObsolete);
                filterIndices.Add(indexObsolete);
            }
            return filterIndices;
        }
        #endregion Find

        #region CreateListItemFromCard
        /// <summary>
        /// Save the content of the current <see cref="Card"/> to a row of the rowset
        /// </summary>
        /// <param name="card"></param>
        /// <param name="index"></param>
        private ListItem CreateListItemFromCard(Card.Card card, int index)
        {
            List<ListItemField> listItemFieldValues = new List<ListItemField>();
            // The position of the first field control, if there is one, is passed on to the new
            // row.
            int? firstFieldControlIndex = null;
            List<ListItemFieldVisibility> fieldVisibilities = new List<ListItemFieldVisibility>();
            for (int i = 0, length = _Page.Fields.Count; i < length; i++)
            {
                Field field = _Page.Fields[i];
                CardItem item = card.GetCardItemByField(field);
                // A field with no item on the card gets empty values. The old value is kept only
                // when the item was modified, and is null otherwise.
                string value = string.Empty;
                string textValue = string.Empty;
                string oldValue = null;
                if (item != null)
                {
                    value = item.ValueModified.GetReal();
                    textValue = item.GetVisibleValue();
                    if (item.IsModified)
                        oldValue = item.ValueOriginal.GetReal();
                }
                fieldVisibilities.Add(new ListItemFieldVisibility(_Page.IsFieldNameInLineFormat(i), _Page.IsFieldValueInLineFormat(i)));
                listItemFieldValues.Add(new ListItemField(field, value, textValue, oldValue));
                if (!firstFieldControlIndex.HasValue && field.MobileType == MobileType.FieldControl)
                    firstFieldControlIndex = listItemFieldValues.Count - 1;
            }

            RFIDFieldIndices rfidFieldIndices;
            if (_Page.IsRFIDPage)
            {
                // RFID field positions come from the first existing row when there is one, so that
                // the new row uses the same positions. The new row's own fields are used only for
                // the first row.
                if (_Items.Count > 0)
                    rfidFieldIndices = PageActionRFID.GetRFIDValueIndices(_Page, _Items[0]);
                else
                    rfidFieldIndices = PageActionRFID.GetRFIDValueIndices(_Page, listItemFieldValues);
            }
            else
                rfidFieldIndices = null;

            return ListItemCreator.Create(_Page, index, card.Key, listItemFieldValues, fieldVisibilities, card.OfflineCardId, firstFieldControlIndex, rfidFieldIndices);
        }
        #endregion CreateListItemFromCard

        #region UpdateListItemByCard
        /// <summary>
        /// Update current item with the passed <paramref name="card"/> data.
        /// </summary>
        /// <param name="currentListItem">This item should be updated with <paramref name="card"/>, can be modified.</param>
        /// <param name="card">Data source for the update</param>
        /// <returns><see langword="true"/> if the item has been changed, otherwise <see langword="false"/>.</returns>
        private bool UpdateListItemByCard(ListItem currentListItem, Card.Card card)
        {
            bool update = false;
            int? firstFieldControlIndex = null;
            // Only fields whose item exists on the card are updated. The texts are rebuilt, and
            // the field control is set, only when some value really changed.
            for (int i = 0; i < currentListItem.Values.Count; i++)
            {
                ListItemField field = currentListItem.Values[i];
                CardItem item = card.GetCardItemByField(field.Field);
                if (item == null)
                    continue;

                if (field.UpdateValue(item.ValueModified.GetReal(), item.GetVisibleValue(), item.ValueOriginal.GetReal()))
                {
                    update = true;
                    // Among the fields that changed, the first field control is the one that gets
                    // set.
                    if (!firstFieldControlIndex.HasValue && field.Field.MobileType == MobileType.FieldControl)
                        firstFieldControlIndex = i;
                }
            }
            if (update)
            {
                currentListItem.RefreshTexts(_Page.TextFormats);
                if(firstFieldControlIndex != null)
                    currentListItem.SetFieldControl((int)firstFieldControlIndex);
            }
            // The offline card id counts as changed when exactly one side is null, or when both
            // are set and their values differ.
            if (((currentListItem.OfflineCardId != null && card.OfflineCardId == null) || (currentListItem.OfflineCardId == null && card.OfflineCardId != null)) || (currentListItem.OfflineCardId != null && card.OfflineCardId != null) && currentListItem.OfflineCardId.Value != card.OfflineCardId.Value)
            {
                update = true;
                currentListItem.OfflineCardId = card.OfflineCardId;
            }
            // The key is copied from the card as well, so the row follows a renamed record.
            if (currentListItem.Key != card.Key)
            {
                update = true;
                currentListItem.Key = card.Key;
            }
            return update;
        }
        #endregion UpdateListItemByCard

        /// <summary>
        /// Pairs a row with its position in the manager's list.
        /// </summary>
        private class FoundItem
        {
            public ListItem Item { get; set; }
            public int Index { get; set; }
        }
    }
}

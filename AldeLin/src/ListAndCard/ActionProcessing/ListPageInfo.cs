/*
 * Keeps the state of one list page during action processing: a working ListItems list beside an
 * OriginalListItems snapshot, the selection with a snapshot of its own, and map, barcode and
 * filter data. Both lists start as separate lists over the passed items. Reset points ListItems
 * back at a shallow copy of the originals, and CloneItems later swaps in per-item clones once,
 * guarded by _AreListItemsCloned. Visible items are those whose identifier has a VisibleIndex,
 * which ListController sets. Methods that change the items clear IsVisibleListItemsCalculated so
 * the next read filters again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using AldeLin.Barcode;
using AldeLin.List;
using AldeLin.List.Filter;
using AldeLin.Map;
using AldeLin.Model;
using AldeLin.Model.Configuration;
using AldeLin.RFID;

namespace AldeLin.ListAndCard.ActionProcessing
{
    public class ListPageInfo : ListAndCardPageInfo
    {
        /// <summary>
        /// When true, CloneItems does nothing. CloneItems, SetListItems and MergeDummy set it,
        /// Reset clears it, and CloneParams copies it to the clone.
        /// </summary>
        private bool _AreListItemsCloned;

        public ListFilter Filter { get; private set; }

        public BeforeBarcodingInfo BeforeBarcodingInfo { get; private set; }

        public bool IsFilterChanged { get; set; }

        public IList<ListItem> ListItems { get; private set; }

        private IList<ListItem> _VisibleListItems;
        /// <summary>
        /// Filters ListItems through CalculateVisibleItems whenever IsVisibleListItemsCalculated is
        /// false. This getter doesn't set the flag, so it returns the stored list only after a
        /// caller sets the flag to true.
        /// </summary>
        public IList<ListItem> VisibleListItems
        {
            get
            {
                if (!IsVisibleListItemsCalculated)
                {
                    _VisibleListItems = CalculateVisibleItems(ListItems);
                }
                return _VisibleListItems;
            }
        }

        public bool IsVisibleListItemsCalculated { get; set; }

        public IList<ListItem> OriginalListItems { get; private set; }

        private IList<ListItem> _OriginalVisibleListItems;
        /// <summary>
        /// Same lazy pattern over OriginalListItems, but this getter sets its own flag. The
        /// originals are filtered once, until a caller clears IsOriginalVisibleListItemCalculated.
        /// </summary>
        public IList<ListItem> OriginalVisibleListItems
        {
            get
            {
                if (!IsOriginalVisibleListItemCalculated)
                {
                    _OriginalVisibleListItems = CalculateVisibleItems(OriginalListItems);
                    IsOriginalVisibleListItemCalculated = true;
                }
                return _OriginalVisibleListItems;
            }
        }

        public bool IsOriginalVisibleListItemCalculated { get; set; }

        public List<MapPoint> MapPoints { get; set; }
        public List<MapPoint> OriginalMapPoints { get; private set; }
        public bool IsMapMode { get; private set; }

        public Dictionary<ListItemIdentifier, string> ItemsIdsWithDisplayedGeocodingWarning { get; set; }

        public IList<FilterCriteria> CreationFilters { get; set; }
        public bool ReadOnly { get; set; }
        public string ParentFieldCaption { get; private set; }

        public ListSelectionInfo SelectionInfo { get; private set; }
        public ListSelectionInfo OriginalSelectionInfo { get; private set; }

        public IList<IList<BarcodeFieldInfo>> BarcodeFieldInfos { get; private set; }
        public Field FieldToBarcode { get; private set; }
        /// <summary>
        /// False for both a null and an empty outer list; the inner lists are not checked.
        /// </summary>
        public bool HasBarcodeFields { get { return BarcodeFieldInfos != null && BarcodeFieldInfos.Count > 0; } }

        public bool IsLookup { get; private set; }

        public bool IsReloaded { get; private set; }

        public bool IsRestored { get; private set; }

        public int? UnreadCount { get; set; }

        public ListQuickFilterSettings QuickFilterSettings { get; private set; }

        /// <summary>
        /// Ids recorded by SetItemModifiedDirectly. Entries are only ever added, always with the
        /// value true.
        /// </summary>
        private Dictionary<ListItemIdentifier, bool> _ListItemsModifiedDirectly = new Dictionary<ListItemIdentifier, bool>();

        /// <summary>
        /// When p.ListItems is null, both lists stay null. Otherwise each gets its own List over
        /// the same item objects, so adding or removing in one does not change the other.
        /// </summary>
        public ListPageInfo(ListPageInfoConstructorParam p)
            : base(p)
        {
            if (p.ListItems != null)
            {
                ListItems = new List<ListItem>(p.ListItems);
                OriginalListItems = new List<ListItem>(p.ListItems);
            }
            Filter = p.Filter;
            BeforeBarcodingInfo = p.BeforeBarcodingInfo;
            CreationFilters = p.CreationFilters;
            ParentFieldCaption = p.ParentFieldCaption;

            SelectionInfo = p.SelectionInfo;
            if (SelectionInfo != null)
            {
                // Snapshot taken here so later changes to SelectionInfo's dictionary don't reach
                // OriginalSelectionInfo.
                OriginalSelectionInfo = SelectionInfo.Clone();
            }

            BarcodeFieldInfos = p.BarcodeFieldInfos;
            FieldToBarcode = p.FieldToBarcode;

            IsLookup = p.IsLookup;

            IsMapMode = p.IsMapMode;
            if (p.MapPoints != null)
            {
                MapPoints = new List<MapPoint>(p.MapPoints);
                OriginalMapPoints = new List<MapPoint>(p.MapPoints);
            }
            ItemsIdsWithDisplayedGeocodingWarning = p.ItemsIdsWithDisplayedGeocodingWarning;

            IsRestored = p.IsRestored;
            UnreadCount = p.UnreadCount;

            QuickFilterSettings = p.QuickFilterSettings;

            // A new page computes visible indexes for the working list, applies the RSSI filter
            // value to that list only, then computes indexes for the originals. Clone passes
            // IsExisting = true, which skips all three steps for copies.
            if (!p.IsExisting)
            {
                ListController.SetVisibleIndexesForListItems(Page, ListItems, QuickFilterSettings);
                ListController.ApplyRSSIFilterValueOnListItems(Page, ListItems, QuickFilterSettings.RFIDRSSIFilterValue);
                ListController.SetVisibleIndexesForListItems(Page, OriginalListItems, QuickFilterSettings);
            }
        }

        public void ResetBeforeBarcodingInfo()
        {
            BeforeBarcodingInfo = null;
        }

        /// <summary>
        /// ListItems then holds a copy of OriginalListItems sharing the same item objects, so later
        /// item edits touch the originals until CloneItems runs again.
        /// </summary>
        public override void Reset()
        {
            ListItems = OriginalListItems == null ? null : new List<ListItem>(OriginalListItems);
            _AreListItemsCloned = false;
            IsVisibleListItemsCalculated = false;
        }

        /// <summary>
        /// Order matters. RFID values are carried over from the current ListItems before that list
        /// is replaced. The RSSI filter and visible indexes are applied to the new items before
        /// they become ListItems. Marking them cloned keeps CloneItems from clearing the new list
        /// and refilling it from the originals.
        /// </summary>
        public void SetListItems(IList<ListItem> listItems)
        {
            RestoreNotPersistedRFIDInfos(listItems);
            ListController.ApplyRSSIFilterValueOnListItems(Page, listItems, QuickFilterSettings.RFIDRSSIFilterValue);
            CalculateVisibleIndexes(listItems);
            ListItems = listItems;
            _AreListItemsCloned = true;
            IsVisibleListItemsCalculated = false;
        }

        public void CalculateVisibleIndexes()
        {
            // Reapplies the RSSI value and visible indexes to the current items in place, then
            // clears the flag so the next VisibleListItems read filters again.
            ListController.ApplyRSSIFilterValueOnListItems(Page, ListItems, QuickFilterSettings.RFIDRSSIFilterValue);
            CalculateVisibleIndexes(ListItems);
            IsVisibleListItemsCalculated = false;
        }

        public void CalculateVisibleIndexes(IList<ListItem> items)
        {
            ListController.SetVisibleIndexesForListItems(Page, items, QuickFilterSettings);
        }

        /// <summary>
        /// Takes the other page's list and selection by reference, not by copy, so later changes
        /// through either page show in both. Marking the list cloned stops CloneItems from clearing
        /// that shared list. IsReloaded is passed back in, so it keeps its current value.
        /// </summary>
        public void MergeDummy(ListPageInfo other)
        {
            ListItems = other.ListItems;
            IsVisibleListItemsCalculated = false;
            SelectionInfo = other.SelectionInfo;

            _AreListItemsCloned = true;

            SetModificationTypeToModified(IsReloaded);
        }

        public override PageInfo Clone()
        {
            // IsExisting = true keeps the constructor from recomputing visible indexes and RSSI on
            // the shared items. CloneParams then gives the clone fresh copies of both lists and of
            // the selection.
            var clone = new ListPageInfo(new ListPageInfoConstructorParam(Index, Page, TagName, ListItems, Filter, BarcodeFieldInfos, FieldToBarcode, QuickFilterSettings) 
                { IsExisting = true });

            CloneParams(clone);

            return clone;
        }

        protected void CloneParams(ListPageInfo clone)
        {
            base.CloneParams(clone);

            clone.BeforeBarcodingInfo = BeforeBarcodingInfo;
            clone.IsFilterChanged = IsFilterChanged;
            // New lists over the same item objects: the clone can add or remove items without
            // touching this page, but edits to an item show in both.
            clone.ListItems = ListItems == null ? null : new List<ListItem>(ListItems);
            clone.OriginalListItems = OriginalListItems == null ? null : new List<ListItem>(OriginalListItems);
            clone.CreationFilters = CreationFilters;
            clone.ReadOnly = ReadOnly;
            clone.ParentFieldCaption = ParentFieldCaption;

            if (SelectionInfo != null)
            {
                // The clone gets its own dictionary with the same entries, so selecting or
                // deselecting on one page doesn't change the other. A null dictionary on this page
                // leaves the clone's null too.
                clone.SelectionInfo = new ListSelectionInfo();
                clone.SelectionInfo.MultiSelectMode = SelectionInfo.MultiSelectMode;

                if (SelectionInfo.SelectedListItemInfos != null)
                {
                    clone.SelectionInfo.SelectedListItemInfos = new Dictionary<int, QuickActionResult>(SelectionInfo.SelectedListItemInfos);
                }
            }

            clone.IsLookup = IsLookup;
            clone._AreListItemsCloned = _AreListItemsCloned;
            clone.IsReloaded = IsReloaded;
            clone.UnreadCount = UnreadCount;
        }

        /// <summary>
        /// Replaces the contents of ListItems with per-item clones of OriginalListItems. When
        /// ListItems is the same list as OriginalListItems Clear would empty both, so this must run
        /// only when they are separate lists.
        /// </summary>
        public void CloneItems()
        {
            // The flag is set before the work, so a second call returns at once until Reset clears
            // it. Example: originals [A, B] with ListItems a separate list [A, B] end up as
            // ListItems [A', B'], where A' and B' come from A.Clone() and B.Clone(). A missing
            // OriginalListItems is replaced by an empty list, which leaves ListItems empty.
            if (_AreListItemsCloned)
            {
                return;
            }

            _AreListItemsCloned = true;

            if (ListItems == null)
            {
                ListItems = new List<ListItem>();
            }
            else
            {
                ListItems.Clear();
            }

            if (OriginalListItems == null)
            {
                OriginalListItems = new List<ListItem>();
            }
            foreach (var item in OriginalListItems)
            {
                ListItems.Add(item.Clone());
            }
        }

        public void SetItemModifiedDirectly(ListItemIdentifier id)
        {
            // Repeated calls for the same id just write true again.
            _ListItemsModifiedDirectly[id] = true;
        }

        public bool IsItemModifiedDirectly(ListItemIdentifier id)
        {
            bool value;
            // Ids never recorded give false.
            if (_ListItemsModifiedDirectly.TryGetValue(id, out value))
            {
                return value;
            }
            return false;
        }

        public void SetFilter(ListFilter filter)
        {
            Filter = filter;
        }

        public void SetBeforeBarcodingInfo(BeforeBarcodingInfo info)
        {
            BeforeBarcodingInfo = info;
        }

        /// <summary>
        /// Marks the page modified through the base overload and stores isReloaded. Clone copies
        /// that value, and MergeDummy passes it back unchanged.
        /// </summary>
        public void SetModificationTypeToModified(bool isReloaded)
        {
            SetModificationTypeToModified();
            IsReloaded = isReloaded;
        }

        /// <summary>
        /// For each current item, finds the new item with the same identifier and copies RFID
        /// values to it. Hex and text are copied only where the page has no field for them. The
        /// failed reason is copied only where there is no field for it and the current item's
        /// status is Failed. Current items with no match among the new ones are skipped, and
        /// nothing is done off RFID pages or when there are no current items.
        /// </summary>
        private void RestoreNotPersistedRFIDInfos(IList<ListItem> newListItems)
        {
            if (!Page.IsRFIDPage)
            {
                return;
            }

            if (ListItems.Count == 0)
            {
                return;
            }

            var listItemsManager = new ListItemsManager(Page, newListItems, false);

            for (int index = 0; index < ListItems.Count; index++)
            {
                // Every current item is cast to RFIDListItem, since this code runs only on RFID
                // pages.
                var thisItem = (RFIDListItem)ListItems[index]; 
                var newItem = listItemsManager.FindListItemByIdentifier(thisItem.Identifier) as RFIDListItem;

                if (newItem != null)
                {
                    if (Page.RFIDHexaField == null)
                    {
                        newItem.SetRFIDHexa(thisItem.GetRFIDHexa());
                    }

                    if (Page.RFIDGS1Field == null)
                    {
                        newItem.SetRFIDText(thisItem.GetRFIDText());
                    }

                    if (Page.RFIDFailedReasonField == null)
                    {
                        if (thisItem.GetRFIDStatus() == RFIDItemStatus.Failed)
                        {
                            newItem.SetRFIDFailedReason(thisItem.GetRFIDFailedReason());
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Example: items with VisibleIndex 0, null and 1 give a new two-item list. Null input
        /// gives an empty list, so the visible-list properties never return null.
        /// </summary>
        private static IList<ListItem> CalculateVisibleItems(IList<ListItem> items)
        {
            if (items == null)
            {
                return new List<ListItem>();
            }

            return items.Where(li => li.Identifier.VisibleIndex != null).ToList();
        }

        public override string ToString()
        {
            StringBuilder builder = new StringBuilder();
            builder.AppendFormat("{0}, ", base.ToString());
            builder.AppendLine();
            // Output is the base text and a comma, a line break, then the page name and the
            // current ListItems count.
            builder.AppendFormat("{0}, count = {1}", Page.Name, ListItems.Count);

            return builder.ToString();
        }
    }
}

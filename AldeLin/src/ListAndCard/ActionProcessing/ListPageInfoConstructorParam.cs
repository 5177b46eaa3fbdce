/*
 * Carries the constructor arguments for ListPageInfo. Values it always needs come through the
 * constructor and have private setters. Optional ones are settable properties filled in an object
 * initializer, as Clone does with IsExisting. ListQuickFilterSettings bundles the quick-filter
 * values that the list page passes to ListController.
 */
using System.Collections.Generic;
using AldeLin.Barcode;
using AldeLin.List.Filter;
using AldeLin.List;
using AldeLin.Model.Configuration;
using AldeLin.Map;
using AldeLin.RFID;
using System;

namespace AldeLin.ListAndCard.ActionProcessing
{
    public class ListPageInfoConstructorParam : ListAndCardPageInfoConstructorParam
    {
        /// <summary>
        /// Stores each argument as given. A null listItems leaves both item lists on the built page
        /// null.
        /// </summary>
        public ListPageInfoConstructorParam(int index, Page page, string tagName, IList<ListItem> listItems, ListFilter filter, IList<IList<BarcodeFieldInfo>> barcodeableFieldInfos, Field fieldToBarcode, ListQuickFilterSettings quickFilterSettings)
            : base(index, page, tagName)
        {
            ListItems = listItems;
            Filter = filter;
            BarcodeFieldInfos = barcodeableFieldInfos;
            FieldToBarcode = fieldToBarcode;
            QuickFilterSettings = quickFilterSettings;
        }

        public IList<ListItem> ListItems { get; private set; }
        public Func<IList<ListItem>> GetVisibleListItems { get; set; }

        public ListFilter Filter { get; private set; }

        public BeforeBarcodingInfo BeforeBarcodingInfo { get; set; }

        public IList<AldeLin.Model.FilterCriteria> CreationFilters { get; set; }
        public string ParentFieldCaption { get; set; }

        public ListSelectionInfo SelectionInfo { get; set; }

        public bool IsLookup { get; set; }

        public IList<IList<BarcodeFieldInfo>> BarcodeFieldInfos { get; private set; }
        public Field FieldToBarcode { get; private set; }

        public bool IsMapMode { get; set; }
        public List<MapPoint> MapPoints { get; set; }

        public Dictionary<ListItemIdentifier,string> ItemsIdsWithDisplayedGeocodingWarning { get; set; }
        
        public bool IsRestored { get; set; }
        public int? UnreadCount { get; set; }

        public ListQuickFilterSettings QuickFilterSettings { get; private set; }
        /// <summary>
        /// When true, the ListPageInfo constructor skips the visible-index and RSSI calculation;
        /// Clone sets it.
        /// </summary>
        public bool IsExisting { get; set; }
    }

    /// <summary>
    /// ListPageInfo hands the whole object to SetVisibleIndexesForListItems, and only
    /// RFIDRSSIFilterValue to ApplyRSSIFilterValueOnListItems.
    /// </summary>
    public class ListQuickFilterSettings
    {
        public int? RFIDRSSIFilterValue { get; set; }

        /// <summary>
        /// Kept by reference as passed. It can be replaced only through the constructor, though its
        /// entries can still be changed.
        /// </summary>
        public Dictionary<RFIDItemStatus, bool> RFIDVisibilityValues { get; private set; }

        public int? RFIDVisibilityFilterValue { get; set; }

        public bool IsUnreadFilterOn { get; set; }

        public ListQuickFilterSettings(
            int? rfidRSSIFilterValue,
            Dictionary<RFIDItemStatus, bool> rfidVisibilityValues,
            int? rfidVisibilityFilterValue,
            bool isUnreadFilterOn)
        {
            RFIDRSSIFilterValue = rfidRSSIFilterValue;
            RFIDVisibilityValues = rfidVisibilityValues;
            RFIDVisibilityFilterValue = rfidVisibilityFilterValue;
            IsUnreadFilterOn = isUnreadFilterOn;
        }
    }
}

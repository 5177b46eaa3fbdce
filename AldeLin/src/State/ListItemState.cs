using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using AldeLin.Card;
using AldeLin.List;

namespace AldeLin.State
{
    public class ListItemIdState
    {
        public ListItemIdState()
        {
        }

        public ListItemIdState(ListItemIdentifier id)
        {
            SetId(id);
        }

        [XmlElement(ElementName = "CI")]
        public int? OfflineCardId { get; set; }
        [XmlArray("KVS", IsNullable = false)]
        [XmlArrayItem(typeof(string), ElementName = "KV")]
        public List<string> KeyValues { get; set; }
        [XmlElement(ElementName = "I")]
        public int Index { get; set; }

        /// <summary>
        /// Reads through id without a null check, so id must not be null. OpenedListItemFocusState
        /// checks for null before calling, but the ListItemIdState constructor does not.
        /// </summary>
        protected void SetId(ListItemIdentifier id)
        {
            // Gives null when the identifier has no card id.
            OfflineCardId = (id.OfflineCardId != null) ? id.OfflineCardId.Value : default(int?);
            KeyValues = id.KeyValues;
            Index = id.Index;
        }
    }

    public class OpenedListItemFocusState : ListItemIdState
    {
        public OpenedListItemFocusState()
        {
        }

        /// <summary>
        /// With a null id, the identifier members keep their defaults (null card id, null key
        /// values, index 0) and only visibility is recorded.
        /// </summary>
        public OpenedListItemFocusState(ListItemIdentifier id, bool isVisible)
        {
            if (id != null) {
                SetId(id);
            }
            IsVisible = isVisible;
        }

        [XmlElement(ElementName = "IV")]
        public bool IsVisible { get; set; }
    }

    public class SelectedListItemState : ListItemIdState
    {
        [XmlElement(ElementName = "EX")]
        public int QuickActionResult { get; set; }

        public SelectedListItemState()
        {
        }
    }

    /// <summary>
    /// FieldNames and Values have no initial lists, so they stay null until assigned.
    /// </summary>
    public class ListItemModifiedValuesState : ListItemIdState
    {
        [XmlArray("FNS", IsNullable = false)]
        [XmlArrayItem(typeof(string), ElementName = "FN")]
        public List<string> FieldNames { get; set; }
        [XmlArray("VS", IsNullable = false)]
        [XmlArrayItem(typeof(string), ElementName = "V")]
        public List<string> Values { get; set; }
    }

    public class RFIDListItemState
    {
        [XmlElement(ElementName = "HX")]
        public string Hexa { get; set; }
        [XmlElement(ElementName = "TX")]
        public string Text { get; set; }
        [XmlElement(ElementName = "FR")]
        public string FailedReason { get; set; }
        [XmlElement(ElementName = "ID")]
        public ListItemIdState Id { get; set; }
    }

    /// <summary>
    /// None of ListState's lists is created here, so each one stays null until assigned.
    /// </summary>
    public class ListState
    {
        public string PageName { get; set; }
        public int? FavoriteId { get; set; }
        public string TagName { get; set; }
        [XmlArray("SelectedItems", IsNullable = false)]
        [XmlArrayItem(typeof(SelectedListItemState), ElementName = "SLSI")]
        public List<SelectedListItemState> SelectedItems { get; set; }
        [XmlArray("ModifiedValues", IsNullable = false)]
        [XmlArrayItem(typeof(ListItemModifiedValuesState), ElementName = "MV")]
        public List<ListItemModifiedValuesState> ModifiedValues { get; set; }
        public bool InitialRefresh { get; set; }
        public bool ReadOnly { get; set; }
        public List<StateFilter> PredefinedFilters { get; set; }
        public List<StateFilter> ConfiguredFilters { get; set; }
        public ParentHierarchyItemState ParentHierarchyItem { get; set; }
        public bool OpenedByDefaultDrillDown { get; set; }
        public string ParentFieldCaption { get; set; }
        public bool IsVisible { get; set; }
        public bool IsMultiSelectMode { get; set; }
        [XmlArray("ManuallyAddedItems", IsNullable = false)]
        [XmlArrayItem(typeof(ListItemIdState), ElementName = "SIIS")]
        public List<ListItemIdState> ManuallyAddedItems { get; set; }
        /// <summary>
        /// The array is written under the element name RFIDListItemState, not under the property
        /// name.
        /// </summary>
        [XmlArray("RFIDListItemState", IsNullable = false)]
        [XmlArrayItem(typeof(RFIDListItemState), ElementName = "FRFID")]
        public List<RFIDListItemState> RFIDItemsWithNotPersistedInfo { get; set; }        
    }
}

/*
 * Stores row focus per page as a PageFocusState, a list of page indices and a list of
 * RowFocusState entries. An entry can locate a row by card field name, card group id, list item
 * id, home group and item indices, or sync row id.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using AldeLin.Card;

namespace AldeLin.State
{
    public class RowFocusIndexState
    {
        public PageFocusState PageFocusState { get; set; }
        /// <summary>
        /// The page indices are stored under the element name CardPageIndices, not PageIndices.
        /// </summary>
        [XmlArray("CardPageIndices", IsNullable = false)]
        [XmlArrayItem(typeof(int), ElementName = "I")]
        public List<int> PageIndices { get; set; }
        [XmlArray("PagesFocusInfos", IsNullable = false)]
        [XmlArrayItem(typeof(RowFocusState), ElementName = "FocusInfo")]
        public List<RowFocusState> PagesFocusInfos { get; set; }

        public RowFocusIndexState()
        {
            PageIndices = new List<int>();
            PagesFocusInfos = new List<RowFocusState>();
        }
    }

    public class RowFocusState
    {
        public string CardItemFieldName { get; set; }
        public string CardGroupId { get; set; }
        public ListItemIdState ListItemId { get; set; }
        /// <summary>
        /// The home indices are nullable, so null marks them as absent rather than as 0.
        /// </summary>
        public int? HomeGroupIndex { get; set; }
        public int? HomeItemIndex { get; set; }
        public SyncRowIdState SyncRowId { get; set; }
    }
    
    public class SyncRowIdState
    {
        public int Index { get; set; }
        public int ChangeLogId { get; set; }
    }
}

/*
 * Keeps focus for opened list items as a list of page indices and a list of entries. Each entry
 * identifies a list item and records whether it is visible.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using AldeLin.List;

namespace AldeLin.State
{
    public class ListItemOpenFocusState
    {
        [XmlArray("ListPageIndices", IsNullable = false)]
        [XmlArrayItem(typeof(int), ElementName = "I")]
        public List<int> ListPageIndices { get; set; }
        [XmlArray("Focuses", IsNullable = false)]
        [XmlArrayItem(typeof(OpenedListItemFocusState), ElementName = "F")]
        public List<OpenedListItemFocusState> Focuses { get; set; }

        /// <summary>
        /// Both lists start empty, so callers can add to them without null checks.
        /// </summary>
        public ListItemOpenFocusState()
        {
            this.ListPageIndices = new List<int>();
            this.Focuses = new List<OpenedListItemFocusState>();
        }
    }
}

/*
 * Holds selection data for list pages: an identifier paired with a nullable success flag, and a
 * selection state whose Clone copies the selected-entry dictionary.
 */
using System.Collections.Generic;
using AldeLin.List;


namespace AldeLin.ListAndCard.ActionProcessing
{
    public class SelectedListItemInfo
    {
        public ListItemIdentifier ListItemIdentifier { get; set; }
        public bool? IsSucceeded { get; set; }
    }

    public class ListSelectionInfo
    {
        public bool MultiSelectMode { get; set; }
        public IDictionary<int, QuickActionResult> SelectedListItemInfos { get; set; }

        /// <summary>
        /// Copies the entries one by one into a new Dictionary, whatever IDictionary type the
        /// source is, so later changes to either dictionary don't reach the other. A null
        /// dictionary stays null, and the QuickActionResult values are not cloned.
        /// </summary>
        public ListSelectionInfo Clone()
        {
            var info = new ListSelectionInfo() { MultiSelectMode = MultiSelectMode };
            if (SelectedListItemInfos != null)
            {
                info.SelectedListItemInfos = new Dictionary<int, QuickActionResult>();
                foreach (var kvp in SelectedListItemInfos)
                {
                    info.SelectedListItemInfos[kvp.Key] = kvp.Value;
                }
            }
            return info;
        }
    }
}

/*
 * Groups list items that passed a value filter, sharing which filters they met only by empty
 * fields.
 */
#region using
using System.Collections.Generic;
using AldeLin.List;
using AldeLin.Model;
#endregion using

namespace AldeLin.ListAndCard.ActionProcessing
{
    public class FoundListItems
    {
        /// <summary>
        /// Empty when every filter value matched exactly.
        /// </summary>
        public List<FilterCriteria> EmptyMatchedFilters { get; set; }

        public List<ListItem> ListItems { get; set; }
    }
}

/*
 * Holds what a list download produced: the page, its items, the filter, a related card item and
 * whether to open with scrolling.
 */
using AldeLin.List;
using AldeLin.List.Filter;
using AldeLin.Model.Configuration;
using System.Collections.Generic;

namespace AldeLin.Card
{
    public class ListDownloadResult
    {
        public Page Page { get; set; }
        public IList<ListItem> ListItems { get; set; }
        public ListFilter Filter { get; set; }
        public CardItem Item { get; set; }
        public bool OpenWithScroll { get; set; }
    }
}

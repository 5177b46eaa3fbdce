/*
 * Plain data holder with no behaviour of its own: it groups a page, a card item, list items with
 * their filter and hierarchy item, and two flags, each settable by any caller.
 */
using System.Collections.Generic;
using AldeLin.Card;
using AldeLin.List;
using AldeLin.List.Filter;
using AldeLin.Model.Configuration;

namespace AldeLin.ListAndCard.ActionProcessing
{
    public class LookupListResult
    {
        public Page Page { get; set; }
        public CardItem CardItem { get; set; }
        public IList<ListItem> ListItems { get; set; }
        public ListFilter Filter { get; set; }
        public ChangeLogHierarchyItem FilterHierarchyItem { get; set; }
        public bool OnRelatedPage { get; set; }
        public bool ForceDownload { get; set; }
    }
}

/*
 * Wraps a failed list download. It keeps the inner exception's message and adds the page, the
 * filter without defaults, the hierarchy item and the favorite id for whoever catches it. Only
 * FavoriteId can be changed after construction.
 */
using System;
using AldeLin.Favorite;
using AldeLin.List;
using AldeLin.List.Filter;
using AldeLin.Model.Configuration;

namespace AldeLin.Card
{
    public class ListDownloadException : Exception
    {
        public ListFilter FilterWithoutDefault { get; private set; }
        public Page Page { get; private set; }
        public ChangeLogHierarchyItem HierarchyItem { get; private set; }
        public FavoriteId FavoriteId { get; set; }

        public ListDownloadException(Exception ex, Page page, ListFilter filterWithoutDefault, ChangeLogHierarchyItem hierarchyItem, FavoriteId favoriteId)
            : base(ex.Message, ex)
        {
            this.Page = page;
            this.FilterWithoutDefault = filterWithoutDefault;
            this.HierarchyItem = hierarchyItem;
            this.FavoriteId = favoriteId;
        }
    }
}

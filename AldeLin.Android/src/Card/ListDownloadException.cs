/*
 * Wraps a failure from loading a list, keeping the original exception as InnerException and
 * reusing its message, together with the page, filter, hierarchy item and favorite id involved.
 */
using AldeLin.Forms;
using AldeLin.List.Filter;
using AldeLin.Model.Configuration;
using AldeLin.Favorite;

namespace AldeLin.Card
{
    public class ListDownloadException : System.Exception
    {
        public ListFilter FilterWithoutDefault { get; private set; }
        public Page Page { get; private set; }
        public ChangeLogHierarchyItem HierarchyItem { get; private set; }

        public FavoriteId FavoriteId { get; set; }

        /// <summary>
        /// ex must be non-null, since its Message is read in the base call before this body runs.
        /// </summary>
        public ListDownloadException(System.Exception ex, Page page, ListFilter filterWithoutDefault, ChangeLogHierarchyItem hierarchyItem, FavoriteId favoriteId)
            : base(ex.Message, ex)
        {
            Page = page;
            FilterWithoutDefault = filterWithoutDefault;
            HierarchyItem = hierarchyItem;
            FavoriteId = favoriteId;
        }
    }
}

/*
 * Identifies a toolbar image either by app image type, by page, or by page and field. Each
 * constructor sets only its own arguments and leaves the other properties null.
 */
using AldeLin.Model.Configuration;

namespace AldeLin.Card
{
    public class ToolbarImageInfo
    {
        public AppImageType? AppImageType { get; private set; }
        public Page Page { get; private set; }
        public Model.Configuration.Field Field { get; private set; }
        public ToolbarImageInfo(AppImageType? appImageType)
        {
            AppImageType = appImageType;
        }
        public ToolbarImageInfo(Page page)
        {
            Page = page;
        }
        public ToolbarImageInfo(Page page, Model.Configuration.Field field)
        {
            Page = page;
            Field = field;
        }
    }
}

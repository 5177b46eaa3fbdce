/*
 * Holds integer icon sizes for several interface areas, plus per-LogoSize sizes kept in a
 * dictionary.
 */
using System.Collections.Generic;

namespace AldeLin.Utils.UI
{
    public class IconSizes
    {
        public int HomeIconSize { get; set; }
        public int HomeCategoryIconSize { get; set; }
        public int ToolbarIconSize { get; set; }
        public int PageTitleBarIconSize { get; set; }
        public int TitleBarIconSize { get; set; }
        public int CardExtraActionIconSize { get; set; }
        public int ContentIconSize { get; set; }
        /// <summary>
        /// Stays null until assigned, so it must be set before any lookup.
        /// </summary>
        public Dictionary<LogoSize, int> LogoIconSizes { get; set; }
    }
}

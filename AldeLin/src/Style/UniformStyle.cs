/*
 * Shared style building blocks. They include a base page style with group separator, cell style
 * and icon sizes, a synchronization page style that adds two line fonts, and a color and size for
 * extra action icons. They also include global paddings and separator widths for list, card and
 * home pages.
 */
using AldeLin.ViewModelController;

namespace AldeLin.Style
{
    public class ExtraActionIconDescriptor
    {
        public MNColor Color { get; set; }
        public FontSize IconSize { get; set; }
    }

    public class PageStyle
    {
        public int GroupSeparator { get; set; }
        public CellStyle CellStyle { get; set; }
        public int IconSize { get; set; }
        public int GroupIconSize { get; set; }
    }

    public class SynchPageStyle : PageStyle
    {
        public FontStyle FirstLineStyle { get; set; }
        public FontStyle SecondLineStyle { get; set; }
    }

    public class CellStyle
    {
        public int Separator { get; set; }
        public int Padding { get; set; }
    }

    /// <summary>
    /// MNStyleXml references this class, so its values are read and written with the style
    /// document.
    /// </summary>
    public class PaddingsAndSeparators
    {
        public int ListPadding { get; set; }
        public int ListSeparatorWidth { get; set; }
        public int CardPadding { get; set; }
        public int CardItemSeparatorWidth { get; set; }
        public int CardGroupSeparatorWidth { get; set; }
        public int HomePadding { get; set; }
        public int HomeItemSeparatorWidth { get; set; }
        public int HomeGroupSeparatorWidth { get; set; }
    }
}

/*
 * Adds fonts for field names, values and groups to the shared page style of card pages.
 */
namespace AldeLin.Style
{
    public class CardPageStyle : PageStyle
    {
        public FontStyle NameFontStyle { get; set; }
        public FontStyle ValueFontStyle { get; set; }
        public FontStyle GroupFontStyle { get; set; }
    }
}

/*
 * Adds group header and item fonts to the shared page style for the home page.
 */
namespace AldeLin.Style
{
    public class HomePageStyle : PageStyle
    {
        public FontStyle GroupHeaderFontStyle { get; set; }
        public FontStyle ItemFontStyle { get; set; }
    }
}

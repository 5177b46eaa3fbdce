/*
 * Colour set read by CardItemGroupRow. While a group is focused, FocusedTitleColor colours its
 * value instead of ValueColor.
 */
using AldeLin.ViewModelController;

namespace AldeLin.Card
{
    public class CardItemGroupRowStyle
    {
        public MNColor TitleColor { get; set; }
        public MNColor FocusedTitleColor { get; set; }
        public MNColor BackgroundColor { get; set; }
        public MNColor FocusedBackgroundColor { get; set; }
        public MNColor ValueColor { get; set; }
    }
}

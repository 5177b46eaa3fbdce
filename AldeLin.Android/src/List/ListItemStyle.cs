/*
 * Holds the colors and the icon name used to draw one list row.
 */
using AldeLin.ViewModelController;

namespace AldeLin.List
{
    public class ListItemStyle
    {
        public MNColor BackgroundColor { get; set; }
        public MNColor FirstLineColor { get; set; }
        public MNColor SecondLineColor { get; set; }
        public string Icon { get; set; }
    }
}

using AldeLin.ViewModelController;

namespace AldeLin.List
{
    /// <summary>
    /// Optional per-row overrides; each null member falls back to the row and grid defaults.
    /// </summary>
    public class ListItemStyle
    {
        /// <summary>
        /// The value of the item's BackgroundColor, or null if not available.
        /// </summary>
        public MNColor BackgroundColor { get; set; }

        /// <summary>
        /// The value of the item's FirstLineColor, or null if not available.
        /// </summary>
        public MNColor FirstLineColor { get; set; }

        /// <summary>
        /// The value of the item's SecondLineColor, or null if not available.
        /// </summary>
        public MNColor SecondLineColor { get; set; }

        /// <summary>
        /// The value of the item's GridTextColor, or null if not available.
        /// </summary>
        public MNColor[,] GridTextColors { get; set; }

        /// <summary>
        /// The value of the icon associated with the item's style, or null if not available.
        /// </summary>
        public string Icon { get; set; }

        /// <summary>
        /// The value of the icon path associated with the item's style, or null if not available.
        /// </summary>
        public string IconPath { get; set; }
    }
}

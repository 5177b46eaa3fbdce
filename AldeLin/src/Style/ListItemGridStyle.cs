/*
 * Styles the grid of a list item with a first column share, a multi-line flag, an alternating
 * color, and a two-dimensional font array indexed by row, then column.
 */
using AldeLin.ViewModelController;

namespace AldeLin.Style
{
    public class ListItemGridStyle
    {
        public int FirstColumnPercentage { get; set; }
        public bool IsAllowMultiLine { get; set; }
        public MNColor AlternatingColor { get; set; }
        public FontStyle[,] FontStyles { get; set; }

        /// <summary>
        /// Rows 0 to 2 map to top, middle and bottom, and columns 0 to 1 map to left and right. An
        /// accessor returns null when the array is null or too small. For a 2 by 1 array,
        /// MiddleLeft returns [1,0], while BottomLeft and all right-hand accessors return null.
        /// </summary>
        public FontStyle TopLeftFontStyle
        {
            // This accessor checks only for null, so a non-null array must have at least one row
            // and one column.
            get { return FontStyles == null ? null : FontStyles[0, 0]; }
        }
        public FontStyle MiddleLeftFontStyle
        {
            get { return FontStyles == null ? null : FontStyles.GetLength(0) > 1 ? FontStyles[1, 0] : null; }
        }
        public FontStyle BottomLeftFontStyle
        {
            get { return FontStyles == null ? null : FontStyles.GetLength(0) > 2 ? FontStyles[2, 0] : null; }
        }

        public FontStyle TopRightFontStyle
        {
            get { return FontStyles == null ? null : FontStyles.GetLength(1) > 1 ? FontStyles[0, 1] : null; }
        }
        public FontStyle MiddleRightFontStyle
        {
            get
            {
                return FontStyles == null ? null : FontStyles.GetLength(0) > 1 && FontStyles.GetLength(1) > 1 ? 
                    FontStyles[1, 1] : null;
            }
        }
        public FontStyle BottomRightFontStyle
        {
            get
            {
                return FontStyles == null ? null : FontStyles.GetLength(0) > 2 && FontStyles.GetLength(1) > 1 ?
                    FontStyles[2, 1] : null;
            }
        }
    }
}

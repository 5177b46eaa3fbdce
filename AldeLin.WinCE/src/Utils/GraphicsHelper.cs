/*
 * Drawing helpers that measure text with the Graphics of a throwaway 1x1 bitmap and turn theme
 * colours into System.Drawing colours.
 */
using System.Drawing;

namespace AldeLin.Utils
{
    public static class GraphicsHelper
    {
        /// <summary>
        /// Measures the {text} with the {font} without creating an unnecessary image in memory
        /// </summary>
        public static SizeF MeasureString(string s, Font font)
        {
            SizeF result;
            using (var bitmap = new Bitmap(1, 1))
            {
                using (var graphics = Graphics.FromImage(bitmap))
                {
                    result = graphics.MeasureString(s, font);
                }
            }
            return result;
        }

        public static Color GetColor(AldeLin.ViewModelController.MNColorType colorType)
        {
            var color = ThemeManager.Instance.GetColorWithValues(colorType);
            // The colour is rebuilt from R, G and B only, so the result always has alpha 255.
            return Color.FromArgb(color.R, color.G, color.B);
        }
    }
}

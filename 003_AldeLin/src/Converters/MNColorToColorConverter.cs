using System.Drawing;
using AldeLin.Utils;
using AldeLin.ViewModelController;

namespace AldeLin.Converters
{
    public static class MNColorToColorConverter
    {
        /// <summary>
        /// Maps a model colour to a drawing colour. Types not listed here come out black.
        /// </summary>
        public static Color Convert(MNColor color) 
        {
            switch (color.Type)
            {
                case MNColorType.DarkMode_ControlBackground:
                    // Dark-mode types are read from GraphicsHelper, so they follow its current
                    // setting rather than a fixed value.
                    return AldeLin.Utils.GraphicsHelper.GetColor(ColorArea.ControlBackgroundColor);
                case MNColorType.Negative:
                case MNColorType.MAEColor: 
                    return Color.FromArgb(166, 13, 20);
                case MNColorType.WhiteSmoke:
                    return Color.FromArgb(170, 170, 170);
                case MNColorType.Green:
                    return Color.FromArgb(0, 255, 0); 
                case MNColorType.DarkMode_HighlightedForegroundColor:
                    return GraphicsHelper.GetColor(ColorArea.HighlightedForegroundColor);
                case MNColorType.FromArgb:
                    // Only R, G and B are used, so the result is always fully opaque.
                    return Color.FromArgb(color.R, color.G, color.B); 
                default: return Color.Black;
            }
        }
    }
}

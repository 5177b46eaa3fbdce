using System.Drawing;
using AldeLin.Utils;
using AldeLin.ViewModelController;

namespace AldeLin.Converters
{
    public static class MNColorToColorConverter
    {
        /// <summary>
        /// Maps a model colour to a drawing colour; theme types take the current theme colour.
        /// </summary>
        public static Color Convert(MNColor color) 
        {
            switch (color.Type)
            {
                case MNColorType.Black:
                    return Color.Black;
                case MNColorType.White:
                    return Color.White;
                case MNColorType.Custom:
                    // Only R, G and B are used, so the result is always fully opaque.
                    return Color.FromArgb(color.R, color.G, color.B); 
                default:
                    // The other types are areas of the theme, read from GraphicsHelper, so they
                    // follow its current setting rather than a fixed value.
                    return GraphicsHelper.GetColor(color.Type);
            }
        }
    }
}

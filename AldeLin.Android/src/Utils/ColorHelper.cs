/*
 * Exposes theme colors as Android colors: three fixed theme areas come from ThemeManager, and
 * MNColor values go through MNColorToColorConverter and then ToAndroid.
 */
using Android.Graphics;
using AldeLin.Converter;
using AldeLin.ViewModelController;
using Xamarin.Forms.Platform.Android;

namespace AldeLin.Utils
{
    public static class ColorHelper
    {
        public static Color DarkColor => GetColor(ColorArea.Unspecified3);
        public static Color NormalColor => GetColor(ColorArea.Unspecified0);
        public static Color TitleColor => GetColor(ColorArea.Unspecified5);

        private static Color GetColor(ColorArea colorArea)
        {
            var themeColor = ThemeManager.Instance.GetColor(colorArea);
            // The theme's alpha is discarded, so these theme colors are always fully opaque.
            return Color.Argb(255, themeColor.R, themeColor.G, themeColor.B);
        }

        public static Color GetColor(MNColor mnColor)
        {
            return MNColorToColorConverter.GetColorFromMNColor(mnColor).ToAndroid();
        }
    }
}

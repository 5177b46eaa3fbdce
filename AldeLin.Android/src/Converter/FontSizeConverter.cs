/*
 * Translates a FontSize level into a numeric text size, rising from 10 for ExtraSmall to 22 for
 * ExtraLarge.
 */
using Android.Graphics.Drawables;
using AldeLin.Utils;
using AldeLin.Style;

namespace AldeLin.Converter
{
    public class FontSizeConverter
    {
        public static float Convert(FontSize size)
        {
            switch(size)
            {
                case FontSize.ExtraSmall:
                    return 10;
                case FontSize.VerySmall:
                    return 12;
                case FontSize.Small:
                    return 13;
                case FontSize.Normal:
                    return 15;
                case FontSize.Large:
                    return 17;
                case FontSize.VeryLarge:
                    return 19;
                case FontSize.ExtraLarge:
                    return 22;
                // Any value without its own case gets 14, which lies between Small (13) and Normal
                // (15) rather than matching Normal.
                default:
                    return 14;
            }
        }
    }
}

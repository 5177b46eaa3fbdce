/*
 * Maps the app's FontFormat values to Android TypefaceStyle for text styling; BoldItalic is
 * checked first, and any format not matched below falls back to Normal.
 */
using System;
using Android.Graphics;
using AldeLin.Style;

namespace AldeLin.Converter
{
    public class FontFormatConverter
    {
        public static TypefaceStyle Convert(FontFormat fontFormat)
        {
            if (fontFormat == FontFormat.BoldItalic) return TypefaceStyle.BoldItalic;
            if (fontFormat == FontFormat.Bold) return TypefaceStyle.Bold;
            if (fontFormat == FontFormat.Italic) return TypefaceStyle.Italic;

            return TypefaceStyle.Normal;
        }
    }
}

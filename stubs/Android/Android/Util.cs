// Stand-in for Android.Util (part of Mono.Android): display metrics (from the host's screen settings), TypedValue, Log.
using System;
using Android.Runtime;

namespace Android.Util
{
    public interface IAttributeSet : IJavaObject
    {
    }

    public enum ComplexUnitType { Px = 0, Dip = 1, Sp = 2, Pt = 3, In = 4, Mm = 5 }

    public class DisplayMetrics : Java.Lang.Object
    {
        public const int DensityDefault = 160;

        public int WidthPixels { get; set; }
        public int HeightPixels { get; set; }
        public float Density { get; set; }
        public float ScaledDensity { get; set; }
        public int DensityDpi { get; set; }
        public float Xdpi { get; set; }
        public float Ydpi { get; set; }

        internal void CopyFrom(DisplayMetrics m)
        {
            WidthPixels = m.WidthPixels; HeightPixels = m.HeightPixels; Density = m.Density; ScaledDensity = m.ScaledDensity;
            DensityDpi = m.DensityDpi; Xdpi = m.Xdpi; Ydpi = m.Ydpi;
        }

        /// <summary>ALDELIN_SCREEN "widthxheight" (pixels, default 1080x1920), ALDELIN_DENSITY (default 2.625).</summary>
        internal static DisplayMetrics FromSettings()
        {
            string[] screen = (System.Environment.GetEnvironmentVariable("ALDELIN_SCREEN") ?? "1080x1920").Split('x');
            float density = float.TryParse(System.Environment.GetEnvironmentVariable("ALDELIN_DENSITY"), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out float d) ? d : 2.625f;
            // ScaledDensity is set to the density itself, whereas Android multiplies it by the
            // user's font scale.
            return new DisplayMetrics
            {
                WidthPixels = int.Parse(screen[0]), HeightPixels = int.Parse(screen[1]), Density = density, ScaledDensity = density,
                DensityDpi = (int)(density * DensityDefault), Xdpi = density * DensityDefault, Ydpi = density * DensityDefault,
            };
        }
    }

    public static class TypedValue
    {
        public static float ApplyDimension(ComplexUnitType unit, float value, DisplayMetrics metrics)
        {
            switch (unit)
            {
                case ComplexUnitType.Dip: return value * metrics.Density;
                case ComplexUnitType.Sp: return value * metrics.ScaledDensity;
                case ComplexUnitType.Pt: return value * metrics.Xdpi / 72f;
                case ComplexUnitType.In: return value * metrics.Xdpi;
                case ComplexUnitType.Mm: return value * metrics.Xdpi / 25.4f;
                default: return value;
            }
        }
    }

    public static class Log
    {
        /// <summary>
        /// Each level writes its letter, tag and message to standard error and returns 0, where
        /// Android returns the number of bytes written.
        /// </summary>
        public static int Debug(string tag, string msg) { Console.Error.WriteLine("D/" + tag + ": " + msg); return 0; }
        public static int Info(string tag, string msg) { Console.Error.WriteLine("I/" + tag + ": " + msg); return 0; }
        public static int Warn(string tag, string msg) { Console.Error.WriteLine("W/" + tag + ": " + msg); return 0; }
        public static int Error(string tag, string msg) { Console.Error.WriteLine("E/" + tag + ": " + msg); return 0; }
    }
}

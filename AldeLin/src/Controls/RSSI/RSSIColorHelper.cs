/*
 * Maps a signal-strength scale to colours. Twelve fixed hex colours are chosen by bands of the
 * value, and two methods convert between an RSSI reading and a compact colour index. A 100-entry
 * gradient is built by linear interpolation between four pairs of the fixed colours.
 */
using System.Collections.Generic;
using AldeLin.ViewModelController;

namespace AldeLin.Controls.RSSI
{
    public class RSSIColorHelper
    {
        /// <summary>
        /// Ordered from the lowest band (_Color1) to the highest (_Color12); the same strings feed
        /// both the band lookup and the gradient stops.
        /// </summary>
        private static string _Color1 = "0476FC";
        private static string _Color2 = "03A2FE";
        private static string _Color3 = "00D5FF";
        private static string _Color4 = "00FFE9";
        private static string _Color5 = "02FC8E";
        private static string _Color6 = "04FC37";
        private static string _Color7 = "31FB0A";
        private static string _Color8 = "90FD12";
        private static string _Color9 = "EAFE1A";
        private static string _Color10 = "FEBD12";
        private static string _Color11 = "FE6306";
        private static string _Color12 = "FA0300";

        /// <summary>
        /// Bands are 8 wide and start at 12: below 12 gives _Color1, 12 to 19 gives _Color2, and so
        /// on up to 92 and above, which gives _Color12. For value 50 the first true test is 50
        /// &gt;= 44, so _Color6 is returned. Negative values fall to _Color1.
        /// </summary>
        public static MNColor GetRSSIColor(int value)
        {
            string colorValue;
            if (value >= 92)
            {
                colorValue = _Color12;
            }
            else if (value >= 84)
            {
                colorValue = _Color11;
            }
            else if (value >= 76)
            {
                colorValue = _Color10;
            }
            else if (value >= 68)
            {
                colorValue = _Color9;
            }
            else if (value >= 60)
            {
                colorValue = _Color8;
            }
            else if (value >= 52)
            {
                colorValue = _Color7;
            }
            else if (value >= 44)
            {
                colorValue = _Color6;
            }
            else if (value >= 36)
            {
                colorValue = _Color5;
            }
            else if (value >= 28)
            {
                colorValue = _Color4;
            }
            else if (value >= 20)
            {
                colorValue = _Color3;
            }
            else if (value >= 12)
            {
                colorValue = _Color2;
            }
            else
            {
                colorValue = _Color1;
            }
            return MNColor.Parse(colorValue);
        }

        /// <summary>
        /// Index 0 maps to -100, and any other index n maps to 8n - 96, so index 3 gives -72.
        /// </summary>
        public static int ConvertColorValueToRSSIValue(int colorValue)
        {
            return colorValue == 0 ? -100 : 4 + colorValue * 8 - 100;
        }

        /// <summary>
        /// Inverse of ConvertColorValueToRSSIValue: -72 gives (-72 + 96) / 8 = 3. Integer division
        /// truncates, so -70 also gives 3.
        /// </summary>
        public static int ConvertRSSIValueToColorValue(int rssiValue)
        {
            return rssiValue == -100 ? 0 : (rssiValue + 100 - 4) / 8;
        }

        /// <summary>
        /// Steps i from 0 to size - 1, adding (to - from) * i / size, truncated to an integer, to
        /// each channel. The last step stays short of colorTo unless the two colours are equal.
        /// From R 0 to R 100 with size 25, step 1 gives R 4. Alpha is always fully opaque, and size
        /// 0 gives an empty list.
        /// </summary>
        private static List<MNColor> GenerateColors(MNColor colorFrom, MNColor colorTo, int size)
        {
            List<MNColor> colorList = new List<MNColor>();
            double ctR = colorTo.R;
            double cfR = colorFrom.R;
            double ctG = colorTo.G;
            double cfG = colorFrom.G;
            double ctB = colorTo.B;
            double cfB = colorFrom.B;
            for (int i = 0; i < size; i++)
            {
                double colorR = cfR + (int)((ctR - cfR) * i / size);
                double colorG = cfG + (int)((ctG - cfG) * i / size);
                double colorB = cfB + (int)((ctB - cfB) * i / size);

                colorList.Add(new MNColor((byte) colorR, (byte) colorG, (byte) colorB, (byte) 0xFF));
            }

            return colorList;
        }

        /// <summary>
        /// Four segments of 25 give 100 colours. Each segment stops short of the colour that starts
        /// the next, so no stop is repeated, and the last segment likewise ends before _Color12.
        /// </summary>
        public static List<MNColor> GenerateGradientColors()
        {
            int gradientSteps = 25;
            List<MNColor> colorList = new List<MNColor>();
            colorList.AddRange(GenerateColors(MNColor.Parse(_Color1), MNColor.Parse(_Color4), gradientSteps));
            colorList.AddRange(GenerateColors(MNColor.Parse(_Color4), MNColor.Parse(_Color7), gradientSteps));
            colorList.AddRange(GenerateColors(MNColor.Parse(_Color7), MNColor.Parse(_Color10), gradientSteps));
            colorList.AddRange(GenerateColors(MNColor.Parse(_Color10), MNColor.Parse(_Color12), gradientSteps));
            return colorList;
        }
    }
}

/*
 * Represents a color either as explicit RGBA bytes or as a named theme slot given by MNColorType,
 * and offers hex parsing, value equality and lightening through an HSL round trip. The predefined
 * static instances carry only a type, with R, G and B left at zero and A at 255. Every constructor
 * that takes channel bytes without a type marks the color Custom. GetLighter and GetLighter2
 * convert to HSL with ConvertRGBToHSL, change the lightness, and rebuild RGB with ConvertToRGB and
 * ColorCalc, so their results are always Custom and opaque.
 */
using System;
using System.Linq;
using System.Xml.Serialization;

namespace AldeLin.ViewModelController
{
    public class MNColor
    {
        /// <summary>
        /// Named instances equal another color only when its type and all four channel values
        /// match, because operator == checks Type first.
        /// </summary>
        public static readonly MNColor BLACK = new MNColor(MNColorType.Black);
        public static readonly MNColor WHITE = new MNColor(MNColorType.White);

        public static readonly MNColor BUTTON_TITLE_FOREGROUND = new MNColor(MNColorType.ButtonTitleForeground);
        public static readonly MNColor BUTTON_TITLE_BACKGROUND = new MNColor(MNColorType.ButtonTitleBackground);
        public static readonly MNColor PAGE_FOREGROUND = new MNColor(MNColorType.PageForeground);
        public static readonly MNColor PAGE_BACKGROUND = new MNColor(MNColorType.PageBackground);
        public static readonly MNColor HIGHLIGHT_BACKGROUND = new MNColor(MNColorType.HighlightBackground);
        public static readonly MNColor HIGHLIGHT_FOREGROUND = new MNColor(MNColorType.HighlightForeground);
        public static readonly MNColor TITLE_TOOLBAR_BACKGROUND = new MNColor(MNColorType.TitleToolbarBackground);
        public static readonly MNColor TITLE_TOOLBAR_FOREGROUND = new MNColor(MNColorType.TitleToolbarForeground);
        public static readonly MNColor TRANSPARENT = new MNColor(MNColorType.Transparent);
        public static readonly MNColor SEPARATOR = new MNColor(MNColorType.Separator);
        public static readonly MNColor WINDOW_BACKGROUND = new MNColor(MNColorType.WindowBackground);
        public static readonly MNColor WINDOW_FOREGROUND = new MNColor(MNColorType.WindowForeground);
        public static readonly MNColor GROUP_SEPARATOR = new MNColor(MNColorType.GroupSeparator);
        public static readonly MNColor FIRST_LINE = new MNColor(MNColorType.FirstLine);

        public static readonly MNColor CARD_MANDATORY_CAPTION_LIGHT = new MNColor(MNColorType.CardMandatoryCaptionLight);
        public static readonly MNColor CARD_VALIDATED_CAPTION_LIGHT = new MNColor(MNColorType.CardValidatedCaptionLight);

        public static readonly MNColor CARD_DISABLED_CAPTION = new MNColor(MNColorType.CardDisabledCaption);
        public static readonly MNColor CARD_MANDATORY_CAPTION = new MNColor(MNColorType.CardMandatoryCaption);
        public static readonly MNColor CARD_VALIDATED_CAPTION = new MNColor(MNColorType.CardValidatedCaption);

        public static readonly MNColor DIALOG_BORDER = new MNColor(MNColorType.DialogBorder);

        public static readonly MNColor DISABLED_BUTTON_BACKGROUND = new MNColor(MNColorType.DisabledButtonBackground);
        public static readonly MNColor DISABLED_BUTTON_FOREGROUND = new MNColor(MNColorType.DisabledButtonForeground);

        public static readonly MNColor EXTRA_ACTION_COLOR = new MNColor(MNColorType.ExtraActionColor);

        public byte R { get; private set; }
        public byte G { get; private set; }
        public byte B { get; private set; }
        public byte A { get; private set; }

        [XmlIgnore]
        public MNColorType Type { get; private set; }

		/// <summary>
		/// Starts fully opaque; R, G and B stay zero and Type keeps its enum default until another
		/// constructor sets it.
		/// </summary>
		public MNColor()
		{
			this.A = 255;
		}

        public MNColor(MNColorType type)
            :this()
        {
            Type = type;
        }

        /// <summary>
        /// Gives an opaque Custom color; e.g. (255, 128, 0) gets A = 255.
        /// </summary>
        public MNColor(byte r, byte g, byte b)
            : this(r, g, b, 255)
        {
        }

        public MNColor(byte r, byte g, byte b, byte a)
            : this(MNColorType.Custom, r, g, b, a)
        {
        }

        public MNColor(MNColorType type, byte r, byte g, byte b, byte a)
        {
            Type = type;
            R = r;
            G = g;
            B = b;
            A = a;
        }

        /// <summary>
        /// Copies the four channels of the XML form; the type becomes Custom whatever the source.
        /// </summary>
        public MNColor(MNColorXml alternatingColor) :
            this(alternatingColor.R, alternatingColor.G, alternatingColor.B, alternatingColor.A)
        {
        }

        /// <summary>
        /// Expects exactly six hex digits in RRGGBB order with no prefix; e.g. "FF8000" gives R
        /// 255, G 128, B 0, opaque and Custom. Anything Check rejects, such as "#FF8000" or a
        /// three-digit form, throws.
        /// </summary>
        public static MNColor Parse(string color)
        {
            if (!Check(color))
            {
                throw new Exception("Invalid color: " + color);
            }

            byte r;
            byte g;
            byte b;

            r = Convert.ToByte(color.Substring(0, 2), 16);
            g = Convert.ToByte(color.Substring(2, 2), 16);
            b = Convert.ToByte(color.Substring(4, 2), 16);

            return new MNColor(r, g, b);
        }

        /// <summary>
        /// The reference test here compares as object, so the overloaded operator is not used; the
        /// final line casts to reach operator ==, which compares type and all four channels.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            if (this == obj)
            {
                return true;
            }

            if (!(obj is MNColor))
            {
                return false;
            }

            return this == ((MNColor)obj);
        }

        /// <summary>
        /// Two nulls are equal, and one null is unequal to anything. Otherwise the type must match
        /// before channels are compared, so BLACK and new MNColor(0, 0, 0) differ: one is Black,
        /// the other Custom.
        /// </summary>
        public static bool operator ==(MNColor x, MNColor y)
        {
            if ((ReferenceEquals(x, null)) || (ReferenceEquals(y, null)))
            {
                return (ReferenceEquals(x, null)) && (ReferenceEquals(y, null));
            }

            if (ReferenceEquals(x, y))
            {
                return true;
            }

            if (x.Type != y.Type)
            {
                return false;
            }

            if (x.A == y.A &&
                x.R == y.R &&
                x.G == y.G &&
                x.B == y.B)
            {
                return true;
            }

            return false;
        }

        public static bool operator !=(MNColor x, MNColor y)
        {
            return !(x == y);
        }

        /// <summary>
        /// Sums the component hashes, which agrees with operator == because equal colors have equal
        /// type and channels; distinct colors can share a hash, e.g. channels (1, 0, 0) and (0, 1,
        /// 0) with the same type.
        /// </summary>
        public override int GetHashCode()
        {
            return Type.GetHashCode() + R.GetHashCode() + G.GetHashCode() + B.GetHashCode() + A.GetHashCode();
        }

        /// <summary>
        /// Lists R, G, B and the type name separated by commas; alpha is not included.
        /// </summary>
        public override string ToString()
        {
            return String.Format("{0},{1},{2},{3}", R.ToString(), G.ToString(), B.ToString(), Type.ToString());
        }

        /// <summary>
        /// Length is checked first, so the hex test only ever sees six characters.
        /// </summary>
        private static bool Check(string color)
        {
            if (color.Length != 6)
            {
                return false;
            }

            return AldeLin.Utils.StringHelper.IsHex(color.ToCharArray());
        }

        /// <summary>
        /// Scales lightness by percent and caps it at 1, so values above 1 brighten and values
        /// below 1 darken; e.g. L 0.4 with 1.5 becomes 0.6, and L 0.8 with 1.5 becomes 1, which is
        /// white. Hue and saturation are kept, alpha and type are not.
        /// </summary>
        public MNColor GetLighter(float percent)
        {
            MNColor.HSLColor hslColor = ConvertRGBToHSL(this);
            hslColor.L *= percent;

            hslColor.L = Math.Min(hslColor.L, 1.0f);

            return ConvertToRGB(hslColor);
        }

        /// <summary>
        /// Moves lightness toward 1 by the given fraction of the remaining gap, L' = L + (1 - L) *
        /// percent. Red (255, 0, 0) has L 0.5, so 0.5 gives L 0.75 and ConvertToRGB returns (255,
        /// 128, 128); 0 keeps the color and 1 gives white.
        /// </summary>
        public MNColor GetLighter2(float percent)
        {
            MNColor.HSLColor hslColor = ConvertRGBToHSL(this);
            hslColor.L = hslColor.L + ((1 - hslColor.L) * percent);

            hslColor.L = Math.Min(hslColor.L, 1.0f);

            return ConvertToRGB(hslColor);
        }

        /// <summary>
        /// Hue comes out in sixths of the circle, in the range -1 to 5: red largest gives -1 to 1,
        /// green 1 to 3, blue 3 to 5. Saturation and lightness are 0 to 1, and alpha and Type are
        /// ignored.
        /// </summary>
        public static MNColor.HSLColor ConvertRGBToHSL(MNColor rgbColor)
        {
            float h = 0;
            float s = 0;
            float l = 0;

            float red = (rgbColor.R / 255.0f);
            float green = (rgbColor.G / 255.0f);
            float blue = (rgbColor.B / 255.0f);

            float min = Math.Min(Math.Min(red, green), blue);
            float max = Math.Max(Math.Max(red, green), blue);

            float delta = max - min;

            h = 0;
            s = 0;
            l = (float)((max + min) / 2.0f);

            // Grays have delta 0 and keep hue and saturation at 0, which ConvertToRGB handles as
            // its zero-saturation case.
            if (delta != 0)
            {
                // Saturation divides by the distance to the nearer end of the lightness range,
                // which keeps it within 0 to 1.
                if (l < 0.5)
                {
                    s = (float)(delta / (max + min));
                }
                else
                {
                    s = (float)(delta / (2 - max - min));
                }

                // Ties go to the first matching channel in red, green, blue order.
                if (red == max)
                {
                    h = (green - blue) / delta;
                }
                else if (green == max)
                {
                    h = 2 + (blue - red) / delta;
                }
                else if (blue == max)
                {
                    h = 4 + (red - green) / delta;
                }
            }

            return new MNColor.HSLColor(h, s, l);
        }

        /// <summary>
        /// Inverse of ConvertRGBToHSL: hue is scaled from sixths back to a fraction of the circle,
        /// and each channel samples ColorCalc at that hue offset by +1/3, 0 and -1/3. Math.Round
        /// rounds halves to even, so 127.5 becomes 128.
        /// </summary>
        private static MNColor ConvertToRGB(MNColor.HSLColor hslColor)
        {
            byte r;
            byte g;
            byte b;

            // Zero saturation means gray, so all three channels equal L scaled to 0..255.
            if (hslColor.S == 0)
            {
                r = (byte)Math.Round(hslColor.L * 255.0);
                g = (byte)Math.Round(hslColor.L * 255.0);
                b = (byte)Math.Round(hslColor.L * 255.0);
            }
            else
            {
                double h = hslColor.H / 6.0;

                double t1, t2;

                // t2 is the largest channel value and t1 the smallest for this lightness and
                // saturation; e.g. L 0.75 with S 1 gives t2 1 and t1 0.5.
                if (hslColor.L < 0.5)
                {
                    t2 = hslColor.L * (1.0 + hslColor.S);
                }
                else
                {
                    t2 = (hslColor.L + hslColor.S) - (hslColor.L * hslColor.S);
                }

                t1 = 2.0 * hslColor.L - t2;

                double tr = h + 1.0 / 3.0;
                double tg = h;
                double tb = h - 1.0 / 3.0;

                tr = ColorCalc(tr, t1, t2);
                tg = ColorCalc(tg, t1, t2);
                double tb2 = ColorCalc(tb, t1, t2);

                r = (byte)Math.Round(tr * 255);
                g = (byte)Math.Round(tg * 255);
                b = (byte)Math.Round(tb2 * 255);
            }

            return new MNColor(r, g, b);
        }

        /// <summary>
        /// Wraps c into 0..1 once, which is enough because hue plus offset stays between -0.5 and
        /// 7/6, then reads a trapezoid: rising from t1 to t2 over the first sixth, flat at t2 up to
        /// one half, falling back to t1 by two thirds, and t1 after that.
        /// </summary>
        private static double ColorCalc(double c, double t1, double t2)
        {
            if (c < 0)
            {
                c = c + 1.0;
            }

            if (c > 1)
            {
                c = c - 1.0;
            }

            if (6.0 * c < 1.0)
            {
                return t1 + (t2 - t1) * 6.0 * c;
            }

            if (2.0 * c < 1.0)
            {
                return t2;
            }

            if (3.0 * c < 2.0)
            {
                return t1 + (t2 - t1) * ((2.0 / 3.0) - c) * 6.0;
            }

            return t1;
        }

        /// <summary>
        /// Mutable HSL triple passed between the two conversions; H is in sixths of the circle, S
        /// and L in 0..1.
        /// </summary>
        public class HSLColor
        {
            public float H { get; set; }
            public float S { get; set; }
            public float L { get; set; }

            public HSLColor(float h, float s, float l)
            {
                H = h;
                S = s;
                L = l;
            }
        }
    }
}

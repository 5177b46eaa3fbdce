/*
 * Keeps one RGB colour per screen area in a lock-guarded dictionary. The dictionary starts with
 * built-in defaults and is refilled from stored login settings by Initialize. Each setting is an
 * integer keyed by the prefix plus the area name, with red in the low byte. GetColorvalue performs
 * the reverse packing. GetColor reads single entries, and ApplyColors hands the whole map to the
 * platform, so saved colours appear only if Initialize runs before ApplyColors.
 */
using System.Collections.Generic;

using AldeLin.Database;

namespace AldeLin.Utils
{
    public class ThemeManager
    {
        private static ThemeManager __Instance;

        /// <summary>
        /// Holds exactly six areas after the constructor or Initialize. No other key is ever added.
        /// </summary>
        private Dictionary<ColorArea, MNThemeColor> _Colors = new Dictionary<ColorArea, MNThemeColor>();
        /// <summary>
        /// Serialises Initialize, GetColor and ApplyColors so that readers see either the old or
        /// the new full set of colours.
        /// </summary>
        private object _Lock = new object();

        /// <summary>
        /// Prepended to the area name to form the setting key, for example "ThemeColor_Normal".
        /// </summary>
        public static string SETTING_PREFIX = "ThemeColor_";

        public static ThemeManager Instance
        {
            get
            {
                if (__Instance == null)
                {
                    __Instance = new ThemeManager();
                }

                return __Instance;
            }
        }

        /// <summary>
        /// Seeds the defaults so GetColor works even if Initialize is never called.
        /// </summary>
        public ThemeManager()
        {
            _Colors[ColorArea.Background] = GetDefaultColorValue(ColorArea.Background);
            _Colors[ColorArea.Normal] = GetDefaultColorValue(ColorArea.Normal);
            _Colors[ColorArea.Dark] = GetDefaultColorValue(ColorArea.Dark);
            _Colors[ColorArea.Border] = GetDefaultColorValue(ColorArea.Border);
            _Colors[ColorArea.FirstLine] = GetDefaultColorValue(ColorArea.FirstLine);
            _Colors[ColorArea.Title] = GetDefaultColorValue(ColorArea.Title);
        }

        public void Initialize(ILoginSettingDatabaseManager db)
        {
            lock (_Lock)
            {
                // The clear and the refill happen inside one lock, so no reader observes the
                // emptied dictionary.
                _Colors.Clear();
                _Colors[ColorArea.Background] = GetThemeColor(db, ColorArea.Background);
                _Colors[ColorArea.Normal] = GetThemeColor(db, ColorArea.Normal);
                _Colors[ColorArea.Dark] = GetThemeColor(db, ColorArea.Dark);
                _Colors[ColorArea.Border] = GetThemeColor(db, ColorArea.Border);
                _Colors[ColorArea.FirstLine] = GetThemeColor(db, ColorArea.FirstLine);
                _Colors[ColorArea.Title] = GetThemeColor(db, ColorArea.Title);
            }
        }

        public MNThemeColor GetColor(ColorArea area)
        {
            MNThemeColor ret;
            lock (_Lock)
            {
                // The dictionary indexer throws KeyNotFoundException for any area other than the
                // six populated ones.
                ret = _Colors[area];
            }

            return ret;
        }

        private MNThemeColor GetThemeColor(ILoginSettingDatabaseManager db, ColorArea name)
        {
            // -1 is the fallback when no setting exists, and it selects the built-in default. For
            // example, a stored 0xE3A433 unpacks to R 0x33, G 0xA4, B 0xE3.
            int value = db.LoadSettingInt(SETTING_PREFIX + name.ToString(), -1);
            if (value == -1)
            {
                return GetDefaultColorValue(name);
            }

            return new MNThemeColor()
            {
                Name = name,
                R = value & 0xFF,
                G = (value >> 8) & 0xFF,
                B = (value >> 16) & 0xFF,
            };
        }

        /// <summary>
        /// Uses the same byte layout GetThemeColor unpacks: R 0x33, G 0xA4, B 0xE3 gives 0xE3A433.
        /// Components are expected in 0 to 255, because they are not masked here.
        /// </summary>
        public static int GetColorvalue(MNThemeColor color)
        {
            return (color.R | (color.G << 8) | (color.B << 16));
        }

        public void ApplyColors()
        {
            lock (_Lock)
            {
                // Runs under the lock so Initialize cannot rebuild the dictionary while the
                // platform reads it.
                MNPlatform.Inst.ApplyTheme(_Colors);
            }
        }

        /// <summary>
        /// Dark and FirstLine share the same default. Any area not listed yields null.
        /// </summary>
        private static MNThemeColor GetDefaultColorValue(ColorArea color)
        {
            switch (color)
            {
                case ColorArea.Normal:
                    return new MNThemeColor()
                    {
                        Name = color,
                        R = 0x33,
                        G = 0xA4,
                        B = 0xE3,
                    };

                case ColorArea.Background:
                    return new MNThemeColor()
                    {
                        Name = color,
                        R = 0xe1,
                        G = 0xf2,
                        B = 0xfb,
                    };

                case ColorArea.Border:
                    return new MNThemeColor()
                    {
                        Name = color,
                        R = 0x11,
                        G = 0x56,
                        B = 0x7b,
                    };

                case ColorArea.Dark:
                    return new MNThemeColor()
                    {
                        Name = color,
                        R = 0x22,
                        G = 0x7d,
                        B = 0xaf
                    };

                case ColorArea.FirstLine:
                    return new MNThemeColor()
                    {
                        Name = color,
                        R = 0x22,
                        G = 0x7d,
                        B = 0xaf
                    };

                case ColorArea.Title:
                    return new MNThemeColor()
                    {
                        Name = color,
                        R = 0xff,
                        G = 0xff,
                        B = 0xff,
                    };

                default:
                    return null;
            }
        }
    }
}

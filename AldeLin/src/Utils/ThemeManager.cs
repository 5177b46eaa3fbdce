/*
 * Keeps the app's theme state in one lazily created shared instance. It holds a color table keyed
 * by NewColorArea, read from login settings with a fallback to legacy keys and then to built-in
 * defaults, plus page and font styles read from a per-configuration XML style file. A typical flow
 * is Initialize(db) to load colors, then ApplyConfigStyles, which pushes the colors to the
 * platform and then loads the style file. LoadStyle first resets every style to its default, then
 * lays the file's styles over them, and ends by scaling icon sizes from the chosen font sizes.
 * Default font styles read their colors through GetColorWithValues, so colors must be loaded
 * before styles are built.
 */
using AldeLin.Database;
using AldeLin.Login;
using AldeLin.Style;
using AldeLin.Utils.UI;
using AldeLin.ViewModelController;
using System;
using System.Collections.Generic;
using System.Linq;

namespace AldeLin.Utils
{
    public class ThemeManager
    {
        /// <summary>
        /// Settings key prefix: a color is stored under this prefix plus the enum name, for example
        /// "ThemeColor_FirstLine" for MNColorType.FirstLine, or "ThemeColor_Dark" for the legacy
        /// ColorArea.Dark key.
        /// </summary>
        public static string SETTING_PREFIX = "ThemeColor_";
        /// <summary>
        /// Style file name, joined with a login configuration directory by GetFilePath.
        /// </summary>
        public static string FILE_NAME = "_MN_Styles.xml";

        /// <summary>
        /// Backing field for Instance, created on first access.
        /// </summary>
        private static ThemeManager __Instance = null;
        /// <summary>
        /// Current color table, filled by LoadColors or replaced by the demo colors, and handed to
        /// the platform by ApplyColors. GetColorWithValues scans its values by MNColorType.
        /// </summary>
        private Dictionary<NewColorArea, MNColor> _NewColors = new Dictionary<NewColorArea, MNColor>();
        /// <summary>
        /// Card styles built from the style file, keyed by the file's style id and served by
        /// GetCardPageStyleById.
        /// </summary>
        private Dictionary<string, CardPageStyle> _CardStyles = new Dictionary<string, CardPageStyle>();
        /// <summary>
        /// List styles built from the style file, keyed by style id. GenerateListStyles fills empty
        /// grid cells from the global entry.
        /// </summary>
        private Dictionary<string, ListPageStyle> _ListStyles = new Dictionary<string, ListPageStyle>();

        // Lock which can be locked from multiple threads.
        private object _Lock = new object();

        /// <summary>
        /// Text color of the global list style's top-left font, set by LoadStyle. It is null until
        /// a style file has been read. Once set, it wins over the stored FirstLine color in
        /// LoadColors and in every default font that uses the first-line color.
        /// </summary>
        private MNColor _FirstLineColor;

        /// <summary>
        /// Addon version used by GetColorForIconFactory to choose between the theme color and the
        /// fixed PNG icon color.
        /// </summary>
        public Version AddonVersion { get; private set; }

        public static ThemeManager Instance { 
            get
            {
                if (__Instance == null) __Instance = new ThemeManager();
                return __Instance;
            }
        }

        /// <summary>
        /// Only reads the colors into the table. ApplyColors or ApplyConfigStyles must run
        /// afterward for the platform to see them.
        /// </summary>
        public void Initialize(ILoginSettingDatabaseManager db)
        {
            lock (_Lock)
            {
                LoadColors(db);
            }
        }


        public string LoginConfigName { get; private set; }
        public HomePageStyle HomePageStyle { get; private set; }
        public SynchPageStyle SynchPageStyle { get; private set; }
        public ListPageStyle DefaultListPageStyle { get; private set; }
        public CardPageStyle DefaultCardPageStyle { get; private set; }
        public FontStyle TitleFontStyle { get; private set; }
        public FontStyle TitleFirstLineFontStyle { get; private set; }
        public FontStyle TitleSecondLineFontStyle { get; private set; }
        public FontStyle ToolbarFontStyle { get; private set; }
        public bool IsModernDesign { get; private set; }
        /// <summary>
        /// Icon sizes from the platform's non-density parameters, scaled by font size in
        /// RecalculateIconSizes. The per-page styles take their icon sizes from these.
        /// </summary>
        public IconSizes ScaledIconSizes { get; private set; }
        /// <summary>
        /// Same scaling, applied to the platform's density-aware parameters.
        /// </summary>
        public IconSizes ScaledIconSizesWithDensity { get; private set; }
        public ExtraActionIconDescriptor ExtraActionIconStyle { get; private set; }

        /// <summary>
        /// Returns false when the platform renders SVG itself, or when the configuration's addon
        /// version has no SVG support. Otherwise it compares the configuration's toolbar text color
        /// with the current ToolbarFontStyle color. If the configuration's style defines no toolbar
        /// font, it compares against the configuration's TitleToolbarForeground theme color
        /// instead. It returns true only when the two colors differ.
        /// </summary>
        public bool IsNewIconSetDownloadNeeded(Model.Configuration.Config config)
        {
            if (MNPlatform.Inst.PlatformBehavior.IsSvgSupported || !AddonVersionHelper.IsSvgSupported(config.ConfigInfo.AddonVersion))
            {
                return false;
            }

            // Uses the configuration's own style data, not the file loaded into this instance.
            var toolbarFontStyle = GetFontStyle(config.Style.ToolbarFontStyleId, config.Style);
            if (toolbarFontStyle != null)
            {
                if (toolbarFontStyle.TextColor != ToolbarFontStyle.TextColor)
                {
                    return true;
                }
                return false;
            }
            var color = config.ThemeColors.FirstOrDefault(x => x.Type == MNColorType.TitleToolbarForeground);
            if (ToolbarFontStyle.TextColor != color)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Replaces the whole color table with the demo colors, then rebuilds the defaults so they
        /// pick up those colors. The demo title font is set afterward, so icon sizes are computed
        /// again because TitleBarIconSize scales from the title font size.
        /// </summary>
        public void LoadDemoStyles()
        {
            _NewColors = DemoServerStyle.GetColors();
            ApplyColors();
            GenerateDefaultStyles();
            TitleFontStyle = DemoServerStyle.TitleFontStyle;
            RecalculateIconSizes();
        }

        /// <summary>
        /// Lookup order is the new key, then the legacy ColorArea key, then the built-in default.
        /// -1 is the "missing" sentinel. Packed values from GetColorvalue never exceed 0xFFFFFF, so
        /// they never collide with it.
        /// </summary>
        private MNColor GetThemeColor(ILoginSettingDatabaseManager db, MNColorType colorType)
        {
            int dbValue = db.LoadSettingInt(SETTING_PREFIX + colorType.ToString(), -1);
            if (dbValue == -1)
            {
                ColorArea? areaType = GetOldColorArea(colorType);
                if (areaType != null)
                {
                    // A legacy value is copied under the new key, so the next load finds it on the
                    // first lookup.
                    dbValue = db.LoadSettingInt(SETTING_PREFIX + areaType, -1);
                    if (dbValue == -1)
                    {
                        return GetDefaultColorValue(colorType);
                    }
                    else db.SaveSetting(SETTING_PREFIX + colorType.ToString(), dbValue);
                }
                else return GetDefaultColorValue(colorType);
            }
            // Unpacks the low three bytes as R, G, B and forces full opacity. For example,
            // 0xE3A433 gives R=0x33, G=0xA4, B=0xE3.
            return new MNColor(colorType, (byte)(dbValue & 0xFF),
                (byte)((dbValue >> 8) & 0xFF),
                (byte)((dbValue >> 16) & 0xFF),
                (byte)0xFF);
        }

        /// <summary>
        /// Inverse of the unpacking in GetThemeColor; alpha is dropped. For example, R=34, G=125,
        /// B=175 gives 34 + 125*256 + 175*65536 = 11500834.
        /// </summary>
        public static int GetColorvalue(MNColor color)
        {
            return color.R | (color.G << 8) | (color.B << 16);
        }

        /// <summary>
        /// Pushes colors to the platform first, then builds styles. The styles read colors from the
        /// local table, so the order only affects what the platform shows while the styles load.
        /// </summary>
        public void ApplyConfigStyles(string configurationName)
        {
            ApplyColors();
            InitConfigStyle(configurationName);
        }

        public void ApplyColors()
        {
            lock (_Lock)
            {
                MNPlatform.Inst.ApplyTheme(_NewColors);
            }
        }

        /// <summary>
        /// Built-in fallback colors used when no setting exists. Types with no case here return
        /// null.
        /// </summary>
        private MNColor GetDefaultColorValue(MNColorType color)
        {
            switch (color)
            {
                case MNColorType.ButtonTitleBackground:
                    return new MNColor(MNColorType.ButtonTitleBackground, 0x33, 0xa4, 0xe3, 0xff); // RGB 51, 164, 227 / #33a4e3
                case MNColorType.ButtonTitleForeground:
                    return new MNColor(MNColorType.ButtonTitleForeground, 0xff, 0xff, 0xff, 0xff); // RGB 255, 255, 255 / #ffffff
                case MNColorType.HighlightBackground:
                    return new MNColor(MNColorType.HighlightBackground, 0x22, 0x7d, 0xaf, 0xff); // RGB 34, 125, 175 / #227daf
                case MNColorType.HighlightForeground:
                    return new MNColor(MNColorType.HighlightForeground, 0xff, 0xff, 0xff, 0xff); // RGB 255, 255, 255 / #ffffff
                case MNColorType.DialogBorder:
                    return new MNColor(MNColorType.DialogBorder, 0x11, 0x56, 0x7b, 0xff); // RGB 17, 86, 123 / #11567b
                case MNColorType.GroupSeparator:
                    return new MNColor(MNColorType.GroupSeparator, 0xff, 0xff, 0xff, 0xff); // RGB 255, 255, 255 / #ffffff
                case MNColorType.Separator:
                    return new MNColor(MNColorType.Separator, 0xe0, 0xe0, 0xe0, 0xff); // RGB 224, 224, 224 / #e0e0e0
                case MNColorType.WindowBackground:
                    return new MNColor(MNColorType.WindowBackground, 0xe1, 0xf2, 0xfb, 0xff); // RGB 225, 242, 251 / #e1f2fb
                case MNColorType.WindowForeground:
                    return new MNColor(MNColorType.WindowForeground, 0x00, 0x00, 0x00, 0xff); // RGB 0, 0, 0 / #000000
                case MNColorType.DisabledButtonBackground:
                    return new MNColor(MNColorType.DisabledButtonBackground, 0xAA, 0xAA, 0xAA, 0xff); // RGB 170, 170 ,170 / #AAAAAA
                case MNColorType.DisabledButtonForeground:
                    return new MNColor(MNColorType.DisabledButtonForeground, 0xFF, 0xFF, 0xFF, 0xff); // RGB 255, 255 ,255 / #FFFFFF
                case MNColorType.CardDisabledCaption:
                    return new MNColor(MNColorType.CardDisabledCaption, 0xAA, 0xAA, 0xAA, 0xff); // RGB 170, 170 ,170 / #AAAAAA
                case MNColorType.CardMandatoryCaption:
                    return new MNColor(MNColorType.CardMandatoryCaption, 0xA6, 0x0D, 0x14, 0xff); // RGB 166, 13, 20 / A60D14
                case MNColorType.CardValidatedCaption:
                    return new MNColor(MNColorType.CardValidatedCaption, 0x00, 0x80, 0x00, 0xff); // RGB 0, 128, 0 / #008000
                case MNColorType.CardMandatoryCaptionLight:
                    // The light variants are the base caption colors lightened by a factor of 1.2,
                    // matching how LoadColors derives them from the stored captions.
                    return new MNColor(0xA6, 0x0D, 0x14).GetLighter(1.2f);
                case MNColorType.CardValidatedCaptionLight:
                    return new MNColor(0x00, 0x80, 0x00).GetLighter(1.2f);
                case MNColorType.FirstLine:
                    return new MNColor(MNColorType.FirstLine, 0x22, 0x7d, 0xaf, 0xff); // RGB 34, 125, 175 / #227daf
                case MNColorType.PageBackground:
                    return new MNColor(MNColorType.PageBackground, 0xff, 0xff, 0xff, 0xff);
                case MNColorType.PageForeground:
                    return new MNColor(MNColorType.PageForeground, 0x00, 0x00, 0x00, 0xff);
                case MNColorType.TitleToolbarBackground:
                    // Copies the already loaded button title colors. LoadColors therefore loads
                    // ButtonTitleBackground and ButtonTitleForeground before the toolbar entries,
                    // because the dictionary indexer throws if a key is absent.
                    return new MNColor(MNColorType.TitleToolbarBackground, _NewColors[NewColorArea.ButtonTitleBackground].R, _NewColors[NewColorArea.ButtonTitleBackground].G, _NewColors[NewColorArea.ButtonTitleBackground].B, _NewColors[NewColorArea.ButtonTitleBackground].A);
                case MNColorType.TitleToolbarForeground:
                    return new MNColor(MNColorType.TitleToolbarForeground, _NewColors[NewColorArea.ButtonTitleForeground].R, _NewColors[NewColorArea.ButtonTitleForeground].G, _NewColors[NewColorArea.ButtonTitleForeground].B, _NewColors[NewColorArea.ButtonTitleForeground].A);
                default:
                    return null;
            }
        }

        public string GetFilePath(string dir)
        {
            return MNPlatform.Inst.SystemFileHelper.CombinePath(dir, FILE_NAME);
        }

        public void InitConfigStyle(string configurationName)
        {
            LoginConfigName = configurationName;
            LoadStyle(configurationName);
        }

        /// <summary>
        /// The typed null picks the CreateFileHelper overload that takes a LoginConfiguration. The
        /// file is opened with WriteNew access and the style XML is written into it.
        /// </summary>
        public void SaveStyle(MNStyleXml style, string configName)
        {
            string dir = MNPlatform.Inst.CreateFileHelper((LoginConfiguration)null).GetLoginConfigDir(configName);

            using (var stream = MNPlatform.Inst.SystemFileHelper.OpenFile(GetFilePath(dir), MNFileAccess.WriteNew))
            {
                style.WriteTo(stream);
            }
        }

        /// <summary>
        /// Defaults are generated first, so a configuration with no style file still ends with a
        /// complete set of styles.
        /// </summary>
        public void LoadStyle(string configName)
        {
            GenerateDefaultStyles();
            string dir = MNPlatform.Inst.CreateFileHelper((LoginConfiguration)null).GetLoginConfigDir(configName);

            if (!MNPlatform.Inst.SystemFileHelper.IsFileExists(GetFilePath(dir)))
            {
                return;
            }

            MNStyleXml style = null;
            using (var stream = MNPlatform.Inst.SystemFileHelper.OpenFile(GetFilePath(dir), MNFileAccess.Read))
            {
                style = MNStyleXml.ReadFrom(stream);
            }

            // Taken from the file. Every other style below falls back to a default when the file
            // does not define it.
            IsModernDesign = style.IsModernDesign;

            // A file without paddings gets these values: card group separator 3, home group
            // separator 5, item and list separators 1, all paddings 0.
            if (style.PaddingsAndSeparators == null)
            {
                style.PaddingsAndSeparators = new PaddingsAndSeparators()
                {
                    CardGroupSeparatorWidth = 3,
                    CardItemSeparatorWidth = 1,
                    CardPadding = 0,
                    HomeGroupSeparatorWidth = 5,
                    HomeItemSeparatorWidth = 1,
                    HomePadding = 0,
                    ListPadding = 0,
                    ListSeparatorWidth = 1
                };
            }

            // List styles are built first, because the first-line color comes from the global list
            // style and card caption defaults read it.
            GenerateListStyles(style);
            // This changes only styles built from here on. The color table keeps its current
            // FirstLine entry until LoadColors runs again.
            _FirstLineColor = DefaultListPageStyle.ListItemGridStyle.TopLeftFontStyle.TextColor;

            GenerateCardStyles(style);

            GenerateGeneralFontStyles(style);

            // Built after the general font styles, but it takes its icon sizes from the sizes
            // computed during GenerateDefaultStyles. The final recalculation replaces them.
            HomePageStyle = GenerateHomeStyle(style);

            // Shares the global list style's font and cell objects, so the synch page matches the
            // global list look.
            SynchPageStyle = new SynchPageStyle()
            {
                FirstLineStyle = DefaultListPageStyle.ListItemGridStyle.TopLeftFontStyle,
                SecondLineStyle = DefaultListPageStyle.ListItemGridStyle.MiddleLeftFontStyle,
                CellStyle = DefaultListPageStyle.CellStyle,
                IconSize = DefaultListPageStyle.IconSize
            };

            // Needed because the file's font sizes feed the icon scaling. Only the default card,
            // default list, home and synch styles are updated here; cached per-id styles keep the
            // sizes set while they were built.
            RecalculateIconSizes();
        }

        /// <summary>
        /// Each default is a fresh object built from the current color table. The fonts and page
        /// styles are assigned before RecalculateIconSizes, which reads their sizes and writes into
        /// these styles.
        /// </summary>
        public void GenerateDefaultStyles()
        {
            IsModernDesign = false;
            TitleFontStyle = DefaultTitleFontStyle;
            TitleFirstLineFontStyle = DefaultTitleFirstFontStyle;
            TitleSecondLineFontStyle = DefaultTitleSecondFontStyle;
            ToolbarFontStyle = DefaultToolbarFontStyle;
            DefaultCardPageStyle = GetDefaultCardPageStyle();
            DefaultListPageStyle = GetDefaultListStyle();
            HomePageStyle = DefaultHomeStyle();
            SynchPageStyle = DefaultSynchPageStyle();

            // The icon size here is a FontSize. GetIconSizes uses it as the scale source for card
            // extra-action and content icons.
            ExtraActionIconStyle = new ExtraActionIconDescriptor()
            {
                Color = DefaultExtraActionFontStyle.TextColor,
                IconSize = DefaultExtraActionFontStyle.Size
            };

            RecalculateIconSizes();
        }

        /// <summary>
        /// Each font id is looked up in the file. A missing or empty id falls back to the matching
        /// default.
        /// </summary>
        private void GenerateGeneralFontStyles(MNStyleXml styles)
        {
            TitleFontStyle = GetFontStyle(styles.TitleFontStyleId, styles) ?? DefaultTitleFontStyle;
            TitleFirstLineFontStyle = GetFontStyle(styles.TitleFirstLineFontStyleId, styles) ?? DefaultTitleFirstFontStyle;
            TitleSecondLineFontStyle = GetFontStyle(styles.TitleSecondLineFontStyleId, styles) ?? DefaultTitleSecondFontStyle;
            ToolbarFontStyle = GetFontStyle(styles.ToolbarFontStyleId, styles) ?? DefaultToolbarFontStyle;

            var extraActionFontStyle = GetFontStyle(styles.ExtraActionFontStyleId, styles) ?? DefaultExtraActionFontStyle;
            ExtraActionIconStyle = new ExtraActionIconDescriptor()
            {
                Color = extraActionFontStyle.TextColor,
                IconSize = extraActionFontStyle.Size
            };
        }


        /// <summary>
        /// Order matters: the toolbar entries come last because their defaults copy the button
        /// title entries. The light caption variants are derived from the loaded captions and are
        /// never read from settings. The disabled filter background is a fixed grey of 211, 211,
        /// 211 that is never stored.
        /// </summary>
        private void LoadColors(ILoginSettingDatabaseManager db)
        {
            _NewColors.Clear();
            _NewColors[NewColorArea.ButtonTitleBackground] = GetThemeColor(db, MNColorType.ButtonTitleBackground);
            _NewColors[NewColorArea.ButtonTitleForeground] = GetThemeColor(db, MNColorType.ButtonTitleForeground);
            _NewColors[NewColorArea.DialogBorder] = GetThemeColor(db, MNColorType.DialogBorder);
            _NewColors[NewColorArea.HighlightBackground] = GetThemeColor(db, MNColorType.HighlightBackground);
            _NewColors[NewColorArea.WindowBackground] = GetThemeColor(db, MNColorType.WindowBackground);
            _NewColors[NewColorArea.WindowForeground] = GetThemeColor(db, MNColorType.WindowForeground);
            _NewColors[NewColorArea.Separator] = GetThemeColor(db, MNColorType.Separator);
            _NewColors[NewColorArea.GroupSeparator] = GetThemeColor(db, MNColorType.GroupSeparator);
            _NewColors[NewColorArea.HighlightForeground] = GetThemeColor(db, MNColorType.HighlightForeground);
            _NewColors[NewColorArea.DisableButtonForeground] = GetThemeColor(db, MNColorType.DisabledButtonForeground);
            _NewColors[NewColorArea.DisabledButtonBackground] = GetThemeColor(db, MNColorType.DisabledButtonBackground);
            _NewColors[NewColorArea.CardDisabledCaption] = GetThemeColor(db, MNColorType.CardDisabledCaption);
            _NewColors[NewColorArea.CardMandatoryCaption] = GetThemeColor(db, MNColorType.CardMandatoryCaption);
            _NewColors[NewColorArea.CardValidatedCaption] = GetThemeColor(db, MNColorType.CardValidatedCaption);
            _NewColors[NewColorArea.CardValidatedCaptionLight] = _NewColors[NewColorArea.CardValidatedCaption].GetLighter(1.2f);
            _NewColors[NewColorArea.CardMandatoryCaptionLight] = _NewColors[NewColorArea.CardMandatoryCaption].GetLighter(1.2f);
            // After a style file has been loaded, the first-line color comes from that file rather
            // than from the settings.
            _NewColors[NewColorArea.FirstLine] = _FirstLineColor ?? GetThemeColor(db, MNColorType.FirstLine);
            _NewColors[NewColorArea.DisabledFilterBackground] = new MNColor(211, 211, 211);
            _NewColors[NewColorArea.PageBackground] = GetThemeColor(db, MNColorType.PageBackground);
            _NewColors[NewColorArea.PageForeground] = GetThemeColor(db, MNColorType.PageForeground);
            _NewColors[NewColorArea.TitleToolbarBackground] = GetThemeColor(db, MNColorType.TitleToolbarBackground);
            _NewColors[NewColorArea.TitleToolbarForeground] = GetThemeColor(db, MNColorType.TitleToolbarForeground);
        }

        /// <summary>
        /// Paddings and separators come from the file, and fonts come from the file by id with
        /// default fallbacks.
        /// </summary>
        private HomePageStyle GenerateHomeStyle(MNStyleXml styles)
        {
            return new HomePageStyle()
            {
                CellStyle = new CellStyle()
                {
                    Padding = styles.PaddingsAndSeparators.HomePadding,
                    Separator = styles.PaddingsAndSeparators.HomeItemSeparatorWidth
                },
                ItemFontStyle = GetFontStyle(styles.HomeElementFontStyleId, styles) ?? DefaultHomeItemFontStyle(),
                GroupHeaderFontStyle = GetFontStyle(styles.HomeCategoryFontStyleId, styles) ?? DefaultHomeGroupFontStyle(),
                GroupSeparator = styles.PaddingsAndSeparators.HomeGroupSeparatorWidth,
                IconSize = ScaledIconSizes.HomeIconSize,
                GroupIconSize = ScaledIconSizes.HomeCategoryIconSize
            };
        }

        /// <summary>
        /// One CardPageStyle per file entry. Its three fonts are looked up by id and fall back to
        /// the defaults.
        /// </summary>
        private void GenerateCardStyles(MNStyleXml styles)
        {
            foreach (var cardStyle in styles.CardStyles)
            {
                var cardPageStyle = (new CardPageStyle
                {
                    CellStyle = new CellStyle() { Separator = styles.PaddingsAndSeparators.CardItemSeparatorWidth, Padding = styles.PaddingsAndSeparators.CardPadding },
                    GroupSeparator = styles.PaddingsAndSeparators.CardGroupSeparatorWidth,
                    IconSize = ScaledIconSizes.CardExtraActionIconSize,
                    GroupIconSize = ScaledIconSizes.CardExtraActionIconSize
                });
                cardPageStyle.NameFontStyle = GetFontStyle(cardStyle.Value.CaptionFont, styles) ?? DefaultCardCaptionFontStyle();
                cardPageStyle.ValueFontStyle = GetFontStyle(cardStyle.Value.ValueFont, styles) ?? DefaultCardValueFontStyle();
                cardPageStyle.GroupFontStyle = GetFontStyle(cardStyle.Value.GroupFont, styles) ?? DefaultCardGroupFontStyle();
                _CardStyles[cardStyle.Key] = cardPageStyle;
            }

            CardPageStyle selectedCardPageStyle;
            // The default card style is looked up by GlobalListStyleId. When no card style has
            // that id, the built-in default card style is used.
            if (_CardStyles.TryGetValue(styles.GlobalListStyleId, out selectedCardPageStyle))
            {
                DefaultCardPageStyle = selectedCardPageStyle;
            }
            else
            {
                DefaultCardPageStyle = GetDefaultCardPageStyle();
            }
        }

        /// <summary>
        /// One ListPageStyle per file entry. After the loop, empty grid cells in each style are
        /// filled from the global list style.
        /// </summary>
        private void GenerateListStyles(MNStyleXml styles)
        {
            foreach (var listStyle in styles.ListStyles)
            {
                var listPageStyle = new ListPageStyle
                {
                    CellStyle = new CellStyle() { Padding = styles.PaddingsAndSeparators.ListPadding, Separator = styles.PaddingsAndSeparators.ListSeparatorWidth },
                    IconSize = ScaledIconSizes.ContentIconSize
                };
                var listItemGridStyle = new ListItemGridStyle();

                listItemGridStyle.FirstColumnPercentage = listStyle.Value.FirstColumnPercentage;
                listItemGridStyle.AlternatingColor = new MNColor(listStyle.Value.AlternatingColor);
                listItemGridStyle.IsAllowMultiLine = listStyle.Value.AllowMultiLine;
                // Needs at least six ';'-separated ids, which fill a 3x2 grid row by row. For
                // example, "a;b;c;d;e;f" gives rows {a,b}, {c,d}, {e,f}. A shorter string throws
                // IndexOutOfRangeException. An id not found in the file leaves that cell null.
                var ids = listStyle.Value.FontStyles.Split(';');
                listItemGridStyle.FontStyles =
                    new FontStyle[,] { 
                        { GetFontStyle(styles.FontStyles, ids[0]), GetFontStyle(styles.FontStyles, ids[1]) },
                        { GetFontStyle(styles.FontStyles, ids[2]), GetFontStyle(styles.FontStyles, ids[3]) },
                        { GetFontStyle(styles.FontStyles, ids[4]), GetFontStyle(styles.FontStyles, ids[5]) }
                    };

                listPageStyle.ListItemGridStyle = listItemGridStyle;
                _ListStyles[listStyle.Key] = listPageStyle;
            }

            // Global list style always exists
            DefaultListPageStyle = new ListPageStyle();
            // The default wraps the global entry's own cell and grid objects. Filling null cells
            // below therefore changes both, while icon sizes set on the default stay on the
            // wrapper.
            DefaultListPageStyle.CellStyle = _ListStyles[styles.GlobalListStyleId].CellStyle;
            DefaultListPageStyle.ListItemGridStyle = _ListStyles[styles.GlobalListStyleId].ListItemGridStyle;

            // Complete incomplete styles
            foreach (var listPageStyle in _ListStyles.Values.Where(s => s != null))
            {
                for (int j = 0; j < 3; j++)
                {
                    for (int k = 0; k < 2; k++)
                    {
                        if (listPageStyle.ListItemGridStyle.FontStyles[j, k] == null)
                        {
                            listPageStyle.ListItemGridStyle.FontStyles[j, k] = DefaultListPageStyle.ListItemGridStyle.FontStyles[j, k];
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns null for a null or empty id, or for an unknown id, so callers can apply ??
        /// defaults.
        /// </summary>
        private FontStyle GetFontStyle(string id, MNStyleXml xml)
        {
            FontStyle fontStyle;
            if (!string.IsNullOrEmpty(id) && xml.FontStyles.TryGetValue(id, out fontStyle))
            {
                return fontStyle;
            }
            return null;
        }

        /// <summary>
        /// Has no empty-id check. Ids from Split are never null, and an empty one is looked up as
        /// the key "".
        /// </summary>
        private FontStyle GetFontStyle(Dictionary<string, FontStyle> styles, string id)
        {
            if (styles.ContainsKey(id))
            {
                return styles[id];
            }
            return null;
        }

        /// <summary>
        /// A null, empty or unknown id gives DefaultCardPageStyle.
        /// </summary>
        public CardPageStyle GetCardPageStyleById(string id)
        {
            CardPageStyle cardStyle;
            if (!string.IsNullOrEmpty(id) && _CardStyles.TryGetValue(id, out cardStyle))
            {
                return cardStyle;
            }
            return DefaultCardPageStyle;
        }

        /// <summary>
        /// A null, empty or unknown id gives DefaultListPageStyle.
        /// </summary>
        public ListPageStyle GetListPageStyleById(string id)
        {
            ListPageStyle listStyle;
            if (!string.IsNullOrEmpty(id) && _ListStyles.TryGetValue(id, out listStyle))
            {
                return listStyle;
            }
            return DefaultListPageStyle;
        }

        /// <summary>
        /// Icon sizes are left unset here. RecalculateIconSizes assigns them once this becomes
        /// DefaultCardPageStyle.
        /// </summary>
        private CardPageStyle GetDefaultCardPageStyle()
        {
            return new CardPageStyle()
            {
                CellStyle = new CellStyle() { Separator = 1, Padding = 5 },
                GroupSeparator = 3,
                NameFontStyle = DefaultCardCaptionFontStyle(),
                ValueFontStyle = DefaultCardValueFontStyle(),
                GroupFontStyle = DefaultCardGroupFontStyle()
            };
        }

        /// <summary>
        /// A one-column grid with two rows: a bold first line in the first-line color and a small
        /// black second line.
        /// </summary>
        private ListPageStyle GetDefaultListStyle()
        {
            var firstLilesFont = new FontStyle()
            {
                Size = FontSize.Normal,
                FontFormat = FontFormat.Bold,
                TextColor = _FirstLineColor ?? GetColorWithValues(MNColorType.FirstLine)
            };

            var secondLinesFont = new FontStyle()
            {
                Size = FontSize.Small,
                TextColor = new MNColor(MNColorType.Black)
            };


            return new ListPageStyle()
            {
                ListItemGridStyle = new ListItemGridStyle
                {
                    FirstColumnPercentage = 100,
                    IsAllowMultiLine = true,
                    FontStyles = new FontStyle[,] { { firstLilesFont }, { secondLinesFont } }
                },
                CellStyle = new CellStyle()
                {
                    Separator = 1,
                    Padding = 0
                }
            };
        }

        static FontStyle DefaultCardGroupFontStyle()
        {
            return new FontStyle()
            {
                Size = FontSize.Large,
                FontFormat = FontFormat.Bold,
                TextColor = new MNColor(MNColorType.Black)
            };
        }
        /// <summary>
        /// Unlike the other card defaults, the caption color follows _FirstLineColor, or the
        /// FirstLine entry in the color table.
        /// </summary>
        private FontStyle DefaultCardCaptionFontStyle()
        {
            return new FontStyle()
            {
                Size = FontSize.Normal,
                FontFormat = FontFormat.Bold,
                TextColor = _FirstLineColor ?? GetColorWithValues(MNColorType.FirstLine)
            };
        }

        static FontStyle DefaultCardValueFontStyle()
        {
            return new FontStyle()
            {
                Size = FontSize.Small,
                FontFormat = FontFormat.Normal,
                TextColor = new MNColor(MNColorType.Black)
            };
        }

        private HomePageStyle DefaultHomeStyle()
        {
            return new HomePageStyle()
            {
                CellStyle = new CellStyle() { Separator = 1, Padding = 3 },
                GroupSeparator = 5,
                ItemFontStyle = DefaultHomeItemFontStyle(),
                GroupHeaderFontStyle = DefaultHomeGroupFontStyle()
            };
        }

        /// <summary>
        /// Uses the toolbar foreground color, so group headers follow the title bar theme.
        /// </summary>
        private FontStyle DefaultHomeGroupFontStyle()
        {
            return new FontStyle()
            {
                Size = FontSize.Large,
                FontFormat = FontFormat.Bold,
                TextColor = GetColorWithValues(MNColorType.TitleToolbarForeground)
            };
        }

        static FontStyle DefaultHomeItemFontStyle()
        {
            return new FontStyle()
            {
                Size = FontSize.Large,
                FontFormat = FontFormat.Bold,
                TextColor = new MNColor(MNColorType.Black)
            };
        }

        /// <summary>
        /// Same two-line fonts as the default list style, rebuilt as separate objects.
        /// </summary>
        private SynchPageStyle DefaultSynchPageStyle()
        {
            var firstLilesFont = new FontStyle()
            {
                Size = FontSize.Normal,
                FontFormat = FontFormat.Bold,
                TextColor = _FirstLineColor ?? GetColorWithValues(MNColorType.FirstLine)
            };

            var secondLinesFont = new FontStyle()
            {
                Size = FontSize.Small,
                TextColor = new MNColor(MNColorType.Black)
            };

            return new SynchPageStyle()
            {
                FirstLineStyle = firstLilesFont,
                SecondLineStyle = secondLinesFont,
                CellStyle = new CellStyle()
                {
                    Padding = 0,
                    Separator = 1
                }
            };
        }

        /// <summary>
        /// The default font properties build a new FontStyle on every read, so they always show the
        /// current color table.
        /// </summary>
        private FontStyle DefaultTitleFontStyle
        {
            get
            {
                return new FontStyle()
                {
                    Size = FontSize.VeryLarge,
                    FontFormat = FontFormat.Bold,
                    TextColor = GetColorWithValues(MNColorType.TitleToolbarForeground)
                };
            }
        }

        private FontStyle DefaultTitleFirstFontStyle
        {
            get
            {
                return new FontStyle()
                {
                    Size = FontSize.Normal,
                    FontFormat = FontFormat.Normal,
                    TextColor = GetColorWithValues(MNColorType.TitleToolbarForeground)
                };
            }
        }

        private FontStyle DefaultTitleSecondFontStyle
        {
            get
            {
                return new FontStyle()
                {
                    Size = FontSize.Large,
                    FontFormat = FontFormat.Bold,
                    TextColor = GetColorWithValues(MNColorType.TitleToolbarForeground)
                };
            }
        }

        private FontStyle DefaultToolbarFontStyle
        {
            get
            {
                return new FontStyle()
                {
                    Size = FontSize.ExtraSmall,
                    FontFormat = FontFormat.Normal,
                    TextColor = GetColorWithValues(MNColorType.TitleToolbarForeground)
                };
            }
        }

        /// <summary>
        /// Public, with the same values as the cell style inside DefaultHomeStyle, returned as a
        /// new object on each read.
        /// </summary>
        public CellStyle DefaultHomeCellStyle
        {
            get
            {
                return new CellStyle()
                {
                    Padding = 3,
                    Separator = 1
                };
            }
        }

        /// <summary>
        /// Colored with the button title background. Its size drives the card extra-action and
        /// content icon scaling.
        /// </summary>
        private FontStyle DefaultExtraActionFontStyle
        {
            get
            {
                return new FontStyle()
                {
                    Size = FontSize.VeryLarge,
                    TextColor = GetColorWithValues(MNColorType.ButtonTitleBackground)
                };
            }
        }

        /// <summary>
        /// Maps a legacy ColorArea to its MNColorType. Values with no mapping give
        /// MNColorType.Custom.
        /// </summary>
        public static MNColorType GetNewColorArea(ColorArea colorArea)
        {
            switch (colorArea)
            {
                case ColorArea.Normal:
                    return MNColorType.ButtonTitleBackground;
                case ColorArea.Background:
                    return MNColorType.WindowBackground;
                case ColorArea.Border:
                    return MNColorType.DialogBorder;
                case ColorArea.Dark:
                    return MNColorType.HighlightBackground;
                case ColorArea.FirstLine:
                    return MNColorType.FirstLine;
                case ColorArea.Title:
                    return MNColorType.ButtonTitleForeground;
                default:
                    return MNColorType.Custom;
            }
        }

        /// <summary>
        /// Reverse of GetNewColorArea for the six types that have legacy keys. Any other type
        /// returns null, so GetThemeColor skips the legacy lookup for it.
        /// </summary>
        private ColorArea? GetOldColorArea(MNColorType name)
        {
            switch (name)
            {
                case MNColorType.FirstLine:
                    return ColorArea.FirstLine;
                case MNColorType.HighlightBackground:
                    return ColorArea.Dark;
                case MNColorType.WindowBackground:
                    return ColorArea.Background;
                case MNColorType.ButtonTitleBackground:
                    return ColorArea.Normal;
                case MNColorType.ButtonTitleForeground:
                    return ColorArea.Title;
                case MNColorType.DialogBorder:
                    return ColorArea.Border;
                default:
                    return null;
            }
        }

        public MNColor GetExtraActionColor()
        {
            return ExtraActionIconStyle.Color;
        }

        public MNColor GetDisabledColor()
        {
            return GetColorWithValues(MNColorType.CardDisabledCaption);
        }

        /// <summary>
        /// Returns the first entry in the table whose Type matches. When nothing matches, it builds
        /// a new MNColor from the type alone.
        /// </summary>
        public MNColor GetColorWithValues(MNColorType colorType)
        {
            foreach (var color in _NewColors.Values)
            {
                if (color.Type == colorType)
                {
                    return color;
                }
            }
            return new MNColor(colorType);
        }

        /// <summary>
        /// Both size sets use the same font sizes, and are then copied into the default card,
        /// default list, home and synch styles, all of which must already exist.
        /// </summary>
        public void RecalculateIconSizes()
        {
            ScaledIconSizesWithDensity = GetIconSizes(MNPlatform.Inst.GetIconSizes(true));
            ScaledIconSizes = GetIconSizes(MNPlatform.Inst.GetIconSizes(false));

            DefaultCardPageStyle.IconSize = ScaledIconSizes.CardExtraActionIconSize;
            DefaultCardPageStyle.GroupIconSize = ScaledIconSizes.CardExtraActionIconSize;

            DefaultListPageStyle.IconSize = ScaledIconSizes.ContentIconSize;

            HomePageStyle.IconSize = ScaledIconSizes.HomeIconSize;
            HomePageStyle.GroupIconSize = ScaledIconSizes.HomeCategoryIconSize;

            SynchPageStyle.IconSize = ScaledIconSizes.ContentIconSize;
        }

        /// <summary>
        /// Each base size is multiplied by the platform's scale for a font size and truncated to an
        /// int. For example, base 32 at scale 1.1 gives 35.2, stored as 35. Logo sizes are copied
        /// unscaled.
        /// </summary>
        IconSizes GetIconSizes(IconSizeParams iconSizeParams)
        {
            IconSizes iconSizes = new IconSizes()
            {
                HomeIconSize = (int)(iconSizeParams.IconSizes.HomeIconSize * iconSizeParams.GetScaleFromFont(HomePageStyle.ItemFontStyle.Size)),
                HomeCategoryIconSize = (int)(iconSizeParams.IconSizes.HomeCategoryIconSize * iconSizeParams.GetScaleFromFont(HomePageStyle.GroupHeaderFontStyle.Size)),
                ToolbarIconSize = (int)(iconSizeParams.IconSizes.ToolbarIconSize * iconSizeParams.GetScaleFromFont(ToolbarFontStyle.Size)),
                TitleBarIconSize = (int)(iconSizeParams.IconSizes.TitleBarIconSize * iconSizeParams.GetScaleFromFont(TitleFontStyle.Size)),
                PageTitleBarIconSize = (int)(iconSizeParams.IconSizes.PageTitleBarIconSize * iconSizeParams.GetScaleFromFont(TitleFirstLineFontStyle.Size)),
                CardExtraActionIconSize = (int)(iconSizeParams.IconSizes.CardExtraActionIconSize * iconSizeParams.GetScaleFromFont(ExtraActionIconStyle.IconSize)),
                ContentIconSize = (int)(iconSizeParams.IconSizes.ContentIconSize * iconSizeParams.GetScaleFromFont(ExtraActionIconStyle.IconSize)),
                LogoIconSizes = iconSizeParams.IconSizes.LogoIconSizes
            };
            return iconSizes;
        }

        public void SetAddonVersion(Version addonVersion)
        {
            AddonVersion = addonVersion;
        }

        /// <summary>
        /// Fixed RGB color handed to the icon factory when the addon version has no SVG support.
        /// </summary>
        static readonly MNColor _PNGCOLOR = new MNColor(0x17, 0x2b, 0x6a);

        /// <summary>
        /// With SVG support the caller's theme color is passed through. Otherwise every icon gets
        /// the same fixed color, whatever the theme.
        /// </summary>
        public MNColor GetColorForIconFactory(MNColor color)
        {
            if (AddonVersionHelper.IsSvgSupported(AddonVersion))
            {
                return color;
            }

            return _PNGCOLOR;
        }
    }
}

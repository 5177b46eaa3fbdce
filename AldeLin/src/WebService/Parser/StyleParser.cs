/*
 * Reads the style section of the init-config XML into an MNStyleXml: the modern-design flag, the
 * global list style id, list and card styles keyed by page-style id, named font styles, paddings
 * and separators, and general font ids. Parse looks up each section in one fixed namespace and
 * fills only the sections that are present, leaving the rest at MNStyleXml's defaults. Inside a
 * section, some values are required and others optional. Any exception, such as a missing required
 * element, bad number, unknown enum name or duplicate id, is rethrown as an InvalidSOAPException
 * built from it, so no partly filled result is returned.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using AldeLin.Style;
using AldeLin.Utils;
using AldeLin.ViewModelController;
using AldeLin.WebService.Exceptions;

namespace AldeLin.WebService.Parser
{
    public class StyleParser
    {
        #region Constants

        /// <summary>
        /// Every element lookup in this parser uses this namespace, so an element with another
        /// namespace or none is treated as absent.
        /// </summary>
        private const string INITCONFIG_NAMESPACE = "urn:microsoft-dynamics-nav/xmlports/AldeLinInitConfig";

        #region Tag strings

        // Modern design
        private const string TAG_PAGE_STYLES = "PageStyles";
        private const string TAG_FONT_STYLES = "FontStyles";
        private const string TAG_PADDINGS_AND_SEPARATORS = "PaddingsSeparators";
        private const string TAG_GENERAL_FONTS = "GeneralFonts";

        // GlobalLookAndFeel
        private const string TAG_GLOBAL_LIST_STYLE_ID = "GlobalSyleId";

        private const string TAG_MODERN_DESIGN = "ModernDesign";

        private const string TAG_ID = "Id";

        // ListStyles
        private const string TAG_COLUMN_PERCENTAGE = "ColumnPercentage";
        private const string TAG_ALTERNATING_COLOR = "AlternateColor";
        private const string TAG_MULTILINE = "WordWrap";
        private const string TAG_TOP_LEFT = "TopLeft";
        private const string TAG_MIDDLE_LEFT = "MiddleLeft";
        private const string TAG_BOTTOM_LEFT = "BottomLeft";
        private const string TAG_TOP_RIGHT = "TopRight";
        private const string TAG_MIDDLE_RIGHT = "MiddleRight";
        private const string TAG_BOTTOM_RIGHT = "BottomRight";

        // CardStyles
        private const string TAG_CARD_CAPTION = "CardCaptionFont";
        private const string TAG_CARD_VALUE = "CardValueFont";
        private const string TAG_CARD_GROUP = "CardGroupFont";

        // FontStyles
        private const string TAG_FONT_SIZE = "Size";
        private const string TAG_FONT_COLOR = "Color";
        private const string TAG_FONT_FORMAT = "Format";
        
        // PaddingsAndSeparators
        private const string TAG_LIST_PADDING = "ListPadding";
        private const string TAG_LIST_SEPARATOR_WIDTH = "ListItemSeparatorWidth";

        private const string TAG_CARD_PADDING = "CardPadding";
        private const string TAG_CARD_ITEM_SEPARATOR_WIDTH = "CardItemSeparatorWidth";
        private const string TAG_CARD_GROUP_SEPARATOR_WIDTH = "CardGroupSeparatorWidth";

        private const string TAG_HOME_PADDING = "HomePadding";
        private const string TAG_HOME_ITEM_SEPARATOR_WIDTH = "HomeItemSeparatorWidth";
        private const string TAG_HOME_GROUP_SEPARATOR_WIDTH = "HomeGroupSeparatorWidth";

        // GeneralFonts
        private const string TAG_TOOLBAR_FONT = "ToolbarCaptionFont";
        private const string TAG_TITLE_FONT = "TitleFont";
        private const string TAG_HOME_CATEGORY_FONT = "HomeCategoryFont";
        private const string TAG_HOME_ELEMENT_FONT = "HomeElementFont";
        private const string TAG_EXTRA_ACTION_BUTTON_FONT = "ExtraActionButtonFont";
        private const string TAG_TITLE_FIRST_LINE_FONT = "TitleFirstLineFont";
        private const string TAG_TITLE_SECOND_LINE_FONT = "TitleSecondLineFont";

        #endregion

        #endregion

        public static MNStyleXml Parse(XElement element)
        {
            MNStyleXml styleXml = new MNStyleXml();
            try
            {
                // ModernDesign
                styleXml.IsModernDesign = ((bool?)element.Element(XName.Get(TAG_MODERN_DESIGN, INITCONFIG_NAMESPACE))).GetValueOrDefault();

                // Casting a missing element to string yields null rather than throwing. Likewise
                // the modern-design flag above becomes false when its element is missing, through
                // the nullable bool cast.
                styleXml.GlobalListStyleId = (string)element.Element(XName.Get(TAG_GLOBAL_LIST_STYLE_ID, INITCONFIG_NAMESPACE));
                
                // Each section is optional; when a section's element is missing, its properties on
                // styleXml are not assigned.
                XElement pageStylesNode = GetInnerNodeByName(element, TAG_PAGE_STYLES);
                if (pageStylesNode != null)
                {
                    ParsePageStyles(styleXml, pageStylesNode);
                }
                
                XElement fontStylesNode = GetInnerNodeByName(element, TAG_FONT_STYLES);
                if (fontStylesNode != null)
                {
                    styleXml.FontStyles = ParseFontStyles(fontStylesNode);
                }
                
                XElement paddingsAndSeparatorsNode = GetInnerNodeByName(element, TAG_PADDINGS_AND_SEPARATORS);
                if (paddingsAndSeparatorsNode != null)
                {
                    styleXml.PaddingsAndSeparators = ParsePaddingsAndSeparators(paddingsAndSeparatorsNode);
                }
                
                XElement generalFontsNode = GetInnerNodeByName(element, TAG_GENERAL_FONTS);
                if (generalFontsNode != null)
                {
                    // Each general font id is read on its own, so any missing one is simply null.
                    styleXml.TitleFontStyleId = (string)generalFontsNode.Element(XName.Get(TAG_TITLE_FONT, INITCONFIG_NAMESPACE));
                    styleXml.ToolbarFontStyleId = (string)generalFontsNode.Element(XName.Get(TAG_TOOLBAR_FONT, INITCONFIG_NAMESPACE));
                    styleXml.HomeElementFontStyleId = (string)generalFontsNode.Element(XName.Get(TAG_HOME_ELEMENT_FONT, INITCONFIG_NAMESPACE));
                    styleXml.HomeCategoryFontStyleId = (string)generalFontsNode.Element(XName.Get(TAG_HOME_CATEGORY_FONT, INITCONFIG_NAMESPACE));
                    styleXml.TitleFirstLineFontStyleId = (string)generalFontsNode.Element(XName.Get(TAG_TITLE_FIRST_LINE_FONT, INITCONFIG_NAMESPACE));
                    styleXml.TitleSecondLineFontStyleId = (string)generalFontsNode.Element(XName.Get(TAG_TITLE_SECOND_LINE_FONT, INITCONFIG_NAMESPACE));
                    styleXml.ExtraActionFontStyleId = (string)generalFontsNode.Element(XName.Get(TAG_EXTRA_ACTION_BUTTON_FONT, INITCONFIG_NAMESPACE));
                }
            }
            catch (Exception e)
            {
                // Callers see one exception type for every parse failure in this method and its
                // helpers.
                throw new InvalidSOAPException(e);
            }
            
            return styleXml;
        }

        private static Dictionary<string, FontStyle> ParseFontStyles(XElement fontStylesNode)
        {
            Dictionary<string, FontStyle> result = new Dictionary<string, FontStyle>();
            
            // Every child element is taken as a font style, whatever its name, and is stored under
            // its Id text.
            foreach (var fontStyleXml in fontStylesNode.Elements())
            {
                FontStyle fontStyle = new FontStyle();
                
                // Id
                string id = (string)fontStyleXml.Element(XName.Get(TAG_ID, INITCONFIG_NAMESPACE));
                
                // Size
                string fontSize = (string) fontStyleXml.Element(XName.Get(TAG_FONT_SIZE, INITCONFIG_NAMESPACE));
                if (!string.IsNullOrEmpty(fontSize))
                {
                    // Spaces are removed and case is ignored, so " normal " parses as
                    // FontSize.Normal. An unrecognised name throws and fails the whole parse.
                    fontStyle.Size = (FontSize)Enum.Parse(typeof(FontSize), fontSize.Replace(" ", ""), true);   
                }
                else
                {
                    fontStyle.Size = FontSize.Normal;
                }

                // Format
                string fontFormat = (string) fontStyleXml.Element(XName.Get(TAG_FONT_FORMAT, INITCONFIG_NAMESPACE));
                if (!string.IsNullOrEmpty(fontFormat))
                {
                    // Commas are removed as well as spaces, so a list such as "Bold, Italic" is
                    // not parsed as a combination of values. It becomes the single word
                    // "BoldItalic", which must itself name a FontFormat member.
                    fontStyle.FontFormat = (FontFormat)Enum.Parse(typeof(FontFormat), fontFormat.Replace(" ", "").Replace(",", ""), true);
                }
                else
                {
                    fontStyle.FontFormat = FontFormat.Normal;
                }

                // Color
                string colorDesc = (string) fontStyleXml.Element(XName.Get(TAG_FONT_COLOR, INITCONFIG_NAMESPACE));
                // Without a color element, TextColor keeps whatever default FontStyle gives it.
                if (!string.IsNullOrEmpty(colorDesc))
                {
                    fontStyle.TextColor = ParseColor(colorDesc);
                }
                
                // Add throws on a repeated id, and on a null id when the Id element is missing.
                // Either case aborts the whole parse.
                result.Add(id, fontStyle);
            }

            return result;
        }
        
        /// <summary>
        /// Each page-style child yields both a list style and a card style under the same id. Both
        /// dictionaries are assigned to styleXml only after every child has parsed.
        /// </summary>
        private static void ParsePageStyles(MNStyleXml styleXml, XElement pageStylesNode)
        {
            Dictionary<string, ListStyleXml> listStyles = new Dictionary<string, ListStyleXml>();
            Dictionary<string, CardStyleXml> cardStyles = new Dictionary<string, CardStyleXml>();

            foreach (var pageStyleXml in pageStylesNode.Elements())
            {
                // ColumnPercentage is required, because the int cast throws when its element is
                // missing or not an integer. WordWrap is optional and falls back to false.
                ListStyleXml listStyle = new ListStyleXml();
                CardStyleXml cardStyle = new CardStyleXml();
                
                // Id
                string id = (string)pageStyleXml.Element(XName.Get(TAG_ID, INITCONFIG_NAMESPACE));
                
                // FirstColumnPercentage
                listStyle.FirstColumnPercentage = (int)pageStyleXml.Element(XName.Get(TAG_COLUMN_PERCENTAGE, INITCONFIG_NAMESPACE));

                // WordWrap
                listStyle.AllowMultiLine = ((bool?)pageStyleXml.Element(XName.Get(TAG_MULTILINE, INITCONFIG_NAMESPACE))).GetValueOrDefault();
                
                // AlternatingColor
                string color = (string)pageStyleXml.Element(XName.Get(TAG_ALTERNATING_COLOR, INITCONFIG_NAMESPACE));
                if (!string.IsNullOrEmpty(color))
                {
                    // The alternating color is optional and uses the "R,G,B" form handled by
                    // ParseXmlColor.
                    listStyle.AlternatingColor = ParseXmlColor(color);
                }
                
                // FontStyles
                string topLeft = (string)pageStyleXml.Element(XName.Get(TAG_TOP_LEFT, INITCONFIG_NAMESPACE));
                // Missing position elements give null, which appears as an empty slot in the
                // joined string below.
                string middleLeft = (string)pageStyleXml.Element(XName.Get(TAG_MIDDLE_LEFT, INITCONFIG_NAMESPACE));
                string bottomLeft = (string)pageStyleXml.Element(XName.Get(TAG_BOTTOM_LEFT, INITCONFIG_NAMESPACE));
                
                string topRight = (string)pageStyleXml.Element(XName.Get(TAG_TOP_RIGHT, INITCONFIG_NAMESPACE));
                string middleRight = (string)pageStyleXml.Element(XName.Get(TAG_MIDDLE_RIGHT, INITCONFIG_NAMESPACE));
                string bottomRight = (string)pageStyleXml.Element(XName.Get(TAG_BOTTOM_RIGHT, INITCONFIG_NAMESPACE));
                
                // The order runs across rows, left then right, not in the order the values were
                // read. With only TopLeft "F1" and MiddleRight "F2" present, the result is
                // "F1;;;F2;;".
                listStyle.FontStyles = string.Format("{0};{1};{2};{3};{4};{5}", topLeft, topRight, middleLeft, middleRight,
                    bottomLeft, bottomRight);

                // Card captions/values
                cardStyle.CaptionFont    = (string) pageStyleXml.Element(XName.Get(TAG_CARD_CAPTION, INITCONFIG_NAMESPACE));
                // Card caption, value and group font ids are optional and null when absent.
                cardStyle.ValueFont      = (string) pageStyleXml.Element(XName.Get(TAG_CARD_VALUE, INITCONFIG_NAMESPACE));
                cardStyle.GroupFont      = (string)pageStyleXml.Element(XName.Get(TAG_CARD_GROUP, INITCONFIG_NAMESPACE));


                // Both dictionaries share the id, so a duplicate id throws on the first Add.
                listStyles.Add(id, listStyle);
                cardStyles.Add(id, cardStyle);
            }

            styleXml.CardStyles = cardStyles;
            styleXml.ListStyles = listStyles;
        }

        private static PaddingsAndSeparators ParsePaddingsAndSeparators(XElement node)
        {
            // All eight values are required. Each int cast throws on a missing element or
            // non-integer text, which fails the whole parse.
            return new PaddingsAndSeparators
            {
                ListPadding = (int)node.Element(XName.Get(TAG_LIST_PADDING, INITCONFIG_NAMESPACE)),
                ListSeparatorWidth = (int) node.Element(XName.Get(TAG_LIST_SEPARATOR_WIDTH, INITCONFIG_NAMESPACE)),

                CardPadding = (int) node.Element(XName.Get(TAG_CARD_PADDING, INITCONFIG_NAMESPACE)),
                CardItemSeparatorWidth = (int) node.Element(XName.Get(TAG_CARD_ITEM_SEPARATOR_WIDTH, INITCONFIG_NAMESPACE)),
                CardGroupSeparatorWidth = (int) node.Element(XName.Get(TAG_CARD_GROUP_SEPARATOR_WIDTH, INITCONFIG_NAMESPACE)),

                HomePadding = (int) node.Element(XName.Get(TAG_HOME_PADDING, INITCONFIG_NAMESPACE)),
                HomeItemSeparatorWidth = (int) node.Element(XName.Get(TAG_HOME_ITEM_SEPARATOR_WIDTH, INITCONFIG_NAMESPACE)),
                HomeGroupSeparatorWidth = (int) node.Element(XName.Get(TAG_HOME_GROUP_SEPARATOR_WIDTH, INITCONFIG_NAMESPACE))
            };
        }

        /// <summary>
        /// Expects decimal "R,G,B" text. "255, 128, 0" gives red 255, green 128, blue 0 and alpha
        /// 255, because byte.Parse allows surrounding spaces. Parts after the third are ignored.
        /// Fewer than three parts, or a value above 255, throws.
        /// </summary>
        private static MNColorXml ParseXmlColor(string colors)
        {
            var splittedColors = colors.Split(',');
            var red = byte.Parse(splittedColors[0]);
            var green = byte.Parse(splittedColors[1]);
            var blue = byte.Parse(splittedColors[2]);
            return new MNColorXml(red, green, blue, 255);
        }

        /// <summary>
        /// Same format and alpha as ParseXmlColor, but it builds the MNColor used by font styles
        /// instead of the MNColorXml used for list alternating colors.
        /// </summary>
        private static MNColor ParseColor(string colors)
        {
            var splittedColors = colors.Split(',');
            var red = byte.Parse(splittedColors[0]);
            var green = byte.Parse(splittedColors[1]);
            var blue = byte.Parse(splittedColors[2]);
            return new MNColor(red, green, blue, 255);
        }
        
        /// <summary>
        /// Finds a direct child only, not a deeper descendant, and returns null when it is absent.
        /// </summary>
        private static XElement GetInnerNodeByName(XElement node, string nodeName)
        {
            return node.Element(XName.Get(nodeName, INITCONFIG_NAMESPACE));
        }
    }
}

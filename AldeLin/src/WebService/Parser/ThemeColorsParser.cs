/*
 * Turns each child of the theme-colors element into an MNColor made from an area name and three
 * channel bytes, with alpha fixed at 255. The flag chooses the name format. In the new format the
 * name is an MNColorType directly; in the old format it is a ColorArea, translated through
 * ThemeManager.GetNewColorArea. Any failure is rethrown as InvalidSOAPException, so no partial
 * list is returned.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using AldeLin.Utils;
using AldeLin.ViewModelController;
using AldeLin.WebService.Exceptions;

namespace AldeLin.WebService.Parser
{
    public static class ThemeColorsParser
    {
        /// <summary>
        /// The same init-config namespace used by the other parsers for these elements.
        /// </summary>
        private static string USERKEYSELECTIONS_RATE_NAMESPACE = "urn:microsoft-dynamics-nav/xmlports/AldeLinInitConfig";

        private const string TAG_COLOR_NAME = "ColorArea";
        private const string TAG_COLOR_R = "ColorRed";
        private const string TAG_COLOR_G = "ColorGreen";
        private const string TAG_COLOR_B = "ColorBlue";
        
        public static List<MNColor> Parse(XElement soap, bool useNewColorParse)
        {
            var colors = new List<MNColor>();

            try
            {
                foreach (var item in soap.Elements())
                {
                    // The flag applies to every child, so one response cannot mix the old and new
                    // name formats.
                    var color = useNewColorParse ? ParseColor(item) : ParseOldColor(item);
                    if (color != null)
                    {
                        colors.Add(color);
                    }
                }

                return colors;
            }
            catch (Exception e)
            {
                throw new InvalidSOAPException(e);
            }
        }

        private static MNColor ParseColor(XElement item)
        {
            string ns = USERKEYSELECTIONS_RATE_NAMESPACE;

            var colorName = (string)item.Element(XName.Get(TAG_COLOR_NAME, ns));

            // The area name is matched case-insensitively. A missing name element throws in
            // Enum.Parse, and a missing channel element throws on .Value. A channel outside 0 to
            // 255 also throws.
            return new MNColor((MNColorType)Enum.Parse(typeof(MNColorType), colorName, true),
                byte.Parse(item.Element(XName.Get(TAG_COLOR_R, ns)).Value),
                byte.Parse(item.Element(XName.Get(TAG_COLOR_G, ns)).Value),
                byte.Parse(item.Element(XName.Get(TAG_COLOR_B, ns)).Value),
                255);
        }

        private static MNColor ParseOldColor(XElement item)
        {
            string ns = USERKEYSELECTIONS_RATE_NAMESPACE;

            var colorName = (string)item.Element(XName.Get(TAG_COLOR_NAME, ns));
            // The old name must match a ColorArea member; it is then mapped to its MNColorType
            // before the color is built the same way as above.
            var oldColorArea = (ColorArea)Enum.Parse(typeof(ColorArea), colorName, true);
            var mnColorType = ThemeManager.GetNewColorArea(oldColorArea);

            return new MNColor(mnColorType,
                byte.Parse(item.Element(XName.Get(TAG_COLOR_R, ns)).Value),
                byte.Parse(item.Element(XName.Get(TAG_COLOR_G, ns)).Value),
                byte.Parse(item.Element(XName.Get(TAG_COLOR_B, ns)).Value),
                255);
        }
    }
}

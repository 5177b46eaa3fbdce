/*
 * Reads logo version numbers from the first child of the given element into a LogoVersion, taking
 * the small and large values. Any failure, including a missing or non-integer value, is rethrown
 * as InvalidSOAPException.
 */
using System;
using System.Linq;
using System.Xml.Linq;
using AldeLin.Utils;
using AldeLin.WebService.Exceptions;

namespace AldeLin.WebService.Parser
{
    public static class ThemeLogosParser
    {
        private static string NAMESPACE = "urn:microsoft-dynamics-nav/xmlports/AldeLinInitConfig";

        private const string TAG_LOGO_NAME = "Logo";
        private const string TAG_LOGO_SMALL = "SmallLogoVer";
        private const string TAG_LOGO_MEDIUM = "MediumLogoVer";
        private const string TAG_LOGO_LARGE = "LargeLogoVer";

        public static LogoVersion Parse(XElement soap)
        {
            try
            {
                // First throws when there are no children, which becomes an InvalidSOAPException.
                // Any children after the first are ignored.
                var item = soap.Elements().First();
                
                return new LogoVersion
                {
                    Small = (int)item.Element(XName.Get(TAG_LOGO_SMALL, NAMESPACE)),
                    Large = (int)item.Element(XName.Get(TAG_LOGO_LARGE, NAMESPACE)),

                };
            }
            catch (Exception e)
            {
                throw new InvalidSOAPException(e);
            }
        }
    }
}

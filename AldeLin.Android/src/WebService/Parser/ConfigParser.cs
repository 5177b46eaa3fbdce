/*
 * Parses the full initial configuration response into a Config by finding one versioned result
 * element and handing each named section to its own parser. Sections are read from the fixed
 * AldeLinInitConfig namespace. Colors are read only when logos exist, and three parsers get the
 * whole result element instead of a section. Errors from section parsing are wrapped in
 * InvalidSOAPException, while errors from parsing the SOAP body itself are not.
 */
using AldeLin.Model.Configuration;
using System.Xml.Linq;
using System.Linq;
using System;
using AldeLin.WebService.Exceptions;

namespace AldeLin.WebService.Parser
{
    public static class ConfigParser
    {

        private static string INITCONFIG_NAMESPACE =
            "urn:microsoft-dynamics-nav/xmlports/AldeLinInitConfig";

        private static string TAG_INITCONFIGXML_X = "InitConfigXML{0}";
        private static string TAG_CONFIGINFO = "ConfigInfo";
        private static string TAG_USERINFO = "UserInfo";
        private static string TAG_KEYSELECTIONS = "KeySelections";
        private static string TAG_OFFLINEPAGES = "OfflinePages";
        private static string TAG_EXCHRATES = "ExchRates";
        private static string TAG_LOGOS = "Logos";
        private static string TAG_COLORS = "Colors";
        private static string TAG_APPICON = "Icons";

        public static Config Parse(string soap, int version)
        {
            var config = new Config();
            // Body parsing sits outside the try, so its exceptions reach the caller unwrapped.
            XElement body = ParserBase.ParseBody(soap);

            try
            {
                // The result tag carries the version number, so version 3 looks for
                // InitConfigXML3. If no such element exists, this is null, the next lookup throws,
                // and the error ends as InvalidSOAPException.
                XElement initconfigXml = ParserBase.GetResultElements(string.Format(TAG_INITCONFIGXML_X, version), body).FirstOrDefault();

                XElement configInfo = GetInnerNodeByName(initconfigXml, TAG_CONFIGINFO);
                config.ConfigInfo = ConfigInfoParser.Parse(configInfo);

                XElement userInfo = GetInnerNodeByName(initconfigXml, TAG_USERINFO);
                config.UserInfo = UserInfoParser.Parse(userInfo);

                XElement keySelections = GetInnerNodeByName(initconfigXml, TAG_KEYSELECTIONS);
                config.UserKeySelections = UserKeySelectionParser.Parse(keySelections);

                XElement offlinePages = GetInnerNodeByName(initconfigXml, TAG_OFFLINEPAGES);
                config.OfflinePages = OfflinePageParser.Parse(offlinePages);

                XElement exchRates = GetInnerNodeByName(initconfigXml, TAG_EXCHRATES);
                config.ExchangeRates = ExchangeRateParser.Parse(exchRates);

                XElement logos = GetInnerNodeByName(initconfigXml, TAG_LOGOS);
                // Theme colors are parsed only when a Logos section is present; without it,
                // neither LogoVersions nor ThemeColors is assigned here.
                if (logos != null)
                {
                    config.LogoVersions = ThemeLogosParser.Parse(logos);
                    XElement colors = GetInnerNodeByName(initconfigXml, TAG_COLORS);
                    if (colors != null)
                    {
                        config.ThemeColors = ThemeColorsParser.Parse(colors);
                    }
                }
                // These three parsers receive the whole result element instead of a named child.
                config.NoSeries = NoSeriesParser.Parse(initconfigXml);
                config.FlowFilters = FlowFilterParser.Parse(initconfigXml);
                config.GeneralSettings = GeneralSettingParser.Parse(initconfigXml);

                XElement appIcon = GetInnerNodeByName(initconfigXml, TAG_APPICON);
                config.AppIcon = AppIconParser.Parse(appIcon);
            }
            catch (Exception e)
            {
                throw new InvalidSOAPException(e);
            }
            return config;
        }

        private static XElement GetInnerNodeByName(XElement node, string nodeName)
        {
            XElement innerNode = node.Element(XName.Get(nodeName, INITCONFIG_NAMESPACE));

            return innerNode;
        }
    }
}

/*
 * Builds a Config from the init-config response, which arrives as SOAP or as JSON-wrapped XML.
 * Parse takes the versioned "InitConfigXML{n}" result element from the SOAP body. ParseJson
 * unwraps the XML text from the JSON value and loads it with character checking turned off. Both
 * then call ParseInitConfigNode, which fetches named child sections in the init-config namespace
 * and hands each to its own parser, with ConfigInfo parsed first because the colors step reads its
 * add-on version.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using AldeLin.Model.Configuration;
using AldeLin.Utils;
using AldeLin.WebService.Exceptions;

namespace AldeLin.WebService.Parser
{
    public static class ConfigParser
    {
        const string INITCONFIG_NAMESPACE = "urn:microsoft-dynamics-nav/xmlports/AldeLinInitConfig";
        /// <summary>
        /// Formatted with the requested version, e.g. version 3 gives "InitConfigXML3".
        /// </summary>
        const string TAG_INITCONFIGXML_X = "InitConfigXML{0}";
        const string TAG_CONFIGINFO = "ConfigInfo";
        const string TAG_USERINFO = "UserInfo";
        const string TAG_KEYSELECTIONS = "KeySelections";
        const string TAG_OFFLINEPAGES = "OfflinePages";
        const string TAG_EXCHRATES = "ExchRates";
        const string TAG_LOGOS = "Logos";
        const string TAG_COLORS = "Colors";
        const string TAG_APPICON = "Icons";
        const string TAG_FEATURES = "Features";
        const string TAG_STYLES = "Skin"; 

        public static Config Parse(string soap, int version)
        {
            Trace.LogDebug("InitConfig:\n" + soap);
            var config = new Config();
            var body = ParserBase.ParseBody(soap);

            try
            {
                // FirstOrDefault yields null when no element matches; that null then fails inside
                // ParseInitConfigNode and is reported as InvalidSOAPException.
                ParseInitConfigNode(ParserBase.GetResultElements(string.Format(TAG_INITCONFIGXML_X, version), body).FirstOrDefault(), config);
            }
            catch (Exception e)
            {
                throw new InvalidSOAPException(e);
            }
            
            return config;
        }

        private static void ParseInitConfigNode(XElement initConfigNode, Config config)
        {
            XElement configinfoelem = GetInnerNodeByName(initConfigNode, TAG_CONFIGINFO);
            config.ConfigInfo = ConfigInfoParser.Parse(configinfoelem);

            XElement userinfoelem = GetInnerNodeByName(initConfigNode, TAG_USERINFO);
            config.UserInfo = UserInfoParser.Parse(userinfoelem);

            XElement keyselectionelem = GetInnerNodeByName(initConfigNode, TAG_KEYSELECTIONS);
            config.UserKeySelections = UserKeySelectionParser.Parse(keyselectionelem);

            XElement offlinepageselem = GetInnerNodeByName(initConfigNode, TAG_OFFLINEPAGES);
            config.OfflinePages = OfflinePageParser.Parse(offlinepageselem);

            XElement exchratelem = GetInnerNodeByName(initConfigNode, TAG_EXCHRATES);
            config.ExchangeRates = ExchangeRateParser.Parse(exchratelem);
            
            XElement logoselem = GetInnerNodeByName(initConfigNode, TAG_LOGOS);
            // Colors are read only when a Logos section is present, and the add-on version decides
            // whether the colors parser treats the newer color set as available.
            if (logoselem != null )
            {
                config.LogoVersions = ThemeLogosParser.Parse(logoselem);
                XElement colorselem = GetInnerNodeByName(initConfigNode, TAG_COLORS);
                if(colorselem!=null)
                    config.ThemeColors = ThemeColorsParser.Parse(colorselem, AddonVersionHelper.IsNewColorsAvailable(config.ConfigInfo.AddonVersion));
            }


            // These three parsers get the whole init-config node rather than a single child
            // section.
            config.NoSeries = NoSeriesParser.Parse(initConfigNode);
            config.FlowFilters = FlowFilterParser.Parse(initConfigNode);
            config.GeneralSettings = GeneralSettingParser.Parse(initConfigNode);

            var appIconXml = GetInnerNodeByName(initConfigNode, TAG_APPICON);
            config.AppIcon = AppIconParser.Parse(appIconXml);

            var featuresXml = GetInnerNodeByName(initConfigNode, TAG_FEATURES);
            config.Features = FeatureParser.Parse(featuresXml);

            var skinXml = GetInnerNodeByName(initConfigNode, TAG_STYLES);
            // Skin is optional; without it config.Style keeps its default.
            if (skinXml != null)
                config.Style = StyleParser.Parse(skinXml);
        }

        private static XElement GetInnerNodeByName(XElement node, string nodeName)
        {
            return node.Element(XName.Get(nodeName, INITCONFIG_NAMESPACE));
        }

        public static Config ParseJson(string response, int version)
        {
            var table = FunctionResultParser.ParseJsonValue(response);
            Trace.LogDebug("InitConfig:\n" + table);
            var config = new Config();

            var jsonReader = new StringReader(table);
            var settings = new XmlReaderSettings();
            // CheckCharacters off lets the reader accept characters outside the XML character
            // range, and whitespace-only nodes are dropped; exceptions on this path are not
            // wrapped in InvalidSOAPException.
            settings.CheckCharacters = false;
            settings.IgnoreWhitespace = true;
            using (var reader = XmlReader.Create(jsonReader, settings))
            {
                var xdoc = XDocument.Load(reader);
                ParseInitConfigNode(xdoc.Root, config);
            }

            return config;
        }
    }
}

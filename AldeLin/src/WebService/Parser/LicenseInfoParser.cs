/*
 * Reads license details from either a SOAP reply or a JSON reply whose "value" text is XML, and
 * both paths end in ParseLicenseInfoNode. Every field is an optional string in the license-info
 * namespace, so a missing or differently namespaced element gives null.
 */
using AldeLin.Model.AldeLinConfiguration;
using AldeLin.WebService.Exceptions;
using System;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;

namespace AldeLin.WebService.Parser
{
    public static class LicenseInfoParser
    {
        private const string TAG_SERIALNO = "SerialNo";
        private const string TAG_ACTIVEDEVICENO = "ActiveDeviceNo";
        private const string TAG_LICENSEKEY = "LicenseKey";
        private const string TAG_PARTNERSERIALNO = "PartnerSerialNo";
        private const string TAG_PARTNERLICENSEKEY = "PartnerLicenseKey";
        private const string TAG_ADDON_VERSION = "AddonVersion";
        private const string TAG_NAV_VERSION = "NAVVersion";
        private const string NS = "urn:microsoft-dynamics-nav/xmlports/AldeLinLicenseInfo";


        public static AldeLinLicenseInfo Parse(string soap)
        {
            XElement rootElement = ParserBase.ParseBody(soap);
            try
            {
                // The license node is the first child of the parsed body's first child.
                return ParseLicenseInfoNode(rootElement.Elements().First().Elements().First(),
                    NS);
            }
            catch (Exception e)
            {
                throw new InvalidSOAPException(e);
            }
        }

        private static AldeLinLicenseInfo ParseLicenseInfoNode(XElement rootElement, string ns)
        {
            return new AldeLinLicenseInfo()
            {
                SerialNo = (string)rootElement.Element(XName.Get(TAG_SERIALNO, ns)),
                ActiveDeviceNo = (string)rootElement.Element(XName.Get(TAG_ACTIVEDEVICENO, ns)),
                LicenseKey = (string) rootElement.Element(XName.Get(TAG_LICENSEKEY, ns)),
                PartnerLicenseKey = (string)rootElement.Element(XName.Get(TAG_PARTNERLICENSEKEY, ns)),
                PartnerSerialNo = (string) rootElement.Element(XName.Get(TAG_PARTNERSERIALNO, ns)),
                AddonVersion = (string) rootElement.Element(XName.Get(TAG_ADDON_VERSION, ns)),
                NAVVersion =  (string) rootElement.Element(XName.Get(TAG_NAV_VERSION, ns))
            };
        }

        public static AldeLinLicenseInfo ParseJson(string json)
        {
            StringReader sr =new StringReader(FunctionResultParser.ParseJsonValue(json));

            XmlReaderSettings readerSettings = new XmlReaderSettings();
            // CheckCharacters is off so characters that are illegal in XML, such as control
            // characters in field text, do not stop the load.
            readerSettings.CheckCharacters = false;
            using (XmlReader reader = XmlReader.Create(sr, readerSettings))
            {
                // Elements().First() on the document is its root, so the value XML's root must
                // itself be the license node. XML errors here are not wrapped as
                // InvalidSOAPException, and an empty value fails to load.
                return ParseLicenseInfoNode(XDocument.Load(reader).Elements().First(), NS);
            }
        }
    }
}

/*
 * Turns a SOAP license-info response into an AldeLinLicenseInfo. ParserBase.ParseBody supplies the
 * body, and the record is taken as the first child of the body's first child. Each property is
 * then read from the element with the matching tag name in the namespace held in ns.
 */
using System;
using System.Linq;
using System.Xml.Linq;
using AldeLin.Model;
using AldeLin.Model.Configuration;
using AldeLin.WebService.Exceptions;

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

        public static AldeLinConfiguration.AldeLinLicenseInfo Parse(string soap)
        {
            string ns = "urn:microsoft-dynamics-nav/xmlports/AldeLinLicenseInfo";
            // ParseBody runs outside the try, so its exceptions are not wrapped in
            // InvalidSOAPException.
            var body = ParserBase.ParseBody(soap);
            try
            {
                // An empty body or wrapper makes First throw, and the catch turns that into
                // InvalidSOAPException.
                var licenseInfo = body.Elements().First().Elements().First();
                // Casting a missing element to string yields null, so an absent tag leaves its
                // property null instead of failing.
                return new AldeLinConfiguration.AldeLinLicenseInfo
                {
                    SerialNo = (string)licenseInfo.Element(XName.Get(TAG_SERIALNO, ns)),
                    ActiveDeviceNo = (string)licenseInfo.Element(XName.Get(TAG_ACTIVEDEVICENO, ns)),
                    LicenseKey = (string)licenseInfo.Element(XName.Get(TAG_LICENSEKEY, ns)),
                    PartnerLicenseKey = (string)licenseInfo.Element(XName.Get(TAG_PARTNERLICENSEKEY, ns)),
                    PartnerSerialNo = (string)licenseInfo.Element(XName.Get(TAG_PARTNERSERIALNO, ns)),
                    AddonVersion = (string)licenseInfo.Element(XName.Get(TAG_ADDON_VERSION, ns)),
                    NAVVersion = (string)licenseInfo.Element(XName.Get(TAG_NAV_VERSION, ns))
                };
            }
            catch (Exception ex)
            {
                throw new InvalidSOAPException(ex);
            }
        }
    }
}

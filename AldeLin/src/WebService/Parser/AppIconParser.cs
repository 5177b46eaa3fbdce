/*
 * Reads an icon version number and availability flag from an XML element in the AldeLinInitConfig
 * namespace into an AppIcon.
 */
using System;
using System.Xml.Linq;
using AldeLin.WebService;
using AldeLin.Model.Configuration;

namespace AldeLin.WebService.Parser
{
    public static class AppIconParser
    {
        private static string NAMESPACE = "urn:microsoft-dynamics-nav/xmlports/AldeLinInitConfig";
        private const string TAG_ICON_NAME = "Icons";


        private const string TAG_ICON_AVALIABLE = "Available";
        private const string TAG_ICON_VERSION = "Version";

        public static AppIcon Parse(XElement soap)
        {
            // A missing element gives a default AppIcon instead of an error.
            if (soap == null)
                return new AppIcon();
            try

            {
                // Both casts throw on a missing or malformed child, and the catch turns that into
                // InvalidSOAPException.
                return new AppIcon()
                {
                    Version = (int)soap.Element(XName.Get(TAG_ICON_VERSION, NAMESPACE)),
                    Available = (bool)soap.Element(XName.Get(TAG_ICON_AVALIABLE, NAMESPACE))
                };
            }
            catch (Exception e)
            {
                throw new Exceptions.InvalidSOAPException(e);
            }
        }
    }
}

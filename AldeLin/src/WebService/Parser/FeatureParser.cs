using AldeLin.Model;
using AldeLin.Utils;
using AldeLin.WebService.Exceptions;
using System;
using System.Collections.Generic;
using System.Xml.Linq;

namespace AldeLin.WebService.Parser
{
    /// <summary>
    /// Collects the enabled features listed as Feature elements.
    /// </summary>
    public static class FeatureParser
    {
        private static string TAG_FEATURE = "Feature";

        /// <summary>
        /// A null input gives an empty list, and elements with other names are ignored.
        /// </summary>
        public static List<MNFeature> Parse(XElement soap)
        {
            List<MNFeature> mnFeatures = new List<MNFeature>();

            if(soap == null)
            {
                return mnFeatures;
            }

            try
            {
                AldeLinEnumParser<MNFeature> enumParser = new AldeLinEnumParser<MNFeature>();
                foreach (XElement element in soap.Elements())
                {
                    if (element.Name.LocalName == TAG_FEATURE)
                    {
                        // RFID is the fallback for values that cannot be mapped, so an RFID result
                        // is kept only when the value still maps to RFID under a different fallback.
                        var mnFeature = enumParser.Parse(element.Value, MNFeature.RFID);
                        if (mnFeature != MNFeature.RFID || enumParser.Parse(element.Value, ~MNFeature.RFID) == MNFeature.RFID)
                        {
                            mnFeatures.Add(mnFeature);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                throw new InvalidSOAPException(e);
            }

            return mnFeatures;
        }
    }
}

using System.Collections.Generic;
using Com.Zebra.Rfid.Api3;
namespace RentaLix
{
    /// <summary>
    ///  This Class is used to get Region Information
    /// </summary>
    public class RegionInformation
    {
        AppEngineAndroid appEngineAndroid;
        int id;
        private string regionCode;
        private string regionName;
        private List<string> supportedChannels;

        /// <summary>
        /// Only the code and name are copied. Channels are fetched later with the stored code.
        /// </summary>
        internal RegionInformation(Com.Zebra.Rfid.Api3.RegionInfo regionInfo, AppEngineAndroid appEngineAndroid)
        {
            this.appEngineAndroid = appEngineAndroid;
            this.regionCode = regionInfo.RegionCode;
            this.regionName = regionInfo.Name;
        }

        /// <summary>
        /// To get Regional Code (ISO 3166-1 codes)
        /// </summary>
        public string RegionCode
        {
            get
            {
                return regionCode;
            }
        }
        /// <summary>
        /// To get Region Code name
        /// </summary>
        public string RegionName
        {
            get
            {
                return regionName;
            }
        }

        /// <summary>
        ///  To get Hopping channelsespecified by region
        /// </summary>
        /// <returns>returns list of SupportedChannel</returns>
        public List<string> SupportedChannels
        {
            get
            {

                // Cached after the first fetch. An empty list is cached as well, so it is never
                // fetched again.
                if (supportedChannels == null)
                {
                    supportedChannels = GetSupportedChannels(regionCode);
                }
                return supportedChannels;
            }
        }

        /// <summary>
        /// Get Supported channels for the give region name.
        /// </summary>
        /// <param name="regionCode">Region code for which channels are to be fetched</param>
        /// <returns>returns List of supported channels for the given regioncode</returns>
        public List<string> GetSupportedChannels(string regionCode)
        {
            List<string> list = new List<string>();
            Com.Zebra.Rfid.Api3.RegionInfo regionInfo = appEngineAndroid.GetRegionInfo(regionCode);
            if (regionInfo != null && regionInfo.IsHoppingConfigurable && regionInfo.GetSupportedChannels().Length > 0)
            {
                string[] channels = regionInfo.GetSupportedChannels();
                if (channels != null && channels.Length > 0)
                {
                    foreach (string channel in channels)
                    {
                        list.Add(channel);
                    }
                }

            }
            return list;
        }
    }
}

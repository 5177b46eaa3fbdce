namespace RentaLix
{
    /// <summary>
    /// This Holds Regulatory Configurations
    /// </summary>
    public class RegulatoryConfig
    {
        private string regionCode;
        private object[] enableChannels;
        /// <summary>
        /// HoppingConfig is not read or written by Configuration's mapping to the reader.
        /// </summary>
        private HoppingConfig hoppingConfig;
        private bool hoppingOn;


        /// <summary>
        /// To get/set Region Code
        /// </summary>
        public string RegionCode
        {
            get
            {
                return regionCode;
            }
            set
            {
                this.regionCode = value;
            }
        }

        /// <summary>
        /// To get/set Hopping Configurations.
        /// </summary>
        public HoppingConfig HoppingConfig
        {
            get
            {
                return hoppingConfig;
            }
            set
            {
                this.hoppingConfig = value;
            }
        }

        /// <summary>
        /// To set True if region has multiple frequency channels to hop between 
        /// </summary>
        public bool HoppingOn
        {
            get
            {
                return hoppingOn;
            }
            set
            {
                this.hoppingOn = value;
            }
        }

        /// <summary>
        /// To set Channel IDs that are to be enabled.
        /// </summary>
        public object[] EnableChannels
        {
            get
            {
                return enableChannels;
            }
            set
            {
                this.enableChannels = value;
            }
        }
    }
}

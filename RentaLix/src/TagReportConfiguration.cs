namespace RentaLix
{
    /// <summary>
    /// This Class is to hold tag report configuration containig fields to be enabled on tag
    /// </summary>
    public class TagReportConfiguration
    {
        private bool firstSeenTime;
        private bool lastSeenTime;
        private bool pc;
        private bool rssi;
        private bool phase;
        private bool channelIdx;
        private bool tagSeenCount;

        /// <summary>
        /// To set Boolean to report FirstSeenTime timestamp field
        /// </summary>
        public bool FirstSeenTime
        {
            get
            {
                return firstSeenTime;
            }
            set
            {
                firstSeenTime = value;
            }
        }

        /// <summary>
        /// To set Boolean to report LastSeenTimestamp field
        /// </summary>
        public bool LastSeenTime
        {
            get
            {
                return lastSeenTime;
            }
            set
            {
                lastSeenTime = value;
            }
        }

        /// <summary>
        /// To set Boolean to report PC value field
        /// </summary>
        public bool Pc
        {
            get
            {
                return pc;
            }
            set
            {
                pc = value;
            }
        }

        /// <summary>
        /// To set Boolean to report Peak RSSI of the tag field
        /// </summary>
        public bool Rssi
        {
            get
            {
                return rssi;
            }
            set
            {
                rssi = value;
            }
        }

        /// <summary>
        /// To set Boolean to report Phase Information of the tag field
        /// </summary>
        public bool Phase
        {
            get
            {
                return phase;
            }
            set
            {
                phase = value;
            }
        }

        /// <summary>
        /// To set Boolean to report Channel Index of the tag field
        /// </summary>
        public bool ChannelIdx
        {
            get
            {
                return channelIdx;
            }
            set
            {
                channelIdx = value;
            }
        }

        /// <summary>
        /// To set Boolean to report Tag Seen Count 
        /// </summary>
        public bool TagSeenCount
        {
            get
            {
                return tagSeenCount;
            }
            set
            {
                tagSeenCount = value;
            }
        }

    }
}

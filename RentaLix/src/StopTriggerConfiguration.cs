namespace RentaLix
{
    /// <summary>
    /// This Holds Stop Trigger Configurations 
    /// </summary>
    public class StopTriggerConfiguration
    {
        private bool stopOnHandheldTrigger;
        private TriggerType triggerType;
        private bool stopOnTagCount;
        private int stopTagCount;
        private bool stopOnTimeout;
        private int stopTimeout;
        private bool stopOnInventoryCount;
        private int stopInventoryCount;
        private bool stopOnAccessCount;
        private int stopAccessCount;
        /// <summary>
        /// This value is not used by Configuration. Duration stop uses StopTimeout instead.
        /// </summary>
        private int durationMilliSecond;

        /// <summary>
        /// To set Stop On Handheld Trigger. 
        /// </summary>
        public bool StopOnHandheldTrigger
        {
            get
            {
                return stopOnHandheldTrigger;
            }
            set
            {
                stopOnHandheldTrigger = value;
            }
        }

        /// <summary>
        /// To Set Trigger Type 
        /// <para><c>TriggerType.PRESS</c>- Press Trigger To start Operation </para>
        /// <para><c>TriggerType.RELEASE</c>- Release Trigger To start Operation </para>
        /// </summary>
        public TriggerType TriggerType
        {
            get
            {
                return triggerType;
            }
            set
            {
                triggerType = value;
            }
        }

        /// <summary>
        /// To Set StopOnTagCount
        /// </summary>
        public bool StopOnTagCount
        {
            get
            {
                return stopOnTagCount;
            }
            set
            {
                stopOnTagCount = value;
            }
        }

        /// <summary>
        /// To configure Stop trigger on tag count
        /// </summary>
        public int StopTagCount
        {
            get
            {
                return stopTagCount;
            }
            set
            {
                stopTagCount = value;
            }
        }

        /// <summary>
        /// To Set StopOnTimeout
        /// </summary>
        public bool StopOnTimeout
        {
            get
            {
                return stopOnTimeout;
            }
            set
            {
                stopOnTimeout = value;
            }
        }

        /// <summary>
        ///  To configure Stop trigger on trigger timeout
        /// </summary>
        public int StopTimeout
        {
            get
            {
                return stopTimeout;
            }
            set
            {
                stopTimeout = value;
            }
        }

        /// <summary>
        ///  To Set StopOnInventoryCount
        /// </summary>
        public bool StopOnInventoryCount
        {
            get
            {
                return stopOnInventoryCount;
            }
            set
            {
                stopOnInventoryCount = value;
            }
        }

        /// <summary>
        /// To configure Stop Trigger on inventory count.
        /// </summary>
        public int StopInventoryCount
        {
            get
            {
                return stopInventoryCount;
            }
            set
            {
                stopInventoryCount = value;
            }
        }

        /// <summary>
        /// To Set True to configure Stop Trigger on Access count.
        /// </summary>
        public bool StopOnAccessCount
        {
            get
            {
                return stopOnAccessCount;
            }
            set
            {
                stopOnAccessCount = value;
            }
        }

        /// <summary>
        ///  To configure Stop Trigger on access count
        /// </summary>
        public int StopAccessCount
        {
            get
            {
                return stopAccessCount;
            }
            set
            {
                stopAccessCount = value;
            }
        }
        /// <summary>
        /// To configure Stop Trigger on Duration.
        /// </summary>
        public int DurationMilliSecond
        {
            get
            {
                return durationMilliSecond;
            }
            set
            {
                durationMilliSecond = value;
            }
        }

    }

}

namespace RentaLix
{
    /// <summary>
    /// This Holds Start Trigger Configurations
    /// </summary>
    public class StartTriggerConfiguration
    {

        private bool startOnHandheldTrigger;
        private TriggerType triggerType;
        private int startDelay;
        private bool repeatMonitoring;


        /// <summary>
        /// To set True to start operation on Handheld trigger only
        /// </summary>
        public bool StartOnHandheldTrigger
        {
            get
            {
                return startOnHandheldTrigger;
            }
            set
            {
                startOnHandheldTrigger = value;
            }
        }

        /// <summary>
        /// To configure trigger type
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
        /// To set Periodic delay.
        /// </summary>
        public int StartDelay
        {
            get
            {
                return startDelay;
            }
            set
            {
                startDelay = value;
            }
        }

        /// <summary>
        /// To set True to enable repeat monitoring 
        /// </summary>
        public bool RepeatMonitoring
        {
            get
            {
                return repeatMonitoring;
            }
            set
            {
                repeatMonitoring = value;
            }
        }

    }

}

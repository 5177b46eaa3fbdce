using Com.Zebra.Rfid.Api3;

namespace RentaLix
{
    /// <summary>
    /// This class holds the Battery event data 
    /// <para> ie, Battery Charging status and its Powerlevel </para>
    /// </summary>
    public class BatteryEvent
    {
        private int powerLevel;
        private bool charging;
        private string eventStatus;

        private BatteryEvent()
        {

        }

        /// <summary>
        /// To get Battery Power level
        /// </summary>
        public int PowerLevel
        {
            get
            {
                return powerLevel;
            }
            set
            {
                powerLevel = value;
            }
        }

        /// <summary>
        /// To set Battery charging status
        /// </summary>
        public bool Charging
        {
            get
            {
                return charging;
            }
            set
            {
                charging = value;
            }
        }

        /// <summary>
        /// To get Event status
        /// </summary>
        public string EventStatus
        {
            get
            {
                return eventStatus;
            }
            set
            {
                eventStatus = value;
            }
        }
    }

    /// <summary>
    /// This class holds the Operation EndSummary Event Data
    /// <para>ie, Total Rounds, Time and Tags</para>
    /// </summary>
    
    public class OperationEndSummaryEvent
    {
        private long totalTime;
        private int totalTags;
        private int totalRounds;

        private OperationEndSummaryEvent()
        {
        }

        /// <summary>
        /// To get/set Total Time
        /// </summary>
        public long TotalTime
        {
            get
            {
                return totalTime;
            }
            set
            {
                totalTime = value;
            }
        }

        /// <summary>
        /// To get/set total Tags
        /// </summary>
        public int TotalTags
        {
            get
            {
                return totalTags;
            }
            set
            {
                totalTags = value;
            }
        }

        /// <summary>
        /// To set/get Total Rounds
        /// </summary>
        public int TotalRounds
        {
            get
            {
                return totalRounds;
            }
            set
            {
                totalRounds = value;
            }
        }

        /// <summary>
        /// TotalTime is taken from TotalTimeuS, so the value is in microseconds. For example,
        /// 2500000 is 2.5 seconds.
        /// </summary>
        public static OperationEndSummaryEvent CreateFromEndSummaryReport(Com.Zebra.Rfid.Api3.RfidStatusEvents rfidStatusEvents)
        {
            OperationEndSummaryEvent endSummaryEvent = new OperationEndSummaryEvent();
            endSummaryEvent.totalTime = rfidStatusEvents.StatusEventData.OperationEndSummaryData.TotalTimeuS;
            endSummaryEvent.totalTags = rfidStatusEvents.StatusEventData.OperationEndSummaryData.TotalTags;
            endSummaryEvent.totalRounds = rfidStatusEvents.StatusEventData.OperationEndSummaryData.TotalRounds;
            return endSummaryEvent;
        }
    }

    /// <summary>
    /// This class holds the Temperature Event Information 
    /// </summary>
    public class TemperatureEvent
    {
        private string eventCause;
        private int systemTemprature;
        private int radioTemprature;

        private TemperatureEvent()
        {

        }

        /// <summary>
        /// To get/set Event Cause
        /// </summary>
        public string EventCause
        {
            get
            {
                return eventCause;
            }
            set
            {
                eventCause = value;
            }
        }

        /// <summary>
        /// To get/set System Temrature
        /// </summary>
        public int SystemTemprature
        {
            get
            {
                return systemTemprature;
            }
            set
            {
                systemTemprature = value;
            }
        }

        /// <summary>
        /// To get/setRadio Temperature
        /// </summary>
        public int RadioTemprature
        {
            get
            {
                return radioTemprature;
            }
            set
            {
                radioTemprature = value;
            }
        }
    }

    /// <summary>
    /// This class holds Database Event
    /// </summary>
    public class DatabaseEvent
    {
        private string databaseStatus;
        private int entriesUsed;
        private int entriesRemaining;

        private DatabaseEvent()
        {
        }

        /// <summary>
        /// To get/set Entries Used
        /// </summary>
        public int EntriesUsed
        {
            get
            {
                return entriesUsed;
            }
            set
            {
                entriesUsed = value;
            }
        }

        /// <summary>
        /// To get/set Entries Remaining
        /// </summary>
        public int EntriesRemaining
        {
            get
            {
                return entriesRemaining;
            }
            set
            {
                entriesRemaining = value;
            }
        }

        /// <summary>
        /// To get/set Database status
        /// </summary>
        public string DatabaseStatus
        {
            get
            {
                return databaseStatus;
            }
            set
            {
                databaseStatus = value;
            }
        }
    }

}

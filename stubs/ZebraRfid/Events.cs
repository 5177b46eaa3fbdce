// Stand-in for the event data of the Zebra RFID API3 SDK (Com.Zebra.Rfid.Api3): the tag data of a read event and the
// status events (inventory start/stop, trigger, end summary, disconnection).
namespace Com.Zebra.Rfid.Api3
{
    public class TagData
    {
        public string TagID { get; internal set; }
        public short PC { get; internal set; }
        public short PeakRSSI { get; internal set; }
        public short Phase { get; internal set; }
        public short ChannelIndex { get; internal set; }
        public short TagSeenCount { get; internal set; }
        public bool IsContainsLocationInfo { get; internal set; }
        public LocationInfo LocationInfo { get; internal set; }
    }

    public class LocationInfo
    {
        /// <summary>How close the located tag is, 0 (far) to 100 (at the antenna).</summary>
        public short RelativeDistance { get; internal set; }
    }

    public class ReadEventData
    {
        public TagData TagData { get; internal set; }
    }

    public class RfidReadEvents
    {
        internal RfidReadEvents(TagData tagData)
        {
            ReadEventData = new ReadEventData { TagData = tagData };
        }

        public ReadEventData ReadEventData { get; }
    }

    public class HandheldTriggerEventData
    {
        public HANDHELD_TRIGGER_EVENT_TYPE HandheldEvent { get; internal set; }
    }

    public class OperationEndSummaryData
    {
        public int TotalRounds { get; internal set; }
        public int TotalTags { get; internal set; }
        public long TotalTimeuS { get; internal set; }
    }

    public class StatusEventData
    {
        public STATUS_EVENT_TYPE StatusEventType { get; internal set; }
        public HandheldTriggerEventData HandheldTriggerEventData { get; internal set; }
        public OperationEndSummaryData OperationEndSummaryData { get; internal set; }
    }

    public class RfidStatusEvents
    {
        internal RfidStatusEvents(StatusEventData data)
        {
            StatusEventData = data;
        }

        public StatusEventData StatusEventData { get; }
    }

    public interface IRfidEventsListener : Android.Runtime.IJavaObject
    {
        void EventReadNotify(RfidReadEvents readEvents);
        void EventStatusNotify(RfidStatusEvents statusEvents);
    }
}

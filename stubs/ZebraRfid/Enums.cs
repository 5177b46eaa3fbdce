// Stand-in for the Java enum classes of the Zebra RFID API3 SDK (Com.Zebra.Rfid.Api3): each value is one shared object,
// compared by reference as the bound Java enums are.
namespace Com.Zebra.Rfid.Api3
{
    /// <summary>
    /// Unlike the bound Java enums, which derive from Java.Lang.Enum and offer static Values() and
    /// ValueOf(), this base holds only a name and its ToString; nothing here lists a type's values
    /// or looks one up by name.
    /// </summary>
    public abstract class JavaEnum
    {
        protected JavaEnum(string name)
        {
            Name = name;
        }

        public string Name { get; }

        public override string ToString() => Name;
    }

    public sealed class ENUM_TRANSPORT : JavaEnum
    {
        ENUM_TRANSPORT(string name) : base(name) { }
        public static readonly ENUM_TRANSPORT ServiceSerial = new ENUM_TRANSPORT("SERVICE_SERIAL"), Bluetooth = new ENUM_TRANSPORT("BLUETOOTH");
    }

    public sealed class ENUM_TRIGGER_MODE : JavaEnum
    {
        ENUM_TRIGGER_MODE(string name) : base(name) { }
        public static readonly ENUM_TRIGGER_MODE RfidMode = new ENUM_TRIGGER_MODE("RFID_MODE");
    }

    public sealed class BATCH_MODE : JavaEnum
    {
        BATCH_MODE(string name) : base(name) { }
        public static readonly BATCH_MODE Auto = new BATCH_MODE("AUTO"), Enable = new BATCH_MODE("ENABLE"), Disable = new BATCH_MODE("DISABLE");
    }

    public sealed class UNIQUE_TAG_REPORT_SETTING : JavaEnum
    {
        UNIQUE_TAG_REPORT_SETTING(string name) : base(name) { }
        public static readonly UNIQUE_TAG_REPORT_SETTING Enable = new UNIQUE_TAG_REPORT_SETTING("ENABLE"), Disable = new UNIQUE_TAG_REPORT_SETTING("DISABLE");
    }

    public sealed class TAG_FIELD : JavaEnum
    {
        TAG_FIELD(string name) : base(name) { }
        public static readonly TAG_FIELD Pc = new TAG_FIELD("PC"), PeakRssi = new TAG_FIELD("PEAK_RSSI"), PhaseInfo = new TAG_FIELD("PHASE_INFO"),
            ChannelIndex = new TAG_FIELD("CHANNEL_INDEX"), TagSeenCount = new TAG_FIELD("TAG_SEEN_COUNT"),
            FirstSeenTimeStamp = new TAG_FIELD("FIRST_SEEN_TIME_STAMP"), LastSeenTimeStamp = new TAG_FIELD("LAST_SEEN_TIME_STAMP");
    }

    public sealed class HANDHELD_TRIGGER_EVENT_TYPE : JavaEnum
    {
        HANDHELD_TRIGGER_EVENT_TYPE(string name) : base(name) { }
        public static readonly HANDHELD_TRIGGER_EVENT_TYPE HandheldTriggerPressed = new HANDHELD_TRIGGER_EVENT_TYPE("HANDHELD_TRIGGER_PRESSED"),
            HandheldTriggerReleased = new HANDHELD_TRIGGER_EVENT_TYPE("HANDHELD_TRIGGER_RELEASED");
    }

    public sealed class INVENTORY_STATE : JavaEnum
    {
        INVENTORY_STATE(string name) : base(name) { }
        public static readonly INVENTORY_STATE InventoryStateA = new INVENTORY_STATE("INVENTORY_STATE_A"), InventoryStateB = new INVENTORY_STATE("INVENTORY_STATE_B"),
            InventoryStateAbFlip = new INVENTORY_STATE("INVENTORY_STATE_AB_FLIP");
    }

    public sealed class SL_FLAG : JavaEnum
    {
        SL_FLAG(string name) : base(name) { }
        public static readonly SL_FLAG SlAll = new SL_FLAG("SL_ALL"), SlFlagAsserted = new SL_FLAG("SL_FLAG_ASSERTED"), SlFlagDeasserted = new SL_FLAG("SL_FLAG_DEASSERTED");
    }

    public sealed class SESSION : JavaEnum
    {
        SESSION(string name) : base(name) { }
        public static readonly SESSION SessionS0 = new SESSION("SESSION_S0"), SessionS1 = new SESSION("SESSION_S1"), SessionS2 = new SESSION("SESSION_S2"), SessionS3 = new SESSION("SESSION_S3");
    }

    public sealed class START_TRIGGER_TYPE : JavaEnum
    {
        START_TRIGGER_TYPE(string name) : base(name) { }
        public static readonly START_TRIGGER_TYPE StartTriggerTypeImmediate = new START_TRIGGER_TYPE("START_TRIGGER_TYPE_IMMEDIATE"),
            StartTriggerTypeHandheld = new START_TRIGGER_TYPE("START_TRIGGER_TYPE_HANDHELD"), StartTriggerTypePeriodic = new START_TRIGGER_TYPE("START_TRIGGER_TYPE_PERIODIC");
    }

    public sealed class STOP_TRIGGER_TYPE : JavaEnum
    {
        STOP_TRIGGER_TYPE(string name) : base(name) { }
        public static readonly STOP_TRIGGER_TYPE StopTriggerTypeImmediate = new STOP_TRIGGER_TYPE("STOP_TRIGGER_TYPE_IMMEDIATE"),
            StopTriggerTypeDuration = new STOP_TRIGGER_TYPE("STOP_TRIGGER_TYPE_DURATION"),
            StopTriggerTypeHandheldWithTimeout = new STOP_TRIGGER_TYPE("STOP_TRIGGER_TYPE_HANDHELD_WITH_TIMEOUT"),
            StopTriggerTypeNAttemptsWithTimeout = new STOP_TRIGGER_TYPE("STOP_TRIGGER_TYPE_N_ATTEMPTS_WITH_TIMEOUT"),
            StopTriggerTypeTagObservationWithTimeout = new STOP_TRIGGER_TYPE("STOP_TRIGGER_TYPE_TAG_OBSERVATION_WITH_TIMEOUT"),
            StopTriggerTypeAccessNAttemptsWithTimeout = new STOP_TRIGGER_TYPE("STOP_TRIGGER_TYPE_ACCESS_N_ATTEMPTS_WITH_TIMEOUT");
    }

    public sealed class STATUS_EVENT_TYPE : JavaEnum
    {
        STATUS_EVENT_TYPE(string name) : base(name) { }
        public static readonly STATUS_EVENT_TYPE DisconnectionEvent = new STATUS_EVENT_TYPE("DISCONNECTION_EVENT"), BatchModeEvent = new STATUS_EVENT_TYPE("BATCH_MODE_EVENT"),
            InventoryStartEvent = new STATUS_EVENT_TYPE("INVENTORY_START_EVENT"), InventoryStopEvent = new STATUS_EVENT_TYPE("INVENTORY_STOP_EVENT"),
            HandheldTriggerEvent = new STATUS_EVENT_TYPE("HANDHELD_TRIGGER_EVENT"), OperationEndSummaryEvent = new STATUS_EVENT_TYPE("OPERATION_END_SUMMARY_EVENT");
    }

    /// <summary>
    /// This stub has only two result codes, while the SDK's RFIDResults has many more, among them
    /// RFID_API_SUCCESS.
    /// </summary>
    public sealed class RFIDResults : JavaEnum
    {
        RFIDResults(string name) : base(name) { }
        public static readonly RFIDResults RfidBatchmodeInProgress = new RFIDResults("RFID_BATCHMODE_IN_PROGRESS"),
            RfidReaderRegionNotConfigured = new RFIDResults("RFID_READER_REGION_NOT_CONFIGURED");
    }
}

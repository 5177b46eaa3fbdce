// Stand-in for the configuration classes of the Zebra RFID API3 SDK (Com.Zebra.Rfid.Api3): what a reader is set to
// (regulatory region, triggers, singulation, tag report fields, batch mode, unique tag report) and what it reports of
// itself (capabilities, regions, version). The reader keeps the settings in memory; its capabilities come from the
// reader file (RFIDReader).
using System;
using System.Collections.Generic;
using System.Linq;

namespace Com.Zebra.Rfid.Api3
{
    public class RegulatoryConfig
    {
        string[] enabledChannels = new string[0];
        bool hoppingOn;

        public string Region { get; set; } = "NA";
        public bool IsHoppingon => hoppingOn;
        public void SetIsHoppingOn(bool value) => hoppingOn = value;
        public string[] GetEnabledchannels() => enabledChannels;
        public void SetEnabledChannels(string[] channels) => enabledChannels = channels ?? new string[0];

        internal RegulatoryConfig Copy() => new RegulatoryConfig { Region = Region, hoppingOn = hoppingOn, enabledChannels = (string[])enabledChannels.Clone() };
    }

    public class RegionInfo
    {
        readonly string[] channels;

        internal RegionInfo(string regionCode, string[] channels)
        {
            RegionCode = regionCode;
            // Name repeats the region code in this stub, whereas the SDK's RegionInfo gives the
            // region's own descriptive name beside its code.
            Name = regionCode;
            this.channels = channels;
        }

        public string Name { get; }
        public string RegionCode { get; }
        public bool IsHoppingConfigurable => channels.Length > 0;
        public string[] GetSupportedChannels() => channels;
    }

    public class SupportedRegions
    {
        readonly List<RegionInfo> regions;

        internal SupportedRegions(List<RegionInfo> regions)
        {
            this.regions = regions;
        }

        public int Length() => regions.Count;
        public RegionInfo GetRegionInfo(int index) => regions[index];
    }

    public class ReaderCapabilities
    {
        readonly Func<string, string> setting;

        internal ReaderCapabilities(Func<string, string> setting)
        {
            this.setting = setting;
        }

        public string SerialNumber => setting("SerialNumber");
        public string ModelName => setting("ModelName");
        public string ManufacturerName => setting("ManufacturerName");
        public string ManufacturingDate => setting("ManufacturingDate");
        public string ScannerName => setting("ScannerName");
        public string AsciiVersion => setting("AsciiVersion");
        public string AirProtocolVersion => setting("AirProtocolVersion");
        public string BDAddress => setting("BDAddress");
        public int MaxNumPreFilters => int.TryParse(setting("MaxNumPreFilters"), out int n) ? n : 0;
        public int[] GetTransmitPowerLevelValues() => List("TransmitPowerLevels").Select(int.Parse).ToArray();

        public SupportedRegions SupportedRegions =>
            new SupportedRegions(List("Regions").Select(code => new RegionInfo(code, List("Channels." + code))).ToList());

        string[] List(string name) => (setting(name) ?? "").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(s => s.Trim()).ToArray();
    }

    public class VersionInfo
    {
        internal VersionInfo(string version)
        {
            Version = version;
        }

        public string Version { get; }
    }

    public class Antennas
    {
        readonly Dictionary<int, SingulationControl> singulation = new Dictionary<int, SingulationControl>();

        internal Antennas()
        {
        }

        public SingulationControl GetSingulationControl(int antennaId)
        {
            if (!singulation.TryGetValue(antennaId, out SingulationControl control))
                singulation[antennaId] = control = new SingulationControl();
            return control;
        }

        public void SetSingulationControl(int antennaId, SingulationControl control) => singulation[antennaId] = control;

        public class SingulationControl
        {
            public SESSION Session { get; set; } = SESSION.SessionS0;
            public short TagPopulation { get; set; } = 100;
            public SingulationAction Action { get; } = new SingulationAction();

            public class SingulationAction
            {
                public INVENTORY_STATE InventoryState { get; set; } = INVENTORY_STATE.InventoryStateA;
                public SL_FLAG SLFlag { get; set; } = SL_FLAG.SlAll;
            }
        }
    }

    public class HandheldTrigger
    {
        public HANDHELD_TRIGGER_EVENT_TYPE HandheldTriggerEvent { get; set; } = HANDHELD_TRIGGER_EVENT_TYPE.HandheldTriggerPressed;
        public int HandheldTriggerTimeout { get; set; }
    }

    public class PeriodicTrigger
    {
        public int Period { get; set; }
    }

    public class CountTrigger
    {
        short n;

        public short GetN() => n;
        public void SetN(short value) => n = value;
        public int Timeout { get; set; }
    }

    public class StartTrigger
    {
        public START_TRIGGER_TYPE TriggerType { get; set; } = START_TRIGGER_TYPE.StartTriggerTypeImmediate;
        public HandheldTrigger Handheld { get; } = new HandheldTrigger();
        public PeriodicTrigger Periodic { get; } = new PeriodicTrigger();
    }

    public class StopTrigger
    {
        public STOP_TRIGGER_TYPE TriggerType { get; set; } = STOP_TRIGGER_TYPE.StopTriggerTypeImmediate;
        public int DurationMilliSeconds { get; set; }
        public HandheldTrigger Handheld { get; } = new HandheldTrigger { HandheldTriggerEvent = HANDHELD_TRIGGER_EVENT_TYPE.HandheldTriggerReleased };
        public CountTrigger NumAttempts { get; } = new CountTrigger();
        public CountTrigger TagObservation { get; } = new CountTrigger();
    }

    public class TriggerInfo
    {
        public StartTrigger StartTrigger { get; set; } = new StartTrigger();
        public StopTrigger StopTrigger { get; set; } = new StopTrigger();
    }

    public class TagStorageSettings
    {
        TAG_FIELD[] tagFields = { TAG_FIELD.Pc, TAG_FIELD.PeakRssi, TAG_FIELD.PhaseInfo, TAG_FIELD.ChannelIndex, TAG_FIELD.TagSeenCount,
            TAG_FIELD.FirstSeenTimeStamp, TAG_FIELD.LastSeenTimeStamp };

        public TAG_FIELD[] GetTagFields() => tagFields;
        public void SetTagFields(TAG_FIELD[] fields) => tagFields = fields;
        internal bool Has(TAG_FIELD field) => Array.IndexOf(tagFields, field) >= 0;
    }

    public class SetAttribute
    {
        public int Attnum { get; set; }
        public string Atttype { get; set; }
        public string Attvalue { get; set; }
    }

    public class AntennaInfo
    {
    }

    /// <summary>The reader's settings; each is kept as set until the reader is disconnected.</summary>
    public class Config
    {
        readonly RFIDReader reader;
        RegulatoryConfig regulatoryConfig = new RegulatoryConfig();
        bool uniqueTagReport;

        internal Config(RFIDReader reader)
        {
            this.reader = reader;
        }

        public Antennas Antennas { get; } = new Antennas();
        public BATCH_MODE BatchModeConfig { get; private set; } = BATCH_MODE.Disable;
        public StartTrigger StartTrigger { get; set; } = new StartTrigger();
        public StopTrigger StopTrigger { get; set; } = new StopTrigger();
        public TagStorageSettings TagStorageSettings { get; set; } = new TagStorageSettings();
        public UNIQUE_TAG_REPORT_SETTING UniqueTagReport => uniqueTagReport ? UNIQUE_TAG_REPORT_SETTING.Enable : UNIQUE_TAG_REPORT_SETTING.Disable;
        internal bool UniqueTags => uniqueTagReport;

        public RegulatoryConfig RegulatoryConfig
        {
            get => regulatoryConfig.Copy();
            set
            {
                if (value.Region != "NA" && reader.Capabilities.SupportedRegions.Length() > 0
                    && !Enumerable.Range(0, reader.Capabilities.SupportedRegions.Length()).Any(i => reader.Capabilities.SupportedRegions.GetRegionInfo(i).RegionCode == value.Region))
                    throw new InvalidUsageException("Region " + value.Region + " is not supported");
                regulatoryConfig = value.Copy();
            }
        }

        /// <summary>
        /// Returns its argument unchanged in this stub, while the SDK fetches that region's details
        /// from the reader.
        /// </summary>
        public RegionInfo GetRegionInfo(RegionInfo regionInfo) => regionInfo;
        public void SetBatchMode(BATCH_MODE mode) => BatchModeConfig = mode;
        public void SetUniqueTagReport(bool value) => uniqueTagReport = value;
        /// <summary>
        /// Does nothing in this stub; in the SDK it switches the reader's trigger between RFID and
        /// barcode modes.
        /// </summary>
        public void SetTriggerMode(ENUM_TRIGGER_MODE mode, bool value) { }
        /// <summary>
        /// Ignored in this stub; the SDK sends the attribute to the reader.
        /// </summary>
        public void SetAttribute(SetAttribute attribute) { }
    }
}

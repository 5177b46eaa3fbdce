// Stand-in for the reader of the Zebra RFID API3 SDK (Com.Zebra.Rfid.Api3.RFIDReader and its Actions and Events): a
// plain reader device with no radio. What it reads comes from the reader file that ZEBRA_RFID_TAGS names; the file is
// read afresh at each inventory or locate:
//   Name=Value        a reader property: ModelName, SerialNumber, ManufacturerName, ManufacturingDate, ScannerName,
//                     AsciiVersion, AirProtocolVersion, BDAddress, Version, MaxNumPreFilters, TransmitPowerLevels
//                     (a,b,c), Regions (codes a,b) and Channels.<code> (a,b)
//   EPC [RSSI [DISTANCE]]   a tag in the field: its EPC in hex, its peak RSSI (dBm) and its locate distance (0-100)
//   # ...             a comment
// The reader's handheld trigger is PressTrigger/ReleaseTrigger (the stand-in's trigger, not part of the SDK).
// Events reach the listener in order on a background thread, as the SDK's do.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace Com.Zebra.Rfid.Api3
{
    public class RFIDReader
    {
        readonly string file;
        readonly object sync = new object();
        Task events = Task.CompletedTask;
        IRfidEventsListener listener;
        readonly HashSet<STATUS_EVENT_TYPE> statusEvents = new HashSet<STATUS_EVENT_TYPE>();
        bool tagReadEvent;
        bool attachTagData;

        internal RFIDReader(string file)
        {
            this.file = file;
            Capabilities = new ReaderCapabilities(Setting);
            Actions = new Actions(this);
            Events = new Events(this);
        }

        internal string Name => Path.GetFileNameWithoutExtension(file);

        public bool IsConnected { get; private set; }
        public Config Config { get; private set; }
        public Actions Actions { get; }
        public Events Events { get; }
        internal ReaderCapabilities Capabilities { get; }
        public ReaderCapabilities ReaderCapabilities => Connected(Capabilities);

        public void Connect()
        {
            lock (sync)
            {
                if (IsConnected)
                    return;
                Config = new Config(this);
                IsConnected = true;
            }
        }

        public void Disconnect()
        {
            Connected(this);
            Actions.Inventory.Stop();
            lock (sync)
            {
                IsConnected = false;
                listener = null;
                statusEvents.Clear();
                tagReadEvent = attachTagData = false;
            }
        }

        public VersionInfo VersionInfo() => new VersionInfo(Connected(this).Setting("Version"));

        /// <summary>The stand-in's handheld trigger: a press (released with ReleaseTrigger).</summary>
        public void PressTrigger() => Trigger(HANDHELD_TRIGGER_EVENT_TYPE.HandheldTriggerPressed);

        public void ReleaseTrigger() => Trigger(HANDHELD_TRIGGER_EVENT_TYPE.HandheldTriggerReleased);

        void Trigger(HANDHELD_TRIGGER_EVENT_TYPE type) =>
            Status(new StatusEventData { StatusEventType = STATUS_EVENT_TYPE.HandheldTriggerEvent, HandheldTriggerEventData = new HandheldTriggerEventData { HandheldEvent = type } });

        internal T Connected<T>(T value)
        {
            if (!IsConnected)
                throw new InvalidUsageException("The reader is not connected");
            return value;
        }

        internal void AddListener(IRfidEventsListener value) { lock (sync) listener = value; }
        internal void Enable(STATUS_EVENT_TYPE type, bool on) { lock (sync) { if (on) statusEvents.Add(type); else statusEvents.Remove(type); } }
        internal void EnableTagRead(bool on, bool attach) { lock (sync) { tagReadEvent = on; attachTagData = attach; } }
        internal bool AttachTagData { get { lock (sync) return attachTagData; } }
        internal bool TagReadEvent { get { lock (sync) return tagReadEvent; } }

        internal void Status(StatusEventData data)
        {
            lock (sync)
                if (statusEvents.Contains(data.StatusEventType))
                    Post(l => l.EventStatusNotify(new RfidStatusEvents(data)));
        }

        internal void Read(TagData tag)
        {
            lock (sync)
                if (tagReadEvent)
                    Post(l => l.EventReadNotify(new RfidReadEvents(attachTagData ? tag : null)));
        }

        void Post(Action<IRfidEventsListener> send)
        {
            IRfidEventsListener to = listener;
            if (to != null)
                events = events.ContinueWith(_ => send(to), TaskScheduler.Default);
        }

        string Setting(string name) => Lines().Where(l => l.Contains('=')).Select(l => l.Split(new[] { '=' }, 2))
            .Where(p => p[0].Trim() == name).Select(p => p[1].Trim()).LastOrDefault();

        IEnumerable<string> Lines() => File.ReadAllLines(file).Select(l => l.Trim()).Where(l => l.Length > 0 && !l.StartsWith("#"));

        /// <summary>The tags in the field now, as the reader's tag report fields ask.</summary>
        internal List<TagData> Tags(bool withLocation)
        {
            var tags = new List<TagData>();
            TagStorageSettings fields = Config.TagStorageSettings;
            foreach (string[] t in Lines().Where(l => !l.Contains('=')).Select(l => l.Split((char[])null, StringSplitOptions.RemoveEmptyEntries)))
            {
                var tag = new TagData { TagID = t[0].ToUpperInvariant() };
                if (fields.Has(TAG_FIELD.Pc))
                    tag.PC = (short)((t[0].Length / 4) << 11);
                // Phase and ChannelIndex stay 0 here even when their fields are requested, and
                // every tag counts as seen once, whereas the SDK reports what the radio measured.
                if (fields.Has(TAG_FIELD.PeakRssi) && t.Length > 1)
                    tag.PeakRSSI = short.Parse(t[1], CultureInfo.InvariantCulture);
                if (fields.Has(TAG_FIELD.TagSeenCount))
                    tag.TagSeenCount = 1;
                if (withLocation)
                {
                    tag.IsContainsLocationInfo = true;
                    tag.LocationInfo = new LocationInfo { RelativeDistance = t.Length > 2 ? short.Parse(t[2], CultureInfo.InvariantCulture) : (short)0 };
                }
                tags.Add(tag);
            }
            return tags;
        }
    }

    public class Events
    {
        readonly RFIDReader reader;

        internal Events(RFIDReader reader)
        {
            this.reader = reader;
        }

        public void AddEventsListener(IRfidEventsListener listener) => reader.Connected(reader).AddListener(listener);
        public void SetTagReadEvent(bool on) => reader.EnableTagRead(on, reader.AttachTagData);
        public void SetAttachTagDataWithReadEvent(bool on) => reader.EnableTagRead(reader.TagReadEvent, on);
        public void SetReaderDisconnectEvent(bool on) => reader.Enable(STATUS_EVENT_TYPE.DisconnectionEvent, on);
        public void SetHandheldEvent(bool on) => reader.Enable(STATUS_EVENT_TYPE.HandheldTriggerEvent, on);
        public void SetBatchModeEvent(bool on) => reader.Enable(STATUS_EVENT_TYPE.BatchModeEvent, on);
        public void SetInventoryStartEvent(bool on) => reader.Enable(STATUS_EVENT_TYPE.InventoryStartEvent, on);
        public void SetInventoryStopEvent(bool on) => reader.Enable(STATUS_EVENT_TYPE.InventoryStopEvent, on);
        public void SetOperationEndSummaryEvent(bool on) => reader.Enable(STATUS_EVENT_TYPE.OperationEndSummaryEvent, on);
    }

    public class Actions
    {
        internal Actions(RFIDReader reader)
        {
            Inventory = new Inventory(reader);
            TagLocationing = new TagLocationing(reader, Inventory);
        }

        public Inventory Inventory { get; }
        public TagLocationing TagLocationing { get; }

        /// <summary>Whether the reader holds tags read in batch mode (this reader reads none in batch mode).</summary>
        public bool BatchedTags => false;

        /// <summary>
        /// Does nothing here, since this reader never holds batched tags; the SDK clears the tags
        /// stored on the reader.
        /// </summary>
        public void PurgeTags()
        {
        }
    }

    /// <summary>An inventory: one round over the tags in the field, reported as read events, until Stop.</summary>
    public class Inventory
    {
        readonly RFIDReader reader;
        Stopwatch running;
        int tagCount;

        internal Inventory(RFIDReader reader)
        {
            this.reader = reader;
        }

        public void Perform() => Start(null);

        internal void Start(string locateTag)
        {
            reader.Connected(this);
            lock (this)
            {
                if (running != null)
                    throw new InvalidUsageException("An operation is in progress");
                running = Stopwatch.StartNew();
                reader.Status(new StatusEventData { StatusEventType = STATUS_EVENT_TYPE.InventoryStartEvent });
                List<TagData> tags = reader.Tags(locateTag != null);
                if (locateTag != null)
                    tags = tags.Where(t => t.TagID.Equals(locateTag, StringComparison.OrdinalIgnoreCase)).ToList();
                tagCount = tags.Count;
                foreach (TagData tag in tags)
                    reader.Read(tag);
            }
        }

        public void Stop()
        {
            lock (this)
            {
                if (running == null)
                    return;
                long micros = running.ElapsedTicks * 1000000 / Stopwatch.Frequency;
                running = null;
                reader.Status(new StatusEventData { StatusEventType = STATUS_EVENT_TYPE.InventoryStopEvent });
                reader.Status(new StatusEventData
                {
                    StatusEventType = STATUS_EVENT_TYPE.OperationEndSummaryEvent,
                    OperationEndSummaryData = new OperationEndSummaryData { TotalRounds = 1, TotalTags = tagCount, TotalTimeuS = micros },
                });
            }
        }
    }

    /// <summary>Locating a tag: its read events carry the tag's distance from the antenna.</summary>
    public class TagLocationing
    {
        readonly RFIDReader reader;
        readonly Inventory operation;

        internal TagLocationing(RFIDReader reader, Inventory operation)
        {
            this.reader = reader;
            this.operation = operation;
        }

        /// <summary>
        /// tagMask and antennaInfo are ignored in this stub, which matches the pattern against the
        /// whole EPC, ignoring case; the SDK applies the mask to the pattern and locates on the
        /// given antennas.
        /// </summary>
        public void Perform(string tagPattern, string tagMask, AntennaInfo antennaInfo)
        {
            if (string.IsNullOrEmpty(tagPattern))
                throw new InvalidUsageException("No tag to locate");
            operation.Start(tagPattern);
        }

        public void Stop() => operation.Stop();
    }
}

// Stand-in for the TSL RFID SDK's platform transports (TechnologySolutions.Rfid.AsciiProtocol.Platforms):
// this machine has no reader, so there is one stand-in device, a Bluetooth classic reader. Its name (display
// name and serial number) is the setting ALDELIN_TSL_DEVICE (environment variable), "TSL-STANDIN" when unset;
// its Bluetooth address, which is also its Id, is the setting ALDELIN_TSL_DEVICE_ADDRESS, "00:00:00:00:00:01"
// when unset. The tags it reads are
// those that the setting ALDELIN_TSL_TAGS lists ("EPC[:RSSI]" items separated by ',' or ';'), or else those
// that the file named by ALDELIN_TSL_TAGS_FILE lists (one "EPC[:RSSI]" a line). RSSI is in dBm, -50 when
// not given. Enabling the inventory runs one round; so does the stand-in's trigger (PressTrigger, ReleaseTrigger).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using TechnologySolutions.Rfid.AsciiProtocol.Transports;

namespace TechnologySolutions.Rfid.AsciiProtocol.Platforms
{
    public class StandInTransport : IAsciiTransport
    {
        internal event EventHandler StateChanged;

        public StandInTransport(string name, string address)
        {
            DisplayName = name;
            Id = address;
            State = ConnectionState.Disconnected;
        }

        /// <summary>
        /// The device's trigger (the stand-in's, not part of the SDK): while it is held, the inventory that the
        /// connected reader has enabled runs (one round over the tags in the field at the press).
        /// </summary>
        public static void PressTrigger() => Trigger?.Invoke(true);

        public static void ReleaseTrigger() => Trigger?.Invoke(false);

        internal static event Action<bool> Trigger;

        public string Id { get; }
        public string DisplayName { get; }
        public string DisplayInfoLine { get { return DisplayName + " " + Id; } }
        public ConnectionState State { get; private set; }

        /// <summary>
        /// The serial number the device answers with once connected.
        /// </summary>
        internal string SerialNumber { get { return DisplayName; } }

        public Task ConnectAsync()
        {
            SetState(ConnectionState.Connecting);
            SetState(ConnectionState.Connected);
            return Task.CompletedTask;
        }

        public void Disconnect()
        {
            SetState(ConnectionState.Disconnected);
        }

        private void SetState(ConnectionState state)
        {
            State = state;
            StateChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// The tags in the device's field: read from the settings each time, so a change is seen at the
        /// next inventory.
        /// </summary>
        internal static List<Transponder> ReadTags()
        {
            string text = Environment.GetEnvironmentVariable("ALDELIN_TSL_TAGS");
            string file = Environment.GetEnvironmentVariable("ALDELIN_TSL_TAGS_FILE");
            IEnumerable<string> items;
            if (!string.IsNullOrEmpty(text))
                items = text.Split(',', ';');
            else if (!string.IsNullOrEmpty(file) && File.Exists(file))
                items = File.ReadAllLines(file);
            else
                items = new string[0];

            var tags = new List<Transponder>();
            foreach (string item in items.Select(i => i.Trim()).Where(i => i.Length > 0))
            {
                string[] parts = item.Split(':');
                int rssi = parts.Length > 1 ? int.Parse(parts[1].Trim(), CultureInfo.InvariantCulture) : -50;
                tags.Add(new Transponder(parts[0].Trim(), rssi));
            }
            return tags;
        }
    }

    /// <summary>
    /// Finds the stand-in device once started.
    /// </summary>
    public class StandInTransportEnumerator : IAsciiTransportEnumerator
    {
        private readonly StandInTransport _Transport;

        public StandInTransportEnumerator(StandInTransport transport)
        {
            _Transport = transport;
            State = EnumerationState.Idle;
        }

        public EnumerationState State { get; private set; }
        public PhysicalTransport Physical { get { return PhysicalTransport.BluetoothClassic; } }

        public void Start()
        {
            State = EnumerationState.Working;
        }

        public void Stop()
        {
            State = EnumerationState.Stopped;
        }

        public Task<IEnumerable<IAsciiTransport>> ListAsciiTransportsAsync()
        {
            IEnumerable<IAsciiTransport> transports = State == EnumerationState.Working ? new IAsciiTransport[] { _Transport } : new IAsciiTransport[0];
            return Task.FromResult(transports);
        }
    }
}

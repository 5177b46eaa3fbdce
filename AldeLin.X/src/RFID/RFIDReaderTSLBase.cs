/*
 * Drives a TSL RFID reader through a TSLConnectionHelperBase. The constructor creates the helper,
 * wires its status and device-list callbacks, and starts it so the device list fills. Enabling
 * connects to ConnectedDevice's connection string, and the status callback completes the
 * asynchronous enable: with null on "Connected", otherwise with an exception. After Initialize or
 * OnResume attaches the helper's tag, transponder and operation-state events, they become
 * RFIDReadItem lists and start/finish calls on the base class. SetConfiguration chooses locate or
 * inventory from ReaderConfig.Mode, and OnPause deinitializes unless a resume follows within a
 * second.
 */
using System;
using System.Collections.Generic;
using AldeLin.Settings;
using System.Threading.Tasks;
using TechnologySolutions.Rfid;
using TechnologySolutions.Rfid.AsciiProtocol.Extensions;
using TechnologySolutions.Rfid.AsciiProtocol.Transports;
using AldeLin.Utils;

namespace AldeLin.RFID
{
    public abstract class RFIDReaderTSLBase : BarcodeReaderRFIDBase
    {
        protected TSLConnectionHelperBase _Helper { get; set; }
        public RFIDDeviceSettings ConnectedDevice { get; set; }

        public override bool IsEnabled
        {
            get
            {
                return base.IsEnabled;
            }
            set
            {
                // Connecting here does not finish enabling; OnDeviceStatusChanged later reports
                // the outcome through _AsyncEnablingFinished. Setting false does not disconnect.
                if (value)
                {
                    _Helper.Connect(ConnectedDevice.ConnectionString);
                }
                base.IsEnabled = value;
            }
        }

        /// <summary>
        /// Last seen running state, kept so that HandleStart and HandleFinish fire only when the
        /// state changes.
        /// </summary>
        bool _IsScanningStarted;

        object _Lock = new object();
        /// <summary>
        /// OnResume sets it and OnPause clears it. The delayed pause thread reads it to decide
        /// whether to deinitialize.
        /// </summary>
        private bool _IsResumeEventOccured;
        protected override bool IsAsyncEnabling => true;

        public RFIDReaderTSLBase(RFIDDeviceSettings settings, EventHandler<List<RFIDDeviceSettings>> newDeviceAppeared)
        {
            ConnectedDevice = settings;
            _Helper = CreateHelper();
            CreateActions(newDeviceAppeared);

            //First time it must started to populate available devices
            _Helper.Start();

        }

        protected virtual TSLConnectionHelperBase CreateHelper()
        {
            return new TSLConnectionHelperBase();
        }

        protected void CreateActions(EventHandler<List<RFIDDeviceSettings>> newDeviceAppeared)
        {
            _Helper.OnDeviceStatusChanged = (x) =>
            {
                Trace.LogDebug($"RFIDReaderTSLBase::OnDeviceStatusChanged: {x}");
                // Any status other than "Connected" counts as failure: the reader is disabled and
                // the pending enable completes with a "Disconnected" exception.
                if (x == "Connected")
                {
                    DeviceName = ConnectedDevice.DeviceName;
                    _AsyncEnablingFinished(null);
                }
                else
                {
                    IsEnabled = false;
                    _AsyncEnablingFinished(new Exception("Disconnected"));
                }
            };
            _Helper.OnDevicesChanged = () =>
            {
                // GetAvailableDevices reads the helper's whole current list, so the handler
                // receives a full snapshot rather than only the new device.
                if (newDeviceAppeared != null)
                    newDeviceAppeared(this, GetAvailableDevices());
            };
        }

        public override void OnResume()
        {
            lock (_Lock)
            {
                _IsResumeEventOccured = true;
            }
            // Reconnect and resubscribe only when the link is down. Removing each handler before
            // adding it keeps one from being attached twice when Initialize already added it.
            if (!_Helper.IsConnected())
            {
                _Helper.Connect(ConnectedDevice.ConnectionString);
                _Helper.OnReadItems -= OnTagsRead;
                _Helper.StatusChanged -= OnStatusChanged;
                _Helper.OnTagFound -= OnTagFound;
                _Helper.OnReadItems += OnTagsRead;
                _Helper.StatusChanged += OnStatusChanged;
                _Helper.OnTagFound += OnTagFound;
            }
        }

        public override void OnPause()
        {
            lock (_Lock)
            {
                _IsResumeEventOccured = false;
            }
            // A resume within the 1000 ms sleep sets the flag back, so a short pause-resume cycle
            // keeps the connection.
            new System.Threading.Thread(delegate ()
            {
                System.Threading.Thread.Sleep(1000);
                if (!_IsResumeEventOccured)
                {
                    DeInitialize();
                }
            }).Start();
        }
        public override void Initialize()
        {
            // The helper decides whether this device name still needs setup; if not, no handlers
            // are added here.
            if (!_Helper.IsInitalizingNeeded(ConnectedDevice.DeviceName))
                return;
            
            _Helper.OnReadItems += OnTagsRead;
            _Helper.StatusChanged += OnStatusChanged;
            _Helper.OnTagFound += OnTagFound;
        }

        private void OnTagFound(object sender, TagFoundEventArgs e)
        {
            // Tag-found events carry no EPC here, so the item has an empty ID and holds only the
            // RSSI percentage as its relative distance.
            var item = new RFIDReadItem(string.Empty, 0, 0);
            item.RelativeDistance = e.RssiPercent;
            HandleRead(new List<RFIDReadItem>() { item });
        }

        private void OnStatusChanged(object sender, ReaderOperationEventArgs e)
        {
            var isRunning = e.State == ReaderOperationState.Running;

            // For example, Running followed by Running calls HandleStart once, and a later
            // non-Running state calls HandleFinish once.
            if (_IsScanningStarted != isRunning)
            {
                if (isRunning)
                    HandleStart();
                else
                    HandleFinish();
            }
            _IsScanningStarted = isRunning;

        }

        private void OnTagsRead(object sender, TranspondersEventArgs e)
        {
            var items = new List<RFIDReadItem>();
            foreach (var transponder in e.Transponders)
            {
                // The RSSI value is parsed into Int16 through its string form. Relative distance
                // is filled only in TagLocate mode.
                var item = new RFIDReadItem(transponder.Epc, 0, Int16.Parse(transponder.Rssi.Value.ToString()));
                if (ReaderConfig.Mode == RFIDReadingMode.TagLocate)
                {
                    item.RelativeDistance = transponder.RssiPercent.Value;
                }
                items.Add(item);
            }
            HandleRead(items);
        }

        public override void SetConfiguration()
        {
            if (ReaderConfig.Mode == RFIDReadingMode.TagLocate)
            {
                // Locate mode targets the single tag in LocateTagId; other modes clear it and run
                // an inventory.
                _Helper.LocateTagHexa = ReaderConfig.LocateTagId;
                _Helper.PerformLocate();
            }
            else
            {
                _Helper.LocateTagHexa = null;
                _Helper.PerformInventory();
            }
        }

        public List<RFIDDeviceSettings> GetAvailableDevices()
        {
            var result = new List<RFIDDeviceSettings>();
            foreach (var device in _Helper.Devices)
            {
                result.Add(CreateDeviceSettings(device));
            }
            return result;
        }

        public async Task<List<RFIDDeviceSettings>> GetAvailableDevicesNow()
        {
            var result = new List<RFIDDeviceSettings>();
            // Unlike GetAvailableDevices, which reads the helper's Devices property, this awaits
            // the helper's GetDevices.
            var units = await _Helper.GetDevices();
            foreach (var device in units)
            {
                result.Add(CreateDeviceSettings(device));
            }
            return result;
        }

        private static RFIDDeviceSettings CreateDeviceSettings(IAsciiTransport device)
        {
            // The transport's Id becomes the connection string that is later passed to Connect.
            return new RFIDDeviceSettings
            {
                DeviceName = device.DisplayName,
                ConnectionString = device.Id
            };
        }

        public override void DeInitialize()
        {
            base.DeInitialize();
            if (_Helper != null)
            {
                _Helper.DisconnectReader();
            }
        }

        protected override void Dispose(bool disposing)
        {
            // DeInitialize disconnects the reader before the helper itself is disconnected. Once
            // _Helper is null, the null checks let a repeated call skip the helper.
            DeInitialize();
            if (_Helper != null)
            {
                _Helper.Disconnect();
                _Helper.OnReadItems -= OnTagsRead;
                _Helper.StatusChanged -= OnStatusChanged;
                _Helper.OnDevicesChanged = null;
                _Helper = null;
            }
        }


    }
}

/*
 * Manages the connection to TSL RFID readers through an ASCII transports manager and switches the
 * connected reader between inventory scanning and tag locating. Connect waits on PairAndConnect,
 * which connects a transport by id and blocks on an event handle. OnManagerTransportChanged
 * signals that handle; on Connected it identifies the reader through IdentifyReaderAsync, sets
 * ActiveReader and starts inventory. PerformInventory and PerformLocate each call
 * DisconnectPreviousMode to tear down the other mode's operation, and operation events are
 * forwarded through OnReadItems, StatusChanged and OnTagFound. Disconnect unhooks events,
 * disconnects devices, stops enumerators and drops the manager.
 */
using AldeLin.Resources;
using AldeLin.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using TechnologySolutions.Rfid;
using TechnologySolutions.Rfid.AsciiOperations;
using TechnologySolutions.Rfid.AsciiProtocol.Extensions;
using TechnologySolutions.Rfid.AsciiProtocol.Platforms;
using TechnologySolutions.Rfid.AsciiProtocol.Transports;

using Trace = AldeLin.Utils.Trace;

namespace AldeLin.RFID
{
    public class TSLConnectionHelperBase
    {
        protected AsciiTransportsManager _Manager = null;
        /// <summary>
        /// Only transports reported in a state other than Connected or Disconnected are added here.
        /// </summary>
        public List<IAsciiTransport> Devices { get; set; }
        public IReader ActiveReader { get; private set; } = null;

        IReaderOperationInventory _OperationInventory = null;
        IReaderOperationFindTag _FindTagOperation = null;

        public EventHandler<ReaderOperationEventArgs> StatusChanged = null;
        public EventHandler<TranspondersEventArgs> OnReadItems = null;
        public EventHandler<TagFoundEventArgs> OnTagFound = null;

        public Action<string> OnDeviceStatusChanged = null;
        public Action OnDevicesChanged = null;  

        /// <summary>
        /// This is null until the current PairAndConnect's identification finishes.
        /// IdentifyReaderAsync sets it to true or false, and PairAndConnect turns it into its
        /// status string.
        /// </summary>
        bool? _IsConnectedReal = null;
        /// <summary>
        /// A manual-reset handle created per PairAndConnect and set by OnManagerTransportChanged.
        /// </summary>
        EventWaitHandle _EventWaitHandle;
        /// <summary>
        /// PerformLocate uses this as the EPC filter, so it must be set before locating.
        /// </summary>
        public string LocateTagHexa { get; set; }

        public TSLConnectionHelperBase()
        {
            _Manager = new AsciiTransportsManager();
            Devices = new List<IAsciiTransport>();
            _Manager.TransportChanged += OnManagerTransportChanged;
        }

        /// <summary>
        /// Returns true when IsConnected would be false, or when the reader's serial number differs
        /// from connectedDeviceName; for example, a connected reader with a different serial still
        /// needs initializing.
        /// </summary>
        public bool IsInitalizingNeeded(string connectedDeviceName)
        {
            return (ActiveReader == null) || !ActiveReader.IsConnected || (ActiveReader.SerialNumber != connectedDeviceName) ||
                ((ActiveReader as AsciiReader).ActiveTransport == null) || !((ActiveReader as AsciiReader).ActiveTransport.State == ConnectionState.Connected);
        }

        public bool IsConnected()
        {
            return ActiveReader != null && ActiveReader.IsConnected && ((ActiveReader as AsciiReader).ActiveTransport != null)
                && ((ActiveReader as AsciiReader).ActiveTransport.State == ConnectionState.Connected);
        }

        private void OnManagerTransportChanged(object sender, TransportStateChangedEventArgs e)
        {
            // The handle is released for a null transport, Connected or Disconnected, and also
            // when identification throws, because the finally block still runs. Any other state
            // leaves PairAndConnect waiting.
            bool release = true;

            try
            {
                if (e.Transport == null)
                {
                    return;
                }

                Utils.Trace.LogDebug("TSLConnectionHelperBase::OnManagerTransportChanged: " + e.Transport.State.ToString());

                if (e.Transport.State == ConnectionState.Connected)
                {
                    // A failed identification throws out of Wait, so PerformInventory is skipped
                    // and _IsConnectedReal is already false.
                    Task.Run(async () =>
                    {
                        await IdentifyReaderAsync(e.Transport);
                    }).Wait();

                    PerformInventory();
                    return;
                }
                else if (e.Transport.State == ConnectionState.Disconnected)
                {
                    StatusChanged?.Invoke(null, new ReaderOperationEventArgs(ReaderOperationState.Disabled));
                    return;
                }
                else
                    release = false;
            }
            finally
            {
                if (release)
                    _EventWaitHandle?.Set();
            }

            if (!Devices.Contains(e.Transport))
            {
                Devices.Add(e.Transport);
                OnDevicesChanged?.Invoke();
            }
        }

        public void PerformInventory()
        {
            if (ActiveReader == null)
                return;

            DisconnectPreviousMode(true);

            // The filter is set on each call, even when the same operation is reused.
            var tmpInventory = ActiveReader.OperationOfType<IReaderOperationInventory>();
            tmpInventory.Filter = TagFilter.All().AtPower(null).Report(TagFields.Meta | TagFields.Epc);

            // Handlers are attached only when the operation instance changes, so repeat calls
            // don't subscribe twice.
            if (_OperationInventory != tmpInventory)
            {
                _OperationInventory = tmpInventory;

                if (_OperationInventory != null)
                {
                    _OperationInventory.TranspondersReceived += OnTranspondersRecived;
                    _OperationInventory.StateChanged += OnStateChanged;
                    MNPlatform.Inst.BeginInvoke(async () =>
                    {
                        // The field is re-checked because a mode switch may clear it before the
                        // queued action runs.
                        if (_OperationInventory != null)
                            await _OperationInventory.EnableAsync();
                    });
                }
            }
        }

        void OnStateChanged(object sender, ReaderOperationEventArgs e)
        {
            StatusChanged?.Invoke(sender, e);
        }

        void OnTranspondersRecived(object sender, TranspondersEventArgs e)
        {
            OnReadItems?.Invoke(sender, e);
        }

        /// <summary>
        /// isInventory true disables only a find-tag operation. With false, an existing inventory
        /// is disabled; otherwise a find-tag operation is.
        /// </summary>
        void DisconnectPreviousMode(bool isInventory)
        {
            if (_OperationInventory != null && !isInventory)
            {
                _OperationInventory.TranspondersReceived -= OnTranspondersRecived;
                _OperationInventory.StateChanged -= OnStateChanged;
                // The operation is captured locally before the field is cleared, so the queued
                // DisableAsync still has its target.
                var inventory = _OperationInventory;
                _OperationInventory = null;
                MNPlatform.Inst.BeginInvoke(async () =>
                {
                    await inventory.DisableAsync();
                });

            }
            else if (_FindTagOperation != null)
            {
                _FindTagOperation.TagFindUpdate -= OnTagFound;
                var findTag = _FindTagOperation;
                _FindTagOperation = null;
                MNPlatform.Inst.BeginInvoke(async () =>
                {
                    await findTag.DisableAsync();
                });
            }
        }
        public void PerformLocate()
        {
            DisconnectPreviousMode(false);
            // If ActiveReader is null, _FindTagOperation stays null and nothing is enabled.
            _FindTagOperation = ActiveReader?.OperationOfType<IReaderOperationFindTag>();

            if (_FindTagOperation != null)
            {
                _FindTagOperation.TagFindUpdate += OnTagFound;
                _FindTagOperation.Filter = TagFilter.ForEpc(LocateTagHexa);
                MNPlatform.Inst.BeginInvoke(async () =>
                {
                    if (_FindTagOperation != null)
                        await _FindTagOperation.EnableAsync();
                });
            }
        }

        async Task IdentifyReaderAsync(IAsciiTransport transport)
        {
            var reader = new AsciiReader();
            reader.AddTransport(transport);

            // After the refresh, an empty serial number is treated as a failed identification.
            await reader.RefreshAsync();
            if (string.IsNullOrEmpty(reader.SerialNumber))
            {
                // The transport is disconnected on the platform dispatcher, and errors are only
                // logged.
                MNPlatform.Inst.BeginInvoke(() =>
                {
                    if (transport != null && transport.State == ConnectionState.Connected)
                    {
                        try
                        {
                            transport.Disconnect();
                        }
                        catch (Exception exc)
                        {
                            Trace.LogError(exc);
                        }
                    }
                });

                _IsConnectedReal = false;
                throw new Exception("connection error");
            }
            // ActiveReader is replaced only after a serial number has been read.
            ActiveReader = reader;
            _IsConnectedReal = true;
            Utils.Trace.LogError("TSLConnectionHelperBase::IdentifyReaderAsync: reader Connected: " + reader.IsConnected.ToString());
        }

        public virtual async Task<IAsciiTransport> GetTransport(string connectionId)
        {
            // This looks only at the first enumerator and returns null when no transport Id
            // matches connectionId exactly.
            var transports = await _Manager.Enumerators.FirstOrDefault()?.ListAsciiTransportsAsync();
            var transport = transports?.Where(t => t.Id == connectionId).FirstOrDefault();
            return transport;
        }

        public async Task<IList<IAsciiTransport>> GetDevices()
        {
            List<IAsciiTransport> devices = new List<IAsciiTransport>();
            foreach (var transports in _Manager.Enumerators)
            {
                if (transports.State == EnumerationState.Stopped)
                    transports.Start();
                const int timeout = 10;
                // The loop polls up to 10 times at 100 ms, about one second, for the enumerator to
                // reach Working, then lists its transports anyway.
                for (int i = 0; transports.State != EnumerationState.Working && i < timeout; i++)
                    Task.Delay(100).Wait();

                var asciiTransports = await transports.ListAsciiTransportsAsync();
                foreach (IAsciiTransport asciiTransport in asciiTransports)
                {
                    // Transports seen by several enumerators are kept once, matched by Id.
                    if (!devices.Any(d => d.Id == asciiTransport.Id))
                        devices.Add(asciiTransport);
                }
            }
            return devices;
        }

        private async Task<string> PairAndConnect(string address)
        {
            // The reset means a signal without identification, such as a Disconnected event,
            // yields null.
            _IsConnectedReal = null;
            var transport = await GetTransport(address);

            // The handle is created before ConnectAsync, so a state change raised during the
            // connect can signal it.
            _EventWaitHandle = new EventWaitHandle(false, EventResetMode.ManualReset);

            if (transport != null)
            {
                await transport.ConnectAsync();

                // This blocks with no timeout until OnManagerTransportChanged releases the handle.
                _EventWaitHandle.WaitOne();

                Utils.Trace.LogError("TSLConnectionHelperBase::PairAndConnect: State: " + transport.State.ToString());
                // The result is "Connected" or "Disconected" after an identification attempt, and
                // null if none happened. "Disconected" is also returned when no transport matched.
                return _IsConnectedReal.HasValue ? (_IsConnectedReal.Value ? "Connected" : "Disconected") : null;
            }
            return "Disconected";
        }

        public void RemoveEvents()
        {
            if (_Manager != null)
            {
                _Manager.TransportChanged -= OnManagerTransportChanged;
            }
            if (_OperationInventory != null)
            {
                _OperationInventory.TranspondersReceived -= OnTranspondersRecived;
                _OperationInventory.StateChanged -= OnStateChanged;
            }
            if (_FindTagOperation != null)
            {
                _FindTagOperation.TagFindUpdate -= OnTagFound;
            }
        }

        /// <summary>
        /// Unlike GetDevices, which starts Stopped enumerators, this starts only Idle ones.
        /// </summary>
        public void Start()
        {
            foreach (var transports in _Manager.Enumerators)
            {
                if (transports.State == EnumerationState.Idle)
                    transports.Start();
            }
        }

        public void Connect(string btAddress)
        {
            string connectStatus = null;
            // The caller blocks through a 500 ms delay plus the whole pairing wait.
            Task.Run(async () =>
            {
                await Task.Delay(500);
                connectStatus = await PairAndConnect(btAddress);

            }).Wait();
            // A null status, meaning no identification happened, is not reported.
            if (connectStatus != null)
                OnDeviceStatusChanged?.Invoke(connectStatus);
        }

        public void DisconnectReader()
        {
            // Every connected transport from each enumerator is disconnected before the reader
            // itself, and only when ActiveReader reports connected.
            if (ActiveReader != null && ActiveReader.IsConnected)
            {
                foreach (var transports in _Manager.Enumerators)
                {
                    IEnumerable<IAsciiTransport> devices = null;

                    Task.Run(async () =>
                    {
                        devices = await transports.ListAsciiTransportsAsync();
                    }).Wait();

                    foreach (var device in devices)
                    {
                        if (device.State == ConnectionState.Connected)
                        {
                            device.Disconnect();
                        }
                    }
                }
                Task.Run(async () =>
                {
                    await (ActiveReader as AsciiReader).DisconnectAsync();
                }).Wait();
            }
        }

        public void Disconnect()
        {
            if (_Manager != null)
            {
                // Events are removed first, so state changes raised while disconnecting don't
                // re-enter OnManagerTransportChanged.
                RemoveEvents();
                DisconnectReader();
                foreach (var transports in _Manager.Enumerators)
                {
                    transports.Stop();
                }
                // A null manager makes later calls skip this block, though the callbacks below are
                // still cleared.
                _Manager = null;
            }
            OnDevicesChanged = null;
            OnDeviceStatusChanged = null;
        }
    }
}

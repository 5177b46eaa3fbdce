/*
 * Wraps the Zebra RFID API. The constructor opens the reader list over the serial service
 * transport and registers for reader appear and disappear calls. ConnectReaderSync connects the
 * first reader and enables its events. EventStatusNotify then turns handheld trigger presses into
 * inventory or locate runs, and read and inventory start or stop events go out as C# events.
 * _Reader is shared by these methods and is null before ConnectReaderSync and after Disconnect.
 */
using System;
using System.Collections.Generic;
using Android.App;

//ZEBRA

using Com.Zebra.Rfid.Api3;

namespace AldeLin.RFID
{
    /// <summary>
    /// Connects the first Zebra reader and runs its scans from the handheld trigger: pressed starts an inventory (or the
    /// locate of LocateTagHexa in locate mode), released stops it. Reports the reader's name, the start and end of each
    /// scan and the tags it reads.
    /// </summary>
    public class ZebraRFIDHelper : Java.Lang.Object, Readers.IRFIDReaderEventHandler, IRfidEventsListener
    {
        Readers _Readers;
        RFIDReader _Reader;

        public event Action<string> DeviceNameSet;
        public event Action ScannStarted;
        public event Action ScannFinished;
        public event Action<TagData[]> ReadNotify;

        public string LocateTagHexa { get; set; }
        public bool IsLocateTageMode { get; set; }

        public ZebraRFIDHelper()
        {
            _Readers = new Readers(Application.Context, ENUM_TRANSPORT.ServiceSerial);
            Readers.Attach(this);
        }

        public bool IsConnected
        {
            get { return _Reader != null && _Reader.IsConnected; }
        }

        public IList<ReaderDevice> GetAvailableReaders()
        {
            return _Readers.AvailableRFIDReaderList;
        }

        /// <summary>
        /// Connects the first available reader and subscribes to its trigger, inventory and tag read events.
        /// </summary>
        public void ConnectReaderSync()
        {
            // With no reader in the list this index throws, so a reader must be available before
            // this call.
            ReaderDevice device = GetAvailableReaders()[0];
            _Reader = device.RFIDReader;
            _Reader.Connect();
            DeviceNameSet?.Invoke(device.Name);

            // The listener is added before the events are enabled, so the first events already
            // reach it.
            _Reader.Events.AddEventsListener(this);
            _Reader.Events.SetHandheldEvent(true);
            _Reader.Events.SetTagReadEvent(true);
            // With tag data attached to read events, ReadEventData.TagData is filled when
            // EventReadNotify runs.
            _Reader.Events.SetAttachTagDataWithReadEvent(true);
            _Reader.Events.SetInventoryStartEvent(true);
            _Reader.Events.SetInventoryStopEvent(true);
            // RFID trigger mode makes trigger presses arrive as HandheldTriggerEvent status
            // events, which are handled below.
            _Reader.Config.SetTriggerMode(ENUM_TRIGGER_MODE.RfidMode, true);
        }

        public void Disconnect()
        {
            // The IsConnected check means an unconnected reader is not asked to disconnect;
            // _Reader is cleared in either case.
            if (IsConnected)
                _Reader.Disconnect();
            _Reader = null;
        }

        public void DeInit()
        {
            Readers.Deattach(this);
            _Readers.Dispose();
        }

        public void RFIDReaderAppeared(ReaderDevice readerDevice)
        {
        }

        public void RFIDReaderDisappeared(ReaderDevice readerDevice)
        {
        }

        public void EventReadNotify(RfidReadEvents readEvents)
        {
            // Each read event carries one tag, which is wrapped in an array of length 1.
            ReadNotify?.Invoke(new[] { readEvents.ReadEventData.TagData });
        }

        public void EventStatusNotify(RfidStatusEvents statusEvents)
        {
            StatusEventData data = statusEvents.StatusEventData;
            // _Reader is used here without a null check, so trigger events must only come while a
            // reader is connected.
            if (data.StatusEventType == STATUS_EVENT_TYPE.HandheldTriggerEvent)
            {
                bool pressed = data.HandheldTriggerEventData.HandheldEvent == HANDHELD_TRIGGER_EVENT_TYPE.HandheldTriggerPressed;
                // The mode is read again at each press and at each release. If IsLocateTageMode
                // changes in between, the release stops the other action, not the one the press
                // started.
                if (IsLocateTageMode)
                {
                    if (pressed)
                        _Reader.Actions.TagLocationing.Perform(LocateTagHexa, null, null);
                    else
                        _Reader.Actions.TagLocationing.Stop();
                }
                else
                {
                    if (pressed)
                        _Reader.Actions.Inventory.Perform();
                    else
                        _Reader.Actions.Inventory.Stop();
                }
            }
            else if (data.StatusEventType == STATUS_EVENT_TYPE.InventoryStartEvent)
            {
                ScannStarted?.Invoke();
            }
            else if (data.StatusEventType == STATUS_EVENT_TYPE.InventoryStopEvent)
            {
                ScannFinished?.Invoke();
            }
        }
    }
}

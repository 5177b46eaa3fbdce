/*
 * Drives a Zebra RFID reader through ZebraRFIDHelper and provides the handler that creates it.
 * Initialize connects once and subscribes to the helper's start, finish and tag events, which
 * reach the base class as HandleStart, HandleFinish and HandleRead. SetConfiguration switches the
 * helper between normal reading and locating one tag, and Dispose removes the subscriptions and
 * disconnects. ReaderConfig's mode also decides whether OnTagsReaded fills in located distances.
 */
using System;
using System.Collections.Generic;
using AldeLin.Barcode;
using AldeLin.Settings;
using AldeLin.Utils;

//ZEBRA

using Com.Zebra.Rfid.Api3;

namespace AldeLin.RFID
{
    public class RFIDReaderZebra : BarcodeReaderRFIDBase
    {

        ZebraRFIDHelper _ZebraHelper;

        public RFIDReaderZebra()
             : base()
        {
        }

        /// <summary>
        /// Converts each TagData into an RFIDReadItem holding its id, its seen count cast to int
        /// and its peak RSSI, then hands the whole batch to HandleRead in one call.
        /// </summary>
        void OnTagsReaded(TagData[] tags)
        {
            List<RFIDReadItem> rfids = new List<RFIDReadItem>();
            foreach (TagData t in tags)
            {
                RFIDReadItem item = new RFIDReadItem(t.TagID, (int)t.TagSeenCount, t.PeakRSSI);
                // Relative distance is copied only in TagLocate mode; in other modes LocationInfo
                // is not read at all.
                if (ReaderConfig.Mode == RFIDReadingMode.TagLocate)
                {
                    item.RelativeDistance = (int)t.LocationInfo.RelativeDistance; 
                }
                rfids.Add(item);
            }
            HandleRead(rfids);
        }

        public override void Initialize()
        {
            if (_ZebraHelper == null)
            {
                _ZebraHelper = new ZebraRFIDHelper();
            }

            // Throws with a localized message when the helper lists no readers, before any
            // connection attempt.
            if (_ZebraHelper.GetAvailableReaders().Count == 0)
                throw new Exception(Resources.Strings.Strings.PRINT_NO_DEVICE_FOUND);
            if (!_ZebraHelper.IsConnected)
            {
                // Subscribed before ConnectReaderSync, so a device name raised while connecting
                // can reach DeviceName.
                _ZebraHelper.DeviceNameSet += delegate(string name)
                {
                    DeviceName = name;
                };
                _ZebraHelper.ConnectReaderSync();
                // The scan and tag handlers are attached only on this not-connected branch, so
                // calling Initialize on an already connected helper adds no second subscription.
                _ZebraHelper.ScannStarted += new Action(HandleStart);
                _ZebraHelper.ScannFinished += new Action(HandleFinish);
                _ZebraHelper.ReadNotify += new Action<TagData[]>(OnTagsReaded);
            }
            else
            {
                MNPlatform.Inst.ToastHelper.Show("Already connected");
            }
        }
        public override void SetConfiguration()
        {
            if (ReaderConfig.Mode == RFIDReadingMode.TagLocate)
            {
                _ZebraHelper.LocateTagHexa = ReaderConfig.LocateTagId;
                _ZebraHelper.IsLocateTageMode = true;
            }
            else
            {
                _ZebraHelper.LocateTagHexa = null;
                _ZebraHelper.IsLocateTageMode = false;                    
            }
        }
        public override void DeInitialize()
        {
            Dispose(true);
        }
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);

            // The helper is created only in Initialize, so without it there is nothing to
            // unsubscribe or disconnect.
            if (_ZebraHelper == null)
                return;
            _ZebraHelper.ScannStarted -= HandleStart;
            _ZebraHelper.ScannFinished -= HandleFinish;
            _ZebraHelper.ReadNotify -= OnTagsReaded;

            _ZebraHelper.Disconnect();
            DeviceName = null;
            _ZebraHelper.DeInit();
        }
    }

    public class RFIDReaderZebraHandler : BarcodeReaderHandlerRFIDBase<object>
    {
        public override string SettingsTitle
        {
            get { return "Zebra"; }
        }

        /// <summary>
        /// The settings argument is ignored; the Zebra reader is built without handler settings.
        /// </summary>
        protected override BarcodeReaderBase CreateReaderReal(object settings)
        {
            return new RFIDReaderZebra();
        }

        protected override void ShowConfigurationDialogReal(object owner, Action<bool> onSettingsSet, ActualSettings actualSettings, Action<int?, IProgressView, object> testClickedAction)
        {
            base.ShowConfigurationDialogReal(owner, onSettingsSet, actualSettings, testClickedAction);
        }

        public override RFIDReaderType RFIDType
        {
            get
            {
                return RFIDReaderType.Zebra;
            }
        }

        public override bool IsRFIDLocateModeAvailable => true;
    }
}

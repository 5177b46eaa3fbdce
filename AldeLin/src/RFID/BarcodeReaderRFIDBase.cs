/*
 * Shared scan logic for RFID readers. Subclasses call HandleStart when a scan begins, HandleRead
 * with each batch of tags from the hardware, and HandleFinish when it ends, and the class turns
 * these calls into the three public events. In inventory mode it keeps a running list of the tags
 * seen during the scan. It merges repeats by Id and tracks the tag with the highest RSSI, which is
 * passed out when the scan finishes. In tag locate mode, reads pass straight through, and a timer
 * restarted on every read sends a zero-distance item once reads stop.
 */
using AldeLin.Barcode;
using AldeLin.RFID.TagTranslation;
using AldeLin.Utils;
using System;
using System.Collections.Generic;
using System.Linq;

namespace AldeLin.RFID
{
    public abstract class BarcodeReaderRFIDBase : BarcodeReaderDeviceBase
    {
        public string DeviceName { get; protected set; }

        public event Action<List<RFIDReadItem>> OnRFIDScanned;
        public event Action<RFIDReadItem> OnRFIDScanFinished;
        public event Action OnRFIDScanStarted;

        /// <summary>
        /// Set only through SwitchScanningMode. HandleRead reads its Mode on every batch, so it
        /// must be set before the first read arrives.
        /// </summary>
        public RFIDReaderConfig ReaderConfig { get; private set; }

        /// <summary>
        /// Created on the first locate read and reused after that. Destroy disposes it and clears
        /// the field, so a later locate read creates a new one.
        /// </summary>
        ITimer _Timer;

        /// <summary>
        /// Tags collected during the current scan. HandleStart resets it, and HandleRead creates it
        /// if no start was seen.
        /// </summary>
        List<RFIDReadItem> _ScannedRFIDs;
        /// <summary>
        /// The item with the highest RSSI since the last HandleStart. It is null until a read
        /// arrives, and it is the value passed to OnRFIDScanFinished.
        /// </summary>
        RFIDReadItem _ClosestScannedRFID;

        public virtual bool TagLocateResetTimerNeeded
        {
            get { return true; }
        }

        public virtual bool IsReconnectNeededOnActivate
        {
            get { return false; }
        }

        protected void HandleStart()
        {
            HandleStart(true);
        }

        /// <summary>
        /// Passing false clears the collected tags without raising OnRFIDScanStarted.
        /// </summary>
        protected void HandleStart(bool isEventFiringNeeded)
        {
            _ScannedRFIDs = new List<RFIDReadItem>();
            _ClosestScannedRFID = null;

            if (isEventFiringNeeded)
            {
                OnRFIDScanStarted();
            }
        }

        /// <summary>
        /// Stopping the timer keeps a pending locate reset from firing after the scan has ended.
        /// The finished event carries the closest item, which is null if nothing was read.
        /// </summary>
        protected void HandleFinish()
        {
            if (_Timer != null)
            {
                _Timer.Stop();
            }

            OnRFIDScanFinished(_ClosestScannedRFID);
        }

        protected virtual void HandleRead(List<RFIDReadItem> rfids)
        {
            // In locate mode, tags are neither parsed nor collected. The batch goes straight to
            // OnRFIDScanned, and even an empty batch restarts the reset timer.
            if (ReaderConfig.Mode == RFIDReadingMode.TagLocate)
            {
                if (TagLocateResetTimerNeeded)
                {
                    StartResetLocateTimer();
                }

                if (rfids.Count > 0)
                {
                    OnRFIDScanned(rfids);
                }

                return;
            }

            if (_ScannedRFIDs == null)
            {
                _ScannedRFIDs = new List<RFIDReadItem>();
            }

            var newRfids = new List<RFIDReadItem>();

            foreach (var item in rfids)
            {
                //Get GS1, vendor or hexa strings.

                ParseTagId(item);

                // Repeats are matched by Id. Take a stored tag at RSSI -60: an incoming read at
                // -50 adds its count, raises the stored RSSI to -50 and is reported again, while a
                // read at -70 only adds its count.
                var existing = _ScannedRFIDs.FirstOrDefault(r => r.Id == item.Id);
                if (existing != null)
                {
                    existing.SeenCount += item.SeenCount;

                    if (existing.RSSI < item.RSSI)
                    {
                        existing.RSSI = item.RSSI;
                        newRfids.Add(item);
                    }
                }
                else
                {
                    newRfids.Add(item);
                }

                // The closest tag is chosen from every read, including repeats that were not
                // reported.
                if (_ClosestScannedRFID == null)
                {
                    _ClosestScannedRFID = item;
                }
                else
                {
                    if (item.RSSI > _ClosestScannedRFID.RSSI)
                    {
                        _ClosestScannedRFID = item;
                    }
                }
            }

            //Add previously seen and new RFIDs to list
            _ScannedRFIDs.AddRange(newRfids);

            // Listeners only hear about batches that contain new or stronger tags.
            if (newRfids.Count > 0)
            {
                OnRFIDScanned(newRfids);
            }
        }

        /// <summary>
        /// Stopping and then starting restarts the countdown. The zero-distance item is therefore
        /// sent only when no read arrives within the 1000 interval after the last one.
        /// </summary>
        void StartResetLocateTimer()
        {
            if (_Timer == null)
            {
                _Timer = MNPlatform.Inst.CreateTimer();
            }

            _Timer.Stop();
            _Timer.Start(() =>
            {
                // An item with no Id and RelativeDistance 0 tells listeners that the located tag
                // is no longer being read.
                OnRFIDScanned(new List<RFIDReadItem> { new RFIDReadItem { RelativeDistance = 0 } });
            }, 1000);
        }

        /// <summary>
        /// Fills TagUri and Text from the key and value that EPCTagTranslate returns for the item's
        /// Id.
        /// </summary>
        public void GetGS1FromHexa(RFIDReadItem item)
        {
            var result = EPCTagTranslate.ParseEPCTag(item.Id);
            item.TagUri = result.Key;
            item.Text = result.Value;
        }

        public virtual void Initialize()
        { }

        /// <summary>
        /// By default, resuming re-runs Initialize and pausing runs DeInitialize, so set-up done in
        /// those hooks is redone around a pause.
        /// </summary>
        public virtual void OnResume()
        {
            Initialize();
        }

        public virtual void DeInitialize()
        { }

        public virtual void OnPause()
        {
            DeInitialize();
        }

        /// <summary>
        /// Called for every inventory-mode read before merging. Overrides can replace the EPC
        /// translation.
        /// </summary>
        public virtual void ParseTagId(RFIDReadItem item)
        {
            GetGS1FromHexa(item);
        }

        /// <summary>
        /// Stores the new config before calling the SetConfiguration hook, so overrides can already
        /// read ReaderConfig.
        /// </summary>
        public void SwitchScanningMode(RFIDReaderConfig scanningModeConfig)
        {
            ReaderConfig = scanningModeConfig;

            SetConfiguration();
        }

        public virtual void SetConfiguration()
        { }

        public override void Destroy()
        {
            base.Destroy();

            if (_Timer != null)
            {
                _Timer.Destroy();
                _Timer = null;
            }
        }
    }
}

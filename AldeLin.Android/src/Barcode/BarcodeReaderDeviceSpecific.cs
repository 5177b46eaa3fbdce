/*
 * Receives barcodes that a device's own scanning service sends as Android broadcasts. The action,
 * optional category and data field come from ReaderSettingsDeviceSpecific and are handed to a
 * DeviceSpecificBroadcastReceiver. Switching IsEnabled registers that receiver on the current
 * activity or unregisters it. Each text the receiver reports is passed to OnTagRead. _IsRegistered
 * and _RegisteredActivity together make sure an unregister goes to the activity that was
 * registered on, and happens at most once.
 */
using System;
using Android.App;
using Plugin.CurrentActivity;

namespace AldeLin.Barcode
{
    public class BarcodeReaderDeviceSpecific : BarcodeReaderDeviceBase
    {
        /// <summary>
        /// True only between a successful RegisterReceiver call and the matching UnregisterReceiver
        /// call.
        /// </summary>
        private bool _IsRegistered = false;

        private Activity _RegisteredActivity;

        private DeviceSpecificBroadcastReceiver _BroadcastReceiver;

        /// <summary>
        /// Read fresh on each access, so it can differ from the activity stored in
        /// _RegisteredActivity.
        /// </summary>
        private Activity Activity => CrossCurrentActivity.Current.Activity;

        private ReaderSettingsDeviceSpecific _Settings;

        public BarcodeReaderDeviceSpecific(ReaderSettingsDeviceSpecific settings)
        {
            _Settings = settings;
            _BroadcastReceiver = new DeviceSpecificBroadcastReceiver(_Settings);

            // The scanned text is passed both as the first and the third OnTagRead argument, with
            // null in between.
            _BroadcastReceiver.BarcodeScanned = (barcodedText) =>
            {
                OnTagRead(barcodedText, null, barcodedText);
            };
        }

        public override bool IsEnabled
        {
            get
            {
                return base.IsEnabled;
            }
            set
            {
                // The base value is updated first, then the receiver is registered or unregistered
                // to match it.
                base.IsEnabled = value;

                if (value == true)
                {
                    Initialize();
                }
                else
                {
                    DeInitialize();
                }
            }
        }

        public void Initialize()
        {
            // Unregisters any earlier registration first, so calling Initialize twice in a row
            // leaves one registration, not two.
            DeInitialize();

            var intentFilterBarcode = new Android.Content.IntentFilter();
            intentFilterBarcode.AddAction(_Settings.DeviceSpecAction);

            // Hiba: Signature: 0000000001 ExceptionType: 'Java.Lang.IllegalArgumentException'
            var category = _Settings.DeviceSpecCategory;
            if (!String.IsNullOrEmpty(category))
            {
                intentFilterBarcode.AddCategory(category);
            }

            // Kept, so DeInitialize unregisters from the activity the receiver was registered on.
            _RegisteredActivity = Activity;
            _RegisteredActivity.RegisterReceiver(_BroadcastReceiver, intentFilterBarcode);

            _IsRegistered = true;
        }

        public void DeInitialize()
        {
            // Makes repeated calls harmless, and protects UnregisterReceiver from running on a
            // receiver that was never registered.
            if (!_IsRegistered)
            {
                return;
            }

            _RegisteredActivity.UnregisterReceiver(_BroadcastReceiver);
            _RegisteredActivity = null;

            _IsRegistered = false;
        }
    }
}

/*
 * Broadcast receiver for scanners that deliver barcodes as intents. It accepts only the action
 * named in its settings, reads the barcode from the configured extra, and hands non-empty text to
 * BarcodeScanned. When nothing can be delivered, every readable extra is written to the error log
 * instead.
 */
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using AldeLin.Utils;
using System;
using System.Text;

namespace AldeLin.Barcode
{
    public class DeviceSpecificBroadcastReceiver : BroadcastReceiver
    {
        /// <summary>
        /// Set by the owner; while it is null, every matching intent is logged rather than
        /// delivered.
        /// </summary>
        public Action<string> BarcodeScanned;
        private ReaderSettingsDeviceSpecific _Settings;

        public DeviceSpecificBroadcastReceiver(ReaderSettingsDeviceSpecific settings)
        {
            _Settings = settings;
        }

        public override void OnReceive(Context context, Intent intent)
        {
            var action = intent.Action;
            if (action != null && action == _Settings.DeviceSpecAction)
            {
                var b = intent.Extras;
                if (b != null)
                {
                    // Try to read string first
                    string value = b.GetString(_Settings.DeviceSpecDataID);
                    // If the extra is missing as a string or is empty, the code falls back to a
                    // byte array decoded as UTF-8.
                    if (string.IsNullOrEmpty(value))
                    {
                        // Try to read as byte array
                        var valueArray = b.GetByteArray(_Settings.DeviceSpecDataID);
                        if (valueArray != null)
                        {
                            value = System.Text.Encoding.UTF8.GetString(valueArray);
                        }
                    }
                    // The log branch is also taken when neither form yields text, and it lists all
                    // the extras with their keys.
                    if (BarcodeScanned != null && !string.IsNullOrEmpty(value))
                    {
                        Trace.LogDebug("Barcoded text: " + value);
                        BarcodeScanned(value);
                    }
                    else
                    {
                        LogIntentExtras(b);
                    }
                }
            }
        }

        private void LogIntentExtras(Bundle bundle)
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();

            sb.AppendLine("Device specific barcoded extra:");
            foreach (var key in bundle.KeySet())
            {
                var o = bundle.Get(key);
                // A value that throws, such as a null value on ToString or a missing byte array
                // passed to GetString, only skips that key.
                try
                {
                    string value = o.ToString();
                    if (string.IsNullOrEmpty(value))
                    {
                        var valueArray = bundle.GetByteArray(key);
                        value = System.Text.Encoding.UTF8.GetString(valueArray);
                    }
                    if (!string.IsNullOrEmpty(value))
                    {
                        sb.AppendLine(string.Format("ID: {0} - Value: {1}", key, value));
                    }
                }
                catch (Exception)
                {
                }
            }

            Trace.LogError(sb.ToString());
        }
    }
}

/*
 * Checks that the device-specific barcode receiver turns a scanner's broadcast into a scanned
 * code. Scan registers a receiver for the configured action, sends one intent, unregisters the
 * receiver in a finally block and returns what the BarcodeScanned callback captured, or null if
 * nothing came. Both tests go through it.
 */
using System;
using System.Linq;
using System.Text;
using AldeLin.Barcode;
using AldeLin.Utils;
using Android.App;
using Android.Content;
using Xunit;

namespace AldeLin.Android.Tests
{
    public class DeviceSpecificScannerTests
    {
        private static string Scan(Intent intent)
        {
            var settings = new ReaderSettingsDeviceSpecific { DeviceSpecAction = "com.scanner.ACTION_DECODE", DeviceSpecDataID = "barcode_string" };
            var receiver = new DeviceSpecificBroadcastReceiver(settings);
            string scanned = null;
            receiver.BarcodeScanned = code => scanned = code;
            // The filter uses the settings' action, so only intents with that action reach this
            // receiver.
            Application.Context.RegisterReceiver(receiver, new IntentFilter(settings.DeviceSpecAction));
            try { Application.Context.SendBroadcast(intent); }
            finally { Application.Context.UnregisterReceiver(receiver); }
            return scanned;
        }

        [Fact]
        public void ScannerBroadcast_DeliversTheCode()
        {
            Assert.Equal("4006381333931", Scan(new Intent("com.scanner.ACTION_DECODE").PutExtra("barcode_string", "4006381333931")));
        }

        [Fact]
        public void ACodeSentAsBytes_IsReadAsUtf8()
        {
            // The extra is a byte array rather than a string, and the expected code is its UTF-8
            // decoding, accented letters included.
            Assert.Equal("ÁRVÍZ-42", Scan(new Intent("com.scanner.ACTION_DECODE").PutExtra("barcode_string", Encoding.UTF8.GetBytes("ÁRVÍZ-42"))));
        }
    }
}

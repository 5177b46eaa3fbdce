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
            Assert.Equal("ÁRVÍZ-42", Scan(new Intent("com.scanner.ACTION_DECODE").PutExtra("barcode_string", Encoding.UTF8.GetBytes("ÁRVÍZ-42"))));
        }

        [Fact]
        public void TheStartHandsTheBroadcastScannerToTheCore_AndItsScanReachesTheCore()
        {
            ActivityHost.Launch<MainActivity>();
            try
            {
                // the core's readers are the ones MainActivity hands on; the reader's settings come from the app database
                // (at a login the core loads them from there), the action defaulting to the app's own
                IBarcodeReaderHandler handler = BarcodeManager.GetAvailableBarcodeHandlers().Single(h => h.Type == BarcodeReaderType.DeviceSpecific);
                using (var appDb = MNPlatform.Inst.CreateAppDBManager())
                    handler.LoadSettings(appDb);
                Exception failed = new Exception("not finished");
                BarcodeManager.Initialize(MNPlatform.Inst.PlatformBehavior.DefaultBarcodeScannerMode, ex => failed = ex, false);
                Assert.Null(failed);
                Assert.True(BarcodeManager.IsDeviceSpecificMode);

                string scanned = null;
                BarcodeManager.Reader.BarcodeScanned += (code, original) => scanned = code;
                Application.Context.SendBroadcast(new Intent(Constants.SETTING_BARCODE_DEVICE_SPEC_ACTION_DEFAULT).PutExtra("", "4006381333931"));
                Assert.Equal("4006381333931", scanned);
            }
            finally
            {
                BarcodeManager.Destroy();
                ActivityHost.Shutdown();
            }
        }
    }
}

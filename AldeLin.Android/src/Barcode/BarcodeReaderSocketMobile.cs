/*
 * Drives a SocketMobile scanner through its capture helper. Enabling the reader broadcasts a start
 * request to the companion service and opens a capture client on a worker thread, retrying the
 * open; disabling closes the client. Arrival, removal and decoded-data events from the helper are
 * shown as toasts, and decoded text is passed on through OnTagRead. A shared stop flag lets a stop
 * request end an open loop that is still retrying.
 */
using System;
using System.Threading.Tasks;
using Android.App;
using Android.Widget;
using Java.Lang;
using AldeLin.Utils;

namespace AldeLin.Barcode
{
    public class BarcodeReaderSocketMobile : BarcodeReaderDeviceBase
    {
        /// <summary>
        /// Looked up on every access, so toasts and broadcasts use whichever activity is current at
        /// that moment.
        /// </summary>
        Android.App.Activity Activity => Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity;
        public string CaptureServiceAction = "com.socketmobile.capture.START_SERVICE";
        public string CaptureServicePackage = "com.socketmobile.companion";
        public string CaptureServiceStartCmd = "com.socketmobile.capture.StartService";

        private const string APP_ID = "YOUR_APP_ID";
        private const string DEV_ID = "YOUR_DEVELOPER_ID";
        private const string APP_KEY = "YOUR_APP_KEY";

        public SocketMobileCaptureHelper Capture;
        private bool _IsDispossed;

        public override bool IsEnabled
        {
            get => base.IsEnabled;
            // The base value is stored first, and every assignment of true calls Initialize again,
            // which restarts the client.
            set
            {
                base.IsEnabled = value;
                if (value)
                {
                    Initialize();
                }
                else
                {
                    DeInitialize();
                }
            }
        }

        /// <summary>
        /// Raises the stop flag before anything else so a running open loop in StartCaptureClient
        /// sees it; being async void, callers don't wait for the close to finish.
        /// </summary>
        private async void StopCaptureClient()
        {
            _IsDispossed = true;
            if (Capture == null)
            {
                return;
            }
            await Capture.CloseAsync();
        }

        private void StartCaptureService()
        {
            var svcIntent = new Android.Content.Intent(CaptureServiceAction);
            svcIntent.SetComponent(new Android.Content.ComponentName(
                CaptureServicePackage,
                CaptureServiceStartCmd));
            svcIntent.AddFlags(Android.Content.ActivityFlags.NewTask); // Add flags if necessary
            Activity.SendBroadcast(svcIntent);
        }

        private async System.Threading.Tasks.Task<long> StartCaptureClient()
        {
            int Retries = 0;
            long result;
            Capture = new SocketMobileCaptureHelper();
            Capture.DoNotUseWebSocket = true;

            Capture.DeviceArrival += OnDeviceArrival;
            Capture.DeviceRemoval += OnDeviceRemoval;
            Capture.DecodedData += OnDecodedData;
            // Opens repeatedly while the helper returns -27, pausing 500 ms between tries. After
            // the 60th such result the loop stops and keeps that result, with about 29.5 s of
            // waiting in total; a raised stop flag returns -91 instead.
            while ((result = await OpenCapture()) == -27L)
            {
                if (_IsDispossed)
                {
                    return -91L;
                }
                Retries++;
                if (Retries == 60)
                {
                    break;
                }
                await Task.Delay(500);
            }

            // The outcome toast is posted to the UI thread because this method runs inside
            // Task.Run.
            Activity.RunOnUiThread(() =>
            {
                Toast.MakeText(Activity, "StartCaptureClient result is: " + result + " Retries: " + Retries, ToastLength.Short).Show();
            });
            return result;
        }

        public void Initialize()
        {
            StartCaptureService();
            // Any previous client is closed first; that sets the stop flag, which the next line
            // clears so the new open loop isn't cut short.
            if (Capture != null)
            {
                StopCaptureClient();
            }
            _IsDispossed = false;

            Task.Run(async () =>
            {
                await StartCaptureClient();
                // Cleared before the open and again after StartCaptureClient returns, so a stop
                // issued during the open phase still ends the retry loop.
                _IsDispossed = false;
            });
        }

        public void DeInitialize()
        {
            StopCaptureClient();
        }

        public async void OnDeviceArrival(object sender, SocketMobileCaptureHelper.DeviceArgs arrivedDevice)
        {
            // The name is read before the battery query is awaited, and the toast is posted to the
            // UI thread.
            string FriendlyName = arrivedDevice.CaptureDevice.GetDeviceInfo().Name;
            var resultBattery = await arrivedDevice.CaptureDevice.GetBatteryLevelAsync();

            Activity.RunOnUiThread(() =>
            {
                Toast.MakeText(Activity, "Arrival:\n" +
                    FriendlyName + "\nBattery: " + resultBattery.Percentage, ToastLength.Long).Show();
            });
        }

        public void OnDeviceRemoval(object sender, SocketMobileCaptureHelper.DeviceArgs removedDevice)
        {
            Activity.RunOnUiThread(() =>
            {
                Toast.MakeText(Activity, "Scanner removed.", ToastLength.Short).Show();
            });
        }

        public void OnDecodedData(object sender, SocketMobileCaptureHelper.DecodedDataArgs decodedData)
        {
            string barcodedText = decodedData.DecodedData.DataToUTF8String;

            Activity.RunOnUiThread(() =>
            {
                Toast.MakeText(Activity, "Scanned data: " + barcodedText, ToastLength.Short).Show();
            });

            // The decoded text is passed as both the first and the third argument, with null in
            // between.
            OnTagRead(barcodedText, null, barcodedText);
        }

        public async Task<long> OpenCapture()
        {
            long result = await Capture.OpenAsync(APP_ID, DEV_ID, APP_KEY);
            return result;
        }
    }
}

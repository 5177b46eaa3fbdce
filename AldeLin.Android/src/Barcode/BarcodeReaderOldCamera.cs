/*
 * Scans barcodes through the external ZXing scanner app. OpenCameraScanner starts that app's SCAN
 * intent for a result with RequestCode.BARCODE. If starting it fails, the code shows an error when
 * the app is installed and otherwise offers to search for it in the app store. ParseActivityResult
 * turns the activity result into a success or cancel pair. HandleResult reports that pair to
 * BarcodeManager.CameraReaderInstance.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using AldeLin.Barcode.Exceptions;
using AldeLin.Resources.Strings;
using AldeLin.Settings;
using AldeLin.Utils;
using AldeLin.Utils.Modal;
using Plugin.CurrentActivity;
using System;
using Xamarin.Forms;
using ZXing;

namespace AldeLin.Barcode
{
    public class OldBarcodeReaderCamera : BarcodeReaderCameraBase
	{
        private const string PACKAGE = "com.google.zxing.client.android";

        public const string ALL_CODE_TYPES = null;

		public OldBarcodeReaderCamera()
		{
		}

        private bool IsAppInstalled(string packageName)
        {
            var pm = CrossCurrentActivity.Current.Activity.PackageManager;
            try
            {
                // GetPackageInfo throws when the package is not installed, so any exception here
                // means false.
                pm.GetPackageInfo(packageName, PackageInfoFlags.Activities);
                return true;
            }
            catch (Exception) { }
            return false;
        }

        protected override void OpenCameraScanner(object owner, bool scanQRCodeOnly)
		{
            base.OpenCameraScanner(owner, scanQRCodeOnly);

			try
			{
				// The scan result comes back through the activity's result handling, where
				// ParseActivityResult recognises it by RequestCode.BARCODE.
				CrossCurrentActivity.Current.Activity.StartActivityForResult(InitScanIntent(), RequestCode.BARCODE);
			}
            catch (Exception ex)
            {
                Trace.LogError(ex);

                if (IsAppInstalled(PACKAGE))
                {
                    MNPlatform.Inst.MessageBoxHelper.ShowError("Starting barcode reader failed.");
                }
                else
                {
                    ShowDownloadDialog(CrossCurrentActivity.Current.Activity, Strings.BARCODE_INSTALL_TITLE, Strings.BARCODE_INSTALL_MESSAGE, Strings.BOOL_VISIBLE_TRUE, Strings.BOOL_VISIBLE_FALSE);
                }
            }
		}

		private static Intent InitScanIntent()
		{
			// Gives the action "com.google.zxing.client.android.SCAN", which the ZXing app
			// handles.
			Intent intent = new Intent(PACKAGE + ".SCAN");
			intent.AddCategory(Intent.CategoryDefault);

			intent.PutExtra("SCAN_FORMATS", (string)null);

            intent.PutExtra("ASSUME_GS1", "ASSUME_GS1");

			return intent;
		}

        private static AlertDialog ShowDownloadDialog(Activity activity, string stringTitle, string stringMessage, string stringButtonYes, string stringButtonNo)
        {
            AlertDialog.Builder downloadDialog = new AlertDialog.Builder(activity);
            downloadDialog.SetTitle(stringTitle);
            downloadDialog.SetMessage(stringMessage);
            downloadDialog.SetPositiveButton(stringButtonYes, (dialogInterface, i) =>
            {
                try
                {
                    // A market: search URI for the scanner's package. If no activity can open it,
                    // the exception is logged and nothing else happens.
                    var uri = Android.Net.Uri.Parse("market://search?q=pname:" + PACKAGE);
                    var intent = new Intent(Intent.ActionView, uri);
                    activity.StartActivity(intent);
                }
                catch (System.Exception ex)
                {
                    Trace.LogError(ex);
                }
            });
            // The negative button only closes the dialog.
            downloadDialog.SetNegativeButton(stringButtonNo, (dialogInterface, i) => { });
            return downloadDialog.Show();
        }

		// KeyValuePairs<isBarcode, result>
		public static KeyValuePairs<bool, string> ParseActivityResult(int requestCode, Android.App.Result resultCode, Intent intent)
		{
			// Returns null for any other request code, and for result codes other than Ok and
			// Canceled, so HandleResult then does nothing.
			if (requestCode == RequestCode.BARCODE)
			{
				if (resultCode == Android.App.Result.Ok)
				{
					string result = intent.GetStringExtra("SCAN_RESULT");
					string resultFormat = intent.GetStringExtra("SCAN_RESULT_FORMAT");

					// Removes the three-character prefix, for example "]C10101234" becomes
					// "0101234".
					if (result.StartsWith("]C1"))
					{
						//fulltrust barcode, removing leading tokens
						result = result.Substring(3);
					}

					return new KeyValuePairs<bool, string>(true, result);
				}
				else if (resultCode == Android.App.Result.Canceled)
				{
					return new KeyValuePairs<bool, string>(false, null);
				}
			}

			return null;
		}

        /// <summary>
        /// A Key of false reports a cancelled scan. A Key of true reports the text and then calls
        /// HandleScan.
        /// </summary>
        public static void HandleResult(KeyValuePairs<bool, string> result)
        {
            if (result == null)
            {
                return;
            }

            if (result.Key == false)
            {
                BarcodeManager.CameraReaderInstance.OnScanFinished(null, false);
            }
            else
            {
                BarcodeManager.CameraReaderInstance.OnScanFinished(result.Value, true);
                BarcodeManager.CameraReaderInstance.HandleScan();
            }
        }
	}

    /// <summary>
    /// Supplies an OldBarcodeReaderCamera for the camera handler, ignoring the settings object.
    /// </summary>
    public class OldBarcodeReaderHandlerCamera : BarcodeReaderHandlerCameraBase<object>
    {
        protected override BarcodeReaderBase CreateReaderReal(object settings)
        {
            return new OldBarcodeReaderCamera();
        }
    }
}

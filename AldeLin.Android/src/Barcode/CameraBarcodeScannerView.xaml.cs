/*
 * Camera barcode view that configures the ZXing scanner, picks a preview resolution matching the
 * screen's shape, and starts or stops scanning as its binding context is set or cleared. Scan
 * results go to the bound CameraBarcodeScannerViewModel, which also receives a callback that stops
 * scanning when it is destroyed.
 */
using System;
using System.Collections.Generic;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ZXing.Mobile;
using ZXing.Net.Mobile.Forms;

namespace AldeLin.Barcode
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CameraBarcodeScannerView : ContentView
    {
        public CameraBarcodeScannerView()
        {
            InitializeComponent();
            zxing.Options.AutoRotate = true;
            zxing.Options.CameraResolutionSelector = CalculateCameraResolution;
            zxing.Options.AssumeGS1 = true;
            zxing.OnScanResult += ZxingOnScanResult;
            this.BindingContextChanged += OnBindingContextChanged;
        }

        private CameraResolution CalculateCameraResolution(List<CameraResolution> availableResolutions)
        {
            // Portrait swaps the display's width and height, so the ratio below has the same
            // orientation in both modes; e.g. a 1080x2340 portrait display gives width 2340 and
            // height 1080.
            double DeviceWidthInPixel = DeviceDisplay.MainDisplayInfo.Orientation == DisplayOrientation.Portrait
                ? DeviceDisplay.MainDisplayInfo.Height
                : DeviceDisplay.MainDisplayInfo.Width;
            double DeviceHeightInPixel = DeviceDisplay.MainDisplayInfo.Orientation == DisplayOrientation.Portrait
                ? DeviceDisplay.MainDisplayInfo.Width
                : DeviceDisplay.MainDisplayInfo.Height;

            // How I think about finding the "correct" aspect ratio for the preview:
            // Most if not all camera's support video at 16:9 and some support 4:3, this means video can always
            // be shown on these devices in that aspect ratio without it being skewed.
            // Calculate a guess at the people preview aspect ratio
            double cameraPreviewAspectRatio = DeviceWidthInPixel / DeviceHeightInPixel;

            // In either orientation this works out to the display's reported Height, which is
            // compared with each camera height.
            double deviceCutDimension = DeviceDisplay.MainDisplayInfo.Orientation == DisplayOrientation.Portrait
                ? DeviceWidthInPixel
                : DeviceHeightInPixel;
            CameraResolution resolution = null;
            //go through the supplied
            double? candidateGoodAspectRatioAbs = null;
            double? candidateGoodHeightAbs = null;
            // Keeps the resolution whose width/height ratio is nearest the display ratio and
            // breaks exact ties by the height closest to deviceCutDimension; the first entry seeds
            // the candidate, and an empty list returns null. With ratio 2.17 and cut 2340,
            // 1920x1080 and 1280x720 both differ by 0.39 and beat 640x480 at 0.83, and 1080 is
            // nearer 2340 than 720, so 1920x1080 wins.
            foreach (var r in availableResolutions)
            {
                //lets compare some stuff and if it is a better match make that the candidate
                double cameraAspectRatio = Math.Abs((double)r.Width / r.Height - cameraPreviewAspectRatio);
                double heightAbs = Math.Abs(r.Height - deviceCutDimension);

                if (candidateGoodAspectRatioAbs == null)
                {
                    candidateGoodAspectRatioAbs = cameraAspectRatio;
                    candidateGoodHeightAbs = heightAbs;
                    resolution = r;
                }

                if (cameraAspectRatio == candidateGoodAspectRatioAbs && heightAbs < candidateGoodHeightAbs)
                {
                    candidateGoodHeightAbs = heightAbs;
                    resolution = r;
                    continue;
                }

                if (cameraAspectRatio < candidateGoodAspectRatioAbs)
                {
                    candidateGoodAspectRatioAbs = cameraAspectRatio;
                    candidateGoodHeightAbs = heightAbs;
                    resolution = r;
                    continue;
                }
            }


            return resolution;
        }

        private void OnBindingContextChanged(object sender, EventArgs e)
        {
            // Scanning runs only while a view model is bound. The bound object must be a
            // CameraBarcodeScannerViewModel, because it is cast and used without a check.
            if (BindingContext != null)
            {
                zxing.IsScanning = true;
                (BindingContext as CameraBarcodeScannerViewModel).Destroyed = OnDestroy;
            }
            else
            {
                zxing.IsScanning = false;
            }
        }

        private void ZxingOnScanResult(ZXing.Result result)
        {
            // Results that arrive while no view model is bound are dropped.
            if (BindingContext != null)
            {
                (BindingContext as CameraBarcodeScannerViewModel).OnScanned(result.Text);
            }
        }

        private void OnDestroy()
        {
            zxing.IsScanning = false;
        }
    }
}

// Stand-in for ZXing.Net.Mobile.Forms' ZXingScannerView: a Xamarin.Forms view that, while IsScanning, decodes
// the camera frames it is given with the real ZXing.Net and raises OnScanResult for each code it finds.
// There is no camera here: a frame is an image handed in through ScanImage, or the image file that the
// setting (environment variable) ZXING_CAMERA_IMAGE names, scanned each time scanning starts; a host that
// has the code itself hands it in through ScanCode.
using System;
using System.IO;
using System.Threading.Tasks;
using SkiaSharp;
using Xamarin.Forms;
using ZXing.Mobile;

namespace ZXing.Net.Mobile.Forms
{
    public delegate void ScanResultDelegate(ZXing.Result result);

    public class ZXingScannerView : View
    {
        public const string CameraImageSetting = "ZXING_CAMERA_IMAGE";

        public static readonly BindableProperty OptionsProperty =
            BindableProperty.Create(nameof(Options), typeof(MobileBarcodeScanningOptions), typeof(ZXingScannerView),
                defaultValueCreator: bindable => new MobileBarcodeScanningOptions());

        public static readonly BindableProperty IsScanningProperty =
            BindableProperty.Create(nameof(IsScanning), typeof(bool), typeof(ZXingScannerView), false,
                propertyChanged: (bindable, oldValue, newValue) =>
                {
                    if ((bool)newValue)
                        ((ZXingScannerView)bindable).ScanSettingImage();
                });

        public event ScanResultDelegate OnScanResult;

        public MobileBarcodeScanningOptions Options
        {
            get { return (MobileBarcodeScanningOptions)GetValue(OptionsProperty); }
            set { SetValue(OptionsProperty, value); }
        }

        public bool IsScanning
        {
            get { return (bool)GetValue(IsScanningProperty); }
            set { SetValue(IsScanningProperty, value); }
        }

        /// <summary>
        /// Decodes one frame. Returns the code found, or null; a code found while scanning is also raised
        /// through OnScanResult.
        /// </summary>
        public ZXing.Result ScanImage(SKBitmap frame)
        {
            ZXing.Result result;
            using (var rgba = frame.Copy(SKColorType.Rgba8888))
            {
                var source = new RGBLuminanceSource(rgba.Bytes, rgba.Width, rgba.Height, RGBLuminanceSource.BitmapFormat.RGBA32);
                var reader = new BarcodeReaderGeneric { AutoRotate = Options.AutoRotate };
                reader.Options.AssumeGS1 = Options.AssumeGS1;
                reader.Options.TryHarder = true;
                result = reader.Decode(source);
            }
            if (result != null && IsScanning)
                OnScanResult?.Invoke(result);
            return result;
        }

        /// <summary>Reports a code read by other means, as the scanner would report it while scanning.</summary>
        public void ScanCode(string text, BarcodeFormat format)
        {
            if (IsScanning)
                OnScanResult?.Invoke(new ZXing.Result(text, null, null, format));
        }

        private void ScanSettingImage()
        {
            string path = Environment.GetEnvironmentVariable(CameraImageSetting);
            if (string.IsNullOrEmpty(path) || !File.Exists(path))
                return;
            // Frames come from the camera's own thread, never from the one that started scanning.
            Task.Run(() =>
            {
                using (var frame = SKBitmap.Decode(path))
                {
                    if (frame != null)
                        ScanImage(frame);
                }
            });
        }
    }
}

/*
 * Offers NFC tag reading as a barcode reader type, always reported as available. The created
 * BarcodeReaderNFC throws BarcodeScannerInitializationException when the device has no NFC
 * adapter.
 */
using Android.Nfc;
using AldeLin.Barcode.Exceptions;
using AldeLin.Utils;

namespace AldeLin.Barcode
{
    public class BarcodeReaderHandlerNFC : BarcodeReaderHandlerDeviceBase<object>
    {
        public override BarcodeReaderType Type => BarcodeReaderType.Nfc;

        public override string SettingsTitle => Resources.Strings.Strings.SETTINGS_BARCODE_SCANNER_MODE_NFC;

        protected override BarcodeReaderAvailability CheckAvailabilityReal()
        {
            return BarcodeReaderAvailability.Yes;
        }

        protected override BarcodeReaderBase CreateReaderReal(object settings)
        {
            return new BarcodeReaderNFC();
        }
    }
}

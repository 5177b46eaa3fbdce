/*
 * Makes the keyboard reader handler create the Android-specific keyboard reader.
 */
namespace AldeLin.Barcode
{
    public class BarcodeReaderKeyboardHandlerAndroid : BarcodeReaderHandlerKeyboard
    {
        protected override BarcodeReaderBase CreateReaderReal(BarcodeReaderSettingsKeyboard settings)
        {
            return new BarcodeReaderKeyboardAndroid(settings);
        }
    }
}

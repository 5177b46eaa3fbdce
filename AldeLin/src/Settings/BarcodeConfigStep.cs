/*
 * Barcode scanner configuration steps, from serial setup through character-set scans to Finished.
 */
namespace AldeLin.Settings
{
    public enum BarcodeConfigStep
    {
        InitSerial,
        ScanSerial,
        ScanBarcodeNumbers,
        ScanBarcodeLowerCase,
        ScanBarcodeUpperCase,
        ScanBarcodeSpecial,
        ScanBarcodeCustom,
        CorrectBarcodeCustom,
        Finished
    }
}

/*
 * Holds barcode input preferences: focus behavior, NFC switch, scanner mode, and a selected mode
 * index that may be unset.
 */
using AldeLin.Barcode;
using AldeLin.Resources.Strings;
using AldeLin.Utils;

namespace AldeLin.Settings
{
    public class MNBarcodeSettings
    {
        public BarcodeFocusBehavior FocusBehavior { get; set; }
        public bool IsNfcEnabled;
        public BarcodeScannerMode BarcodeScannerMode { get; set; }
        public int? SelectedBarcodeModeIndex { get; set; }
    }
}

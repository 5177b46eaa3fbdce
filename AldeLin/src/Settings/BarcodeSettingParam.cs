/*
 * Bundles what a reader-mode settings view needs: the radio button rows, the selected row, the
 * barcode settings and the availability flags. Both computed properties read RadioButtonInfos, so
 * it must be set before either is used.
 */
using System.Collections.Generic;
using AldeLin.Utils.Modal;

namespace AldeLin.Settings
{
    public class BarcodeSettingParam
    {
        public IList<BarcodeModeRadioButtonInfo> RadioButtonInfos { get; set; }
        public int? SelectedRadioButtonIndex { get; set; }
        public MNBarcodeSettings Settings { get; set; }
        public bool IsScanButtonConfigurable { get; set; }
        public bool IsNFCBarcodingAvailable { get; set; }
        public bool IsRFIDBarcodingAvailable { get; set; }
        public bool IsRFIDFeatureEnabled { get; set; }

        public bool AreMoreBarcodingModes
        {
            // True only with two or more rows. For example, one row gives false.
            get { return RadioButtonInfos.Count > 1; }
        }

        public bool IsBarcodingAvailable
        {
            // NFC alone makes barcoding count as available. For example, zero rows with NFC
            // available gives true.
            get { return (RadioButtonInfos.Count > 0) || IsNFCBarcodingAvailable; }
        }
    }
}

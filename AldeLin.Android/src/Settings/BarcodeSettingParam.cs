/*
 * Bundles what a barcode settings screen needs: mode radio buttons, the selected index, the
 * current settings and feature flags, plus two values computed from them.
 */
using System.Collections.Generic;

namespace AldeLin.Settings
{
    public class BarcodeSettingParam
    {
        #region data properties
        public IList<BarcodeModeRadioButtonInfo> RadioButtonInfos { get; set; }
        // null means NFC is selected.
        public int? SelectedRadioButtonIndex { get; set; }
        public MNBarcodeSettings Settings { get; set; }
        public bool IsScanButtonConfigurable { get; set; }
        public bool IsNFCBarcodingAvailable { get; set; }
        #endregion

        #region derived properties
        /// <summary>
        /// True with two or more radio buttons; a single button gives false.
        /// </summary>
        public bool AreMoreBarcodingModes { get { return RadioButtonInfos.Count > 1; } }
        /// <summary>
        /// Zero buttons with NFC available still gives true.
        /// </summary>
        public bool IsBarcodingAvailable { get { return RadioButtonInfos.Count > 0 || IsNFCBarcodingAvailable; } }
        #endregion
    }

    public class BarcodeModeRadioButtonInfo
    {
        public string Title { get; set; }
        public bool IsVisible { get; set; }
        public bool IsConfigurable { get; set; }
        public bool IsConfigurationEnabled { get; set; }
    }
}

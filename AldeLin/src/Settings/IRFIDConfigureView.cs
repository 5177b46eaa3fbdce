/*
 * RFID configuration view: barcode mode changes report a nullable index and a flag, and configure
 * clicks report an int index.
 */
using System;

namespace AldeLin.Settings
{
    public interface IRFIDConfigureView : IProgressView, IViewBase
    {
        void Init(BarcodeSettingParam barcodingInfo, Action<int?, bool> barcodeModeChanged, Action testClicked, bool isTestingEnabled, Action<int> onConfigureClicked);
        void SetBarcodeModeConfigurationEnabled(int? index, bool isEnabled);
        void SetTestingEnabled(bool isEnabled);
    }
}

/*
 * Barcode test view: Init sets the device name, camera button and icon, and SetBarcode shows a
 * scan.
 */
using System;
using AldeLin.ViewModelController;

namespace AldeLin.Settings
{
    public interface IBarcodeTestView : IViewBase
    {
        void Init(string deviceName, bool isStartCameraScanningButtonVisible, bool isCharacterMode, Action  cameraScanningStarted, string barcodeIconId);

        void SetBarcode(string barcode);
    }
}

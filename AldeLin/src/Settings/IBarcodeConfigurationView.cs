/*
 * Barcode configuration view: each SetBarcodeConfigStep call sets the step's label, button text
 * and textbox read-only state, and the continue button reports through the Init callback.
 */
using AldeLin.Barcode;
using System;

namespace AldeLin.Settings
{
    public interface IBarcodeConfigurationView : IViewBase
    {
        void Init(bool isSerial, Action barcodeScannedContinueClicked);
        void SetBarcodeConfigStep(BarcodeConfigStep step, string labelText, string buttonText, bool IsBarcodeTextboxReadonly);
        void AppendToTextLabel(string text);
        SerialSettings SerialSettings { get; }
        string BarcodeText { get; set; }
        void SetFocusToBarcodeTextBox();
    }
}

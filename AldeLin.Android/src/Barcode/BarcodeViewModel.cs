/*
 * Holds a scan-mode flag and relays scanner events through two callback properties. Stop fires
 * OnStopped, and CallBarcodeFound passes the text and a Code 128 flag to OnBarcodeFound.
 */
using System;
using AldeLin.Common.ViewModelController;

namespace AldeLin.Barcode
{
    public class BarcodeViewModel : MNViewModelBase, IViewBase
    {
        public BarcodeViewModel(bool scanQRCodeOnly)
        {
            ScanQRCodeOnly = scanQRCodeOnly;
        }

        public bool ScanQRCodeOnly { get; private set; }

        public void Stop()
        {
            OnStopped?.Invoke();
        }

        public Action OnStopped { get; set; }

        public void CallBarcodeFound(string barcode, bool isCode128)
        {
            // A scan that arrives before a handler is set, or after Destroy, is dropped silently.
            if (OnBarcodeFound == null)
                return;

            OnBarcodeFound(barcode, isCode128);
        }

        public Action<string, bool> OnBarcodeFound { get; set; }
        
        public override void Destroy()
        {
            base.Destroy();
            
            // Clearing both callbacks after base cleanup makes later Stop or CallBarcodeFound
            // calls do nothing.
            OnBarcodeFound = null;
            OnStopped = null;
        }
    }
}

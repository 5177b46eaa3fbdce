/*
 * Passes camera scan results to a callback. Init stores the callback, OnScanned hands each scanned
 * text to it through ActionHelper.Call, and Destroy drops it before the base cleanup.
 */
using System;
using AldeLin.Common.ViewModelController;
using AldeLin.Utils;

namespace AldeLin.Barcode
{
    public class CameraBarcodeScannerViewModel : MNViewModelBase
    {
        private Action<string> _ScanDeleagate;

        public event Action _OnDestroy;

        public void Init(Action<string> scanDelegate)
        {
            _ScanDeleagate = scanDelegate;
        }

        public void OnScanned(string text)
        {
            ActionHelper.Call(_ScanDeleagate, text);
        }

        public override void Destroy()
        {
            _ScanDeleagate = null;
            base.Destroy();
        }
    }
}

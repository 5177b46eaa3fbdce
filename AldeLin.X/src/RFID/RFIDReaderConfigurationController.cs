/*
 * Connects an RFID reader configuration view to two callbacks supplied by its owner. The
 * constructor hands the view its own handlers. A chosen device is stored and forwarded. A test
 * request destroys the current RFID reader and then calls the test callback. Device-list updates
 * are posted through MNPlatform.Inst.BeginInvoke before they reach the view.
 */
using AldeLin.Settings;
using AldeLin.Utils;
using AldeLin.ViewModelController;
using System;
using System.Collections.Generic;

namespace AldeLin.RFID
{
    public class RFIDReaderConfigurationController : ControllerBase
    {
        private IRFIDReaderConfigurationView _View;
        private Action<RFIDDeviceSettings> _SelectedDeviceChanged;
        private Action<int?, IProgressView, object> _TestClickedAction;
        public RFIDDeviceSettings SelectedDevice { get; set; }

        public RFIDReaderConfigurationController(IRFIDReaderConfigurationView view, string selectedDevice, Action<RFIDDeviceSettings> selectedDeviceChanged, Action<int?, IProgressView, object> testClickedAction) 
            : base(view)
        {
            _View = view;
            _SelectedDeviceChanged = selectedDeviceChanged;
            _TestClickedAction = testClickedAction;

            _View.Init(selectedDevice, OnSelectedDeviceChange, OnTestClicked);
        }

        public void OnTestClicked()
        {
            // A test needs a chosen device; without one the click is ignored and the reader is
            // left alone.
            if (SelectedDevice == null)
                return;

            Barcode.BarcodeManager.DestroyRFIDReader();
            _TestClickedAction(2, _View, this);
        }

        public void OnSelectedDeviceChange(RFIDDeviceSettings selectedDevice)
        {
            SelectedDevice = selectedDevice;
            _SelectedDeviceChanged(SelectedDevice);
        }

        /// <summary>
        /// Its signature matches EventHandler&lt;List&lt;RFIDDeviceSettings&gt;&gt;, so it can
        /// serve as a reader's newDeviceAppeared handler.
        /// </summary>
        public void SetNewDeviceAppeared(object sender, List<RFIDDeviceSettings> e)
        {
            MNPlatform.Inst.BeginInvoke(() => _View.SetDevices(e));
        }

        public override void Destroy()
        {
            base.Destroy();
            _SelectedDeviceChanged = null;

        }
    }
}

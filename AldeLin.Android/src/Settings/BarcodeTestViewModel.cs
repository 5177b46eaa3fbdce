/*
 * Holds the state for a barcode test screen. Init supplies the device name, button visibility,
 * icon id and a callback. SetBarcode updates the scanned value, and the command forwards to the
 * callback, which Destroy clears.
 */
using GalaSoft.MvvmLight.Command;
using AldeLin.Common.ViewModelController;
using System;

namespace AldeLin.Settings
{
    public class BarcodeTestViewModel : MNViewModelBase, IBarcodeTestView
    {
        private Action _CameraScanningStarted;

        public string DeviceName { get; private set; }
        /// <summary>
        /// Computed on each read, and false when DeviceName is null or empty.
        /// </summary>
        public bool IsDeviceNameVisible => !string.IsNullOrEmpty(DeviceName);
        public string ScannedBarcode { get; private set; }
        public bool IsStartCameraScanningButtonVisible { get; private set; }
        public string BarcodeIconId { get; private set; }

        public RelayCommand CameraScanningStartedCommand { get; private set; }

        public BarcodeTestViewModel()
        {
            CameraScanningStartedCommand = new RelayCommand(OnCameraScanningStarted, false);
        }

        public override void Destroy()
        {
            // Releases the callback reference before the base class cleanup runs.
            _CameraScanningStarted = null;
            base.Destroy();
        }

        /// <summary>
        /// These assignments raise no PropertyChanged, unlike SetBarcode.
        /// </summary>
        public void Init(string deviceName, bool isStartCameraScanningButtonVisible, bool isCharacterMode, Action cameraScanningStarted, string barcodeIconId)
        {
            DeviceName = deviceName;
            IsStartCameraScanningButtonVisible = isStartCameraScanningButtonVisible;
            _CameraScanningStarted = cameraScanningStarted;
            BarcodeIconId = barcodeIconId;
        }

        public void SetBarcode(string barcode)
        {
            ScannedBarcode = barcode;
            RaisePropertyChanged(nameof(ScannedBarcode));
        }

        /// <summary>
        /// Invokes whatever callback Init stored.
        /// </summary>
        private void OnCameraScanningStarted()
        {
            _CameraScanningStarted();
        }
    }
}

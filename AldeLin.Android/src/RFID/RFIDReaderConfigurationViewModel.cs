/*
 * Backs a reader selection screen. It holds the RFID devices found and the chosen one, and
 * remembers the choice by DeviceName so it survives a new device list. Init must run first: it
 * stores the name to restore, the callback for selection changes and the test command. SetDevices
 * then rebuilds Devices and reselects by name through the SelectedDevice setter, which calls that
 * callback.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using AldeLin.Settings;
using AldeLin.ViewModelController;
using GalaSoft.MvvmLight.Command;

namespace AldeLin.RFID
{
    /// <summary>
    /// Choosing the RFID reader among the devices found, and testing it.
    /// </summary>
    public class RFIDReaderConfigurationViewModel : ProgressViewModelBase, IRFIDReaderConfigurationView
    {
        /// <summary>
        /// SetDevices matches on the name, not on the object, since each call brings new device
        /// objects.
        /// </summary>
        private string _SelectedDeviceName;
        private RFIDDeviceSettings _SelectedDevice;
        private Action<RFIDDeviceSettings> _OnSelectedDeviceChange;

        public event Action OnDestroy;

        public ObservableCollection<RFIDDeviceSettings> Devices { get; private set; } = new ObservableCollection<RFIDDeviceSettings>();

        public RelayCommand TestCommand { get; private set; }

        public RFIDDeviceSettings SelectedDevice
        {
            get => _SelectedDevice;
            set
            {
                // This is a reference comparison, so assigning the current object again raises no
                // change and skips the callback.
                if (_SelectedDevice == value)
                    return;

                _SelectedDevice = value;
                _SelectedDeviceName = value?.DeviceName;
                RaisePropertyChanged(nameof(SelectedDevice));
                _OnSelectedDeviceChange?.Invoke(value);
            }
        }

        public void Init(string selectedDevice, Action<RFIDDeviceSettings> onSelectedDeviceChange, Action onTestClicked)
        {
            _SelectedDeviceName = selectedDevice;
            _OnSelectedDeviceChange = onSelectedDeviceChange;
            // The true argument is MvvmLight's keepTargetAlive, so the command holds this closure
            // strongly and not through a weak reference.
            TestCommand = new RelayCommand(() => onTestClicked?.Invoke(), true);
            RaisePropertyChanged(nameof(TestCommand));
        }

        /// <summary>
        /// Replaces the device list; the device chosen before, if it is still found, stays selected.
        /// </summary>
        public void SetDevices(List<RFIDDeviceSettings> e)
        {
            var selectedName = _SelectedDeviceName;
            Devices = new ObservableCollection<RFIDDeviceSettings>(e);
            RaisePropertyChanged(nameof(Devices));
            // Clearing the field makes the setter see a change even when the match is the object
            // already selected. When nothing matches, FirstOrDefault gives null, which equals the
            // cleared field, so the setter returns early. No notification or callback follows, and
            // _SelectedDeviceName keeps the old name for a later list.
            _SelectedDevice = null;
            SelectedDevice = Devices.FirstOrDefault(d => d.DeviceName == selectedName);
        }

        public override void Destroy()
        {
            base.Destroy();
            OnDestroy?.Invoke();
            OnDestroy = null;
            _OnSelectedDeviceChange = null;
            TestCommand = null;
        }
    }
}

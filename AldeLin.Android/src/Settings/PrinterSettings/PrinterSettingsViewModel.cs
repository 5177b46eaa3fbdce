/*
 * Holds the state of a printer settings screen and turns it into a PrinterSetting. The view calls
 * Init to supply callbacks for Bluetooth discovery and for the connection-type picker.
 * SetConfiguration loads a saved setting and SetDiscoveredPrinters replaces the device rows.
 * GetCurrentSetting reads the fields back according to ConnectionTypeSelectedIndex, where 0 is
 * Bluetooth and 1 is network, matching the order of ConnectionTypeTexts. Choosing SelectedPrinter
 * updates the IsSelected flag on each row. Destroy notifies the view through OnDestroy and then
 * drops the callbacks and commands.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using AldeLin.Printer;
using AldeLin.Resources.Strings;
using AldeLin.ViewModelController;
using System;
using System.Collections.Generic;

namespace AldeLin.Settings.PrinterSettings
{
    public class PrinterSettingsViewModel : ProgressViewModelBase, IPrinterSettingsView
    {
        /// <summary>
        /// Event that indicates to the view that the view model has been destroyed
        /// </summary>
        public event Action OnDestroy;

        /// <summary>
        /// Set by Init; it is handed the anchor rectangle and the picker labels when the
        /// connection-type picker is requested.
        /// </summary>
        private Action<MNRect, IList<string>> _ShowConnectionTypeClickedCommand;
        public RelayCommand OnBluetoothDiscoverClicked { get; set; }
        public string PrinterName { get; set; }
        public string Ip { get; set; }
        public int Port { get; set; }

        private Action _BluetoothDiscoverAction;

        private PrinterBluetoothRowModel _SelectedPrinter;
        public PrinterBluetoothRowModel SelectedPrinter
        {
            get { return _SelectedPrinter; }
            set
            {
                // Assigning the same row again does nothing, so no flags are reset and no
                // notification is raised.
                if(value != _SelectedPrinter)
                {
                    _SelectedPrinter = value;
                    SetSelection();
                    RaisePropertyChanged(nameof(SelectedPrinter));
                }
            }
        }

        /// <summary>
        /// Clears every row before marking the selected one, so at most one row shows as selected.
        /// Needs AvailablePrinters to be set; a new list of devices clears the picker's choice (null).
        /// </summary>
        private void SetSelection()
        {
            foreach(PrinterBluetoothRowModel model in AvailablePrinters)
            {
                model.IsSelected = false;
            }
            if (SelectedPrinter != null)
                SelectedPrinter.IsSelected = true;
        }

        private List<PrinterBluetoothRowModel> _AvailablePrinters;
        public List<PrinterBluetoothRowModel> AvailablePrinters 
        {
            get
            {
                return _AvailablePrinters;
            }
            set
            {
                _AvailablePrinters = value;
                RaisePropertyChanged(nameof(AvailablePrinters));
            }
        }
        /// <summary>
        /// Read from PrinterManager on each get; no change notification is raised for it.
        /// </summary>
        public bool IsNetworkAvailable { get { return PrinterManager.IsNetworkAvailable(); } }
        public PrinterSettingsViewModel()
        {
            OnBluetoothDiscoverClicked = new RelayCommand(OnBluetoothDiscoverCommand);

            // This order fixes what the index means everywhere in the class: 0 is Bluetooth and 1
            // is network.
            List<string> connectionTypes = new List<string>();
            connectionTypes.Add(Strings.PRINT_BLUETOOTH);
            connectionTypes.Add(Strings.PRINT_NETWORK);
            ConnectionTypeTexts = connectionTypes;

            // This is the starting port for network printers; SetConfiguration overwrites it only
            // for settings that are not Bluetooth.
            Port = 9100;

            ShowConnectionTypeContextCommand = new RelayCommand<MNRect>(OnShowConnectionTypeContextCommand);
        }

        public void Init(Action bluetoothDiscoverClicked, Action<MNRect, IList<string>> showConnectionTypeClicked)
        {
            _BluetoothDiscoverAction = bluetoothDiscoverClicked;
            _ShowConnectionTypeClickedCommand = showConnectionTypeClicked;
        }

        /// <summary>
        /// Calls the Init callback with no null check, so Init must run before the command
        /// executes.
        /// </summary>
        private void OnBluetoothDiscoverCommand()
        {
            _BluetoothDiscoverAction();
        }

        public PrinterSetting GetCurrentSetting()
        {
            // Index 1 means network: only the name, IP and port are read, and any selected
            // Bluetooth row is ignored.
            if (ConnectionTypeSelectedIndex == 1)
            {
                return new PrinterSetting()
                {
                    Name = PrinterName,
                    IpAddress = Ip,
                    Type = PrinterSetting.PrinterType.Tcp,
                    PortNumber = Port
                };
            }

            // With no Bluetooth row chosen, the setting carries only the name and the type, and
            // the address and friendly name stay unset.
            if (SelectedPrinter == null)
            {
                return new PrinterSetting()
                {
                    Name = PrinterName,
                    Type = PrinterSetting.PrinterType.Bluetooth
                };
            }

            var printerSetting = new PrinterSetting()
            {
                Name = PrinterName,
                PortName = SelectedPrinter.Address,
                Type = PrinterSetting.PrinterType.Bluetooth,
                FriendlyName = SelectedPrinter.FriendlyName
            };

            return printerSetting;
        }

        public void SetDiscoveredPrinters(List<BluetoothDevice> bluetoothDevices)
        {
            List<PrinterBluetoothRowModel> list = new List<PrinterBluetoothRowModel>();
            // A null list counts as no devices, so AvailablePrinters becomes an empty list rather
            // than null.
            if (bluetoothDevices != null)
            {
                foreach (BluetoothDevice bluetoothDevice in bluetoothDevices)
                {
                    PrinterBluetoothRowModel item = new PrinterBluetoothRowModel()
                    {
                         BluetoothDevice = bluetoothDevice
                    };
                    list.Add(item);
                }
            }
            AvailablePrinters = list;
        }

        public void SetConfiguration(PrinterSetting printerConfig)
        {
            PrinterName = printerConfig.Name;
            // A Bluetooth configuration becomes a single row built from the saved address and
            // name. That row is then selected, which sets its IsSelected flag. The connection-type
            // index is left unchanged, which on a new instance is 0.
            if (printerConfig.Type == PrinterSetting.PrinterType.Bluetooth)
            {
                AvailablePrinters = new List<PrinterBluetoothRowModel>();
                AvailablePrinters.Add(new PrinterBluetoothRowModel()
                {
                    BluetoothDevice = new BluetoothDevice()
                    {
                        Address = printerConfig.PortName,
                        FriendlyName = printerConfig.FriendlyName
                    }
                });
                SelectedPrinter = AvailablePrinters[0];
            }
            else
            {
                // Going through the setter with 1 also sets NetworkVisible to true.
                ConnectionTypeSelectedIndex = 1;
                Ip = printerConfig.IpAddress;
                Port = printerConfig.PortNumber;
            }
        }

        public IList<string> ConnectionTypeTexts { get; private set; }

        public string ConnectionTypeText { get { return ConnectionTypeTexts[ConnectionTypeSelectedIndex]; } }

        private int _ConnectionTypeSelectedIndex;
        public int ConnectionTypeSelectedIndex
        {
            get { return _ConnectionTypeSelectedIndex; }
            set
            {
                // A value of -1 is ignored, so a picker that reports no selection keeps the
                // previous choice.
                if (value == -1)
                    return;

                _ConnectionTypeSelectedIndex = value;
                // Index 0 hides the network fields; any other index shows them.
                if (_ConnectionTypeSelectedIndex == 0)
                {
                    NetworkVisible = false;
                }
                else
                {
                    NetworkVisible = true;
                }

                RaisePropertyChanged(nameof(ConnectionTypeSelectedIndex));
                // ConnectionTypeText is derived from the index, so it is notified as well.
                RaisePropertyChanged(nameof(ConnectionTypeText));
            }
        }
            
        public bool _NetworkVisible;
        public bool NetworkVisible
        {
            get
            {
                return _NetworkVisible;
            }
            set
            {
                _NetworkVisible = value;
                RaisePropertyChanged(nameof(NetworkVisible));
            }
        }

        public RelayCommand<MNRect> ShowConnectionTypeContextCommand { get; set; }

        public void OnShowConnectionTypeContextCommand(MNRect rect)
        {
            // This callback is null when Init has not run or after Destroy, and then the request
            // is dropped.
            if (_ShowConnectionTypeClickedCommand != null)
            {
                _ShowConnectionTypeClickedCommand(rect, ConnectionTypeTexts);
            }
        }

        public override void Destroy()
        {
            base.Destroy();
            // OnDestroy fires after base.Destroy and before the handlers are cleared. Clearing
            // them afterwards releases the view's callbacks and the commands.
            if (OnDestroy != null)
            {
                OnDestroy();
            }
            OnDestroy = null;
            _BluetoothDiscoverAction = null;
            OnBluetoothDiscoverClicked = null;
            ShowConnectionTypeContextCommand = null;
            _ShowConnectionTypeClickedCommand = null;
        }
    }

    /// <summary>
    /// One list row for a Bluetooth device. Address and FriendlyName read through BluetoothDevice,
    /// so that property must be set before they are read.
    /// </summary>
    public class PrinterBluetoothRowModel : ViewModelBase
    {
        public BluetoothDevice BluetoothDevice { get; set; }
        public string Address { get { return BluetoothDevice.Address; } }
        public string FriendlyName { get { return BluetoothDevice.FriendlyName; } }

        private bool _IsSelected;
        public bool IsSelected
        {
            get { return _IsSelected; }
            set
            {
                // Raises on every set, even when the value is unchanged, so the clearing pass in
                // SetSelection notifies each row.
                _IsSelected = value;
                RaisePropertyChanged(nameof(IsSelected));
            }
        }
        public PrinterBluetoothRowModel()
        {

        }
    }
}

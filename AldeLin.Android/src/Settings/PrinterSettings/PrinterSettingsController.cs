/*
 * Drives a printer settings dialog. The view supplies the entered settings, and this controller
 * checks them. It then prints a test label or saves them into the session's PrinterManager. It
 * also fills the view with discovered Bluetooth devices. Test printing and discovery go through
 * BackgroundWorkStarter, which takes a work method plus a finish callback that gets the exception
 * or null. Discovery keeps its result in _DiscoveredBluetoothDevices until its finish callback
 * hands the list to the view. When an existing printer is edited, the constructor records it and
 * its name so that saving can replace the stored entry and restore it if the new name clashes.
 */
using System;
using System.Collections.Generic;
using AldeLin.Printer;
using AldeLin.Resources.Strings;
using AldeLin.Utils;
using AldeLin.Utils.BackgroundWorkHelper;
using AldeLin.Utils.Modal;
using AldeLin.ViewModelController;

namespace AldeLin.Settings.PrinterSettings
{
    public class PrinterSettingsController : ControllerBase
    {
        #region Variables

        private IPrinterSettingsView _View;
        private PrinterListController _ZplListController;
        private List<BluetoothDevice> _DiscoveredBluetoothDevices;
        /// <summary>
        /// Name under which the edited printer is stored; null for a new printer, so TrySavePrinter
        /// removes nothing first.
        /// </summary>
        private string _PrinterName;
        /// <summary>
        /// The edited printer as it was stored, null for a new printer. Put back if save fails.
        /// </summary>
        private PrinterSetting _OriginalPrinter;

        /// <summary>
        /// Fixed ZPL label for the test button: ^XA and ^XZ open and close the format, ^BY sets
        /// module width 2, ratio 3 and height 100, and one ^B2 barcode of 123456789 is drawn at
        /// 10,10.
        /// </summary>
        private string ZplStringTest = "^XA\r\n" +
                                       "\t\t\t\t^BY2,3,100\r\n" +
                                       "\t\t\t\t^FO10,10^B2^FD123456789^FS\r\n" +
                                       "\t\t\t\t^XZ";

        #endregion

        public PrinterSettingsController(IPrinterSettingsView view, PrinterListController listController, PrinterSetting printer)
            : base(view)
        {
            _View = view;
            // The view gets the discovery callback, so its discover action starts
            // OnBluetoothDiscover.
            _View.Init(() => OnBluetoothDiscover());

            _ZplListController = listController;
            // With a null printer, _PrinterName and _OriginalPrinter stay null and the view keeps
            // its empty state.
            if (printer != null)
            {
                _PrinterName = printer.Name;
                _OriginalPrinter = printer;
                _View.SetConfiguration(printer);
            }
        }

        #region Printer connection

        /// <summary>
        /// The test print runs as background work with the view as progress display; any exception
        /// it raises arrives in OnConnectionFinished.
        /// </summary>
        public void StartConnect(PrinterSetting deviceSettings)
        {
            BackgroundWorkStarter.Start(
                (IProgressView)_View,
                p =>
                    {
                        this.ConnectToPrinter(deviceSettings, p);
                    },
                 OnConnectionFinished);
        }

        private void OnConnectionFinished(Exception ex)
        {
            if (ex != null)
            {
                Trace.LogError(ex);
                MNPlatform.Inst.MessageBoxHelper.ShowError(ex.Message, null, this);
            }
        }

        private void ConnectToPrinter(PrinterSetting deviceSettings, IProgressView progress)
        {
            progress.ProgressMessage = Strings.PLEASE_WAIT;
            PrinterManager.Print(deviceSettings, ZplStringTest);
        }

        #endregion

        #region BluetoothDiscovering

        /// <summary>
        /// Discovery work: it takes the device list of the Bluetooth printer handler and leaves it
        /// in _DiscoveredBluetoothDevices for OnBluetoothDiscoveringFinished.
        /// </summary>
        private void BluetoothDiscovering(IProgressView view)
        {
            _View.ProgressMessage = Strings.PLEASE_WAIT;

            var bluetoothHandler = (PrinterBluetoothBase)PrinterManager.GetPrinterHandlerFromType(PrinterSetting.PrinterType.Bluetooth);
            _DiscoveredBluetoothDevices = bluetoothHandler.BluetoothDevices;

            // With no devices, a single placeholder entry whose name says nothing was found
            // replaces the list, so the view still gets one row; address formatting is skipped.
            if (_DiscoveredBluetoothDevices == null || _DiscoveredBluetoothDevices.Count == 0)
            {
                _DiscoveredBluetoothDevices = new List<BluetoothDevice> { new BluetoothDevice { FriendlyName = Strings.PRINT_NO_DEVICE_FOUND } };
                return;
            }

            // Only on Windows Mobile are addresses reformatted. This matches ValidateSettings,
            // which expects a valid MAC address in PortName only on that platform.
            if (MNPlatform.Inst.PlatformType != MNPlatformType.WindowsMobile)
            {
                return;
            }

            for (int i = 0; i < _DiscoveredBluetoothDevices.Count; i++)
            {
                _DiscoveredBluetoothDevices[i].Address = PrinterBase.GetFormatedMacAddress(_DiscoveredBluetoothDevices[i].Address);
            }
        }

        public void OnBluetoothDiscover()
        {
            BackgroundWorkStarter.Start((IProgressView)_View, this.BluetoothDiscovering, this.OnBluetoothDiscoveringFinished);
        }

        /// <summary>
        /// On error the view is not updated; otherwise it gets the list set by
        /// BluetoothDiscovering, possibly the single placeholder entry.
        /// </summary>
        private void OnBluetoothDiscoveringFinished(Exception ex)
        {
            if (ex != null)
            {
                Trace.LogError(ex);
                MNPlatform.Inst.MessageBoxHelper.ShowError(ex.Message, null, this);
                return;
            }

            _View.SetDiscoveredPrinters(_DiscoveredBluetoothDevices);
        }

        #endregion

        /// <summary>
        /// Shows a message and returns false on the first failed check. Tcp needs a non-empty
        /// IpAddress and a nonzero PortNumber, so an address with port 0 is rejected. Bluetooth
        /// needs a non-empty PortName, or on Windows Mobile a PortName that passes
        /// IsValidMacAddress. Serial and Usb pass unchecked.
        /// </summary>
        private bool ValidateSettings(PrinterSetting deviceSettings)
        {
            if (deviceSettings.Type == PrinterSetting.PrinterType.Tcp)
            {
                if (String.IsNullOrEmpty(deviceSettings.IpAddress) || deviceSettings.PortNumber == 0)
                {
                    MNPlatform.Inst.MessageBoxHelper.ShowError(Strings.PRINT_PORT_CANNOT_BE_EMPTY, null, this);
                    return false;
                }

                return true;
            }
            if (deviceSettings.Type == PrinterSetting.PrinterType.Bluetooth) // device type is Bluetooth
            {
                if (MNPlatform.Inst.PlatformType != MNPlatformType.WindowsMobile && string.IsNullOrEmpty(deviceSettings.PortName))
                {
                    MNPlatform.Inst.MessageBoxHelper.ShowError(Strings.PRINT_NO_SELECTED_DEVICE, null, this);
                    return false;
                }
                if (MNPlatform.Inst.PlatformType == MNPlatformType.WindowsMobile && !PrinterBase.IsValidMacAddress(deviceSettings.PortName))
                {
                    MNPlatform.Inst.MessageBoxHelper.ShowError(Strings.PRINT_INVALID_MAC_ADDRESS, null, this);
                    return false;
                }

                return true;
            }

            return true;
        }

        /// <summary>
        /// Builds test, save and close buttons. Both handlers show a format error when the view
        /// cannot produce a setting, and stop on failed validation. Only save can return true,
        /// after a successful save and list refresh.
        /// </summary>
        public List<ModalDialogButton> GetButtons()
        {
            var buttons = new List<ModalDialogButton>();

            buttons.Add(new ModalDialogButtonText(
                Strings.PRINT_TEST, null,
                rect =>
                {
                    PrinterSetting deviceSettings = null;
                    try
                    {
                        deviceSettings = _View.GetCurrentSetting();
                    }
                    catch (Exception ex)
                    {
                        Trace.LogError(ex);
                        MNPlatform.Inst.MessageBoxHelper.ShowError(Strings.FORMAT_ERROR, null, this);
                        return false;
                    }

                    if (!ValidateSettings(deviceSettings))
                    {
                        return false; 
                    }

                    StartConnect(deviceSettings); 
                    // Returns false even after starting the test, because the print goes on in the
                    // background and its outcome is reported by OnConnectionFinished.
                    return false;
                }));
            
            buttons.Add(new ModalDialogButtonText(
                Strings.MENU_SAVE, null,
                rect =>
                {
                    PrinterSetting deviceSettings = null;

                    try
                    {
                        deviceSettings = _View.GetCurrentSetting();
                    }
                    catch (Exception ex)
                    {
                        Trace.LogError(ex);
                        MNPlatform.Inst.MessageBoxHelper.ShowError(Strings.FORMAT_ERROR, null, this);
                        return false;
                    }
                    
                    if (!ValidateSettings(deviceSettings))
                    {
                        return false; 
                    }

                    if (TrySavePrinter(deviceSettings))
                    {
                        // The list controller reloads its names so a new or renamed printer shows
                        // up.
                        _ZplListController.RefreshPrinterNames(); 
                        return true;
                    }
                    return false;
                }));

            buttons.Add(new ModalDialogButtonText(ModalDialogButtonType.Close));
            return buttons;
        }

        /// <summary>
        /// An empty name is rejected before anything changes. The stored entry is then removed by
        /// its old name, so saving under an unchanged name does not clash with itself. If Add
        /// reports a duplicate, the original is added back. Example: editing "A" renamed to "B"
        /// while "B" exists removes "A", Add fails, "A" is restored and an error is shown.
        /// </summary>
        public bool TrySavePrinter(PrinterSetting device)
        {
            if (String.IsNullOrEmpty(device.Name))
            {
                MNPlatform.Inst.MessageBoxHelper.ShowError(Strings.PRINT_NAME_CANNOT_BE_EMPTY, null, this);
                return false;
            }

            if (_PrinterName != null)
            {
                SessionManager.Instance.PrinterManager.Remove(_PrinterName);
            }

            try
            {
                SessionManager.Instance.PrinterManager.Add(device);
                return true;
            }
            catch (AlreadyExistsException)
            {
                if (_OriginalPrinter != null)
                {
                    SessionManager.Instance.PrinterManager.Add(_OriginalPrinter);
                }
                MNPlatform.Inst.MessageBoxHelper.ShowError(Strings.PRINT_NAME_ALREADY_EXISTS, null, this);
                return false;
            }
        }
    }
}

/*
 * Dialog controller for editing one printer. The view supplies the current setting, which is
 * validated for its connection type before a test print or a save. A test print sends a small ZPL
 * label from a background worker and reports failures in a message box. Bluetooth discovery first
 * checks permission, then collects devices in the background and hands them to the view when it
 * finishes. Saving replaces the edited entry in the session's printer manager and tells the list
 * controller to refresh.
 */
using AldeLin.Printer;
using AldeLin.Resources.Strings;
using AldeLin.Utils;
using AldeLin.Utils.BackgroundWorkHelper;
using AldeLin.Utils.Modal;
using AldeLin.ViewModelController;
using System;
using System.Collections.Generic;

namespace AldeLin.Settings.PrinterSettings
{
    public class PrinterSettingsController : ControllerBase
    {
        private IPrinterSettingsView _View;
        private PrinterListController _ZplListController;
        /// <summary>
        /// Filled by the background discovery and read by OnBluetoothDiscoveringFinished. It holds
        /// a single placeholder device when none were found.
        /// </summary>
        List<BluetoothDevice> _DiscoveredBluetoothDevices;
        /// <summary>
        /// Name of the printer being edited, or null for a new printer. TrySavePrinter removes the
        /// entry under this name before adding.
        /// </summary>
        private string _PrinterName;
        /// <summary>
        /// The setting being edited, put back if saving under a new name fails.
        /// </summary>
        private PrinterSetting _OriginalPrinter;

        /// <summary>
        /// ZPL test label: ^XA and ^XZ open and close the label, ^BY sets the bar code defaults,
        /// and ^FO through ^FS draws an Interleaved 2 of 5 bar code holding 123456789.
        /// </summary>
        private String ZplStringTest = "^XA" +
                                       "\r\n\t\t\t\t" +
                                       "^BY2,3,100" +
                                       "\r\n\t\t\t\t" +
                                       "^FO10,10^B2^FD123456789^FS" +
                                       "\r\n\t\t\t\t" +
                                       "^XZ";

        public PrinterSettingsController(IPrinterSettingsView view, PrinterListController listController, PrinterSetting printer)
            : base(view)
        {
            _View = view;

            _View.Init(OnBluetoothDiscover, ShowConnectionTypeContext);

            _ZplListController = listController;

            // A null printer opens the dialog for a new entry, leaving the name and the original
            // setting null.
            if (printer != null)
            {
                _PrinterName = printer.Name;
                _OriginalPrinter = printer;
                _View.SetConfiguration(printer);
            }
        }

        /// <summary>
        /// Menu item ids are the list positions as strings, and they are parsed back on selection.
        /// Picking the third text gives id "2" and sets index 2.
        /// </summary>
        void ShowConnectionTypeContext(MNRect rect, IList<string> intervalTexts)
        {
            var menuItems = new List<MNMenuItem>();
            for (int i = 0; i < intervalTexts.Count; i++)
            {
                menuItems.Add(new MNMenuItem(i.ToString(), intervalTexts[i]));
            }
            MNPlatform.Inst.ModalMenuHandler.Show(menuItems,
                (string x) =>
                {
                    _View.ConnectionTypeSelectedIndex = int.Parse(x);
                },
                this, rect);
        }

        /// <summary>
        /// Runs ConnectToPrinter on a background worker with a progress view. OnConnectionFinished
        /// receives any exception it throws.
        /// </summary>
        public void StartConnect(PrinterSetting deviceSettings)
        {
            BackgroundWorkStarter.Start(_View, (p) =>
            {
                ConnectToPrinter(deviceSettings, p);
            },
            OnConnectionFinished
            );
        }

        /// <summary>
        /// Errors are logged and shown. A successful test print gives no message.
        /// </summary>
        private void OnConnectionFinished(Exception ex)
        {
            if (ex != null)
            {
                Trace.LogError(ex);
                ErrorHelper.ShowError(ex);
                return;
            }
        }

        private void ConnectToPrinter(PrinterSetting deviceSettings, IProgressView progress)
        {
            progress.ProgressMessage = Strings.PLEASE_WAIT;
            PrinterManager.Print(deviceSettings, ZplStringTest);
        }


        /// <summary>
        /// Runs in the background. When no devices come back, a placeholder device named with the
        /// no-device text is stored, so the view still gets one entry. Addresses are reformatted
        /// only on iOS.
        /// </summary>
        void BluetoothDiscovering(IProgressView view, PrinterBluetoothBase bluetoothConnection)
        {
            _View.ProgressMessage = Strings.PLEASE_WAIT;
            _DiscoveredBluetoothDevices = bluetoothConnection.BluetoothDevices;

            if (_DiscoveredBluetoothDevices == null || _DiscoveredBluetoothDevices.Count == 0)
            {
                _DiscoveredBluetoothDevices = new List<BluetoothDevice> { new BluetoothDevice { FriendlyName = Strings.PRINT_NO_DEVICE_FOUND } };
                return;
            }

            if (MNPlatform.Inst.PlatformType != MNPlatformType.iOS)
            {
                return;
            }

            for (int index = 0; index < _DiscoveredBluetoothDevices.Count; index++)
            {
                _DiscoveredBluetoothDevices[index].Address = PrinterBase.GetFormatedMacAddress(_DiscoveredBluetoothDevices[index].Address);
            }
        }

        public void OnBluetoothDiscover()
        {
            var bluetoothConnection = (PrinterBluetoothBase)PrinterManager.GetPrinterHandlerFromType(PrinterSetting.PrinterType.Bluetooth);

            // If permission is not yet granted, this callback runs later. Unless permission was
            // denied, discovery then starts again from the top.
            Action<bool> onConfirm = (denied) =>
                {
                    if (!denied)
                    {
                        OnBluetoothDiscover();
                    }
                };

            if (bluetoothConnection.IsPermissionGranted(onConfirm))
            {
                BackgroundWorkStarter.Start(_View, (p) =>
                {
                    BluetoothDiscovering(p, bluetoothConnection);
                },
                OnBluetoothDiscoveringFinished
                );
            }
        }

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

        /// <summary>
        /// Tcp needs an IP address and a non-zero port. Bluetooth needs a selected port name
        /// everywhere except iOS, where the port name must pass the MAC address check instead.
        /// Other types pass. Each failure shows its own message.
        /// </summary>
        bool ValidateSettings(PrinterSetting deviceSettings)
        {
            if (deviceSettings.Type == PrinterSetting.PrinterType.Tcp)
            {
                if (string.IsNullOrEmpty(deviceSettings.IpAddress) ||
                    deviceSettings.PortNumber == 0)
                {
                    MNPlatform.Inst.MessageBoxHelper.ShowError(Strings.PRINT_PORT_CANNOT_BE_EMPTY, null, this);
                    return false;
                }
                return true;
            }

            if (deviceSettings.Type == PrinterSetting.PrinterType.Bluetooth)
            {
                if (MNPlatform.Inst.PlatformType != MNPlatformType.iOS && string.IsNullOrEmpty(deviceSettings.PortName))
                {
                    MNPlatform.Inst.MessageBoxHelper.ShowError(Strings.PRINT_NO_SELECTED_DEVICE, null, this);
                    return false;
                }

                if (MNPlatform.Inst.PlatformType == MNPlatformType.iOS)
                {
                    if (!PrinterBase.IsValidMacAddress(deviceSettings.PortName))
                    {
                        MNPlatform.Inst.MessageBoxHelper.ShowError(Strings.PRINT_INVALID_MAC_ADDRESS, null, this);
                        return false;
                    }
                }

                return true;
            }
            return true;
        }

        /// <summary>
        /// Provides the Test, Save and Close buttons. Test and Save both read the view's setting
        /// first, and an exception from the view is shown as a format error.
        /// </summary>
        public List<ModalDialogButton> GetButtons()
        {
            return new List<ModalDialogButton>
            {
                new ModalDialogButtonText(Strings.PRINT_TEST, null, (rect) =>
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

                        // The test print runs in the background, so this handler returns false
                        // without waiting for the result.
                        return false;
                    }),
                new ModalDialogButtonText(Strings.MENU_SAVE, ModalDialogButtonType.Apply, null, (rect) =>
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

                        // Only a successful save refreshes the list controller and returns true.
                        if (TrySavePrinter(deviceSettings))
                        {
                            _ZplListController.RefreshPrinterNames();
                            return true;
                        }

                        return false;
                    }),
                new ModalDialogButtonText(ModalDialogButtonType.Close)
            };
        }

        /// <summary>
        /// An empty name is rejected before anything is removed. For example, renaming "A" to "B"
        /// when "B" already exists removes "A", the Add throws, "A" is added back from
        /// _OriginalPrinter, and the duplicate-name message is shown.
        /// </summary>
        public bool TrySavePrinter(PrinterSetting device)
        {
            if (string.IsNullOrEmpty(device.Name))
            {
                MNPlatform.Inst.MessageBoxHelper.ShowError(Strings.PRINT_NAME_CANNOT_BE_EMPTY, null, this);
                return false;
            }

            // The old entry is removed first so that saving under the same name does not count as
            // a duplicate. If Add then fails, the old entry is added back.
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
                if (_PrinterName != null)
                {
                    SessionManager.Instance.PrinterManager.Add(_OriginalPrinter);
                }
                MNPlatform.Inst.MessageBoxHelper.ShowError(Strings.PRINT_NAME_ALREADY_EXISTS, null, this);
                return false;
            }
        }
    }
}

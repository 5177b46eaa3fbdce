/*
 * Printer settings editor: SetConfiguration shows a PrinterSetting and GetCurrentSetting reads the
 * edits back. Bluetooth discovery requests go to the Init callback, and found devices return
 * through SetDiscoveredPrinters.
 */
using System;
using System.Collections.Generic;
using AldeLin.Printer;
using AldeLin.ViewModelController;

namespace AldeLin.Settings.PrinterSettings
{
    public interface IPrinterSettingsView : IProgressView, IViewBase
    {
        void Init(
            Action bluetoothDiscoverClicked, 
            Action<MNRect, IList<string>> showConnectionTypeCommand);

        int ConnectionTypeSelectedIndex { get; set; }

        PrinterSetting GetCurrentSetting();

        void SetConfiguration(PrinterSetting printerConfig);

        void SetDiscoveredPrinters(List<BluetoothDevice> discoveredBluetoothDevices);
    }
}

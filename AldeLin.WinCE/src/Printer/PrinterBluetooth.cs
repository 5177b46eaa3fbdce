/*
 * Prints ZPL text to a printer over a Bluetooth connection and lists the printers found by
 * discovery. Print opens a connection to the setting's port address, writes the bytes and closes
 * in finally. BluetoothDevices runs a fresh discovery on each get.
 */
using System;
using System.Collections.Generic;
using ZSDK_API.Comm;
using ZSDK_API.Discovery;
using AldeLin.Utils;
using AldeLin.Resources.Strings;

namespace AldeLin.Printer
{
    public class PrinterBluetooth : PrinterBluetoothBase
    {
        public override void Print(PrinterSetting setting, string zplString)
        {
            // The port name is reduced to a bare MAC address before the connection is built.
            BluetoothPrinterConnection printerConnection = new BluetoothPrinterConnection(PrinterBase.GetMacAddressWithoutFormat(setting.PortName), 5000, 5000);
            printerConnection.Open();

            try
            {
                // A connection that did not come up throws the localized no-connection message,
                // and the finally still runs.
                if (!printerConnection.IsConnected())
                    throw new Exception(Strings.PRINT_NO_CONNECTION);

                byte[] dataToWrite = PrinterBase.GetByteString(zplString);
                printerConnection.Write(dataToWrite, 0, dataToWrite.Length);
            }
            finally
            {
                // Close is called only while the connection reports itself connected.
                if (printerConnection.IsConnected())
                {
                    printerConnection.Close();
                }
            }
        }

        public override List<BluetoothDevice> BluetoothDevices
        {
            get { return GetBluetoothDevices(); }
        }

        private List<BluetoothDevice> GetBluetoothDevices()
        {
            List<BluetoothDevice> aList = new List<BluetoothDevice>();
            DiscoveredPrinter[] printers;
            try
            {
                printers = BluetoothDiscoverer.FindPrinters();
                foreach (DiscoveredPrinter item in printers)
                {
                    aList.Add(new BluetoothDevice { Address = item.Address, FriendlyName = GetDeviceFriendlyName(item) });
                }
            }
            catch (Exception exc)
            {
                // A discovery failure shows the message and returns null instead of an empty list,
                // so callers of BluetoothDevices must handle null.
                MNPlatform.Inst.MessageBoxHelper.ShowError(exc.Message, null);
                return null;
            }

            return aList;
        }

        private string GetDeviceFriendlyName(DiscoveredPrinter item)
        {
            // A discovered printer of any other type makes this cast throw, and the catch in
            // GetBluetoothDevices handles it.
            return ((DiscoveredPrinterBluetooth)item).FriendlyName;
        }
    }
}

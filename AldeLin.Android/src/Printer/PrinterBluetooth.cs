/*
 * Sends a label string to a paired Bluetooth printer over the serial port profile, and lists the
 * paired devices to choose from. Print finds the bonded device whose address equals the setting's
 * port name. It opens an RFCOMM socket to the standard serial service, writes the bytes from
 * GetByteString, and closes stream and socket in a finally block. The lookup and the device list
 * both go through GetBluetoothDevices, which yields an empty collection when the adapter is
 * missing or turned off. In that case Print throws the no-device exception.
 */
namespace AldeLin.Printer
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Threading;
    using Barcode;
    using Resources.Strings;
    using Application = Android.App.Application;

    public class PrinterBluetooth : PrinterBluetoothBase
    {
        // https://www.bluetooth.com/specifications/assigned-numbers/service-discovery/
        // Standard serial port service id
        private const string STANDARD_SERIALPORTSERVICE_ID = "00001101-0000-1000-8000-00805F9B34FB";

        public override void Print(PrinterSetting setting, string zplString)
        {
            // PortName holds the address to match, and an empty device collection leaves this
            // null.
            Android.Bluetooth.BluetoothDevice device = FindBluetoothDevice(setting.PortName);
            if (device == null)
            {
                throw new Exception(Strings.PRINT_NO_DEVICE_FOUND);
            }

            // Declared outside the try so finally can close whatever was opened; if Connect
            // throws, only the socket is non-null and gets closed before the exception propagates.
            Android.Bluetooth.BluetoothSocket socket = null;
            Stream mOutputStream = null;
            try
            {
                Java.Util.UUID standardSPP_UUID = Java.Util.UUID.FromString(STANDARD_SERIALPORTSERVICE_ID);
                socket = device.CreateRfcommSocketToServiceRecord(standardSPP_UUID);
                // Connect blocks until the link is up or throws.
                socket.Connect();
                mOutputStream = socket.OutputStream;
                byte[] zpl = GetByteString(zplString);
                // Waits 500 ms after connecting and preparing the bytes, before any data is
                // written.
                Thread.Sleep(500);
                mOutputStream.Write(zpl, 0, zpl.Length);
            }
            finally
            {
                // The stream is closed before the socket it came from.
                if (mOutputStream != null)
                {
                    mOutputStream.Close();
                }

                if (socket != null)
                {
                    socket.Close();
                }

                mOutputStream = null;
                socket = null;
            }
        }

        public override bool IsPermissionGranted(Action<bool> callback)
        {
            // The current activity must be an MNActivityBase or the cast throws; both the returned
            // bool and the callback's use come from its RequestBluetoothPermission.
            return ((MNActivityBase)Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity)
                .RequestBluetoothPermission(callback);
        }

        /// <summary>
        /// Rebuilt on each access, so it reflects the bonded set at that moment.
        /// </summary>
        public override List<BluetoothDevice> BluetoothDevices => GetMNBluetoothDevices();

        private Android.Bluetooth.BluetoothDevice FindBluetoothDevice(string macAddress)
        {
            ICollection<Android.Bluetooth.BluetoothDevice> devices = GetBluetoothDevices();
            foreach (Android.Bluetooth.BluetoothDevice blue in devices)
            {
                // Plain string equality, so the stored address must match case and separators
                // exactly as Android reports it.
                if (blue.Address == macAddress)
                {
                    return blue;
                }
            }

            return null;
        }

        private List<BluetoothDevice> GetMNBluetoothDevices()
        {
            var result = new List<BluetoothDevice>();
            ICollection<Android.Bluetooth.BluetoothDevice> devices = GetBluetoothDevices();
            foreach (Android.Bluetooth.BluetoothDevice blue in devices)
            {
                result.Add(new BluetoothDevice
                {
                    Address = blue.Address,
                    FriendlyName = blue.Name,
                });
            }

            return result;
        }

        /// <summary>
        /// Only bonded devices are returned; no discovery is run, so an unpaired printer never
        /// appears.
        /// </summary>
        private ICollection<Android.Bluetooth.BluetoothDevice> GetBluetoothDevices()
        {
            Android.Bluetooth.BluetoothAdapter adapter = Android.Bluetooth.BluetoothAdapter.DefaultAdapter;
            if (adapter == null)
            {
                return new List<Android.Bluetooth.BluetoothDevice>(); // Device does not support Bluetooth
            }

            if (!adapter.IsEnabled)
            {
                return new List<Android.Bluetooth.BluetoothDevice>(); // Adapter not enabled
            }

            return adapter.BondedDevices;
        }
    }
}

/*
 * One saved printer: its name, connection type, and the TCP or Bluetooth address fields, on top of
 * the inherited serial settings, so one object serves every connection type and is stored through
 * PrinterXml.
 */
using AldeLin.Barcode;
using System;

namespace AldeLin.Printer
{
    //Printer Setting File
    // connection type and ip address
    public class PrinterSetting : SerialSettings
    {
        public string Name { get; set; }
        public PrinterType Type { get; set; }
        public int PortNumber { get; set; } // TCP
        public string IpAddress { get; set; } // TCP
        public string FriendlyName { get; set; } // Bluetooth

        public PrinterSetting()
        {
        }

        public enum PrinterType
        {
            Serial,
            Usb,
            Bluetooth,
            Tcp
        }
    }
}

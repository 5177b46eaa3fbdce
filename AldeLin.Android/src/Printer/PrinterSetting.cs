/*
 * Adds a printer's name, connection kind and TCP endpoint to the inherited serial parameters. Type
 * decides which fields PrinterSettingsController checks: IpAddress and PortNumber for Tcp,
 * PortName for Bluetooth.
 */
using System.Xml.Serialization;
using AldeLin.Barcode;

namespace AldeLin.Printer
{
    public class PrinterSetting : SerialSettings
    {
        public enum PrinterType
        {
            Serial,
            Usb,           
            Bluetooth,
            Tcp
        }

        public string Name { get; set; }

        public PrinterType Type { get; set; }

        public int PortNumber { get; set; }

        public string IpAddress { get; set; }
                        
        public string FriendlyName { get; set; }
    }
}

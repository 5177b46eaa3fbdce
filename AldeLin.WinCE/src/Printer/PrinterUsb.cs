/*
 * Sends a ZPL string to a printer over a USB connection named by the serial settings' port. A
 * connection is opened for each print and closed afterwards.
 */
using log4net;
using log4net.Config;
using AldeLin.Barcode;
using AldeLin.Resources.Strings;
using System;
using System.IO.Ports;
using System.Linq;
using System.Net.Sockets;

namespace AldeLin.Printer
{
    public class PrinterUsb : PrinterUsbBase
    {
        public override void Print(PrinterSetting setting, string zplString)
        {
            // The setting must be a SerialSettings, or this cast throws.
            var portName = ((SerialSettings)setting).PortName;
            // A port name without a colon gets one appended, so COM1 becomes COM1:.
            if (!portName.Contains(':'))
                portName += ":";

            ZSDK_API.Comm.UsbPrinterConnection connection = new ZSDK_API.Comm.UsbPrinterConnection(portName, 5000, 5000);
            connection.Open();

            try
            {
                // The exception carries the localized no-connection message, and the finally block
                // still runs.
                if (!connection.IsConnected())
                    throw new Exception(Strings.PRINT_NO_CONNECTION);
                connection.Write(GetByteString(zplString));
            }
            finally
            {
                if (connection.IsConnected()) { connection.Close(); }
            }
        }
    }
}

/*
 * Sends a ZPL string to a printer over a serial port opened with the given settings, then closes
 * the port whether or not the write succeeds.
 */
using System;
using esmobilelabeling.domain.printing;
using System.IO.Ports;
using AldeLin.Barcode;
using AldeLin.Resources.Strings;

namespace AldeLin.Printer
{
    public class PrinterSerial : PrinterSerialBase
    {
        public override void Print(PrinterSetting setting, string zplString)
        {
            // The stored stop-bits value is one below the StopBits enum, so a setting of 0 opens
            // the port with StopBits.One and 1 opens it with StopBits.Two.
            SerialPort port = new SerialPort(setting.PortName, setting.BaudRate, (Parity)setting.Parity, setting.DataBits, (StopBits)(setting.StopBits + 1));

            try
            {
                port.Handshake = (Handshake)setting.Handshake;
                port.DtrEnable = setting.DtrEnable;
                port.RtsEnable = setting.RtsEnable;
                // Any write that takes longer than 5000 ms throws a TimeoutException.
                port.WriteTimeout = 5 * 1000;
                port.Open();
                if (port.IsOpen)
                {
                    port.Write(zplString);
                }
                else
                {
                    throw new Exception(Strings.PRINT_NO_CONNECTION);
                }
            }
            finally
            {
                port.Close();
            }
        }
    }
}

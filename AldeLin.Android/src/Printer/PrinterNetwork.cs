/*
 * Sends a label string to a network printer over a TCP socket at the setting's IP address and
 * port, waiting 500 ms before writing the bytes; leaving the using blocks closes the stream and
 * socket.
 */
namespace AldeLin.Printer
{
    using System.IO;
    using System.Threading;
    using Java.Net;

    public class PrinterNetwork : PrinterTcpBase
    {
        public override void Print(PrinterSetting setting, string zplString)
        {
            using (var socket = new Socket(setting.IpAddress, setting.PortNumber))
            using (Stream outStream = socket.OutputStream)
            {
                var zpl = GetByteString(zplString);
                Thread.Sleep(500);
                outStream.Write(zpl, 0, zpl.Length);
            }
        }
    }
}

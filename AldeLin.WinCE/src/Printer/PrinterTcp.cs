/*
 * Sends a ZPL string to a network printer over raw TCP, one new connection per call. The
 * connection is always closed when the call ends, whether or not the send succeeded.
 */
using System.IO;
using System.Net.Sockets;
using AldeLin.Resources.Strings;
using AldeLin.Utils;
using System;

namespace AldeLin.Printer
{
    public class PrinterTcp : PrinterTcpBase
    {
        #region PrinterTcpBase

        public override void Print(PrinterSetting setting, string zplString)
        {
            var tcpClient = new TcpClient();
            try
            {
                tcpClient.Connect(setting.IpAddress, setting.PortNumber);
                
                // A failed Connect throws on its own; this check throws the localized message if
                // the socket still reports that it is not connected.
                if (!tcpClient.Client.Connected)
                {
                    throw new Exception(Strings.PRINT_NO_CONNECTION);
                }

                // Makes sure that sent and received zpl data will be closed correctly (those need to be disposed even if not declared in usings)
                using (NetworkStream networkStream = tcpClient.GetStream())
                {
                    using (var writer = new StreamWriter(networkStream))
                    {
                        writer.WriteLine(zplString);
                        writer.Flush();
                    }
                }
            }
            finally
            {
                // Runs on every path, including a failed connect or write, so no socket is left
                // open.
                tcpClient.Close();
            }
        }

        #endregion
    }
}

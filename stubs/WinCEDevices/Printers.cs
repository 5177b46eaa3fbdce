// Stand-ins for Zebra's printer SDK for Windows CE (ZSDK_API.Comm, ZSDK_API.Discovery) and the
// esmobilelabeling printing namespace. No printer is attached to this machine: a connection writes what is
// sent to it to a file named after its address in the folder that the setting ALDELIN_PRINTER_DIR
// (environment variable) names (the temp folder's "aldelin-printer" when unset). Bluetooth discovery
// lists the printers that ALDELIN_BT_PRINTERS gives as "address=name" pairs separated by ';'.
using System;
using System.Collections.Generic;
using System.IO;

namespace ZSDK_API.Comm
{
    public abstract class PrinterConnection
    {
        private readonly string _address;
        private FileStream _stream;

        protected PrinterConnection(string address, int maxTimeoutForRead, int timeToWaitForMoreData)
        {
            _address = address;
        }

        /// <summary>The file that stands for the printer.</summary>
        public string OutputFile
        {
            get
            {
                string dir = Environment.GetEnvironmentVariable("ALDELIN_PRINTER_DIR");
                if (string.IsNullOrEmpty(dir))
                    dir = Path.Combine(Path.GetTempPath(), "aldelin-printer");
                string name = _address ?? "printer";
                foreach (char c in Path.GetInvalidFileNameChars())
                    name = name.Replace(c, '_');
                name = name.Replace(':', '_');
                return Path.Combine(dir, name + ".prn");
            }
        }

        public void Open()
        {
            string file = OutputFile;
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            _stream = new FileStream(file, FileMode.Append, FileAccess.Write, FileShare.Read);
        }

        public bool IsConnected()
        {
            return _stream != null;
        }

        public void Write(byte[] data)
        {
            Write(data, 0, data.Length);
        }

        public void Write(byte[] data, int offset, int length)
        {
            if (_stream == null)
                throw new IOException("The connection is not open.");
            _stream.Write(data, offset, length);
            _stream.Flush();
        }

        public void Close()
        {
            if (_stream != null)
                _stream.Dispose();
            _stream = null;
        }
    }

    public class BluetoothPrinterConnection : PrinterConnection
    {
        public BluetoothPrinterConnection(string macAddress, int maxTimeoutForRead, int timeToWaitForMoreData)
            : base(macAddress, maxTimeoutForRead, timeToWaitForMoreData)
        {
        }
    }

    public class UsbPrinterConnection : PrinterConnection
    {
        public UsbPrinterConnection(string portName, int maxTimeoutForRead, int timeToWaitForMoreData)
            : base(portName, maxTimeoutForRead, timeToWaitForMoreData)
        {
        }
    }
}

namespace ZSDK_API.Discovery
{
    public class DiscoveredPrinter
    {
        public DiscoveredPrinter(string address)
        {
            Address = address;
        }

        public string Address { get; private set; }
    }

    public class DiscoveredPrinterBluetooth : DiscoveredPrinter
    {
        public DiscoveredPrinterBluetooth(string address, string friendlyName)
            : base(address)
        {
            FriendlyName = friendlyName;
        }

        public string FriendlyName { get; private set; }
    }

    public static class BluetoothDiscoverer
    {
        public static DiscoveredPrinter[] FindPrinters()
        {
            List<DiscoveredPrinter> printers = new List<DiscoveredPrinter>();
            string setting = Environment.GetEnvironmentVariable("ALDELIN_BT_PRINTERS");
            if (string.IsNullOrEmpty(setting))
                return printers.ToArray();
            foreach (string pair in setting.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                int eq = pair.IndexOf('=');
                string address = eq < 0 ? pair : pair.Substring(0, eq);
                string name = eq < 0 ? pair : pair.Substring(eq + 1);
                printers.Add(new DiscoveredPrinterBluetooth(address.Trim(), name.Trim()));
            }
            return printers.ToArray();
        }
    }
}

namespace esmobilelabeling.domain.printing
{
    // AldeLin.WinCE names this namespace in a using line only.
    internal static class NamespaceHolder
    {
    }
}

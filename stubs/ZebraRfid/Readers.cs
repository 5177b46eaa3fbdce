// Stand-in for reader discovery in the Zebra RFID API3 SDK (Com.Zebra.Rfid.Api3.Readers, ReaderDevice): the readers
// available on a transport. This machine has one reader when ZEBRA_RFID_TAGS names a reader file (see RFIDReader),
// the same device on every transport and for every Readers object; none otherwise.
using System;
using System.Collections.Generic;
using System.IO;

namespace Com.Zebra.Rfid.Api3
{
    public class ReaderDevice
    {
        internal ReaderDevice(RFIDReader reader)
        {
            RFIDReader = reader;
        }

        public string Name => RFIDReader.Name;
        public RFIDReader RFIDReader { get; }
    }

    public class Readers : IDisposable
    {
        static readonly List<IRFIDReaderEventHandler> handlers = new List<IRFIDReaderEventHandler>();
        static readonly Dictionary<string, ReaderDevice> devices = new Dictionary<string, ReaderDevice>();
        bool disposed;

        public Readers(Android.Content.Context context, ENUM_TRANSPORT transport)
        {
            Transport = transport;
        }

        public ENUM_TRANSPORT Transport { get; }

        /// <summary>
        /// Handlers are only stored: this stub never calls RFIDReaderAppeared or
        /// RFIDReaderDisappeared, which the SDK raises as readers come and go.
        /// </summary>
        public static void Attach(IRFIDReaderEventHandler handler)
        {
            lock (handlers)
                handlers.Add(handler);
        }

        public static void Deattach(IRFIDReaderEventHandler handler)
        {
            lock (handlers)
                handlers.Remove(handler);
        }

        public IList<ReaderDevice> AvailableRFIDReaderList
        {
            get
            {
                if (disposed)
                    throw new InvalidUsageException("Readers has been disposed");
                var list = new List<ReaderDevice>();
                string file = Environment.GetEnvironmentVariable("ZEBRA_RFID_TAGS");
                if (!string.IsNullOrEmpty(file) && File.Exists(file))
                {
                    string path = Path.GetFullPath(file);
                    lock (devices)
                    {
                        if (!devices.TryGetValue(path, out ReaderDevice device))
                            devices[path] = device = new ReaderDevice(new RFIDReader(path));
                        list.Add(device);
                    }
                }
                return list;
            }
        }

        public void Dispose()
        {
            disposed = true;
        }

        public interface IRFIDReaderEventHandler : Android.Runtime.IJavaObject
        {
            void RFIDReaderAppeared(ReaderDevice readerDevice);
            void RFIDReaderDisappeared(ReaderDevice readerDevice);
        }
    }
}

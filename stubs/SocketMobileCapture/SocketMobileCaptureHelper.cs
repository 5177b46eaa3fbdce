// Stand-in for the SocketMobile Capture SDK's capture helper, under the name and in the namespace that
// AldeLin.Android's BarcodeReaderSocketMobile calls it by. The scanner is a plain stand-in: the text file that the
// setting (environment variable) SOCKETMOBILE_SCANNER_FILE names is the scanner. Once the capture client is
// open the scanner arrives, each line in the file (those there at open and those appended later) is one
// decoded scan, and closing the client removes the scanner. With no such file no scanner ever arrives.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace AldeLin.Barcode
{
    public class SocketMobileCaptureHelper
    {
        public const string ScannerFileSetting = "SOCKETMOBILE_SCANNER_FILE";
        // Result codes: 0 is success; the others are this stand-in's own.
        private const long Done = 0;
        private const long AlreadyOpen = 1;
        private const long NotOpen = -1;

        private const int PollMilliseconds = 500;

        private CancellationTokenSource _Reading;
        private Device _Device;

        public bool DoNotUseWebSocket { get; set; }

        public event EventHandler<DeviceArgs> DeviceArrival;
        public event EventHandler<DeviceArgs> DeviceRemoval;
        public event EventHandler<DecodedDataArgs> DecodedData;

        public Task<long> OpenAsync(string appId, string developerId, string appKey)
        {
            if (_Reading != null)
                return Task.FromResult(AlreadyOpen);
            _Reading = new CancellationTokenSource();
            string file = Environment.GetEnvironmentVariable(ScannerFileSetting);
            if (!string.IsNullOrEmpty(file) && File.Exists(file))
            {
                _Device = new Device(Path.GetFileNameWithoutExtension(file));
                CancellationToken token = _Reading.Token;
                Device device = _Device;
                Task.Run(() => ReadScans(file, device, token));
            }
            return Task.FromResult(Done);
        }

        public Task<long> CloseAsync()
        {
            if (_Reading == null)
                return Task.FromResult(NotOpen);
            _Reading.Cancel();
            _Reading = null;
            Device device = _Device;
            _Device = null;
            if (device != null)
                DeviceRemoval?.Invoke(this, new DeviceArgs(device));
            return Task.FromResult(Done);
        }

        private async Task ReadScans(string file, Device device, CancellationToken token)
        {
            DeviceArrival?.Invoke(this, new DeviceArgs(device));
            int linesRead = 0;
            while (!token.IsCancellationRequested)
            {
                List<string> lines = ReadCompleteLines(file);
                for (; linesRead < lines.Count && !token.IsCancellationRequested; linesRead++)
                {
                    if (lines[linesRead].Length > 0)
                        DecodedData?.Invoke(this, new DecodedDataArgs(device, new DecodedDataInfo(Encoding.UTF8.GetBytes(lines[linesRead]))));
                }
                try
                {
                    await Task.Delay(PollMilliseconds, token);
                }
                catch (TaskCanceledException)
                {
                }
            }
        }

        /// <summary>
        /// The lines that end in a line break; a last line still being written is left for the next read.
        /// </summary>
        private static List<string> ReadCompleteLines(string file)
        {
            var lines = new List<string>();
            using (var stream = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
            using (var reader = new StreamReader(stream, Encoding.UTF8))
            {
                string text = reader.ReadToEnd();
                int start = 0;
                int end;
                while ((end = text.IndexOf('\n', start)) >= 0)
                {
                    lines.Add(text.Substring(start, end - start).TrimEnd('\r'));
                    start = end + 1;
                }
            }
            return lines;
        }

        public class DeviceArgs : EventArgs
        {
            public DeviceArgs(Device device)
            {
                CaptureDevice = device;
            }

            public Device CaptureDevice { get; }
        }

        public class DecodedDataArgs : EventArgs
        {
            public DecodedDataArgs(Device device, DecodedDataInfo decodedData)
            {
                CaptureDevice = device;
                DecodedData = decodedData;
            }

            public Device CaptureDevice { get; }

            public DecodedDataInfo DecodedData { get; }
        }

        public class Device
        {
            private readonly DeviceInfo _Info;

            public Device(string name)
            {
                _Info = new DeviceInfo(name);
            }

            public DeviceInfo GetDeviceInfo()
            {
                return _Info;
            }

            /// <summary>A scanner fed from a file runs on mains power, so it is always full.</summary>
            public Task<BatteryLevelResult> GetBatteryLevelAsync()
            {
                return Task.FromResult(new BatteryLevelResult(100));
            }
        }

        public class DeviceInfo
        {
            public DeviceInfo(string name)
            {
                Name = name;
            }

            public string Name { get; }
        }

        public class BatteryLevelResult
        {
            public BatteryLevelResult(int percentage)
            {
                Percentage = percentage;
            }

            public int Percentage { get; }
        }

        public class DecodedDataInfo
        {
            public DecodedDataInfo(byte[] data)
            {
                Data = data;
            }

            public byte[] Data { get; }

            public string DataToUTF8String => Encoding.UTF8.GetString(Data);
        }
    }
}

// Stand-in for the scan engine of the barcode readers of Windows CE devices: the codes "scanned" come from
// this machine. The environment variable ALDELIN_SCAN_CODES gives codes separated by ';' or line breaks;
// the file that ALDELIN_SCAN_FILE names gives one code a line, and lines added to it while the program
// runs are scanned as they come. Readers with a trigger take the next code when triggered (Next); readers
// that scan on their own (the device's scan key) subscribe to Scanned and get each code as it comes.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;

namespace WinCEDevices
{
    public static class ScanSource
    {
        public const string CodesVariable = "ALDELIN_SCAN_CODES";
        public const string FileVariable = "ALDELIN_SCAN_FILE";

        private static readonly object _lock = new object();
        private static readonly Queue<string> _pending = new Queue<string>();
        private static bool _settingRead;
        private static int _fileLinesRead;
        private static Action<string> _scanned;
        private static Timer _timer;

        /// <summary>Raised, on a worker thread, for each code that comes while someone listens.</summary>
        public static event Action<string> Scanned
        {
            add
            {
                lock (_lock)
                {
                    _scanned += value;
                    if (_timer == null)
                        _timer = new Timer(delegate { Deliver(); }, null, 200, 200);
                }
            }
            remove
            {
                lock (_lock)
                {
                    _scanned -= value;
                    if (_scanned == null && _timer != null)
                    {
                        _timer.Dispose();
                        _timer = null;
                    }
                }
            }
        }

        /// <summary>Starts or stops handing codes to handler; listening remembers which, so a second start or stop does nothing.</summary>
        public static void Listen(ref bool listening, bool on, Action<string> handler)
        {
            if (on == listening)
                return;
            listening = on;
            if (on)
                Scanned += handler;
            else
                Scanned -= handler;
        }

        /// <summary>The next code, or null when the setting and the file have no more.</summary>
        public static string Next()
        {
            lock (_lock)
            {
                Fill();
                return _pending.Count > 0 ? _pending.Dequeue() : null;
            }
        }

        private static void Deliver()
        {
            string code;
            Action<string> handler;
            lock (_lock)
            {
                handler = _scanned;
                if (handler == null)
                    return;
                Fill();
                if (_pending.Count == 0)
                    return;
                code = _pending.Dequeue();
            }
            handler(code);
        }

        private static void Fill()
        {
            if (!_settingRead)
            {
                _settingRead = true;
                foreach (string code in Split(Environment.GetEnvironmentVariable(CodesVariable)))
                    _pending.Enqueue(code);
            }
            string file = Environment.GetEnvironmentVariable(FileVariable);
            if (string.IsNullOrEmpty(file) || !File.Exists(file))
                return;
            string[] lines;
            try
            {
                using (FileStream s = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                using (StreamReader r = new StreamReader(s))
                    lines = r.ReadToEnd().Split('\n');
            }
            catch (IOException)
            {
                return;
            }
            // the last piece is a line still being written unless the text ends with a line break
            for (; _fileLinesRead < lines.Length - 1; _fileLinesRead++)
            {
                string code = lines[_fileLinesRead].TrimEnd('\r');
                if (code.Length > 0)
                    _pending.Enqueue(code);
            }
        }

        private static IEnumerable<string> Split(string codes)
        {
            if (string.IsNullOrEmpty(codes))
                yield break;
            foreach (string code in codes.Split(new[] { ';', '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries))
                yield return code;
        }
    }
}

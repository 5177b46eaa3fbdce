// Stand-ins for the barcode reader SDKs of Windows CE devices: datalogic (datalogic.datacapture, datalogic.pdc),
// Intermec (Intermec.DataCollection), Symbol (Symbol, Symbol.Barcode), Psion Teklogix (PsionTeklogix.Barcode),
// LXE/Honeywell (ManagedLXEAPI), M3 1D (ScannerNet), CipherLab (Reader), Casio (Calib.OBReadLibNet),
// CHD (BCD.net) and Delfi (DecodeApi.net). Each reports the codes of WinCEDevices.ScanSource (a setting or
// a file on this machine) through the calls and events its SDK has.
using System;
using System.Text;
using Microsoft.WindowsCE.Forms;
using WinCEDevices;

namespace datalogic.datacapture
{
    public delegate void ScannerEngineEventHandler(ScannerEngine sender);

    public class ScannerEngine : IDisposable
    {
        public event ScannerEngineEventHandler GoodReadEvent;

        /// <summary>The text of the last code read.</summary>
        public string BarcodeDataAsText { get; protected set; }

        protected void OnGoodRead(string code)
        {
            BarcodeDataAsText = code;
            ScannerEngineEventHandler h = GoodReadEvent;
            if (h != null)
                h(this);
        }

        public virtual void Dispose()
        {
        }
    }

    /// <summary>The scanner of the device: while enabled it reports each code that comes.</summary>
    public class GenericScanner : ScannerEngine
    {
        private bool _enabled;
        private string _preamble = string.Empty;
        private string _postamble = string.Empty;

        public bool ScannerEnabled
        {
            get { return _enabled; }
            set
            {
                if (_enabled == value)
                    return;
                _enabled = value;
                if (value)
                    ScanSource.Scanned += OnCode;
                else
                    ScanSource.Scanned -= OnCode;
            }
        }

        private void OnCode(string code)
        {
            OnGoodRead(_preamble + code + _postamble);
        }

        /// <summary>
        /// Empty here: settings such as check-digit transmission or EAN handling change nothing,
        /// and codes come exactly as ScanSource gives them.
        /// </summary>
        public void SetParameter(datalogic.pdc.BCD_Parameters parameter, datalogic.pdc.BCD_Parameters value)
        {
        }

        public void SetParameterString(datalogic.pdc.BCD_Parameters parameter, string value)
        {
            if (parameter == datalogic.pdc.BCD_Parameters.BCD_PARAM_PREAMBLE_STRING)
                _preamble = value ?? string.Empty;
            else if (parameter == datalogic.pdc.BCD_Parameters.BCD_PARAM_POSTAMBLE_STRING)
                _postamble = value ?? string.Empty;
        }

        public void SetPreambleString(string value)
        {
            _preamble = value ?? string.Empty;
        }

        public void SetPostambleString(string value)
        {
            _postamble = value ?? string.Empty;
        }

        public override void Dispose()
        {
            ScannerEnabled = false;
        }
    }
}

namespace datalogic.pdc
{
    public enum BCD_Parameters
    {
        BCD_PARAM_DISABLE = 0,
        BCD_PARAM_ENABLE = 1,
        BCD_PARAM_EAN_13_CHECK_DIGIT_TRANSMISSION,
        BCD_PARAM_EAN_8_CHECK_DIGIT_TRANSMISSION,
        BCD_PARAM_CODE_128_EAN,
        BCD_PARAM_PREAMBLE_STRING,
        BCD_PARAM_POSTAMBLE_STRING
    }
}

namespace Intermec.DataCollection
{
    public class BarcodeReadEventArgs : EventArgs
    {
        public BarcodeReadEventArgs(string text)
        {
            strDataBuffer = text;
            DataBuffer = Encoding.ASCII.GetBytes(text);
        }

        public string strDataBuffer;
        public byte[] DataBuffer;
    }

    public delegate void BarcodeReadEventHandler(object sender, BarcodeReadEventArgs bre);

    /// <summary>A reader that, while a threaded read runs, reports each code that comes.</summary>
    public class BarcodeReader : IDisposable
    {
        private bool _reading;

        public event BarcodeReadEventHandler BarcodeRead;

        public void ThreadedRead(bool continuous)
        {
            // continuous is ignored: once started, reading goes on until CancelRead, even when a
            // single read is asked for.
            if (_reading)
                return;
            _reading = true;
            ScanSource.Scanned += OnCode;
        }

        public void CancelRead(bool flush)
        {
            // flush is ignored. No codes are held back, so there is nothing to flush.
            if (!_reading)
                return;
            _reading = false;
            ScanSource.Scanned -= OnCode;
        }

        private void OnCode(string code)
        {
            BarcodeReadEventHandler h = BarcodeRead;
            if (h != null)
                h(this, new BarcodeReadEventArgs(code));
        }

        public void Dispose()
        {
            CancelRead(true);
        }
    }
}

namespace Symbol
{
    public enum Results
    {
        SUCCESS = 0,
        CANCELED = 1,
        E_NOTENABLED = 2
    }
}

namespace Symbol.Barcode
{
    public enum ReaderDataTypes { Text, Binary }
    public enum ReaderDataLengths { DefaultText = 2710, MaximumLabel = 7000 }

    public class ReaderData : IDisposable
    {
        public ReaderData(ReaderDataTypes type, ReaderDataLengths length)
        {
            Type = type;
        }

        public ReaderDataTypes Type { get; private set; }
        public Results Result { get; internal set; }
        public string Text { get; internal set; }
        public bool IsText { get { return Type == ReaderDataTypes.Text; } }
        public bool IsPending { get; internal set; }

        public void Dispose()
        {
        }
    }

    public class FeedbackSettings
    {
        /// <summary>
        /// BeepTime and WaveFile are only stored: no sound is made on a read here, as a device's
        /// reader would make on a good decode.
        /// </summary>
        public int BeepTime { get; set; }
        public string WaveFile { get; set; }
    }

    public class Feedback
    {
        private readonly FeedbackSettings _success = new FeedbackSettings();

        public FeedbackSettings Success { get { return _success; } }
    }

    public class ReaderParameters
    {
        private readonly Feedback _feedback = new Feedback();

        public Feedback Feedback { get { return _feedback; } }
    }

    /// <summary>The reader's actions: a pending read completes with the next code that comes.</summary>
    public class ReaderActions
    {
        private readonly Reader _reader;
        private ReaderData _pending;
        private bool _enabled;

        internal ReaderActions(Reader reader)
        {
            _reader = reader;
        }

        public void Enable()
        {
            if (_enabled)
                return;
            _enabled = true;
            ScanSource.Scanned += OnCode;
        }

        public void Disable()
        {
            if (!_enabled)
                return;
            _enabled = false;
            ScanSource.Scanned -= OnCode;
        }

        public void Read(ReaderData data)
        {
            if (!_enabled)
                throw new InvalidOperationException("The reader is not enabled.");
            data.IsPending = true;
            _pending = data;
        }

        public void CancelRead(ReaderData data)
        {
            data.IsPending = false;
            if (_pending == data)
                _pending = null;
        }

        public void Flush()
        {
            if (_pending != null)
                _pending.IsPending = false;
            _pending = null;
        }

        private void OnCode(string code)
        {
            ReaderData data = _pending;
            if (data == null)
                return;
            _pending = null;
            data.IsPending = false;
            data.Text = code;
            data.Result = Results.SUCCESS;
            _reader.Complete(data);
        }
    }

    public class Reader : IDisposable
    {
        private readonly ReaderActions _actions;
        private readonly ReaderParameters _parameters = new ReaderParameters();
        private readonly System.Collections.Generic.Queue<ReaderData> _done = new System.Collections.Generic.Queue<ReaderData>();

        public Reader()
        {
            _actions = new ReaderActions(this);
        }

        public event EventHandler ReadNotify;

        public ReaderActions Actions { get { return _actions; } }
        public ReaderParameters Parameters { get { return _parameters; } }

        internal void Complete(ReaderData data)
        {
            lock (_done)
                _done.Enqueue(data);
            EventHandler h = ReadNotify;
            if (h != null)
                h(this, EventArgs.Empty);
        }

        /// <summary>The oldest completed read, or null.</summary>
        public ReaderData GetNextReaderData()
        {
            lock (_done)
                return _done.Count > 0 ? _done.Dequeue() : null;
        }

        public void Dispose()
        {
            _actions.Disable();
        }
    }
}

namespace PsionTeklogix.Barcode
{
    public class ScanCompleteEventArgs : EventArgs
    {
        public ScanCompleteEventArgs(string text)
        {
            Text = text;
        }

        public string Text { get; private set; }
    }

    public delegate void ScanCompleteEventHandler(object sender, ScanCompleteEventArgs e);

    public abstract class Driver : IDisposable
    {
        public virtual void Dispose()
        {
        }
    }

    /// <summary>The scanner: with a driver and enabled, it reports each code that comes.</summary>
    public class Scanner : IDisposable
    {
        private bool _enabled;
        private bool _listening;

        public event ScanCompleteEventHandler ScanCompleteEvent;

        public Driver Driver { get; set; }

        public bool Enabled
        {
            get { return _enabled; }
            // Setting Driver alone starts nothing. The scanner listens only when Enabled is set
            // while a driver is present, so Driver has to be set first.
            set { _enabled = value; Listen(value && Driver != null); }
        }

        private void Listen(bool on)
        {
            ScanSource.Listen(ref _listening, on, OnCode);
        }

        private void OnCode(string code)
        {
            ScanCompleteEventHandler h = ScanCompleteEvent;
            if (h != null)
                h(this, new ScanCompleteEventArgs(code));
        }

        public void Dispose()
        {
            Listen(false);
        }
    }
}

namespace PsionTeklogix.Barcode.ScannerServices
{
    public class ScannerServicesDriver : PsionTeklogix.Barcode.Driver
    {
    }
}

namespace ManagedLXEAPI
{
    /// <summary>The LXE scanner: it reports each code that comes; GetData gives the last one.</summary>
    public class Scanner
    {
        public delegate void ScannerEventHandler(object sender);

        private ScannerEventHandler _barcodeScan;
        private string _data = string.Empty;

        public event ScannerEventHandler BarcodeScan
        {
            add
            {
                if (_barcodeScan == null)
                    ScanSource.Scanned += OnCode;
                _barcodeScan += value;
            }
            remove
            {
                _barcodeScan -= value;
                if (_barcodeScan == null)
                    ScanSource.Scanned -= OnCode;
            }
        }

        /// <summary>The scan keys stop sending the code as key strokes.</summary>
        public void ScannerKeysOff()
        {
        }

        private void OnCode(string code)
        {
            _data = code;
            ScannerEventHandler h = _barcodeScan;
            if (h != null)
                h(this);
        }

        /// <summary>The last code, cut to at most length characters; length is set to the length given.</summary>
        public string GetData(ref int length)
        {
            string data = _data.Length > length ? _data.Substring(0, length) : _data;
            length = data.Length;
            return data;
        }
    }
}

namespace ScannerNet
{
    public enum SCAN_DEVICE_TYPE
    {
        DEVICE_NONE = 0,
        DEVICE_LASER_1D,
        DEVICE_IMAGER,
        DEVICE_IMAGER_2D,
        DEVICE_CAMERA_1D,
        DEVICE_CAMERA_2D
    }

    public struct EAN8_PARAMS
    {
        public bool bEnable;
        public bool bXCD;
    }

    public struct EAN13_PARAMS
    {
        public bool bEnable;
        public bool bXCD;
    }

    public class ScannerDataArgs : EventArgs
    {
        public ScannerDataArgs(string scanData)
        {
            ScanData = scanData;
        }

        public string ScanData { get; private set; }
    }

    public delegate void ScannerDataDelegate(object sender, ScannerDataArgs e);

    /// <summary>The M3 1D scanner: Read takes the next code and reports it.</summary>
    public class Scanner
    {
        private bool _open;
        private EAN8_PARAMS _ean8 = new EAN8_PARAMS { bEnable = true };
        private EAN13_PARAMS _ean13 = new EAN13_PARAMS { bEnable = true };

        public event ScannerDataDelegate ScannerDataEvent;

        public SCAN_DEVICE_TYPE GetDeviceType()
        {
            // Always a 1D laser, whatever engine the device has.
            return SCAN_DEVICE_TYPE.DEVICE_LASER_1D;
        }

        public bool Open()
        {
            _open = true;
            return true;
        }

        public void Close()
        {
            _open = false;
        }

        public bool RegHotKey(int id, uint key, bool syncMode)
        {
            // No key is registered: the result only tells whether Open was called, and pressing a
            // key starts no read.
            return _open;
        }

        public void SetSymbologyAll()
        {
        }

        /// <summary>
        /// The EAN settings are kept and given back, but neither they nor SetSymbologyAll change
        /// which codes Read reports.
        /// </summary>
        public void GetEAN8(ref EAN8_PARAMS param) { param = _ean8; }
        public void SetEAN8(ref EAN8_PARAMS param) { _ean8 = param; }
        public void GetEAN13(ref EAN13_PARAMS param) { param = _ean13; }
        public void SetEAN13(ref EAN13_PARAMS param) { _ean13 = param; }

        public void Read()
        {
            if (!_open)
                return;
            // The code is taken at once from ScanSource.Next, with no wait for a scan; when that
            // gives null, nothing is reported.
            string code = ScanSource.Next();
            ScannerDataDelegate h = ScannerDataEvent;
            if (code != null && h != null)
                h(this, new ScannerDataArgs(code));
        }

        /// <summary>
        /// Empty: Read never waits, so no read is left to cancel.
        /// </summary>
        public void ReadCancel()
        {
        }
    }
}

namespace Reader
{
    public static class ReaderAPI
    {
        public const int SUCCESS = 1;
        public const int ERR_NO_DATA = -1;
    }

    public static class WMDecode
    {
        public enum WParam
        {
            DecodeFail = 0,
            DecodeSuccess = 1
        }
    }

    /// <summary>The CipherLab decoder: GetDecodeData takes the next code.</summary>
    public static class ReaderEngineAPI
    {
        public static int InitReader()
        {
            // Always 1; there is no device to open.
            return 1;
        }

        public static int GetDecodeData(ref string data, int timeout)
        {
            // timeout is not used: with no code waiting, the call returns ERR_NO_DATA at once.
            string code = ScanSource.Next();
            if (code == null)
                return ReaderAPI.ERR_NO_DATA;
            data = code;
            return ReaderAPI.SUCCESS;
        }

        /// <summary>
        /// Empty: symbology settings have no effect on the codes here.
        /// </summary>
        public static void ResetReaderToDefault(int symbologies)
        {
        }
    }
}

namespace Calib.OBReadLibNet
{
    /// <summary>The Casio reader: once open it posts message 0x930 (WParam 1) to the notification window for each code that comes; OBRGets hands the code over.</summary>
    public static class Api
    {
        private const int ScanNotificationMessage = 0x930;
        private static IntPtr _window;
        private static bool _notify;
        private static bool _open;
        private static byte[] _buffer;

        public static int OBRSetScanningNotification(int mode, IntPtr window)
        {
            _notify = mode != 0;
            _window = window;
            return 0;
        }

        /// <summary>
        /// Buffer type and scanning type are ignored, and both calls report success.
        /// </summary>
        public static int OBRSetBuffType(int type) { return 0; }
        public static int OBRSetScanningType(int type) { return 0; }

        public static int OBROpen(IntPtr window, int mode)
        {
            // window and mode are not used. Notifications go to the window given to
            // OBRSetScanningNotification, and only while that call has set a non-zero mode.
            if (!_open)
                ScanSource.Scanned += OnCode;
            _open = true;
            return 0;
        }

        public static int OBRClose()
        {
            if (_open)
                ScanSource.Scanned -= OnCode;
            _open = false;
            return 0;
        }

        private static void OnCode(string code)
        {
            _buffer = Encoding.ASCII.GetBytes(code);
            if (!_notify)
                return;
            Message m = Message.Create(_window, ScanNotificationMessage, new IntPtr(1), IntPtr.Zero);
            MessageWindow.PostMessage(ref m);
        }

        /// <summary>Status of the buffer: type 1 when a code waits, else 0.</summary>
        public static int OBRGetStatus(ref int status, ref byte type)
        {
            // status is always 0 here; only type tells whether a code waits.
            type = (byte)(_buffer != null ? 1 : 0);
            status = 0;
            return 0;
        }

        public static int OBRGets(byte[] buffer, ref int length, ref byte bufferLength)
        {
            // Returns 1 when no code waits. The code stays in the buffer until OBRClearBuff, so a
            // second call gives the same code again.
            if (_buffer == null)
                return 1;
            // bufferLength is a byte, so at most 255 bytes are copied. For example, a
            // 300-character code with a 512-byte buffer and bufferLength 255 gives length 255.
            int n = Math.Min(_buffer.Length, Math.Min(buffer.Length, bufferLength));
            Array.Copy(_buffer, buffer, n);
            length = n;
            return 0;
        }

        public static int OBRClearBuff()
        {
            _buffer = null;
            return 0;
        }
    }
}

namespace BCD.net
{
    public delegate void ScannedEventHandler(string strScanData, uint nLen, int barType, long errCode);

    /// <summary>The CHD scanner: while enabled it reports each code that comes.</summary>
    public class CBScanner : IDisposable
    {
        private bool _enabled;

        public event ScannedEventHandler OnScanned;

        public void Enable(bool enable)
        {
            if (enable == _enabled)
                return;
            _enabled = enable;
            if (enable)
                ScanSource.Scanned += OnCode;
            else
                ScanSource.Scanned -= OnCode;
        }

        /// <summary>
        /// Empty here: codes are reported while the scanner is enabled, whether or not the trigger
        /// is turned on.
        /// </summary>
        public void TriggerTurnOn(bool on)
        {
        }

        private void OnCode(string code)
        {
            // barType and errCode are always 0 here.
            ScannedEventHandler h = OnScanned;
            if (h != null)
                h(code, (uint)code.Length, 0, 0L);
        }

        public void Dispose()
        {
            Enable(false);
        }
    }
}

namespace DecodeApi.net
{
    public delegate void ScannerEventHandler(string strScanData, uint nLen, uint barType, int errCode);

    /// <summary>The Delfi decoder: with decoding on it reports each code that comes.</summary>
    public class CDecodeApi : IDisposable
    {
        private bool _listening;
        private ScannerEventHandler _onScanned;

        public event ScannerEventHandler OnScanned
        {
            add { _onScanned += value; Listen(true); }
            remove { _onScanned -= value; if (_onScanned == null) Listen(false); }
        }

        private bool _decodeEnabled;

        public int aDecodeSetDecodeEnable(int enable)
        {
            _decodeEnabled = enable != 0;
            return 0;
        }

        /// <summary>
        /// These settings have no effect: every symbology is reported, and no prefix or postfix is
        /// added.
        /// </summary>
        public int aDecodeSymSetEnableAll(int enable) { return 0; }
        public int aDecodeSetPrefixEnable(int enable) { return 0; }
        public int aDecodeSetPostfixEnable(int enable) { return 0; }

        private void Listen(bool on)
        {
            ScanSource.Listen(ref _listening, on, OnCode);
        }

        private void OnCode(string code)
        {
            ScannerEventHandler h = _onScanned;
            // Adding a handler starts listening, but codes go out only after
            // aDecodeSetDecodeEnable has turned decoding on.
            if (_decodeEnabled && h != null)
                h(code, (uint)code.Length, 0, 0);
        }

        public void Close()
        {
            Listen(false);
        }

        public void Dispose()
        {
            Listen(false);
        }
    }
}

// Stand-in for the device parts of Mono.Android: Android.Locations (positions come from the file that the setting
// ALDELIN_GPS_FILE names, one "latitude,longitude[,accuracy]" a line, delivered in turn at the requested interval),
// Android.Nfc (the adapter exists when the setting NFC_TAG_FILE is set), Android.Bluetooth (the paired devices are
// the lines "name,address,host:port" of the file that ALDELIN_BLUETOOTH_FILE names; a socket to one connects to
// that TCP port on this machine), Android.Media.ExifInterface (orientation read through SkiaSharp).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Android.Content;
using Android.Runtime;

namespace Android.Locations
{
    public enum Availability { OutOfService = 0, TemporarilyUnavailable = 1, Available = 2 }

    public class Location : Java.Lang.Object
    {
        public Location(string provider) { Provider = provider; }
        public string Provider { get; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public double Altitude { get; set; }
        public float Accuracy { get; set; }
        public float Speed { get; set; }
        public float Bearing { get; set; }
        public bool HasAccuracy => Accuracy > 0;
        /// <summary>Milliseconds since the Unix epoch (UTC).</summary>
        public long Time { get; set; }
    }

    public interface ILocationListener : IJavaObject
    {
        void OnLocationChanged(Location location);
        void OnProviderDisabled(string provider);
        void OnProviderEnabled(string provider);
        void OnStatusChanged(string provider, Availability status, Android.OS.Bundle extras);
    }

    public class LocationChangedEventArgs : EventArgs { public LocationChangedEventArgs(Location location) { Location = location; } public Location Location { get; } }
    public class ProviderDisabledEventArgs : EventArgs { public ProviderDisabledEventArgs(string provider) { Provider = provider; } public string Provider { get; } }
    public class ProviderEnabledEventArgs : EventArgs { public ProviderEnabledEventArgs(string provider) { Provider = provider; } public string Provider { get; } }
    public class StatusChangedEventArgs : EventArgs
    {
        public StatusChangedEventArgs(string provider, Availability status, Android.OS.Bundle extras) { Provider = provider; Status = status; Extras = extras; }
        public string Provider { get; }
        public Availability Status { get; }
        public Android.OS.Bundle Extras { get; }
    }

    public class Criteria : Java.Lang.Object
    {
        public Accuracy Accuracy { get; set; }
        public Power PowerRequirement { get; set; }
    }

    public enum Accuracy { NoRequirement = 0, Fine = 1, Coarse = 2 }
    public enum Power { NoRequirement = 0, Low = 1, Medium = 2, High = 3 }

    public class LocationManager : Java.Lang.Object
    {
        public const string GpsProvider = "gps";
        public const string NetworkProvider = "network";
        public const string FusedProvider = "fused";
        public const string PassiveProvider = "passive";
        public const string GpsFileSetting = "ALDELIN_GPS_FILE";

        readonly Dictionary<ILocationListener, System.Threading.Timer> listeners = new Dictionary<ILocationListener, System.Threading.Timer>();
        int next;
        Location last;
        string file;

        /// <summary>The file's positions; another file than the last read starts at its first, with none known before it.</summary>
        List<double[]> Fixes()
        {
            string path = System.Environment.GetEnvironmentVariable(GpsFileSetting);
            if (path != file)
            {
                file = path;
                next = 0;
                last = null;
            }
            if (string.IsNullOrEmpty(path) || !File.Exists(path))
                return new List<double[]>();
            return File.ReadAllLines(path).Where(l => l.Trim().Length > 0 && !l.StartsWith("#"))
                .Select(l => l.Split(',').Select(p => double.Parse(p.Trim(), CultureInfo.InvariantCulture)).ToArray()).ToList();
        }

        public IList<string> AllProviders => new List<string> { GpsProvider, NetworkProvider, PassiveProvider };
        public IList<string> GetProviders(bool enabledOnly) => enabledOnly && !IsProviderEnabled(GpsProvider) ? new List<string> { PassiveProvider } : AllProviders;
        public IList<string> GetProviders(Criteria criteria, bool enabledOnly) => GetProviders(enabledOnly);
        public string GetBestProvider(Criteria criteria, bool enabledOnly) => IsProviderEnabled(GpsProvider) || !enabledOnly ? GpsProvider : null;
        public bool IsProviderEnabled(string provider) => Fixes().Count > 0;

        /// <summary>The next position of the file (after the last, the last again).</summary>
        Location NextFix(string provider)
        {
            var fixes = Fixes();
            if (fixes.Count == 0)
                return null;
            double[] f = fixes[Math.Min(next++, fixes.Count - 1)];
            return last = new Location(provider) { Latitude = f[0], Longitude = f[1], Accuracy = f.Length > 2 ? (float)f[2] : 5f, Time = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() };
        }

        public Location GetLastKnownLocation(string provider)
        {
            Fixes();
            return last ?? NextFix(provider);
        }

        public void RequestLocationUpdates(string provider, long minTime, float minDistance, ILocationListener listener)
        {
            RemoveUpdates(listener);
            if (!IsProviderEnabled(provider))
            {
                listener.OnProviderDisabled(provider);
                return;
            }
            listener.OnStatusChanged(provider, Availability.Available, null);
            // as on a device, the first fix comes one interval after the request
            long interval = Math.Max(100, minTime);
            var timer = new System.Threading.Timer(_ =>
            {
                Location l = NextFix(provider);
                if (l != null)
                    listener.OnLocationChanged(l);
            }, null, interval, interval);
            lock (listeners)
                listeners[listener] = timer;
        }

        public void RemoveUpdates(ILocationListener listener)
        {
            lock (listeners)
            {
                if (listeners.TryGetValue(listener, out var t))
                {
                    t.Dispose();
                    listeners.Remove(listener);
                }
            }
        }
    }
}

namespace Android.Nfc
{
    public class NfcManager : Java.Lang.Object
    {
        public NfcAdapter DefaultAdapter => string.IsNullOrEmpty(System.Environment.GetEnvironmentVariable("NFC_TAG_FILE")) ? null : NfcAdapter.Instance;
    }

    public class NfcAdapter : Java.Lang.Object
    {
        internal static readonly NfcAdapter Instance = new NfcAdapter();
        public const string ActionNdefDiscovered = "android.nfc.action.NDEF_DISCOVERED";
        public const string ActionTechDiscovered = "android.nfc.action.TECH_DISCOVERED";
        public const string ActionTagDiscovered = "android.nfc.action.TAG_DISCOVERED";
        public const string ExtraTag = "android.nfc.extra.TAG";

        public bool IsEnabled => true;
        public Android.App.Activity DispatchActivity { get; private set; }
        public static NfcAdapter GetDefaultAdapter(Context context) => new NfcManager().DefaultAdapter;

        public void EnableForegroundDispatch(Android.App.Activity activity, Android.App.PendingIntent intent, IntentFilter[] filters, string[][] techLists) => DispatchActivity = activity;
        public void DisableForegroundDispatch(Android.App.Activity activity) { if (DispatchActivity == activity) DispatchActivity = null; }
    }
}

namespace Android.Nfc.Tech
{
    public sealed class Ndef : Java.Lang.Object
    {
    }

    public sealed class MifareClassic : Java.Lang.Object
    {
    }
}

namespace Android.Bluetooth
{
    public class BluetoothAdapter : Java.Lang.Object
    {
        public const string BluetoothFileSetting = "ALDELIN_BLUETOOTH_FILE";

        /// <summary>Null when the setting names no device file (the device has no Bluetooth).</summary>
        public static BluetoothAdapter DefaultAdapter => string.IsNullOrEmpty(System.Environment.GetEnvironmentVariable(BluetoothFileSetting)) ? null : new BluetoothAdapter();

        public bool IsEnabled => File.Exists(System.Environment.GetEnvironmentVariable(BluetoothFileSetting));
        public string Name => "host";

        public ICollection<BluetoothDevice> BondedDevices =>
            File.ReadAllLines(System.Environment.GetEnvironmentVariable(BluetoothFileSetting)).Where(l => l.Trim().Length > 0 && !l.StartsWith("#"))
                .Select(l => l.Split(',')).Select(p => new BluetoothDevice(p[0].Trim(), p[1].Trim(), p.Length > 2 ? p[2].Trim() : null)).ToList();

        public BluetoothDevice GetRemoteDevice(string address) => BondedDevices.FirstOrDefault(d => d.Address == address) ?? new BluetoothDevice(null, address, null);
        public bool CancelDiscovery() => true;
        public bool StartDiscovery() => true;
    }

    public enum BondState { None = 10, Bonding = 11, Bonded = 12 }

    public class BluetoothDevice : Java.Lang.Object
    {
        readonly string endpoint;

        internal BluetoothDevice(string name, string address, string endpoint) { Name = name; Address = address; this.endpoint = endpoint; }

        public string Name { get; }
        public string Address { get; }
        public BondState BondState => endpoint == null ? BondState.None : BondState.Bonded;

        public BluetoothSocket CreateRfcommSocketToServiceRecord(Java.Util.UUID uuid) => new BluetoothSocket(this, endpoint);
        public BluetoothSocket CreateInsecureRfcommSocketToServiceRecord(Java.Util.UUID uuid) => new BluetoothSocket(this, endpoint);
    }

    /// <summary>An RFCOMM socket: a TCP connection to the device's host:port, or for "file:<path>" (a printer) the
    /// bytes written appended to that file.</summary>
    public class BluetoothSocket : Java.Lang.Object
    {
        readonly string endpoint;
        System.Net.Sockets.TcpClient client;
        Stream file;

        internal BluetoothSocket(BluetoothDevice device, string endpoint) { RemoteDevice = device; this.endpoint = endpoint; }

        public BluetoothDevice RemoteDevice { get; }
        public bool IsConnected => client?.Connected ?? false;
        public Stream OutputStream => file ?? client?.GetStream() ?? throw new Java.IO.IOException("socket not connected");
        public Stream InputStream => OutputStream;

        public void Connect()
        {
            if (endpoint == null)
                throw new Java.IO.IOException("read failed, socket might closed or timeout");
            if (endpoint.StartsWith("file:"))
            {
                file = new FileStream(endpoint.Substring(5), FileMode.Append, FileAccess.Write);
                return;
            }
            int colon = endpoint.LastIndexOf(':');
            try
            {
                client = new System.Net.Sockets.TcpClient(endpoint.Substring(0, colon), int.Parse(endpoint.Substring(colon + 1)));
            }
            catch (System.Net.Sockets.SocketException e)
            {
                throw new Java.IO.IOException(e.Message);
            }
        }

        public void Close() { file?.Dispose(); client?.Dispose(); }
        protected override void Dispose(bool disposing) { if (disposing) Close(); base.Dispose(disposing); }
    }
}

namespace Android.Media
{
    public enum Orientation { Undefined = 0, Normal = 1, FlipHorizontal = 2, Rotate180 = 3, FlipVertical = 4, Transpose = 5, Rotate90 = 6, Transverse = 7, Rotate270 = 8 }

    /// <summary>Reads a JPEG's EXIF orientation (through SkiaSharp); attributes set and saved are kept for the file in this process.</summary>
    public class ExifInterface : Java.Lang.Object
    {
        public const string TagOrientation = "Orientation";
        public const string TagDatetime = "DateTime";
        public const string TagImageWidth = "ImageWidth";
        public const string TagImageLength = "ImageLength";

        static readonly Dictionary<string, Dictionary<string, string>> saved = new Dictionary<string, Dictionary<string, string>>();
        readonly string path;
        readonly Dictionary<string, string> attributes = new Dictionary<string, string>();

        public ExifInterface(string filename)
        {
            path = System.IO.Path.GetFullPath(filename);
            if (!File.Exists(path))
                throw new Java.IO.FileNotFoundException(filename);
            lock (saved)
                if (saved.TryGetValue(path, out var s))
                    foreach (var p in s)
                        attributes[p.Key] = p.Value;
            if (!attributes.ContainsKey(TagOrientation))
            {
                using (var codec = SkiaSharp.SKCodec.Create(path))
                {
                    if (codec != null)
                    {
                        attributes[TagOrientation] = ((int)codec.EncodedOrigin).ToString(CultureInfo.InvariantCulture);
                        attributes[TagImageWidth] = codec.Info.Width.ToString(CultureInfo.InvariantCulture);
                        attributes[TagImageLength] = codec.Info.Height.ToString(CultureInfo.InvariantCulture);
                    }
                }
            }
        }

        public string GetAttribute(string tag) => attributes.TryGetValue(tag, out string v) ? v : null;
        public int GetAttributeInt(string tag, int defaultValue) => int.TryParse(GetAttribute(tag), out int v) ? v : defaultValue;
        public void SetAttribute(string tag, string value) => attributes[tag] = value;
        public void SaveAttributes() { lock (saved) saved[path] = new Dictionary<string, string>(attributes); }
    }
}

namespace Android.Telecom
{
    public class TelecomManager : Java.Lang.Object
    {
    }
}

namespace Android.Annotation
{
    [AttributeUsage(AttributeTargets.All)]
    public sealed class TargetApiAttribute : Attribute
    {
        public int Value { get; set; }
    }
}

namespace Android.Hardware
{
    public enum SensorType { Accelerometer = 1, Orientation = 3 }
}

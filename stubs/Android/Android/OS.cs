// Stand-in for Android.OS (part of Mono.Android): Bundle, Build, binders, the storage folders and the UI thread's handler.
using System;
using System.Collections.Generic;
using Android.Runtime;

namespace Android.OS
{
    [Register("android/os/Bundle", DoNotGenerateAcw = true)]
    public sealed class Bundle : Java.Lang.Object
    {
        readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public void Put(string key, object value) => values[key] = value;
        public void PutString(string key, string value) => values[key] = value;
        public void PutInt(string key, int value) => values[key] = value;
        public void PutLong(string key, long value) => values[key] = value;
        public void PutBoolean(string key, bool value) => values[key] = value;
        public void PutByteArray(string key, byte[] value) => values[key] = value;
        public bool ContainsKey(string key) => values.ContainsKey(key);
        public ICollection<string> KeySet() => values.Keys;
        public int Size() => values.Count;
        public void Remove(string key) => values.Remove(key);

        /// <summary>The value as a Java object (strings and byte arrays wrapped), or null.</summary>
        public Java.Lang.Object Get(string key) => values.TryGetValue(key, out object v) ? Java.Lang.Object.Wrap(v) : null;
        public string GetString(string key) => values.TryGetValue(key, out object v) ? v as string : null;
        public string[] GetStringArray(string key) => values.TryGetValue(key, out object v) ? v as string[] : null;
        public byte[] GetByteArray(string key) => values.TryGetValue(key, out object v) ? v as byte[] : null;
        public int GetInt(string key, int defaultValue = 0) => values.TryGetValue(key, out object v) && v is int i ? i : defaultValue;
        public long GetLong(string key, long defaultValue = 0) => values.TryGetValue(key, out object v) && v is long l ? l : defaultValue;
        public bool GetBoolean(string key, bool defaultValue = false) => values.TryGetValue(key, out object v) && v is bool b ? b : defaultValue;
    }

    public enum BuildVersionCodes
    {
        Lollipop = 21, LollipopMr1 = 22, M = 23, N = 24, NMr1 = 25, O = 26, OMr1 = 27, P = 28, Q = 29, R = 30, S = 31, SV2 = 32, Tiramisu = 33, UpsideDownCake = 34,
    }

    /// <summary>The device this host stands for: the settings ALDELIN_DEVICE_MANUFACTURER / ALDELIN_DEVICE_MODEL name it,
    /// ALDELIN_SDK_INT its Android level (default 33).</summary>
    public static class Build
    {
        public static string Manufacturer => System.Environment.GetEnvironmentVariable("ALDELIN_DEVICE_MANUFACTURER") ?? "unknown";
        public static string Model => System.Environment.GetEnvironmentVariable("ALDELIN_DEVICE_MODEL") ?? System.Environment.MachineName;
        public static string Brand => Manufacturer;
        public static string Device => Model;
        public static string Product => Model;
        public static string Serial => "unknown";

        public static class VERSION
        {
            public static BuildVersionCodes SdkInt => (BuildVersionCodes)(int.TryParse(System.Environment.GetEnvironmentVariable("ALDELIN_SDK_INT"), out int v) ? v : 33);
            /// <summary>
            /// Release is the level minus 20: 33 gives "13" and 34 gives "14", as on Android, but
            /// 29 gives "9", where Android 10 has level 29.
            /// </summary>
            public static string Release => ((int)SdkInt - 20).ToString();
        }
    }

    public interface IBinder : IJavaObject
    {
    }

    [Register("android/os/Binder", DoNotGenerateAcw = true)]
    public class Binder : Java.Lang.Object, IBinder
    {
    }

    public interface IParcelable : Android.Content.IParcelable
    {
    }

    /// <summary>The storage folders: under the folder the setting ALDELIN_ANDROID_ROOT names (default: a folder in the temp directory).</summary>
    public static class Environment
    {
        public const string DirectoryDownloads = "Download";
        public const string DirectoryPictures = "Pictures";
        public const string DirectoryDocuments = "Documents";
        public const string DirectoryDcim = "DCIM";
        public const string MediaMounted = "mounted";

        static string Root
        {
            get
            {
                string root = System.Environment.GetEnvironmentVariable("ALDELIN_ANDROID_ROOT") ?? System.IO.Path.Combine(System.IO.Path.GetTempPath(), "aldelin-android");
                System.IO.Directory.CreateDirectory(root);
                return root;
            }
        }

        static Java.IO.File Dir(string path)
        {
            System.IO.Directory.CreateDirectory(path);
            return new Java.IO.File(path);
        }

        public static Java.IO.File ExternalStorageDirectory => Dir(System.IO.Path.Combine(Root, "sdcard"));
        public static Java.IO.File DataDirectory => Dir(System.IO.Path.Combine(Root, "data"));
        /// <summary>
        /// Always "mounted", unlike Android, which reports the storage's current state.
        /// </summary>
        public static string ExternalStorageState => MediaMounted;
        /// <summary>
        /// Unlike Android, which may return a folder that does not exist yet, this creates it (and
        /// the sdcard and root folders) before returning.
        /// </summary>
        public static Java.IO.File GetExternalStoragePublicDirectory(string type) => Dir(System.IO.Path.Combine(ExternalStorageDirectory.AbsolutePath, type));
    }

    /// <summary>Posts work to the UI thread of the host runner.</summary>
    public class Handler : Java.Lang.Object
    {
        public Handler() { }
        /// <summary>
        /// The looper is ignored: every Handler posts to the host's UI thread, whereas Android
        /// posts to the looper's thread.
        /// </summary>
        public Handler(Looper looper) { }
        public bool Post(Action action) { Android.App.ActivityHost.Post(action); return true; }
        public bool PostDelayed(Action action, long delayMillis)
        {
            new System.Threading.Timer(_ => Android.App.ActivityHost.Post(action), null, delayMillis, System.Threading.Timeout.Infinite);
            return true;
        }
    }

    public class Looper : Java.Lang.Object
    {
        public static Looper MainLooper { get; } = new Looper();
        public static Looper MyLooper() => Android.App.ActivityHost.IsUiThread ? MainLooper : null;
    }
}

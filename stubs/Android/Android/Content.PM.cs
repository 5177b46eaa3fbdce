// Stand-in for Android.Content.PM and Android.Content.Res (part of Mono.Android): permissions, package manager,
// resources (strings, drawables and dimensions from the app's Resource ids), configuration and display metrics.
using System;
using System.Collections.Generic;
using Android.Runtime;

namespace Android
{
    public static class Manifest
    {
        public static class Permission
        {
            public const string AccessCoarseLocation = "android.permission.ACCESS_COARSE_LOCATION";
            public const string AccessFineLocation = "android.permission.ACCESS_FINE_LOCATION";
            public const string AccessBackgroundLocation = "android.permission.ACCESS_BACKGROUND_LOCATION";
            public const string BluetoothConnect = "android.permission.BLUETOOTH_CONNECT";
            public const string BluetoothScan = "android.permission.BLUETOOTH_SCAN";
            public const string Camera = "android.permission.CAMERA";
            public const string ReadCalendar = "android.permission.READ_CALENDAR";
            public const string WriteCalendar = "android.permission.WRITE_CALENDAR";
            public const string ReadContacts = "android.permission.READ_CONTACTS";
            public const string WriteContacts = "android.permission.WRITE_CONTACTS";
            public const string ReadExternalStorage = "android.permission.READ_EXTERNAL_STORAGE";
            public const string WriteExternalStorage = "android.permission.WRITE_EXTERNAL_STORAGE";
            public const string ReadMediaImages = "android.permission.READ_MEDIA_IMAGES";
            public const string ReadMediaVideo = "android.permission.READ_MEDIA_VIDEO";
            public const string PostNotifications = "android.permission.POST_NOTIFICATIONS";
        }
    }

    /// <summary>The framework's own resource ids (android.R).</summary>
    public static class Resource
    {
        public static class Attribute
        {
            public const int StatePressed = 16842919;
            public const int StateChecked = 16842912;
            public const int StateEnabled = 16842910;
            public const int StateFocused = 16842908;
            public const int StateSelected = 16842913;
            public const int ColorAccent = 16843829;
            public const int ColorPrimary = 16843827;
        }

        public static class Id
        {
            public const int Content = 16908290;
            public const int Home = 16908332;
        }
    }
}

namespace Android.Content.PM
{
    public enum Permission { Granted = 0, Denied = -1 }

    public enum LaunchMode { Multiple = 0, SingleTop = 1, SingleTask = 2, SingleInstance = 3 }

    public enum ScreenOrientation
    {
        Unspecified = -1, Landscape = 0, Portrait = 1, User = 2, Behind = 3, Sensor = 4, Nosensor = 5, SensorLandscape = 6, SensorPortrait = 7,
        ReverseLandscape = 8, ReversePortrait = 9, FullSensor = 10, UserLandscape = 11, UserPortrait = 12, FullUser = 13, Locked = 14,
    }

    [Flags]
    public enum ConfigChanges { Orientation = 0x80, ScreenSize = 0x400, KeyboardHidden = 0x20, Keyboard = 0x10, ScreenLayout = 0x100, UiMode = 0x200, SmallestScreenSize = 0x800, Locale = 4, Density = 0x1000 }

    [Flags]
    public enum PackageInfoFlags { Activities = 1, Services = 4, MetaData = 128 }

    public class PackageInfo : Java.Lang.Object
    {
        public string PackageName { get; internal set; }
        public string VersionName { get; internal set; }
        public long LongVersionCode { get; internal set; }
        public int VersionCode => (int)LongVersionCode;
    }

    public class PackageManager : Java.Lang.Object
    {
        internal static readonly PackageManager Instance = new PackageManager();

        public class NameNotFoundException : Java.Lang.Exception
        {
            public NameNotFoundException(string name) : base(name) { }
        }

        /// <summary>Only this application is installed on the host.</summary>
        public PackageInfo GetPackageInfo(string packageName, PackageInfoFlags flags)
        {
            if (packageName != Android.App.Application.Context.PackageName)
                throw new NameNotFoundException(packageName);
            var version = System.Reflection.Assembly.GetEntryAssembly()?.GetName().Version ?? new Version(1, 0);
            return new PackageInfo { PackageName = packageName, VersionName = version.ToString(), LongVersionCode = version.Major };
        }

        public PackageInfo GetPackageInfo(string packageName, int flags) => GetPackageInfo(packageName, (PackageInfoFlags)flags);

        public bool HasSystemFeature(string name) => false;

        public IList<ResolveInfo> QueryIntentActivities(Intent intent, PackageInfoFlags flags) => new List<ResolveInfo>();

        public Intent GetLaunchIntentForPackage(string packageName) => null;
    }

    public class ResolveInfo : Java.Lang.Object
    {
    }
}

namespace Android.Content.Res
{
    [Flags]
    public enum ScreenLayout { SizeMask = 0x0f, SizeUndefined = 0, SizeSmall = 1, SizeNormal = 2, SizeLarge = 3, SizeXlarge = 4 }

    public enum Orientation { Undefined = 0, Portrait = 1, Landscape = 2 }

    /// <summary>The screen: the settings ALDELIN_SCREEN ("widthxheight" in pixels, default 1080x1920) and ALDELIN_DENSITY
    /// (default 2.625) describe it.</summary>
    public class Configuration : Java.Lang.Object
    {
        public ScreenLayout ScreenLayout
        {
            get
            {
                var m = Resources.Metrics;
                double inches = Math.Min(m.WidthPixels, m.HeightPixels) / (m.Density * 160.0);
                return inches >= 4.5 ? ScreenLayout.SizeXlarge : inches >= 3.75 ? ScreenLayout.SizeLarge : ScreenLayout.SizeNormal;
            }
        }

        public Orientation Orientation => Resources.Metrics.WidthPixels > Resources.Metrics.HeightPixels ? Orientation.Landscape : Orientation.Portrait;
        public int ScreenWidthDp => (int)(Resources.Metrics.WidthPixels / Resources.Metrics.Density);
        public int ScreenHeightDp => (int)(Resources.Metrics.HeightPixels / Resources.Metrics.Density);
        public int SmallestScreenWidthDp => Math.Min(ScreenWidthDp, ScreenHeightDp);
        public float FontScale => 1f;
    }

    /// <summary>The app's resources: the values that the generated Resource class's ids name, as registered by the app
    /// (ResourceTable), with blank drawables.</summary>
    public partial class Resources : Java.Lang.Object
    {
        internal static readonly Android.Util.DisplayMetrics Metrics = Android.Util.DisplayMetrics.FromSettings();
        readonly Configuration configuration = new Configuration();

        public Configuration Configuration => configuration;
        public Android.Util.DisplayMetrics DisplayMetrics => Metrics;

        public static Resources System { get; } = new Resources();

        public string GetString(int id) => ResourceTable.String(id);
        public string GetText(int id) => GetString(id);
        public float GetDimension(int id) => ResourceTable.Dimension(id) * Metrics.Density;
        public int GetDimensionPixelSize(int id) => (int)Math.Round(GetDimension(id));
        public Android.Graphics.Drawables.Drawable GetDrawable(int id) => ResourceTable.Drawable(id);
        public Android.Graphics.Drawables.Drawable GetDrawable(int id, Theme theme) => GetDrawable(id);
        public Android.Graphics.Drawables.Drawable GetDrawableForDensity(int id, int density) => GetDrawable(id);
        public Android.Graphics.Drawables.Drawable GetDrawableForDensity(int id, int density, Theme theme) => GetDrawable(id);
        public int GetIdentifier(string name, string defType, string defPackage) => ResourceTable.Identifier(name, defType);
        public Theme NewTheme() => new Theme();

        public class Theme : Java.Lang.Object
        {
            public Resources Resources => System;
            public TypedArray ObtainStyledAttributes(int[] attrs) => new TypedArray(attrs.Length);
        }
    }

    /// <summary>The values behind the app's resource ids: the app's generated Resource class registers them.</summary>
    public static class ResourceTable
    {
        static readonly Dictionary<int, string> strings = new Dictionary<int, string>();
        static readonly Dictionary<int, float> dimensions = new Dictionary<int, float>();
        static readonly Dictionary<int, string> layouts = new Dictionary<int, string>();
        static readonly Dictionary<string, int> identifiers = new Dictionary<string, int>();

        public static void AddString(int id, string name, string value) { strings[id] = value; identifiers["string/" + name] = id; }
        public static void AddDimension(int id, string name, float dp) { dimensions[id] = dp; identifiers["dimen/" + name] = id; }
        /// <summary>A layout: its XML text (Resources/layout/name.xml).</summary>
        public static void AddLayout(int id, string name, string xml) { layouts[id] = xml; identifiers["layout/" + name] = id; }
        public static void AddId(int id, string type, string name) => identifiers[type + "/" + name] = id;

        internal static string String(int id) => strings.TryGetValue(id, out string s) ? s : throw new Resources.NotFoundException("String resource ID #0x" + id.ToString("x"));
        internal static float Dimension(int id) => dimensions.TryGetValue(id, out float d) ? d : throw new Resources.NotFoundException("Resource ID #0x" + id.ToString("x"));
        internal static string Layout(int id) => layouts.TryGetValue(id, out string l) ? l : throw new Resources.NotFoundException("Resource ID #0x" + id.ToString("x"));
        internal static Android.Graphics.Drawables.Drawable Drawable(int id) => new Android.Graphics.Drawables.ColorDrawable(Android.Graphics.Color.Transparent) { ResourceId = id };
        internal static int Identifier(string name, string type) => identifiers.TryGetValue(type + "/" + name, out int id) ? id : 0;
        /// <summary>The name of an id, "type/name", or null.</summary>
        public static string NameOf(int id)
        {
            foreach (var p in identifiers)
                if (p.Value == id)
                    return p.Key;
            return null;
        }
    }

    public class TypedArray : Java.Lang.Object
    {
        readonly int length;
        public TypedArray(int length) { this.length = length; }
        public int Length() => length;
        public int GetColor(int index, int defValue) => defValue;
        public float GetDimension(int index, float defValue) => defValue;
        public int GetDimensionPixelSize(int index, int defValue) => defValue;
        public int GetResourceId(int index, int defValue) => defValue;
        public bool GetBoolean(int index, bool defValue) => defValue;
        public string GetString(int index) => null;
        public void Recycle() { }
    }

    public class ColorStateList : Java.Lang.Object
    {
        readonly int[][] states;
        readonly int[] colors;

        public ColorStateList(int[][] states, int[] colors) { this.states = states; this.colors = colors; }

        public static ColorStateList ValueOf(Android.Graphics.Color color) => new ColorStateList(new[] { new int[0] }, new[] { color.ToArgb() });

        public int DefaultColor => colors.Length > 0 ? colors[colors.Length - 1] : 0;

        /// <summary>The color of the first state spec that the view's state set satisfies (a negative entry is a state that must be absent).</summary>
        public int GetColorForState(int[] stateSet, int defaultColor)
        {
            for (int i = 0; i < states.Length; i++)
            {
                bool match = true;
                foreach (int s in states[i])
                    match &= s > 0 ? Array.IndexOf(stateSet, s) >= 0 : Array.IndexOf(stateSet, -s) < 0;
                if (match)
                    return colors[i];
            }
            return defaultColor;
        }
    }
}

namespace Android.Content.Res
{
    public partial class Resources
    {
        public class NotFoundException : Java.Lang.RuntimeException
        {
            public NotFoundException(string message) : base(message) { }
        }
    }
}

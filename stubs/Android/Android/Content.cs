// Stand-in for Android.Content (part of Mono.Android): Context, Intent, IntentFilter, BroadcastReceiver, services and the
// content resolver. Broadcasts are delivered in-process to the receivers registered with a matching filter.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.OS;
using Android.Runtime;

namespace Android.Content
{
    [Flags]
    public enum ActivityFlags { NewTask = 0x10000000, ClearTop = 0x04000000, GrantReadUriPermission = 1, GrantWriteUriPermission = 2, NoHistory = 0x40000000, SingleTop = 0x20000000, ClearTask = 0x00008000 }

    [Flags]
    public enum Bind { None = 0, AutoCreate = 1 }

    public enum ActivityResult { Canceled = 0, Ok = -1, FirstUser = 1 }

    [Register("android/content/Context", DoNotGenerateAcw = true)]
    public abstract class Context : Java.Lang.Object
    {
        public const string NotificationService = "notification";
        public const string NfcService = "nfc";
        public const string InputMethodService = "input_method";
        public const string LocationService = "location";
        public const string BluetoothService = "bluetooth";
        public const string WindowService = "window";
        public const string LayoutInflaterService = "layout_inflater";
        public const string ClipboardService = "clipboard";

        static readonly List<KeyValuePair<BroadcastReceiver, IntentFilter>> receivers = new List<KeyValuePair<BroadcastReceiver, IntentFilter>>();
        static readonly Dictionary<string, Java.Lang.Object> systemServices = new Dictionary<string, Java.Lang.Object>();
        Res.Resources resources;
        ContentResolver contentResolver;

        public virtual Context ApplicationContext => Android.App.Application.Context;
        public virtual string PackageName => "com.aldelin.android";
        public virtual Res.Resources Resources => resources ?? (resources = new Res.Resources());
        public virtual ContentResolver ContentResolver => contentResolver ?? (contentResolver = new ContentResolver());
        public virtual PM.PackageManager PackageManager => PM.PackageManager.Instance;
        /// <summary>
        /// Each read makes a new theme from the resources, while an Android context returns the
        /// same theme object every time.
        /// </summary>
        public virtual Res.Resources.Theme Theme => Resources.NewTheme();
        public virtual Java.IO.File FilesDir => Dir("files");
        public virtual Java.IO.File CacheDir => Dir("cache");

        static Java.IO.File Dir(string name)
        {
            string path = System.IO.Path.Combine(Android.OS.Environment.DataDirectory.AbsolutePath, name);
            System.IO.Directory.CreateDirectory(path);
            return new Java.IO.File(path);
        }

        public virtual Java.IO.File GetExternalFilesDir(string type)
        {
            string path = System.IO.Path.Combine(Android.OS.Environment.ExternalStorageDirectory.AbsolutePath, "Android", "data", PackageName, "files", type ?? "");
            System.IO.Directory.CreateDirectory(path);
            return new Java.IO.File(path);
        }

        public virtual Java.Lang.Object GetSystemService(string name)
        {
            lock (systemServices)
            {
                if (!systemServices.TryGetValue(name, out var service))
                {
                    switch (name)
                    {
                        case NotificationService: service = new Android.App.NotificationManager(); break;
                        case InputMethodService: service = new Android.Views.InputMethods.InputMethodManager(); break;
                        case LocationService: service = new Android.Locations.LocationManager(); break;
                        case NfcService: service = new Android.Nfc.NfcManager(); break;
                        case ClipboardService: service = new ClipboardManager(); break;
                        case LayoutInflaterService: service = new Android.Views.LayoutInflater(this); break;
                        // Any other name gives null, including the WindowService and
                        // BluetoothService names declared above, for which Android returns a
                        // system manager.
                        default: return null;
                    }
                    systemServices[name] = service;
                }
                return service;
            }
        }

        public virtual Android.Graphics.Drawables.Drawable GetDrawable(int id) => Resources.GetDrawable(id);

        public virtual string GetString(int resId) => Resources.GetString(resId);

        public Res.TypedArray ObtainStyledAttributes(int[] attrs) => new Res.TypedArray(attrs.Length);
        /// <summary>No attribute values come from layout XML here: each read gives its default.</summary>
        public Res.TypedArray ObtainStyledAttributes(Android.Util.IAttributeSet set, int[] attrs) => new Res.TypedArray(attrs.Length);

        public virtual Intent RegisterReceiver(BroadcastReceiver receiver, IntentFilter filter)
        {
            lock (receivers)
                receivers.Add(new KeyValuePair<BroadcastReceiver, IntentFilter>(receiver, filter));
            // Always null, because no sticky broadcasts are kept, while Android returns the
            // current sticky intent that matches the filter, if there is one.
            return null;
        }

        public virtual void UnregisterReceiver(BroadcastReceiver receiver)
        {
            lock (receivers)
            {
                if (receivers.RemoveAll(r => r.Key == receiver) == 0)
                    throw new Java.Lang.IllegalArgumentException("Receiver not registered: " + receiver);
            }
        }

        /// <summary>Delivers the intent to every registered receiver whose filter matches its action.</summary>
        public virtual void SendBroadcast(Intent intent)
        {
            List<BroadcastReceiver> matching;
            lock (receivers)
                matching = receivers.Where(r => r.Value.HasAction(intent.Action)).Select(r => r.Key).ToList();
            // Receivers run at once on the caller's thread before SendBroadcast returns, and only
            // the action is matched, while Android delivers later on the main thread and also
            // matches categories and data.
            foreach (BroadcastReceiver receiver in matching)
                receiver.OnReceive(this, intent);
        }

        public virtual void StartActivity(Intent intent) => Android.App.ActivityHost.Start(this, intent, -1);

        public virtual ComponentName StartService(Intent intent) => Android.App.Service.Start(this, intent);

        /// <summary>
        /// Same as StartService: nothing here requires the started service to call StartForeground,
        /// as Android does within a short time.
        /// </summary>
        public virtual ComponentName StartForegroundService(Intent intent) => Android.App.Service.Start(this, intent);

        public virtual bool StopService(Intent intent) => Android.App.Service.Stop(intent);

        public virtual bool BindService(Intent service, IServiceConnection conn, Bind flags) => Android.App.Service.BindTo(this, service, conn, flags);

        public virtual void UnbindService(IServiceConnection conn) => Android.App.Service.Unbind(conn);

        public virtual PM.Permission CheckSelfPermission(string permission) => Android.App.ActivityHost.CheckPermission(permission);
    }

    public class ContextWrapper : Context
    {
    }

    public interface IServiceConnection : IJavaObject
    {
        void OnServiceConnected(ComponentName name, IBinder service);
        void OnServiceDisconnected(ComponentName name);
    }

    public interface IDialogInterface : IJavaObject
    {
        void Dismiss();
        void Cancel();
    }

    public class DialogClickEventArgs : EventArgs
    {
        public DialogClickEventArgs(int which) { Which = which; }
        public int Which { get; }
    }

    public class ComponentName : Java.Lang.Object
    {
        public ComponentName(string pkg, string cls) { PackageName = pkg; ClassName = cls; }
        public ComponentName(Context context, Type type) : this(context.PackageName, type.FullName) { }
        public ComponentName(Context context, Java.Lang.Class cls) : this(context.PackageName, cls.Name) { }
        public string PackageName { get; }
        public string ClassName { get; }
    }

    [Register("android/content/Intent", DoNotGenerateAcw = true)]
    public class Intent : Java.Lang.Object
    {
        public const string ActionView = "android.intent.action.VIEW";
        public const string ActionSend = "android.intent.action.SEND";
        public const string ActionPick = "android.intent.action.PICK";
        public const string ActionInsert = "android.intent.action.INSERT";
        public const string ActionEdit = "android.intent.action.EDIT";
        public const string ActionGetContent = "android.intent.action.GET_CONTENT";
        public const string ActionOpenDocument = "android.intent.action.OPEN_DOCUMENT";
        public const string ActionMain = "android.intent.action.MAIN";
        public const string ActionCall = "android.intent.action.CALL";
        public const string ActionDial = "android.intent.action.DIAL";
        public const string CategoryDefault = "android.intent.category.DEFAULT";
        public const string CategoryLauncher = "android.intent.category.LAUNCHER";
        public const string CategoryOpenable = "android.intent.category.OPENABLE";
        public const string ExtraStream = "android.intent.extra.STREAM";
        public const string ExtraMimeTypes = "android.intent.extra.MIME_TYPES";
        public const string ExtraText = "android.intent.extra.TEXT";
        public const string ExtraSubject = "android.intent.extra.SUBJECT";
        public const string ExtraEmail = "android.intent.extra.EMAIL";
        public const string ExtraAllowMultiple = "android.intent.extra.ALLOW_MULTIPLE";
        public const string ExtraIntent = "android.intent.extra.INTENT";
        public const string ExtraTitle = "android.intent.extra.TITLE";

        readonly List<string> categories = new List<string>();
        Bundle extras;

        public Intent() { }
        public Intent(string action) { Action = action; }
        public Intent(string action, Android.Net.Uri uri) { Action = action; Data = uri; }
        public Intent(Context context, Type type) { Component = new ComponentName(context, type); ComponentType = type; }
        public Intent(Context context, Java.Lang.Class cls) { Component = new ComponentName(context, cls); ComponentType = cls.Type; }

        public string Action { get; set; }
        public Android.Net.Uri Data { get; set; }
        public string Type { get; set; }
        public ActivityFlags Flags { get; set; }
        public ComponentName Component { get; set; }
        /// <summary>The managed class an explicit intent names (the host starts it).</summary>
        public Type ComponentType { get; }
        public ICollection<string> Categories => categories;
        public Bundle Extras => extras;
        public ClipData ClipData { get; set; }

        Bundle E => extras ?? (extras = new Bundle());

        public Intent SetAction(string action) { Action = action; return this; }
        public Intent SetType(string type) { Type = type; return this; }
        public Intent SetData(Android.Net.Uri data) { Data = data; return this; }
        public Intent SetDataAndType(Android.Net.Uri data, string type) { Data = data; Type = type; return this; }
        public Intent SetFlags(ActivityFlags flags) { Flags = flags; return this; }
        public Intent AddFlags(ActivityFlags flags) { Flags |= flags; return this; }
        public Intent AddCategory(string category) { categories.Add(category); return this; }
        public Intent SetPackage(string package) { Package = package; return this; }
        public Intent SetComponent(ComponentName component) { Component = component; return this; }
        public string Package { get; private set; }

        public Intent PutExtra(string name, string value) { E.PutString(name, value); return this; }
        public Intent PutExtra(string name, string[] value) { E.Put(name, value); return this; }
        public Intent PutExtra(string name, bool value) { E.PutBoolean(name, value); return this; }
        public Intent PutExtra(string name, int value) { E.PutInt(name, value); return this; }
        public Intent PutExtra(string name, long value) { E.PutLong(name, value); return this; }
        public Intent PutExtra(string name, byte[] value) { E.PutByteArray(name, value); return this; }
        public Intent PutExtra(string name, Bundle value) { E.Put(name, value); return this; }
        public Intent PutExtra(string name, IParcelable value) { E.Put(name, value); return this; }
        public Intent PutExtras(Bundle bundle) { foreach (string k in bundle.KeySet()) E.Put(k, bundle.Get(k)); return this; }

        public string GetStringExtra(string name) => extras?.GetString(name);
        public string[] GetStringArrayExtra(string name) => extras?.GetStringArray(name);
        public bool GetBooleanExtra(string name, bool defaultValue) => extras == null ? defaultValue : extras.GetBoolean(name, defaultValue);
        public int GetIntExtra(string name, int defaultValue) => extras == null ? defaultValue : extras.GetInt(name, defaultValue);
        public long GetLongExtra(string name, long defaultValue) => extras == null ? defaultValue : extras.GetLong(name, defaultValue);
        public byte[] GetByteArrayExtra(string name) => extras?.GetByteArray(name);
        public bool HasExtra(string name) => extras != null && extras.ContainsKey(name);

        public static Intent CreateChooser(Intent target, string title)
        {
            var chooser = new Intent("android.intent.action.CHOOSER");
            chooser.E.Put(ExtraIntent, target);
            chooser.E.PutString(ExtraTitle, title);
            return chooser;
        }

        public override string ToString() => "Intent { act=" + Action + (Data != null ? " dat=" + Data : "") + (Type != null ? " typ=" + Type : "") + " }";
    }

    public interface IParcelable : IJavaObject
    {
    }

    public class ClipData : Java.Lang.Object
    {
        readonly List<Item> items = new List<Item>();
        public ClipData(string label, string text) { Description = label; items.Add(new Item(text)); }
        public string Description { get; }
        public int ItemCount => items.Count;
        public Item GetItemAt(int index) => items[index];
        public static ClipData NewPlainText(string label, string text) => new ClipData(label, text);

        public class Item : Java.Lang.Object
        {
            public Item(string text) { Text = text; }
            public Item(Android.Net.Uri uri) { Uri = uri; }
            public string Text { get; }
            public Android.Net.Uri Uri { get; }
        }
    }

    public class ClipboardManager : Java.Lang.Object
    {
        public ClipData PrimaryClip { get; set; }
        public bool HasPrimaryClip => PrimaryClip != null;
    }

    [Register("android/content/IntentFilter", DoNotGenerateAcw = true)]
    public class IntentFilter : Java.Lang.Object
    {
        readonly List<string> actions = new List<string>();
        readonly List<string> categories = new List<string>();

        public IntentFilter() { }
        public IntentFilter(string action) { actions.Add(action); }

        public void AddAction(string action) => actions.Add(action);
        public void AddCategory(string category) => categories.Add(category);
        public bool HasAction(string action) => actions.Contains(action);
        public int CountActions() => actions.Count;
        public string GetAction(int index) => actions[index];
    }

    [Register("android/content/BroadcastReceiver", DoNotGenerateAcw = true)]
    public abstract class BroadcastReceiver : Java.Lang.Object
    {
        public abstract void OnReceive(Context context, Intent intent);
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class BroadcastReceiverAttribute : Attribute
    {
        public bool Enabled { get; set; }
        public bool Exported { get; set; }
        public string Name { get; set; }
    }

    public class ActivityNotFoundException : Java.Lang.RuntimeException
    {
        public ActivityNotFoundException() { }
        public ActivityNotFoundException(string message) : base(message) { }
    }

    public class ContentValues : Java.Lang.Object
    {
        readonly Dictionary<string, object> values = new Dictionary<string, object>();
        public void Put(string key, string value) => values[key] = value;
        public void Put(string key, int value) => values[key] = value;
        public void Put(string key, long value) => values[key] = value;
        public void Put(string key, bool value) => values[key] = value;
        public void Put(string key, double value) => values[key] = value;
        public void Put(string key, byte[] value) => values[key] = value;
        public void PutNull(string key) => values[key] = null;
        public void PutAll(ContentValues other) { foreach (var pair in other.values) values[pair.Key] = pair.Value; }
        public object Get(string key) => values.TryGetValue(key, out object v) ? v : null;
        public string GetAsString(string key) => Get(key)?.ToString();
        public ICollection<string> KeySet() => values.Keys;
        public int Size() => values.Count;
    }

    public static class ContentUris
    {
        public static Android.Net.Uri WithAppendedId(Android.Net.Uri contentUri, long id) => Android.Net.Uri.WithAppendedPath(contentUri, id.ToString());
        /// <summary>
        /// A Uri with no last segment throws here, where Android returns -1.
        /// </summary>
        public static long ParseId(Android.Net.Uri contentUri) => long.Parse(contentUri.LastPathSegment);
    }

    /// <summary>The host's content providers: each authority is a table of rows (ContentValues) in memory; a
    /// file Uri reads and writes the file.</summary>
    public class ContentResolver : Java.Lang.Object
    {
        static readonly Dictionary<string, List<ContentValues>> tables = new Dictionary<string, List<ContentValues>>();

        static List<ContentValues> Table(Android.Net.Uri uri)
        {
            lock (tables)
            {
                string key = uri.Scheme + "://" + uri.Authority + "/" + string.Join("/", uri.PathSegments.TakeWhile(s => !long.TryParse(s, out _)));
                if (!tables.TryGetValue(key, out var t))
                    tables[key] = t = new List<ContentValues>();
                return t;
            }
        }

        public Android.Net.Uri Insert(Android.Net.Uri url, ContentValues values)
        {
            var t = Table(url);
            lock (t)
            {
                t.Add(values);
                // the row's id is its column _id too, as a provider's is
                values.Put("_id", (long)t.Count);
                return ContentUris.WithAppendedId(url, t.Count);
            }
        }

        /// <summary>The row the Uri's id names takes the values given.</summary>
        public int Update(Android.Net.Uri uri, ContentValues values, string where, string[] selectionArgs)
        {
            var t = Table(uri);
            lock (t)
            {
                // The where clause and selection arguments are ignored, so only a Uri ending in a
                // row id changes anything, while Android hands them to the provider.
                if (!long.TryParse(uri.LastPathSegment, out long id) || id <= 0 || id > t.Count || t[(int)id - 1] == null)
                    return 0;
                t[(int)id - 1].PutAll(values);
                return 1;
            }
        }

        public int Delete(Android.Net.Uri url, string where, string[] selectionArgs)
        {
            var t = Table(url);
            lock (t)
            {
                // As in Update, the where clause is ignored, so a Uri without a row id deletes
                // nothing and returns 0.
                if (long.TryParse(url.LastPathSegment, out long id) && id > 0 && id <= t.Count && t[(int)id - 1] != null)
                {
                    t[(int)id - 1] = null;
                    return 1;
                }
                return 0;
            }
        }

        public Android.Database.ICursor Query(Android.Net.Uri uri, string[] projection, string selection, string[] selectionArgs, string sortOrder)
        {
            var t = Table(uri);
            List<ContentValues> rows;
            lock (t)
                rows = t.Where(v => v != null).ToList();
            long.TryParse(uri.LastPathSegment, out long id);
            if (id > 0)
                rows = id <= t.Count && t[(int)id - 1] != null ? new List<ContentValues> { t[(int)id - 1] } : new List<ContentValues>();
            if (!string.IsNullOrEmpty(selection))
            {
                // "column = ?" conditions joined by AND, each taking the next selection argument
                var conditions = selection.Split(new[] { " AND " }, StringSplitOptions.RemoveEmptyEntries).Select(c => c.Split('=')[0].Trim()).ToArray();
                rows = rows.Where(r => conditions.Select((c, i) => r.GetAsString(c) == selectionArgs[i]).All(m => m)).ToList();
            }
            // sortOrder is ignored and rows come back in insertion order, while Android passes the
            // sort order to the provider.
            return new Android.Database.ListCursor(projection, rows);
        }

        /// <summary>
        /// The Uri's path is opened as a local file for every scheme, so a content Uri never
        /// reaches the in-memory tables above, unlike Android, which asks the content provider.
        /// </summary>
        public System.IO.Stream OpenInputStream(Android.Net.Uri uri) => System.IO.File.OpenRead(uri.Path);

        public System.IO.Stream OpenOutputStream(Android.Net.Uri uri) => System.IO.File.Create(uri.Path);

        /// <summary>
        /// The type is guessed from the Uri's extension, while Android asks the provider that owns
        /// a content Uri.
        /// </summary>
        public string GetType(Android.Net.Uri uri)
        {
            return Android.Webkit.MimeTypeMap.Singleton.GetMimeTypeFromExtension(Android.Webkit.MimeTypeMap.GetFileExtensionFromUrl(uri.ToString()));
        }

        /// <summary>
        /// Does nothing, whereas Android throws a SecurityException when no persistable grant
        /// exists for the Uri.
        /// </summary>
        public void TakePersistableUriPermission(Android.Net.Uri uri, ActivityFlags modeFlags)
        {
        }
    }
}

// Stand-in for Android.App (part of Mono.Android): the application object, activities and their lifecycle, services,
// dialogs and notifications. There is no Android system here: ActivityHost is the small runner that creates an
// activity and drives its lifecycle (OnCreate, OnStart, OnResume ... OnDestroy), answers permission requests and
// starts activities that an intent names.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Views;

namespace Android.App
{
    [Register("android/app/Application", DoNotGenerateAcw = true)]
    public class Application : Context
    {
        static Context context;

        /// <summary>The application's context (one per process).</summary>
        public static Context Context => context ?? (context = new Application());

        public virtual void OnCreate()
        {
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public string Icon { get; set; }
        public string Theme { get; set; }
        public bool MainLauncher { get; set; }
        public bool Exported { get; set; }
        public ScreenOrientation ScreenOrientation { get; set; }
        public ConfigChanges ConfigurationChanges { get; set; }
        public LaunchMode LaunchMode { get; set; }
        public SoftInput WindowSoftInputMode { get; set; }
        public string Name { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ServiceAttribute : Attribute
    {
        public bool Exported { get; set; }
        public bool Enabled { get; set; }
        public string Name { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class IntentFilterAttribute : Attribute
    {
        public IntentFilterAttribute(string[] actions) { Actions = actions; }
        public string[] Actions { get; }
        public string[] Categories { get; set; }
        public string DataScheme { get; set; }
        public string DataMimeType { get; set; }
        public int Priority { get; set; }
    }

    [Register("android/app/Activity", DoNotGenerateAcw = true)]
    public class Activity : ContextWrapper
    {
        readonly Window window;
        readonly WindowManager windowManager = new WindowManager();
        LayoutInflater inflater;

        public Activity()
        {
            window = new Window(this);
        }

        public Intent Intent { get; set; }
        public Window Window => window;
        public IWindowManager WindowManager => windowManager;
        public LayoutInflater LayoutInflater => inflater ?? (inflater = new LayoutInflater(this));
        public ScreenOrientation RequestedOrientation { get; set; } = ScreenOrientation.Unspecified;
        public bool IsInMultiWindowMode { get; set; }
        public bool IsFinishing { get; private set; }
        public bool IsDestroyed { get; internal set; }
        public View CurrentFocus => window.DecorView.FindFocus();
        public virtual View ContentView => window.ContentView;
        internal Result PendingResult;

        protected virtual void OnCreate(Bundle savedInstanceState) { }
        protected virtual void OnStart() { }
        protected virtual void OnRestart() { }
        protected virtual void OnResume() { }
        protected virtual void OnPostResume() { }
        protected virtual void OnPause() { }
        protected virtual void OnStop() { }
        protected virtual void OnDestroy() { }
        protected virtual void OnNewIntent(Intent intent) { }
        protected virtual void OnSaveInstanceState(Bundle outState) { }
        protected virtual void OnActivityResult(int requestCode, Result resultCode, Intent data) { }
        public virtual void OnBackPressed() { Finish(); }
        public virtual void OnConfigurationChanged(Android.Content.Res.Configuration newConfig) { }
        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults) { }
        public virtual bool OnKeyDown(Keycode keyCode, KeyEvent e) => false;
        public virtual bool OnKeyUp(Keycode keyCode, KeyEvent e) => false;
        public virtual bool DispatchKeyEvent(KeyEvent e) => e.Action == KeyEventActions.Down ? OnKeyDown(e.KeyCode, e) : OnKeyUp(e.KeyCode, e);
        public virtual bool OnCreateOptionsMenu(IMenu menu) => false;
        public virtual bool OnOptionsItemSelected(IMenuItem item) => false;

        public virtual void SetContentView(int layoutResID) => window.SetContentView(LayoutInflater.Inflate(layoutResID, null));
        public virtual void SetContentView(View view) => window.SetContentView(view);
        public View FindViewById(int id) => window.DecorView.FindViewById(id);
        public T FindViewById<T>(int id) where T : View => window.DecorView.FindViewById<T>(id);

        public void RunOnUiThread(Action action) => ActivityHost.Post(action);

        public virtual void StartActivityForResult(Intent intent, int requestCode) => ActivityHost.Start(this, intent, requestCode);

        public void SetResult(Result resultCode) => PendingResult = resultCode;
        public void SetResult(Result resultCode, Intent data) { PendingResult = resultCode; ResultData = data; }
        internal Intent ResultData;

        public virtual void Finish()
        {
            IsFinishing = true;
            ActivityHost.Finish(this);
        }

        public void RequestPermissions(string[] permissions, int requestCode) => ActivityHost.RequestPermissions(this, permissions, requestCode);
        public bool ShouldShowRequestPermissionRationale(string permission) => false;
        public void Recreate() { }

        internal void Create(Bundle state) => OnCreate(state);
        internal void Start() => OnStart();
        internal void Restart() => OnRestart();
        internal void Resume() { OnResume(); OnPostResume(); }
        internal void Pause() => OnPause();
        internal void Stop() => OnStop();
        internal void Destroy() { OnDestroy(); IsDestroyed = true; }
        internal void NewIntent(Intent intent) => OnNewIntent(intent);
        internal void ActivityResult(int requestCode, Result resultCode, Intent data) => OnActivityResult(requestCode, resultCode, data);
    }

    /// <summary>
    /// The host runner (stand-in for the Android system's activity manager): creates activities, drives their lifecycle,
    /// runs posted work on its UI thread (the thread that calls RunLoop or Launch), grants or denies permissions as the
    /// setting ALDELIN_DENIED_PERMISSIONS (comma-separated names) says, and answers an intent for another application's
    /// activity with ActivityNotFoundException, as a device without that application does (a file to view goes to the
    /// device's viewer, which records it in Viewed).
    /// </summary>
    public static class ActivityHost
    {
        static readonly List<Activity> stack = new List<Activity>();
        static readonly Queue<Action> posted = new Queue<Action>();
        static int uiThreadId = -1;

        public static event Action<Activity> ActivityStarted;
        /// <summary>Raised when an activity asks for an intent that no activity here serves (camera, picker, dialer ...): the
        /// handler may answer with a result by calling DeliverResult; if there is no handler, ActivityNotFoundException.</summary>
        public static Func<Activity, Intent, int, bool> ExternalIntent;
        /// <summary>The files the device's viewer opened (ACTION_VIEW intents for file:// data), in turn.</summary>
        public static readonly List<Intent> Viewed = new List<Intent>();
        /// <summary>The intents the device's share sheet was handed (ACTION_SEND in a chooser), in turn.</summary>
        public static readonly List<Intent> Shared = new List<Intent>();

        public static Activity Current { get { lock (stack) return stack.LastOrDefault(); } }
        public static bool IsUiThread => uiThreadId == -1 || Thread.CurrentThread.ManagedThreadId == uiThreadId;

        /// <summary>Creates the activity and runs OnCreate, OnStart and OnResume on the calling (UI) thread.</summary>
        public static T Launch<T>(Intent intent = null) where T : Activity, new()
        {
            uiThreadId = Thread.CurrentThread.ManagedThreadId;
            // the app's process has its files folder as its documents folder (where its trace log goes), as on a device
            System.Environment.SetEnvironmentVariable("XDG_DOCUMENTS_DIR", Application.Context.FilesDir.AbsolutePath);
            var activity = new T { Intent = intent ?? new Intent(Application.Context, typeof(T)) };
            Show(activity);
            RunPending();
            return activity;
        }

        static void Show(Activity activity)
        {
            Activity previous;
            lock (stack)
            {
                previous = stack.LastOrDefault();
                stack.Add(activity);
            }
            previous?.Pause();
            Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity = activity;
            activity.Create(null);
            // an activity that finished in OnCreate goes no further
            lock (stack)
                if (!stack.Contains(activity))
                    return;
            activity.Start();
            activity.Resume();
            previous?.Stop();
            ActivityStarted?.Invoke(activity);
        }

        /// <summary>The user leaves the app (the home key) and comes back after the given time: the activity in front is
        /// paused and stopped, then restarted, started and resumed, as Android does.</summary>
        public static void Background(TimeSpan away)
        {
            var top = Current;
            top.Pause();
            top.Stop();
            Thread.Sleep(away);
            top.Restart();
            top.Start();
            top.Resume();
        }

        /// <summary>Pauses, stops and destroys every activity, topmost first.</summary>
        public static void Shutdown()
        {
            Activity top;
            while ((top = Current) != null)
                Finish(top);
        }

        internal static void Start(Context context, Intent intent, int requestCode)
        {
            // An intent for the app's package that names no class goes to the app's activity (a class of the launched
            // activity's assembly) whose IntentFilter takes its action, as its manifest would declare it
            Type filtered;
            lock (stack)
                filtered = intent.ComponentType == null && intent.Package == context.PackageName && stack.Count > 0 ? stack[0].GetType().Assembly.GetTypes()
                    .FirstOrDefault(t => typeof(Activity).IsAssignableFrom(t) && t.GetCustomAttributes(typeof(IntentFilterAttribute), false)
                        .Cast<IntentFilterAttribute>().Any(f => f.Actions.Contains(intent.Action))) : null;
            if (filtered != null)
            {
                var explicitIntent = new Intent(context, filtered) { Action = intent.Action, Data = intent.Data, Flags = intent.Flags };
                if (intent.Extras != null)
                    explicitIntent.PutExtras(intent.Extras);
                intent = explicitIntent;
            }
            if (intent.ComponentType != null && typeof(Activity).IsAssignableFrom(intent.ComponentType))
            {
                // ClearTop with the activity on the stack: those above it finish; a single-top one gets the intent
                Activity existing;
                lock (stack)
                    existing = (intent.Flags & ActivityFlags.ClearTop) != 0 ? stack.LastOrDefault(a => a.GetType() == intent.ComponentType) : null;
                if (existing != null)
                {
                    bool singleTop = (intent.Flags & ActivityFlags.SingleTop) != 0 || intent.ComponentType.GetCustomAttributes(typeof(ActivityAttribute), false)
                        .Cast<ActivityAttribute>().Any(a => a.LaunchMode == LaunchMode.SingleTop);
                    Post(() =>
                    {
                        while (Current != existing && Current != null)
                            Finish(Current);
                        if (singleTop)
                            existing.NewIntent(intent);
                        else
                        {
                            Finish(existing);
                            var recreated = (Activity)Activator.CreateInstance(intent.ComponentType);
                            recreated.Intent = intent;
                            Show(recreated);
                        }
                    });
                    return;
                }
                var activity = (Activity)Activator.CreateInstance(intent.ComponentType);
                activity.Intent = intent;
                Post(() => Show(activity));
                return;
            }
            // The device's viewer opens a file handed to it (a PDF, a page, a picture): Viewed records it.
            if (intent.Action == Intent.ActionView && intent.Data != null && intent.Data.ToString().StartsWith("file://"))
            {
                lock (Viewed)
                    Viewed.Add(intent);
                Console.WriteLine("viewer opened: " + intent.Data + " (" + intent.Type + ")");
                return;
            }
            // The device's share sheet (Save, Send) takes the file the chooser's intent carries: Shared records it.
            if (intent.Action == "android.intent.action.CHOOSER")
            {
                var sent = (Intent)intent.Extras.Get(Intent.ExtraIntent);
                lock (Shared)
                    Shared.Add(sent);
                Console.WriteLine("share sheet opened: " + sent.Extras.Get(Intent.ExtraStream) + " (" + sent.Type + ")");
                return;
            }
            // The device's contacts app saves the contact an insert intent hands it: AddContact.
            if (intent.Action == Intent.ActionInsert && intent.Type == "vnd.android.cursor.dir/contact")
            {
                AddContact(intent.GetStringExtra("name"), intent.GetStringExtra("phone"), intent.GetIntExtra("phone_type", 3), intent.GetStringExtra("email"));
                return;
            }
            // The device's contact picker waits for the user: PickContact answers it.
            if (ExternalIntent == null && intent.Action == Intent.ActionPick && intent.Data?.ToString() == Android.Provider.ContactsContract.Contacts.ContentUri.ToString())
            {
                Console.WriteLine("contact picker opened");
                PendingPick = Tuple.Create(context as Activity, intent, requestCode);
                return;
            }
            // The device's e-mail app takes a message with its attachment (Send): Shared records it too.
            if (intent.Action == Intent.ActionSend)
            {
                lock (Shared)
                    Shared.Add(intent);
                Console.WriteLine("e-mail app opened: " + intent.Extras.Get(Intent.ExtraStream) + " (" + intent.Type + ")");
                return;
            }
            // The device's camera and file picker wait for the user: TakePicture or PickFile answers them.
            if (ExternalIntent == null && (intent.Action == Android.Provider.MediaStore.ActionImageCapture || intent.Action == Intent.ActionGetContent))
            {
                Console.WriteLine((intent.Action == Intent.ActionGetContent ? "file picker" : "camera") + " opened");
                PendingPick = Tuple.Create(context as Activity, intent, requestCode);
                return;
            }
            if (ExternalIntent == null || !ExternalIntent(context as Activity, intent, requestCode))
                throw new ActivityNotFoundException("No Activity found to handle " + intent);
        }

        static Tuple<Activity, Intent, int> PendingPick;

        /// <summary>The open camera takes a picture: the image file given (a file on this machine) is written to the
        /// output the capture intent names, and the activity gets its result.</summary>
        public static void TakePicture(string file)
        {
            var pick = TakePending(Android.Provider.MediaStore.ActionImageCapture);
            var output = ((Android.Net.Uri)pick.Item2.Extras.Get(Android.Provider.MediaStore.ExtraOutput)).Path;
            System.IO.File.Copy(file, output.StartsWith("/files/") ? output.Substring("/files".Length) : output, true);
            DeliverResult(pick.Item1, pick.Item3, Result.Ok, new Intent());
        }

        /// <summary>The open file picker picks the file given (a file on this machine): the activity gets its file:// uri.</summary>
        public static void PickFile(string file)
        {
            var pick = TakePending(Intent.ActionGetContent);
            DeliverResult(pick.Item1, pick.Item3, Result.Ok, new Intent(Intent.ActionView, Android.Net.Uri.FromFile(new Java.IO.File(System.IO.Path.GetFullPath(file)))));
        }

        /// <summary>The device's contacts get a contact (as its contacts app saves one): its name, a phone of the type given
        /// (Android's Phone.TYPE_*) and an email, in the contacts provider's tables.</summary>
        public static void AddContact(string name, string phone, int phoneType, string email)
        {
            var resolver = new ContentResolver();
            var contact = new ContentValues();
            contact.Put(Android.Provider.ContactsContract.ContactsColumns.DisplayName, name);
            var uri = resolver.Insert(Android.Provider.ContactsContract.Contacts.ContentUri, contact);
            contact.Put(Android.Provider.ContactsContract.Contacts.InterfaceConsts.Id, uri.LastPathSegment);
            var phoneRow = new ContentValues();
            phoneRow.Put(Android.Provider.ContactsContract.Data.InterfaceConsts.ContactId, uri.LastPathSegment);
            phoneRow.Put(Android.Provider.ContactsContract.CommonDataKinds.Phone.Number, phone);
            phoneRow.Put(Android.Provider.ContactsContract.CommonDataKinds.Phone.InterfaceConsts.Type, phoneType);
            resolver.Insert(Android.Provider.ContactsContract.CommonDataKinds.Phone.ContentUri, phoneRow);
            var emailRow = new ContentValues();
            emailRow.Put(Android.Provider.ContactsContract.Data.InterfaceConsts.ContactId, uri.LastPathSegment);
            emailRow.Put(Android.Provider.ContactsContract.CommonDataKinds.Email.Address, email);
            resolver.Insert(Android.Provider.ContactsContract.CommonDataKinds.Email.ContentUri, emailRow);
            Console.WriteLine("contact saved: " + name + " " + phone + " " + email);
        }

        /// <summary>The device's contacts: name, phone and email of each, in the order they were saved.</summary>
        public static List<string> Contacts()
        {
            var resolver = new ContentResolver();
            var contacts = resolver.Query(Android.Provider.ContactsContract.Contacts.ContentUri, null, null, null, null);
            var result = new List<string>();
            while (contacts.MoveToNext())
            {
                string id = contacts.GetString(contacts.GetColumnIndex(Android.Provider.ContactsContract.Contacts.InterfaceConsts.Id));
                var phone = resolver.Query(Android.Provider.ContactsContract.CommonDataKinds.Phone.ContentUri, null, "contact_id = ?", new[] { id }, null);
                var email = resolver.Query(Android.Provider.ContactsContract.CommonDataKinds.Email.ContentUri, null, "contact_id = ?", new[] { id }, null);
                result.Add(string.Join(" | ", contacts.GetString(contacts.GetColumnIndex(Android.Provider.ContactsContract.ContactsColumns.DisplayName)),
                    phone.MoveToFirst() ? phone.GetString(phone.GetColumnIndex(Android.Provider.ContactsContract.CommonDataKinds.Phone.Number)) : "",
                    email.MoveToFirst() ? email.GetString(email.GetColumnIndex(Android.Provider.ContactsContract.CommonDataKinds.Email.Address)) : ""));
            }
            return result;
        }

        /// <summary>The device calendar's entries (the calendar provider's events): title, start and end (UTC), location and
        /// the link to the app that made it, in the order they were made.</summary>
        public static List<string> CalendarEvents()
        {
            var events = new ContentResolver().Query(Android.Provider.CalendarContract.Events.ContentUri, null, null, null, null);
            var result = new List<string>();
            while (events.MoveToNext())
                result.Add(string.Join(" | ", events.GetString(events.GetColumnIndex(Android.Provider.CalendarContract.Events.InterfaceConsts.Title)),
                    CalendarTime(events, Android.Provider.CalendarContract.Events.InterfaceConsts.Dtstart) + " - " + CalendarTime(events, Android.Provider.CalendarContract.Events.InterfaceConsts.Dtend),
                    events.GetString(events.GetColumnIndex(Android.Provider.CalendarContract.Events.InterfaceConsts.EventLocation)),
                    events.GetString(events.GetColumnIndex(Android.Provider.CalendarContract.Events.InterfaceConsts.CustomAppUri))));
            return result;
        }

        static string CalendarTime(Android.Database.ICursor events, string column) =>
            DateTimeOffset.FromUnixTimeMilliseconds(events.GetLong(events.GetColumnIndex(column))).UtcDateTime.ToString("yyyy-MM-dd HH:mm", System.Globalization.CultureInfo.InvariantCulture);

        /// <summary>The user taps the device calendar's entry of that title and its app link: the calendar app hands the
        /// entry's customAppUri to the app of its customAppPackage (ACTION_HANDLE_CUSTOM_EVENT, in the app's task).</summary>
        public static void OpenCalendarEvent(string title)
        {
            var events = new ContentResolver().Query(Android.Provider.CalendarContract.Events.ContentUri, null, "title = ?", new[] { title }, null);
            if (!events.MoveToFirst())
                throw new InvalidOperationException("no calendar entry " + title);
            var intent = new Intent(Android.Provider.CalendarContract.ActionHandleCustomEvent,
                Android.Net.Uri.Parse(events.GetString(events.GetColumnIndex(Android.Provider.CalendarContract.Events.InterfaceConsts.CustomAppUri))))
                .SetPackage(events.GetString(events.GetColumnIndex(Android.Provider.CalendarContract.Events.InterfaceConsts.CustomAppPackage)))
                .AddFlags(ActivityFlags.NewTask | ActivityFlags.ClearTop);
            Application.Context.StartActivity(intent);
        }

        /// <summary>The open contact picker picks the device's contact of that name: the activity gets its contact uri.</summary>
        public static void PickContact(string name)
        {
            var pick = TakePending(Intent.ActionPick);
            var contacts = new ContentResolver().Query(Android.Provider.ContactsContract.Contacts.ContentUri, null, "display_name = ?", new[] { name }, null);
            if (!contacts.MoveToFirst())
                throw new InvalidOperationException("no contact " + name);
            string id = contacts.GetString(contacts.GetColumnIndex(Android.Provider.ContactsContract.Contacts.InterfaceConsts.Id));
            DeliverResult(pick.Item1, pick.Item3, Result.Ok, new Intent(Intent.ActionView,
                ContentUris.WithAppendedId(Android.Provider.ContactsContract.Contacts.ContentUri, long.Parse(id))));
        }

        static Tuple<Activity, Intent, int> TakePending(string action)
        {
            // the user acts on the camera or picker once it shows: the tap that opens it may still be at work
            Screen.WaitFor(() => PendingPick != null && PendingPick.Item2.Action == action, 10000);
            var pick = PendingPick;
            if (pick == null || pick.Item2.Action != action)
                throw new InvalidOperationException("no " + (action == Intent.ActionGetContent ? "file picker" : action == Intent.ActionPick ? "contact picker" : "camera") + " is open\n" + Screen.Dump());
            PendingPick = null;
            return pick;
        }

        /// <summary>An NFC tag comes into the field: the activity that asked for NFC's foreground dispatch gets its intent.</summary>
        public static void NfcTagInField()
        {
            var activity = Android.Nfc.NfcAdapter.Instance.DispatchActivity;
            if (activity != null)
                Post(() => activity.NewIntent(new Intent(Android.Nfc.NfcAdapter.ActionTechDiscovered)));
        }

        /// <summary>Hands an activity the result of the activity it started for a result.</summary>
        public static void DeliverResult(Activity activity, int requestCode, Result resultCode, Intent data) =>
            Post(() => activity.ActivityResult(requestCode, resultCode, data));

        internal static void Finish(Activity activity)
        {
            Activity below;
            lock (stack)
            {
                if (!stack.Remove(activity))
                    return;
                below = stack.LastOrDefault();
            }
            activity.Pause();
            below?.Start();
            below?.Resume();
            activity.Stop();
            activity.Destroy();
            Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity = below;
        }

        internal static Permission CheckPermission(string permission)
        {
            string denied = System.Environment.GetEnvironmentVariable("ALDELIN_DENIED_PERMISSIONS") ?? "";
            return denied.Split(',').Select(p => p.Trim()).Contains(permission) ? Permission.Denied : Permission.Granted;
        }

        internal static void RequestPermissions(Activity activity, string[] permissions, int requestCode)
        {
            Permission[] results = permissions.Select(CheckPermission).ToArray();
            Post(() => activity.OnRequestPermissionsResult(requestCode, permissions, results));
        }

        /// <summary>Queues work for the UI thread; on the UI thread itself with nothing running, it runs at once.</summary>
        public static void Post(Action action)
        {
            lock (posted)
                posted.Enqueue(action);
            if (IsUiThread)
                RunPending();
        }

        static bool running;

        /// <summary>Runs the work posted to the UI thread so far.</summary>
        public static void RunPending()
        {
            if (running)
                return;
            running = true;
            try
            {
                while (true)
                {
                    Action next;
                    lock (posted)
                    {
                        if (posted.Count == 0)
                            return;
                        next = posted.Dequeue();
                    }
                    next();
                }
            }
            finally
            {
                running = false;
            }
        }
    }

    [Register("android/app/Service", DoNotGenerateAcw = true)]
    public abstract class Service : ContextWrapper
    {
        static readonly Dictionary<Type, Service> running = new Dictionary<Type, Service>();
        static readonly Dictionary<IServiceConnection, Tuple<Service, ComponentName>> bound = new Dictionary<IServiceConnection, Tuple<Service, ComponentName>>();

        public virtual void OnCreate() { }
        public virtual StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId) => StartCommandResult.Sticky;
        public virtual IBinder OnBind(Intent intent) => null;
        public virtual bool OnUnbind(Intent intent) => false;
        public virtual void OnDestroy() { }

        public void StartForeground(int id, Notification notification) { }
        public void StopForeground(bool removeNotification) { }
        public void StopSelf() => Stop(GetType());

        static Service Running(Intent intent, out bool created)
        {
            created = false;
            Type type = intent.ComponentType ?? throw new ArgumentException("Not an explicit service intent: " + intent);
            lock (running)
            {
                if (!running.TryGetValue(type, out Service s))
                {
                    running[type] = s = (Service)Activator.CreateInstance(type);
                    created = true;
                }
                return s;
            }
        }

        internal static ComponentName Start(Context context, Intent intent)
        {
            Service s = Running(intent, out bool created);
            if (created)
                s.OnCreate();
            s.OnStartCommand(intent, 0, 1);
            return intent.Component;
        }

        internal static bool Stop(Intent intent) => intent.ComponentType != null && Stop(intent.ComponentType);

        static bool Stop(Type type)
        {
            Service s;
            lock (running)
            {
                if (!running.TryGetValue(type, out s))
                    return false;
                running.Remove(type);
            }
            s.OnDestroy();
            return true;
        }

        internal static bool BindTo(Context context, Intent intent, IServiceConnection conn, Bind flags)
        {
            if (intent.ComponentType == null)
                return false;
            Service s = Running(intent, out bool created);
            if (created)
                s.OnCreate();
            IBinder binder = s.OnBind(intent);
            lock (bound)
                bound[conn] = Tuple.Create(s, intent.Component);
            ActivityHost.Post(() => conn.OnServiceConnected(intent.Component, binder));
            return true;
        }

        internal static void Unbind(IServiceConnection conn)
        {
            Tuple<Service, ComponentName> b;
            lock (bound)
            {
                if (!bound.TryGetValue(conn, out b))
                    throw new Java.Lang.IllegalArgumentException("Service not registered: " + conn);
                bound.Remove(conn);
            }
            b.Item1.OnUnbind(null);
        }
    }

    public enum StartCommandResult { NotSticky = 2, Sticky = 1, RedeliverIntent = 3 }

    [Flags]
    public enum StartCommandFlags { Redelivery = 1, Retry = 2 }

    public enum Result { Canceled = 0, Ok = -1, FirstUser = 1 }

    public class Dialog : Java.Lang.Object, IDialogInterface
    {
        public Dialog(Context context) { Context = context; }
        public Context Context { get; }
        public bool IsShowing { get; private set; }
        public Window Window { get; private set; }
        public virtual void Show() => IsShowing = true;
        public virtual void Dismiss() { IsShowing = false; DismissEvent?.Invoke(this, EventArgs.Empty); }
        public virtual void Cancel() => Dismiss();
        public void SetCancelable(bool flag) => Cancelable = flag;
        public bool Cancelable { get; private set; } = true;
        public event EventHandler DismissEvent;
    }

    public class AlertDialog : Dialog
    {
        internal AlertDialog(Context context) : base(context) { }

        public string Title { get; internal set; }
        public string Message { get; internal set; }
        public View View { get; internal set; }
        internal readonly Dictionary<DialogButtonType, Tuple<string, EventHandler<DialogClickEventArgs>>> Buttons = new Dictionary<DialogButtonType, Tuple<string, EventHandler<DialogClickEventArgs>>>();

        /// <summary>Presses one of the dialog's buttons (as the user would): its handler runs, then the dialog closes.</summary>
        public void Click(DialogButtonType which)
        {
            if (Buttons.TryGetValue(which, out var b))
                b.Item2?.Invoke(this, new DialogClickEventArgs((int)which));
            Dismiss();
        }

        readonly Dictionary<DialogButtonType, Android.Widget.Button> buttonViews = new Dictionary<DialogButtonType, Android.Widget.Button>();

        /// <summary>The view of one of the dialog's buttons (null if it has none); tapping it presses the button.</summary>
        public Android.Widget.Button GetButton(int whichButton)
        {
            var which = (DialogButtonType)whichButton;
            if (!Buttons.TryGetValue(which, out var b))
                return null;
            if (!buttonViews.TryGetValue(which, out var view))
            {
                view = new Android.Widget.Button(Context) { Text = b.Item1 };
                view.Click += (s, e) => Click(which);
                buttonViews[which] = view;
            }
            return view;
        }

        public class Builder : Java.Lang.Object
        {
            readonly AlertDialog dialog;

            public Builder(Context context) { dialog = new AlertDialog(context); }

            public Builder SetTitle(string title) { dialog.Title = title; return this; }
            public Builder SetMessage(string message) { dialog.Message = message; return this; }
            public Builder SetView(View view) { dialog.View = view; return this; }
            public Builder SetCancelable(bool cancelable) { dialog.SetCancelable(cancelable); return this; }
            public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler) { dialog.Buttons[DialogButtonType.Positive] = Tuple.Create(text, handler); return this; }
            public Builder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> handler) { dialog.Buttons[DialogButtonType.Negative] = Tuple.Create(text, handler); return this; }
            public Builder SetNeutralButton(string text, EventHandler<DialogClickEventArgs> handler) { dialog.Buttons[DialogButtonType.Neutral] = Tuple.Create(text, handler); return this; }
            public AlertDialog Create() => dialog;
            public AlertDialog Show() { dialog.Show(); return dialog; }
        }
    }

    public enum DialogButtonType { Positive = -1, Negative = -2, Neutral = -3 }

    public class TimePickerDialog : AlertDialog
    {
        readonly IOnTimeSetListener listener;

        public TimePickerDialog(Context context, IOnTimeSetListener listener, int hourOfDay, int minute, bool is24HourView)
            : this(context, 0, listener, hourOfDay, minute, is24HourView) { }

        public TimePickerDialog(Context context, int themeResId, IOnTimeSetListener listener, int hourOfDay, int minute, bool is24HourView)
            : base(context)
        {
            this.listener = listener;
            Hour = hourOfDay;
            Minute = minute;
            Is24HourView = is24HourView;
        }

        public int Hour { get; private set; }
        public int Minute { get; private set; }
        public bool Is24HourView { get; }

        public void UpdateTime(int hourOfDay, int minuteOfHour) { Hour = hourOfDay; Minute = minuteOfHour; }

        /// <summary>The user sets the time and presses OK.</summary>
        public void SetTime(int hourOfDay, int minute)
        {
            UpdateTime(hourOfDay, minute);
            listener?.OnTimeSet(new Android.Widget.TimePicker(Context) { Hour = hourOfDay, Minute = minute }, hourOfDay, minute);
            Dismiss();
        }

        public interface IOnTimeSetListener : IJavaObject
        {
            void OnTimeSet(Android.Widget.TimePicker view, int hourOfDay, int minute);
        }
    }

    public class Notification : Java.Lang.Object
    {
        public string ChannelId { get; internal set; }
        public string Title { get; internal set; }
        public string Text { get; internal set; }
        public PendingIntent ContentIntent { get; internal set; }
    }

    public enum NotificationImportance { None = 0, Min = 1, Low = 2, Default = 3, High = 4, Max = 5 }

    public class NotificationChannel : Java.Lang.Object
    {
        public NotificationChannel(string id, string name, NotificationImportance importance) { Id = id; Name = name; Importance = importance; }
        public string Id { get; }
        public string Name { get; }
        public NotificationImportance Importance { get; }
        public string Description { get; set; }
    }

    /// <summary>Keeps the channels and the notifications shown, so that a run can read them.</summary>
    public class NotificationManager : Java.Lang.Object
    {
        public readonly Dictionary<string, NotificationChannel> Channels = new Dictionary<string, NotificationChannel>();
        public readonly Dictionary<int, Notification> Shown = new Dictionary<int, Notification>();

        public static NotificationManager FromContext(Context context) => (NotificationManager)context.GetSystemService(Context.NotificationService);

        public void CreateNotificationChannel(NotificationChannel channel) => Channels[channel.Id] = channel;
        public void Notify(int id, Notification notification) => Shown[id] = notification;
        public void Cancel(int id) => Shown.Remove(id);
        public void CancelAll() => Shown.Clear();
    }

    [Flags]
    public enum PendingIntentFlags { CancelCurrent = 0x10000000, NoCreate = 0x20000000, OneShot = 0x40000000, UpdateCurrent = 0x8000000, Immutable = 0x4000000, Mutable = 0x2000000 }

    public class PendingIntent : Java.Lang.Object
    {
        PendingIntent(Context context, Intent intent) { Context = context; Intent = intent; }
        public Context Context { get; }
        public Intent Intent { get; }
        public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags) => new PendingIntent(context, intent);
        public static PendingIntent GetBroadcast(Context context, int requestCode, Intent intent, PendingIntentFlags flags) => new PendingIntent(context, intent);
        public static PendingIntent GetService(Context context, int requestCode, Intent intent, PendingIntentFlags flags) => new PendingIntent(context, intent);
        public void Send() => Context.StartActivity(Intent);
    }
}

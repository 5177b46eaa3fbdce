/*
 * Holds one shared set of host-supplied services, such as factories, helpers, threading delegates
 * and UI callbacks, that shared code reaches through MNPlatform.Inst. A static constructor creates
 * the holder first; a host then calls Create, which builds a new MNPlatform from its many
 * arguments and stores it in that holder, replacing any earlier one. Until Create runs, Inst does
 * not yield a configured platform. The threading delegates travel bundled in
 * MNPlatformThreadFunctions, and MNPlatform's thread members read them from that bundle on each
 * access. MNDeviceInformation turns device details into newline-led text.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using AldeLin.Barcode;
using AldeLin.Calendar;
using AldeLin.Card;
using AldeLin.Card.Contact;
using AldeLin.Card.Signature;
using AldeLin.Common.Utils;
using AldeLin.Database;
using AldeLin.GPSTracking;
using AldeLin.List.Filter;
using AldeLin.Login;
using AldeLin.Model;
using AldeLin.Model.Configuration;
using AldeLin.Offline;
using AldeLin.PushNotification;
using AldeLin.Settings;
using AldeLin.Utils.Modal;
using AldeLin.Utils.ModalMenu;
using AldeLin.Utils.UI;
using AldeLin.ViewModelController;
using AldeLin.WebService;
using Hub = AldeLin.PushNotification.Hub;
using AldeLin.Printer;

namespace AldeLin.Utils
{
    using About = AldeLin.Common.Utils.About;

    /// <summary>
    /// Process-wide registry of platform services. Each platform host builds it once through
    /// Create, and shared code reaches it through Inst.
    /// </summary>
    public class MNPlatform
    {
        /// <summary>
        /// These five members are public fields, while most of the other members have private
        /// setters, so any code can overwrite them after Create; later readers through Inst then
        /// get the replacement.
        /// </summary>
        public TraceHandlerBase TraceHandler;
        public Func<ImageSize> GetImageSize;
        /// <summary>
        /// Factory delegates like this one are invoked on demand and nothing here caches their
        /// results, so each call goes back to the host's delegate.
        /// </summary>
        public Func<LoginConfiguration, DatabaseType, O365AuthResult, string, SessionManager> CreateSessionManager;
        public Func<ISingletonInstance<SessionManager>> CreateSessionManagerInstanceHandler;
        public Func<LoginConfiguration, LogoutHandler, ILoginSettingDatabaseManager, O365AuthResult, string, ServerCaller> CreateServerCaller;
        /// <summary>
        /// Set only by the constructor; the private setter means nothing outside this class can
        /// change the value after Create.
        /// </summary>
        public MNPlatformType PlatformType { get; private set; }
        public MNPlatformBehavior PlatformBehavior { get; private set; }
        /// <summary>
        /// Each Func member is a factory delegate that runs only when a caller invokes it; this
        /// class never calls any of them itself.
        /// </summary>
        public Func<DatabaseType, LoginConfiguration, IDatabaseManager> CreateDatabaseManager { get; private set; }
        public Func<IAppDBManager> CreateAppDBManager { get; private set; }
        public Func<LoginConfiguration, ILoginSettingDatabaseManager> CreateLoginSettingDBManager { get; private set; }
        public Func<string> GetDeviceId { get; private set; }
        public Func<LoginConfiguration, IFileHelper> CreateFileHelper { get; private set; }
        /// <summary>
        /// Service objects are kept as single references, so every caller that goes through Inst
        /// shares the same helper object.
        /// </summary>
        public ISystemFileHelper SystemFileHelper { get; private set; }
        public IMessageBoxHelper MessageBoxHelper { get; private set; }
        public IToastHelper ToastHelper { get; private set; }
        public ModalDialogHandlerBase ModalDialogHandler { get; private set; }
        public ModalMenuHandlerBase ModalMenuHandler { get; private set; }
        /// <summary>
        /// The registry only passes the four arguments and the Action through to the host delegate;
        /// it adds no checks or defaults of its own.
        /// </summary>
        public Action<object, NavigationViewType, object, Action> Navigate { get; private set; }
        public Action<object> GoBack { get; private set; }
        /// <summary>
        /// Thread helpers forward to ThreadFunctions on every read, so a null ThreadFunctions makes
        /// these getters throw rather than return null.
        /// </summary>
        public Action<Action> BeginInvoke { get { return ThreadFunctions.BeginInvoke; } }
        /// <summary>
        /// This also forwards to ThreadFunctions and reads it at each access.
        /// </summary>
        public Action<Action<object>, object> BeginInvokeWithParam { get { return ThreadFunctions.BeginInvokeWithParam; } }
        public IEncryptionHelper EncryptionHelper { get; private set; }
        public IExtraActionHelper ExtraActionHelper { get; private set; }
        /// <summary>
        /// Replaceable holder for the single instance; swapping it changes what Inst returns, for
        /// example to give each test its own instance.
        /// </summary>
        public static ISingletonInstance<MNPlatform> InstanceHandler { get; set; }
        /// <summary>
        /// Stored as given by the host; every caller through Inst shares this one helper.
        /// </summary>
        public ICompressionHelper CompressionHelper { get; private set; }
        /// <summary>
        /// Valid only after Create has run; before that it returns whatever the holder has, not a
        /// configured platform.
        /// </summary>
        public static MNPlatform Inst { get { return InstanceHandler.Instance; } }
        /// <summary>
        /// StartThread, Sleep and WaitOne forward in the same way. ThreadFunctions is set only in
        /// the constructor, so these members return the same delegates for the life of this
        /// instance.
        /// </summary>
        public Action<Action> StartThread { get { return ThreadFunctions.StartThread; } }
        public Action<int> Sleep { get { return ThreadFunctions.Sleep; } }
        public Func<ITimer> CreateTimer { get; private set; }
        /// <summary>
        /// The bool is whatever the host delegate returns for the given event and int; no
        /// interpretation is added here.
        /// </summary>
        public Func<ManualResetEvent, int, bool> WaitOne { get { return ThreadFunctions.WaitOne; } }
        public IPictureImportHandler PictureImportHandler { get; private set; }
        public Func<GPSTrackingManagerBase> CreateGPSTrackingManager { get; private set; }
        public ContactImportExportHelperBase ContactImportExportHelper { get; private set; }
        public Action<bool> SetUserIdleDetectionMode { get; private set; }
        /// <summary>
        /// The string is stored exactly as passed, and may be null or empty.
        /// </summary>
        public string Version { get; private set; }
        public IHttpCaller HttpCaller { get; private set; }
        public Func<bool> IsNetworkAvailable { get; private set; }
        public IViewFactory ViewFactory { get; private set; }
        /// <summary>
        /// The list returned is produced by the host delegate on each call, so two calls may yield
        /// different lists.
        /// </summary>
        public Func<IList<IBarcodeReaderHandler>> GetAvailableBarcodeReaders { get; private set; }
        public Func<IList<PrinterBase>> GetAvailableZplPrinters { get; private set; }
        public Action ExitApplication { get; private set; }
        public ISignatureHandler SignatureHandler { get; private set; }
        public Func<int, string> GetKeyText { get; private set; }
        public Func<Type, Type, bool> IsTypeAssignableFrom { get; private set; }
        public Action<Dictionary<NewColorArea, MNColor>> ApplyTheme { get; private set; }
        public IFileOpenSave FileOpenSaveHandler { get; private set; }
        public Action<SoundType> PlaySound { get; private set; }
        public Func<IJSEngine> CreateJSEngine { get; private set; }
        /// <summary>
        /// This property's type comes from the alias declared at the top of the namespace,
        /// AldeLin.Common.Utils.About.
        /// </summary>
        public About About { get; private set; }
        public Func<DateTime, string, DateTime> ConvertDateTime { get; private set; }
        /// <summary>
        /// Shared code that reads the current time through this delegate gets whatever clock the
        /// host supplies.
        /// </summary>
        public Func<DateTime> GetNow { get; private set; }
        public Func<LoginConfiguration, IADAuthenticator> CreateADAuthenticatorFunc { get; private set; }
        /// <summary>
        /// Backing bundle for the forwarding members above. Its GetThreadId has no forwarding
        /// member here, so callers reach it through ThreadFunctions.
        /// </summary>
        public MNPlatformThreadFunctions ThreadFunctions { get; private set; }
        public Func<bool, GPSTrackingPosition> GetCurrentGPSPosition { get; private set; }
        public Func<string, MNPosition> GeocodeAddress { get; private set; }
        /// <summary>
        /// Hub here is the alias for AldeLin.PushNotification.Hub declared in the using list.
        /// </summary>
        public Action<string, List<Hub>> RegisterForPushNotifications { get; private set; }
        public Action<string, bool> GenerateThumbnail { get; private set; }
        public CalendarManagerBase CalendarManager { get; private set; }
        public ISvgConverter SvgConverter { get; private set; }
        public Func<bool, IconSizeParams> GetIconSizes { get; private set; }
        /// <summary>
        /// This is the only property with a public setter, so any code can swap the icon factory
        /// after Create, and every later reader through Inst gets the new one.
        /// </summary>
        public Func<IIconFactory> CreateIconFactory { get; set; }

        /// <summary>
        /// Static initialisation creates the holder before any member is used, so Inst and Create
        /// never hit a null InstanceHandler.
        /// </summary>
        static MNPlatform()
        {
            // Replacing InstanceHandler later changes what Inst returns, because Inst reads the
            // current holder each time it is called.
            MNPlatform.InstanceHandler = new SimpleSingletonInstance<MNPlatform>();
        }

        /// <summary>
        /// Only stores the supplied services and checks none of them; a null argument surfaces
        /// later as a failure in the member that uses it.
        /// </summary>
        public MNPlatform(MNPlatformType platformType, MNPlatformBehavior platformBehavior, Func<DatabaseType, LoginConfiguration, IDatabaseManager> createDatabaseManagerFunc, Func<IAppDBManager> createAppDBManagerFunc, Func<LoginConfiguration, ILoginSettingDatabaseManager> createLoginSettingDBManager, Func<string> getDeviceId, Func<LoginConfiguration, IFileHelper> createFileHelper, ISystemFileHelper systemFileHelper, IMessageBoxHelper messageBoxHelper, IToastHelper toastHelper, ModalDialogHandlerBase modalDialogHandler, ModalMenuHandlerBase modalMenuHandler, Action<object, NavigationViewType, object, Action> navigate, Action<object> goBack, MNPlatformThreadFunctions threadFunctions, IEncryptionHelper encryptionHelper, IExtraActionHelper extraActionHelper, Func<ITimer> createTimer, IPictureImportHandler pictureImportHandler, Func<GPSTrackingManagerBase> createGPSTrackingManager, ContactImportExportHelperBase contactImportExportHelper, Action<bool> setUserIdleDetectionMode, string version, IHttpCaller httpCaller, IViewFactory viewFactory, Func<bool> isNetworkAvailable, Func<IList<IBarcodeReaderHandler>> getAvailableBarcodeReaders, Action exitApplication, ISignatureHandler signatureHandler, Func<int, string> getKeyText, Func<Type, Type, bool> isTypeAssignableFrom, Action<Dictionary<NewColorArea, MNColor>> applyTheme, IFileOpenSave fileOpenSaveHandler, Action<SoundType> playSound, Func<IJSEngine> createJSEngine, About about, Func<DateTime, string, DateTime> convertDateTime, TraceHandlerBase traceHandler, Func<ImageSize> getImageSize, ICompressionHelper compressionHelper, Func<DateTime> getNow, Func<IList<PrinterBase>> getAvailableZplPrinters, Func<LoginConfiguration, IADAuthenticator> createADAuthenticatorFunc, Func<LoginConfiguration, DatabaseType, O365AuthResult, string, SessionManager> createSessionManager, Func<ISingletonInstance<SessionManager>> createSessionManagerInstanceHandler, Func<LoginConfiguration, LogoutHandler, ILoginSettingDatabaseManager, O365AuthResult, string, ServerCaller> createServerCaller, Func<bool, GPSTrackingPosition> getCurrentGPSPosition, Func<string, MNPosition> geocodeAddress, Action<string, List<Hub>> registerForPushNotifications, Action<string, bool> generateThumbnail, CalendarManagerBase calendarManager, ISvgConverter svgConverter, Func<bool, IconSizeParams> getIconSizes, Func<IIconFactory> createIconFactory)
        {
            // Each assignment only stores a reference and calls nothing. Nothing runs that could
            // observe a half-filled registry, so the order of these lines carries no dependency.
            PlatformType = platformType;
            PlatformBehavior = platformBehavior;
            CreateDatabaseManager = createDatabaseManagerFunc;
            CreateAppDBManager = createAppDBManagerFunc;
            CreateLoginSettingDBManager = createLoginSettingDBManager;
            GetDeviceId = getDeviceId;
            CreateFileHelper = createFileHelper;
            SystemFileHelper = systemFileHelper;
            MessageBoxHelper = messageBoxHelper;
            ToastHelper = toastHelper;
            ModalDialogHandler = modalDialogHandler;
            ModalMenuHandler = modalMenuHandler;
            Navigate = navigate;
            GoBack = goBack;
            // Stored as a reference; the forwarding thread members read it on each access rather
            // than copying its delegates here.
            ThreadFunctions = threadFunctions;
            EncryptionHelper = encryptionHelper;
            ExtraActionHelper = extraActionHelper;
            CreateTimer = createTimer;
            PictureImportHandler = pictureImportHandler;
            CreateGPSTrackingManager = createGPSTrackingManager;
            ContactImportExportHelper = contactImportExportHelper;
            SetUserIdleDetectionMode = setUserIdleDetectionMode;
            Version = version;
            HttpCaller = httpCaller;
            ViewFactory = viewFactory;
            IsNetworkAvailable = isNetworkAvailable;
            GetAvailableBarcodeReaders = getAvailableBarcodeReaders;
            ExitApplication = exitApplication;
            SignatureHandler = signatureHandler;
            GetKeyText = getKeyText;
            IsTypeAssignableFrom = isTypeAssignableFrom;
            ApplyTheme = applyTheme;
            FileOpenSaveHandler = fileOpenSaveHandler;
            PlaySound = playSound;
            CreateJSEngine = createJSEngine;
            About = about;
            ConvertDateTime = convertDateTime;
            // The five field-backed members are assigned in the same pass as the properties, so
            // nothing distinguishes them right after construction.
            TraceHandler = traceHandler;
            GetImageSize = getImageSize;
            CompressionHelper = compressionHelper;
            GetNow = getNow;
            GetAvailableZplPrinters = getAvailableZplPrinters;
            CreateADAuthenticatorFunc = createADAuthenticatorFunc;
            CreateSessionManager = createSessionManager;
            CreateSessionManagerInstanceHandler = createSessionManagerInstanceHandler;
            CreateServerCaller = createServerCaller;
            GetCurrentGPSPosition = getCurrentGPSPosition;
            GeocodeAddress = geocodeAddress;
            RegisterForPushNotifications = registerForPushNotifications;
            GenerateThumbnail = generateThumbnail;
            CalendarManager = calendarManager;
            SvgConverter = svgConverter;
            GetIconSizes = getIconSizes;
            // The public setter on CreateIconFactory also allows a later overwrite, so this value
            // may not be the one callers eventually see.
            CreateIconFactory = createIconFactory;
        }

        /// <summary>
        /// Builds the platform and installs it as the shared instance, replacing any earlier one.
        /// Code that kept the old instance keeps using it.
        /// </summary>
        public static void Create(MNPlatformType platformType, MNPlatformBehavior platformBehavior, Func<DatabaseType, LoginConfiguration, IDatabaseManager> createDatabaseManagerFunc, Func<IAppDBManager> createAppDBManagerFunc, Func<LoginConfiguration, ILoginSettingDatabaseManager> createLoginSettingDBManager, Func<string> getDeviceId, Func<LoginConfiguration, IFileHelper> createFileHelper, ISystemFileHelper systemFileHelper, IMessageBoxHelper messageBoxHelper, IToastHelper toastHelper, ModalDialogHandlerBase modalDialogHandler, ModalMenuHandlerBase modalMenuHandler, Action<object, NavigationViewType, object, Action> navigate, Action<object> goBack, MNPlatformThreadFunctions threadFunctions, IEncryptionHelper encryptionHelper, IExtraActionHelper extraActionHelper, Func<ITimer> createTimer, IPictureImportHandler pictureImportHandler, Func<GPSTrackingManagerBase> createGPSTrackingManager, ContactImportExportHelperBase contactImportExportHelper, Action<bool> setUserIdleDetectionMode, string version, IHttpCaller httpCaller, IViewFactory viewFactory, Func<bool> isNetworkAvailable, Func<IList<IBarcodeReaderHandler>> getAvailableBarcodeReaders, Action exitApplication, ISignatureHandler signatureHandler, Func<int, string> getKeyText, Func<Type, Type, bool> isTypeAssignableFrom, Action<Dictionary<NewColorArea, MNColor>> applyTheme, IFileOpenSave fileOpenSaveHandler, Action<SoundType> playSound, Func<IJSEngine> createJSEngine, About about, Func<DateTime, string, DateTime> convertDateTime, TraceHandlerBase traceHandler, Func<ImageSize> getImageSize, ICompressionHelper compressionHelper, Func<DateTime> getNow, Func<IList<PrinterBase>> getAvailableZplPrinters, Func<LoginConfiguration, IADAuthenticator> createADAuthenticatorFunc, Func<LoginConfiguration, DatabaseType, O365AuthResult, string, SessionManager> createSessionManager, Func<ISingletonInstance<SessionManager>> createSessionManagerInstanceHandler, Func<LoginConfiguration, LogoutHandler, ILoginSettingDatabaseManager, O365AuthResult, string, ServerCaller> createServerCaller, Func<bool, GPSTrackingPosition> getCurrentGPSPosition, Func<string, MNPosition> geocodeAddress, Action<string, List<Hub>> registerForPushNotifications, Action<string, bool> generateThumbnail, CalendarManagerBase calendarManager, ISvgConverter svgConverter, Func<bool, IconSizeParams> getIconSizes, Func<IIconFactory> createIconFactory)
        {
            // The constructor finishes before its result is handed to the holder, and the
            // arguments pass through in the same order as the constructor's parameters. Reordering
            // either list shifts arguments of matching types into the wrong members without any
            // compile error.
            InstanceHandler.Instance = new MNPlatform(platformType,
                                                      platformBehavior,
                                                      createDatabaseManagerFunc,
                                                      createAppDBManagerFunc,
                                                      createLoginSettingDBManager,
                                                      getDeviceId,
                                                      createFileHelper,
                                                      systemFileHelper,
                                                      messageBoxHelper,
                                                      toastHelper,
                                                      modalDialogHandler,
                                                      modalMenuHandler,
                                                      navigate,
                                                      goBack,
                                                      threadFunctions,
                                                      encryptionHelper,
                                                      extraActionHelper,
                                                      createTimer,
                                                      pictureImportHandler,
                                                      createGPSTrackingManager,
                                                      contactImportExportHelper,
                                                      setUserIdleDetectionMode,
                                                      version,
                                                      httpCaller,
                                                      viewFactory,
                                                      isNetworkAvailable,
                                                      getAvailableBarcodeReaders,
                                                      exitApplication,
                                                      signatureHandler,
                                                      getKeyText,
                                                      isTypeAssignableFrom,
                                                      applyTheme,
                                                      fileOpenSaveHandler,
                                                      playSound,
                                                      createJSEngine,
                                                      about,
                                                      convertDateTime,
                                                      traceHandler,
                                                      getImageSize,
                                                      compressionHelper,
                                                      getNow,
                                                      getAvailableZplPrinters,
                                                      createADAuthenticatorFunc,
                                                      createSessionManager,
                                                      createSessionManagerInstanceHandler,
                                                      createServerCaller,
                                                      getCurrentGPSPosition,
                                                      geocodeAddress,
                                                      registerForPushNotifications,
                                                      generateThumbnail,
                                                      calendarManager,
                                                      svgConverter,
                                                      getIconSizes,
                                                      createIconFactory);
        }

        /// <summary>
        /// Releases only the modal dialog handler and the message box helper; other services are
        /// left as they are and stay reachable through Inst.
        /// </summary>
        public void Destroy()
        {
            // The dialog handler is released first. If its Destroy throws, the message box helper
            // is not released. A null ModalDialogHandler or MessageBoxHelper throws here. The
            // instance stays in the holder, so Inst still returns it afterwards.
            ModalDialogHandler.Destroy();
            MessageBoxHelper.Destroy();
        }
    }

    /// <summary>
    /// Bundles the host's threading primitives so MNPlatform can expose them as simple forwarding
    /// members.
    /// </summary>
    public class MNPlatformThreadFunctions
    {
        /// <summary>
        /// Arguments are stored without checks; a null delegate fails only when a forwarding member
        /// on MNPlatform hands it to a caller who then invokes it.
        /// </summary>
        public MNPlatformThreadFunctions(Action<Action> beginInvoke, Action<Action<object>, object> beginInvokeWithParam, Action<Action> startThread, Action<int> sleep, Func<ManualResetEvent, int, bool> waitOne, Func<int> getThreadId)
        {
            BeginInvoke = beginInvoke;
            BeginInvokeWithParam = beginInvokeWithParam;
            StartThread = startThread;
            Sleep = sleep;
            WaitOne = waitOne;
            GetThreadId = getThreadId;
        }

        /// <summary>
        /// All six delegates have private setters and are assigned only in the constructor, so a
        /// bundle's delegates are fixed once it is built.
        /// </summary>
        public Action<Action> BeginInvoke { get; private set; }
        public Action<Action<object>, object> BeginInvokeWithParam { get; private set; }
        public Action<Action> StartThread { get; private set; }
        public Action<int> Sleep { get; private set; }
        public Func<ManualResetEvent, int, bool> WaitOne { get; private set; }
        /// <summary>
        /// MNPlatform has no forwarding member for this delegate; callers use
        /// MNPlatform.Inst.ThreadFunctions.GetThreadId.
        /// </summary>
        public Func<int> GetThreadId { get; private set; }
    }

    /// <summary>
    /// Device details gathered for display; the parameterless constructor leaves Platform null,
    /// which makes ToString return an empty string.
    /// </summary>
    public class MNDeviceInformation
    {
        /// <summary>
        /// Platform alone decides whether ToString produces any text; the other three values are
        /// printed even when null or empty.
        /// </summary>
        public string Platform { get; private set; }
        public string PlatformVersion { get; private set; }
        public string ClientVersion { get; private set; }
        public string DeviceId { get; private set; }

        /// <summary>
        /// The memory values have public setters and can be filled in after construction, but
        /// ToString ignores them while Platform is null or empty.
        /// </summary>
        public string PhysMemory { get; set; }
        public string VirtualMemory { get; set; }

        /// <summary>
        /// The four values are stored as given and cannot be changed later from outside the class.
        /// </summary>
        public MNDeviceInformation(string platform, string platformVersion, string clientVersion, string deviceId)
        {
            Platform = platform;
            PlatformVersion = platformVersion;
            ClientVersion = clientVersion;
            DeviceId = deviceId;
        }

        /// <summary>
        /// An instance built this way prints as an empty string until Platform has a value, and
        /// nothing outside the class can set Platform.
        /// </summary>
        public MNDeviceInformation()
        {
        }

        /// <summary>
        /// Every line begins with a newline so the text can be appended directly after other
        /// content. The memory lines are added when at least one memory value is set; for example,
        /// PhysMemory "2 GB" with VirtualMemory null still adds both lines, the second one with an
        /// empty value.
        /// </summary>
        public override string ToString()
        {
            // An empty Platform counts the same as null. For example, Platform "" with every other
            // value set still returns an empty string.
            if (string.IsNullOrEmpty(Platform))
                return string.Empty;

            // Null values format as empty text. With Platform "P", PlatformVersion "V",
            // ClientVersion "C" and DeviceId "D", the result is "\nPlatform: P\nVersion:
            // V\nAldeLin version: C\nDevice id: D".
            string answer = string.Format("\nPlatform: {0}\nVersion: {1}\nAldeLin version: {2}\nDevice id: {3}", Platform, PlatformVersion, ClientVersion, DeviceId);
            // When both memory values are null or empty, only the four lines above are returned.
            if (string.IsNullOrEmpty(PhysMemory) && string.IsNullOrEmpty(VirtualMemory))
                return answer;

            // Both memory lines are appended together. Continuing the example, PhysMemory "M" and
            // VirtualMemory null add "\nPhysMemory: M\nVirtualMemory: ", which leaves the last
            // line with no value.
            answer += string.Format("\nPhysMemory: {0}\nVirtualMemory: {1}", PhysMemory, VirtualMemory);
            return answer;
        }
    }
}

/*--------------------------------------------------------------------*/
using System;
using System.Collections.Generic;
using System.Threading;
using AldeLin.Barcode;
using AldeLin.Card.Contact;
using AldeLin.Card.Signature;
using AldeLin.Common.Utils;
using AldeLin.Database;
using AldeLin.GPSTracking;
using AldeLin.Login;
using AldeLin.Offline;
using AldeLin.Printer;
using AldeLin.Printer.PrinterSetting;
using AldeLin.Utils;
using AldeLin.Utils.Modal;
using AldeLin.Utils.ModalMenu;
using AldeLin.Card;
using AldeLin.UI.CustomControl.ColumnsPanel;
using AldeLin.WebService;
/*--------------------------------------------------------------------*/
namespace AldeLin.Utils
{
/*--------------------------------------------------------------------*/
public class MNPlatform
{
/*--------------------------------------------------------------------*/
public MNPlatformType PlatformType { get; private set; }

/// <summary>
/// This and the other private-set members are assigned once, in the constructor. Create swaps in a
/// whole new MNPlatform instead of changing them.
/// </summary>
public MNPlatformBehavior PlatformBehavior { get; private set; }

/// <summary>
/// The handler holds the shared MNPlatform that Inst returns and that Create replaces. Its setter
/// is public, so another handler can be put in place, but it should be set before Create runs,
/// because Create writes into whichever handler is current.
/// </summary>
public static ISingletonInstance <MNPlatform> InstanceHandler { get; set; }

static MNPlatform()
{
    // The static constructor runs before any member of MNPlatform is used, so InstanceHandler
    // already has a handler when Create or Inst first reads it.
    InstanceHandler = new SimpleSingletonInstance<MNPlatform> ();
}

/// <summary>
/// Factories like this one let shared code build platform-specific objects without depending on the
/// platform. Each call to the delegate gives whatever the platform's function returns.
/// </summary>
public Func<DatabaseType, LoginConfiguration, IDatabaseManager> CreateDatabaseManager { get; private set; }

public Func<ISettingDBManager> CreateSettingDBManager { get; private set; }

public Func<LoginConfiguration, ILoginSettingDatabaseManager> CreateLoginSettingDBManager { get; private set; }

public Func<string> GetDeviceId { get; private set; }

public Func<LoginConfiguration, IFileHelper>  CreateFileHelper { get; private set; }

public ISystemFileHelper SystemFileHelper { get; private set; }

public IMessageBoxHelper MessageBoxHelper { get; private set; }

public IToastHelper ToastHelper { get; private set; }

public ModalDialogHandlerBase ModalDialogHandler { get; private set; }

public IModalMenuHandler ModalMenuHandler { get; private set; }

/// <summary>
/// The raw navigation delegate is private, so callers have to go through Navigate, which records
/// NavigationParam first.
/// </summary>
private Action<object, NavigationViewType> _Navigate;
public object NavigationParam { get; private set; }
/// <summary>
/// NavigationParam is set before _Navigate runs, so anything the delegate does synchronously sees
/// the new parameter. The value stays until the next Navigate call. GoBack leaves it unchanged.
/// </summary>
public void Navigate(object frame, NavigationViewType type, object param)
{
    NavigationParam = param;
    _Navigate(frame, type);
}

public Action<object> GoBack { get; private set; }

/// <summary>
/// These thread properties store nothing of their own. Each read goes to ThreadFunctions, so a null
/// ThreadFunctions throws NullReferenceException when one of them is read. GetThreadId is not
/// passed through here and can only be reached through ThreadFunctions.
/// </summary>
public Action<Action> BeginInvoke { get {return ThreadFunctions.BeginInvoke;} }

public Action<Action<object>, object> BeginInvokeWithParam { get {return ThreadFunctions.BeginInvokeWithParam;} }

public Action<Action> StartThread { get {return ThreadFunctions.StartThread;} }

public Action<int> Sleep { get {return ThreadFunctions.Sleep;} }

public Func<ITimer> CreateTimer { get; private set; }

/// <summary>
/// Inst returns whatever InstanceHandler holds right now, so callers see the instance from the most
/// recent Create.
/// </summary>
public static MNPlatform Inst
{
    get
    {
        return InstanceHandler.Instance;
    }
}

public IEncryptionHelper EncryptionHelper { get; private set; }

public IExtraActionHelper ExtraActionHelper { get; private set; }

/// <summary>
/// WaitOne passes through to ThreadFunctions like the other thread properties above, and gives back
/// the platform delegate's bool result.
/// </summary>
public Func<ManualResetEvent, int, bool> WaitOne { get {return ThreadFunctions.WaitOne;} }

public IPictureImportHandler PictureImportHandler { get; private set; }

public Func<GPSTrackingManagerBase> CreateGPSTrackingManager { get; private set; }

public ContactImportExportHelperBase ContactImportExportHelper { get; private set; }

public Action<bool> SetUserIdleDetectionMode { get; private set; }

public string Version { get; private set; }

public IHttpCaller HttpCaller { get; private set; }

public Func<bool> IsNetworkAvailable { get; private set; }

public IViewFactory ViewFactory { get; private set; }

public Func<IList<BarcodeReaderHandlerBase>> GetAvailableBarcodeReaders
{
    get; private set;
}

public Func<IList<PrinterBase>> GetAvailableZplPrinters
{
    get; private set;
}

public Action ExitApplication { get; private set; }

public ISignatureHandler SignatureHandler { get; private set; }

public Func<int, string> GetKeyText { get; private set; }

public Func<Type, Type, bool> IsTypeAssignableFrom { get; private set; }

public Action<Dictionary<ColorArea, MNThemeColor>> ApplyTheme { get; private set; }

public IFileOpenSave FileOpenSaveHandler { get; private set; }

public Action<bool> PlaySound { get; private set; }
public Func<IJSEngine> CreateJSEngine { get; private set; }

public About About { get; private set; }

public Func<DateTime, string, DateTime> ConvertDateTime { get; private set; }

/// <summary>
/// Unlike most members, this one and GetImageSize are public fields that any code can reassign
/// after construction.
/// </summary>
public TraceHandlerBase TraceHandler;

public Func<ImageSize> GetImageSize;

public ICompressionHelper CompressionHelper { get; private set; }

public Func<DateTime> GetNow { get; private set; }

public Func<LoginConfiguration, IADAuthenticator> CreateADAuthenticatorFunc { get; private set; }

/// <summary>
/// AvailablePrinters has a public setter and is not a constructor parameter, so it stays null until
/// some code assigns it.
/// </summary>
public Func<List<PrinterType>> AvailablePrinters { get; set; }

/// <summary>
/// The session and server-caller factories are public fields, so they can be replaced after Create.
/// Code that uses them gets whichever delegate is current at the moment of the call.
/// </summary>
public Func<LoginConfiguration, DatabaseType, O365AuthResult, SessionManager> CreateSessionManager;

public Func<ISingletonInstance<SessionManager>> CreateSessionManagerInstanceHandler;

public Func<LoginConfiguration, LogoutHandler, ILoginSettingDatabaseManager, O365AuthResult, ServerCaller> CreateServerCaller;

/// <summary>
/// The threading delegates arrive together as one object. Several properties above read it on every
/// access.
/// </summary>
public MNPlatformThreadFunctions ThreadFunctions { get; private set; }

/// <summary>
/// The constructor copies each argument into its member exactly as given and checks none of them
/// for null. A missing service only fails when that member is first used.
/// </summary>
public MNPlatform(
    MNPlatformType platformType,
    MNPlatformBehavior platformBehavior,
    Func<DatabaseType, LoginConfiguration, IDatabaseManager> createDatabaseManagerFunc,
    Func<ISettingDBManager> createSettingDBManagerFunc,
    Func<LoginConfiguration, ILoginSettingDatabaseManager> createLoginSettingDBManager,
    Func<string> getDeviceId,
    Func<LoginConfiguration, IFileHelper> createFileHelper,
    ISystemFileHelper systemFileHelper,
    IMessageBoxHelper messageBoxHelper,
    IToastHelper toastHelper,
    ModalDialogHandlerBase modalDialogHandler,
    IModalMenuHandler modalMenuHandler,
    Action<object, NavigationViewType> navigate,
    Action<object> goBack,
    MNPlatformThreadFunctions threadFunctions,
    IEncryptionHelper encryptionHelper,
    IExtraActionHelper extraActionHelper,
    Func<ITimer> createTimer,
    IPictureImportHandler pictureImportHandler,
    Func<GPSTrackingManagerBase> createGPSTrackingManager,
    ContactImportExportHelperBase contactImportExportHelper,
    Action<bool> setUserIdleDetectionMode,
    string version,
    IHttpCaller httpCaller,
    IViewFactory viewFactory,
    Func<bool> isNetworkAvailable,
    Func<IList<BarcodeReaderHandlerBase>> getAvailableBarcodeReaders,
    Action exitApplication,
    ISignatureHandler signatureHandler,
    Func<int, string> getKeyText,
    Func<Type, Type, bool> isTypeAssignableFrom,
    Action<Dictionary<ColorArea, MNThemeColor>> applyTheme,
    IFileOpenSave fileOpenSaveHandler,
    Action<bool> playSound,
    Func<IJSEngine> createJSEngine,
    About about,
    Func<DateTime, string, DateTime> convertDateTime,
    TraceHandlerBase traceHandler,
    Func<ImageSize> getImageSize,
    ICompressionHelper compressionHelper,
    Func<DateTime> getNow,
    Func<IList<PrinterBase>> getAvailableZplPrinters,
    Func<LoginConfiguration, IADAuthenticator> createADAuthenticatorFunc,
    Func<LoginConfiguration, DatabaseType, O365AuthResult, SessionManager> createSessionManager,
    Func<ISingletonInstance<SessionManager>> createSessionManagerInstanceHandler,
    Func<LoginConfiguration, LogoutHandler, ILoginSettingDatabaseManager, O365AuthResult, ServerCaller> createServerCaller)
{
    this.PlatformType = platformType;
    this.PlatformBehavior = platformBehavior;
    this.CreateDatabaseManager = createDatabaseManagerFunc;
    this.CreateSettingDBManager = createSettingDBManagerFunc;
    this.CreateLoginSettingDBManager = createLoginSettingDBManager;
    this.GetDeviceId = getDeviceId;
    this.CreateFileHelper = createFileHelper;
    this.SystemFileHelper = systemFileHelper;
    this.MessageBoxHelper = messageBoxHelper;
    this.ToastHelper = toastHelper;
    this.ModalDialogHandler = modalDialogHandler;
    this.ModalMenuHandler = modalMenuHandler;
    // Navigation is stored in the private field so that Navigate can wrap it.
    this._Navigate = navigate;
    this.GoBack = goBack;
    // ThreadFunctions must be non-null for BeginInvoke, BeginInvokeWithParam, StartThread, Sleep
    // and WaitOne to work.
    this.ThreadFunctions = threadFunctions;
    this.EncryptionHelper = encryptionHelper;
    this.ExtraActionHelper = extraActionHelper;
    this.CreateTimer = createTimer;
    this.PictureImportHandler = pictureImportHandler;
    this.CreateGPSTrackingManager = createGPSTrackingManager;
    this.ContactImportExportHelper = contactImportExportHelper;
    this.SetUserIdleDetectionMode = setUserIdleDetectionMode;
    this.Version = version;
    this.HttpCaller = httpCaller;
    this.ViewFactory = viewFactory;
    this.IsNetworkAvailable = isNetworkAvailable;
    this.GetAvailableBarcodeReaders = getAvailableBarcodeReaders;
    this.ExitApplication = exitApplication;
    this.SignatureHandler = signatureHandler;
    this.GetKeyText = getKeyText;
    this.IsTypeAssignableFrom = isTypeAssignableFrom;
    this.ApplyTheme = applyTheme;
    this.FileOpenSaveHandler = fileOpenSaveHandler;
    this.PlaySound = playSound;
    this.CreateJSEngine = createJSEngine;
    this.About = about;
    this.ConvertDateTime = convertDateTime;
    this.TraceHandler = traceHandler;
    this.GetImageSize = getImageSize;
    this.CompressionHelper = compressionHelper;
    this.GetNow = getNow;
    this.GetAvailableZplPrinters = getAvailableZplPrinters;
    this.CreateADAuthenticatorFunc = createADAuthenticatorFunc;
    this.CreateSessionManager = createSessionManager;
    this.CreateSessionManagerInstanceHandler = createSessionManagerInstanceHandler;
    this.CreateServerCaller = createServerCaller;
}

/// <summary>
/// Create builds the platform and publishes it as the shared instance. It takes the same
/// parameters, in the same order, as the constructor.
/// </summary>
public static void Create(
    MNPlatformType platformType,
    MNPlatformBehavior platformBehavior,
    Func<DatabaseType, LoginConfiguration, IDatabaseManager> createDatabaseManagerFunc,
    Func<ISettingDBManager> createSettingDBManagerFunc,
    Func<LoginConfiguration, ILoginSettingDatabaseManager> createLoginSettingDBManager,
    Func<string> getDeviceId,
    Func<LoginConfiguration, IFileHelper> createFileHelper,
    ISystemFileHelper systemFileHelper,
    IMessageBoxHelper messageBoxHelper,
    IToastHelper toastHelper,
    ModalDialogHandlerBase modalDialogHandler,
    IModalMenuHandler modalMenuHandler,
    Action<object, NavigationViewType> navigate,
    Action<object> goBack,
    MNPlatformThreadFunctions threadFunctions,
    IEncryptionHelper encryptionHelper,
    IExtraActionHelper extraActionHelper,
    Func<ITimer> createTimer,
    IPictureImportHandler pictureImportHandler,
    Func<GPSTrackingManagerBase> createGPSTrackingManager,
    ContactImportExportHelperBase contactImportExportHelper,
    Action<bool> setUserIdleDetectionMode,
    string version,
    IHttpCaller httpCaller,
    IViewFactory viewFactory,
    Func<bool> isNetworkAvailable,
    Func<IList<BarcodeReaderHandlerBase>> getAvailableBarcodeReaders,
    Action exitApplication,
    ISignatureHandler signatureHandler,
    Func<int, string> getKeyText,
    Func<Type, Type, bool> isTypeAssignableFrom,
    Action<Dictionary<ColorArea, MNThemeColor>> applyTheme,
    IFileOpenSave fileOpenSaveHandler,
    Action<bool> playSound,
    Func<IJSEngine> createJSEngine,
    About about,
    Func<DateTime, string, DateTime> convertDateTime,
    TraceHandlerBase traceHandler,
    Func<ImageSize> getImageSize,
    ICompressionHelper compressionHelper,
    Func<DateTime> getNow,
    Func<IList<PrinterBase>> getAvailableZplPrinters,
    Func<LoginConfiguration, IADAuthenticator> createADAuthenticatorFunc,
    Func<LoginConfiguration, DatabaseType, O365AuthResult, SessionManager> createSessionManager,
    Func<ISingletonInstance<SessionManager>> createSessionManagerInstanceHandler,
    Func<LoginConfiguration, LogoutHandler, ILoginSettingDatabaseManager, O365AuthResult, ServerCaller> createServerCaller)
{
    // Storing the new instance replaces any earlier one. The earlier instance's Destroy is not
    // called here.
    InstanceHandler.Instance = new MNPlatform(
        platformType,
        platformBehavior,
        createDatabaseManagerFunc,
        createSettingDBManagerFunc,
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
        createServerCaller
        );
}

/// <summary>
/// Destroy releases only the modal dialog handler and the message box helper, in that order. If
/// either is null, it throws before the next one runs. The shared instance stays stored in
/// InstanceHandler afterwards.
/// </summary>
public void Destroy()
{
    ModalDialogHandler.Destroy();
    MessageBoxHelper.Destroy();
}
/*--------------------------------------------------------------------*/
}
/*--------------------------------------------------------------------*/
}
/*--------------------------------------------------------------------*/

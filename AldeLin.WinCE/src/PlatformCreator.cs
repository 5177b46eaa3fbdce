/*
 * Builds the Windows CE implementation of the platform layer and registers it through a single
 * MNPlatform.Create call. Create gathers helpers, factory delegates and behavior flags for web
 * calls, databases, UI threading through the given form, navigation, barcode readers, printers,
 * device identity and time conversion, then passes them positionally; features this platform lacks
 * are passed as null or as delegates that return null. The web-call delegates capture this
 * instance and go through CallWebRequest, which shares one pre-authentication flag across every
 * request. Device and system details come from coredll P/Invoke calls.
 */
using AldeLin.Barcode;
using AldeLin.Card;
using AldeLin.Card.Contact;
using AldeLin.Database;
using AldeLin.GPSTracking;
using AldeLin.Login;
using AldeLin.Offline;
using AldeLin.Pages;
using AldeLin.Printer;
using AldeLin.Utils;
using AldeLin.Utils.Modal;
using AldeLin.Utils.ModalMenu;
using AldeLin.WebService;
using AldeLin.WebService.Caller;
using AldeLin.State;
using AldeLin.ListAndCard.ActionProcessing;
using AldeLin.Utils.UI;
using AldeLin.ViewModelController;
using AldeLin.Settings;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Windows.Forms;

namespace AldeLin
{
    /// <summary>
    /// An instance holds only the pre-authentication flag; the lambdas built in Create capture it,
    /// so one instance serves every later web request.
    /// </summary>
    internal class PlatformCreator
    {
        [DllImport("coredll.dll")]
        public static extern IntPtr FindWindow(string ClassName, string WindowName);

        /// <summary>
        /// These parts are packed in the Windows control-code layout: device type shifted into the
        /// upper 16 bits, access at bit 14, function code from bit 2 and method in the low bits.
        /// For example, 0x101 &lt;&lt; 16 is 0x01010000 and 21 &lt;&lt; 2 is 0x54, giving
        /// 0x01010054.
        /// </summary>
        private static int FILE_DEVICE_HAL = 0x00000101;
        private static int FILE_ANY_ACCESS = 0;
        private static int METHOD_BUFFERED = 0;
        private static int IOCTL_HAL_GET_DEVICEID = (FILE_DEVICE_HAL << 16) | (FILE_ANY_ACCESS << 14) | (21 << 2) | METHOD_BUFFERED;

        /// <summary>
        /// Values passed as uiAction to SystemParametersInfo through GetSystemInfo; GetDeviceInfo
        /// reads the OEM info, platform name and platform manufacturer values.
        /// </summary>
        private const int SPI_GETPLATFORMTYPE = 0x0101;
        private const int SPI_GETOEMINFO = 0x0102;
        private const int SPI_GETPROJECTNAME = 0x0103;
        private const int SPI_GETPLATFORMNAME = 0x0104;
        private const int SPI_GETBOOTMENAME = 0x0105;
        private const int SPI_GETPLATFORMMANUFACTURER = 0x0106;
        private const int SPI_GETUUID = 0x0107;
        private const int SPI_GETGUIDPATTERN = 0x0108;

        public void Create(Form formToInvoke)
        {
            var systemFileHelper = new SystemFileHelper();

            // Both web delegates build requests through CallWebRequest, each with a different
            // proxy setting name. The first has no credential and reads the reply with
            // CallWebRequest. The second passes the NTLM credential and reads with
            // CallWebRequestReader. Their call-type, connection-reuse and O365 arguments are
            // ignored.
            const MNPlatformType platformType = MNPlatformType.WinCE;
            // The SOAP action travels in the call's headers; the timeout is in seconds.
            Func<HttpCallParams, string> soapAction = p =>
                p.HeaderParams != null && p.HeaderParams.ContainsKey("SOAPAction") ? p.HeaderParams["SOAPAction"] : null;
            var webRequestMethod = new FunctionHttpCaller(
                (p, callType, isConnectionReuseDisabled) =>
                    this.CallWebRequest(
                        p.Url,
                        soapAction(p),
                        null,
                        webRequest => WebRequestHelper.CallWebRequest(webRequest, p.ContentText),
                        "LicenseServerProxy", p.Timeout),
                (p, credential, isO365Auth, o365Token, callType, isConnectionReuseDisabled) =>
                    this.CallWebRequest(
                        p.Url,
                        soapAction(p),
                        credential,
                        webRequest => WebRequestHelper.CallWebRequestReader(webRequest, p.ContentText),
                        "NAVServerProxy", p.Timeout),
                null);

            // The dialing flag is a delegate, so the SIM check runs each time it is read rather
            // than once at startup.
            var platformBehavior = new MNPlatformBehavior(
                dialingEnabled: () => ContactImportExportHelper.SimExists,
                showInformationAutomatically: false,
                fullMenuOnPage: true,
                allListToolbarItemVisible: false,
                saveRestoreState: false,
                reopenFailedParents: false,
                pagingType: PagingType.Single,
                settingNameQueryID: "QUERY_ID",
                defaultBarcodeScannerMode: BarcodeScannerMode.DeviceSpecific,
                multilinesOnList: false,
                cacheableImagesEnabled: false,
                canBrowseCustomFiles: false,
                isJSSupported: false,
                isBackgroundSyncEnabled: true,
                isHomeGroupItemSelectable: false,
                isPushNotificationSupported: false,
                isMapViewSupported: false,
                isRFIDViewSupported: false,
                isQuestionaireSupported: false,
                isLoginConfigFromQRCodeSupported: false,
                isCalendarIntegrationSupported: false,
                isPhone: true);
            // Windows CE draws no SVG icons.
            platformBehavior.IsSvgSupported = false;

            // Database and file-helper factories take the login configuration, so they run only
            // after a login configuration exists, not here.
            Func<DatabaseType, LoginConfiguration, IDatabaseManager> createDatabaseManager = 
                (dbType, loginConfig) => DatabaseManager.Create(dbType, loginConfig);
            Func<IAppDBManager> createSettingDatabaseManager = () => SettingDBManager.Create(DatabaseFileType.App);
            Func<LoginConfiguration, ILoginSettingDatabaseManager> createLoginSettingDatabaseManager = 
                (loginConfig) => LoginSettingDatabaseManager.Create(loginConfig);
            Func<string> getDeviceIdMethod = GetDeviceId;
            // Every file helper shares the single systemFileHelper created at the start of Create
            // and is given the "sdf" string.
            Func<LoginConfiguration, IFileHelper> createFileHelper = loginConfig => new FileHelper(systemFileHelper, loginConfig, "sdf");
            var messageBoxHelper = new MessageBoxHelper();
            var toastHelper = new ToastHelper();
            var modalDialogHandler = new ModalDialogHandler(formToInvoke);
            var modalMenuHandler = new ModalMenuHandler();
            Action<object, NavigationViewType, object, Action> navigate = Navigate;
            // The pages' frame is their view: closing its first page closes the home and tears the pages down.
            Action<object> goBack = frame => ((PagesView)frame).ClosePage(0);
            var encryptionHelper = new EncryptionHelper();
            var extraActionHelper = new ExtraActionHelper();
            Func<ITimer> getTimer = () => new MNTimer();
            var pictureImportHandler = new PictureImportHandler();
            Func<GPSTrackingManagerBase> getGpsTrackingManager = () => new GPSTrackingManager();
            var imp = new ContactImportExportHelper();
            // True maps to EnableDeviceSleep and false maps to DisableDeviceSleep.
            Action<bool> deviceWakerAction = set =>
            {
                if (set)
                    DeviceWaker.EnableDeviceSleep();
                else
                    DeviceWaker.DisableDeviceSleep();
            };

            string applicationVersion = GetApplicationVersion();

            // Resolves the host name twice. The result is false when the address list is empty,
            // because && stops before indexing, and false when the first address is the loopback
            // 127.0.0.1.
            Func<bool> checkNetworkTask = () =>
                Dns.GetHostEntry(Dns.GetHostName()).AddressList.Length > 0
                && Dns.GetHostEntry(Dns.GetHostName()).AddressList[0].ToString() != "127.0.0.1";
            var viewFactory = new ViewFactory();

            Func<IList<IBarcodeReaderHandler>> getAvailableBarcodeReaders = GetAvailableBarcodeReaders;
            Action exitApplication = () => Application.Exit();
            var showSignature = new AldeLin.Card.Signature.ModalSignatureHandler();

            // Wraps GetKeyText so that -1 becomes an empty string and digit keys become a single
            // character.
            Func<int, string> getKeyTextFunc = keyCode => GetKeyText(keyCode);

            // True when the types are equal or t1 inherits from t2. IsSubclassOf ignores
            // interfaces, so a type implementing an interface t2 gives false.
            Func<Type, Type, bool> isDerivedFrom = (t1, t2) => t1 == t2 || t1.IsSubclassOf(t2);

            // Color changes passed in are accepted and ignored; this platform applies none.
            Action<Dictionary<NewColorArea, MNColor>> setColors = colors =>
            {
            };
            var fileOpenSave = new FileOpenSaveHandler();

            // SoundType.Success plays the success file, and every other sound type plays the fail
            // file. Both paths are resolved through MNPlatform.Inst, so this runs only after
            // MNPlatform.Create has set that instance.
            Action<SoundType> playSoundAction = soundType =>
            {
                var sp = new System.Media.SoundPlayer(MNPlatform.Inst.SystemFileHelper.GetFullPath(soundType == SoundType.Success ? "Resources/success_sound.wav" : "Resources/fail_sound.wav"));
                sp.Play();
            };

            // Always returns null, matching isJSSupported being false above.
            Func<IJSEngine> getJsEngine = () => null;

            var about = new Common.Utils.About
            {
                Platform = "Windows CE",
                DeviceInfo = GetDeviceInfo(),
                ClientVersion = GetClientVersion(),
                PlatformVersion = Environment.OSVersion.ToString()
            };

            Func<DateTime, string, DateTime> convertDateTime = (dateTime, destTimeZone) => ConvertDateTime(dateTime, destTimeZone);

            var traceHandler = new TraceHandler();

            // At scale 1 the image size depends on the screen's DPI, with 192 DPI giving double
            // images; otherwise the scale minus one is used as the enum value, so scale 2 maps to
            // value 1.
            Func<ImageSize> getMNScale = () =>
            {
                if (MNUserControl.Scale != 1)
                    return (ImageSize)(MNUserControl.Scale - 1);
                // The graphics object for the screen is disposed by the using block once DpiX has
                // been read.
                using (var graphics = System.Drawing.Graphics.FromHwnd(IntPtr.Zero))
                    return graphics.DpiX == 192 ? ImageSize.Double : ImageSize.Normal;
            };
            var compressionHelper = new CompressionHelper();
            // TickCount counts milliseconds since startup. Masking with int.MaxValue clears the
            // sign bit, so a wrapped negative count stays non-negative; for example, -1 becomes
            // 2147483647 ms, about 24.8 days. The result is elapsed time added to year 1, not
            // wall-clock time: 90,000 ms gives 1 Jan 0001 00:01:30.
            Func<DateTime> getCurrentTime = () =>
                new DateTime(TimeSpan.FromMilliseconds(Environment.TickCount & int.MaxValue).Ticks);

            // Each call returns a new list with four new printer instances.
            Func<IList<PrinterBase>> getPrinters = GetAvailableZplPrinters;

            // No AD authenticator factory is supplied.
            Func<LoginConfiguration, IADAuthenticator> createAdAuthenticatorFunction = null;

            Func<LoginConfiguration, DatabaseType, O365AuthResult, string, SessionManager> createSessionManager =
                (loginConfig, activeLiveDbType, o365AuthResult, serverLocaleId) => new SessionManager(loginConfig, activeLiveDbType, o365AuthResult, serverLocaleId);
            // Every call returns a new SimpleSingletonInstance wrapper.
            Func<ISingletonInstance<SessionManager>> getSessionManagerInstance = () => new SimpleSingletonInstance<SessionManager>();
            Func<LoginConfiguration, LogoutHandler, ILoginSettingDatabaseManager, O365AuthResult, string, ServerCaller> createServerCaller =
                        (loginConfig, logout, loginSetting, o365AuthResult, serverLocaleId) => new ServerCaller(loginConfig, logout, loginSetting, o365AuthResult, serverLocaleId);

            // Icon sizes in pixels at scale 1; they grow with the screen scale.
            Func<bool, IconSizeParams> getIconSizes = withDensity => new IconSizeParams
            {
                IconSizes = new IconSizes
                {
                    HomeIconSize = 32 * MNUserControl.Scale,
                    HomeCategoryIconSize = 16 * MNUserControl.Scale,
                    ToolbarIconSize = 16 * MNUserControl.Scale,
                    PageTitleBarIconSize = 16 * MNUserControl.Scale,
                    TitleBarIconSize = 16 * MNUserControl.Scale,
                    CardExtraActionIconSize = 16 * MNUserControl.Scale,
                    ContentIconSize = 16 * MNUserControl.Scale,
                    LogoIconSizes = new Dictionary<LogoSize, int> { { LogoSize.Small, 24 * MNUserControl.Scale }, { LogoSize.Medium, 32 * MNUserControl.Scale }, { LogoSize.Large, 48 * MNUserControl.Scale } }
                },
                GetScaleFromFont = fontSize => 1
            };

            // Arguments are positional, so their order must match MNPlatform.Create's parameter
            // list; moving one shifts every later argument. The nulls and the two null-returning
            // lambdas near the end cover features this platform does not provide.
            MNPlatform.Create(
                platformType,
                platformBehavior,
                createDatabaseManager,
                createSettingDatabaseManager,
                createLoginSettingDatabaseManager,
                getDeviceIdMethod,
                createFileHelper,
                systemFileHelper,
                messageBoxHelper,
                toastHelper,
                modalDialogHandler,
                modalMenuHandler,
                navigate,
                goBack,
                new MNPlatformThreadFunctions(
                    beginInvoke: a =>
                    {
                        // Off the UI thread the action is queued and this returns at once; on the
                        // UI thread it runs synchronously before returning. Callers cannot rely on
                        // either timing.
                        if (formToInvoke.InvokeRequired)
                        {
                            formToInvoke.BeginInvoke(a);
                        }
                        else
                        {
                            a();
                        }
                    },
                    beginInvokeWithParam: (a, p) =>
                    {
                        // The same thread rule applies as for beginInvoke, with the parameter
                        // forwarded to the action.
                        if (formToInvoke.InvokeRequired)
                        {
                            formToInvoke.BeginInvoke(a, p);
                        }
                        else
                        {
                            a(p);
                        }
                    },
                    startThread: func =>
                    {
                        // Each request gets a new, unpooled thread with default settings;
                        // exceptions from func are not caught here.
                        new Thread(() =>
                        {
                            func();
                        }).Start();
                    },
                    sleep: sleep => Thread.Sleep(sleep),
                    waitOne: (ev, timeout) => ev.WaitOne(timeout, false),
                    getThreadId: () => Thread.CurrentThread.ManagedThreadId
                ),
                encryptionHelper,
                extraActionHelper,
                getTimer,
                pictureImportHandler,
                getGpsTrackingManager,
                imp,
                deviceWakerAction,
                applicationVersion,
                webRequestMethod,
                viewFactory,
                checkNetworkTask,
                getAvailableBarcodeReaders,
                exitApplication,
                showSignature,
                getKeyTextFunc,
                isDerivedFrom,
                setColors,
                fileOpenSave,
                playSoundAction,
                getJsEngine,
                about,
                convertDateTime,
                traceHandler,
                getMNScale,
                compressionHelper,
                getCurrentTime,
                getPrinters,
                createAdAuthenticatorFunction,
                createSessionManager,
                getSessionManagerInstance,
                createServerCaller,
                isLast => null,
                address => null,
                null,
                null,
                null,
                null,
                getIconSizes,
                () => new IconFactoryReal()
                );
        }

        /// <summary>
        /// Starts true and is cleared only after a retry without pre-authentication has succeeded;
        /// it then stays false for every later call on this instance. There is no lock around it.
        /// </summary>
        bool _PreAuthenticate = true;

        /// <summary>
        /// Builds the request, then lets the callback send it and read the reply, returning
        /// whatever the callback produces. Only a WebException carrying an HTTP 400 response while
        /// pre-authentication is on triggers a single retry without it. If the retry also throws,
        /// that exception propagates and the flag stays true. Any other failure, including a
        /// WebException without a response, is rethrown unchanged by throw.
        /// </summary>
        private T CallWebRequest<T>(string url, string action, NTLMCredential credential,
            Func<HttpWebRequest, T> callWebRequest, string proxySetting, int timeout)
        {
            try
            {
                var request = WebRequestHelper.CreateWebRequest(url, action, credential, _PreAuthenticate, proxySetting, timeout);
                return callWebRequest(request);
            }
            catch (WebException webEx)
            {
                if (_PreAuthenticate && webEx.Response != null && ((HttpWebResponse)webEx.Response).StatusCode == HttpStatusCode.BadRequest)
                {
                    //400 - bad request.
                    Trace.LogError(webEx);
                    Trace.LogError("PreAutheniticate turned off. Retrying...");
                    var request = WebRequestHelper.CreateWebRequest(url, action, credential, false, proxySetting, timeout);
                    var result2 = callWebRequest(request);

                    _PreAuthenticate = false;
                    return result2;
                }
                throw;
            }
        }

        /// <summary>
        /// Always returns three handlers in this order. The first is the device-specific reader, or
        /// a not-available placeholder when BarcodeDeviceIdentifier finds none, followed by the
        /// character and serial readers.
        /// </summary>
        private IList<IBarcodeReaderHandler> GetAvailableBarcodeReaders()
        {
            var result = new List<IBarcodeReaderHandler>();
            var handler = BarcodeDeviceIdentifier.ReaderHandler;
            if (handler == null)
            {
                result.Add(new Barcode.BarcodeReaderDevice.BarcodeReaderHandlerDeviceSpecificNotAvailable());
            }
            else
            {
                result.Add(handler);
            }
            result.Add(new BarcodeReaderHandlerCharacter());
            result.Add(new BarcodeReaderHandlerSerial());

            return result;
        }

        private List<PrinterBase> GetAvailableZplPrinters()
        {
            var printers = new List<PrinterBase>
            {
                new PrinterSerial(),
                new PrinterBluetooth(),
                new PrinterUsb(),
                new PrinterTcp(),
            };
            return printers;
        }

        /// <summary>
        /// Matches only the top-row digit keys D0 to D9; numeric keypad keys are not included.
        /// </summary>
        public static bool IsNumeric(Keys key)
        {
            return key >= Keys.D0 && key <= Keys.D9;
        }

        /// <summary>
        /// -1 marks no key and gives an empty string. Digit keys drop the enum name's leading "D":
        /// Keys.D5 prints as "D5", and Substring(1, 1) returns "5". Any other key returns its enum
        /// name, such as "Enter".
        /// </summary>
        private static string GetKeyText(int keyCode)
        {
            var key = (Keys)keyCode;
            if (keyCode == -1)
            {
                return string.Empty;
            }
            if (IsNumeric(key))
            {
                return key.ToString().Substring(1, 1);
            }
            return key.ToString();
        }

        /// <summary>
        /// Returns the executing assembly's version string, which is passed to MNPlatform as the
        /// application version.
        /// </summary>
        private static string GetApplicationVersion()
        {
            return Assembly.GetExecutingAssembly().GetName().Version.ToString();
        }

        #region Device Id methods.
        /// <summary>
        /// Calls the IOCTL_HAL_GET_DEVICEID control to obtain the device ID. 
        /// </summary>
        [DllImport("coredll.dll", EntryPoint = "KernelIoControl")]
        static extern bool KernelIoControl(
            int IoControlCode,
            IntPtr InputBuffer,
            int InputBufferSize,
            byte[] OutputBuffer,
            int OutputBufferSize,
            ref int BytesReturned
        );

        /// <summary>
        /// Fallback identity source. The app data bytes are mixed into the ID, and the output array
        /// receives the ID bytes.
        /// </summary>
        [DllImport("coredll.dll", EntryPoint = "GetDeviceUniqueID")]
        static extern int GetDeviceUniqueID(
    [In, Out] byte[] appdata,
    int cbApplictionData,
    int dwDeviceIDVersion,
    [In, Out] byte[] deviceIDOuput,
    out uint pcbDeviceIDOutput
);
        /// <summary>
        /// First asks the HAL for the device ID through a 256-byte buffer. If that call fails, it
        /// derives an ID with GetDeviceUniqueID instead, so the two paths produce different formats
        /// for the same device.
        /// </summary>
        private static string GetDeviceId()
        {
            byte[] buffer = new byte[256];
            int outBufSize = buffer.Length;
            int bytesReturned = 0;
            bool fSuccess = KernelIoControl(
                IOCTL_HAL_GET_DEVICEID,
                System.IntPtr.Zero, 0,
                buffer, outBufSize,
                ref bytesReturned
            );
            if (!fSuccess)
            {
                // Device doesn't have IOCTL_HAL_GET_DEVICEID 
                // call. Need to compute it using other info. 
                string neutralText = "AldeLin";
                try
                {
                    // Each character is cast to a byte, keeping only its low byte, so the app data
                    // is the text's single-byte form.
                    byte[] appdata = new byte[neutralText.Length];

                    for (int i = 0; i < neutralText.Length; i++)
                    {
                        appdata[i] = (byte)neutralText[i];
                    }
                    int appdataSize = appdata.Length;

                    byte[] deviceOutput = new byte[20];
                    uint deviceOutputSize = 20;

                    GetDeviceUniqueID(appdata,
                        appdataSize,
                        1,
                        deviceOutput,
                        out deviceOutputSize);

                    // 20 output bytes encode to a 28-character Base64 string. Any exception from
                    // the native call gives an empty string instead.
                    return Convert.ToBase64String(deviceOutput);
                }
                catch (Exception)
                {
                    return "";
                }
            }
            // This device uses the SDK V5 Ioctl. 
            // Extract its device id.
            int presetIdOffset = BitConverter.ToInt32(buffer, 4);
            int platformIdOffset = BitConverter.ToInt32(buffer, 12);
            int platformIdSize = BitConverter.ToInt32(buffer, 16);

            var strBld = new StringBuilder();
            // The preset ID is formatted as hex groups of 8, 4, 4 and 4 digits, each followed by a
            // dash, which is 24 characters in all.
            strBld.Append(string.Format("{0:X8}-{1:X4}-{2:X4}-{3:X4}-",
                BitConverter.ToInt32(buffer, presetIdOffset),
                BitConverter.ToInt16(buffer, presetIdOffset + 4),
                BitConverter.ToInt16(buffer, presetIdOffset + 6),
                BitConverter.ToInt16(buffer, presetIdOffset + 8)
            ));

            int ncount = platformIdOffset
                       + platformIdSize;

            for (int i = platformIdOffset; i < ncount; i++)
            {
                // Each platform ID byte adds two uppercase hex digits.
                strBld.Append(string.Format("{0:X2}", buffer[i]));
            }

            // The result is cut to 80 characters. After the 24-character prefix, only the first 28
            // platform ID bytes (56 hex digits) fit.
            return strBld.ToString().Substring(0, Math.Min(80, strBld.Length));
        }
        #endregion // Device Id methods.

        /// <summary>
        /// Only the Pages view type does anything; other types return without effect.
        /// </summary>
        private static void Navigate(object frame, NavigationViewType type, object param, Action loggedOutAction)
        {
            // Only the pages view has a navigation action; other view types are ignored. The
            // parameter is the state to restore or the result of a page action.
            if (type == NavigationViewType.Pages)
            {
                ImageHelper.Reset();
                // Both `as` casts run on the same parameter, so whichever type does not match
                // becomes null, and both are null for any other object. Creating the PagesView is
                // the whole step; the instance is not kept here.
                new PagesView(param as AppState, param as PageActionProcessingResult, loggedOutAction);
            }
        }

        #region GetSystemInfo
        /// <summary>
        /// SetLastError lets callers read the Win32 error through Marshal.GetLastWin32Error after a
        /// failure.
        /// </summary>
        [DllImport("coredll.dll", EntryPoint = "SystemParametersInfo", SetLastError = true)]
        extern static int SystemParametersInfoString(int uiAction,
            int uiParam,
            StringBuilder pvParam,
            int fWinIni);

        /// <summary>
        /// The buffer capacity of 256 is passed as the size the API may fill. A nonzero return
        /// means success. A zero return or any exception gives an empty string, so callers cannot
        /// tell a failure from an empty value.
        /// </summary>
        public static string GetSystemInfo(int idd)
        {
            try
            {
                // Create the object
                StringBuilder strBuilder = new StringBuilder(256);
                if (SystemParametersInfoString(idd,
                          strBuilder.Capacity, strBuilder, 0) != 0)
                    return strBuilder.ToString();
            }
            catch { }
            return "";
        }
        #endregion

        /// <summary>
        /// The three values are joined by " - ". A failed lookup leaves an empty piece, for example
        /// "X -  - Y" when the platform name is unavailable.
        /// </summary>
        private string GetDeviceInfo()
        {
            return string.Format("{0} - {1} - {2}", 
                GetSystemInfo(SPI_GETOEMINFO),
                GetSystemInfo(SPI_GETPLATFORMNAME),
                GetSystemInfo(SPI_GETPLATFORMMANUFACTURER));
        }

        private string GetClientVersion()
        {
            var version = Assembly.GetExecutingAssembly().GetName().Version;
            return string.Format("{0}.{1}.{2}.{3}", version.Major, version.Minor, version.Build, version.Revision);
        }

        private DateTime ConvertDateTime(DateTime dateTime, string destTimeZoneName)
        {
            // Without a target zone name, the time is returned in UTC.
            if (string.IsNullOrEmpty(destTimeZoneName))
                return dateTime.ToUniversalTime();

            // The time-zone files are loaded only on the first call that names a zone; later calls
            // reuse the loaded database.
            if (!PublicDomain.ZoneInfo.Database.IsTimeZonesLoaded)
            {
                PublicDomain.ZoneInfo.Database.LoadFiles(MNPlatform.Inst.SystemFileHelper.GetFullPath("Resources/TimeZone/tzdata"));
            }

            var destTimeZone = PublicDomain.ZoneInfo.Database.GetZone(destTimeZoneName);

            // ToUniversalTime treats a time of unspecified kind as local. The zone's rules are
            // then applied to the UTC value to get the destination time.
            var utcTime = dateTime.ToUniversalTime();
            var destTime = destTimeZone.ConvertToLocal(utcTime);

            return destTime;
        }
    }
}

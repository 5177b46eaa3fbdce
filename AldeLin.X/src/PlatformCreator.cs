/*
 * Connects the shared MNPlatform singleton to this app's concrete services, and supplies location
 * and geocoding lookups for it. The shorter Create overload forwards to the full one with no debug
 * logger. The full overload fills in defaults for a missing HTTP caller, barcode reader list or JS
 * engine factory, then hands everything to MNPlatform.Create as instances or deferred lambdas, and
 * finally applies the log level. The static helpers read MNPlatform.Inst, so they only work once
 * Create has run. Location lookups first secure the location permission, blocking a background
 * caller until the main thread has answered the request.
 */
using AldeLin.Barcode;
using AldeLin.GPSTracking;
using AldeLin.Offline;
using AldeLin.Utils;
using AldeLin.WebService;
using System;
using System.Collections.Generic;
using System.Reflection;
using AldeLin.Printer;
using AldeLin.Login;
using System.Linq;
using AldeLin.Utils.ModalMenu;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms.Maps;
using System.Threading;
using static Xamarin.Essentials.Permissions;
using AldeLin.Card;
using AldeLin.Card.Contact;
using AldeLin.Utils.Modal;
using AldeLin.Card.Signature;
using AldeLin.PushNotification;
using AldeLin.Utils.UI;
using AldeLin.X.Platform.Utils;
using AldeLin.Database;
using AldeLin.Common.Utils;
using AldeLin.Calendar;
using AldeLin.ViewModelController;

namespace AldeLin
{
    public class PlatformCreator
    {
        /// <summary>
        /// Built in Create and read by the play-sound lambda each time a sound plays, so the lambda
        /// always uses the helper from the latest Create call.
        /// </summary>
        private SoundHelper _SoundHelper;

        /// <summary>
        /// Same as the full overload, but passes null as the debug logger given to the
        /// TraceHandler.
        /// </summary>
        public void Create(MNPlatformType platformType, MNPlatformBehavior behavior, string deviceInfo, Func<LoginConfiguration, IADAuthenticator> createADAuthenticatorFunc, Action<Action> beginInvoke, Action<object, NavigationViewType, object, Action> navigate, IExtraActionHelper extraActionHelper, ModalDialogHandlerBase modalDialogHandler, ModalMenuHandlerBase modalMenuHandler, IViewFactory viewFactory, Card.Contact.ContactImportExportHelperBase contactImportExportHelper, IMessageBoxHelper messageBoxHelper, ISystemFileHelper systemFileHelper, IHttpCaller httpCaller, Action goBack, List<IBarcodeReaderHandler> barcodeReaders, string deviceId, IFileOpenSave fileOpenSaveHandler, IToastHelper toastHelper, IPictureImportHandler pictureImportHandler, List<PrinterBase> getAvailableZplPrinters, Func<int, string> getKeyText, GPSTrackingManagerBase gpsTrackingManager, Func<IJSEngine> createJSEngine, string platformVersion, ImageSize imageSizeScale, Action<string, List<Hub>> registerForPushNotifications, Action<string, bool> generateThumbnail, CalendarManagerBase calendarManager, Action<Dictionary<NewColorArea, MNColor>> applyTheme, ISvgConverter svgConverter, Func<bool, IconSizeParams> getIconSizes)
        {
            Create(platformType, behavior, deviceInfo, createADAuthenticatorFunc, beginInvoke, navigate, extraActionHelper, modalDialogHandler, modalMenuHandler, viewFactory, contactImportExportHelper, messageBoxHelper, systemFileHelper, httpCaller, goBack, barcodeReaders, deviceId, fileOpenSaveHandler, toastHelper, pictureImportHandler, getAvailableZplPrinters, getKeyText, gpsTrackingManager, null, createJSEngine, platformVersion, imageSizeScale, registerForPushNotifications, generateThumbnail, calendarManager, applyTheme, svgConverter, getIconSizes);
        }

        public void Create(MNPlatformType platformType, MNPlatformBehavior behavior, string deviceInfo, Func<LoginConfiguration, IADAuthenticator> createADAuthenticatorFunc, Action<Action> beginInvoke, Action<object, NavigationViewType, object, Action> navigate, IExtraActionHelper extraActionHelper, ModalDialogHandlerBase modalDialogHandler, ModalMenuHandlerBase modalMenuHandler, IViewFactory viewFactory, Card.Contact.ContactImportExportHelperBase contactImportExportHelper, IMessageBoxHelper messageBoxHelper, ISystemFileHelper systemFileHelper, IHttpCaller httpCaller, Action goBack, List<IBarcodeReaderHandler> barcodeReaders, string deviceId, IFileOpenSave fileOpenSaveHandler, IToastHelper toastHelper, IPictureImportHandler pictureImportHandler, List<PrinterBase> getAvailableZplPrinters, Func<int, string> getKeyText, GPSTrackingManagerBase gpsTrackingManager, Action<MNLogLevel, string> debugLogger, Func<IJSEngine> createJSEngine, string platformVersion, ImageSize imageSizeScale, Action<string, List<Hub>> registerForPushNotifications, Action<string, bool> generateThumbnail, CalendarManagerBase calendarManager, Action<Dictionary<NewColorArea, MNColor>> applyTheme, ISvgConverter svgConverter, Func<bool, IconSizeParams> getIconSizes)
        {
            // Without a caller, a default HttpCaller is built with a null argument.
            if (httpCaller == null)
            {
                httpCaller = new Platform.WebService.HttpCaller(null);
            }

            // An empty list keeps the barcode reader getter passed below from ever returning null.
            if (barcodeReaders == null)
            {
                barcodeReaders = new List<IBarcodeReaderHandler>();
            }

            _SoundHelper = new SoundHelper();

            // The default factory builds a new JIntEngineWrapper on each call.
            if (createJSEngine == null)
            {
                createJSEngine = () =>
                {
                    return new JIntEngineWrapper();
                };
            };

            // Arguments are positional and must stay in the order MNPlatform.Create declares. Most
            // are lambdas, so captured values such as deviceId and getKeyText are read when
            // called, not now. Sleep blocks the calling thread through Task.Delay(...).Wait(). The
            // type test is true when t1 equals t2 or derives from it; an interface t2 gives false
            // unless equal. Time-zone conversion returns its input unchanged. Geocoding blocks the
            // caller on Task.Run(...).Result and yields null on failure.
            MNPlatform.Create(
                platformType,
                behavior,
                (forSynch, loginConfig) => AldeLin.Database.DatabaseManager.Create(forSynch, loginConfig),
                () => new Database.AppDBManager(),
                loginConfig => new Database.LoginSettingDatabaseManager(loginConfig),
                () => deviceId,
                (loginConfig) => new AldeLin.Utils.FileHelper(systemFileHelper, loginConfig, "sqlite"),
                systemFileHelper,
                messageBoxHelper,
                toastHelper,
                modalDialogHandler,
                modalMenuHandler,
                navigate,
                (frame) => goBack(),
                new MNPlatformThreadFunctions(
                    a => beginInvoke(a),
                    (a, p) => beginInvoke(() => a(p)),
                    func => Task.Run(func),
                    sleep => Task.Delay(TimeSpan.FromMilliseconds(sleep)).Wait(),
                    (ev, timeout) => ev.WaitOne(timeout),
                    () => Environment.CurrentManagedThreadId),
                new Platform.Utils.EncryptionHelper(),
                extraActionHelper,
                () => new MNTimer(),
                pictureImportHandler,
                () => gpsTrackingManager,
                contactImportExportHelper,
                (set) => DeviceDisplay.KeepScreenOn = !set,
                GetApplicationVersion(),
                httpCaller,
                viewFactory,
                () => System.Net.NetworkInformation.NetworkInterface.GetIsNetworkAvailable(),
                () => barcodeReaders,
                () => { },
                new ModalSignatureHandler(),
                (keyCode) => getKeyText(keyCode),
                (t1, t2) => t1 == t2 || t1.GetTypeInfo().IsSubclassOf(t2),
                applyTheme,
                fileOpenSaveHandler,
                (soundType) => { _SoundHelper.PlaySound(soundType); },
                createJSEngine,
                new Common.Utils.About()
                {
                    Platform = platformType.ToString(),
                    ClientVersion = GetApplicationVersion(),
                    DeviceInfo = deviceInfo,
                    PlatformVersion = platformVersion
                },
                (dateTime, destTimeZone) => dateTime,
                new TraceHandler(debugLogger),
                () => { return imageSizeScale; },
                new CompressionHelper(systemFileHelper),
                () => DateTime.Now,
                () => getAvailableZplPrinters,
                (loginConfiguration) => createADAuthenticatorFunc(loginConfiguration),
                (loginConfig, activeLiveDbType, o365AuthResult, serverLocaleId) => new SessionManager(loginConfig, activeLiveDbType, o365AuthResult, serverLocaleId),
                () => new SimpleSingletonInstance<SessionManager>(),
                (loginConfig, logoutHandler, loginSettingDatabaseManager, o365AuthResult, serverLocaleId) => new ServerCaller(loginConfig, logoutHandler, loginSettingDatabaseManager, o365AuthResult, serverLocaleId),
                (isLast) => { return GetCurrentGPSPosition(isLast); },
                (address) => { return Task.Run(async () => await GeocodeAddressAsync(address)).Result; },
                registerForPushNotifications,
                generateThumbnail,
                calendarManager,
                svgConverter,
                getIconSizes,
                () => new IconFactoryReal());
            // Runs after MNPlatform.Create so that MNPlatform.Inst and its new TraceHandler exist;
            // the static TraceHandlerBase.LogLevel is copied onto that handler.
            MNPlatform.Inst.TraceHandler.ChangeLogLevel(TraceHandlerBase.LogLevel);
        }

        public static MNDeviceInformation GetDeviceInformation()
        {
            // Joins platform name and version with a space, for example "Android 11"; the other
            // fields come from About and the device id getter set up in Create.
            return new MNDeviceInformation(string.Format("{0} {1}", MNPlatform.Inst.About.Platform, MNPlatform.Inst.About.PlatformVersion), MNPlatform.Inst.About.DeviceInfo, MNPlatform.Inst.About.ClientVersion, MNPlatform.Inst.GetDeviceId());
        }

        private static string GetApplicationVersion()
        {
            var version = Assembly.GetExecutingAssembly().GetName().Version;
            return version.Major.ToString() + "." + version.Minor.ToString() + "." + version.Build.ToString() + "." + version.Revision.ToString();
        }

        /// <summary>
        /// Blocks on the async lookup through .Result, so its exceptions arrive wrapped in an
        /// AggregateException.
        /// </summary>
        private static GPSTrackingPosition GetCurrentGPSPosition(bool isLast)
        {
            try
            {
                var location = GetLocationAsync(isLast).Result;

                if (location != null)
                {
                    return new GPSTrackingPosition()
                    {
                        Latitude = location.Latitude,
                        Longitude = location.Longitude,
                        Accuracy = location.Accuracy.GetValueOrDefault(),
                        Time = location.Timestamp.DateTime
                    };
                }
            }
            catch (AggregateException ae)
            {
                // A denied permission is unwrapped and rethrown so callers can tell it apart; any
                // other failure, or a null location, ends in a null result.
                if (ae.InnerExceptions[0] is PermissionDeniedException)
                {
                    throw ae.InnerExceptions[0];
                }
            }
            catch (Exception)
            {
            }

            return null;
        }

        /// <summary>
        /// With isLast true the cached last known location is returned, which may be null;
        /// otherwise a fresh high-accuracy fix is requested with a three-second timeout.
        /// </summary>
        private static async Task<Location> GetLocationAsync(bool isLast)
        {
            var status = await CheckAndRequestPermissionAsync(new LocationWhenInUse());

            // Any status other than Granted, such as Denied or Unknown, stops the lookup with
            // PermissionDeniedException.
            if (status != PermissionStatus.Granted)
            {
                throw new PermissionDeniedException();
            }

            if (isLast)
            {
                return await Geolocation.GetLastKnownLocationAsync();
            }
            else
            {
                return await Geolocation.GetLocationAsync(new GeolocationRequest(GeolocationAccuracy.High, TimeSpan.FromSeconds(3)));
            }
        }

        /// <summary>
        /// Returns the current status when already granted, otherwise the status after asking the
        /// user.
        /// </summary>
        private static async Task<PermissionStatus> CheckAndRequestPermissionAsync<T>(T permission) where T : Xamarin.Essentials.Permissions.BasePermission
        {
            var status = await permission.CheckStatusAsync();

            // Always check Status before request. If status is Granted, no need to request.
            if (status != PermissionStatus.Granted)
            {
                // The permission request is run on the main thread; a background caller posts it
                // there and waits.
                if (MainThread.IsMainThread)
                {
                    // Calling async from Main Thread
                    status = await permission.RequestAsync();
                }
                else
                {
                    // Calling async from Background thread
                    var readyEvent = new ManualResetEvent(false);

                    // The async lambda runs as a plain action, so completion is signalled through
                    // the event; if RequestAsync throws, the error is logged and status keeps the
                    // checked value.
                    MNPlatform.Inst.BeginInvoke(async () =>
                    {
                        try
                        {
                            status = await permission.RequestAsync();
                        }
                        catch (Exception ex)
                        {
                            Trace.LogError(ex);
                        }
                        finally
                        {
                            // Set in finally so the waiting thread is released even when the
                            // request fails.
                            readyEvent.Set();
                        }
                    });

                    // Blocks the background thread until the main-thread callback has written
                    // status into the captured variable.
                    readyEvent.WaitOne();
                }
            }

            return status;
        }

        /// <summary>
        /// Uses the first position returned for the address; any exception is logged and the result
        /// is null.
        /// </summary>
        private async Task<MNPosition> GeocodeAddressAsync(string address)
        {
            try
            {
                Geocoder geoCoder = new Geocoder();

                Position position = (await geoCoder.GetPositionsForAddressAsync(address)).FirstOrDefault();

                return new MNPosition()
                {
                    Longitude = position.Longitude,
                    Latitude = position.Latitude
                };
            }
            catch (Exception ex)
            {
                Trace.LogError(ex);
            }

            return null;
        }
    }
}

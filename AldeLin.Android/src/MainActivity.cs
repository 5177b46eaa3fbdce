/*
 * Starts the app: OnCreate initialises Xamarin.Forms and the popup helper, builds the platform
 * with every handler and callback, prepares files, the notification channel and theme colours, and
 * only then builds the login page, its App and controller. Opening any page starts the PagesView
 * activity, with its parameters left in NavigationParamContainer, and GoBack finishes whichever
 * activity is current. Being SingleTop, a running instance receives opened files, calendar links
 * and tapped notifications in OnNewIntent; key events and Back go first to the login view model
 * and the base class.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using AldeLin.And.Native.Pages;
using AldeLin.And.Native.Utils.Modal;
using AldeLin.Calendar;
using AldeLin.Card;
using AldeLin.Common.ViewModelController;
using AldeLin.GPSTracking;
using AldeLin.Login;
using AldeLin.Utils;
using AldeLin.Utils.ModalMenu;
using AldeLin.Utils.UI;
using AldeLin.WebService;
using Xamarin.Forms.Platform.Android;

namespace AldeLin
{
    /// <summary>
    /// The launcher's activity: starts Xamarin.Forms and the platform, then shows the login page
    /// with its controller. Activity results, intents and key events go on to the parts that
    /// handle them.
    /// </summary>
    [Activity(Label = "AldeLin", MainLauncher = true, LaunchMode = Android.Content.PM.LaunchMode.SingleTop)]
    public class MainActivity : MNActivityBase
    {
        private LoginViewModel _LoginViewModel;
        private LoginController _LoginController;

        public App App { get; private set; }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // Must come before any Forms page is created or turned into a native view below.
            Xamarin.Forms.Forms.Init(this, savedInstanceState);
            PopupHelper.Instance.Init(this, savedInstanceState);

            // The arguments are positional, so their order has to match Create. The lambdas run
            // later, when the platform calls them: one authenticator per login configuration, work
            // posted to the UI thread, pages opened through Navigate and closed through GoBack.
            new PlatformCreator().Create(
                MNPlatformType.Android,
                CreateBehavior(),
                Build.Manufacturer + " " + Build.Model,
                loginConfig => new ADAuthenticator(loginConfig.O365TenantID, loginConfig.O365AppID, loginConfig.O365RedirectUri, loginConfig.O365AppIDUri),
                action => Xamarin.Forms.Device.BeginInvokeOnMainThread(action),
                Navigate,
                new ExtraActionHelper(),
                new ModalDialogHandler(),
                new ModalMenuHandler(),
                new ViewFactory(),
                new ContactImportExportHelper(),
                new MessageBoxHelper(),
                new SystemFileHelper(),
                new Platform.WebService.HttpCaller(() => new CustomAndroidClientHandler()),
                GoBack,
                new List<Barcode.IBarcodeReaderHandler> { new Barcode.BarcodeReaderHandlerDeviceSpecific(), new Barcode.BarcodeReaderKeyboardHandlerAndroid(), new Barcode.BarcodeReaderHandlerCamera(), new Barcode.BarcodeReaderHandlerSocketMobile(), new Barcode.BarcodeReaderHandlerEmulation(), new Barcode.BarcodeReaderHandlerNFC(),
                    new RFID.RFIDReaderZebraHandler(), new RFID.RFIDReaderTSLHandlerAndroid(), new RFID.BarcodeReaderHandlerRFIDDeviceSpecific(), new AldeLin.RFID.RFIDReaderHandlerEmulation() },
                Android.Provider.Settings.Secure.GetString(ContentResolver, Android.Provider.Settings.Secure.AndroidId),
                new FileOpenSaveHandler(),
                new ToastHelper(),
                new PictureImportHandler(),
                new List<Printer.PrinterBase> { new Printer.PrinterBluetooth(), new Printer.PrinterNetwork() },
                keyCode => ((Keycode)keyCode).ToString(),
                new GPSTrackingManager(),
                null,
                Build.VERSION.Release,
                ImageSize.Normal,
                (token, hubs) => PushNotification.AndroidPushNotificationHelper.RegisterAndSubscribeToCategories(this, token, hubs),
                (path, isListSize) => Utils.ImageResizer.ResizeImage(path, isListSize),
                new CalendarManager(HandleCalendarPermission),
                colors => Utils.UI.ColorHelper.Instance.SetColors(colors),
                new ConvertSvg(),
                GetIconSizes);
            MNPlatform.Inst.CreateFileHelper(null).Init();
            PushNotification.AndroidPushNotificationHelper.CreateNotificationChannel(this);
            // the theme colours are read when the pages are built
            ThemeManager.Instance.ApplyColors();

            // The page, App and controller are made in this order because the controller needs
            // App.Frame; OnLoaded comes last, once the controller is attached.
            _LoginViewModel = new LoginViewModel();
            var loginPage = new LoginViewForm { BindingContext = _LoginViewModel };
            App = new App(loginPage);
            // ToView turns the Forms page into an Android view for the activity.
            SetContentView(App.MainPage.ToView(this));
            _LoginController = new LoginController(_LoginViewModel, App.Frame);
            _LoginViewModel.OnLoaded();
        }

        private static MNPlatformBehavior CreateBehavior()
        {
            return new MNPlatformBehavior(
                dialingEnabled: () => true,
                showInformationAutomatically: false,
                fullMenuOnPage: false,
                allListToolbarItemVisible: false,
                saveRestoreState: true,
                reopenFailedParents: false,
                pagingType: PagingType.Flat,
                settingNameQueryID: "QUERY_ID",
                defaultBarcodeScannerMode: Barcode.BarcodeScannerMode.DeviceSpecific,
                multilinesOnList: true,
                cacheableImagesEnabled: true,
                canBrowseCustomFiles: true,
                isJSSupported: true,
                isBackgroundSyncEnabled: true,
                isHomeGroupItemSelectable: true,
                isPushNotificationSupported: true,
                isMapViewSupported: true,
                isRFIDViewSupported: true,
                isQuestionaireSupported: true,
                isLoginConfigFromQRCodeSupported: true,
                isCalendarIntegrationSupported: true,
                isPhone: !IsLargeLayout(Application.Context));
        }

        private static IconSizeParams GetIconSizes(bool withDensity)
        {
            // Pixel sizes with density, plain units without. At density 1.5 the home icon is 48
            // and the others 36; at 1.33 a 24 becomes 31.92, truncated to 31.
            float scale = withDensity ? UIHelper.GetDensity() : 1;
            return new IconSizeParams
            {
                IconSizes = new IconSizes
                {
                    HomeIconSize = (int)(32 * scale),
                    HomeCategoryIconSize = (int)(24 * scale),
                    ToolbarIconSize = (int)(24 * scale),
                    PageTitleBarIconSize = (int)(24 * scale),
                    TitleBarIconSize = (int)(24 * scale),
                    CardExtraActionIconSize = (int)(24 * scale),
                    ContentIconSize = (int)(24 * scale),
                    LogoIconSizes = new Dictionary<LogoSize, int> { { LogoSize.Small, (int)(24 * scale) }, { LogoSize.Medium, (int)(32 * scale) }, { LogoSize.Large, (int)(48 * scale) } }
                },
                GetScaleFromFont = fontSize => 1
            };
        }

        /// <summary>
        /// The pages open in their own activity; the navigation's parameter and logout action wait
        /// for it in the parameter container.
        /// </summary>
        private void Navigate(object frame, NavigationViewType type, object param, Action loggedOutAction)
        {
            // Parameters are stored before the activity starts so PagesView finds them; the
            // request code lets the result come back to this activity.
            NavigationParamContainer.Inst.Add(type, param, loggedOutAction);
            StartActivityForResult(new Intent(this, typeof(PagesView)), RequestCode.PAGES_VIEW);
        }

        /// <summary>
        /// Back from the pages: their activity ends and the login page shows again.
        /// </summary>
        private static void GoBack()
        {
            // Finishes whatever activity is on top, not necessarily this one; nothing happens when
            // there is none.
            Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity?.Finish();
        }

        /// <summary>
        /// A configuration file opened with the app is imported; a calendar event's link opens
        /// its card.
        /// </summary>
        protected override void OnNewIntent(Intent intent)
        {
            base.OnNewIntent(intent);
            // Replaces Intent, which otherwise keeps returning the one that first started the
            // activity.
            Intent = intent;
            // Notification taps carry their data in an extra rather than in Data, so they are
            // checked first.
            if (intent.Action == PushNotification.AndroidPushNotificationHelper.ACTION)
            {
                OnPushNotificationClicked(intent.GetStringExtra("extraData"));
                return;
            }
            if (intent.Data == null)
                return;
            if (intent.Data.Scheme == "file" || intent.Data.Scheme == "content")
            {
                // The whole file is copied into memory and rewound to its start before it is
                // handed on; the input stream is closed by the using. A null FileAction leaves it
                // unread.
                var memoryStream = new System.IO.MemoryStream();
                using (var stream = ContentResolver.OpenInputStream(intent.Data))
                    stream.CopyTo(memoryStream);
                memoryStream.Position = 0;
                _LoginViewModel.FileAction?.Invoke(memoryStream);
            }
            else
            {
                // Any other scheme is taken as a calendar link.
                _LoginViewModel.HandleCalendarAction(intent.Data.ToString());
            }
        }

        /// <summary>
        /// A notification tapped while no one is logged in: the one configuration it fits logs in and
        /// runs the notification's command.
        /// </summary>
        private void OnPushNotificationClicked(string extraData)
        {
            PushNotification.NotificationInfo info;
            try
            {
                info = PushNotification.PushNotificationHelper.ParseData(extraData);
            }
            catch (Exception e)
            {
                // A payload that cannot be parsed is logged and reported with a toast, and nothing
                // else happens.
                Utils.Trace.LogError(e);
                MNPlatform.Inst.ToastHelper.Show(AldeLin.Resources.Strings.Strings.PUSH_NOTIFICATION_CAN_NOT_EXECUTED);
                return;
            }
            string configurationName = PushNotification.PushNotificationHelper.GetValidLoginConfigNameToAllowPushNotification(info);
            // Without a configuration name nothing happens.
            if (configurationName != null)
                _LoginController.SelectConfigurationAndLogin(configurationName, info.FieldControl, null);
        }

        protected override bool HandleKeyEvent(MNKeyEventData data)
        {
            // The view model's answer tells the base class whether the key was consumed.
            return _LoginViewModel.HandleKeyEvent(data);
        }

        public override void OnBackPressed()
        {
            // True means the back press was already handled; otherwise Android's default back
            // runs.
            if (HandleOnBackPressed())
                return;
            base.OnBackPressed();
        }
    }
}

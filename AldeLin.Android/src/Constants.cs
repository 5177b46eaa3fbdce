/*
 * Collects the app's fixed text and numbers in one static class: default login values, the key
 * texts under which settings, sync times and versions are stored, the names of configuration pages
 * and server functions, menu identifiers, message fragments and file extensions. Nothing here runs
 * except the building of two arrays. Const values are copied into calling code at compile time, so
 * a changed value takes effect only where that code is rebuilt. Where a member name and its text
 * disagree, the text is what any comparison sees.
 */
namespace AldeLin
{
    public static class Constants
    {        
        /// <summary>
        /// Kept as text, not a number, so a text comparison treats "4.10" and "4.1" as different
        /// values, while as numbers they would be equal.
        /// </summary>
        public const string SCHEMA_VERSION = "4.10";
        public const string USERNAME_DEFAULT_VALUE = "demo_en";
        public const string PASSWORD_DEFAULT_VALUE = "<password>";
        public const bool SSL_DEFAULT_VALUE = false;
        public const string SERVER_DEFAULT_VALUE = "aldelin.lanvarel.example";
        public const string DOMAIN_DEFAULT_VALUE = "aldelin";
        public const string LANGUAGE_DEFAULT_VALUE = "HU";
        public const string COMPANY_DEFAULT_VALUE = "CRONUS Ltd";
        public const string TENANT_DEFAULT_VALUE = "";
        public const string INSTANCE_DEFAULT_VALUE = "AldeLin49";
        public const bool CHECK_VALIDATE_LICENSE = true;
        public const bool SAVE_PASSWORD_DEFAULT_VALUE = true;
        /// <summary>
        /// The two page limits differ only in value, 1000 against 0. The name of the second gives 0
        /// the meaning of no limit, not a limit of zero pages.
        /// </summary>
        public const int DOWNLOADABLE_PAGES_LIMIT = 1000;
        public const int DOWNLOADABLE_PAGES_NO_LIMIT = 0;

        /// <summary>
        /// Both the name and the text end in an underscore, which marks this as the start of a
        /// longer key rather than a whole key, like DB_PREFIX_HIDDENFIELDS further down.
        /// </summary>
        public const string SETTINGS_LAST_SYNC_DATA_ = "SETTINGS_LASTSYNCDATA_";
        public const string SETTINGS_OFFLINE_DATA_DOWNLOADED = "SETTINGS_OFFLINE_DATA_DOWNLOADED";

        /// <summary>
        /// From here on each value is a key text, not a setting value. If entries are stored under
        /// a key, changing its text here leaves those entries under the old text, out of reach
        /// through this constant.
        /// </summary>
        public const string SETTINGS_USERNAME = "UserName";
        public const string SETTINGS_PASSWORD = "Password";
        public const string SETTINGS_SAVE_PASSWORD = "SavePassword";
        public const string SETTINGS_SSL = "UseSSL";
        public const string SETTINGS_SERVER = "Server";
        public const string SETTINGS_DOMAIN = "Domain";
        public const string SETTINGS_COMPANY = "Company";
        public const string SETTINGS_TENANT = "Tenant";
        public const string SETTINGS_INSTANCE = "Instance";
        /// <summary>
        /// This is the only lowercase key text in the group. Keep it as written, because an exact
        /// text comparison would not match "Language".
        /// </summary>
        public const string SETTINGS_LANGUAGE = "language";
        /// <summary>
        /// The member name speaks of a check date, but its text says LastSync.
        /// </summary>
        public const string SETTINGS_LICENSE_LAST_CHECK_DATE = "LicLastSyncDate";
        public const string SETTINGS_LICENSE_LAST_ERROR_DATE = "LicLastErrorDate";
        public const string SETTINGS_LICENSE_LAST_GRACE_PERIOD_ERROR_DATE = "LicLastGracePeriodErrorDate";
        public const string SETTINGS_DEVICE_ID = "DeviceID";
        public const string SETTINGS_CHANGE_LOG_LAST_MODIFIED = "ChangeLogLastModified";
        public const string LICENSE_SERVER_URL = "http://aldelinlicense.webservice.lanvarel.example/AldeLin/AldeLinService.svc";

        //Fields
        public const string FIELD_NAME_TABLENO = "TableNo";
        /// <summary>
        /// Holds the same text as NAV_BOOL_ENG_FILTER_STRING_NO further down, so the two cannot be
        /// told apart by value alone.
        /// </summary>
        public const string FIELD_NAME_NO = "No";
        public const string FIELD_NAME_KEYBYFIELD = "KeyByField";

		//AldeLin standard tables
		public const string PageNoTagName = "Page_No";
        public const string KeyNoTagName = "Key_No";
        public const string AscendingTagName = "Ascending";

        /// <summary>
        /// These are the names of the standard configuration pages. Each one begins with AldeLin,
        /// and only the reports name is plural.
        /// </summary>
        public const string REPORT_PAGE_NAME = "AldeLinReports";
        public const string KEY_PAGE_NAME = "AldeLinKey";
        public const string CONDITION_PAGE_NAME = "AldeLinCondition";
        public const string FIELD_PAGE_NAME = "AldeLinField";
        public const string FILTER_PAGE_NAME = "AldeLinFilter";
        public const string OPERATION_PAGE_NAME = "AldeLinOperation";
        public const string PAGE_PAGE_NAME = "AldeLinPage";
        public const string RELATION_PAGE_NAME = "AldeLinRelation";
        public const string FUNCTIONS_PAGE_NAME = "AldeLinFunctions";

        /// <summary>
        /// Each function constant holds the function's name as plain text. A match depends on the
        /// exact spelling and case of that text, not on the constant's name.
        /// </summary>
        public const string INITIALIZE_CONFIGURATION_FUNCTION = "InitializeConfiguration";

        public const string CHECK_CONFIGURATION = "CheckConfiguration";

        public const string GET_MENU_PICTURE_FUNCTION = "GetMenuPicture";

        /// <summary>
        /// Named for a menu field picture, but its text is GetFunctionPicture.
        /// </summary>
        public const string GET_MENU_FIELD_PICTURE_FUNCTION = "GetFunctionPicture";

        public const string GET_LOGO_PICTURE_FUNCTION = "GetLogoPicture";

        public const string GET_USER_INFO_FUNCTION = "GetUserInfo";

        public const string GET_EXCHANGE_RATES = "GetExchangeRates";

        public const string GET_SERVER_DATE = "GetServerDate";

        public const string GET_PAGE_LAST_MODIFIED = "GetPageLastModified";

        public const string GET_LICENSE_INFO = "GetLicenseInfo";

        public const string SAVE_USER_KEYSELECTION = "SaveUserKeySelection";
        
        public const string SAVE_FLOWFILTER = "SaveFlowFilter";
        
        public const string LOGOUT_FUNCTION = "Logout";

        /// <summary>
        /// Differs from GET_OPTMIZED_JS_TEMPLATE_FUNCTION by one trailing letter, GetJSTemplate
        /// against GetJSTemplates, so the two must be kept apart with care.
        /// </summary>
        public const string GET_JS_TEMPLATE_FUNCTION = "GetJSTemplate";

        public const string GET_VERSION_NAV = "GetVersionNav";

        public const string GET_OPTMIZED_JS_TEMPLATE_FUNCTION = "GetJSTemplates";

        public const string GET_OPTMIZED_CONFIG_BLOBS_FUNCTION = "GetConfigBlobs";

        public const string GET_OPTMIZED_APP_IMAGES_FUNCTION = "GetAppImages";

        public const string GET_SCHEMA_ID_FUNCTION = "GetSchemaID";

        public const string GET_USER_ID_FUNCTION = "GetUserID";

        public const string SETTING_NEXT_FIELD_AFTER_SCAN = "SettingNextFieldAfterScan";
        public const string SETTING_BARCODE_PREFIX = "SettingBarcodePrefix";
        public const string SETTING_BARCODE_POSTFIX = "SettingBarcodePostfix";
        public const string SETTING_BARCODE_SCANNER_MODE = "SettingBarcodeScannerMode";
        /// <summary>
        /// Unlike the barcode keys around it, its text has no Setting prefix.
        /// </summary>
        public const string SETTING_BARCODE_FOCUS_BEHAVIOR = "BarcodeFocusBehavior";
        public const string SETTING_BARCODE_NFC_ENABLED = "SettingBarcodeNfcEnabled";
        public const string SETTING_BARCODE_MAX_TIME_DELTA = "SettingBarcodeMaxTimeDelta";
        public const string SETTING_BARCODE_TRANSLATIONS = "SettingBarcodeTranslations";
        public const string SETTING_BARCODE_SERIAL = "SettingBarcodeSerial";
        public const string SETTING_BARCODE_HID_LANG_ID = "SettingHIDLangId";
        public const string SETTING_BARCODE_POS_ID = "SettingPOSId";

        public const string SETTING_BARCODE_DEVICE_SPEC_ACTION = "SettingBarcodeDeviceSpecAction";
        public const string SETTING_BARCODE_DEVICE_SPEC_CATEGORY = "SettingBarcodeDeviceSpecCategory";
        public const string SETTING_BARCODE_DEVICE_SPEC_DATAID = "SettingBarcodeDeviceSpecDataID";

        /// <summary>
        /// This is the default for the device-specific action key above. Its text is a dotted
        /// lowercase name.
        /// </summary>
        public const string SETTING_BARCODE_DEVICE_SPEC_ACTION_DEFAULT = "hu.lanvarel.aldelin.barcode";
        public const string SETTING_BARCODE_DEVICE_SPEC_CATEGORY_DEFAULT = "";
        public const string SETTING_BARCODE_DEVICE_SPEC_DATAID_DEFAULT = "";


        /// <summary>
        /// A string that holds the digit zero, not an integer, so it is compared as text.
        /// </summary>
        public const string QUERY_ID_DEFAULT_VALUE = "0";

        public const string MENU_ATTENTION = "MENU_ATTENTION";
        public const string MENU_ABOUT = "MENU_ABOUT";
        public const string MENU_SYNC = "MENU_SYNC";
        public const string MENU_GO_OFFLINE = "MENU_GO_OFFLINE";
        public const string MENU_GO_ONLINE = "MENU_GO_ONLINE";
        public const string MENU_ADD_FAVORITE = "MENU_ADD_FAVORITE";
        public const string MENU_REMOVE_FAVORITE = "MENU_REMOVE_FAVORITE";
        /// <summary>
        /// The only menu identifier whose text lacks the MENU_ prefix: its text is just SETTINGS.
        /// </summary>
        public const string MENU_SETTINGS = "SETTINGS";
        public const string MENU_LOGOUT = "MENU_LOGOUT";
        public const string MENU_HELP = "MENU_HELP";

        /// <summary>
        /// Holds only the closing words of a message, with its final period. It can therefore match
        /// only as part of a longer text, never as a whole message.
        /// </summary>
        public const string ERROR_MESSAGE_PART_ALREADY_DELETED = "does not exist.";
        /// <summary>
        /// Unlike the fragment above, this holds a complete sentence, which matches only if the
        /// whole wording agrees.
        /// </summary>
        public const string ERROR_MESSAGE_THERE_ARE_PENDING_UPLOADED_MODIFICATIONS = "Offline Admin Error: There are any pending log entries.";

        public const string DEMO_ATTENTION_ACCEPTED = "DemoAttentionAccepted";

        public const string MENU_NAME_SEARCH_TYPE = "SearchType";

		public const string USER_INFO_KEY_GPS_TRACKING_ENABLED = "GPSTrackingEnabled";
        
        public const string DB_PREFIX_HIDDENFIELDS = "HIDDENFIELDS_";

        public const string SIGNATURE_PATH_PARAM_NAME = "fileName";

        public const string MENU_LOGIN_CONFIGURATION = "LOGIN CONFIGURATIONS";

        public const string OPERATION_FILTER_VALUE_NOW = "NOW";

        public const string SETTINGS_BARCODE_CAMERA_ID = "BarcodeCameraId";
        public const string SETTINGS_SHOW_TOAST_MESSAGES = "ShowToastMessages";

        public const string MENU_SHORTCUT = "MENU_SHORTCUT";
        public const string MENU_ABOUT_THIS_PAGE = "MENU_ABOUT_THIS_PAGE";
        public const string SETTINGS_PLAY_SOUND_ON_MODIFICATION = "PlaySoundOnModification";
		public const string SETTINGS_USE_YOUR_LOCATION = "UseYourLocation";
		public const string SETTINGS_CLOSE_WINDOW_ON_ENTER_ESC = "CloseWindowOnEnterEsc";
		public const string SETTINGS_SHORTCUT_ENABLED = "ShortcutEnabled";
		/// <summary>
		/// These are the defaults for the two keys just above: shortcuts start on, and closing a
		/// window on Enter or Esc starts off.
		/// </summary>
		public const bool SETTINGS_SHORTCUT_ENABLED_DEFAULT = true;
        public const bool SETTINGS_CLOSE_WINDOW_ON_ENTER_ESC_DEFAULT = false;
        public const string SETTINGS_DISABLE_VIRTUAL_KEYBOARD = "DisableVirtualKeyboard";

        /// <summary>
        /// Extensions are stored without a leading dot, so "pdf" rather than ".pdf". Anything that
        /// joins them to a file name has to add the dot.
        /// </summary>
        public const string FILE_EXTENSION_EXCEL = "xls";
        public const string FILE_EXTENSION_EXCEL_2 = "xlsx";
        public const string FILE_EXTENSION_PDF = "pdf";
        public const string FILE_EXTENSION_JPG = "jpg";
        public const string FILE_EXTENSION_JPG_2 = "jpeg";
        public const string FILE_EXTENSION_PNG = "png";
        public const string FILE_EXTENSION_HTML = "html";
        public const string FILE_EXTENSION_XML = "xml";

        public const string FILE_EXTENSION_LOGIN_CONFIG = "mnlc";

        /// <summary>
        /// Declared static readonly because C# does not allow an array as a const. Each array is
        /// built once, when the class is first initialized, and pairs two spellings of one file
        /// type: xls with xlsx here, jpg with jpeg below.
        /// </summary>
        public static readonly string[] FILE_EXTENSIONS_EXCEL = new string[] { FILE_EXTENSION_EXCEL, FILE_EXTENSION_EXCEL_2 };
        public static readonly string[] FILE_EXTENSIONS_JPG = new string[] { FILE_EXTENSION_JPG, FILE_EXTENSION_JPG_2 };

        /// <summary>
        /// Every GENERAL_SETTING_ constant below starts its text with this word followed by an
        /// underscore.
        /// </summary>
        public const string GENERAL_SETTING = "GeneralSetting";
        public const string GENERAL_SETTING_OFFLINE_ADMIN_ENABLED = "GeneralSetting_OfflineAdminEnabled";
        public const string GENERAL_SETTING_GPS_MIN_DISTANCE = "GeneralSetting_GPS_MinimumDistance";
        public const string GENERAL_SETTING_GPS_MIN_TIME_INTERVAL = "GeneralSetting_GPS_MinimumTimeInterval";
        public const string GENERAL_SETTING_GPS_UPLOAD_INTREVAL = "GeneralSetting_GPS_UploadInterval";
        public const string GENERAL_SETTING_BACKGROUND_SYNC = "GeneralSetting_BGSync_Client_Type";
        public const string GENERAL_SETTING_BACKGROUND_INTERVAL = "GeneralSetting_BGSync_Interval";
        public const string GENERAL_SETTING_CONN_STATE_MONITORING_SET_BY_CLIENT = "GeneralSetting_ConnMonitoringSetByClient";
        public const string GENERAL_SETTING_CONN_STATE_MONITORING_INTERVAL = "GeneralSetting_ConnMonitoringInterval";
        /// <summary>
        /// Despite its GENERAL prefix, its text has no GeneralSetting_ start. It is the same text
        /// as SETTING_CONN_STATE_MONITORING_INTERVAL, so both name one entry wherever they are used
        /// as keys.
        /// </summary>
        public const string GENERAL_CURRENT_CONN_STATE_MONITORING_INTERVAL = "ConnMonitoringInterval";
        public const string GENERAL_SETTING_CONN_MODE_SET_BY_CLIENT = "GeneralSetting_ConnModeSetByClient";
        public const string GENERAL_SETTING_CONN_MODE = "GeneralSetting_ConnMode";

        public const string SETTINGS_CURRENT_CONN_MODE = "CurrentConnectionMode";

        public const string USER_INFO_USER_ID = "UserID";


        public const string SETTINGS_PHOTO_SIZE_WIDTH = "SettingsPhotoSizeW";
        public const string SETTINGS_PHOTO_SIZE_HEIGHT = "SettingsPhotoSizeH";
        public const string SETTINGS_SERVER_TIME_ZONE = "ServerTimeZone";
        public const string SETTINGS_SERVER_TIME = "ServerTime";
        public const string SETTINGS_USER_PERS_DATE_FORMAT = "UpDateFormat";
        public const string SETTINGS_USER_PERS_DATE_TIME_FORMAT = "UpDateTimeFormat";
        public const string SETTINGS_USER_PERS_DECIMAL_SEPARATOR = "UpDecimalSeparator";
        public const string SETTINGS_USER_PERS_MESSAGE_PART_ALREADY_DELETED = "UpMessagePartDoesNotExists";
        public const string SETTINGS_USER_PERS_MESSAGE_PART_OTHER_USER_HAS_MODIFIED = "UpMessagePartOtherUser";
        /// <summary>
        /// These are the English words for a boolean filter value, capitalized as shown.
        /// </summary>
        public const string NAV_BOOL_ENG_FILTER_STRING_YES = "Yes";
        public const string NAV_BOOL_ENG_FILTER_STRING_NO = "No";
        public const string SETTINGS_FLOW_FILTER_LAST_UPLOAD_TIME = "FFLastUploadTime";
        public const string SETTINGS_FLOW_FILTER_LAST_REPLAY_TIME = "FFLastReplayTime";
        
        /// <summary>
        /// Three times are kept for user key selections: the last upload, the one before it and the
        /// last replay. The flow filter keys above keep only the last upload and the last replay.
        /// </summary>
        public const string SETTINGS_USER_KEY_SELECTION_LAST_UPLOAD_TIME = "UKSLastUploadTime";
        public const string SETTINGS_USER_KEY_SELECTION_BEFORE_LAST_UPLOAD_TIME = "UKSBeforeLastUploadTime";
        public const string SETTINGS_USER_KEY_SELECTION_LAST_REPLAY_TIME = "UKSLastReplayTime";

        public const string SETTINGS_CHANGELOG_LAST_REPLAY_TIME = "ChangeLogLastReplayTime";

        public const string SETTINGS_DB_VERSION_CARDS = "DbVersionCards";
        public const string SETTINGS_DB_VERSION_GENERAL = "DbVersionGeneral";
        /// <summary>
        /// Versions run 1 through 3 in the order declared, so a numeric comparison follows that
        /// order.
        /// </summary>
        public const int DB_VERSION_1_BACKGROUND_SYNC = 1;
        public const int DB_VERSION_2_PARENT_INFO_TO_CHANGE_LOG = 2;
        public const int DB_VERSION_3_PROMPT_UPDATE = 3;

        public const string SETTINGS_LAST_CARD_IDS_MERGED = "LastCardIdsMerged";

        public const string SETTINGS_ADDON_VERSION_MAJOR = "AddonVersionMajor";
        public const string SETTINGS_ADDON_VERSION_MINOR = "AddonVersionMinor";
        public const string SETTINGS_ADDON_VERSION_REVISION = "AddonVersionRevision";
        public const string SETTINGS_ADDON_VERSION_BUILDNUMBER = "AddonVersionBuildNumber";

        public const string SETTINGS_BACKGROUND_SYNC_ENABLED = "BGSyncEnabled";
        public const bool BACKGROUND_SYNC_ENABLED_DEFAULT = false;
        public const string SETTINGS_BACKGROUND_SYNC_INTERVAL = "BGSyncInterval";
        public const int BACKGROUND_SYNC_INTERVAL_DEFAULT = 5;
        public const string SETTINGS_CHANGELOG_CLEANUP_INTERVAL = "ChangeLogCleanUpInterval";
        public const int CHANGELOG_CLEANUP_INTERVAL_DEFAULT = 10;
        public const string SETTINGS_BACKGROUND_SYNC_LAST_ERROR = "BGSyncLastError";
        public const string SETTINGS_BACKGROUND_SYNC_LAST_ERROR_TYPE = "BGSyncLastErrorType";

        public const string LAST_BACKGROUND_SYNC_TIME = "LastBackgroundSyncTime";

        public const string SETTINGS_APP_ICON_VERSION = "AppIconVersion";

        public const string SETTINGS_SCALE_FACTOR = "ScaleFactor";

        /// <summary>
        /// Same text as GENERAL_CURRENT_CONN_STATE_MONITORING_INTERVAL above.
        /// </summary>
        public const string SETTING_CONN_STATE_MONITORING_INTERVAL = "ConnMonitoringInterval";

        public const string SETTING_O_365_TOKEN = "O365Token";
        public const string SETTING_O_365_USER = "O365User";

        public const string LOGIN_CONFIG_SELECTED_NAME = "LoginConfigSelectedName";

        public const string SETTING_WEAK_USERNAME_ENCRYPTION = "WeakUserNameEncryption";

		/// <summary>
		/// The member name says files, but its text says Images.
		/// </summary>
		public const string CACHEABLE_FILES_LOCATION_INTERNAL = "CacheableImagesLocation";
    }
}

/*
 * Gathers the program's fixed values in one static class: default connection values, the text keys
 * under which settings, menu entries and pages are addressed, file extensions, and a few limits
 * and intervals. Nothing here runs; other code reads these members by name. Most members are
 * const, so their values are copied into each compiled caller, and a changed value takes effect
 * only in callers that are rebuilt. Only the two extension arrays are static readonly fields,
 * created when the class is first used. Lookups and comparisons see the string values, not the
 * identifiers, so renaming an identifier is harmless but editing a value is not.
 */
namespace AldeLin
{
    public static class Constants
    {
        /// <summary>
        /// Kept as text, not a number, so it compares as a string; under an ordinal comparison
        /// "10.0" sorts before "9.0".
        /// </summary>
        public const string SCHEMA_VERSION = "10.0";

        /// <summary>
        /// The doubled backslash is a C# escape, so the runtime value holds a single backslash
        /// between the domain part and the user part.
        /// </summary>
        public const string USERNAME_DEFAULT_VALUE = "sampledomain\\sampleuser_en";
        /// <summary>
        /// Has the same shape as the value above, with a composite-format slot in place of the
        /// suffix; string.Format with "en" yields exactly USERNAME_DEFAULT_VALUE, and with "de" it
        /// yields sampledomain\sampleuser_de.
        /// </summary>
        public const string USERNAME_DEFAULT_VALUE_WITH_PLACEHOLDER = "sampledomain\\sampleuser_{0}";

        public const string PASSWORD_DEFAULT_VALUE = "<PASSWORD>";

        /// <summary>
        /// This default is empty rather than null, unlike COMPANY_ID_DEFAULT_VALUE below, so code
        /// that tests only for null treats the two defaults differently.
        /// </summary>
        public const string DOMAIN_DEFAULT_VALUE = "";
        public const bool SSL_DEFAULT_VALUE = true;
        public const string INSTANCE_DEFAULT_VALUE = "AldeLin100_NUP";
        /// <summary>
        /// A const string may be null, so callers reading this default receive null rather than an
        /// empty string, and any member access on it without a check throws NullReferenceException.
        /// </summary>
        public const string COMPANY_ID_DEFAULT_VALUE = null;
        public const string SERVER_DEFAULT_VALUE = "server.example";
        public const string LANGUAGE_DEFAULT_VALUE = "HU";

        public const string COMPANY_DEFAULT_VALUE = "CRONUS Ltd";
        public const string TENANT_DEFAULT_VALUE = "";

        /// <summary>
        /// Because this flag is const, a branch on it is decided at compile time in each caller,
        /// and the compiler may report the other branch as unreachable.
        /// </summary>
        public const bool CHECK_VALIDATE_LICENSE = true;

        public const string PIN_DEFAULT_VALUE = "";
        public const bool SAVE_PASSWORD_DEFAULT_VALUE = true;

        public const int DOWNLOADABLE_PAGES_LIMIT = 1000;
        /// <summary>
        /// Zero is kept as its own named value apart from the 1000 cap, so a check against zero
        /// stays tied to this definition only when it uses this constant rather than a bare
        /// literal.
        /// </summary>
        public const int DOWNLOADABLE_PAGES_NO_LIMIT = 0;

        /// <summary>
        /// The value ends in an underscore, so appending an identifier directly keeps the parts
        /// apart; appending "42" gives SETTINGS_LASTSYNCDATA_42. The value is spelled differently
        /// from the identifier, so searching by value and by name gives different hits.
        /// </summary>
        public const string SETTINGS_LAST_SYNC_DATA_ = "SETTINGS_LASTSYNCDATA_";
        public const string SETTINGS_OFFLINE_DATA_DOWNLOADED = "SETTINGS_OFFLINE_DATA_DOWNLOADED";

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
        /// Unlike its neighbours, this value is lower case; under a case-sensitive lookup
        /// "language" and "Language" are different keys, so the casing must stay as it is.
        /// </summary>
        public const string SETTINGS_LANGUAGE = "language";
        public const string SETTINGS_LICENSE_LAST_CHECK_DATE = "LicLastSyncDate";
        public const string SETTINGS_LICENSE_LAST_ERROR_DATE = "LicLastErrorDate";
        public const string SETTINGS_LICENSE_LAST_GRACE_PERIOD_ERROR_DATE = "LicLastGracePeriodErrorDate";

        public const string SETTINGS_DEVICE_ID = "DeviceID";

        public const string SETTINGS_CHANGE_LOG_LAST_MODIFIED = "ChangeLogLastModified";

        public const string FIELD_NAME_TABLENO = "TableNo";
        public const string FIELD_NAME_NO = "No";
        public const string FIELD_NAME_KEYBYFIELD = "KeyByField";

        /// <summary>
        /// These tag values use an inner underscore ("Page_No", "Key_No"), unlike the field-name
        /// values just above ("No"), so the two groups cannot be swapped for one another.
        /// </summary>
        public const string PageNoTagName = "Page_No";
        public const string KeyNoTagName = "Key_No";
        public const string AscendingTagName = "Ascending";

        /// <summary>
        /// Every page-name value starts with the same leading text and each one is distinct, so the
        /// full value identifies a single page only by exact text.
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

        public const string ADDITIONAL_CODE_FIELD_PAGE_NAME = "AldeLinAdditionalCodeField";

        public const string SETTING_NEXT_FIELD_AFTER_SCAN = "SettingNextFieldAfterScan";
        public const string SETTING_BARCODE_PREFIX = "SettingBarcodePrefix";
        public const string SETTING_BARCODE_POSTFIX = "SettingBarcodePostfix";

        public const string SETTING_BARCODE_SCANNER_MODE = "SettingBarcodeScannerMode";
        public const string SETTING_BARCODE_FOCUS_BEHAVIOR = "BarcodeFocusBehavior";
        public const string SETTING_BARCODE_NFC_ENABLED = "SettingBarcodeNfcEnabled";
        public const string SETTING_BARCODE_MAX_TIME_DELTA = "SettingBarcodeMaxTimeDelta";
        public const string SETTING_BARCODE_TRANSLATIONS = "SettingBarcodeTranslations";
        public const string SETTING_BARCODE_SERIAL = "SettingBarcodeSerial";
        public const string SETTING_BARCODE_HID_LANG_ID = "SettingHIDLangId";
        public const string SETTING_BARCODE_POS_ID = "SettingPOSId";
        public const string SETTING_BARCODE_EMULATION = "SettingBarcodeEmulation";
        public const string SETTING_RFID_EMULATION = "SettingRFIDEmulation";

        public const string SETTING_BARCODE_DEVICE_SPEC_ACTION = "SettingBarcodeDeviceSpecAction";
        public const string SETTING_BARCODE_DEVICE_SPEC_CATEGORY = "SettingBarcodeDeviceSpecCategory";
        public const string SETTING_BARCODE_DEVICE_SPEC_DATAID = "SettingBarcodeDeviceSpecDataID";

        /// <summary>
        /// Only the action default carries text; the category and data ID defaults below are empty
        /// strings, so a string.IsNullOrEmpty check treats them as unset.
        /// </summary>
        public const string SETTING_BARCODE_DEVICE_SPEC_ACTION_DEFAULT = "hu.lanvarel.aldelin.barcode";
        public const string SETTING_BARCODE_DEVICE_SPEC_CATEGORY_DEFAULT = "";
        public const string SETTING_BARCODE_DEVICE_SPEC_DATAID_DEFAULT = "";

        /// <summary>
        /// These are the RFID counterparts of the three barcode keys above; this class defines no
        /// default values for them.
        /// </summary>
        public const string SETTING_RFID_DEVICE_SPEC_ACTION = "SettingRFIDDeviceSpecAction";
        public const string SETTING_RFID_DEVICE_SPEC_CATEGORY = "SettingRFIDDeviceSpecCategory";
        public const string SETTING_RFID_DEVICE_SPEC_DATAID = "SettingRFIDDeviceSpecDataID";

        /// <summary>
        /// Zero is held as the string "0", so it compares equal only to that exact text, not to the
        /// integer 0 or to "00".
        /// </summary>
        public const string QUERY_ID_DEFAULT_VALUE = "0";

        public const string SETTING_RFID_SCANNER_MODE = "SettingRFIDScannerMode";

        public const string SETTING_RFID_DATALOGIC_DEVICE_NAME = "SettingDatalogicDeviceName";
        public const string SETTING_RFID_DATALOGIC_DEVICE_CONNECTION_STRING = "SettingDatalogicConnectionString";

        /// <summary>
        /// Most menu values repeat their own constant name. MENU_SETTINGS ("SETTINGS") and
        /// MENU_LOGIN_CONFIGURATION, which also contains a space, do not, so matching on a "MENU_"
        /// prefix misses both.
        /// </summary>
        public const string MENU_ATTENTION = "MENU_ATTENTION";

        public const string MENU_ABOUT = "MENU_ABOUT";

        public const string MENU_SYNC = "MENU_SYNC";

        public const string MENU_GO_OFFLINE = "MENU_GO_OFFLINE";

        public const string MENU_GO_ONLINE = "MENU_GO_ONLINE";
        public const string MENU_ADD_FAVORITE = "MENU_ADD_FAVORITE";
        public const string MENU_REMOVE_FAVORITE = "MENU_REMOVE_FAVORITE";
        public const string MENU_SETTINGS = "SETTINGS";
        public const string MENU_LOCK = "MENU_LOCK";
        public const string MENU_LOGOUT = "MENU_LOGOUT";
        public const string MENU_HELP = "MENU_HELP";

        /// <summary>
        /// Holds only the end of a sentence, final period included, so only a contains or ends-with
        /// test against a longer message can match it; equality with a full message cannot.
        /// </summary>
        public const string ERROR_MESSAGE_PART_ALREADY_DELETED = "does not exist.";
        /// <summary>
        /// Full sentence text, so an equality test against another message matches only if every
        /// character, including the final colon-separated wording and period, is identical.
        /// </summary>
        public const string ERROR_MESSAGE_THERE_ARE_PENDING_UPLOADED_MODIFICATIONS = "Offline Admin Error: There are any pending log entries.";

        public const string DEMO_ATTENTION_ACCEPTED = "DemoAttentionAccepted";

        public const string MENU_NAME_SEARCH_TYPE = "SearchType";

        public const string USER_INFO_KEY_GPS_TRACKING_ENABLED = "GPSTrackingEnabled";

        /// <summary>
        /// The underscore at the end lets a suffix be appended directly, as with the other prefix
        /// values in this class.
        /// </summary>
        public const string DB_PREFIX_HIDDENFIELDS = "HIDDENFIELDS_";

        public const string SIGNATURE_PATH_PARAM_NAME = "fileName";

        public const string MENU_LOGIN_CONFIGURATION = "LOGIN CONFIGURATIONS";

        /// <summary>
        /// Upper-case keyword; a case-sensitive comparison does not match "now" or "Now".
        /// </summary>
        public const string OPERATION_FILTER_VALUE_NOW = "NOW";

        public const string SETTINGS_BARCODE_CAMERA_ID = "BarcodeCameraId";

        public const string SETTINGS_SHOW_TOAST_MESSAGES = "ShowToastMessages";

        public const string MENU_SHORTCUT = "MENU_SHORTCUT";

        public const string MENU_ABOUT_THIS_PAGE = "MENU_ABOUT_THIS_PAGE";

        public const string SETTINGS_PLAY_SOUND_ON_MODIFICATION = "PlaySoundOnModification";

        public const string SETTINGS_USE_YOUR_LOCATION = "UseYourLocation";

        public const string SETTINGS_CLOSE_WINDOW_ON_ENTER_ESC = "CloseWindowOnEnterEsc";
        public const string SETTINGS_SHORTCUT_ENABLED = "ShortcutEnabled";
        public const string SETTINGS_PLAY_SOUND_ON_SUCCESS = "PlaySoundOnSuccess";
        public const string SETTINGS_PLAY_SOUND_ON_ERROR = "PlaySoundOnError";
        public const string SETTINGS_PLAY_SOUND_ON_MESSAGE = "PlaySoundOnMessage";

        /// <summary>
        /// The defaults for the shortcut, message-sound and close-on-Enter/Esc keys are all false;
        /// this class defines no defaults for the success-sound and error-sound keys.
        /// </summary>
        public const bool SETTINGS_SHORTCUT_ENABLED_DEFAULT = false;
        public const bool SETTINGS_PLAY_SOUND_MESSAGE_DEFAULT = false;
        public const bool SETTINGS_CLOSE_WINDOW_ON_ENTER_ESC_DEFAULT = false;

        public const string SETTINGS_DISABLE_VIRTUAL_KEYBOARD = "DisableVirtualKeyboard";

        /// <summary>
        /// Extensions are stored without a leading dot, while Path.GetExtension returns one
        /// (".xls"), so the dot must be trimmed or added before the two are compared; string
        /// comparisons are also case-sensitive unless told otherwise.
        /// </summary>
        public const string FILE_EXTENSION_EXCEL = "xls";
        public const string FILE_EXTENSION_EXCEL_2 = "xlsx";
        /// <summary>
        /// Built from the two consts above when the class is first used, so a test for either
        /// spelling can loop over this array instead of naming both values.
        /// </summary>
        public static readonly string[] FILE_EXTENSIONS_EXCEL = new[] { FILE_EXTENSION_EXCEL, FILE_EXTENSION_EXCEL_2 };
        public const string FILE_EXTENSION_PDF = "pdf";
        public const string FILE_EXTENSION_JPG = "jpg";
        public const string FILE_EXTENSION_JPG_2 = "jpeg";
        /// <summary>
        /// The same pairing for the two JPEG spellings; PNG, PDF and the other types have a single
        /// spelling and no array.
        /// </summary>
        public static readonly string[] FILE_EXTENSIONS_JPG = new[] { FILE_EXTENSION_JPG, FILE_EXTENSION_JPG_2 };
        public const string FILE_EXTENSION_PNG = "png";
        public const string FILE_EXTENSION_HTML = "html";
        public const string FILE_EXTENSION_XML = "xml";
        public const string FILE_EXTENSION_LOGIN_CONFIG = "mnlc";

        public const string GENERAL_SETTING = "GeneralSetting";

        public const string GENERAL_SETTING_OFFLINE_ADMIN_ENABLED = "GeneralSetting_OfflineAdminEnabled";

        /// <summary>
        /// The GPS, background-sync and connection values share the "GeneralSetting_" lead with
        /// GENERAL_SETTING, so a prefix test on GENERAL_SETTING + "_" picks them out.
        /// GENERAL_CURRENT_CONN_STATE_MONITORING_INTERVAL, GENERAL_SETTING_LOCK_WAIT_INTERVAL and
        /// GENERAL_SETTING_IS_PIN_LOGIN_ALLOWED lack that lead in their values.
        /// </summary>
        public const string GENERAL_SETTING_GPS_MIN_DISTANCE = "GeneralSetting_GPS_MinimumDistance";
        public const string GENERAL_SETTING_GPS_MIN_TIME_INTERVAL = "GeneralSetting_GPS_MinimumTimeInterval";
        public const string GENERAL_SETTING_GPS_UPLOAD_INTREVAL = "GeneralSetting_GPS_UploadInterval";

        public const string GENERAL_SETTING_BACKGROUND_SYNC = "GeneralSetting_BGSync_Client_Type";
        public const string GENERAL_SETTING_BACKGROUND_INTERVAL = "GeneralSetting_BGSync_Interval";

        public const string GENERAL_SETTING_CONN_STATE_MONITORING_SET_BY_CLIENT = "GeneralSetting_ConnMonitoringSetByClient";
        public const string GENERAL_SETTING_CONN_STATE_MONITORING_INTERVAL = "GeneralSetting_ConnMonitoringInterval";
        /// <summary>
        /// This has the same value as SETTING_CONN_STATE_MONITORING_INTERVAL further down, so both
        /// identifiers address one and the same key; identical string literals are also interned to
        /// one instance.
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
        /// The value "No" equals FIELD_NAME_NO, so the two cannot be told apart by value even
        /// though they belong to different groups.
        /// </summary>
        public const string NAV_BOOL_ENG_FILTER_STRING_YES = "Yes";
        public const string NAV_BOOL_ENG_FILTER_STRING_NO = "No";

        public const string SETTINGS_FLOW_FILTER_LAST_UPLOAD_TIME = "FFLastUploadTime";
        public const string SETTINGS_FLOW_FILTER_LAST_REPLAY_TIME = "FFLastReplayTime";

        public const string SETTINGS_USER_KEY_SELECTION_LAST_UPLOAD_TIME = "UKSLastUploadTime";
        public const string SETTINGS_USER_KEY_SELECTION_BEFORE_LAST_UPLOAD_TIME = "UKSBeforeLastUploadTime";
        public const string SETTINGS_USER_KEY_SELECTION_LAST_REPLAY_TIME = "UKSLastReplayTime";

        public const string SETTINGS_CHANGELOG_LAST_REPLAY_TIME = "ChangeLogLastReplayTime";

        public const string SETTINGS_DB_VERSION_CARDS = "DbVersionCards";
        public const string SETTINGS_DB_VERSION_GENERAL = "DbVersionGeneral";
        public const string SETTINGS_LAST_CARD_IDS_MERGED = "LastCardIdsMerged";

        /// <summary>
        /// Each part of the version has its own key, so the four parts are written and read
        /// independently rather than as one dotted string.
        /// </summary>
        public const string SETTINGS_ADDON_VERSION_MAJOR = "AddonVersionMajor";
        public const string SETTINGS_ADDON_VERSION_MINOR = "AddonVersionMinor";
        public const string SETTINGS_ADDON_VERSION_REVISION = "AddonVersionRevision";
        public const string SETTINGS_ADDON_VERSION_BUILDNUMBER = "AddonVersionBuildNumber";

        public const string SETTINGS_BACKGROUND_SYNC_ENABLED = "BGSyncEnabled";
        /// <summary>
        /// This default leaves background sync off until the key above is set.
        /// </summary>
        public const bool BACKGROUND_SYNC_ENABLED_DEFAULT = false;

        public const string SETTINGS_BACKGROUND_SYNC_INTERVAL = "BGSyncInterval";
        /// <summary>
        /// A default of 5 for SETTINGS_BACKGROUND_SYNC_INTERVAL; this class states no unit, so the
        /// unit is whatever the reader of that key applies.
        /// </summary>
        public const int BACKGROUND_SYNC_INTERVAL_DEFAULT = 5;

        public const string SETTINGS_CHANGELOG_CLEANUP_INTERVAL = "ChangeLogCleanUpInterval";
        /// <summary>
        /// A default of 10 for SETTINGS_CHANGELOG_CLEANUP_INTERVAL, also with no unit stated here.
        /// </summary>
        public const int CHANGELOG_CLEANUP_INTERVAL_DEFAULT = 10;

        public const string SETTINGS_BACKGROUND_SYNC_LAST_ERROR = "BGSyncLastError";
        public const string SETTINGS_BACKGROUND_SYNC_LAST_ERROR_TYPE = "BGSyncLastErrorType";
        public const string LAST_BACKGROUND_SYNC_TIME = "LastBackgroundSyncTime";

        public const string SETTINGS_APP_ICON_VERSION = "AppIconVersion";

        public const string SETTINGS_SCALE_FACTOR = "ScaleFactor";

        /// <summary>
        /// Shares its value with GENERAL_CURRENT_CONN_STATE_MONITORING_INTERVAL; changing one value
        /// without the other splits what is now a single key into two.
        /// </summary>
        public const string SETTING_CONN_STATE_MONITORING_INTERVAL = "ConnMonitoringInterval";
        public const string SETTING_CONN_STATE_TIMEOUT_INTERVAL = "ConnMonitoringTimeoutInterval";

        public const string SETTING_O_365_TOKEN = "O365Token";
        public const string SETTING_O_365_USER = "O365User";

        public const string LOGIN_CONFIG_SELECTED_NAME = "LoginConfigSelectedName";

        public const string SETTING_WEAK_USERNAME_ENCRYPTION = "WeakUserNameEncryption";

        public const string CACHEABLE_FILES_LOCATION_INTERNAL = "CacheableImagesLocation";

        public const string SETTING_OPENED_HOME_GROUPS = "OpenedHomeGroups";

        public const string SETTING_LOG_LEVEL = "LogLevel";

        public const string SETTINGS_APPSETTING_HASH_SERVER = "AppSettingsHashServer";
        public const string SETTINGS_APPSETTING_HASH_APPROVED = "AppSettingsHashApproved";
        public const string SETTINGS_APPSETTING_NEED_UPLOAD = "AppSettingsNeedUpload";

        public const string SETTINGS_SERVER_FILTER_VERSION = "ServerFilterVersion";

        public const string LAST_GPS_LOCATION = "LastGPSLocation";

        public const string GENERAL_SETTING_BING_MAP_API_KEY = "GeneralSetting_BingMapApiKey";

        public const string GENERAL_SETTING_PUSH_NOT_NAME = "GeneralSetting_Push_Not_Name";
        public const string GENERAL_SETTING_PUSH_NOT_CONN_STRING = "GeneralSetting_Push_Not_Connection_String";
        public const string GENERAL_SETTING_PUSH_NOT_CATEGORIES = "GeneralSetting_Push_Not_Categories";
        public const string PUSH_NOTIFICATION_TOKEN = "PushNotificationToken";

        /// <summary>
        /// Like RFIDVisibility_ and FullScreen_ below, this prefix ends in an underscore, so each
        /// can be joined with a per-item suffix; FullScreen_ plus "7" gives FullScreen_7.
        /// </summary>
        public const string SETTINGS_RSSI_TRESHOLD_VALUE_PREFIX = "RSSITresholdValue_";

        public const string SETTINGS_BARCODE_RFID_ENABLED = "SettingRFIDEnabled";
        public const string SETTINGS_FEATURES = "SettingFeatures";

        public const string SETTINGS_RFID_VISIBILITY_PREFIX = "RFIDVisibility_";
        public const string SETTINGS_FULL_SCREEN_PREFIX = "FullScreen_";

        public const string QUESTIONNAIRE_CHECK_DATE = "QuestionnaireCheckDate";
        public const string QUESTION_ID = "QuestionID";

        public const string SETTING_CALENDAR_INTEGRATION_ENABLED = "CalendarIntegrationEnabled";
        public const string SETTING_IS_CALENDAR_RESET = "IsCalendarReset";

        public const string SETTING_CACHEABLE_FILES_MOVE_NEEDED = "CacheableFilesMoveNeeded";
        public const string SETTING_CARD_GROUP_EXPANDED = "CardGroupExpanded";
        public const string SETTING_LONGER_TOOLBAR_CAPTION = "LongerToolbarCaption";

        public const string SETTINGS_SERVER_LOCAL_ID = "ServerLocaleId";

        public const string SETTINGS_LAST_BUSY_TIME = "LastBusyTime";

        /// <summary>
        /// The value lacks the "GeneralSetting_" lead despite the identifier, so a prefix test on
        /// that lead will not find it.
        /// </summary>
        public const string GENERAL_SETTING_LOCK_WAIT_INTERVAL = "LockWaitInterval";

        public const string PIN_SET_VIEW_SHOWN = "IsPINSetViewShown";
        public const string GENERAL_SETTING_IS_PIN_LOGIN_ALLOWED = "IsPINLoginAllowed";
        public const string PIN_TRY_LEFT = "PinTryLeft";

        public const string SETTINGS_METADATA_HASH_ODATA = "MetadataHashOData";
    }
}

//------------------------------------------------------------------------------
// The strongly typed access to Strings.resx: one property per string, read through
// ResourceManager in the current Culture. Keep it in step with Strings.resx.
//------------------------------------------------------------------------------

using System.Globalization;
using System.Reflection;
using System.Resources;

namespace AldeLin.Resources.Strings
{
    public class Strings
    {
        private static ResourceManager _ResourceManager;

        /// <summary>
        /// The resources are embedded as "AldeLin.Resources.Strings.Strings.resources".
        /// </summary>
        public static ResourceManager ResourceManager
        {
            get
            {
                if (_ResourceManager == null)
                {
                    _ResourceManager = new ResourceManager("AldeLin.Resources.Strings.Strings", typeof(Strings).GetTypeInfo().Assembly);
                }
                return _ResourceManager;
            }
        }

        /// <summary>
        /// Null means the current UI culture.
        /// </summary>
        public static CultureInfo Culture { get; set; }

        /// <summary>Application version</summary>
        public static string ABOUT_APP_VERSION { get { return ResourceManager.GetString("ABOUT_APP_VERSION", Culture); } }

        /// <summary>Copyright</summary>
        public static string ABOUT_COPYRIGHT { get { return ResourceManager.GetString("ABOUT_COPYRIGHT", Culture); } }

        /// <summary>Created by</summary>
        public static string ABOUT_CREATED_BY { get { return ResourceManager.GetString("ABOUT_CREATED_BY", Culture); } }

        /// <summary>Lanvarel</summary>
        public static string ABOUT_LANVAREL { get { return ResourceManager.GetString("ABOUT_LANVAREL", Culture); } }

        /// <summary>Licence</summary>
        public static string ABOUT_LICENCE_BUTTON { get { return ResourceManager.GetString("ABOUT_LICENCE_BUTTON", Culture); } }

        /// <summary>More information</summary>
        public static string ABOUT_MORE_INFO { get { return ResourceManager.GetString("ABOUT_MORE_INFO", Culture); } }

        /// <summary>Object ID</summary>
        public static string ABOUT_OBJECT_ID { get { return ResourceManager.GetString("ABOUT_OBJECT_ID", Culture); } }

        /// <summary>All rights reserved.</summary>
        public static string ABOUT_RIGHTS { get { return ResourceManager.GetString("ABOUT_RIGHTS", Culture); } }

        /// <summary>Schema version</summary>
        public static string ABOUT_SCHEMA_VERSION { get { return ResourceManager.GetString("ABOUT_SCHEMA_VERSION", Culture); } }

        /// <summary>Service name</summary>
        public static string ABOUT_SERVICENAME { get { return ResourceManager.GetString("ABOUT_SERVICENAME", Culture); } }

        /// <summary>About this page</summary>
        public static string ABOUT_THIS_PAGE { get { return ResourceManager.GetString("ABOUT_THIS_PAGE", Culture); } }

        /// <summary>Web service URL</summary>
        public static string ABOUT_WEBSERVICE_URL { get { return ResourceManager.GetString("ABOUT_WEBSERVICE_URL", Culture); } }

        /// <summary>Apply</summary>
        public static string APPLY_BUTTON_TEXT { get { return ResourceManager.GetString("APPLY_BUTTON_TEXT", Culture); } }

        /// <summary>Load app settings from file</summary>
        public static string APPSETTINGS_LOAD_FROM_FILE { get { return ResourceManager.GetString("APPSETTINGS_LOAD_FROM_FILE", Culture); } }

        /// <summary>Load app settings from server</summary>
        public static string APPSETTINGS_LOAD_FROM_SERVER { get { return ResourceManager.GetString("APPSETTINGS_LOAD_FROM_SERVER", Culture); } }

        /// <summary>Save app settings to file</summary>
        public static string APPSETTINGS_SAVE_TO_FILE { get { return ResourceManager.GetString("APPSETTINGS_SAVE_TO_FILE", Culture); } }

        /// <summary>Save app settings to server</summary>
        public static string APPSETTINGS_SAVE_TO_SERVER { get { return ResourceManager.GetString("APPSETTINGS_SAVE_TO_SERVER", Culture); } }

        /// <summary>Load default app settings</summary>
        public static string APP_SETTINGS_LOAD_FROM_DEFAULT { get { return ResourceManager.GetString("APP_SETTINGS_LOAD_FROM_DEFAULT", Culture); } }

        /// <summary>Save as default app settings</summary>
        public static string APP_SETTINGS_SAVE_AS_DEFAULT { get { return ResourceManager.GetString("APP_SETTINGS_SAVE_AS_DEFAULT", Culture); } }

        /// <summary>Which image size do you want to upload?</summary>
        public static string ASK_IMAGE_SIZE { get { return ResourceManager.GetString("ASK_IMAGE_SIZE", Culture); } }

        /// <summary>Ask later</summary>
        public static string ASK_LATER { get { return ResourceManager.GetString("ASK_LATER", Culture); } }

        /// <summary>Do not show this again</summary>
        public static string ATTENTION_DO_NOT_SHOW_AGAIN { get { return ResourceManager.GetString("ATTENTION_DO_NOT_SHOW_AGAIN", Culture); } }

        /// <summary>E-mail</summary>
        public static string ATTENTION_EMAIL { get { return ResourceManager.GetString("ATTENTION_EMAIL", Culture); } }

        /// <summary>You are connected to the demo server.</summary>
        public static string ATTENTION_MEDIUM { get { return ResourceManager.GetString("ATTENTION_MEDIUM", Culture); } }

        /// <summary>More information</summary>
        public static string ATTENTION_MORE_INFO { get { return ResourceManager.GetString("ATTENTION_MORE_INFO", Culture); } }

        /// <summary>Please contact us to connect to your own server.</summary>
        public static string ATTENTION_POST { get { return ResourceManager.GetString("ATTENTION_POST", Culture); } }

        /// <summary>Attention!</summary>
        public static string ATTENTION_PRE { get { return ResourceManager.GetString("ATTENTION_PRE", Culture); } }

        /// <summary>Do you want to continue?</summary>
        public static string ATTENTION_QUESTION { get { return ResourceManager.GetString("ATTENTION_QUESTION", Culture); } }

        /// <summary>Web</summary>
        public static string ATTENTION_WEB { get { return ResourceManager.GetString("ATTENTION_WEB", Culture); } }

        /// <summary>You have to log in again to use automatic online/offline mode.</summary>
        public static string AUTO_ONLINE_OFFLINE_LOGIN_NEEDED { get { return ResourceManager.GetString("AUTO_ONLINE_OFFLINE_LOGIN_NEEDED", Culture); } }

        /// <summary>The configuration has changed on the server. Please log in again.</summary>
        public static string BACKGROUND_SYNC_CONFIG_CHANGED { get { return ResourceManager.GetString("BACKGROUND_SYNC_CONFIG_CHANGED", Culture); } }

        /// <summary>Background synchronization</summary>
        public static string BACKGROUND_SYNC_ENABLED { get { return ResourceManager.GetString("BACKGROUND_SYNC_ENABLED", Culture); } }

        /// <summary>Background synchronization failed.</summary>
        public static string BACKGROUND_SYNC_ERROR { get { return ResourceManager.GetString("BACKGROUND_SYNC_ERROR", Culture); } }

        /// <summary>Background synchronization interval (sec):</summary>
        public static string BACKGROUND_SYNC_INTERVAL { get { return ResourceManager.GetString("BACKGROUND_SYNC_INTERVAL", Culture); } }

        /// <summary>Background synchronization is in progress.</summary>
        public static string BACKGROUND_SYNC_IN_PROGRESS { get { return ResourceManager.GetString("BACKGROUND_SYNC_IN_PROGRESS", Culture); } }

        /// <summary>Back</summary>
        public static string BACK_BUTTON_TEXT { get { return ResourceManager.GetString("BACK_BUTTON_TEXT", Culture); } }

        /// <summary>The barcode character mode is not configured.</summary>
        public static string BARCODE_CHARACTER_MODE_NOT_CONFIGURED { get { return ResourceManager.GetString("BARCODE_CHARACTER_MODE_NOT_CONFIGURED", Culture); } }

        /// <summary>The barcode character mode is not configured. Do you want to configure it now?</summary>
        public static string BARCODE_CHARACTER_MODE_NOT_CONFIGURED_QUESTION { get { return ResourceManager.GetString("BARCODE_CHARACTER_MODE_NOT_CONFIGURED_QUESTION", Culture); } }

        /// <summary>Barcode</summary>
        public static string BARCODE_EMULATION_ADD_BARCODE_LABEL { get { return ResourceManager.GetString("BARCODE_EMULATION_ADD_BARCODE_LABEL", Culture); } }

        /// <summary>Description</summary>
        public static string BARCODE_EMULATION_ADD_DESCRIPTION { get { return ResourceManager.GetString("BARCODE_EMULATION_ADD_DESCRIPTION", Culture); } }

        /// <summary>Add barcode</summary>
        public static string BARCODE_EMULATION_ADD_TITLE { get { return ResourceManager.GetString("BARCODE_EMULATION_ADD_TITLE", Culture); } }

        /// <summary>Barcodes</summary>
        public static string BARCODE_EMULATION_LIST_TITLE { get { return ResourceManager.GetString("BARCODE_EMULATION_LIST_TITLE", Culture); } }

        /// <summary>Barcode emulation</summary>
        public static string BARCODE_EMULATION_MAIN_MENU_TITLE { get { return ResourceManager.GetString("BARCODE_EMULATION_MAIN_MENU_TITLE", Culture); } }

        /// <summary>Barcode emulation</summary>
        public static string BARCODE_EMULATION_SETTING_TITLE { get { return ResourceManager.GetString("BARCODE_EMULATION_SETTING_TITLE", Culture); } }

        /// <summary>A barcode scanner application is needed. Do you want to install it?</summary>
        public static string BARCODE_INSTALL_MESSAGE { get { return ResourceManager.GetString("BARCODE_INSTALL_MESSAGE", Culture); } }

        /// <summary>Install barcode scanner</summary>
        public static string BARCODE_INSTALL_TITLE { get { return ResourceManager.GetString("BARCODE_INSTALL_TITLE", Culture); } }

        /// <summary>Camera</summary>
        public static string BARCODE_MODE_CAMERA { get { return ResourceManager.GetString("BARCODE_MODE_CAMERA", Culture); } }

        /// <summary>Restart the application to apply the barcode settings.</summary>
        public static string BARCODE_RESTART_NEEDED { get { return ResourceManager.GetString("BARCODE_RESTART_NEEDED", Culture); } }

        /// <summary>The serial barcode mode is not configured. Do you want to configure it now?</summary>
        public static string BARCODE_SERIAL_MODE_NOT_CONFIGURED_QUESTION { get { return ResourceManager.GetString("BARCODE_SERIAL_MODE_NOT_CONFIGURED_QUESTION", Culture); } }

        /// <summary>The barcode configuration test failed.</summary>
        public static string BARCODE_TEST_CONFIGURATION_ERROR { get { return ResourceManager.GetString("BARCODE_TEST_CONFIGURATION_ERROR", Culture); } }

        /// <summary>No</summary>
        public static string BOOL_VISIBLE_FALSE { get { return ResourceManager.GetString("BOOL_VISIBLE_FALSE", Culture); } }

        /// <summary>Yes</summary>
        public static string BOOL_VISIBLE_TRUE { get { return ResourceManager.GetString("BOOL_VISIBLE_TRUE", Culture); } }

        /// <summary>The calendar event cannot be opened.</summary>
        public static string CALENDAR_CAN_NOT_EXECUTED { get { return ResourceManager.GetString("CALENDAR_CAN_NOT_EXECUTED", Culture); } }

        /// <summary>The calendar event belongs to another login configuration.</summary>
        public static string CALENDAR_DIFFERENT_LOGIN { get { return ResourceManager.GetString("CALENDAR_DIFFERENT_LOGIN", Culture); } }

        /// <summary>Please log in to open the calendar event.</summary>
        public static string CALENDAR_PLEASE_LOG_IN { get { return ResourceManager.GetString("CALENDAR_PLEASE_LOG_IN", Culture); } }

        /// <summary>Deleting file...</summary>
        public static string CALL_BLOB_FUNCTION_DELETION_IN_PROGRESS { get { return ResourceManager.GetString("CALL_BLOB_FUNCTION_DELETION_IN_PROGRESS", Culture); } }

        /// <summary>Downloading file...</summary>
        public static string CALL_BLOB_FUNCTION_DOWNLOAD_IN_PROGRESS { get { return ResourceManager.GetString("CALL_BLOB_FUNCTION_DOWNLOAD_IN_PROGRESS", Culture); } }

        /// <summary>Uploading file...</summary>
        public static string CALL_BLOB_FUNCTION_UPLOAD_IN_PROGRESS { get { return ResourceManager.GetString("CALL_BLOB_FUNCTION_UPLOAD_IN_PROGRESS", Culture); } }

        /// <summary>Cancel</summary>
        public static string CANCEL_BUTTON_TEXT { get { return ResourceManager.GetString("CANCEL_BUTTON_TEXT", Culture); } }

        /// <summary>Refresh</summary>
        public static string CARD_REFRESH { get { return ResourceManager.GetString("CARD_REFRESH", Culture); } }

        /// <summary>The card will be refreshed.</summary>
        public static string CARD_WILL_BE_REFRESHED { get { return ResourceManager.GetString("CARD_WILL_BE_REFRESHED", Culture); } }

        /// <summary>Change log clean-up interval (days):</summary>
        public static string CHANGELOG_CLEANUP_INTERVAL { get { return ResourceManager.GetString("CHANGELOG_CLEANUP_INTERVAL", Culture); } }

        /// <summary>New {0}</summary>
        public static string CHANGE_LOG_ITEM_CREATE_SECOND_LINE { get { return ResourceManager.GetString("CHANGE_LOG_ITEM_CREATE_SECOND_LINE", Culture); } }

        /// <summary>Deleted {0}</summary>
        public static string CHANGE_LOG_ITEM_DELETE_SECOND_LINE { get { return ResourceManager.GetString("CHANGE_LOG_ITEM_DELETE_SECOND_LINE", Culture); } }

        /// <summary>Function: {0}</summary>
        public static string CHANGE_LOG_ITEM_FUNCTION_PREFIX { get { return ResourceManager.GetString("CHANGE_LOG_ITEM_FUNCTION_PREFIX", Culture); } }

        /// <summary>Image: {0}</summary>
        public static string CHANGE_LOG_ITEM_IMAGE_PREFIX { get { return ResourceManager.GetString("CHANGE_LOG_ITEM_IMAGE_PREFIX", Culture); } }

        /// <summary>RFID reset</summary>
        public static string CHANGE_LOG_ITEM_RFID_RESET { get { return ResourceManager.GetString("CHANGE_LOG_ITEM_RFID_RESET", Culture); } }

        /// <summary>RFID scan</summary>
        public static string CHANGE_LOG_ITEM_RFID_SCAN { get { return ResourceManager.GetString("CHANGE_LOG_ITEM_RFID_SCAN", Culture); } }

        /// <summary>Close</summary>
        public static string CLOSE_BUTTON_TEXT { get { return ResourceManager.GetString("CLOSE_BUTTON_TEXT", Culture); } }

        /// <summary>Automatic online/offline</summary>
        public static string CONNECTION_MODE_AUTO_ONLINE_OFFLINE { get { return ResourceManager.GetString("CONNECTION_MODE_AUTO_ONLINE_OFFLINE", Culture); } }

        /// <summary>Connection monitoring interval:</summary>
        public static string CONN_MONITORING_INTERVAL { get { return ResourceManager.GetString("CONN_MONITORING_INTERVAL", Culture); } }

        /// <summary>Never</summary>
        public static string CONN_MONITORING_INTERVAL_NEVER { get { return ResourceManager.GetString("CONN_MONITORING_INTERVAL_NEVER", Culture); } }

        /// <summary>Copy</summary>
        public static string COPY_BUTTON_TEXT { get { return ResourceManager.GetString("COPY_BUTTON_TEXT", Culture); } }

        /// <summary>Current</summary>
        public static string CURRENT_BUTTON_TEXT { get { return ResourceManager.GetString("CURRENT_BUTTON_TEXT", Culture); } }

        /// <summary>The map API key is missing.</summary>
        public static string CURRENT_GPS_BING_MAP_APIKEY_MISSING { get { return ResourceManager.GetString("CURRENT_GPS_BING_MAP_APIKEY_MISSING", Culture); } }

        /// <summary>Last location received</summary>
        public static string CURRENT_GPS_LAST_LOCATION_TIME_BEFORE { get { return ResourceManager.GetString("CURRENT_GPS_LAST_LOCATION_TIME_BEFORE", Culture); } }

        /// <summary>The GPS position is not available.</summary>
        public static string CURRENT_GPS_NOT_AVAILABLE { get { return ResourceManager.GetString("CURRENT_GPS_NOT_AVAILABLE", Culture); } }

        /// <summary>Refreshing the GPS position failed.</summary>
        public static string CURRENT_GPS_REFRESH_FAILED { get { return ResourceManager.GetString("CURRENT_GPS_REFRESH_FAILED", Culture); } }

        /// <summary>Current GPS position</summary>
        public static string CURRENT_GPS_TITLE { get { return ResourceManager.GetString("CURRENT_GPS_TITLE", Culture); } }

        /// <summary>Use</summary>
        public static string CURRENT_GPS_USE { get { return ResourceManager.GetString("CURRENT_GPS_USE", Culture); } }

        /// <summary>Delete downloaded files</summary>
        public static string DELETE_CACHEABLE_FILES { get { return ResourceManager.GetString("DELETE_CACHEABLE_FILES", Culture); } }

        /// <summary>The record has been deleted.</summary>
        public static string DELETE_COMPLETED { get { return ResourceManager.GetString("DELETE_COMPLETED", Culture); } }

        /// <summary>Delete flow filters</summary>
        public static string DELETE_FLOW_FILTERS { get { return ResourceManager.GetString("DELETE_FLOW_FILTERS", Culture); } }

        /// <summary>Are you sure you want to delete it?</summary>
        public static string DELETE_QUESTION { get { return ResourceManager.GetString("DELETE_QUESTION", Culture); } }

        /// <summary>Device ID</summary>
        public static string DEVICE_ID { get { return ResourceManager.GetString("DEVICE_ID", Culture); } }

        /// <summary>The imported settings are applied after you log in again.</summary>
        public static string DEVICE_SETTINGS_APPLY_CONFIG_RELOGIN { get { return ResourceManager.GetString("DEVICE_SETTINGS_APPLY_CONFIG_RELOGIN", Culture); } }

        /// <summary>The device settings belong to another login configuration.</summary>
        public static string DEVICE_SETTINGS_CONFIG_MISMATCH { get { return ResourceManager.GetString("DEVICE_SETTINGS_CONFIG_MISMATCH", Culture); } }

        /// <summary>Export device settings</summary>
        public static string DEVICE_SETTINGS_EXPORT { get { return ResourceManager.GetString("DEVICE_SETTINGS_EXPORT", Culture); } }

        /// <summary>Import device settings</summary>
        public static string DEVICE_SETTINGS_IMPORT { get { return ResourceManager.GetString("DEVICE_SETTINGS_IMPORT", Culture); } }

        /// <summary>There are no settings to export.</summary>
        public static string DEVICE_SETTINGS_NO_SETTINGS_TO_EXPORT { get { return ResourceManager.GetString("DEVICE_SETTINGS_NO_SETTINGS_TO_EXPORT", Culture); } }

        /// <summary>There are no settings to import.</summary>
        public static string DEVICE_SETTINGS_NO_SETTINGS_TO_IMPORT { get { return ResourceManager.GetString("DEVICE_SETTINGS_NO_SETTINGS_TO_IMPORT", Culture); } }

        /// <summary>Barcode settings</summary>
        public static string DEVICE_SETTINGS_OPTION_BARCODE_SETTINGS { get { return ResourceManager.GetString("DEVICE_SETTINGS_OPTION_BARCODE_SETTINGS", Culture); } }

        /// <summary>Filter preferences</summary>
        public static string DEVICE_SETTINGS_OPTION_FILTER_PREF { get { return ResourceManager.GetString("DEVICE_SETTINGS_OPTION_FILTER_PREF", Culture); } }

        /// <summary>Navigation bar visibility</summary>
        public static string DEVICE_SETTINGS_OPTION_NAV_BAR_VISIBILITY { get { return ResourceManager.GetString("DEVICE_SETTINGS_OPTION_NAV_BAR_VISIBILITY", Culture); } }

        /// <summary>Shown and hidden fields</summary>
        public static string DEVICE_SETTINGS_OPTION_SHOW_HIDE_FIELDS { get { return ResourceManager.GetString("DEVICE_SETTINGS_OPTION_SHOW_HIDE_FIELDS", Culture); } }

        /// <summary>Details</summary>
        public static string DIALOG_DETAILS { get { return ResourceManager.GetString("DIALOG_DETAILS", Culture); } }

        /// <summary>Downloading files...</summary>
        public static string DOWNLOADING_CACHEABLE_FILES { get { return ResourceManager.GetString("DOWNLOADING_CACHEABLE_FILES", Culture); } }

        /// <summary>Downloading files was cancelled.</summary>
        public static string DOWNLOADING_CACHEABLE_FILES_CANCELLED { get { return ResourceManager.GetString("DOWNLOADING_CACHEABLE_FILES_CANCELLED", Culture); } }

        /// <summary>Collecting files to download...</summary>
        public static string DOWNLOADING_CACHEABLE_FILES_COLLECT_DATA { get { return ResourceManager.GetString("DOWNLOADING_CACHEABLE_FILES_COLLECT_DATA", Culture); } }

        /// <summary>Downloading files has finished.</summary>
        public static string DOWNLOADING_CACHEABLE_FILES_FINISHED { get { return ResourceManager.GetString("DOWNLOADING_CACHEABLE_FILES_FINISHED", Culture); } }

        /// <summary>Downloading images...</summary>
        public static string DOWNLOADING_CACHEABLE_IMAGES { get { return ResourceManager.GetString("DOWNLOADING_CACHEABLE_IMAGES", Culture); } }

        /// <summary>The list is empty.</summary>
        public static string EMPTY_LIST_NOTIFICATION { get { return ResourceManager.GetString("EMPTY_LIST_NOTIFICATION", Culture); } }

        /// <summary>The barcode scanner could not be initialized.</summary>
        public static string ERROR_BARCODE_INITIALIZATION_FAILED { get { return ResourceManager.GetString("ERROR_BARCODE_INITIALIZATION_FAILED", Culture); } }

        /// <summary>The barcode scanner is not supported on this device.</summary>
        public static string ERROR_BARCODE_NOT_SUPPORTED { get { return ResourceManager.GetString("ERROR_BARCODE_NOT_SUPPORTED", Culture); } }

        /// <summary>The scanned barcode does not match the expected format.</summary>
        public static string ERROR_BARCODE_REGEX_NO_MATCH { get { return ResourceManager.GetString("ERROR_BARCODE_REGEX_NO_MATCH", Culture); } }

        /// <summary>The barcode {0} is too long for the field {1} (maximum length: {2}).</summary>
        public static string ERROR_BARCODE_TOO_LONG_FOR_FIELD { get { return ResourceManager.GetString("ERROR_BARCODE_TOO_LONG_FOR_FIELD", Culture); } }

        /// <summary>The file is too big.</summary>
        public static string ERROR_BLOB_TOO_BIG_FILE { get { return ResourceManager.GetString("ERROR_BLOB_TOO_BIG_FILE", Culture); } }

        /// <summary>The record has been deleted by another user.</summary>
        public static string ERROR_CARD_HAS_DELETED_BY_OTHER_USER { get { return ResourceManager.GetString("ERROR_CARD_HAS_DELETED_BY_OTHER_USER", Culture); } }

        /// <summary>The record has been modified by another user.</summary>
        public static string ERROR_CARD_HAS_MODIFIED_BY_OTHER_USER { get { return ResourceManager.GetString("ERROR_CARD_HAS_MODIFIED_BY_OTHER_USER", Culture); } }

        /// <summary>The data does not match the configuration.</summary>
        public static string ERROR_CONFIGURATION_MISMATCH { get { return ResourceManager.GetString("ERROR_CONFIGURATION_MISMATCH", Culture); } }

        /// <summary>Creating the report failed.</summary>
        public static string ERROR_CREATEREPORT_FAILED { get { return ResourceManager.GetString("ERROR_CREATEREPORT_FAILED", Culture); } }

        /// <summary>The name cannot be empty.</summary>
        public static string ERROR_EXPORT_EMPTY_NAME { get { return ResourceManager.GetString("ERROR_EXPORT_EMPTY_NAME", Culture); } }

        /// <summary>The phone number cannot be empty.</summary>
        public static string ERROR_EXPORT_EMPTY_PHONE_NUMBER { get { return ResourceManager.GetString("ERROR_EXPORT_EMPTY_PHONE_NUMBER", Culture); } }

        /// <summary>A contact with this name already exists.</summary>
        public static string ERROR_EXPORT_NAME_ALREADY_EXISTS { get { return ResourceManager.GetString("ERROR_EXPORT_NAME_ALREADY_EXISTS", Culture); } }

        /// <summary>A favorite with this name already exists.</summary>
        public static string ERROR_FAVORITE_ALREADY_EXISTS { get { return ResourceManager.GetString("ERROR_FAVORITE_ALREADY_EXISTS", Culture); } }

        /// <summary>The favorite name cannot be empty.</summary>
        public static string ERROR_FAVORITE_EMPTY_NAME { get { return ResourceManager.GetString("ERROR_FAVORITE_EMPTY_NAME", Culture); } }

        /// <summary>The favorite cannot be opened.</summary>
        public static string ERROR_FAVORITE_NOT_REACHABLE { get { return ResourceManager.GetString("ERROR_FAVORITE_NOT_REACHABLE", Culture); } }

        /// <summary>No application was found to open it.</summary>
        public static string ERROR_INTENT_NOT_FOUND { get { return ResourceManager.GetString("ERROR_INTENT_NOT_FOUND", Culture); } }

        /// <summary>The login configuration name is not valid.</summary>
        public static string ERROR_INVALID_LOGIN_CONFIG_NAME { get { return ResourceManager.GetString("ERROR_INVALID_LOGIN_CONFIG_NAME", Culture); } }

        /// <summary>The number series is not valid.</summary>
        public static string ERROR_INVALID_NO_SERIES { get { return ResourceManager.GetString("ERROR_INVALID_NO_SERIES", Culture); } }

        /// <summary>The record already exists on the device.</summary>
        public static string ERROR_ITEM_ALREADY_EXISTS_IN_CLIENT_DB { get { return ResourceManager.GetString("ERROR_ITEM_ALREADY_EXISTS_IN_CLIENT_DB", Culture); } }

        /// <summary>The relation used by the script is missing.</summary>
        public static string ERROR_JS_MISSING_RELATION { get { return ResourceManager.GetString("ERROR_JS_MISSING_RELATION", Culture); } }

        /// <summary>The relation used by the script is not accessible offline.</summary>
        public static string ERROR_JS_NOT_ACCESSIBLE_RELATION { get { return ResourceManager.GetString("ERROR_JS_NOT_ACCESSIBLE_RELATION", Culture); } }

        /// <summary>Scripts are not available.</summary>
        public static string ERROR_JS_NOT_AVAILABLE { get { return ResourceManager.GetString("ERROR_JS_NOT_AVAILABLE", Culture); } }

        /// <summary>The list is empty.</summary>
        public static string ERROR_LIST_EMPTY { get { return ResourceManager.GetString("ERROR_LIST_EMPTY", Culture); } }

        /// <summary>The user name or password is not correct.</summary>
        public static string ERROR_LOGIN_AUTHENTICATION { get { return ResourceManager.GetString("ERROR_LOGIN_AUTHENTICATION", Culture); } }

        /// <summary>The company must be filled in.</summary>
        public static string ERROR_LOGIN_COMPANY_MANDATORY { get { return ResourceManager.GetString("ERROR_LOGIN_COMPANY_MANDATORY", Culture); } }

        /// <summary>The instance must be filled in.</summary>
        public static string ERROR_LOGIN_INSTANCE_MANDATORY { get { return ResourceManager.GetString("ERROR_LOGIN_INSTANCE_MANDATORY", Culture); } }

        /// <summary>The company does not exist on the server.</summary>
        public static string ERROR_LOGIN_INVALID_COMPANY { get { return ResourceManager.GetString("ERROR_LOGIN_INVALID_COMPANY", Culture); } }

        /// <summary>The company name is not valid.</summary>
        public static string ERROR_LOGIN_INVALID_COMPANY_FORMAT { get { return ResourceManager.GetString("ERROR_LOGIN_INVALID_COMPANY_FORMAT", Culture); } }

        /// <summary>The instance name is not valid.</summary>
        public static string ERROR_LOGIN_INVALID_INSTANCE_FORMAT { get { return ResourceManager.GetString("ERROR_LOGIN_INVALID_INSTANCE_FORMAT", Culture); } }

        /// <summary>The server name is not valid.</summary>
        public static string ERROR_LOGIN_INVALID_SERVER_FORMAT { get { return ResourceManager.GetString("ERROR_LOGIN_INVALID_SERVER_FORMAT", Culture); } }

        /// <summary>The server or the instance is not valid.</summary>
        public static string ERROR_LOGIN_INVALID_SERVER_OR_INSTANCE { get { return ResourceManager.GetString("ERROR_LOGIN_INVALID_SERVER_OR_INSTANCE", Culture); } }

        /// <summary>The login mode has changed. Please log in again.</summary>
        public static string ERROR_LOGIN_MODE_CHANGED { get { return ResourceManager.GetString("ERROR_LOGIN_MODE_CHANGED", Culture); } }

        /// <summary>The Office 365 application ID must be filled in.</summary>
        public static string ERROR_LOGIN_O365_APP_ID_MANDATORY { get { return ResourceManager.GetString("ERROR_LOGIN_O365_APP_ID_MANDATORY", Culture); } }

        /// <summary>The Office 365 application ID URI must be filled in.</summary>
        public static string ERROR_LOGIN_O365_APP_ID_URI_MANDATORY { get { return ResourceManager.GetString("ERROR_LOGIN_O365_APP_ID_URI_MANDATORY", Culture); } }

        /// <summary>The Office 365 PIN must be filled in.</summary>
        public static string ERROR_LOGIN_O365_PIN_MANDATORY { get { return ResourceManager.GetString("ERROR_LOGIN_O365_PIN_MANDATORY", Culture); } }

        /// <summary>The Office 365 redirect URI must be filled in.</summary>
        public static string ERROR_LOGIN_O365_REDIRECT_URI_MANDATORY { get { return ResourceManager.GetString("ERROR_LOGIN_O365_REDIRECT_URI_MANDATORY", Culture); } }

        /// <summary>The Office 365 tenant ID must be filled in.</summary>
        public static string ERROR_LOGIN_O365_TENANT_ID_MANDATORY { get { return ResourceManager.GetString("ERROR_LOGIN_O365_TENANT_ID_MANDATORY", Culture); } }

        /// <summary>The password must be filled in.</summary>
        public static string ERROR_LOGIN_PASSWORD_MANDATORY { get { return ResourceManager.GetString("ERROR_LOGIN_PASSWORD_MANDATORY", Culture); } }

        /// <summary>The server must be filled in.</summary>
        public static string ERROR_LOGIN_SERVER_MANDATORY { get { return ResourceManager.GetString("ERROR_LOGIN_SERVER_MANDATORY", Culture); } }

        /// <summary>The user name must be filled in.</summary>
        public static string ERROR_LOGIN_USERNAME_MANDATORY { get { return ResourceManager.GetString("ERROR_LOGIN_USERNAME_MANDATORY", Culture); } }

        /// <summary>More than one record was found.</summary>
        public static string ERROR_MORE_THAN_1_CARD_IN_GETCARD { get { return ResourceManager.GetString("ERROR_MORE_THAN_1_CARD_IN_GETCARD", Culture); } }

        /// <summary>Deleting {0} failed: {1}</summary>
        public static string ERROR_MULTI_DELETE { get { return ResourceManager.GetString("ERROR_MULTI_DELETE", Culture); } }

        /// <summary>Deleting {0} failed: {1}</summary>
        public static string ERROR_MULTI_DELETE_DO_YOU_WANT_CONTINUE { get { return ResourceManager.GetString("ERROR_MULTI_DELETE_DO_YOU_WANT_CONTINUE", Culture); } }

        /// <summary>The function failed on {0}: {1}</summary>
        public static string ERROR_MULTI_EXECUTION { get { return ResourceManager.GetString("ERROR_MULTI_EXECUTION", Culture); } }

        /// <summary>The function failed on {0}: {1}</summary>
        public static string ERROR_MULTI_EXECUTION_DO_YOU_WANT_CONTINUE { get { return ResourceManager.GetString("ERROR_MULTI_EXECUTION_DO_YOU_WANT_CONTINUE", Culture); } }

        /// <summary>Updating {0} failed: {1}</summary>
        public static string ERROR_MULTI_UPDATE { get { return ResourceManager.GetString("ERROR_MULTI_UPDATE", Culture); } }

        /// <summary>Updating {0} failed: {1}</summary>
        public static string ERROR_MULTI_UPDATE_DO_YOU_WANT_CONTINUE { get { return ResourceManager.GetString("ERROR_MULTI_UPDATE_DO_YOU_WANT_CONTINUE", Culture); } }

        /// <summary>The server expects the {0} protocol, not {1}.</summary>
        public static string ERROR_NAV_PROTOCOL { get { return ResourceManager.GetString("ERROR_NAV_PROTOCOL", Culture); } }

        /// <summary>A login configuration with this name already exists.</summary>
        public static string ERROR_NEW_LOGIN_CONFIG_ALREADY_EXISTS { get { return ResourceManager.GetString("ERROR_NEW_LOGIN_CONFIG_ALREADY_EXISTS", Culture); } }

        /// <summary>The login configuration name cannot be empty.</summary>
        public static string ERROR_NEW_LOGIN_CONFIG_EMPTY_NAME { get { return ResourceManager.GetString("ERROR_NEW_LOGIN_CONFIG_EMPTY_NAME", Culture); } }

        /// <summary>The record was not found.</summary>
        public static string ERROR_NO_CARD_IN_GETCARD { get { return ResourceManager.GetString("ERROR_NO_CARD_IN_GETCARD", Culture); } }

        /// <summary>No file was selected.</summary>
        public static string ERROR_NO_FILE_SPECIFIED { get { return ResourceManager.GetString("ERROR_NO_FILE_SPECIFIED", Culture); } }

        /// <summary>Office 365 authentication failed.</summary>
        public static string ERROR_O365_AUTH_FAILED { get { return ResourceManager.GetString("ERROR_O365_AUTH_FAILED", Culture); } }

        /// <summary>Office 365 authentication failed. Please log in again.</summary>
        public static string ERROR_O365_AUTH_FAILED_RELOGIN { get { return ResourceManager.GetString("ERROR_O365_AUTH_FAILED_RELOGIN", Culture); } }

        /// <summary>The Office 365 PIN is not correct.</summary>
        public static string ERROR_O365_PIN { get { return ResourceManager.GetString("ERROR_O365_PIN", Culture); } }

        /// <summary>The closing function of {0} failed: {1}</summary>
        public static string ERROR_ON_CLOSE_FUNCTION { get { return ResourceManager.GetString("ERROR_ON_CLOSE_FUNCTION", Culture); } }

        /// <summary>The closing function failed: {0}</summary>
        public static string ERROR_ON_CLOSE_FUNCTION_BY_LIST_ITEM { get { return ResourceManager.GetString("ERROR_ON_CLOSE_FUNCTION_BY_LIST_ITEM", Culture); } }

        /// <summary>No record was found for the scanned barcode.</summary>
        public static string ERROR_RELATED_BARCODE_NOT_FOUND { get { return ResourceManager.GetString("ERROR_RELATED_BARCODE_NOT_FOUND", Culture); } }

        /// <summary>The filters of page {0} ({1}) do not match the parameters of report {2} ({3}). Do you want to continue?</summary>
        public static string ERROR_REPORT_PARAMETER_MISMATCH { get { return ResourceManager.GetString("ERROR_REPORT_PARAMETER_MISMATCH", Culture); } }

        /// <summary>The request timed out.</summary>
        public static string ERROR_REQUEST_TIMED_OUT { get { return ResourceManager.GetString("ERROR_REQUEST_TIMED_OUT", Culture); } }

        /// <summary>The RFID reader could not be initialized.</summary>
        public static string ERROR_RFID_INITIALIZATION_FAILED { get { return ResourceManager.GetString("ERROR_RFID_INITIALIZATION_FAILED", Culture); } }

        /// <summary>This shortcut is already used on the card.</summary>
        public static string ERROR_SHORTCUT_CARD_ALREADY_EXISTS { get { return ResourceManager.GetString("ERROR_SHORTCUT_CARD_ALREADY_EXISTS", Culture); } }

        /// <summary>This shortcut is already used as a global shortcut.</summary>
        public static string ERROR_SHORTCUT_GLOBAL_ALREADY_EXISTS { get { return ResourceManager.GetString("ERROR_SHORTCUT_GLOBAL_ALREADY_EXISTS", Culture); } }

        /// <summary>This shortcut is already used on the list.</summary>
        public static string ERROR_SHORTCUT_LIST_ALREADY_EXISTS { get { return ResourceManager.GetString("ERROR_SHORTCUT_LIST_ALREADY_EXISTS", Culture); } }

        /// <summary>This shortcut is already used by {0}. Do you want to replace it?</summary>
        public static string ERROR_SHORTCUT_LIST_CARD_ALREADY_EXISTS { get { return ResourceManager.GetString("ERROR_SHORTCUT_LIST_CARD_ALREADY_EXISTS", Culture); } }

        /// <summary>This shortcut is already used on the synchronization page.</summary>
        public static string ERROR_SHORTCUT_SYNCHRONIZATION_ALREADY_EXISTS { get { return ResourceManager.GetString("ERROR_SHORTCUT_SYNCHRONIZATION_ALREADY_EXISTS", Culture); } }

        /// <summary>Error</summary>
        public static string ERROR_TITLE { get { return ResourceManager.GetString("ERROR_TITLE", Culture); } }

        /// <summary>The file is too big.</summary>
        public static string ERROR_TOO_BIG_FILE { get { return ResourceManager.GetString("ERROR_TOO_BIG_FILE", Culture); } }

        /// <summary>This file type cannot be uploaded.</summary>
        public static string ERROR_UPLOAD_WRONG_FILE_TYPE { get { return ResourceManager.GetString("ERROR_UPLOAD_WRONG_FILE_TYPE", Culture); } }

        /// <summary>Export application data</summary>
        public static string EXPORT_APP_DATA { get { return ResourceManager.GetString("EXPORT_APP_DATA", Culture); } }

        /// <summary>The filter name cannot end with "{0}".</summary>
        public static string FILTER_NAME_COULD_NOT_END { get { return ResourceManager.GetString("FILTER_NAME_COULD_NOT_END", Culture); } }

        /// <summary>Keep the existing filter</summary>
        public static string FILTER_SAVE_KEEP_EXISTING { get { return ResourceManager.GetString("FILTER_SAVE_KEEP_EXISTING", Culture); } }

        /// <summary>Default filter:</summary>
        public static string FILTER_SAVING_DEFAULT { get { return ResourceManager.GetString("FILTER_SAVING_DEFAULT", Culture); } }

        /// <summary>Save the current filter under a name.</summary>
        public static string FILTER_SAVING_DESCRIPTION { get { return ResourceManager.GetString("FILTER_SAVING_DESCRIPTION", Culture); } }

        /// <summary>Flow filter</summary>
        public static string FLOW_FILTER { get { return ResourceManager.GetString("FLOW_FILTER", Culture); } }

        /// <summary>The value is not in the correct format.</summary>
        public static string FORMAT_ERROR { get { return ResourceManager.GetString("FORMAT_ERROR", Culture); } }

        /// <summary>The file has been deleted.</summary>
        public static string FUNCTION_BLOB_DELETED { get { return ResourceManager.GetString("FUNCTION_BLOB_DELETED", Culture); } }

        /// <summary>The file has been uploaded.</summary>
        public static string FUNCTION_BLOB_UPLOADED { get { return ResourceManager.GetString("FUNCTION_BLOB_UPLOADED", Culture); } }

        /// <summary>The file has been saved and will be uploaded at the next synchronization.</summary>
        public static string FUNCTION_BLOB_UPLOADED_OFFLINE { get { return ResourceManager.GetString("FUNCTION_BLOB_UPLOADED_OFFLINE", Culture); } }

        /// <summary>Do you want to run {0}?</summary>
        public static string FUNCTION_CALL_QUESTION { get { return ResourceManager.GetString("FUNCTION_CALL_QUESTION", Culture); } }

        /// <summary>Function executed:</summary>
        public static string FUNCTION_EXECUTED { get { return ResourceManager.GetString("FUNCTION_EXECUTED", Culture); } }

        /// <summary>The function has been saved and will run at the next synchronization.</summary>
        public static string FUNCTION_EXECUTED_OFFLINE { get { return ResourceManager.GetString("FUNCTION_EXECUTED_OFFLINE", Culture); } }

        /// <summary>You are here</summary>
        public static string GPS_YOU_ARE_HERE { get { return ResourceManager.GetString("GPS_YOU_ARE_HERE", Culture); } }

        /// <summary>fill in by scanning a barcode</summary>
        public static string HELP_DETAILS_BARCODE { get { return ResourceManager.GetString("HELP_DETAILS_BARCODE", Culture); } }

        /// <summary>Creation:</summary>
        public static string HELP_DETAILS_CREATION_TITLE { get { return ResourceManager.GetString("HELP_DETAILS_CREATION_TITLE", Culture); } }

        /// <summary>unsaved changes</summary>
        public static string HELP_DETAILS_EDIT { get { return ResourceManager.GetString("HELP_DETAILS_EDIT", Culture); } }

        /// <summary>Edit: short click</summary>
        public static string HELP_DETAILS_EDIT_TITLE { get { return ResourceManager.GetString("HELP_DETAILS_EDIT_TITLE", Culture); } }

        /// <summary>call the number</summary>
        public static string HELP_DETAILS_EXTRA_ACTION_CALL { get { return ResourceManager.GetString("HELP_DETAILS_EXTRA_ACTION_CALL", Culture); } }

        /// <summary>open the Excel document</summary>
        public static string HELP_DETAILS_EXTRA_ACTION_EXCEL { get { return ResourceManager.GetString("HELP_DETAILS_EXTRA_ACTION_EXCEL", Culture); } }

        /// <summary>open the link</summary>
        public static string HELP_DETAILS_EXTRA_ACTION_HYPERLINK { get { return ResourceManager.GetString("HELP_DETAILS_EXTRA_ACTION_HYPERLINK", Culture); } }

        /// <summary>show the image</summary>
        public static string HELP_DETAILS_EXTRA_ACTION_IMAGE { get { return ResourceManager.GetString("HELP_DETAILS_EXTRA_ACTION_IMAGE", Culture); } }

        /// <summary>send an e-mail</summary>
        public static string HELP_DETAILS_EXTRA_ACTION_MAIL { get { return ResourceManager.GetString("HELP_DETAILS_EXTRA_ACTION_MAIL", Culture); } }

        /// <summary>show the address on the map</summary>
        public static string HELP_DETAILS_EXTRA_ACTION_MAP { get { return ResourceManager.GetString("HELP_DETAILS_EXTRA_ACTION_MAP", Culture); } }

        /// <summary>open the related record or list</summary>
        public static string HELP_DETAILS_EXTRA_ACTION_OTHER { get { return ResourceManager.GetString("HELP_DETAILS_EXTRA_ACTION_OTHER", Culture); } }

        /// <summary>Other</summary>
        public static string HELP_DETAILS_EXTRA_ACTION_OTHER_ICONS { get { return ResourceManager.GetString("HELP_DETAILS_EXTRA_ACTION_OTHER_ICONS", Culture); } }

        /// <summary>open the PDF document</summary>
        public static string HELP_DETAILS_EXTRA_ACTION_PDF { get { return ResourceManager.GetString("HELP_DETAILS_EXTRA_ACTION_PDF", Culture); } }

        /// <summary>Extra functions: click the icon</summary>
        public static string HELP_DETAILS_EXTRA_ACTION_TITLE { get { return ResourceManager.GetString("HELP_DETAILS_EXTRA_ACTION_TITLE", Culture); } }

        /// <summary>The card can be added to or removed from the favorites.</summary>
        public static string HELP_DETAILS_FAVORITE_DETAIL_CARD { get { return ResourceManager.GetString("HELP_DETAILS_FAVORITE_DETAIL_CARD", Culture); } }

        /// <summary>Favorites:</summary>
        public static string HELP_DETAILS_FAVORITE_TEXT { get { return ResourceManager.GetString("HELP_DETAILS_FAVORITE_TEXT", Culture); } }

        /// <summary>fill in the field by scanning; the scan goes to the field that has the barcode focus</summary>
        public static string HELP_DETAILS_FILL_FIELD_BY_BARCODE { get { return ResourceManager.GetString("HELP_DETAILS_FILL_FIELD_BY_BARCODE", Culture); } }

        /// <summary>increase or decrease the value</summary>
        public static string HELP_DETAILS_INCREASE_DECREASE { get { return ResourceManager.GetString("HELP_DETAILS_INCREASE_DECREASE", Culture); } }

        /// <summary>delete the record</summary>
        public static string HELP_DETAILS_MENU_DELETE { get { return ResourceManager.GetString("HELP_DETAILS_MENU_DELETE", Culture); } }

        /// <summary>create or open an Excel document (e.g. an order preview)</summary>
        public static string HELP_DETAILS_MENU_EXCEL { get { return ResourceManager.GetString("HELP_DETAILS_MENU_EXCEL", Culture); } }

        /// <summary>export to the contacts</summary>
        public static string HELP_DETAILS_MENU_EXPORT { get { return ResourceManager.GetString("HELP_DETAILS_MENU_EXPORT", Culture); } }

        /// <summary>run a function (e.g. create an order from a quote)</summary>
        public static string HELP_DETAILS_MENU_FUNCTION { get { return ResourceManager.GetString("HELP_DETAILS_MENU_FUNCTION", Culture); } }

        /// <summary>handle an image attachment (e.g. sign an order)</summary>
        public static string HELP_DETAILS_MENU_IMAGE { get { return ResourceManager.GetString("HELP_DETAILS_MENU_IMAGE", Culture); } }

        /// <summary>import from the contacts</summary>
        public static string HELP_DETAILS_MENU_IMPORT { get { return ResourceManager.GetString("HELP_DETAILS_MENU_IMPORT", Culture); } }

        /// <summary>show the related records in a separate list</summary>
        public static string HELP_DETAILS_MENU_LIST { get { return ResourceManager.GetString("HELP_DETAILS_MENU_LIST", Culture); } }

        /// <summary>create or open a PDF document (e.g. an order preview)</summary>
        public static string HELP_DETAILS_MENU_PDF { get { return ResourceManager.GetString("HELP_DETAILS_MENU_PDF", Culture); } }

        /// <summary>reload the record</summary>
        public static string HELP_DETAILS_MENU_REFRESH { get { return ResourceManager.GetString("HELP_DETAILS_MENU_REFRESH", Culture); } }

        /// <summary>show or hide fields</summary>
        public static string HELP_DETAILS_MENU_SHOWHIDEFIELDS { get { return ResourceManager.GetString("HELP_DETAILS_MENU_SHOWHIDEFIELDS", Culture); } }

        /// <summary>Details</summary>
        public static string HELP_DETAILS_MENU_TITLE { get { return ResourceManager.GetString("HELP_DETAILS_MENU_TITLE", Culture); } }

        /// <summary>open the first record</summary>
        public static string HELP_DETAILS_NAVIGATION_FIRST { get { return ResourceManager.GetString("HELP_DETAILS_NAVIGATION_FIRST", Culture); } }

        /// <summary>open the last record</summary>
        public static string HELP_DETAILS_NAVIGATION_LAST { get { return ResourceManager.GetString("HELP_DETAILS_NAVIGATION_LAST", Culture); } }

        /// <summary>open the next record</summary>
        public static string HELP_DETAILS_NAVIGATION_NEXT { get { return ResourceManager.GetString("HELP_DETAILS_NAVIGATION_NEXT", Culture); } }

        /// <summary>open the previous record</summary>
        public static string HELP_DETAILS_NAVIGATION_PREVIOUS { get { return ResourceManager.GetString("HELP_DETAILS_NAVIGATION_PREVIOUS", Culture); } }

        /// <summary>Navigation toolbar:</summary>
        public static string HELP_DETAILS_NAVIGATION_TOOLBAR { get { return ResourceManager.GetString("HELP_DETAILS_NAVIGATION_TOOLBAR", Culture); } }

        /// <summary>The navigation toolbar steps through the records of the parent list.</summary>
        public static string HELP_DETAILS_NAVIGATION_TOOLBAR_TEXT { get { return ResourceManager.GetString("HELP_DETAILS_NAVIGATION_TOOLBAR_TEXT", Culture); } }

        /// <summary>the field is being changed</summary>
        public static string HELP_DETAILS_PROGRESSBAR { get { return ResourceManager.GetString("HELP_DETAILS_PROGRESSBAR", Culture); } }

        /// <summary>Fields with red labels must be filled in before the record is created.</summary>
        public static string HELP_DETAILS_REQUIREINSERT_DETAIL { get { return ResourceManager.GetString("HELP_DETAILS_REQUIREINSERT_DETAIL", Culture); } }

        /// <summary>red labels</summary>
        public static string HELP_DETAILS_REQUIREINSERT_LABEL_TEXT { get { return ResourceManager.GetString("HELP_DETAILS_REQUIREINSERT_LABEL_TEXT", Culture); } }

        /// <summary>show or hide the navigation toolbar</summary>
        public static string HELP_DETAILS_SHOW_HIDE_NAVIGATION_TOOLBAR { get { return ResourceManager.GetString("HELP_DETAILS_SHOW_HIDE_NAVIGATION_TOOLBAR", Culture); } }

        /// <summary>The list can be added to or removed from the favorites together with its filters.</summary>
        public static string HELP_FAVORITE_LIST { get { return ResourceManager.GetString("HELP_FAVORITE_LIST", Culture); } }

        /// <summary>The report can be added to or removed from the favorites.</summary>
        public static string HELP_FAVORITE_REPORT { get { return ResourceManager.GetString("HELP_FAVORITE_REPORT", Culture); } }

        /// <summary>match any part of the field</summary>
        public static string HELP_FILTER_ANY_MATCH { get { return ResourceManager.GetString("HELP_FILTER_ANY_MATCH", Culture); } }

        /// <summary>fill in by scanning a barcode</summary>
        public static string HELP_FILTER_BARCODE { get { return ResourceManager.GetString("HELP_FILTER_BARCODE", Culture); } }

        /// <summary>match the beginning of the field</summary>
        public static string HELP_FILTER_BEGIN_MATCH { get { return ResourceManager.GetString("HELP_FILTER_BEGIN_MATCH", Culture); } }

        /// <summary>turn the filter on or off</summary>
        public static string HELP_FILTER_ENABLE_DISABLE { get { return ResourceManager.GetString("HELP_FILTER_ENABLE_DISABLE", Culture); } }

        /// <summary>match the whole field</summary>
        public static string HELP_FILTER_FULL_MATCH { get { return ResourceManager.GetString("HELP_FILTER_FULL_MATCH", Culture); } }

        /// <summary>pick a value (date, option and so on)</summary>
        public static string HELP_FILTER_POP_UP { get { return ResourceManager.GetString("HELP_FILTER_POP_UP", Culture); } }

        /// <summary>Filter options:</summary>
        public static string HELP_FILTER_SPEC { get { return ResourceManager.GetString("HELP_FILTER_SPEC", Culture); } }

        /// <summary>Filters can use the special characters of the ERP filters (for example .. &gt; &lt; = | &amp; * ?).</summary>
        public static string HELP_FILTER_TEXT { get { return ResourceManager.GetString("HELP_FILTER_TEXT", Culture); } }

        /// <summary>create a new record</summary>
        public static string HELP_LIST_ADD { get { return ResourceManager.GetString("HELP_LIST_ADD", Culture); } }

        /// <summary>filter by barcode; the scanned barcode goes to the field that has the barcode focus</summary>
        public static string HELP_LIST_ADD_FILTER_BY_BARCODE { get { return ResourceManager.GetString("HELP_LIST_ADD_FILTER_BY_BARCODE", Culture); } }

        /// <summary>set up filters</summary>
        public static string HELP_LIST_FILTER { get { return ResourceManager.GetString("HELP_LIST_FILTER", Culture); } }

        /// <summary>show only your own records by salesperson code (on/off)</summary>
        public static string HELP_LIST_SALESPERSON { get { return ResourceManager.GetString("HELP_LIST_SALESPERSON", Culture); } }

        /// <summary>refresh</summary>
        public static string HELP_LIST_SEARCH { get { return ResourceManager.GetString("HELP_LIST_SEARCH", Culture); } }

        /// <summary>set the sorting</summary>
        public static string HELP_LIST_SORT { get { return ResourceManager.GetString("HELP_LIST_SORT", Culture); } }

        /// <summary>List options:</summary>
        public static string HELP_LIST_SPEC { get { return ResourceManager.GetString("HELP_LIST_SPEC", Culture); } }

        /// <summary>The company in the ERP system.</summary>
        public static string HELP_LOGIN_COMPANY { get { return ResourceManager.GetString("HELP_LOGIN_COMPANY", Culture); } }

        /// <summary>The name of this login configuration.</summary>
        public static string HELP_LOGIN_CONFIG_NAME { get { return ResourceManager.GetString("HELP_LOGIN_CONFIG_NAME", Culture); } }

        /// <summary>The Windows domain of the user, if needed.</summary>
        public static string HELP_LOGIN_DOMAIN { get { return ResourceManager.GetString("HELP_LOGIN_DOMAIN", Culture); } }

        /// <summary>The name of the ERP server instance.</summary>
        public static string HELP_LOGIN_INSTANCE { get { return ResourceManager.GetString("HELP_LOGIN_INSTANCE", Culture); } }

        /// <summary>The password of the user.</summary>
        public static string HELP_LOGIN_PASSWORD { get { return ResourceManager.GetString("HELP_LOGIN_PASSWORD", Culture); } }

        /// <summary>Keep the password on the device.</summary>
        public static string HELP_LOGIN_SAVE_PASSWORD { get { return ResourceManager.GetString("HELP_LOGIN_SAVE_PASSWORD", Culture); } }

        /// <summary>The address of the ERP server, with the port if needed.</summary>
        public static string HELP_LOGIN_SERVER { get { return ResourceManager.GetString("HELP_LOGIN_SERVER", Culture); } }

        /// <summary>Connect through a secure (HTTPS) connection.</summary>
        public static string HELP_LOGIN_SSL { get { return ResourceManager.GetString("HELP_LOGIN_SSL", Culture); } }

        /// <summary>The tenant on a multi-tenant server.</summary>
        public static string HELP_LOGIN_TENANT { get { return ResourceManager.GetString("HELP_LOGIN_TENANT", Culture); } }

        /// <summary>The user name in the ERP system.</summary>
        public static string HELP_LOGIN_USERNAME { get { return ResourceManager.GetString("HELP_LOGIN_USERNAME", Culture); } }

        /// <summary>changed filter</summary>
        public static string HELP_REPORT_FILTER_EDIT { get { return ResourceManager.GetString("HELP_REPORT_FILTER_EDIT", Culture); } }

        /// <summary>Edit filter: short click</summary>
        public static string HELP_REPORT_FILTER_TITLE { get { return ResourceManager.GetString("HELP_REPORT_FILTER_TITLE", Culture); } }

        /// <summary>create the report as an Excel document with the set parameters and filters</summary>
        public static string HELP_REPORT_MENU_EXCEL { get { return ResourceManager.GetString("HELP_REPORT_MENU_EXCEL", Culture); } }

        /// <summary>create the report as a PDF document with the set parameters and filters</summary>
        public static string HELP_REPORT_MENU_PDF { get { return ResourceManager.GetString("HELP_REPORT_MENU_PDF", Culture); } }

        /// <summary>changed parameter</summary>
        public static string HELP_REPORT_PARAM_EDIT { get { return ResourceManager.GetString("HELP_REPORT_PARAM_EDIT", Culture); } }

        /// <summary>Edit parameter: short click</summary>
        public static string HELP_REPORT_PARAM_TITLE { get { return ResourceManager.GetString("HELP_REPORT_PARAM_TITLE", Culture); } }

        /// <summary>Set the parameters and filters of the report, then create it.</summary>
        public static string HELP_REPORT_TEXT { get { return ResourceManager.GetString("HELP_REPORT_TEXT", Culture); } }

        /// <summary>Scan the barcodes shown on the configuration pages one after the other.</summary>
        public static string HELP_SETTINGS_CONFIGURE_CHAR_MODE_TEXT_1 { get { return ResourceManager.GetString("HELP_SETTINGS_CONFIGURE_CHAR_MODE_TEXT_1", Culture); } }

        /// <summary>The application learns from them how the scanner types each character.</summary>
        public static string HELP_SETTINGS_CONFIGURE_CHAR_MODE_TEXT_2 { get { return ResourceManager.GetString("HELP_SETTINGS_CONFIGURE_CHAR_MODE_TEXT_2", Culture); } }

        /// <summary>Configure character mode:</summary>
        public static string HELP_SETTINGS_CONFIGURE_CHAR_MODE_TITLE { get { return ResourceManager.GetString("HELP_SETTINGS_CONFIGURE_CHAR_MODE_TITLE", Culture); } }

        /// <summary>The key that moves the barcode focus.</summary>
        public static string HELP_SETTINGS_NEXT_BACODE_FIELD_TEXT { get { return ResourceManager.GetString("HELP_SETTINGS_NEXT_BACODE_FIELD_TEXT", Culture); } }

        /// <summary>Next barcode field:</summary>
        public static string HELP_SETTINGS_NEXT_BACODE_FIELD_TITLE { get { return ResourceManager.GetString("HELP_SETTINGS_NEXT_BACODE_FIELD_TITLE", Culture); } }

        /// <summary>After a successful scan on a card, the barcode focus moves to the next field.</summary>
        public static string HELP_SETTINGS_NEXT_FIELD_AFTER_SCAN_TEXT { get { return ResourceManager.GetString("HELP_SETTINGS_NEXT_FIELD_AFTER_SCAN_TEXT", Culture); } }

        /// <summary>Next field after scan:</summary>
        public static string HELP_SETTINGS_NEXT_FIELD_AFTER_SCAN_TITLE { get { return ResourceManager.GetString("HELP_SETTINGS_NEXT_FIELD_AFTER_SCAN_TITLE", Culture); } }

        /// <summary>use this mode when the scanner of the device types like a keyboard.</summary>
        public static string HELP_SETTINGS_SCANNERMODE_CHARACTER_TEXT { get { return ResourceManager.GetString("HELP_SETTINGS_SCANNERMODE_CHARACTER_TEXT", Culture); } }

        /// <summary>Character mode:</summary>
        public static string HELP_SETTINGS_SCANNERMODE_CHARACTER_TITLE { get { return ResourceManager.GetString("HELP_SETTINGS_SCANNERMODE_CHARACTER_TITLE", Culture); } }

        /// <summary>the built-in scanner of the device is used. Some devices are not supported.</summary>
        public static string HELP_SETTINGS_SCANNERMODE_DEVICE_SPECIFIC_TEXT { get { return ResourceManager.GetString("HELP_SETTINGS_SCANNERMODE_DEVICE_SPECIFIC_TEXT", Culture); } }

        /// <summary>Device specific scanner mode</summary>
        public static string HELP_SETTINGS_SCANNERMODE_DEVICE_SPECIFIC_TITLE { get { return ResourceManager.GetString("HELP_SETTINGS_SCANNERMODE_DEVICE_SPECIFIC_TITLE", Culture); } }

        /// <summary>no barcode scanner is used.</summary>
        public static string HELP_SETTINGS_SCANNERMODE_OFF_TEXT { get { return ResourceManager.GetString("HELP_SETTINGS_SCANNERMODE_OFF_TEXT", Culture); } }

        /// <summary>Off:</summary>
        public static string HELP_SETTINGS_SCANNERMODE_OFF_TITLE { get { return ResourceManager.GetString("HELP_SETTINGS_SCANNERMODE_OFF_TITLE", Culture); } }

        /// <summary>Barcode scanner mode:</summary>
        public static string HELP_SETTINGS_SCANNERMODE_TITLE { get { return ResourceManager.GetString("HELP_SETTINGS_SCANNERMODE_TITLE", Culture); } }

        /// <summary>Some devices need a key that starts scanning.</summary>
        public static string HELP_SETTINGS_START_SCAN_TEXT { get { return ResourceManager.GetString("HELP_SETTINGS_START_SCAN_TEXT", Culture); } }

        /// <summary>Start scan:</summary>
        public static string HELP_SETTINGS_START_SCAN_TITLE { get { return ResourceManager.GetString("HELP_SETTINGS_START_SCAN_TITLE", Culture); } }

        /// <summary>Synchronization states:</summary>
        public static string HELP_SYNCH_OPERATION_STATES { get { return ResourceManager.GetString("HELP_SYNCH_OPERATION_STATES", Culture); } }

        /// <summary>an error occurred</summary>
        public static string HELP_SYNCH_OPERATION_STATE_ERROR { get { return ResourceManager.GetString("HELP_SYNCH_OPERATION_STATE_ERROR", Culture); } }

        /// <summary>waiting, not uploaded yet</summary>
        public static string HELP_SYNCH_OPERATION_STATE_PENDING { get { return ResourceManager.GetString("HELP_SYNCH_OPERATION_STATE_PENDING", Culture); } }

        /// <summary>reverted change</summary>
        public static string HELP_SYNCH_OPERATION_STATE_REVERTED { get { return ResourceManager.GetString("HELP_SYNCH_OPERATION_STATE_REVERTED", Culture); } }

        /// <summary>uploaded</summary>
        public static string HELP_SYNCH_OPERATION_STATE_SUCCEEDED { get { return ResourceManager.GetString("HELP_SYNCH_OPERATION_STATE_SUCCEEDED", Culture); } }

        /// <summary>needs confirmation</summary>
        public static string HELP_SYNCH_OPERATION_STATE_WARNING { get { return ResourceManager.GetString("HELP_SYNCH_OPERATION_STATE_WARNING", Culture); } }

        /// <summary>show only the waiting changes (on/off)</summary>
        public static string HELP_SYNCH_OPTION_PENDING_ONLY { get { return ResourceManager.GetString("HELP_SYNCH_OPTION_PENDING_ONLY", Culture); } }

        /// <summary>refresh the states of the changes handled by the offline administrator</summary>
        public static string HELP_SYNCH_OPTION_REFRESH { get { return ResourceManager.GetString("HELP_SYNCH_OPTION_REFRESH", Culture); } }

        /// <summary>revert all changes</summary>
        public static string HELP_SYNCH_OPTION_REVERT_ALL { get { return ResourceManager.GetString("HELP_SYNCH_OPTION_REVERT_ALL", Culture); } }

        /// <summary>synchronize: upload the changes to the server</summary>
        public static string HELP_SYNCH_OPTION_SYNCHRONIZE { get { return ResourceManager.GetString("HELP_SYNCH_OPTION_SYNCHRONIZE", Culture); } }

        /// <summary>upload the changes for the offline administrator without checking them</summary>
        public static string HELP_SYNCH_OPTION_UPLOAD { get { return ResourceManager.GetString("HELP_SYNCH_OPTION_UPLOAD", Culture); } }

        /// <summary>Selecting a change that failed to synchronize opens its record.</summary>
        public static string HELP_SYNCH_SELECT_ITEM { get { return ResourceManager.GetString("HELP_SYNCH_SELECT_ITEM", Culture); } }

        /// <summary>Synchronization options:</summary>
        public static string HELP_SYNCH_SYNCH_OPTIONS { get { return ResourceManager.GetString("HELP_SYNCH_SYNCH_OPTIONS", Culture); } }

        /// <summary>Card help</summary>
        public static string HELP_TITLE_CARD { get { return ResourceManager.GetString("HELP_TITLE_CARD", Culture); } }

        /// <summary>List help</summary>
        public static string HELP_TITLE_LIST { get { return ResourceManager.GetString("HELP_TITLE_LIST", Culture); } }

        /// <summary>Report help</summary>
        public static string HELP_TITLE_REPORT { get { return ResourceManager.GetString("HELP_TITLE_REPORT", Culture); } }

        /// <summary>Hide navigation</summary>
        public static string HIDE_NAVIGATION { get { return ResourceManager.GetString("HIDE_NAVIGATION", Culture); } }

        /// <summary>New</summary>
        public static string HOME_MENU_ITEM_PREFIX_FOR_CARD { get { return ResourceManager.GetString("HOME_MENU_ITEM_PREFIX_FOR_CARD", Culture); } }

        /// <summary>Home</summary>
        public static string HOME_TITLE { get { return ResourceManager.GetString("HOME_TITLE", Culture); } }

        /// <summary>Images</summary>
        public static string IMAGE_FILTERS { get { return ResourceManager.GetString("IMAGE_FILTERS", Culture); } }

        /// <summary>Large</summary>
        public static string IMAGE_SIZE_LARGE { get { return ResourceManager.GetString("IMAGE_SIZE_LARGE", Culture); } }

        /// <summary>Medium</summary>
        public static string IMAGE_SIZE_MEDIUM { get { return ResourceManager.GetString("IMAGE_SIZE_MEDIUM", Culture); } }

        /// <summary>Original</summary>
        public static string IMAGE_SIZE_ORIGINAL { get { return ResourceManager.GetString("IMAGE_SIZE_ORIGINAL", Culture); } }

        /// <summary>Small</summary>
        public static string IMAGE_SIZE_SMALL { get { return ResourceManager.GetString("IMAGE_SIZE_SMALL", Culture); } }

        /// <summary>The import failed.</summary>
        public static string IMPORT_FAILED { get { return ResourceManager.GetString("IMPORT_FAILED", Culture); } }

        /// <summary>The limit has been reached.</summary>
        public static string INC_DEC_LIMIT_REACHED { get { return ResourceManager.GetString("INC_DEC_LIMIT_REACHED", Culture); } }

        /// <summary>The PIN is not correct.</summary>
        public static string INVALID_PIN { get { return ResourceManager.GetString("INVALID_PIN", Culture); } }

        /// <summary>The licence check failed.</summary>
        public static string LICENSE_FAILED { get { return ResourceManager.GetString("LICENSE_FAILED", Culture); } }

        /// <summary>The application can be used for {0} more days.</summary>
        public static string LICENSE_FAILED_GRACE_PERIOD { get { return ResourceManager.GetString("LICENSE_FAILED_GRACE_PERIOD", Culture); } }

        /// <summary>Refresh</summary>
        public static string LIST_REFRESH { get { return ResourceManager.GetString("LIST_REFRESH", Culture); } }

        /// <summary>Add</summary>
        public static string LIST_TOOLBAR_TITLE_ADD { get { return ResourceManager.GetString("LIST_TOOLBAR_TITLE_ADD", Culture); } }

        /// <summary>Barcode</summary>
        public static string LIST_TOOLBAR_TITLE_BARCODE { get { return ResourceManager.GetString("LIST_TOOLBAR_TITLE_BARCODE", Culture); } }

        /// <summary>Filter</summary>
        public static string LIST_TOOLBAR_TITLE_FILTER { get { return ResourceManager.GetString("LIST_TOOLBAR_TITLE_FILTER", Culture); } }

        /// <summary>Map</summary>
        public static string LIST_TOOLBAR_TITLE_MAP { get { return ResourceManager.GetString("LIST_TOOLBAR_TITLE_MAP", Culture); } }

        /// <summary>Salesperson</summary>
        public static string LIST_TOOLBAR_TITLE_SALES_PERSON_CODE { get { return ResourceManager.GetString("LIST_TOOLBAR_TITLE_SALES_PERSON_CODE", Culture); } }

        /// <summary>Sorting</summary>
        public static string LIST_TOOLBAR_TITLE_SORTING { get { return ResourceManager.GetString("LIST_TOOLBAR_TITLE_SORTING", Culture); } }

        /// <summary>Unread</summary>
        public static string LIST_TOOLBAR_TITLE_UNREAD { get { return ResourceManager.GetString("LIST_TOOLBAR_TITLE_UNREAD", Culture); } }

        /// <summary>Lock</summary>
        public static string LOCK { get { return ResourceManager.GetString("LOCK", Culture); } }

        /// <summary>Authenticating...</summary>
        public static string LOGIN_AUTHENTICATION { get { return ResourceManager.GetString("LOGIN_AUTHENTICATION", Culture); } }

        /// <summary>Log in</summary>
        public static string LOGIN_BUTTON { get { return ResourceManager.GetString("LOGIN_BUTTON", Culture); } }

        /// <summary>Company:</summary>
        public static string LOGIN_COMPANY { get { return ResourceManager.GetString("LOGIN_COMPANY", Culture); } }

        /// <summary>Saving the login configuration failed.</summary>
        public static string LOGIN_CONFIG_SAVE_FAILED { get { return ResourceManager.GetString("LOGIN_CONFIG_SAVE_FAILED", Culture); } }

        /// <summary>Login configurations</summary>
        public static string LOGIN_CONFIG_TITLE { get { return ResourceManager.GetString("LOGIN_CONFIG_TITLE", Culture); } }

        /// <summary>Domain</summary>
        public static string LOGIN_DOMAIN { get { return ResourceManager.GetString("LOGIN_DOMAIN", Culture); } }

        /// <summary>Downloading printing templates...</summary>
        public static string LOGIN_DOWNLOAD_PRINTING_TEMPLATES { get { return ResourceManager.GetString("LOGIN_DOWNLOAD_PRINTING_TEMPLATES", Culture); } }

        /// <summary>Downloading configuration...</summary>
        public static string LOGIN_DOWNLOAD_SCHEMA { get { return ResourceManager.GetString("LOGIN_DOWNLOAD_SCHEMA", Culture); } }

        /// <summary>Downloading script templates...</summary>
        public static string LOGIN_DOWNLOAD_SCRIPT_TEMPLATES { get { return ResourceManager.GetString("LOGIN_DOWNLOAD_SCRIPT_TEMPLATES", Culture); } }

        /// <summary>Instance:</summary>
        public static string LOGIN_INSTANCE { get { return ResourceManager.GetString("LOGIN_INSTANCE", Culture); } }

        /// <summary>Loading...</summary>
        public static string LOGIN_LOAD { get { return ResourceManager.GetString("LOGIN_LOAD", Culture); } }

        /// <summary>The login parameters have changed. Do you want to save them?</summary>
        public static string LOGIN_PARAMETERS_CHANGED { get { return ResourceManager.GetString("LOGIN_PARAMETERS_CHANGED", Culture); } }

        /// <summary>Password:</summary>
        public static string LOGIN_PASSWORD { get { return ResourceManager.GetString("LOGIN_PASSWORD", Culture); } }

        /// <summary>Remember password:</summary>
        public static string LOGIN_REMEMBER_PASSWORD { get { return ResourceManager.GetString("LOGIN_REMEMBER_PASSWORD", Culture); } }

        /// <summary>Saving...</summary>
        public static string LOGIN_SAVE { get { return ResourceManager.GetString("LOGIN_SAVE", Culture); } }

        /// <summary>Saving files...</summary>
        public static string LOGIN_SAVECACHEABLE { get { return ResourceManager.GetString("LOGIN_SAVECACHEABLE", Culture); } }

        /// <summary>Saving pictures...</summary>
        public static string LOGIN_SAVEPICTURES { get { return ResourceManager.GetString("LOGIN_SAVEPICTURES", Culture); } }

        /// <summary>Server:</summary>
        public static string LOGIN_SERVER { get { return ResourceManager.GetString("LOGIN_SERVER", Culture); } }

        /// <summary>SSL:</summary>
        public static string LOGIN_SSL { get { return ResourceManager.GetString("LOGIN_SSL", Culture); } }

        /// <summary>Tenant:</summary>
        public static string LOGIN_TENANT { get { return ResourceManager.GetString("LOGIN_TENANT", Culture); } }

        /// <summary>Login</summary>
        public static string LOGIN_TITLE { get { return ResourceManager.GetString("LOGIN_TITLE", Culture); } }

        /// <summary>User name</summary>
        public static string LOGIN_USERNAME { get { return ResourceManager.GetString("LOGIN_USERNAME", Culture); } }

        /// <summary>Do you want to log out?</summary>
        public static string LOG_OUT_MESSAGE { get { return ResourceManager.GetString("LOG_OUT_MESSAGE", Culture); } }

        /// <summary>Log out</summary>
        public static string LOG_OUT_MESSAGE_TITLE { get { return ResourceManager.GetString("LOG_OUT_MESSAGE_TITLE", Culture); } }

        /// <summary>Log out</summary>
        public static string LOG_OUT_TEXT { get { return ResourceManager.GetString("LOG_OUT_TEXT", Culture); } }

        /// <summary>All</summary>
        public static string MAIN_CATEGORY_ALL { get { return ResourceManager.GetString("MAIN_CATEGORY_ALL", Culture); } }

        /// <summary>Favorites</summary>
        public static string MAIN_CATEGORY_FAVORITES { get { return ResourceManager.GetString("MAIN_CATEGORY_FAVORITES", Culture); } }

        /// <summary>Close the pages opened from this list to switch to the map view.</summary>
        public static string MAP_VIEW_CLOSE_NEXT_PAGES { get { return ResourceManager.GetString("MAP_VIEW_CLOSE_NEXT_PAGES", Culture); } }

        /// <summary>The map shows only the first {0} records.</summary>
        public static string MAP_VIEW_MAX_SIZE_REACHED { get { return ResourceManager.GetString("MAP_VIEW_MAX_SIZE_REACHED", Culture); } }

        /// <summary>Some addresses could not be found.</summary>
        public static string MAP_VIEW_NOT_FOUND_ADDRESSES { get { return ResourceManager.GetString("MAP_VIEW_NOT_FOUND_ADDRESSES", Culture); } }

        /// <summary>About</summary>
        public static string MENU_ABOUT { get { return ResourceManager.GetString("MENU_ABOUT", Culture); } }

        /// <summary>Add to favorites</summary>
        public static string MENU_ADD_FAVORITE { get { return ResourceManager.GetString("MENU_ADD_FAVORITE", Culture); } }

        /// <summary>App settings</summary>
        public static string MENU_APP_SETTINGS { get { return ResourceManager.GetString("MENU_APP_SETTINGS", Culture); } }

        /// <summary>Attention</summary>
        public static string MENU_ATTENTION { get { return ResourceManager.GetString("MENU_ATTENTION", Culture); } }

        /// <summary>Delete</summary>
        public static string MENU_BLOB_DELETE { get { return ResourceManager.GetString("MENU_BLOB_DELETE", Culture); } }

        /// <summary>Upload</summary>
        public static string MENU_BLOB_UPLOAD { get { return ResourceManager.GetString("MENU_BLOB_UPLOAD", Culture); } }

        /// <summary>Take a photo</summary>
        public static string MENU_BLOB_UPLOAD_CAMERA { get { return ResourceManager.GetString("MENU_BLOB_UPLOAD_CAMERA", Culture); } }

        /// <summary>Clear</summary>
        public static string MENU_CLEAR { get { return ResourceManager.GetString("MENU_CLEAR", Culture); } }

        /// <summary>Create report</summary>
        public static string MENU_CREATE_REPORT { get { return ResourceManager.GetString("MENU_CREATE_REPORT", Culture); } }

        /// <summary>Delete</summary>
        public static string MENU_DELETE_CARD { get { return ResourceManager.GetString("MENU_DELETE_CARD", Culture); } }

        /// <summary>Export</summary>
        public static string MENU_EXPORT { get { return ResourceManager.GetString("MENU_EXPORT", Culture); } }

        /// <summary>Edit filter</summary>
        public static string MENU_FILTER_EDIT { get { return ResourceManager.GetString("MENU_FILTER_EDIT", Culture); } }

        /// <summary>Go offline</summary>
        public static string MENU_GO_OFFLINE { get { return ResourceManager.GetString("MENU_GO_OFFLINE", Culture); } }

        /// <summary>Go online</summary>
        public static string MENU_GO_ONLINE { get { return ResourceManager.GetString("MENU_GO_ONLINE", Culture); } }

        /// <summary>Help</summary>
        public static string MENU_HELP { get { return ResourceManager.GetString("MENU_HELP", Culture); } }

        /// <summary>Import</summary>
        public static string MENU_IMPORT { get { return ResourceManager.GetString("MENU_IMPORT", Culture); } }

        /// <summary>Import/Export</summary>
        public static string MENU_IMPORT_EXPORT { get { return ResourceManager.GetString("MENU_IMPORT_EXPORT", Culture); } }

        /// <summary>Login configurations</summary>
        public static string MENU_LOGIN_CONFIGS { get { return ResourceManager.GetString("MENU_LOGIN_CONFIGS", Culture); } }

        /// <summary>Navigation panel</summary>
        public static string MENU_NAVIGATION_PANEL { get { return ResourceManager.GetString("MENU_NAVIGATION_PANEL", Culture); } }

        /// <summary>Synchronize state for administrator</summary>
        public static string MENU_OFFLINE_ADMIN_STATE_SYNC { get { return ResourceManager.GetString("MENU_OFFLINE_ADMIN_STATE_SYNC", Culture); } }

        /// <summary>Cancel</summary>
        public static string MENU_OFFLINE_REPAIR_CANCEL { get { return ResourceManager.GetString("MENU_OFFLINE_REPAIR_CANCEL", Culture); } }

        /// <summary>Restart</summary>
        public static string MENU_OFFLINE_REPAIR_RESTART { get { return ResourceManager.GetString("MENU_OFFLINE_REPAIR_RESTART", Culture); } }

        /// <summary>Revert</summary>
        public static string MENU_OFFLINE_REPAIR_REVERT { get { return ResourceManager.GetString("MENU_OFFLINE_REPAIR_REVERT", Culture); } }

        /// <summary>Upload for administrator</summary>
        public static string MENU_OFFLINE_UPLOAD_FOR_ADMIN { get { return ResourceManager.GetString("MENU_OFFLINE_UPLOAD_FOR_ADMIN", Culture); } }

        /// <summary>Refresh</summary>
        public static string MENU_REFRESH { get { return ResourceManager.GetString("MENU_REFRESH", Culture); } }

        /// <summary>Remove from favorites</summary>
        public static string MENU_REMOVE_FAVORITE { get { return ResourceManager.GetString("MENU_REMOVE_FAVORITE", Culture); } }

        /// <summary>Save</summary>
        public static string MENU_SAVE { get { return ResourceManager.GetString("MENU_SAVE", Culture); } }

        /// <summary>Saved filters</summary>
        public static string MENU_SAVED_FILTERS { get { return ResourceManager.GetString("MENU_SAVED_FILTERS", Culture); } }

        /// <summary>Settings</summary>
        public static string MENU_SETTINGS { get { return ResourceManager.GetString("MENU_SETTINGS", Culture); } }

        /// <summary>Shortcuts</summary>
        public static string MENU_SHORTCUT { get { return ResourceManager.GetString("MENU_SHORTCUT", Culture); } }

        /// <summary>Show/hide fields</summary>
        public static string MENU_SHOWHIDE { get { return ResourceManager.GetString("MENU_SHOWHIDE", Culture); } }

        /// <summary>Synchronize</summary>
        public static string MENU_SYNC { get { return ResourceManager.GetString("MENU_SYNC", Culture); } }

        /// <summary>View</summary>
        public static string MENU_VIEW { get { return ResourceManager.GetString("MENU_VIEW", Culture); } }

        /// <summary>More than one record was found.</summary>
        public static string MULTIPLE_RECORD_FOUND { get { return ResourceManager.GetString("MULTIPLE_RECORD_FOUND", Culture); } }

        /// <summary>Close the pages opened from this list to select more records.</summary>
        public static string MULTI_CLOSE_NEXT_PAGES { get { return ResourceManager.GetString("MULTI_CLOSE_NEXT_PAGES", Culture); } }

        /// <summary>{0} of {1} selected</summary>
        public static string MULTI_SELECTED_TITLE { get { return ResourceManager.GetString("MULTI_SELECTED_TITLE", Culture); } }

        /// <summary>Multiple selection</summary>
        public static string MULTI_SELECT_ON_OFF { get { return ResourceManager.GetString("MULTI_SELECT_ON_OFF", Culture); } }

        /// <summary>Select all</summary>
        public static string MULTI_SELECT_SELECT_ALL { get { return ResourceManager.GetString("MULTI_SELECT_SELECT_ALL", Culture); } }

        /// <summary>{0} records have been deleted.</summary>
        public static string MULTI_SUCCESS_DELETED_ITEMS { get { return ResourceManager.GetString("MULTI_SUCCESS_DELETED_ITEMS", Culture); } }

        /// <summary>{1} has been run on {0} records.</summary>
        public static string MULTI_SUCCESS_EXECUTED_ITEMS { get { return ResourceManager.GetString("MULTI_SUCCESS_EXECUTED_ITEMS", Culture); } }

        /// <summary>{0} records have been updated.</summary>
        public static string MULTI_SUCCESS_UPDATE { get { return ResourceManager.GetString("MULTI_SUCCESS_UPDATE", Culture); } }

        /// <summary>This is the first record of the list.</summary>
        public static string NAVIGATION_REACHED_THE_BEGINNING_OF_THE_LIST { get { return ResourceManager.GetString("NAVIGATION_REACHED_THE_BEGINNING_OF_THE_LIST", Culture); } }

        /// <summary>This is the last record of the list.</summary>
        public static string NAVIGATION_REACHED_THE_END_OF_LIST { get { return ResourceManager.GetString("NAVIGATION_REACHED_THE_END_OF_LIST", Culture); } }

        /// <summary>New favorite</summary>
        public static string NEW_FAVORITE_TEXT { get { return ResourceManager.GetString("NEW_FAVORITE_TEXT", Culture); } }

        /// <summary>New app settings are available on the server.</summary>
        public static string NEW_SERVER_APPSETTINGS { get { return ResourceManager.GetString("NEW_SERVER_APPSETTINGS", Culture); } }

        /// <summary>Next</summary>
        public static string NEXT_BUTTON_TEXT { get { return ResourceManager.GetString("NEXT_BUTTON_TEXT", Culture); } }

        /// <summary>Not available</summary>
        public static string NOT_AVAILABLE { get { return ResourceManager.GetString("NOT_AVAILABLE", Culture); } }

        /// <summary>No</summary>
        public static string NO_BUTTON_TEXT { get { return ResourceManager.GetString("NO_BUTTON_TEXT", Culture); } }

        /// <summary>No connection</summary>
        public static string NO_CONNECTION_TEXT { get { return ResourceManager.GetString("NO_CONNECTION_TEXT", Culture); } }

        /// <summary>No items to display</summary>
        public static string NO_ITEMS_TO_DISPLAY { get { return ResourceManager.GetString("NO_ITEMS_TO_DISPLAY", Culture); } }

        /// <summary>No option selected</summary>
        public static string NO_OPTION_SELECTED { get { return ResourceManager.GetString("NO_OPTION_SELECTED", Culture); } }

        /// <summary>Office 365 authentication failed. Please log in again.</summary>
        public static string O365_AUTH_FAILED_RELOGIN { get { return ResourceManager.GetString("O365_AUTH_FAILED_RELOGIN", Culture); } }

        /// <summary>Office 365 login is not allowed here.</summary>
        public static string O365_DOES_NOT_ALLOWED { get { return ResourceManager.GetString("O365_DOES_NOT_ALLOWED", Culture); } }

        /// <summary>Office 365 PIN</summary>
        public static string O365_PIN { get { return ResourceManager.GetString("O365_PIN", Culture); } }

        /// <summary>Office 365 user ID</summary>
        public static string O365_USER_ID { get { return ResourceManager.GetString("O365_USER_ID", Culture); } }

        /// <summary>Do you want to upload the offline changes for the administrator?</summary>
        public static string OFFLINE_ADMIN_ASK_UPLOAD_MODIFICATION { get { return ResourceManager.GetString("OFFLINE_ADMIN_ASK_UPLOAD_MODIFICATION", Culture); } }

        /// <summary>The configuration has changed; offline changes that are not synchronized will be lost. Do you want to continue?</summary>
        public static string OFFLINE_CHANGES_LOSE_ON_DOWNLOADING_SCHEMA_CHECK_CONFIGURATION { get { return ResourceManager.GetString("OFFLINE_CHANGES_LOSE_ON_DOWNLOADING_SCHEMA_CHECK_CONFIGURATION", Culture); } }

        /// <summary>Offline data</summary>
        public static string OFFLINE_DOWNLOAD_DATA_MESSAGE_TITLE { get { return ResourceManager.GetString("OFFLINE_DOWNLOAD_DATA_MESSAGE_TITLE", Culture); } }

        /// <summary>Do you want to refresh the offline data?</summary>
        public static string OFFLINE_DOWNLOAD_DATA_REFRESH { get { return ResourceManager.GetString("OFFLINE_DOWNLOAD_DATA_REFRESH", Culture); } }

        /// <summary>The offline data has to be downloaded.</summary>
        public static string OFFLINE_DOWNLOAD_DATA_REQUIRED { get { return ResourceManager.GetString("OFFLINE_DOWNLOAD_DATA_REQUIRED", Culture); } }

        /// <summary>Downloading offline data...</summary>
        public static string OFFLINE_DOWNLOAD_PROGRESS { get { return ResourceManager.GetString("OFFLINE_DOWNLOAD_PROGRESS", Culture); } }

        /// <summary>There are offline changes that need to be synchronized.</summary>
        public static string OFFLINE_MODIFICATION_SYNCH_NEEDED_WARNING { get { return ResourceManager.GetString("OFFLINE_MODIFICATION_SYNCH_NEEDED_WARNING", Culture); } }

        /// <summary>Refreshing statuses...</summary>
        public static string OFFLINE_STATUS_REFRESH_PROGRESS_MESSAGE { get { return ResourceManager.GetString("OFFLINE_STATUS_REFRESH_PROGRESS_MESSAGE", Culture); } }

        /// <summary>Synchronization finished with errors.</summary>
        public static string OFFLINE_SYNC_FINISHED_ERROR { get { return ResourceManager.GetString("OFFLINE_SYNC_FINISHED_ERROR", Culture); } }

        /// <summary>There were no changes to synchronize.</summary>
        public static string OFFLINE_SYNC_FINISHED_NO_CHANGES { get { return ResourceManager.GetString("OFFLINE_SYNC_FINISHED_NO_CHANGES", Culture); } }

        /// <summary>Synchronization finished successfully.</summary>
        public static string OFFLINE_SYNC_FINISHED_OK { get { return ResourceManager.GetString("OFFLINE_SYNC_FINISHED_OK", Culture); } }

        /// <summary>Synchronizing...</summary>
        public static string OFFLINE_SYNC_MESSAGE_PROGRESS { get { return ResourceManager.GetString("OFFLINE_SYNC_MESSAGE_PROGRESS", Culture); } }

        /// <summary>Synchronization</summary>
        public static string OFFLINE_SYNC_TITLE { get { return ResourceManager.GetString("OFFLINE_SYNC_TITLE", Culture); } }

        /// <summary>Uploading changes...</summary>
        public static string OFFLINE_UPLOAD_MESSAGE_PROGRESS { get { return ResourceManager.GetString("OFFLINE_UPLOAD_MESSAGE_PROGRESS", Culture); } }

        /// <summary>OK</summary>
        public static string OK_BUTTON_TEXT { get { return ResourceManager.GetString("OK_BUTTON_TEXT", Culture); } }

        /// <summary>Full screen</summary>
        public static string PAGE_CHANGE_TO_FULL_SCREEN { get { return ResourceManager.GetString("PAGE_CHANGE_TO_FULL_SCREEN", Culture); } }

        /// <summary>Ask again</summary>
        public static string PERMISSION_ASK_AGAIN { get { return ResourceManager.GetString("PERMISSION_ASK_AGAIN", Culture); } }

        /// <summary>Deny</summary>
        public static string PERMISSION_DENY { get { return ResourceManager.GetString("PERMISSION_DENY", Culture); } }

        /// <summary>Exit</summary>
        public static string PERMISSION_EXIT { get { return ResourceManager.GetString("PERMISSION_EXIT", Culture); } }

        /// <summary>The application needs this permission to work. {0} or tap {1} to close the application.</summary>
        public static string PERMISSION_MESSAGE { get { return ResourceManager.GetString("PERMISSION_MESSAGE", Culture); } }

        /// <summary>Tap {0} to be asked again</summary>
        public static string PERMISSION_MESSAGE_ASK_AGAIN { get { return ResourceManager.GetString("PERMISSION_MESSAGE_ASK_AGAIN", Culture); } }

        /// <summary>The permission was denied.</summary>
        public static string PERMISSION_MESSAGE_DENIED { get { return ResourceManager.GetString("PERMISSION_MESSAGE_DENIED", Culture); } }

        /// <summary>Grant it under {0} in the settings</summary>
        public static string PERMISSION_MESSAGE_PERMISSION { get { return ResourceManager.GetString("PERMISSION_MESSAGE_PERMISSION", Culture); } }

        /// <summary>Permissions</summary>
        public static string PERMISSION_PERMISSIONS { get { return ResourceManager.GetString("PERMISSION_PERMISSIONS", Culture); } }

        /// <summary>Do you want to set a PIN?{0}</summary>
        public static string PIN_DO_YOU_WANT_SET { get { return ResourceManager.GetString("PIN_DO_YOU_WANT_SET", Culture); } }

        /// <summary>Enter your password</summary>
        public static string PIN_ENTER_PASSWORD { get { return ResourceManager.GetString("PIN_ENTER_PASSWORD", Culture); } }

        /// <summary>Enter your PIN</summary>
        public static string PIN_ENTER_PIN { get { return ResourceManager.GetString("PIN_ENTER_PIN", Culture); } }

        /// <summary>It is recommended.</summary>
        public static string PIN_IT_IS_RECOMMENDED { get { return ResourceManager.GetString("PIN_IT_IS_RECOMMENDED", Culture); } }

        /// <summary>The PIN must have at least {0} digits.</summary>
        public static string PIN_LEAST_NUMBER { get { return ResourceManager.GetString("PIN_LEAST_NUMBER", Culture); } }

        /// <summary>The PIN can only be used offline.</summary>
        public static string PIN_OFFLINE_ONLY { get { return ResourceManager.GetString("PIN_OFFLINE_ONLY", Culture); } }

        /// <summary>The PIN can only contain digits.</summary>
        public static string PIN_ONLY_NUMBER { get { return ResourceManager.GetString("PIN_ONLY_NUMBER", Culture); } }

        /// <summary>Please provide a PIN.</summary>
        public static string PIN_PLEASE_PROVIDE_PIN { get { return ResourceManager.GetString("PIN_PLEASE_PROVIDE_PIN", Culture); } }

        /// <summary>Reset PIN</summary>
        public static string PIN_RESET { get { return ResourceManager.GetString("PIN_RESET", Culture); } }

        /// <summary>Enter the PIN again</summary>
        public static string PIN_RE_ENTER_PIN { get { return ResourceManager.GetString("PIN_RE_ENTER_PIN", Culture); } }

        /// <summary>Set PIN</summary>
        public static string PIN_SET { get { return ResourceManager.GetString("PIN_SET", Culture); } }

        /// <summary>PIN setup</summary>
        public static string PIN_SETUP { get { return ResourceManager.GetString("PIN_SETUP", Culture); } }

        /// <summary>{0} tries left</summary>
        public static string PIN_TRY_LEFT { get { return ResourceManager.GetString("PIN_TRY_LEFT", Culture); } }

        /// <summary>Unlock</summary>
        public static string PIN_UNLOCK { get { return ResourceManager.GetString("PIN_UNLOCK", Culture); } }

        /// <summary>Unlock with Office 365</summary>
        public static string PIN_UNLOCK_O365 { get { return ResourceManager.GetString("PIN_UNLOCK_O365", Culture); } }

        /// <summary>Use password</summary>
        public static string PIN_USE_PASSWORD { get { return ResourceManager.GetString("PIN_USE_PASSWORD", Culture); } }

        /// <summary>Use PIN</summary>
        public static string PIN_USE_PIN { get { return ResourceManager.GetString("PIN_USE_PIN", Culture); } }

        /// <summary>Please sign here</summary>
        public static string PLEASE_SIGN_HERE_LABEL { get { return ResourceManager.GetString("PLEASE_SIGN_HERE_LABEL", Culture); } }

        /// <summary>Please wait...</summary>
        public static string PLEASE_WAIT { get { return ResourceManager.GetString("PLEASE_WAIT", Culture); } }

        /// <summary>Add printer</summary>
        public static string PRINT_ADD_PRINTER { get { return ResourceManager.GetString("PRINT_ADD_PRINTER", Culture); } }

        /// <summary>Available devices:</summary>
        public static string PRINT_AVAILABLE_DEVICES { get { return ResourceManager.GetString("PRINT_AVAILABLE_DEVICES", Culture); } }

        /// <summary>Bluetooth</summary>
        public static string PRINT_BLUETOOTH { get { return ResourceManager.GetString("PRINT_BLUETOOTH", Culture); } }

        /// <summary>The MAC address is not valid.</summary>
        public static string PRINT_INVALID_MAC_ADDRESS { get { return ResourceManager.GetString("PRINT_INVALID_MAC_ADDRESS", Culture); } }

        /// <summary>IP address:</summary>
        public static string PRINT_IP { get { return ResourceManager.GetString("PRINT_IP", Culture); } }

        /// <summary>Name:</summary>
        public static string PRINT_NAME { get { return ResourceManager.GetString("PRINT_NAME", Culture); } }

        /// <summary>A printer with this name already exists.</summary>
        public static string PRINT_NAME_ALREADY_EXISTS { get { return ResourceManager.GetString("PRINT_NAME_ALREADY_EXISTS", Culture); } }

        /// <summary>The printer name cannot be empty.</summary>
        public static string PRINT_NAME_CANNOT_BE_EMPTY { get { return ResourceManager.GetString("PRINT_NAME_CANNOT_BE_EMPTY", Culture); } }

        /// <summary>Network</summary>
        public static string PRINT_NETWORK { get { return ResourceManager.GetString("PRINT_NETWORK", Culture); } }

        /// <summary>The printer cannot be reached.</summary>
        public static string PRINT_NO_CONNECTION { get { return ResourceManager.GetString("PRINT_NO_CONNECTION", Culture); } }

        /// <summary>No device found</summary>
        public static string PRINT_NO_DEVICE_FOUND { get { return ResourceManager.GetString("PRINT_NO_DEVICE_FOUND", Culture); } }

        /// <summary>There is no saved printer.</summary>
        public static string PRINT_NO_SAVED_PRINTER { get { return ResourceManager.GetString("PRINT_NO_SAVED_PRINTER", Culture); } }

        /// <summary>No device is selected.</summary>
        public static string PRINT_NO_SELECTED_DEVICE { get { return ResourceManager.GetString("PRINT_NO_SELECTED_DEVICE", Culture); } }

        /// <summary>Port:</summary>
        public static string PRINT_PORT { get { return ResourceManager.GetString("PRINT_PORT", Culture); } }

        /// <summary>The port cannot be empty.</summary>
        public static string PRINT_PORT_CANNOT_BE_EMPTY { get { return ResourceManager.GetString("PRINT_PORT_CANNOT_BE_EMPTY", Culture); } }

        /// <summary>Press Search to find printers.</summary>
        public static string PRINT_PRESS_SEARCH { get { return ResourceManager.GetString("PRINT_PRESS_SEARCH", Culture); } }

        /// <summary>Printers</summary>
        public static string PRINT_PRINTERS { get { return ResourceManager.GetString("PRINT_PRINTERS", Culture); } }

        /// <summary>Printer configuration</summary>
        public static string PRINT_PRINTER_CONFIGURATION { get { return ResourceManager.GetString("PRINT_PRINTER_CONFIGURATION", Culture); } }

        /// <summary>Printer settings</summary>
        public static string PRINT_PRINTER_SETTINGS { get { return ResourceManager.GetString("PRINT_PRINTER_SETTINGS", Culture); } }

        /// <summary>Search</summary>
        public static string PRINT_SEARCH { get { return ResourceManager.GetString("PRINT_SEARCH", Culture); } }

        /// <summary>This printing template is not supported.</summary>
        public static string PRINT_TEMPLATE_NOT_SUPPORTED { get { return ResourceManager.GetString("PRINT_TEMPLATE_NOT_SUPPORTED", Culture); } }

        /// <summary>Test print</summary>
        public static string PRINT_TEST { get { return ResourceManager.GetString("PRINT_TEST", Culture); } }

        /// <summary>Synchronization failed: {0}</summary>
        public static string PROMPT_UPDATE_SYNC_ERROR { get { return ResourceManager.GetString("PROMPT_UPDATE_SYNC_ERROR", Culture); } }

        /// <summary>Please provide your Office 365 PIN.</summary>
        public static string PROVIDE_O365_PIN { get { return ResourceManager.GetString("PROVIDE_O365_PIN", Culture); } }

        /// <summary>The notification cannot be opened.</summary>
        public static string PUSH_NOTIFICATION_CAN_NOT_EXECUTED { get { return ResourceManager.GetString("PUSH_NOTIFICATION_CAN_NOT_EXECUTED", Culture); } }

        /// <summary>Notifications</summary>
        public static string PUSH_NOTIFICATION_CHANNEL_NAME { get { return ResourceManager.GetString("PUSH_NOTIFICATION_CHANNEL_NAME", Culture); } }

        /// <summary>Do you want to clear the notifications?</summary>
        public static string PUSH_NOTIFICATION_CLEAR_CACHE_QUESTION { get { return ResourceManager.GetString("PUSH_NOTIFICATION_CLEAR_CACHE_QUESTION", Culture); } }

        /// <summary>You have to be logged in to open the notification.</summary>
        public static string PUSH_NOTIFICATION_HAVE_TO_LOGGED_IN { get { return ResourceManager.GetString("PUSH_NOTIFICATION_HAVE_TO_LOGGED_IN", Culture); } }

        /// <summary>The notification belongs to another login configuration.</summary>
        public static string PUSH_NOTIFICATION_LOGIN_CONFIG_MISMATCH { get { return ResourceManager.GetString("PUSH_NOTIFICATION_LOGIN_CONFIG_MISMATCH", Culture); } }

        /// <summary>Questionnaire</summary>
        public static string QUESTIONNAIRE { get { return ResourceManager.GetString("QUESTIONNAIRE", Culture); } }

        /// <summary>Do you want to delete the downloaded files?</summary>
        public static string QUESTION_DELETE_CACHEABLE_FILES { get { return ResourceManager.GetString("QUESTION_DELETE_CACHEABLE_FILES", Culture); } }

        /// <summary>Do you want to delete the flow filters?</summary>
        public static string QUESTION_DELETE_FLOW_FILTERS { get { return ResourceManager.GetString("QUESTION_DELETE_FLOW_FILTERS", Culture); } }

        /// <summary>Are you sure?</summary>
        public static string QUESTION_DIALOG_ARE_YOU_SURE { get { return ResourceManager.GetString("QUESTION_DIALOG_ARE_YOU_SURE", Culture); } }

        /// <summary>Do not ask again</summary>
        public static string QUESTION_DIALOG_DONT_ASK { get { return ResourceManager.GetString("QUESTION_DIALOG_DONT_ASK", Culture); } }

        /// <summary>Remember my answer</summary>
        public static string QUESTION_DIALOG_REMEMBER { get { return ResourceManager.GetString("QUESTION_DIALOG_REMEMBER", Culture); } }

        /// <summary>Delete stored answers</summary>
        public static string QUESTION_DIALOG_RESET { get { return ResourceManager.GetString("QUESTION_DIALOG_RESET", Culture); } }

        /// <summary>Do you want to enable background synchronization?</summary>
        public static string QUESTION_ENABLING_BACKGROUND_SYNC { get { return ResourceManager.GetString("QUESTION_ENABLING_BACKGROUND_SYNC", Culture); } }

        /// <summary>Do you want to move the downloaded files?</summary>
        public static string QUESTION_MOVE_CACHEABLE_FILES { get { return ResourceManager.GetString("QUESTION_MOVE_CACHEABLE_FILES", Culture); } }

        /// <summary>The flow filters have been uploaded. Do you want to refresh the data?</summary>
        public static string QUESTION_REFRESH_AFTER_FLOW_FILTER_UPLOAD { get { return ResourceManager.GetString("QUESTION_REFRESH_AFTER_FLOW_FILTER_UPLOAD", Culture); } }

        /// <summary>Quick action</summary>
        public static string QUICK_ACTION { get { return ResourceManager.GetString("QUICK_ACTION", Culture); } }

        /// <summary>Close the pages opened from this list to use quick actions.</summary>
        public static string QUICK_ACTION_CLOSE_WARNING { get { return ResourceManager.GetString("QUICK_ACTION_CLOSE_WARNING", Culture); } }

        /// <summary>The connection to the server was lost. Reconnecting...</summary>
        public static string RECONNECTION_WARNING { get { return ResourceManager.GetString("RECONNECTION_WARNING", Culture); } }

        /// <summary>empty</summary>
        public static string RELATED_PAGE_EMPTY_ITEM_TITLE { get { return ResourceManager.GetString("RELATED_PAGE_EMPTY_ITEM_TITLE", Culture); } }

        /// <summary>Reset</summary>
        public static string RESET_BUTTON_TEXT { get { return ResourceManager.GetString("RESET_BUTTON_TEXT", Culture); } }

        /// <summary>Do you want to revert every change of this record?</summary>
        public static string REVERT_EVERY_CARD_CHANGES_QUESTION { get { return ResourceManager.GetString("REVERT_EVERY_CARD_CHANGES_QUESTION", Culture); } }

        /// <summary>RFID configuration</summary>
        public static string RFID_CONFIGURATION_TITLE { get { return ResourceManager.GetString("RFID_CONFIGURATION_TITLE", Culture); } }

        /// <summary>Group</summary>
        public static string RFID_EMULATION_ADD_GROUP_LABEL { get { return ResourceManager.GetString("RFID_EMULATION_ADD_GROUP_LABEL", Culture); } }

        /// <summary>Expected</summary>
        public static string RFID_EXPECTED { get { return ResourceManager.GetString("RFID_EXPECTED", Culture); } }

        /// <summary>Failed</summary>
        public static string RFID_FAILED { get { return ResourceManager.GetString("RFID_FAILED", Culture); } }

        /// <summary>The tag has no text.</summary>
        public static string RFID_FAILED_REASON_NO_TEXT { get { return ResourceManager.GetString("RFID_FAILED_REASON_NO_TEXT", Culture); } }

        /// <summary>The text of the tag could not be read.</summary>
        public static string RFID_FAILED_REASON_TEXT_PARSING_FAILED { get { return ResourceManager.GetString("RFID_FAILED_REASON_TEXT_PARSING_FAILED", Culture); } }

        /// <summary>Summary</summary>
        public static string RFID_FINISH_SUMMARY_TITLE { get { return ResourceManager.GetString("RFID_FINISH_SUMMARY_TITLE", Culture); } }

        /// <summary>New</summary>
        public static string RFID_NEW { get { return ResourceManager.GetString("RFID_NEW", Culture); } }

        /// <summary>Found</summary>
        public static string RFID_PROGRESS_FOUND { get { return ResourceManager.GetString("RFID_PROGRESS_FOUND", Culture); } }

        /// <summary>Total read</summary>
        public static string RFID_PROGRESS_TOTAL_READ { get { return ResourceManager.GetString("RFID_PROGRESS_TOTAL_READ", Culture); } }

        /// <summary>Unprocessed</summary>
        public static string RFID_PROGRESS_UNPROCESSED { get { return ResourceManager.GetString("RFID_PROGRESS_UNPROCESSED", Culture); } }

        /// <summary>Device name</summary>
        public static string RFID_TEST_DEVICE_NAME { get { return ResourceManager.GetString("RFID_TEST_DEVICE_NAME", Culture); } }

        /// <summary>Tag content</summary>
        public static string RFID_TEST_READ_TAG_CONTENT { get { return ResourceManager.GetString("RFID_TEST_READ_TAG_CONTENT", Culture); } }

        /// <summary>RFID test</summary>
        public static string RFID_TEST_TITLE { get { return ResourceManager.GetString("RFID_TEST_TITLE", Culture); } }

        /// <summary>Under the RSSI threshold</summary>
        public static string RFID_UNDER_RSSI_TRESHOLD { get { return ResourceManager.GetString("RFID_UNDER_RSSI_TRESHOLD", Culture); } }

        /// <summary>Searching...</summary>
        public static string SEARCH_PROGRESS { get { return ResourceManager.GetString("SEARCH_PROGRESS", Culture); } }

        /// <summary>Send e-mail</summary>
        public static string SEND_EMAIL_TOOLBAR_BTN { get { return ResourceManager.GetString("SEND_EMAIL_TOOLBAR_BTN", Culture); } }

        /// <summary>Actions</summary>
        public static string SETTINGS_ACTIONS { get { return ResourceManager.GetString("SETTINGS_ACTIONS", Culture); } }

        /// <summary>Next field after scan</summary>
        public static string SETTINGS_AUTO_NEXT_BARCODE_FIELD { get { return ResourceManager.GetString("SETTINGS_AUTO_NEXT_BARCODE_FIELD", Culture); } }

        /// <summary>Scanning focus behaviour:</summary>
        public static string SETTINGS_BARCODE_BEHAVIOR_MODE { get { return ResourceManager.GetString("SETTINGS_BARCODE_BEHAVIOR_MODE", Culture); } }

        /// <summary>Smart scanning</summary>
        public static string SETTINGS_BARCODE_BEHAVIOR_MODE_SMART_SCANNING { get { return ResourceManager.GetString("SETTINGS_BARCODE_BEHAVIOR_MODE_SMART_SCANNING", Culture); } }

        /// <summary>Reset character mode</summary>
        public static string SETTINGS_BARCODE_CHARACTER_MODE_RESET { get { return ResourceManager.GetString("SETTINGS_BARCODE_CHARACTER_MODE_RESET", Culture); } }

        /// <summary>Configure...</summary>
        public static string SETTINGS_BARCODE_CONFIGURE { get { return ResourceManager.GetString("SETTINGS_BARCODE_CONFIGURE", Culture); } }

        /// <summary>Continue</summary>
        public static string SETTINGS_BARCODE_CONFIG_CONTINUE { get { return ResourceManager.GetString("SETTINGS_BARCODE_CONFIG_CONTINUE", Culture); } }

        /// <summary>The barcode configuration has finished.</summary>
        public static string SETTINGS_BARCODE_CONFIG_FINISHED { get { return ResourceManager.GetString("SETTINGS_BARCODE_CONFIG_FINISHED", Culture); } }

        /// <summary>The scanned barcode is not valid.</summary>
        public static string SETTINGS_BARCODE_CONFIG_INVALID_BARCODE_STRING { get { return ResourceManager.GetString("SETTINGS_BARCODE_CONFIG_INVALID_BARCODE_STRING", Culture); } }

        /// <summary>The character {0} is translated both to {1} and to {2}.</summary>
        public static string SETTINGS_BARCODE_CONFIG_MULTIPLE_TRANSLATIONS_FOUND { get { return ResourceManager.GetString("SETTINGS_BARCODE_CONFIG_MULTIPLE_TRANSLATIONS_FOUND", Culture); } }

        /// <summary>The barcode configuration has not finished.</summary>
        public static string SETTINGS_BARCODE_CONFIG_NOT_FINISHED { get { return ResourceManager.GetString("SETTINGS_BARCODE_CONFIG_NOT_FINISHED", Culture); } }

        /// <summary>No barcode was scanned.</summary>
        public static string SETTINGS_BARCODE_CONFIG_NO_BARCODE_SCANNED { get { return ResourceManager.GetString("SETTINGS_BARCODE_CONFIG_NO_BARCODE_SCANNED", Culture); } }

        /// <summary>No postfix</summary>
        public static string SETTINGS_BARCODE_CONFIG_NO_POSTFIX { get { return ResourceManager.GetString("SETTINGS_BARCODE_CONFIG_NO_POSTFIX", Culture); } }

        /// <summary>No prefix</summary>
        public static string SETTINGS_BARCODE_CONFIG_NO_PREFIX { get { return ResourceManager.GetString("SETTINGS_BARCODE_CONFIG_NO_PREFIX", Culture); } }

        /// <summary>Please correct the custom characters.</summary>
        public static string SETTINGS_BARCODE_CONFIG_PLEASE_CORRECT_CUSTOM { get { return ResourceManager.GetString("SETTINGS_BARCODE_CONFIG_PLEASE_CORRECT_CUSTOM", Culture); } }

        /// <summary>Please scan a barcode and press OK.</summary>
        public static string SETTINGS_BARCODE_CONFIG_PLEASE_SCAN { get { return ResourceManager.GetString("SETTINGS_BARCODE_CONFIG_PLEASE_SCAN", Culture); } }

        /// <summary>Please scan the custom barcode.</summary>
        public static string SETTINGS_BARCODE_CONFIG_PLEASE_SCAN_CUSTOM { get { return ResourceManager.GetString("SETTINGS_BARCODE_CONFIG_PLEASE_SCAN_CUSTOM", Culture); } }

        /// <summary>Please scan the lowercase letters barcode.</summary>
        public static string SETTINGS_BARCODE_CONFIG_PLEASE_SCAN_LOWERCASE { get { return ResourceManager.GetString("SETTINGS_BARCODE_CONFIG_PLEASE_SCAN_LOWERCASE", Culture); } }

        /// <summary>Please scan the numbers barcode.</summary>
        public static string SETTINGS_BARCODE_CONFIG_PLEASE_SCAN_NUMBERS { get { return ResourceManager.GetString("SETTINGS_BARCODE_CONFIG_PLEASE_SCAN_NUMBERS", Culture); } }

        /// <summary>Please scan the special characters barcode.</summary>
        public static string SETTINGS_BARCODE_CONFIG_PLEASE_SCAN_SPECIAL { get { return ResourceManager.GetString("SETTINGS_BARCODE_CONFIG_PLEASE_SCAN_SPECIAL", Culture); } }

        /// <summary>Please scan the uppercase letters barcode.</summary>
        public static string SETTINGS_BARCODE_CONFIG_PLEASE_SCAN_UPPERCASE { get { return ResourceManager.GetString("SETTINGS_BARCODE_CONFIG_PLEASE_SCAN_UPPERCASE", Culture); } }

        /// <summary>Scanned barcode</summary>
        public static string SETTINGS_BARCODE_CONFIG_SCANNED_BARCODE { get { return ResourceManager.GetString("SETTINGS_BARCODE_CONFIG_SCANNED_BARCODE", Culture); } }

        /// <summary>The scanned barcode does not match.</summary>
        public static string SETTINGS_BARCODE_CONFIG_SCANNED_BARCODE_DOES_NOT_MATCH { get { return ResourceManager.GetString("SETTINGS_BARCODE_CONFIG_SCANNED_BARCODE_DOES_NOT_MATCH", Culture); } }

        /// <summary>The scanned barcode is too short.</summary>
        public static string SETTINGS_BARCODE_CONFIG_SCANNED_BARCODE_TOO_SHORT { get { return ResourceManager.GetString("SETTINGS_BARCODE_CONFIG_SCANNED_BARCODE_TOO_SHORT", Culture); } }

        /// <summary>Skip</summary>
        public static string SETTINGS_BARCODE_CONFIG_SKIP { get { return ResourceManager.GetString("SETTINGS_BARCODE_CONFIG_SKIP", Culture); } }

        /// <summary>Barcode scanner mode:</summary>
        public static string SETTINGS_BARCODE_SCANNER_MODE { get { return ResourceManager.GetString("SETTINGS_BARCODE_SCANNER_MODE", Culture); } }

        /// <summary>Character mode</summary>
        public static string SETTINGS_BARCODE_SCANNER_MODE_CHARACTER_MODE { get { return ResourceManager.GetString("SETTINGS_BARCODE_SCANNER_MODE_CHARACTER_MODE", Culture); } }

        /// <summary>Device specific</summary>
        public static string SETTINGS_BARCODE_SCANNER_MODE_DEVICE_SPECIFIC { get { return ResourceManager.GetString("SETTINGS_BARCODE_SCANNER_MODE_DEVICE_SPECIFIC", Culture); } }

        /// <summary>HID</summary>
        public static string SETTINGS_BARCODE_SCANNER_MODE_HID { get { return ResourceManager.GetString("SETTINGS_BARCODE_SCANNER_MODE_HID", Culture); } }

        /// <summary>NFC</summary>
        public static string SETTINGS_BARCODE_SCANNER_MODE_NFC { get { return ResourceManager.GetString("SETTINGS_BARCODE_SCANNER_MODE_NFC", Culture); } }

        /// <summary>Off</summary>
        public static string SETTINGS_BARCODE_SCANNER_MODE_OFF { get { return ResourceManager.GetString("SETTINGS_BARCODE_SCANNER_MODE_OFF", Culture); } }

        /// <summary>Serial mode</summary>
        public static string SETTINGS_BARCODE_SCANNER_MODE_SERIAL_MODE { get { return ResourceManager.GetString("SETTINGS_BARCODE_SCANNER_MODE_SERIAL_MODE", Culture); } }

        /// <summary>Start barcode</summary>
        public static string SETTINGS_BARCODE_START_BARCODE_M3 { get { return ResourceManager.GetString("SETTINGS_BARCODE_START_BARCODE_M3", Culture); } }

        /// <summary>The default resolution of new pictures.</summary>
        public static string SETTINGS_CAMERA_DESC { get { return ResourceManager.GetString("SETTINGS_CAMERA_DESC", Culture); } }

        /// <summary>Picture resolution:</summary>
        public static string SETTINGS_CAMERA_TEXT { get { return ResourceManager.GetString("SETTINGS_CAMERA_TEXT", Culture); } }

        /// <summary>Disable the on-screen keyboard</summary>
        public static string SETTINGS_DISABLE_VIRTUAL_KEYBOARD { get { return ResourceManager.GetString("SETTINGS_DISABLE_VIRTUAL_KEYBOARD", Culture); } }

        /// <summary>Shortcuts</summary>
        public static string SETTINGS_ENABLE_SHORTCUT { get { return ResourceManager.GetString("SETTINGS_ENABLE_SHORTCUT", Culture); } }

        /// <summary>General</summary>
        public static string SETTINGS_GENERAL { get { return ResourceManager.GetString("SETTINGS_GENERAL", Culture); } }

        /// <summary>Next barcode field</summary>
        public static string SETTINGS_NEXT_BARCODE_FIELD { get { return ResourceManager.GetString("SETTINGS_NEXT_BARCODE_FIELD", Culture); } }

        /// <summary>Play a sound on changes</summary>
        public static string SETTINGS_PLAY_SOUND_ON_MODIFICATION { get { return ResourceManager.GetString("SETTINGS_PLAY_SOUND_ON_MODIFICATION", Culture); } }

        /// <summary>Show short notifications</summary>
        public static string SETTINGS_SHOW_TOAST_MESSAGES { get { return ResourceManager.GetString("SETTINGS_SHOW_TOAST_MESSAGES", Culture); } }

        /// <summary>Share QR code</summary>
        public static string SHARE_QR_CODE { get { return ResourceManager.GetString("SHARE_QR_CODE", Culture); } }

        /// <summary>Add</summary>
        public static string SHORTCUT_CARD_NAVBAR_ADD { get { return ResourceManager.GetString("SHORTCUT_CARD_NAVBAR_ADD", Culture); } }

        /// <summary>First</summary>
        public static string SHORTCUT_CARD_NAVBAR_FIRST { get { return ResourceManager.GetString("SHORTCUT_CARD_NAVBAR_FIRST", Culture); } }

        /// <summary>Last</summary>
        public static string SHORTCUT_CARD_NAVBAR_LAST { get { return ResourceManager.GetString("SHORTCUT_CARD_NAVBAR_LAST", Culture); } }

        /// <summary>Next</summary>
        public static string SHORTCUT_CARD_NAVBAR_NEXT { get { return ResourceManager.GetString("SHORTCUT_CARD_NAVBAR_NEXT", Culture); } }

        /// <summary>Previous</summary>
        public static string SHORTCUT_CARD_NAVBAR_PREVIOUS { get { return ResourceManager.GetString("SHORTCUT_CARD_NAVBAR_PREVIOUS", Culture); } }

        /// <summary>Barcode prefix</summary>
        public static string SHORTCUT_GLOBAL_BARCODE_PREFIX { get { return ResourceManager.GetString("SHORTCUT_GLOBAL_BARCODE_PREFIX", Culture); } }

        /// <summary>Cancel</summary>
        public static string SHORTCUT_GLOBAL_CANCEL { get { return ResourceManager.GetString("SHORTCUT_GLOBAL_CANCEL", Culture); } }

        /// <summary>Down</summary>
        public static string SHORTCUT_GLOBAL_DOWN { get { return ResourceManager.GetString("SHORTCUT_GLOBAL_DOWN", Culture); } }

        /// <summary>First extra</summary>
        public static string SHORTCUT_GLOBAL_FIRST_EXTRA { get { return ResourceManager.GetString("SHORTCUT_GLOBAL_FIRST_EXTRA", Culture); } }

        /// <summary>OK</summary>
        public static string SHORTCUT_GLOBAL_OK { get { return ResourceManager.GetString("SHORTCUT_GLOBAL_OK", Culture); } }

        /// <summary>Second extra</summary>
        public static string SHORTCUT_GLOBAL_SECOND_EXTRA { get { return ResourceManager.GetString("SHORTCUT_GLOBAL_SECOND_EXTRA", Culture); } }

        /// <summary>Up</summary>
        public static string SHORTCUT_GLOBAL_UP { get { return ResourceManager.GetString("SHORTCUT_GLOBAL_UP", Culture); } }

        /// <summary>Left</summary>
        public static string SHORTCUT_LEFT { get { return ResourceManager.GetString("SHORTCUT_LEFT", Culture); } }

        /// <summary>Right</summary>
        public static string SHORTCUT_RIGHT { get { return ResourceManager.GetString("SHORTCUT_RIGHT", Culture); } }

        /// <summary>Global shortcuts</summary>
        public static string SHORTCUT_TITLE_GLOBAL { get { return ResourceManager.GetString("SHORTCUT_TITLE_GLOBAL", Culture); } }

        /// <summary>Show/hide filter</summary>
        public static string SHOW_HIDE_FILTER { get { return ResourceManager.GetString("SHOW_HIDE_FILTER", Culture); } }

        /// <summary>Show longer captions</summary>
        public static string SHOW_LONGER_TOOLBAR_CAPTION { get { return ResourceManager.GetString("SHOW_LONGER_TOOLBAR_CAPTION", Culture); } }

        /// <summary>Show navigation</summary>
        public static string SHOW_NAVIGATION { get { return ResourceManager.GetString("SHOW_NAVIGATION", Culture); } }

        /// <summary>Show shorter captions</summary>
        public static string SHOW_SHORTER_TOOLBAR_CAPTION { get { return ResourceManager.GetString("SHOW_SHORTER_TOOLBAR_CAPTION", Culture); } }

        /// <summary>Show the synchronization page when there are offline changes</summary>
        public static string SHOW_SYNC_FORM_IF_THERE_IS_OFFLINE_CHANGES { get { return ResourceManager.GetString("SHOW_SYNC_FORM_IF_THERE_IS_OFFLINE_CHANGES", Culture); } }

        /// <summary>Signature</summary>
        public static string SIGNATURE_VIEW_TITLE { get { return ResourceManager.GetString("SIGNATURE_VIEW_TITLE", Culture); } }

        /// <summary>Ascending</summary>
        public static string SORT_ASCENDING { get { return ResourceManager.GetString("SORT_ASCENDING", Culture); } }

        /// <summary>Descending</summary>
        public static string SORT_DESCENDING { get { return ResourceManager.GetString("SORT_DESCENDING", Culture); } }

        /// <summary>Stop</summary>
        public static string STOP_BUTTON_TEXT { get { return ResourceManager.GetString("STOP_BUTTON_TEXT", Culture); } }

        /// <summary>Do you want to dismiss this change?</summary>
        public static string SYNCH_LIST_DISMISS_ITEM_WARNING { get { return ResourceManager.GetString("SYNCH_LIST_DISMISS_ITEM_WARNING", Culture); } }

        /// <summary>Dismiss all</summary>
        public static string SYNCH_LIST_TOOLBAR_DISMISS_ALL { get { return ResourceManager.GetString("SYNCH_LIST_TOOLBAR_DISMISS_ALL", Culture); } }

        /// <summary>Only waiting</summary>
        public static string SYNCH_LIST_TOOLBAR_ONLY_WAIT { get { return ResourceManager.GetString("SYNCH_LIST_TOOLBAR_ONLY_WAIT", Culture); } }

        /// <summary>Synchronize</summary>
        public static string SYNCH_LIST_TOOLBAR_SYNCHRONIZE { get { return ResourceManager.GetString("SYNCH_LIST_TOOLBAR_SYNCHRONIZE", Culture); } }

        /// <summary>Do you want to revert all changes?</summary>
        public static string SYNC_REVERT_ALL_QUESTION { get { return ResourceManager.GetString("SYNC_REVERT_ALL_QUESTION", Culture); } }

        /// <summary>Do you want to revert the changes while reopening?</summary>
        public static string SYNC_REVERT_DURING_REOPENING_QUESTION { get { return ResourceManager.GetString("SYNC_REVERT_DURING_REOPENING_QUESTION", Culture); } }

        /// <summary>Test licence server</summary>
        public static string TEST_LICENSE_SERVER { get { return ResourceManager.GetString("TEST_LICENSE_SERVER", Culture); } }

        /// <summary>The list item will be refreshed.</summary>
        public static string TEXT_LIST_ITEM_WILL_BE_REFRESHED { get { return ResourceManager.GetString("TEXT_LIST_ITEM_WILL_BE_REFRESHED", Culture); } }

        /// <summary>s</summary>
        public static string TEXT_SECS { get { return ResourceManager.GetString("TEXT_SECS", Culture); } }

        /// <summary>Filtering</summary>
        public static string TITLE_FILTERING { get { return ResourceManager.GetString("TITLE_FILTERING", Culture); } }

        /// <summary>New favorite</summary>
        public static string TITLE_NEW_FAVORITE { get { return ResourceManager.GetString("TITLE_NEW_FAVORITE", Culture); } }

        /// <summary>Open source licences</summary>
        public static string TITLE_OPEN_SOURCE_LIC { get { return ResourceManager.GetString("TITLE_OPEN_SOURCE_LIC", Culture); } }

        /// <summary>Saved filters</summary>
        public static string TITLE_SAVED_FILTER_LIST { get { return ResourceManager.GetString("TITLE_SAVED_FILTER_LIST", Culture); } }

        /// <summary>More</summary>
        public static string TOOLBAR_SHOW_MORE { get { return ResourceManager.GetString("TOOLBAR_SHOW_MORE", Culture); } }

        /// <summary>Uncategorized</summary>
        public static string UNCATEGORIZED { get { return ResourceManager.GetString("UNCATEGORIZED", Culture); } }

        /// <summary>The underlying card has been closed.</summary>
        public static string UNDERLYING_CARD_IS_CLOSED { get { return ResourceManager.GetString("UNDERLYING_CARD_IS_CLOSED", Culture); } }

        /// <summary>An unexpected error occurred.</summary>
        public static string UNEXPECTED_EXCEPTION_OCCURED { get { return ResourceManager.GetString("UNEXPECTED_EXCEPTION_OCCURED", Culture); } }

        /// <summary>Mark as read</summary>
        public static string UNREAD_TOOLBAR_MAKE_READ { get { return ResourceManager.GetString("UNREAD_TOOLBAR_MAKE_READ", Culture); } }

        /// <summary>Mark as unread</summary>
        public static string UNREAD_TOOLBAR_MAKE_UNREAD { get { return ResourceManager.GetString("UNREAD_TOOLBAR_MAKE_UNREAD", Culture); } }

        /// <summary>The record has been updated.</summary>
        public static string UPDATE_COMPLETED { get { return ResourceManager.GetString("UPDATE_COMPLETED", Culture); } }

        /// <summary>The upload has finished.</summary>
        public static string UPLOAD_COMPLETED { get { return ResourceManager.GetString("UPLOAD_COMPLETED", Culture); } }

        /// <summary>New records cannot be created in map view.</summary>
        public static string WARNING_CARD_CREATION_IN_MAP_MODE { get { return ResourceManager.GetString("WARNING_CARD_CREATION_IN_MAP_MODE", Culture); } }

        /// <summary>Please fill in the key fields.</summary>
        public static string WARNING_FILL_KEYS { get { return ResourceManager.GetString("WARNING_FILL_KEYS", Culture); } }

        /// <summary>The list shows only the first {0} records.</summary>
        public static string WARNING_LIST_MAX_SIZE_REACHED { get { return ResourceManager.GetString("WARNING_LIST_MAX_SIZE_REACHED", Culture); } }

        /// <summary>The report has no data.</summary>
        public static string WARNING_NO_REPORT_DATA { get { return ResourceManager.GetString("WARNING_NO_REPORT_DATA", Culture); } }

        /// <summary>{0} no longer matches the filter of the list.</summary>
        public static string WARNING_PREDEFINED_FILTER_CHANGED { get { return ResourceManager.GetString("WARNING_PREDEFINED_FILTER_CHANGED", Culture); } }

        /// <summary>Warning</summary>
        public static string WARNING_TITLE { get { return ResourceManager.GetString("WARNING_TITLE", Culture); } }

        /// <summary>An update is in progress.</summary>
        public static string WARNING_UPDATE_IN_PROGRESS { get { return ResourceManager.GetString("WARNING_UPDATE_IN_PROGRESS", Culture); } }

        /// <summary>The value of {0} has to be confirmed.</summary>
        public static string WORKFLOW_EDIT_TO_VALIDATE_FAILED { get { return ResourceManager.GetString("WORKFLOW_EDIT_TO_VALIDATE_FAILED", Culture); } }

        /// <summary>Finish</summary>
        public static string WORKFLOW_FINISH { get { return ResourceManager.GetString("WORKFLOW_FINISH", Culture); } }

        /// <summary>This field can only be filled in by scanning.</summary>
        public static string WORKFLOW_SCANNING_ONLY_FIELD { get { return ResourceManager.GetString("WORKFLOW_SCANNING_ONLY_FIELD", Culture); } }

        /// <summary>The scanned value of {0} does not match.</summary>
        public static string WORKFLOW_SCAN_TO_VALIDATE_FAILED { get { return ResourceManager.GetString("WORKFLOW_SCAN_TO_VALIDATE_FAILED", Culture); } }

        /// <summary>The scanned values changed: {0}. Do you want to keep them?</summary>
        public static string WORKFLOW_SCAN_WITH_WARNING { get { return ResourceManager.GetString("WORKFLOW_SCAN_WITH_WARNING", Culture); } }

        /// <summary>Skip</summary>
        public static string WORKFLOW_SKIP { get { return ResourceManager.GetString("WORKFLOW_SKIP", Culture); } }

        /// <summary>Yes</summary>
        public static string YES_BUTTON_TEXT { get { return ResourceManager.GetString("YES_BUTTON_TEXT", Culture); } }
    }
}

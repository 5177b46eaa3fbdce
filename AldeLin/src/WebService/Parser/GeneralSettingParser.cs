/*
 * Builds a GeneralSetting from the GeneralSetting child of the init-config element. Each optional
 * element is read through a LINQ to XML cast, so a missing element yields null and the setting
 * keeps a default. The steps run in a fixed order because later ones depend on earlier ones: the
 * login mode can override the background sync type, and the log line at the end must come after
 * the key elements are removed from the tree. Any malformed value throws inside the try and
 * reaches the caller as InvalidSOAPException.
 */
using AldeLin.Card.FieldValues;
using AldeLin.Model.Configuration;
using AldeLin.Utils;
using AldeLin.WebService.Exceptions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace AldeLin.WebService.Parser
{
    /// <summary>
    /// Reads the GeneralSetting section of the init-config reply. Every element must be in the
    /// AldeLinInitConfig namespace, or it is treated as missing.
    /// </summary>
    public class GeneralSettingParser
    {
        private const string NAMESPACE = "urn:microsoft-dynamics-nav/xmlports/AldeLinInitConfig";
        private const string TAG_GENERAL_SETTING = "GeneralSetting";
        private const string TAG_OFFLINE_ADMIN = "OfflineAdminEnabled";
        private const string TAG_GPS = "GPS";
        private const string TAG_MIN_DISTANCE = "MinDistance";
        private const string TAG_MIN_TIME_INTERVAL = "MinTimeInterval";
        private const string TAG_UPLOAD_INTERVAL = "UploadInterval";
        private const string TAG_BACKGROUND_SYNC_CLIENT_TYPE = "BackgroundSynchronization";
        private const string TAG_BACKGROUND_SYNC_INTERVAL = "BackgroundSynchronizationFreqMin";
        private const string TAG_CONNECTION_STATUS_MONITORING = "ConnectionStatusMonitoring";
        private const string TAG_CONNECTION_STATUS_MONITORING_TIMEOUT = "ConnectionStateMonitoringTimeout";
        private const string CONNECTION_STATUS_MONITORING_BY_CLIENT = "By Client";
        private const string TAG_CONNECTION_MODE = "LoginMode";
        private const string CONNECTION_MODE_BY_CLIENT = "By Client";
        private const string TAG_SAVE_PASSWORD_ENABLED = "SavePasswordEnabled";
        private const string TAG_BING_MAPS_API_KEY = "BingMapsApiKey";
        private const string TAG_PUSH_NOTIFICATION_NAME = "PushNotificationHubName";
        private const string TAG_PUSH_NOTIFICATION_CONNECTION_STRING = "PushNotificationAccessSignature";
        private const string TAG_PUSH_NOTIFICATION_CATEGORIES = "PushNotificationCategories";
        private const string TAG_APPSETTINGS = "AppSettings";
        private const string TAG_APPSETTINGS_HASH = "AppSettingsHash";
        private const string TAG_APPSETTINGS_COMPRESSION = "AppSettingsCompressionMethod";
        private const string TAG_LOCK_WAIT_INTERVAL = "LockWaitInterval";
        private const string TAG_IS_PIN_LOGIN_ALLOWED = "IsPINLoginAllowed";

        public static Model.Configuration.GeneralSetting Parse(XElement soap)
        {
            GeneralSetting generalSetting = new GeneralSetting();
            generalSetting.GPS = new GPSSetting();
            // The three GPS values start at -1 and keep it whenever the GPS element or the
            // matching child is absent.
            generalSetting.GPS.MinimumDistance = -1;
            generalSetting.GPS.MinimumTimeInterval = -1;
            generalSetting.GPS.UploadInterval = -1;

            try
            {
                XElement rootElement = soap.Element(XName.Get(TAG_GENERAL_SETTING, NAMESPACE));
                // Without the section the object is returned with nothing but the GPS values above
                // assigned.
                if (rootElement == null)
                    return generalSetting;
                // A bool? cast yields null for a missing element and throws FormatException for
                // text that is not an XML boolean, which ends the whole parse.
                bool? offlineAdminEnabled = (bool?)rootElement.Element(XName.Get(TAG_OFFLINE_ADMIN, NAMESPACE));
                generalSetting.OfflineAdminEnabled = offlineAdminEnabled ?? false;
                XElement gpsElement = rootElement.Element(XName.Get(TAG_GPS, NAMESPACE));
                // A missing GPS element returns here, so every setting read after it, from
                // background sync to PIN login, is left unassigned and the section is not logged.
                if (gpsElement == null)
                    return generalSetting;
                // Non-integer text throws during the cast instead of leaving -1.
                int? minDistance = (int?)gpsElement.Element(XName.Get(TAG_MIN_DISTANCE, NAMESPACE));
                if (minDistance != null)
                {
                    generalSetting.GPS.MinimumDistance = minDistance.Value;
                }

                int? minTimeInterval = (int?)gpsElement.Element(XName.Get(TAG_MIN_TIME_INTERVAL, NAMESPACE));
                if (minTimeInterval != null)
                {
                    generalSetting.GPS.MinimumTimeInterval = minTimeInterval.Value;
                }

                int? uploadInterval = (int?)gpsElement.Element(
                    XName.Get(TAG_UPLOAD_INTERVAL, NAMESPACE));
                if (uploadInterval != null)
                {
                    generalSetting.GPS.UploadInterval = uploadInterval.Value;
                }

                string backgroundSyncClientType = (string)rootElement.Element(
                    XName.Get(TAG_BACKGROUND_SYNC_CLIENT_TYPE, NAMESPACE));
                if (!string.IsNullOrEmpty(backgroundSyncClientType))
                {
                    // Spaces are removed and the name is matched case-insensitively, so "on by
                    // auto online offline" matches OnByAutoOnlineOffline. An unknown name throws
                    // ArgumentException.
                    generalSetting.BackgroundSyncClientType = (BackgroundSyncClientType)
                                                              Enum.Parse(
                                                                  typeof(BackgroundSyncClientType),
                                                                  backgroundSyncClientType.Replace(" ", ""),
                                                                  true);
                }

                string backgroundSyncInterval = (string)rootElement.Element(
                    XName.Get(TAG_BACKGROUND_SYNC_INTERVAL, NAMESPACE));
                if (!string.IsNullOrEmpty(backgroundSyncInterval))
                {
                    // int.Parse accepts only integer text; empty or missing text leaves the
                    // default.
                    generalSetting.BackgroundSyncronizationInterval = int.Parse(backgroundSyncInterval);
                }

                string connectionStatus = (string)rootElement.Element(
                        XName.Get(TAG_CONNECTION_STATUS_MONITORING, NAMESPACE));
                // The comparison with "By Client" is exact. Any other non-empty value means the
                // server sets monitoring, and the interval is int.Parse of what
                // StringHelper.GetNumber returns for that text. Empty text or "By Client" leaves
                // IsConnectionStateMonitoringSetByClient untouched.
                if (!string.IsNullOrEmpty(connectionStatus)
                    && connectionStatus != CONNECTION_STATUS_MONITORING_BY_CLIENT)
                {
                    generalSetting.IsConnectionStateMonitoringSetByClient = false;
                    generalSetting.ConnectionStateMonitoringInterval = int.Parse(StringHelper.GetNumber(connectionStatus));
                }

                string connectionStatusTimeout = (string)rootElement.Element(
                    XName.Get(TAG_CONNECTION_STATUS_MONITORING_TIMEOUT, NAMESPACE));
                if (!string.IsNullOrEmpty(connectionStatusTimeout))
                {
                    generalSetting.ConnectionStateMonitoringTimeout = int.Parse(connectionStatusTimeout);
                }

                string connectionMode = (string) rootElement.Element(
                    XName.Get(TAG_CONNECTION_MODE, NAMESPACE));
                // Same rule as monitoring: only a non-empty value other than "By Client" makes the
                // server choose the mode.
                if (!string.IsNullOrEmpty(connectionMode) && connectionMode != CONNECTION_MODE_BY_CLIENT)
                {
                    generalSetting.IsConnectionModeSetByClient = false;
                    // Spaces and slashes are stripped before the case-insensitive enum match, e.g.
                    // "A / B" is looked up as "AB".
                    generalSetting.ConnectionModeNAV = (ConnectionMode)
                                                       Enum.Parse(typeof(ConnectionMode),
                                                                  connectionMode.Replace(" ", "").Replace("/", ""),
                                                                  true);

                    // This runs after background sync was read, so it only upgrades a type that is
                    // still Off, whether the reply set it so or it was left at its default. The
                    // upgrade to OnByAutoOnlineOffline happens when
                    // ConnectionModeHelper.IsConnectionModeAutoOnlineOffline accepts the mode.
                    if (generalSetting.BackgroundSyncClientType == BackgroundSyncClientType.Off)
                    {
                        ConnectionMode connectionModeNav = generalSetting.ConnectionModeNAV.Value;
                        if (ConnectionModeHelper.IsConnectionModeAutoOnlineOffline(connectionModeNav))
                        {
                            generalSetting.BackgroundSyncClientType = BackgroundSyncClientType.OnByAutoOnlineOffline;
                        }
                    }
                }

                bool? savePassword = (bool?)rootElement.Element(XName.Get(TAG_SAVE_PASSWORD_ENABLED, NAMESPACE));
                // Unlike OfflineAdminEnabled, a missing element here defaults to true.
                generalSetting.SavePasswordEnabled = savePassword ?? true;

                generalSetting.BingMapsApiKey = (string)rootElement.Element(
                    XName.Get(TAG_BING_MAPS_API_KEY, NAMESPACE));
                // rootElement belongs to the caller's soap tree, so Remove detaches the element
                // there as well.
                if (generalSetting.BingMapsApiKey != null)
                {
                    rootElement.Element(
                    XName.Get(TAG_BING_MAPS_API_KEY, NAMESPACE)).Remove();    // remove the api key from the soap so it won't show up in the log file.
                }

                generalSetting.PushNotificationName = (string)rootElement.Element(
                    XName.Get(TAG_PUSH_NOTIFICATION_NAME, NAMESPACE));

                generalSetting.PushNotificationConnectionString = (string)rootElement.Element(
                    XName.Get(TAG_PUSH_NOTIFICATION_CONNECTION_STRING, NAMESPACE));
                // Detaching the element keeps the access signature out of the trace below and out
                // of the caller's tree.
                if (generalSetting.PushNotificationConnectionString != null)
                {
                    rootElement.Element(
                    XName.Get(TAG_PUSH_NOTIFICATION_CONNECTION_STRING, NAMESPACE)).Remove();    // remove the key from the soap so it won't show up in the log file.
                }

                generalSetting.PushNotificationCategories = (string)rootElement.Element(
                    XName.Get(TAG_PUSH_NOTIFICATION_CATEGORIES, NAMESPACE));

                generalSetting.AppSettingHash = (string)rootElement.Element(
                    XName.Get(TAG_APPSETTINGS_HASH, NAMESPACE));

                generalSetting.AppSettings = (string)rootElement.Element(
                    XName.Get(TAG_APPSETTINGS, NAMESPACE));

                // Null or empty text falls back to GZip, and an unknown method name throws.
                generalSetting.CompressionMethod = MultipleFileDataParser.ParseCompressionMethod(
                    (string)rootElement.Element(
                    XName.Get(TAG_APPSETTINGS_COMPRESSION, NAMESPACE)));

                //LockWaitInterval
                var lockWaitInterval = (string)rootElement.Element(XName.Get(TAG_LOCK_WAIT_INTERVAL, NAMESPACE));
                // Only a missing element is skipped. Any text present, even empty, goes through
                // RealValueToDouble and is narrowed to float.
                if (lockWaitInterval != null)
                {
                    generalSetting.LockWaitInterval = (float)DecimalFieldValue.RealValueToDouble(lockWaitInterval).Value;
                }
                bool? isPINLoginAllowed = (bool?)rootElement.Element(XName.Get(TAG_IS_PIN_LOGIN_ALLOWED, NAMESPACE));
                // A missing element allows PIN login.
                generalSetting.IsPINLoginAllowed = isPINLoginAllowed ?? true;

                Trace.LogInfo("General settings Soap: \n{0}", rootElement.ToString());
                return generalSetting;
            }
            catch (Exception e)
            {
                // Any cast, parse or enum failure above reaches the caller wrapped here.
                throw new InvalidSOAPException(e);
            }
        }

    }
}

/*
 * Reads the general settings block of the init configuration response into a GeneralSetting,
 * starting from defaults and overwriting only values that are present. Parse walks GeneralSetting,
 * then its GPS child, then the sync, connection-monitoring, login-mode and save-password tags in
 * that order. The login-mode step can change the background sync type and write a default
 * monitoring interval to the per-login settings store. Any parsing error, including a malformed
 * number or unknown enum text, surfaces as InvalidSOAPException.
 */
using System;
using System.Xml.Linq;
using AldeLin.Utils;
using AldeLin.WebService.Exceptions;
using AldeLin.Model.Configuration;

namespace AldeLin.WebService.Parser
{
    /// <summary>
    /// Builds a GeneralSetting from the init configuration SOAP; every tag lives in the
    /// AldeLinInitConfig xmlport namespace, so a tag sent without that namespace is treated as
    /// absent.
    /// </summary>
    public class GeneralSettingParser
    {
        #region - XML constants -

        // Namespace
        private static string NAMESPACE = "urn:microsoft-dynamics-nav/xmlports/AldeLinInitConfig";

        // Tags
        private static string TAG_GENERAL_SETTING = "GeneralSetting";
        private static string TAG_OFFLINE_ADMIN = "OfflineAdminEnabled";
        private static string TAG_GPS = "GPS";
        private static string TAG_MIN_DISTANCE = "MinDistance";
        private static string TAG_MIN_TIME_INTERVAL = "MinTimeInterval";
        private static string TAG_UPLOAD_INTERVAL = "UploadInterval";
        private static string TAG_BACKGROUND_SYNC_CLIENT_TYPE = "BackgroundSynchronization";
        private static string TAG_BACKGROUND_SYNC_INTERVAL = "BackgroundSynchronizationFreqMin";
        private static string TAG_CONNECTION_STATUS_MONITORING = "ConnectionStatusMonitoring";
        /// <summary>
        /// "By Client" is compared exactly, including case and spacing; any other non-empty text
        /// means the server sets the value.
        /// </summary>
        private static string CONNECTION_STATUS_MONITORING_BY_CLIENT = "By Client";
        private static string TAG_CONNECTION_MODE = "LoginMode";
        private static string CONNECTION_MODE_BY_CLIENT = "By Client";
        private static string TAG_SAVE_PASSWORD_ENABLED = "SavePasswordEnabled";

        #endregion

        public static GeneralSetting Parse(XElement soap)
        {
            // create new setting with default settings
            var setting = new GeneralSetting();
            // Each GPS value starts at -1 and stays -1 when the GPS element or that child is
            // missing.
            setting.GPS = new GPSSetting();
            setting.GPS.MinimumDistance = -1;
            setting.GPS.MinimumTimeInterval = -1;
            setting.GPS.UploadInterval = -1;

            try
            {
                XElement generalSetting = soap.Element(XName.Get(TAG_GENERAL_SETTING, NAMESPACE));
                // Without a GeneralSetting element the result keeps every default, including
                // GeneralSetting's own defaults for the sync, connection and password fields.
                if (generalSetting == null) return setting;

                //for older .xml without offline admin enabled
                setting.OfflineAdminEnabled = (bool?) generalSetting.Element(XName.Get(TAG_OFFLINE_ADMIN, NAMESPACE)) ?? false;

                XElement gps = generalSetting.Element(XName.Get(TAG_GPS, NAMESPACE));
                // A missing GPS element also ends parsing early, so the background sync,
                // connection monitoring, login mode and save-password tags are not read even if
                // present.
                if (gps == null) return setting;

                // Explicit XElement conversion to int? gives null for a missing element and throws
                // FormatException for non-numeric text, which the outer catch wraps.
                var minDistance = (int?) gps.Element(XName.Get(TAG_MIN_DISTANCE, NAMESPACE));
                if (minDistance != null)
                    setting.GPS.MinimumDistance = (int) minDistance;

                var minTimeInterval = (int?) gps.Element(XName.Get(TAG_MIN_TIME_INTERVAL, NAMESPACE));
                if (minTimeInterval != null)
                    setting.GPS.MinimumTimeInterval = (int) minTimeInterval;

                var uploadInterval = (int?) gps.Element(XName.Get(TAG_UPLOAD_INTERVAL, NAMESPACE));
                if (uploadInterval != null)
                    setting.GPS.UploadInterval = (int) uploadInterval;

                var backgroundSyncClientTypeStr = (string) generalSetting.Element(XName.Get(TAG_BACKGROUND_SYNC_CLIENT_TYPE, NAMESPACE));
                if (!string.IsNullOrEmpty(backgroundSyncClientTypeStr))
                {
                    // Spaces are removed and the name is matched case-insensitively, so "on by
                    // auto online offline" becomes OnByAutoOnlineOffline; an unknown name throws
                    // ArgumentException.
                    setting.BackgroundSyncClientType = (BackgroundSyncClientType) Enum.Parse(typeof (BackgroundSyncClientType),
                        backgroundSyncClientTypeStr.Replace(" ", ""), true);
                }

                var backgroundSyncIntervalStr = (string)generalSetting.Element(XName.Get(TAG_BACKGROUND_SYNC_INTERVAL, NAMESPACE));
                if (!string.IsNullOrEmpty(backgroundSyncIntervalStr))
                {
                    // The same element is read twice: first as text to skip empty values, then
                    // converted to int? for the interval.
                    int? backgroundSyncInterval = (int?)generalSetting.Element(XName.Get(TAG_BACKGROUND_SYNC_INTERVAL, NAMESPACE));
                    if (backgroundSyncInterval != null)
                        setting.BackgroundSyncronizationInterval = (int)backgroundSyncInterval;
                }

                string connectionMonitorStr = (string)generalSetting.Element(XName.Get(TAG_CONNECTION_STATUS_MONITORING, NAMESPACE));
                // Any non-empty value other than "By Client" hands monitoring to the server, and
                // the number StringHelper.GetNumber returns from the text is parsed as the
                // interval.
                if (!string.IsNullOrEmpty(connectionMonitorStr) && connectionMonitorStr != CONNECTION_STATUS_MONITORING_BY_CLIENT)
                {
                    setting.IsConnectionStateMonitoringSetByClient = false;
                   
                    setting.ConnectionStateMonitoringInterval = Int32.Parse(StringHelper.GetNumber(connectionMonitorStr));
                }

                string connectionMode = (string)generalSetting.Element(XName.Get(TAG_CONNECTION_MODE, NAMESPACE));
                if (!string.IsNullOrEmpty(connectionMode) && connectionMode != CONNECTION_MODE_BY_CLIENT)
                {
                    setting.IsConnectionModeSetByClient = false;
                    // Spaces and slashes are removed before a case-insensitive enum match, so "A /
                    // B" becomes "AB".
                    setting.ConnectionModeNAV = (ConnectionMode)Enum.Parse(typeof(ConnectionMode), connectionMode.Replace(" ", "").Replace("/", ""), true);
                    // This runs after the background sync tag is read, so a sync value of Off is
                    // replaced by OnByAutoOnlineOffline when the login mode is auto
                    // online/offline; other sync values are kept.
                    if (setting.BackgroundSyncClientType == BackgroundSyncClientType.Off)
                    {
                        if (ConnectionModeHelper.IsConnectionModeAutoOnlineOffline(setting.ConnectionModeNAV.Value))
                        {
                            setting.BackgroundSyncClientType = BackgroundSyncClientType.OnByAutoOnlineOffline;
                        }
                    }

                    if (ConnectionModeHelper.IsConnectionModeAutoOnlineOffline(setting.ConnectionModeNAV.Value))
                    {
                        // When monitoring is left to the client and no positive
                        // ConnMonitoringInterval is stored for this login, 10 is saved there; this
                        // changes the settings store, not the returned object.
                        if (setting.IsConnectionStateMonitoringSetByClient &&
                            SessionManager.Instance.SettingsByLogin.LoadSettingInt("ConnMonitoringInterval") <= 0)
                        {
                            SessionManager.Instance.SettingsByLogin.SaveSetting("ConnMonitoringInterval", 10);
                        }
                    }
                }

                // Password saving defaults to true when the tag is missing, unlike offline admin,
                // which defaults to false.
                setting.SavePasswordEnabled = (bool?) generalSetting.Element(XName.Get(TAG_SAVE_PASSWORD_ENABLED, NAMESPACE)) ?? true;

                Trace.LogInfo("General settings Soap: \n{0}", generalSetting.ToString());
            }
            catch (Exception e)
            {
                // The original exception stays as the inner exception; SessionManager failures in
                // the login-mode step are wrapped the same way.
                throw new InvalidSOAPException(e);    
            }

            return setting;
        }
    }
}

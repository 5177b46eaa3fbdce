/*
 * Builds the data sent with a configuration request and stores the server's returned configuration
 * in login-scoped settings and the backup database. Flow filters changed since "FFLastUploadTime"
 * are turned into tab-separated lines, and the newest change time is reported separately.
 * SaveConfiguration later persists that time, so the next build only picks up later edits. Offline
 * page sync times are also sent as tab-separated lines. User key selections are merged with the
 * server's list, and their upload times move through two settings that roll forward on every
 * uploading save. Most shared state is reached through the SessionManager.Instance singleton.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Linq;
using AldeLin.Card.FieldValues;
using AldeLin.Database;
using AldeLin.Login;
using AldeLin.Model.Configuration;
using AldeLin.Synchronization;
using AldeLin.Utils;
using AldeLin.WebService;

namespace AldeLin
{
    /// <summary>
    /// Downloads and saves configuration data
    /// </summary>
    public partial class ConfigurationDownloader : Synchronization.ICancelable
    {
        /// <summary>
        /// Runs the server's GetConfiguration call through _Cancellation.CallSoap. The user name is
        /// passed as a method group, so it is not computed here; a string is only produced when the
        /// delegate is invoked.
        /// </summary>
        private Config GetConfigurationWithWeakEncryption(string oldQueryID, LoginInfo loginInfo,
            string flowFiltersStringToUpload, string offlinePagesLastSyncDT, int functionVersion, string schemaVersion)
        {
            return _Cancellation.CallSoap(() => SessionManager.Instance.ServerCaller.GetConfiguration(oldQueryID,
                DeviceHelper.GetDeviceId(),
                schemaVersion, loginInfo.IsOffline,
                loginInfo.IsAutoOnlineOffline, CreateWeakEncryptedUserName, flowFiltersStringToUpload, offlinePagesLastSyncDT, functionVersion));
        }

        /// <summary>
        /// Builds the scrambled name from this instance's own user data.
        /// </summary>
        private string CreateWeakEncryptedUserName()
        {
            return CreateWeakEncryptedUserName(CreateUserData());
        }

        /// <summary>
        /// Static variant for callers that have a login configuration and an O365 result but no
        /// downloader instance.
        /// </summary>
        public static string CreateWeakEncryptedUserName(LoginConfiguration loginConfig, O365AuthResult o365Result)
        {
            return CreateWeakEncryptedUserName(CreateUserData(loginConfig, o365Result));
        }

        /// <summary>
        /// Base64-encodes the user data and strips the padding. A random alphabet character is
        /// inserted after every remaining character, and the result is then re-padded. Example:
        /// "QUI=" trims to "QUI", becomes six characters such as "QxUyIz", and gains "==" for a
        /// length of 8. The original characters always sit at the even indexes.
        /// </summary>
        private static string CreateWeakEncryptedUserName(string userData)
        {
            const string basicCharacters = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789+/";
            string encodedUserName = StringHelper.Base64Encode(userData);
            StringBuilder encryptedUserName = new StringBuilder();
            // A new Random is created on every call, so the same input gives different output each
            // time.
            Random rnd = new Random();

            // Delete '=' characters and add characters between every character. 
            string unencodedUserName = encodedUserName.TrimEnd(new char[] { '=' });
            for (int i = 0; i < unencodedUserName.Length; i++)
            {
                char encodedChar = unencodedUserName[i];
                encryptedUserName.Append(encodedChar);
                // The filler is drawn from the same 64-character Base64 alphabet, so it cannot be
                // told apart by character set.
                encryptedUserName.Append(basicCharacters[rnd.Next(basicCharacters.Length)]);
            }

            // Restore character count to multiple of 4
            while (encryptedUserName.Length % 4 != 0)
            {
                encryptedUserName.Append("=");
            }

            return encryptedUserName.ToString();
        }

        /// <summary>
        /// Returns one "PageName&lt;TAB&gt;time" line per offline page, with no trailing newline.
        /// Pages whose stored last-modified value is the minimum date are left out, and if none
        /// remain the result is an empty string.
        /// </summary>
        private string BuildOfflinePageLastSyncDTString(IDatabaseManager dbManager)
        {
            var offlinePages = _SchemaHandler.LoadOfflinePages();
            List<KeyValuePair<Page, string>> offPageList = new List<KeyValuePair<Page, string>>();
            foreach (Page offPage in offlinePages)
            {
                var modifiedTime = new DateTimeFieldValue(dbManager.LoadSettingPageLastModified(offPage));
                if (!modifiedTime.IsMinValue)
                {
                    offPageList.Add(new KeyValuePair<Page, string>(offPage, modifiedTime.GetReal()));
                }
            }
            
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < offPageList.Count; i++)
            {
                KeyValuePair<Page, string> aPageAndDT = offPageList[i];
                sb.AppendFormat("{0}\t{1}", aPageAndDT.Key.Name, aPageAndDT.Value);
                // The line break goes only between entries, so the last entry has no trailing
                // newline.
                if (i != offPageList.Count - 1)
                {
                    sb.AppendLine();
                }
            }

            return sb.ToString();
        }
        
        /// <summary>
        /// Picks the flow filters modified after "FFLastUploadTime" but emits every filter of each
        /// affected page, changed or not. Example: if A on page P1 changed while B on P1 and C on
        /// P2 did not, the output is the A and B lines. The out value is null, and the result
        /// empty, when nothing changed.
        /// </summary>
        private static string BuildFlowFiltersToUploadString(IDatabaseManager dbManager, out long? newestModifiedTime)
        {
            // The setting is stored as ulong and read back as long. SaveConfiguration writes it
            // through a ulong cast.
            var lastUploadTime = (long)dbManager.LoadSettingULong("FFLastUploadTime");
            // The cut-off time comes from the dbManager argument, but the filters themselves are
            // always read from SessionManager.Instance.DatabaseManager.
            var allFlowFilters = SessionManager.Instance.DatabaseManager.GetFlowFilters();
            var changedFlowFilters = allFlowFilters.Where(ff => ff.ModifiedTime > lastUploadTime).ToList();
            newestModifiedTime = null;
            if (changedFlowFilters.Count == 0)
            {
                return string.Empty;
            }
            else
            {
                // Value cannot fail here: the list is non-empty, and each element passed the
                // ModifiedTime > lastUploadTime test, which a null time never passes.
                newestModifiedTime = changedFlowFilters.Max(ff => ff.ModifiedTime).Value;
            }
            
            var affectedPageNames = new List<string>();
            
            foreach (FlowFilterItem changedFlowFilter in changedFlowFilters)
            {
                // Collects page names once each, keeping first-seen order, so each affected page's
                // filters are appended only once.
                if (!affectedPageNames.Any(pageName => pageName == changedFlowFilter.PageName))
                {
                    affectedPageNames.Add(changedFlowFilter.PageName);
                }
            }

            var flowFilters = new List<FlowFilterItem>();
            foreach (var pageName in affectedPageNames)
            {
                flowFilters.AddRange(allFlowFilters.Where(ff => ff.PageName == pageName));
            }
            
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < flowFilters.Count; i++)
            {
                FlowFilterItem flowFilter = flowFilters[i];
                // Each line has four fields: page name, field name, real value and visible value.
                // Lines are separated by line breaks with no trailing one.
                sb.AppendFormat("{0}\t{1}\t{2}\t{3}", flowFilter.PageName, flowFilter.FieldName, 
                    flowFilter.RealValue, flowFilter.VisibleValue);
                if (i != flowFilters.Count - 1)
                {
                    sb.AppendLine();
                }
            }

            return sb.ToString();
        }

        /// <summary>
        /// Applies the same cut-off as BuildFlowFiltersToUploadString but returns both lists
        /// instead of a string, and reports no newest time.
        /// </summary>
        private static void GetModifiedFlowFilters(IDatabaseManager lastTimeDbManager, 
            out IList<FlowFilterItem> flowFilters, out IList<FlowFilterItem> changedFlowFilters)
        {
            var lastUploadTime = (long)lastTimeDbManager.LoadSettingULong("FFLastUploadTime");
            flowFilters = SessionManager.Instance.DatabaseManager.GetFlowFilters();
            changedFlowFilters = flowFilters.Where(ff => ff.ModifiedTime > lastUploadTime).ToList();
        }
        
        /// <summary>
        /// Steps for the user, features, theme and date or number formats run only when isBgSync is
        /// false. Versions, number series, flow filters, exchange rates, key selections and server
        /// time are written on every call.
        /// </summary>
        private void SaveConfiguration(Config config, bool uploadAlso, long? ffNewestModifiedTime, bool isBgSync)
        {
            Trace.LogInfo($"{nameof(ConfigurationDownloader)}::{nameof(SaveConfiguration)}: called");
            if (!isBgSync)
            {
                SessionManager.Instance.SettingsByLogin.DeleteAllUserInfo();
                SessionManager.Instance.SettingsByLogin.InsertUserInfo(config.UserInfo);
                
                if (_LoginConfiguration.IsConnectedToDemo)
                {
                    // Demo connections always get RFID added before the features are saved, so the
                    // check below never disables it for them.
                    config.Features.Add(MNFeature.RFID);
                }

                FeatureHelper.SaveFeatures(config.Features);
                if (!FeatureHelper.IsEnabled(MNFeature.RFID, config.Features))
                {
                    // Forces the local RFID switch off whenever the server's feature list does not
                    // enable it.
                    SessionManager.Instance.SettingsByLogin.SaveSetting("SettingRFIDEnabled", false);
                }
                new LoginSettingDatabaseHelper(SessionManager.Instance.SettingsByLogin).InsertColors(config.ThemeColors);

                if (config.Style != null)
                    ThemeManager.Instance.SaveStyle(config.Style, _LoginConfiguration.ConfigurationName);
            }

            Trace.LogDebug($"{nameof(ConfigurationDownloader)}::{nameof(SaveConfiguration)}: versions");
            SessionManager.Instance.BackupDatabaseManager.SaveSetting
                ("AddonVersionMajor", config.ConfigInfo.AddonVersion.Major);
            SessionManager.Instance.BackupDatabaseManager.SaveSetting
                 ("AddonVersionMinor", config.ConfigInfo.AddonVersion.Minor);
            SessionManager.Instance.BackupDatabaseManager.SaveSetting
                ("AddonVersionRevision", config.ConfigInfo.AddonVersion.Build);
            SessionManager.Instance.BackupDatabaseManager.SaveSetting
                ("AddonVersionBuildNumber", config.ConfigInfo.AddonVersion.Revision);
            SessionManager.Instance.AddonVersionHelper.Version = config.ConfigInfo.AddonVersion;

            Trace.LogDebug($"{nameof(ConfigurationDownloader)}::{nameof(SaveConfiguration)}: no series");
            SessionManager.Instance.BackupDatabaseManager.InsertNoSeries(config.NoSeries);
            
            Trace.LogDebug($"{nameof(ConfigurationDownloader)}::{nameof(SaveConfiguration)}: flow filters");
            SessionManager.Instance.BackupDatabaseManager.InsertFlowFilters(config.FlowFilters);
            
            // The time is advanced only when flow filters were actually sent, and only after the
            // server's filters are stored.
            if (ffNewestModifiedTime != null)
            {
                SessionManager.Instance.BackupDatabaseManager.SaveSetting("FFLastUploadTime", 
                    (ulong)ffNewestModifiedTime.Value);
            }

            Trace.LogDebug($"{nameof(ConfigurationDownloader)}::{nameof(SaveConfiguration)}: exchange rates");
            SessionManager.Instance.BackupDatabaseManager.InsertExchangeRates(config.ExchangeRates);
            
            // GPS data is uploaded only during an uploading sync, and only on platforms that
            // support GPS.
            if (uploadAlso && MNPlatform.Inst.PlatformBehavior.IsGPSSupported)
            {
                SessionManager.Instance.GPSTrackingManager.UploadAndDelete();
            }

            Trace.LogDebug($"{nameof(ConfigurationDownloader)}::{nameof(SaveConfiguration)}: UploadAndSaveUserKeySelections");
            UploadAndSaveUserKeySelections(config, uploadAlso, SessionManager.Instance.BackupDatabaseManager);

            SessionManager.Instance.BackupDatabaseManager.SaveSetting("ServerTime",
                DateTimeFieldValue.DateToRealValue(config.ConfigInfo.ServerDate));

            SessionManager.Instance.SettingsByLogin.SaveSetting("ServerLocaleId",
                config.ConfigInfo.LocaleId);

            if (uploadAlso)
            {
                Trace.LogDebug($"{nameof(ConfigurationDownloader)}::{nameof(SaveConfiguration)}: upload settings");
                UploadAppSettingsIfNeeded();
            }
            
            // When the server controls the connection mode and the mode is auto online/offline, a
            // missing or non-positive stored monitoring interval is set to 10. This block runs for
            // background syncs too.
            if (!config.GeneralSettings.IsConnectionModeSetByClient)
            {
                if (ConnectionModeHelper.IsConnectionModeAutoOnlineOffline(
                        config.GeneralSettings.ConnectionModeNAV.Value)
                    && config.GeneralSettings.IsConnectionStateMonitoringSetByClient
                    && SessionManager.Instance.SettingsByLogin.LoadSettingInt("ConnMonitoringInterval") <= 0)
                {
                    SessionManager.Instance.SettingsByLogin.SaveSetting("ConnMonitoringInterval", 10);
                }
            }

            if (!isBgSync)
            {
                Trace.LogDebug($"{nameof(ConfigurationDownloader)}::{nameof(SaveConfiguration)}: general settings");
                // Evaluated from the addon version before the general settings are saved.
                var setConnectionCheckTimeout = 
                    AddonVersionHelper.IsConnectionCheckTimeoutSetByAddonWithParam(config.ConfigInfo.AddonVersion);
                new LoginSettingDatabaseHelper(SessionManager.Instance.SettingsByLogin).SaveGeneralSetting(config.GeneralSettings);

                Trace.LogDebug($"{nameof(ConfigurationDownloader)}::{nameof(SaveConfiguration)}: connection params");
                if (setConnectionCheckTimeout)
                {
                    ConnectionStateMonitor.Instance.TimeoutSec = config.GeneralSettings.ConnectionStateMonitoringTimeout.Value;
                }

                // Same rule as above, but it checks the monitor's in-memory interval and updates
                // it as well as the setting. It needs IsConnectionStateMonitoringSetByClient to be
                // true, so it never collides with the server override below.
                if (!config.GeneralSettings.IsConnectionModeSetByClient)
                {
                    if (ConnectionModeHelper.IsConnectionModeAutoOnlineOffline(config.GeneralSettings.ConnectionModeNAV.Value) 
                        && config.GeneralSettings.IsConnectionStateMonitoringSetByClient && ConnectionStateMonitor.Instance.IntervalSec <= 0)
                    { 
                        ConnectionStateMonitor.Instance.IntervalSec = 10;
                        SessionManager.Instance.SettingsByLogin.SaveSetting("ConnMonitoringInterval", ConnectionStateMonitor.Instance.IntervalSec);
                    }
                } 

                if (!config.GeneralSettings.IsConnectionStateMonitoringSetByClient)
                {
                    // When the client does not control monitoring, the server's interval replaces
                    // the monitor's value unconditionally.
                    ConnectionStateMonitor.Instance.IntervalSec = config.GeneralSettings.ConnectionStateMonitoringInterval;
                }

                Trace.LogDebug($"{nameof(ConfigurationDownloader)}::{nameof(SaveConfiguration)}: format params");
                SessionManager.Instance.SettingsByLogin.SaveSetting("ServerTimeZone", config.ConfigInfo.ServerTimeZone);
                SessionManager.Instance.SettingsByLogin.SaveSetting("UpDateFormat", config.ConfigInfo.UPDateFormat);
                SessionManager.Instance.SettingsByLogin.SaveSetting("UpDateTimeFormat", config.ConfigInfo.UPDateTimeFormat);
                SessionManager.Instance.SettingsByLogin.SaveSetting("UpDecimalSeparator", config.ConfigInfo.UPDecimalSeparator);
                SessionManager.Instance.SettingsByLogin.SaveSetting("UpMessagePartDoesNotExists", config.ConfigInfo.UPMessagePartAlreadyDeleted);
                SessionManager.Instance.SettingsByLogin.SaveSetting("UpMessagePartOtherUser", config.ConfigInfo.UPMessagePartOtherUserHasModified);
                // These are static fields, so the new formats and time zone apply to all later
                // value conversions in the process.
                DateTimeFieldValue.UP_FILTER_FORMAT = config.ConfigInfo.UPDateTimeFormat;
                DateTimeFieldValue.TIME_ZONE = config.ConfigInfo.ServerTimeZone;
                DateFieldValue.UP_FILTER_FORMAT = config.ConfigInfo.UPDateFormat;
                DecimalFieldValue.UP_FILTER_SEPARATOR = config.ConfigInfo.UPDecimalSeparator;
            }

            Trace.LogInfo($"{nameof(ConfigurationDownloader)}::{nameof(SaveConfiguration)}: finished");
        }

        /// <summary>
        /// Runs only while "AppSettingsNeedUpload" is set, and the flag is cleared after one
        /// attempt even if the server returns no hash. The stored hashes and the file move change
        /// only on a non-empty hash.
        /// </summary>
        private void UploadAppSettingsIfNeeded()
        {
            if (SessionManager.Instance.SettingsByLogin.LoadSettingBool("AppSettingsNeedUpload", false))
            {
                string filePath = DeviceSettingsHelper.GetUploadToServerFilePath(SessionManager.Instance.LoginConfiguration);
                string base64EncodedContent = MNPlatform.Inst.SystemFileHelper.ReadFileContentInBase64(filePath);
                string newHashSum = SessionManager.Instance.ServerCaller.UploadAppSettings(base64EncodedContent);
                if (!string.IsNullOrEmpty(newHashSum))
                {
                    SessionManager.Instance.SettingsByLogin.SaveSetting("AppSettingsHashServer", newHashSum);
                    SessionManager.Instance.SettingsByLogin.SaveSetting("AppSettingsHashApproved", newHashSum);
                    DeviceSettingsHelper.MoveFileToServerXML(SessionManager.Instance.LoginConfiguration, filePath);
                }
                SessionManager.Instance.SettingsByLogin.SaveSetting("AppSettingsNeedUpload", false);
                Trace.LogInfo($"{nameof(ConfigurationDownloader)}::AppSettings uploaded");
            }
        }

        /// <summary>
        /// Merges local modified key selections into the server's list, which is mutated in place
        /// and then stored. When uploading, it also sends each selection modified after
        /// "UKSBeforeLastUploadTime", then rolls the two settings forward. Example: with
        /// Before=100, Last=200 and local times 150 and 250, both are sent, and the settings become
        /// Before=200, Last=250.
        /// </summary>
        private void UploadAndSaveUserKeySelections(Config config, bool uploadAlso, IDatabaseManager backupDbManager)
        {
            // Sorted ascending by ModifiedTime, so the last uploaded item leaves the newest time
            // in newLastUploadTime.
            var localKeySelections = SessionManager.Instance.DatabaseManager.GetModifiedUserKeySelections()
                .OrderBy(uks => uks.ModifiedTime).ToList();
            
            List<UserKeySelection> updatedUserKeySelections = config.UserKeySelections;
            
            var lastLastUploadTime = (long) backupDbManager.LoadSettingULong("UKSBeforeLastUploadTime");
            var lastUploadTime = (long) backupDbManager.LoadSettingULong("UKSLastUploadTime");
            // UTC ticks, kept as the new "UKSLastUploadTime" when nothing is uploaded.
            var newLastUploadTime = DateTime.Now.ToUniversalTime().Ticks;
            
            foreach (var localKeySelection in localKeySelections)
            {
                if (uploadAlso)
                {
                    if (localKeySelection.ModifiedTime > lastLastUploadTime)
                    {
                        _Cancellation.CallSoap(() => SessionManager.Instance.ServerCaller.UploadUserKeySelection(
                            localKeySelection.PageNo, localKeySelection.KeyNo, localKeySelection.Ascending));
                        
                        newLastUploadTime = (long) localKeySelection.ModifiedTime;
                    }
                }
                
                var isUKSUpdated = false;
                // A local selection overrides the first server entry with the same PageNo.
                // Otherwise it is appended as a new entry marked NotModified.
                foreach (var updatedUKS in updatedUserKeySelections)
                {
                    if (localKeySelection.PageNo == updatedUKS.PageNo)
                    {
                        updatedUKS.KeyNo = localKeySelection.KeyNo;
                        updatedUKS.Ascending = localKeySelection.Ascending;
                        isUKSUpdated = true;
                        
                        break;
                    }
                }
                
                if (!isUKSUpdated)
                {
                    var newUserKeySelection = new UserKeySelection
                    {
                        PageNo = localKeySelection.PageNo,
                        KeyNo = localKeySelection.KeyNo,
                        Ascending = localKeySelection.Ascending,
                        Status = UserKeySelection.State.NotModified
                    };
                    
                    updatedUserKeySelections.Add(newUserKeySelection);
                }
            }

            // Stops before any database write if cancellation was requested during the uploads.
            _Cancellation.Check();
            
            backupDbManager.InsertUserKeySelections(updatedUserKeySelections);
            
            // Without uploading, the stored upload times stay unchanged.
            if (!uploadAlso)
            {
                return;
            }
            
            backupDbManager.SaveSetting("UKSBeforeLastUploadTime", (ulong) lastUploadTime);
            backupDbManager.SaveSetting("UKSLastUploadTime", (ulong) newLastUploadTime);
        }
        
        /// <summary>
        /// True only when the schema exists for the backup database's addon version and the
        /// offline-data-downloaded flag is set.
        /// </summary>
        public static bool HasOfflineDatabase(IDatabaseManager backupDbManager, LoginConfiguration loginConfig)
        {
            bool doesSchemaExist = new SchemaHandler(loginConfig).DoesExist(backupDbManager.AddonVersion);
            return doesSchemaExist && backupDbManager.LoadSettingBool("SETTINGS_OFFLINE_DATA_DOWNLOADED");
        }
        
        private bool ArePendingOfflineChanges()
        {
            return SessionManager.Instance.DatabaseManager.ArePendingOfflineChanges();
        }

        /// <summary>
        /// Matches the message text on the exception or on its direct inner exception only. Because
        /// &amp;&amp; binds tighter than ||, the inner exception is checked only when it is
        /// non-null.
        /// </summary>
        private static bool IsThereArePendingUploadedModificationsException(Exception ex)
        {
            return ex.Message.Contains("Offline Admin Error: There are any pending log entries.")
                || ex.InnerException != null && ex.InnerException.Message.Contains("Offline Admin Error: There are any pending log entries.");
        }
    }
}

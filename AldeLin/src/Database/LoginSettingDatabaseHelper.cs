/*
 * Stores and reloads login-level settings, theme colours and a GeneralSetting, as named values in
 * the store behind an ILoginSettingDatabaseManager. Each public instance method brackets its work
 * between AcquireLock and ReleaseLock, releasing in a finally block even when a call throws.
 * Saving first deletes keys by prefix and then writes each value under a fixed name. Loading reads
 * those names back and fills defaults for absent ones; it also runs UpgradePlaySoundSettings and
 * LoadConnectionMonitoringInfo while its lock is held.
 */
using AldeLin.Model.Configuration;
using AldeLin.Utils;
using AldeLin.ViewModelController;
using AldeLin.WebService;
using System.Collections.Generic;

namespace AldeLin.Database
{
    public class LoginSettingDatabaseHelper
    {
        public const string FILE_NAME = "_MN_AppSettings";

        /// <summary>
        /// The injected store used by every method; nothing here checks it for null.
        /// </summary>
        private ILoginSettingDatabaseManager _LoginSettingDBManager;

        public LoginSettingDatabaseHelper(ILoginSettingDatabaseManager iLoginSettingDatabesManager)
        {
            this._LoginSettingDBManager = iLoginSettingDatabesManager;
        }

        /// <summary>
        /// Replaces the whole set of theme colours. Every key starting with
        /// ThemeManager.SETTING_PREFIX is deleted, then one key per colour is written as the prefix
        /// plus its Type name; a null list just clears them. ThemeManager is then re-initialised
        /// from SessionManager's settings while the lock is still held.
        /// </summary>
        public void InsertColors(List<MNColor> colors)
        {
            _LoginSettingDBManager.AcquireLock();
            try
            {
                // Of these methods, only this one calls Initialize, and it does so before any
                // clearing or saving.
                _LoginSettingDBManager.Initialize();

                _LoginSettingDBManager.ClearSettingStartsWith(ThemeManager.SETTING_PREFIX);
                if (colors != null)
                {
                    foreach (MNColor type in colors)
                    {
                        _LoginSettingDBManager.SaveSetting(ThemeManager.SETTING_PREFIX + type.Type.ToString(), ThemeManager.GetColorvalue(type));
                    }
                }

                ThemeManager.Instance.Initialize(SessionManager.Instance.SettingsByLogin);
            }
            finally
            {
                _LoginSettingDBManager.ReleaseLock();
            }
        }

        /// <summary>
        /// Requires generalSetting and its GPS to be non-null. Deleting all keys that start with
        /// "GeneralSetting" first removes stale values. The keys ConnMonitoringTimeoutInterval,
        /// LockWaitInterval and IsPINLoginAllowed lack that prefix and are simply overwritten.
        /// </summary>
        public void SaveGeneralSetting(GeneralSetting generalSetting)
        {
            this._LoginSettingDBManager.AcquireLock();
            try
            {
                this._LoginSettingDBManager.ClearSettingStartsWith("GeneralSetting");
                this._LoginSettingDBManager.SaveSetting("GeneralSetting_OfflineAdminEnabled", generalSetting.OfflineAdminEnabled);

                this._LoginSettingDBManager.SaveSetting("GeneralSetting_GPS_MinimumDistance", generalSetting.GPS.MinimumDistance);
                this._LoginSettingDBManager.SaveSetting("GeneralSetting_GPS_MinimumTimeInterval", generalSetting.GPS.MinimumTimeInterval);
                this._LoginSettingDBManager.SaveSetting("GeneralSetting_GPS_UploadInterval", generalSetting.GPS.UploadInterval);

                // The enum is written by name and read back with a case-insensitive Enum.Parse.
                this._LoginSettingDBManager.SaveSetting("GeneralSetting_BGSync_Client_Type", generalSetting.BackgroundSyncClientType.ToString());
                this._LoginSettingDBManager.SaveSetting("GeneralSetting_BGSync_Interval", generalSetting.BackgroundSyncronizationInterval);

                this._LoginSettingDBManager.SaveSetting("GeneralSetting_ConnMonitoringSetByClient", generalSetting.IsConnectionStateMonitoringSetByClient);
                this._LoginSettingDBManager.SaveSetting("GeneralSetting_ConnMonitoringInterval", generalSetting.ConnectionStateMonitoringInterval);
                // A null timeout writes nothing, so any value stored earlier under this key stays.
                if (generalSetting.ConnectionStateMonitoringTimeout != null)
                {
                    this._LoginSettingDBManager.SaveSetting("ConnMonitoringTimeoutInterval", generalSetting.ConnectionStateMonitoringTimeout.Value);
                }
                this._LoginSettingDBManager.SaveSetting("GeneralSetting_ConnModeSetByClient", generalSetting.IsConnectionModeSetByClient);
                // Stored as its integer value; LoadGeneralSetting casts the integer back.
                this._LoginSettingDBManager.SaveSetting("GeneralSetting_ConnMode", (int)generalSetting.ConnectionMode);

                this._LoginSettingDBManager.SaveSetting("GeneralSetting_BingMapApiKey", generalSetting.BingMapsApiKey);

                this._LoginSettingDBManager.SaveSetting("GeneralSetting_Push_Not_Name", generalSetting.PushNotificationName);
                this._LoginSettingDBManager.SaveSetting("GeneralSetting_Push_Not_Connection_String", generalSetting.PushNotificationConnectionString);
                this._LoginSettingDBManager.SaveSetting("GeneralSetting_Push_Not_Categories", generalSetting.PushNotificationCategories);

                // Kept as whole tenths, truncated: 2.57 becomes 25 and loads back as 2.5.
                this._LoginSettingDBManager.SaveSetting("LockWaitInterval", (int)(generalSetting.LockWaitInterval * 10));

                this._LoginSettingDBManager.SaveSetting("IsPINLoginAllowed", generalSetting.IsPINLoginAllowed);
            }
            finally
            {
                this._LoginSettingDBManager.ReleaseLock();
            }
        }

        /// <summary>
        /// Builds a fresh GeneralSetting from the keys SaveGeneralSetting writes, read back under
        /// the same names; the timeout is the exception and is loaded through
        /// ConnectionStateMonitorHelper.
        /// </summary>
        public GeneralSetting LoadGeneralSetting()
        {
            this._LoginSettingDBManager.AcquireLock();
            try
            {
                GeneralSetting generalSetting = new GeneralSetting();
                generalSetting.OfflineAdminEnabled = this._LoginSettingDBManager.LoadSettingBool("GeneralSetting_OfflineAdminEnabled");

                generalSetting.GPS = new GPSSetting();
                generalSetting.GPS.MinimumDistance = this._LoginSettingDBManager.LoadSettingInt("GeneralSetting_GPS_MinimumDistance");
                generalSetting.GPS.MinimumTimeInterval = this._LoginSettingDBManager.LoadSettingInt("GeneralSetting_GPS_MinimumTimeInterval");
                generalSetting.GPS.UploadInterval = this._LoginSettingDBManager.LoadSettingInt("GeneralSetting_GPS_UploadInterval");

                generalSetting.BackgroundSyncronizationInterval = this._LoginSettingDBManager.LoadSettingInt("GeneralSetting_BGSync_Interval");
                string bgsyncClient = this._LoginSettingDBManager.LoadSetting("GeneralSetting_BGSync_Client_Type");
                // An absent or empty value leaves the property's default; an unknown name makes
                // Enum.Parse throw.
                if (!string.IsNullOrEmpty(bgsyncClient))
                {
                    generalSetting.BackgroundSyncClientType =
                        (BackgroundSyncClientType)System.Enum.Parse(typeof(BackgroundSyncClientType), bgsyncClient, true);
                }

                bool isConnectionStateMonitoringSetByClient;
                int connectionStateMonitoringInterval;
                // This nests a second AcquireLock/ReleaseLock pair inside the one already held.
                LoadConnectionMonitoringInfo(out isConnectionStateMonitoringSetByClient, out connectionStateMonitoringInterval);
                generalSetting.IsConnectionStateMonitoringSetByClient = isConnectionStateMonitoringSetByClient;
                generalSetting.ConnectionStateMonitoringInterval = connectionStateMonitoringInterval;
                generalSetting.ConnectionStateMonitoringTimeout = WebService.ConnectionStateMonitorHelper.LoadTimeoutFromDb(this._LoginSettingDBManager);

                // The raw string is checked because a bool load alone cannot tell a missing key
                // from false. With no stored flag, the client sets the mode and it is
                // OnlineOffline; ConnMode is read only when the flag exists.
                if (string.IsNullOrEmpty(this._LoginSettingDBManager.LoadSetting("GeneralSetting_ConnModeSetByClient")))
                {
                    generalSetting.IsConnectionModeSetByClient = true;
                    generalSetting.ConnectionMode = ConnectionMode.OnlineOffline;
                }
                else
                {
                    generalSetting.IsConnectionModeSetByClient = this._LoginSettingDBManager.LoadSettingBool("GeneralSetting_ConnModeSetByClient");
                    generalSetting.ConnectionMode = (ConnectionMode)this._LoginSettingDBManager.LoadSettingInt("GeneralSetting_ConnMode");
                }

                // Runs the sound-setting migration under this lock; its results are not part of
                // the returned object.
                UpgradePlaySoundSettings(_LoginSettingDBManager);

                generalSetting.BingMapsApiKey = this._LoginSettingDBManager.LoadSetting("GeneralSetting_BingMapApiKey");

                generalSetting.PushNotificationName = this._LoginSettingDBManager.LoadSetting("GeneralSetting_Push_Not_Name");
                generalSetting.PushNotificationConnectionString = this._LoginSettingDBManager.LoadSetting("GeneralSetting_Push_Not_Connection_String");
                generalSetting.PushNotificationCategories = this._LoginSettingDBManager.LoadSetting("GeneralSetting_Push_Not_Categories");

                // A missing value gives 0, and a stored 25 gives 2.5.
                generalSetting.LockWaitInterval = this._LoginSettingDBManager.LoadSettingInt("LockWaitInterval", 0) / 10f;

                // PIN login is allowed unless a stored value says otherwise.
                generalSetting.IsPINLoginAllowed = this._LoginSettingDBManager.LoadSettingBool("IsPINLoginAllowed", true);
                return generalSetting;
            }
            finally
            {
                this._LoginSettingDBManager.ReleaseLock();
            }
        }

        /// <summary>
        /// Takes no lock itself, so callers bracket it as LoadGeneralSetting does. A non-empty
        /// PlaySoundOnSuccess marks the migration as done. Otherwise the old
        /// PlaySoundOnModification flag, false if missing, is copied to the success and error
        /// settings. It is also copied to the message setting, except on iOS, where that one is
        /// always true.
        /// </summary>
        public static void UpgradePlaySoundSettings(ILoginSettingDatabaseManager loginSettingDBManager)
        {
            if (!string.IsNullOrEmpty(loginSettingDBManager.LoadSetting("PlaySoundOnSuccess", string.Empty)))
            {
                return;
            }

            bool oldPlaySoundOnModification = loginSettingDBManager.LoadSettingBool("PlaySoundOnModification", false);

            #region migrate PlaySoundOnModification setting
            loginSettingDBManager.SaveSetting("PlaySoundOnSuccess", oldPlaySoundOnModification);
            loginSettingDBManager.SaveSetting("PlaySoundOnError", oldPlaySoundOnModification);
            loginSettingDBManager.SaveSetting("PlaySoundOnMessage", MNPlatform.Inst.PlatformType == MNPlatformType.iOS ? true : oldPlaySoundOnModification);
            #endregion
        }

        /// <summary>
        /// Public on its own and takes the lock itself. A missing flag means the client sets
        /// monitoring; the interval is read with the store's own default.
        /// </summary>
        public void LoadConnectionMonitoringInfo(out bool isConnectionStateMonitoringSetByClient, out int connectionStateMonitoringInterval)
        {
            this._LoginSettingDBManager.AcquireLock();
            try
            {
                if (string.IsNullOrEmpty(this._LoginSettingDBManager.LoadSetting("GeneralSetting_ConnMonitoringSetByClient")))
                {
                    isConnectionStateMonitoringSetByClient = true;
                }
                else
                {
                    isConnectionStateMonitoringSetByClient = this._LoginSettingDBManager.LoadSettingBool("GeneralSetting_ConnMonitoringSetByClient");
                }
                connectionStateMonitoringInterval = this._LoginSettingDBManager.LoadSettingInt("GeneralSetting_ConnMonitoringInterval");
            }
            finally
            {
                this._LoginSettingDBManager.ReleaseLock();
            }
        }
    }
}

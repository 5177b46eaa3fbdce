/*
 * Starts and stops the background synchronizer with an interval taken from general or per-login
 * settings. It carries the last sync finish time across a stop/start pair through the per-login
 * setting "LastBackgroundSyncTime": Stop saves it, and Start reads it, passes it on, then resets
 * it.
 */
using System;
using System.Threading;
using AldeLin.Card;
using AldeLin.Model.Configuration;
using AldeLin.List;
using AldeLin.Model;
using AldeLin.Offline;
using AldeLin.Resources.Strings;
using AldeLin.Utils;
using AldeLin.WebService;
using Newtonsoft.Json;
using AldeLin.Database;
using AldeLin.WebService.Exceptions;

namespace AldeLin.Synchronization
{
    public static class BackgroundSynchronizerHelper
    {
        public static void Start()
        {
            // Stays 0 when the client type matches none of the branches below, e.g. ByClient with
            // "BGSyncEnabled" off.
            int interval = 0;
            BackgroundSyncClientType backgroundSyncClient = SessionManager.Instance.GeneralSetting.BackgroundSyncClientType;
            if (backgroundSyncClient == BackgroundSyncClientType.OnByAutoOnlineOffline || (backgroundSyncClient == BackgroundSyncClientType.ByClient && SessionManager.Instance.SettingsByLogin.LoadSettingBool("BGSyncEnabled", false)))
            {
                // Per-login interval, 5 when never saved; used for the automatic online/offline
                // mode and for a client-enabled sync.
                interval = SessionManager.Instance.SettingsByLogin.LoadSettingInt("BGSyncInterval", 5);
            }
            else if (backgroundSyncClient == BackgroundSyncClientType.On)
            {
                interval = SessionManager.Instance.GeneralSetting.BackgroundSyncronizationInterval;
            }

            DateTime lastSynchFinishedTime = SessionManager.Instance.SettingsByLogin.LoadSettingDateTime("LastBackgroundSyncTime");
            BackgroundSynchronizer.Instance.Start(interval, lastSynchFinishedTime);
            // Once handed over, the stored time is reset to DateTime.MinValue, so a later Start
            // with no Stop in between starts without it.
            if (lastSynchFinishedTime != DateTime.MinValue)
                SessionManager.Instance.SettingsByLogin.SaveSetting("LastBackgroundSyncTime", DateTime.MinValue);
        }

        public static ManualResetEvent Stop(bool logoutNeeded, out BSState state)
        {
            // Read before Stop is called, so the caller gets the state the synchronizer had while
            // still running.
            state = BackgroundSynchronizer.Instance.State;
            SessionManager.Instance.SettingsByLogin.SaveSetting("LastBackgroundSyncTime", BackgroundSynchronizer.Instance.LastSynchFinishedTime);
            return BackgroundSynchronizer.Instance.Stop(false, logoutNeeded);
        }

        public static bool IsBackgroundSyncTurnedOn
        {
            get
            {
                BackgroundSyncClientType backgroundSyncClient = SessionManager.Instance.GeneralSetting.BackgroundSyncClientType;
                switch(backgroundSyncClient)
                {
                    case BackgroundSyncClientType.On:
                    case BackgroundSyncClientType.OnByAutoOnlineOffline:
                        return true;
                }
                // Same test Start uses to pick a configured interval: On and OnByAutoOnlineOffline
                // always count, ByClient only with the per-login flag set.
                return backgroundSyncClient == BackgroundSyncClientType.ByClient && SessionManager.Instance.SettingsByLogin.LoadSettingBool("BGSyncEnabled", false);
            }
        }
    }
}

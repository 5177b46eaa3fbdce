/*
 * Stops and restarts the logged-in session's background services around app suspension. Save stops
 * background sync, the connection monitor and GPS tracking, may start an asynchronous logout,
 * saves the app state and returns the background sync's wait handle. StartServices restarts the
 * services using stored settings, and StopServices stops them, destroys the session and waits for
 * sync to end. IsSaveInProgress and SaveEvent let other code check for, or wait on, a running
 * Save.
 */
using AldeLin.State;
using AldeLin.Synchronization;
using AldeLin.WebService;
using System;
using System.Threading;

namespace AldeLin.Utils
{
    public static class SuspendHandler
    {
        private static readonly Object __SaveLock = new Object();
        /// <summary>
        /// Read and written only under __SaveLock through the property.
        /// </summary>
        private static bool __IsSaveInProgress = false;
        public static bool IsSaveInProgress
        {
            get
            {
                lock (__SaveLock)
                {
                    return __IsSaveInProgress;
                }
            }
            private set
            {
                lock (__SaveLock)
                {
                    __IsSaveInProgress = value;
                }
            }
        }

        /// <summary>
        /// Manual-reset: it stays signaled after a Save ends until the next Save resets it, and it
        /// is unsignaled until the first Save finishes.
        /// </summary>
        public static ManualResetEvent SaveEvent { get; private set; }

        static SuspendHandler()
        {
            SaveEvent = new ManualResetEvent(false);
        }

        // returns the ManualResetEvent to wait for when background sync is finished
        public static ManualResetEvent Save(bool logoutNeededforBS)
        {
            Trace.LogInfo("SuspendHandler::Save: called");
            IsSaveInProgress = true;
            // Reset before any work so that waiters block for the whole save.
            SaveEvent.Reset();

            try
            {
                // With no logged-in session, null is returned; the finally block still clears the
                // flag and signals the event.
                if (SessionManager.Instance == null)
                {
                    return null;
                }

                if (!SessionManager.Instance.IsLoggedIn)
                {
                    return null;
                }

                BSState bsSt;

                var bsEvent = BackgroundSynchronizerHelper.Stop(logoutNeededforBS, out bsSt);
                ConnectionStateMonitor.Instance.Stop();
                SessionManager.Instance.GPSTrackingManager.Stop();

                // When logout is not handed to the sync stop, a logout is started if an online
                // call is possible or sync was running.
                if (!logoutNeededforBS)
                {
                    // logout handler necessary, if bs runnig in progress, send logout to job log on server
                    if (ConnectionStateManager.Inst.IsOnlineCallPossible || bsSt == BSState.RunningInProgress)
                    {
                        SessionManager.Instance.LogoutHandler.StartAsync();
                    }
                }

                Trace.LogInfo("SuspendHandler::Save: State saving started");
                StateRestoreHelper.Instance.SaveAppState();
                Trace.LogInfo("SuspendHandler::Save: State saving finished");
                // The handle comes from stopping background sync; callers wait on it until sync
                // has finished.
                return bsEvent;
            }
            finally
            {
                // Runs on every path, including the early returns and exceptions, so waiters are
                // always released.
                IsSaveInProgress = false;
                SaveEvent.Set();
            }
        }

        public static void StartServices(bool isSynchronizationPageOpen)
        {
            Trace.LogDebug("SuspendHandler::StartServices: called");

            if (SessionManager.Instance == null)
            {
                Trace.LogDebug("SuspendHandler::StartServices: SessionManager null");
                return;
            }
            if (!SessionManager.Instance.IsLoggedIn)
            {
                Trace.LogDebug("SuspendHandler::StartServices: SessionManager not logged in");
                return;
            }

            // if the syn page is open with bg sync, the bg sync was stopped at the suspend, and
            // for restore. the sync page restore only will sync if the time has passed...
            if (!isSynchronizationPageOpen)
            {
                Trace.LogDebug("SuspendHandler::StartServices: start bg sync");
                BackgroundSynchronizerHelper.Start(); // BG sync only start if the last sync helper setting allow it
            }

            // Timeout and interval are reloaded from the login settings before the monitor starts.
            ConnectionStateMonitor.Instance.TimeoutSec = ConnectionStateMonitorHelper.LoadTimeoutFromDb(SessionManager.Instance.SettingsByLogin);
            ConnectionStateMonitor.Instance.IntervalSec = ConnectionStateMonitorHelper.LoadIntervalFromDb(SessionManager.Instance.SettingsByLogin);
            ConnectionStateMonitorHelper.Start(true);

            if (MNPlatform.Inst.PlatformBehavior.IsGPSSupported)
            {
                SessionManager.Instance.GPSTrackingManager.Start(true);
            }
        }

        public static void StopServices()
        {
            BSState bsSt;
            var bsEvent = BackgroundSynchronizerHelper.Stop(false, out bsSt);
            ConnectionStateMonitor.Instance.Stop();
            SessionManager.Instance.GPSTrackingManager.Stop();

            // The session is destroyed before the wait, and the call then blocks until background
            // sync signals that it has stopped.
            SessionManager.Destroy();

            bsEvent.WaitOne();
        }
    }
}

/*
 * Prepares the app for suspension and restarts its services afterwards. When a session exists,
 * Save stops the background synchronizer and the connection monitor. It may also start a sync
 * through the logout handler. It always saves the app state and returns the synchronizer's stop
 * handle, or null without a session. StartServices restarts both services, but only when a session
 * exists.
 */
using System.Threading;
using AldeLin.WebService;
using AldeLin.Synchronization;
using AldeLin.WebService.WebServiceSession;

namespace AldeLin.Utils
{
    public static class SuspendHandler
    {
        public static ManualResetEvent Save(bool logoutNeededforBS)
        {
            ManualResetEvent handle = null;
            if (SessionManager.Instance != null)
            {
                BSState bsState;
                handle = BackgroundSynchronizerHelper.Stop(logoutNeededforBS, out bsState);

                ConnectionStateMonitor.Instance.Stop();

                // Without a logout for the background synchronizer, a sync starts if an online
                // call is possible or the synchronizer was in the middle of a run when stopped.
                if (!logoutNeededforBS)
                {
                    if (ConnectionStateManager.Inst.IsOnlineCallPossible || bsState == BSState.RunningInProgress)
                    {
                        SessionManager.Instance.LogoutHandler.StartSync();
                    }
                }
            }

            Trace.LogInfo("State saving started");

            State.StateRestoreHelper.Instance.SaveAppState();

            Trace.LogInfo("State saving finished");

            return handle;
        }

        public static void StartServices()
        {
            if (SessionManager.Instance != null)
            {
                BackgroundSynchronizerHelper.Start();
                ConnectionStateMonitorHelper.Start();
            }
        }
    }
}

using AldeLin.Utils;
using AldeLin.WebService;
using AldeLin.WebService.Caller;
using System;
using System.Threading;

namespace AldeLin.Login
{
    /// <summary>
    /// Runs a server logout and lets other callers block until it has finished.
    /// </summary>
    public class LogoutHandler
    {
        /// <summary>
        /// Starts signalled, so the first wait returns at once when no logout is running.
        /// </summary>
        private ManualResetEvent _InProgressEvent = new ManualResetEvent(true);

        public ServerCaller ServerCaller { get; set; }

        public LogoutHandler()
        {
        }

        /// <summary>
        /// The wait is capped by the connection timeout, so it can return while a logout is still
        /// running.
        /// </summary>
        public void WaitForFinish()
        {
            Trace.LogDebug("Wait for Logout");
            MNPlatform.Inst.WaitOne(_InProgressEvent, ConnectionStateMonitor.Instance.TimeoutMilisec);
            Trace.LogDebug("Waiting for Logout finished");
        }

        public void StartAsync()
        {
            WaitForFinish();
            // Reset before the thread starts, so a WaitForFinish right after StartAsync blocks
            // instead of passing.
            _InProgressEvent.Reset();
            ActionHelper.CallInThread(new Action(() => Logout()));
        }

        public void StartSync()
        {
            WaitForFinish();
            Logout();
        }

        private void Logout()
        {
            Trace.LogInfo("Logout started");
            _InProgressEvent.Reset();
            ServerCallTypeContainer.Inst.Set(ServerCallType.Logout);
            try
            {
                ServerCaller.Logout();
            }
            catch (Exception ex)
            {
                Trace.LogError(ex);
            }
            finally
            {
                ServerCallTypeContainer.Inst.Remove();
            }

            // Set only after the call type is removed, and also after a failed logout, so waiters
            // are always released.
            _InProgressEvent.Set();
            Trace.LogInfo("Logout finished");
        }
    }
}

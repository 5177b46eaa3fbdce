using System;
using AldeLin.Offline;
using AldeLin.Utils;
using AldeLin.WebService.Caller;
using AldeLin.Database;
using AldeLin.Login;

namespace AldeLin.WebService
{
    //
    //    timout: ha a soap caller elérné a timeout idõt, akkor elindítja ezt az objektumot, és elkezdi monitorozni a selvethez csatlakozást
    //
    public class ConnectionStateMonitor : IConnectionStateMonitor
    {
        /// <summary>
        /// Intervals and timeouts here are in seconds.
        /// </summary>
        public static readonly int[] INTERVALS = new int[] { 5, 10, 30, 60 };
        public static readonly int[] TIMEOUT_INTERVALS = new int[] { 3, 5, 10, 20, 60 };
        public const int INTERVAL_SEC_DEFAULT = 10;
        public const int TIME_OUT_SEC_DEFAULT = 5;

        #region SINGLETON:

        private static ConnectionStateMonitor __Instance = null;
        /// <summary>
        /// Lazy creation is not locked, so concurrent first access can build two instances.
        /// </summary>
        public static ConnectionStateMonitor Instance
        {
            get
            {
                if (__Instance == null)
                {
                    __Instance = new ConnectionStateMonitor();
                }
                return __Instance;
            }
        }

        #endregion SINGLETON

        #region fields
        bool _IsOnline;        // only ConnectionCheck(), Reset() and SetConnectionState() can change it
        System.Exception _Exception;		// only SetConnectionState() can change it

        int _TimeOutSec = TIME_OUT_SEC_DEFAULT; 	// 0 means wait indefinitely for a created channel
        // this interval is the time between checking connectioni, so this is not the timeout before AppSetup should be started 
        // if _IntervalSec == 0 then there is no more soap call stated, so there is not connection checking done at all
        int _IntervalSec;

        // monitoring and notification starts when _NumberOfSoapCallStopes == 0,
        // possible endings of communication (another soap call): exception or successful
        ITimer _Timer;

        object _Lock = new object();

        // this member signes wheter soap call was activated after ts connection was considered unstable, so
        // communication (soap call) should be counted in N, upon which app startup should be called (communication is ok again) 
        int _NumberOfSoapCallStopes = 0;
        bool _IsRunning;

        #endregion fields

        #region properties

        /// <summary>
        /// Timeout in seconds
        /// </summary>
        public Int32 TimeoutSec
        {
            get
            {
                lock (_Lock)
                {
                    return _TimeOutSec;
                }
            }
            set
            {
                lock (_Lock)
                {
                    // Zero or a negative value falls back to the 5 s default, so TimeoutSec is
                    // always positive.
                    if (value <= 0)
                    {
                        _TimeOutSec = TIME_OUT_SEC_DEFAULT;
                    }
                    else
                    {
                        _TimeOutSec = value;
                    }
                }
            }
        }

        // for this ms is the connectioStatemonitosr waits after calling checkconnection, when the normal soap call waits at most for timeoutmilisec ms after sttarting the checkconnectuion
        public Int32 TimeoutMilisec
        {
            get
            {
                return TimeoutSec * 1000;
            }
        }

        public Boolean IsOnline
        {
            get
            {
                lock (_Lock)
                {
                    // until running there is no connection online checks are to be made, so when the monitor is not running then it is OK, i.e. we can call the service
                    // until interval < 0 there is no connection check a, that is we return running - is connection is not online /not running, then should not call the service - thus returning 'not running'
                    return (!_IsRunning || _IntervalSec <= 0) ? true : _IsOnline;
                }
            }
            private set { lock (_Lock) _IsOnline = value; }
        }

        public System.Exception Exception
        {
            get { lock (_Lock) return _Exception; }
            private set { lock (_Lock) _Exception = value; }
        }

        public Int32 IntervalSec
        {
            get
            {
                lock (_Lock)
                {
                    return _IntervalSec;
                }
            }
            set
            {
                lock (_Lock)
                {
                    _IntervalSec = value;
                }
            }
        }

        private Boolean IsStopped
        {
            get { lock (_Lock) return !_IsRunning; }
        }

        #endregion properties


        #region operations

        protected ConnectionStateMonitor()
        {
            _IsOnline = true;
        }

        public void Reset(Boolean forceCallConnectionStateChanged)
        {
            SetConnectionState(true, null, forceCallConnectionStateChanged);
        }

        /// <summary>
        /// Resets the call counter, so any call started before this no longer holds the timer back.
        /// </summary>
        public void Start(System.Exception ex, Boolean fastCheck)
        {
            lock (_Lock)
            {
                Trace.LogInfo("ConnectionStateMonitor::Start: (" + _IntervalSec.ToString() + ")");
                _NumberOfSoapCallStopes = 0;
                _IsRunning = true;
            }
            if (ex != null)
            {
                SetConnectionState(false, ex);
            }
            StartTimer(fastCheck);
        }

        /// <summary>
        /// The counter is incremented under the lock before StartTimer runs, so the timer restarts
        /// only after the last concurrent call ends.
        /// </summary>
        public void StartAfterSoapCall(Boolean afterSuccessfullSoapCall, System.Exception ex, bool changeState)
        {
            Trace.LogDebug("ConnectionStateMonitor::StartAfterSoapCall: (" + afterSuccessfullSoapCall.ToString() + ", ex = " + (ex != null ? ex.ToString() : null) + " )");
            // If soap call was successfull then isOnline = true, otherwise 
            // in case soap call was not successfull it not automatically means that mobile services are in offline status 
            // (Connection state must be rechecked).
            if (changeState)
            {
                SetConnectionState(afterSuccessfullSoapCall, ex, true);
            }

            lock (_Lock)
            {
                _NumberOfSoapCallStopes++;
                StartTimer(false);
            }
        }

        private void StartTimer(Boolean fastCheck)
        {
            Trace.LogDebug("ConnectionStateMonitor::StartTimer");

            Int32 intervalSec;
            lock (_Lock)
            {
                if (_NumberOfSoapCallStopes < 0 || !_IsRunning)
                {
                    return;
                }
                if (_IntervalSec <= 0)
                {
                    return;
                }
                // A fast check fires after 1 s instead of the full interval.
                intervalSec = fastCheck ? 1 : _IntervalSec;

                if (_Timer == null)
                {
                    _Timer = MNPlatform.Inst.CreateTimer();
                }
            }

            // The timer is started and stopped on the platform's invoke context, not on the
            // calling thread.
            MNPlatform.Inst.BeginInvoke(() => _Timer.Start(OnTimerExpired, intervalSec * 1000));

            Trace.LogDebug("ConnectionStateMonitor::StartTimer: timer started (" + intervalSec.ToString() + ")");
        }

        /// <summary>
        /// A value of zero or less stops periodic checks without stopping the monitor itself.
        /// </summary>
        public void ChangeInterval(Int32 intervalSec)
        {

            lock (_Lock)
            {
                if (_IntervalSec == intervalSec)
                {
                    // nothing to do since interval was not changed
                    return;
                }
                Trace.LogInfo("ConnectionStateMonitor::SetInterval: interval changed to " + intervalSec.ToString());

                _IntervalSec = intervalSec;

                if (_IsRunning)
                {
                    StopTimer();
                }

                if (_IntervalSec > 0)
                {
                    StartTimer(false);
                }
            }
        }

        public void Stop()
        {
            Trace.LogInfo("ConnectionStateMonitor::Stop");
            lock (_Lock)
            {
                _IsRunning = false;
                StopTimer();
            }

            return;
        }

        public void StopBeforeSoapCall()
        {
            Trace.LogDebug("ConnectionStateMonitor::StopTimer");
            lock (_Lock)
            {
                // Stops the timer only for the first of overlapping calls; every call still
                // decrements the counter.
                if (_NumberOfSoapCallStopes >= 0 && _IsRunning)
                {
                    StopTimer();
                }

                _NumberOfSoapCallStopes--;
            }
        }

        public void CheckNow()
        {
            CheckNow(false);
        }

        /// <summary>
        /// The check throws on failure, so a reset to online happens only after a successful check.
        /// </summary>
        public void CheckNow(Boolean resetConnectionState)
        {
            CheckConnectionReal(TimeoutSec);
            if (resetConnectionState)
            {
                Reset(true);
            }
        }

        #endregion operations

        #region internal operations

        private void StopTimer()
        {
            Trace.LogDebug("ConnectionStateMonitor::StopTimer:");
            if (_Timer == null)
                return;

            MNPlatform.Inst.BeginInvoke(() => _Timer.Stop());
        }

        private void OnTimerExpired()
        {
            var previousThreadNameId = ThreadHierarchy.Inst.Set(null, "csmt");
            try
            {
                Trace.LogDebug("ConnectionStateMonitor::OnTimerExpired");
                lock (_Lock)
                {
                    // The check runs on its own thread so the timer callback does not block on
                    // network access.
                    if (IsStopped)
                    {
                        Trace.LogDebug("ConnectionStateMonitor::OnTimerExpired: stopped");
                        return;
                    }
                    ActionHelper.CallInThread(() =>
                    {
                        var previousThreadNameId2 = ThreadHierarchy.Inst.Set(null, "csmr");
                        try
                        {
                            // check is stopped again, since it might be stopped before Start() was called, but after the stop above
                            lock (_Lock)
                            {
                                if (IsStopped)
                                {
                                    Trace.LogDebug("ConnectionStateMonitor::OnTimerExpired: stopped");
                                    return;
                                }
                            }
                            CheckConnection();
                        }
                        finally
                        {
                            ThreadHierarchy.Inst.Remove(previousThreadNameId2);
                        }
                    });
                }
            }
            finally
            {
                ThreadHierarchy.Inst.Remove(previousThreadNameId);
            }
        }

        /// <summary>
        /// Restarts the timer in finally, so checks keep repeating after both success and failure.
        /// </summary>
        private void CheckConnection()
        {
            try
            {
                CheckConnectionReal(TimeoutSec);
                SetConnectionState(true, null);
            }
            catch (Exception ex)
            {
                Trace.LogError(ex);
                SetConnectionState(false, ex);
            }
            finally
            {
                StartTimer(false);
            }
        }

        private static void CheckConnectionReal(Int32 timeoutSec)
        {
            // The license check against mobile services runs first; if it throws, the server
            // connection check is skipped.
            SessionManager sessMan = SessionManager.Instance;
            if (sessMan == null) //in case of logout
                return;

            //check connection to mobile services
            {
                var configDownloader = new ConfigurationDownloader(null, sessMan.LoginConfiguration);
                configDownloader.LicenseHandling(true, false);
            }

            //check connection to NAV
            AldeLin.WebService.ServerCaller mgr = sessMan.ServerCaller;
            if (mgr == null)
                return;
            ServerCallTypeContainer.Inst.Set(ServerCallType.ConnectionCheck);
            try
            {
                mgr.CheckConnection(timeoutSec);
            }
            finally
            {
                ServerCallTypeContainer.Inst.Remove();
            }

        }
        private void SetConnectionState(Boolean isOnline, System.Exception ex)
        {
            SetConnectionState(isOnline, ex, false);
        }
        /// <summary>
        /// The state is always stored, but listeners are notified only while the monitor is running
        /// or when notification is forced; notification happens outside the lock.
        /// </summary>
        private void SetConnectionState(Boolean isOnline, System.Exception ex, bool forceCallConnectionStateChanged)
        {
            lock (_Lock)
            {
                IsOnline = isOnline;
                Exception = ex;
                if (IsStopped && !forceCallConnectionStateChanged)
                {
                    return;
                }
            }

            ConnectionStateManager.Inst.OnConnectionStateChanged(isOnline, ex);
        }

        #endregion internal operations
    }
    public static class ConnectionStateMonitorHelper
    {
        public static void Start(Boolean fastCheck)
        {
            Start(null, fastCheck);
        }
        public static void Start(System.Exception ex, Boolean fastCheck)
        {
            // When online calls are not possible, monitoring is not started here.
            if (!ConnectionStateManager.Inst.IsOnlineCallPossible)
            {
                // if IsOfflineMode() is true, then monitoring will be started after switching on online mode
                return;
            }
            ConnectionStateMonitor.Instance.Start(ex, fastCheck);
        }

        /// <summary>
        /// The custom interval is read from the login settings; otherwise the value from the
        /// connection monitoring info is used.
        /// </summary>
        public static int LoadIntervalFromDb(ILoginSettingDatabaseManager db)
        {
            bool isCustomSettingConnectionMonitoring;
            int timeoutInterval;
            new LoginSettingDatabaseHelper(db).LoadConnectionMonitoringInfo(out isCustomSettingConnectionMonitoring, out timeoutInterval);
            if (isCustomSettingConnectionMonitoring) // from login settings
            {
                return db.LoadSettingInt("ConnMonitoringInterval", ConnectionStateMonitor.INTERVAL_SEC_DEFAULT);
            }

            return timeoutInterval;
        }
        public static int LoadTimeoutFromDb(ILoginSettingDatabaseManager db) // from login settings
        {
            return db.LoadSettingInt("ConnMonitoringTimeoutInterval", ConnectionStateMonitor.TIME_OUT_SEC_DEFAULT);
        }
    }
}

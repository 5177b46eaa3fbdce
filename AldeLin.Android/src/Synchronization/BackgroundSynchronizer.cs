/*
 * Runs offline change synchronization as a process-wide singleton while no UI is attached, and
 * reports outcomes to ConnectionStateManager. Start records the interval and last finish time, and
 * StartTimer arms a timer for the remaining wait. When the timer fires, StartSynchronizingThread
 * runs Synchronizing on a worker thread, which rearms the timer afterwards unless the pass was
 * stopped or cancelled. The timer, worker and caller threads share fields guarded by _Lock, with
 * State moving between Stopped, Running and RunningInProgress. Stop signals cancellation, cancels
 * the live worker objects and can wait until Synchronizing's cleanup has run.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using AldeLin.Common.ViewModelController;
using AldeLin.Login;
using AldeLin.Resources.Strings;
using AldeLin.Utils;
using AldeLin.WebService;

namespace AldeLin.Synchronization
{
    public class BackgroundSynchronizer : IProgressView, IViewBase, IUploadResultListener, ISynchResultListener, IDisposable
    {
        #region Fields

        /// <summary>
        /// Stopped when no schedule is active, Running while the timer waits, RunningInProgress
        /// while a pass executes; read and written through State under _Lock.
        /// </summary>
        private BSState   _State;
        /// <summary>
        /// Fixed at construction from the platform setting; when false, the private Start returns
        /// without arming the timer.
        /// </summary>
        private bool      _IsBackgroundRunningSupported;
        /// <summary>
        /// Guards every shared field; C# lock is reentrant, so State and UIAttached can be used
        /// inside blocks that already hold it.
        /// </summary>
        private object    _Lock                         = new object();
        /// <summary>
        /// True while a UI owns synchronization: background starts are refused, and a finishing
        /// pass reports to the UI instead of rearming the timer.
        /// </summary>
        private bool      _UIAttached;
        private bool      _LogoutNeeded;
        /// <summary>
        /// Reset at the start of Stop and set either by Stop when nothing runs or by
        /// Synchronizing's cleanup, so waiting on it means the pass has released its workers.
        /// </summary>
        private ManualResetEvent _CancellationReadyEvent = new ManualResetEvent(false);
        /// <summary>
        /// UTC time the last pass ended, MinValue until first set; StartTimer measures the
        /// remaining wait from it.
        /// </summary>
        private DateTime _LastSynchFinishedTime = DateTime.MinValue;
        /// <summary>
        /// Seconds between passes; 0 means StartTimer arms no timer. A 5 minute interval is stored
        /// as 300.
        /// </summary>
        private int _SynchIntervalSecs = 300;

        private ITimer              _Timer;
        /// <summary>
        /// These worker objects exist only during a pass; Synchronizing creates and clears them
        /// under _Lock so Stop can pick up whichever are live and cancel them.
        /// </summary>
        private OfflineChangeSynchronizer _Synchronizer;
        private OfflineChangeUploader     _Uploader;
        private ConfigurationDownloader   _ConfigDownloader;
        /// <summary>
        /// Per-pass results filled by the listener callbacks below and cleared at the start of
        /// Synchronizing; the item exception drives the upload fallback and the final error.
        /// </summary>
        private Exception                 _ExceptionOfChangeLogItemSynch;
        private VisibleChangeLogItem      _FailedSyncChanglogItem; 
        private Exception                 _ExceptionOfChangeLogItemUpload;
        private Exception                 _Exception;
        /// <summary>
        /// Set by Stop to request cancellation and reset whenever a new pass starts;
        /// HandleCancellation polls it between steps.
        /// </summary>
        private ManualResetEvent          _CancelledEvent = new ManualResetEvent(false);

        /// <summary>
        /// UI listeners set by AttachUI and cleared by DetachUI; callbacks forward to them only
        /// while they are non-null.
        /// </summary>
        private ISynchResultListener _SynchListener;
        private IUploadResultListener _UploadListener;

        private bool   _IsProgressVisible;
        /// <summary>
        /// Latest progress text, replayed to a listener that attaches in the middle of a pass.
        /// </summary>
        private string _ProgressMessage;

        /// <summary>
        /// Created lazily by Instance and cleared by Destroy.
        /// </summary>
        static private BackgroundSynchronizer __Instance;


        /// <summary>
        /// Receives progress and finished notifications, always posted through
        /// MNPlatform.Inst.BeginInvoke.
        /// </summary>
        private IBackgroundSynchListener _Listener;

        #endregion


        #region Properties

        /// <summary>
        /// Set when the finishing pass should start the logout handler; Synchronizing resets it at
        /// start and checks it in its finally block, and Stop can set it while a pass runs.
        /// </summary>
        public bool LogoutNeeded
        {
            get 
            {
                lock (_Lock)
                {
                    return _LogoutNeeded;
                }
            }
            set 
            {
                lock (_Lock)
                {
                    _LogoutNeeded = value;
                }
            }
        }

        /// <summary>
        /// Builds the singleton on first use, passing whether the platform allows background
        /// synchronization.
        /// </summary>
        public static BackgroundSynchronizer Instance
        {
            get
            {
                if (__Instance == null)
                {
                    __Instance = new BackgroundSynchronizer(MNPlatform.Inst.PlatformBehavior.IsBackgroundSyncEnabled);
                }

                return __Instance;
            }
        }

        /// <summary>
        /// Only drops the reference, so the next Instance call builds a fresh object; the old
        /// instance's timer and thread are not stopped here.
        /// </summary>
        public static void Destroy()
        {
            __Instance = null;
        }

        public DateTime LastSynchFinishedTime
        {
            get 
            {
                lock (_Lock)
                {
                    return _LastSynchFinishedTime;
                }
            }
            set 
            {
                lock (_Lock)
                {
                    _LastSynchFinishedTime = value;
                }
            }
        }

        /// <summary>
        /// The setter acts only on a real change, so ConnectionStateManager hears
        /// OnBackgroundSyncStarted once per entry into RunningInProgress, not on repeated
        /// assignments.
        /// </summary>
        public BSState State
        {
            get
            {
                lock (_Lock)
                {
                    return _State;
                }
            }
            set
            {
                lock (_Lock)
                {
                    if (_State != value)
                    {
                        _State = value;
                        if (_State == BSState.RunningInProgress)
                        {
                            ConnectionStateManager.Inst.OnBackgroundSyncStarted();
                        }
                    }
                }
            }
        }

        private bool UIAttached
        {
            get 
            {
                lock (_Lock)
                {
                    return _UIAttached;
                }
            }
            set 
            {
                lock (_Lock)
                {
                    _UIAttached = value;
                }
            }
        }
        #endregion


        #region Construction

        /// <summary>
        /// Protected, so outside code obtains the object through Instance; it starts Stopped with
        /// no timer.
        /// </summary>
        protected BackgroundSynchronizer(bool isBackgroundRunningSupported)
        {
            _IsBackgroundRunningSupported = isBackgroundRunningSupported;
            _State                        = BSState.Stopped;
        }

        #endregion


        #region Methods

        /// <summary>
        /// Arms the schedule only when background running is allowed, no UI is attached and no pass
        /// is executing. The last finish time defaults to now, so the first pass waits a full
        /// interval; a saved time other than MinValue makes the wait count from that earlier pass
        /// instead.
        /// </summary>
        private void Start(DateTime lastBackgroundSyncTime)
        {
            lock (_Lock)
            {
                if (!_IsBackgroundRunningSupported || this.UIAttached || this.State == BSState.RunningInProgress)
                {
                    return;
                }
            }
            Trace.LogInfo("BackgroundSynchronizer::Start: started");

            LastSynchFinishedTime = DateTime.UtcNow;
            if (lastBackgroundSyncTime != DateTime.MinValue)
            {
                LastSynchFinishedTime = lastBackgroundSyncTime;
            }
            StartTimer();
        }

        /// <summary>
        /// Runs one pass synchronously on the calling thread and returns Synchronizing's result, or
        /// false at once when a pass is already executing. The state is claimed under the lock so
        /// two callers cannot both start, and it returns to Running whether the pass succeeds or
        /// throws.
        /// </summary>
        public bool StartSync()
        {
            lock (_Lock)
            {
                if (this.State == BSState.RunningInProgress)
                {
                    return false;
                }
                this.State = BSState.RunningInProgress;
                // Clears any earlier Stop request so that the new pass is not cancelled at its
                // first check.
                _CancelledEvent.Reset();
            }

            try
            {
                return Synchronizing();
            }
            finally
            {
                this.State = BSState.Running;
            }
        }

        /// <summary>
        /// Converts minutes to seconds before storing them, so 5 becomes 300; a value of 0 leaves
        /// the timer unarmed.
        /// </summary>
        public void Start(int intervalMins, DateTime lastBackgroundSyncTime)
        {
            int intervalSecs = intervalMins * 60;
            lock (_Lock)
            {
                _SynchIntervalSecs = intervalSecs;
            }
            Trace.LogInfo("BackgroundSynchronizer::Start: interval set to " + intervalSecs);
            Start(lastBackgroundSyncTime);
        }

        /// <summary>
        /// Forces an immediate pass. It returns when a pass is running or a UI is attached;
        /// otherwise it stops the current schedule and launches a manual pass.
        /// </summary>
        public void StartNow()
        {
            if (this.State == BSState.RunningInProgress || this.UIAttached)
            {
                return;
            }
            // Stop leaves the state Stopped, so only the manual flag lets StartSynchronizingThread
            // launch the thread anyway.
            Stop(true, false);
            StartSynchronizingThread(true);
        }

        /// <summary>
        /// Returns the readiness event so a caller passing wait false can block on it later. When
        /// no pass runs, the event is set at once; otherwise Synchronizing sets it when its cleanup
        /// ends.
        /// </summary>
        public ManualResetEvent Stop(bool wait, bool logoutNeeded)
        {
            Trace.LogInfo("BackgroundSynchronizer::Stop: called, wait = {0}, logoutNeeded = {1}", wait.ToString(), logoutNeeded.ToString());
            _CancellationReadyEvent.Reset();

            // The workers are copied under the lock and cancelled outside it, and the wait also
            // happens outside the lock, because Synchronizing's cleanup must take _Lock before it
            // can set the readiness event.
            OfflineChangeSynchronizer synchronizer   = null;
            OfflineChangeUploader     uploader       = null;
            ConfigurationDownloader   configDownlaod = null;
            // Stored before cancelling, so a running pass's finally block sees the request and
            // starts the logout handler.
            this.LogoutNeeded = logoutNeeded;
            lock (_Lock)
            {
                if (this.State != BSState.RunningInProgress)
                {
                    _CancellationReadyEvent.Set();
                }
                else
                {
                    _CancelledEvent.Set();
                    synchronizer = _Synchronizer;
                    uploader = _Uploader;
                    configDownlaod = _ConfigDownloader;
                }
            }
            if (synchronizer != null)
            {
                Cancel(synchronizer, wait);
            }
            if (uploader != null)
            {
                Cancel(uploader, wait);
            }
            if (configDownlaod != null)
            {
                Cancel(configDownlaod, wait);
            }
            // Blocks with no timeout until the running pass has released its workers.
            if (wait)
            {
                _CancellationReadyEvent.WaitOne();
            }
            // After this no timer is armed and the state is Stopped, so scheduled callbacks are
            // ignored until Start or StartNow runs.
            lock (_Lock)
            {
                this.State = BSState.Stopped;
                StopTimer();
            }

            Trace.LogInfo("BackgroundSynchronizer::Stop: finished");
            return _CancellationReadyEvent;
        }

        /// <summary>
        /// Changes the period and restarts the timer only while the schedule is waiting in Running,
        /// so the new period counts from the last finish. When the period was 0 the last finish
        /// time is reset to now, so enabling the timer waits a full interval. Example: a new
        /// interval of 5 minutes with the last finish 120 s ago restarts the timer for 180 s.
        /// </summary>
        public void SetInterval(int intervalMins)
        {
            int intervalSecs = intervalMins * 60;
            Trace.LogInfo("BackgroundSynchronizer::SetInterval: called");

            lock(_Lock)
            {
                if (_SynchIntervalSecs == intervalSecs)
                {
                    Trace.LogInfo("BackgroundSynchronizer::SetInterval: not changed");
                    return;
                }
                if (_SynchIntervalSecs == 0)
                {
                    _LastSynchFinishedTime = DateTime.UtcNow;
                }
                _SynchIntervalSecs = intervalSecs;
                if (this.State != BSState.Running)
                {
                    Trace.LogInfo("BackgroundSynchronizer::SetInterval: not running");
                    return;
                }

                StopTimer();
                StartTimer();
            }
        }

        /// <summary>
        /// Cancels one worker and notifies ConnectionStateManager for each one, so a single Stop
        /// can send up to three cancel notifications.
        /// </summary>
        private void Cancel(ICancelable cancelable, bool wait)
        {
            Trace.LogInfo("BackgroundSynchronizer::Cancel: called, wait = " + wait);
            cancelable.Cancel();
            ConnectionStateManager.Inst.OnBackgroundSyncCanceled();
            Trace.LogInfo("BackgroundSynchronizer::Cancel: finished");
        }

        /// <summary>
        /// With no pass running, it stops the schedule, marks the UI attached, stores no listeners
        /// and returns false. With a pass in progress, it stores the listeners so the remaining
        /// results reach the UI, replays the last progress text and returns true.
        /// </summary>
        public bool AttachUI(ISynchResultListener synchListener, IUploadResultListener uploadListener, IBackgroundSynchListener listener)
        {
            Trace.LogDebug("BackgroundSynchronizer::AttachUI: called");

            lock(_Lock)
            {
                if (this.State != BSState.RunningInProgress)
                {
                    // Called while _Lock is held; it does not block here, because with no pass
                    // running Stop sets the readiness event before it waits.
                    Stop(true, false);
                    this.UIAttached = true;
                    return false;
                }

                _SynchListener = synchListener;
                _UploadListener = uploadListener;
                AttachProgress(listener);
                this.UIAttached = true;
            }

            // Read after leaving the lock; OnProgress posts the message to the invoke thread,
            // where the new listener receives it.
            string progressMessage = ((IProgressView)this).ProgressMessage;
            if (progressMessage != null)
            {
                OnProgress(progressMessage);
            }
            Trace.LogDebug("BackgroundSynchronizer::AttachUI: attached");
            return true;
        }

        /// <summary>
        /// Clears the listeners and the UI flag, after which Start and StartNow stop refusing for
        /// an attached UI.
        /// </summary>
        public void DetachUI()
        {
            lock (_Lock)
            {
                _SynchListener = null;
                _UploadListener = null;
                DetachProgress();
                this.UIAttached = false;
            }
        }

        /// <summary>
        /// Writes the listener without taking _Lock; AttachUI calls it while already holding the
        /// lock.
        /// </summary>
        public void AttachProgress(IBackgroundSynchListener listener)
        {
            Trace.LogDebug("BackgroundSynchronizer::AttachProgress: called");
            _Listener       = listener;
        }

        public void DetachProgress()
        {
            Trace.LogDebug("BackgroundSynchronizer::DetachProgres: called");
            _Listener       = null;
        }

        /// <summary>
        /// Call to decide whether the background synchronizer is cancelled.
        /// </summary>
        private bool Cancelled
        {
            // Passes a zero timeout, so it checks whether Stop has set _CancelledEvent without
            // waiting for it.
            get { return MNPlatform.Inst.WaitOne(_CancelledEvent, 0); }
        }

        /// <summary>
        /// Called between the steps of Synchronizing; the thrown CancelledException is caught there
        /// and makes the pass return false.
        /// </summary>
        private void HandleCancellation()
        {
            if (this.Cancelled)
            {
                throw new Common.CancelledException();
            }
        }

        /// <summary>
        /// Sets Running and arms the timer for what remains of the interval since the last finish,
        /// clamped at 0 so an overdue pass fires at once. Example: an interval of 300 s with the
        /// last finish 420 s ago gives -120, so the timer fires after 0 ms. With an interval of 0
        /// the state is still Running but no timer is armed.
        /// </summary>
        private void StartTimer()
        {
            Trace.LogInfo("BackgroundSynchronizer::StartTimer: called");

            lock (_Lock)
            {
                this.State = BSState.Running;
                if (_SynchIntervalSecs == 0)
                {
                    Trace.LogInfo("BackgroundSynchronizer::StartTimer: interval = 0");
                    return;
                }

                TimeSpan elapsedTimeSinceLastSynch = DateTime.UtcNow - this.LastSynchFinishedTime;
                Trace.LogInfo("BackgroundSynchronizer::StartTimer: elapsed time last sync = " + elapsedTimeSinceLastSynch.TotalSeconds);
                int synchInterval = _SynchIntervalSecs - (int) elapsedTimeSinceLastSynch.TotalSeconds;
                if (_Timer == null)
                {
                    // One timer is created and then reused; both starting and stopping it are
                    // posted through BeginInvoke.
                    _Timer = MNPlatform.Inst.CreateTimer();
                }

                int timerInterval = Math.Max(0, synchInterval);
                Trace.LogInfo("BackgroundSynchronizer::StartTimer: timer started " + timerInterval);
                MNPlatform.Inst.BeginInvoke(() => this._Timer.Start(() => OnTimerExpired(), timerInterval * 1000));
            } 
        }

        /// <summary>
        /// Returns quietly when no timer has been created yet.
        /// </summary>
        private void StopTimer()
        {
            if (_Timer == null)
            {
                return;
            }

            MNPlatform.Inst.BeginInvoke(() => this._Timer.Stop());
            Trace.LogInfo("BackgroundSynchronizer::StopTimer: timer stopped");
        }

        /// <summary>
        /// The timer callback requests a scheduled pass, which is ignored if Stop or AttachUI has
        /// moved the state away from Running in the meantime.
        /// </summary>
        private void OnTimerExpired()
        {
            Trace.LogDebug("BackgroundSynchronizer::OnTimerExpired: called");

            StartSynchronizingThread(false);
        }

        /// <summary>
        /// Scheduled starts require Running, so a stale timer after Stop does nothing, while manual
        /// starts skip that check. RunningInProgress is set under the lock before the thread
        /// starts, so a second request already sees the pass as busy.
        /// </summary>
        private void StartSynchronizingThread(bool isManualStart)
        {
            Trace.LogInfo("BackgroundSynchronizer::StartSynchronizingThread: called");

            lock (_Lock)
            {
                if (!isManualStart && this.State != BSState.Running)
                {
                    Trace.LogInfo("BackgroundSynchronizer::StartSynchronizingThread: state != running");
                    return;
                }

                _CancelledEvent.Reset();
                this.State = BSState.RunningInProgress;

                MNPlatform.Inst.StartThread(() => SynchronizingThread());
            }
        }

        /// <summary>
        /// Runs one pass and decides what comes next. finished is true only when Synchronizing
        /// returned false, that is, when the pass was cancelled; OnFinished receives that value as
        /// its cancelled flag. Exceptions are kept for the UI and not rethrown.
        /// </summary>
        private void SynchronizingThread()
        {
            Trace.LogInfo("BackgroundSynchronizer::SynchronizingThread: called");

            Exception ex       = null;
            bool      finished = false;
            SetProgressMessage(Strings.PLEASE_WAIT);
            try
            {
                finished = !Synchronizing();
            }
            catch (Exception e)
            {
                ex = e;
            }
            finally
            {
                // If a UI attached during the pass, the schedule ends: the state becomes Stopped
                // and the results go to the UI. Otherwise any state Stop has not set to Stopped
                // returns to Running, and the timer is rearmed unless the pass was cancelled.
                bool uiAttached = this.UIAttached;
                bool isBetternNotToSleep = false;

                lock (_Lock)
                {
                    // Recorded for every outcome, so the next interval counts from this moment.
                    LastSynchFinishedTime = DateTime.UtcNow;
                    if (uiAttached)
                    {
                        this.State = BSState.Stopped;
                    }
                    if (this.State != BSState.Stopped)
                    {
                        this.State = BSState.Running;
                        isBetternNotToSleep = true;
                    }
                }
                if (uiAttached)
                {
                    OnFinished(finished, ex);
                }
                if (!finished && isBetternNotToSleep)
                {
                    StartTimer();
                }
            }
        }

        /// <summary>
        /// Performs one pass: license handling, loading pending change log items, a configuration
        /// check, syncing the items, an upload fallback when item sync failed and offline admin is
        /// enabled, then a login through a fresh configuration downloader. Returns false only on
        /// cancellation. Known errors are reported to ConnectionStateManager and return true; other
        /// errors are reported and rethrown.
        /// </summary>
        private bool Synchronizing()
        {
            Trace.LogInfo("BackgroundSynchronizer::Synchronizing: called");
            // The listener callbacks fill these fields during the pass, so they are cleared first.
            _ExceptionOfChangeLogItemSynch = null;
            _FailedSyncChanglogItem = null;
            _ExceptionOfChangeLogItemUpload = null;
            _Exception = null;

            // The workers are published under the lock so Stop can cancel them; this object is
            // handed to each, and its listener methods below record their failures.
            lock (_Lock)
            {
                _Uploader               = new OfflineChangeUploader(this, this, true);
                _Synchronizer           = new OfflineChangeSynchronizer(this, this, _Uploader, true);
                _ConfigDownloader       = new ConfigurationDownloader(this, SessionManager.Instance.LoginConfiguration, SessionManager.Instance.O365AuthResult);
            }
            LogoutNeeded    = false;
            // Captured before the pass, so the finally block uses this same handler.
            LogoutHandler logoutHandler = SessionManager.Instance.LogoutHandler;

            // Marks the server calls made from here on as background sync calls.
            SessionManager.Instance.ServerCaller.SetCallType(Caller.ServerCallType.BackgroundSync);
            try
            {
                HandleCancellation();
                _ConfigDownloader.LicenseHandling(true, false);
                HandleCancellation();

                IList<VisibleChangeLogItem> changeLogItems = new ChangeLogItemLoader().LoadChangeLogItems(Database.UploadNeededType.UploadedNeededPendingOnly);
                HandleCancellation();

                // A failed check has already reported its error, so the pass ends with true. A
                // changed configuration while no online call is possible also requests logout in
                // the finally block.
                CheckConfigResult checkConfigResult = CheckConfiguration(true);
                if (checkConfigResult != CheckConfigResult.Success)
                {
                    if (!ConnectionStateManager.Inst.IsOnlineCallPossible && checkConfigResult == CheckConfigResult.ErrorConfigChanged)
                        this.LogoutNeeded = true;
                    return true;
                }
                // Logout is requested whenever online calls are not possible, even if the rest of
                // the pass succeeds.
                if (!ConnectionStateManager.Inst.IsOnlineCallPossible)
                    this.LogoutNeeded = true;

                HandleCancellation();
                _Synchronizer.SetChangeLogItems(changeLogItems);
                _Synchronizer.SynchChangeLogItems(false);
                // _Exception comes from the unknown-failure callbacks and aborts the pass; an item
                // failure is only remembered, and the pass continues.
                if (_Exception != null)
                {
                    throw _Exception;
                }
                if (_ExceptionOfChangeLogItemSynch != null)
                {
                    // A cancelled item sync is rethrown so that the pass ends as cancelled.
                    if (_ExceptionOfChangeLogItemSynch is Common.CancelledException)
                    {
                        throw _ExceptionOfChangeLogItemSynch;
                    }
                    HandleCancellation();
                    // When item sync failed, the same pending items are uploaded instead, but only
                    // with offline admin enabled.
                    if (SessionManager.Instance.GeneralSetting.OfflineAdminEnabled)
                    {
                        _Uploader.UploadChangeLogItems(changeLogItems, false);
                    }
                }
                // A new downloader for the login step is published under the lock so Stop can
                // cancel it, and the finally below clears it.
                lock (_Lock)
                {
                    _ConfigDownloader   = new ConfigurationDownloader(this, SessionManager.Instance.LoginConfiguration, SessionManager.Instance.O365AuthResult);
                }
                try
                {
                    HandleCancellation();
                    // The login goal follows whether the connection is currently offline.
                    _ConfigDownloader.Login(new LoginInfo(ConnectionStateManager.Inst.IsOffline ? LoginGoal.OfflineSynch : LoginGoal.OnlineSynch,
                                                          ConnectionStateManager.Inst.CurrentConnectionMode, SessionManager.Instance.GeneralSetting.ConnectionMode));
                }
                catch (Exception)
                {
                    // If item sync had already failed, that failure replaces the login error,
                    // using the failed item's ErrorText when an item is known.
                    if (_ExceptionOfChangeLogItemSynch != null)
                    {
                        throw ConvertSyncException();
                    }
                    throw;
                }
                finally
                {
                    lock (_Lock)
                    {
                        _ConfigDownloader = null;
                    }
                }

                // The login succeeded but an item failed, so the pass still ends in error.
                if (_ExceptionOfChangeLogItemSynch != null)
                {
                    throw ConvertSyncException();
                }
                Trace.LogInfo("BackgroundSynchronizer::Synchronizing: finished successfully");
                ConnectionStateManager.Inst.OnBackgroundSyncFinishedSuccessfully();

            }
            catch (ConfigChangedException e)
            {
                Trace.LogError(e);
                ConnectionStateManager.Inst.OnBackgroundSyncErrorOccured(Strings.BACKGROUND_SYNC_CONFIG_CHANGED, BackgroundSyncErrorType.ConfigChanged, null);
            }
            catch (ConfigurationDownloader.LoginModeChangedException e)
            {
                Trace.LogError(e);
                ConnectionStateManager.Inst.OnBackgroundSyncErrorOccured(Strings.ERROR_LOGIN_MODE_CHANGED, BackgroundSyncErrorType.LoginModeChanged, null);
            }
            catch (WebService.Exceptions.InvalidLicenseException e)
            {
                Trace.LogError(e);
                ConnectionStateManager.Inst.OnBackgroundSyncErrorOccured(e.Message, BackgroundSyncErrorType.InvalidLicense, null);
            }
            catch (O365AuthenticationFailedException e)
            {
                Trace.LogError(e);
                ConnectionStateManager.Inst.OnBackgroundSyncErrorOccured(e.Message, BackgroundSyncErrorType.O365AuthFailed, null);
            }
            catch (Common.CancelledException)
            {
                return false;
            }
            catch (Exception e)
            {
                Trace.LogError(e);
                // Errors whose message contains this marker are reported as missing offline data
                // and are not rethrown.
                if (e.Message.Contains("ERROR_NO_OFFLINE_DATA"))
                {
                    ConnectionStateManager.Inst.OnBackgroundSyncErrorOccured(e.Message, BackgroundSyncErrorType.NoOfflineData, null);
                }
                else
                {
                    // A failing configuration check has already reported its own error, so the
                    // pass returns true quietly. Otherwise the error is reported with the failed
                    // item, if any, and rethrown to SynchronizingThread.
                    if (CheckConfiguration(false) != CheckConfigResult.Success)
                    {
                        return true;
                    }
                    ConnectionStateManager.Inst.OnBackgroundSyncErrorOccured(e.Message, BackgroundSyncErrorType.Other, _FailedSyncChanglogItem);
                    throw;
                }
            }
            finally
            {
                // Runs for every outcome, including the early returns. Logout starts if requested,
                // the workers are unhooked and cleared, and the readiness event is set so a
                // waiting Stop returns.
                if (this.LogoutNeeded)
                {
                    logoutHandler.StartSync();
                }
                lock (_Lock)
                {
                    _Uploader.UnregisterListener();
                    _Uploader = null;
                    _Synchronizer.UnregisterListener();
                    _Synchronizer = null;
                    _CancellationReadyEvent.Set();
                }
            }

            return true;
        }

        /// <summary>
        /// Prefers a new exception carrying the failed item's ErrorText; without a recorded item it
        /// returns the original exception.
        /// </summary>
        private Exception ConvertSyncException()
        {
            if (_FailedSyncChanglogItem == null)
            {
                return _ExceptionOfChangeLogItemSynch;
            }

            return new Exception(_FailedSyncChanglogItem.ErrorText);
        }

        #endregion


        #region ISynchResultListener

        void ISynchResultListener.OnSynchFinished(bool noItemsToSynch)
        {
        }

        /// <summary>
        /// Records the last failing item and its exception; Synchronizing reads both after
        /// SynchChangeLogItems returns.
        /// </summary>
        void ISynchResultListener.OnSynchFailed(VisibleChangeLogItem changeLogItem, Exception ex)
        {
            _FailedSyncChanglogItem = changeLogItem;
            _ExceptionOfChangeLogItemSynch = ex;
        }

        /// <summary>
        /// Stored so that Synchronizing throws it. Cancellations are not forwarded; other errors
        /// are posted to an attached UI listener.
        /// </summary>
        void ISynchResultListener.OnSynchFailedUnknown(Exception ex)
        {
            _Exception = ex; 

            if (ex is Common.CancelledException)
            {
                return;
            }

            MNPlatform.Inst.BeginInvoke(() =>
            {
                lock(_Lock)
                {
                    if (_SynchListener == null)
                    {
                        return;
                    }
                    _SynchListener.OnSynchFailedUnknown(ex);
                }
            }
            );
        }

        void ISynchResultListener.OnSynchProgress(VisibleChangeLogItem changeLogItem, string functionCallReturnValue, int index, int count)
        { 
        }

        void ISynchResultListener.OnChangeLogItemsChanged(bool refresh, bool force)
        { 
        }

        /// <summary>
        /// Checks the listener before posting and again on the invoke thread, since DetachUI may
        /// clear it between the two.
        /// </summary>
        void ISynchResultListener.OnSynchCancelled()
        {
            lock(_Lock)
            {
                if (_SynchListener == null)
                {
                    return;
                }

                MNPlatform.Inst.BeginInvoke(() =>
                    {
                        lock (_Lock)
                        {
                            if (_SynchListener != null)
                            {
                                _SynchListener.OnSynchCancelled();
                            }
                        }
                    }
                );
            }
        }

        #endregion


        #region IUploadResultListener

        void IUploadResultListener.OnUploadFinished(bool somethingUploaded, bool refreshPossible)
        {
        }

        void IUploadResultListener.OnUploadFailed(VisibleChangeLogItem changeLogItem, Exception ex, bool refreshPossible)
        {
            _ExceptionOfChangeLogItemUpload = ex;
        }

        /// <summary>
        /// Shares _Exception with OnSynchFailedUnknown, so either kind of unknown failure is thrown
        /// by the same check in Synchronizing.
        /// </summary>
        void IUploadResultListener.OnUploadFailedUnknown(Exception ex)
        {
            _Exception = ex;
        }

        void IUploadResultListener.OnUploadProgress(VisibleChangeLogItem changeLogItem, int index, int count, int firstItemInChunk)
        {
        }

        void IUploadResultListener.OnStatusRefreshFinished(Exception ex, bool refresh)
        {
        }

        #endregion


        #region IProgressView

        #region Progress

        bool IProgressView.IsProgressVisible
        {
            get
            {
                return _IsProgressVisible;
            }
            set
            {
                _IsProgressVisible = value;
            }
        }

        /// <summary>
        /// The setter forwards every new message to the listener through OnProgress; AttachUI reads
        /// the getter to replay the latest message.
        /// </summary>
        string IProgressView.ProgressMessage
        {
            get
            {
                lock (_Lock)
                {
                    return _ProgressMessage;
                }
            }
            set
            {
                lock (_Lock)
                {
                    _ProgressMessage = value;
                    OnProgress(_ProgressMessage);                 
                }
            }
        }

        bool IProgressView.IsBackgroundWorkerFinished { get; set; }

        /// <summary>
        /// Runs the callback immediately on the calling thread.
        /// </summary>
        void IProgressView.InvokeFinished(Action<object> invokable, object param)
        {
            invokable(param);
        }

        /// <summary>
        /// Every prompt method here throws with the prompt text, so a question raised during a
        /// background pass aborts it; Synchronizing's general catch then reports that text as an
        /// error.
        /// </summary>
        bool IProgressView.ShowYesNoQuestion(string title, string question)
        {
            throw new Exception(question);
        }

        bool IProgressView.ShowYesNoQuestion(string title, string question, object owner)
        {
            throw new Exception(question);
        }

        bool IProgressView.ShowOKCancelQuestion(string title, string question)
        {
            throw new Exception(question);
        }

        bool IProgressView.ShowOKCancelQuestion(string title, string question, object owner)
        {
            throw new Exception(question);
        }

        void IProgressView.ShowWarning(string warning)
        {
            throw new Exception(warning);
        }

        void IProgressView.ShowWarning(string warning, object owner)
        {
            throw new Exception(warning);
        }

        bool IProgressView.ShowQuestionWithCheckbox(string title, string question, string checkBoxText, Action<bool, bool> resultAction)
        {
            throw new Exception(question);
        }

        bool IProgressView.ShowQuestionWithCheckbox(string title, string question, string checkBoxText, Action<bool, bool> resultAction, object owner)
        {
            throw new Exception(question);
        }

        int IProgressView.ShowQuestionWithButtons(string title, string question, Utils.Modal.ModalDialogButton[] buttons)
        {
            throw new Exception(question);
        }

        int IProgressView.ShowQuestionWithButtons(string title, string question, Utils.Modal.ModalDialogButton[] buttons, object owner)
        {
            throw new Exception(question);
        }

        void IProgressView.Show(string title, string text)
        {
            throw new Exception(text);
        }

        #endregion
        #endregion


        #region IViewBase

        void IViewBase.SetOnKeyEventOccured(Func<MNKeyEventData, bool> onKeyEventOccured)
        {
        }

        bool IViewBase.HandleKeyEvent(MNKeyEventData keyEventData)
        {
            return false;
        }

        /// <summary>
        /// Reports ready unconditionally.
        /// </summary>
        bool IViewBase.IsUIReady
        {
            get
            {
                return true;
            }
        }

        #endregion


        #region IViewBase implementation

        void IViewBase.Destroy()
        {
        }
      
        /// <summary>
        /// Goes through the interface setter, so the message is stored under the lock and forwarded
        /// to the listener.
        /// </summary>
        private void SetProgressMessage(string message)
        {
            ((IProgressView)this).ProgressMessage = message;
        }

        public void CheckConfigurationIsProper(bool isOfflineAdminEnabled)
        {
        }

        /// <summary>
        /// Posts to the invoke thread and reads the listener there under the lock, so a listener
        /// detached in the meantime is skipped.
        /// </summary>
        private void OnProgress(string progressMessage)
        {
            MNPlatform.Inst.BeginInvoke(() =>
            {
                lock (_Lock)
                {
                    if (_Listener == null)
                    {
                        return;
                    }
                    _Listener.OnProgress(progressMessage);
                }
            });
        }

        /// <summary>
        /// Loads the change log items still needing upload under the lock, then delivers them with
        /// the outcome on the invoke thread. Nothing is loaded when no listener is attached.
        /// </summary>
        private void OnFinished(bool cancelled, Exception ex)
        {
            IList<VisibleChangeLogItem> changeLogItems;
            lock (_Lock)
            {
                if (_Listener == null)
                {
                    return;
                }
                changeLogItems = new ChangeLogItemLoader().LoadChangeLogItems(Database.UploadNeededType.UploadedNeeded);
            }

            MNPlatform.Inst.BeginInvoke(() =>
            {
                lock (_Lock)
                {
                    if (_Listener == null)
                    {
                        return;
                    }
                    _Listener.OnFinished(changeLogItems, cancelled, ex);
                }
            });
        }

        /// <summary>
        /// Outcome of CheckConfiguration; only Success lets the pass continue.
        /// </summary>
        private enum CheckConfigResult
        {
            Success,
            ErrorConfigChanged,
            ErrorOther
        };

        /// <summary>
        /// Checks the configuration with a throwaway downloader. A changed configuration is
        /// reported here as ConfigChanged. Any other error is logged and, unless cancellation was
        /// requested, reported as a disconnect.
        /// </summary>
        private CheckConfigResult CheckConfiguration(bool isInit)
        {
            try
            {
                new ConfigurationDownloader(this, SessionManager.Instance.LoginConfiguration, SessionManager.Instance.O365AuthResult).CheckConfiguration(false);
                return CheckConfigResult.Success;
            }
            catch (ConfigChangedException)
            {
                ConnectionStateManager.Inst.OnBackgroundSyncErrorOccured(Strings.BACKGROUND_SYNC_CONFIG_CHANGED, BackgroundSyncErrorType.ConfigChanged, null);
                return CheckConfigResult.ErrorConfigChanged;
            }
            catch (Exception e)
            {
                Trace.LogError(e);
                if (!Cancelled)
                {
                    ConnectionStateManager.Inst.OnBackgroundSyncDisconnected();
                }
                return CheckConfigResult.ErrorOther;
            }
        }

        #endregion

        /// <summary>
        /// Follows the usual dispose pattern, with Dispose(bool) as the virtual hook for
        /// subclasses.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
        }
    }
}

/*
 * Drives background synchronization: a platform timer, armed from the configured interval and the
 * last finish time, starts a worker thread that runs Synchronizing. That run checks the license
 * and configuration, pushes pending change log items, then logs in to download configuration and
 * unread counts. The state, the per-run worker objects, the worker thread id and the UI listeners
 * are shared across threads under one lock. Two manual-reset events carry cancellation: Stop sets
 * one, which the worker polls between steps, and can wait on the other, which the worker sets when
 * it leaves. The class is also its own headless listener and progress view for the synchronizer,
 * uploader and downloader, recording their failures in fields that Synchronizing inspects. A UI
 * can attach to watch a running sync; while one is attached, timer starts are suppressed and a
 * finished run stops instead of rearming the timer.
 */
using AldeLin.Common;
using AldeLin.Database;
using AldeLin.Common.ViewModelController;
using AldeLin.List;
using AldeLin.Login;
using AldeLin.Model;
using AldeLin.Model.Configuration;
using AldeLin.Resources.Strings;
using AldeLin.Utils;
using AldeLin.Utils.Modal;
using AldeLin.WebService.Caller;
using AldeLin.WebService.Exceptions;
using System;
using System.Collections.Generic;
using AldeLin.WebService;
using AldeLin.Pages;

namespace AldeLin.Synchronization
{
    public class BackgroundSynchronizer : IProgressView, IUploadResultListener, ISynchResultListener, IDisposable
    {
        /// <summary>
        /// Single lock guarding state, interval, listeners, worker objects and thread id; Monitor
        /// locks are reentrant, so the property accessors below can be used while it is already
        /// held.
        /// </summary>
        private object _Lock = new object();
        private BSState _State;
        private bool _IsBackgroundRunningSupported;
        private bool _UIAttached;
        /// <summary>
        /// MinValue means no sync has finished yet; StartTimer measures the remaining delay from
        /// this value.
        /// </summary>
        private DateTime _LastSynchFinishedTime = DateTime.MinValue;
        /// <summary>
        /// Created lazily on the first StartTimer and reused for every later arming.
        /// </summary>
        private ITimer _Timer;
        /// <summary>
        /// Interval in seconds, default five minutes; zero means StartTimer leaves the timer
        /// unarmed.
        /// </summary>
        private int _SynchIntervalSecs = (5 * 60);
        /// <summary>
        /// The three worker objects exist only during a run and are kept here so Stop, on another
        /// thread, can cancel them.
        /// </summary>
        private OfflineChangeSynchronizer _Synchronizer;
        private OfflineChangeUploader _Uploader;
        private ConfigurationDownloader _ConfigDownloader;
        /// <summary>
        /// Failure slots are filled by the listener callbacks below, because the synchronizer and
        /// uploader report errors through the listener rather than by throwing; Synchronizing
        /// clears them at the start of each run.
        /// </summary>
        private Exception _ExceptionOfChangeLogItemSynch;
        private VisibleChangeLogItem _FailedSyncChanglogItem;
        private Exception _ExceptionOfChangeLogItemUpload;
        private Exception _Exception;
        private ISynchResultListener _SynchListener;
        private IUploadResultListener _UploadListener;
        private IBackgroundSynchListener _Listener;
        private PagesController _PagesController;
        /// <summary>
        /// Unset while Stop is waiting for a run to leave; the worker sets it in Synchronizing's
        /// finally block, and Stop also sets it at once when nothing is running.
        /// </summary>
        private System.Threading.ManualResetEvent _CancellationReadyEvent = new System.Threading.ManualResetEvent(false);
        /// <summary>
        /// Set by Stop to request cancellation; polled with a zero timeout by Cancelled and reset
        /// when a new run starts.
        /// </summary>
        private System.Threading.ManualResetEvent _CancelledEvent = new System.Threading.ManualResetEvent(false);
        /// <summary>
        /// Process-wide instance built on first access to Instance; Destroy clears it so the next
        /// access builds a fresh one.
        /// </summary>
        private static BackgroundSynchronizer __Instance = null;

        private bool _LogoutNeeded = false;
        /// <summary>
        /// Read in Synchronizing's finally block to start the logout handler. Synchronizing sets it
        /// when offline or when the configuration changed, and Stop can set it while a run is in
        /// progress.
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
        /// Run state: Stopped, Running (idle, timer may be armed) or RunningInProgress (a sync is
        /// executing).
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
                // The notification fires only on a real transition into RunningInProgress, so
                // assigning the same value again does not report a second start.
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

        /// <summary>
        /// Starts Stopped; nothing runs until a Start overload, StartNow or StartSync is called.
        /// </summary>
        protected BackgroundSynchronizer(bool isBackgroundRunningSupported)
        {
            _IsBackgroundRunningSupported = isBackgroundRunningSupported;
            _State = BSState.Stopped;
        }

        public void RegisterPagesController(PagesController controller)
        {
            _PagesController = controller;
        }

        /// <summary>
        /// Arms the timer unless background running is unsupported, a UI is attached or a sync is
        /// already executing.
        /// </summary>
        private void Start(DateTime lastBackgroundSyncTime)
        {
            lock (_Lock)
            {
                if (!_IsBackgroundRunningSupported || UIAttached || State == BSState.RunningInProgress)
                {
                    return;
                }
            }

            Trace.LogInfo("BackgroundSynchronizer::Start: started");

            // Without a previous sync time the delay counts from now, so the first timer fires one
            // full interval later; a given time can make it fire sooner or at once.
            LastSynchFinishedTime = DateTime.UtcNow;
            if (lastBackgroundSyncTime != DateTime.MinValue)
            {
                LastSynchFinishedTime = lastBackgroundSyncTime;
            }

            StartTimer();
        }

        /// <summary>
        /// Runs one sync on the caller's thread rather than the worker thread; returns false at
        /// once if another sync is executing.
        /// </summary>
        public bool StartSync()
        {
            lock (_Lock)
            {
                if (State == BSState.RunningInProgress)
                {
                    return false;
                }

                // Entering RunningInProgress inside the same lock as the check means a concurrent
                // timer or StartNow sees the run and backs off.
                State = BSState.RunningInProgress;
                _CancelledEvent.Reset();
            }

            try
            {
                // Returns false when the run was cancelled and true otherwise; other exceptions
                // propagate to the caller after the finally block.
                return this.Synchronizing(out var unreadCountResult);
            }
            finally
            {
                // Leaves the state Running even on failure, but does not rearm the timer.
                State = BSState.Running;
            }
        }

        /// <summary>
        /// Minutes are converted to seconds, e.g. 5 becomes 300, before arming through the private
        /// Start.
        /// </summary>
        public void Start(int intervalMins, DateTime lastBackgroundSyncTime)
        {
            int intv = intervalMins * 60;
            lock (_Lock)
            {
                _SynchIntervalSecs = intv;
            }

            Trace.LogInfo("BackgroundSynchronizer::Start: interval set to " + intv);
            Start(lastBackgroundSyncTime);
        }

        /// <summary>
        /// Manual start that skips the Running check: Stop first disarms any pending timer and sets
        /// Stopped, then the worker thread is started directly.
        /// </summary>
        public void StartNow()
        {
            if (State == BSState.RunningInProgress || UIAttached)
            {
                return;
            }

            Stop(true, false);
            StartSynchronizingThread(true);
        }

        /// <summary>
        /// Cancels any running sync and disarms the timer. The returned event is set once no run is
        /// active, so callers passing wait = false can wait on it later.
        /// </summary>
        public System.Threading.ManualResetEvent Stop(bool wait, bool logoutNeeded)
        {
            Trace.LogInfo("BackgroundSynchronizer::Stop: called, wait = {0}, logoutNeeded = {1}", wait.ToString(), logoutNeeded.ToString());

            // Reset before the state check, so a run that finishes in the meantime sets the event
            // again in its finally block rather than leaving it unset.
            _CancellationReadyEvent.Reset();

            OfflineChangeSynchronizer synchronizer = null;
            OfflineChangeUploader uploader = null;
            ConfigurationDownloader downloader = null;

            LogoutNeeded = logoutNeeded;

            lock (_Lock)
            {
                if (State != BSState.RunningInProgress)
                {
                    _CancellationReadyEvent.Set();
                }
                else
                {
                    // Worker objects are copied under the lock and cancelled outside it, so a
                    // Cancel that calls back into this class does not run under the lock.
                    synchronizer = _Synchronizer;
                    uploader = _Uploader;
                    downloader = _ConfigDownloader;
                }
            }

            // Makes every later HandleCancellation in the running Synchronizing throw
            // CancelledException.
            _CancelledEvent.Set();

            lock (_Lock)
            {
                // Also cancels the server call currently issued from the worker thread, so a
                // blocking request ends instead of running to completion.
                if (_ThreadId.HasValue)
                    SessionManager.Instance.ServerCaller.Cancel(_ThreadId);
            }

            if (synchronizer != null)
            {
                synchronizer.Cancel();
            }

            if (uploader != null)
            {
                uploader.Cancel();
            }

            if (downloader != null)
            {
                downloader.Cancel();
            }

            if (wait)
            {
                // Blocks until Synchronizing's finally block sets the event; when nothing was
                // running it was already set above, so this returns at once.
                _CancellationReadyEvent.WaitOne();
            }

            lock (_Lock)
            {
                // Forces Stopped even if a run is still finishing; SynchronizingThread then sees
                // Stopped and does not rearm the timer.
                State = BSState.Stopped;
                StopTimer();
            }

            Trace.LogInfo("BackgroundSynchronizer::Stop: finished");
            return _CancellationReadyEvent;
        }

        /// <summary>
        /// Changes the interval; the timer is restarted only when the synchronizer is idle in
        /// Running. During a run the new value is picked up by StartTimer when the run ends; when
        /// Stopped it waits for the next start.
        /// </summary>
        public void SetInterval(int intervalMins)
        {
            int intv = intervalMins * 60;

            Trace.LogInfo("BackgroundSynchronizer::SetInterval: called");
            lock (_Lock)
            {
                if (_SynchIntervalSecs == intv)
                {
                    Trace.LogInfo("BackgroundSynchronizer::SetInterval: not changed");
                    return;
                }

                // Coming from zero (timer disabled), the old finish time may be far in the past
                // and would fire the timer at once, so the new interval is counted from now.
                if (_SynchIntervalSecs == 0)
                {
                    _LastSynchFinishedTime = DateTime.UtcNow;
                }
                _SynchIntervalSecs = intv;

                if (State != BSState.Running)
                {
                    Trace.LogInfo("BackgroundSynchronizer::SetInterval: not running");
                    return;
                }

                StopTimer();
                StartTimer();
            }
        }

        /// <summary>
        /// Connects a UI to a sync already executing and returns true; with nothing executing it
        /// stops the synchronizer, marks the UI attached and returns false.
        /// </summary>
        public bool AttachUI(ISynchResultListener synchListener, IUploadResultListener uploadListener, IBackgroundSynchListener listener)
        {
            Trace.LogDebug("BackgroundSynchronizer::AttachUI: called");

            lock (_Lock)
            {
                if (State != BSState.RunningInProgress)
                {
                    // Called only when no run is executing, so the cancellation-ready event is
                    // already set and the wait returns at once.
                    Stop(true, false);
                    UIAttached = true;
                    return false;
                }

                _SynchListener = synchListener;
                _UploadListener = uploadListener;
                AttachProgress(listener);
                UIAttached = true;
            }

            // Replays the latest progress message so a UI attached mid-run shows the current step
            // immediately.
            if (((IProgressView)this).ProgressMessage != null)
                OnProgress(((IProgressView)this).ProgressMessage);

            Trace.LogDebug("BackgroundSynchronizer::AttachUI: attached");
            return true;
        }

        /// <summary>
        /// Clears the listeners and the attached flag but does not restart the timer; a Start call
        /// is needed for that.
        /// </summary>
        public void DetachUI()
        {
            lock (_Lock)
            {
                _SynchListener = null;
                _UploadListener = null;
                DetachProgress();
                UIAttached = false;
            }
        }

        /// <summary>
        /// Only the progress listener is swapped; callers usually reach this through AttachUI and
        /// DetachUI, which hold the lock.
        /// </summary>
        public void AttachProgress(IBackgroundSynchListener listener)
        {
            Trace.LogDebug("BackgroundSynchronizer::AttachProgress: called");
            _Listener = listener;
        }

        public void DetachProgress()
        {
            Trace.LogDebug("BackgroundSynchronizer::DetachProgres: called");
            _Listener = null;
        }

        /// <summary>
        /// Zero-timeout wait, so this only polls whether Stop has been called and never blocks.
        /// </summary>
        private bool Cancelled
        {
            get { return MNPlatform.Inst.WaitOne(_CancelledEvent, 0); }
        }

        /// <summary>
        /// Cancellation checkpoint: the CancelledException is caught in Synchronizing, which
        /// reports a cancel and returns false.
        /// </summary>
        private void HandleCancellation()
        {
            if (Cancelled)
            {
                throw new CancelledException();
            }
        }

        /// <summary>
        /// Sets Running and schedules OnTimerExpired for the time left in the interval, measured
        /// from the last finish.
        /// </summary>
        private void StartTimer()
        {
            Trace.LogInfo("BackgroundSynchronizer::StartTimer: called");
            int timerInterval;

            lock (_Lock)
            {
                State = BSState.Running;

                // With interval zero the state is still Running but no timer is armed, so only
                // StartNow or StartSync start a sync.
                if (_SynchIntervalSecs == 0)
                {
                    Trace.LogInfo("BackgroundSynchronizer::StartTimer: interval = 0");
                    return;
                }

                TimeSpan elapsedFromLastSynch = DateTime.UtcNow - LastSynchFinishedTime;
                Trace.LogInfo("BackgroundSynchronizer::StartTimer: elapsed time last sync = " + elapsedFromLastSynch.TotalSeconds);

                // Example: interval 300 s and last finish 120 s ago gives 180 s; a finish 400 s
                // ago gives -100, clamped below to 0 so the timer fires at once.
                var secsUntilTimerExpires = _SynchIntervalSecs - (int)elapsedFromLastSynch.TotalSeconds;
                if (_Timer == null)
                {
                    _Timer = MNPlatform.Inst.CreateTimer.Invoke();
                }

                timerInterval = Math.Max(0, secsUntilTimerExpires);

                Trace.LogInfo("BackgroundSynchronizer::StartTimer: timer started " + timerInterval);
                // Timer start and stop are posted through the platform's BeginInvoke rather than
                // called on the current thread; the delay is converted to milliseconds.
                MNPlatform.Inst.BeginInvoke(() => _Timer.Start(OnTimerExpired, timerInterval * 1000));
            }
        }
        private void StopTimer()
        {
            if (_Timer == null)
            {
                return;
            }

            MNPlatform.Inst.BeginInvoke(() => _Timer.Stop() );
            Trace.LogInfo("BackgroundSynchronizer::StopTimer: timer stopped");
        }

        /// <summary>
        /// While the user is reconnecting, the sync is skipped and the timer rearmed for a full
        /// interval counted from now.
        /// </summary>
        private void OnTimerExpired()
        {
            Trace.LogDebug("BackgroundSynchronizer::OnTimerExpired: called");

            if (ConnectionStateManager.Inst.IsReconnectingByUserInProgress)
            {
                LastSynchFinishedTime = DateTime.UtcNow;
                StartTimer();
                return;
            }

            StartSynchronizingThread(false);
        }

        /// <summary>
        /// Starts a run on a new thread. Timer-triggered starts require Running, so a Stop between
        /// expiry and this call cancels the start, while manual starts skip that check.
        /// </summary>
        private void StartSynchronizingThread(bool isManualStart)
        {
            Trace.LogInfo("BackgroundSynchronizer::StartSynchronizingThread: called");

            lock (_Lock)
            {
                if (!isManualStart && (State != BSState.Running))
                {
                    Trace.LogInfo("BackgroundSynchronizer::StartSynchronizingThread: state != running");
                    return;
                }

                // Cleared before the thread starts so a cancellation from an earlier Stop does not
                // abort the new run at its first checkpoint.
                _CancelledEvent.Reset();
                State = BSState.RunningInProgress;

                ActionHelper.CallInThread(
                    () =>
                    {
                        ThreadHierarchy.Inst.SetName("bgs");
                        // Unread counts, if any, are handed to the registered pages controller
                        // through BeginInvoke; without a controller they are dropped.
                        var unreadCountResultsByPage = SynchronizingThread();
                        if (unreadCountResultsByPage != null)
                        {
                            MNPlatform.Inst.BeginInvoke(() =>
                            {
                                if (_PagesController != null)
                                {
                                    _PagesController.HandleUnreadCountsChangeBySynchronization(unreadCountResultsByPage);
                                }
                            });
                        }
                    });
            }
        }
        /// <summary>
        /// Id of the thread running Synchronizing, kept so Stop can cancel the server call issued
        /// from it.
        /// </summary>
        private Int32? _ThreadId = null;
        /// <summary>
        /// Records the current thread as the sync thread; a second stored id is only logged and
        /// then overwritten. Any leftover server call info for this thread id is removed first.
        /// </summary>
        private void StoreThreadId()
        {
            var threadId = MNPlatform.Inst.ThreadFunctions.GetThreadId();
            lock (_Lock)
            {
                if (_ThreadId != null)
                    Trace.LogError("BackgroundSynchronizer::StartSynchronizingThread: thread Id already stored (other bg sync is running) " + (_ThreadId != null ? _ThreadId.Value : -1));
                _ThreadId = threadId;
            }
            SessionManager.Instance.ServerCaller.RemoveServerCallInfo(threadId);
        }

        /// <summary>
        /// Errors while removing call info are logged and swallowed, so the rest of Synchronizing's
        /// finally cleanup still runs.
        /// </summary>
        private void ClearThreadId()
        {
            lock (_Lock)
            {
                _ThreadId = null;
            }
            try
            {
                SessionManager.Instance.ServerCaller.RemoveServerCallInfo(MNPlatform.Inst.ThreadFunctions.GetThreadId());
            } catch(Exception ex)
            {
                Trace.LogError(ex);
            }
        }

        /// <summary>
        /// Worker body: runs Synchronizing, then decides whether to rearm the timer and, when a UI
        /// is attached, reports the outcome to it. Exceptions are captured here and not rethrown.
        /// </summary>
        private Dictionary<Page, UnreadCountResult> SynchronizingThread()
        {
            Trace.LogInfo("BackgroundSynchronizer::SynchronizingThread: called");
            Exception ex = null;
            bool syncAgain = false;
            SetProgressMessage(Strings.PLEASE_WAIT);
            Dictionary<Page, UnreadCountResult> unreadCountResultsByPage = null;

            try
            {
                // syncAgain is true only when Synchronizing returns false, which happens on
                // cancellation.
                syncAgain = !Synchronizing(out unreadCountResultsByPage);
            }
            catch (Exception e)
            {
                ex = e;
            }
            finally
            {
                bool uiAttached = UIAttached;
                bool startTimer = false;
                lock (_Lock)
                {
                    LastSynchFinishedTime = DateTime.UtcNow;

                    // An attached UI takes over, so the synchronizer stops instead of rearming; a
                    // Stop during the run has already left the state Stopped.
                    if (uiAttached)
                    {
                        State = BSState.Stopped;
                    }

                    if (State != BSState.Stopped)
                    {
                        State = BSState.Running;
                        startTimer = true;
                    }
                }

                if (uiAttached)
                {
                    // The listener receives syncAgain as its cancelled flag, together with any
                    // captured exception.
                    OnFinished(syncAgain, ex);
                }

                // A cancelled run does not rearm the timer; otherwise, unless stopped, the next
                // run is scheduled a full interval after the finish time just recorded.
                if (!syncAgain && startTimer)
                {
                    StartTimer();
                }
            }

            // May be null when the run failed, was cancelled or stopped before the login step.
            return unreadCountResultsByPage;
        }

        /// <summary>
        /// One full sync pass: license check, configuration check, change log synchronization,
        /// optional upload and login with configuration download. Returns false only when
        /// cancelled; reported errors return true, while other failures are reported and rethrown.
        /// </summary>
        private bool Synchronizing(out Dictionary<Page, UnreadCountResult> unreadCountResultsByPage)
        {
            Trace.LogInfo("BackgroundSynchronizer::Synchronizing: called");
            _ExceptionOfChangeLogItemSynch = null;
            _FailedSyncChanglogItem = null;
            _ExceptionOfChangeLogItemUpload = null;
            _Exception = null;
            unreadCountResultsByPage = null;

            lock (_Lock)
            {
                // The synchronizer receives the uploader, and all three objects get this instance
                // as listener and progress view, so their callbacks fill the failure fields.
                _Uploader = new OfflineChangeUploader(this, this, true);
                _Synchronizer = new OfflineChangeSynchronizer(this, this, _Uploader, true);
                _ConfigDownloader = new ConfigurationDownloader(this, SessionManager.Instance.LoginConfiguration);
            }

            LogoutNeeded = false;

            LogoutHandler logoutHandler = SessionManager.Instance.LogoutHandler;
            // Marks server calls on this thread as background sync calls until the finally block
            // removes the marker.
            ServerCallTypeContainer.Inst.Set(ServerCallType.BackgroundSync);
            StoreThreadId();

            try
            {
                HandleCancellation();
                _ConfigDownloader.LicenseHandling(true, false);
                HandleCancellation();

                var loader = new ChangeLogItemLoader();
                // Pending change log items are loaded once, before the configuration check, and
                // reused for both sync and upload.
                var changeLogItems = loader.LoadChangeLogItems(UploadNeededType.UploadedNeededPendingOnly);

                HandleCancellation();

                CheckConfigResult checkConfigResult = CheckConfiguration(true);
                if (checkConfigResult != CheckConfigResult.Success)
                {
                    // A configuration check failure ends the run as handled; logout is requested
                    // only if the configuration changed and no online call is possible.
                    if ((ConnectionStateManager.Inst.IsOnlineCallPossible == false) && (checkConfigResult == CheckConfigResult.ErrorConfigChanged))
                        LogoutNeeded = true;
                    return true;
                }
                else
                {
                    // With no online call possible, the rest of the run still happens and logout
                    // is started afterwards in the finally block.
                    if (!ConnectionStateManager.Inst.IsOnlineCallPossible)
                        LogoutNeeded = true;

                    HandleCancellation();

                    _Synchronizer.SetChangeLogItems(changeLogItems);
                    _Synchronizer.SynchChangeLogItems(false);
                    // An unknown synchronizer failure recorded by OnSynchFailedUnknown aborts the
                    // run here.
                    if (_Exception != null)
                    {
                        throw _Exception;
                    }

                    // A per-item failure, unless it is a cancellation, does not stop the run: the
                    // items are uploaded when offline admin is enabled, and the failure is
                    // rethrown after login.
                    if (_ExceptionOfChangeLogItemSynch != null)
                    {
                        if (_ExceptionOfChangeLogItemSynch is CancelledException)
                        {
                            throw _ExceptionOfChangeLogItemSynch;
                        }

                        HandleCancellation();

                        if (SessionManager.Instance.GeneralSetting.OfflineAdminEnabled)
                        {
                            _Uploader.UploadChangeLogItems(changeLogItems, false);
                        }
                    }

                    lock (_Lock)
                    {
                        // A new downloader is created for the login step and cleared again in the
                        // finally block below, so Stop only finds one while a login can be
                        // cancelled.
                        _ConfigDownloader = new ConfigurationDownloader(this, SessionManager.Instance.LoginConfiguration);
                    }

                    try
                    {
                        HandleCancellation();

                        // The login goal depends on whether the connection is currently offline;
                        // the result carries the downloaded configuration and the unread counts
                        // returned to the caller.
                        LoginAndDownloadResult result = _ConfigDownloader.Login(new LoginInfo(ConnectionStateManager.Inst.IsOffline ? LoginGoal.BackgroundSyncOffline : LoginGoal.BackgroundSyncOnline, ConnectionStateManager.Inst.CurrentConnectionMode, SessionManager.Instance.GeneralSetting.ConnectionMode));
                        unreadCountResultsByPage = result.UnreadCountResultsByPage;
                        var configuration = result.Configuration;
                    }
                    catch (Exception)
                    {
                        // When an item already failed, that failure is reported instead of the
                        // login error.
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

                    // A successful login still does not hide an earlier item failure; it is thrown
                    // so the run is reported as failed.
                    if (_ExceptionOfChangeLogItemSynch != null)
                    {
                        throw ConvertSyncException();
                    }

                    Trace.LogInfo("BackgroundSynchronizer::Synchronizing: finished successfully");
                    ConnectionStateManager.Inst.OnBackgroundSyncFinishedSuccessfully();
                }
            }
            catch (ConfigChangedException e)
            {
                Trace.LogError(e);
                ConnectionStateManager.Inst.OnBackgroundSyncErrorOccured(Strings.BACKGROUND_SYNC_CONFIG_CHANGED, BackgroundSyncErrorType.ConfigChanged);
            }
            catch (ConfigurationDownloader.LoginModeChangedException e)
            {
                Trace.LogError(e);
                ConnectionStateManager.Inst.OnBackgroundSyncErrorOccured(Strings.ERROR_LOGIN_MODE_CHANGED, BackgroundSyncErrorType.LoginModeChanged);
            }
            catch (InvalidLicenseException e)
            {
                Trace.LogError(e);
                ConnectionStateManager.Inst.OnBackgroundSyncErrorOccured(e.Message, BackgroundSyncErrorType.InvalidLicense);
            }
            catch (O365AuthenticationFailedException e)
            {
                Trace.LogError(e);
                ConnectionStateManager.Inst.OnBackgroundSyncErrorOccured(e.Message, BackgroundSyncErrorType.O365AuthFailed);
            }
            catch (CancelledException)
            {
                ConnectionStateManager.Inst.OnBackgroundSyncCanceled();
                return false;
            }
            catch (Exception e)
            {
                Trace.LogError(e);
                // Any error raised after Stop was called, e.g. from a cancelled server call, is
                // treated as a cancellation.
                if (Cancelled)
                {
                    Trace.LogInfo("BackgroundSynchronizer::Synchronizing: error but cancelled");
                    ConnectionStateManager.Inst.OnBackgroundSyncCanceled();
                    return false;
                }
                else if (e.Message.Contains("ERROR_NO_OFFLINE_DATA"))
                {
                    ConnectionStateManager.Inst.OnBackgroundSyncErrorOccured(e.Message, BackgroundSyncErrorType.NoOfflineData);
                }
                else
                {
                    // Rechecks the configuration; if that fails, CheckConfiguration has already
                    // reported it, so the original error is dropped.
                    if (CheckConfiguration(false) != CheckConfigResult.Success)
                    {
                        return true;
                    }

                    ConnectionStateManager.Inst.OnBackgroundSyncErrorOccured(e.Message, BackgroundSyncErrorType.Other, _FailedSyncChanglogItem);
                    // Only here is an error rethrown, after being reported with the failed item;
                    // SynchronizingThread or StartSync receives it.
                    throw;
                }
            }
            finally
            {
                ServerCallTypeContainer.Inst.Remove();

                // Logout starts after every outcome when requested, including a Stop with
                // logoutNeeded during the run.
                if (LogoutNeeded)
                {
                    logoutHandler.StartSync();
                }

                ClearThreadId();

                lock (_Lock)
                {
                    _Uploader.UnregisterListener();
                    _Uploader = null;
                    _Synchronizer.UnregisterListener();
                    _Synchronizer = null;
                    // Setting the event last releases a waiting Stop only after the worker objects
                    // have been detached and cleared.
                    _CancellationReadyEvent.Set();
                }
            }

            return true;
        }


        /// <summary>
        /// Prefers the failed item's own error text, wrapped in a plain Exception, over the raw
        /// exception when an item is known.
        /// </summary>
        private Exception ConvertSyncException()
        {
            if (_FailedSyncChanglogItem == null)
            {
                return _ExceptionOfChangeLogItemSynch;
            }
            return new Exception(_FailedSyncChanglogItem.ErrorText);
        }

        #region ISynchResultListener

        void ISynchResultListener.OnSynchFinished(bool noItemsToSynch)
        {
        }

        /// <summary>
        /// Records the failure for Synchronizing to inspect after SynchChangeLogItems returns; a
        /// later failure overwrites an earlier one.
        /// </summary>
        void ISynchResultListener.OnSynchFailed(VisibleChangeLogItem changeLogItem, Exception ex)
        {
            _FailedSyncChanglogItem = changeLogItem;
            _ExceptionOfChangeLogItemSynch = ex;
        }

        /// <summary>
        /// Cancellations are only recorded; other errors are also forwarded to an attached UI, with
        /// the listener checked when the posted action runs.
        /// </summary>
        void ISynchResultListener.OnSynchFailedUnknown(Exception ex)
        {
            _Exception = ex;

            if (ex is CancelledException)
            {
                return;
            }

            MNPlatform.Inst.BeginInvoke(
                () =>
                {
                    lock (_Lock)
                    {
                        if (_SynchListener == null)
                        {
                            return;
                        }

                        _SynchListener.OnSynchFailedUnknown(ex);
                    }
                });
        }

        void ISynchResultListener.OnSynchProgress(VisibleChangeLogItem changeLogItem, string functionCallReturnValue, int index, int count)
        {
        }

        void ISynchResultListener.OnChangeLogItemsChanged(bool refresh, bool force)
        {
        }

        /// <summary>
        /// Checked twice: the outer check avoids posting when no UI is attached, the inner one
        /// covers a UI detaching before the post runs.
        /// </summary>
        void ISynchResultListener.OnSynchCancelled()
        {
            lock (_Lock)
            {
                if (_SynchListener == null)
                {
                    return;
                }

                MNPlatform.Inst.BeginInvoke(() => { lock (_Lock) { if (_SynchListener != null) _SynchListener.OnSynchCancelled(); } });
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
        /// Shares the slot with synchronizer failures; Synchronizing checks it right after
        /// SynchChangeLogItems.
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

        bool _IsProgressVisible;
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

        string _ProgressMessage;
        /// <summary>
        /// Setting the message also forwards it to the attached progress listener through
        /// OnProgress.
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
        /// Runs the continuation directly on the calling thread.
        /// </summary>
        void IProgressView.InvokeFinished(Action<object> invokable, object param)
        {
            invokable(param);
        }

        /// <summary>
        /// There is no user to answer prompts, so each question, warning or message below becomes
        /// an exception carrying its text, which propagates back to whichever worker object asked.
        /// </summary>
        bool IProgressView.ShowYesNoQuestion(string title, string question)
        {
            throw new Exception(question);
        }

        bool IProgressView.ShowYesNoQuestion(string title, string question, object owner)
        {
            throw new Exception(question);
        }

        bool IProgressView.ShowYesNoQuestion(string title, string question, object owner, bool playSound)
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

        /// <summary>
        /// Rethrows the given error instead of showing it.
        /// </summary>
        void IProgressView.ShowError(Exception ex, object owner)
        {
            throw ex;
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

        int IProgressView.ShowQuestionWithButtons(string title, string question, ModalDialogButton[] buttons)
        {
            throw new Exception(question);
        }

        int IProgressView.ShowQuestionWithButtons(string title, string question, ModalDialogButton[] buttons, object owner)
        {
            throw new Exception(question);
        }

        void IProgressView.Show(string title, string text)
        {
            throw new Exception(text);
        }
        #region IViewBase
        void IViewBase.SetOnKeyEventOccured(Func<MNKeyEventData, bool> onKeyEventOccured)
        {
        }         

        bool IViewBase.HandleKeyEvent(MNKeyEventData keyEventData)
        {
            return false;
        }

        /// <summary>
        /// Always ready, so callers never wait for a UI that does not exist.
        /// </summary>
        bool IViewBase.IsUIReady
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Cancel from the progress view is not offered; cancellation goes through Stop instead.
        /// The setter ignores any value.
        /// </summary>
        public bool IsCancelable
        {
            get
            {
                return false;
            }
            set
            {
            }
        }

        public void SetCancelClicked(Action cancelClicked)
        {
            // Not needed here
        }

        void IViewBase.Destroy()
        {
        }
        #endregion

        /// <summary>
        /// Routes through the interface property so the message is stored and forwarded in one
        /// place.
        /// </summary>
        void SetProgressMessage(string message)
        {
            ((IProgressView)(this)).ProgressMessage = message;
        }
        #endregion

        #region IProgressView


        public void CheckConfigurationIsProper(bool isOfflineAdminEnabled)
        {
        }

        public void ShowModalDialog(Action<Action> showAction)
        {
        }

        #endregion
        /// <summary>
        /// Posted through BeginInvoke; the listener is looked up when the action runs, so a detach
        /// in between drops the message.
        /// </summary>
        private void OnProgress(string progressMessage)
        {
            MNPlatform.Inst.BeginInvoke(
                () =>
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
        /// Loads the change log items that still need upload on the calling thread, then posts them
        /// with the result to the attached listener. Nothing is loaded when no listener is
        /// attached.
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

                ChangeLogItemLoader loader = new ChangeLogItemLoader();
                changeLogItems = loader.LoadChangeLogItems(UploadNeededType.UploadedNeeded);
            }

            MNPlatform.Inst.BeginInvoke(
                () =>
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
        /// Outcome of CheckConfiguration: success, a changed configuration, or any other failure
        /// such as a lost connection.
        /// </summary>
        private enum CheckConfigResult
        {
            Success,
            ErrorConfigChanged,
            ErrorOther
        }

        /// <param name="isInit">true if resaon of the call is the beginning of the sync</param>
        private CheckConfigResult CheckConfiguration(bool isInit)
        {
            try
            {
                new ConfigurationDownloader(this, SessionManager.Instance.LoginConfiguration).CheckConfiguration(false);
                var res = CheckConfigResult.Success;
                LogCheckConfigurationResult(res);
                return res;
            }
            catch (ConfigChangedException)
            {
                ConnectionStateManager.Inst.OnBackgroundSyncErrorOccured(Strings.BACKGROUND_SYNC_CONFIG_CHANGED, BackgroundSyncErrorType.ConfigChanged);
                var res = CheckConfigResult.ErrorConfigChanged;
                LogCheckConfigurationResult(res);
                return res;
            }
            catch (CancelledException)
            {
                throw;
            }
            catch (Exception ex)
            {
                Trace.LogError(ex);
                if (!Cancelled)
                {
                    ConnectionStateManager.Inst.OnBackgroundSyncDisconnected();
                }
                var res = CheckConfigResult.ErrorOther;
                LogCheckConfigurationResult(res);
                return res;
            }
        }

        /// <summary>
        /// Logs every CheckConfiguration outcome in a single format.
        /// </summary>
        private static void LogCheckConfigurationResult(CheckConfigResult res)
        {
            Trace.LogInfo("[::] CheckConfiguration = " + res);
        }

        /// <summary>
        /// Standard dispose pattern; Dispose(bool) is the overridable hook and has no body here.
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

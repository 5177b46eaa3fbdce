/*
 * Tracks the client's connection state: the current connection mode, whether the server is
 * reachable, license and Office 365 authentication errors, background-sync activity and the status
 * of locally queued offline changes. Callers report events through the On... methods. Each updates
 * these flags, often saving the last background-sync error text and type as database settings, and
 * most then call CalculateDisplayedState to reduce everything to one ConnDisplayedState.
 * Display-state and connectivity changes reach registered handlers on the UI thread through
 * MNPlatform.Inst.BeginInvoke. Create builds the shared instance from the saved offline-change
 * status; without it, Inst lazily makes a default one. Most state is read and written under a
 * single lock object.
 */
using System;
using AldeLin.Database;
using AldeLin.Login;
using AldeLin.Offline;
using AldeLin.Utils;
using AldeLin.WebService.Exceptions;

namespace AldeLin
{
    public class ConnectionStateManager : IConnectionStateManager
    {
        /// <summary>
        /// Shared instance, replaced by Create and cleared by DestroyInstance.
        /// </summary>
        private static ConnectionStateManager __Instance = null;
        /// <summary>
        /// Optional factories set by Create; when null, the static accessors fall back to
        /// SessionManager.Instance.
        /// </summary>
        private static Func<IDatabaseManager> __GetDatabaseManager = null;
        private static Func<ILoginSettingDatabaseManager> __GetLoginSettingDatabaseManager = null;

        private event Action<ConnDisplayedState> _OnConnectionDisplayStateChanged;
        private event Action<bool, bool> _OnConnectionStateChanged;

        /// <summary>
        /// Starts true, so an instance built by the parameterless constructor counts as connected.
        /// </summary>
        private bool _IsConnected = true;
        private bool _InvalidLicense = false;
        private bool _IsO365AuthError = false;

        private CurrentConnectionMode _CurrentConnMode;
        private OfflineChangeLogStatus _OfflineChangeStatus;
        /// <summary>
        /// Id of the change-log item that last failed. It is compared with the next failure to
        /// decide whether stored "don't ask / remember" choices for online calls must be cleared.
        /// </summary>
        private int? _LastFailedChangeLogId = null;
        private bool _IsBGSyncInProgress = false;

        /// <summary>
        /// Only changed through the DisplayedState setter, which raises the display event. Reset
        /// writes the field directly and raises no event.
        /// </summary>
        private ConnDisplayedState _DisplayedState;
        private bool _IsReconnectWarningDisplayed = false;

        /// <summary>
        /// Passed as the second argument of connection-state events, so handlers can tell a
        /// user-started reconnect from an automatic one.
        /// </summary>
        private bool _IsReconnectingByUserInProgress = false;

        /// <summary>
        /// Guards the state fields and both event delegates. Properties call each other while
        /// holding it, which works because Monitor locks are reentrant.
        /// </summary>
        private object _Lock = new object();

        public static ConnectionStateManager Inst
        {
            get
            {
                // Lazily builds an instance through the parameterless constructor. Its fields keep
                // only their initializers, and no displayed state is calculated for it.
                if (__Instance == null)
                {
                    __Instance = new ConnectionStateManager();
                }
                return __Instance;
            }
        }

        /// <summary>
        /// Passes null factories, so database access goes through SessionManager.Instance.
        /// </summary>
        public static void Create(CurrentConnectionMode currentConnMode, bool isConnected)
        {
            Create(currentConnMode, isConnected, null, null);
        }

        /// <summary>
        /// Create the conn manager instance, only for client side use.
        /// </summary>
        public static void Create(CurrentConnectionMode currentConnMode, bool isConnected, Func<IDatabaseManager> getDatabaseManager, Func<ILoginSettingDatabaseManager> getLoginSettingDatabaseManager)
        {
            // set delegates
            __GetDatabaseManager = getDatabaseManager;
            // The factories must be stored before the next calls, because
            // RemoveBGSyncErrorIfNeeded and CalculateOfflineChangeStatus reach the database
            // through them.
            __GetLoginSettingDatabaseManager = getLoginSettingDatabaseManager;

            // remove BG Sync Error
            RemoveBGSyncErrorIfNeeded();

            // conn. state calculation
            int? lastFailedChangeLogId;

            // Runs after the stale error has been cleared, so only a persisted InvalidLicense or
            // Other error can still turn into a BGSyncError status here.
            OfflineChangeLogStatus offlineChangeStatus = CalculateOfflineChangeStatus(out lastFailedChangeLogId);

            // instance create
            __Instance = new ConnectionStateManager(currentConnMode, offlineChangeStatus, lastFailedChangeLogId, isConnected);
        }

        /// <summary>
        /// Computes the displayed state once, so a freshly created instance already shows the saved
        /// offline-change status.
        /// </summary>
        private ConnectionStateManager(CurrentConnectionMode currentConnMode, OfflineChangeLogStatus offlineChangeStatus, int? lastFailedChangeLogId, bool isConnected)
        {
            this._OfflineChangeStatus = offlineChangeStatus;
            this._LastFailedChangeLogId = lastFailedChangeLogId;

            this._CurrentConnMode = currentConnMode;
            this._IsConnected = isConnected;

            this.CalculateDisplayedState();
        }

        private ConnectionStateManager()
        {
        }

        /// <summary>
        /// Prefers the factory supplied to Create and otherwise uses the session's database
        /// manager. Every static helper below reads settings through this.
        /// </summary>
        private static IDatabaseManager GetDatabaseManager()
        {
            if (__GetDatabaseManager == null)
            {
                return SessionManager.Instance.DatabaseManager;
            }
            else
            {
                return __GetDatabaseManager();
            }
        }

        private static ILoginSettingDatabaseManager GetLoginSettingDatabaseManager()
        {
            if (__GetLoginSettingDatabaseManager == null)
            {
                return SessionManager.Instance.SettingsByLogin;
            }
            else
            {
                return __GetLoginSettingDatabaseManager();
            }
        }

        /// <summary>
        /// At startup, drops the saved background-sync error unless its type is Other or
        /// InvalidLicense, so only those two types survive a restart. For example, a saved
        /// O365AuthenticationFailed error is cleared here.
        /// </summary>
        private static void RemoveBGSyncErrorIfNeeded()
        {
            // remove BG Sync Error
            if (!string.IsNullOrEmpty(GetDatabaseManager().LoadSetting("BGSyncLastError")))
            {
                BackgroundSyncErrorType errorType = (BackgroundSyncErrorType)GetDatabaseManager().LoadSettingInt("BGSyncLastErrorType");

                if (errorType != BackgroundSyncErrorType.Other && errorType != BackgroundSyncErrorType.InvalidLicense)
                {
                    GetDatabaseManager().SaveSetting("BGSyncLastError", string.Empty);
                }
            }
        }

        /// <summary>
        /// Clears the saved background-sync error only when its type is InvalidLicense. It runs
        /// once the connection is back, because a working connection shows the license is accepted
        /// again.
        /// </summary>
        private static void RemoveInvalidLicenseIfNeeded()
        {
            if (!string.IsNullOrEmpty(GetDatabaseManager().LoadSetting("BGSyncLastError")) &&
               GetDatabaseManager().LoadSettingInt("BGSyncLastErrorType") == (int)BackgroundSyncErrorType.InvalidLicense)
            {
                GetDatabaseManager().SaveSetting("BGSyncLastError", string.Empty);
            }
        }

        /// <summary>
        /// Calculate displayed connection state.
        /// </summary>
        private void CalculateDisplayedState()
        {
            // Each branch assigns through the DisplayedState setter, so handlers are notified
            // during the calculation, and only when the value actually changes.
            lock (_Lock)
            {
                // Captured so the finally block logs only real transitions, and also logs those
                // reached through the early returns.
                ConnDisplayedState oldDisplayedState = DisplayedState;

                try
                {
                    /* BEGIN
                     * The reason why this if is here: background sync error in progress indicator make higher priority than on-demand sync. */
                    if (IsBGSyncInProgress)
                    {
                        DisplayedState = ConnDisplayedState.InProgress;
                        return;
                    }
                    // END

                    if (!IsConnected && (InvalidLicense || IsO365AuthError))
                    {
                        DisplayedState = ConnDisplayedState.Error;
                        return;
                    }

                    // In the automatic modes, queued changes matter. Example: connected with
                    // Pending changes gives Warning; Synchronized while disconnected gives
                    // AttemptToReconnect.
                    if (IsAutoOnlineOfflineMode)
                    {
                        switch (OfflineChangeStatus)
                        {
                            case OfflineChangeLogStatus.Synchronized:
                                DisplayedState = IsConnected ? ConnDisplayedState.Nothing : ConnDisplayedState.AttemptToReconnect;
                                break;
                            case OfflineChangeLogStatus.Pending:
                                DisplayedState = ConnDisplayedState.Warning;
                                break;
                            case OfflineChangeLogStatus.SyncError:
                            case OfflineChangeLogStatus.BGSyncError:
                                DisplayedState = ConnDisplayedState.Error;
                                break;
                        }
                    }
                    else
                    {
                        // In Online or Offline mode, pending changes alone raise no indicator, and
                        // a sync error shows Nothing; only a background-sync error shows Error.
                        switch (OfflineChangeStatus)
                        {
                            case OfflineChangeLogStatus.Synchronized:
                            case OfflineChangeLogStatus.Pending:
                                DisplayedState = IsConnected ? ConnDisplayedState.Nothing : ConnDisplayedState.AttemptToReconnect;
                                break;
                            case OfflineChangeLogStatus.SyncError:
                                DisplayedState = ConnDisplayedState.Nothing;
                                break;
                            case OfflineChangeLogStatus.BGSyncError:
                                DisplayedState = ConnDisplayedState.Error;
                                break;
                        }
                    }
                }
                finally
                {
                    if (oldDisplayedState != DisplayedState)
                    {
                        Trace.LogInfo("[::] Calculated Displayed State = {0} (IsAutoOnlineOfflineMode = {1}, IsConnected = {2}, IsBGSyncInProgress = {3}, OfflineChangeStatus = {4}, InvalidLicense = {5}, IsO365AuthError = {6})",
                            this.DisplayedState.ToString(), this.IsAutoOnlineOfflineMode.ToString(), this.IsConnected.ToString(), this.IsBGSyncInProgress.ToString(), this.OfflineChangeStatus.ToString(), this.InvalidLicense.ToString(), this.IsO365AuthError.ToString());
                    }
                }
            }
        }

        public void SetCurrentConnectionMode(CurrentConnectionMode connMode)
        {
            lock (_Lock)
            {
                this._CurrentConnMode = connMode;
            }
        }

        /// <summary>
        /// Forces a disconnected, synchronized state with no indicator. Failure flags and the last
        /// failed change-log id are left untouched, and no event is raised.
        /// </summary>
        public void Reset(CurrentConnectionMode connMode)
        {
            lock (_Lock)
            {
                this._CurrentConnMode = connMode;
                this._OfflineChangeStatus = OfflineChangeLogStatus.Synchronized;
                this._IsConnected = false;
                this._DisplayedState = ConnDisplayedState.Nothing;
            }
        }

        #region IConnectionStateManager Members

        public bool IsAutoOnlineOfflineMode
        {
            get
            {
                lock (_Lock)
                {
                    return (_CurrentConnMode == CurrentConnectionMode.AutoOnlineOffline || _CurrentConnMode == CurrentConnectionMode.StrictAutoOnlineOffline);
                }
            }
        }

        public bool IsOffline
        {
            get
            {
                lock (_Lock)
                {
                    // Also true for both automatic modes, so IsOfflineDisplayedState below is true
                    // only for plain Offline mode.
                    return (IsAutoOnlineOfflineMode || _CurrentConnMode == CurrentConnectionMode.Offline);
                }
            }
        }

        public bool IsConnectedOffline
        {
            get
            {
                lock (_Lock)
                {
                    // True only when an automatic mode is connected and has no queued, failed or
                    // background-sync-errored changes.
                    return IsAutoOnlineOfflineMode && this._IsConnected && _OfflineChangeStatus == OfflineChangeLogStatus.Synchronized;
                }
            }
        }

        public ConnectionMode ConnectionMode
        {
            get
            {
                // When the client chose the mode, the answer comes from the current mode: an
                // automatic mode reports StrictAutoOnlineOffline, any other reports OnlineOffline.
                // Otherwise the server-side general setting is returned.
                if (SessionManager.Instance.GeneralSetting.IsConnectionModeSetByClient)
                {
                    if (IsAutoOnlineOfflineMode)
                    {
                        return ConnectionMode.StrictAutoOnlineOffline;
                    }
                    else
                    {
                        return ConnectionMode.OnlineOffline;
                    }
                }
                else
                {
                    return SessionManager.Instance.GeneralSetting.ConnectionMode;
                }
            }
        }

        public CurrentConnectionMode CurrentConnectionMode
        {
            get
            {
                lock (_Lock)
                {
                    return this._CurrentConnMode;
                }
            }
        }

        public bool IsOnlineCallPossible
        {
            get
            {
                lock (_Lock)
                {
                    return (_CurrentConnMode == CurrentConnectionMode.Online || IsAutoOnlineOfflineMode);
                }
            }
        }

        public bool IsUploadPossible
        {
            get
            {
                lock (_Lock)
                {
                    // Online mode always allows uploads; the automatic modes allow them only while
                    // connected; Offline mode never does.
                    return (_CurrentConnMode == CurrentConnectionMode.Online || (IsAutoOnlineOfflineMode && this._IsConnected));
                }
            }
        }

        public PageOfflineType PageOfflineType
        {
            get
            {
                return GetPageOfflineType(this._CurrentConnMode);
            }
        }

        /// <summary>
        /// Both automatic modes, and any value not listed, map to All.
        /// </summary>
        public static PageOfflineType GetPageOfflineType(CurrentConnectionMode currentConnectionMode)
        {
            switch (currentConnectionMode)
            {
                case CurrentConnectionMode.Online:
                    return PageOfflineType.OnlineOnly;

                case CurrentConnectionMode.Offline:
                    return PageOfflineType.OfflineOnly;

                case CurrentConnectionMode.AutoOnlineOffline:
                case CurrentConnectionMode.StrictAutoOnlineOffline:
                    return PageOfflineType.All;
            }

            return PageOfflineType.All;
        }

        public ConnDisplayedState DisplayedState
        {
            get
            {
                lock (_Lock)
                {
                    return this._DisplayedState;
                }
            }
            private set
            {
                lock (_Lock)
                {
                    // The event is raised only on a real change. FireConnDisplayedStateChanged
                    // merely queues the handler call, so raising it inside the lock does not run
                    // handlers here.
                    if (this._DisplayedState != value)
                    {
                        this._DisplayedState = value;
                        FireConnDisplayedStateChanged(value);
                    }
                }
            }
        }

        public bool IsOfflineDisplayedState
        {
            get
            {
                lock (_Lock)
                {
                    return IsOffline && !IsAutoOnlineOfflineMode;
                }
            }
        }

        public bool IsConnected
        {
            get
            {
                lock (_Lock)
                {
                    return this._IsConnected;
                }
            }
            // The flag is updated under the lock, but the event is raised after the lock is
            // released. The reconnect flag is captured together with the new value.
            private set
            {
                bool connChanged = false;
                bool reconnect = false;

                lock (_Lock)
                {
                    if (this._IsConnected != value)
                    {
                        this._IsConnected = value;
                        reconnect = this._IsReconnectingByUserInProgress;
                        connChanged = true;
                    }
                }

                if (connChanged)
                {
                    FireConnStateChanged(value, reconnect);
                }
            }
        }

        private bool InvalidLicense
        {
            get
            {
                lock (_Lock)
                {
                    return this._InvalidLicense;
                }
            }
            set
            {
                lock (_Lock)
                {
                    this._InvalidLicense = value;
                }
            }
        }

        private bool IsO365AuthError
        {
            get
            {
                lock (_Lock)
                {
                    return this._IsO365AuthError;
                }
            }
            set
            {
                lock (_Lock)
                {
                    this._IsO365AuthError = value;
                }
            }
        }

        private bool IsBGSyncInProgress
        {
            get
            {
                lock (_Lock)
                {
                    return this._IsBGSyncInProgress;
                }
            }
            set
            {
                lock (_Lock)
                {
                    this._IsBGSyncInProgress = value;
                }
            }
        }

        public OfflineChangeLogStatus OfflineChangeStatus
        {
            get
            {
                lock (_Lock)
                {
                    return this._OfflineChangeStatus;
                }
            }
            private set
            {
                lock (_Lock)
                {
                    this._OfflineChangeStatus = value;
                }
            }
        }

        public bool IsOnlineCallDisabledInStrictMode
        {
            get
            {
                lock (_Lock)
                {
                    return _CurrentConnMode == CurrentConnectionMode.StrictAutoOnlineOffline && _OfflineChangeStatus != OfflineChangeLogStatus.Synchronized;
                }
            }
        }

        public bool IsReconnectWarningDisplayed
        {
            get
            {
                lock (_Lock)
                {
                    return _IsReconnectWarningDisplayed;
                }
            }
            set
            {
                lock (_Lock)
                {
                    this._IsReconnectWarningDisplayed = value;
                }
            }
        }

        public bool IsReconnectingByUserInProgress
        {
            get
            {
                lock (_Lock)
                {
                    return this._IsReconnectingByUserInProgress;
                }
            }
            // The outer and inner locks take the same object. Unlike the IsConnected setter, this
            // one raises the event while still holding the lock, passing the current connection
            // flag together with the new reconnect value.
            set
            {
                lock (_Lock)
                {
                    bool connChanged = false;
                    bool connectedState = false;

                    lock (_Lock)
                    {
                        if (this._IsReconnectingByUserInProgress != value)
                        {
                            this._IsReconnectingByUserInProgress = value;
                            connectedState = this._IsConnected;
                            connChanged = true;
                        }
                    }

                    if (connChanged)
                    {
                        FireConnStateChanged(connectedState, value);
                    }
                }
            }
        }

        public void OnConnectionStateChanged(bool connected, Exception ex)
        {
            // Set first, so connectivity handlers are queued before the error flags and the
            // displayed state are updated.
            IsConnected = connected;

            // On a license or authentication failure, the exception's message and error type are
            // saved as the last background-sync error. A disconnect with any other exception, or
            // none, keeps the existing flags.
            if (!IsConnected && IsSpecifiedException<InvalidLicenseException>(ex))
            {
                this.InvalidLicense = true;
                this.IsO365AuthError = false;
                GetDatabaseManager().SaveSetting("BGSyncLastError", ex.Message);
                GetDatabaseManager().SaveSetting("BGSyncLastErrorType", (int)BackgroundSyncErrorType.InvalidLicense);
            }
            else if (!IsConnected && IsSpecifiedException<O365AuthenticationFailedException>(ex))
            {
                this.InvalidLicense = false;
                this.IsO365AuthError = true;
                GetDatabaseManager().SaveSetting("BGSyncLastError", ex.Message);
                GetDatabaseManager().SaveSetting("BGSyncLastErrorType", (int)BackgroundSyncErrorType.O365AuthenticationFailed);
            }
            else if (IsConnected)
            {
                // A successful connection clears both failure flags and the reconnect warning, and
                // removes a saved InvalidLicense error so it does not come back at the next
                // startup.
                this.InvalidLicense = false;
                this.IsO365AuthError = false;
                this.IsReconnectWarningDisplayed = false;
                RemoveInvalidLicenseIfNeeded();
            }

            CalculateDisplayedState();
        }

        /// <summary>
        /// Matches the exception itself or, one level deep, the inner exception of a
        /// ConfigLoadedException. A null exception never matches.
        /// </summary>
        private bool IsSpecifiedException<T>(Exception ex) where T : Exception
        {
            if (ex == null)
                return false;

            if (ex is T)
                return true;

            if (ex is ConfigLoadedException)
            {
                if (((ConfigLoadedException)ex).InnerException != null)
                {
                    return ((ConfigLoadedException)ex).InnerException is T;
                }
            }

            return false;
        }

        /// <summary>
        /// Saves the error text and type, so CalculateOfflineChangeStatus keeps reporting
        /// BGSyncError after a restart or a later recalculation until the error text is cleared.
        /// </summary>
        public void OnBackgroundSyncErrorOccured(string errorText, BackgroundSyncErrorType errorType, ChangeLogItem failedChangeLogItem = null)
        {
            GetDatabaseManager().SaveSetting("BGSyncLastError", errorText);
            GetDatabaseManager().SaveSetting("BGSyncLastErrorType", (int)errorType);

            // Runs before the status changes, so stored choices tied to the old failed item are
            // cleared when a different item, or no item, is reported.
            HandleFailedChangeLogId(failedChangeLogItem);

            IsBGSyncInProgress = false;
            OfflineChangeStatus = OfflineChangeLogStatus.BGSyncError;
            CalculateDisplayedState();
        }

        public void OnBackgroundSyncStarted()
        {
            IsBGSyncInProgress = true;
            CalculateDisplayedState();
        }

        public void OnBackgroundSyncCanceled()
        {
            IsBGSyncInProgress = false;
            CalculateDisplayedState();
        }

        /// <summary>
        /// Clears the saved error text before recalculating, so the status follows only the change
        /// log and pending changes. The failed id produced by the recalculation is not stored.
        /// </summary>
        public void OnBackgroundSyncFinishedSuccessfully()
        {
            IsBGSyncInProgress = false;
            // Goes through the property, so a connection-changed event is raised if the flag changes.
            IsConnected = true;

            GetDatabaseManager().SaveSetting("BGSyncLastError", string.Empty);

            int? lastFailedChangeLogId = null;

            OfflineChangeStatus = CalculateOfflineChangeStatus(out lastFailedChangeLogId);

            CalculateDisplayedState();
        }

        public void OnBackgroundSyncDisconnected()
        {
            // A background-sync error is kept. Otherwise the status falls back to Pending or
            // Synchronized depending on whether queued offline changes remain.
            if (OfflineChangeStatus != OfflineChangeLogStatus.BGSyncError)
                OfflineChangeStatus = GetDatabaseManager().ArePendingOfflineChanges() ? OfflineChangeLogStatus.Pending : OfflineChangeLogStatus.Synchronized;
            IsBGSyncInProgress = false;
            IsConnected = false;
            CalculateDisplayedState();
        }

        public void OnSyncFinishedSuccessfully(bool noItemsToSynch)
        {
            // When nothing was synced and the saved error is InvalidDocumentNo, the BGSyncError
            // status stays and the displayed state is not recalculated.
            if (noItemsToSynch && OfflineChangeStatus == OfflineChangeLogStatus.BGSyncError)
            {
                if (GetDatabaseManager().LoadSettingInt("BGSyncLastErrorType") == (int)BackgroundSyncErrorType.InvalidDocumentNo)
                    return;
            }

            OfflineChangeStatus = OfflineChangeLogStatus.Synchronized;
            CalculateDisplayedState();
        }

        public void OnSyncErrorOccured(Exception ex, ChangeLogItem failedChangeLogItem)
        {
            // A disconnect is not treated as a sync failure and leaves the status as it was. A
            // null or any other exception marks SyncError, and the failed item is tracked in both
            // cases.
            if (ex == null || !WebService.Caller.AldeLinServiceCaller.IsDisconnectedException(ex))
            {
                OfflineChangeStatus = OfflineChangeLogStatus.SyncError;
            }
            HandleFailedChangeLogId(failedChangeLogItem);
            CalculateDisplayedState();
        }

        public bool IsBGSyncError
        {
            get
            {
                lock (_Lock)
                {
                    return _OfflineChangeStatus == OfflineChangeLogStatus.BGSyncError;
                }
            }
        }

        /// <summary>
        /// Recomputes the status from the change log after items change, and refreshes the
        /// failed-item tracking and the saved error.
        /// </summary>
        public void OnChangeLogItemsChanged()
        {
            int? lastFailedChangeLogId;

            OfflineChangeStatus = CalculateOfflineChangeStatus(out lastFailedChangeLogId);

            // Stored choices are cleared only when both the old and new failed ids exist and
            // differ. Unlike HandleFailedChangeLogId, no login-settings manager is passed here.
            if (lastFailedChangeLogId.HasValue && _LastFailedChangeLogId.HasValue && lastFailedChangeLogId.Value != _LastFailedChangeLogId.Value)
            {
                DontAskOrRememberHelper.ClearPreferences(DontAskOrRememberHelper.IdPrefix.OnlineCall);
            }

            // With no failed item left, a saved error of type Other is cleared, because that type
            // needs a failed change-log item. Errors of other types stay saved.
            if (!lastFailedChangeLogId.HasValue)
            {
                bool isBGSyncError, isBGSyncErrorWithoutChangeLog;

                CheckBGSyncError(out isBGSyncError, out isBGSyncErrorWithoutChangeLog);

                if (!isBGSyncErrorWithoutChangeLog)
                {
                    GetDatabaseManager().SaveSetting("BGSyncLastError", string.Empty);
                }
            }

            _LastFailedChangeLogId = lastFailedChangeLogId;

            CalculateDisplayedState();
        }

        #endregion

        #region IConnectionIndicator Members
        /// <summary>
        /// Registers event handler for connection display state changed event.
        /// </summary>
        public void RegisterConnDisplayedStateChangeEventHandler(Action<ConnDisplayedState> onStateChanged)
        {
            lock (_Lock)
            {
                this._OnConnectionDisplayStateChanged += onStateChanged;
            }
        }

        /// <summary>
        /// Unregisters event handler for connection display state changed event.
        /// </summary>
        public void UnregisterConnDisplayedStateChangeEventHandler(Action<ConnDisplayedState> onStateChanged)
        {
            lock (_Lock)
            {
                this._OnConnectionDisplayStateChanged -= onStateChanged;
            }
        }

        /// <summary>
        /// Fires events ConnectionDisplayStateChanged. Events are fired on UI thread.
        /// </summary>
        private void FireConnDisplayedStateChanged(ConnDisplayedState state)
        {
            // Checks for handlers before posting, so no UI-thread work is queued when nobody
            // listens.
            lock (_Lock)
            {
                if (this._OnConnectionDisplayStateChanged == null)
                    return;
            }

            MNPlatform.Inst.BeginInvoke(new Action(() =>
                {
                    Action<ConnDisplayedState> onStateChanged = null;
                    lock (_Lock)
                    {
                        // The delegate is read again on the UI thread, so handlers removed or
                        // Destroy calls made after posting are respected. The call itself runs
                        // outside the lock.
                        onStateChanged = this._OnConnectionDisplayStateChanged;
                    }
                    if (onStateChanged != null)
                    {
                        onStateChanged(state);
                    }
                }));
        }
        #endregion

        #region IConnectionStateObserver Members

        /// <summary>
        /// Registers event handler for connection state changed event.
        /// </summary>
        public void RegisterConnStateChangeEventHandler(Action<bool, bool> onStateChanged)
        {
            lock (_Lock)
            {
                this._OnConnectionStateChanged += onStateChanged;
            }
        }

        /// <summary>
        /// Unregisters event handler for connection state changed event.
        /// </summary>
        public void UnregisterConnStateChangeEventHandler(Action<bool, bool> onStateChanged)
        {
            lock (_Lock)
            {
                this._OnConnectionStateChanged -= onStateChanged;
            }
        }

        /// <summary>
        /// Fires events ConnectionStateChanged. Events are fired on UI thread.
        /// </summary>
        private void FireConnStateChanged(bool isOnline, bool isReconnectingByUserInProgress)
        {
            lock (_Lock)
            {
                if (this._OnConnectionStateChanged == null)
                    return;
            }

            // Same pattern as the display event: early check, re-read under the lock on the UI
            // thread, then invoke outside the lock.
            MNPlatform.Inst.BeginInvoke(new Action(() =>
            {
                Action<bool, bool> onStateChanged = null;
                lock (_Lock)
                {
                    onStateChanged = this._OnConnectionStateChanged;
                }
                if (onStateChanged != null)
                {
                    onStateChanged(isOnline, isReconnectingByUserInProgress);
                }
            }));
        }

        #endregion

        /// <summary>
        /// Order of checks with queued changes: a failed item gives BGSyncError if error text is
        /// saved, otherwise SyncError; with no failed item, a saved non-Other error gives
        /// BGSyncError; otherwise Pending. Only the failed-item case sets lastFailedChangeLogId.
        /// </summary>
        private static OfflineChangeLogStatus CalculateOfflineChangeStatus(out int? lastFailedChangeLogId)
        {
            lastFailedChangeLogId = null;

            bool isBGSyncError, isBGSyncErrorWithoutChangeLog;

            CheckBGSyncError(out isBGSyncError, out isBGSyncErrorWithoutChangeLog);

            if (GetDatabaseManager().ArePendingOfflineChanges())
            {
                ChangeLogItem errorOrWarningChangeLog = GetDatabaseManager().GetErrorOrWarningChangeLog();
                if (errorOrWarningChangeLog != null)
                {
                    lastFailedChangeLogId = errorOrWarningChangeLog.Id;
                    return isBGSyncError ? OfflineChangeLogStatus.BGSyncError : OfflineChangeLogStatus.SyncError;
                }
                else if (isBGSyncErrorWithoutChangeLog)
                {
                    // in case of BG Sync error "Invalid Document No."
                    return OfflineChangeLogStatus.BGSyncError;
                }
                return OfflineChangeLogStatus.Pending;
            }
            else if (isBGSyncErrorWithoutChangeLog)
            {
                // in case of BG Sync error "Invalid Document No."
                return OfflineChangeLogStatus.BGSyncError;
            }
            // No queued changes and no saved non-Other error.
            return OfflineChangeLogStatus.Synchronized;
        }

        /// <summary>
        /// isBGSyncError is true whenever error text is saved. The second flag also requires a type
        /// other than Other. Example: saved text with type Other gives (true, false).
        /// </summary>
        private static void CheckBGSyncError(out bool isBGSyncError, out bool isBGSyncErrorWithoutChangeLog)
        {
            string setting = GetDatabaseManager().LoadSetting("BGSyncLastError");
            BackgroundSyncErrorType lastErrorType = (BackgroundSyncErrorType)GetDatabaseManager().LoadSettingInt("BGSyncLastErrorType");

            isBGSyncError = !string.IsNullOrEmpty(setting);
            isBGSyncErrorWithoutChangeLog = isBGSyncError && lastErrorType != BackgroundSyncErrorType.Other;
        }

        /// <summary>
        /// The id changes in three cases: none to some, some to none, or some to a different id.
        /// Example: a last id of 5 and a failing item 7 clears the choices and stores 7; item 5
        /// again clears nothing.
        /// </summary>
        private void HandleFailedChangeLogId(ChangeLogItem failedChangeLogItem)
        {
            // if a new change log item fails, clear preferences "don't ask me again" or "remember my decision", that stored for id of old change log item, that failed during online post
            if ((_LastFailedChangeLogId.HasValue && failedChangeLogItem == null) ||
                   (!_LastFailedChangeLogId.HasValue && failedChangeLogItem != null) ||
                   (_LastFailedChangeLogId.HasValue && failedChangeLogItem != null && failedChangeLogItem.Id != _LastFailedChangeLogId.Value))
            {
                DontAskOrRememberHelper.ClearPreferences(DontAskOrRememberHelper.IdPrefix.OnlineCall, GetLoginSettingDatabaseManager());
            }

            // Always overwritten, so a call without a failed item forgets the previous id.
            if (failedChangeLogItem != null)
            {
                _LastFailedChangeLogId = failedChangeLogItem.Id;
            }
            else
            {
                _LastFailedChangeLogId = null;
            }
        }

        /// <summary>
        /// Destroy the conn manager instance, only for client side use.
        /// </summary>
        public static void DestroyInstance()
        {
            // Calling this twice is harmless. Afterwards, the next Inst access creates a new
            // default instance.
            if (__Instance == null)
                return;
            __Instance.Destroy();
            __Instance = null;
        }

        /// <summary>
        /// Drops all handlers, so UI calls already queued find no delegate and do nothing.
        /// </summary>
        public void Destroy()
        {
            this._OnConnectionStateChanged = null;
            this._OnConnectionDisplayStateChanged = null;
        }

    }
}

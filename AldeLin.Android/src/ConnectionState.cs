/*
 * Tracks the app's connection and offline-synchronization state in one process-wide instance and
 * reduces it to a single display state for the UI. Callers report events such as connection
 * checks, background sync start, cancel, finish, error and disconnect, foreground sync results,
 * and change-log edits. Each handler updates its flags, sometimes saves the last background-sync
 * error text and type as database settings, and then calls CalculateDisplayedState.
 * CalculateOfflineChangeStatus rebuilds the offline status from the database: pending changes, a
 * failing change-log item and the stored error. Changes to the displayed state and the connected
 * flag reach registered handlers through MNPlatform's BeginInvoke, and all mutable fields are read
 * and written under one reentrant lock.
 */
using System;
using AldeLin.Utils;
using AldeLin.WebService.Exceptions;
using AldeLin.WebService.Caller;
using AldeLin.Offline;
using AldeLin.Login;

namespace AldeLin
{
    public class ConnectionStateManager
    {
        /// <summary>
        /// Replaced by each Create call; Inst lazily builds a bare instance only when Create has
        /// not run yet.
        /// </summary>
        private static ConnectionStateManager __Instance;

        /// <summary>
        /// Holds the display-state handlers; it is invoked asynchronously through
        /// FireConnDisplayedStateChanged, never directly.
        /// </summary>
        private event Action<ConnDisplayedState> _OnConnectionDisplayStateChanged;
        private event Action<bool> _OnConnectionStateChanged;

        /// <summary>
        /// Starts as true so an instance built by the parameterless constructor counts as connected
        /// until a report says otherwise.
        /// </summary>
        private bool _IsConnected = true;
        /// <summary>
        /// Together with _IsO365AuthError, this turns the display into Error while disconnected,
        /// whatever the offline status.
        /// </summary>
        private bool _InvalidLicense;
        private bool _IsO365AuthError;
        private CurrentConnectionMode _CurrentConnMode;
        private OfflineChangeLogStatus _OfflineChangeStatus;
        /// <summary>
        /// The change-log item that last failed; comparing it with a new failure decides whether
        /// the saved OnlineCall "don't ask" preferences are cleared.
        /// </summary>
        private int? _LastFailedChangeLogId;
        /// <summary>
        /// While true, CalculateDisplayedState shows InProgress ahead of every other rule.
        /// </summary>
        private bool _IsBGSyncInProgress;
        private ConnDisplayedState _DisplayedState;

        /// <summary>
        /// Guards every field above. Properties that lock are called from inside other locked
        /// blocks, which works because a C# lock can be re-entered by the thread that holds it.
        /// </summary>
        private object _Lock = new object();

        public static ConnectionStateManager Inst
        {
            get
            {
                if (__Instance == null)
                {
                    __Instance = new ConnectionStateManager();
                }
                return __Instance;
            }
        }

        /// <summary>
        /// Stored errors are pruned first so that CalculateOfflineChangeStatus no longer counts a
        /// removed error. The new instance then replaces the singleton, and handlers registered on
        /// the old one are not carried over.
        /// </summary>
        public static void Create(CurrentConnectionMode currentConnMode, bool isConnected)
        {
            // Remove the BG sync error stored in database if the connection mode is not OnlineOfflineAutomatic.
            RemoveBGSyncErrorIfNeeded();

            int? lastFailedChangeLogId;
            OfflineChangeLogStatus offlineChangeStatus = CalculateOfflineChangeStatus(out lastFailedChangeLogId);
            
            __Instance = new ConnectionStateManager(currentConnMode, offlineChangeStatus, lastFailedChangeLogId, isConnected);
        }

        /// <summary>
        /// Computes the display state at once, so DisplayedState is consistent as soon as Create
        /// returns; the first change raises the display event only if handlers are already
        /// attached, which on a new instance they are not.
        /// </summary>
        private ConnectionStateManager(CurrentConnectionMode currentConnMode, OfflineChangeLogStatus offlineChangeStatus, int? lastFailedChangeLogId, bool isConnected)
        {
            _OfflineChangeStatus = offlineChangeStatus;
            _LastFailedChangeLogId = lastFailedChangeLogId;

            _CurrentConnMode = currentConnMode;
            _IsConnected = isConnected;

            CalculateDisplayedState();
        }

        private ConnectionStateManager()
        {
        }

        // Remove error if the connection mode is AutoOnlineOffline, but less severe than 'Invalid license'.
        // An example is that the clearance level can not be loaded into background synchronization, because the license ID can not be obtained from current configuration.
        // This can be the result of deleting a configuration (From then on, the generic symbols and images are being used).
        private static void RemoveBGSyncErrorIfNeeded()
        {
            string bgSyncErrorText = SessionManager.Instance.DatabaseManager.LoadSetting("BGSyncLastError");
            if (!String.IsNullOrEmpty(bgSyncErrorText))
            {
                BackgroundSyncErrorType errorType = (BackgroundSyncErrorType)SessionManager.Instance.DatabaseManager.LoadSettingInt("BGSyncLastErrorType");
                if (errorType != BackgroundSyncErrorType.Other && errorType != BackgroundSyncErrorType.InvalidLicense)
                {
                    SessionManager.Instance.DatabaseManager.SaveSetting("BGSyncLastError", String.Empty);
                }
            }
        }

        /// <summary>
        /// The mirror of RemoveBGSyncErrorIfNeeded: it clears the stored text only when the saved
        /// type is InvalidLicense. An entry of any other type, InvalidO365User included, is left
        /// for the other paths.
        /// </summary>
        private static void RemoveInvalidLicenseIfNeeded()
        {
            string bgSyncErrorText = SessionManager.Instance.DatabaseManager.LoadSetting("BGSyncLastError");
            if (!String.IsNullOrEmpty(bgSyncErrorText))
            {
                BackgroundSyncErrorType errorType = (BackgroundSyncErrorType)SessionManager.Instance.DatabaseManager.LoadSettingInt("BGSyncLastErrorType");
                if (errorType == BackgroundSyncErrorType.InvalidLicense)
                {
                    SessionManager.Instance.DatabaseManager.SaveSetting("BGSyncLastError", String.Empty);
                }
            }
        }

        /// <summary>
        /// The rules are applied in priority order: sync in progress, then a license or O365 error
        /// while disconnected, then the offline status read per mode. For example, in
        /// AutoOnlineOffline mode with Pending status, connected and no sync running, the result is
        /// Warning. In Online mode with SyncError the result is Nothing, because only auto modes
        /// surface foreground sync errors. A status value missing from a switch leaves the previous
        /// display state unchanged.
        /// </summary>
        private void CalculateDisplayedState()
        {
            lock (_Lock)
            {
                if (IsBGSyncInProgress)
                {
                    // Setting the property rather than the field raises the display event, and
                    // only when the value actually changes.
                    DisplayedState = ConnDisplayedState.InProgress;
                    return;
                }

                // Additional two error cases regardless of the connection mode.
                // Background synchronization tries refreshing an invalid session (Invalid license or UserProperty or O365auth).
                if ((InvalidLicense || IsO365AuthError) && !IsConnected)
                {
                    DisplayedState = ConnDisplayedState.Error;
                    return;
                }

                if (IsAutoOnlineOfflineMode)
                {
                    switch (OfflineChangeStatus)
                    {
                        case OfflineChangeLogStatus.Synchronized:
                            DisplayedState = IsConnected ? ConnDisplayedState.Nothing : ConnDisplayedState.Disconnected;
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
                    switch (OfflineChangeStatus)
                    {
                        case OfflineChangeLogStatus.Synchronized:
                        case OfflineChangeLogStatus.Pending:
                            DisplayedState = IsConnected ? ConnDisplayedState.Nothing : ConnDisplayedState.Disconnected;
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
        }

        /// <summary>
        /// Only the mode is stored; the display state is not recalculated until the next event
        /// handler runs.
        /// </summary>
        public void SetCurrentConnectionMode(CurrentConnectionMode connMode)
        {
            lock (_Lock)
            {
                _CurrentConnMode = connMode;
            }
        }

        /// <summary>
        /// Called prior to logoff cleanup.
        /// </summary>
        /// <param name="connMode">Corresponds to the session connection mode (<see cref="AldeLin.SessionManager.SessionConnectionMode"/>)</param>
        public void Reset(CurrentConnectionMode connMode)
        {
            // Fields are written directly, bypassing the property setters, so neither the
            // connection event nor the display event fires here. The license, O365, in-progress
            // and last-failed values are kept.
            lock (_Lock)
            {
                _CurrentConnMode = connMode;

                _OfflineChangeStatus = OfflineChangeLogStatus.Synchronized;
                _IsConnected = false;
                _DisplayedState = ConnDisplayedState.Nothing;
            }
        }

        #region Properties

        public bool IsAutoOnlineOfflineMode
        {
            get
            {
                bool result;

                lock (_Lock)
                {
                    // Both the plain and the strict automatic modes count as automatic;
                    // ConnectionModeHelper applies the same test outside an instance.
                    result = _CurrentConnMode == CurrentConnectionMode.AutoOnlineOffline || _CurrentConnMode == CurrentConnectionMode.StrictAutoOnlineOffline;
                }

                return result;
            }
        }

        public bool IsOffline
        {
            get
            {
                bool result;

                lock (_Lock)
                {
                    // True for the two automatic modes and for Offline, that is, whenever offline
                    // data may be in use.
                    result = IsAutoOnlineOfflineMode || _CurrentConnMode == CurrentConnectionMode.Offline;
                }

                return result;
            }
        }

        public bool IsConnectedOffline
        {
            get
            {
                bool result;

                lock (_Lock)
                {
                    // True only in an automatic mode with a live connection and nothing left to
                    // upload.
                    result = IsAutoOnlineOfflineMode && _IsConnected && _OfflineChangeStatus == OfflineChangeLogStatus.Synchronized;
                }

                return result;
            }
        }

        public ConnectionMode ConnectionMode
        {
            get
            {
                // When the client chose the mode, the session's current mode is mapped back to a
                // configured mode: automatic becomes StrictAutoOnlineOffline and anything else
                // becomes OnlineOffline. Otherwise the general setting is returned unchanged.
                if (SessionManager.Instance.GeneralSetting.IsConnectionModeSetByClient)
                {
                    return IsAutoOnlineOfflineMode ? AldeLin.ConnectionMode.StrictAutoOnlineOffline : AldeLin.ConnectionMode.OnlineOffline;
                }
                else
                    return SessionManager.Instance.GeneralSetting.ConnectionMode;
            }
        }

        public CurrentConnectionMode CurrentConnectionMode
        {
            get
            {
                CurrentConnectionMode result;

                lock (_Lock)
                {
                    result = _CurrentConnMode;
                }

                return result;
            }
        }

        public bool IsOnlineCallPossible
        {
            get
            {
                bool result;

                lock (_Lock)
                {
                    // The automatic modes count even when _IsConnected is false, whereas
                    // IsUploadPossible also requires the connection.
                    result = _CurrentConnMode == CurrentConnectionMode.Online || IsAutoOnlineOfflineMode;
                }

                return result;
            }
        }

        public bool IsUploadPossible
        {
            get
            {
                bool result;

                lock (_Lock)
                {
                    // Online mode allows uploads outright; the automatic modes allow them only
                    // while connected. Offline never allows them.
                    result = _CurrentConnMode == CurrentConnectionMode.Online || (IsAutoOnlineOfflineMode && _IsConnected);
                }

                return result;
            }
        }

        public PageOfflineType PageOfflineType
        {
            get
            {
                // Read without taking the lock. Unlisted mode values fall back to All, the same as
                // the automatic modes.
                switch (_CurrentConnMode)
                {
                    case CurrentConnectionMode.Online:
                        return PageOfflineType.OnlineOnly;

                    case CurrentConnectionMode.Offline:
                        return PageOfflineType.OfflineOnly;

                    case CurrentConnectionMode.AutoOnlineOffline:
                    case CurrentConnectionMode.StrictAutoOnlineOffline:
                        return PageOfflineType.All;

                    default:
                        return PageOfflineType.All;
                }
            }
        }

        public ConnDisplayedState DisplayedState
        {
            get
            {
                ConnDisplayedState result;

                lock (_Lock)
                {
                    result = _DisplayedState;
                }

                return result;
            }
            private set
            {
                lock (_Lock)
                {
                    // Handlers are notified only on a real transition, so repeated recalculations
                    // that reach the same state stay silent.
                    if (_DisplayedState != value)
                    {
                        _DisplayedState = value;
                        FireConnDisplayedStateChanged(value);
                    }
                }
            }
        }

        public bool IsConnected
        {
            get
            {
                bool result;

                lock (_Lock)
                {
                    result = _IsConnected;
                }

                return result;
            }
            private set
            {
                bool isChanged = false;

                // The flag is compared and stored under the lock, but the event is raised after
                // the lock is released. FireConnStateChanged posts its work asynchronously anyway.
                lock (_Lock)
                {
                    if (_IsConnected != value)
                    {
                        _IsConnected = value;
                        isChanged = true;
                    }
                }

                if (isChanged)
                {
                    FireConnStateChanged(value);
                }
            }
        }

        /// <summary>
        /// Wether to set an error state because of being unable to reconnect with an invalid license.
        /// </summary>
        private bool InvalidLicense
        {
            get
            {
                bool result;

                lock (_Lock)
                {
                    result = _InvalidLicense;
                }

                return result;
            }
            set
            {
                lock (_Lock)
                {
                    _InvalidLicense = value;
                }
            }
        }

        /// <summary>
        /// Wether to set an error state because of being unable to reconnect with an invalid O365 user.
        /// </summary>
        private bool IsO365AuthError
        {
            get
            {
                bool result;

                lock (_Lock)
                {
                    result = _IsO365AuthError;
                }

                return result;
            }
            set
            {
                lock (_Lock)
                {
                    _IsO365AuthError = value;
                }
            }
        }

		/// <summary>
		/// Wether to set an warning state during Background sync process.
		/// </summary>
        private bool IsBGSyncInProgress
		{
			get
			{
                bool result;

                lock (_Lock)
                {
                    result = _IsBGSyncInProgress;
                }

                return result;
            }
			set
			{
                lock (_Lock)
                {
                    _IsBGSyncInProgress = value;
                }
            }
		}

        /// <summary>
        /// The private setter lets event handlers change the status; CalculateDisplayedState must
        /// still be called afterwards for the display to follow.
        /// </summary>
        public OfflineChangeLogStatus OfflineChangeStatus
        {
            get
            {
                OfflineChangeLogStatus result;

                lock (_Lock)
                {
                    result = _OfflineChangeStatus;
                }

                return result;
            }
            private set
            {
                lock (_Lock)
                {
                    _OfflineChangeStatus = value;
                }
            }
        }

		/// <summary>
		/// Since we have frequently update the import in background, there's no need to alert the user except in Strict mode in which the user must stay online once he get the information and end the session. 
		/// </summary>
		public bool IsOnlineCallDisabledInStrictMode
		{
			get
			{
                bool result;

                lock (_Lock)
                {
                    // True in strict mode whenever the status is Pending, SyncError or
                    // BGSyncError, meaning anything other than Synchronized.
                    result = _CurrentConnMode == CurrentConnectionMode.StrictAutoOnlineOffline && _OfflineChangeStatus != OfflineChangeLogStatus.Synchronized;
                }

                return result;
            }
		}
        #endregion

        #region Methods

        /// <summary>
        /// The connected flag is set first, so the connection event fires before the error flags
        /// are settled. A disconnect caused by an invalid license or an O365 failure sets the
        /// matching flag and saves the error text and type. Because that type is not Other, later
        /// rebuilds from the database report BGSyncError. A reconnect clears both flags. A
        /// disconnect with any other exception, or with none, leaves the flags as they were.
        /// </summary>
        public void OnConnectionStateChanged(bool connected, Exception ex)
        {
            IsConnected = connected;

            if (!IsConnected && IsSpecifiedException<InvalidLicenseException>(ex))
            {
                InvalidLicense = true;
                IsO365AuthError = false;

                // Whenever we set an error state because of being unable to reconnect with an invalid license.
                SessionManager.Instance.DatabaseManager.SaveSetting("BGSyncLastError", ex.Message);
                SessionManager.Instance.DatabaseManager.SaveSetting("BGSyncLastErrorType", (int)BackgroundSyncErrorType.InvalidLicense);
            }
            else if (!IsConnected && IsSpecifiedException<O365AuthenticationFailedException>(ex))
            {
                InvalidLicense = false;
                IsO365AuthError = true;

                // Whenever we set an error state because of being unable to reconnect with an invalid O365 user.
                SessionManager.Instance.DatabaseManager.SaveSetting("BGSyncLastError", ex.Message);
                SessionManager.Instance.DatabaseManager.SaveSetting("BGSyncLastErrorType", (int)BackgroundSyncErrorType.InvalidO365User);
            }
            else if (IsConnected)
            {
                // Although it’s the result of only a check-connection process, it will remove the dark blue error state.
                // Of course, we should take the case into account where we have got temporarily disconnected but
                // have been forced to switch back to offline mode due to a valid license error.
                InvalidLicense = false;
                IsO365AuthError = false;

                // Only a stored InvalidLicense entry is removed here; the in-memory offline status
                // is not rebuilt, so any BGSyncError status already set stays in place.
                RemoveInvalidLicenseIfNeeded();
            }

            CalculateDisplayedState();
        }

        /// <summary>
        /// Matches the exception itself, or one level of InnerException when it is wrapped in a
        /// ConfigLoadedException. For example, a ConfigLoadedException wrapping an
        /// InvalidLicenseException matches InvalidLicenseException, while a deeper nesting does
        /// not.
        /// </summary>
        private bool IsSpecifiedException<T>(Exception ex) where T : Exception
        {
            if (ex == null)
                return false;

            if (ex is T)
                return true;

            if (ex is ConfigLoadedException)
            {
                ConfigLoadedException configEx = (ConfigLoadedException)ex;
                if (configEx.InnerException != null)
                    return configEx.InnerException is T;
            }

            return false;
        }
        
        /// <summary>
        /// The error is saved so that CalculateOfflineChangeStatus, run at the next Create or
        /// change-log edit, reaches the same conclusion. The status is set to BGSyncError directly,
        /// whatever the error type.
        /// </summary>
        public void OnBackgroundSyncErrorOccured(string errorText, BackgroundSyncErrorType errorType, ChangeLogItem failedChangeLogItem)
        {
            SessionManager.Instance.DatabaseManager.SaveSetting("BGSyncLastError", errorText);
            SessionManager.Instance.DatabaseManager.SaveSetting("BGSyncLastErrorType", (int)errorType);
            HandleFailedChangeLogId(failedChangeLogItem);

			IsBGSyncInProgress = false;
            OfflineChangeStatus = OfflineChangeLogStatus.BGSyncError;
            CalculateDisplayedState();
        }

        /// <summary>
        /// Only the in-progress flag changes, and it overrides every other display rule until a
        /// finish, cancel, error or disconnect report clears it.
        /// </summary>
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
        /// Sets the connection through the property, so the connection-state event is raised on a
        /// change; the stored error text of any type is cleared.
        /// </summary>
        public void OnBackgroundSyncFinishedSuccessfully()
        {
			// The in-progress flag must be cleared before CalculateDisplayedState, or the display
			// would stay InProgress.
			IsBGSyncInProgress = false;
            IsConnected = true;

            OfflineChangeStatus = OfflineChangeLogStatus.Synchronized;
            SessionManager.Instance.DatabaseManager.SaveSetting("BGSyncLastError", String.Empty);
            CalculateDisplayedState();
        }

        public void OnBackgroundSyncDisconnected()
        {
            //If there's an error pending don't change to warning (pending)
            if (OfflineChangeStatus != OfflineChangeLogStatus.BGSyncError)
                OfflineChangeStatus = SessionManager.Instance.DatabaseManager.ArePendingOfflineChanges() ? OfflineChangeLogStatus.Pending : OfflineChangeLogStatus.Synchronized;

			IsBGSyncInProgress = false;
            IsConnected = false;

            CalculateDisplayedState();
        }

        /// <summary>
        /// Unlike the background path, this sets the status alone and leaves the stored error and
        /// the last failed id untouched.
        /// </summary>
        public void OnSyncFinishedSuccessfully()
        {
            OfflineChangeStatus = OfflineChangeLogStatus.Synchronized;

            CalculateDisplayedState();
        }

        public void OnSyncErrorOccured(Exception ex, ChangeLogItem failedChangeLogItem)
        {
            // A pure disconnection does not mark SyncError, so the status stays as it was; the
            // failed item is still recorded either way.
            if (ex == null || !AldeLinServiceCaller.IsDisconnectedException(ex))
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
                bool result;
                lock (_Lock)
                {
                    result = _OfflineChangeStatus == OfflineChangeLogStatus.BGSyncError;
                }
                return result;
            }
        }

        /// <summary>
        /// Rebuilds the status from the database after the user edits change-log items. Preferences
        /// are cleared here only when a failure id existed both before and after and the two
        /// differ, unlike HandleFailedChangeLogId, which also clears on a change between none and
        /// some. When no item is failing, the stored error text is dropped unless its type is
        /// anything but Other. For example, an Other error disappears once its change log is fixed.
        /// </summary>
        public void OnChangeLogItemsChanged()
        {
            int? lastFailedChangeLogId;
            OfflineChangeStatus = CalculateOfflineChangeStatus(out lastFailedChangeLogId);

            if (lastFailedChangeLogId != null && _LastFailedChangeLogId != null && lastFailedChangeLogId.Value != _LastFailedChangeLogId.Value)
            {
                // There is an error, but ChangeLogId differs from the previous...
                // So the operator pressed the Online Call button and modified a record, which still causes an error.
                // We need to clear the error preferences to get the dialog displayed once more...
                DontAskOrRememberHelper.ClearPreferences(DontAskOrRememberHelper.IdPrefix.OnlineCall);
            }

            if (lastFailedChangeLogId == null)
            {
                bool isBGSyncError, isBGSyncErrorWithoutChangeLog;
                CheckBGSyncError(out isBGSyncError, out isBGSyncErrorWithoutChangeLog);

                if (!isBGSyncErrorWithoutChangeLog)
                {
                    SessionManager.Instance.DatabaseManager.SaveSetting("BGSyncLastError", String.Empty);
                }
            }

            _LastFailedChangeLogId = lastFailedChangeLogId;

            CalculateDisplayedState();
        }

        #region EventHandling

        public void RegisterConnDisplayedStateChangeEventHandler(Action<ConnDisplayedState> onStateChanged)
        {
            // Registration is done under the same lock that the fire methods use when they read
            // the delegate.
            lock (_Lock)
            {
                _OnConnectionDisplayStateChanged += onStateChanged;
            }
        }

        public void UnregisterConnDisplayedStateChangeEventHandler(Action<ConnDisplayedState> onStateChanged)
        {
            lock (_Lock)
            {
                _OnConnectionDisplayStateChanged -= onStateChanged;
            }
        }

        private void FireConnDisplayedStateChanged(ConnDisplayedState state)
        {
            lock (_Lock)
            {
                // The check happens before posting, so no delegate is queued when nobody listens.
                if (_OnConnectionDisplayStateChanged == null)
                    return;
            }

            // The state value is captured now, but the handler list is read when the posted
            // delegate runs. Handlers added or removed in between are therefore honoured.
            Utils.MNPlatform.Inst.BeginInvoke(delegate()
            {
                Action<ConnDisplayedState> handler = default(Action<ConnDisplayedState>);
                lock (_Lock)
                {
                    handler = _OnConnectionDisplayStateChanged;
                }

                if (handler != null)
                {
                    handler(state);
                }
            });
        }

        public void RegisterConnStateChangeEventHandler(Action<bool> onStateChanged)
        {
            lock (_Lock)
            {
                _OnConnectionStateChanged += onStateChanged;
            }
        }

        public void UnregisterConnStateChangeEventHandler(Action<bool> onStateChanged)
        {
            lock (_Lock)
            {
                _OnConnectionStateChanged -= onStateChanged;
            }
        }

        private void FireConnStateChanged(bool isOnline)
        {
            lock (_Lock)
            {
                if (_OnConnectionStateChanged == null)
                    return;
            }

            // Works like the display-state path: isOnline is captured at fire time and the
            // handlers are read at run time.
            Utils.MNPlatform.Inst.BeginInvoke(delegate()
            {
                Action<bool> handler = default(Action<bool>);
                lock (_Lock)
                {
                    handler = _OnConnectionStateChanged;
                }

                if (handler != null)
                {
                    handler(isOnline);
                }
            });
        }

        #endregion

        /// <summary>
        /// The stored error and the database decide the result. With pending changes and a failing
        /// item, the result is BGSyncError if any error text is stored and SyncError otherwise, and
        /// the item's Id is returned. For example, item 42 with stored text gives BGSyncError and
        /// 42. With no failing item, the result is BGSyncError for a stored error not typed Other,
        /// or else Pending or Synchronized depending on whether changes are pending.
        /// </summary>
        private static OfflineChangeLogStatus CalculateOfflineChangeStatus(out int? lastFailedChangeLogId)
        {
            lastFailedChangeLogId = null;

            bool isBGSyncError, isBGSyncErrorWithoutChangeLog;
            CheckBGSyncError(out isBGSyncError, out isBGSyncErrorWithoutChangeLog);

            if (SessionManager.Instance.DatabaseManager.ArePendingOfflineChanges())
            {
                ChangeLogItem errorOrWarningChangeLog = SessionManager.Instance.DatabaseManager.GetErrorOrWarningChangeLog();
                if (errorOrWarningChangeLog != null)
                {
                    lastFailedChangeLogId = errorOrWarningChangeLog.Id;
                    return isBGSyncError ? OfflineChangeLogStatus.BGSyncError : OfflineChangeLogStatus.SyncError;
                }
                else
                {
                    if (isBGSyncErrorWithoutChangeLog)
                        return OfflineChangeLogStatus.BGSyncError;
                    else
                        return OfflineChangeLogStatus.Pending;
                }
            }
            else
            {
                if (isBGSyncErrorWithoutChangeLog)
                    return OfflineChangeLogStatus.BGSyncError;
                else
                    return OfflineChangeLogStatus.Synchronized;
            }
        }

        /// <summary>
        /// The first flag is set whenever error text exists; the second adds that the type is not
        /// Other. Other therefore marks an error tied to a change-log item, while the remaining
        /// types stand on their own.
        /// </summary>
        private static void CheckBGSyncError(out bool isBGSyncError, out bool isBGSyncErrorWithoutChangeLog)
        {
            string bgSyncErrorText = SessionManager.Instance.DatabaseManager.LoadSetting("BGSyncLastError");
            BackgroundSyncErrorType errorType = (BackgroundSyncErrorType)SessionManager.Instance.DatabaseManager.LoadSettingInt("BGSyncLastErrorType");

            isBGSyncError = !String.IsNullOrEmpty(bgSyncErrorText);
            isBGSyncErrorWithoutChangeLog = isBGSyncError && errorType != BackgroundSyncErrorType.Other;
        }

        /// <summary>
        /// The OnlineCall "don't ask" preferences are cleared whenever the failing item changes.
        /// For example, 7 then 9 clears them, 7 then none clears them, none then 7 clears them, and
        /// 7 then 7 or none then none keeps them. The new id is stored in every case.
        /// </summary>
        private void HandleFailedChangeLogId(ChangeLogItem failedChangeLogItem)
        {
            if ((_LastFailedChangeLogId != null && failedChangeLogItem == null) || 
                (_LastFailedChangeLogId == null && failedChangeLogItem != null) ||
                (_LastFailedChangeLogId != null && failedChangeLogItem != null && failedChangeLogItem.Id != _LastFailedChangeLogId.Value))
            {
                DontAskOrRememberHelper.ClearPreferences(DontAskOrRememberHelper.IdPrefix.OnlineCall);
            }

            _LastFailedChangeLogId = failedChangeLogItem != null ? failedChangeLogItem.Id : (int?)null;
        }
        #endregion

        /// <summary>
        /// Only the handlers are detached; __Instance stays set, so Inst keeps returning the same
        /// object until Create replaces it.
        /// </summary>
        public static void DestroyInstance()
        {
            if (__Instance == null)
                return;

            __Instance.Destroy();
        }

        public void Destroy()
        {
            // The events are cleared without taking _Lock; any notification already posted reads
            // null and does nothing.
            _OnConnectionStateChanged = null;
            _OnConnectionDisplayStateChanged = null;
        }
    }

    /// <summary>
    /// Applies the same two-mode automatic test that IsAutoOnlineOfflineMode uses, for the
    /// configured-mode enum and for the current-mode enum.
    /// </summary>
    public static class ConnectionModeHelper
    {
        public static bool IsConnectionModeAutoOnlineOffline(ConnectionMode connectionMode)
        {
            return connectionMode == ConnectionMode.AutoOnlineOffline || connectionMode == ConnectionMode.StrictAutoOnlineOffline;
        }

        public static bool IsCurrentConnectionModeAutoOnlineOffline(CurrentConnectionMode currentConnectionMode)
        {
            return currentConnectionMode == CurrentConnectionMode.AutoOnlineOffline || currentConnectionMode == CurrentConnectionMode.StrictAutoOnlineOffline;
        }
    }
}

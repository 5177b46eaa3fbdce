/*
 * Routes every server request through one guarded pipeline, on top of a protocol caller that is
 * chosen once at construction: SOAP or OData. Each public method wraps one protocol call in a
 * lambda and passes it to CallNAVCaller with a ServerCallParam. CallNAVCaller throttles a
 * network-availability probe and can wait for a running logout. It registers a per-thread
 * ServerCallInfo so Cancel can abort the call. It then runs the call either through a
 * monitored-timeout caller or on a separate thread. If an O365 authentication failure occurs,
 * HandleO365AuthException refreshes the token and checks that the server still reports the same
 * user id. It then saves the token and replays the original call once. The thread dictionary and
 * its lock are the state shared between calling threads and Cancel.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Threading;
using AldeLin.Card;
using AldeLin.Common;
using AldeLin.Database;
using AldeLin.GPSTracking;
using AldeLin.List.Filter;
using AldeLin.Login;
using AldeLin.Model;
using AldeLin.Model.Configuration;
using AldeLin.Model.AldeLinConfiguration;
using AldeLin.Offline;
using AldeLin.Resources.Strings;
using AldeLin.Utils;
using AldeLin.WebService.Caller;
using AldeLin.WebService.Parser;

namespace AldeLin.WebService
{
    public class ServerCaller
    {
        /// <summary>
        /// Its Token is overwritten in place when a refresh succeeds, and its User is what the
        /// refresh is requested for.
        /// </summary>
        public O365AuthResult O365AuthResult { get; private set; }

        /// <summary>
        /// When true, a failed network probe or a failed O365 refresh reports a lost connection to
        /// ConnectionStateManager; the flag is also passed to the monitored-timeout caller.
        /// </summary>
        public bool ConnectionStateChangedCallNeeded { get; set; }

        /// <summary>
        /// Start time of the last call that returned normally. MinValue makes the very first call
        /// always probe the network.
        /// </summary>
        private DateTime _LastNetworkCheck = DateTime.MinValue;

        /// <summary>
        /// Minimum gap in seconds between two network-availability probes.
        /// </summary>
        public const int CONNECTIION_AVAILABLE_CHECK_TIME_OUT_SEC = 3;

        private LogoutHandler _LogoutHandler;

        private LoginConfiguration _LoginConfig;

        private ILoginSettingDatabaseManager _LoginSettingDatabaseManager; // use for reset o365 token

        protected INAVProtocolCaller _NAVProtocolCaller;

        /// <summary>
        /// Keyed by the id of the thread that entered CallNAVCaller. Each call removes its own
        /// entry when it ends. CancelByThreadId can add an entry for a thread that has no running
        /// call.
        /// </summary>
        private Dictionary<int, ServerCallInfo> _ServerCallInfosByThreadId = new Dictionary<int, ServerCallInfo>();

        /// <summary>
        /// Guards the dictionary and the MonitoredTimeoutSoapCaller stored in each entry.
        /// </summary>
        private object _Lock = new object();

        /// <summary>
        /// Serializes GetUserId calls that carry an explicit O365 token, which is what the refresh
        /// path sends.
        /// </summary>
        private object _GetUserIdLock = new object();

        /// <summary>
        /// Takes the protocol choice from loginConfig.IsOData; the other constructor lets the
        /// caller force it.
        /// </summary>
        public ServerCaller(LoginConfiguration loginConfig, LogoutHandler logoutHandler, ILoginSettingDatabaseManager loginSettingDatabaseManager,
            O365AuthResult o365AuthResult, string serverLocaleId)
            : this(loginConfig, logoutHandler, loginSettingDatabaseManager, o365AuthResult, loginConfig.IsOData, serverLocaleId)
        {
        }

        public ServerCaller(LoginConfiguration loginConfig, LogoutHandler logoutHandler, ILoginSettingDatabaseManager loginSettingDatabaseManager,
            O365AuthResult o365AuthResult, bool isOData, string serverLocaleId)
        {
            _LoginConfig = loginConfig;
            _LogoutHandler = logoutHandler;
            _LoginSettingDatabaseManager = loginSettingDatabaseManager;
            O365AuthResult = o365AuthResult;
            // The protocol caller is created last, after the fields it does not need, and it also
            // sets process-wide OData flags.
            _NAVProtocolCaller = CreateNAVCaller(loginConfig, o365AuthResult, isOData, serverLocaleId);
        }

        private INAVProtocolCaller CreateNAVCaller(LoginConfiguration loginConfig, O365AuthResult o365AuthResult, bool isOData, string serverLocaleId)
        {
            Trace.LogInfo("ServerCaller::CreateNAVCaller: isOData = " + isOData);
            // These are static settings, so building a ServerCaller switches key and filter
            // handling for the whole process to this instance's protocol.
            NAVKeyHelper.IsOData = isOData;
            FilterHelper.IsOData = isOData;
            if (isOData)
            {
                return CreateODataCaller(loginConfig, o365AuthResult, serverLocaleId);
            }
            else
            {
                return CreateSOAPCaller(loginConfig, o365AuthResult, serverLocaleId);
            }
        }

        /// <summary>
        /// Overridable factory, so a subclass can supply its own SOAP-side protocol caller.
        /// </summary>
        protected virtual INAVProtocolCaller CreateSOAPCaller(LoginConfiguration loginConfig, O365AuthResult o365AuthResult, string serverLocaleId)
        {
            return new SOAPCaller(loginConfig, o365AuthResult, serverLocaleId);
        }

        /// <summary>
        /// Overridable factory for the OData-side protocol caller.
        /// </summary>
        protected virtual INAVProtocolCaller CreateODataCaller(LoginConfiguration loginConfig, O365AuthResult o365AuthResult, string serverLocaleId)
        {
            return new ODataCaller(loginConfig, o365AuthResult, serverLocaleId);
        }

        public void SetServerLocaleId(string localeId)
        {
            _NAVProtocolCaller.SetServerLocaleId(localeId);
        }

        public string GetServerLocaleId()
        {
            return _NAVProtocolCaller.ServerLocaleId;
        }

        /// <summary>
        /// Decided by the login configuration, not by an isOData value passed to the constructor;
        /// in SOAP mode the metadata is silently ignored.
        /// </summary>
        public void SetMetadataInfo(MetadataInfo metadataInfo)
        {
            if (_LoginConfig.IsOData)
            {
                _NAVProtocolCaller.SetMetadataInfo(metadataInfo);
            }
        }

        /// <summary>
        /// Runs with ForceCall, does not wait for a logout and skips connection monitoring.
        /// getUsername is invoked only when the wrapped lambda runs, not when this method is
        /// entered.
        /// </summary>
        public Config GetConfiguration(string lastQueryId, string deviceId, string schemaVersion,
            bool isOffline, bool autoOfflineOnline, Func<string> getUsername, string flowFilters, string offlinePagesSyncDate, int functionVersion)
        {
            return CallNAVCaller(() =>
            {
                return _NAVProtocolCaller.GetConfiguration(lastQueryId, deviceId, schemaVersion, isOffline,
                    autoOfflineOnline, getUsername(), flowFilters, offlinePagesSyncDate, functionVersion, GetCallType());
            }, new ServerCallParam { WaitForLogout = false, ForceCall = true, UseConnectionMonitoring = false });
        }

        public string CheckConfiguration(string lastQueryId, string deviceId, string schemaVersion,
            Func<string> getUsername)
        {
            return CallNAVCaller(() =>
            {
                return _NAVProtocolCaller.CheckConfiguration(lastQueryId, deviceId, schemaVersion, getUsername(), GetCallType());
            });
        }

        /// <summary>
        /// With O365 auth, the probe is a GetUserId call with an empty token, so it takes no lock
        /// and retries on auth failure. Otherwise it is a schema-id request that never retries. In
        /// both cases the explicit timeout is used.
        /// </summary>
        public string CheckConnection(int timeout)
        {
            if (_LoginConfig.IsO365Auth)
            {
                return GetUserId(timeout, String.Empty, false);
            }
            return GetSchemaId(timeout, false, false);
        }

        public string GetSchemaId(bool retryOnO365Error, bool forceToUseConnectionMonitoring)
        {
            return GetSchemaId(ConnectionStateMonitor.Instance.TimeoutSec, retryOnO365Error, forceToUseConnectionMonitoring);
        }

        /// <summary>
        /// A timeout of zero or less turns on both logout waiting and connection monitoring. For
        /// example, timeout 3 with force false runs directly on a thread and does not wait, while
        /// timeout 0 waits and is monitored.
        /// </summary>
        public string GetSchemaId(int timeout, bool retryOnO365Error, bool forceToUseConnectionMonitoring)
        {
            return CallNAVCaller(() =>
            {
                return _NAVProtocolCaller.GetSchemaId(timeout, GetCallType());
            }, new ServerCallParam { WaitForLogout = timeout <= 0, UseConnectionMonitoring = (timeout <= 0) || forceToUseConnectionMonitoring,
                RetryOnO365AuthError = retryOnO365Error, ForceToSetConnectionMonitoring = forceToUseConnectionMonitoring });
        }

        public SchemaItems<AldeLinPage> GetPages(string queryId)
        {
            return CallNAVCaller(() =>
            {
                return _NAVProtocolCaller.GetPages(queryId, GetCallType());
            });
        }

        public SchemaItems<AldeLinField> GetFields(string queryId, Version addonVersion)
        {
            return CallNAVCaller(() =>
            {
                return _NAVProtocolCaller.GetFields(queryId, GetCallType(), addonVersion);
            });
        }

        public SchemaItems<AldeLinRelation> GetRelations(string queryId)
        {
            return CallNAVCaller(() =>
            {
                return _NAVProtocolCaller.GetRelations(queryId, GetCallType());
            });
        }

        public SchemaItems<AldeLinCondition> GetConditions(string queryId)
        {
            return CallNAVCaller(() =>
            {
                return _NAVProtocolCaller.GetConditions(queryId, GetCallType());
            });
        }

        public SchemaItems<AldeLinOperation> GetOperations(string queryId)
        {
            return CallNAVCaller(() =>
            {
                return _NAVProtocolCaller.GetOperations(queryId, GetCallType());
            });
        }

        public SchemaItems<AldeLinFilter> GetFilters(string queryId)
        {
            return CallNAVCaller(() =>
            {
                return _NAVProtocolCaller.GetFilters(queryId, GetCallType());
            });
        }

        public SchemaItems<AldeLinAdditionalCodeField> GetAdditionalCodeFields(string queryId)
        {
            return CallNAVCaller(() =>
            {
                return _NAVProtocolCaller.GetAdditionalCodeFields(queryId, GetCallType());
            });
        }

        public void GetPagePicture(string pageName, string filePath)
        {
            CallNAVCaller(() =>
            {
                _NAVProtocolCaller.GetPagePicture(pageName, filePath, GetCallType());
            });
        }

        public void GetFieldPicture(string pageName, string fieldName, string filePath)
        {
            CallNAVCaller(() =>
            {
                _NAVProtocolCaller.GetFieldPicture(pageName, fieldName, filePath, GetCallType());
            });
        }

        /// <summary>
        /// In SOAP mode this returns null without contacting the server.
        /// </summary>
        public MetadataInfo GetMetadataInfo()
        {
            if (!_LoginConfig.IsOData)
            {
                return null;
            }
            return CallNAVCaller(() =>
            {
                return _NAVProtocolCaller.GetMetadataInfo(GetCallType());
            });
        }

        /// <summary>
        /// Uses the isOData argument rather than the login configuration, and does not wait for a
        /// logout.
        /// </summary>
        public IDictionary<string, string> GetCompanyIds(bool isOData)
        {
            if (!isOData)
            {
                return null;
            }
            return CallNAVCaller(() =>
            {
                return _NAVProtocolCaller.GetCompanyIds(GetCallType());
            }, new ServerCallParam { WaitForLogout = false });
        }

        public Data GetData(Page page, Filters filters, int downloadLimit, string nextChunkInfo)
        {
            return CallNAVCaller(() =>
            {
                return _NAVProtocolCaller.GetData(page, filters, downloadLimit, nextChunkInfo, GetCallType());
            });
        }

        public void CheckPage(string pageName)
        {
            CallNAVCaller(() =>
            {
                _NAVProtocolCaller.CheckPage(pageName, GetCallType());
            });
        }

        /// <summary>
        /// Bypasses connection monitoring, so it runs on a plain worker thread even when monitoring
        /// would otherwise apply.
        /// </summary>
        public void ValidateLicenseInfo(LicenseInfo licenseInfo, bool isCheck)
        {
            CallNAVCaller(() =>
            {
                _NAVProtocolCaller.ValidateLicenseInfo(licenseInfo, GetCallType(), isCheck);
            }, new ServerCallParam { UseConnectionMonitoring = false });
        }

        /// <summary>
        /// Sent with ForceCall set; all other settings are ServerCallParam defaults.
        /// </summary>
        public AldeLinLicenseInfo GetLicenseInfo()
        {
            return CallNAVCaller(() =>
            {
                return _NAVProtocolCaller.GetLicenseInfo(GetCallType());
            }, new ServerCallParam { ForceCall = true });
        }

        /// <summary>
        /// Convenience overload that makes the delete cancelable.
        /// </summary>
        public void DeleteCard(Page page, string key, IList<FilterCriteria> keyFilters)
        {
            DeleteCard(page, key, keyFilters, true);
        }

        public void DeleteCard(Page page, string key, IList<FilterCriteria> keyFilters, bool isCancelable)
        {
            CallNAVCaller(() =>
            {
                _NAVProtocolCaller.DeleteCard(page, key, keyFilters, GetCallType());
            }, isCancelable);
        }

        /// <summary>
        /// Convenience overload that makes the creation cancelable.
        /// </summary>
        public Data CreateCard(Page page, IList<FieldAndValue> creationValues)
        {
            return CreateCard(page, creationValues, true);
        }

        public Data CreateCard(Page page, IList<FieldAndValue> creationValues, bool isCancelable)
        {
            return CallNAVCaller(() =>
            {
                return _NAVProtocolCaller.CreateCard(page, creationValues, GetCallType());
            }, isCancelable);
        }

        public Data CreateCards(Page page, IList<IList<FieldAndValue>> creationValuesList)
        {
            return CallNAVCaller(() =>
            {
                return _NAVProtocolCaller.CreateCards(page, creationValuesList, GetCallType());
            });
        }

        /// <summary>
        /// Convenience overload that makes the update cancelable.
        /// </summary>
        public Data UpdateCard(Page page, UpdateCardInfo updateInfo)
        {
            return UpdateCard(page, updateInfo, true);
        }

        public Data UpdateCard(Page page, UpdateCardInfo updateInfo, bool isCancelable)
        {
            return CallNAVCaller(() =>
            {
                return _NAVProtocolCaller.UpdateCard(page, updateInfo, GetCallType());
            }, isCancelable);
        }

        public Data UpdateCards(Page page, List<UpdateCardInfo> updateInfos)
        {
            return CallNAVCaller(() =>
            {
                return _NAVProtocolCaller.UpdateCards(page, updateInfos, GetCallType());
            });
        }

        public FunctionResult ExecuteFunction(Page page, string fieldName, string functionName, string key, IList<FilterCriteria> keyFilters,
            IList<FieldAndValue> parameters, bool hasRetrieveValue, string deviceID, GPSTrackingPosition gps, bool isCancelable)
        {
            return CallNAVCaller(() =>
            {
                return _NAVProtocolCaller.ExecuteFunction(page, fieldName, functionName, key, keyFilters, parameters, hasRetrieveValue, deviceID, gps, GetCallType());
            }, isCancelable);
        }

        public FunctionResult ExecuteBlobFunction(Page page, string fieldName, string functionName, string key, IList<FilterCriteria> keyFilters,
            bool hasRetrieveValue, FunctionExecuter.BlobFunctionMode mode, string content, string fileName, string filePath,
            string deviceID, GPSTrackingPosition gps, bool isCancelable)
        {
            return CallNAVCaller(() =>
            {
                return _NAVProtocolCaller.ExecuteBlobFunction(page, fieldName, functionName, key, keyFilters, hasRetrieveValue, mode, content, fileName, filePath, deviceID, gps, GetCallType());
            }, isCancelable);
        }

        /// <summary>
        /// The explicit type argument is redundant but harmless; the report call uses the default
        /// cancelable setting.
        /// </summary>
        public FunctionResult ExecuteReport(string reportServiceName,
            string reportName, Page page, string fieldName, Filters filters, bool hasRetrieveValue, string deviceID, GPSTrackingPosition gps, bool force)
        {
            return CallNAVCaller<FunctionResult>(() =>
            {
                return _NAVProtocolCaller.ExecuteReport(reportServiceName, reportName, page,
                    fieldName, filters, hasRetrieveValue, deviceID, gps, force, GetCallType());
            });
        }

        public void UploadUserKeySelection(int pageNo, int keyNo, bool ascending)
        {
            CallNAVCaller(() =>
            {
                _NAVProtocolCaller.UploadUserKeySelection(pageNo, keyNo, ascending, GetCallType());
            });
        }

        public void UploadFlowFilterItem(string pageName, string fieldName, string realValue, string visibleValue)
        {
            CallNAVCaller(() =>
            {
                _NAVProtocolCaller.UploadFlowFilterItem(pageName, fieldName, realValue, visibleValue, GetCallType());
            });
        }

        public void UploadGPSPositions(IList<GPSTrackingPosition> positions, string deviceId)
        {
            CallNAVCaller(() =>
            {
                _NAVProtocolCaller.UploadGPSPositions(positions, deviceId, GetCallType());
            });
        }

        public string UploadAppSettings(string appSettingContent)
        {
            return CallNAVCaller(() =>
            {
                return _NAVProtocolCaller.UploadAppSettings(appSettingContent, GetCallType());
            });
        }

        public string DownloadAppSettings(string filePath)
        {
            return CallNAVCaller(() =>
            {
                return _NAVProtocolCaller.DownloadAppSettings(filePath, GetCallType());
            });
        }

        public void DownloadServerFilters(string filePath)
        {
            CallNAVCaller(() =>
            {
                _NAVProtocolCaller.DownloadServerFilters(filePath, GetCallType());
            });
        }

        /// <summary>
        /// Does not retry on an O365 failure, does not wait for a logout and does not use
        /// connection monitoring. The timeout comes from the shared ConnectionStateMonitor.
        /// </summary>
        public void Logout()
        {
            CallNAVCaller(() =>
            {
                _NAVProtocolCaller.Logout(GetCallType(), ConnectionStateMonitor.Instance.TimeoutSec);
            }, new ServerCallParam { RetryOnO365AuthError = false, WaitForLogout = false, UseConnectionMonitoring = false});
        }

        public void GetLogoPicture(LogoSize size, string filePath)
        {
            CallNAVCaller(() =>
            {
                _NAVProtocolCaller.GetLogoPicture(size, filePath, GetCallType());
            });
        }

        public void GetLogoPicture(string name, string filePath)
        {
            CallNAVCaller(() =>
            {
                _NAVProtocolCaller.GetLogoPicture(name, filePath, GetCallType());
            });
        }

        public void GetJSTemplate(string pageName, string filePath)
        {
            CallNAVCaller(() =>
            {
                _NAVProtocolCaller.GetJSTemplate(pageName, filePath, GetCallType());
            });
        }

        public void UploadChangeLogsToAdmin(IList<UploadChangeLogInfo> infos, IList<Page> pages, bool isModifiedTagName, string deviceId)
        {
            CallNAVCaller(() =>
            {
                _NAVProtocolCaller.UploadChangeLogsToAdmin(infos, pages, isModifiedTagName, deviceId, GetCallType());
            });
        }

        public void RevertChangeLogItem(string deviceId, int changeLogId, DateTime creationTime, bool revertRelated)
        {
            CallNAVCaller(() =>
            {
                _NAVProtocolCaller.RevertChangeLogItem(deviceId, changeLogId, creationTime, revertRelated, GetCallType());
            });
        }

        public void RevertAllChangeLogItems(string deviceId)
        {
            CallNAVCaller(() =>
            {
                _NAVProtocolCaller.RevertAllChangeLogItems(deviceId, GetCallType());
            });
        }

        public IList<ChangeLogItemUploaded> GetChangeLogItems(Filters filters, int downloadLimit, string bookmarkKey)
        {
            return CallNAVCaller(() =>
            {
                return _NAVProtocolCaller.GetChangeLogItems(filters, downloadLimit, bookmarkKey, GetCallType());
            });
        }

        public ChangeLogItemUploaded GetChangeLogItem(Filters filters, int downloadLimit)
        {
            return CallNAVCaller(() =>
            {
                return _NAVProtocolCaller.GetChangeLogItem(filters, downloadLimit, GetCallType());
            });
        }

        public void CheckoutChangeLogItem(string deviceId, int? checkOutChangeLogId, DateTime? checkOutCreationTime,
            int? checkInChangeLogId, DateTime? checkInCreationTime)
        {
            CallNAVCaller(() =>
            {
                _NAVProtocolCaller.CheckoutChangeLogItem(deviceId, checkOutChangeLogId, checkOutCreationTime, checkInChangeLogId, checkInCreationTime, GetCallType());
            });
        }

        public string GetRecordIdFromKey(Page page, string key)
        {
            return CallNAVCaller(() =>
            {
                return _NAVProtocolCaller.GetRecordIdFromKey(page, key, GetCallType());
            });
        }

        /// <summary>
        /// If the protocol caller cannot read by key directly, two server calls are made. First the
        /// key is resolved to a record id through the default, always-cancelable path. Only the
        /// second read honours isCancelable, so a cancel can still stop the lookup when
        /// isCancelable is false.
        /// </summary>
        public Data ReadByKey(Page page, string key, bool isCancelable)
        {
            if (_NAVProtocolCaller.CanReadByKeyDirectly)
            {
                return CallNAVCaller(() =>
                {
                    return _NAVProtocolCaller.ReadByKey(page, key, GetCallType());
                }, isCancelable);
            }
            var recId = CallNAVCaller(() =>
            {
                return _NAVProtocolCaller.GetRecordIdFromKey(page, key, GetCallType());
            });

            return CallNAVCaller(() =>
            {
                return _NAVProtocolCaller.ReadByRecordId(page, recId, GetCallType());
            }, isCancelable);
        }

        public void UpdateChangeLogItem(string key, string cardKey, ChangeLogItem changeLogItem, ChangeLogItemUploaded changeLogItemServer,
            IList<ChangeLogModifiedValueUploaded> parameters, bool stateUploadNeeded, bool isModifiedTagName)
        {
            CallNAVCaller(() =>
            {
                _NAVProtocolCaller.UpdateChangeLogItem(key, cardKey, changeLogItem, changeLogItemServer, parameters, stateUploadNeeded, isModifiedTagName, GetCallType());
            });
        }

        /// <summary>
        /// An empty token means no lock is taken and tokenRefresh is false, so an O365 auth failure
        /// triggers the refresh-and-retry path.
        /// </summary>
        public string GetUserId()
        {
            return GetUserId(String.Empty, false);
        }

        private string GetUserId(string o365AuthToken, bool tokenRefresh)
        {
            return GetUserId(ConnectionStateMonitor.Instance.TimeoutSec, o365AuthToken, tokenRefresh);
        }

        /// <summary>
        /// With tokenRefresh true, retry is disabled and every exception type is marked
        /// non-displayable. With O365 auth, CallNAVCaller then replaces that type with
        /// O365AuthenticationFailedException.
        /// </summary>
        private string GetUserId(int timeout, string o365AuthToken, bool tokenRefresh)
        {
            return CallNAVCaller(() =>
            {
                bool gotLock = false;
                try
                {
                    // Only calls carrying a token are serialized, so plain user-id checks never
                    // block behind a token refresh.
                    if (!String.IsNullOrEmpty(o365AuthToken))
                    {
                        // The lock is entered inside the try and recorded in gotLock, so the
                        // finally block releases it only when it was actually acquired.
                        Monitor.Enter(_GetUserIdLock);
                        gotLock = true;
                    }
                    return _NAVProtocolCaller.GetUserId(timeout, o365AuthToken, tokenRefresh, GetCallType());
                }
                finally
                {
                    if (gotLock)
                    {
                        Monitor.Exit(_GetUserIdLock);
                    }
                }
            }, new ServerCallParam { WaitForLogout = false, UseConnectionMonitoring = false, RetryOnO365AuthError = !tokenRefresh, NotDisplayableExceptionType = tokenRefresh ? typeof(Exception) : null });
        }

        public void GetJSTemplates()
        {
            CallNAVCaller(() =>
            {
                _NAVProtocolCaller.GetJSTemplates(GetCallType());
            });
        }

        public void GetConfigBlobs(string requestedBlobs)
        {
            CallNAVCaller(() =>
            {
                _NAVProtocolCaller.GetConfigBlobs(requestedBlobs, GetCallType());
            });
        }

        public void GetAppImages(string requestedImages, Func<string, string> getImageNameWithSize)
        {
            CallNAVCaller(() =>
            {
                _NAVProtocolCaller.GetAppImages(requestedImages, getImageNameWithSize, GetCallType());
            });
        }
        
        public IList<DeletedCard> GetDeletedCards(Page page, int chunkSize, Filters filters, string bookmarkKey)
        {
            return CallNAVCaller(() =>
            {
                return _NAVProtocolCaller.GetDeletedCards(page, chunkSize, filters, bookmarkKey, GetCallType());
            });
        }

        /// <summary>
        /// Answered locally by the protocol caller, without the network probe, cancellation or
        /// retry handling.
        /// </summary>
        public string GetWebServiceURL(Page page) 
        {
            return _NAVProtocolCaller.GetWebServiceURL(page);
        }

        /// <summary>
        /// Shorthand for a cancelable call with otherwise default ServerCallParam values.
        /// </summary>
        protected void CallNAVCaller(Action navCallerFunction)
        {
            CallNAVCaller(navCallerFunction, true);
        }

        protected void CallNAVCaller(Action navCallerFunction, bool isCancelable)
        {
            CallNAVCaller(navCallerFunction, new ServerCallParam{ IsCancelable = isCancelable });
        }

        /// <summary>
        /// Adapts an Action to the generic pipeline by returning a dummy false, which is discarded.
        /// </summary>
        protected void CallNAVCaller(Action navCallerFunction, ServerCallParam param)
        {
            CallNAVCaller<bool>(() =>
            {
                navCallerFunction();
                return false;
            }, param);
        }

        protected T CallNAVCaller<T>(Func<T> navCallerFunction)
        {
            return CallNAVCaller(navCallerFunction, true);
        }

        protected T CallNAVCaller<T>(Func<T> navCallerFunction, bool isCancelable)
        {
            return CallNAVCaller(navCallerFunction, new ServerCallParam{ IsCancelable = isCancelable });
        }

        /// <summary>
        /// Order matters here. First come the network probe and the optional logout wait. Then the
        /// thread is registered under _Lock, followed by the call itself, then deregistration and a
        /// late-cancel check, and finally O365 retry if the call failed on authentication.
        /// </summary>
        private T CallNAVCaller<T>(Func<T> navCallerFunction, ServerCallParam param)
        {
            var callStarted = DateTime.Now;
            // The probe is skipped if the last successful call started at most 3 seconds earlier.
            // For example, with a success at t=10s, a call at t=12s skips it and a call at t=14s
            // checks the network.
            if ((callStarted - _LastNetworkCheck).TotalSeconds > CONNECTIION_AVAILABLE_CHECK_TIME_OUT_SEC &&
                !MNPlatform.Inst.IsNetworkAvailable())
            {
                Trace.LogError("ServerCaller::CallSoapCaller: network not available");
                if (ConnectionStateChangedCallNeeded)
                {
                    ConnectionStateManager.Inst.OnConnectionStateChanged(false, null);
                }
                // Thrown before any thread registration, so there is nothing to clean up.
                throw new WebException(Strings.NO_CONNECTION_TEXT);
            }
            if (param.WaitForLogout)
            {
                // Only when the caller asks for it; the GetUserId variants, Logout and
                // GetConfiguration pass false.
                _LogoutHandler.WaitForFinish();
            }

            try
            {
                if (_LoginConfig.IsO365Auth)
                {
                    // With O365 login, this overrides whatever type the caller put into the same
                    // param object, for example the type GetUserId sets during a token refresh.
                    param.NotDisplayableExceptionType = typeof(O365AuthenticationFailedException);
                }
                ServerCallInfo serverCallInfo;
                var threadId = MNPlatform.Inst.ThreadFunctions.GetThreadId();
                lock (_Lock)
                {
                    // An entry found here was added by CancelByThreadId or by another call under
                    // the same thread id. A cancelable call consumes a pending cancel by removing
                    // the entry and throwing. A non-cancelable call reuses the entry, and its
                    // finally block removes it, so the pending cancel is dropped.
                    if (_ServerCallInfosByThreadId.TryGetValue(threadId, out serverCallInfo))
                    {
                        if (serverCallInfo.IsCanceled && param.IsCancelable)
                        {
                            _ServerCallInfosByThreadId.Remove(threadId);
                            throw new CancelledException();
                        }
                    }
                    else
                    {
                        serverCallInfo = new ServerCallInfo();
                        _ServerCallInfosByThreadId[threadId] = serverCallInfo;
                    }
                    // The monitored caller is replaced on every call, and cleared when it is not
                    // used. CancelByThreadId therefore only ever cancels the one belonging to the
                    // current call.
                    if (param.UseConnectionMonitoring)
                    {
                        serverCallInfo.MonitoredTimeoutSoapCaller = new MonitoredTimeoutSoapCaller(ConnectionStateMonitor.Instance, param.IsCancelable);
                    }
                    else
                    {
                        serverCallInfo.MonitoredTimeoutSoapCaller = null;
                    }
                }
                bool isCanceled = false;
                T returnValue;
                try
                {
                    if (param.UseConnectionMonitoring)
                    {
                        returnValue = serverCallInfo.MonitoredTimeoutSoapCaller.Call(
                            navCallerFunction, param, ConnectionStateChangedCallNeeded, GetCallType());
                    }
                    else
                    {
                        // The call runs on another thread named "hco". The second delegate lets
                        // the helper see a cancel, but only for cancelable calls.
                        returnValue = ActionHelper.CallInThread(() =>
                            {
                                ThreadHierarchy.Inst.SetName("hco");
                                return navCallerFunction();
                            },
                            () => { return param.IsCancelable && serverCallInfo.IsCanceled; });
                    }
                }
                catch (CancelledException)
                {
                    // Records that the cancellation came from the call itself, so the finally
                    // block does not throw a second CancelledException.
                    isCanceled = true;
                    throw;
                }
                finally
                {
                    // The entry is always removed. If a cancel arrived while a cancelable call was
                    // running but the call still finished or failed another way, the throw here
                    // replaces the result or the pending exception.
                    lock (_Lock)
                    {
                        _ServerCallInfosByThreadId.Remove(threadId);
                        if (param.IsCancelable && serverCallInfo.IsCanceled && !isCanceled)
                        {
                            throw new CancelledException();
                        }
                    }
                }

                // Written outside the lock and only after a normal return, so failed or cancelled
                // calls never postpone the next network probe.
                _LastNetworkCheck = callStarted;

                return returnValue;
            }
            catch (O365AuthenticationFailedException ex) // resend the same query with new o365 token, if the token expired
            {
                // Callers that disabled retry, including the second attempt after a refresh, get
                // the original exception.
                if (!param.RetryOnO365AuthError)
                {
                    throw;
                }
                Trace.LogError(ex);
                return HandleO365AuthException(navCallerFunction, param);
            }
        }

        /// <summary>
        /// Refreshes the O365 token for the stored user and installs it in memory. It then verifies
        /// the token with a GetUserId call that uses an encrypted user name built from the
        /// refreshed result. If the returned id equals the configured one, the token is persisted
        /// and the original call is replayed once. Any failure along the way notifies the
        /// connection state, when enabled, and throws.
        /// </summary>
        private T HandleO365AuthException<T>(Func<T> navCallerFunction, ServerCallParam param)
        {
            O365AuthResult newO365AuthResult = null;
            O365AuthenticationFailedException o365AuthException = null;
            try
            {
                // Any exception from the authenticator, not only authentication errors, is wrapped
                // as an O365 failure.
                newO365AuthResult = MNPlatform.Inst.CreateADAuthenticatorFunc(_LoginConfig).RefreshToken(O365AuthResult.User);
            }
            catch (Exception ex)
            {
                o365AuthException = new O365AuthenticationFailedException(ex);
            }

            if (o365AuthException == null)
            {
                // The new token is stored in memory before verification, so it stays in use even
                // when the later user-id check fails and nothing is saved.
                O365AuthResult.Token = newO365AuthResult.Token;
                _NAVProtocolCaller.O365Token = newO365AuthResult.Token;

                string encryptedUsername = null;
                // A stored boolean setting selects between the two user-name encryption schemes.
                if (_LoginSettingDatabaseManager.LoadSettingBool("WeakUserNameEncryption"))
                {
                    encryptedUsername = ConfigurationDownloader.CreateWeakEncryptedUserName(_LoginConfig, newO365AuthResult);
                }
                else
                {
                    encryptedUsername = ConfigurationDownloader.CreateEncryptedUserName(_LoginConfig, newO365AuthResult);
                }
                string o365UserID = null;
                try
                {
                    // tokenRefresh true means this nested call cannot start another refresh. It is
                    // also serialized with _GetUserIdLock because the token is non-empty.
                    o365UserID = GetUserId(encryptedUsername, true);
                }
                catch (Exception ex)
                {
                    Trace.LogError(ex);
                    // An authentication exception is kept as it is; any other error is wrapped.
                    o365AuthException = ex as O365AuthenticationFailedException
                        ?? new O365AuthenticationFailedException(ex);
                }
                if (o365AuthException == null)
                {
                    // The refreshed token is accepted only if the server returns exactly the user
                    // id recorded in the login configuration.
                    if (_LoginConfig.O365UserID == o365UserID)
                    {
                        _LoginSettingDatabaseManager.SaveSetting("O365Token", newO365AuthResult.Token);

                        // This mutates the shared param object so the replayed call cannot enter
                        // this handler again; a second auth failure propagates to the caller.
                        param.RetryOnO365AuthError = false;
                        return CallNAVCaller(navCallerFunction, param);
                    }
                    else
                    {
                        // On a user-id mismatch, the exception carries no inner cause.
                        o365AuthException = new O365AuthenticationFailedException();
                    }
                }
            }

            if (ConnectionStateChangedCallNeeded)
            {
                // The notification receives the exception that is about to be thrown.
                ConnectionStateManager.Inst.OnConnectionStateChanged(false, o365AuthException);
            }
            throw o365AuthException;
        }

        /// <summary>
        /// Called inside each lambda, so it is evaluated on the thread that runs the protocol call,
        /// at the time it runs.
        /// </summary>
        private ServerCallType GetCallType()
        {
            return ServerCallTypeContainer.Inst.Get();
        }

        /// <summary>
        /// A null thread id cancels every thread that is registered. The keys are copied under the
        /// lock and then cancelled one by one, and each cancel takes the lock again. If a thread
        /// finishes in between, CancelByThreadId creates a new cancelled entry for it, so that
        /// thread's next cancelable call aborts at once.
        /// </summary>
        public void Cancel(int? threadId)
        {
            if (threadId != null)
            {
                CancelByThreadId((int)threadId);
            }
            else
            {
                List<int> threadIds;
                lock (_Lock)
                {
                    threadIds = _ServerCallInfosByThreadId.Keys.ToList();
                }
                foreach (var tId in threadIds)
                {
                    CancelByThreadId(tId);
                }
            }
        }

        /// <summary>
        /// Marks the thread's call as cancelled and also stops its monitored-timeout caller, if
        /// there is one, so a monitored request in progress is interrupted and not just flagged.
        /// </summary>
        private void CancelByThreadId(int threadId)
        {
            Trace.LogInfo("[::] web service call canceling, threadId = " + threadId);
            lock (_Lock)
            {
                ServerCallInfo serverCallInfo;
                // If the thread has no registered call, a new entry is created, stored in the
                // dictionary and cancelled, so the thread's next cancelable call is aborted.
                if (!_ServerCallInfosByThreadId.TryGetValue(threadId, out serverCallInfo))
                {
                    serverCallInfo = new ServerCallInfo();
                    _ServerCallInfosByThreadId[threadId] = serverCallInfo;

                    Trace.LogInfo("ServerCaller::Cancel: info created");
                }

                serverCallInfo.Cancel();

                if (serverCallInfo.MonitoredTimeoutSoapCaller != null)
                {
                    serverCallInfo.MonitoredTimeoutSoapCaller.Cancel();
                }
            }
        }

        /// <summary>
        /// Removing the entry also discards a cancel that was queued for a thread with no call
        /// running.
        /// </summary>
        public void RemoveServerCallInfo(int threadId)
        {
            lock (_Lock)
            {
                _ServerCallInfosByThreadId.Remove(threadId);
            }
        }

        /// <summary>
        /// Only the protocol caller is released; the thread dictionary is left as it is.
        /// </summary>
        public void Destroy()
        {
            _NAVProtocolCaller.Destroy();
        }

        /// <summary>
        /// Stores information about a server call, form the start-time until the return of the data.
        /// </summary>
        private class ServerCallInfo
        {
            /// <summary>
            /// Set once and never cleared. A fresh ServerCallInfo is the only way to start over
            /// without a cancel.
            /// </summary>
            private bool _IsCanceled;

            public MonitoredTimeoutSoapCaller MonitoredTimeoutSoapCaller { get; set; }

            /// <summary>
            /// A separate lock, because IsCanceled is also read by the worker-thread predicate and
            /// by the finally block, outside or inside the outer lock.
            /// </summary>
            private object _Lock = new object();

            public ServerCallInfo()
            {
            }

            public bool IsCanceled
            {
                get
                {
                    lock (_Lock)
                    {
                        return _IsCanceled;
                    }
                }
            }

            public void Cancel()
            {
                lock (_Lock)
                {
                    _IsCanceled = true;
                }
            }
        }
    }
}

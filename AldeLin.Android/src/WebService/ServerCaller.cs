/*
 * Wraps every SOAP request in one shared routine. That routine checks network availability,
 * optionally waits for a logout in progress, and runs the call directly or under connection
 * monitoring. On an O365 auth failure it renews the token once and retries. Each public request
 * method wraps a call on the ISOAPCaller built in the constructor in a lambda and passes it to
 * CallSoapCaller, with a ServerCallParam or its defaults. The lambdas fetch the call type
 * registered per thread id through SetCallType, falling back to Normal.
 */
using System;
using System.Collections.Generic;
using AldeLin.Model.Configuration;
using AldeLin.Utils;
using AldeLin.Model;
using AldeLin.Model.AldeLinConfiguration;
using AldeLin.Offline;
using AldeLin.WebService.Parser;
using AldeLin.GPSTracking;
using AldeLin.Card;
using AldeLin.WebService.Exceptions;
using AldeLin.Utils.LogMessage;
using AldeLin.WebService.Caller;
using AldeLin.Login;
using AldeLin.Database;
using AldeLin.Offline.Download.DownloadResult.Downloaders;
using AldeLin.Resources.Strings;

namespace AldeLin.WebService
{
  public class ServerCaller
  {
    /// <summary>
    /// A platform network check runs only when more than this many seconds have passed since the
    /// start of the last call that succeeded.
    /// </summary>
    public const int CONNECTIION_AVAILABLE_CHECK_TIME_OUT_SEC = 3;

    #region properties
    public AldeLin.Login.O365AuthResult O365AuthResult { get; private set; }
    #endregion

    private AldeLin.Login.LogoutHandler _LogoutHandler;
    private AldeLin.Login.LoginConfiguration _LoginConfig;
    /// <summary>
    /// Start time of the last call that returned without throwing; MinValue makes the very first
    /// call run the network check.
    /// </summary>
    private DateTime _LastNetworkCheck = DateTime.MinValue;
    private ILoginSettingDatabaseManager _LoginSettingDatabaseManager;
    protected ISOAPCaller _SoapCaller;
    /// <summary>
    /// When set, a missing network or a failed token renewal is also reported to
    /// ConnectionStateManager as a lost connection, and the flag is handed to monitored calls.
    /// </summary>
    public bool ConnectionStateChangedCallNeeded { get; set; }
    /// <summary>
    /// Call type per thread id, read and written only under _Lock; entries are overwritten but
    /// never removed.
    /// </summary>
    private Dictionary<int, ServerCallType> _ServerCallTypesByThreadId = new Dictionary<int,ServerCallType>();
    private object _Lock = new object();

    public ServerCaller(LoginConfiguration loginConfig, LogoutHandler logoutHandler,
      ILoginSettingDatabaseManager loginSettingDatabaseManager, O365AuthResult o365AuthResult)
    {
      _LoginConfig = loginConfig;
      _LogoutHandler = logoutHandler;
      _LoginSettingDatabaseManager = loginSettingDatabaseManager;
      O365AuthResult = o365AuthResult;

      // Created through the virtual factory so a subclass can supply its own ISOAPCaller; such an
      // override runs before the subclass constructor body, so it cannot rely on fields set there.
      _SoapCaller = CreateSOAPCaller(loginConfig, o365AuthResult);
    }

    protected virtual ISOAPCaller CreateSOAPCaller(LoginConfiguration loginConfig, O365AuthResult o365AuthResult)
    {
      return new SOAPCaller(loginConfig, o365AuthResult);
    }


    #region Configuration

    /// <summary>
    /// Does not wait for a pending logout and calls the SOAP method directly without connection
    /// monitoring.
    /// </summary>
    public Config GetConfiguration(string lastQueryId, string deviceId, string schemaVersion, bool isOffline, bool autoOfflineOnline, string username, string flowFilters, string offlinePagesSyncDate, int functionVersion)
    {
      return CallSoapCaller(() => _SoapCaller.GetConfiguration(lastQueryId, deviceId, schemaVersion, isOffline, autoOfflineOnline, username, flowFilters, offlinePagesSyncDate, functionVersion, GetCallType()), new ServerCallParam()
      {
        WaitForLogout = false,
        ForceCall = true,
        UseConnectionMonitoring = false
      });
    }


    public string CheckConfiguration(string lastQueryId, string deviceId, string schemaVersion, string username)
    {
      // Uses the default parameters: waits for logout, monitors the connection and retries once
      // after an O365 auth failure.
      return CallSoapCaller(() => _SoapCaller.CheckConfiguration(lastQueryId, deviceId, schemaVersion, username, GetCallType()));
    }

    /// <summary>
    /// Under O365 login the probe is a user id request with an empty token, so an auth failure may
    /// trigger a renewal; otherwise it is a schema id request with no O365 retry and no forced
    /// monitoring.
    /// </summary>
    public string CheckConnection(int timeout)
    {
      if (_LoginConfig.IsO365Auth)
      {
        return GetUserId(timeout, String.Empty, false);
      }
      else
      {
        return GetSchemaId(timeout, false, false);
      }
    }

    /// <summary>
    /// A timeout of zero or less waits for logout and always monitors; a positive timeout skips the
    /// wait and monitors only when forced. Example: GetSchemaId(5, false, false) calls directly,
    /// GetSchemaId(0, false, false) waits and monitors.
    /// </summary>
    public string GetSchemaId(int timeout, bool retryOnO365Error, bool forceToUseConnectionMonitoring)
    {
      return CallSoapCaller(() => _SoapCaller.GetSchemaId(timeout, GetCallType()), new ServerCallParam()
      {
        WaitForLogout = timeout <= 0,
        UseConnectionMonitoring = timeout <= 0 ? true : forceToUseConnectionMonitoring,
        RetryOnO365AuthError = retryOnO365Error,
        ForceToSetConnectionMonitoring = forceToUseConnectionMonitoring
      });
    }

    public SchemaItems<AldeLinPage> GetPages(string queryId)
    {
      return CallSoapCaller(() => _SoapCaller.GetPages(queryId, GetCallType()));
    }

    public SchemaItems<AldeLinField> GetFields(string queryId)
    {
      return CallSoapCaller(() => _SoapCaller.GetFields(queryId, GetCallType()));
    }

    public SchemaItems<AldeLinRelation> GetRelations(string queryId)
    {
      return CallSoapCaller(() => _SoapCaller.GetRelations(queryId, GetCallType()));
    }

    public SchemaItems<AldeLinCondition> GetConditions(string queryId)
    {
      return CallSoapCaller(() => _SoapCaller.GetConditions(queryId, GetCallType()));
    }

    public SchemaItems<AldeLinOperation> GetOperations(string queryId)
    {
      return CallSoapCaller(() => _SoapCaller.GetOperations(queryId, GetCallType()));
    }

    public SchemaItems<AldeLinFilter> GetFilters(string queryId) 
    {
      return CallSoapCaller(() => _SoapCaller.GetFilters(queryId, GetCallType()));
    }

    public void GetPagePicture(string pageName, string filePath)
    {
      CallSoapCaller(() => _SoapCaller.GetPagePicture(pageName, filePath, GetCallType()));
    }

    public void GetFieldPicture(string pageName, string fieldName, string filePath)
    {
      CallSoapCaller(() => _SoapCaller.GetFieldPicture(pageName, fieldName, filePath, GetCallType()));
    }
    #endregion

    public IList<DataItem> GetData(Page page, IList<FilterCriteriaCommon> filters, int downloadLimit, string bookmarkKey)
    {
      return CallSoapCaller(() => _SoapCaller.GetData(page, filters, downloadLimit, bookmarkKey, GetCallType()));
    }

    public void CheckPage(string pageName)
    {
      CallSoapCaller(() => _SoapCaller.CheckPage(pageName, GetCallType()));
    }

    /// <summary>
    /// Keeps the default logout wait and O365 retry but calls the SOAP method directly without
    /// monitoring.
    /// </summary>
    public void ValidateLicenseInfo(LicenseInfo licenseInfo)
    {
      CallSoapCaller(() => _SoapCaller.ValidateLicenseInfo(licenseInfo, GetCallType()), new ServerCallParam()
        {
          UseConnectionMonitoring = false,
        });
    }

    /// <summary>
    /// Only ForceCall differs from the defaults; since monitoring stays on, the flag reaches
    /// MonitoredTimeoutSoapCaller inside the param.
    /// </summary>
    public AldeLinLicenseInfo GetLicenseInfo()
    {
      return CallSoapCaller(
        () => _SoapCaller.GetLicenseInfo(GetCallType()),
        new ServerCallParam()
        {
          ForceCall = true,
        });
    }

    public void DeleteCard(Page page, string key)
    {
      CallSoapCaller(() => _SoapCaller.DeleteCard(page, key, GetCallType()));
    }

    public IList<DataItem> CreateCard(Page page, IList<FilterCriteriaCommon> filters)
    {
      return CallSoapCaller(() => _SoapCaller.CreateCard(page, filters, GetCallType()));
    }

    public IList<DataItem> UpdateCard(Page page, string key, IList<FilterCriteriaCommon> filters)
    {
      return CallSoapCaller(() => _SoapCaller.UpdateCard(page, key, filters, GetCallType()));
    }

    public FunctionResult ExecuteFunction(string pageName, string fieldName, string functionName, string key, IList<FilterCriteriaCommon> filterCriteries, bool hasRetrieveValue)
    {
      return CallSoapCaller(() => _SoapCaller.ExecuteFunction(pageName, fieldName, functionName, key, filterCriteries, hasRetrieveValue, GetCallType()));
    }

    public FunctionResult ExecuteBlobFunction(string pageName, string fieldName, string functionName, string key, bool hasRetrieveValue, FunctionExecuter.BlobFunctionMode mode, string content, string fileName, string filePath)
    {
      return CallSoapCaller(() => _SoapCaller.ExecuteBlobFunction(pageName, fieldName, functionName, key, hasRetrieveValue, mode, content, fileName, filePath, GetCallType()));
    }

    public FunctionResult ExecuteReport(string reportName, string pageName, string fieldName, IList<FilterCriteriaCommon> filtcrit, bool hasRetrieveValue)
    {
      return CallSoapCaller(() => _SoapCaller.ExecuteReport(reportName, pageName, fieldName, filtcrit, hasRetrieveValue, GetCallType()));
    }

    public void UploadUserKeySelection(int pageNo, int keyNo, bool ascending)
    {
      CallSoapCaller(() => _SoapCaller.UploadUserKeySelection(pageNo, keyNo, ascending, GetCallType()));
    }

    public void UploadFlowFilterItem(string pageName, string fieldName, string realValue, string visibleValue)
    {
      CallSoapCaller(() => _SoapCaller.UploadFlowFilterItem(pageName, fieldName, realValue, visibleValue, GetCallType()));
    }

    public void UploadGPSPositions(IList<GPSTrackingPosition> positions, string deviceId)
    {
      CallSoapCaller(() => _SoapCaller.UploadGPSPositions(positions, deviceId, GetCallType()));
    }

    /// <summary>
    /// Skips the logout wait and calls directly without connection monitoring.
    /// </summary>
    public void Logout()
    {
      CallSoapCaller(() => _SoapCaller.Logout(GetCallType()), new ServerCallParam
      {
        WaitForLogout = false,
        UseConnectionMonitoring = false
      });
    }

    public void GetLogoPicture(LogoSize size, string filePath)
    {
      CallSoapCaller(() => _SoapCaller.GetLogoPicture(size, filePath, GetCallType()));
    }

    public void GetLogoPicture(string name, string filePath)
    {
      CallSoapCaller(() => _SoapCaller.GetLogoPicture(name, filePath, GetCallType()));
    }

    public void GetJSTemplate(string pageName, string filePath)
    {
      CallSoapCaller(() => _SoapCaller.GetJSTemplate(pageName, filePath, GetCallType()));
    }

    public void UploadChangeLogsToAdmin(IEnumerable<UploadChangeLogInfo> infos, bool isModifiedTagName)
    {
      CallSoapCaller(() => _SoapCaller.UploadChangeLogsToAdmin(infos, isModifiedTagName, GetCallType()));
    }

    public void RevertChangeLogItem(string deviceId, int changeLogId, DateTime creationTime, bool revertRelated)
    {
      CallSoapCaller(() => _SoapCaller.RevertChangeLogItem(deviceId, changeLogId, creationTime, revertRelated, GetCallType()));
    }

    public void RevertAllChangeLogItems(string deviceId)
    {
      CallSoapCaller(() => _SoapCaller.RevertAllChangeLogItems(deviceId, GetCallType()));
    }

    public IList<ChangeLogItemUploaded> GetChangeLogItems(List<FilterCriteriaCommon> filters, int downloadLimit, string bookmarkKey)
    {
      return CallSoapCaller(() => _SoapCaller.GetChangeLogItems(filters, downloadLimit, bookmarkKey, GetCallType()));
    }

    public ChangeLogItemUploaded GetChangeLogItem(List<FilterCriteriaCommon> filters, int downloadLimit)
    {
      return CallSoapCaller(() => _SoapCaller.GetChangeLogItem(filters, downloadLimit, GetCallType()));
    }

    public void CheckoutChangeLogItem(string deviceId, int? checkOutChangeLogId, DateTime? checkOutCreationTime, int? checkInChangeLogId, DateTime? checkInCreationTime)
    {
      CallSoapCaller(() => _SoapCaller.CheckoutChangeLogItem(deviceId, checkOutChangeLogId, checkOutCreationTime, checkInChangeLogId, checkInCreationTime, GetCallType()));
    }

    public string GetRecordIdFromKey(Page page, string key)
    {
      return CallSoapCaller(() => _SoapCaller.GetRecordIdFromKey(page, key, GetCallType()));
    }

    public IList<DataItem> ReadByRecordId(Page page, string recId)
    {
      return CallSoapCaller(() => _SoapCaller.ReadByRecordId(page, recId, GetCallType()));
    }

    public void UpdateChangeLogItem(string key, string cardKey, CLStatus status, CLErrorType errorType, string errorMessage, string firstLine, string secondLine, IList<ChangeLogModifiedValue> parameters, string temporaryOfflineKeyNewValue, bool stateUploadNeeded, bool isModifiedTagName)
    {
      CallSoapCaller(() => _SoapCaller.UpdateChangeLogItem(key, cardKey, status, errorType, errorMessage, firstLine, secondLine, parameters, temporaryOfflineKeyNewValue, stateUploadNeeded, isModifiedTagName, GetCallType()));
    }

    /// <summary>
    /// Starts with an empty token and no refresh, so an O365 auth failure here may start a token
    /// renewal; the five second timeout comes from the overload below.
    /// </summary>
    public string GetUserId()
    {
      return GetUserId(string.Empty, false);
    }

    private string GetUserId(string o365AuthToken, bool tokenRefresh)
    {
      return GetUserId(5, o365AuthToken, tokenRefresh);
    }

    /// <summary>
    /// With tokenRefresh true, as during a renewal, RetryOnO365AuthError is false, so a rejected
    /// new token cannot start another renewal. The Exception type set here is replaced with
    /// O365AuthenticationFailedException by CallSoapCaller under O365 login.
    /// </summary>
    private string GetUserId(int timeout, string o365AuthToken, bool tokenRefresh)
    {
      return CallSoapCaller(() => _SoapCaller.GetUserId(timeout, o365AuthToken, tokenRefresh, GetCallType()),
        new ServerCallParam()
        {
          WaitForLogout = false,
          UseConnectionMonitoring = false,
          RetryOnO365AuthError = !tokenRefresh,
          NotDisplayableExceptionType = tokenRefresh ? typeof(Exception) : null
        });
    }

    public void GetJSTemplates()
    {
      CallSoapCaller(() => _SoapCaller.GetJSTemplates(GetCallType()));
    }

    public void GetConfigBlobs(string requestedBlobs)
    {
      CallSoapCaller(() => _SoapCaller.GetConfigBlobs(requestedBlobs, GetCallType()));
    }

    public void GetAppImages(string requestedImages, Func<string, string> getImageNameWithSize)
    {
      CallSoapCaller(() => _SoapCaller.GetAppImages(requestedImages, getImageNameWithSize, GetCallType()));
    }

    public IList<DeletedCard> GetDeletedCards(int chunkSize, IList<FilterCriteriaCommon> filterCrits, string bookmarkKey)
    {
      return CallSoapCaller(() => _SoapCaller.GetDeletedCards(chunkSize, filterCrits, bookmarkKey, GetCallType()));
    }

    /// <summary>
    /// Goes straight to the SOAP caller, so no network check, logout wait or token handling
    /// applies.
    /// </summary>
    public string GetWebServiceURL(Page page)
    {
      return _SoapCaller.GetWebServiceURL(page);
    }

    protected void CallSoapCaller(Action soapCallerFunction)
    {
      CallSoapCaller(soapCallerFunction, new ServerCallParam());
    }

    protected void CallSoapCaller(Action soapCallerFunction, ServerCallParam param)
    {
      // Adapts a void action to the generic path by returning a dummy false.
      CallSoapCaller<bool>(() => {soapCallerFunction(); return false;}, param);
    }

    protected T CallSoapCaller<T>(Func<T> soapCallerFunction)
    {
      return CallSoapCaller<T>(soapCallerFunction, new ServerCallParam());
    }

    private T CallSoapCaller<T>(Func<T> soapCallerFunction, ServerCallParam param)
    {
      DateTime now = DateTime.Now;
      // Example: if the last success started at 10:00:00, a call at 10:00:02 skips the check and
      // one at 10:00:04 runs it. A failed call never updates the time, so the next call checks
      // again.
      if ((now - _LastNetworkCheck).TotalSeconds > CONNECTIION_AVAILABLE_CHECK_TIME_OUT_SEC)
      {
        if (!MNPlatform.Inst.IsNetworkAvailable())
        {
          if (ConnectionStateChangedCallNeeded)
          {
            ConnectionStateManager.Inst.OnConnectionStateChanged(false, null);
          }
          // Thrown before any logout wait or SOAP call and outside the try below, so no O365
          // handling applies to it.
          throw new System.Net.WebException(Strings.NO_CONNECTION_TEXT);
        }
      }

      if (param.WaitForLogout)
      {
        // Blocks on the logout handler for calls that keep WaitForLogout at its default of true.
        _LogoutHandler.WaitForFinish();
      }
      
      try
      {
        if (_LoginConfig.IsO365Auth)
        {
          // Under O365 login this replaces whatever the caller set, and the param object is passed
          // on to the monitored caller.
          param.NotDisplayableExceptionType = typeof(O365AuthenticationFailedException);
        }
        
        T result;
        if (param.UseConnectionMonitoring)
        {
          // A new monitored caller is created for each call and receives the function, the param,
          // the notification flag and the current call type.
          result = new MonitoredTimeoutSoapCaller().Call(soapCallerFunction, param, ConnectionStateChangedCallNeeded, GetCallType());
        }
        else
        {
          result = soapCallerFunction();
        }
        // Stores the start time of the call, not its end, and only after the call returned without
        // throwing.
        _LastNetworkCheck = now;

        return result;
      }
      catch (O365AuthenticationFailedException ex)
      {
        #region O365 expired token handle
        // Only O365AuthenticationFailedException is caught here; other exceptions propagate
        // unchanged, and without the retry flag this one is rethrown as is.
        if (!param.RetryOnO365AuthError)
        {
          throw;
        }
        Trace.LogError(ex);

        return HandleO365AuthException(soapCallerFunction, param);
        #endregion
      }
    }

    /// <summary>
    /// Refreshes the token with the platform AD authenticator and builds the encrypted user name,
    /// weak or normal per the stored setting. It then asks the server for the user id with
    /// tokenRefresh true. Only when that id equals the configured O365 user id is the original call
    /// repeated once. Every failure path ends by throwing an O365AuthenticationFailedException,
    /// after an optional connection-lost notification.
    /// </summary>
    private T HandleO365AuthException<T>(Func<T> soapCallerFunction, ServerCallParam param)
    {
      O365AuthResult o365AuthResult = null;
      O365AuthenticationFailedException thrownException = null;
      try
      {
        IADAuthenticator authenticator = MNPlatform.Inst.CreateADAuthenticatorFunc(_LoginConfig);
        o365AuthResult = authenticator.RefreshToken(O365AuthResult.User);
      }
      catch (Exception exception)
      {
        // Any refresh error is wrapped so the method ends with a single exception type.
        thrownException = new O365AuthenticationFailedException(exception);
      }

      if (thrownException == null)
      {
        // The new token is applied in memory before the user id check, so it stays in use even if
        // that check fails below.
        O365AuthResult.Token = o365AuthResult.Token;
        _SoapCaller.O365Token = o365AuthResult.Token;

        string o365encryptedUserName;
        if (_LoginSettingDatabaseManager.LoadSettingBool("WeakUserNameEncryption"))
        {
          o365encryptedUserName = ConfigurationDownloader.CreateWeakEncryptedUserName(_LoginConfig, o365AuthResult);
        }
        else
        {
          o365encryptedUserName = ConfigurationDownloader.CreateEncryptedUserName(_LoginConfig, o365AuthResult);
        }

        string tmpO365UserId = null;
        try
        {
          // This nested call has RetryOnO365AuthError false, so a rejection of the new token lands
          // in the catch here instead of starting another renewal.
          tmpO365UserId = GetUserId(o365encryptedUserName, true);
        }
        catch (Exception ex)
        {
          Trace.LogError(ex);

          if (ex is O365AuthenticationFailedException)
          {
            thrownException = (O365AuthenticationFailedException) ex;
          }
          else
          {
            thrownException = new O365AuthenticationFailedException(ex);
          }
        }

        if (thrownException == null)
        {
          // Any differing user id, null included, is treated as an auth failure rather than a
          // success.
          if (_LoginConfig.O365UserID != tmpO365UserId)
          {
            thrownException = new O365AuthenticationFailedException();
          }
          else
          {
            // The token is persisted only after the user id matches. The retry then passes through
            // the full checks again but does not renew a second time if the new token is rejected.
            _LoginSettingDatabaseManager.SaveSetting("O365Token", o365AuthResult.Token);
            param.RetryOnO365AuthError = false;
            return CallSoapCaller(soapCallerFunction, param);
          }
        }
      }
      // Reached by every failed renewal path; the exception reported is the one thrown next.
      if (ConnectionStateChangedCallNeeded)
      {
        ConnectionStateManager.Inst.OnConnectionStateChanged(false, thrownException);
      }
      throw thrownException;
    }

    /// <summary>
    /// The type applies to every later call that looks up this thread id until it is set again.
    /// </summary>
    public void SetCallType(ServerCallType type)
    {
      lock (_Lock)
      {
        _ServerCallTypesByThreadId[MNPlatform.Inst.ThreadFunctions.GetThreadId()] = type;
      }
    }

    /// <summary>
    /// Lookup runs under the same lock as SetCallType; unregistered threads get Normal.
    /// </summary>
    private ServerCallType GetCallType()
    {
      lock (_Lock)
      {
        ServerCallType serverCallType;
        if (_ServerCallTypesByThreadId.TryGetValue(MNPlatform.Inst.ThreadFunctions.GetThreadId(), out serverCallType))
        {
          return serverCallType;
        }
        return ServerCallType.Normal;
      }
    }

    public void Destroy()
    {
      // Releases only the SOAP caller; per-thread call types and login state are left as they are.
      _SoapCaller.Destroy();
    }
  }

  /// <summary>
  /// Options for one server call. The object is mutable: CallSoapCaller may overwrite
  /// NotDisplayableExceptionType, and token renewal switches RetryOnO365AuthError off on it before
  /// the retry.
  /// </summary>
  public class ServerCallParam
  {
    public bool WaitForLogout { get; set; }
    public bool UseConnectionMonitoring { get; set; }
    public bool ForceCall { get; set; }
    public bool RetryOnO365AuthError { get; set; }
    public Type NotDisplayableExceptionType { get; set; }
    public bool ForceToSetConnectionMonitoring { get; set; }

    /// <summary>
    /// Defaults wait for logout, monitor the connection and retry once on O365 auth failure;
    /// ForceCall and ForceToSetConnectionMonitoring start false and NotDisplayableExceptionType
    /// null.
    /// </summary>
    public ServerCallParam()
    {
      UseConnectionMonitoring = true;
      WaitForLogout = true;
      RetryOnO365AuthError = true;
    }
  }
}

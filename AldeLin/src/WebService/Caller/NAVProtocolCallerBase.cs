/*
 * Builds the request bodies and interprets the failures for a client that talks to a NAV/Business
 * Central web service through `AldeLinServiceCaller`. The constructor turns the login
 * configuration into a base URL, a tenant query part and an `Accept-Language` header, and a
 * derived class supplies the protocol-specific endpoint. The many `Create...Content` helpers write
 * named values through an `INAVMessageParamWriter`, so one set of parameter rules serves each
 * writer. Raw network errors come back through `ConvertWebException` and are mapped to timeout,
 * authentication, protocol-mismatch, company or card exceptions by checking the HTTP response body
 * for known substrings. A separate SOAP envelope is built for license validation through
 * `LicenseServiceCaller`.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using AldeLin.Model;
using System.IO;
using AldeLin.WebService.Exceptions;
using System.Net;
using AldeLin.Resources.Strings;
using AldeLin.Utils;
using AldeLin.Model.Configuration;
using AldeLin.Offline;
using AldeLin.Login;
using AldeLin.WebService.Parser;
using AldeLin.Card;
using System.Linq;
using AldeLin.GPSTracking;
using AldeLin.Card.FieldValues;
using AldeLin.Model.AldeLinConfiguration;

namespace AldeLin.WebService.Caller
{
    /// <summary>
    /// Abstract base for a protocol-specific caller; subclasses provide the endpoint URL, the
    /// exception mapping and whether text results are traced.
    /// </summary>
    public abstract class NAVProtocolCallerBase
    {
        /// <summary>
        /// Searched for as a substring of a fault response body; a match maps the error to
        /// `InvalidCompanyException`.
        /// </summary>
        private const string ERROR_ALDELIN_FUNCTION = "AldeLinFunctions";
        /// <summary>
        /// Default for the "UpMessagePartOtherUser" setting, used as a regex pattern against the
        /// parsed fault message to detect a concurrent edit.
        /// </summary>
        private const string ERROR_MESSAGE_PART_OTHER_USER_HAS_MODIFIED = "Other user has modified";
        /// <summary>
        /// Found in a fault body during O365 auth, this and `ERROR_MESSAGE_TOKEN_EXPIRED` raise
        /// `O365AuthenticationFailedException`.
        /// </summary>
        private const string ERROR_MESSAGE_HTTP_401_AUTHENTICATION_ERROR = "HTTP_401_AUTHENTICATION_ERROR";
        private const string ERROR_MESSAGE_TOKEN_EXPIRED = "SecurityTokenExpiredException";
        /// <summary>
        /// Marks a response telling the client it used the wrong protocol; leads to
        /// `NAVProtocolMismatchException(true, ...)`.
        /// </summary>
        private const string ERROR_ODATA_V4_PROTOCOL_EXPECTED = "ODATA_V4_PROTOCOL_EXPECTED";
        private const string ERROR_SOAP_PROTOCOL_EXPECTED = "SOAP_PROTOCOL_EXPECTED";
        /// <summary>
        /// Public because it is the message of the `WebException` thrown for extension
        /// authentication failures, so callers can compare against it.
        /// </summary>
        public const string ERROR_EXTENSION_AUTHENTICATION = "EXTENSION_AUTHENTICATION_ERROR";

        /// <summary>
        /// Names of server-side functions; derived callers pass them when building calls.
        /// </summary>
        protected const string FUNCTION_NAME_UPLOAD_APP_SETTINGS = "UploadAppSettings";
        protected const string FUNCTION_NAME_CHECKOUT = "CheckoutChangeLogItem";
        protected const string FUNCTION_NAME_REVERT = "RevertChangeLogItem";
        protected const string FUNCTION_NAME_INITIALIZE_CONFIGURATION = "InitializeConfiguration";
        protected const string FUNCTION_NAME_CHECK_CONFIGURATION = "CheckConfiguration";
        protected const string FUNCTION_NAME_GET_MENU_PICTURE = "GetMenuPicture";
        protected const string FUNCTION_NAME_GET_MENU_FIELD_PICTURE = "GetFunctionPicture";
        protected const string FUNCTION_NAME_GET_LOGO_PICTURE = "GetLogoPicture";
        protected const string FUNCTION_NAME_GET_USER_INFO = "GetUserInfo";
        protected const string FUNCTION_NAME_GET_EXCHANGE_RATES = "GetExchangeRates";
        protected const string FUNCTION_NAME_GET_SERVER_DATE = "GetServerDate";
        protected const string FUNCTION_NAME_GET_PAGE_LAST_MODIFIED = "GetPageLastModified";
        protected const string FUNCTION_NAME_GET_LICENSE_INFO = "GetLicenseInfo";
        protected const string FUNCTION_NAME_SAVE_USER_KEYSELECTION = "SaveUserKeySelection";
        protected const string FUNCTION_NAME_SAVE_FLOWFILTER = "SaveFlowFilter";
        protected const string FUNCTION_NAME_LOGOUT = "Logout";
        protected const string FUNCTION_NAME_GET_JS_TEMPLATE = "GetJSTemplate";
        protected const string FUNCTION_NAME_GET_VERSION_NAV = "GetVersionNav";
        protected const string FUNCTION_NAME_GET_OPTMIZED_JS_TEMPLATE = "GetJSTemplates";
        protected const string FUNCTION_NAME_GET_OPTMIZED_CONFIG_BLOBS = "GetConfigBlobs";
        protected const string FUNCTION_NAME_GET_OPTMIZED_APP_IMAGES = "GetAppImages";
        protected const string FUNCTION_NAME_GET_SCHEMA_ID = "GetSchemaID";
        protected const string FUNCTION_NAME_GET_USER_ID = "GetUserID";

        //action params
        protected const string ACTION_PARAM_NAME_BASE64_RESULT = "base64Result";
        /// <summary>
        /// Parameter names a card function's configuration may list; `IsFunctionParamAddingNeeded`
        /// compares configured names against these exact strings.
        /// </summary>
        protected const string ACTION_PARAM_NAME_ACTION = "action";
        protected const string ACTION_PARAM_NAME_FILE_NAME = "fileName";
        /// <summary>
        /// Prefix, not a full name: any configured name starting with it enables all four GPS
        /// parameters.
        /// </summary>
        protected const string ACTION_PARAM_NAME_GPS_PREFIX = "gPS_";
        protected const string ACTION_PARAM_NAME_DEVICE_ID = "deviceID";
        protected const string ACTION_PARAM_NAME_PAGE_NAME = "pageName";
        protected const string ACTION_PARAM_NAME_FIELD_NAME = "fieldName";

        //additional params
        protected const string PAGE_NAME_GPS = "AldeLinCoordinate";

        /// <summary>
        /// One shared static page descriptor for offline modifications, typed as a list/card page.
        /// </summary>
        protected static readonly Page __OfflineCockpitPage = new Page("AldeLinOfflineModification") { Type = PageType.ListCard };

        /// <summary>
        /// Created per instance in the constructor and released by `Destroy`.
        /// </summary>
        protected AldeLinServiceCaller _AldeLinServiceCaller;
        protected LicenseServiceCaller _LicenseServiceCaller;
        protected LoginConfiguration _LoginConfig;

        /// <summary>
        /// Bearer token for O365 auth; `CallWebService&lt;T&gt;` passes it only when the login uses
        /// O365 auth, and it can be replaced after construction.
        /// </summary>
        public string O365Token { get; set; }
        public string ServerLocaleId { get; private set; }
        /// <summary>
        /// Derived `CreateWebServiceUrl` and `CreateAdditionalWebServiceUrls` are called from here,
        /// before the derived constructor body runs, so they can rely only on their arguments and
        /// base fields.
        /// </summary>
        public NAVProtocolCallerBase(LoginConfiguration loginConfig, O365AuthResult o365AuthResult, string serverLocaleId)
        {
            _LoginConfig = loginConfig;
            _AldeLinServiceCaller = new AldeLinServiceCaller(loginConfig);
            _LicenseServiceCaller = new LicenseServiceCaller(loginConfig.IsConnectionReuseDisabled);
            O365Token = o365AuthResult == null ? null : o365AuthResult.Token;

            var webServiceURLBase = string.Format("{0}{1}/{2}/", loginConfig.SSL ? "https://" : "http://", Uri.EscapeUriString(loginConfig.Server), Uri.EscapeUriString(loginConfig.Instance));
            _WebServiceURL = CreateWebServiceUrl(webServiceURLBase, loginConfig);
            CreateAdditionalWebServiceUrls(webServiceURLBase, loginConfig);
            // The tenant is data-escaped because it becomes a query value; without a tenant
            // `_TenantUrlPart` stays empty.
            if (!string.IsNullOrEmpty(loginConfig.Tenant))
                _TenantUrlPart = string.Format("Tenant={0}", Uri.EscapeDataString(loginConfig.Tenant));
            if (!String.IsNullOrEmpty(serverLocaleId))
            {
                ServerLocaleId = serverLocaleId;
                AddServerLocaleIdToHeaderParams();
            }
        }

        /// <summary>
        /// Writes the locale into the shared header map and returns false when there is no locale,
        /// which lets `SetServerLocaleId` tell set from clear.
        /// </summary>
        private bool AddServerLocaleIdToHeaderParams()
        {
            if (String.IsNullOrEmpty(ServerLocaleId))
                return false;

            _BaseHttpHeaderParams["Accept-Language"] = ServerLocaleId;
            return true;
        }

        /// <summary>
        /// Passing null or empty removes `Accept-Language` so later requests fall back to the
        /// server default instead of keeping a stale locale.
        /// </summary>
        public void SetServerLocaleId(string localeId)
        {
            ServerLocaleId = localeId;
            if (!AddServerLocaleIdToHeaderParams())
                _BaseHttpHeaderParams.Remove("Accept-Language");
        }

        /// <summary>
        /// Built once in the constructor from `CreateWebServiceUrl`.
        /// </summary>
        protected string _WebServiceURL;
        /// <summary>
        /// Hook for subclasses needing more endpoints than `_WebServiceURL`; the base does nothing.
        /// </summary>
        protected virtual void CreateAdditionalWebServiceUrls(string webServiceURLBase, LoginConfiguration loginConfig)
        {
        }

        /// <summary>
        /// Forwarded to `AldeLinServiceCaller.CallWebService` to decide whether the text result is
        /// traced.
        /// </summary>
        protected abstract bool IsTextResultTraingNeeded { get; }
        protected abstract string CreateWebServiceUrl(string webServiceURLBase, LoginConfiguration loginConfig);
        /// <summary>
        /// Headers sent with every request; the constructor and `SetServerLocaleId` keep its
        /// `Accept-Language` entry in step with `ServerLocaleId`.
        /// </summary>
        protected Dictionary<string, string> _BaseHttpHeaderParams = new Dictionary<string, string>();

        /// <summary>
        /// String variant: adapts `AldeLinServiceCaller.CallWebService` to the shared signature by
        /// adding the trace flag.
        /// </summary>
        public string CallWebService(ServiceCallerParam par)
        {
            return CallWebService<string>((par2, isO365Auth, o365Token, convertWebException) =>
           {
               return _AldeLinServiceCaller.CallWebService(par2, isO365Auth, o365Token, convertWebException, IsTextResultTraingNeeded);
           }, par);
        }

        /// <summary>
        /// Streaming variant; the caller owns and must dispose the returned reader.
        /// </summary>
        public StreamReader CallWebServiceReader(ServiceCallerParam par)
        {
            return CallWebService(_AldeLinServiceCaller.CallWebServiceReader, par);
        }

        /// <summary>
        /// Single place where auth details are attached to a call: the O365 flag, the token only
        /// under O365, and this instance's `ConvertWebException` so the lower layer maps errors
        /// with protocol-specific rules.
        /// </summary>
        private T CallWebService<T>(Func<ServiceCallerParam, bool, string, Func<Exception, bool, bool, Exception>, T> callFunction, ServiceCallerParam par)
        {
            return callFunction(par, _LoginConfig.IsO365Auth, _LoginConfig.IsO365Auth ? this.O365Token : null, ConvertWebException);
        }

        /// <summary>
        /// Protocol-specific mapping; implementations are expected to call the static overload with
        /// their own status-code handler.
        /// </summary>
        public abstract Exception ConvertWebException(Exception exception, bool isO365Auth, bool isCardAction);

        /// <summary>
        /// Returns a mapped exception for web errors but throws for everything else, so callers
        /// must handle both paths.
        /// </summary>
        protected static Exception ConvertWebException(Exception exception, bool convertMessage, bool isO365Auth, bool isCardAction, Func<WebException, HttpStatusCode, bool, bool, bool, Exception> handleHttpErrorStatusCode)
        {
            // Only the first inner exception of an aggregate is examined; the others are dropped.
            if (exception is AggregateException)
            {
                var e = exception as AggregateException;
                exception = e.InnerExceptions[0];
            }

            if (exception is WebException)
            {
                WebException exc = (WebException)exception;

                // DNS and connect failures are reported as timeouts so callers treat them as
                // "server unreachable".
                if (exc.Status == WebExceptionStatus.NameResolutionFailure || exc.Status == WebExceptionStatus.ConnectFailure)
                {
                    return new RequestTimeoutException(exception);
                }

                // No response at all: if the device has a network it is a timeout, otherwise a
                // `WebException` carrying the localized no-connection text.
                if (exc.Response == null)
                {
                    if (MNPlatform.Inst.IsNetworkAvailable())
                        return new RequestTimeoutException(exc);
                    else
                        return new WebException(Strings.NO_CONNECTION_TEXT, exc);
                }

                // The response may be the platform's `IHttpWebResponse` wrapper or a plain
                // `HttpWebResponse`; any other response type would fail the cast.
                HttpStatusCode statusCode;
                if (exc.Response is IHttpWebResponse)
                {
                    statusCode = ((IHttpWebResponse)exc.Response).StatusCode;
                }
                else
                {
                    HttpWebResponse httpWebResponse = (HttpWebResponse)exc.Response;
                    statusCode = httpWebResponse.StatusCode;
                }
                // Only here does a real HTTP status reach the subclass handler, together with the
                // original exception so it can read the body.
                return handleHttpErrorStatusCode(exc, statusCode, convertMessage, isO365Auth, isCardAction);
            }
            else if (exception is RequestTimeoutException)
            {
                // Timeouts already in the expected form pass through unchanged by rethrowing.
                throw exception;
            }
            else
            {
                // Any other exception is replaced by a plain `Exception` carrying the inner
                // message when present, so the original type and stack are not kept.
                string message = exception.Message;
                if (exception.InnerException != null && !string.IsNullOrEmpty(exception.InnerException.Message))
                {
                    message = exception.InnerException.Message;
                }
                
                throw new Exception(message);
            }
        }

        /// <summary>
        /// Reads the fault body once and classifies it. Returned exceptions are ordinary results;
        /// thrown ones (O365, protocol mismatch, extension auth) must abort the call. `errorParser`
        /// may return null, in which case the whole body becomes the message.
        /// </summary>
        protected static Exception ConvertWebExceptionByResponseString(WebException webException, bool convertMessage, bool isO365Auth, Func<string, string> errorParser)
        {
            string responseString = GetResponseString(webException);

            // An empty body leaves only the headers: under O365 a `NAV-Error` header mentioning
            // SAML or JWT means the token was rejected.
            if (string.IsNullOrEmpty(responseString))
            {
                if (isO365Auth)
                {
                    var navErrorHeader = webException.Response.Headers["NAV-Error"];
                    if (navErrorHeader != null)
                    {
                        if (navErrorHeader.Contains("SAML") || navErrorHeader.Contains("JWT"))
                        {
                            throw new O365AuthenticationFailedException();
                        }
                    }
                }

                return webException;
            }
            // With `convertMessage` false none of the substring checks run and the body goes
            // straight to `errorParser`.
            if (convertMessage)
            {
                // The AldeLinFunctions check runs before the O365 and protocol checks, so a fault
                // naming that function always turns into an InvalidCompanyException.
                if (responseString.Contains(ERROR_ALDELIN_FUNCTION))
                {
                    return new InvalidCompanyException(new AldeLinException(FaultParser.Parse(responseString), webException));
                }
                else if (isO365Auth)
                {
                    if (responseString.Contains(ERROR_MESSAGE_HTTP_401_AUTHENTICATION_ERROR) || responseString.Contains(ERROR_MESSAGE_TOKEN_EXPIRED))
                    {
                        throw new O365AuthenticationFailedException();
                    }
                }

                // SOAP expected means the client spoke OData, hence `false`; the OData v4 case
                // below passes `true`.
                if (responseString.Contains(ERROR_SOAP_PROTOCOL_EXPECTED))
                {
                    throw new NAVProtocolMismatchException(false, webException);
                }
                else if (responseString.Contains(ERROR_ODATA_V4_PROTOCOL_EXPECTED))
                {
                    throw new NAVProtocolMismatchException(true, webException);
                }
                else if (responseString.Contains(ERROR_EXTENSION_AUTHENTICATION))
                {
                    throw new WebException(ERROR_EXTENSION_AUTHENTICATION, webException);
                }
            }
            // Parsing can fail on unexpected bodies; `HtmlException` is left to propagate, while
            // any other parser error falls back to the web exception's own message.
            try
            {
                AldeLinException aldeLinEx = new AldeLinException(errorParser(responseString) ?? responseString, webException);

                // Both card checks use regex patterns from per-login settings with built-in
                // defaults; they run only when a session exists.
                if (convertMessage && SessionManager.Instance != null)
                {
                    // The default "does not exist." is a regex, so its dot matches any character.
                    if (CheckExceptionMessage(SessionManager.Instance.SettingsByLogin.LoadSetting("UpMessagePartDoesNotExists", "does not exist."), aldeLinEx.Message))
                    {
                        return new CardNotFoundException(aldeLinEx);
                    }
                    else if (CheckExceptionMessage(SessionManager.Instance.SettingsByLogin.LoadSetting("UpMessagePartOtherUser", ERROR_MESSAGE_PART_OTHER_USER_HAS_MODIFIED), aldeLinEx.Message))
                    {
                        return new CardModifiedException(aldeLinEx);
                    }
                }
                return aldeLinEx;
            }
            catch (HtmlException)
            {
                // Rethrown as is so an HTML error page reaches the caller instead of being folded
                // into `AldeLinException`.
                throw;
            }
            catch
            {
                return new AldeLinException(webException.Message, webException);
            }
        }

        /// <summary>
        /// Reads the whole response body as UTF-8 and logs it as an error before returning; the
        /// stream is disposed afterwards, and a missing `Response` would throw here.
        /// </summary>
        protected static string GetResponseString(WebException webException)
        {
            string responseString = null;
            using (var stream = webException.Response.GetResponseStream())
            {
                responseString = new StreamReader(stream, Encoding.UTF8).ReadToEnd();
            }

            Trace.LogError("ResponseErrorString: " + responseString);
            return responseString;
        }

        /// <summary>
        /// A new `Regex` is compiled on each call, and an invalid pattern from settings throws
        /// `ArgumentException`.
        /// </summary>
        private static bool CheckExceptionMessage(string regex, string message)
        {
            var reg = new Regex(regex);
            var match = reg.Match(message);
            // Group 0 is the whole match and always exists, so this is true only when the pattern
            // matched a non-empty substring; a pattern that only matches empty text counts as no
            // match.
            return match.Groups.Count > 0 && match.Groups[0].Length > 0;
        }

        /// <summary>
        /// Change-log creation times use the same text form as date-time field values, so the
        /// server parses them like card data.
        /// </summary>
        protected static string ConvertCreationTimeToString(DateTime time)
        {
            return AldeLin.Card.FieldValues.DateTimeFieldValue.DateToRealValue(time);
        }

        /// <summary>
        /// Parameters for fetching the configuration; the writer decides the wire format, while the
        /// names and order are fixed here.
        /// </summary>
        protected void CreateGetConfigurationContent(string lastQueryId, string deviceId, string schemaVersion, bool isOffline, bool isAutoOfflineOnline, string username, string flowFilters, string offlinePagesSyncDate, int functionVersion, INAVMessageParamWriter writer)
        {
            writer.Write("_UserName", username);
            writer.Write("_LanguageCode", _LoginConfig.Language);

            writer.Write("_PrevQueryID", lastQueryId);
            writer.Write("_DeviceID", deviceId);
            writer.Write("_SchemaID", schemaVersion);

            // Online state code: online gives 1, offline gives -1, and offline with auto
            // offline/online switching gives -2.
            writer.Write("_IsOnLine", isOffline ? (isAutoOfflineOnline ? -2 : -1) : 1);

            // Flow filters and sync dates are free text, so they are written encoded.
            writer.Write("_SaveFlowFilters", flowFilters, true);

            // `_LastSynchDateTimes` is sent only when the server function version is 4 or higher,
            // e.g. version 3 omits it.
            if (functionVersion >= 4)
            {
                writer.Write("_LastSynchDateTimes", offlinePagesSyncDate, true);
            }
        }

        /// <summary>
        /// Smaller variant of the configuration request with no language, online state or filters.
        /// </summary>
        protected void CreateCheckConfigurationContent(string lastQueryId, string deviceId, string schemaVersion, string username, INAVMessageParamWriter writer)
        {
            writer.Write("_UserName", username);
            writer.Write("_PrevQueryID", lastQueryId);
            writer.Write("_DeviceID", deviceId);
            writer.Write("_SchemaID", schemaVersion);
        }

        /// <summary>
        /// Small writers so the page, field and device parameter names stay the same across every
        /// request type.
        /// </summary>
        private static void AddPageAndFieldNameParams(string pageName, string fieldName, INAVMessageParamWriter writer)
        {
            AddPageNameParam(pageName, writer);
            AddFieldNameParam(fieldName, writer);
        }
        private static void AddPageNameParam(string pageName, INAVMessageParamWriter writer)
        {
            writer.Write(ACTION_PARAM_NAME_PAGE_NAME, pageName);
        }
        private static void AddFieldNameParam(string fieldName, INAVMessageParamWriter writer)
        {
            writer.Write(ACTION_PARAM_NAME_FIELD_NAME, fieldName);
        }
        private static void AddDeviceIdParam(string deviceId, INAVMessageParamWriter writer)
        {
            writer.Write(ACTION_PARAM_NAME_DEVICE_ID, deviceId);
        }
        /// <summary>
        /// Function-call GPS names use the lowercase "gPS_" prefix; change-log GPS values use
        /// "GPS_" instead.
        /// </summary>
        private static void AddGPSParams(GPSTrackingPosition gps, INAVMessageParamWriter writer)
        {
            writer.Write("gPS_Latitude", DecimalFieldValue.DoubleToRealValue(gps.Latitude));
            writer.Write("gPS_Longitude", DecimalFieldValue.DoubleToRealValue(gps.Longitude));
            writer.Write("gPS_Precision", DecimalFieldValue.DoubleToRealValue(gps.Accuracy));
            writer.Write("gPS_DateTime", DateTimeFieldValue.DateToRealValue(gps.Time));
        }
        /// <summary>
        /// Writes a card function's parameters. `configuredParamNames` null means a card without
        /// parameter configuration and every group is written; otherwise each group is written only
        /// when configured. The added flags stop device, page and field names from being written
        /// twice.
        /// </summary>
        protected static void CreateFunctionContent(string pageName, string fieldName, string key, IList<FieldAndValue> parameters, bool hasRetrieveValue, string deviceId, GPSTrackingPosition gps, List<string> configuredParamNames, INAVMessageParamWriter writer)
        {
            var deviceIdAdded = false;
            var pageAndFieldNameAdded = false;
            // `General` has no matching name in `IsFunctionParamAddingNeeded`, so this block runs
            // only when `configuredParamNames` is null.
            if (IsFunctionParamAddingNeeded(configuredParamNames, FunctionParamTypes.General))
            {
                writer.Write("key", key);
                AddPageAndFieldNameParams(pageName, fieldName, writer);
                pageAndFieldNameAdded = true;

                AddDeviceIdParam(deviceId, writer);
                deviceIdAdded = true;
            }

            // GPS is optional: with no position nothing is written even if configured.
            if (gps != null && IsFunctionParamAddingNeeded(configuredParamNames, FunctionParamTypes.Gps))
            {
                AddGPSParams(gps, writer);
            }

            // User parameters are filtered and ordered by the configured names when present.
            if (parameters != null)
            {
                foreach (var fieldAndValue in SelectFunctionParameters(configuredParamNames, parameters))
                {
                    // The field name with its first letter lowercased becomes the parameter name,
                    // e.g. "Quantity" becomes "quantity"; an empty field name would throw here.
                    string paramName = fieldAndValue.Field.Name.Substring(0, 1).ToLower() + fieldAndValue.Field.Name.Substring(1);
                    writer.Write(paramName, fieldAndValue.Value, true);
                }
            }

            // Functions that return a value need empty `base64Result` and `fileName` slots for the
            // server to fill.
            if (hasRetrieveValue)
            {
                if (IsFunctionParamAddingNeeded(configuredParamNames, FunctionParamTypes.Base64Result))
                    writer.Write(ACTION_PARAM_NAME_BASE64_RESULT, "");

                if (IsFunctionParamAddingNeeded(configuredParamNames, FunctionParamTypes.FileName))
                    writer.Write(ACTION_PARAM_NAME_FILE_NAME, "");
            }

            // These three fallbacks apply when the general block was skipped but the names were
            // configured individually.
            if (IsFunctionParamAddingNeeded(configuredParamNames, FunctionParamTypes.DeviceId) && !deviceIdAdded)
            {
                AddDeviceIdParam(deviceId, writer);
            }

            if (IsFunctionParamAddingNeeded(configuredParamNames, FunctionParamTypes.PageName) && !pageAndFieldNameAdded)
            {
                AddPageNameParam(pageName, writer);
            }
            if (IsFunctionParamAddingNeeded(configuredParamNames, FunctionParamTypes.FieldName) && !pageAndFieldNameAdded)
            {
                AddFieldNameParam(fieldName, writer);
            }

        }

        /// <summary>
        /// Report parameters; `addParamsOnly` leaves out the metadata and result slots so only
        /// filter values are written.
        /// </summary>
        protected static void CreateReportContent(Page page, string fieldName, IList<FilterCriteriaCommon> filters, string deviceId, GPSTrackingPosition gps, bool addParamsOnly, IList<string> paramNames, INAVMessageParamWriter writer)
        {
            if (!addParamsOnly)
            {
                AddPageAndFieldNameParams(page.Name, fieldName, writer);

                AddDeviceIdParam(deviceId, writer);

                if (gps != null)
                {
                    AddGPSParams(gps, writer);
                }
            }

            // `filters` must not be null; `paramNames` null accepts every filter, otherwise only
            // filters whose field name is listed, and a null value is sent as an empty string.
            foreach (var filter in filters)
            {
                if (paramNames == null || paramNames.Contains(filter.FieldName))
                    writer.Write(filter.FieldName, filter.Value ?? "", true);
            }
            if (!addParamsOnly)
            {
                writer.Write(ACTION_PARAM_NAME_BASE64_RESULT, "");
                writer.Write(ACTION_PARAM_NAME_FILE_NAME, "");
            }
        }

        /// <summary>
        /// Blob function parameters; content and file name are sent only in IMP mode, while other
        /// modes send empty slots for the server to fill.
        /// </summary>
        protected static void CreateBlobFunctionContent(string pageName, string fieldName, string key, FunctionExecuter.BlobFunctionMode mode, string content, string fileName, string deviceId, GPSTrackingPosition gps, IList<string> configuredParamNames, INAVMessageParamWriter writer)
        {
            var deviceIdAdded = false;
            if (IsFunctionParamAddingNeeded(configuredParamNames, FunctionParamTypes.General))
            {
                writer.Write("key", key);
                AddPageAndFieldNameParams(pageName, fieldName, writer);
                AddDeviceIdParam(deviceId, writer);
                deviceIdAdded = true;
            }

            if (IsFunctionParamAddingNeeded(configuredParamNames, FunctionParamTypes.Mode))
            {
                writer.Write(ACTION_PARAM_NAME_ACTION, mode.ToString());
            }

            if (gps != null && IsFunctionParamAddingNeeded(configuredParamNames, FunctionParamTypes.Gps))
            {
                AddGPSParams(gps, writer);
            }

            // Empty content in IMP mode also produces an empty slot, the same as non-import modes.
            if (IsFunctionParamAddingNeeded(configuredParamNames, FunctionParamTypes.Base64Result))
            {
                if (string.IsNullOrEmpty(content) == false && mode == FunctionExecuter.BlobFunctionMode.IMP)
                    writer.Write(ACTION_PARAM_NAME_BASE64_RESULT, content);
                else
                    writer.Write(ACTION_PARAM_NAME_BASE64_RESULT, "");
            }

            // The file name is written encoded only when a real name is uploaded; empty
            // placeholders need no encoding.
            if (IsFunctionParamAddingNeeded(configuredParamNames, FunctionParamTypes.FileName))
            {
                if (!string.IsNullOrEmpty(fileName) && mode == FunctionExecuter.BlobFunctionMode.IMP)
                    writer.Write(ACTION_PARAM_NAME_FILE_NAME, fileName, true);
                else
                    writer.Write(ACTION_PARAM_NAME_FILE_NAME, "");
            }

            if (IsFunctionParamAddingNeeded(configuredParamNames, FunctionParamTypes.DeviceId) && !deviceIdAdded)
            {
                AddDeviceIdParam(deviceId, writer);
            }
        }

        /// <summary>
        /// Decides for one parameter group whether it is written, by matching configured names
        /// exactly except GPS, which matches by prefix.
        /// </summary>
        protected static bool IsFunctionParamAddingNeeded(IList<string> configuredParamNames, FunctionParamTypes functionParamType)
        {
            //for compatibility with old cards without param configuration we must add all parameters
            if (configuredParamNames == null)
                return true;

            // Matching is case-sensitive: "DeviceID" would not enable the `deviceID` group.
            foreach (var configuredParamName in configuredParamNames)
            {
                if (functionParamType == FunctionParamTypes.Mode && configuredParamName == ACTION_PARAM_NAME_ACTION)
                    return true;

                if (functionParamType == FunctionParamTypes.Base64Result && configuredParamName == ACTION_PARAM_NAME_BASE64_RESULT)
                    return true;

                if (functionParamType == FunctionParamTypes.FileName && configuredParamName == ACTION_PARAM_NAME_FILE_NAME)
                    return true;

                if (functionParamType == FunctionParamTypes.Gps && configuredParamName.StartsWith(ACTION_PARAM_NAME_GPS_PREFIX))
                    return true;

                if (functionParamType == FunctionParamTypes.DeviceId && configuredParamName == ACTION_PARAM_NAME_DEVICE_ID)
                    return true;

                if (functionParamType == FunctionParamTypes.PageName && configuredParamName == ACTION_PARAM_NAME_PAGE_NAME)
                    return true;

                if (functionParamType == FunctionParamTypes.FieldName && configuredParamName == ACTION_PARAM_NAME_FIELD_NAME)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Keeps only the actual parameters whose names appear in the configuration, ignoring case,
        /// in configured order; unmatched names are skipped.
        /// </summary>
        private static IList<FieldAndValue> SelectFunctionParameters(IList<string> configuredParamNames, IList<FieldAndValue> actualparameters)
        {
            //for compatibility with old cards without param configuration we must add all parameters
            if (configuredParamNames == null)
                return actualparameters;

            var result = new List<FieldAndValue>();
            // Order comes from the outer loop, so configured ["B","A"] against actual [A,B] gives
            // [B,A].
            foreach (var pn in configuredParamNames.Select((pn) => pn.ToLower()))
            {
                foreach (var act in actualparameters)
                {
                    if (act.Field.Name.ToLower() == pn)
                    {
                        result.Add(act);

                        // Stops early once every actual parameter has been matched, skipping the
                        // remaining configured names.
                        if (result.Count == actualparameters.Count)
                            return result;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Runs one function call in one of two ways: with a return value the response is streamed
        /// into a file, otherwise the text response goes to `parseFunc`.
        /// </summary>
        protected FunctionResult CallWebServiceFunction(bool hasRetrieveValue, string filePath, ServerCallType callType, HttpCallParams httpCallParams, Func<StreamReader, Stream, string> parseAndSaveBlobFunc, Func<string, FunctionResult> parseFunc)
        {
            var result = new FunctionResult();
            result.FilePath = filePath;
            // Without a given path a temp file is created; the file is opened write-new and filled
            // by `parseAndSaveBlobFunc`, which returns the file name.
            if (hasRetrieveValue)
            {
                if (result.FilePath == null)
                    result.FilePath = MNPlatform.Inst.CreateFileHelper(null).GetTempFilePath();
                using (Stream file = MNPlatform.Inst.SystemFileHelper.OpenFile(result.FilePath, MNFileAccess.WriteNew))
                {
                    using (StreamReader responseReader = CallWebServiceReader(new ServiceCallerParam(callType, httpCallParams, true)))
                    {
                        result.FileName = parseAndSaveBlobFunc(responseReader, file);
                    }
                }
            }
            else
            {
                // The result is replaced by the parsed result here, so `filePath` is not carried
                // into it in this branch.
                string response = CallWebService(new ServiceCallerParam(callType, httpCallParams, true));
                result = parseFunc(response);
            }

            return result;
        }

        /// <summary>
        /// Sort order upload: `ascending` is sent as 1 or 0 rather than a boolean.
        /// </summary>
        protected void CreateUploadUserKeySelectionContent(int pageNo, int keyNo, bool ascending, INAVMessageParamWriter writer)
        {
            writer.Write("page_No", pageNo);
            writer.Write("key_No", keyNo);
            writer.Write("ascending", ascending ? 1 : 0);
        }

        /// <summary>
        /// `filterText` holds the real filter and `filterTextVV` the text shown to the user; both
        /// are encoded.
        /// </summary>
        protected void CreateUploadFlowFilterItemContent(string pageName, string fieldName, string realValue, string visibleValue, INAVMessageParamWriter writer)
        {
            writer.Write(ACTION_PARAM_NAME_PAGE_NAME, pageName);
            writer.Write(ACTION_PARAM_NAME_FIELD_NAME, fieldName);
            writer.Write("filterText", realValue, true);
            writer.Write("filterTextVV", visibleValue, true);
        }

        /// <summary>
        /// The empty `base64Result` is the slot the server fills with the template.
        /// </summary>
        protected void CreateGetJSTemplateContent(string pageName, INAVMessageParamWriter writer)
        {
            writer.Write("serviceName", pageName);
            writer.Write(ACTION_PARAM_NAME_BASE64_RESULT, "");
        }

        /// <summary>
        /// `addResult` adds the empty `files` slot for the returned images.
        /// </summary>
        protected void CreateGetAppImageContent(string requestedImages, bool addResult, INAVMessageParamWriter writer)
        {
            writer.Write("requestedImages", requestedImages);
            if (addResult)
                writer.Write("files", "");
        }
        /// <summary>
        /// Saves every file in a multi-file response, renaming each via
        /// `GetFileNameForSaveAppImages`.
        /// </summary>
        protected static void SaveAppImages(StreamReader stream, Func<string, string> getImageNameWithSize)
        {
            MultipleFileDataParser.SaveOptimizedFiles(stream, (fileName) => GetFileNameForSaveAppImages(getImageNameWithSize, fileName));
        }

        /// <summary>
        /// Calling `getImageNameWithSize` with an empty name yields the bare size marker, which is
        /// then removed from each file name.
        /// </summary>
        protected static string GetFileNameForSaveAppImages(Func<string, string> getImageNameWithSize, string fileName)
        {
            // Example: if this returns "_2x", "logo_2x.png" is saved as "logo.png"; an empty
            // marker keeps names as they are.
            var strToReplace = getImageNameWithSize(string.Empty);
            if (strToReplace.Length == 0)
                return fileName;

            return fileName.Replace(strToReplace, string.Empty);
        }

        /// <summary>
        /// Same shape as the app image request but keyed `requestedBlobs`.
        /// </summary>
        protected void CreateGetConfigBlobsContent(string requestedImages, bool addResult, INAVMessageParamWriter writer)
        {
            writer.Write("requestedBlobs", requestedImages);
            if (addResult)
                writer.Write("files", "");
        }

        /// <summary>
        /// Truncates to 250 characters before encoding, so entities such as "&amp;amp;" can make
        /// the result longer than 250.
        /// </summary>
        protected static string EncodeAndTruncateText(string value)
        {
            return XmlHelper.EncodeString(StringHelper.Truncate(value, 250));
        }
        protected static string TruncateText(string value)
        {
            return StringHelper.Truncate(value, 250);
        }

        /// <summary>
        /// Device, creation time and entry ID together identify a change-log entry; also used alone
        /// by checkout and revert style calls.
        /// </summary>
        protected static void CreateUploadChangeLogIdContent(UploadChangeLogInfo info, INAVMessageParamWriter writer)
        {
            writer.Write("Device_ID", info.DeviceId);
            writer.Write("Created_DateTime", ConvertCreationTimeToString(info.CreationTime));
            writer.Write("Entry_ID", info.ChangeLogId);
        }

        /// <summary>
        /// Full change-log entry. `info.Id` must have a value, and so must `ParentId` whenever
        /// `ParentPageName` is set, because `.Value` is read directly.
        /// </summary>
        protected static void CreateUploadChangeLogInfoContent(UploadChangeLogInfo info, INAVMessageParamWriter writer, string key, string parentKey)
        {
            writer.Write("Query_ID", info.QueryId);

            writer.Write("Service_Name", info.PageName);

            CreateUploadChangeLogIdContent(info, writer);
            writer.Write("Offline_ID", info.Id.Value);

            writer.Write("Status", info.Status.ToString());

            // An explicit key overrides the one stored in `info`; see `WriteChangeLogKey`.
            WriteChangeLogKey(info.Key, key, "WS_Key", writer);

            writer.Write("Operation", info.Type.ToString());
            writer.Write("Client_First_Line", TruncateText(info.FirstLine), true);
            writer.Write("Client_Second_Line", TruncateText(info.SecondLine), true);

            // Parent fields are sent as a group only for entries that belong to a parent page.
            if (info.ParentPageName != null)
            {
                writer.Write("Parent_Service_Name", info.ParentPageName);
                WriteChangeLogKey(info.ParentKey, parentKey, "Parent_WS_Key", writer);
                writer.Write("Parent_Field_Name", info.ParentFieldName);
                writer.Write("Parent_Offline_ID", info.ParentId.Value);
                writer.Write("Parent_Relation_No", info.ParentRelationNo);
            }
            writer.Write("Error_Type", info.ErrorType.ToString());
            // The error message is optional; when empty the tag is left out entirely.
            if (!string.IsNullOrEmpty(info.ErrorMessage))
            {
                writer.Write("Error_Message", TruncateText(info.ErrorMessage), true);
            }
        }

        /// <summary>
        /// Picks the explicit key first, then the stored one; when both are null no tag is written
        /// at all.
        /// </summary>
        private static void WriteChangeLogKey(string keyFromInfo, string keySpecified, string tagName, INAVMessageParamWriter writer)
        {
            string key;
            if (keySpecified != null)
            {
                key = keySpecified;
            }
            else if (keyFromInfo != null)
            {
                key = keyFromInfo;
            }
            else
            {
                return;
            }
            writer.Write(tagName, key);
        }

        /// <summary>
        /// Partial update of an entry: `Key` only when asked, state fields only when
        /// `stateUploadNeeded`.
        /// </summary>
        protected static void CreateUploadChangeLogInfoUpdateContent(string key, bool isKeyNeeded, string cardKey, CLStatus status, CLErrorType errorType, string errorMessage, string firstLine, string secondLine, IList<ChangeLogModifiedValue> parameters, bool stateUploadNeeded, INAVMessageParamWriter writer)
        {
            if (isKeyNeeded)
                writer.Write("Key", key);

            if (stateUploadNeeded)
            {
                writer.Write("Status", status.ToString());
                writer.Write("Error_Type", errorType.ToString());
                writer.Write("Error_Message", TruncateText(errorMessage ?? string.Empty), true);
                if (cardKey != null)
                    writer.Write("WS_Key", cardKey);
            }
            // The client display lines are refreshed when the state changes or any field values
            // change.
            if (stateUploadNeeded || (parameters != null && parameters.Count > 0))
            {
                writer.Write("Client_First_Line", TruncateText(firstLine), true);
                writer.Write("Client_Second_Line", TruncateText(secondLine), true);
            }
        }

        /// <summary>
        /// Merges field changes with GPS and metadata values. The order is parameters, then GPS,
        /// then metadata. With nothing extra the same `parameters` instance is returned; with
        /// nothing at all the result can be null.
        /// </summary>
        protected static IList<ChangeLogModifiedValue> CollectUploadChangeLogInfoModValues(string pageName, string deviceId, IList<ChangeLogModifiedValue> parameters, GPSTrackingPosition gpsPosition, List<FunctionParamTypes> metaDataFunctionParams)
        {
            List<ChangeLogModifiedValue> gpsModifiedValues = null;
            if (gpsPosition != null)
            {
                gpsModifiedValues = CreateUploadChangeLogInfoGPSModifiedValues(gpsPosition);
            }

            // A non-empty type list yields a non-null list even if none of its types is page,
            // field or device, which still forces a merged copy below.
            List<ChangeLogModifiedValue> metadatamodifiedValues = null;
            if (metaDataFunctionParams != null && metaDataFunctionParams.Count > 0)
            {
                metadatamodifiedValues = new List<ChangeLogModifiedValue>();

                foreach (var fpType in metaDataFunctionParams)
                {
                    if (fpType == FunctionParamTypes.PageName)
                    {
                        metadatamodifiedValues.Add(CreateUploadChangeLogInfoModifiedValue(ACTION_PARAM_NAME_PAGE_NAME, pageName));
                    }
                    else if (fpType == FunctionParamTypes.FieldName)
                    {
                        // The field name comes from the first change, so `parameters` must be
                        // non-empty when `FieldName` is requested.
                        metadatamodifiedValues.Add(CreateUploadChangeLogInfoModifiedValue(ACTION_PARAM_NAME_FIELD_NAME, parameters[0].FieldName));
                    }
                    else if (fpType == FunctionParamTypes.DeviceId)
                    {
                        metadatamodifiedValues.Add(CreateUploadChangeLogInfoModifiedValue(ACTION_PARAM_NAME_DEVICE_ID, deviceId));
                    }
                }
            }

            // A new list is built only when something is appended, so the caller's list is never
            // modified.
            if (parameters != null && parameters.Count > 0)
            {
                if (gpsModifiedValues != null || metadatamodifiedValues != null)
                {
                    List<ChangeLogModifiedValue> result = new List<ChangeLogModifiedValue>(parameters);

                    if (gpsModifiedValues != null)
                    {
                        result.AddRange(gpsModifiedValues);
                    }
                    if (metadatamodifiedValues != null)
                    {
                        result.AddRange(metadatamodifiedValues);
                    }

                    return result;
                }
                else
                {
                    return parameters;
                }
            }
            else
            {
                // No field changes: GPS alone, GPS plus metadata, or metadata alone, which may be
                // null.
                if (gpsModifiedValues != null)
                {
                    if (metadatamodifiedValues != null)
                    {
                        List<ChangeLogModifiedValue> result = new List<ChangeLogModifiedValue>(gpsModifiedValues);
                        result.AddRange(metadatamodifiedValues);
                        return result;
                    }
                    else
                    {
                        return gpsModifiedValues;
                    }
                }
                else
                {
                    return metadatamodifiedValues;
                }
            }
        }

        /// <summary>
        /// The `Key` is written only for entries already uploaded that carry one, and only when the
        /// caller asks for it.
        /// </summary>
        protected static void CreateUploadChangeLogInfoModifiedValueContent(ChangeLogModifiedValue modValue, INAVMessageParamWriter writer, bool keyNeeded)
        {
            if (keyNeeded && modValue is ChangeLogModifiedValueUploaded)
            {
                writer.Write("Key", ((ChangeLogModifiedValueUploaded)modValue).Key);
            }
            writer.Write("Field_Name", modValue.FieldName);
            writer.Write("Original_Value", modValue.OriginalValue, true);
            writer.Write("Original_Visible_Value", TruncateText(modValue.OriginalVisibleValue), true);
            writer.Write("New_Value", modValue.NewValue, true);
            writer.Write("New_Visible_Value", TruncateText(modValue.NewVisibleValue), true);
        }

        /// <summary>
        /// GPS stored as four synthetic changes with empty original and visible values so it
        /// travels in the change-log format.
        /// </summary>
        protected static List<ChangeLogModifiedValue> CreateUploadChangeLogInfoGPSModifiedValues(GPSTrackingPosition gpsPosition)
        {
            return new List<ChangeLogModifiedValue>()
            {
                CreateUploadChangeLogInfoModifiedValue("GPS_Latitude", DecimalFieldValue.DoubleToRealValue(gpsPosition.Latitude)),
                CreateUploadChangeLogInfoModifiedValue("GPS_Longitude", DecimalFieldValue.DoubleToRealValue(gpsPosition.Longitude)),
                CreateUploadChangeLogInfoModifiedValue("GPS_Precision", DecimalFieldValue.DoubleToRealValue(gpsPosition.Accuracy)),
                CreateUploadChangeLogInfoModifiedValue("GPS_DateTime", DateTimeFieldValue.DateToRealValue(gpsPosition.Time))
            };
        }

        /// <summary>
        /// Only `NewValue` is filled; all other text fields are empty strings.
        /// </summary>
        private static ChangeLogModifiedValue CreateUploadChangeLogInfoModifiedValue(string fieldName, string newValue)
        {
            return new ChangeLogModifiedValue()
            {
                FieldName = fieldName,
                OriginalValue = string.Empty,
                OriginalVisibleValue = string.Empty,
                NewValue = newValue,
                NewVisibleValue = string.Empty
            };
        }

        /// <summary>
        /// Standalone position upload; coordinates go through `WriteNumber`, which in the XML
        /// writer is an unencoded write.
        /// </summary>
        protected static void CreateUploadGPSContent(GPSTrackingPosition pos, string deviceId, INAVMessageParamWriter writer)
        {
            writer.Write("DateTime_Created", DateTimeFieldValue.DateToRealValue(pos.Time), true);
            writer.WriteNumber("Latitude", DecimalFieldValue.DoubleToRealValue(pos.Latitude));
            writer.WriteNumber("Longitude", DecimalFieldValue.DoubleToRealValue(pos.Longitude));
            writer.WriteNumber("Precision", DecimalFieldValue.DoubleToRealValue(pos.Accuracy));
            writer.Write("Device_ID", deviceId, true);
        }

        /// <summary>
        /// The envelope is built here and sent to the license service with the same check flag.
        /// </summary>
        public void ValidateLicenseInfo(LicenseInfo licenseInfo, ServerCallType callType, bool isCheck)
        {
            _LicenseServiceCaller.ValidateLicense(CreateLicenseEnvelope(licenseInfo, isCheck), callType, isCheck);
        }

        /// <summary>
        /// Sent in place of the device info when `isLicenseCheck` is true, marking a connection
        /// check.
        /// </summary>
        private const string LICENSE_CONNECTION_CHECK = "CONNECTIONCHECK";

        /// <summary>
        /// Builds the complete SOAP request for `validateLicense3`; every value is XML-encoded
        /// except the check marker, and the platform's `About` data is added.
        /// </summary>
        public static string CreateLicenseEnvelope(LicenseInfo licenseInfo, bool isLicenseCheck)
        {
            StringBuilder envelope = new StringBuilder("<?xml version=\"1.0\" encoding=\"utf-8\"?><soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\"><soap:Body><validateLicense3 xmlns=\"http://tempuri.org/\">");
            envelope.AppendFormat(
                                    "<deviceID>{0}</deviceID>" +
                                    "<userID>{1}</userID>" +
                                    "<server>{2}</server>" +
                                    "<instance>{3}</instance>" +
                                    "<tenant>{4}</tenant>" +
                                    "<company>{5}</company>" +
                                    "<activeDeviceNo>{6}</activeDeviceNo>" +
                                    "<serialNo>{7}</serialNo>" +
                                    "<licenseKey>{8}</licenseKey>" +
                                    "<partnerSerialNo>{9}</partnerSerialNo>" +
                                    "<partnerLicenseKey>{10}</partnerLicenseKey>" +
                                    "<addonVersion>{11}</addonVersion>" +
                                    "<navVersion>{12}</navVersion>" +
                                    "<clientVersion>{13}</clientVersion>" +
                                    "<deviceInfo>{14}</deviceInfo>" +
                                    "<platform>{15}</platform>" +
                                    "<platformVersion>{16}</platformVersion>",
                                     XmlHelper.EncodeString(licenseInfo.DeviceID),
                                     XmlHelper.EncodeString(licenseInfo.UserID),
                                     XmlHelper.EncodeString(licenseInfo.Server),
                                     XmlHelper.EncodeString(licenseInfo.Instance),
                                     XmlHelper.EncodeString(licenseInfo.Tenant),
                                     XmlHelper.EncodeString(licenseInfo.Company),
                                     XmlHelper.EncodeString(licenseInfo.AldeLinLicenseInfo.ActiveDeviceNo),
                                     XmlHelper.EncodeString(licenseInfo.AldeLinLicenseInfo.SerialNo),
                                     XmlHelper.EncodeString(licenseInfo.AldeLinLicenseInfo.LicenseKey),
                                     XmlHelper.EncodeString(licenseInfo.AldeLinLicenseInfo.PartnerSerialNo),
                                     XmlHelper.EncodeString(licenseInfo.AldeLinLicenseInfo.PartnerLicenseKey),
                                     XmlHelper.EncodeString(licenseInfo.AldeLinLicenseInfo.AddonVersion),
                                     XmlHelper.EncodeString(licenseInfo.AldeLinLicenseInfo.NAVVersion),
                                     XmlHelper.EncodeString(MNPlatform.Inst.About.ClientVersion),
                                     isLicenseCheck ? LICENSE_CONNECTION_CHECK : XmlHelper.EncodeString(MNPlatform.Inst.About.DeviceInfo),
                                     XmlHelper.EncodeString(MNPlatform.Inst.About.Platform),
                                     XmlHelper.EncodeString(MNPlatform.Inst.About.PlatformVersion));
            // Closes the method element and then the body and envelope, matching the opening
            // above.
            envelope.Append(CreateEnvelopeEnding("validateLicense3"));
            return envelope.ToString();
        }

        private static string ENVELOPE_ENDING = "</soap:Body></soap:Envelope>";
        /// <summary>
        /// Example: "validateLicense3" gives
        /// "&lt;/validateLicense3&gt;&lt;/soap:Body&gt;&lt;/soap:Envelope&gt;".
        /// </summary>
        public static string CreateEnvelopeEnding(string method)
        {
            return String.Format("</{0}>{1}", method, ENVELOPE_ENDING);
        }

        /// <summary>
        /// Releases the underlying service caller; the license caller is not touched here.
        /// </summary>
        public void Destroy()
        {
            _AldeLinServiceCaller.Destroy();
        }

        /// <summary>
        /// Empty unless a tenant was configured; then it holds "Tenant=" plus the escaped tenant
        /// for subclasses to append to URLs.
        /// </summary>
        protected string _TenantUrlPart = string.Empty;

        /// <summary>
        /// Values are powers of two, but in this code each is passed and compared singly, never
        /// combined.
        /// </summary>
        protected enum FunctionParamTypes
        {
            Mode = 1,
            Gps = 2,
            Base64Result = 4,
            FileName = 8,
            General = 16,
            DeviceId = 32,
            PageName = 64,
            FieldName = 128
        }

        /// <summary>
        /// Output abstraction for request parameters; the `encode` flag says whether the value
        /// needs escaping.
        /// </summary>
        protected interface INAVMessageParamWriter
        {
            void Write(string name, string value);
            void Write(string name, string value, bool encode);
            void WriteNumber(string name, string value);
            void Write(string name, int value);
        }

        /// <summary>
        /// Appends each parameter as "&lt;name&gt;value&lt;/name&gt;" to a shared builder, in call
        /// order; names are never escaped.
        /// </summary>
        protected class NAVMessageParamWriterXml : INAVMessageParamWriter
        {
            private StringBuilder _Envelope;

            public NAVMessageParamWriterXml(StringBuilder envelope)
            {
                _Envelope = envelope;
            }

            /// <summary>
            /// The two-argument overload writes raw; callers use it for values known not to need
            /// escaping.
            /// </summary>
            public void Write(string name, string value)
            {
                Write(name, value, false);
            }

            public void WriteNumber(string name, string value)
            {
                Write(name, value, false);
            }

            /// <summary>
            /// Example: `Write("fileName", "a&amp;b", true)` appends the value encoded by
            /// `XmlHelper.EncodeString`, while `false` appends "a&amp;b" as is.
            /// </summary>
            public void Write(string name, string value, bool encode)
            {
                _Envelope.AppendFormat("<{0}>{1}</{0}>", name, encode ? XmlHelper.EncodeString(value) : value);
            }

            /// <summary>
            /// Integers are formatted by `AppendFormat`, using the current culture.
            /// </summary>
            public void Write(string name, int value)
            {
                _Envelope.AppendFormat("<{0}>{1}</{0}>", name, value);
            }

            /// <summary>
            /// `WriteStart` and `WriteEnd` wrap nested groups and must be called in matching pairs.
            /// </summary>
            public void WriteStart(string name)
            {
                _Envelope.AppendFormat("<{0}>", name);
            }

            public void WriteEnd(string name)
            {
                _Envelope.AppendFormat("</{0}>", name);
            }
        }
    }
}

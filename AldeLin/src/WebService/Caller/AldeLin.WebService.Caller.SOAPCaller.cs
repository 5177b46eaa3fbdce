/*
 * Builds SOAP request envelopes as strings for the client's server operations, sends them through
 * the base class and hands each reply to a matching parser. Each operation follows the same path:
 * CreateEnvelopeBegining opens the envelope and the method element, parameters are appended
 * directly or through NAVMessageParamWriterXml, CreateEnvelopeEnding closes the method, and
 * CreateHttpCallParams derives the URL and headers from the page or codeunit name. Page operations
 * such as ReadMultiple, Create, Update and Delete go to the Page endpoint, while AldeLinFunctions
 * and report calls go to the Codeunit endpoint. The static GetServerFilter family turns client
 * filters into server filter strings, and HandleHttpErrorStatusCode maps HTTP failures to typed
 * exceptions. The constructor adjusts the tenant suffix and base headers that each request built
 * here reuses.
 */
using AldeLin.Card;
using AldeLin.GPSTracking;
using AldeLin.List.Filter;
using AldeLin.Login;
using AldeLin.Model;
using AldeLin.Model.Configuration;
using AldeLin.Model.AldeLinConfiguration;
using AldeLin.Offline;
using AldeLin.Utils;
using AldeLin.WebService.Caller;
using AldeLin.WebService.Exceptions;
using AldeLin.WebService.Parser;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace AldeLin.WebService.Caller
{
    /// <summary>
    /// SOAP implementation of INAVProtocolCaller; members that only make sense for OData are
    /// implemented explicitly and return null or do nothing.
    /// </summary>
    public class SOAPCaller : NAVProtocolCallerBase, INAVProtocolCaller
    {
        /// <summary>
        /// Shared prefix of each request: XML declaration, the Envelope element with its three
        /// namespaces, and an open Body element. CreateEnvelopeBegining appends the method element
        /// after it, and CreateEnvelopeEnding closes what was opened.
        /// </summary>
        private static String ENVELOPE_BEGINING = "<?xml version=\"1.0\" encoding=\"utf-8\"?>" +
                                                  "<soap:Envelope xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" " +
                                                                 "xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" " +
                                                                 "xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\">" +
                                                    "<soap:Body>";
        /// <summary>
        /// Page operation names, used both as the method element in the body and, inside the
        /// Multiple variants, as the element wrapping each record.
        /// </summary>
        private const String METHOD_NAME_CREATION = "Create";
        private const String METHOD_NAME_CREATION_MULTIPLE = "CreateMultiple";
        private const String METHOD_NAME_UPDATE = "Update";
        private const String METHOD_NAME_UPDATE_MULTIPLE = "UpdateMultiple";
        private const String METHOD_NAME_GET_REC_ID_FROM_KEY = "GetRecIdFromKey";
        private const String METHOD_NAME_READ_BY_REC_ID = "ReadByRecId";

        protected override System.Boolean IsTextResultTraingNeeded => true;

        /// <summary>
        /// Runs the base constructor first, so _TenantUrlPart and _BaseHttpHeaderParams already
        /// hold the base values when they are adjusted here.
        /// </summary>
        public SOAPCaller(LoginConfiguration loginConfig, O365AuthResult o365AuthResult, String serverLocaleId) : base(loginConfig, o365AuthResult, serverLocaleId)
        {
            // A non-empty tenant part T becomes "?T" so CalculateUrl can append it straight after
            // the page or codeunit name as a query string; an empty or null part is left alone and
            // adds nothing to URLs.
            if (!String.IsNullOrEmpty(_TenantUrlPart))
            {
                _TenantUrlPart = "?" + _TenantUrlPart;
            }

            // These base headers are copied per request by CalculateHttpHeaderParams, which adds
            // SOAPAction to the copy and leaves these entries untouched.
            _BaseHttpHeaderParams["Content-Type"] = "text/xml;charset=utf-8";
            _BaseHttpHeaderParams["Accept"] = "text/xml";
        }

        /// <summary>
        /// Builds the company-level service root that CalculateUrl extends with "Page/" or
        /// "Codeunit/".
        /// </summary>
        protected override String CreateWebServiceUrl(String webServiceURLBase, LoginConfiguration loginConfig)
        {
            // The company name is escaped as URL data: for base B and company "My Co" the result
            // is B + "WS/My%20Co/". The base is used as given, so it has to end with a slash.
            return String.Format("{0}WS/{1}/", webServiceURLBase, Uri.EscapeDataString(loginConfig.Company));
        }

        /// <summary>
        /// Page URL including the tenant suffix; a null function name selects the Page branch of
        /// CalculateUrl.
        /// </summary>
        private String GetWebServiceURL(String pageName)
        {
            return CalculateUrl(pageName, null, true);
        }

        /// <summary>
        /// pageName is the service name in both branches; functionName only decides whether the URL
        /// path is Page or Codeunit, its text never appears in the URL.
        /// </summary>
        protected String CalculateUrl(String pageName, String functionName, Boolean withTenant)
        {
            String webServiceURLWithTenant;
            // Example: pageName "AldeLinFunctions" with any function name gives _WebServiceURL +
            // "Codeunit/AldeLinFunctions", and with a null function name gives _WebServiceURL +
            // "Page/AldeLinFunctions".
            if (String.IsNullOrEmpty(functionName))
            {
                webServiceURLWithTenant = _WebServiceURL + "Page/" + pageName;
            }
            else
            {
                webServiceURLWithTenant = _WebServiceURL + "Codeunit/" + pageName;
            }
            // CreateHttpCallParams asks for both forms, so the call parameters carry the URL with
            // and without the tenant query.
            if (withTenant)
            {
                return webServiceURLWithTenant + _TenantUrlPart;
            }

            return webServiceURLWithTenant;
        }

        /// <summary>
        /// The SOAPAction header is chosen by the same rule as the URL: no function name means a
        /// page call, otherwise a codeunit call.
        /// </summary>
        protected Dictionary<String, String> CalculateHttpHeaderParams(String pageName, String functionName)
        {
            String soapAction;
            if (String.IsNullOrEmpty(functionName))
            {
                // Page names are lowercased invariantly in the action, matching the lowercased
                // namespace from CreateEnvelopeBegining; "Customer" gives
                // "urn:microsoft-dynamics-schemas/page/customer:ReadMultiple". Each page call
                // built here gets this ReadMultiple action, whatever method the body holds.
                String lowerPageName = StringHelper.ToLowerInvariant(pageName);
                soapAction = String.Format("urn:microsoft-dynamics-schemas/page/{0}:ReadMultiple", lowerPageName);
            }
            else
            {
                // Codeunit names keep their case here, as in the codeunit namespace of
                // CreateEnvelopeBegining.
                soapAction = String.Format("urn:microsoft-dynamics-schemas/codeunit/{0}:{1}", pageName, functionName);
            }

            // A new dictionary per call, so setting SOAPAction never changes the shared
            // _BaseHttpHeaderParams used by later requests.
            Dictionary<String, String> headerParamsSoap = _BaseHttpHeaderParams.ToDictionary(key => key.Key, value => value.Value);
            headerParamsSoap["SOAPAction"] = soapAction;

            return headerParamsSoap;
        }

        /// <summary>
        /// Overload used by most calls; it passes 120 as the timeout. GetSchemaId, Logout and
        /// GetUserId use the other overload with a caller-given value.
        /// </summary>
        private HttpCallParams CreateHttpCallParams(String pageName, String functionName, String envelope)
        {
            return CreateHttpCallParams(pageName, functionName, envelope, 120);
        }

        /// <summary>
        /// Every request here is a POST whose body is the complete envelope; URL and headers are
        /// derived from the same page or codeunit name so they always agree.
        /// </summary>
        private HttpCallParams CreateHttpCallParams(String pageName, String functionName, String envelope, Int32 timeout)
        {
            return new HttpCallParams
            {
                ContentText = envelope,
                UrlOri = CalculateUrl(pageName, functionName, true),
                UrlOriWithoutTenant = CalculateUrl(pageName, functionName, false),
                HeaderParams = CalculateHttpHeaderParams(pageName, functionName),
                MethodType = HttpMethodType.POST,
                Timeout = timeout
            };
        }

        /// <summary>
        /// isPage picks the namespace: page names are lowercased, codeunit names are kept. The
        /// result leaves the method element open, so parameters must be appended before
        /// CreateEnvelopeEnding closes it with the same method name.
        /// </summary>
        private static String CreateEnvelopeBegining(String pageName, String method, Boolean isPage)
        {
            var lowerPageName = StringHelper.ToLowerInvariant(pageName);
            // Example: pageName "AldeLinFunctions", method "Logout", isPage false gives the prefix
            // followed by Logout with namespace
            // "urn:microsoft-dynamics-schemas/codeunit/AldeLinFunctions".
            return ENVELOPE_BEGINING + "<" + method + " xmlns=\"urn:microsoft-dynamics-schemas/" + (isPage ? "page/" + lowerPageName : "codeunit/" + pageName) + "\">";
        }

        /// <summary>
        /// Function name and parser both depend on functionVersion, so the server function called
        /// and the parser that reads its reply stay on the same version.
        /// </summary>
        public Config GetConfiguration(String lastQueryId, String deviceId, String schemaVersion, Boolean isOffline, Boolean isAutoOfflineOnline, String username, String flowFilters, String offlinePagesSyncDate, Int32 functionVersion, ServerCallType callType)
        {
            // The version number is appended as text: version 3 calls the initialize function name
            // followed by "3".
            var functionName = FUNCTION_NAME_INITIALIZE_CONFIGURATION + functionVersion;
            var envelope = new StringBuilder(CreateEnvelopeBegining("AldeLinFunctions", functionName, false));
            CreateGetConfigurationContent(lastQueryId, deviceId, schemaVersion, isOffline, isAutoOfflineOnline, username, flowFilters, offlinePagesSyncDate, functionVersion, new NAVMessageParamWriterXml(envelope));
            // Empty element written after the input parameters; it names the output parameter the
            // function fills in the reply.
            envelope.Append("<initConfigXML />");
            envelope.Append(CreateEnvelopeEnding(functionName));
            var response = CallWebService(new ServiceCallerParam(callType, CreateHttpCallParams("AldeLinFunctions", functionName, envelope.ToString())));
            // Parsed with the same version that formed the function name.
            var config = ConfigParser.Parse(response, functionVersion);
            return config;
        }

        /// <summary>
        /// Writes the check parameters through NAVMessageParamWriterXml and returns only the
        /// function's ReturnValue.
        /// </summary>
        public String CheckConfiguration(String lastQueryId, String deviceId, String schemaVersion, String username, ServerCallType callType)
        {
            var functionName = FUNCTION_NAME_CHECK_CONFIGURATION;
            var envelope = new StringBuilder();
            envelope.Append(CreateEnvelopeBegining("AldeLinFunctions", functionName, false));
            CreateCheckConfigurationContent(lastQueryId, deviceId, schemaVersion, username, new NAVMessageParamWriterXml(envelope));
            envelope.Append(CreateEnvelopeEnding(functionName));
            var response = CallWebService(new ServiceCallerParam(callType, CreateHttpCallParams("AldeLinFunctions", functionName, envelope.ToString())));
            var result = FunctionResultParser.Parse(response).ReturnValue;
            return result;
        }

        /// <summary>
        /// Sends no parameters; only the function element itself goes in the body.
        /// </summary>
        public String GetSchemaId(Int32 timeout, ServerCallType callType)
        {
            var functionName = FUNCTION_NAME_GET_SCHEMA_ID;
            var envelope = new StringBuilder(CreateEnvelopeBegining("AldeLinFunctions", functionName, false));
            envelope.Append(CreateEnvelopeEnding(functionName));
            // The caller-given timeout replaces the default of 120 used by most other calls.
            var response = CallWebService(new ServiceCallerParam(callType, CreateHttpCallParams("AldeLinFunctions", functionName, envelope.ToString(), timeout)));
            var result = FunctionResultParser.Parse(response).ReturnValue;
            return result;
        }

        /// <summary>
        /// Reads the AldeLinPage schema page filtered by Query_ID with setSize 0; the parser
        /// consumes the stream before the using block disposes it.
        /// </summary>
        public SchemaItems<AldeLinPage> GetPages(String queryId, ServerCallType callType)
        {
            using (var reader = GetReadMultipleReader("AldeLinPage", CreateQueryIdCriteria(queryId), callType))
            {
                var items = PageParser.Parse(reader);
                return items;
            }
        }

        /// <summary>
        /// Same pattern as GetPages for the AldeLinField page; addonVersion is not passed on.
        /// </summary>
        public SchemaItems<AldeLinField> GetFields(String queryId, ServerCallType callType, Version addonVersion)
        {
            using (var reader = GetReadMultipleReader("AldeLinField", CreateQueryIdCriteria(queryId), callType))
            {
                var items = FieldParser.Parse(reader);
                return items;
            }
        }

        public SchemaItems<AldeLinRelation> GetRelations(String queryId, ServerCallType callType)
        {
            using (var reader = GetReadMultipleReader("AldeLinRelation", CreateQueryIdCriteria(queryId), callType))
            {
                var items = RelationParser.Parse(reader);
                return items;
            }
        }

        public SchemaItems<AldeLinCondition> GetConditions(String queryId, ServerCallType callType)
        {
            using (var reader = GetReadMultipleReader("AldeLinCondition", CreateQueryIdCriteria(queryId), callType))
            {
                var items = ConditionParser.Parse(reader);
                return items;
            }
        }

        public SchemaItems<AldeLinOperation> GetOperations(String queryId, ServerCallType callType)
        {
            using (var reader = GetReadMultipleReader("AldeLinOperation", CreateQueryIdCriteria(queryId), callType))
            {
                var items = OperationParser.Parse(reader);
                return items;
            }
        }

        public SchemaItems<AldeLinFilter> GetFilters(String queryId, ServerCallType callType)
        {
            using (var reader = GetReadMultipleReader("AldeLinFilter", CreateQueryIdCriteria(queryId), callType))
            {
                var items = FilterParser.Parse(reader);
                return items;
            }
        }

        public SchemaItems<AldeLinAdditionalCodeField> GetAdditionalCodeFields(String queryId, ServerCallType callType)
        {
            using (var reader = GetReadMultipleReader("AldeLinAdditionalCodeField", CreateQueryIdCriteria(queryId), callType))
            {
                var items = AdditionalCodeFieldParser.Parse(reader);
                return items;
            }
        }

        /// <summary>
        /// Calls a codeunit function whose base64 output is saved to filePath through
        /// FunctionResultParser.ParseAndSaveBlob rather than returned.
        /// </summary>
        public void GetPagePicture(String pageName, String filePath, ServerCallType callType)
        {
            var envelope = new StringBuilder(CreateEnvelopeBegining("AldeLinFunctions", FUNCTION_NAME_GET_MENU_PICTURE, false));
            // pageName is inserted as is inside serviceName, without XmlHelper.EncodeString.
            envelope.AppendFormat("<serviceName>{0}</serviceName>", pageName);
            // Empty output parameter the server fills with the picture data.
            envelope.Append("<base64Result></base64Result>");
            envelope.Append(CreateEnvelopeEnding(FUNCTION_NAME_GET_MENU_PICTURE));
            // isCodeunit true makes CreateHttpCallParams use the Codeunit URL and a SOAPAction
            // naming this function.
            CallWebServiceFunction("AldeLinFunctions", convertMessage: false, envelope: envelope.ToString(), functionName: FUNCTION_NAME_GET_MENU_PICTURE, isCodeunit: true, filePath: filePath, hasRetrieveValue: true, callType: callType);
        }

        /// <summary>
        /// Same as GetPagePicture with an added fieldName parameter written after serviceName.
        /// </summary>
        public void GetFieldPicture(String pageName, String fieldName, String filePath, ServerCallType callType)
        {
            var envelope = new StringBuilder(CreateEnvelopeBegining("AldeLinFunctions", FUNCTION_NAME_GET_MENU_FIELD_PICTURE, false));
            envelope.AppendFormat("<serviceName>{0}</serviceName>", pageName);
            envelope.AppendFormat("<fieldName>{0}</fieldName>", fieldName);
            envelope.Append("<base64Result></base64Result>");
            envelope.Append(CreateEnvelopeEnding(FUNCTION_NAME_GET_MENU_FIELD_PICTURE));
            CallWebServiceFunction("AldeLinFunctions", convertMessage: false, envelope: envelope.ToString(), functionName: FUNCTION_NAME_GET_MENU_FIELD_PICTURE, isCodeunit: true, filePath: filePath, hasRetrieveValue: true, callType: callType);
        }

        /// <summary>
        /// downloadLimit becomes setSize and bookmarkKey continues a previous read; filters are
        /// converted against the page so option values can be replaced by indexes for online pages.
        /// </summary>
        public Data GetData(Page page, Filters filters, int downloadLimit, String bookmarkKey, ServerCallType callType)
        {
            using (var reader = GetReadMultipleReader(page.Name, downloadLimit, bookmarkKey, ConvertFiltersToCommonFilters(page, filters), callType))
            {
                var items = DataParser.Parse(reader, page, false);

                return items;
            }
        }

        /// <summary>
        /// Checks that a page service answers by reading at most one record; the text is read and
        /// dropped, so only an exception from the call reports a problem.
        /// </summary>
        public void CheckPage(String pageName, ServerCallType callType)
        {
            GetReadMultiple(pageName, 1, null, null, callType);
        }

        /// <summary>
        /// Size 0 and no bookmark: one unpaged request returning the whole reply text.
        /// </summary>
        protected String GetReadMultiple(String pageName, IList<FilterCriteriaCommon> filters, ServerCallType callType)
        {
            return GetReadMultiple(pageName, 0, null, filters, callType);
        }

        /// <summary>
        /// Reads the whole reply into memory and disposes the reader before returning, unlike
        /// GetReadMultipleReader whose caller must dispose it.
        /// </summary>
        private String GetReadMultiple(String pageName, int size, String bookmarkKey, IList<FilterCriteriaCommon> filters, ServerCallType callType)
        {
            using (var reader = GetReadMultipleReader(pageName, size, bookmarkKey, filters, callType))
            {
                var response = reader.ReadToEnd();
                return response;
            }
        }

        /// <summary>
        /// Shorthand for an unpaged read: setSize 0 and no bookmark.
        /// </summary>
        private System.IO.StreamReader GetReadMultipleReader(String pageName, IList<FilterCriteriaCommon> filters, ServerCallType callType)
        {
            return GetReadMultipleReader(pageName, 0, null, filters, callType);
        }

        /// <summary>
        /// Returns an open reader; ownership passes to the caller, and each caller in this class
        /// wraps it in a using block.
        /// </summary>
        private System.IO.StreamReader GetReadMultipleReader(String pageName, int size, String bookmarkKey, IList<FilterCriteriaCommon> filters, ServerCallType callType)
        {
            var envelope = new StringBuilder();
            envelope.Append(CreateEnvelopeBegining(pageName, "ReadMultiple", true));
            // A null filter list simply sends no filter elements.
            if (filters != null)
            {
                foreach (FilterCriteriaCommon filter in filters)
                {
                    // Only the criteria value goes through XmlHelper.EncodeString. Example:
                    // ("Query_ID", "5") gives
                    // <filter><Field>Query_ID</Field><Criteria>5</Criteria></filter>.
                    envelope.AppendFormat("<filter><Field>{0}</Field><Criteria>{1}</Criteria></filter>", filter.FieldName, XmlHelper.EncodeString(filter.Value));
                }
            }
            // setSize is written on every read; the overloads without a size send 0.
            envelope.AppendFormat("<setSize>{0}</setSize>", size);
            // An empty string still writes an empty bookmarkKey element; only null omits it.
            if (bookmarkKey != null)
            {
                envelope.AppendFormat("<bookmarkKey>{0}</bookmarkKey>", bookmarkKey);
            }
            envelope.Append(CreateEnvelopeEnding("ReadMultiple"));
            // A null function name routes the call to the Page URL with the ReadMultiple
            // SOAPAction.
            var response = CallWebServiceReader(new ServiceCallerParam(callType, CreateHttpCallParams(pageName, null, envelope.ToString())));

            return response;
        }

        /// <summary>
        /// Builds a single-filter list on the Query_ID field, used by the schema reads above.
        /// </summary>
        private static List<FilterCriteriaCommon> CreateQueryIdCriteria(String queryId)
        {
            return new List<FilterCriteriaCommon> { new FilterCriteriaCommon("Query_ID", queryId) };
        }

        /// <summary>
        /// Sends an empty licenseXML output parameter and parses the filled-in reply.
        /// </summary>
        public AldeLinLicenseInfo GetLicenseInfo(ServerCallType callType)
        {
            var functionName = FUNCTION_NAME_GET_LICENSE_INFO;
            var envelope = new StringBuilder(CreateEnvelopeBegining("AldeLinFunctions", functionName, false));
            envelope.Append("<licenseXML></licenseXML>");
            envelope.Append(CreateEnvelopeEnding(functionName));
            var response = CallWebService(new ServiceCallerParam(callType, CreateHttpCallParams("AldeLinFunctions", functionName, envelope.ToString())));
            var config = LicenseInfoParser.Parse(response);
            return config;
        }

        /// <summary>
        /// Sends only the record key in the Delete body; keyFilters is not used by this
        /// implementation.
        /// </summary>
        public void DeleteCard(Page page, String key, IList<FilterCriteria> keyFilters, ServerCallType callType)
        {
            var method = "Delete";
            var envelope = new StringBuilder();
            envelope.Append(CreateEnvelopeBegining(page.Name, method, true));
            envelope.AppendFormat("<Key>{0}</Key>", key);
            envelope.Append(CreateEnvelopeEnding(method));
            var response = CallWebService(new ServiceCallerParam(callType, CreateHttpCallParams(page.Name, null, envelope.ToString())));
            // The reply is parsed but its result is not returned.
            FunctionResultParser.Parse(response);
        }

        /// <summary>
        /// The reply to Create carries the created record, parsed as a single record.
        /// </summary>
        public Data CreateCard(Page page, IList<FieldAndValue> creationValues, ServerCallType callType)
        {
            var envelope = new StringBuilder();
            envelope.Append(CreateEnvelopeBegining(page.Name, METHOD_NAME_CREATION, true));
            CreateCreationSoapContent(page, creationValues, envelope);
            envelope.Append(CreateEnvelopeEnding(METHOD_NAME_CREATION));
            var response = CallWebService(new ServiceCallerParam(callType, CreateHttpCallParams(page.Name, null, envelope.ToString())));
            // The fourth argument is left off here, unlike CreateCards and UpdateCards, which pass
            // true for a list reply.
            Data data = DataParser.Parse(response, page, false);
            return data;
        }

        /// <summary>
        /// The records are sent in one CreateMultiple request and the reply is parsed as a list.
        /// </summary>
        public Data CreateCards(Page page, IList<IList<FieldAndValue>> creationValuesList, ServerCallType callType)
        {
            var envelope = new StringBuilder();
            envelope.Append(CreateEnvelopeBegining(page.Name, METHOD_NAME_CREATION_MULTIPLE, true));
            foreach (var creationValues in creationValuesList)
            {
                // Each record is enclosed in a Create element, inside which
                // CreateCreationSoapContent writes the page-named record element.
                envelope.AppendFormat("<{0}>", METHOD_NAME_CREATION);
                CreateCreationSoapContent(page, creationValues, envelope);
                envelope.AppendFormat("</{0}>", METHOD_NAME_CREATION);
            }
            envelope.Append(CreateEnvelopeEnding(METHOD_NAME_CREATION_MULTIPLE));
            var response = CallWebService(new ServiceCallerParam(callType, CreateHttpCallParams(page.Name, null, envelope.ToString())));
            Data data = DataParser.Parse(response, page, false, true);
            return data;
        }

        /// <summary>
        /// Writes one record element named after the page with one child per field value, in the
        /// order of creationValues.
        /// </summary>
        private static void CreateCreationSoapContent(Page page, IList<FieldAndValue> creationValues, StringBuilder envelope)
        {
            var writer = new NAVMessageParamWriterXml(envelope);
            writer.WriteStart(page.Name);
            foreach (FieldAndValue creationValue in creationValues)
            {
                writer.Write(creationValue.Field.Name, creationValue.Value, true);
            }
            writer.WriteEnd(page.Name);
        }

        /// <summary>
        /// Update sends the record key plus only the modified values and returns the updated record
        /// parsed from the reply.
        /// </summary>
        public Data UpdateCard(Page page, UpdateCardInfo updateInfo, ServerCallType callType)
        {
            var envelope = new StringBuilder();
            envelope.Append(CreateEnvelopeBegining(page.Name, METHOD_NAME_UPDATE, true));
            CreateUpdateSoapContent(page, updateInfo.Key, updateInfo.ModifiedValues, envelope);
            envelope.Append(CreateEnvelopeEnding(METHOD_NAME_UPDATE));
            var response = CallWebService(new ServiceCallerParam(callType, CreateHttpCallParams(page.Name, null, envelope.ToString())));
            var data = DataParser.Parse(response, page, false);
            return data;
        }

        /// <summary>
        /// Key is written first, before any field, inside the page-named record element.
        /// </summary>
        private static void CreateUpdateSoapContent(Page page, string key, IEnumerable<FieldAndValueAndOldValue> modifiedValues, StringBuilder envelope)
        {
            var writer = new NAVMessageParamWriterXml(envelope);
            writer.WriteStart(page.Name);
            writer.Write("Key", key);
            foreach (var modifiedValue in modifiedValues)
            {
                // A null new value is sent as an empty string, so a cleared field is still part of
                // the update.
                writer.Write(modifiedValue.Field.Name, modifiedValue.Value ?? "", true);
            }
            writer.WriteEnd(page.Name);
        }

        /// <summary>
        /// Each record is wrapped in &lt;Update&gt; inside UpdateMultiple. The reply is parsed as a
        /// list of records, with the same list flag used by CreateCards.
        /// </summary>
        public Data UpdateCards(Page page, List<UpdateCardInfo> updateInfos, ServerCallType callType)
        {
            var envelope = new StringBuilder();
            envelope.Append(CreateEnvelopeBegining(page.Name, METHOD_NAME_UPDATE_MULTIPLE, true));
            // An empty list still sends an UpdateMultiple body, with no records in it.
            foreach (var updateInfo in updateInfos)
            {
                envelope.AppendFormat("<{0}>", METHOD_NAME_UPDATE);
                CreateUpdateSoapContent(page, updateInfo.Key, updateInfo.ModifiedValues, envelope);
                envelope.AppendFormat("</{0}>", METHOD_NAME_UPDATE);
            }
            envelope.Append(CreateEnvelopeEnding(METHOD_NAME_UPDATE_MULTIPLE));
            var response = CallWebService(new ServiceCallerParam(callType, CreateHttpCallParams(page.Name, null, envelope.ToString())));
            var data = DataParser.Parse(response, page, false, true);
            return data;
        }

        /// <summary>
        /// Calls a function of the page service itself: isCodeunit false selects the Page URL and
        /// the page ReadMultiple SOAPAction even though the body names functionName.
        /// </summary>
        public FunctionResult ExecuteFunction(Page page, String fieldName, String functionName, String key, IList<FilterCriteria> keyFilters, IList<FieldAndValue> parameters, Boolean hasRetrieveValue, String deviceID, GPSTrackingPosition gps, ServerCallType callType)
        {
            var envelope = CreateFunctionEnvelope(page.Name, fieldName, functionName, key, parameters, hasRetrieveValue, deviceID, gps);
            return CallWebServiceFunction(page.Name, hasRetrieveValue, envelope, functionName, convertMessage: true, filePath: null, isCodeunit: false, callType: callType);
        }

        /// <summary>
        /// Namespace is the lowercased page name because isPage is true; the content is written by
        /// the base class's CreateFunctionContent.
        /// </summary>
        private static string CreateFunctionEnvelope(string pageName, string fieldName, string functionName, string key, IList<FieldAndValue> parameters, bool hasRetrieveValue, String deviceID, GPSTrackingPosition gps)
        {
            var envelope = new StringBuilder();
            envelope.Append(CreateEnvelopeBegining(pageName, functionName, true));
            CreateFunctionContent(pageName, fieldName, key, parameters, hasRetrieveValue, deviceID, gps, null, new NAVMessageParamWriterXml(envelope));
            envelope.Append(CreateEnvelopeEnding(functionName));
            return envelope.ToString();
        }

        /// <summary>
        /// Like ExecuteFunction, but the body carries blob content and file name, and filePath is
        /// passed on for saving a blob reply.
        /// </summary>
        public FunctionResult ExecuteBlobFunction(Page page, String fieldName, string functionName, string key, IList<FilterCriteria> keyFilters, bool hasRetrieveValue, FunctionExecuter.BlobFunctionMode mode, string content, string fileName, string filePath, String deviceID, GPSTrackingPosition gps, ServerCallType callType)
        {
            var envelope = CreateBlobFunctionEnvelope(page.Name, fieldName, functionName, key, mode, content, fileName, deviceID, gps);
            return CallWebServiceFunction(page.Name, hasRetrieveValue, envelope, functionName, convertMessage: true, filePath: filePath, isCodeunit: false, callType: callType);
        }

        private static string CreateBlobFunctionEnvelope(string pageName, string fieldName, string functionName, string key, FunctionExecuter.BlobFunctionMode mode, string content, string fileName, String deviceId, GPSTrackingPosition gps)
        {
            var envelope = new StringBuilder();
            envelope.Append(CreateEnvelopeBegining(pageName, functionName, true));
            CreateBlobFunctionContent(pageName, fieldName, key, mode, content, fileName, deviceId, gps, null, new NAVMessageParamWriterXml(envelope));
            envelope.Append(CreateEnvelopeEnding(functionName));
            return envelope.ToString();
        }

        /// <summary>
        /// Adapts the page or codeunit call to the base overload, supplying one parser for a blob
        /// saved to a stream and one for a plain result; the base chooses which one runs.
        /// </summary>
        private FunctionResult CallWebServiceFunction(String pageName, bool hasRetrieveValue, String envelope, String functionName, bool convertMessage, String filePath, bool isCodeunit, ServerCallType callType)
        {
            // Only when isCodeunit is true is functionName passed on, turning the URL and
            // SOAPAction into the codeunit form.
            return CallWebServiceFunction(hasRetrieveValue, filePath, callType,
                            CreateHttpCallParams(pageName, isCodeunit ? functionName : null, envelope),
                            (responseStream, outStream) => { return FunctionResultParser.ParseAndSaveBlob(responseStream, outStream, functionName); },
                            response => { return FunctionResultParser.Parse(response); });
        }

        /// <summary>
        /// Reports are called as codeunit functions: the service name is the codeunit and
        /// reportName is the function element.
        /// </summary>
        public FunctionResult ExecuteReport(String reportServiceName, String reportName, Page page, String fieldName, Filters filters, Boolean hasRetrieveValue, String deviceID, GPSTrackingPosition gps, Boolean force, ServerCallType callType)
        {
            var envelope = new StringBuilder(CreateEnvelopeBegining(reportServiceName, reportName, false));
            // Filters are converted against the given page, so for a report page a null filter
            // value is allowed.
            IList<FilterCriteriaCommon> filterCriterias = ConvertFiltersToCommonFilters(page, filters);
            CreateReportContent(page, fieldName, filterCriterias, deviceID, gps, false, null, new NAVMessageParamWriterXml(envelope));
            envelope.Append(CreateEnvelopeEnding(reportName));
            // Passes convertMessage false and no file path; the result is the parsed function
            // result.
            return CallWebServiceFunction(reportServiceName, hasRetrieveValue, envelope.ToString(), reportName, false, null, true, callType);
        }

        /// <summary>
        /// Sends the key selection to the server; the reply is not parsed.
        /// </summary>
        public void UploadUserKeySelection(Int32 pageNo, Int32 keyNo, Boolean ascending, ServerCallType callType)
        {
            var envelope = new StringBuilder(CreateEnvelopeBegining("AldeLinFunctions", FUNCTION_NAME_SAVE_USER_KEYSELECTION, false));
            CreateUploadUserKeySelectionContent(pageNo, keyNo, ascending, new NAVMessageParamWriterXml(envelope));
            envelope.Append(CreateEnvelopeEnding(FUNCTION_NAME_SAVE_USER_KEYSELECTION));
            CallWebService(new ServiceCallerParam(callType, CreateHttpCallParams("AldeLinFunctions", FUNCTION_NAME_SAVE_USER_KEYSELECTION, envelope.ToString())));
        }

        /// <summary>
        /// Stores one flow filter value, with both its real and visible text, on the server; the
        /// reply is not parsed.
        /// </summary>
        public void UploadFlowFilterItem(String pageName, String fieldName, String realValue, String visibleValue, ServerCallType callType)
        {
            var envelope = new StringBuilder(CreateEnvelopeBegining("AldeLinFunctions", FUNCTION_NAME_SAVE_FLOWFILTER, false));
            CreateUploadFlowFilterItemContent(pageName, fieldName, realValue, visibleValue, new NAVMessageParamWriterXml(envelope));
            envelope.Append(CreateEnvelopeEnding(FUNCTION_NAME_SAVE_FLOWFILTER));
            CallWebService(new ServiceCallerParam(callType, CreateHttpCallParams("AldeLinFunctions", FUNCTION_NAME_SAVE_FLOWFILTER, envelope.ToString())));
        }

        /// <summary>
        /// Sends all positions in a single CreateMultiple request on the GPS page.
        /// </summary>
        public void UploadGPSPositions(IList<GPSTrackingPosition> positions, String deviceId, ServerCallType callType)
        {
            var envelope = new StringBuilder();
            envelope.Append(CreateEnvelopeBegining(PAGE_NAME_GPS, METHOD_NAME_CREATION_MULTIPLE, true));
            // A CreateMultiple body wraps its records in a "<PageName>_List" element, here
            // AldeLinCoordinate_List.
            envelope.Append("<AldeLinCoordinate_List>");
            // One writer is shared by all positions; it appends to the same builder as the literal
            // wrapper tags, so the record elements and their content interleave in call order.
            var writer = new NAVMessageParamWriterXml(envelope);
            foreach (var position in positions)
            {
                envelope.Append("<AldeLinCoordinate>");
                CreateUploadGPSContent(position, deviceId, writer);
                envelope.Append("</AldeLinCoordinate>");
            }
            envelope.Append("</AldeLinCoordinate_List>");
            envelope.Append(CreateEnvelopeEnding(METHOD_NAME_CREATION_MULTIPLE));
            var response = CallWebService(new ServiceCallerParam(callType, CreateHttpCallParams(PAGE_NAME_GPS, null, envelope.ToString())));
            // The reply body is parsed and the result dropped.
            ParserBase.ParseBody(response);
        }

        /// <summary>
        /// The settings text is written as the _settings parameter and the function's ReturnValue
        /// is returned.
        /// </summary>
        public string UploadAppSettings(string settingsContent, ServerCallType callType)
        {
            var envelope = new StringBuilder(CreateEnvelopeBegining("AldeLinFunctions", FUNCTION_NAME_UPLOAD_APP_SETTINGS, false));
            var writer = new NAVMessageParamWriterXml(envelope);
            writer.Write("_settings", settingsContent);
            envelope.Append(CreateEnvelopeEnding(FUNCTION_NAME_UPLOAD_APP_SETTINGS));
            var response = CallWebService(new ServiceCallerParam(callType, CreateHttpCallParams("AldeLinFunctions", FUNCTION_NAME_UPLOAD_APP_SETTINGS, envelope.ToString())));
            var result = FunctionResultParser.Parse(response).ReturnValue;
            return result;
        }

        /// <summary>
        /// _settings and _compressionMethod are sent empty as output parameters that the reply
        /// fills in.
        /// </summary>
        public string DownloadAppSettings(string filePath, ServerCallType callType)
        {
            String functionName = "DownloadAppSettings";
            var envelope = new StringBuilder(CreateEnvelopeBegining("AldeLinFunctions", functionName, false));
            var writer = new NAVMessageParamWriterXml(envelope);
            writer.Write("_settings", String.Empty);
            writer.Write("_compressionMethod", String.Empty);
            envelope.Append(CreateEnvelopeEnding(functionName));
            using (var reader = CallWebServiceReader(new ServiceCallerParam(callType, CreateHttpCallParams("AldeLinFunctions", functionName, envelope.ToString()))))
            {
                // The reply is read as a stream; the data is saved to filePath and the parser's
                // result string is returned.
                var result = CompressDataParser.ParseAndSave(reader, filePath, functionName, true);
                return result;
            }
        }

        /// <summary>
        /// Same request as DownloadAppSettings with another function name; the last parser flag is
        /// false and the parser's result is not returned.
        /// </summary>
        public void DownloadServerFilters(string filePath, ServerCallType callType)
        {
            String functionName = "DownloadServerFilters";
            var envelope = new StringBuilder(CreateEnvelopeBegining("AldeLinFunctions", functionName, false));
            var writer = new NAVMessageParamWriterXml(envelope);
            writer.Write("_settings", String.Empty);
            writer.Write("_compressionMethod", String.Empty);
            envelope.Append(CreateEnvelopeEnding(functionName));
            using (var reader = CallWebServiceReader(new ServiceCallerParam(callType, CreateHttpCallParams("AldeLinFunctions", functionName, envelope.ToString()))))
            {
                CompressDataParser.ParseAndSave(reader, filePath, functionName, false);
            }
        }      

        /// <summary>
        /// Logout uses a caller-given timeout and ignores the reply.
        /// </summary>
        public void Logout(ServerCallType callType, Int32 timeout)
        {
            var envelope = new StringBuilder(CreateEnvelopeBegining("AldeLinFunctions", FUNCTION_NAME_LOGOUT, false));
            envelope.Append(CreateEnvelopeEnding(FUNCTION_NAME_LOGOUT));
            CallWebService(new ServiceCallerParam(callType, CreateHttpCallParams("AldeLinFunctions", FUNCTION_NAME_LOGOUT, envelope.ToString(), timeout)));
        }

        public void GetLogoPicture(LogoSize size, String filePath, ServerCallType callType)
        {
            // Only the first character of the enum member's name is sent as the size value.
            GetLogoPicture(size.ToString().Substring(0, 1), filePath, callType);
        }

        /// <summary>
        /// The variable names are swapped in meaning: writer is the StringBuilder and envelope is
        /// the parameter writer. Both append to the same builder, so the order of the calls below
        /// sets the element order.
        /// </summary>
        public void GetLogoPicture(String name, String filePath, ServerCallType callType)
        {
            var writer = new StringBuilder();
            NAVMessageParamWriterXml envelope = new NAVMessageParamWriterXml(writer);
            writer.Append(CreateEnvelopeBegining("AldeLinFunctions", FUNCTION_NAME_GET_LOGO_PICTURE, false));
            envelope.Write("size", name);
            // Empty output parameter; its content is saved to filePath by the blob parser.
            envelope.Write(ACTION_PARAM_NAME_BASE64_RESULT, "");
            writer.Append(CreateEnvelopeEnding(FUNCTION_NAME_GET_LOGO_PICTURE));
            CallWebServiceFunction("AldeLinFunctions", convertMessage: false, envelope: writer.ToString(), functionName: FUNCTION_NAME_GET_LOGO_PICTURE, isCodeunit: true, filePath: filePath, hasRetrieveValue: true, callType: callType);
        }

        /// <summary>
        /// Codeunit call whose returned template is saved to filePath.
        /// </summary>
        public void GetJSTemplate(String pageName, String filePath, ServerCallType callType)
        {
            var envelope = new StringBuilder(CreateEnvelopeBegining("AldeLinFunctions", FUNCTION_NAME_GET_JS_TEMPLATE, false));
            CreateGetJSTemplateContent(pageName, new NAVMessageParamWriterXml(envelope));
            envelope.Append(CreateEnvelopeEnding(FUNCTION_NAME_GET_JS_TEMPLATE));
            CallWebServiceFunction("AldeLinFunctions", convertMessage: false, envelope: envelope.ToString(), functionName: FUNCTION_NAME_GET_JS_TEMPLATE, isCodeunit: true, filePath: filePath, hasRetrieveValue: true, callType: callType);
        }

        /// <summary>
        /// The infos are uploaded in one CreateMultiple request on the AldeLinOfflineModification
        /// page; the pages and deviceId arguments are not used here.
        /// </summary>
        public void UploadChangeLogsToAdmin(IList<UploadChangeLogInfo> infos, IList<Page> pages, bool isModifiedTagNamed, String deviceId, ServerCallType callType)
        {
            var envelope = new StringBuilder();
            var writer = new NAVMessageParamWriterXml(envelope);
            envelope.Append(CreateEnvelopeBegining("AldeLinOfflineModification", METHOD_NAME_CREATION_MULTIPLE, true));
            envelope.Append("<AldeLinOfflineModification_List>");
            foreach (var info in infos)
            {
                // Each item becomes one AldeLinOfflineModification element with its own
                // modification lines.
                AppendUploadEnvelope(info, isModifiedTagNamed, writer);
            }
            envelope.Append("</AldeLinOfflineModification_List>");
            envelope.Append(CreateEnvelopeEnding(METHOD_NAME_CREATION_MULTIPLE));
            // The reply reader is opened and disposed without reading; only the call and any
            // exception it raises matter.
            using (CallWebServiceReader(new ServiceCallerParam(callType, CreateHttpCallParams("AldeLinOfflineModification", null, envelope.ToString()))))
            {
            }
        }
        
        /// <summary>
        /// Reverts a single item; the private overload is given revertAll false, so creationTime
        /// always has a value here.
        /// </summary>
        public void RevertChangeLogItem(String deviceId, Int32 changeLogId, DateTime creationTime, bool revertRelated, ServerCallType callType)
        {
            RevertChangeLogItem(deviceId, changeLogId, creationTime, revertRelated, false, callType);
        }

        public void RevertAllChangeLogItems(String deviceId, ServerCallType callType)
        {
            // A null creation time is allowed only because revertAll true keeps the private
            // overload from reading creationTime.Value.
            RevertChangeLogItem(deviceId, 0, null, false, true, callType);
        }

        private void RevertChangeLogItem(String deviceId, Int32 changeLogId, DateTime? creationTime, bool revertRelated, bool revertAll, ServerCallType callType)
        {
            var builder = new StringBuilder(CreateEnvelopeBegining("AldeLinFunctions", FUNCTION_NAME_REVERT, false));
            builder.AppendFormat("<deviceId>{0}</deviceId>", deviceId);
            // When revertAll is true the minimum date literal is sent; otherwise the time is
            // formatted by ConvertCreationTimeToString.
            builder.AppendFormat("<createdDateTime>{0}</createdDateTime>", revertAll ? "0001-01-01T00:00:00" : ConvertCreationTimeToString(creationTime.Value));
            // Id 0 goes with the minimum date when everything is reverted.
            builder.AppendFormat("<changeLogId>{0}</changeLogId>", revertAll ? 0 : changeLogId);
            // Lowercase "true" and "false" are written as literals, not via Boolean.ToString,
            // which would give "True" and "False".
            builder.AppendFormat("<revertRelated>{0}</revertRelated>", revertRelated ? "true" : "false");
            builder.Append(CreateEnvelopeEnding(FUNCTION_NAME_REVERT));
            var response = CallWebService(new ServiceCallerParam(callType, CreateHttpCallParams("AldeLinFunctions", FUNCTION_NAME_REVERT, builder.ToString())));
            ParserBase.ParseBody(response);
        }

        /// <summary>
        /// Filters are converted against __OfflineCockpitPage, then the AldeLinOfflineModification
        /// page is read with paging; the reply is parsed as a list of statuses.
        /// </summary>
        public IList<ChangeLogItemUploaded> GetChangeLogItems(Filters filters, int downloadLimit, String bookmarkKey, ServerCallType callType)
        {
            using (var reader = GetChangeLogItemsReader(ConvertFiltersToCommonFilters(__OfflineCockpitPage, filters), downloadLimit, bookmarkKey, callType))
            {
                var changeLogItems = ChangeLogItemParser.ParseStatuses(reader);
                return changeLogItems;
            }
        }

        /// <summary>
        /// Same read without a bookmark; the reply is parsed as a single item.
        /// </summary>
        public ChangeLogItemUploaded GetChangeLogItem(Filters filters, int downloadLimit, ServerCallType callType)
        {
            using (var reader = GetChangeLogItemsReader(ConvertFiltersToCommonFilters(__OfflineCockpitPage, filters), downloadLimit, null, callType))
            {
                var changeLogItem = ChangeLogItemParser.Parse(reader);
                return changeLogItem;
            }
        }

        /// <summary>
        /// Change-log reads are page reads on AldeLinOfflineModification, so the caller disposes
        /// the returned reader.
        /// </summary>
        private System.IO.StreamReader GetChangeLogItemsReader(List<FilterCriteriaCommon> filters, int downloadLimit, String bookmarkKey, ServerCallType callType)
        {
            return GetReadMultipleReader("AldeLinOfflineModification", downloadLimit, bookmarkKey, filters, callType);
        }

        /// <summary>
        /// Null ids become 0 and null times become the minimum date literal, so the server always
        /// receives all four elements.
        /// </summary>
        public void CheckoutChangeLogItem(String deviceId, int? checkOutChangeLogId, DateTime? checkOutCreationTime, int? checkInChangeLogId, DateTime? checkInCreationTime, ServerCallType callType)
        {
            var builder = new StringBuilder(CreateEnvelopeBegining("AldeLinFunctions", FUNCTION_NAME_CHECKOUT, false));
            builder.AppendFormat("<deviceId>{0}</deviceId>", deviceId);
            builder.AppendFormat("<checkOutChangeLogId>{0}</checkOutChangeLogId>", checkOutChangeLogId.HasValue ? checkOutChangeLogId.Value : 0);
            builder.AppendFormat("<checkOutCreatedDateTime>{0}</checkOutCreatedDateTime>", checkOutCreationTime.HasValue ? ConvertCreationTimeToString(checkOutCreationTime.Value) : "0001-01-01T00:00:00");
            builder.AppendFormat("<checkInChangeLogId>{0}</checkInChangeLogId>", checkInChangeLogId.HasValue ? checkInChangeLogId.Value : 0);
            builder.AppendFormat("<checkInCreatedDateTime>{0}</checkInCreatedDateTime>", checkInCreationTime.HasValue ? ConvertCreationTimeToString(checkInCreationTime.Value) : "0001-01-01T00:00:00");
            builder.Append(CreateEnvelopeEnding(FUNCTION_NAME_CHECKOUT));
            var response = CallWebService(new ServiceCallerParam(callType, CreateHttpCallParams("AldeLinFunctions", FUNCTION_NAME_CHECKOUT, builder.ToString())));
            ParserBase.ParseBody(response);
        }

        /// <summary>
        /// Writes the item fields first and then the modification lines inside one
        /// AldeLinOfflineModification element.
        /// </summary>
        private static void AppendUploadEnvelope(UploadChangeLogInfo info, bool isModifiedTagNamed, NAVMessageParamWriterXml writer)
        {
            writer.WriteStart("AldeLinOfflineModification");
            CreateUploadChangeLogInfoContent(info, writer, null, null);
            AddModifiedValuesToEnvelope(info.Parameters, info.GPSPosition, isModifiedTagNamed, writer);
            writer.WriteEnd("AldeLinOfflineModification");
        }

        /// <summary>
        /// Builds a complete Update envelope for one change-log record; the modification lines are
        /// written after the item fields and never include a GPS position.
        /// </summary>
        private static string CreateUploadUpdateEnvelope(String key, bool isKeyNeeded, string cardKey, CLStatus status, CLErrorType errorType, string errorMessage, string firstLine, string secondLine,
                                                         IList<ChangeLogModifiedValue> parameters, bool stateUploadNeeded, bool isModifiedTagName)
        {
            var envelope = new StringBuilder();
            envelope.Append(CreateEnvelopeBegining("AldeLinOfflineModification", METHOD_NAME_UPDATE, true));
            var writer = new NAVMessageParamWriterXml(envelope);
            writer.WriteStart("AldeLinOfflineModification");
            CreateUploadChangeLogInfoUpdateContent(key, isKeyNeeded, cardKey, status, errorType, errorMessage, firstLine, secondLine, parameters, stateUploadNeeded, writer);
            AddModifiedValuesToEnvelope(parameters, null, isModifiedTagName, writer);
            writer.WriteEnd("AldeLinOfflineModification");
            envelope.Append(CreateEnvelopeEnding(METHOD_NAME_UPDATE));
            return envelope.ToString();
        }

        /// <summary>
        /// Each value collected from the parameters and the GPS position is written inside a single
        /// Offline_Modification_Line element.
        /// </summary>
        private static void AddModifiedValuesToEnvelope(IList<ChangeLogModifiedValue> parameters, GPSTrackingPosition gpsPosition, bool isModifiedTagName, NAVMessageParamWriterXml writer)
        {
            // With no parameters and no position, nothing is written, not even an empty line
            // element.
            if ((parameters == null || parameters.Count == 0) && (gpsPosition == null))
            {
                return;
            }
            writer.WriteStart("Offline_Modification_Line");
            // The collected values decide how many inner elements are written; null is passed for
            // the arguments this caller does not supply.
            var values = CollectUploadChangeLogInfoModValues(null, null, parameters, gpsPosition, null);
            foreach (var value in values)
                AddModifiedValueToEnvelope(value, isModifiedTagName, writer);
            writer.WriteEnd("Offline_Modification_Line");
        }

        /// <summary>
        /// The inner tag name depends on the server schema. One variant uses
        /// "AldeLin_Offline_Mod_Line" and the other repeats "Offline_Modification_Line".
        /// </summary>
        private static void AddModifiedValueToEnvelope(ChangeLogModifiedValue modValue, bool isModifiedTagName, NAVMessageParamWriterXml writer)
        {
            writer.WriteStart(GetModifiedValuesInnerTagName(isModifiedTagName));
            CreateUploadChangeLogInfoModifiedValueContent(modValue, writer, true);
            writer.WriteEnd(GetModifiedValuesInnerTagName(isModifiedTagName));
        }

        /// <summary>
        /// Tag used for each modification value, chosen by the schema flag.
        /// </summary>
        private static string GetModifiedValuesInnerTagName(bool isModifiedTagName)
        {
            return isModifiedTagName ? "AldeLin_Offline_Mod_Line" : "Offline_Modification_Line";
        }

        /// <summary>
        /// False; reading by key here takes the two calls shown in ReadByKey.
        /// </summary>
        public bool CanReadByKeyDirectly => false;

        /// <summary>
        /// The key is sent as is and the reply is parsed to a record id string.
        /// </summary>
        public string GetRecordIdFromKey(Page page, String key, ServerCallType callType)
        {
            var envelope = new StringBuilder();
            envelope.Append(CreateEnvelopeBegining(page.Name, METHOD_NAME_GET_REC_ID_FROM_KEY, true));
            envelope.AppendFormat("<Key>{0}</Key>", key);
            envelope.Append(CreateEnvelopeEnding(METHOD_NAME_GET_REC_ID_FROM_KEY));
            var response = CallWebService(new ServiceCallerParam(callType, CreateHttpCallParams(page.Name, null, envelope.ToString())));
            var recId = new RecordIdParser().Parse(response);
            return recId;
        }

        /// <summary>
        /// Unlike the key in GetRecordIdFromKey, the record id is XML-encoded before being placed
        /// in recId.
        /// </summary>
        public Data ReadByRecordId(Page page, String recId, ServerCallType callType)
        {
            var envelope = new StringBuilder();
            envelope.Append(CreateEnvelopeBegining(page.Name, METHOD_NAME_READ_BY_REC_ID, true));
            envelope.AppendFormat("<recId>{0}</recId>", XmlHelper.EncodeString(recId));
            envelope.Append(CreateEnvelopeEnding(METHOD_NAME_READ_BY_REC_ID));
            var response = CallWebService(new ServiceCallerParam(callType, CreateHttpCallParams(page.Name, null, envelope.ToString())));
            var data = DataParser.Parse(response, page, false);
            return data;
        }

        /// <summary>
        /// Over SOAP a record is read by key in two calls: key to record id, then record id to
        /// data.
        /// </summary>
        public Data ReadByKey(Page page, String key, ServerCallType callType)
        {
            return ReadByRecordId(page, GetRecordIdFromKey(page, key, callType), callType);
        }

        /// <summary>
        /// Metadata and company ids exist only on OData servers; a SOAP server has none.
        /// </summary>
        MetadataInfo INAVProtocolCaller.GetMetadataInfo(ServerCallType callType)
        {
            return null;
        }

        /// <summary>
        /// Nothing to store for a SOAP server.
        /// </summary>
        void INAVProtocolCaller.SetMetadataInfo(MetadataInfo metadataInfo)
        {
        }

        IDictionary<string, string> INAVProtocolCaller.GetCompanyIds(ServerCallType callType)
        {
            return null;
        }

        /// <summary>
        /// The uploaded values are cast back to ChangeLogModifiedValue and sent with isKeyNeeded
        /// true; the reply is not parsed.
        /// </summary>
        public void UpdateChangeLogItem(String key, String cardKey, ChangeLogItem changeLogItem, ChangeLogItemUploaded changeLogItemServer, IList<ChangeLogModifiedValueUploaded> parameters, Boolean stateUploadNeeded, Boolean isModifiedTagName, ServerCallType callType)
        {
            var envelope = CreateUploadUpdateEnvelope(key, true, cardKey, changeLogItem.Status, changeLogItem.ErrorType, changeLogItem.ErrorText, changeLogItem.FirstLine, changeLogItem.SecondLine,
                parameters.Cast<ChangeLogModifiedValue>().ToList(), stateUploadNeeded, isModifiedTagName);
            CallWebService(new ServiceCallerParam(callType, CreateHttpCallParams("AldeLinOfflineModification", null, envelope)));
        }

        /// <summary>
        /// Calls the version function with no parameters and parses its reply with
        /// GetVersionNavParser.
        /// </summary>
        public String GetNAVVersion(ServerCallType callType)
        {
            var envelope = new StringBuilder(CreateEnvelopeBegining("AldeLinFunctions", FUNCTION_NAME_GET_VERSION_NAV, false));
            envelope.Append(CreateEnvelopeEnding(FUNCTION_NAME_GET_VERSION_NAV));
            var response = CallWebService(new ServiceCallerParam(callType, CreateHttpCallParams("AldeLinFunctions", FUNCTION_NAME_GET_VERSION_NAV, envelope.ToString())));
            var result = GetVersionNavParser.Parse(response);
            return result;
        }

        /// <summary>
        /// The token text is written into the _UserName element; tokenRefresh is not used by this
        /// implementation.
        /// </summary>
        public String GetUserId(Int32 timeout, String o365AuthToken, bool tokenRefresh, ServerCallType callType)
        {
            var functionName = FUNCTION_NAME_GET_USER_ID;
            var envelope = new StringBuilder(CreateEnvelopeBegining("AldeLinFunctions", functionName, false));
            envelope.AppendFormat("<_UserName>{0}</_UserName>", o365AuthToken);
            envelope.Append(CreateEnvelopeEnding(functionName));
            var response = CallWebService(new ServiceCallerParam(callType, CreateHttpCallParams("AldeLinFunctions", functionName, envelope.ToString(), timeout)));
            var result = FunctionResultParser.Parse(response).ReturnValue;
            return result;
        }

        /// <summary>
        /// Requests the templates with an empty files output parameter; the parser saves each file
        /// in the reply.
        /// </summary>
        public void GetJSTemplates(ServerCallType callType)
        {
            var functionName = FUNCTION_NAME_GET_OPTMIZED_JS_TEMPLATE;
            var envelope = new StringBuilder(CreateEnvelopeBegining("AldeLinFunctions", functionName, false));
            envelope.Append("<files></files>");
            envelope.Append(CreateEnvelopeEnding(functionName));
            using (var reader = CallWebServiceReader(new ServiceCallerParam(callType, CreateHttpCallParams("AldeLinFunctions", functionName, envelope.ToString()))))
            {
                MultipleFileDataParser.SaveOptimizedFiles(reader);
            }
        }

        /// <summary>
        /// requestedBlobs is written by the base class's content builder; the reply's files are
        /// saved as they are read from the stream.
        /// </summary>
        public void GetConfigBlobs(string requestedBlobs, ServerCallType callType)
        {
            var functionName = FUNCTION_NAME_GET_OPTMIZED_CONFIG_BLOBS;
            var envelope = new StringBuilder(CreateEnvelopeBegining("AldeLinFunctions", functionName, false));

            CreateGetConfigBlobsContent(requestedBlobs, true, new NAVMessageParamWriterXml(envelope));

            envelope.Append(CreateEnvelopeEnding(functionName));
            using (var reader = CallWebServiceReader(new ServiceCallerParam(callType, CreateHttpCallParams("AldeLinFunctions", functionName, envelope.ToString()))))
            {
                MultipleFileDataParser.SaveOptimizedFiles(reader);
            }
        }

        /// <summary>
        /// Like GetConfigBlobs, but each saved file name is mapped through getImageNameWithSize via
        /// GetFileNameForSaveAppImages.
        /// </summary>
        public void GetAppImages(String requestedImages, Func<string, string> getImageNameWithSize, ServerCallType callType)
        {
            var functionName = FUNCTION_NAME_GET_OPTMIZED_APP_IMAGES;
            var envelope = new StringBuilder(CreateEnvelopeBegining("AldeLinFunctions", functionName, false));

            CreateGetAppImageContent(requestedImages, true, new NAVMessageParamWriterXml(envelope));
            envelope.Append(CreateEnvelopeEnding(functionName));

            using (var reader = CallWebServiceReader(new ServiceCallerParam(callType, CreateHttpCallParams("AldeLinFunctions", functionName, envelope.ToString()))))
            {
                MultipleFileDataParser.SaveOptimizedFiles(reader, fileName => GetFileNameForSaveAppImages(getImageNameWithSize, fileName));
            }
        }

        /// <summary>
        /// Deleted records are read from the AldeLinDeletion page, but the filters are converted
        /// against the given page's fields. A chunkSize of 0 reads everything.
        /// </summary>
        public IList<DeletedCard> GetDeletedCards(Page page, int chunkSize, Filters filters, String bookmarkKey, ServerCallType callType)
        {
            // The full reply is read into a string before DeletedCardsParser runs.
            var response = GetReadMultiple("AldeLinDeletion", chunkSize, bookmarkKey, ConvertFiltersToCommonFilters(page, filters), callType);
            var addedCardsParsed = DeletedCardsParser.Parse(response);

            return addedCardsParsed;
        }

        /// <summary>
        /// Public page URL including the tenant query.
        /// </summary>
        public String GetWebServiceURL(Page page)
        {
            return GetWebServiceURL(page.Name);
        }

        /// <summary>
        /// Passes the predefined and configured lists of the Filters object on; Filters itself must
        /// not be null here.
        /// </summary>
        public static List<FilterCriteriaCommon> ConvertFiltersToCommonFilters(Page page, Filters filters)
        {
            return ConvertFiltersToCommonFilters(page, filters.Predefined, filters.Configured);
        }

        /// <summary>
        /// Predefined filters come first and configured filters after them, each list in its own
        /// order, so the server gets one combined list.
        /// </summary>
        public static List<FilterCriteriaCommon> ConvertFiltersToCommonFilters(Page page, IList<FilterCriteria> predefinedFilters, IList<FilterCriteria> configuredFilters)
        {
            List<FilterCriteriaCommon> serverFilters = new List<FilterCriteriaCommon>();

            // Options are replaced by indexes only for online pages; a null page also disables it.
            bool applyServerFilter = page != null && !page.IsOffline;

            if (predefinedFilters != null)
            {
                foreach (FilterCriteria filter in predefinedFilters)
                {
                    // predefined true enables the empty-value and exact-match rules in
                    // GetServerFilter.
                    serverFilters.Add(new FilterCriteriaCommon(filter.Field.Name, GetServerFilter(page, filter, applyServerFilter, true)));
                }
            }
            if (configuredFilters != null)
            {
                foreach (FilterCriteria filter in configuredFilters)
                {
                    // Configured filters use predefined false, so a text value still gets "@" and
                    // wildcards unless it is quoted.
                    serverFilters.Add(new FilterCriteriaCommon(filter.Field.Name, GetServerFilter(page, filter, applyServerFilter, false)));
                }
            }

            return serverFilters;
        }

        /// <summary>
        /// Unpacks a FilterCriteria into field, value, search type and field-filter flag.
        /// </summary>
        public static string GetServerFilter(Page page, FilterCriteria filter, bool replaceOptionWithIndex, bool predefined)
        {
            return GetServerFilter(page, filter.Field, filter.FieldValue, filter.SearchType, filter.IsFieldFilter, replaceOptionWithIndex, predefined);
        }

        /// <summary>
        /// page.Type is read before anything else, so the page must not be null on this path.
        /// </summary>
        public static String GetServerFilter(Page page, Field field, Card.FieldValues.IFieldValue fieldValue, FilterSearchType filterSearchType, bool isFieldFilter, bool replaceOptionWithIndex, bool predefined)
        {
            // A null value is rejected unless the page is a report, where it is passed on to the
            // value's own filter formatting.
            bool isReport = page.Type == PageType.Report;
            if (fieldValue.IsNull && !isReport)
                throw new Exception("Filter is null: page  = " + page.Name + ", field = " + field.Name);

            bool isFilter = field.IsFilter;
            bool isOwnField = OwnFilterHelper.IsOwnField(field);
            FieldType fieldType = field.Type;

            return GetServerFilter(isReport, isFilter, isOwnField, fieldType, fieldValue, filterSearchType, isFieldFilter, replaceOptionWithIndex, predefined);
        }

        /// <summary>
        /// Returns the server filter text for one field. Three cases: an empty predefined value
        /// becomes an empty-string filter, a plain value gets quoting and search type, and an
        /// expression is rebuilt part by part.
        /// </summary>
        public static String GetServerFilter(bool isReport, bool isFilter, bool isOwnField, FieldType fieldType, Card.FieldValues.IFieldValue fieldValue, FilterSearchType filterSearchType, bool isFieldFilter, bool replaceOptionWithIndex, bool predefined)
        {
            if (fieldValue.IsNull && !isReport)
                throw new Exception("Filter is null");

            String serverFilter = String.Empty;
            var isDate = fieldType == FieldType.Date;
            var isDateTime = fieldType == FieldType.DateTime;
            var isTime = fieldType == FieldType.Time;
            var isCode = fieldType == FieldType.Code;
            var isText = fieldType == FieldType.Text;
            var isTextRequest = isText && !isReport;
            // Own fields, as judged by OwnFilterHelper, skip the empty-value rule and fall through
            // to the general handling.
            if (predefined && !isOwnField)
            {
                // Empty means a Code or Text field without value, or a Date, DateTime or Time at
                // its minimum value.
                if ((!fieldValue.HasValue && (isCode || isText)) ||
                    (isDate && fieldValue.IsMinValue) || (isDateTime && fieldValue.IsMinValue) || (isTime && fieldValue.IsMinValue))
                {
                    // Example: an empty predefined text filter with Equal gives "=''", an explicit
                    // match on the empty string.
                    if (filterSearchType == FilterSearchType.Equal)
                    {
                        return "=''";
                    }
                    // Other search types wrap the empty-string literal without "@": BeginMatch
                    // gives "''*" and NotEqual gives "<>''".
                    serverFilter = "''";
                    return ApplySearchType(filterSearchType, serverFilter, false);
                }
            }
            // A value without operators is treated as a single term.
            if (!fieldValue.ContainsOperator)
            {
                serverFilter = fieldValue.GetServerFilter(isReport, isFilter, false);
                bool isExactSearch = false;
                if (predefined)
                {
                    // For text and code a field-filter value or a value without content is quoted
                    // as a literal. Example: O'Neil becomes 'O''Neil', with the inner apostrophe
                    // doubled.
                    if (isFieldFilter || !fieldValue.HasValue)
                    {
                        if (isText || isCode)
                        {
                            serverFilter = String.Format("'{0}'", StringHelper.ReplaceApostropheWithDoubleApostrophe(serverFilter));
                            isExactSearch = true;
                        }                        
                    }
                }
                // For text the exact flag is recomputed from the final text, so a user value
                // already in quotes also counts as exact; for Code the flag set above stays.
                if (isText)
                {
                    isExactSearch = IsExactSearch(serverFilter);
                }                
                // An equal DateTime filter is prefixed with "=", except for a report filter field
                // whose value is empty, where nothing is added.
                if (isDateTime && (filterSearchType == FilterSearchType.Equal))
                {
                    if (!isReport || !isFilter || serverFilter.Length > 0)
                    {
                        serverFilter = String.Format("={0}", serverFilter);
                    }
                }
                var originalServerFilter = serverFilter;
                // "@" is requested only for non-report text that is not quoted and not blank.
                // Example: "abc" with AnyMatch gives "@*abc*", with Equal "@abc".
                serverFilter = ApplySearchType(filterSearchType, serverFilter, isTextRequest && !isExactSearch && !IsEmptyFilterValue(originalServerFilter));
                return serverFilter;
            }

            // Expression parts are concatenated in order; each value part gets the search type on
            // its own.
            foreach (var expressionPart in fieldValue.ExpressionOriginal)
            {
                if (expressionPart.Type == Card.FieldValues.ExpressionPartType.Operator)
                {
                    // The operator text the user typed is kept when present; otherwise
                    // GetServerOperator maps the operator type.
                    serverFilter += (String.IsNullOrEmpty(expressionPart.OriginalOperator) ? GetServerOperator(expressionPart.OperatorType) : expressionPart.OriginalOperator);
                }
                else if (expressionPart.Type == Card.FieldValues.ExpressionPartType.Value)
                {
                    string fieldValueFilter = expressionPart.FieldValue.GetServerFilter(isReport, isFilter, false);
                    // Example: text parts "a", Or, "b" with BeginMatch give "@a*|@b*".
                    bool isExactSearch = isText && IsExactSearch(fieldValueFilter);
                    string searchValue = ApplySearchType(filterSearchType, fieldValueFilter, isTextRequest && !isExactSearch && !IsEmptyFilterValue(fieldValueFilter));
                    serverFilter += searchValue;
                }
            }

            return serverFilter;
        }

        /// <summary>
        /// Maps an operator type to its server filter symbol; types not listed fall back to "=".
        /// </summary>
        private static String GetServerOperator(Card.FieldValues.OperatorType operatorType)
        {
            switch (operatorType)
            {
                case Card.FieldValues.OperatorType.NotEqual:
                    return "<>";
                case Card.FieldValues.OperatorType.Equal:
                    return "=";
                case Card.FieldValues.OperatorType.Between:
                    return "..";
                case Card.FieldValues.OperatorType.LessThen:
                    return "<";
                case Card.FieldValues.OperatorType.LessThenOrEqual:
                    return "<=";
                case Card.FieldValues.OperatorType.GreaterThen:
                    return ">";
                case Card.FieldValues.OperatorType.GreaterThenOrEqual:
                    return ">=";
                case Card.FieldValues.OperatorType.Or:
                    return "|";
                case Card.FieldValues.OperatorType.And:
                    return "&";
            }
            return "=";
        }

        /// <summary>
        /// Wraps a filter value for the search type; "@" is added only when requested and the value
        /// does not already start with "@" or "=".
        /// </summary>
        private static String ApplySearchType(FilterSearchType filterSearchType, String filterValue, bool isCaseInsensitiveSearchPrefixAddingNeeded)
        {
            // A value starting with "=" is left without "@", so an explicit equal filter stays as
            // written.
            var isAt = isCaseInsensitiveSearchPrefixAddingNeeded && !filterValue.StartsWith("@") && !filterValue.StartsWith("=");
            var at = isAt ? "@" : "";
            switch (filterSearchType)
            {
                case FilterSearchType.BeginMatch:
                    filterValue = String.Format("{0}{1}*", at, filterValue);
                    break;
                case FilterSearchType.AnyMatch:
                    filterValue = String.Format("{0}*{1}*", at, filterValue);
                    break;
                case FilterSearchType.Equal:
                    // Without "@" an Equal value is returned unchanged.
                    if (isAt)
                    {
                        // TrimStart with an empty character array removes leading white space, so
                        // " abc" becomes "@abc".
                        filterValue = String.Format("{0}{1}", at, filterValue.TrimStart(new Char[] { }));
                    }
                    break;
                case FilterSearchType.NotEqual:
                    filterValue = String.Format("<>{0}{1}", at, filterValue);
                    break;
                case FilterSearchType.Greater:
                // Range types get only their sign and never "@": Greater with "10" gives ">10".
                case FilterSearchType.GreaterOrEqual:
                case FilterSearchType.Less:
                case FilterSearchType.LessOrEqual:
                    string sign;
                    if (filterSearchType == FilterSearchType.Greater)
                    {
                        sign = ">";
                    }
                    else if (filterSearchType == FilterSearchType.GreaterOrEqual)
                    {
                        sign = ">=";
                    }
                    else if (filterSearchType == FilterSearchType.Less)
                    {
                        sign = "<";
                    }
                    else
                    {
                        sign = "<=";
                    }
                    filterValue = String.Format("{0}{1}", sign, filterValue);
                    break;
            }

            return filterValue;
        }

        /// <summary>
        /// Quoted text, after trimming, counts as an exact search and gets no wildcards or "@".
        /// </summary>
        private static bool IsExactSearch(string filterValue)
        {
            var trimFilterValue = filterValue.Trim();
            return trimFilterValue.StartsWith("'") && trimFilterValue.EndsWith("'");
        }

        /// <summary>
        /// White space only counts as empty, so it gets no "@" either.
        /// </summary>
        private static bool IsEmptyFilterValue(string filterValue)
        {
            return filterValue.Trim().Length == 0;
        }

        /// <summary>
        /// Accepts the call type without storing it; each method here receives its call type as a
        /// parameter.
        /// </summary>
        public void SetServerCallType(ServerCallType type)
        {
        }

        /// <summary>
        /// Passes true as the convertMessage flag and this class's status handler to the base
        /// conversion.
        /// </summary>
        public static Exception ConvertWebExceptionReal(Exception exception, bool isO365Auth, bool isCardAction)
        {
            return ConvertWebException(exception, true, isO365Auth, isCardAction, HandleHttpErrorStatusCode);
        }

        /// <summary>
        /// Instance entry point for the base class; it uses the same conversion as the static
        /// method.
        /// </summary>
        public override Exception ConvertWebException(Exception exception, bool isO365Auth, bool isCardAction)
        {
            return ConvertWebExceptionReal(exception, isO365Auth, isCardAction);
        }
        /// <summary>
        /// Maps an HTTP error status to an exception type; statuses with no case of their own fall
        /// to the range check in default.
        /// </summary>
        protected static Exception HandleHttpErrorStatusCode(System.Net.WebException webException, System.Net.HttpStatusCode statusCode, bool convertMessage, bool isO365Auth, bool isCardAction)
        {
            switch (statusCode)
            {
                case System.Net.HttpStatusCode.BadRequest:
                case System.Net.HttpStatusCode.NotFound:
                case System.Net.HttpStatusCode.ServiceUnavailable:
                    // 400, 404 and 503 all mean an invalid server or instance; IsBadRequest is
                    // true only for 400.
                    return new InvalidServerOrInstanceException(webException) { IsBadRequest = (statusCode == System.Net.HttpStatusCode.BadRequest) };
                case System.Net.HttpStatusCode.Unauthorized:
                    // 401 gives an authentication failure without the web exception for Office 365
                    // logins and a credentials error wrapping it otherwise.
                    if (isO365Auth)
                    {
                        return new O365AuthenticationFailedException();
                    }
                    else
                    {
                        return new InvalidCredentialsException(webException);
                    }
                // 504 becomes a timeout; other 5xx codes go to the body conversion below.
                case System.Net.HttpStatusCode.GatewayTimeout:
                    return new RequestTimeoutException(webException);
                default:
                    // Other 4xx codes, for example 403 or 405, become a plain exception with the
                    // response's status description.
                    if (statusCode >= System.Net.HttpStatusCode.BadRequest && statusCode < System.Net.HttpStatusCode.InternalServerError)
                    {
                        // The response is checked for the IHttpWebResponse wrapper before falling
                        // back to the standard HttpWebResponse.
                        if (webException.Response is IHttpWebResponse)
                        {
                            return new Exception(((IHttpWebResponse)webException.Response).StatusDescription, webException);
                        }
                        else
                        {
                            return new Exception(((System.Net.HttpWebResponse)webException.Response).StatusDescription, webException);
                        }
                    }
                    else
                    {
                        // 500, 502 and any status outside 400 to 499 are converted from the
                        // response body with FaultParser.Parse.
                        return ConvertWebExceptionByResponseString(webException, convertMessage, isO365Auth, FaultParser.Parse);
                    }
            }
        }
    }
}

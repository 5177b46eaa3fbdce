/*
 * Talks to the server's OData V4 endpoints and their JSON API routes on behalf of the
 * protocol-caller interface. It reads configuration, data, deleted cards and change logs with GET
 * requests, using $filter, key segments and a Prefer page-size header, and follows next links for
 * later chunks. It writes cards and change logs with POST, PATCH and DELETE requests guarded by
 * If-Match eTags, and it calls code unit, page action and report functions. Most operations build
 * a JSON body in a JsonContent, often through NAVMessageParamWriterJson fed to the base class's
 * content builders, then describe the request in HttpCallParamsInitParams. CreateHttpCallParams
 * turns that into a URL and headers through CreateUrl and CreateUrlExtension before the base
 * class's CallWebService or CallWebServiceReader sends it and a parser reads the reply. Page
 * action lookups read the metadata stored by SetMetadataInfo, so that call must come first.
 */
using AldeLin.Card;
using AldeLin.Card.FieldValues;
using static AldeLin.Card.FunctionExecuter;
using AldeLin.Login;
using AldeLin.Model;
using AldeLin.Model.Configuration;
using AldeLin.Model.AldeLinConfiguration;
using AldeLin.Offline;
using AldeLin.Utils;
using AldeLin.WebService.Caller;
using AldeLin.WebService.Parser;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;

namespace AldeLin.WebService.Caller
{
    /// <summary>
    /// Protocol caller for the OData/JSON transport. Most interface members are implemented
    /// explicitly, so they are reached only through INAVProtocolCaller, and several members throw
    /// NotSupportedException because this transport has no route for them.
    /// </summary>
    public class ODataCaller : NAVProtocolCallerBase, INAVProtocolCaller
    {
        /// <summary>
        /// Company name as passed through Uri.EscapeUriString, inserted into "Company('…')" path
        /// segments and "?Company=…" query parameters.
        /// </summary>
        private string _Company;
        /// <summary>
        /// Company id used unescaped in the "companies(…)" prefix of the custom JSON API routes.
        /// </summary>
        private string _CompanyId;
        /// <summary>
        /// Action metadata used to find parameter names for page actions and reports; it stays null
        /// until SetMetadataInfo is called, and lookups made before then fail with a
        /// NullReferenceException.
        /// </summary>
        private MetadataInfo _MetadataInfo;
        /// <summary>
        /// Root of the custom JSON API, selected by CreateUrl for APIType.Page requests.
        /// </summary>
        protected string _WebServiceURLApi;
        /// <summary>
        /// Root of the standard v2.0 API, selected by CreateUrl for APIType.Base requests such as
        /// the companies list.
        /// </summary>
        protected string _WebServiceURLApiBase;
        /// <summary>
        /// Describes one group of requests inside a JSON batch. Either Items holds one entry per
        /// request, turned into a body by ContentCreatorFunction, or Items is null and the
        /// ready-made Content is sent as a single request. KeysUrlParamsList and HeaderParams, when
        /// set, are indexed by the same position as Items, or by position 0 for the single-request
        /// case.
        /// </summary>
        private class BatchContentTypeInfo
        {
            public string PageName { get; set; }
            public APIType APIType { get; set; }
            public IList<string> KeysUrlParamsList { get; set; }
            public IList<object> Items { get; set; }
            public IList<Dictionary<string, string>> HeaderParams { get; set; }
            public Func<object, JsonContent> ContentCreatorFunction { get; set; }
            public string Content { get; set; }
        }

        /// <summary>
        /// Adapter that lets the base class's Create…Content builders write their named parameters
        /// into a JsonContent instead of another message format.
        /// </summary>
        private class NAVMessageParamWriterJson : NAVProtocolCallerBase.INAVMessageParamWriter
        {
            private JsonContent _JsonContent;
            public NAVMessageParamWriterJson(JsonContent jsonContent)
            {
                _JsonContent = jsonContent;
            }
            public void Write(string name, string value)
            {
                _JsonContent.AddValue(name, value);
            }
            /// <summary>
            /// The encode flag is ignored, so string values are always written as JSON-escaped,
            /// quoted strings.
            /// </summary>
            public void Write(string name, string value, bool encode)
            {
                Write(name, value);
            }
            /// <summary>
            /// Integers are written as bare JSON numbers.
            /// </summary>
            public void Write(string name, int value)
            {
                _JsonContent.AddValue(name, value);
            }
            /// <summary>
            /// The text is written unquoted, so the caller must pass something that is already a
            /// valid JSON number.
            /// </summary>
            public void WriteNumber(string name, string value)
            {
                _JsonContent.AddValue(name, value, false);
            }
            /// <summary>
            /// Embeds the nested object's closed text; the nested JsonContent must be complete
            /// before this call, because later additions to it are not seen.
            /// </summary>
            public void WriteObject(string name, JsonContent entity)
            {
                _JsonContent.AddValue(name, entity.GetResult(), false);
            }
            /// <summary>
            /// The string is inserted raw, so it must already be JSON text, such as the result of
            /// GetResult.
            /// </summary>
            public void WriteObject(string name, string entity)
            {
                _JsonContent.AddValue(name, entity, false);
            }
            /// <summary>
            /// Each entity is closed with GetResult and written as an element of a JSON array.
            /// </summary>
            public void WriteObjects(string name, IList<JsonContent> entities)
            {
                _JsonContent.AddArray(name, entities.Select(e => e.GetResult()).ToList());
            }
        }

        /// <summary>
        /// Builds JSON object text by appending to a StringBuilder. The builder keeps the opening
        /// brace and the members, and the closing brace is added only to the copy that GetResult
        /// returns. For example, AddValue("a", "x") followed by AddValue("b", 5) gives the result
        /// {"a" : "x", "b" : 5}, spread over several lines.
        /// </summary>
        private class JsonContent
        {
            /// <summary>
            /// Tracks whether a comma separator is needed before the next member and whether
            /// GetResult must close the last line.
            /// </summary>
            private bool _IsValueAdded = false;
            private StringBuilder _Content = new StringBuilder();
            public JsonContent()
            {
                // The constructor opens the object at once, so an instance with no members still
                // yields "{" followed by "}".
                _Content.AppendLine("{");
            }
            public void AddType(string typeName)
            {
                AddValue("@odata.type", typeName);
            }
            public void AddValue(string name, int value)
            {
                AddValue(name, value.ToString(), false);
            }
            public void AddValue(string name, string value)
            {
                AddValue(name, value, true);
            }
            /// <summary>
            /// When encode is true, the value goes through JsonConvert.ToString, which quotes and
            /// escapes it; a null string therefore becomes the JSON literal null. When encode is
            /// false, the text is written as it is, for numbers or nested JSON.
            /// </summary>
            public void AddValue(string name, string value, bool encode)
            {
                if (_IsValueAdded)
                {
                    _Content.AppendLine(",");
                }
                // Member names are not escaped, so they must be plain JSON-safe identifiers.
                _Content.AppendFormat("\"{0}\" : {1}", name, encode ? JsonConvert.ToString(value) : value);
                _IsValueAdded = true;
            }
            /// <summary>
            /// Writes a named array whose elements are inserted raw, separated by commas and line
            /// breaks; an empty list gives "[]".
            /// </summary>
            public void AddArray(string name, IList<string> entities)
            {
                if (_IsValueAdded)
                {
                    _Content.AppendLine(",");
                }
                _Content.AppendFormat("\"{0}\" :", name);
                _Content.AppendLine("[");
                for (int i = 0; i < entities.Count; i++)
                {
                    if (i > 0)
                    {
                        _Content.AppendLine(",");
                    }
                    _Content.Append(entities[i]);
                }
                _Content.AppendLine("]");
                _IsValueAdded = true;
            }
            /// <summary>
            /// Works on a copy, so the builder stays open: GetResult can be called more than once,
            /// and members added later show up in the next result.
            /// </summary>
            public string GetResult()
            {
                StringBuilder content = new StringBuilder(_Content.ToString());
                if (_IsValueAdded)
                {
                    content.AppendLine();
                }
                content.AppendLine("}");
                return content.ToString();
            }
            /// <summary>
            /// Returns the unfinished text without the closing brace; request bodies use GetResult
            /// instead.
            /// </summary>
            public override string ToString()
            {
                return _Content.ToString();
            }
        }

        /// <summary>
        /// Request description consumed by CreateHttpCallParams and CreateUrlExtension. Which
        /// fields are set selects the URL form: FunctionName for function calls, PageName for
        /// entity sets, neither for $metadata or $batch, and NextChunkUrl to reuse a server next
        /// link.
        /// </summary>
        private class HttpCallParamsInitParams
        {
            public string PageName { get; set; }
            public string FunctionName { get; set; }
            public FunctionType? FunctionType { get; set; }
            public string Content { get; set; }
            public Dictionary<string, string> HeaderParams { get; set; }
            public int Timeout { get; set; }
            public HttpMethodType MethodType { get; set; }
            public string NextChunkUrl { get; set; }
            public string KeysUrlParams { get; set; }
            public string FilterUrlParams { get; set; }
            public APIType APIType { get; set; }
            public string LinePageName { get; set; }
            public bool IsResponseCanBeEmpty { get; set; }

            /// <summary>
            /// The defaults are a 120 timeout, a POST request and a code unit function type.
            /// APIType is left at its default value, None, which selects the ODataV4 root.
            /// </summary>
            public HttpCallParamsInitParams()
            {
                Timeout = 120;
                MethodType = HttpMethodType.POST;
                FunctionType = ODataCaller.FunctionType.CodeUnit;
            }
        }

        /// <summary>
        /// Selects the URL root and path form: None uses the ODataV4 "Company('…')" paths, Page
        /// uses the custom API under "companies(…)", and Base uses the standard v2.0 API with the
        /// page name as the path.
        /// </summary>
        private enum APIType
        {
            None,
            Page,
            Base
        }

        /// <summary>
        /// Chooses how a function URL is formed when FunctionName is set.
        /// </summary>
        private enum FunctionType
        {
            Page,
            CodeUnit,
            Report
        }

        /// <summary>
        /// Content-Type that CreateHttpCallParams adds to every request; it is also merged into the
        /// header of the change-log batch request.
        /// </summary>
        private static readonly Dictionary<string, string> JSON_HEADER_PARAMS_CONTENT = new Dictionary<string, string>() { { "Content-Type", "application/json;odata.metadata=minimal" } };
        /// <summary>
        /// Guid field descriptor used to filter by the record's unique id in ReadByKey.
        /// </summary>
        private static readonly Field __SystemIdField = new Field()
        {
            Name = "SystemId",
            Type = FieldType.Guid
        };
        /// <summary>
        /// Descriptor of the change-log header entity of the custom API, used to build filters and
        /// key segments for it.
        /// </summary>
        private static readonly Page __OfflineCockpitPageOData = new Page("offlineModificationHeaderAPI")
        {
            Type = PageType.ListCard
        };
        /// <summary>
        /// Descriptor of the change-log line entity, used to build the key segments of individual
        /// lines.
        /// </summary>
        private static readonly Page __OfflineCockpitLinePageOData = new Page("offlineModificationLine")
        {
            Type = PageType.ListCard
        };
        /// <summary>
        /// Line number key field; the header entry is addressed with Line_No 0, and each line with
        /// its own number.
        /// </summary>
        private static readonly Field __OfflineCockpitLineNoFieldOData = new Field()
        {
            Name = "Line_No",
            Type = FieldType.Integer
        };

        protected override bool IsTextResultTraingNeeded => false;

        /// <summary>
        /// Sets the OData version and Accept headers on the base header dictionary, which every
        /// request starts from.
        /// </summary>
        public ODataCaller(LoginConfiguration loginConfig, O365AuthResult o365AuthResult, string serverLocaleId)
            : base(loginConfig, o365AuthResult, serverLocaleId)
        {
            _BaseHttpHeaderParams["OData-Version"] = "4.0";
            _BaseHttpHeaderParams["Accept"] = "application/json";
            // Escaping here means every URL that embeds the company name already carries the
            // escaped form, for example spaces as %20.
            _Company = Uri.EscapeUriString(loginConfig.Company);
            _CompanyId = loginConfig.CompanyId;
        }

        /// <summary>
        /// The ODataV4 root becomes the default URL root in CreateUrl when the request has no API
        /// type.
        /// </summary>
        protected override string CreateWebServiceUrl(string webServiceURLBase, LoginConfiguration loginConfig)
        {
            return string.Format("{0}ODataV4/", webServiceURLBase);
        }

        /// <summary>
        /// Adds the two JSON API roots next to the ODataV4 root; both are built from the same
        /// server base URL.
        /// </summary>
        protected override void CreateAdditionalWebServiceUrls(string webServiceURLBase, LoginConfiguration loginConfig)
        {
            _WebServiceURLApi = string.Format("{0}api/lanvarel/aldelin/v2.0/", webServiceURLBase);
            _WebServiceURLApiBase = string.Format("{0}api/v2.0/", webServiceURLBase);
        }


        /// <summary>
        /// Builds the URL path and query relative to one of the roots, in two forms: with the
        /// tenant query part appended and without it. The without-tenant form is used for batch
        /// sub-requests, and CreateUrl prefixes both forms with the root. hasParams records whether
        /// a "?" has already been written, so later parts join with "&amp;" instead.
        /// </summary>
        private void CreateUrlExtension(HttpCallParamsInitParams initParams, out string urlExtWithTenant, out string urlExtWithoutTenant)
        {
            bool hasParams = false;
            if (string.IsNullOrEmpty(initParams.FunctionName))
            {
                // Neither a function nor a page was named, so the request targets a service
                // document: GET reads $metadata, and any other method posts a JSON batch.
                if (string.IsNullOrEmpty(initParams.PageName))
                {
                    if (initParams.MethodType == HttpMethodType.GET)
                    {
                        urlExtWithoutTenant = "$metadata";
                    }
                    else
                    {
                        urlExtWithoutTenant = "$batch";
                    }
                }
                else if (initParams.APIType == APIType.Base)
                {
                    // The standard API takes the page name as the whole path, with no company
                    // prefix and no keys.
                    urlExtWithoutTenant = initParams.PageName;
                }
                else
                {
                    string prefix = "";
                    string pageName = initParams.PageName;
                    if (initParams.APIType == APIType.Page)
                    {
                        prefix = string.Format("companies({0})", _CompanyId);
                        if (!string.IsNullOrEmpty(initParams.LinePageName))
                        {
                            // The expand option already opens the query string, so hasParams is
                            // set and any filter added later joins with "&".
                            pageName += "?$expand=" + initParams.LinePageName;
                            hasParams = true;
                        }
                    }
                    else
                    {
                        prefix = string.Format("Company('{0}')", _Company);
                    }
                    // The key segment is appended directly after the entity name. For example,
                    // page Customer with keys "('1001')" under company Main gives
                    // "Company('Main')/Customer('1001')".
                    urlExtWithoutTenant = string.Format("{0}/{1}{2}", prefix, pageName, string.IsNullOrEmpty(initParams.KeysUrlParams) ? "" : initParams.KeysUrlParams);
                }
            }
            else
            {
                // Code unit functions are all exposed under the AldeLinFunctions service. For
                // example, function X gives "AldeLinFunctions_X?Company=Name". Reports use
                // "<service>_<report>". Page actions use "<page><keys>/NAV.<action>".
                if (initParams.FunctionType.Value == FunctionType.CodeUnit)
                {
                    urlExtWithoutTenant = string.Format("{0}_{1}?Company={2}", "AldeLinFunctions", initParams.FunctionName, _Company);
                }
                else if (initParams.FunctionType.Value == FunctionType.Report)
                {
                    urlExtWithoutTenant = string.Format("{0}_{1}?Company={2}", initParams.PageName, initParams.FunctionName, _Company);
                }
                else
                {
                    urlExtWithoutTenant = string.Format("{0}{1}/NAV.{2}?Company={3}", initParams.PageName, initParams.KeysUrlParams, initParams.FunctionName, _Company);
                }
                // Every function URL already carries "?Company=", so filters and the tenant part
                // are always joined with "&".
                hasParams = true;
            }
            // The filter text is appended as given. For example, "$filter=(Qty%20eq%205)" on
            // "Company('Main')/Item" gives "Company('Main')/Item?$filter=(Qty%20eq%205)".
            if (!string.IsNullOrEmpty(initParams.FilterUrlParams))
            {
                if (hasParams)
                {
                    urlExtWithoutTenant += "&";
                }
                else
                {
                    urlExtWithoutTenant += "?";
                    hasParams = true;
                }
                urlExtWithoutTenant += initParams.FilterUrlParams;
            }
            // With no tenant part configured, both output forms are identical.
            if (string.IsNullOrEmpty(_TenantUrlPart))
            {
                urlExtWithTenant = urlExtWithoutTenant;
            }
            else
            {
                // A tenant part T becomes "?T" on a bare path and "&T" after an existing query,
                // such as "AldeLinFunctions_X?Company=Main&T".
                urlExtWithTenant = urlExtWithoutTenant + (hasParams ? "&" : "?") + _TenantUrlPart;
            }
        }

        /// <summary>
        /// Prefixes the path from CreateUrlExtension with the root that matches the API type.
        /// APIType.Base and APIType.Page return early, so the ODataV4 root is used only for
        /// APIType.None.
        /// </summary>
        private void CreateUrl(HttpCallParamsInitParams initParams, out string urlWithTenant, out string urlWithoutTenant)
        {
            CreateUrlExtension(initParams, out string urlExtWithTenant, out string urlExtWithoutTenant);
            if (initParams.APIType == APIType.Base)
            {
                urlWithoutTenant = _WebServiceURLApiBase + urlExtWithoutTenant;
                urlWithTenant = _WebServiceURLApiBase + urlExtWithTenant;
                return;
            }
            else if (initParams.APIType == APIType.Page)
            {
                urlWithoutTenant = _WebServiceURLApi + urlExtWithoutTenant;
                urlWithTenant = _WebServiceURLApi + urlExtWithTenant;
                return;
            }
            urlWithoutTenant = _WebServiceURL + urlExtWithoutTenant;
            urlWithTenant = _WebServiceURL + urlExtWithTenant;
        }

        /// <summary>
        /// Turns a request description into the base class's HttpCallParams. It resolves the body,
        /// the headers and both URL forms, and reuses a server next link as the URL when one is
        /// given.
        /// </summary>
        private HttpCallParams CreateHttpCallParams(HttpCallParamsInitParams initParams)
        {
            // The call parameters start out sharing the base header dictionary; it is copied
            // before per-call headers are written into it.
            HttpCallParams httpCallParams = new HttpCallParams()
            {
                HeaderParams = _BaseHttpHeaderParams,
                MethodType = initParams.MethodType,
                Timeout = initParams.Timeout,
                IsResponseCanBeEmpty = initParams.IsResponseCanBeEmpty
            };
            if (initParams.Content == null)
            {
                // A GET request without content sends no body, while other methods without content
                // send an empty body text.
                httpCallParams.ContentText = initParams.MethodType == HttpMethodType.GET ? null : "";
            }
            else
            {
                httpCallParams.ContentText = initParams.Content;
                // Copies the shared base headers before anything request-specific is written, so
                // one call's headers do not remain in the dictionary for later calls.
                if (httpCallParams.HeaderParams == _BaseHttpHeaderParams)
                {
                    httpCallParams.HeaderParams = httpCallParams.HeaderParams.ToDictionary(keyValue => keyValue.Key, keyValue => keyValue.Value);
                }
            }
            // Every request gets the JSON Content-Type with minimal OData metadata.
            foreach (var keyValue in JSON_HEADER_PARAMS_CONTENT)
            {
                httpCallParams.HeaderParams[keyValue.Key] = keyValue.Value;
            }
            // Per-call headers such as If-Match, Prefer or Isolation override same-named entries,
            // but only on a private copy of the base headers.
            if (initParams.HeaderParams != null)
            {
                if (httpCallParams.HeaderParams == _BaseHttpHeaderParams)
                {
                    httpCallParams.HeaderParams = httpCallParams.HeaderParams.ToDictionary(keyValue => keyValue.Key, keyValue => keyValue.Value);
                }
                foreach (var keyValue in initParams.HeaderParams)
                {
                    httpCallParams.HeaderParams[keyValue.Key] = keyValue.Value;
                }
            }

            // Without a next link, the URL is built from the description; with one, the
            // server-supplied link is used verbatim and the page, filter and key fields are
            // ignored.
            if (initParams.NextChunkUrl == null)
            {
                CreateUrl(initParams, out string urlWithTenant, out string urlWithoutTenant);
                httpCallParams.UrlOri = urlWithTenant;
                httpCallParams.UrlOriWithoutTenant = urlWithoutTenant;
            }
            else
            {
                httpCallParams.UrlOri = initParams.NextChunkUrl;
                if (string.IsNullOrEmpty(_TenantUrlPart))
                {
                    httpCallParams.UrlOriWithoutTenant = initParams.NextChunkUrl;
                }
                else
                {
                    // The without-tenant form drops the last occurrence of the tenant part and
                    // leaves the "&" or "?" before it. For example, "…$skiptoken=5&T" becomes
                    // "…$skiptoken=5&". The link must contain the tenant part, otherwise
                    // LastIndexOf returns -1 and Remove throws.
                    int tenantIndex = initParams.NextChunkUrl.LastIndexOf(_TenantUrlPart);
                    httpCallParams.UrlOriWithoutTenant = initParams.NextChunkUrl.Remove(tenantIndex, _TenantUrlPart.Length);
                }
            }
            return httpCallParams;
        }

        /// <summary>
        /// Calls the configuration code unit function whose name is the base name with the function
        /// version appended (version 3 gives the base name followed by "3"), and passes the same
        /// version to the parser.
        /// </summary>
        Config INAVProtocolCaller.GetConfiguration(string lastQueryId, string deviceId, string schemaVersion, bool isOffline, bool isAutoOfflineOnline, string username, string flowFilters, string offlinePagesSyncDate, int functionVersion, ServerCallType callType)
        {
            JsonContent content = new JsonContent();
            CreateGetConfigurationContent(lastQueryId, deviceId, schemaVersion, isOffline, isAutoOfflineOnline, username, flowFilters, offlinePagesSyncDate, functionVersion, new NAVMessageParamWriterJson(content));
            // Goes through the code unit URL form, "AldeLinFunctions_<name>?Company=…", because
            // FunctionType keeps its CodeUnit default.
            string response = CallWebService(new ServiceCallerParam(callType, CreateHttpCallParams(new HttpCallParamsInitParams()
            {
                FunctionName = FUNCTION_NAME_INITIALIZE_CONFIGURATION + functionVersion.ToString(),
                Content = content.GetResult()
            })));

            return ConfigParser.ParseJson(response, functionVersion);
        }

        /// <summary>
        /// Sends the configuration check parameters to the check function and returns the single
        /// value that FunctionResultParser extracts from the reply.
        /// </summary>
        string INAVProtocolCaller.CheckConfiguration(string lastQueryId, string deviceId, string schemaVersion, string username, ServerCallType callType)
        {
            JsonContent content = new JsonContent();
            CreateCheckConfigurationContent(lastQueryId, deviceId, schemaVersion, username, new NAVMessageParamWriterJson(content));
            return FunctionResultParser.ParseJsonValue(CallWebService(new ServiceCallerParam(callType, CreateHttpCallParams(new HttpCallParamsInitParams()
            {
                FunctionName = FUNCTION_NAME_CHECK_CONFIGURATION,
                Content = content.GetResult()
            }))));
        }

        /// <summary>
        /// A call with no content: CreateHttpCallParams leaves the body empty for this POST, and
        /// only the timeout is passed in.
        /// </summary>
        string INAVProtocolCaller.GetSchemaId(int timeout, ServerCallType callType)
        {
            return FunctionResultParser.ParseJsonValue(CallWebService(new ServiceCallerParam(callType, CreateHttpCallParams(new HttpCallParamsInitParams()
            {
                FunctionName = FUNCTION_NAME_GET_SCHEMA_ID,
                Timeout = timeout
            }))));
        }

        /// <summary>
        /// The schema readers below all go through GetConfigItem, which pages through the named
        /// entity set and hands the parser a temporary file instead of the whole response in
        /// memory. The queryId parameter is not used in this transport.
        /// </summary>
        SchemaItems<AldeLinPage> INAVProtocolCaller.GetPages(string queryId, ServerCallType callType)
        {
            return GetConfigItem<AldeLinPage>("AldeLinPage", PageParser.ParseJson, callType);
        }

        /// <summary>
        /// Older add-on versions, as decided by AddonVersionHelper, need the fields sorted by page
        /// name and order on the server side.
        /// </summary>
        SchemaItems<AldeLinField> INAVProtocolCaller.GetFields(string queryId, ServerCallType callType, Version addonVersion)
        {
            string additionalUrlParam = null;
            // EscapeUriString leaves "&", "$" and "," as they are and turns the space into %20.
            // The text then goes in as the filter part, after "?" on a plain entity-set URL.
            if (AddonVersionHelper.IsUrlOrderByNeeded(addonVersion))
            {
                additionalUrlParam = Uri.EscapeUriString("&$orderby=PageName, Order");
            }
            return GetConfigItem<AldeLinField>("AldeLinField", FieldParser.ParseJson, callType, additionalUrlParam);
        }

        SchemaItems<AldeLinRelation> INAVProtocolCaller.GetRelations(string queryId, ServerCallType callType)
        {
            return GetConfigItem<AldeLinRelation>("AldeLinRelation", RelationParser.ParseJson, callType);
        }

        SchemaItems<AldeLinCondition> INAVProtocolCaller.GetConditions(string queryId, ServerCallType callType)
        {
            return GetConfigItem<AldeLinCondition>("AldeLinCondition", ConditionParser.ParseJson, callType);
        }

        SchemaItems<AldeLinOperation> INAVProtocolCaller.GetOperations(string queryId, ServerCallType callType)
        {
            return GetConfigItem<AldeLinOperation>("AldeLinOperation", OperationParser.ParseJson, callType);
        }

        SchemaItems<AldeLinFilter> INAVProtocolCaller.GetFilters(string queryId, ServerCallType callType)
        {
            return GetConfigItem<AldeLinFilter>("AldeLinFilter", FilterParser.ParseJson, callType);
        }

        SchemaItems<AldeLinAdditionalCodeField> INAVProtocolCaller.GetAdditionalCodeFields(string queryId, ServerCallType callType)
        {
            return GetConfigItem<AldeLinAdditionalCodeField>("AldeLinAdditionalCodeField", AdditionalCodeFieldParser.ParseJson, callType);
        }

        /// <summary>
        /// Overload for schema pages that need no extra URL parameters.
        /// </summary>
        private SchemaItems<T> GetConfigItem<T>(string pageName, Func<string, SchemaItems<T>> parse, ServerCallType callType)
        {
            return GetConfigItem(pageName, parse, callType, null);
        }

        /// <summary>
        /// Streams the whole entity set into a file, then parses that file. A size of 0 sends no
        /// Prefer header, so the server's own page size applies.
        /// </summary>
        private SchemaItems<T> GetConfigItem<T>(string pageName, Func<string, SchemaItems<T>> parse, ServerCallType callType, string additionalUrlParam)
        {
            string resultFilePath;
            // The reader is disposed before parsing, so the file is complete and the connection is
            // released when parse runs.
            using (var reader = GetReadMultipleReader(pageName, additionalUrlParam, 0, callType))
            {
                resultFilePath = ODataConfigItemParserHelper.SaveStream(reader);
            }
            // If parsing throws, the temporary file is deleted before the exception is rethrown,
            // so failed reads leave no file behind. On success, the parser receives the path and
            // cleanup is left to it.
            try
            {
                return parse(resultFilePath);
            }
            catch (Exception)
            {
                if (MNPlatform.Inst.SystemFileHelper.IsFileExists(resultFilePath))
                {
                    MNPlatform.Inst.SystemFileHelper.DeleteFile(resultFilePath);
                }
                throw;
            }
        }

        /// <summary>
        /// Page existence checks have no OData route here, so callers get NotSupportedException.
        /// </summary>
        void INAVProtocolCaller.CheckPage(string pageName, ServerCallType callType)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// POSTs a new record to the page's entity set and parses the returned entity as the new
        /// card.
        /// </summary>
        Data INAVProtocolCaller.CreateCard(Page page, IList<FieldAndValue> creationValues, ServerCallType callType)
        {
            JsonContent content = CreateCreateCardContent(creationValues);

            var responseText = CallWebService(new ServiceCallerParam(callType, CreateHttpCallParams(new HttpCallParamsInitParams()
            {
                PageName = page.Name,
                Content = content.GetResult()
            }), true));

            return DataParser.ParseJson(page, responseText, false);
        }

        /// <summary>
        /// Writes each creation value with its type-specific JSON form, then a SystemId generated
        /// on the client as a new Guid. The new record's id is therefore chosen by the client, and
        /// a creation value named SystemId would produce a duplicate member.
        /// </summary>
        private static JsonContent CreateCreateCardContent(IList<FieldAndValue> creationValues)
        {
            JsonContent content = new JsonContent();
            foreach (FieldAndValue fieldAndValue in creationValues)
            {
                AddFieldAndValueToContent(content, fieldAndValue);
            }
            content.AddValue("SystemId", Guid.NewGuid().ToString());
            return content;
        }

        /// <summary>
        /// Creates many records in one JSON batch: one POST sub-request per creation list, each
        /// built by CreateCreateCardContent, sent to $batch with snapshot isolation.
        /// </summary>
        Data INAVProtocolCaller.CreateCards(Page page, IList<IList<FieldAndValue>> creationValuesList, ServerCallType callType)
        {
            // Items are boxed as object so that one BatchContentTypeInfo shape serves every batch
            // type; the creator lambda casts each item back to its list type.
            JsonContent batchContent = CreateBatchContent(new BatchContentTypeInfo[]{
                new BatchContentTypeInfo()
                {
                    PageName =  page.Name,
                    Items = creationValuesList.Cast<object>().ToList(),
                    ContentCreatorFunction = creationValues => CreateCreateCardContent((IList<FieldAndValue>)creationValues)
                }
            }, HttpMethodType.POST);

            Data items = new Data();

            // With no page or function named, the request goes to "$batch" on the ODataV4 root.
            using (var reader = CallWebServiceReader(new ServiceCallerParam(callType, CreateHttpCallParams(new HttpCallParamsInitParams()
            {
                Content = batchContent.GetResult(),
                HeaderParams = new Dictionary<string, string> { { "Isolation", "snapshot" } }
            }))))
            {
                // Each sub-response in the batch reply is parsed into one data item and added in
                // the order the parser yields them.
                foreach (var item in ParserBase.ParseBatchResultJson(reader, jProp => DataParser.ParseJsonDataItem(page, jProp.Value.Children())))
                {
                    items.AddItem(item);
                }
            }

            return items;
        }

        /// <summary>
        /// PATCHes the modified values of one record. The record is addressed by its key segment
        /// and guarded with If-Match, using the eTag taken from the stored key.
        /// </summary>
        Data INAVProtocolCaller.UpdateCard(Page page, UpdateCardInfo updateInfo, ServerCallType callType)
        {
            // If the server's record has changed since the key was read, the eTag no longer
            // matches and the server answers with a conflict, which HandleHttpErrorStatusCode
            // turns into CardModifiedException.
            string eTag = NAVKeyHelper.GetETagFromODataKey(updateInfo.Key);
            JsonContent content = CreateUpdateCardContent(updateInfo.ModifiedValues);

            // When a key field itself is being changed, the URL must still name the record by its
            // old key values, so they are restored before the key segment is built.
            HttpCallParams httpCallParams = CreateHttpCallParams(new HttpCallParamsInitParams()
            {
                PageName = page.Name,
                Content = content.GetResult(),
                HeaderParams = CretaETagHeaderParam(eTag),
                KeysUrlParams = CreateKeysUrlParams(page, CreateOriginalKeyFiltersIfKeyModified(updateInfo.KeyFilters, updateInfo.ModifiedValues) ?? updateInfo.KeyFilters),
                MethodType = HttpMethodType.PATCH
            });

            string responseText = CallWebService(new ServiceCallerParam(callType, httpCallParams, true));

            return DataParser.ParseJson(page, responseText, false);
        }

        /// <summary>
        /// Returns key filters that use old values for key fields whose modification is recorded. A
        /// key filter is replaced when its field has a modified value with a non-empty old value
        /// and the filter's real value differs from the new value. For example, keys [Type="Order",
        /// No="1001"] with a change to No from "1000" to "1002" give [Type="Order", No="1000"].
        /// When nothing is replaced, a copy of the original list is returned.
        /// </summary>
        private static List<FilterCriteria> CreateOriginalKeyFiltersIfKeyModified(IList<FilterCriteria> keyFilters, IList<FieldAndValueAndOldValue> modifiedValues)
        {
            List<FilterCriteria> newKeyValues = null;
            for (int i = 0; i < keyFilters.Count; i++)
            {
                FilterCriteria keyFilter = keyFilters[i];
                FieldAndValueAndOldValue modifiedValue = modifiedValues.FirstOrDefault(mv => mv.Field.Name == keyFilter.Field.Name);
                if (modifiedValue != null && !string.IsNullOrEmpty(modifiedValue.OldValue) && keyFilter.FieldValue.GetReal() != modifiedValue.Value)
                {
                    // The new list is created only at the first replacement, and the keys before
                    // it are copied in with Take(i) so that the order of positions is kept.
                    if (newKeyValues == null)
                    {
                        newKeyValues = new List<FilterCriteria>();
                        if (i > 0)
                        {
                            newKeyValues.AddRange(keyFilters.Take(i));
                        }
                    }
                    // The old value is converted into a typed field value for this key field, so
                    // the key segment renders it the same way as a normal key.
                    newKeyValues.Add(new FilterCriteria(keyFilter.Field, FieldValueFactory.CreateWithRealValue(keyFilter.Field, modifiedValue.OldValue)));
                }
                else if (newKeyValues != null)
                {
                    newKeyValues.Add(keyFilter);
                }
            }
            return newKeyValues ?? keyFilters.ToList();
        }

        /// <summary>
        /// Only the new values are written to the PATCH body; old values serve only to rebuild the
        /// key segment.
        /// </summary>
        private static JsonContent CreateUpdateCardContent(IEnumerable<FieldAndValueAndOldValue> modifiedValues)
        {
            JsonContent content = new JsonContent();
            foreach (FieldAndValue field in modifiedValues)
            {
                AddFieldAndValueToContent(content, field);
            }
            return content;
        }

        /// <summary>
        /// Chooses the JSON form by field type. Integers and decimals are written as bare numbers,
        /// options as the caption of the option whose value matches, and all other types as quoted
        /// strings.
        /// </summary>
        private static void AddFieldAndValueToContent(JsonContent content, FieldAndValue fieldAndValue)
        {
            if (fieldAndValue.Field.Type == FieldType.Integer || fieldAndValue.Field.Type == FieldType.Decimal)
            {
                // The value text is inserted unquoted, so it must already be in JSON number form,
                // such as "12.5" and not a locale form like "12,5".
                content.AddValue(fieldAndValue.Field.Name, fieldAndValue.Value, false);
            }
            else if (fieldAndValue.Field.Type == FieldType.Option)
            {
                // For example, options with values "0" and "1" and captions "Open" and "Released",
                // given value "1", send "Released". First throws if no option has the given value.
                content.AddValue(fieldAndValue.Field.Name, fieldAndValue.Field.Options.First(o => o.Value == fieldAndValue.Value).Caption);
            }
            else
            {
                content.AddValue(fieldAndValue.Field.Name, fieldAndValue.Value);
            }
        }

        /// <summary>
        /// Updates many records in one JSON batch of PATCH sub-requests. Position i of the Items,
        /// HeaderParams and KeysUrlParamsList lists refers to the same update, so all three are
        /// built from the same updateInfos in the same order.
        /// </summary>
        Data INAVProtocolCaller.UpdateCards(Page page, List<UpdateCardInfo> updateInfos, ServerCallType callType)
        {

            // The creator lambda casts to List, so each ModifiedValues must be a List at run time,
            // otherwise it throws InvalidCastException.
            JsonContent batchContent = CreateBatchContent(new BatchContentTypeInfo[]{
                new BatchContentTypeInfo()
                {
                    PageName =  page.Name,
                    Items =  updateInfos.Select(updateInfo => updateInfo.ModifiedValues).Cast<object>().ToList(),
                    HeaderParams = updateInfos.Select(updateInfo => updateInfo.Key).Select(key => CretaETagHeaderParam(NAVKeyHelper.GetETagFromODataKey(key))).ToList(),
                    ContentCreatorFunction = modifiedValues => CreateUpdateCardContent((List<FieldAndValueAndOldValue>)modifiedValues),
                    KeysUrlParamsList = updateInfos.Select(updateInfo => CreateKeysUrlParams(page, CreateOriginalKeyFiltersIfKeyModified(updateInfo.KeyFilters, updateInfo.ModifiedValues) ?? updateInfo.KeyFilters)).ToList()
                }
            }, HttpMethodType.PATCH);

            Data items = new Data();

            // The batch goes to $batch with snapshot isolation, and each returned entity becomes
            // one data item in the result.
            using (var reader = CallWebServiceReader(new ServiceCallerParam(callType, CreateHttpCallParams(new HttpCallParamsInitParams()
            {
                Content = batchContent.GetResult(),
                HeaderParams = new Dictionary<string, string> { { "Isolation", "snapshot" } }
            }))))
            {
                foreach (var item in ParserBase.ParseBatchResultJson(reader, jProp => DataParser.ParseJsonDataItem(page, jProp.Value.Children())))
                {
                    items.AddItem(item);
                }
            }

            return items;

        }

        /// <summary>
        /// Deletes one record by key segment with If-Match. An empty reply counts as success; a
        /// non-empty reply is still passed to ParserBase.ParseJson.
        /// </summary>
        void INAVProtocolCaller.DeleteCard(Page page, string key, IList<FilterCriteria> keyFilters, ServerCallType callType)
        {
            string eTag = NAVKeyHelper.GetETagFromODataKey(key);
            var httpCallParams = CreateHttpCallParams(new HttpCallParamsInitParams()
            {
                PageName = page.Name,
                HeaderParams = CretaETagHeaderParam(eTag),
                KeysUrlParams = CreateKeysUrlParams(page, keyFilters),
                MethodType = HttpMethodType.DELETE,
                IsResponseCanBeEmpty = true
            });
            string responseText = CallWebService(new ServiceCallerParam(callType, httpCallParams, true));
            if (!string.IsNullOrEmpty(responseText))
            {
                ParserBase.ParseJson(responseText);
            }
        }

        /// <summary>
        /// Wraps the eTag in the If-Match header used for optimistic concurrency on updates,
        /// deletes and page actions.
        /// </summary>
        private static Dictionary<string, string> CretaETagHeaderParam(string eTag)
        {
            return new Dictionary<string, string> { { "If-Match", eTag } };
        }

        /// <summary>
        /// The code unit URL form ignores PageName, so this calls
        /// "AldeLinFunctions_DownloadServerFilters2?Company=…". The streamed reply is unpacked
        /// straight into filePath.
        /// </summary>
        void INAVProtocolCaller.DownloadServerFilters(string filePath, ServerCallType callType)
        {
            using (StreamReader stream = CallWebServiceReader(new ServiceCallerParam(callType, CreateHttpCallParams(new HttpCallParamsInitParams()
            {
                PageName = "AldeLinFunctions",
                FunctionName = "DownloadServerFilters2",
            }))))
            {
                CompressDataParser.ParseAndSaveJsonXml(stream, filePath, false);
            }
        }

        /// <summary>
        /// Sends the logout function call with its own timeout and ignores the reply.
        /// </summary>
        void INAVProtocolCaller.Logout(ServerCallType callType, int timeout)
        {
            CallWebService(new ServiceCallerParam(callType, CreateHttpCallParams(new HttpCallParamsInitParams()
            {
                FunctionName = FUNCTION_NAME_LOGOUT,
                Timeout = timeout
            })));
        }

        /// <summary>
        /// Runs a page action bound to a record. The body holds the function parameters in the
        /// order that the action's metadata lists them, and the URL has the form
        /// "&lt;page&gt;&lt;keys&gt;/NAV.&lt;function&gt;?Company=…" with If-Match from the key's
        /// eTag.
        /// </summary>
        FunctionResult INAVProtocolCaller.ExecuteFunction(Page page, string fieldName, string functionName, string key, IList<FilterCriteria> keyFilters,
            IList<FieldAndValue> parameters, bool hasRetrieveValue, string deviceId, GPSTracking.GPSTrackingPosition gps, ServerCallType callType)
        {
            string eTag = NAVKeyHelper.GetETagFromODataKey(key);
            JsonContent content = new JsonContent();
            // GetActionParamsForFunction reads the metadata stored by SetMetadataInfo and throws
            // if the page or the action is not listed there.
            CreateFunctionContent(page.Name, fieldName, eTag, parameters, hasRetrieveValue, deviceId, gps, GetActionParamsForFunction(page, functionName), new NAVMessageParamWriterJson(content));

            return CallWebServiceFunction(page, eTag, keyFilters, hasRetrieveValue, content.GetResult(), functionName, true, null, FunctionType.Page, callType);
        }


        /// <summary>
        /// Like ExecuteFunction but for blob modes. The reply is read with the blob parser, which
        /// can store file content at filePath.
        /// </summary>
        FunctionResult INAVProtocolCaller.ExecuteBlobFunction(Page page, string fieldName, string functionName, string key, IList<FilterCriteria> keyFilters,
            bool hasRetrieveValue, BlobFunctionMode mode, string content, string fileName, string filePath, string deviceID, GPSTracking.GPSTrackingPosition gps, ServerCallType callType)
        {
            string eTag = NAVKeyHelper.GetETagFromODataKey(key);
            JsonContent jsonContent = new JsonContent();
            CreateBlobFunctionContent(page.Name, fieldName, key, mode, content, fileName, deviceID, gps, GetActionParamsForFunction(page, functionName), new NAVMessageParamWriterJson(jsonContent));

            return CallWebServiceFunction(page, eTag, keyFilters, hasRetrieveValue, jsonContent.GetResult(), functionName, true, filePath, FunctionType.Page, callType);
        }

        private List<string> GetActionParamsForFunction(Page page, string functionName)
        {
            return GetActionParamsForFunction(page.Name, functionName);
        }

        /// <summary>
        /// Returns the metadata parameter names of the page action, or an empty list when the
        /// metadata lists none, so callers can iterate without a null check.
        /// </summary>
        private List<string> GetActionParamsForFunction(string pageName, string functionName)
        {
            MetadataActionInfo action = GetMetadataActionInfoForFunction(pageName, functionName);
            if (action.ParameterNames != null)
            {
                return action.ParameterNames;
            }
            return new List<string>();
        }

        private MetadataActionInfo GetMetadataActionInfoForFunction(Page page, string functionName)
        {
            return GetMetadataActionInfoForFunction(page.Name, functionName);
        }

        /// <summary>
        /// Looks the action up first by page name, then by function name. The two failure messages
        /// say which level was missing.
        /// </summary>
        private MetadataActionInfo GetMetadataActionInfoForFunction(string pageName, string functionName)
        {
            IList<MetadataActionInfo> actions;
            if (!_MetadataInfo.BoundActionsByPageName.TryGetValue(pageName, out actions))
            {
                throw new Exception("Action metadata not found (in pages) for function: " + functionName + " (page: " + pageName + ")");
            }
            // Names are compared exactly and case-sensitively, and the first match wins if a name
            // repeats.
            MetadataActionInfo actionInfo = actions.FirstOrDefault(action => action.Name == functionName);
            if (actionInfo == null)
            {
                throw new Exception("Action metadata not found (in functions) for function: " + functionName + " (page: " + pageName + ")");
            }
            return actionInfo;
        }

        /// <summary>
        /// Global actions are stored under "&lt;service&gt;_&lt;report&gt;", so service "S" and
        /// report "R" are looked up as "S_R".
        /// </summary>
        private MetadataActionInfo GetMetadataActionInfoForReport(string reportServiceName, string reportName)
        {
            string name = reportServiceName + "_" + reportName;
            MetadataActionInfo action;
            if (!_MetadataInfo.GlobalActionsByName.TryGetValue(name, out action))
            {
                throw new Exception("Global metadata not found for " + name);
            }
            return action;
        }

        /// <summary>
        /// Requires that the filters match the report's parameters one-to-one and in order. For
        /// example, filters [A, B] against parameters [A, C] fail at position 1, and a count
        /// difference fails before any name is compared.
        /// </summary>
        private void CheckReportParameters(string reportServiceName, string reportName, Page page, IList<FilterCriteriaCommon> commonFilters, IList<string> parameterNames)
        {
            if (parameterNames.Count != commonFilters.Count)
            {
                ThrowFunctionParametersMismatchedException(commonFilters, parameterNames);
            }
            for (int i = 0; i < commonFilters.Count; i++)
            {
                if (commonFilters[i].FieldName != parameterNames[i])
                {
                    ThrowFunctionParametersMismatchedException(commonFilters, parameterNames);
                }
            }
        }

        private static void ThrowFunctionParametersMismatchedException(IList<FilterCriteriaCommon> commonFilters, IList<string> parameterNames)
        {
            throw new FunctionParametersMismatchedException(commonFilters.Select(cf => cf.FieldName).ToList(), parameterNames);
        }

        /// <summary>
        /// Runs a report as a global action named "&lt;service&gt;_&lt;report&gt;". The page
        /// filters are converted to common filters and checked against the report's metadata
        /// parameter names unless force is set.
        /// </summary>
        FunctionResult INAVProtocolCaller.ExecuteReport(string reportServiceName, string reportName, Page page, string fieldName, List.Filter.Filters filters,
            bool hasRetrieveValue, string deviceID, GPSTracking.GPSTrackingPosition gps, bool force, ServerCallType callType)
        {
            List<FilterCriteriaCommon> commonFilters = SOAPCaller.ConvertFiltersToCommonFilters(page, filters);
            IList<string> parameterNames = GetMetadataActionInfoForReport(reportServiceName, reportName).ParameterNames;
            // With force, the check is skipped, and the parameter names are passed to the content
            // builder instead of null.
            if (!force)
            {
                CheckReportParameters(reportServiceName, reportName, page, commonFilters, parameterNames);
            }

            JsonContent content = new JsonContent();
            CreateReportContent(page, fieldName, commonFilters, deviceID, gps, true, force ? parameterNames : null, new NAVMessageParamWriterJson(content));

            // The service name stands in as the page name and no eTag or keys are passed, so the
            // URL takes the report form "<service>_<report>?Company=…". Message conversion is
            // turned off for reports.
            return CallWebServiceFunction(page, reportServiceName, null, null, hasRetrieveValue, content.GetResult(), reportName, false, null, FunctionType.Report, callType);
        }

        /// <summary>
        /// Overload for functions bound to a page, which uses the page's own name in the URL.
        /// </summary>
        private FunctionResult CallWebServiceFunction(Page page, string eTag, IList<FilterCriteria> keyFilters, bool hasRetrieveValue, string content, string functionName, bool convertMessage, string filePath, FunctionType functionType, ServerCallType callType)
        {
            return CallWebServiceFunction(page, page.Name, eTag, keyFilters, hasRetrieveValue, content, functionName, convertMessage, filePath, functionType, callType);
        }

        /// <summary>
        /// Overload for calls with no page object, such as code unit functions; key segments can
        /// only be built when a page object is present.
        /// </summary>
        private FunctionResult CallWebServiceFunction(string pageName, string eTag, IList<FilterCriteria> keyFilters, bool hasRetrieveValue, string content, string functionName, bool convertMessage, string filePath, FunctionType functionType, ServerCallType callType)
        {
            return CallWebServiceFunction(null, pageName, eTag, keyFilters, hasRetrieveValue, content, functionName, convertMessage, filePath, functionType, callType);
        }

        /// <summary>
        /// Builds the function request and hands it to the base class's function caller with the
        /// blob and plain JSON parsers. An empty reply is allowed only when no return value is
        /// expected.
        /// </summary>
        private FunctionResult CallWebServiceFunction(Page page, string pageName, string eTag, IList<FilterCriteria> keyFilters, bool hasRetrieveValue, string content, string functionName, bool convertMessage, string filePath, FunctionType functionType, ServerCallType callType)
        {
            string keysUrlParams = null;
            // Both a page and key filters are needed to build a key segment; otherwise the
            // function URL carries no keys.
            if (page != null && keyFilters != null)
            {
                keysUrlParams = CreateKeysUrlParams(page, keyFilters);
            }
            // If-Match is sent only when an eTag is known, so code unit and report calls go
            // without it.
            HttpCallParams httpCallParams = CreateHttpCallParams(new HttpCallParamsInitParams()
            {
                PageName = pageName,
                FunctionName = functionName,
                FunctionType = functionType,
                Content = content,
                KeysUrlParams = keysUrlParams,
                HeaderParams = eTag == null ? null : CretaETagHeaderParam(eTag),
                IsResponseCanBeEmpty = !hasRetrieveValue
            });

            return CallWebServiceFunction(hasRetrieveValue, filePath, callType, httpCallParams, FunctionResultParser.ParseAndSaveBlobJson, FunctionResultParser.ParseJson);
        }

        /// <summary>
        /// Sends the user's chosen sort key for a page; the reply is not read.
        /// </summary>
        void INAVProtocolCaller.UploadUserKeySelection(int pageNo, int keyNo, bool ascending, ServerCallType callType)
        {
            JsonContent content = new JsonContent();
            CreateUploadUserKeySelectionContent(pageNo, keyNo, ascending, new NAVMessageParamWriterJson(content));
            CallWebService(new ServiceCallerParam(callType, CreateHttpCallParams(new HttpCallParamsInitParams()
            {
                FunctionName = FUNCTION_NAME_SAVE_USER_KEYSELECTION,
                Content = content.GetResult()
            })));
        }

        /// <summary>
        /// Stores one flow filter value on the server through a code unit function; the reply is
        /// not read.
        /// </summary>
        void INAVProtocolCaller.UploadFlowFilterItem(string pageName, string fieldName, string realValue, string visibleValue, ServerCallType callType)
        {
            JsonContent content = new JsonContent();
            CreateUploadFlowFilterItemContent(pageName, fieldName, realValue, visibleValue, new NAVMessageParamWriterJson(content));
            CallWebService(new ServiceCallerParam(callType, CreateHttpCallParams(new HttpCallParamsInitParams()
            {
                FunctionName = FUNCTION_NAME_SAVE_FLOWFILTER,
                Content = content.GetResult()
            })));
        }

        /// <summary>
        /// Fetches the requested images through the GetAppImages2 code unit function. The reply is
        /// spooled to a temporary file first, then split into separate image files.
        /// </summary>
        void INAVProtocolCaller.GetAppImages(string requestedImages, Func<string, string> getImageNameWithSize, ServerCallType callType)
        {
            JsonContent content = new JsonContent();
            CreateGetAppImageContent(requestedImages, false, new NAVMessageParamWriterJson(content));
            string resultFilePath;
            using (StreamReader reader = CallWebServiceReader(new ServiceCallerParam(callType, CreateHttpCallParams(new HttpCallParamsInitParams()
            {
                PageName = "AldeLinFunctions",
                FunctionName = "GetAppImages2",
                Content = content.GetResult()
            }))))
            {
                // The reader is closed before the files are written, so the download finishes
                // before any image file is created.
                resultFilePath = MultipleFileDataParser.SaveOptimizedFilesJsonXmlToTempFile(reader);
            }
            // Each file name from the reply is mapped through getImageNameWithSize before saving,
            // so the image size becomes part of the stored name.
            MultipleFileDataParser.SaveOptimizedFiles(resultFilePath, (fileName) => {
                return GetFileNameForSaveAppImages(getImageNameWithSize, fileName);
            });
        }

        /// <summary>
        /// Reads one chunk of change-log headers with their lines expanded. nextChunkInfo, when
        /// present, is the server's next link and replaces the built URL.
        /// </summary>
        IList<ChangeLogItemUploaded> INAVProtocolCaller.GetChangeLogItems(List.Filter.Filters filters, int downloadLimit, string nextChunkInfo, ServerCallType callType)
        {
            using (StreamReader reader = GetChangeLogItemsReader(filters, downloadLimit, callType, nextChunkInfo))
            {
                return ChangeLogItemParser.ParseStatusesJson(reader);
            }
        }

        /// <summary>
        /// Reads change logs as a single item, with no next link.
        /// </summary>
        ChangeLogItemUploaded INAVProtocolCaller.GetChangeLogItem(List.Filter.Filters filters, int downloadLimit, ServerCallType callType)
        {
            using (StreamReader reader = GetChangeLogItemsReader(filters, downloadLimit, callType, null))
            {
                return ChangeLogItemParser.ParseJson(reader);
            }
        }

        /// <summary>
        /// Reads the change-log header entity from the custom API and expands its lines, using
        /// filters built against the header entity's descriptor.
        /// </summary>
        private StreamReader GetChangeLogItemsReader(List.Filter.Filters filters, int downloadLimit, ServerCallType callType, string url)
        {
            string urlParams = "";
            if (filters != null)
            {
                urlParams += CreateFilterUrlParams(__OfflineCockpitPageOData, filters);
            }
            return GetReadMultipleReaderApi(__OfflineCockpitPageOData.Name, "offlineModificationLine", urlParams, downloadLimit, callType, url);
        }

        /// <summary>
        /// Fetches configuration blobs through the GetConfigBlobs2 code unit function, spools them
        /// to a temporary file and splits them into files.
        /// </summary>
        void INAVProtocolCaller.GetConfigBlobs(string requestedBlobs, ServerCallType callType)
        {
            JsonContent content = new JsonContent();
            CreateGetConfigBlobsContent(requestedBlobs, false, new NAVMessageParamWriterJson(content));
            string resultFilePath;
            using (StreamReader reader = CallWebServiceReader(new ServiceCallerParam(callType, CreateHttpCallParams(new HttpCallParamsInitParams()
            {
                PageName = "AldeLinFunctions",
                FunctionName = "GetConfigBlobs2",
                Content = content.GetResult()
            }))))
            {
                resultFilePath = MultipleFileDataParser.SaveOptimizedFilesJsonXmlToTempFile(reader);
            }
            MultipleFileDataParser.SaveOptimizedFiles(resultFilePath);
        }


        /// <summary>
        /// Reads one chunk of page data. Filters become a $filter option, downloadLimit becomes the
        /// Prefer page size, and nextChunkInfo, if set, is used as the whole URL.
        /// </summary>
        Data INAVProtocolCaller.GetData(Page page, List.Filter.Filters filters, int downloadLimit, string nextChunkInfo, ServerCallType callType)
        {
            string urlParams = "";
            if (filters != null)
            {
                urlParams += CreateFilterUrlParams(page, filters);
            }

            using (StreamReader reader = GetReadMultipleReader(page.Name, urlParams, downloadLimit, callType, nextChunkInfo))
            {
                return DataParser.ParseJson(page, reader, true);
            }
        }

        /// <summary>
        /// Builds a key segment from the predefined and configured filters together, joined by
        /// FilterHelper.JoinFilters, using each joined entry's Key.
        /// </summary>
        private static string CreateKeysUrlParams(Page page, List.Filter.Filters filters)
        {
            return CreateKeysUrlParams(page, List.Filter.FilterHelper.JoinFilters(filters.Predefined, filters.Configured).Select(ft => ft.Key).ToList());
        }

        /// <summary>
        /// Builds an OData key segment from the key filter values in the given order, as values
        /// only. For example, Code "1001" and Integer 10000 give "('1001', 10000)", which
        /// EscapeUriString turns into "('1001',%2010000)". The values must come in the order of the
        /// entity's key, because the segment is positional.
        /// </summary>
        private static string CreateKeysUrlParams(Page page, IList<FilterCriteria> keyFilters)
        {
            StringBuilder keyParams = new StringBuilder();
            keyParams.Append("(");
            for (int i = 0; i < keyFilters.Count; i++)
            {
                if (i > 0)
                {
                    keyParams.Append(", ");
                }
                // The flags select predefined handling, drop the field name and "eq", and allow
                // null values, so only the formatted value is returned.
                keyParams.Append(GetServerFilter(page, keyFilters[i], true, true, true));
            }
            keyParams.Append(")");
            return Uri.EscapeUriString(keyParams.ToString());
        }

        /// <summary>
        /// Builds the $filter query option. Each filter becomes a parenthesised term; predefined
        /// terms come first, then configured terms, all joined with " and ". For example,
        /// predefined [A eq 1] and configured [B eq 2] give "(A eq 1) and (B eq 2)", which is
        /// escaped with EscapeDataString.
        /// </summary>
        protected static string CreateFilterUrlParams(Page page, List.Filter.Filters filters)
        {
            StringBuilder filterUrlParams = new StringBuilder();
            var existPredefined = filters.Predefined != null && filters.Predefined.Count > 0;
            var existConfigured = filters.Configured != null && filters.Configured.Count > 0;

            if (existPredefined)
            {
                filterUrlParams.Append(CreateFilterUrlParamItems(page, filters.Predefined, true));
            }
            if (existConfigured)
            {
                if (existPredefined)
                {
                    filterUrlParams.Append(" and ");
                }
                filterUrlParams.Append(CreateFilterUrlParamItems(page, filters.Configured, false));
            }
            if (existPredefined || existConfigured)
            {
                string filter = filterUrlParams.ToString();
                // EscapeDataString also escapes characters such as "&", "=" and "'" that could
                // otherwise end the query option early, so the whole expression travels as one
                // parameter value.
                return "$filter=" + Uri.EscapeDataString(filter);
            }
            // With no filters in either group, nothing is added to the URL, and the filter branch
            // of CreateUrlExtension is skipped.
            return "";
        }


        /// <summary>
        /// Joins one group of filters. isPredefined is passed on so that empty text values and
        /// field filters are treated as exact matches.
        /// </summary>
        private static string CreateFilterUrlParamItems(Page page, IList<FilterCriteria> filters, bool isPredefined)
        {
            StringBuilder filterUrlParams = new StringBuilder();
            foreach (FilterCriteria filter in filters)
            {
                if (filterUrlParams.Length > 0)
                {
                    filterUrlParams.Append(" and ");
                }
                filterUrlParams.AppendFormat("({0})", GetServerFilter(page, filter, isPredefined, false, false));
            }
            return filterUrlParams.ToString();
        }

        /// <summary>
        /// Filters on the record's unique id taken from the key. The filter is passed as configured
        /// rather than predefined, so it does not get the predefined handling of empty text values.
        /// </summary>
        private static string CreateSystemIdFilterUrlParams(Page page, string key)
        {
            var filters = CreateSystemIdFilters(key);
            return CreateFilterUrlParams(page, new List.Filter.Filters(null, filters));

        }

        /// <summary>
        /// Public entry point that unpacks a filter criterion into the field, value, search type
        /// and field-filter flag.
        /// </summary>
        public static string GetServerFilter(Page page, FilterCriteria filter, bool predefined, bool hideEqualOperator, bool isForKeyFilter)
        {
            return GetServerFilter(page, filter.Field, filter.FieldValue, filter.SearchType, filter.IsFieldFilter, predefined, hideEqualOperator, isForKeyFilter);
        }

        /// <summary>
        /// Collects the page and field facts that the string-building overload needs: whether the
        /// page is a report, whether the field is a filter field, and whether it is an own field.
        /// </summary>
        private static string GetServerFilter(Page page, Field field, IFieldValue fieldValue, FilterSearchType filterSearchType, bool isFieldFilter, bool predefined, bool hideEqualOperator, bool isForKeyFilter)
        {
            bool isReport = page.Type == PageType.Report;
            bool replaceOptionWithIndex = page != null && !page.IsOffline;
            // Null values are rejected unless the page is a report or the filter is for a key
            // segment, because those two cases render a null as an empty value.
            if (fieldValue.IsNull && !isReport && !isForKeyFilter) throw new Exception("Filter is null: page  = " + page.Name + ", field = " + field.Name);

            var isFilter = field.IsFilter;
            var isOwnField = OwnFilterHelper.IsOwnField(field);

            var fieldType = field.Type;
            return GetServerFilter(field.Name, isReport, isFilter, isOwnField, fieldType, fieldValue, filterSearchType, isFieldFilter, replaceOptionWithIndex, predefined, hideEqualOperator, isForKeyFilter);
        }

        /// <summary>
        /// Renders one filter as an OData expression. It handles empty text values, single values
        /// (quoted, exact or case-insensitive) and parsed expressions with operators, inserting the
        /// field name next to each comparison.
        /// </summary>
        private static string GetServerFilter(string fieldName, bool isReport, bool isFilter, bool isOwnField, FieldType fieldType, IFieldValue fieldValue, FilterSearchType filterSearchType, bool isFieldFilter, bool replaceOptionWithIndex, bool predefined, bool hideEqualOperator, bool isForKeyFilter)
        {
            if (fieldValue.IsNull && !isReport && !isForKeyFilter) throw new Exception("Filter is null");

            string result = string.Empty;
            bool isText = fieldType == FieldType.Code || fieldType == FieldType.Text;
            // Only Text fields outside reports are matched without regard to case; Code fields and
            // report filters keep exact comparisons.
            bool isValueConvertedToCaseInsensitiveFilter = fieldType == FieldType.Text && !isReport;
            // An empty predefined text value matches the empty string exactly: "''" in key
            // segments, "Name eq ''" otherwise, or for example "startswith(Name, '')" for other
            // search types.
            if (predefined && !isOwnField && !fieldValue.HasValue && isText)
            {
                if (filterSearchType == FilterSearchType.Equal)
                {
                    if (hideEqualOperator)
                    {
                        return "''";
                    }
                    return fieldName + " eq ''";
                }
                else
                {
                    result = "''";
                    return ApplySearchType(fieldName, filterSearchType, result, false, hideEqualOperator);
                }
            }

            // Single-value path. The value is quoted for text-like types, the exact-match quoting
            // is reduced, and the result is wrapped by the search type.
            if (!fieldValue.ContainsOperator)
            {
                string serverFilterOriginal = fieldValue.GetServerFilter(isReport, isFilter, true);
                // Text, Code, Option and Time values are wrapped in single quotes; numbers, dates
                // and other types are written as they come.
                result = GetServerFilterValue(serverFilterOriginal, fieldType);
                bool exactSearched = false;
                // Predefined text filters that are field filters or have no value are always
                // exact; for configured Text fields, a value already in single quotes asks for an
                // exact match.
                if (predefined && (isFieldFilter || !fieldValue.HasValue) && isText)
                {
                    exactSearched = true;
                }
                else if (fieldType == FieldType.Text)
                {
                    exactSearched = IsExactSearch(serverFilterOriginal);
                }
                string originalFilterValue = result;
                if (isText)
                {
                    // For text the user wrote as 'Smith', the value is now "''Smith''" and becomes
                    // "'Smith'", so an exact search compares with the plain quoted literal.
                    result = RemoveExactSearchSigns(result);
                }
                // A worked case: a configured Text field Name with value text Smith and Equal
                // becomes "tolower(Name) eq 'smith'". The same value written as 'Smith' stays
                // exact and becomes "Name eq 'Smith'".
                result = ApplySearchType(fieldName, filterSearchType, result, isValueConvertedToCaseInsensitiveFilter && !exactSearched && !IsEmptyFilterValue(originalFilterValue), hideEqualOperator);
            }
            else
            {
                // fieldNameWritten and startSearchType track one comparison at a time: whether the
                // field name has been placed and whether its value has been seen. Both are reset
                // once a comparison has both, so the next comparison gets its own field name.
                var fieldNameWritten = false;
                var startSearchType = false;

                // Every part is preceded by a space, so the result begins with a space. For
                // example, parts [lt, 5] on Integer field Qty with Equal give " Qty lt 5".
                foreach (var expressionPart in ProcessBetweenOperator(fieldValue))
                {
                    result += " ";
                    if (expressionPart.Type == ExpressionPartType.Operator)
                    {
                        bool isAndOrOrOperator = expressionPart.OperatorType == OperatorType.And || expressionPart.OperatorType == OperatorType.Or;
                        // A comparison operator that comes before any value gets the field name in
                        // front of it, as in "Qty lt 5".
                        if (!isAndOrOrOperator && !fieldNameWritten && !startSearchType && filterSearchType == FilterSearchType.Equal)
                        {
                            result += fieldName + " ";
                            fieldNameWritten = true;
                        }

                        // For search types other than Equal, comparison operators are dropped and
                        // only "and" and "or" are kept, because each value is wrapped by
                        // ApplySearchType instead. For example, [a, or, b] with AnyMatch gives "
                        // contains(Name, 'a') or contains(Name, 'b')".
                        if (filterSearchType == FilterSearchType.Equal || isAndOrOrOperator)
                        {
                            result += GetServerOperator(expressionPart.OperatorType);
                        }

                        // An operator that comes after a value gets the field name written after
                        // it.
                        if (!isAndOrOrOperator && !fieldNameWritten && startSearchType && filterSearchType == FilterSearchType.Equal)
                        {
                            result += " " + fieldName;
                            fieldNameWritten = true;
                        }
                    }
                    else if (expressionPart.Type == ExpressionPartType.Value)
                    {
                        string serverFilterOriginal = expressionPart.FieldValue.GetServerFilter(isReport, isFilter, true);
                        string filterValue = GetServerFilterValue(serverFilterOriginal, fieldType);
                        // Within expressions, a Text value counts as exact only if the user quoted
                        // it; there is no predefined exception here.
                        bool exactSearched = fieldType == FieldType.Text && IsExactSearch(serverFilterOriginal);

                        if (isText)
                        {
                            filterValue = RemoveExactSearchSigns(filterValue);
                        }

                        // Values inside expressions never add the field name and "eq" themselves,
                        // because the operator handling above places the field name.
                        var newResult = ApplySearchType(fieldName, filterSearchType, filterValue, isValueConvertedToCaseInsensitiveFilter && !exactSearched && !IsEmptyFilterValue(filterValue), true);

                        result += newResult;
                        startSearchType = true;
                    }

                    if (startSearchType && fieldNameWritten)
                    {
                        startSearchType = false;
                        fieldNameWritten = false;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Rewrites the three-part form [value, Between, value] into [value, ge, and, le, value],
        /// giving two comparisons joined by "and". Any other shape is returned unchanged, so a
        /// range inside a longer expression keeps its Between part.
        /// </summary>
        private static IList<IExpressionPart> ProcessBetweenOperator(IFieldValue fieldValue)
        {
            if (fieldValue.ExpressionProcessed.Count == 3
                && fieldValue.ExpressionProcessed[0].Type == ExpressionPartType.Value
                && fieldValue.ExpressionProcessed[1].Type == ExpressionPartType.Operator
                && fieldValue.ExpressionProcessed[1].OperatorType == OperatorType.Between
                && fieldValue.ExpressionProcessed[2].Type == ExpressionPartType.Value)
            {
                var expressions = new List<IExpressionPart>(fieldValue.ExpressionProcessed);
                expressions.RemoveAt(1);
                expressions.Insert(1, new ExpressionPart<bool>(OperatorType.GreaterThenOrEqual));
                expressions.Insert(2, new ExpressionPart<bool>(OperatorType.And));
                expressions.Insert(3, new ExpressionPart<bool>(OperatorType.LessThenOrEqual));
                return expressions;
            }
            return fieldValue.ExpressionProcessed;
        }

        /// <summary>
        /// Single quotes are added without escaping quotes inside the value, so embedded quotes
        /// pass through as they are. The RemoveExactSearchSigns step relies on this when it finds
        /// the doubled quotes of a pre-quoted value.
        /// </summary>
        private static string GetServerFilterValue(string serverFilterOriginal, FieldType fieldType)
        {
            if (fieldType == FieldType.Text || fieldType == FieldType.Code || fieldType == FieldType.Option ||
                fieldType == FieldType.Time)
            {
                return "'" + serverFilterOriginal + "'";
            }
            return serverFilterOriginal;
        }

        /// <summary>
        /// Maps parsed operators to OData keywords. Between maps to ".." and unknown types map to
        /// "=", so a range outside the three-part form is passed on in that shape.
        /// </summary>
        private static string GetServerOperator(OperatorType operatorType)
        {
            switch (operatorType)
            {
                case OperatorType.NotEqual:
                    return "ne";
                case OperatorType.Equal:
                    return "eq";
                case OperatorType.Between:
                    return "..";
                case OperatorType.LessThen:
                    return "lt";
                case OperatorType.LessThenOrEqual:
                    return "le";
                case OperatorType.GreaterThen:
                    return "gt";
                case OperatorType.GreaterThenOrEqual:
                    return "ge";
                case OperatorType.Or:
                    return "or";
                case OperatorType.And:
                    return "and";
                default:
                    return "=";
            }
        }

        /// <summary>
        /// Wraps a formatted value into an OData expression for the search type. BeginMatch and
        /// AnyMatch use startswith and contains, Equal and NotEqual use eq and ne (lower-cased when
        /// asked), and the four ordering types use gt, ge, lt and le. Other search types return the
        /// value unchanged.
        /// </summary>
        private static string ApplySearchType(string fieldName, FilterSearchType filterSearchType, string filterValue, bool isCaseInsensitiveSearchPrefixAddingNeeded, bool hideEqualOperator)
        {
            // Values starting with "@" or "=" are never lower-cased, even when a case-insensitive
            // comparison was requested.
            bool prefixAdded = isCaseInsensitiveSearchPrefixAddingNeeded && !filterValue.StartsWith("@") && !filterValue.StartsWith("=");
            switch (filterSearchType)
            {
                case FilterSearchType.BeginMatch:
                    filterValue = string.Format("startswith({0}, {1})", fieldName, filterValue);
                    break;
                case FilterSearchType.AnyMatch:
                    filterValue = string.Format("contains({0}, {1})", fieldName, filterValue);
                    break;
                case FilterSearchType.Equal:
                    // Key segments and expression parts ask for the bare value, with no field name
                    // and no operator.
                    if (hideEqualOperator)
                    {
                        return filterValue;
                    }
                    else
                    {
                        if (prefixAdded)
                        {
                            // Both sides are lower-cased and leading spaces are trimmed from the
                            // value, so "'Smith'" becomes "tolower(Name) eq 'smith'".
                            filterValue = string.Format("tolower({0}) eq {1}", fieldName, filterValue.TrimStart().ToLower());
                        }
                        else
                        {
                            filterValue = string.Format("{0} eq {1}", fieldName, filterValue);
                        }
                    }
                    break;
                case FilterSearchType.NotEqual:
                    if (prefixAdded)
                    {
                        // Unlike the Equal case, the value is lower-cased here without trimming.
                        filterValue = string.Format("tolower({0}) ne {1}", fieldName, filterValue.ToLower());
                    }
                    else
                    {
                        filterValue = string.Format("{0} ne {1}", fieldName, filterValue);
                    }
                    break;
                case FilterSearchType.Greater:
                case FilterSearchType.GreaterOrEqual:
                case FilterSearchType.Less:
                case FilterSearchType.LessOrEqual:
                    string operatorText;
                    if (filterSearchType == FilterSearchType.Greater)
                    {
                        operatorText = "gt";
                    }
                    else if (filterSearchType == FilterSearchType.GreaterOrEqual)
                    {
                        operatorText = "ge";
                    }
                    else if (filterSearchType == FilterSearchType.Less)
                    {
                        operatorText = "lt";
                    }
                    else
                    {
                        operatorText = "le";
                    }
                    // For example, Greater on Amount with value 100 gives "Amount gt 100".
                    filterValue = string.Format("{0} {1} {2}", fieldName, operatorText, filterValue);
                    break;
            }
            return filterValue;
        }

        /// <summary>
        /// A value counts as exact when, after trimming, it both starts and ends with a single
        /// quote.
        /// </summary>
        private static bool IsExactSearch(string filterValue)
        {
            string result = filterValue.Trim();
            return result.StartsWith("'") && result.EndsWith("'");
        }

        /// <summary>
        /// Removes one of the doubled quotes at each end. For example, "''Smith''" (length 9)
        /// becomes "'Smith'". Values of four characters or fewer, such as "''''", and values
        /// without doubled quotes are returned as given, untrimmed.
        /// </summary>
        private static string RemoveExactSearchSigns(string filterValue)
        {
            string result = filterValue.Trim();
            if (result.Length > 4 && result.StartsWith("''") && result.EndsWith("''"))
            {
                return result.Substring(1, result.Length - 2);
            }
            return filterValue;
        }

        /// <summary>
        /// Treats whitespace-only text as empty; such values are never lower-cased.
        /// </summary>
        private static bool IsEmptyFilterValue(string filterValue)
        {
            return filterValue.Trim().Length == 0;
        }

        /// <summary>
        /// Reads deletion entries from the AldeLinDeletion entity set, with filters built for the
        /// given page and chunkSize as the page-size preference, or continues from a next link.
        /// </summary>
        IList<DeletedCard> INAVProtocolCaller.GetDeletedCards(Page page, int chunkSize, List.Filter.Filters filters, string nextChunkInfo, ServerCallType callType)
        {
            string urlParams = "";
            if (filters != null)
            {
                urlParams += CreateFilterUrlParams(page, filters);
            }


            using (StreamReader reader = GetReadMultipleReader("AldeLinDeletion", urlParams, chunkSize, callType, nextChunkInfo))
            {
                return DeletedCardsParser.ParseJson(reader);
            }
        }

        /// <summary>
        /// The members below that throw have no route in this transport.
        /// </summary>
        void INAVProtocolCaller.GetFieldPicture(string pageName, string fieldName, string filePath, ServerCallType callType)
        {
            throw new NotSupportedException();
        }

        void INAVProtocolCaller.GetJSTemplate(string pageName, string filePath, ServerCallType callType)
        {
            JsonContent content = new JsonContent();
            CreateGetJSTemplateContent(pageName, new NAVMessageParamWriterJson(content));
            CallWebServiceFunction("AldeLinFunctions", null, null, true, content.GetResult(),
                FUNCTION_NAME_GET_JS_TEMPLATE, false, filePath, FunctionType.CodeUnit, callType);
        }

        void INAVProtocolCaller.GetJSTemplates(ServerCallType callType)
        {
            JsonContent content = new JsonContent();
            string resultFilePath;
            using (StreamReader reader = CallWebServiceReader(new ServiceCallerParam(callType, CreateHttpCallParams(new HttpCallParamsInitParams()
            {
                PageName = "AldeLinFunctions",
                FunctionName = "GetJSTemplates2",
                Content = content.GetResult()
            }))))
            {
                resultFilePath = MultipleFileDataParser.SaveOptimizedFilesJsonXmlToTempFile(reader);
            }
            MultipleFileDataParser.SaveOptimizedFiles(resultFilePath);
        }

        AldeLinLicenseInfo INAVProtocolCaller.GetLicenseInfo(ServerCallType callType)
        {
            string response = CallWebService(new ServiceCallerParam(callType, CreateHttpCallParams(new HttpCallParamsInitParams()
            {
                PageName = "AldeLinFunctions",
                FunctionName = "GetLicenseInfo2"
            })));

            return LicenseInfoParser.ParseJson(response);
        }

        void INAVProtocolCaller.GetLogoPicture(string name, string filePath, ServerCallType callType)
        {
            throw new NotSupportedException();
        }

        void INAVProtocolCaller.GetLogoPicture(Utils.LogoSize size, string filePath, ServerCallType callType)
        {
            throw new NotSupportedException();
        }

        void INAVProtocolCaller.GetPagePicture(string pageName, string filePath, ServerCallType callType)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Cards can be read by key through ReadByKey, so the record-id lookups below are
        /// unsupported.
        /// </summary>
        public bool CanReadByKeyDirectly => true;

        string INAVProtocolCaller.GetRecordIdFromKey(Page page, string key, ServerCallType callType)
        {
            throw new NotSupportedException("GetRecordIdFromKey");
        }

        Data INAVProtocolCaller.ReadByRecordId(Page page, string recId, ServerCallType callType)
        {
            throw new NotSupportedException("ReadByRecordId");
        }

        /// <summary>
        /// Reads one record by filtering the page's entity set on SystemId, the unique id carried
        /// in the key.
        /// </summary>
        public Data ReadByKey(Page page, string key, ServerCallType callType)
        {
            string urlParams = CreateSystemIdFilterUrlParams(page, key);

            // A size of -1 is not above zero, so no Prefer header is sent and the server's default
            // page size applies.
            using (StreamReader reader = GetReadMultipleReader(page.Name, urlParams, -1, callType))
            {
                return DataParser.ParseJson(page, reader, true);
            }
        }

        /// <summary>
        /// Sends the O365 token as the body parameter "_UserName" to the user id function, with the
        /// caller's timeout, and returns the single value from the reply.
        /// </summary>
        string INAVProtocolCaller.GetUserId(int timeout, string o365AuthToken, bool tokenRefresh, ServerCallType callType)
        {
            JsonContent content = new JsonContent();
            content.AddValue("_UserName", o365AuthToken);
            string responseText = CallWebService(new ServiceCallerParam(callType, CreateHttpCallParams(new HttpCallParamsInitParams()
            {
                FunctionName = FUNCTION_NAME_GET_USER_ID,
                Content = content.GetResult(),
                Timeout = timeout
            })));
            return FunctionResultParser.ParseJsonValue(responseText);
        }

        /// <summary>
        /// Returns the ODataV4 entity-set URL of the page, including the tenant part, in the form
        /// "&lt;root&gt;ODataV4/Company('…')/&lt;page&gt;".
        /// </summary>
        string INAVProtocolCaller.GetWebServiceURL(Page page)
        {
            CreateUrl(new HttpCallParamsInitParams()
            {
                PageName = page.Name
            }, out string urlWithTenant, out string urlWithoutTenant);
            return urlWithTenant;
        }

        void INAVProtocolCaller.SetServerCallType(ServerCallType type)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Uploads change logs as one JSON batch posted to the custom API's $batch. Each change log
        /// becomes a POST of a header entity with its lines nested inside. infos and pages are
        /// parallel lists: pages[i] must be the page of infos[i].
        /// </summary>
        void INAVProtocolCaller.UploadChangeLogsToAdmin(IList<UploadChangeLogInfo> infos, IList<Page> pages, bool isModifiedTagName, string deviceId, ServerCallType callType)
        {
            JsonContent batchContent = new JsonContent();
            NAVMessageParamWriterJson msgWriterBatchContent = new NAVMessageParamWriterJson(batchContent);
            List<JsonContent> requestDatas = new List<JsonContent>();
            for (int i = 0; i < infos.Count; i++)
            {
                UploadChangeLogInfo info = infos[i];
                JsonContent requestContainer = new JsonContent();
                NAVMessageParamWriterJson msgWriterRequestContainer = new NAVMessageParamWriterJson(requestContainer);
                // The batch request is built by hand here instead of through CreateBatchContent,
                // because each body depends on its own page.
                msgWriterRequestContainer.Write("method", "post");
                // The URL includes "?$expand=offlineModificationLine", so the reply of each
                // sub-request returns the header entity with its lines.
                CreateUrlExtension(new HttpCallParamsInitParams()
                {
                    PageName = "offlineModificationHeaderAPI",
                    APIType = APIType.Page,
                    LinePageName = "offlineModificationLine"
                }, out string urlWithTenant, out string urlWithoutTenant);
                // Unlike CreateBatchContentItemHeader, the sub-request URL here is the form with
                // the tenant part.
                msgWriterRequestContainer.Write("url", urlWithTenant);
                JsonContent content = WriteUploadChangeLogInfoContent(info, pages[i], deviceId);
                msgWriterRequestContainer.WriteObject("body", content);
                requestDatas.Add(requestContainer);
            }

            msgWriterBatchContent.WriteObjects("requests", requestDatas);

            // The batch goes to "<custom API root>$batch", because the description names no page
            // and the API type is Page.
            using (var reader = CallWebServiceReader(new ServiceCallerParam(callType, CreateHttpCallParams(new HttpCallParamsInitParams()
            {
                APIType = APIType.Page,
                Content = batchContent.GetResult(),
                HeaderParams = new Dictionary<string, string> { { "Isolation", "snapshot" } }
            }))))
            {
                // The reply is passed to the batch result parser and no items are collected.
                ParserBase.ParseBatchResultJson(reader);
            }
        }

        /// <summary>
        /// Builds the body of one change-log header. It splits the record and parent keys into
        /// eTag, unique id and row version, resolves the function name when the change log is a
        /// function call or an open or close event, and adds the nested lines.
        /// </summary>
        private JsonContent WriteUploadChangeLogInfoContent(UploadChangeLogInfo info, Page page, string deviceId)
        {
            JsonContent content = new JsonContent();
            NAVMessageParamWriterJson msgWriter = new NAVMessageParamWriterJson(content);
            string etag;
            string uniqueId;
            string version;
            // A change log without a record key has no record id or row version, so those members
            // are left out of the body.
            if (!string.IsNullOrEmpty(info.Key))
            {
                etag = NAVKeyHelper.GetETagFromODataKey(info.Key);
                uniqueId = NAVKeyHelper.GetUniqueIdFromKey(info.Key);
                version = NAVKeyHelper.GetVersionFromKey(info.Key).ToString();
            }
            else
            {
                etag = null;
                uniqueId = null;
                version = null;
            }

            string parentEtag;
            string parentUniqueId;
            string parentVersion;
            // The parent key is split only when a parent page is named; ParentKey is then expected
            // to be a valid key.
            if (info.ParentPageName != null)
            {
                parentEtag = NAVKeyHelper.GetETagFromODataKey(info.ParentKey);
                parentUniqueId = NAVKeyHelper.GetUniqueIdFromKey(info.ParentKey);
                parentVersion = NAVKeyHelper.GetVersionFromKey(info.ParentKey).ToString();
            }
            else
            {
                parentEtag = null;
                parentUniqueId = null;
                parentVersion = null;
            }

            string functionName = null;
            // The function name decides which extra parameters the server-side function needs. It
            // comes from the field of the first parameter for function calls, or from the page for
            // open and close events.
            if (info.Type == CLType.FunctionCall || info.Type == CLType.OnOpen || info.Type == CLType.OnClose)
            {
                if (info.Type == CLType.FunctionCall)
                {
                    functionName = page.GetFieldByName(info.Parameters[0].FieldName).FunctionName;
                }
                else if (info.Type == CLType.OnOpen)
                {
                    functionName = page.OnOpenFunctionName;
                }
                else
                {
                    functionName = page.OnCloseFunctionName;
                }
            }

            // The base builder writes the common change-log members first; the id, version and
            // line members are appended after them.
            CreateUploadChangeLogInfoContent(info, msgWriter, etag, parentEtag);

            if (uniqueId != null)
            {
                msgWriter.Write("Record_System_Id", uniqueId);
            }
            if (version != null)
            {
                msgWriter.Write("Record_RowVersion", version);
            }

            // The parent members are written whenever a parent page is named.
            if (info.ParentPageName != null)
            {
                msgWriter.Write("Parent_Record_System_Id", parentUniqueId);
                msgWriter.Write("Parent_Record_RowVersion", parentVersion);
            }

            WriteUploadChangeLogInfoModifiedValues(info, functionName, deviceId, msgWriter);

            return content;
        }

        private void WriteUploadChangeLogInfoModifiedValues(UploadChangeLogInfo info, string functionName, string deviceId, NAVMessageParamWriterJson writer)
        {
            WriteUploadChangeLogInfoModifiedValues(info.PageName, functionName, deviceId, info.Parameters, info.GPSPosition, writer);
        }

        /// <summary>
        /// Writes the change log's parameters, GPS position and any parameters the function's
        /// metadata requires as nested line entities.
        /// </summary>
        private void WriteUploadChangeLogInfoModifiedValues(string pageName, string functionName, string deviceId, IList<ChangeLogModifiedValue> parameters, GPSTracking.GPSTrackingPosition gpsPosition, NAVMessageParamWriterJson writer)
        {
            List<FunctionParamTypes> functionNeededParams = null;
            // For a named function, its metadata parameter names decide whether the page name,
            // field name and device id are added as extra lines. This needs SetMetadataInfo to
            // have run.
            if (!string.IsNullOrEmpty(functionName))
            {
                functionNeededParams = new List<FunctionParamTypes>();
                List<string> actionParams = GetActionParamsForFunction(pageName, functionName);
                if (IsFunctionParamAddingNeeded(actionParams, FunctionParamTypes.PageName))
                {
                    functionNeededParams.Add(FunctionParamTypes.PageName);
                }
                if (IsFunctionParamAddingNeeded(actionParams, FunctionParamTypes.FieldName))
                {
                    functionNeededParams.Add(FunctionParamTypes.FieldName);
                }
                if (IsFunctionParamAddingNeeded(actionParams, FunctionParamTypes.DeviceId))
                {
                    functionNeededParams.Add(FunctionParamTypes.DeviceId);

                }
            }

            // With nothing to write, the line array is left out of the body completely instead of
            // being sent empty.
            if ((parameters == null || parameters.Count == 0) && gpsPosition == null && (functionNeededParams == null || functionNeededParams.Count == 0))
            {
                return;
            }

            IList<ChangeLogModifiedValue> modValues = CollectUploadChangeLogInfoModValues(pageName, deviceId, parameters, gpsPosition, functionNeededParams);
            List<JsonContent> entities = new List<JsonContent>();
            foreach (ChangeLogModifiedValue parameter in modValues)
            {
                JsonContent modValueContent = new JsonContent();
                NAVMessageParamWriterJson msgWriterModValueContent = new NAVMessageParamWriterJson(modValueContent);
                CreateUploadChangeLogInfoModifiedValueContent(parameter, msgWriterModValueContent, false);
                entities.Add(modValueContent);
            }
            // The array name matches the line entity that the upload URL expands, so the lines
            // travel inside their header.
            writer.WriteObjects("offlineModificationLine", entities);
        }

        /// <summary>
        /// Reverts one change log, identified by its id and creation time.
        /// </summary>
        void INAVProtocolCaller.RevertChangeLogItem(string deviceId, int changeLogId, DateTime creationTime, bool revertRelated, ServerCallType callType)
        {
            RevertChangeLogItem(deviceId, changeLogId, creationTime, revertRelated, false, callType);
        }

        /// <summary>
        /// Revert-all passes id 0 and no creation time; RevertChangeLogItem then sends placeholder
        /// values in their place.
        /// </summary>
        void INAVProtocolCaller.RevertAllChangeLogItems(string deviceId, ServerCallType callType)
        {
            RevertChangeLogItem(deviceId, 0, null, false, true, callType);
        }

        /// <summary>
        /// Builds the revert parameters and calls the revert function. A non-empty reply is passed
        /// to ParserBase.ParseJson, and an empty one is accepted.
        /// </summary>
        private void RevertChangeLogItem(string deviceId, int changeLogId, DateTime? creationTime, bool revertRelated, bool revertAll, ServerCallType callType)
        {
            JsonContent content = new JsonContent();
            content.AddValue("deviceId", deviceId);
            // Revert-all sends "0001-01-01T00:00:00" as the date. Otherwise creationTime must have
            // a value, or .Value throws InvalidOperationException.
            content.AddValue("createdDateTime", revertAll ? "0001-01-01T00:00:00" : ConvertCreationTimeToString(creationTime.Value));
            content.AddValue("changeLogId", revertAll ? 0 : changeLogId);
            // revertRelated is sent as the quoted string "true" or "false", not as a JSON boolean.
            content.AddValue("revertRelated", revertRelated ? "true" : "false");

            var responseText = CallWebService(new ServiceCallerParam(callType, CreateHttpCallParams(new HttpCallParamsInitParams()
            {
                FunctionName = FUNCTION_NAME_REVERT,
                Content = content.GetResult()
            })));
            if (!string.IsNullOrEmpty(responseText))
            {
                ParserBase.ParseJson(responseText);
            }
        }

        /// <summary>
        /// Marks one change log as checked out and another as checked in. A missing id is sent as 0
        /// and a missing time as "0001-01-01T00:00:00".
        /// </summary>
        void INAVProtocolCaller.CheckoutChangeLogItem(string deviceId, int? checkOutChangeLogId, DateTime? checkOutCreationTime, int? checkInChangeLogId, DateTime? checkInCreationTime, ServerCallType callType)
        {
            JsonContent content = new JsonContent();
            content.AddValue("deviceId", deviceId);
            content.AddValue("checkOutChangeLogId", checkOutChangeLogId.HasValue ? checkOutChangeLogId.Value : 0);
            content.AddValue("checkOutCreatedDateTime", checkOutCreationTime.HasValue ? ConvertCreationTimeToString(checkOutCreationTime.Value) : "0001-01-01T00:00:00");
            content.AddValue("checkInChangeLogId", checkInChangeLogId.HasValue ? checkInChangeLogId.Value : 0);
            content.AddValue("checkInCreatedDateTime", checkInCreationTime.HasValue ? ConvertCreationTimeToString(checkInCreationTime.Value) : "0001-01-01T00:00:00");

            var responseText = CallWebService(new ServiceCallerParam(callType, CreateHttpCallParams(new HttpCallParamsInitParams()
            {
                FunctionName = FUNCTION_NAME_CHECKOUT,
                Content = content.GetResult()
            })));
            if (!string.IsNullOrEmpty(responseText))
            {
                ParserBase.ParseJson(responseText);
            }
        }


        /// <summary>
        /// PATCHes one change-log header and, when parameters are given, each of its lines, all in
        /// one JSON batch on the custom API with snapshot isolation. The header is addressed by its
        /// composite key with Line_No 0 and guarded by the eTag of key; each line is addressed by
        /// the same key with its own line number and guarded by its own eTag.
        /// </summary>
        void INAVProtocolCaller.UpdateChangeLogItem(string key, string cardKey, ChangeLogItem changeLogItem, ChangeLogItemUploaded changeLogItemServer,
            IList<ChangeLogModifiedValueUploaded> parameters, bool stateUploadNeeded, bool isModifiedTagName, ServerCallType callType)
        {
            string eTag = NAVKeyHelper.GetETagFromODataKey(key);
            List.Filter.Filters changeLogItemKeyFilters;
            List<List.Filter.Filters> modValueKeyFiltersLists;
            // Builds the header key filters and one key filter set per parameter, in the same
            // order as parameters, so the key, item and header lists of the line group stay
            // aligned.
            CreateFiltersForChangeLogUpdate(changeLogItem, changeLogItemServer, parameters, out changeLogItemKeyFilters, out modValueKeyFiltersLists);

            List<BatchContentTypeInfo> contentTypeInfos = new List<BatchContentTypeInfo>();

            JsonContent content = new JsonContent();
            var msgWriter = new NAVMessageParamWriterJson(content);
            bool cardKeyExists = !string.IsNullOrEmpty(cardKey);
            // When no card key exists, the empty or null card key is passed on as it is; otherwise
            // the card's eTag is passed.
            CreateUploadChangeLogInfoUpdateContent(null, false,
                    !cardKeyExists ? cardKey : NAVKeyHelper.GetETagFromODataKey(cardKey),
                    changeLogItem.Status, changeLogItem.ErrorType, changeLogItem.ErrorText, changeLogItem.FirstLine, changeLogItem.SecondLine,
                    parameters?.Cast<ChangeLogModifiedValue>().ToList() ?? new List<ChangeLogModifiedValue>(), stateUploadNeeded, msgWriter);
            JsonContent batchContent;

            // The record id and row version from the card key are appended to the header body
            // after the base builder's members.
            if (cardKeyExists)
            {
                msgWriter.Write("Record_System_Id", NAVKeyHelper.GetUniqueIdFromKey(cardKey));
                msgWriter.Write("Record_RowVersion", NAVKeyHelper.GetVersionFromKey(cardKey).ToString());
            }

            if (!string.IsNullOrEmpty(changeLogItem.ParentCardKey))
            {
                msgWriter.Write("Parent_Record_System_Id", NAVKeyHelper.GetUniqueIdFromKey(changeLogItem.ParentCardKey));
                msgWriter.Write("Parent_Record_RowVersion", NAVKeyHelper.GetVersionFromKey(changeLogItem.ParentCardKey).ToString());
            }

            // The header group has no Items, so CreateBatchContent sends Content as the body of a
            // single sub-request and uses position 0 of the key and header lists.
            contentTypeInfos.Add(new BatchContentTypeInfo()
            {
                PageName = "offlineModificationHeaderAPI",
                APIType = APIType.Page,
                KeysUrlParamsList = new string[] { CreateKeysUrlParams(__OfflineCockpitPageOData, changeLogItemKeyFilters) },
                Content = content.GetResult(),
                HeaderParams = new Dictionary<string, string>[] { CretaETagHeaderParam(NAVKeyHelper.GetETagFromODataKey(key)).Union(JSON_HEADER_PARAMS_CONTENT).ToDictionary(kv => kv.Key, kv => kv.Value) }
            });
            // Lines are updated only when parameters are given; otherwise the batch holds just the
            // header request.
            if (parameters != null)
            {
                contentTypeInfos.AddRange(new BatchContentTypeInfo[] {
                new BatchContentTypeInfo()
                {
                    PageName = "offlineModificationLine",
                    APIType = APIType.Page,
                    Items =  parameters.Cast<object>().ToList(),
                    KeysUrlParamsList = modValueKeyFiltersLists.Select(f => CreateKeysUrlParams(__OfflineCockpitLinePageOData, f)).ToList(),
                    HeaderParams = parameters.Select(modValue => CretaETagHeaderParam(NAVKeyHelper.GetETagFromODataKey(modValue.Key))).ToList(),
                    ContentCreatorFunction =  modifiedValue => CreateUploadChangeLogInfoModifiedValuesContent(new[] { (ChangeLogModifiedValueUploaded)modifiedValue })
                } });
            }

            // Both groups use PATCH, and the sub-request URLs are built without the tenant part.
            batchContent = CreateBatchContent(contentTypeInfos, HttpMethodType.PATCH);

            using (var reader = CallWebServiceReader(new ServiceCallerParam(callType, CreateHttpCallParams(new HttpCallParamsInitParams()
            {
                Content = batchContent.GetResult(),
                APIType = APIType.Page,
                HeaderParams = new Dictionary<string, string> { { "Isolation", "snapshot" } }
            }))))
            {
                ParserBase.ParseBatchResultJson(reader);
            }
        }

        /// <summary>
        /// Builds the header's composite key from User_ID, Device_ID, Created_DateTime2 and
        /// Entry_ID, taken from the server's copy for the user and device and from the local copy
        /// for the time and id. The header filters add Line_No 0, and each line's filters add that
        /// line's number. The result for the lines is null when parameters is null.
        /// </summary>
        private static void CreateFiltersForChangeLogUpdate(ChangeLogItem changeLogItem, ChangeLogItemUploaded changeLogItemServer, IList<ChangeLogModifiedValueUploaded> parameters, out List.Filter.Filters changeLogItemKeyFilters, out List<List.Filter.Filters> modValueKeyFiltersLists)
        {
            List<FilterCriteria> changeLogItemKeyFilterList = new List<FilterCriteria>() {
                    new FilterCriteria(new Field() { Type = FieldType.Text, Name = "User_ID" }, new TextFieldValue(changeLogItemServer.UserId) ),
                    new FilterCriteria(new Field() { Type = FieldType.Text, Name = "Device_ID" }, new TextFieldValue(changeLogItemServer.DeviceId) ),
                    new FilterCriteria(new Field() { Type = FieldType.Text, Name = "Created_DateTime2" }, new TextFieldValue(DateTimeFieldValue.DateToRealValue(changeLogItem.CreationTime)) ),
                    new FilterCriteria(new Field() { Type = FieldType.Integer, Name = "Entry_ID" }, new IntegerFieldValue(changeLogItem.Id) )
                }.ToList();
            // ToList copies the base list, so adding Line_No to one copy does not change the base
            // list or the other copies.
            List<FilterCriteria> modValueKeyFilterList = changeLogItemKeyFilterList.ToList();
            modValueKeyFilterList.Add(new FilterCriteria(__OfflineCockpitLineNoFieldOData, FieldValueFactory.CreateWithRealValue(__OfflineCockpitLineNoFieldOData, "0")));
            changeLogItemKeyFilters = new List.Filter.Filters(modValueKeyFilterList, null);
            if (parameters != null)
            {
                modValueKeyFiltersLists = new List<List.Filter.Filters>();
                foreach (var modValue in parameters)
                {
                    // A fresh copy per line gives every line its own Line_No filter.
                    List<FilterCriteria> changeLogItemKeyFilterListChild = changeLogItemKeyFilterList.ToList();
                    changeLogItemKeyFilterListChild.Add(new FilterCriteria(__OfflineCockpitLineNoFieldOData, new IntegerFieldValue(modValue.LineNo)));
                    modValueKeyFiltersLists.Add(new List.Filter.Filters(changeLogItemKeyFilterListChild, null));
                }
            }
            else
            {
                modValueKeyFiltersLists = null;
            }
        }

        /// <summary>
        /// Writes the given line values into one body; the update batch passes one line at a time.
        /// </summary>
        private static JsonContent CreateUploadChangeLogInfoModifiedValuesContent(IList<ChangeLogModifiedValueUploaded> modValues)
        {
            JsonContent content = new JsonContent();
            NAVMessageParamWriterJson msgWriter = new NAVMessageParamWriterJson(content);

            foreach (var modValue in modValues)
            {
                CreateUploadChangeLogInfoModifiedValueContent(modValue, msgWriter, false);
            }
            return content;
        }

        /// <summary>
        /// Uploads GPS positions as one JSON batch of POST sub-requests to the GPS entity set under
        /// the ODataV4 company path, one per position and all with the same device id.
        /// </summary>
        void INAVProtocolCaller.UploadGPSPositions(IList<GPSTracking.GPSTrackingPosition> positions, string deviceId, ServerCallType callType)
        {
            JsonContent batchContent = CreateBatchContent(new BatchContentTypeInfo[]{
                new BatchContentTypeInfo()
                {
                    PageName =  PAGE_NAME_GPS,
                    Items =  positions.Cast<object>().ToList(),
                    ContentCreatorFunction = item => {
                        JsonContent content = new JsonContent();
                        CreateUploadGPSContent((GPSTracking.GPSTrackingPosition)item, deviceId, new NAVMessageParamWriterJson(content));
                        return content;
                    }
                }
            }, HttpMethodType.POST);

            using (var reader = CallWebServiceReader(new ServiceCallerParam(callType, CreateHttpCallParams(new HttpCallParamsInitParams()
            {
                Content = batchContent.GetResult(),
                HeaderParams = new Dictionary<string, string> { { "Isolation", "snapshot" } }
            }))))
            {
                ParserBase.ParseBatchResultJson(reader);
            }
        }

        /// <summary>
        /// Sends the settings text as the "_settings" parameter and returns the single value from
        /// the reply.
        /// </summary>
        string INAVProtocolCaller.UploadAppSettings(string appSettingsContent, ServerCallType callType)
        {
            JsonContent content = new JsonContent();
            content.AddValue("_settings", appSettingsContent);
            var responseText = CallWebService(new ServiceCallerParam(callType, CreateHttpCallParams(new HttpCallParamsInitParams()
            {
                FunctionName = FUNCTION_NAME_UPLOAD_APP_SETTINGS,
                Content = content.GetResult()
            })));
            return FunctionResultParser.ParseJsonValue(responseText);
        }

        /// <summary>
        /// Downloads the settings through the DownloadAppSettings2 code unit function, saves them
        /// to filePath and returns what the unpacking parser returns.
        /// </summary>
        string INAVProtocolCaller.DownloadAppSettings(string filePath, ServerCallType callType)
        {
            using (StreamReader stream = CallWebServiceReader(new ServiceCallerParam(callType, CreateHttpCallParams(new HttpCallParamsInitParams()
            {
                PageName = "AldeLinFunctions",
                FunctionName = "DownloadAppSettings2",
            }))))
            {
                return CompressDataParser.ParseAndSaveJsonXml(stream, filePath, true);
            }
        }

        /// <summary>
        /// A GET with no page and no function reads "$metadata" from the ODataV4 root. The caller
        /// should pass the result to SetMetadataInfo before running page actions, reports or
        /// uploads that name functions.
        /// </summary>
        MetadataInfo INAVProtocolCaller.GetMetadataInfo(ServerCallType callType)
        {
            using (StreamReader stream = CallWebServiceReader(new ServiceCallerParam(callType, CreateHttpCallParams(new HttpCallParamsInitParams()
            {
                MethodType = HttpMethodType.GET
            }))))
            {
                return MetadataParser.ParseOData(stream);
            }
        }

        /// <summary>
        /// Stores the metadata used by the action and report lookups; it replaces any earlier
        /// value.
        /// </summary>
        void INAVProtocolCaller.SetMetadataInfo(MetadataInfo metadataInfo)
        {
            _MetadataInfo = metadataInfo;

        }

        /// <summary>
        /// Reads the company list from the standard v2.0 API at "&lt;root&gt;api/v2.0/companies";
        /// this URL does not depend on the configured company.
        /// </summary>
        IDictionary<string, string> INAVProtocolCaller.GetCompanyIds(ServerCallType callType)
        {
            using (StreamReader stream = CallWebServiceReader(new ServiceCallerParam(callType, CreateHttpCallParams(new HttpCallParamsInitParams()
            {
                PageName = "companies",
                APIType = APIType.Base,
                MethodType = HttpMethodType.GET
            }))))
            {
                return CompanyParser.ParseJson(stream);
            }
        }

        /// <summary>
        /// Builds an OData JSON batch body of the form {"requests": [{method, url, body, headers},
        /// …]}. Each group adds either one request with its ready-made content or one request per
        /// item, and the order of groups and items is kept in the requests array.
        /// </summary>
        private JsonContent CreateBatchContent(IList<BatchContentTypeInfo> contentTypeInfos, HttpMethodType method)
        {
            List<JsonContent> requestDatas = new List<JsonContent>();
            foreach (var contentTypeInfo in contentTypeInfos)
            {
                // A group without items contributes exactly one request, and its Content must
                // already be complete JSON object text, because it is inserted raw.
                if (contentTypeInfo.Items == null)
                {
                    JsonContent requestContainer;
                    NAVMessageParamWriterJson msgWriterRequestContainer;
                    CreateBatchContentItemHeader(method, contentTypeInfo, 0, out requestContainer, out msgWriterRequestContainer);
                    msgWriterRequestContainer.WriteObject("body", contentTypeInfo.Content);
                    requestDatas.Add(requestContainer);
                }
                else
                {
                    // Position i selects the matching key segment and header dictionary, so
                    // KeysUrlParamsList and HeaderParams must have at least as many entries as
                    // Items whenever they are set.
                    for (int i = 0; i < contentTypeInfo.Items.Count; i++)
                    {
                        object item = contentTypeInfo.Items[i];

                        JsonContent requestContainer;
                        NAVMessageParamWriterJson msgWriterRequestContainer;

                        CreateBatchContentItemHeader(method, contentTypeInfo, i, out requestContainer, out msgWriterRequestContainer);

                        JsonContent content = contentTypeInfo.ContentCreatorFunction(item);
                        msgWriterRequestContainer.WriteObject("body", content);
                        requestDatas.Add(requestContainer);
                    }
                }
            }

            // The batch object has the single member "requests"; the sub-request bodies are closed
            // while being embedded.
            JsonContent batchContent = new JsonContent();
            var msgWriterBatchContent = new NAVMessageParamWriterJson(batchContent);

            msgWriterBatchContent.WriteObjects("requests", requestDatas);

            return batchContent;
        }

        /// <summary>
        /// Writes the method, the relative URL and optional headers of one sub-request into a new
        /// container; the caller then adds the body.
        /// </summary>
        private void CreateBatchContentItemHeader(HttpMethodType method, BatchContentTypeInfo contentTypeInfo, int i, out JsonContent contentItemContainer, out NAVMessageParamWriterJson msgWriterContentItemContainer)
        {
            contentItemContainer = new JsonContent();
            msgWriterContentItemContainer = new NAVMessageParamWriterJson(contentItemContainer);
            // The method is written in lower case, so PATCH becomes "patch".
            msgWriterContentItemContainer.Write("method", method.ToString().ToLower());
            string urlWithTenant, urlWithoutTenant;
            CreateUrlExtension(new HttpCallParamsInitParams()
            {
                PageName = contentTypeInfo.PageName,
                APIType = contentTypeInfo.APIType,
                KeysUrlParams = contentTypeInfo.KeysUrlParamsList == null ? null : contentTypeInfo.KeysUrlParamsList[i]
            }, out urlWithTenant, out urlWithoutTenant);
            // Sub-request URLs are relative to the batch endpoint and omit the tenant part, for
            // example "Company('Main')/Item('1001')" for the ODataV4 route.
            msgWriterContentItemContainer.Write("url", urlWithoutTenant);
            // When a group has header dictionaries, entry i becomes this sub-request's "headers"
            // object, for example {"If-Match": "<eTag>"}.
            if (contentTypeInfo.HeaderParams != null)
            {
                JsonContent batchHeader = new JsonContent();
                foreach (var keyValue in contentTypeInfo.HeaderParams[i])
                {
                    batchHeader.AddValue(keyValue.Key, keyValue.Value);
                }
                msgWriterContentItemContainer.WriteObject("headers", batchHeader);
            }
        }

        private StreamReader GetReadMultipleReader(string pageName, ServerCallType callType)
        {
            return GetReadMultipleReader(pageName, null, 0, callType);
        }

        private StreamReader GetReadMultipleReader(string pageName, string filterUrlParams, int size, ServerCallType callType)
        {
            return GetReadMultipleReader(pageName, filterUrlParams, size, callType, null);
        }

        /// <summary>
        /// GET on a custom API entity set with lines expanded, an optional page size and filter, or
        /// the server's next link used as the whole URL.
        /// </summary>
        private StreamReader GetReadMultipleReaderApi(string pageName, string linePagename, string filterUrlParams, int size, ServerCallType callType, string url)
        {
            Dictionary<string, string> headerParams = CalculateSizeHeaderParams(size);
            var httpCallParams = CreateHttpCallParams(new HttpCallParamsInitParams()
            {
                PageName = pageName,
                APIType = APIType.Page,
                LinePageName = linePagename,
                HeaderParams = headerParams,
                FilterUrlParams = filterUrlParams,
                MethodType = HttpMethodType.GET,
                NextChunkUrl = url
            });
            return CallWebServiceReader(new ServiceCallerParam(callType, httpCallParams));
        }


        /// <summary>
        /// GET on an ODataV4 entity set. url, when set, is a next link that replaces the built URL.
        /// </summary>
        protected StreamReader GetReadMultipleReader(string pageName, string filterUrlParams, int size, ServerCallType callType, string url)
        {
            return GetReadMultipleReader(pageName, filterUrlParams, size, callType, url, null);

        }

        /// <summary>
        /// A null API type maps to None, so the ODataV4 company path is used.
        /// </summary>
        private StreamReader GetReadMultipleReader(string pageName, string filterUrlParams, int size, ServerCallType callType, string url, APIType? apiType)
        {
            Dictionary<string, string> headerParams = CalculateSizeHeaderParams(size);
            var httpCallParams = CreateHttpCallParams(new HttpCallParamsInitParams()
            {
                PageName = pageName,
                HeaderParams = headerParams,
                FilterUrlParams = filterUrlParams,
                MethodType = HttpMethodType.GET,
                NextChunkUrl = url,
                APIType = apiType == null ? APIType.None : apiType.Value
            });
            return CallWebServiceReader(new ServiceCallerParam(callType, httpCallParams));
        }

        /// <summary>
        /// A positive size asks the server for pages of that many entities, for example 50 gives
        /// "Prefer: odata.maxpagesize=50". Zero or a negative size adds no header.
        /// </summary>
        private static Dictionary<string, string> CalculateSizeHeaderParams(int size)
        {
            Dictionary<string, string> headerParams = null;
            if (size > 0)
            {
                headerParams = new Dictionary<string, string> { { "Prefer", "odata.maxpagesize=" + size.ToString() } };
            }

            return headerParams;
        }

        /// <summary>
        /// Maps transport errors through the base converter, with HandleHttpErrorStatusCode as the
        /// handler for HTTP status codes.
        /// </summary>
        public override Exception ConvertWebException(Exception exception, bool isO365Auth, bool isCardAction)
        {
            return ConvertWebException(exception, true, isO365Auth, isCardAction, HandleHttpErrorStatusCode);
        }

        /// <summary>
        /// Maps HTTP status codes to the program's exceptions. 404 and 503 mean a missing card
        /// during card actions and a bad server or instance otherwise; 401 maps to an
        /// authentication or credentials failure; 504 is a timeout; 409 is a changed card. Any
        /// other status is converted from the JSON error body.
        /// </summary>
        protected static Exception HandleHttpErrorStatusCode(WebException webException, HttpStatusCode statusCode, bool convertMessage, bool isO365Auth, bool isCardAction)
        {
            switch (statusCode)
            {
                case HttpStatusCode.NotFound:
                case HttpStatusCode.ServiceUnavailable:
                    if (isCardAction)
                    {
                        return HandleCardNotFoundError(webException);
                    }
                    return new Exceptions.InvalidServerOrInstanceException(webException) { IsBadRequest = statusCode == HttpStatusCode.BadRequest };
                case HttpStatusCode.Unauthorized:
                    if (isO365Auth)
                    {
                        return new Login.O365AuthenticationFailedException();
                    }
                    return new Exceptions.InvalidCredentialsException(webException);
                case HttpStatusCode.GatewayTimeout:
                    return new Exceptions.RequestTimeoutException(webException);
                // A conflict follows an If-Match eTag that no longer matches, so the card has
                // changed on the server and the caller must fetch a fresh key before retrying.
                case HttpStatusCode.Conflict:
                    return new Exceptions.CardModifiedException(webException) { IsKeyUpdateNeeded = true };
                // Other statuses keep the server's error text by parsing the JSON error body with
                // ParserBase.ParseJsonError.
                default:
                    return ConvertWebExceptionByResponseString(webException, convertMessage, isO365Auth, ParserBase.ParseJsonError);
            }
        }

        /// <summary>
        /// Builds a card-not-found exception. If the error body parses, the exception carries no
        /// inner web exception and records whether the error code matches the resource-not-found
        /// code; otherwise it wraps the web exception.
        /// </summary>
        private static Exception HandleCardNotFoundError(WebException webException)
        {
            string responseText = GetResponseString(webException);
            string simpleErrorCode;
            Exception parsedException = ParserBase.ParseJsonError(responseText, out simpleErrorCode);
            if (parsedException != null)
            {
                Exceptions.CardNotFoundException exception = new Exceptions.CardNotFoundException();
                if (simpleErrorCode != null)
                {
                    // The error code is compared with "BadRequest_ResourceNotFound" without regard
                    // to case.
                    exception.SetDoesBelongToCard(simpleErrorCode.ToLower() == "BadRequest_ResourceNotFound".ToLower());
                }
                return exception;
            }
            return new Exceptions.CardNotFoundException(webException);
        }

        private static void AddParamXmlStart(StringBuilder xml)
        {
            xml.Append("<?xml version=\"1.0\" encoding=\"utf-8\"?>");
            xml.AppendLine("<parameters>");
        }

        private static void AddParamXmlEnd(StringBuilder xml)
        {
            xml.AppendLine("</parameters>");
        }

        /// <summary>
        /// Turns a key into a one-element filter on the Guid field SystemId, using the unique id
        /// that NAVKeyHelper extracts from the key.
        /// </summary>
        public static IList<FilterCriteria> CreateSystemIdFilters(string key)
        {
            string uniqueId = NAVKeyHelper.GetUniqueIdFromKey(key);

            FilterCriteria filter = new FilterCriteria(__SystemIdField, new GuidFieldValue(uniqueId));
            return new FilterCriteria[] { filter };
        }

    }

}

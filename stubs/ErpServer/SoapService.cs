// Stand-in for the ERP server's web services: reads the SOAP envelope the client posts, dispatches
// on the method element of the body (the SOAPAction of page calls always says ReadMultiple) and
// answers in the envelope shapes the client's parsers read.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;

namespace ErpServer
{
    public class ServiceResult
    {
        public int Status;
        public string ContentType = "text/xml; charset=utf-8";
        public string Body;
        public string Method;
    }

    public class SoapService
    {
        private static readonly XNamespace SOAP = "http://schemas.xmlsoap.org/soap/envelope/";
        private const string CODEUNIT_NS = "urn:microsoft-dynamics-schemas/codeunit/";
        private const string PAGE_NS = "urn:microsoft-dynamics-schemas/page/";
        private const string LICENSE_NS = "urn:microsoft-dynamics-nav/xmlports/AldeLinLicenseInfo";
        private const string FUNCTIONS_CODEUNIT = "AldeLinFunctions";
        private const string REPORTS_CODEUNIT = "AldeLinReport";

        private readonly DataStore _Store;

        public SoapService(DataStore store)
        {
            _Store = store;
        }

        public ServiceResult Handle(string httpMethod, string path, string body, string user)
        {
            var segments = path.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries).Select(Uri.UnescapeDataString).ToArray();
            if (segments.Length != 5 || segments[1] != "WS" || (segments[3] != "Page" && segments[3] != "Codeunit")
                || !string.Equals(segments[0], _Store.Instance, StringComparison.OrdinalIgnoreCase))
            {
                return new ServiceResult { Status = 404, ContentType = "text/plain", Body = "Not Found" };
            }
            var company = segments[2];
            var isPage = segments[3] == "Page";
            var service = segments[4];

            if (!string.Equals(company, _Store.Company, StringComparison.OrdinalIgnoreCase))
            {
                return FaultResult(string.Format("Cannot open company '{0}'. The service {1} is not available in it.", company, service), null);
            }
            if (httpMethod != "POST")
            {
                return new ServiceResult { Status = 405, ContentType = "text/plain", Body = "Method Not Allowed" };
            }

            Table pageTable = null;
            if (isPage)
            {
                lock (_Store.Lock)
                {
                    pageTable = _Store.GetTableOfPage(service);
                }
            }
            if (isPage && pageTable == null)
            {
                return new ServiceResult { Status = 404, ContentType = "text/plain", Body = "Not Found" };
            }

            XElement method;
            try
            {
                method = XDocument.Parse(body).Element(SOAP + "Envelope").Element(SOAP + "Body").Elements().First();
            }
            catch (Exception ex)
            {
                return FaultResult("The request is not a SOAP envelope: " + ex.Message, null);
            }

            try
            {
                XElement result;
                lock (_Store.Lock)
                {
                    if (isPage)
                    {
                        result = HandlePage(service, pageTable, method, user);
                    }
                    else if (service == FUNCTIONS_CODEUNIT)
                    {
                        result = HandleFunction(method, user);
                    }
                    else if (service == REPORTS_CODEUNIT)
                    {
                        result = HandleReport(method);
                    }
                    else
                    {
                        throw new ServerException(string.Format("Method {0} is invalid!", method.Name.LocalName));
                    }
                }
                // The log line names a read's filters and bookmark too (Field=Criteria ... @bookmark).
                var logged = string.Join(" ", new[] { method.Name.LocalName }.Concat(method.Elements().Where(e => e.Name.LocalName == "filter")
                    .Select(f => string.Concat(f.Elements().Select(e => e.Name.LocalName == "Criteria" ? "=" + e.Value : e.Value))))
                    .Concat(method.Elements().Where(e => e.Name.LocalName == "bookmarkKey" && e.Value.Length > 0).Select(e => "@" + e.Value)));
                return new ServiceResult { Status = 200, Body = Envelope(result), Method = logged };
            }
            catch (ServerException ex)
            {
                return FaultResult(ex.Message, method.Name.LocalName);
            }
        }

        #region Envelopes

        private static string Envelope(XElement content)
        {
            var doc = new XDocument(new XDeclaration("1.0", "utf-8", null),
                new XElement(SOAP + "Envelope", new XAttribute(XNamespace.Xmlns + "soap", SOAP.NamespaceName),
                    new XElement(SOAP + "Body", content)));
            return doc.Declaration + doc.ToString(SaveOptions.DisableFormatting);
        }

        public static string Fault(string message)
        {
            return Envelope(new XElement(SOAP + "Fault",
                new XElement("faultcode", "soap:Server"),
                new XElement("faultstring", new XAttribute(XNamespace.Xml + "lang", "en-US"), message),
                new XElement("detail", new XElement("string", message))));
        }

        private static ServiceResult FaultResult(string message, string method)
        {
            return new ServiceResult { Status = 500, Body = Fault(message), Method = method };
        }

        private static XElement FunctionResult(string function, params object[] content)
        {
            XNamespace ns = CODEUNIT_NS + FUNCTIONS_CODEUNIT;
            return new XElement(ns + (function + "_Result"), content);
        }

        private static XElement ReturnValue(string function, string value)
        {
            XNamespace ns = CODEUNIT_NS + FUNCTIONS_CODEUNIT;
            return FunctionResult(function, new XElement(ns + "return_value", value));
        }

        #endregion

        #region Codeunit AldeLinFunctions

        private XElement HandleFunction(XElement method, string user)
        {
            var function = method.Name.LocalName;
            XNamespace ns = CODEUNIT_NS + FUNCTIONS_CODEUNIT;
            switch (function)
            {
                case "GetSchemaID":
                    return ReturnValue(function, (string)_Store.Config.Attribute("SchemaID"));
                case "InitializeConfiguration3":
                case "InitializeConfiguration4":
                case "InitializeConfiguration5":
                    SaveFlowFilters(user, (string)Param(method, "_SaveFlowFilters"));
                    return FunctionResult(function, BuildInitConfig(user));
                case "CheckConfiguration":
                    return ReturnValue(function, _Store.QueryId);
                case "GetLicenseInfo":
                    XNamespace licenseNs = LICENSE_NS;
                    return FunctionResult(function, new XElement(ns + "licenseXML",
                        _Store.Config.Element("License").Elements().Select(e => new XElement(licenseNs + e.Name.LocalName, e.Value))));
                case "Logout":
                    return FunctionResult(function);
                case "GetUserID":
                    // the O365 login stores the user's ID the server knows the signed-in account by
                    return ReturnValue(function, (string)_Store.FindUser(user).Element("UserInfo").Element("UserID"));
                case "SaveUserKeySelection":
                    SaveKeySelection(user, (string)Param(method, "page_No"), (string)Param(method, "key_No"), (string)Param(method, "ascending"));
                    return FunctionResult(function);
                case "SaveFlowFilter":
                    SaveFlowFilter(user, (string)Param(method, "pageName"), (string)Param(method, "fieldName"), (string)Param(method, "filterText"));
                    return FunctionResult(function);
                case "DownloadServerFilters":
                    // The server filters file gzipped into _settings, as the client's CompressDataParser reads it.
                    return FunctionResult(function, new XElement(ns + "_settings", Convert.ToBase64String(GZip(System.IO.File.ReadAllBytes(ServerFiltersPath)))),
                        new XElement(ns + "_compressionMethod", "GZip"));
                case "UploadAppSettings":
                    return ReturnValue(function, SaveAppSettings(user, Convert.FromBase64String((string)Param(method, "_settings"))));
                case "DownloadAppSettings":
                    return DownloadAppSettings(function, user);
                case "GetConfigBlobs":
                    return FunctionResult(function, ConfigBlobs((string)Param(method, "requestedBlobs")));
                case "RevertChangeLogItem":
                    RevertModifications((string)Param(method, "deviceId"), (string)Param(method, "changeLogId"),
                        (string)Param(method, "createdDateTime"), (string)Param(method, "revertRelated") == "true");
                    return FunctionResult(function);
                case "CheckoutChangeLogItem":
                    CheckOutModification((string)Param(method, "deviceId"), (string)Param(method, "checkOutChangeLogId"), (string)Param(method, "checkOutCreatedDateTime"), true);
                    CheckOutModification((string)Param(method, "deviceId"), (string)Param(method, "checkInChangeLogId"), (string)Param(method, "checkInCreatedDateTime"), false);
                    return FunctionResult(function);
                case "GetAppImages":
                    return FunctionResult(function, AppImages((string)Param(method, "requestedImages")));
                case "GetJSTemplates":
                    return FunctionResult(function, JSTemplates());
                default:
                    throw new ServerException(string.Format("Method {0} is invalid!", function));
            }
        }

        /// <summary>The app settings a user uploaded: appsettings/{user}.xml in the data folder.</summary>
        private string AppSettingsPath(string user) => System.IO.Path.Combine(_Store.Folder, "appsettings", user + ".xml");

        /// <summary>Stores the user's app settings file; returns its hash (the client keeps it to know the server's version).</summary>
        private string SaveAppSettings(string user, byte[] settings)
        {
            System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(AppSettingsPath(user)));
            System.IO.File.WriteAllBytes(AppSettingsPath(user), settings);
            return Convert.ToHexString(System.Security.Cryptography.SHA256.HashData(settings));
        }

        /// <summary>The user's app settings gzipped into _settings, with their hash as the return value.</summary>
        private XElement DownloadAppSettings(string function, string user)
        {
            if (!System.IO.File.Exists(AppSettingsPath(user)))
                throw new ServerException("There are no app settings saved on the server.");
            XNamespace ns = CODEUNIT_NS + FUNCTIONS_CODEUNIT;
            var settings = System.IO.File.ReadAllBytes(AppSettingsPath(user));
            return FunctionResult(function, new XElement(ns + "return_value", Convert.ToHexString(System.Security.Cryptography.SHA256.HashData(settings))),
                new XElement(ns + "_settings", Convert.ToBase64String(GZip(settings))), new XElement(ns + "_compressionMethod", "GZip"));
        }

        private string ServerFiltersPath => System.IO.Path.Combine(_Store.Folder, "serverfilters.xml");

        private static byte[] GZip(byte[] data)
        {
            var output = new System.IO.MemoryStream();
            using (var gzip = new System.IO.Compression.GZipStream(output, System.IO.Compression.CompressionMode.Compress))
                gzip.Write(data, 0, data.Length);
            return output.ToArray();
        }

        /// <summary>
        /// The printing templates of the data folder's blobs/ (named PrintingTemplate_{page}_{field}_{version}.{txt|html},
        /// as the client stores them) whose page and field the request names as a "page,field" pair.
        /// </summary>
        /// <summary>The logos asked for ("S" small, "L" large; app icons it has none): the files LogoImage_Small_{version}.png
        /// and LogoImage_Large_{version}.png of the data folder's images folder, the version the configuration names.</summary>
        private XElement AppImages(string requestedImages)
        {
            XNamespace ns = CODEUNIT_NS + FUNCTIONS_CODEUNIT;
            var files = new XElement(ns + "files");
            var folder = System.IO.Path.Combine(_Store.Folder, "images");
            foreach (var requested in (requestedImages ?? string.Empty).Split(','))
            {
                string size = requested == "S" ? "Small" : requested == "L" ? "Large" : null;
                if (size == null || !System.IO.Directory.Exists(folder))
                    continue;
                foreach (var path in System.IO.Directory.GetFiles(folder, "LogoImage_" + size + "_*.png"))
                    files.Add(new XElement(ns + "File", new XAttribute("FileName", System.IO.Path.GetFileName(path)), new XAttribute("Compressed", "false"),
                        new XElement(ns + "Content", Convert.ToBase64String(System.IO.File.ReadAllBytes(path)))));
            }
            return files;
        }

        private XElement ConfigBlobs(string requestedBlobs)
        {
            XNamespace ns = CODEUNIT_NS + FUNCTIONS_CODEUNIT;
            var files = new XElement(ns + "files");
            var folder = System.IO.Path.Combine(_Store.Folder, "blobs");
            if (!System.IO.Directory.Exists(folder))
                return files;
            var parts = (requestedBlobs ?? string.Empty).Split(',');
            for (var i = 0; i + 1 < parts.Length; i++)
            {
                var prefix = string.Format("PrintingTemplate_{0}_{1}_", parts[i], parts[i + 1]);
                foreach (var path in System.IO.Directory.GetFiles(folder, prefix + "*"))
                    files.Add(new XElement(ns + "File", new XAttribute("FileName", System.IO.Path.GetFileName(path)), new XAttribute("Compressed", "false"),
                        new XElement(ns + "Content", Convert.ToBase64String(System.IO.File.ReadAllBytes(path)))));
            }
            return files;
        }

        /// <summary>
        /// The script templates of the data folder's scripts/: each configured page with a Template_Version gets
        /// its {page}.js as ScriptTemplate_{page}_{version}.js; GlobalScriptTemplate.js comes as it is and split at
        /// its DoWork function, the page scripts put in before DoWork (GlobalScriptTemplateWithoutDoWork.js, which
        /// the client runs once) and DoWork to the end (GlobalScriptTemplateDoWork.js, run for each change).
        /// </summary>
        private XElement JSTemplates()
        {
            XNamespace ns = CODEUNIT_NS + FUNCTIONS_CODEUNIT;
            var files = new XElement(ns + "files");
            var folder = System.IO.Path.Combine(_Store.Folder, "scripts");
            var globalPath = System.IO.Path.Combine(folder, "GlobalScriptTemplate.js");
            if (!System.IO.File.Exists(globalPath))
                return files;
            void AddFile(string name, string content) => files.Add(new XElement(ns + "File", new XAttribute("FileName", name), new XAttribute("Compressed", "false"),
                new XElement(ns + "Content", Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(content)))));

            var pageScripts = new System.Text.StringBuilder();
            foreach (var page in _Store.GetConfigPages().Where(p => (string)p.Element("Query_ID") == _Store.QueryId && (int?)p.Element("Template_Version") > 0))
            {
                var name = (string)page.Element("Name");
                var pagePath = System.IO.Path.Combine(folder, name + ".js");
                if (!System.IO.File.Exists(pagePath))
                    continue;
                var script = System.IO.File.ReadAllText(pagePath);
                AddFile(string.Format("ScriptTemplate_{0}_{1}.js", name, (int)page.Element("Template_Version")), script);
                pageScripts.AppendLine(script);
            }

            var global = System.IO.File.ReadAllText(globalPath);
            var doWork = global.IndexOf("function DoWork()", StringComparison.Ordinal);
            AddFile("GlobalScriptTemplate.js", global);
            AddFile("GlobalScriptTemplateWithoutDoWork.js", global.Substring(0, doWork) + pageScripts);
            AddFile("GlobalScriptTemplateDoWork.js", global.Substring(doWork));
            return files;
        }

        private static XElement Param(XElement method, string name)
        {
            return method.Elements().FirstOrDefault(e => e.Name.LocalName == name);
        }

        /// <summary>
        /// The configuration reply: ConfigInfo with the current query id and server time, the
        /// user's info, key selections and flow filters, the offline pages with the time their
        /// table last changed, and the rest of the InitConfig section of config.xml as it stands.
        /// </summary>
        private XElement BuildInitConfig(string userName)
        {
            XNamespace ic = DataStore.INIT_CONFIG_NS;
            XNamespace ns = CODEUNIT_NS + FUNCTIONS_CODEUNIT;
            var template = _Store.Config.Element(ic + "InitConfig");
            var user = _Store.FindUser(userName);

            var configInfo = new XElement(template.Element(ic + "ConfigInfo"));
            configInfo.SetElementValue(ic + "ActQueryID", _Store.QueryId);
            configInfo.SetElementValue(ic + "ServerDateTime", XmlConvert.ToString(DateTime.UtcNow, XmlDateTimeSerializationMode.Utc));
            if (System.IO.File.Exists(ServerFiltersPath))
                configInfo.SetElementValue(ic + "SavedFiltersVer", (string)XDocument.Load(ServerFiltersPath).Root.Attribute("Version"));

            var userInfo = new XElement(ic + "UserInfo",
                user.Element("UserInfo")?.Elements().Select(e => new XElement(ic + e.Name.LocalName, e.Value)));
            var keySelections = new XElement(ic + "KeySelections",
                user.Elements("KeySelection").Select(k => new XElement(ic + "KeySelection",
                    new XElement(ic + "PageNo", (string)k.Attribute("PageNo")),
                    new XElement(ic + "KeyNo", (string)k.Attribute("KeyNo")),
                    new XElement(ic + "Ascending", (string)k.Attribute("Ascending")))));
            var flowFilters = new XElement(ic + "FlowFilters",
                user.Elements("FlowFilter").Select(f => new XElement(ic + "FlowFilter",
                    new XElement(ic + "PageName", (string)f.Attribute("PageName")),
                    new XElement(ic + "FieldName", (string)f.Attribute("FieldName")),
                    new XElement(ic + "FilterText", (string)f.Attribute("FilterText")))));

            var offlinePages = new XElement(ic + "OfflinePages");
            foreach (var page in _Store.GetConfigPages().Where(p => (string)p.Element("Query_ID") == _Store.QueryId))
            {
                var type = (string)page.Element("Page_Type");
                if (type != "Offline" && type != "OfflineCard")
                    continue;
                var name = (string)page.Element("Name");
                var table = _Store.GetTableOfPage(name);
                if (table == null)
                    continue;
                offlinePages.Add(new XElement(ic + "OfflinePage",
                    new XElement(ic + "PageName", name),
                    new XElement(ic + "LastModDateTime", XmlConvert.ToString(_Store.GetLastWriteTimeUtc(table), XmlDateTimeSerializationMode.Utc)),
                    // A page that names a last-modified field downloads only what changed since the last sync.
                    new XElement(ic + "PageLevelSync", page.Element("Check_for_Synchronization") == null ? "true" : "false"),
                    new XElement(ic + "RecordCount", table.Records.Count())));
            }

            var root = new XElement(ns + "initConfigXML", configInfo, userInfo, keySelections, offlinePages);
            foreach (var section in template.Elements().Where(e => e.Name != ic + "ConfigInfo"))
                root.Add(new XElement(section));
            root.Add(flowFilters);
            return root;
        }

        private void SaveKeySelection(string userName, string pageNo, string keyNo, string ascending)
        {
            var user = _Store.FindUser(userName);
            user.Elements("KeySelection").Where(k => (string)k.Attribute("PageNo") == pageNo).Remove();
            user.Add(new XElement("KeySelection", new XAttribute("PageNo", pageNo), new XAttribute("KeyNo", keyNo),
                new XAttribute("Ascending", ascending == "1" || ascending == "true" ? "true" : "false")));
            _Store.SaveUsers();
        }

        /// <summary>
        /// The flow filters a login uploads: one "page TAB field TAB value TAB visible value" line
        /// each, all filters of every page named, so they replace what the user had on those pages.
        /// </summary>
        private void SaveFlowFilters(string userName, string lines)
        {
            if (string.IsNullOrEmpty(lines))
                return;
            var items = lines.Split('\n').Select(l => l.TrimEnd('\r').Split('\t')).Where(p => p.Length >= 3).ToList();
            var user = _Store.FindUser(userName);
            foreach (var pageName in items.Select(p => p[0]).Distinct())
                user.Elements("FlowFilter").Where(f => (string)f.Attribute("PageName") == pageName).Remove();
            foreach (var item in items.Where(p => p[2].Length > 0))
            {
                user.Add(new XElement("FlowFilter", new XAttribute("PageName", item[0]), new XAttribute("FieldName", item[1]),
                    new XAttribute("FilterText", item[2])));
            }
            _Store.SaveUsers();
        }

        private void SaveFlowFilter(string userName, string pageName, string fieldName, string filterText)
        {
            var user = _Store.FindUser(userName);
            user.Elements("FlowFilter").Where(f => (string)f.Attribute("PageName") == pageName && (string)f.Attribute("FieldName") == fieldName).Remove();
            if (!string.IsNullOrEmpty(filterText))
            {
                user.Add(new XElement("FlowFilter", new XAttribute("PageName", pageName), new XAttribute("FieldName", fieldName),
                    new XAttribute("FilterText", filterText)));
            }
            _Store.SaveUsers();
        }

        #endregion

        #region Pages

        private XElement HandlePage(string pageName, Table table, XElement method, string user)
        {
            XNamespace ns = PAGE_NS + pageName.ToLowerInvariant();
            var fields = _Store.GetFieldsOfPage(pageName);
            var op = method.Name.LocalName;
            switch (op)
            {
                case "ReadMultiple":
                    return new XElement(ns + "ReadMultiple_Result", new XElement(ns + "ReadMultiple_Result",
                        ReadMultiple(pageName, table, fields, method, ns, user)
                            .Select(r => ToPageRecord(pageName, table, WithFlowFilterCounts(pageName, table, r, user), fields, ns))));
                case "Create":
                    return new XElement(ns + "Create_Result",
                        Create(table, fields, method.Element(ns + pageName), pageName).Select(r => ToPageRecord(pageName, table, r, fields, ns)));
                case "CreateMultiple":
                    return new XElement(ns + "CreateMultiple_Result", new XElement(ns + (pageName + "_List"),
                        method.Descendants(ns + pageName).ToList().SelectMany(e => Create(table, fields, e, pageName))
                            .ToList().Select(r => ToPageRecord(pageName, table, r, fields, ns))));
                case "Update":
                    return new XElement(ns + "Update_Result",
                        ToPageRecord(pageName, table, Update(table, fields, method.Element(ns + pageName), pageName, ns), fields, ns));
                case "UpdateMultiple":
                    return new XElement(ns + "UpdateMultiple_Result", new XElement(ns + (pageName + "_List"),
                        method.Descendants(ns + pageName).ToList().Select(e => Update(table, fields, e, pageName, ns))
                            .ToList().Select(r => ToPageRecord(pageName, table, r, fields, ns))));
                case "Delete":
                    var deleted = FindByKey(table, (string)method.Element(ns + "Key"), pageName, true);
                    CheckRefusals(table, deleted);
                    _Store.Delete(table, deleted);
                    RecordDeletion(table, deleted);
                    return new XElement(ns + "Delete_Result", new XElement(ns + "Delete_Result", "true"));
                case "GetRecIdFromKey":
                    var keyed = FindByKey(table, (string)method.Element(ns + "Key"), pageName, false);
                    return new XElement(ns + "GetRecIdFromKey_Result", new XElement(ns + "GetRecIdFromKey_Result", RecordIdText(table, keyed)));
                case "ReadByRecId":
                    var recId = (string)method.Element(ns + "recId");
                    var byRecId = table.Records.FirstOrDefault(r => RecordIdText(table, r) == recId);
                    return new XElement(ns + "ReadByRecId_Result",
                        byRecId == null ? null : ToPageRecord(pageName, table, byRecId, fields, ns));
                default:
                    if (_Store.FindFunctionField(pageName, op) == null)
                        throw new ServerException(string.Format("Method {0} is invalid!", op));
                    var functionRecord = FindByKey(table, (string)Param(method, "key"), pageName, false);
                    RecordGPSStamp(pageName, op, table, functionRecord, method);
                    if (Param(method, "action") != null)
                        return new XElement(ns + (op + "_Result"), RunBlobFunction(table, functionRecord, method, ns, fields));
                    return new XElement(ns + (op + "_Result"), new XElement(ns + "return_value", RunFunction(op, table, functionRecord)));
            }
        }

        /// <summary>
        /// The page functions the configuration names, run on the record the key gives; each returns the field
        /// control text the client follows (t: a message it shows).
        /// </summary>
        private string RunFunction(string function, Table table, XElement record)
        {
            switch (function)
            {
                case "RaiseCreditLimit":
                    var limit = decimal.Parse((string)record.Element("Credit_Limit_LCY") ?? "0", CultureInfo.InvariantCulture) + 1000;
                    DataStore.SetValue(record, "Credit_Limit_LCY", limit.ToString(CultureInfo.InvariantCulture));
                    _Store.Modify(table, record);
                    return string.Format(CultureInfo.InvariantCulture, "t:The credit limit of {0} is now {1}.", (string)record.Element("No"), limit);
                case "ResetTagCount":
                    // the count's tags are expected again: those an earlier inventory added go, the others wait to be read
                    var tags = _Store.GetTableOfPage("ItemTagList");
                    foreach (var tag in tags.Records.Where(t => (string)t.Element("Count_No") == (string)record.Element("No")).ToList())
                    {
                        if ((string)tag.Element("Status") == "New")
                        {
                            _Store.Delete(tags, tag);
                            continue;
                        }
                        DataStore.SetValue(tag, "Status", "Expected");
                        DataStore.SetValue(tag, "RSSI", "0");
                        _Store.Modify(tags, tag);
                    }
                    return string.Empty;
                default:
                    throw new ServerException(string.Format("Method {0} is invalid!", function));
            }
        }

        /// <summary>
        /// A function called with a GPS stamp (gPS_Latitude, gPS_Longitude, gPS_Precision, gPS_DateTime) leaves it
        /// in table AldeLinGPSStamp (tables/AldeLinGPSStamp.xml, made with the first) with the page, the function and the record it ran on.
        /// </summary>
        private void RecordGPSStamp(string pageName, string function, Table table, XElement record, XElement method)
        {
            if (Param(method, "gPS_Latitude") == null)
                return;
            _Store.Insert(_Store.GetOrAddTable("AldeLinGPSStamp"), new XElement("Record",
                new XElement("Page_Name", pageName), new XElement("Function_Name", function),
                new XElement("Record_Key", _Store.DescribeKey(table, record)),
                new XElement("Latitude", (string)Param(method, "gPS_Latitude")), new XElement("Longitude", (string)Param(method, "gPS_Longitude")),
                new XElement("Precision", (string)Param(method, "gPS_Precision")), new XElement("GPS_DateTime", (string)Param(method, "gPS_DateTime"))));
        }

        /// <summary>
        /// A blob field's function (action IMP, EXP or DEL): the field's file of the record lives in the data
        /// folder under blobs/Table/key/field/, under the name it was imported with. IMP stores the base64Result
        /// bytes there, EXP returns them with their name, DEL removes them. A page with the field's size field
        /// (named field_Size) has the record's size set to the bytes stored (0 when deleted).
        /// </summary>
        private object[] RunBlobFunction(Table table, XElement record, XElement method, XNamespace ns, List<FieldDef> fields)
        {
            var folder = System.IO.Path.Combine(_Store.Folder, "blobs", table.Name,
                string.Join("_", table.KeyFields.Select(f => (string)record.Element(f))), (string)Param(method, "fieldName"));
            var stored = Directory.Exists(folder) ? Directory.GetFiles(folder).FirstOrDefault() : null;
            switch ((string)Param(method, "action"))
            {
                case "IMP":
                    if (Directory.Exists(folder))
                        Directory.Delete(folder, true);
                    Directory.CreateDirectory(folder);
                    var name = System.IO.Path.GetFileName((string)Param(method, "fileName"));
                    var bytes = Convert.FromBase64String((string)Param(method, "base64Result") ?? "");
                    File.WriteAllBytes(System.IO.Path.Combine(folder, string.IsNullOrEmpty(name) ? "blob" : name), bytes);
                    SetBlobSize(table, record, (string)Param(method, "fieldName"), bytes.Length, fields);
                    return new object[0];
                case "EXP":
                    if (stored == null)
                        throw new ServerException("The field has no content.");
                    return new object[] { new XElement(ns + "base64Result", Convert.ToBase64String(File.ReadAllBytes(stored))),
                        new XElement(ns + "fileName", System.IO.Path.GetFileName(stored)) };
                case "DEL":
                    if (Directory.Exists(folder))
                        Directory.Delete(folder, true);
                    SetBlobSize(table, record, (string)Param(method, "fieldName"), 0, fields);
                    return new object[0];
                default:
                    throw new ServerException(string.Format("Action {0} is invalid!", (string)Param(method, "action")));
            }
        }

        private void SetBlobSize(Table table, XElement record, string field, int size, List<FieldDef> fields)
        {
            if (!fields.Any(f => f.Name == field + "_Size"))
                return;
            DataStore.SetValue(record, field + "_Size", size.ToString(CultureInfo.InvariantCulture));
            _Store.Modify(table, record);
        }

        #endregion

        #region Codeunit AldeLinReport

        /// <summary>
        /// A report (the method names its request page): a PDF listing the records of its data item that pass
        /// the filters the request sends (parameters named after the data item's fields), with its file name.
        /// </summary>
        private XElement HandleReport(XElement method)
        {
            var report = method.Name.LocalName;
            var request = _Store.GetTableOfPage(report);
            var dataItem = request == null || request.DataItem == null ? null : _Store.GetTableOfPage(request.DataItem);
            if (dataItem == null)
                throw new ServerException(string.Format("Method {0} is invalid!", report));
            var filters = method.Elements().Where(e => e.Value.Length > 0 && dataItem.Records.Any(r => r.Element(e.Name.LocalName) != null)).ToList();
            var lines = dataItem.Records
                .Where(r => filters.All(f => NavFilter.Matches(f.Value, (string)r.Element(f.Name.LocalName),
                    DataStore.GetFilterField(dataItem, new List<FieldDef>(), f.Name.LocalName))))
                .Select(r => string.Join("  ", r.Elements().Take(3).Select(e => e.Value)));
            XNamespace ns = CODEUNIT_NS + REPORTS_CODEUNIT;
            return new XElement(ns + (report + "_Result"),
                new XElement(ns + "base64Result", Convert.ToBase64String(PdfDocument.Write(new[] { report }.Concat(lines)))),
                new XElement(ns + "fileName", report + ".pdf"));
        }

        #endregion

        #region Pages (records)

        /// <summary>
        /// The records that pass every filter, after the bookmarked record when a bookmark is
        /// given, at most setSize of them (0 = all).
        /// </summary>
        private IEnumerable<XElement> ReadMultiple(string pageName, Table table, List<FieldDef> fields, XElement method, XNamespace ns, string user)
        {
            var filters = method.Elements(ns + "filter")
                .Select(f => new { Field = (string)f.Element(ns + "Field"), Criteria = (string)f.Element(ns + "Criteria") ?? string.Empty })
                .ToList();
            int setSize = (int?)method.Element(ns + "setSize") ?? 0;
            var bookmark = (string)method.Element(ns + "bookmarkKey");

            var records = SortByKey(pageName, table, fields, user);
            int start = 0;
            if (!string.IsNullOrEmpty(bookmark))
            {
                string id;
                int version;
                if (!DataStore.TryParseKey(bookmark, out id, out version))
                    throw new ServerException("The bookmark key is not valid: " + bookmark);
                start = records.FindIndex(r => _Store.GetRecordId(table, r) == id) + 1;
                if (start == 0)
                    throw new ServerException(string.Format("The {0} of the bookmark does not exist. Identification fields and values: {1}", pageName, _Store.DescribeId(table, id)));
            }

            var selected = records.Skip(start).Where(r => filters.All(f =>
            {
                var field = DataStore.GetFilterField(table, fields, f.Field);
                try
                {
                    return NavFilter.Matches(f.Criteria, (string)r.Element(f.Field), field);
                }
                catch (FormatException)
                {
                    throw new ServerException(string.Format("The filter '{0}' is not valid for the {1} field.", f.Criteria, f.Field));
                }
            }));
            return setSize > 0 ? selected.Take(setSize).ToList() : selected.ToList();
        }

        /// <summary>
        /// The records in the order of the page's key: the key and direction the user saved for
        /// the page (SaveUserKeySelection, by the page's Object_ID), else the page's default key;
        /// a key sorts by the page fields whose Field_No its KeyByField lists.
        /// </summary>
        private List<XElement> SortByKey(string pageName, Table table, List<FieldDef> fields, string user)
        {
            var records = table.Records.ToList();
            var page = _Store.GetConfigPages().FirstOrDefault(p => (string)p.Element("Name") == pageName);
            var keys = _Store.GetTableOfPage("AldeLinKey");
            var fieldRecords = _Store.GetTableOfPage("AldeLinField");
            if (page == null || keys == null || fieldRecords == null)
                return records;
            var selection = _Store.FindUser(user)?.Elements("KeySelection").FirstOrDefault(k => (string)k.Attribute("PageNo") == (string)page.Element("Object_ID"));
            var keyNo = selection != null ? (string)selection.Attribute("KeyNo") : (string)page.Element("Default_Key_No");
            var ascending = (selection != null ? (string)selection.Attribute("Ascending") : (string)page.Element("Default_Key_Ascending")) != "false";
            var key = keys.Records.FirstOrDefault(k => (string)k.Element("TableNo") == (string)page.Element("Table_No") && (string)k.Element("No") == keyNo);
            if (key == null)
                return records;
            var keyFields = ((string)key.Element("KeyByField")).Split(',')
                .Select(no => fieldRecords.Records.FirstOrDefault(f => (string)f.Element("PageName") == pageName && (string)f.Element("Field_No") == no.Trim()))
                .Where(f => f != null).Select(f => DataStore.GetFilterField(table, fields, (string)f.Element("FieldName"))).Where(f => f != null).ToList();
            Comparison<XElement> compare = (a, b) => keyFields.Select(f => NavFilter.Compare((string)a.Element(f.Name), (string)b.Element(f.Name), f))
                .FirstOrDefault(c => c != 0);
            // A stable sort: records equal by the key keep their stored order.
            var sorted = records.Select((r, i) => new { r, i }).ToList();
            sorted.Sort((x, y) => { int c = compare(x.r, y.r); return c != 0 ? (ascending ? c : -c) : x.i.CompareTo(y.i); });
            return sorted.Select(x => x.r).ToList();
        }

        private IEnumerable<XElement> Create(Table table, List<FieldDef> fields, XElement pageRecord, string pageName)
        {
            if (pageRecord == null)
                throw new ServerException(string.Format("The {0} element is missing.", pageName));
            var record = new XElement("Record");
            foreach (var value in pageRecord.Elements().Where(e => e.Name.LocalName != "Key"))
            {
                CheckField(fields, value.Name.LocalName, pageName);
                record.Add(StripNamespace(value));
            }
            // The fields not given get the values a new record of the table starts with.
            foreach (var field in fields.Where(f => record.Element(f.Name) == null))
            {
                var initial = field.Type == "Decimal" || field.Type == "Integer" ? "0" : field.Type == "Boolean" ? "false"
                    : field.Type == "Option" && field.OptionValues != null ? field.OptionValues[0] : null;
                if (initial != null)
                    record.Add(new XElement(field.Name, initial));
            }
            if (table.Name == "AldeLinOfflineModification")
            {
                // an uploaded change log entry is the header line (0) of its entry; its creation time is read by
                // Created_DateTime2 as well
                record.SetElementValue("Line_No", "0");
                record.SetElementValue("Created_DateTime2", (string)record.Element("Created_DateTime"));
            }
            _Store.Insert(table, record);
            return new[] { record };
        }

        private XElement Update(Table table, List<FieldDef> fields, XElement pageRecord, string pageName, XNamespace ns)
        {
            if (pageRecord == null)
                throw new ServerException(string.Format("The {0} element is missing.", pageName));
            var record = FindByKey(table, (string)pageRecord.Element(ns + "Key"), pageName, true);
            CheckRefusals(table, record);
            // The changes go to a copy first, so that a refused update leaves the record as it was.
            var updated = new XElement(record);
            foreach (var value in pageRecord.Elements().Where(e => e.Name.LocalName != "Key"))
            {
                CheckField(fields, value.Name.LocalName, pageName);
                var existing = updated.Element(value.Name.LocalName);
                if (existing != null)
                    existing.ReplaceWith(StripNamespace(value));
                else
                    updated.Add(StripNamespace(value));
            }
            var newId = _Store.GetRecordId(table, updated);
            if (newId != _Store.GetRecordId(table, record) && table.Records.Any(r => r != record && _Store.GetRecordId(table, r) == newId))
            {
                throw new ServerException(string.Format("The record in table {0} already exists. Identification fields and values: {1}",
                    table.Name, _Store.DescribeKey(table, updated)));
            }
            string answer = ApplyFieldRules(pageName, record, updated);
            record.ReplaceWith(updated);
            _Store.Modify(table, updated);
            if (answer == null)
                return updated;
            // the answer's field-control field carries the rule's commands
            var answered = new XElement(updated);
            answered.SetElementValue(answer.Split('|')[0], answer.Split('|')[1]);
            return answered;
        }

        /// <summary>
        /// The server's field rules (FieldControl elements of config.xml): a value of the page's Field over Maximum is
        /// not saved (the field keeps its value), and the answer's field-control field (FieldControl) gets the rule's
        /// Answer, a field-control command text such as a message box. Null when no rule refused a value, else
        /// "field|commands".
        /// </summary>
        private string ApplyFieldRules(string pageName, XElement record, XElement updated)
        {
            foreach (var rule in _Store.Config.Elements("FieldControl").Where(r => (string)r.Attribute("Page") == pageName))
            {
                // the client's answer to an earlier box (sent in the field-control field) is taken: the record keeps none
                DataStore.SetValue(updated, (string)rule.Attribute("FieldControl"), string.Empty);
                string field = (string)rule.Attribute("Field");
                decimal value;
                if (decimal.TryParse((string)updated.Element(field), NumberStyles.Number, CultureInfo.InvariantCulture, out value)
                    && value > decimal.Parse((string)rule.Attribute("Maximum"), CultureInfo.InvariantCulture))
                {
                    DataStore.SetValue(updated, field, (string)record.Element(field) ?? string.Empty);
                    return (string)rule.Attribute("FieldControl") + "|" + (string)rule.Attribute("Answer");
                }
            }
            return null;
        }

        /// <summary>
        /// The record the key names. A key of an older version of the record is refused the way
        /// the server refuses it ("Other user has modified ..."), when checkVersion is set.
        /// </summary>
        private XElement FindByKey(Table table, string key, string pageName, bool checkVersion)
        {
            string id;
            int version;
            if (!DataStore.TryParseKey(key, out id, out version))
                throw new ServerException(string.Format("The key '{0}' is not valid for the {1} page.", key, pageName));
            var record = _Store.FindById(table, id);
            if (record == null)
                throw new ServerException(string.Format("The {0} does not exist. Identification fields and values: {1}", pageName, _Store.DescribeId(table, id)));
            if (checkVersion && DataStore.GetVersion(record) != version)
                throw new ServerException(string.Format("Other user has modified \"{0}\" \"{1}\" after you read it. Read the record again.", pageName, _Store.DescribeKey(table, record)));
            return record;
        }

        private static void CheckField(List<FieldDef> fields, string name, string pageName)
        {
            if (fields.Count > 0 && !fields.Any(f => f.Name == name))
                throw new ServerException(string.Format("The field {0} is not on the {1} page.", name, pageName));
        }

        private string RecordIdText(Table table, XElement record)
        {
            if (table.KeyFields.Length == 0)
                return string.Format("{0}: {1}", table.Name, (string)record.Attribute("Id"));
            return string.Format("{0}: {1}", table.Name, string.Join(",", table.KeyFields.Select(f => (string)record.Element(f))));
        }

        /// <summary>
        /// The record as the page shows it: its key first, then the page's fields that the record
        /// holds (every element of the record for pages the configuration does not describe).
        /// </summary>
        /// <summary>
        /// The flow fields the server counts (FlowFilterCount elements of config.xml): the page's Field holds the
        /// number of the table's records whose CountBy field matches the user's flow filter FlowFilter on the
        /// page, or of all its records while the user has none.
        /// </summary>
        private XElement WithFlowFilterCounts(string pageName, Table table, XElement record, string userName)
        {
            var rules = _Store.Config.Elements("FlowFilterCount").Where(r => (string)r.Attribute("Page") == pageName).ToList();
            if (rules.Count == 0)
                return record;
            var user = _Store.FindUser(userName);
            var result = new XElement(record);
            foreach (var rule in rules)
            {
                var flowFilter = user.Elements("FlowFilter").FirstOrDefault(f => (string)f.Attribute("PageName") == pageName
                    && (string)f.Attribute("FieldName") == (string)rule.Attribute("FlowFilter"));
                var countBy = new FieldDef { Name = (string)rule.Attribute("CountBy"), Type = "Code" };
                int count = table.Records.Count(r => flowFilter == null
                    || NavFilter.Matches((string)flowFilter.Attribute("FilterText"), (string)r.Element(countBy.Name), countBy));
                DataStore.SetValue(result, (string)rule.Attribute("Field"), count.ToString(CultureInfo.InvariantCulture));
            }
            return result;
        }

        private XElement ToPageRecord(string pageName, Table table, XElement record, List<FieldDef> fields, XNamespace ns)
        {
            var result = new XElement(ns + pageName, new XElement(ns + "Key", _Store.GetKey(table, record)));
            if (fields.Count > 0)
            {
                foreach (var field in fields)
                {
                    var value = record.Element(field.Name);
                    if (value != null)
                        result.Add(WithNamespace(value, ns));
                }
            }
            else
            {
                foreach (var value in record.Elements())
                    result.Add(WithNamespace(value, ns));
            }
            return result;
        }

        private static XElement StripNamespace(XElement element)
        {
            return new XElement(element.Name.LocalName,
                element.HasElements ? (object)element.Elements().Select(StripNamespace) : element.Value);
        }

        private static XElement WithNamespace(XElement element, XNamespace ns)
        {
            return new XElement(ns + element.Name.LocalName,
                element.HasElements ? (object)element.Elements().Select(e => WithNamespace(e, ns)) : element.Value);
        }

        #endregion

        #region Offline

        /// <summary>
        /// The server's rules (Refusal elements of config.xml): a record of the table whose field
        /// holds the value cannot be changed or deleted; the message names the record's key.
        /// </summary>
        private void CheckRefusals(Table table, XElement record)
        {
            foreach (var rule in _Store.Config.Elements("Refusal").Where(r => (string)r.Attribute("Table") == table.Name))
            {
                if ((string)record.Element((string)rule.Attribute("Field")) == (string)rule.Attribute("Value"))
                    throw new ServerException(string.Format((string)rule.Attribute("Message"), string.Join(",", table.KeyFields.Select(f => (string)record.Element(f)))));
            }
        }

        /// <summary>
        /// A deleted record is noted in AldeLinDeletion once for every configured page of its
        /// table, so that the offline pages remove it at their next sync.
        /// </summary>
        private void RecordDeletion(Table table, XElement record)
        {
            var deletions = _Store.GetTableOfPage("AldeLinDeletion");
            foreach (var page in _Store.GetConfigPages().Where(p => _Store.GetTableOfPage((string)p.Element("Name")) == table))
            {
                _Store.Insert(deletions, new XElement("Record",
                    new XElement("Object_ID", (string)page.Element("Object_ID")),
                    new XElement("Record_ID", RecordIdText(table, record)),
                    new XElement("Last_DateTime_Modified", DateTime.UtcNow.ToString("yyyy'-'MM'-'dd'T'HH':'mm':'ss'.'fff'Z'"))));
            }
        }

        /// <summary>
        /// The administrator's entry (AldeLinOfflineModification) a device uploaded for its change log entry: the
        /// device, the entry's id and its creation time name it.
        /// </summary>
        private XElement FindModification(Table table, string deviceId, string changeLogId, string createdDateTime)
        {
            var record = table.Records.FirstOrDefault(r => (string)r.Element("Device_ID") == deviceId && (string)r.Element("Entry_ID") == changeLogId
                && NavFilter.Compare((string)r.Element("Created_DateTime"), createdDateTime, new FieldDef { Name = "Created_DateTime", Type = "DateTime" }) == 0);
            if (record == null)
                throw new ServerException(string.Format("The offline modification {0} of device {1} does not exist.", changeLogId, deviceId));
            return record;
        }

        private static bool IsOpen(XElement modification)
        {
            var status = (string)modification.Element("Status") ?? string.Empty;
            return !status.StartsWith("Synchronized") && !status.StartsWith("SynchDismissed");
        }

        /// <summary>
        /// RevertChangeLogItem: the device dismissed the entry (with revertRelated also its card's other open
        /// entries; id 0: all its open entries), so the administrator's list shows them dismissed.
        /// </summary>
        private void RevertModifications(string deviceId, string changeLogId, string createdDateTime, bool revertRelated)
        {
            var table = _Store.GetTableOfPage("AldeLinOfflineModification");
            var reverted = table.Records.Where(r => (string)r.Element("Device_ID") == deviceId && IsOpen(r)).ToList();
            if (changeLogId != "0")
            {
                var entry = FindModification(table, deviceId, changeLogId, createdDateTime);
                reverted = reverted.Where(r => r == entry || revertRelated && (string)r.Element("Service_Name") == (string)entry.Element("Service_Name")
                    && (string)r.Element("Offline_ID") == (string)entry.Element("Offline_ID")).ToList();
            }
            foreach (var record in reverted)
            {
                DataStore.SetValue(record, "Status", "SynchDismissedServer");
                _Store.Modify(table, record);
            }
        }

        /// <summary>
        /// CheckoutChangeLogItem: the device takes the entry from the administrator while it synchronises it
        /// (check-out) and hands it back after (check-in); id 0 names none.
        /// </summary>
        private void CheckOutModification(string deviceId, string changeLogId, string createdDateTime, bool checkOut)
        {
            if (string.IsNullOrEmpty(changeLogId) || changeLogId == "0")
                return;
            var table = _Store.GetTableOfPage("AldeLinOfflineModification");
            var record = FindModification(table, deviceId, changeLogId, createdDateTime);
            DataStore.SetValue(record, "Checked_Out", checkOut ? "true" : "false");
            _Store.Modify(table, record);
        }

        #endregion
    }
}

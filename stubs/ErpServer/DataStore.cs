// Stand-in for the ERP server's web services: the server's database, read from the data folder.
// config.xml holds the server's setup, users.xml the users with their saved choices, and every
// file in tables/ one table whose records are elements named after the page fields. Changes are
// written back to the same files.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Linq;

namespace ErpServer
{
    public class FieldDef
    {
        public string Name;
        public string Type;
        public string[] OptionValues;
        public string[] OptionCaptions;
        public string[] OptionStrings;
    }

    public class Table
    {
        public string Name;
        public string No;
        public string[] KeyFields;
        public string LastModifiedField;
        /// <summary>For a report's request table: the table the report lists.</summary>
        public string DataItem;
        public Dictionary<string, string> FieldTypes;
        public string Path;
        public XDocument Document;

        public IEnumerable<XElement> Records => Document.Root.Elements("Record");
    }

    public class DataStore
    {
        public const string INIT_CONFIG_NS = "urn:microsoft-dynamics-nav/xmlports/AldeLinInitConfig";

        public string Folder { get; }
        public string Instance { get; }
        public string Company { get; }
        public XElement Config { get; }
        public XDocument Users { get; }
        public object Lock { get; } = new object();

        private readonly string _UsersPath;
        private readonly Dictionary<string, Table> _TablesByName = new Dictionary<string, Table>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, Table> _TablesByNo = new Dictionary<string, Table>();

        public DataStore(string folder)
        {
            Folder = folder;
            Config = XDocument.Load(System.IO.Path.Combine(folder, "config.xml")).Root;
            Instance = (string)Config.Attribute("Instance");
            Company = (string)Config.Attribute("Company");
            _UsersPath = System.IO.Path.Combine(folder, "users.xml");
            Users = XDocument.Load(_UsersPath);

            foreach (var path in Directory.GetFiles(System.IO.Path.Combine(folder, "tables"), "*.xml").OrderBy(p => p, StringComparer.Ordinal))
            {
                var doc = XDocument.Load(path);
                var table = new Table
                {
                    Name = (string)doc.Root.Attribute("Name"),
                    No = (string)doc.Root.Attribute("No"),
                    KeyFields = ((string)doc.Root.Attribute("KeyFields") ?? string.Empty).Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries),
                    LastModifiedField = (string)doc.Root.Attribute("LastModifiedField"),
                    DataItem = (string)doc.Root.Attribute("DataItem"),
                    FieldTypes = ((string)doc.Root.Attribute("FieldTypes") ?? string.Empty).Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries)
                        .Select(t => t.Split('=')).ToDictionary(t => t[0].Trim(), t => t[1].Trim()),
                    Path = path,
                    Document = doc
                };
                _TablesByName[table.Name] = table;
                if (!string.IsNullOrEmpty(table.No))
                    _TablesByNo[table.No] = table;
            }
        }

        public string QueryId => (string)Config.Attribute("QueryID");

        /// <summary>
        /// A configured page reads the table its AldeLinPage record names by Table_No; any other
        /// page (the schema pages, AldeLinDeletion, AldeLinOfflineModification ...) reads the table
        /// of the same name. Null when the page is not published.
        /// </summary>
        public Table GetTableOfPage(string pageName)
        {
            Table pages;
            if (_TablesByName.TryGetValue("AldeLinPage", out pages))
            {
                var pageRecord = pages.Records.FirstOrDefault(r => (string)r.Element("Name") == pageName);
                var tableNo = pageRecord == null ? null : (string)pageRecord.Element("Table_No");
                Table table;
                if (!string.IsNullOrEmpty(tableNo) && _TablesByNo.TryGetValue(tableNo, out table))
                    return table;
            }
            Table byName;
            return _TablesByName.TryGetValue(pageName, out byName) ? byName : null;
        }

        /// <summary>
        /// The fields the configuration gives the page, in their order; empty for pages that are
        /// not configured, which then show every element of their records.
        /// </summary>
        public List<FieldDef> GetFieldsOfPage(string pageName)
        {
            var result = new List<FieldDef>();
            Table fields;
            if (!_TablesByName.TryGetValue("AldeLinField", out fields))
                return result;
            foreach (var r in fields.Records.Where(r => (string)r.Element("PageName") == pageName))
            {
                result.Add(new FieldDef
                {
                    Name = (string)r.Element("FieldName"),
                    Type = (string)r.Element("FieldType"),
                    OptionValues = SplitOptions((string)r.Element("OptionValues")),
                    OptionCaptions = SplitOptions((string)r.Element("OptionCaptions")),
                    OptionStrings = SplitOptions((string)r.Element("OptionStrings"))
                });
            }
            return result;
        }

        /// <summary>
        /// The type the filter on a field compares by: the page field's type, else the one the
        /// table file declares in FieldTypes (for pages the configuration does not describe), else
        /// none (text).
        /// </summary>
        public static FieldDef GetFilterField(Table table, List<FieldDef> fields, string name)
        {
            var field = fields.FirstOrDefault(d => d.Name == name);
            string type;
            if (field == null && table.FieldTypes.TryGetValue(name, out type))
                field = new FieldDef { Name = name, Type = type };
            return field;
        }

        private static string[] SplitOptions(string text)
        {
            return string.IsNullOrEmpty(text) ? null : text.Split(',');
        }

        /// <summary>The function a field of the page names (Function_Name), or null.</summary>
        public XElement FindFunctionField(string pageName, string functionName)
        {
            Table fields;
            if (!_TablesByName.TryGetValue("AldeLinField", out fields))
                return null;
            return fields.Records.FirstOrDefault(r => (string)r.Element("PageName") == pageName && (string)r.Element("Function_Name") == functionName);
        }

        public IEnumerable<XElement> GetConfigPages()
        {
            Table pages;
            return _TablesByName.TryGetValue("AldeLinPage", out pages) ? pages.Records : Enumerable.Empty<XElement>();
        }

        #region Keys

        /// <summary>
        /// The record's identity: its key field values, or the server-given Id of tables without
        /// key fields, base64-encoded so that it needs no escaping inside the client's XML.
        /// </summary>
        public string GetRecordId(Table table, XElement record)
        {
            string plain;
            if (table.KeyFields.Length > 0)
                plain = string.Join(";", table.KeyFields.Select(f => (string)record.Element(f) ?? string.Empty));
            else
                plain = (string)record.Attribute("Id") ?? string.Empty;
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(plain));
        }

        public static int GetVersion(XElement record)
        {
            return (int?)record.Attribute("Version") ?? 1;
        }

        /// <summary>
        /// The key in the server's shape: the id's length, the id and the record version, each
        /// followed by ';' (e.g. "8;QzAwMDEw;3;").
        /// </summary>
        public string GetKey(Table table, XElement record)
        {
            var id = GetRecordId(table, record);
            return string.Format("{0};{1};{2};", id.Length, id, GetVersion(record));
        }

        public static bool TryParseKey(string key, out string id, out int version)
        {
            id = null;
            version = 0;
            if (string.IsNullOrEmpty(key))
                return false;
            int first = key.IndexOf(';');
            int length;
            if (first < 0 || !int.TryParse(key.Substring(0, first), out length) || first + 1 + length > key.Length)
                return false;
            id = key.Substring(first + 1, length);
            var rest = key.Substring(first + 1 + length).Trim(';');
            return int.TryParse(rest, out version);
        }

        public XElement FindById(Table table, string id)
        {
            return table.Records.FirstOrDefault(r => GetRecordId(table, r) == id);
        }

        public string DescribeKey(Table table, XElement record)
        {
            if (table.KeyFields.Length == 0)
                return string.Format("Id='{0}'", (string)record.Attribute("Id"));
            return string.Join(",", table.KeyFields.Select(f => string.Format("{0}='{1}'", f, (string)record.Element(f))));
        }

        public string DescribeId(Table table, string id)
        {
            string plain;
            try
            {
                plain = Encoding.UTF8.GetString(Convert.FromBase64String(id));
            }
            catch (FormatException)
            {
                plain = id;
            }
            if (table.KeyFields.Length == 0)
                return string.Format("Id='{0}'", plain);
            var values = plain.Split(';');
            return string.Join(",", table.KeyFields.Select((f, i) => string.Format("{0}='{1}'", f, i < values.Length ? values[i] : string.Empty)));
        }

        #endregion

        #region Writing

        /// <summary>
        /// Adds the record, giving empty key fields the next number after the highest one in the
        /// table (C00010 -> C00011), and tables without key fields the next Id.
        /// </summary>
        public void Insert(Table table, XElement record)
        {
            if (table.KeyFields.Length == 0)
            {
                int maxId = table.Records.Select(r => (int?)r.Attribute("Id") ?? 0).DefaultIfEmpty(0).Max();
                record.SetAttributeValue("Id", maxId + 1);
            }
            else
            {
                foreach (var keyField in table.KeyFields)
                {
                    var element = record.Element(keyField);
                    if (element == null || element.Value.Length == 0)
                    {
                        element?.Remove();
                        record.AddFirst(new XElement(keyField, NextNumber(table.Records.Select(r => (string)r.Element(keyField)))));
                    }
                }
                var id = GetRecordId(table, record);
                if (FindById(table, id) != null)
                {
                    throw new ServerException(string.Format("The record in table {0} already exists. Identification fields and values: {1}",
                        table.Name, DescribeKey(table, record)));
                }
            }
            record.SetAttributeValue("Version", 1);
            Touch(table, record);
            table.Document.Root.Add(record);
            Save(table);
        }

        public void Modify(Table table, XElement record)
        {
            record.SetAttributeValue("Version", GetVersion(record) + 1);
            Touch(table, record);
            Save(table);
        }

        public void Delete(Table table, XElement record)
        {
            record.Remove();
            Save(table);
        }

        public static void SetValue(XElement record, string name, string value)
        {
            var element = record.Element(name);
            if (element == null)
                record.Add(new XElement(name, value));
            else
                element.Value = value;
        }

        private static void Touch(Table table, XElement record)
        {
            if (!string.IsNullOrEmpty(table.LastModifiedField))
                SetValue(record, table.LastModifiedField, DateTime.UtcNow.ToString("yyyy'-'MM'-'dd'T'HH':'mm':'ss'.'fff'Z'"));
        }

        /// <summary>
        /// The value after the highest number in use: its last run of digits counted up, width
        /// and text around it kept (1908-S -> 1909-S); "1" when no value holds digits.
        /// </summary>
        private static string NextNumber(IEnumerable<string> existing)
        {
            Match best = null;
            long bestNumber = -1;
            foreach (var value in existing.Where(v => !string.IsNullOrEmpty(v)))
            {
                var match = Regex.Match(value, @"(\d+)(?!.*\d)");
                if (!match.Success)
                    continue;
                long number = long.Parse(match.Value);
                if (number > bestNumber)
                {
                    bestNumber = number;
                    best = match;
                }
            }
            if (best == null)
                return "1";
            var text = best.Result("$`");
            return text + (bestNumber + 1).ToString().PadLeft(best.Length, '0') + best.Result("$'");
        }

        /// <summary>The table of that name; a table the data folder does not ship yet (a log the stand-in keeps) is made,
        /// without key fields, and saved with its first record.</summary>
        public Table GetOrAddTable(string name)
        {
            lock (_TablesByName)
            {
                Table table;
                if (!_TablesByName.TryGetValue(name, out table))
                {
                    table = new Table
                    {
                        Name = name, KeyFields = new string[0], FieldTypes = new Dictionary<string, string>(),
                        Path = System.IO.Path.Combine(Folder, "tables", name + ".xml"),
                        Document = new XDocument(new XElement("Table", new XAttribute("Name", name), new XAttribute("KeyFields", "")))
                    };
                    _TablesByName[name] = table;
                }
                return table;
            }
        }

        public void Save(Table table)
        {
            WriteAtomically(table.Path, table.Document);
        }

        public void SaveUsers()
        {
            WriteAtomically(_UsersPath, Users);
        }

        private static void WriteAtomically(string path, XDocument document)
        {
            var temp = path + ".tmp";
            using (var writer = XmlWriter.Create(temp, new XmlWriterSettings { Encoding = new UTF8Encoding(false), Indent = true }))
            {
                document.Save(writer);
            }
            File.Move(temp, path, true);
        }

        public DateTime GetLastWriteTimeUtc(Table table)
        {
            return File.GetLastWriteTimeUtc(table.Path);
        }

        #endregion

        #region Users

        /// <summary>
        /// Finds the user by name, ignoring case and a "DOMAIN\" prefix or "@domain" suffix.
        /// </summary>
        public XElement FindUser(string userName)
        {
            if (userName == null)
                return null;
            var name = userName;
            int backslash = name.LastIndexOf('\\');
            if (backslash >= 0)
                name = name.Substring(backslash + 1);
            int at = name.IndexOf('@');
            if (at >= 0)
                name = name.Substring(0, at);
            return Users.Root.Elements("User").FirstOrDefault(u => string.Equals((string)u.Attribute("Name"), name, StringComparison.OrdinalIgnoreCase));
        }

        #endregion
    }

    /// <summary>
    /// An error the server reports to the client as a SOAP fault.
    /// </summary>
    public class ServerException : Exception
    {
        public ServerException(string message) : base(message)
        {
        }
    }
}

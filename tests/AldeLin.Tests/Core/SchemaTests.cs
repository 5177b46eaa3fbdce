/*
 * Builds the page schema from SOAP ReadMultiple answers that the tests compose in memory, then
 * checks how page, field and relation records become linked Page objects, that a relation to an
 * unknown page stops the load, that option filters read back unchanged, and that login
 * configurations survive a write and read. The constructor points the platform at a temporary
 * folder through a DispatchProxy file helper before any test runs, and Dispose removes that
 * folder. Answer builds each envelope, PageRecord and FieldRecord supply its name/value pairs, and
 * Assemble passes the parsed records to SchemaHandler.SaveAndAssemble.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml.Linq;
using AldeLin.Barcode;
using AldeLin.Login;
using AldeLin.Model.Configuration;
using AldeLin.Utils;
using AldeLin.WebService.Parser;
using Xunit;

namespace AldeLin.Tests.Core
{
    public class SchemaTests : IDisposable
    {
        /// <summary>
        /// A fresh Guid per instance keeps each test in its own folder, since xUnit creates a new
        /// instance for every test.
        /// </summary>
        private readonly string _Root = Path.Combine(Path.GetTempPath(), "aldelin-schema-" + Guid.NewGuid());

        public SchemaTests()
        {
            // The same helper serves as the platform's file system and backs every FileHelper the
            // factory below creates per login, so all their paths resolve under _Root.
            var files = FileSystem.Create(_Root);
            // Only the Android type, the behavior flags, the FileHelper factory, the file system
            // and the "1.0" value are supplied; every other argument is null.
            MNPlatform.Create(MNPlatformType.Android,
                new MNPlatformBehavior(() => false, false, false, false, false, false, PagingType.Single, null, BarcodeScannerMode.Off,
                    false, true, false, false, false, false, false, false, false, false, false, false, true),
                null, null, null, null, lc => new FileHelper(files, lc, "db"), files,
                null, null, null, null, null, null, null, null, null, null, null, null, null, null, "1.0", null, null, null, null, null, null,
                null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null,
                null, null, null, null);
        }

        public void Dispose()
        {
            // The recursive delete removes whatever the schema save wrote, and the Exists check
            // keeps Dispose from throwing when nothing was written.
            if (Directory.Exists(_Root)) Directory.Delete(_Root, true);
        }

        // A SOAP ReadMultiple answer of one schema page: one element per record, one child per value.
        private static StreamReader Answer(string schemaPage, params object[][] records)
        {
            XNamespace soap = "http://schemas.xmlsoap.org/soap/envelope/";
            // Elements take the namespace ParserBase gives for the page, so they carry the
            // namespace the parsers read.
            XNamespace ns = ParserBase.GetPageXMLNamespace(schemaPage);
            // The result element is nested twice under the same name, and each record is read as
            // alternating name/value pairs: {"Name","Customers","Page_Type","List"} gives r.Length
            // / 2 = 2 children, Name and Page_Type; an odd trailing entry is dropped by the
            // integer division.
            var result = new XElement(ns + "ReadMultiple_Result", new XElement(ns + "ReadMultiple_Result",
                records.Select(r => new XElement(ns + schemaPage,
                    Enumerable.Range(0, r.Length / 2).Select(i => new XElement(ns + (string)r[2 * i], r[2 * i + 1]))))));
            // The result is wrapped in a SOAP Envelope and Body, serialised, and served as UTF-8
            // bytes from a MemoryStream, which is the StreamReader form the parsers take.
            var xml = new XDocument(new XElement(soap + "Envelope", new XElement(soap + "Body", result))).ToString();
            return new StreamReader(new MemoryStream(Encoding.UTF8.GetBytes(xml)));
        }

        /// <summary>
        /// A null related page becomes an empty RelatedPageName element rather than a missing one;
        /// LINQ to XML writes the bool DisplayInMenu as its XML text.
        /// </summary>
        private static object[] PageRecord(string name, string type, bool inMenu, string related = null) =>
            new object[] { "Name", name, "LocalizedName", name + " list", "Page_Type", type, "DisplayInMenu", inMenu,
                           "First_Line_Format", "{0} - {1}", "RelatedPageName", related ?? "" };

        /// <summary>
        /// Every field is Normal, editable, visible, off the menu and not required for insert, so
        /// only page, name, number, type, key flag and option lists differ between fields.
        /// </summary>
        private static object[] FieldRecord(string page, string name, int no, string type, bool key, string optionCaptions = null, string optionValues = null) =>
            new object[] { "PageName", page, "FieldName", name, "LocalizedFieldName", name, "FieldType", type, "MobileType", "Normal",
                           "FieldClass", "Normal", "FilterType", "Field", "Key_Field", key, "DisplayInMenu", false, "Editable", true,
                           "Visible", true, "Required_for_Insert", false, "Field_No", no,
                           "OptionCaptions", optionCaptions ?? "", "OptionValues", optionValues ?? "" };

        /// <summary>
        /// Only Customers is shown in the menu; Customer is its related page and Salespeople is
        /// reached only through the relation, so the test expects AldeLinKey and Unused to drop
        /// out. The argument sets the relation's target page, so one call gives a valid schema and
        /// another points outside it.
        /// </summary>
        private List<Page> Assemble(string relatedPageOfSalesperson)
        {
            var pages = PageParser.Parse(Answer("AldeLinPage",
                PageRecord("AldeLinKey", "List", false),
                PageRecord("Customers", "List", true, "Customer"),
                PageRecord("Customer", "Card", false),
                PageRecord("Salespeople", "List", false),
                PageRecord("Unused", "List", false)));
            var fields = FieldParser.Parse(Answer("AldeLinField",
                FieldRecord("Customers", "No", 1, "Code", true),
                FieldRecord("Customers", "Name", 2, "Text", false),
                FieldRecord("Customers", "Salesperson_Code", 3, "Code", false),
                FieldRecord("Customers", "Status", 4, "Option", false, "Open,Closed", "0,1"),
                FieldRecord("Customer", "No", 1, "Code", true),
                FieldRecord("Salespeople", "Code", 1, "Code", true),
                FieldRecord("Salespeople", "Name", 2, "Text", false)));
            // Relation_No 1 becomes the key the test later reads as Relations[1]; Code and Name
            // name the code and description fields on the target page.
            var relations = RelationParser.Parse(Answer("AldeLinRelation",
                new object[] { "Relation_No", 1, "PageName", "Customers", "FieldName", "Salesperson_Code", "RelatedPageName", relatedPageOfSalesperson,
                               "RelatedPgCodeFldName", "Code", "RelatedPgDescFldName", "Name" }));

            // Conditions, operations and filters are parsed from answers with no records, so the
            // assembled pages carry none of them.
            return new SchemaHandler(new LoginConfiguration { ConfigurationName = "Test" }).SaveAndAssemble(pages, fields, relations,
                ConditionParser.Parse(Answer("AldeLinCondition")), OperationParser.Parse(Answer("AldeLinOperation")),
                FilterParser.Parse(Answer(ParserBase.TAG_ALDELIN_FILTER)), null, CurrentConnectionMode.Online, new Version(8, 0));
        }

        [Fact]
        public void SchemaRecords_BecomeThePagesReachableFromTheMenu_WithTheirFieldsAndRelations()
        {
            // Keyed by name so the lookups below can compare object identity.
            var pages = Assemble("Salespeople").ToDictionary(p => p.Name);

            // Sorted because the assembled order is not under test, only which pages remain.
            Assert.Equal(new[] { "Customer", "Customers", "Salespeople" }, pages.Keys.OrderBy(n => n));
            var customers = pages["Customers"];
            // Assert.Same requires the very Page object from the result, not an equal one.
            Assert.Same(pages["Customer"], customers.RelatedPage);
            Assert.Equal(PageType.List, customers.Type);
            Assert.Equal("{0} - {1}", customers.TextFormats.FirstLine);
            Assert.Equal(new[] { "No" }, customers.KeyFields.Select(f => f.Name));
            // Captions come from the comma-separated OptionCaptions "Open,Closed", in that order.
            Assert.Equal(new[] { "Open", "Closed" }, customers.GetFieldByName("Status").Options.Select(o => o.Caption));
            // Relations is indexed by the relation number from the relation record.
            var relation = customers.GetFieldByName("Salesperson_Code").Relations[1];
            Assert.Same(pages["Salespeople"], relation.RelatedPage);
            Assert.Same(pages["Salespeople"].GetFieldByName("Code"), relation.RelatedPgCodeField);
            // An unknown field name throws rather than returning null.
            Assert.Throws<KeyNotFoundException>(() => customers.GetFieldByName("Nothing"));
        }

        [Fact]
        public void ARelationToAPageOutsideTheConfiguration_StopsTheLoad()
        {
            // No page record is named Vendors, so the relation has no target in the configuration.
            Assert.Throws<ConfigurationException>(() => Assemble("Vendors"));
        }

        // A caption with outer spaces makes option filters keep spaces, so the filter text read back
        // must parse again to the same options.
        [Fact]
        public void AnOptionFilterOnACaptionWithOuterSpaces_ReadsBackToTheSameOptions()
        {
            var options = new List<Option> { new Option { Value = "A", Caption = " A" }, new Option { Value = "B", Caption = "B" } };
            var filter = new AldeLin.Card.FieldValues.OptionFieldValue(options);
            // The caption " A" starts with a space, and the filter " A|B" selects both options.
            filter.SetEditable(" A|B", true);
            var again = new AldeLin.Card.FieldValues.OptionFieldValue(options);
            // A new value reads the first one's filter text, so the test compares a full round
            // trip; "A|B" is the two option values joined by '|'.
            again.SetEditable(filter.GetEditable(), true);
            Assert.Equal("A|B", again.GetReal());
        }

        [Fact]
        public void ALoginConfigurationWritten_ReadsBackEqual()
        {
            var written = new LoginConfigurationsXml
            {
                LoginConfigurations = new List<LoginConfigurationXml>
                {
                    new LoginConfigurationXml("Main", new LoginConfiguration
                    {
                        ConfigurationName = "Main", Server = "127.0.0.1:7047", Instance = "BC", Company = "Test Company",
                        Username = "user", Password = "secret", SSL = false, IsOData = true, O365AppID = "app"
                    }, "42")
                }
            };
            var stream = new MemoryStream();
            written.WriteTo(stream, false);
            // Rewinding is needed because WriteTo leaves the position at the end, where ReadFrom
            // would find nothing.
            stream.Position = 0;

            var read = LoginConfigurationsXml.ReadFrom(stream, false).LoginConfigurations.Single();

            // Equality here is the LoginConfigurationXml type's own Equal comparison; QueryId, the
            // constructor's third argument, is checked on its own below.
            Assert.Equal(written.LoginConfigurations[0], read);
            Assert.Equal("42", read.QueryId);
        }

        /// <summary>
        /// The device's file system for the core: paths are relative to a temporary folder.
        /// </summary>
        public class FileSystem : DispatchProxy
        {
            /// <summary>
            /// Set by Create right after the proxy is made, before any call reaches Invoke.
            /// </summary>
            private string _Root;

            public static ISystemFileHelper Create(string root)
            {
                // DispatchProxy builds a class implementing ISystemFileHelper that routes every
                // call to Invoke; the cast through object reaches the proxy's own _Root field.
                var proxy = DispatchProxy.Create<ISystemFileHelper, FileSystem>();
                ((FileSystem)(object)proxy)._Root = root;
                return proxy;
            }

            protected override object Invoke(MethodInfo method, object[] args)
            {
                // Paths from the core are relative and are joined to _Root; CombinePath alone
                // joins its two arguments without the root.
                string Full(object p) => Path.Combine(_Root, (string)p);
                // Cases match method names exactly, so each string must equal the interface
                // member's name as spelled there.
                switch (method.Name)
                {
                    case "CombinePath": return Path.Combine((string)args[0], (string)args[1]);
                    case "IsFileExists": return File.Exists(Full(args[0]));
                    case "IsDirecoryExists": return Directory.Exists(Full(args[0]));
                    case "CreateDirectory": Directory.CreateDirectory(Full(args[0])); return null;
                    case "GetInvalidFileNameChars": return Path.GetInvalidFileNameChars();
                    case "GetFileUTF8StreamReader": return new StreamReader(Full(args[0]), Encoding.UTF8);
                    case "OpenFile":
                        // The parent folder is created first, so opening a file in a folder not
                        // yet made still works.
                        Directory.CreateDirectory(Path.GetDirectoryName(Full(args[0])));
                        // One argument or Read opens read-only; WriteNew creates or truncates with
                        // FileMode.Create; any other access appends.
                        return args.Length == 1 || (MNFileAccess)args[1] == MNFileAccess.Read
                            ? File.OpenRead(Full(args[0]))
                            : new FileStream(Full(args[0]), (MNFileAccess)args[1] == MNFileAccess.WriteNew ? FileMode.Create : FileMode.Append);
                    // Any other member throws NotSupportedException with its name, so a test
                    // reaching an unhandled file call fails at once.
                    default: throw new NotSupportedException(method.Name);
                }
            }
        }
    }
}

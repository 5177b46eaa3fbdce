/*
 * Defines three typed tables of a DataSet subclass: a Page table with its columns and text length
 * limits, a Field table with typed column access, row creation, change events and schema export,
 * and a Relation table with its column fields and constructors. Rows enter through NewRow or
 * AddFieldRow, which depend on NewRowFromBuilder to produce the typed row classes. Each later
 * change passes through the OnRow overrides, which run the base handlers and then raise a typed
 * event. Column fields are filled by InitClass for a new table and by InitVars after cloning, so
 * both must use the same column names. For XML serialization, GetTypedTableSchema describes a
 * table as a diffgram-carrying type and adds the DataSet schema to the schema set unless a
 * matching copy is already there.
 */
namespace AldeLin.Database {
    using System;
    using System.Data;
    using System.Xml;
    using System.Collections;
    using System.Xml.Schema;
    
    
    public partial class DSAldeLin : DataSet {
        
        public partial class PageDataTable : TypedTableBase<PageRow> {
            
            /// <summary>
            /// Creates the Page table's 19 columns in a fixed order, each mapped as an XML child
            /// element with no expression, then sets length caps on the 9 string columns. The order
            /// matters because positional access such as ItemArray follows it. The bool and int
            /// columns get no MaxLength.
            /// </summary>
            [System.Diagnostics.DebuggerNonUserCodeAttribute()]
            private void InitClass() {
                this.columnName = new DataColumn("Name", typeof(string), null, System.Data.MappingType.Element);
                base.Columns.Add(this.columnName);
                this.columnLocalizedName = new DataColumn("LocalizedName", typeof(string), null, System.Data.MappingType.Element);
                base.Columns.Add(this.columnLocalizedName);
                this.columnPage_Type = new DataColumn("Page_Type", typeof(string), null, System.Data.MappingType.Element);
                base.Columns.Add(this.columnPage_Type);
                this.columnDisplayInMenu = new DataColumn("DisplayInMenu", typeof(bool), null, System.Data.MappingType.Element);
                base.Columns.Add(this.columnDisplayInMenu);
                this.columnFirst_Line_Format = new DataColumn("First_Line_Format", typeof(string), null, System.Data.MappingType.Element);
                base.Columns.Add(this.columnFirst_Line_Format);
                this.columnSecond_Line_Format = new DataColumn("Second_Line_Format", typeof(string), null, System.Data.MappingType.Element);
                base.Columns.Add(this.columnSecond_Line_Format);
                this.columnRelatedPageName = new DataColumn("RelatedPageName", typeof(string), null, System.Data.MappingType.Element);
                base.Columns.Add(this.columnRelatedPageName);
                this.columnMenu_Picture_Version = new DataColumn("Menu_Picture_Version", typeof(int), null, System.Data.MappingType.Element);
                base.Columns.Add(this.columnMenu_Picture_Version);
                this.columnPage_Insert = new DataColumn("Page_Insert", typeof(bool), null, System.Data.MappingType.Element);
                base.Columns.Add(this.columnPage_Insert);
                this.columnPage_Update = new DataColumn("Page_Update", typeof(bool), null, System.Data.MappingType.Element);
                base.Columns.Add(this.columnPage_Update);
                this.columnPage_Delete = new DataColumn("Page_Delete", typeof(bool), null, System.Data.MappingType.Element);
                base.Columns.Add(this.columnPage_Delete);
                this.columnCategoryLocalizedName = new DataColumn("CategoryLocalizedName", typeof(string), null, System.Data.MappingType.Element);
                base.Columns.Add(this.columnCategoryLocalizedName);
                this.columnOrderInMenu = new DataColumn("OrderInMenu", typeof(int), null, System.Data.MappingType.Element);
                base.Columns.Add(this.columnOrderInMenu);
                this.columnDefault_DrillDown = new DataColumn("Default_DrillDown", typeof(string), null, System.Data.MappingType.Element);
                base.Columns.Add(this.columnDefault_DrillDown);
                this.columnTable_No = new DataColumn("Table_No", typeof(int), null, System.Data.MappingType.Element);
                base.Columns.Add(this.columnTable_No);
                this.columnObject_ID = new DataColumn("Object_ID", typeof(int), null, System.Data.MappingType.Element);
                base.Columns.Add(this.columnObject_ID);
                this.columnDefault_Key_No = new DataColumn("Default_Key_No", typeof(int), null, System.Data.MappingType.Element);
                base.Columns.Add(this.columnDefault_Key_No);
                this.columnDefault_Key_Ascending = new DataColumn("Default_Key_Ascending", typeof(bool), null, System.Data.MappingType.Element);
                base.Columns.Add(this.columnDefault_Key_Ascending);
                this.columnCheck_for_Synchronization = new DataColumn("Check_for_Synchronization", typeof(string), null, System.Data.MappingType.Element);
                base.Columns.Add(this.columnCheck_for_Synchronization);
                // Length caps apply only to text, and a longer value is rejected when it is
                // assigned: a 75-character Name is accepted but a 76-character one is not.
                // Page_Type allows at most 10 characters, the two line formats 100, and
                // CategoryLocalizedName 50.
                this.columnName.MaxLength = 75;
                this.columnLocalizedName.MaxLength = 75;
                this.columnPage_Type.MaxLength = 10;
                this.columnFirst_Line_Format.MaxLength = 100;
                this.columnSecond_Line_Format.MaxLength = 100;
                this.columnRelatedPageName.MaxLength = 75;
                this.columnCategoryLocalizedName.MaxLength = 50;
                this.columnDefault_DrillDown.MaxLength = 75;
                this.columnCheck_for_Synchronization.MaxLength = 75;
            }
                        
            /// <summary>
            /// Returns a detached row with the Page schema that joins the table only once it is
            /// added to Rows. The cast holds because NewRowFromBuilder builds PageRow instances.
            /// </summary>
            [System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public PageRow NewPageRow() {
                return ((PageRow)(this.NewRow()));
            }
            
            /// <summary>
            /// The base table calls this whenever it creates a row object, so every row in this
            /// table is a PageRow. Returning another type would make the casts in NewPageRow and in
            /// the event overrides fail.
            /// </summary>
            [System.Diagnostics.DebuggerNonUserCodeAttribute()]
            protected override DataRow NewRowFromBuilder(DataRowBuilder builder) {
                return new PageRow(builder);
            }
            
            /// <summary>
            /// Tells the base table which row type this table uses. It must agree with
            /// NewRowFromBuilder.
            /// </summary>
            [System.Diagnostics.DebuggerNonUserCodeAttribute()]
            protected override System.Type GetRowType() {
                return typeof(PageRow);
            }
            
            /// <summary>
            /// Base RowChanged handlers run first, then PageRowChanged subscribers. The typed event
            /// is raised only when it has at least one handler, and it carries the row cast to
            /// PageRow together with the original DataRowAction, such as Add, Change or Commit.
            /// </summary>
            [System.Diagnostics.DebuggerNonUserCodeAttribute()]
            protected override void OnRowChanged(DataRowChangeEventArgs e) {
                base.OnRowChanged(e);
                if ((this.PageRowChanged != null)) {
                    this.PageRowChanged(this, new PageRowChangeEvent(((PageRow)(e.Row)), e.Action));
                }
            }
            
            /// <summary>
            /// Runs before a change is applied, in the same order. An exception thrown by a handler
            /// propagates out of the call that made the change.
            /// </summary>
            [System.Diagnostics.DebuggerNonUserCodeAttribute()]
            protected override void OnRowChanging(DataRowChangeEventArgs e) {
                base.OnRowChanging(e);
                if ((this.PageRowChanging != null)) {
                    this.PageRowChanging(this, new PageRowChangeEvent(((PageRow)(e.Row)), e.Action));
                }
            }
            
            /// <summary>
            /// Raised after the delete, so the row argument is already in its deleted state when
            /// the typed handlers see it.
            /// </summary>
            [System.Diagnostics.DebuggerNonUserCodeAttribute()]
            protected override void OnRowDeleted(DataRowChangeEventArgs e) {
                base.OnRowDeleted(e);
                if ((this.PageRowDeleted != null)) {
                    this.PageRowDeleted(this, new PageRowChangeEvent(((PageRow)(e.Row)), e.Action));
                }
            }
            
            /// <summary>
            /// Raised before the delete takes effect, so handlers can still read the row's current
            /// values here.
            /// </summary>
            [System.Diagnostics.DebuggerNonUserCodeAttribute()]
            protected override void OnRowDeleting(DataRowChangeEventArgs e) {
                base.OnRowDeleting(e);
                if ((this.PageRowDeleting != null)) {
                    this.PageRowDeleting(this, new PageRowChangeEvent(((PageRow)(e.Row)), e.Action));
                }
            }
            
            /// <summary>
            /// Removes the row from the collection outright instead of marking it deleted, so no
            /// pending delete is left for a later AcceptChanges. A row that is not in this table is
            /// refused with an exception.
            /// </summary>
            [System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public void RemovePageRow(PageRow row) {
                this.Rows.Remove(row);
            }
            
            /// <summary>
            /// Describes the Page table for XML schema export. The result is a complex type whose
            /// content is any number of XML Schema elements followed by at least one diffgram
            /// element, with fixed namespace and tableTypeName attributes. As a side effect it puts
            /// the whole DataSet schema into xs, first comparing serialized bytes against schemas
            /// already there.
            /// </summary>
            [System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public static XmlSchemaComplexType GetTypedTableSchema(XmlSchemaSet xs) {
                XmlSchemaComplexType type = new XmlSchemaComplexType();
                XmlSchemaSequence sequence = new XmlSchemaSequence();
                // A fresh DataSet instance supplies the namespace and the full schema. None of its
                // data is used.
                DSAldeLin ds = new DSAldeLin();
                // First particle is the inline schema: optional (MinOccurs 0), unbounded, and
                // validated laxly, so elements without a known declaration are not rejected.
                XmlSchemaAny any1 = new XmlSchemaAny();
                any1.Namespace = "http://www.w3.org/2001/XMLSchema";
                any1.MinOccurs = new decimal(0);
                any1.MaxOccurs = decimal.MaxValue;
                any1.ProcessContents = XmlSchemaContentProcessing.Lax;
                sequence.Items.Add(any1);
                // Second particle is the diffgram content, required at least once. MaxOccurs keeps
                // its default of 1.
                XmlSchemaAny any2 = new XmlSchemaAny();
                any2.Namespace = "urn:schemas-microsoft-com:xml-diffgram-v1";
                any2.MinOccurs = new decimal(1);
                any2.ProcessContents = XmlSchemaContentProcessing.Lax;
                sequence.Items.Add(any2);
                // Both attributes are fixed. One holds the DataSet namespace and the other names
                // the typed table class the content belongs to.
                XmlSchemaAttribute attribute1 = new XmlSchemaAttribute();
                attribute1.Name = "namespace";
                attribute1.FixedValue = ds.Namespace;
                type.Attributes.Add(attribute1);
                XmlSchemaAttribute attribute2 = new XmlSchemaAttribute();
                attribute2.Name = "tableTypeName";
                attribute2.FixedValue = "PageDataTable";
                type.Attributes.Add(attribute2);
                type.Particle = sequence;
                // Schema of the whole DataSet. Its TargetNamespace decides whether xs could
                // already hold a copy.
                XmlSchema dsSchema = ds.GetSchemaSerializable();
                // A duplicate is possible only when xs already has schemas in that namespace.
                // Otherwise the schema is added directly at the end.
                if (xs.Contains(dsSchema.TargetNamespace)) {
                    System.IO.MemoryStream s1 = new System.IO.MemoryStream();
                    System.IO.MemoryStream s2 = new System.IO.MemoryStream();
                    try {
                        XmlSchema schema = null;
                        // The DataSet schema is serialized once into s1. Each candidate from xs is
                        // serialized into s2 and compared against it.
                        dsSchema.Write(s1);
                        System.Collections.IEnumerator schemas = xs.Schemas(dsSchema.TargetNamespace).GetEnumerator();
                        while (schemas.MoveNext()) {
                            schema = ((XmlSchema)(schemas.Current));
                            // s2 is truncated before each write so that bytes from a longer
                            // earlier candidate cannot remain after the new content.
                            s2.SetLength(0);
                            schema.Write(s2);
                            // Streams of different length are never compared byte by byte. Both
                            // positions are rewound because Write left them at the end.
                            if ((s1.Length == s2.Length)) {
                                s1.Position = 0;
                                s2.Position = 0;
                                // The empty-bodied loop advances both streams together. It stops
                                // at the end of s1 or when ReadByte returns different bytes.
                                // Example: two 500-byte streams read to position 500 leave s1 at
                                // its end.
                                for (; ((s1.Position != s1.Length) 
                                            && (s1.ReadByte() == s2.ReadByte())); ) {
                                    ;
                                }
                                // s1 at its end is taken as a match, so the type is returned
                                // without adding a second copy. The finally block still closes
                                // both streams.
                                if ((s1.Position == s1.Length)) {
                                    return type;
                                }
                            }
                        }
                    }
                    finally {
                        // Closing in finally releases both buffers on every path, including the
                        // early return and any exception thrown by Write.
                        if ((s1 != null)) {
                            s1.Close();
                        }
                        if ((s2 != null)) {
                            s2.Close();
                        }
                    }
                }
                // Reached when xs has no schema in that namespace or no candidate compared as a
                // match. The DataSet schema is added to xs before the type is returned.
                xs.Add(dsSchema);
                return type;
            }
        }
        
        /// <summary>
        /// Typed table named Field with 17 columns; XML serialization asks GetTypedTableSchema for
        /// its schema. Change handlers are kept in private delegate fields behind explicit event
        /// accessors, and no string length caps are set.
        /// </summary>
        [System.Xml.Serialization.XmlSchemaProviderAttribute("GetTypedTableSchema")]
        public class FieldDataTable : TypedTableBase<FieldRow> {
            
            /// <summary>
            /// Column fields, set by InitClass when the table is built and by InitVars through name
            /// lookup. On a table made with the internal constructor they stay null until InitVars
            /// runs.
            /// </summary>
            private DataColumn columnPageName;
            
            private DataColumn columnFieldName;
            
            private DataColumn columnFieldType;
            
            private DataColumn columnLocalizedFieldName;
            
            private DataColumn columnMobileType;
            
            private DataColumn columnOptionValues;
            
            private DataColumn columnOptionCaptions;
            
            private DataColumn columnFieldClass;
            
            private DataColumn columnFilterType;
            
            private DataColumn columnKey_Field;
            
            private DataColumn columnDisplayInMenu;
            
            private DataColumn columnEditable;
            
            private DataColumn columnVisible;
            
            private DataColumn columnFunction_Name;
            
            private DataColumn columnRequired_for_Insert;
            
            private DataColumn columnCategoryLocalizedName;
            
            private DataColumn columnField_No;

            /// <summary>
            /// Backing delegates for the four typed events. Null means no subscriber, and the OnRow
            /// overrides check for that before invoking.
            /// </summary>
            private FieldRowChangeEventHandler fieldRowChangingHandler;

            private FieldRowChangeEventHandler fieldRowChangedHandler;

            private FieldRowChangeEventHandler fieldRowDeletingHandler;

            private FieldRowChangeEventHandler fieldRowDeletedHandler;
            
            [System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public FieldDataTable() {
                this.TableName = "Field";
                BeginInit();
                InitClass();
                EndInit();
            }
            
            [System.Diagnostics.DebuggerNonUserCodeAttribute()]
            internal FieldDataTable(DataTable table) {
                this.TableName = table.TableName;
                if ((table.CaseSensitive != table.DataSet.CaseSensitive)) {
                    this.CaseSensitive = table.CaseSensitive;
                }
                // Locales are compared by their culture names. Two distinct CultureInfo objects
                // with the same name therefore count as equal, and nothing is copied.
                if ((table.Locale.ToString() != table.DataSet.Locale.ToString())) {
                    this.Locale = table.Locale;
                }
                if ((table.Namespace != table.DataSet.Namespace)) {
                    this.Namespace = table.Namespace;
                }
                // Prefix and MinimumCapacity are copied unconditionally.
                this.Prefix = table.Prefix;
                this.MinimumCapacity = table.MinimumCapacity;
            }
            
            /// <summary>
            /// The accessors below return the cached column fields, so callers can index rows by
            /// DataColumn instead of by column name.
            /// </summary>
            [System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public DataColumn PageNameColumn {
                get {
                    return this.columnPageName;
                }
            }
            
            [System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public DataColumn FieldNameColumn {
                get {
                    return this.columnFieldName;
                }
            }
            
            [System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public DataColumn FieldTypeColumn {
                get {
                    return this.columnFieldType;
                }
            }
            
            [System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public DataColumn LocalizedFieldNameColumn {
                get {
                    return this.columnLocalizedFieldName;
                }
            }
            
            [System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public DataColumn MobileTypeColumn {
                get {
                    return this.columnMobileType;
                }
            }
            
            [System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public DataColumn OptionValuesColumn {
                get {
                    return this.columnOptionValues;
                }
            }
            
            [System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public DataColumn OptionCaptionsColumn {
                get {
                    return this.columnOptionCaptions;
                }
            }
            
            [System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public DataColumn FieldClassColumn {
                get {
                    return this.columnFieldClass;
                }
            }
            
            [System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public DataColumn FilterTypeColumn {
                get {
                    return this.columnFilterType;
                }
            }
            
            [System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public DataColumn Key_FieldColumn {
                get {
                    return this.columnKey_Field;
                }
            }
            
            [System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public DataColumn DisplayInMenuColumn {
                get {
                    return this.columnDisplayInMenu;
                }
            }
            
            [System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public DataColumn EditableColumn {
                get {
                    return this.columnEditable;
                }
            }
            
            [System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public DataColumn VisibleColumn {
                get {
                    return this.columnVisible;
                }
            }
            
            [System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public DataColumn Function_NameColumn {
                get {
                    return this.columnFunction_Name;
                }
            }
            
            [System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public DataColumn Required_for_InsertColumn {
                get {
                    return this.columnRequired_for_Insert;
                }
            }
            
            [System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public DataColumn CategoryLocalizedNameColumn {
                get {
                    return this.columnCategoryLocalizedName;
                }
            }
            
            [System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public DataColumn Field_NoColumn {
                get {
                    return this.columnField_No;
                }
            }
            
            /// <summary>
            /// Count reads Rows.Count, which includes rows that are marked deleted but not yet
            /// removed.
            /// </summary>
            [System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public int Count {
                get {
                    return this.Rows.Count;
                }
            }
            
            /// <summary>
            /// Indexes by position in Rows and casts the result to FieldRow. An index outside 0 to
            /// Count-1 throws from the Rows collection.
            /// </summary>
            [System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public FieldRow this[int index] {
                get {
                    return ((FieldRow)(this.Rows[index]));
                }
            }
            
            /// <summary>
            /// Synchronized accessors lock the table instance while a delegate is combined or
            /// removed, so concurrent subscribe and unsubscribe calls cannot overwrite each other.
            /// </summary>
            public event FieldRowChangeEventHandler FieldRowChanging {
                [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
                add {
                    this.fieldRowChangingHandler += value;
                }
                [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
                remove {
                    this.fieldRowChangingHandler -= value;
                }
            }

            public event FieldRowChangeEventHandler FieldRowChanged {
                [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
                add {
                    this.fieldRowChangedHandler += value;
                }
                [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
                remove {
                    this.fieldRowChangedHandler -= value;
                }
            }

            public event FieldRowChangeEventHandler FieldRowDeleting {
                [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
                add {
                    this.fieldRowDeletingHandler += value;
                }
                [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
                remove {
                    this.fieldRowDeletingHandler -= value;
                }
            }

            public event FieldRowChangeEventHandler FieldRowDeleted {
                [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
                add {
                    this.fieldRowDeletedHandler += value;
                }
                [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
                remove {
                    this.fieldRowDeletedHandler -= value;
                }
            }
            
            /// <summary>
            /// Adds a row made by NewFieldRow. Rows.Add refuses a row that already belongs to a
            /// table.
            /// </summary>
            [System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public void AddFieldRow(FieldRow row) {
                this.Rows.Add(row);
            }
            
            /// <summary>
            /// Builds and adds a row in one call. Values are assigned by position through
            /// ItemArray, so their order must match the column order in InitClass: PageName is
            /// index 0, Key_Field index 9 and Field_No index 16, 17 values in all. If InitClass is
            /// reordered and this array is not, values land in the wrong columns or fail type
            /// conversion.
            /// </summary>
            [System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public FieldRow AddFieldRow(string PageName, string FieldName, string FieldType, string LocalizedFieldName, string MobileType, string OptionValues, string OptionCaptions, string FieldClass, string FilterType, bool Key_Field, bool DisplayInMenu, bool Editable, bool Visible, string Function_Name, bool Required_for_Insert, string CategoryLocalizedName, int Field_No) {
                FieldRow rowFieldRow = ((FieldRow)(this.NewRow()));
                rowFieldRow.ItemArray = new object[] {
                        PageName,
                        FieldName,
                        FieldType,
                        LocalizedFieldName,
                        MobileType,
                        OptionValues,
                        OptionCaptions,
                        FieldClass,
                        FilterType,
                        Key_Field,
                        DisplayInMenu,
                        Editable,
                        Visible,
                        Function_Name,
                        Required_for_Insert,
                        CategoryLocalizedName,
                        Field_No};
                // Adding the row raises the changing and changed events with action Add, after all
                // values are in place.
                this.Rows.Add(rowFieldRow);
                return rowFieldRow;
            }
            
            /// <summary>
            /// base.Clone copies the schema into an instance made by CreateInstance. InitVars then
            /// rebinds the column fields by name to the clone's own columns.
            /// </summary>
            [System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public override DataTable Clone() {
                FieldDataTable cln = ((FieldDataTable)(base.Clone()));
                cln.InitVars();
                return cln;
            }
            
            /// <summary>
            /// The base class calls this when it needs a new empty table of the same type, for
            /// example in Clone. Returning a FieldDataTable keeps clones typed.
            /// </summary>
            [System.Diagnostics.DebuggerNonUserCodeAttribute()]
            protected override DataTable CreateInstance() {
                return new FieldDataTable();
            }
            
            /// <summary>
            /// Looks up columns by name. A missing name leaves its field null instead of throwing,
            /// so these names must match InitClass exactly.
            /// </summary>
            [System.Diagnostics.DebuggerNonUserCodeAttribute()]
            internal void InitVars() {
                this.columnPageName = base.Columns["PageName"];
                this.columnFieldName = base.Columns["FieldName"];
                this.columnFieldType = base.Columns["FieldType"];
                this.columnLocalizedFieldName = base.Columns["LocalizedFieldName"];
                this.columnMobileType = base.Columns["MobileType"];
                this.columnOptionValues = base.Columns["OptionValues"];
                this.columnOptionCaptions = base.Columns["OptionCaptions"];
                this.columnFieldClass = base.Columns["FieldClass"];
                this.columnFilterType = base.Columns["FilterType"];
                this.columnKey_Field = base.Columns["Key_Field"];
                this.columnDisplayInMenu = base.Columns["DisplayInMenu"];
                this.columnEditable = base.Columns["Editable"];
                this.columnVisible = base.Columns["Visible"];
                this.columnFunction_Name = base.Columns["Function_Name"];
                this.columnRequired_for_Insert = base.Columns["Required_for_Insert"];
                this.columnCategoryLocalizedName = base.Columns["CategoryLocalizedName"];
                this.columnField_No = base.Columns["Field_No"];
            }
            
            /// <summary>
            /// Creates the 17 columns in the order AddFieldRow relies on. String columns get no
            /// MaxLength, so text of any length is accepted. The bool and int columns reject values
            /// that cannot be converted.
            /// </summary>
            [System.Diagnostics.DebuggerNonUserCodeAttribute()]
            private void InitClass() {
                this.columnPageName = new DataColumn("PageName", typeof(string), null, System.Data.MappingType.Element);
                base.Columns.Add(this.columnPageName);
                this.columnFieldName = new DataColumn("FieldName", typeof(string), null, System.Data.MappingType.Element);
                base.Columns.Add(this.columnFieldName);
                this.columnFieldType = new DataColumn("FieldType", typeof(string), null, System.Data.MappingType.Element);
                base.Columns.Add(this.columnFieldType);
                this.columnLocalizedFieldName = new DataColumn("LocalizedFieldName", typeof(string), null, System.Data.MappingType.Element);
                base.Columns.Add(this.columnLocalizedFieldName);
                this.columnMobileType = new DataColumn("MobileType", typeof(string), null, System.Data.MappingType.Element);
                base.Columns.Add(this.columnMobileType);
                this.columnOptionValues = new DataColumn("OptionValues", typeof(string), null, System.Data.MappingType.Element);
                base.Columns.Add(this.columnOptionValues);
                this.columnOptionCaptions = new DataColumn("OptionCaptions", typeof(string), null, System.Data.MappingType.Element);
                base.Columns.Add(this.columnOptionCaptions);
                this.columnFieldClass = new DataColumn("FieldClass", typeof(string), null, System.Data.MappingType.Element);
                base.Columns.Add(this.columnFieldClass);
                this.columnFilterType = new DataColumn("FilterType", typeof(string), null, System.Data.MappingType.Element);
                base.Columns.Add(this.columnFilterType);
                this.columnKey_Field = new DataColumn("Key_Field", typeof(bool), null, System.Data.MappingType.Element);
                base.Columns.Add(this.columnKey_Field);
                this.columnDisplayInMenu = new DataColumn("DisplayInMenu", typeof(bool), null, System.Data.MappingType.Element);
                base.Columns.Add(this.columnDisplayInMenu);
                this.columnEditable = new DataColumn("Editable", typeof(bool), null, System.Data.MappingType.Element);
                base.Columns.Add(this.columnEditable);
                this.columnVisible = new DataColumn("Visible", typeof(bool), null, System.Data.MappingType.Element);
                base.Columns.Add(this.columnVisible);
                this.columnFunction_Name = new DataColumn("Function_Name", typeof(string), null, System.Data.MappingType.Element);
                base.Columns.Add(this.columnFunction_Name);
                this.columnRequired_for_Insert = new DataColumn("Required_for_Insert", typeof(bool), null, System.Data.MappingType.Element);
                base.Columns.Add(this.columnRequired_for_Insert);
                this.columnCategoryLocalizedName = new DataColumn("CategoryLocalizedName", typeof(string), null, System.Data.MappingType.Element);
                base.Columns.Add(this.columnCategoryLocalizedName);
                this.columnField_No = new DataColumn("Field_No", typeof(int), null, System.Data.MappingType.Element);
                base.Columns.Add(this.columnField_No);
            }
            
            /// <summary>
            /// Returns a detached FieldRow. Fill it, then pass it to AddFieldRow(FieldRow) to
            /// insert it.
            /// </summary>
            [System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public FieldRow NewFieldRow() {
                return ((FieldRow)(this.NewRow()));
            }
            
            /// <summary>
            /// The base table calls this whenever it creates a row object, so every row here is a
            /// FieldRow. This is the basis for the casts in NewFieldRow, the indexer and the event
            /// overrides.
            /// </summary>
            [System.Diagnostics.DebuggerNonUserCodeAttribute()]
            protected override DataRow NewRowFromBuilder(DataRowBuilder builder) {
                return new FieldRow(builder);
            }
            
            /// <summary>
            /// Tells the base table which row type to use. It must agree with NewRowFromBuilder.
            /// </summary>
            [System.Diagnostics.DebuggerNonUserCodeAttribute()]
            protected override System.Type GetRowType() {
                return typeof(FieldRow);
            }
            
            /// <summary>
            /// Base RowChanged handlers run first. FieldRowChanged subscribers are then invoked
            /// through the backing delegate, and only when at least one is attached.
            /// </summary>
            [System.Diagnostics.DebuggerNonUserCodeAttribute()]
            protected override void OnRowChanged(DataRowChangeEventArgs e) {
                base.OnRowChanged(e);
                if ((this.fieldRowChangedHandler != null)) {
                    this.fieldRowChangedHandler(this, new FieldRowChangeEvent(((FieldRow)(e.Row)), e.Action));
                }
            }
            
            /// <summary>
            /// Runs before a change is applied, in the same order. An exception from a handler
            /// propagates out of the call that made the change.
            /// </summary>
            [System.Diagnostics.DebuggerNonUserCodeAttribute()]
            protected override void OnRowChanging(DataRowChangeEventArgs e) {
                base.OnRowChanging(e);
                if ((this.fieldRowChangingHandler != null)) {
                    this.fieldRowChangingHandler(this, new FieldRowChangeEvent(((FieldRow)(e.Row)), e.Action));
                }
            }
            
            /// <summary>
            /// Raised after the delete, so the row passed on is already in its deleted state.
            /// </summary>
            [System.Diagnostics.DebuggerNonUserCodeAttribute()]
            protected override void OnRowDeleted(DataRowChangeEventArgs e) {
                base.OnRowDeleted(e);
                if ((this.fieldRowDeletedHandler != null)) {
                    this.fieldRowDeletedHandler(this, new FieldRowChangeEvent(((FieldRow)(e.Row)), e.Action));
                }
            }
            
            /// <summary>
            /// Raised before the delete takes effect, so handlers can still read the row's current
            /// values.
            /// </summary>
            [System.Diagnostics.DebuggerNonUserCodeAttribute()]
            protected override void OnRowDeleting(DataRowChangeEventArgs e) {
                base.OnRowDeleting(e);
                if ((this.fieldRowDeletingHandler != null)) {
                    this.fieldRowDeletingHandler(this, new FieldRowChangeEvent(((FieldRow)(e.Row)), e.Action));
                }
            }
            
            /// <summary>
            /// Removes the row outright instead of marking it deleted, so no pending delete is
            /// left. A row that is not in this table is refused with an exception.
            /// </summary>
            [System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public void RemoveFieldRow(FieldRow row) {
                this.Rows.Remove(row);
            }
            
            /// <summary>
            /// Built the same way as the Page table's version. The only difference is the fixed
            /// tableTypeName attribute, which here names FieldDataTable.
            /// </summary>
            [System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public static XmlSchemaComplexType GetTypedTableSchema(XmlSchemaSet xs) {
                XmlSchemaComplexType type = new XmlSchemaComplexType();
                XmlSchemaSequence sequence = new XmlSchemaSequence();
                // A fresh DataSet instance supplies the namespace attribute value and the full
                // schema. None of its data is used.
                DSAldeLin ds = new DSAldeLin();
                XmlSchemaAny any1 = new XmlSchemaAny();
                any1.Namespace = "http://www.w3.org/2001/XMLSchema";
                any1.MinOccurs = new decimal(0);
                any1.MaxOccurs = decimal.MaxValue;
                any1.ProcessContents = XmlSchemaContentProcessing.Lax;
                sequence.Items.Add(any1);
                // The diffgram particle is required at least once and keeps the default MaxOccurs
                // of 1. The inline schema particle before it is optional and unbounded.
                XmlSchemaAny any2 = new XmlSchemaAny();
                any2.Namespace = "urn:schemas-microsoft-com:xml-diffgram-v1";
                any2.MinOccurs = new decimal(1);
                any2.ProcessContents = XmlSchemaContentProcessing.Lax;
                sequence.Items.Add(any2);
                XmlSchemaAttribute attribute1 = new XmlSchemaAttribute();
                attribute1.Name = "namespace";
                attribute1.FixedValue = ds.Namespace;
                type.Attributes.Add(attribute1);
                XmlSchemaAttribute attribute2 = new XmlSchemaAttribute();
                attribute2.Name = "tableTypeName";
                attribute2.FixedValue = "FieldDataTable";
                type.Attributes.Add(attribute2);
                type.Particle = sequence;
                XmlSchema dsSchema = ds.GetSchemaSerializable();
                // Schemas are compared only when xs already holds that target namespace. Otherwise
                // the DataSet schema is added directly below.
                if (xs.Contains(dsSchema.TargetNamespace)) {
                    System.IO.MemoryStream s1 = new System.IO.MemoryStream();
                    System.IO.MemoryStream s2 = new System.IO.MemoryStream();
                    try {
                        XmlSchema schema = null;
                        dsSchema.Write(s1);
                        System.Collections.IEnumerator schemas = xs.Schemas(dsSchema.TargetNamespace).GetEnumerator();
                        while (schemas.MoveNext()) {
                            schema = ((XmlSchema)(schemas.Current));
                            // Truncating s2 before each write keeps bytes from an earlier, longer
                            // candidate out of the comparison.
                            s2.SetLength(0);
                            schema.Write(s2);
                            // Only equal-length serializations are compared byte by byte, after
                            // both streams are rewound.
                            if ((s1.Length == s2.Length)) {
                                s1.Position = 0;
                                s2.Position = 0;
                                // Both streams advance together until s1 ends or ReadByte returns
                                // differing bytes. s1 at its end is treated as a match, and the
                                // method returns without adding a copy.
                                for (; ((s1.Position != s1.Length) 
                                            && (s1.ReadByte() == s2.ReadByte())); ) {
                                    ;
                                }
                                if ((s1.Position == s1.Length)) {
                                    return type;
                                }
                            }
                        }
                    }
                    finally {
                        // Both streams are closed on every exit path, including the early return.
                        if ((s1 != null)) {
                            s1.Close();
                        }
                        if ((s2 != null)) {
                            s2.Close();
                        }
                    }
                }
                // No candidate compared as a match, so the DataSet schema is added to xs before
                // the type is returned.
                xs.Add(dsSchema);
                return type;
            }
        }
        
        [System.Xml.Serialization.XmlSchemaProviderAttribute("GetTypedTableSchema")]
        public partial class RelationDataTable : TypedTableBase<RelationRow> {
            
            /// <summary>
            /// Column fields for the Relation table. PageName and FieldName are exposed through the
            /// accessors below.
            /// </summary>
            private DataColumn columnPageName;
            
            private DataColumn columnFieldName;
            
            private DataColumn columnRelation_No;
            
            private DataColumn columnRelatedPageName;
            
            private DataColumn columnRelatedPgCodeFldName;
            
            private DataColumn columnRelatedPgDescFldName;

            /// <summary>
            /// Backing delegates for the Relation table's typed events. Null means no subscriber.
            /// </summary>
            private RelationRowChangeEventHandler relationRowChangingHandler;

            private RelationRowChangeEventHandler relationRowChangedHandler;

            private RelationRowChangeEventHandler relationRowDeletingHandler;

            private RelationRowChangeEventHandler relationRowDeletedHandler;
            
            [System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public RelationDataTable() {
                // Names the table Relation and runs InitClass between BeginInit and EndInit, so
                // the table finishes its deferred initialisation only after the columns exist.
                this.TableName = "Relation";
                BeginInit();
                InitClass();
                EndInit();
            }
            
            [System.Diagnostics.DebuggerNonUserCodeAttribute()]
            internal RelationDataTable(DataTable table) {
                this.TableName = table.TableName;
                if ((table.CaseSensitive != table.DataSet.CaseSensitive)) {
                    this.CaseSensitive = table.CaseSensitive;
                }
                if ((table.Locale.ToString() != table.DataSet.Locale.ToString())) {
                    this.Locale = table.Locale;
                }
                if ((table.Namespace != table.DataSet.Namespace)) {
                    this.Namespace = table.Namespace;
                }
                this.Prefix = table.Prefix;
                this.MinimumCapacity = table.MinimumCapacity;
            }
            
            /// <summary>
            /// Returns the cached column, so callers can index Relation rows by DataColumn instead
            /// of by name.
            /// </summary>
            [System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public DataColumn PageNameColumn {
                get {
                    return this.columnPageName;
                }
            }
            
            [System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public DataColumn FieldNameColumn {
                get {
                    return this.columnFieldName;
                }
            }
        }
    }
}

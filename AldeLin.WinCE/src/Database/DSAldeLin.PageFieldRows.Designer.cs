namespace AldeLin.Database {

    using System;

    public partial class DSAldeLin : System.Data.DataSet {
        
        public partial class FlowFilterDataTable : System.Data.TypedTableBase<FlowFilterRow> {
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public static global::System.Xml.Schema.XmlSchemaComplexType GetTypedTableSchema(global::System.Xml.Schema.XmlSchemaSet xs) {
                global::System.Xml.Schema.XmlSchemaComplexType type = new global::System.Xml.Schema.XmlSchemaComplexType();
                global::System.Xml.Schema.XmlSchemaSequence sequence = new global::System.Xml.Schema.XmlSchemaSequence();
                DSAldeLin ds = new DSAldeLin();
                global::System.Xml.Schema.XmlSchemaAny any1 = new global::System.Xml.Schema.XmlSchemaAny();
                any1.Namespace = "http://www.w3.org/2001/XMLSchema";
                any1.MinOccurs = new decimal(0);
                any1.MaxOccurs = decimal.MaxValue;
                any1.ProcessContents = global::System.Xml.Schema.XmlSchemaContentProcessing.Lax;
                sequence.Items.Add(any1);
                global::System.Xml.Schema.XmlSchemaAny any2 = new global::System.Xml.Schema.XmlSchemaAny();
                any2.Namespace = "urn:schemas-microsoft-com:xml-diffgram-v1";
                any2.MinOccurs = new decimal(1);
                any2.ProcessContents = global::System.Xml.Schema.XmlSchemaContentProcessing.Lax;
                sequence.Items.Add(any2);
                global::System.Xml.Schema.XmlSchemaAttribute attribute1 = new global::System.Xml.Schema.XmlSchemaAttribute();
                attribute1.Name = "namespace";
                attribute1.FixedValue = ds.Namespace;
                type.Attributes.Add(attribute1);
                global::System.Xml.Schema.XmlSchemaAttribute attribute2 = new global::System.Xml.Schema.XmlSchemaAttribute();
                attribute2.Name = "tableTypeName";
                attribute2.FixedValue = "FlowFilterDataTable";
                type.Attributes.Add(attribute2);
                type.Particle = sequence;
                global::System.Xml.Schema.XmlSchema dsSchema = ds.GetSchemaSerializable();
                if (xs.Contains(dsSchema.TargetNamespace)) {
                    global::System.IO.MemoryStream s1 = new global::System.IO.MemoryStream();
                    global::System.IO.MemoryStream s2 = new global::System.IO.MemoryStream();
                    try {
                        global::System.Xml.Schema.XmlSchema schema = null;
                        dsSchema.Write(s1);
                        for (global::System.Collections.IEnumerator schemas = xs.Schemas(dsSchema.TargetNamespace).GetEnumerator(); schemas.MoveNext(); ) {
                            schema = ((global::System.Xml.Schema.XmlSchema)(schemas.Current));
                            s2.SetLength(0);
                            schema.Write(s2);
                            if ((s1.Length == s2.Length)) {
                                s1.Position = 0;
                                s2.Position = 0;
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
                        if ((s1 != null)) {
                            s1.Close();
                        }
                        if ((s2 != null)) {
                            s2.Close();
                        }
                    }
                }
                xs.Add(dsSchema);
                return type;
            }
        }

        public class PageRow : System.Data.DataRow {
            
            private PageDataTable tablePage;
            
            [System.Diagnostics.DebuggerNonUserCodeAttribute()]
            internal PageRow(global::System.Data.DataRowBuilder rb) : 
                    base(rb) {
                this.tablePage = ((PageDataTable)(this.Table));
            }
            
            [System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public string Name {
                get {
                    try {
                        return ((string)(this[this.tablePage.NameColumn]));
                    }
                    catch (global::System.InvalidCastException e) {
                        throw new global::System.Data.StrongTypingException("The value for column \'Name\' in table \'Page\' is DBNull.", e);
                    }
                }
                set {
                    this[this.tablePage.NameColumn] = value;
                }
            }
            
            [System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public string LocalizedName {
                get {
                    try {
                        return ((string)(this[this.tablePage.LocalizedNameColumn]));
                    }
                    catch (global::System.InvalidCastException e) {
                        throw new global::System.Data.StrongTypingException("The value for column \'LocalizedName\' in table \'Page\' is DBNull.", e);
                    }
                }
                set {
                    this[this.tablePage.LocalizedNameColumn] = value;
                }
            }
            
            [System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public string Page_Type {
                get {
                    try {
                        return ((string)(this[this.tablePage.Page_TypeColumn]));
                    }
                    catch (global::System.InvalidCastException e) {
                        throw new global::System.Data.StrongTypingException("The value for column \'Page_Type\' in table \'Page\' is DBNull.", e);
                    }
                }
                set {
                    this[this.tablePage.Page_TypeColumn] = value;
                }
            }
            
            [System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public bool DisplayInMenu {
                get {
                    try {
                        return ((bool)(this[this.tablePage.DisplayInMenuColumn]));
                    }
                    catch (global::System.InvalidCastException e) {
                        throw new global::System.Data.StrongTypingException("The value for column \'DisplayInMenu\' in table \'Page\' is DBNull.", e);
                    }
                }
                set {
                    this[this.tablePage.DisplayInMenuColumn] = value;
                }
            }
            
            [System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public string First_Line_Format {
                get {
                    try {
                        return ((string)(this[this.tablePage.First_Line_FormatColumn]));
                    }
                    catch (global::System.InvalidCastException e) {
                        throw new global::System.Data.StrongTypingException("The value for column \'First_Line_Format\' in table \'Page\' is DBNull.", e);
                    }
                }
                set {
                    this[this.tablePage.First_Line_FormatColumn] = value;
                }
            }
            
            [System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public string Second_Line_Format {
                get {
                    try {
                        return ((string)(this[this.tablePage.Second_Line_FormatColumn]));
                    }
                    catch (global::System.InvalidCastException e) {
                        throw new global::System.Data.StrongTypingException("The value for column \'Second_Line_Format\' in table \'Page\' is DBNull.", e);
                    }
                }
                set {
                    this[this.tablePage.Second_Line_FormatColumn] = value;
                }
            }
            
            [System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public string RelatedPageName {
                get {
                    try {
                        return ((string)(this[this.tablePage.RelatedPageNameColumn]));
                    }
                    catch (global::System.InvalidCastException e) {
                        throw new global::System.Data.StrongTypingException("The value for column \'RelatedPageName\' in table \'Page\' is DBNull.", e);
                    }
                }
                set {
                    this[this.tablePage.RelatedPageNameColumn] = value;
                }
            }
            
            [System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public int Menu_Picture_Version {
                get {
                    try {
                        return ((int)(this[this.tablePage.Menu_Picture_VersionColumn]));
                    }
                    catch (global::System.InvalidCastException e) {
                        throw new global::System.Data.StrongTypingException("The value for column \'Menu_Picture_Version\' in table \'Page\' is DBNull.", e);
                    }
                }
                set {
                    this[this.tablePage.Menu_Picture_VersionColumn] = value;
                }
            }
            
            [System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public bool Page_Insert {
                get {
                    try {
                        return ((bool)(this[this.tablePage.Page_InsertColumn]));
                    }
                    catch (global::System.InvalidCastException e) {
                        throw new global::System.Data.StrongTypingException("The value for column \'Page_Insert\' in table \'Page\' is DBNull.", e);
                    }
                }
                set {
                    this[this.tablePage.Page_InsertColumn] = value;
                }
            }
            
            [System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public bool Page_Update {
                get {
                    try {
                        return ((bool)(this[this.tablePage.Page_UpdateColumn]));
                    }
                    catch (global::System.InvalidCastException e) {
                        throw new global::System.Data.StrongTypingException("The value for column \'Page_Update\' in table \'Page\' is DBNull.", e);
                    }
                }
                set {
                    this[this.tablePage.Page_UpdateColumn] = value;
                }
            }
            
            [System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public bool Page_Delete {
                get {
                    try {
                        return ((bool)(this[this.tablePage.Page_DeleteColumn]));
                    }
                    catch (global::System.InvalidCastException e) {
                        throw new global::System.Data.StrongTypingException("The value for column \'Page_Delete\' in table \'Page\' is DBNull.", e);
                    }
                }
                set {
                    this[this.tablePage.Page_DeleteColumn] = value;
                }
            }
            
            [System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public string CategoryLocalizedName {
                get {
                    try {
                        return ((string)(this[this.tablePage.CategoryLocalizedNameColumn]));
                    }
                    catch (global::System.InvalidCastException e) {
                        throw new global::System.Data.StrongTypingException("The value for column \'CategoryLocalizedName\' in table \'Page\' is DBNull.", e);
                    }
                }
                set {
                    this[this.tablePage.CategoryLocalizedNameColumn] = value;
                }
            }
            
            [System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public int OrderInMenu {
                get {
                    try {
                        return ((int)(this[this.tablePage.OrderInMenuColumn]));
                    }
                    catch (global::System.InvalidCastException e) {
                        throw new global::System.Data.StrongTypingException("The value for column \'OrderInMenu\' in table \'Page\' is DBNull.", e);
                    }
                }
                set {
                    this[this.tablePage.OrderInMenuColumn] = value;
                }
            }

            [System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public string Default_DrillDown {
                get {
                    try {
                        return ((string)(this[this.tablePage.Default_DrillDownColumn]));
                    }
                    catch (global::System.InvalidCastException e) {
                        throw new global::System.Data.StrongTypingException("The value for column \'Default_DrillDown\' in table \'Page\' is DBNull.", e);
                    }
                }
                set {
                    this[this.tablePage.Default_DrillDownColumn] = value;
                }
            }
            
            [System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public int Table_No {
                get {
                    try {
                        return ((int)(this[this.tablePage.Table_NoColumn]));
                    }
                    catch (global::System.InvalidCastException e) {
                        throw new global::System.Data.StrongTypingException("The value for column \'Table_No\' in table \'Page\' is DBNull.", e);
                    }
                }
                set {
                    this[this.tablePage.Table_NoColumn] = value;
                }
            }
            
            [System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public int Object_ID {
                get {
                    try {
                        return ((int)(this[this.tablePage.Object_IDColumn]));
                    }
                    catch (global::System.InvalidCastException e) {
                        throw new global::System.Data.StrongTypingException("The value for column \'Object_ID\' in table \'Page\' is DBNull.", e);
                    }
                }
                set {
                    this[this.tablePage.Object_IDColumn] = value;
                }
            }
            
            [System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public int Default_Key_No {
                get {
                    try {
                        return ((int)(this[this.tablePage.Default_Key_NoColumn]));
                    }
                    catch (global::System.InvalidCastException e) {
                        throw new global::System.Data.StrongTypingException("The value for column \'Default_Key_No\' in table \'Page\' is DBNull.", e);
                    }
                }
                set {
                    this[this.tablePage.Default_Key_NoColumn] = value;
                }
            }
            
            [System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public bool Default_Key_Ascending {
                get {
                    try {
                        return ((bool)(this[this.tablePage.Default_Key_AscendingColumn]));
                    }
                    catch (global::System.InvalidCastException e) {
                        throw new global::System.Data.StrongTypingException("The value for column \'Default_Key_Ascending\' in table \'Page\' is DBNull.", e);
                    }
                }
                set {
                    this[this.tablePage.Default_Key_AscendingColumn] = value;
                }
            }

            [System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public string Check_for_Synchronization {
                get {
                    try {
                        return ((string)(this[this.tablePage.Check_for_SynchronizationColumn]));
                    }
                    catch (global::System.InvalidCastException e) {
                        throw new global::System.Data.StrongTypingException("The value for column \'Check_for_Synchronization\' in table \'Page\' is DBNull.", e);
                    }
                }
                set {
                    this[this.tablePage.Check_for_SynchronizationColumn] = value;
                }
            }

            [System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public bool IsNameNull() {
                return this.IsNull(this.tablePage.NameColumn);
            }
            
            [System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public void SetNameNull() {
                this[this.tablePage.NameColumn] = global::System.Convert.DBNull;
            }
            
            [System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public bool IsLocalizedNameNull() {
                return this.IsNull(this.tablePage.LocalizedNameColumn);
            }
            
            [System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public void SetLocalizedNameNull() {
                this[this.tablePage.LocalizedNameColumn] = global::System.Convert.DBNull;
            }
            
            [System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public bool IsPage_TypeNull() {
                return this.IsNull(this.tablePage.Page_TypeColumn);
            }
            
            [System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public void SetPage_TypeNull() {
                this[this.tablePage.Page_TypeColumn] = global::System.Convert.DBNull;
            }
            
            [System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public bool IsDisplayInMenuNull() {
                return this.IsNull(this.tablePage.DisplayInMenuColumn);
            }
            
            [System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public void SetDisplayInMenuNull() {
                this[this.tablePage.DisplayInMenuColumn] = global::System.Convert.DBNull;
            }
            
            [System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public bool IsFirst_Line_FormatNull() {
                return this.IsNull(this.tablePage.First_Line_FormatColumn);
            }
            
            [System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public void SetFirst_Line_FormatNull() {
                this[this.tablePage.First_Line_FormatColumn] = global::System.Convert.DBNull;
            }
            
            [System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public bool IsSecond_Line_FormatNull() {
                return this.IsNull(this.tablePage.Second_Line_FormatColumn);
            }
            
            [System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public void SetSecond_Line_FormatNull() {
                this[this.tablePage.Second_Line_FormatColumn] = global::System.Convert.DBNull;
            }
            
            [System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public bool IsRelatedPageNameNull() {
                return this.IsNull(this.tablePage.RelatedPageNameColumn);
            }
            
            [System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public void SetRelatedPageNameNull() {
                this[this.tablePage.RelatedPageNameColumn] = global::System.Convert.DBNull;
            }
            
            [System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public bool IsMenu_Picture_VersionNull() {
                return this.IsNull(this.tablePage.Menu_Picture_VersionColumn);
            }
            
            [System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public void SetMenu_Picture_VersionNull() {
                this[this.tablePage.Menu_Picture_VersionColumn] = global::System.Convert.DBNull;
            }
            
            [System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public bool IsPage_InsertNull() {
                return this.IsNull(this.tablePage.Page_InsertColumn);
            }
            
            [System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public void SetPage_InsertNull() {
                this[this.tablePage.Page_InsertColumn] = global::System.Convert.DBNull;
            }
            
            [System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public bool IsPage_UpdateNull() {
                return this.IsNull(this.tablePage.Page_UpdateColumn);
            }
            
            [System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public void SetPage_UpdateNull() {
                this[this.tablePage.Page_UpdateColumn] = global::System.Convert.DBNull;
            }
            
            [System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public bool IsPage_DeleteNull() {
                return this.IsNull(this.tablePage.Page_DeleteColumn);
            }
            
            [System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public void SetPage_DeleteNull() {
                this[this.tablePage.Page_DeleteColumn] = global::System.Convert.DBNull;
            }
            
            [System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public bool IsCategoryLocalizedNameNull() {
                return this.IsNull(this.tablePage.CategoryLocalizedNameColumn);
            }
            
            [System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public void SetCategoryLocalizedNameNull() {
                this[this.tablePage.CategoryLocalizedNameColumn] = global::System.Convert.DBNull;
            }
            
            [System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public bool IsOrderInMenuNull() {
                return this.IsNull(this.tablePage.OrderInMenuColumn);
            }
            
            [System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public void SetOrderInMenuNull() {
                this[this.tablePage.OrderInMenuColumn] = global::System.Convert.DBNull;
            }
            
            [System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public bool IsDefault_DrillDownNull() {
                return this.IsNull(this.tablePage.Default_DrillDownColumn);
            }
            
            [System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public void SetDefault_DrillDownNull() {
                this[this.tablePage.Default_DrillDownColumn] = global::System.Convert.DBNull;
            }
            
            [System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public bool IsTable_NoNull() {
                return this.IsNull(this.tablePage.Table_NoColumn);
            }
            
            [System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public void SetTable_NoNull() {
                this[this.tablePage.Table_NoColumn] = global::System.Convert.DBNull;
            }
            
            [System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public bool IsObject_IDNull() {
                return this.IsNull(this.tablePage.Object_IDColumn);
            }
            
            [System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public void SetObject_IDNull() {
                this[this.tablePage.Object_IDColumn] = global::System.Convert.DBNull;
            }

            [System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public bool IsDefault_Key_NoNull() {
                return this.IsNull(this.tablePage.Default_Key_NoColumn);
            }
            
            [System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public void SetDefault_Key_NoNull() {
                this[this.tablePage.Default_Key_NoColumn] = global::System.Convert.DBNull;
            }
            
            [System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public bool IsDefault_Key_AscendingNull() {
                return this.IsNull(this.tablePage.Default_Key_AscendingColumn);
            }
            
            [System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public void SetDefault_Key_AscendingNull() {
                this[this.tablePage.Default_Key_AscendingColumn] = global::System.Convert.DBNull;
            }
            
            [System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public bool IsCheck_for_SynchronizationNull() {
                return this.IsNull(this.tablePage.Check_for_SynchronizationColumn);
            }
            
            [System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public void SetCheck_for_SynchronizationNull() {
                this[this.tablePage.Check_for_SynchronizationColumn] = global::System.Convert.DBNull;
            }
        }
        
        public partial class FieldRow : System.Data.DataRow {
            
            private FieldDataTable tableField;
            
            [System.Diagnostics.DebuggerNonUserCodeAttribute()]
            internal FieldRow(global::System.Data.DataRowBuilder rb) : 
                    base(rb) {
                this.tableField = ((FieldDataTable)(this.Table));
            }
            
            [System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public string PageName {
                get {
                    try {
                        return ((string)(this[this.tableField.PageNameColumn]));
                    }
                    catch (global::System.InvalidCastException e) {
                        throw new global::System.Data.StrongTypingException("The value for column \'PageName\' in table \'Field\' is DBNull.", e);
                    }
                }
                set {
                    this[this.tableField.PageNameColumn] = value;
                }
            }
            
            [System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public string FieldName {
                get {
                    try {
                        return ((string)(this[this.tableField.FieldNameColumn]));
                    }
                    catch (global::System.InvalidCastException e) {
                        throw new global::System.Data.StrongTypingException("The value for column \'FieldName\' in table \'Field\' is DBNull.", e);
                    }
                }
                set {
                    this[this.tableField.FieldNameColumn] = value;
                }
            }
            
            [System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public string FieldType {
                get {
                    try {
                        return ((string)(this[this.tableField.FieldTypeColumn]));
                    }
                    catch (global::System.InvalidCastException e) {
                        throw new global::System.Data.StrongTypingException("The value for column \'FieldType\' in table \'Field\' is DBNull.", e);
                    }
                }
                set {
                    this[this.tableField.FieldTypeColumn] = value;
                }
            }
            
            [System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public string LocalizedFieldName {
                get {
                    try {
                        return ((string)(this[this.tableField.LocalizedFieldNameColumn]));
                    }
                    catch (global::System.InvalidCastException e) {
                        throw new global::System.Data.StrongTypingException("The value for column \'LocalizedFieldName\' in table \'Field\' is DBNull.", e);
                    }
                }
                set {
                    this[this.tableField.LocalizedFieldNameColumn] = value;
                }
            }
            
            [System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public string MobileType {
                get {
                    try {
                        return ((string)(this[this.tableField.MobileTypeColumn]));
                    }
                    catch (global::System.InvalidCastException e) {
                        throw new global::System.Data.StrongTypingException("The value for column \'MobileType\' in table \'Field\' is DBNull.", e);
                    }
                }
                set {
                    this[this.tableField.MobileTypeColumn] = value;
                }
            }
            
            [System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public string OptionValues {
                get {
                    try {
                        return ((string)(this[this.tableField.OptionValuesColumn]));
                    }
                    catch (global::System.InvalidCastException e) {
                        throw new global::System.Data.StrongTypingException("The value for column \'OptionValues\' in table \'Field\' is DBNull.", e);
                    }
                }
                set {
                    this[this.tableField.OptionValuesColumn] = value;
                }
            }

            [System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public string OptionCaptions {
                get {
                    try {
                        return ((string)(this[this.tableField.OptionCaptionsColumn]));
                    }
                    catch (global::System.InvalidCastException e) {
                        throw new global::System.Data.StrongTypingException("The value for column \'OptionCaptions\' in table \'Field\' is DBNull.", e);
                    }
                }
                set {
                    this[this.tableField.OptionCaptionsColumn] = value;
                }
            }
            
            [System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public string FieldClass {
                get {
                    try {
                        return ((string)(this[this.tableField.FieldClassColumn]));
                    }
                    catch (global::System.InvalidCastException e) {
                        throw new global::System.Data.StrongTypingException("The value for column \'FieldClass\' in table \'Field\' is DBNull.", e);
                    }
                }
                set {
                    this[this.tableField.FieldClassColumn] = value;
                }
            }
            
            [System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public string FilterType {
                get {
                    try {
                        return ((string)(this[this.tableField.FilterTypeColumn]));
                    }
                    catch (global::System.InvalidCastException e) {
                        throw new global::System.Data.StrongTypingException("The value for column \'FilterType\' in table \'Field\' is DBNull.", e);
                    }
                }
                set {
                    this[this.tableField.FilterTypeColumn] = value;
                }
            }
            
            [System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public bool Key_Field {
                get {
                    try {
                        return ((bool)(this[this.tableField.Key_FieldColumn]));
                    }
                    catch (global::System.InvalidCastException e) {
                        throw new global::System.Data.StrongTypingException("The value for column \'Key_Field\' in table \'Field\' is DBNull.", e);
                    }
                }
                set {
                    this[this.tableField.Key_FieldColumn] = value;
                }
            }
            
            [System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public bool DisplayInMenu {
                get {
                    try {
                        return ((bool)(this[this.tableField.DisplayInMenuColumn]));
                    }
                    catch (global::System.InvalidCastException e) {
                        throw new global::System.Data.StrongTypingException("The value for column \'DisplayInMenu\' in table \'Field\' is DBNull.", e);
                    }
                }
                set {
                    this[this.tableField.DisplayInMenuColumn] = value;
                }
            }

            [System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public bool Editable {
                get {
                    try {
                        return ((bool)(this[this.tableField.EditableColumn]));
                    }
                    catch (global::System.InvalidCastException e) {
                        throw new global::System.Data.StrongTypingException("The value for column \'Editable\' in table \'Field\' is DBNull.", e);
                    }
                }
                set {
                    this[this.tableField.EditableColumn] = value;
                }
            }
            
            [System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public bool Visible {
                get {
                    try {
                        return ((bool)(this[this.tableField.VisibleColumn]));
                    }
                    catch (global::System.InvalidCastException e) {
                        throw new global::System.Data.StrongTypingException("The value for column \'Visible\' in table \'Field\' is DBNull.", e);
                    }
                }
                set {
                    this[this.tableField.VisibleColumn] = value;
                }
            }
            
            [System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public string Function_Name {
                get {
                    try {
                        return ((string)(this[this.tableField.Function_NameColumn]));
                    }
                    catch (global::System.InvalidCastException e) {
                        throw new global::System.Data.StrongTypingException("The value for column \'Function_Name\' in table \'Field\' is DBNull.", e);
                    }
                }
                set {
                    this[this.tableField.Function_NameColumn] = value;
                }
            }
            
            [System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public bool Required_for_Insert {
                get {
                    try {
                        return ((bool)(this[this.tableField.Required_for_InsertColumn]));
                    }
                    catch (global::System.InvalidCastException e) {
                        throw new global::System.Data.StrongTypingException("The value for column \'Required_for_Insert\' in table \'Field\' is DBNull.", e);
                    }
                }
                set {
                    this[this.tableField.Required_for_InsertColumn] = value;
                }
            }
            
            [System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public string CategoryLocalizedName {
                get {
                    try {
                        return ((string)(this[this.tableField.CategoryLocalizedNameColumn]));
                    }
                    catch (global::System.InvalidCastException e) {
                        throw new global::System.Data.StrongTypingException("The value for column \'CategoryLocalizedName\' in table \'Field\' is DBNull.", e);
                    }
                }
                set {
                    this[this.tableField.CategoryLocalizedNameColumn] = value;
                }
            }
            
            [System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public int Field_No {
                get {
                    try {
                        return ((int)(this[this.tableField.Field_NoColumn]));
                    }
                    catch (global::System.InvalidCastException e) {
                        throw new global::System.Data.StrongTypingException("The value for column \'Field_No\' in table \'Field\' is DBNull.", e);
                    }
                }
                set {
                    this[this.tableField.Field_NoColumn] = value;
                }
            }
            
            [System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public bool IsPageNameNull() {
                return this.IsNull(this.tableField.PageNameColumn);
            }
            
            [System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public void SetPageNameNull() {
                this[this.tableField.PageNameColumn] = global::System.Convert.DBNull;
            }
            
            [System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public bool IsFieldNameNull() {
                return this.IsNull(this.tableField.FieldNameColumn);
            }
            
            [System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public void SetFieldNameNull() {
                this[this.tableField.FieldNameColumn] = global::System.Convert.DBNull;
            }
            
            [System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public bool IsFieldTypeNull() {
                return this.IsNull(this.tableField.FieldTypeColumn);
            }
            
            [System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public void SetFieldTypeNull() {
                this[this.tableField.FieldTypeColumn] = global::System.Convert.DBNull;
            }
            
            [System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public bool IsLocalizedFieldNameNull() {
                return this.IsNull(this.tableField.LocalizedFieldNameColumn);
            }
            
            [System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public void SetLocalizedFieldNameNull() {
                this[this.tableField.LocalizedFieldNameColumn] = global::System.Convert.DBNull;
            }
            
            [System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public bool IsMobileTypeNull() {
                return this.IsNull(this.tableField.MobileTypeColumn);
            }
            
            [System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public void SetMobileTypeNull() {
                this[this.tableField.MobileTypeColumn] = global::System.Convert.DBNull;
            }
            
            [System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public bool IsOptionValuesNull() {
                return this.IsNull(this.tableField.OptionValuesColumn);
            }
            
            [System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public void SetOptionValuesNull() {
                this[this.tableField.OptionValuesColumn] = global::System.Convert.DBNull;
            }

            [System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public bool IsOptionCaptionsNull() {
                return this.IsNull(this.tableField.OptionCaptionsColumn);
            }
            
            [System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public void SetOptionCaptionsNull() {
                this[this.tableField.OptionCaptionsColumn] = global::System.Convert.DBNull;
            }
            
            [System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public bool IsFieldClassNull() {
                return this.IsNull(this.tableField.FieldClassColumn);
            }
        }
    }
}

#pragma warning restore 1591

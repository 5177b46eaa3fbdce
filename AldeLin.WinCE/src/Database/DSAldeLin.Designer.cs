namespace AldeLin.Database {
    
    
    /// <summary>
    ///Represents a strongly typed in-memory cache of data.
    ///</summary>
    [global::System.ComponentModel.DesignerCategoryAttribute("code")]
    [global::System.Xml.Serialization.XmlSchemaProviderAttribute("GetTypedDataSetSchema")]
    [global::System.Xml.Serialization.XmlRootAttribute("DSAldeLin")]
    public partial class DSAldeLin : global::System.Data.DataSet {
        
        private PageDataTable tablePage;

        private FieldDataTable tableField;

        private RelationDataTable tableRelation;

        private ConditionDataTable tableCondition;

        private OperationDataTable tableOperation;

        private FilterDataTable tableFilter;

        private UserInfoDataTable tableUserInfo;

        private ExchangeRateDataTable tableExchangeRate;

        private UserKeySelectionDataTable tableUserKeySelection;

        private NoSeriesDataTable tableNoSeries;

        private FlowFilterDataTable tableFlowFilter;

        private global::System.Data.SchemaSerializationMode _schemaSerializationMode = global::System.Data.SchemaSerializationMode.IncludeSchema;
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public DSAldeLin() {
            this.BeginInit();
            this.InitClass();
            global::System.ComponentModel.CollectionChangeEventHandler schemaChangedHandler1 = new global::System.ComponentModel.CollectionChangeEventHandler(this.SchemaChanged);
            base.Tables.CollectionChanged += schemaChangedHandler1;
            base.Relations.CollectionChanged += schemaChangedHandler1;
            this.EndInit();
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public PageDataTable Page {
            get {
                return this.tablePage;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public FieldDataTable Field {
            get {
                return this.tableField;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public RelationDataTable Relation {
            get {
                return this.tableRelation;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public ConditionDataTable Condition {
            get {
                return this.tableCondition;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public OperationDataTable Operation {
            get {
                return this.tableOperation;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public FilterDataTable Filter {
            get {
                return this.tableFilter;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public UserInfoDataTable UserInfo {
            get {
                return this.tableUserInfo;
            }
        }
        
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public ExchangeRateDataTable ExchangeRate {
            get {
                return this.tableExchangeRate;
            }
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public UserKeySelectionDataTable UserKeySelection {
            get {
                return this.tableUserKeySelection;
            }
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public NoSeriesDataTable NoSeries {
            get {
                return this.tableNoSeries;
            }
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public FlowFilterDataTable FlowFilter {
            get {
                return this.tableFlowFilter;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public override global::System.Data.SchemaSerializationMode SchemaSerializationMode {
            get {
                return this._schemaSerializationMode;
            }
            set {
                this._schemaSerializationMode = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public new global::System.Data.DataTableCollection Tables {
            get {
                return base.Tables;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public new global::System.Data.DataRelationCollection Relations {
            get {
                return base.Relations;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        protected override void InitializeDerivedDataSet() {
            this.BeginInit();
            this.InitClass();
            this.EndInit();
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public override global::System.Data.DataSet Clone() {
            DSAldeLin cln = ((DSAldeLin)(base.Clone()));
            cln.InitVars();
            cln.SchemaSerializationMode = this.SchemaSerializationMode;
            return cln;
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        protected override bool ShouldSerializeTables() {
            return false;
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        protected override bool ShouldSerializeRelations() {
            return false;
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        protected override void ReadXmlSerializable(global::System.Xml.XmlReader reader) {
            if ((this.DetermineSchemaSerializationMode(reader) == global::System.Data.SchemaSerializationMode.IncludeSchema)) {
                this.Reset();
                global::System.Data.DataSet ds = new global::System.Data.DataSet();
                ds.ReadXml(reader);
                if ((ds.Tables["Page"] != null)) {
                    base.Tables.Add(new PageDataTable(ds.Tables["Page"]));
                }
                if ((ds.Tables["Field"] != null)) {
                    base.Tables.Add(new FieldDataTable(ds.Tables["Field"]));
                }
                if ((ds.Tables["Relation"] != null)) {
                    base.Tables.Add(new RelationDataTable(ds.Tables["Relation"]));
                }
                if ((ds.Tables["Condition"] != null)) {
                    base.Tables.Add(new ConditionDataTable(ds.Tables["Condition"]));
                }
                if ((ds.Tables["Operation"] != null)) {
                    base.Tables.Add(new OperationDataTable(ds.Tables["Operation"]));
                }
                if ((ds.Tables["Filter"] != null)) {
                    base.Tables.Add(new FilterDataTable(ds.Tables["Filter"]));
                }
                if ((ds.Tables["UserInfo"] != null)) {
                    base.Tables.Add(new UserInfoDataTable(ds.Tables["UserInfo"]));
                }
                if ((ds.Tables["ExchangeRate"] != null))
                {
                    base.Tables.Add(new ExchangeRateDataTable(ds.Tables["ExchangeRate"]));
                }
                if ((ds.Tables["UserKeySelection"] != null))
                {
                    base.Tables.Add(new UserKeySelectionDataTable(ds.Tables["UserKeySelection"]));
                }
                if ((ds.Tables["NoSeries"] != null))
                {
                    base.Tables.Add(new NoSeriesDataTable(ds.Tables["NoSeries"]));
                }
                if ((ds.Tables["FlowFilter"] != null))
                {
                    base.Tables.Add(new FlowFilterDataTable(ds.Tables["FlowFilter"]));
                }
                this.DataSetName = ds.DataSetName;
                this.Prefix = ds.Prefix;
                this.Namespace = ds.Namespace;
                this.Locale = ds.Locale;
                this.CaseSensitive = ds.CaseSensitive;
                this.EnforceConstraints = ds.EnforceConstraints;
                this.Merge(ds, false, global::System.Data.MissingSchemaAction.Add);
                this.InitVars();
            }
            else {
                this.ReadXml(reader);
                this.InitVars();
            }
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        protected override global::System.Xml.Schema.XmlSchema GetSchemaSerializable() {
            global::System.IO.MemoryStream stream = new System.IO.MemoryStream();
            this.WriteXmlSchema(new global::System.Xml.XmlTextWriter(stream, null));
            stream.Position = 0;
            return global::System.Xml.Schema.XmlSchema.Read(new global::System.Xml.XmlTextReader(stream), null);
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        internal void InitVars() {
            this.InitVars(true);
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        internal void InitVars(bool initTable) {
            this.tablePage = ((PageDataTable)(base.Tables["Page"]));
            if ((initTable == true)) {
                if ((this.tablePage != null)) {
                    this.tablePage.InitVars();
                }
            }
            this.tableField = ((FieldDataTable)(base.Tables["Field"]));
            if ((initTable == true)) {
                if ((this.tableField != null)) {
                    this.tableField.InitVars();
                }
            }
            this.tableRelation = ((RelationDataTable)(base.Tables["Relation"]));
            if ((initTable == true)) {
                if ((this.tableRelation != null)) {
                    this.tableRelation.InitVars();
                }
            }
            this.tableCondition = ((ConditionDataTable)(base.Tables["Condition"]));
            if ((initTable == true)) {
                if ((this.tableCondition != null)) {
                    this.tableCondition.InitVars();
                }
            }
            this.tableOperation = ((OperationDataTable)(base.Tables["Operation"]));
            if ((initTable == true)) {
                if ((this.tableOperation != null)) {
                    this.tableOperation.InitVars();
                }
            }
            this.tableFilter = ((FilterDataTable)(base.Tables["Filter"]));
            if ((initTable == true)) {
                if ((this.tableFilter != null)) {
                    this.tableFilter.InitVars();
                }
            }
            this.tableUserInfo = ((UserInfoDataTable)(base.Tables["UserInfo"]));
            if ((initTable == true)) {
                if ((this.tableUserInfo != null)) {
                    this.tableUserInfo.InitVars();
                }
            }
            this.tableExchangeRate = ((ExchangeRateDataTable)(base.Tables["ExchangeRate"]));
            if ((initTable == true))
            {
                if ((this.tableExchangeRate != null))
                {
                    this.tableExchangeRate.InitVars();
                }
            }
            this.tableUserKeySelection = ((UserKeySelectionDataTable)(base.Tables["UserKeySelection"]));
            if ((initTable == true))
            {
                if ((this.tableUserKeySelection != null))
                {
                    this.tableUserKeySelection.InitVars();
                }
            }
            this.tableNoSeries = ((NoSeriesDataTable)(base.Tables["NoSeries"]));
            if ((initTable == true))
            {
                if ((this.tableNoSeries != null))
                {
                    this.tableNoSeries.InitVars();
                }
            }
            this.tableFlowFilter = ((FlowFilterDataTable)(base.Tables["FlowFilter"]));
            if ((initTable == true))
            {
                if ((this.tableFlowFilter != null))
                {
                    this.tableFlowFilter.InitVars();
                }
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        private void InitClass() {
            this.DataSetName = "DSAldeLin";
            this.Prefix = "";
            this.Namespace = "http://tempuri.org/DSAldeLin.xsd";
            this.EnforceConstraints = true;
            this.SchemaSerializationMode = global::System.Data.SchemaSerializationMode.IncludeSchema;
            this.tablePage = new PageDataTable();
            base.Tables.Add(this.tablePage);
            this.tableField = new FieldDataTable();
            base.Tables.Add(this.tableField);
            this.tableRelation = new RelationDataTable();
            base.Tables.Add(this.tableRelation);
            this.tableCondition = new ConditionDataTable();
            base.Tables.Add(this.tableCondition);
            this.tableOperation = new OperationDataTable();
            base.Tables.Add(this.tableOperation);
            this.tableFilter = new FilterDataTable();
            base.Tables.Add(this.tableFilter);
            this.tableUserInfo = new UserInfoDataTable();
            base.Tables.Add(this.tableUserInfo);
            this.tableExchangeRate = new ExchangeRateDataTable();
            base.Tables.Add(this.tableExchangeRate);
            this.tableUserKeySelection = new UserKeySelectionDataTable();
            base.Tables.Add(this.tableUserKeySelection);
            this.tableNoSeries = new NoSeriesDataTable();
            base.Tables.Add(this.tableNoSeries);
            this.tableFlowFilter = new FlowFilterDataTable();
            base.Tables.Add(this.tableFlowFilter);
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        private bool ShouldSerializePage() {
            return false;
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        private bool ShouldSerializeField() {
            return false;
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        private bool ShouldSerializeRelation() {
            return false;
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        private bool ShouldSerializeCondition() {
            return false;
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        private bool ShouldSerializeOperation() {
            return false;
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        private bool ShouldSerializeFilter() {
            return false;
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        private bool ShouldSerializeUserInfo() {
            return false;
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        private bool ShouldSerializeExchangeRate() {
            return false;
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        private bool ShouldSerializeUserKeySelection() {
            return false;
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        private bool ShouldSerializeNoSeries() {
            return false;
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        private bool ShouldSerializeFlowFilter() {
            return false;
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        private void SchemaChanged(object sender, global::System.ComponentModel.CollectionChangeEventArgs e) {
            if ((e.Action == global::System.ComponentModel.CollectionChangeAction.Remove)) {
                this.InitVars();
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public static global::System.Xml.Schema.XmlSchemaComplexType GetTypedDataSetSchema(global::System.Xml.Schema.XmlSchemaSet xs) {
            DSAldeLin ds = new DSAldeLin();
            global::System.Xml.Schema.XmlSchemaComplexType type = new global::System.Xml.Schema.XmlSchemaComplexType();
            global::System.Xml.Schema.XmlSchemaSequence sequence = new global::System.Xml.Schema.XmlSchemaSequence();
            global::System.Xml.Schema.XmlSchemaAny any = new global::System.Xml.Schema.XmlSchemaAny();
            any.Namespace = ds.Namespace;
            sequence.Items.Add(any);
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


        /// <summary>
        ///Represents the strongly named DataTable class.
        ///</summary>
        [global::System.Xml.Serialization.XmlSchemaProviderAttribute("GetTypedTableSchema")]
        public partial class PageDataTable : global::System.Data.TypedTableBase<PageRow> {
            
            private global::System.Data.DataColumn columnName;

            private global::System.Data.DataColumn columnLocalizedName;

            private global::System.Data.DataColumn columnPage_Type;

            private global::System.Data.DataColumn columnDisplayInMenu;

            private global::System.Data.DataColumn columnFirst_Line_Format;

            private global::System.Data.DataColumn columnSecond_Line_Format;

            private global::System.Data.DataColumn columnRelatedPageName;

            private global::System.Data.DataColumn columnMenu_Picture_Version;

            private global::System.Data.DataColumn columnPage_Insert;

            private global::System.Data.DataColumn columnPage_Update;

            private global::System.Data.DataColumn columnPage_Delete;

            private global::System.Data.DataColumn columnCategoryLocalizedName;

            private global::System.Data.DataColumn columnOrderInMenu;

            private global::System.Data.DataColumn columnDefault_DrillDown;

            private global::System.Data.DataColumn columnTable_No;

            private global::System.Data.DataColumn columnObject_ID;

            private global::System.Data.DataColumn columnDefault_Key_No;

            private global::System.Data.DataColumn columnDefault_Key_Ascending;

            private global::System.Data.DataColumn columnCheck_for_Synchronization;

            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public PageDataTable() {
                this.TableName = "Page";
                this.BeginInit();
                this.InitClass();
                this.EndInit();
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            internal PageDataTable(global::System.Data.DataTable table) {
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

            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public global::System.Data.DataColumn NameColumn {
                get {
                    return this.columnName;
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public global::System.Data.DataColumn LocalizedNameColumn {
                get {
                    return this.columnLocalizedName;
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public global::System.Data.DataColumn Page_TypeColumn {
                get {
                    return this.columnPage_Type;
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public global::System.Data.DataColumn DisplayInMenuColumn {
                get {
                    return this.columnDisplayInMenu;
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public global::System.Data.DataColumn First_Line_FormatColumn {
                get {
                    return this.columnFirst_Line_Format;
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public global::System.Data.DataColumn Second_Line_FormatColumn {
                get {
                    return this.columnSecond_Line_Format;
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public global::System.Data.DataColumn RelatedPageNameColumn {
                get {
                    return this.columnRelatedPageName;
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public global::System.Data.DataColumn Menu_Picture_VersionColumn {
                get {
                    return this.columnMenu_Picture_Version;
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public global::System.Data.DataColumn Page_InsertColumn {
                get {
                    return this.columnPage_Insert;
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public global::System.Data.DataColumn Page_UpdateColumn {
                get {
                    return this.columnPage_Update;
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public global::System.Data.DataColumn Page_DeleteColumn {
                get {
                    return this.columnPage_Delete;
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public global::System.Data.DataColumn CategoryLocalizedNameColumn {
                get {
                    return this.columnCategoryLocalizedName;
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public global::System.Data.DataColumn OrderInMenuColumn {
                get {
                    return this.columnOrderInMenu;
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public global::System.Data.DataColumn Default_DrillDownColumn {
                get {
                    return this.columnDefault_DrillDown;
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public global::System.Data.DataColumn Table_NoColumn {
                get {
                    return this.columnTable_No;
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public global::System.Data.DataColumn Object_IDColumn {
                get {
                    return this.columnObject_ID;
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public global::System.Data.DataColumn Default_Key_NoColumn {
                get {
                    return this.columnDefault_Key_No;
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public global::System.Data.DataColumn Default_Key_AscendingColumn {
                get {
                    return this.columnDefault_Key_Ascending;
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public global::System.Data.DataColumn Check_for_SynchronizationColumn {
                get {
                    return this.columnCheck_for_Synchronization;
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public int Count {
                get {
                    return this.Rows.Count;
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public PageRow this[int index] {
                get {
                    return ((PageRow)(this.Rows[index]));
                }
            }
            
            public event PageRowChangeEventHandler PageRowChanging;
            
            public event PageRowChangeEventHandler PageRowChanged;
            
            public event PageRowChangeEventHandler PageRowDeleting;
            
            public event PageRowChangeEventHandler PageRowDeleted;
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public void AddPageRow(PageRow row) {
                this.Rows.Add(row);
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public PageRow AddPageRow(string Name, string LocalizedName, string Page_Type, bool DisplayInMenu, string First_Line_Format, string Second_Line_Format, string RelatedPageName, int Menu_Picture_Version, bool Page_Insert, bool Page_Update, bool Page_Delete, string CategoryLocalizedName, int OrderInMenu, string Default_DrillDown, int Table_No, int Object_ID, int Default_Key_No, bool Default_Key_Ascending, string Check_for_Synchronization) {
                PageRow rowPageRow = ((PageRow)(this.NewRow()));
                object[] columnValuesArray = new object[] {
                        Name,
                        LocalizedName,
                        Page_Type,
                        DisplayInMenu,
                        First_Line_Format,
                        Second_Line_Format,
                        RelatedPageName,
                        Menu_Picture_Version,
                        Page_Insert,
                        Page_Update,
                        Page_Delete,
                        CategoryLocalizedName,
                        OrderInMenu,
                        Default_DrillDown,
                        Table_No,
                        Object_ID,
                        Default_Key_No,
                        Default_Key_Ascending,
                        Check_for_Synchronization};
                rowPageRow.ItemArray = columnValuesArray;
                this.Rows.Add(rowPageRow);
                return rowPageRow;
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public override global::System.Data.DataTable Clone() {
                PageDataTable cln = ((PageDataTable)(base.Clone()));
                cln.InitVars();
                return cln;
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            protected override global::System.Data.DataTable CreateInstance() {
                return new PageDataTable();
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            internal void InitVars() {
                this.columnName = base.Columns["Name"];
                this.columnLocalizedName = base.Columns["LocalizedName"];
                this.columnPage_Type = base.Columns["Page_Type"];
                this.columnDisplayInMenu = base.Columns["DisplayInMenu"];
                this.columnFirst_Line_Format = base.Columns["First_Line_Format"];
                this.columnSecond_Line_Format = base.Columns["Second_Line_Format"];
                this.columnRelatedPageName = base.Columns["RelatedPageName"];
                this.columnMenu_Picture_Version = base.Columns["Menu_Picture_Version"];
                this.columnPage_Insert = base.Columns["Page_Insert"];
                this.columnPage_Update = base.Columns["Page_Update"];
                this.columnPage_Delete = base.Columns["Page_Delete"];
                this.columnCategoryLocalizedName = base.Columns["CategoryLocalizedName"];
                this.columnOrderInMenu = base.Columns["OrderInMenu"];
                this.columnDefault_DrillDown = base.Columns["Default_DrillDown"];
                this.columnTable_No = base.Columns["Table_No"];
                this.columnObject_ID = base.Columns["Object_ID"];
                this.columnDefault_Key_No = base.Columns["Default_Key_No"];
                this.columnDefault_Key_Ascending = base.Columns["Default_Key_Ascending"];
                this.columnCheck_for_Synchronization = base.Columns["Check_for_Synchronization"];
            }
        }
    }
}

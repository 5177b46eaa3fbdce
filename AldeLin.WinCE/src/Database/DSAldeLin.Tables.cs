// Typed tables of DSAldeLin that its designer parts (DSAldeLin*.Designer.cs, DSAldeLin.cs) use but do not hold:
// Condition, Operation, Filter, UserInfo, ExchangeRate, UserKeySelection, NoSeries and FlowFilter, and the rest of
// Relation. Columns as the row classes and the tables' CREATE SQL give them.
namespace AldeLin.Database {
    
    
    public partial class DSAldeLin {

        public partial class ConditionDataTable : global::System.Data.TypedTableBase<ConditionRow> {

            /// <summary>
            /// InitClass sets the column fields when the table is built, and InitVars resets them
            /// after Clone. The typed Column properties return these fields directly, so they must
            /// refer to columns this table really holds.
            /// </summary>
            private global::System.Data.DataColumn columnPageName;

            private global::System.Data.DataColumn columnFieldName;

            /// <summary>
            /// Relation_No is Condition's only int column. The typed AddConditionRow overload takes
            /// an int, so that path always fills it. A row from NewConditionRow that is added
            /// without setting it keeps DBNull.
            /// </summary>
            private global::System.Data.DataColumn columnRelation_No;

            private global::System.Data.DataColumn columnSourceFieldName;

            private global::System.Data.DataColumn columnFilterValue;

            private global::System.Data.DataColumn columnFilterType;

            /// <summary>
            /// Builds an empty table named Condition with its six columns. InitClass runs between
            /// BeginInit and EndInit, the DataTable pair for setting up a table in steps.
            /// </summary>
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public ConditionDataTable() {
                this.TableName = "Condition";
                this.BeginInit();
                this.InitClass();
                this.EndInit();
            }

            /// <summary>
            /// Takes only table-level settings from an existing table, neither its columns nor its
            /// rows. It reads table.DataSet, so the source must belong to a DataSet, or these
            /// checks throw a NullReferenceException.
            /// </summary>
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            internal ConditionDataTable(global::System.Data.DataTable table) {
                this.TableName = table.TableName;
                // CaseSensitive, Locale and Namespace are copied only where the source differs
                // from its DataSet. A setting that merely followed the DataSet is therefore not
                // pinned on this table.
                if ((table.CaseSensitive != table.DataSet.CaseSensitive)) {
                    this.CaseSensitive = table.CaseSensitive;
                }
                // Locales are compared by culture name, so two CultureInfo objects for the same
                // culture count as equal and nothing is copied.
                if ((table.Locale.ToString() != table.DataSet.Locale.ToString())) {
                    this.Locale = table.Locale;
                }
                if ((table.Namespace != table.DataSet.Namespace)) {
                    this.Namespace = table.Namespace;
                }
                // Prefix and MinimumCapacity are copied with no comparison to the DataSet.
                this.Prefix = table.Prefix;
                this.MinimumCapacity = table.MinimumCapacity;
            }

            /// <summary>
            /// These column properties return the cached fields without a lookup. A field is null
            /// only when InitVars ran on a table that lacks that column name.
            /// </summary>
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public global::System.Data.DataColumn PageNameColumn {
                get {
                    return this.columnPageName;
                }
            }

            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public global::System.Data.DataColumn FieldNameColumn {
                get {
                    return this.columnFieldName;
                }
            }

            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public global::System.Data.DataColumn Relation_NoColumn {
                get {
                    return this.columnRelation_No;
                }
            }

            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public global::System.Data.DataColumn SourceFieldNameColumn {
                get {
                    return this.columnSourceFieldName;
                }
            }

            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public global::System.Data.DataColumn FilterValueColumn {
                get {
                    return this.columnFilterValue;
                }
            }

            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public global::System.Data.DataColumn FilterTypeColumn {
                get {
                    return this.columnFilterType;
                }
            }

            /// <summary>
            /// Counts every row in Rows. Rows marked Deleted stay in the collection, and are
            /// counted, until AcceptChanges or RejectChanges runs.
            /// </summary>
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public int Count {
                get {
                    return this.Rows.Count;
                }
            }

            /// <summary>
            /// The cast always succeeds because NewRowFromBuilder makes every row of this table a
            /// ConditionRow. An index outside 0 to Count - 1 throws from Rows.
            /// </summary>
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public ConditionRow this[int index] {
                get {
                    return ((ConditionRow)(this.Rows[index]));
                }
            }

            /// <summary>
            /// The OnRow overrides below raise these four typed events, each right after the base
            /// DataTable event of the same kind.
            /// </summary>
            public event ConditionRowChangeEventHandler ConditionRowChanging;

            public event ConditionRowChangeEventHandler ConditionRowChanged;

            public event ConditionRowChangeEventHandler ConditionRowDeleting;

            public event ConditionRowChangeEventHandler ConditionRowDeleted;

            /// <summary>
            /// Adds a row made by NewConditionRow. Rows.Add raises the changing and changed events
            /// with the Add action. A row that already belongs to a table is refused with an
            /// exception.
            /// </summary>
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public void AddConditionRow(ConditionRow row) {
                this.Rows.Add(row);
            }

            /// <summary>
            /// Creates, fills and adds a row in one step. The ItemArray positions follow the column
            /// order of InitClass. AddConditionRow("P", "F", 2, "S", "V", "T") stores P in
            /// PageName, 2 in Relation_No and T in FilterType. Condition has no constraint, so the
            /// same values can be added any number of times.
            /// </summary>
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public ConditionRow AddConditionRow(string PageName, string FieldName, int Relation_No, string SourceFieldName, string FilterValue, string FilterType) {
                ConditionRow rowConditionRow = ((ConditionRow)(this.NewRow()));
                rowConditionRow.ItemArray = new object[] {
                        PageName,
                        FieldName,
                        Relation_No,
                        SourceFieldName,
                        FilterValue,
                        FilterType};
                this.Rows.Add(rowConditionRow);
                return rowConditionRow;
            }

            /// <summary>
            /// base.Clone builds a new table through CreateInstance and copies the schema but no
            /// rows. InitVars then rebinds the column fields to the clone's own columns by name, so
            /// the clone's typed properties return its own DataColumn objects.
            /// </summary>
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public override global::System.Data.DataTable Clone() {
                ConditionDataTable cln = ((ConditionDataTable)(base.Clone()));
                cln.InitVars();
                return cln;
            }

            /// <summary>
            /// DataTable calls this when it needs a new instance of the same type, as in Clone, so
            /// copies stay ConditionDataTable.
            /// </summary>
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            protected override global::System.Data.DataTable CreateInstance() {
                return new ConditionDataTable();
            }

            /// <summary>
            /// Looks each column up by name. The DataColumnCollection indexer returns null for a
            /// missing name, so that field becomes null and nothing throws.
            /// </summary>
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            internal void InitVars() {
                this.columnPageName = base.Columns["PageName"];
                this.columnFieldName = base.Columns["FieldName"];
                this.columnRelation_No = base.Columns["Relation_No"];
                this.columnSourceFieldName = base.Columns["SourceFieldName"];
                this.columnFilterValue = base.Columns["FilterValue"];
                this.columnFilterType = base.Columns["FilterType"];
            }

            /// <summary>
            /// Defines the six columns in the fixed order that the ItemArray of AddConditionRow
            /// relies on. No key or constraint is added, so every column accepts DBNull and any
            /// length, and rows may repeat. There is no FindBy method, because Rows.Find needs a
            /// primary key.
            /// </summary>
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            private void InitClass() {
                this.columnPageName = new global::System.Data.DataColumn("PageName", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnPageName);
                this.columnFieldName = new global::System.Data.DataColumn("FieldName", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnFieldName);
                this.columnRelation_No = new global::System.Data.DataColumn("Relation_No", typeof(int), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnRelation_No);
                this.columnSourceFieldName = new global::System.Data.DataColumn("SourceFieldName", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnSourceFieldName);
                this.columnFilterValue = new global::System.Data.DataColumn("FilterValue", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnFilterValue);
                this.columnFilterType = new global::System.Data.DataColumn("FilterType", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnFilterType);
            }

            /// <summary>
            /// Returns a detached row holding default values. It belongs to this table but is not
            /// in Rows until AddConditionRow adds it.
            /// </summary>
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public ConditionRow NewConditionRow() {
                return ((ConditionRow)(this.NewRow()));
            }

            /// <summary>
            /// DataTable calls this for every row it creates, which is what makes all its rows
            /// ConditionRow.
            /// </summary>
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            protected override global::System.Data.DataRow NewRowFromBuilder(global::System.Data.DataRowBuilder builder) {
                return new ConditionRow(builder);
            }

            /// <summary>
            /// Tells the base DataTable which row class to use when it makes arrays of rows.
            /// </summary>
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            protected override global::System.Type GetRowType() {
                return typeof(ConditionRow);
            }

            /// <summary>
            /// base.OnRowChanged raises the untyped RowChanged event first. ConditionRowChanged
            /// follows with the same row and DataRowAction, so untyped handlers see each change
            /// before typed ones.
            /// </summary>
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            protected override void OnRowChanged(global::System.Data.DataRowChangeEventArgs e) {
                base.OnRowChanged(e);
                if ((this.ConditionRowChanged != null)) {
                    this.ConditionRowChanged(this, new ConditionRowChangeEvent(((ConditionRow)(e.Row)), e.Action));
                }
            }

            /// <summary>
            /// Runs before the change is committed. An exception from a RowChanging or
            /// ConditionRowChanging handler propagates out of the call that changed the row.
            /// </summary>
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            protected override void OnRowChanging(global::System.Data.DataRowChangeEventArgs e) {
                base.OnRowChanging(e);
                if ((this.ConditionRowChanging != null)) {
                    this.ConditionRowChanging(this, new ConditionRowChangeEvent(((ConditionRow)(e.Row)), e.Action));
                }
            }

            /// <summary>
            /// Raised after the deletion with the Delete action; the typed event again follows the
            /// base RowDeleted event.
            /// </summary>
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            protected override void OnRowDeleted(global::System.Data.DataRowChangeEventArgs e) {
                base.OnRowDeleted(e);
                if ((this.ConditionRowDeleted != null)) {
                    this.ConditionRowDeleted(this, new ConditionRowChangeEvent(((ConditionRow)(e.Row)), e.Action));
                }
            }

            /// <summary>
            /// Raised before the row is deleted, while its values can still be read.
            /// </summary>
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            protected override void OnRowDeleting(global::System.Data.DataRowChangeEventArgs e) {
                base.OnRowDeleting(e);
                if ((this.ConditionRowDeleting != null)) {
                    this.ConditionRowDeleting(this, new ConditionRowChangeEvent(((ConditionRow)(e.Row)), e.Action));
                }
            }

            /// <summary>
            /// Rows.Remove takes the row out of the collection for good, where DataRow.Delete would
            /// only mark it. It acts as Delete followed by AcceptChanges, so the deleting and
            /// deleted events still fire.
            /// </summary>
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public void RemoveConditionRow(ConditionRow row) {
                this.Rows.Remove(row);
            }
        }

        public partial class OperationDataTable : global::System.Data.TypedTableBase<OperationRow> {

            /// <summary>
            /// Operation repeats Condition's columns and adds Operation_Type and DestFieldName
            /// between Relation_No and SourceFieldName. Each field mirrors its column name one for
            /// one.
            /// </summary>
            private global::System.Data.DataColumn columnPageName;

            private global::System.Data.DataColumn columnFieldName;

            private global::System.Data.DataColumn columnRelation_No;

            private global::System.Data.DataColumn columnOperation_Type;

            private global::System.Data.DataColumn columnDestFieldName;

            private global::System.Data.DataColumn columnSourceFieldName;

            private global::System.Data.DataColumn columnFilterValue;

            private global::System.Data.DataColumn columnFilterType;

            /// <summary>
            /// Builds the empty Operation table with its eight columns; InitClass sits between
            /// BeginInit and EndInit as in Condition.
            /// </summary>
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public OperationDataTable() {
                this.TableName = "Operation";
                this.BeginInit();
                this.InitClass();
                this.EndInit();
            }

            /// <summary>
            /// Follows the same rule as ConditionDataTable's copy constructor. Only settings that
            /// differ from the source's DataSet are taken, and a source outside any DataSet makes
            /// these checks throw.
            /// </summary>
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            internal OperationDataTable(global::System.Data.DataTable table) {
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
            public global::System.Data.DataColumn PageNameColumn {
                get {
                    return this.columnPageName;
                }
            }

            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public global::System.Data.DataColumn FieldNameColumn {
                get {
                    return this.columnFieldName;
                }
            }

            /// <summary>
            /// Relation_No is the only value-type column here; the other seven hold strings.
            /// </summary>
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public global::System.Data.DataColumn Relation_NoColumn {
                get {
                    return this.columnRelation_No;
                }
            }

            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public global::System.Data.DataColumn Operation_TypeColumn {
                get {
                    return this.columnOperation_Type;
                }
            }

            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public global::System.Data.DataColumn DestFieldNameColumn {
                get {
                    return this.columnDestFieldName;
                }
            }

            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public global::System.Data.DataColumn SourceFieldNameColumn {
                get {
                    return this.columnSourceFieldName;
                }
            }

            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public global::System.Data.DataColumn FilterValueColumn {
                get {
                    return this.columnFilterValue;
                }
            }

            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public global::System.Data.DataColumn FilterTypeColumn {
                get {
                    return this.columnFilterType;
                }
            }

            /// <summary>
            /// Counts deleted rows too, until their changes are accepted or rejected.
            /// </summary>
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public int Count {
                get {
                    return this.Rows.Count;
                }
            }

            /// <summary>
            /// Casts to OperationRow. The cast always holds, because NewRowFromBuilder creates only
            /// that type for this table.
            /// </summary>
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public OperationRow this[int index] {
                get {
                    return ((OperationRow)(this.Rows[index]));
                }
            }

            /// <summary>
            /// Edits raise Changing and then Changed, and deletions raise Deleting and then
            /// Deleted. Each typed event comes right after its base DataTable event.
            /// </summary>
            public event OperationRowChangeEventHandler OperationRowChanging;

            public event OperationRowChangeEventHandler OperationRowChanged;

            public event OperationRowChangeEventHandler OperationRowDeleting;

            public event OperationRowChangeEventHandler OperationRowDeleted;

            /// <summary>
            /// The row must not belong to a table yet; one from NewOperationRow fits.
            /// </summary>
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public void AddOperationRow(OperationRow row) {
                this.Rows.Add(row);
            }

            /// <summary>
            /// The eight values go into ItemArray by position, so the argument order must match
            /// InitClass. In AddOperationRow("P", "F", 1, "T", "D", "S", "V", "X"), T lands in
            /// Operation_Type and D in DestFieldName. There is no key, so duplicate rows are
            /// accepted.
            /// </summary>
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public OperationRow AddOperationRow(string PageName, string FieldName, int Relation_No, string Operation_Type, string DestFieldName, string SourceFieldName, string FilterValue, string FilterType) {
                OperationRow rowOperationRow = ((OperationRow)(this.NewRow()));
                rowOperationRow.ItemArray = new object[] {
                        PageName,
                        FieldName,
                        Relation_No,
                        Operation_Type,
                        DestFieldName,
                        SourceFieldName,
                        FilterValue,
                        FilterType};
                this.Rows.Add(rowOperationRow);
                return rowOperationRow;
            }

            /// <summary>
            /// After base.Clone builds the empty copy, InitVars points the eight column fields at
            /// the copy's columns.
            /// </summary>
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public override global::System.Data.DataTable Clone() {
                OperationDataTable cln = ((OperationDataTable)(base.Clone()));
                cln.InitVars();
                return cln;
            }

            /// <summary>
            /// Makes base-class copying produce an OperationDataTable rather than a plain
            /// DataTable.
            /// </summary>
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            protected override global::System.Data.DataTable CreateInstance() {
                return new OperationDataTable();
            }

            /// <summary>
            /// A column missing by name leaves its field null, and the matching typed accessor then
            /// returns null.
            /// </summary>
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            internal void InitVars() {
                this.columnPageName = base.Columns["PageName"];
                this.columnFieldName = base.Columns["FieldName"];
                this.columnRelation_No = base.Columns["Relation_No"];
                this.columnOperation_Type = base.Columns["Operation_Type"];
                this.columnDestFieldName = base.Columns["DestFieldName"];
                this.columnSourceFieldName = base.Columns["SourceFieldName"];
                this.columnFilterValue = base.Columns["FilterValue"];
                this.columnFilterType = base.Columns["FilterType"];
            }

            /// <summary>
            /// The column order here sets the ItemArray order of AddOperationRow. As in Condition,
            /// there is no constraint, key, null rule or length limit. Rows.Find would throw on
            /// this table, and no FindBy method exists.
            /// </summary>
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            private void InitClass() {
                this.columnPageName = new global::System.Data.DataColumn("PageName", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnPageName);
                this.columnFieldName = new global::System.Data.DataColumn("FieldName", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnFieldName);
                this.columnRelation_No = new global::System.Data.DataColumn("Relation_No", typeof(int), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnRelation_No);
                this.columnOperation_Type = new global::System.Data.DataColumn("Operation_Type", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnOperation_Type);
                this.columnDestFieldName = new global::System.Data.DataColumn("DestFieldName", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnDestFieldName);
                this.columnSourceFieldName = new global::System.Data.DataColumn("SourceFieldName", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnSourceFieldName);
                this.columnFilterValue = new global::System.Data.DataColumn("FilterValue", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnFilterValue);
                this.columnFilterType = new global::System.Data.DataColumn("FilterType", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnFilterType);
            }

            /// <summary>
            /// The detached row appears in Rows and Count only after it is passed to
            /// AddOperationRow.
            /// </summary>
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public OperationRow NewOperationRow() {
                return ((OperationRow)(this.NewRow()));
            }

            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            protected override global::System.Data.DataRow NewRowFromBuilder(global::System.Data.DataRowBuilder builder) {
                return new OperationRow(builder);
            }

            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            protected override global::System.Type GetRowType() {
                return typeof(OperationRow);
            }

            /// <summary>
            /// The typed handler gets a new OperationRowChangeEvent with the cast row and the base
            /// event's action. It runs after the untyped RowChanged handlers.
            /// </summary>
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            protected override void OnRowChanged(global::System.Data.DataRowChangeEventArgs e) {
                base.OnRowChanged(e);
                if ((this.OperationRowChanged != null)) {
                    this.OperationRowChanged(this, new OperationRowChangeEvent(((OperationRow)(e.Row)), e.Action));
                }
            }

            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            protected override void OnRowChanging(global::System.Data.DataRowChangeEventArgs e) {
                base.OnRowChanging(e);
                if ((this.OperationRowChanging != null)) {
                    this.OperationRowChanging(this, new OperationRowChangeEvent(((OperationRow)(e.Row)), e.Action));
                }
            }

            /// <summary>
            /// OperationRowDeleted comes after base RowDeleted handlers and after the row's
            /// deletion.
            /// </summary>
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            protected override void OnRowDeleted(global::System.Data.DataRowChangeEventArgs e) {
                base.OnRowDeleted(e);
                if ((this.OperationRowDeleted != null)) {
                    this.OperationRowDeleted(this, new OperationRowChangeEvent(((OperationRow)(e.Row)), e.Action));
                }
            }

            /// <summary>
            /// Raised while the row being deleted can still be read, and before
            /// OperationRowDeleted.
            /// </summary>
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            protected override void OnRowDeleting(global::System.Data.DataRowChangeEventArgs e) {
                base.OnRowDeleting(e);
                if ((this.OperationRowDeleting != null)) {
                    this.OperationRowDeleting(this, new OperationRowChangeEvent(((OperationRow)(e.Row)), e.Action));
                }
            }

            /// <summary>
            /// Drops the row from Rows entirely, so no Deleted row is left behind for later change
            /// tracking.
            /// </summary>
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public void RemoveOperationRow(OperationRow row) {
                this.Rows.Remove(row);
            }
        }

        public partial class FilterDataTable : global::System.Data.TypedTableBase<FilterRow> {

            /// <summary>
            /// Filter has the same leading columns as Operation but no Operation_Type, and it adds
            /// ComparisonType as its last column.
            /// </summary>
            private global::System.Data.DataColumn columnPageName;

            private global::System.Data.DataColumn columnFieldName;

            private global::System.Data.DataColumn columnRelation_No;

            private global::System.Data.DataColumn columnDestFieldName;

            private global::System.Data.DataColumn columnSourceFieldName;

            private global::System.Data.DataColumn columnFilterValue;

            private global::System.Data.DataColumn columnFilterType;

            private global::System.Data.DataColumn columnComparisonType;

            /// <summary>
            /// Builds the empty Filter table; InitClass defines its eight columns between BeginInit
            /// and EndInit.
            /// </summary>
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public FilterDataTable() {
                this.TableName = "Filter";
                this.BeginInit();
                this.InitClass();
                this.EndInit();
            }

            /// <summary>
            /// Copies name, prefix and capacity from the source. Case, locale and namespace
            /// settings are copied only where they differ from its DataSet, and the source must
            /// have a DataSet.
            /// </summary>
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            internal FilterDataTable(global::System.Data.DataTable table) {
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
            public global::System.Data.DataColumn PageNameColumn {
                get {
                    return this.columnPageName;
                }
            }

            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public global::System.Data.DataColumn FieldNameColumn {
                get {
                    return this.columnFieldName;
                }
            }

            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public global::System.Data.DataColumn Relation_NoColumn {
                get {
                    return this.columnRelation_No;
                }
            }

            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public global::System.Data.DataColumn DestFieldNameColumn {
                get {
                    return this.columnDestFieldName;
                }
            }

            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public global::System.Data.DataColumn SourceFieldNameColumn {
                get {
                    return this.columnSourceFieldName;
                }
            }

            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public global::System.Data.DataColumn FilterValueColumn {
                get {
                    return this.columnFilterValue;
                }
            }

            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public global::System.Data.DataColumn FilterTypeColumn {
                get {
                    return this.columnFilterType;
                }
            }

            /// <summary>
            /// ComparisonType is a string column, like every column here except Relation_No.
            /// Nothing in the table limits its values.
            /// </summary>
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public global::System.Data.DataColumn ComparisonTypeColumn {
                get {
                    return this.columnComparisonType;
                }
            }

            /// <summary>
            /// Uses Rows.Count, so rows deleted but not yet accepted are still counted.
            /// </summary>
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public int Count {
                get {
                    return this.Rows.Count;
                }
            }

            /// <summary>
            /// The index runs from 0 to Count - 1. A row marked Deleted at that index is returned
            /// like any other.
            /// </summary>
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public FilterRow this[int index] {
                get {
                    return ((FilterRow)(this.Rows[index]));
                }
            }

            public event FilterRowChangeEventHandler FilterRowChanging;

            public event FilterRowChangeEventHandler FilterRowChanged;

            public event FilterRowChangeEventHandler FilterRowDeleting;

            public event FilterRowChangeEventHandler FilterRowDeleted;

            /// <summary>
            /// Accepts only a row that is in no table yet, normally one from NewFilterRow; a row of
            /// another table is refused.
            /// </summary>
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public void AddFilterRow(FilterRow row) {
                this.Rows.Add(row);
            }

            /// <summary>
            /// The argument order differs from AddOperationRow: DestFieldName comes right after
            /// Relation_No and ComparisonType is last. AddFilterRow("P", "F", 4, "D", "S", "V",
            /// "T", "C") stores D in DestFieldName and C in ComparisonType.
            /// </summary>
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public FilterRow AddFilterRow(string PageName, string FieldName, int Relation_No, string DestFieldName, string SourceFieldName, string FilterValue, string FilterType, string ComparisonType) {
                FilterRow rowFilterRow = ((FilterRow)(this.NewRow()));
                rowFilterRow.ItemArray = new object[] {
                        PageName,
                        FieldName,
                        Relation_No,
                        DestFieldName,
                        SourceFieldName,
                        FilterValue,
                        FilterType,
                        ComparisonType};
                this.Rows.Add(rowFilterRow);
                return rowFilterRow;
            }

            /// <summary>
            /// Rebinds the copy's column fields with InitVars, because the copy's columns are
            /// separate objects from this table's.
            /// </summary>
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public override global::System.Data.DataTable Clone() {
                FilterDataTable cln = ((FilterDataTable)(base.Clone()));
                cln.InitVars();
                return cln;
            }

            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            protected override global::System.Data.DataTable CreateInstance() {
                return new FilterDataTable();
            }

            /// <summary>
            /// Looks up the eight columns by name, so these names must equal the ones given in
            /// InitClass.
            /// </summary>
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            internal void InitVars() {
                this.columnPageName = base.Columns["PageName"];
                this.columnFieldName = base.Columns["FieldName"];
                this.columnRelation_No = base.Columns["Relation_No"];
                this.columnDestFieldName = base.Columns["DestFieldName"];
                this.columnSourceFieldName = base.Columns["SourceFieldName"];
                this.columnFilterValue = base.Columns["FilterValue"];
                this.columnFilterType = base.Columns["FilterType"];
                this.columnComparisonType = base.Columns["ComparisonType"];
            }

            /// <summary>
            /// Defines the columns in the order the ItemArray of AddFilterRow uses. Filter has no
            /// key or constraint, so rows may repeat and any column may hold DBNull.
            /// </summary>
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            private void InitClass() {
                this.columnPageName = new global::System.Data.DataColumn("PageName", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnPageName);
                this.columnFieldName = new global::System.Data.DataColumn("FieldName", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnFieldName);
                this.columnRelation_No = new global::System.Data.DataColumn("Relation_No", typeof(int), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnRelation_No);
                this.columnDestFieldName = new global::System.Data.DataColumn("DestFieldName", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnDestFieldName);
                this.columnSourceFieldName = new global::System.Data.DataColumn("SourceFieldName", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnSourceFieldName);
                this.columnFilterValue = new global::System.Data.DataColumn("FilterValue", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnFilterValue);
                this.columnFilterType = new global::System.Data.DataColumn("FilterType", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnFilterType);
                this.columnComparisonType = new global::System.Data.DataColumn("ComparisonType", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnComparisonType);
            }

            /// <summary>
            /// A new detached FilterRow with default values, not yet in any collection.
            /// </summary>
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public FilterRow NewFilterRow() {
                return ((FilterRow)(this.NewRow()));
            }

            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            protected override global::System.Data.DataRow NewRowFromBuilder(global::System.Data.DataRowBuilder builder) {
                return new FilterRow(builder);
            }

            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            protected override global::System.Type GetRowType() {
                return typeof(FilterRow);
            }

            /// <summary>
            /// Raises FilterRowChanged after the base RowChanged event, with the same row and
            /// action.
            /// </summary>
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            protected override void OnRowChanged(global::System.Data.DataRowChangeEventArgs e) {
                base.OnRowChanged(e);
                if ((this.FilterRowChanged != null)) {
                    this.FilterRowChanged(this, new FilterRowChangeEvent(((FilterRow)(e.Row)), e.Action));
                }
            }

            /// <summary>
            /// An exception thrown by a FilterRowChanging handler leaves the call that changed the
            /// row with that exception.
            /// </summary>
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            protected override void OnRowChanging(global::System.Data.DataRowChangeEventArgs e) {
                base.OnRowChanging(e);
                if ((this.FilterRowChanging != null)) {
                    this.FilterRowChanging(this, new FilterRowChangeEvent(((FilterRow)(e.Row)), e.Action));
                }
            }

            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            protected override void OnRowDeleted(global::System.Data.DataRowChangeEventArgs e) {
                base.OnRowDeleted(e);
                if ((this.FilterRowDeleted != null)) {
                    this.FilterRowDeleted(this, new FilterRowChangeEvent(((FilterRow)(e.Row)), e.Action));
                }
            }

            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            protected override void OnRowDeleting(global::System.Data.DataRowChangeEventArgs e) {
                base.OnRowDeleting(e);
                if ((this.FilterRowDeleting != null)) {
                    this.FilterRowDeleting(this, new FilterRowChangeEvent(((FilterRow)(e.Row)), e.Action));
                }
            }

            /// <summary>
            /// Removes the row at once and fires the deleting and deleted events on the way.
            /// </summary>
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public void RemoveFilterRow(FilterRow row) {
                this.Rows.Remove(row);
            }
        }

        public partial class UserInfoDataTable : global::System.Data.TypedTableBase<UserInfoRow> {

            /// <summary>
            /// UserInfo holds name and value pairs, both strings, and Name is the primary key.
            /// </summary>
            private global::System.Data.DataColumn columnName;

            private global::System.Data.DataColumn columnValue;

            /// <summary>
            /// Builds the empty UserInfo table; InitClass sets its key and length limits between
            /// BeginInit and EndInit.
            /// </summary>
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public UserInfoDataTable() {
                this.TableName = "UserInfo";
                this.BeginInit();
                this.InitClass();
                this.EndInit();
            }

            /// <summary>
            /// Uses the same copying rules as the other typed tables. The source's DataSet must be
            /// non-null, and only settings that differ from it are copied.
            /// </summary>
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            internal UserInfoDataTable(global::System.Data.DataTable table) {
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
            public global::System.Data.DataColumn ValueColumn {
                get {
                    return this.columnValue;
                }
            }

            /// <summary>
            /// Includes rows whose deletion has not been accepted yet.
            /// </summary>
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public int Count {
                get {
                    return this.Rows.Count;
                }
            }

            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public UserInfoRow this[int index] {
                get {
                    return ((UserInfoRow)(this.Rows[index]));
                }
            }

            public event UserInfoRowChangeEventHandler UserInfoRowChanging;

            public event UserInfoRowChangeEventHandler UserInfoRowChanged;

            public event UserInfoRowChangeEventHandler UserInfoRowDeleting;

            public event UserInfoRowChangeEventHandler UserInfoRowDeleted;

            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public void AddUserInfoRow(UserInfoRow row) {
                this.Rows.Add(row);
            }

            /// <summary>
            /// Creates the row from the two values and adds it. A Name already in the table breaks
            /// the primary key with a ConstraintException, and a Name over 100 characters is
            /// rejected. With CaseSensitive false, "Mode" and "mode" count as the same key.
            /// </summary>
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public UserInfoRow AddUserInfoRow(string Name, string Value) {
                UserInfoRow rowUserInfoRow = ((UserInfoRow)(this.NewRow()));
                rowUserInfoRow.ItemArray = new object[] {
                        Name,
                        Value};
                this.Rows.Add(rowUserInfoRow);
                return rowUserInfoRow;
            }

            /// <summary>
            /// Rows.Find searches on the primary key that InitClass sets and returns null when no
            /// row has that Name. The comparison follows the table's CaseSensitive setting.
            /// </summary>
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public UserInfoRow FindByName(string Name) {
                return ((UserInfoRow)(this.Rows.Find(new object[] {
                            Name})));
            }

            /// <summary>
            /// After base.Clone, InitVars binds columnName and columnValue to the copy's columns.
            /// The copy carries the key constraint but no rows.
            /// </summary>
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public override global::System.Data.DataTable Clone() {
                UserInfoDataTable cln = ((UserInfoDataTable)(base.Clone()));
                cln.InitVars();
                return cln;
            }

            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            protected override global::System.Data.DataTable CreateInstance() {
                return new UserInfoDataTable();
            }

            /// <summary>
            /// Looks up Name and Value by name; a missing one leaves its field null.
            /// </summary>
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            internal void InitVars() {
                this.columnName = base.Columns["Name"];
                this.columnValue = base.Columns["Value"];
            }

            /// <summary>
            /// Adds the two columns, then Constraint1 on Name with isPrimaryKey true. That makes
            /// Name the table's primary key and lets FindByName work. Name may not be DBNull, and
            /// both columns are limited to 100 characters.
            /// </summary>
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            private void InitClass() {
                this.columnName = new global::System.Data.DataColumn("Name", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnName);
                this.columnValue = new global::System.Data.DataColumn("Value", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnValue);
                this.Constraints.Add(new global::System.Data.UniqueConstraint("Constraint1", new global::System.Data.DataColumn[] {
                                this.columnName}, true));
                this.columnName.AllowDBNull = false;
                this.columnName.MaxLength = 100;
                // Value can still be DBNull; only its length is limited.
                this.columnValue.MaxLength = 100;
            }

            /// <summary>
            /// Returns a detached UserInfoRow. Its Name must be set before AddUserInfoRow, because
            /// the key column refuses DBNull.
            /// </summary>
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public UserInfoRow NewUserInfoRow() {
                return ((UserInfoRow)(this.NewRow()));
            }

            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            protected override global::System.Data.DataRow NewRowFromBuilder(global::System.Data.DataRowBuilder builder) {
                return new UserInfoRow(builder);
            }

            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            protected override global::System.Type GetRowType() {
                return typeof(UserInfoRow);
            }

            /// <summary>
            /// The typed UserInfoRowChanged event follows the base event with the same row and
            /// action.
            /// </summary>
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            protected override void OnRowChanged(global::System.Data.DataRowChangeEventArgs e) {
                base.OnRowChanged(e);
                if ((this.UserInfoRowChanged != null)) {
                    this.UserInfoRowChanged(this, new UserInfoRowChangeEvent(((UserInfoRow)(e.Row)), e.Action));
                }
            }

            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            protected override void OnRowChanging(global::System.Data.DataRowChangeEventArgs e) {
                base.OnRowChanging(e);
                if ((this.UserInfoRowChanging != null)) {
                    this.UserInfoRowChanging(this, new UserInfoRowChangeEvent(((UserInfoRow)(e.Row)), e.Action));
                }
            }

            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            protected override void OnRowDeleted(global::System.Data.DataRowChangeEventArgs e) {
                base.OnRowDeleted(e);
                if ((this.UserInfoRowDeleted != null)) {
                    this.UserInfoRowDeleted(this, new UserInfoRowChangeEvent(((UserInfoRow)(e.Row)), e.Action));
                }
            }

            /// <summary>
            /// UserInfoRowDeleting is raised after the base RowDeleting event, before the row is
            /// gone.
            /// </summary>
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            protected override void OnRowDeleting(global::System.Data.DataRowChangeEventArgs e) {
                base.OnRowDeleting(e);
                if ((this.UserInfoRowDeleting != null)) {
                    this.UserInfoRowDeleting(this, new UserInfoRowChangeEvent(((UserInfoRow)(e.Row)), e.Action));
                }
            }

            /// <summary>
            /// Removing a row frees its Name, so a new row with that Name can be added again.
            /// </summary>
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public void RemoveUserInfoRow(UserInfoRow row) {
                this.Rows.Remove(row);
            }
        }

        public partial class ExchangeRateDataTable : global::System.Data.TypedTableBase<ExchangeRateRow> {

            /// <summary>
            /// ExchangeRate maps a string Code, its primary key, to a double Rate.
            /// </summary>
            private global::System.Data.DataColumn columnCode;

            private global::System.Data.DataColumn columnRate;

            /// <summary>
            /// Builds the empty ExchangeRate table; InitClass sets up the Code key and its length
            /// limit.
            /// </summary>
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public ExchangeRateDataTable() {
                this.TableName = "ExchangeRate";
                this.BeginInit();
                this.InitClass();
                this.EndInit();
            }

            /// <summary>
            /// Copies the source's table settings as the other typed tables do, so the source must
            /// be inside a DataSet.
            /// </summary>
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            internal ExchangeRateDataTable(global::System.Data.DataTable table) {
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
            public global::System.Data.DataColumn CodeColumn {
                get {
                    return this.columnCode;
                }
            }

            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public global::System.Data.DataColumn RateColumn {
                get {
                    return this.columnRate;
                }
            }

            /// <summary>
            /// Taken straight from Rows, so it includes deleted rows still waiting for
            /// AcceptChanges.
            /// </summary>
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public int Count {
                get {
                    return this.Rows.Count;
                }
            }

            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public ExchangeRateRow this[int index] {
                get {
                    return ((ExchangeRateRow)(this.Rows[index]));
                }
            }

            public event ExchangeRateRowChangeEventHandler ExchangeRateRowChanging;

            public event ExchangeRateRowChangeEventHandler ExchangeRateRowChanged;

            public event ExchangeRateRowChangeEventHandler ExchangeRateRowDeleting;

            public event ExchangeRateRowChangeEventHandler ExchangeRateRowDeleted;

            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public void AddExchangeRateRow(ExchangeRateRow row) {
                this.Rows.Add(row);
            }

            /// <summary>
            /// Rate is taken as a double, so this overload always stores a number. A Code longer
            /// than 10 characters is rejected. A Code already present breaks Constraint1: adding
            /// "EUR" twice throws a ConstraintException on the second call.
            /// </summary>
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public ExchangeRateRow AddExchangeRateRow(string Code, double Rate) {
                ExchangeRateRow rowExchangeRateRow = ((ExchangeRateRow)(this.NewRow()));
                rowExchangeRateRow.ItemArray = new object[] {
                        Code,
                        Rate};
                this.Rows.Add(rowExchangeRateRow);
                return rowExchangeRateRow;
            }

            /// <summary>
            /// Finds a rate by its Code through the primary key, and returns null when nothing
            /// matches. Whether "eur" finds "EUR" depends on CaseSensitive.
            /// </summary>
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public ExchangeRateRow FindByCode(string Code) {
                return ((ExchangeRateRow)(this.Rows.Find(new object[] {
                            Code})));
            }

            /// <summary>
            /// The copy gets the schema and the key but no rows; InitVars points columnCode and
            /// columnRate at its columns.
            /// </summary>
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public override global::System.Data.DataTable Clone() {
                ExchangeRateDataTable cln = ((ExchangeRateDataTable)(base.Clone()));
                cln.InitVars();
                return cln;
            }

            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            protected override global::System.Data.DataTable CreateInstance() {
                return new ExchangeRateDataTable();
            }

            /// <summary>
            /// The column names here must stay equal to those in InitClass, or the fields end up
            /// null.
            /// </summary>
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            internal void InitVars() {
                this.columnCode = base.Columns["Code"];
                this.columnRate = base.Columns["Rate"];
            }

            /// <summary>
            /// Rate has no limit or null rule, so a row from NewExchangeRateRow may keep Rate as
            /// DBNull. Constraint1 makes Code the primary key. Every table in this set uses the
            /// constraint name Constraint1, which is allowed because a name only has to be unique
            /// within one table.
            /// </summary>
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            private void InitClass() {
                this.columnCode = new global::System.Data.DataColumn("Code", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnCode);
                this.columnRate = new global::System.Data.DataColumn("Rate", typeof(double), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnRate);
                this.Constraints.Add(new global::System.Data.UniqueConstraint("Constraint1", new global::System.Data.DataColumn[] {
                                this.columnCode}, true));
                this.columnCode.AllowDBNull = false;
                this.columnCode.MaxLength = 10;
            }

            /// <summary>
            /// The detached row needs a Code before it can be added, because that column refuses
            /// DBNull.
            /// </summary>
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public ExchangeRateRow NewExchangeRateRow() {
                return ((ExchangeRateRow)(this.NewRow()));
            }

            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            protected override global::System.Data.DataRow NewRowFromBuilder(global::System.Data.DataRowBuilder builder) {
                return new ExchangeRateRow(builder);
            }

            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            protected override global::System.Type GetRowType() {
                return typeof(ExchangeRateRow);
            }

            /// <summary>
            /// Base RowChanged handlers run before the ExchangeRateRowChanged handlers.
            /// </summary>
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            protected override void OnRowChanged(global::System.Data.DataRowChangeEventArgs e) {
                base.OnRowChanged(e);
                if ((this.ExchangeRateRowChanged != null)) {
                    this.ExchangeRateRowChanged(this, new ExchangeRateRowChangeEvent(((ExchangeRateRow)(e.Row)), e.Action));
                }
            }

            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            protected override void OnRowChanging(global::System.Data.DataRowChangeEventArgs e) {
                base.OnRowChanging(e);
                if ((this.ExchangeRateRowChanging != null)) {
                    this.ExchangeRateRowChanging(this, new ExchangeRateRowChangeEvent(((ExchangeRateRow)(e.Row)), e.Action));
                }
            }

            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            protected override void OnRowDeleted(global::System.Data.DataRowChangeEventArgs e) {
                base.OnRowDeleted(e);
                if ((this.ExchangeRateRowDeleted != null)) {
                    this.ExchangeRateRowDeleted(this, new ExchangeRateRowChangeEvent(((ExchangeRateRow)(e.Row)), e.Action));
                }
            }

            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            protected override void OnRowDeleting(global::System.Data.DataRowChangeEventArgs e) {
                base.OnRowDeleting(e);
                if ((this.ExchangeRateRowDeleting != null)) {
                    this.ExchangeRateRowDeleting(this, new ExchangeRateRowChangeEvent(((ExchangeRateRow)(e.Row)), e.Action));
                }
            }

            /// <summary>
            /// Rows.Remove deletes the row and accepts that deletion in one step, so RejectChanges
            /// cannot bring it back.
            /// </summary>
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public void RemoveExchangeRateRow(ExchangeRateRow row) {
                this.Rows.Remove(row);
            }
        }

        public partial class UserKeySelectionDataTable : global::System.Data.TypedTableBase<UserKeySelectionRow> {

            /// <summary>
            /// UserKeySelection is keyed by PageNo and CustomerNo together. KeyNo, Ascending,
            /// Status and ModifiedTime are the stored values, and ModifiedTime is a long.
            /// </summary>
            private global::System.Data.DataColumn columnPageNo;

            private global::System.Data.DataColumn columnKeyNo;

            private global::System.Data.DataColumn columnAscending;

            private global::System.Data.DataColumn columnStatus;

            private global::System.Data.DataColumn columnModifiedTime;

            private global::System.Data.DataColumn columnCustomerNo;

            /// <summary>
            /// Builds the empty UserKeySelection table with its two-column key, between BeginInit
            /// and EndInit.
            /// </summary>
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public UserKeySelectionDataTable() {
                this.TableName = "UserKeySelection";
                this.BeginInit();
                this.InitClass();
                this.EndInit();
            }

            /// <summary>
            /// Copies table settings from a table that must belong to a DataSet. Case, locale and
            /// namespace are taken only where they differ from that DataSet.
            /// </summary>
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            internal UserKeySelectionDataTable(global::System.Data.DataTable table) {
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
            public global::System.Data.DataColumn PageNoColumn {
                get {
                    return this.columnPageNo;
                }
            }

            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public global::System.Data.DataColumn KeyNoColumn {
                get {
                    return this.columnKeyNo;
                }
            }

            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public global::System.Data.DataColumn AscendingColumn {
                get {
                    return this.columnAscending;
                }
            }

            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public global::System.Data.DataColumn StatusColumn {
                get {
                    return this.columnStatus;
                }
            }

            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public global::System.Data.DataColumn ModifiedTimeColumn {
                get {
                    return this.columnModifiedTime;
                }
            }

            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public global::System.Data.DataColumn CustomerNoColumn {
                get {
                    return this.columnCustomerNo;
                }
            }

            /// <summary>
            /// Includes rows that are deleted but whose changes have not been accepted.
            /// </summary>
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public int Count {
                get {
                    return this.Rows.Count;
                }
            }

            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public UserKeySelectionRow this[int index] {
                get {
                    return ((UserKeySelectionRow)(this.Rows[index]));
                }
            }

            public event UserKeySelectionRowChangeEventHandler UserKeySelectionRowChanging;

            public event UserKeySelectionRowChangeEventHandler UserKeySelectionRowChanged;

            public event UserKeySelectionRowChangeEventHandler UserKeySelectionRowDeleting;

            public event UserKeySelectionRowChangeEventHandler UserKeySelectionRowDeleted;

            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public void AddUserKeySelectionRow(UserKeySelectionRow row) {
                this.Rows.Add(row);
            }

            /// <summary>
            /// Fills the six columns in InitClass order and adds the row. Only the pair has to be
            /// unique: (1, "C1") and (2, "C1") may both exist, but adding (1, "C1") again throws a
            /// ConstraintException. A CustomerNo over 200 characters is rejected.
            /// </summary>
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public UserKeySelectionRow AddUserKeySelectionRow(int PageNo, int KeyNo, bool Ascending, int Status, long ModifiedTime, string CustomerNo) {
                UserKeySelectionRow rowUserKeySelectionRow = ((UserKeySelectionRow)(this.NewRow()));
                rowUserKeySelectionRow.ItemArray = new object[] {
                        PageNo,
                        KeyNo,
                        Ascending,
                        Status,
                        ModifiedTime,
                        CustomerNo};
                this.Rows.Add(rowUserKeySelectionRow);
                return rowUserKeySelectionRow;
            }

            /// <summary>
            /// The key array lists PageNo, then CustomerNo, the same order as Constraint1's
            /// columns, which Rows.Find requires. It returns null when no row has that pair.
            /// </summary>
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public UserKeySelectionRow FindByPageNoCustomerNo(int PageNo, string CustomerNo) {
                return ((UserKeySelectionRow)(this.Rows.Find(new object[] {
                            PageNo,
                            CustomerNo})));
            }

            /// <summary>
            /// InitVars refreshes all six column fields on the copy after base.Clone.
            /// </summary>
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public override global::System.Data.DataTable Clone() {
                UserKeySelectionDataTable cln = ((UserKeySelectionDataTable)(base.Clone()));
                cln.InitVars();
                return cln;
            }

            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            protected override global::System.Data.DataTable CreateInstance() {
                return new UserKeySelectionDataTable();
            }

            /// <summary>
            /// These names must match InitClass exactly, or the fields end up null.
            /// </summary>
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            internal void InitVars() {
                this.columnPageNo = base.Columns["PageNo"];
                this.columnKeyNo = base.Columns["KeyNo"];
                this.columnAscending = base.Columns["Ascending"];
                this.columnStatus = base.Columns["Status"];
                this.columnModifiedTime = base.Columns["ModifiedTime"];
                this.columnCustomerNo = base.Columns["CustomerNo"];
            }

            /// <summary>
            /// Constraint1 spans PageNo and CustomerNo and, with isPrimaryKey true, becomes the
            /// primary key that FindByPageNoCustomerNo uses. Both key columns refuse DBNull. KeyNo,
            /// Ascending, Status and ModifiedTime may stay DBNull in a row built through
            /// NewUserKeySelectionRow.
            /// </summary>
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            private void InitClass() {
                this.columnPageNo = new global::System.Data.DataColumn("PageNo", typeof(int), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnPageNo);
                this.columnKeyNo = new global::System.Data.DataColumn("KeyNo", typeof(int), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnKeyNo);
                this.columnAscending = new global::System.Data.DataColumn("Ascending", typeof(bool), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnAscending);
                this.columnStatus = new global::System.Data.DataColumn("Status", typeof(int), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnStatus);
                this.columnModifiedTime = new global::System.Data.DataColumn("ModifiedTime", typeof(long), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnModifiedTime);
                this.columnCustomerNo = new global::System.Data.DataColumn("CustomerNo", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnCustomerNo);
                this.Constraints.Add(new global::System.Data.UniqueConstraint("Constraint1", new global::System.Data.DataColumn[] {
                                this.columnPageNo,
                                this.columnCustomerNo}, true));
                this.columnPageNo.AllowDBNull = false;
                this.columnCustomerNo.AllowDBNull = false;
                this.columnCustomerNo.MaxLength = 200;
            }

            /// <summary>
            /// The new row holds DBNull in its key columns, so PageNo and CustomerNo must be set
            /// before it is added.
            /// </summary>
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public UserKeySelectionRow NewUserKeySelectionRow() {
                return ((UserKeySelectionRow)(this.NewRow()));
            }

            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            protected override global::System.Data.DataRow NewRowFromBuilder(global::System.Data.DataRowBuilder builder) {
                return new UserKeySelectionRow(builder);
            }

            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            protected override global::System.Type GetRowType() {
                return typeof(UserKeySelectionRow);
            }

            /// <summary>
            /// UserKeySelectionRowChanged follows the base RowChanged event with the cast row and
            /// the same action.
            /// </summary>
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            protected override void OnRowChanged(global::System.Data.DataRowChangeEventArgs e) {
                base.OnRowChanged(e);
                if ((this.UserKeySelectionRowChanged != null)) {
                    this.UserKeySelectionRowChanged(this, new UserKeySelectionRowChangeEvent(((UserKeySelectionRow)(e.Row)), e.Action));
                }
            }

            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            protected override void OnRowChanging(global::System.Data.DataRowChangeEventArgs e) {
                base.OnRowChanging(e);
                if ((this.UserKeySelectionRowChanging != null)) {
                    this.UserKeySelectionRowChanging(this, new UserKeySelectionRowChangeEvent(((UserKeySelectionRow)(e.Row)), e.Action));
                }
            }

            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            protected override void OnRowDeleted(global::System.Data.DataRowChangeEventArgs e) {
                base.OnRowDeleted(e);
                if ((this.UserKeySelectionRowDeleted != null)) {
                    this.UserKeySelectionRowDeleted(this, new UserKeySelectionRowChangeEvent(((UserKeySelectionRow)(e.Row)), e.Action));
                }
            }

            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            protected override void OnRowDeleting(global::System.Data.DataRowChangeEventArgs e) {
                base.OnRowDeleting(e);
                if ((this.UserKeySelectionRowDeleting != null)) {
                    this.UserKeySelectionRowDeleting(this, new UserKeySelectionRowChangeEvent(((UserKeySelectionRow)(e.Row)), e.Action));
                }
            }

            /// <summary>
            /// Removes the row outright, which frees its PageNo and CustomerNo pair for a new row.
            /// </summary>
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public void RemoveUserKeySelectionRow(UserKeySelectionRow row) {
                this.Rows.Remove(row);
            }
        }

        public partial class NoSeriesDataTable : global::System.Data.TypedTableBase<NoSeriesRow> {

            /// <summary>
            /// NoSeries is keyed by PageName alone. FieldName, Last and Increment are values of
            /// that single row; Last is a string and Increment an int.
            /// </summary>
            private global::System.Data.DataColumn columnPageName;

            private global::System.Data.DataColumn columnFieldName;

            private global::System.Data.DataColumn columnLast;

            private global::System.Data.DataColumn columnIncrement;

            /// <summary>
            /// Builds the empty NoSeries table; InitClass sets its key and length limits.
            /// </summary>
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public NoSeriesDataTable() {
                this.TableName = "NoSeries";
                this.BeginInit();
                this.InitClass();
                this.EndInit();
            }

            /// <summary>
            /// Copies settings as the other tables do, and a source table outside a DataSet throws
            /// here.
            /// </summary>
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            internal NoSeriesDataTable(global::System.Data.DataTable table) {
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
            public global::System.Data.DataColumn PageNameColumn {
                get {
                    return this.columnPageName;
                }
            }

            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public global::System.Data.DataColumn FieldNameColumn {
                get {
                    return this.columnFieldName;
                }
            }

            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public global::System.Data.DataColumn LastColumn {
                get {
                    return this.columnLast;
                }
            }

            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public global::System.Data.DataColumn IncrementColumn {
                get {
                    return this.columnIncrement;
                }
            }

            /// <summary>
            /// Includes rows that are still marked Deleted.
            /// </summary>
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public int Count {
                get {
                    return this.Rows.Count;
                }
            }

            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public NoSeriesRow this[int index] {
                get {
                    return ((NoSeriesRow)(this.Rows[index]));
                }
            }

            public event NoSeriesRowChangeEventHandler NoSeriesRowChanging;

            public event NoSeriesRowChangeEventHandler NoSeriesRowChanged;

            public event NoSeriesRowChangeEventHandler NoSeriesRowDeleting;

            public event NoSeriesRowChangeEventHandler NoSeriesRowDeleted;

            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public void AddNoSeriesRow(NoSeriesRow row) {
                this.Rows.Add(row);
            }

            /// <summary>
            /// Adds one row per page. Because only PageName is the key, a second row for the same
            /// PageName fails even with a different FieldName. AddNoSeriesRow("P", "A", "1", 1)
            /// followed by AddNoSeriesRow("P", "B", "1", 1) throws a ConstraintException. PageName,
            /// FieldName and Last accept at most 100 characters.
            /// </summary>
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public NoSeriesRow AddNoSeriesRow(string PageName, string FieldName, string Last, int Increment) {
                NoSeriesRow rowNoSeriesRow = ((NoSeriesRow)(this.NewRow()));
                rowNoSeriesRow.ItemArray = new object[] {
                        PageName,
                        FieldName,
                        Last,
                        Increment};
                this.Rows.Add(rowNoSeriesRow);
                return rowNoSeriesRow;
            }

            /// <summary>
            /// Looks the row up by PageName through the primary key and returns null when there is
            /// none.
            /// </summary>
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public NoSeriesRow FindByPageName(string PageName) {
                return ((NoSeriesRow)(this.Rows.Find(new object[] {
                            PageName})));
            }

            /// <summary>
            /// The copy keeps the PageName key, and InitVars rebinds the four column fields.
            /// </summary>
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public override global::System.Data.DataTable Clone() {
                NoSeriesDataTable cln = ((NoSeriesDataTable)(base.Clone()));
                cln.InitVars();
                return cln;
            }

            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            protected override global::System.Data.DataTable CreateInstance() {
                return new NoSeriesDataTable();
            }

            /// <summary>
            /// A column that is missing by name leaves its field null.
            /// </summary>
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            internal void InitVars() {
                this.columnPageName = base.Columns["PageName"];
                this.columnFieldName = base.Columns["FieldName"];
                this.columnLast = base.Columns["Last"];
                this.columnIncrement = base.Columns["Increment"];
            }

            /// <summary>
            /// Constraint1 on PageName with isPrimaryKey true is what lets FindByPageName work.
            /// Only PageName refuses DBNull. Increment has no limit and may stay DBNull in a row
            /// from NewNoSeriesRow.
            /// </summary>
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            private void InitClass() {
                this.columnPageName = new global::System.Data.DataColumn("PageName", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnPageName);
                this.columnFieldName = new global::System.Data.DataColumn("FieldName", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnFieldName);
                this.columnLast = new global::System.Data.DataColumn("Last", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnLast);
                this.columnIncrement = new global::System.Data.DataColumn("Increment", typeof(int), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnIncrement);
                this.Constraints.Add(new global::System.Data.UniqueConstraint("Constraint1", new global::System.Data.DataColumn[] {
                                this.columnPageName}, true));
                this.columnPageName.AllowDBNull = false;
                this.columnPageName.MaxLength = 100;
                this.columnFieldName.MaxLength = 100;
                this.columnLast.MaxLength = 100;
            }

            /// <summary>
            /// PageName must be set on this detached row before it is added.
            /// </summary>
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public NoSeriesRow NewNoSeriesRow() {
                return ((NoSeriesRow)(this.NewRow()));
            }

            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            protected override global::System.Data.DataRow NewRowFromBuilder(global::System.Data.DataRowBuilder builder) {
                return new NoSeriesRow(builder);
            }

            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            protected override global::System.Type GetRowType() {
                return typeof(NoSeriesRow);
            }

            /// <summary>
            /// NoSeriesRowChanged handlers see each change after the base RowChanged handlers.
            /// </summary>
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            protected override void OnRowChanged(global::System.Data.DataRowChangeEventArgs e) {
                base.OnRowChanged(e);
                if ((this.NoSeriesRowChanged != null)) {
                    this.NoSeriesRowChanged(this, new NoSeriesRowChangeEvent(((NoSeriesRow)(e.Row)), e.Action));
                }
            }

            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            protected override void OnRowChanging(global::System.Data.DataRowChangeEventArgs e) {
                base.OnRowChanging(e);
                if ((this.NoSeriesRowChanging != null)) {
                    this.NoSeriesRowChanging(this, new NoSeriesRowChangeEvent(((NoSeriesRow)(e.Row)), e.Action));
                }
            }

            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            protected override void OnRowDeleted(global::System.Data.DataRowChangeEventArgs e) {
                base.OnRowDeleted(e);
                if ((this.NoSeriesRowDeleted != null)) {
                    this.NoSeriesRowDeleted(this, new NoSeriesRowChangeEvent(((NoSeriesRow)(e.Row)), e.Action));
                }
            }

            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            protected override void OnRowDeleting(global::System.Data.DataRowChangeEventArgs e) {
                base.OnRowDeleting(e);
                if ((this.NoSeriesRowDeleting != null)) {
                    this.NoSeriesRowDeleting(this, new NoSeriesRowChangeEvent(((NoSeriesRow)(e.Row)), e.Action));
                }
            }

            /// <summary>
            /// Acts as a Delete followed by AcceptChanges for this row.
            /// </summary>
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public void RemoveNoSeriesRow(NoSeriesRow row) {
                this.Rows.Remove(row);
            }
        }

        public partial class FlowFilterDataTable : global::System.Data.TypedTableBase<FlowFilterRow> {

            /// <summary>
            /// FlowFilter is keyed by PageName and FieldName together. It stores RealValue,
            /// VisibleValue, a Modified flag and a long ModifiedTime.
            /// </summary>
            private global::System.Data.DataColumn columnPageName;

            private global::System.Data.DataColumn columnFieldName;

            private global::System.Data.DataColumn columnRealValue;

            private global::System.Data.DataColumn columnVisibleValue;

            private global::System.Data.DataColumn columnModified;

            private global::System.Data.DataColumn columnModifiedTime;

            /// <summary>
            /// Builds the empty FlowFilter table with its two-column key.
            /// </summary>
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public FlowFilterDataTable() {
                this.TableName = "FlowFilter";
                this.BeginInit();
                this.InitClass();
                this.EndInit();
            }

            /// <summary>
            /// Copies table settings from a source that must have a DataSet. Case, locale and
            /// namespace are copied only where they differ from it.
            /// </summary>
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            internal FlowFilterDataTable(global::System.Data.DataTable table) {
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
            public global::System.Data.DataColumn PageNameColumn {
                get {
                    return this.columnPageName;
                }
            }

            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public global::System.Data.DataColumn FieldNameColumn {
                get {
                    return this.columnFieldName;
                }
            }

            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public global::System.Data.DataColumn RealValueColumn {
                get {
                    return this.columnRealValue;
                }
            }

            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public global::System.Data.DataColumn VisibleValueColumn {
                get {
                    return this.columnVisibleValue;
                }
            }

            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public global::System.Data.DataColumn ModifiedColumn {
                get {
                    return this.columnModified;
                }
            }

            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public global::System.Data.DataColumn ModifiedTimeColumn {
                get {
                    return this.columnModifiedTime;
                }
            }

            /// <summary>
            /// Rows still marked Deleted are counted.
            /// </summary>
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public int Count {
                get {
                    return this.Rows.Count;
                }
            }

            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public FlowFilterRow this[int index] {
                get {
                    return ((FlowFilterRow)(this.Rows[index]));
                }
            }

            public event FlowFilterRowChangeEventHandler FlowFilterRowChanging;

            public event FlowFilterRowChangeEventHandler FlowFilterRowChanged;

            public event FlowFilterRowChangeEventHandler FlowFilterRowDeleting;

            public event FlowFilterRowChangeEventHandler FlowFilterRowDeleted;

            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public void AddFlowFilterRow(FlowFilterRow row) {
                this.Rows.Add(row);
            }

            /// <summary>
            /// Adds a row with the six values in InitClass order. The PageName and FieldName pair
            /// must be new: ("P", "A") and ("P", "B") can coexist, but a second ("P", "A") throws a
            /// ConstraintException. Key names are limited to 100 characters, and RealValue and
            /// VisibleValue to 200.
            /// </summary>
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public FlowFilterRow AddFlowFilterRow(string PageName, string FieldName, string RealValue, string VisibleValue, bool Modified, long ModifiedTime) {
                FlowFilterRow rowFlowFilterRow = ((FlowFilterRow)(this.NewRow()));
                rowFlowFilterRow.ItemArray = new object[] {
                        PageName,
                        FieldName,
                        RealValue,
                        VisibleValue,
                        Modified,
                        ModifiedTime};
                this.Rows.Add(rowFlowFilterRow);
                return rowFlowFilterRow;
            }

            /// <summary>
            /// Passes PageName first and FieldName second, the order of Constraint1's columns. It
            /// returns null when the pair is not present.
            /// </summary>
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public FlowFilterRow FindByPageNameFieldName(string PageName, string FieldName) {
                return ((FlowFilterRow)(this.Rows.Find(new object[] {
                            PageName,
                            FieldName})));
            }

            /// <summary>
            /// InitVars rebinds the copy's six column fields after base.Clone.
            /// </summary>
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public override global::System.Data.DataTable Clone() {
                FlowFilterDataTable cln = ((FlowFilterDataTable)(base.Clone()));
                cln.InitVars();
                return cln;
            }

            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            protected override global::System.Data.DataTable CreateInstance() {
                return new FlowFilterDataTable();
            }

            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            internal void InitVars() {
                this.columnPageName = base.Columns["PageName"];
                this.columnFieldName = base.Columns["FieldName"];
                this.columnRealValue = base.Columns["RealValue"];
                this.columnVisibleValue = base.Columns["VisibleValue"];
                this.columnModified = base.Columns["Modified"];
                this.columnModifiedTime = base.Columns["ModifiedTime"];
            }

            /// <summary>
            /// Constraint1 makes PageName plus FieldName the primary key, and both of these columns
            /// refuse DBNull. Modified and ModifiedTime have no limits and stay DBNull in a row
            /// from NewFlowFilterRow until they are set.
            /// </summary>
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            private void InitClass() {
                this.columnPageName = new global::System.Data.DataColumn("PageName", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnPageName);
                this.columnFieldName = new global::System.Data.DataColumn("FieldName", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnFieldName);
                this.columnRealValue = new global::System.Data.DataColumn("RealValue", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnRealValue);
                this.columnVisibleValue = new global::System.Data.DataColumn("VisibleValue", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnVisibleValue);
                this.columnModified = new global::System.Data.DataColumn("Modified", typeof(bool), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnModified);
                this.columnModifiedTime = new global::System.Data.DataColumn("ModifiedTime", typeof(long), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnModifiedTime);
                this.Constraints.Add(new global::System.Data.UniqueConstraint("Constraint1", new global::System.Data.DataColumn[] {
                                this.columnPageName,
                                this.columnFieldName}, true));
                this.columnPageName.AllowDBNull = false;
                this.columnFieldName.AllowDBNull = false;
                this.columnPageName.MaxLength = 100;
                this.columnFieldName.MaxLength = 100;
                this.columnRealValue.MaxLength = 200;
                this.columnVisibleValue.MaxLength = 200;
            }

            /// <summary>
            /// Both key columns refuse DBNull, so PageName and FieldName must be set on the
            /// detached row before it is added.
            /// </summary>
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public FlowFilterRow NewFlowFilterRow() {
                return ((FlowFilterRow)(this.NewRow()));
            }

            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            protected override global::System.Data.DataRow NewRowFromBuilder(global::System.Data.DataRowBuilder builder) {
                return new FlowFilterRow(builder);
            }

            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            protected override global::System.Type GetRowType() {
                return typeof(FlowFilterRow);
            }

            /// <summary>
            /// FlowFilterRowChanged is raised after the base event, with the same row and action.
            /// </summary>
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            protected override void OnRowChanged(global::System.Data.DataRowChangeEventArgs e) {
                base.OnRowChanged(e);
                if ((this.FlowFilterRowChanged != null)) {
                    this.FlowFilterRowChanged(this, new FlowFilterRowChangeEvent(((FlowFilterRow)(e.Row)), e.Action));
                }
            }

            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            protected override void OnRowChanging(global::System.Data.DataRowChangeEventArgs e) {
                base.OnRowChanging(e);
                if ((this.FlowFilterRowChanging != null)) {
                    this.FlowFilterRowChanging(this, new FlowFilterRowChangeEvent(((FlowFilterRow)(e.Row)), e.Action));
                }
            }

            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            protected override void OnRowDeleted(global::System.Data.DataRowChangeEventArgs e) {
                base.OnRowDeleted(e);
                if ((this.FlowFilterRowDeleted != null)) {
                    this.FlowFilterRowDeleted(this, new FlowFilterRowChangeEvent(((FlowFilterRow)(e.Row)), e.Action));
                }
            }

            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            protected override void OnRowDeleting(global::System.Data.DataRowChangeEventArgs e) {
                base.OnRowDeleting(e);
                if ((this.FlowFilterRowDeleting != null)) {
                    this.FlowFilterRowDeleting(this, new FlowFilterRowChangeEvent(((FlowFilterRow)(e.Row)), e.Action));
                }
            }

            /// <summary>
            /// Removing a row frees its PageName and FieldName pair for reuse.
            /// </summary>
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public void RemoveFlowFilterRow(FlowFilterRow row) {
                this.Rows.Remove(row);
            }
        }

        public partial class RelationDataTable : global::System.Data.TypedTableBase<RelationRow> {

            /// <summary>
            /// These accessors return the column fields that InitClass and InitVars set.
            /// </summary>
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public global::System.Data.DataColumn Relation_NoColumn {
                get {
                    return this.columnRelation_No;
                }
            }

            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public global::System.Data.DataColumn RelatedPageNameColumn {
                get {
                    return this.columnRelatedPageName;
                }
            }

            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public global::System.Data.DataColumn RelatedPgCodeFldNameColumn {
                get {
                    return this.columnRelatedPgCodeFldName;
                }
            }

            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public global::System.Data.DataColumn RelatedPgDescFldNameColumn {
                get {
                    return this.columnRelatedPgDescFldName;
                }
            }

            /// <summary>
            /// Counts every row in Rows, including deleted ones not yet accepted.
            /// </summary>
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public int Count {
                get {
                    return this.Rows.Count;
                }
            }

            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public RelationRow this[int index] {
                get {
                    return ((RelationRow)(this.Rows[index]));
                }
            }

            /// <summary>
            /// Unlike the other tables, Relation's events have explicit accessors backed by private
            /// handler fields. MethodImplOptions.Synchronized makes each add and remove lock the
            /// table instance, so handlers subscribed from different threads are not lost.
            /// </summary>
            public event RelationRowChangeEventHandler RelationRowChanging {
                [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
                add {
                    this.relationRowChangingHandler += value;
                }
                [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
                remove {
                    this.relationRowChangingHandler -= value;
                }
            }

            public event RelationRowChangeEventHandler RelationRowChanged {
                [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
                add {
                    this.relationRowChangedHandler += value;
                }
                [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
                remove {
                    this.relationRowChangedHandler -= value;
                }
            }

            public event RelationRowChangeEventHandler RelationRowDeleting {
                [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
                add {
                    this.relationRowDeletingHandler += value;
                }
                [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
                remove {
                    this.relationRowDeletingHandler -= value;
                }
            }

            public event RelationRowChangeEventHandler RelationRowDeleted {
                [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
                add {
                    this.relationRowDeletedHandler += value;
                }
                [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
                remove {
                    this.relationRowDeletedHandler -= value;
                }
            }

            /// <summary>
            /// Adds a row made by NewRelationRow; a row of another table is refused.
            /// </summary>
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public void AddRelationRow(RelationRow row) {
                this.Rows.Add(row);
            }

            /// <summary>
            /// The six values fill ItemArray in InitClass order. AddRelationRow("P", "F", 5, "R",
            /// "C", "D") stores R in RelatedPageName, C in RelatedPgCodeFldName and D in
            /// RelatedPgDescFldName. There is no key, so repeated rows are accepted.
            /// </summary>
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public RelationRow AddRelationRow(string PageName, string FieldName, int Relation_No, string RelatedPageName, string RelatedPgCodeFldName, string RelatedPgDescFldName) {
                RelationRow rowRelationRow = ((RelationRow)(this.NewRow()));
                rowRelationRow.ItemArray = new object[] {
                        PageName,
                        FieldName,
                        Relation_No,
                        RelatedPageName,
                        RelatedPgCodeFldName,
                        RelatedPgDescFldName};
                this.Rows.Add(rowRelationRow);
                return rowRelationRow;
            }

            /// <summary>
            /// InitVars rebinds the six column fields to the copy's columns after base.Clone.
            /// </summary>
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public override global::System.Data.DataTable Clone() {
                RelationDataTable cln = ((RelationDataTable)(base.Clone()));
                cln.InitVars();
                return cln;
            }

            /// <summary>
            /// Base DataTable copying gets a RelationDataTable through this override.
            /// </summary>
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            protected override global::System.Data.DataTable CreateInstance() {
                return new RelationDataTable();
            }

            /// <summary>
            /// Looks up all six columns by name, so a missing name leaves its field null.
            /// </summary>
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            internal void InitVars() {
                this.columnPageName = base.Columns["PageName"];
                this.columnFieldName = base.Columns["FieldName"];
                this.columnRelation_No = base.Columns["Relation_No"];
                this.columnRelatedPageName = base.Columns["RelatedPageName"];
                this.columnRelatedPgCodeFldName = base.Columns["RelatedPgCodeFldName"];
                this.columnRelatedPgDescFldName = base.Columns["RelatedPgDescFldName"];
            }

            /// <summary>
            /// Defines six columns with no key, constraint or length limit. Rows.Find cannot be
            /// used on this table, so no FindBy method is offered.
            /// </summary>
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            private void InitClass() {
                this.columnPageName = new global::System.Data.DataColumn("PageName", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnPageName);
                this.columnFieldName = new global::System.Data.DataColumn("FieldName", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnFieldName);
                this.columnRelation_No = new global::System.Data.DataColumn("Relation_No", typeof(int), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnRelation_No);
                this.columnRelatedPageName = new global::System.Data.DataColumn("RelatedPageName", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnRelatedPageName);
                this.columnRelatedPgCodeFldName = new global::System.Data.DataColumn("RelatedPgCodeFldName", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnRelatedPgCodeFldName);
                this.columnRelatedPgDescFldName = new global::System.Data.DataColumn("RelatedPgDescFldName", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnRelatedPgDescFldName);
            }

            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public RelationRow NewRelationRow() {
                return ((RelationRow)(this.NewRow()));
            }

            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            protected override global::System.Data.DataRow NewRowFromBuilder(global::System.Data.DataRowBuilder builder) {
                return new RelationRow(builder);
            }

            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            protected override global::System.Type GetRowType() {
                return typeof(RelationRow);
            }

            /// <summary>
            /// After raising the base RowChanged event, this reads relationRowChangedHandler
            /// directly, the field that the RelationRowChanged accessors update.
            /// </summary>
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            protected override void OnRowChanged(global::System.Data.DataRowChangeEventArgs e) {
                base.OnRowChanged(e);
                if ((this.relationRowChangedHandler != null)) {
                    this.relationRowChangedHandler(this, new RelationRowChangeEvent(((RelationRow)(e.Row)), e.Action));
                }
            }

            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            protected override void OnRowChanging(global::System.Data.DataRowChangeEventArgs e) {
                base.OnRowChanging(e);
                if ((this.relationRowChangingHandler != null)) {
                    this.relationRowChangingHandler(this, new RelationRowChangeEvent(((RelationRow)(e.Row)), e.Action));
                }
            }

            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            protected override void OnRowDeleted(global::System.Data.DataRowChangeEventArgs e) {
                base.OnRowDeleted(e);
                if ((this.relationRowDeletedHandler != null)) {
                    this.relationRowDeletedHandler(this, new RelationRowChangeEvent(((RelationRow)(e.Row)), e.Action));
                }
            }

            /// <summary>
            /// RelationRowDeleting handlers run after the base RowDeleting handlers, before the row
            /// is removed.
            /// </summary>
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            protected override void OnRowDeleting(global::System.Data.DataRowChangeEventArgs e) {
                base.OnRowDeleting(e);
                if ((this.relationRowDeletingHandler != null)) {
                    this.relationRowDeletingHandler(this, new RelationRowChangeEvent(((RelationRow)(e.Row)), e.Action));
                }
            }

            /// <summary>
            /// Rows.Remove deletes the row and accepts that deletion at once.
            /// </summary>
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public void RemoveRelationRow(RelationRow row) {
                this.Rows.Remove(row);
            }
        }
    }
}

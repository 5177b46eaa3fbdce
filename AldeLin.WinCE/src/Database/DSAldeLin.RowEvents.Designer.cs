#pragma warning disable 1591

namespace AldeLin.Database {
    
    
    /// <summary>
    ///Represents a strongly typed in-memory cache of data.
    ///</summary>
    public partial class DSAldeLin : global::System.Data.DataSet {
        
        /// <summary>
        ///Represents strongly named DataRow class.
        ///</summary>
        public class UserKeySelectionRow : global::System.Data.DataRow {
            
            private UserKeySelectionDataTable tableUserKeySelection;

            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            internal UserKeySelectionRow(global::System.Data.DataRowBuilder rb) : 
                    base(rb) {
                this.tableUserKeySelection = ((UserKeySelectionDataTable)(this.Table));
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public int PageNo {
                get {
                    return ((int)(this[this.tableUserKeySelection.PageNoColumn]));
                }
                set {
                    this[this.tableUserKeySelection.PageNoColumn] = value;
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public int KeyNo {
                get {
                    try {
                        return ((int)(this[this.tableUserKeySelection.KeyNoColumn]));
                    }
                    catch (global::System.InvalidCastException e) {
                        throw new global::System.Data.StrongTypingException("The value for column \'KeyNo\' in table \'UserKeySelection\' is DBNull.", e);
                    }
                }
                set {
                    this[this.tableUserKeySelection.KeyNoColumn] = value;
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public bool Ascending {
                get {
                    try {
                        return ((bool)(this[this.tableUserKeySelection.AscendingColumn]));
                    }
                    catch (global::System.InvalidCastException e) {
                        throw new global::System.Data.StrongTypingException("The value for column \'Ascending\' in table \'UserKeySelection\' is DBNull.", e);
                    }
                }
                set {
                    this[this.tableUserKeySelection.AscendingColumn] = value;
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public int Status {
                get {
                    try {
                        return ((int)(this[this.tableUserKeySelection.StatusColumn]));
                    }
                    catch (global::System.InvalidCastException e) {
                        throw new global::System.Data.StrongTypingException("The value for column \'Status\' in table \'UserKeySelection\' is DBNull.", e);
                    }
                }
                set {
                    this[this.tableUserKeySelection.StatusColumn] = value;
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public long ModifiedTime {
                get {
                    try {
                        return ((long)(this[this.tableUserKeySelection.ModifiedTimeColumn]));
                    }
                    catch (global::System.InvalidCastException e) {
                        throw new global::System.Data.StrongTypingException("The value for column \'ModifiedTime\' in table \'UserKeySelection\' is DBNull.", e);
                    }
                }
                set {
                    this[this.tableUserKeySelection.ModifiedTimeColumn] = value;
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public string CustomerNo {
                get {
                    return ((string)(this[this.tableUserKeySelection.CustomerNoColumn]));
                }
                set {
                    this[this.tableUserKeySelection.CustomerNoColumn] = value;
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public bool IsKeyNoNull() {
                return this.IsNull(this.tableUserKeySelection.KeyNoColumn);
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public void SetKeyNoNull() {
                this[this.tableUserKeySelection.KeyNoColumn] = global::System.Convert.DBNull;
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public bool IsAscendingNull() {
                return this.IsNull(this.tableUserKeySelection.AscendingColumn);
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public void SetAscendingNull() {
                this[this.tableUserKeySelection.AscendingColumn] = global::System.Convert.DBNull;
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public bool IsStatusNull() {
                return this.IsNull(this.tableUserKeySelection.StatusColumn);
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public void SetStatusNull() {
                this[this.tableUserKeySelection.StatusColumn] = global::System.Convert.DBNull;
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public bool IsModifiedTimeNull() {
                return this.IsNull(this.tableUserKeySelection.ModifiedTimeColumn);
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public void SetModifiedTimeNull() {
                this[this.tableUserKeySelection.ModifiedTimeColumn] = global::System.Convert.DBNull;
            }
        }
        
        /// <summary>
        ///Represents strongly named DataRow class.
        ///</summary>
        public class NoSeriesRow : global::System.Data.DataRow {
            
            private NoSeriesDataTable tableNoSeries;

            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            internal NoSeriesRow(global::System.Data.DataRowBuilder rb) : 
                    base(rb) {
                this.tableNoSeries = ((NoSeriesDataTable)(this.Table));
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public string PageName {
                get {
                    return ((string)(this[this.tableNoSeries.PageNameColumn]));
                }
                set {
                    this[this.tableNoSeries.PageNameColumn] = value;
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public string FieldName {
                get {
                    return ((string)(this[this.tableNoSeries.FieldNameColumn]));
                }
                set {
                    this[this.tableNoSeries.FieldNameColumn] = value;
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public string Last {
                get {
                    return ((string)(this[this.tableNoSeries.LastColumn]));
                }
                set {
                    this[this.tableNoSeries.LastColumn] = value;
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public int Increment {
                get {
                    return ((int)(this[this.tableNoSeries.IncrementColumn]));
                }
                set {
                    this[this.tableNoSeries.IncrementColumn] = value;
                }
            }
        }
        
        /// <summary>
        ///Represents strongly named DataRow class.
        ///</summary>
        public class FlowFilterRow : global::System.Data.DataRow {
            
            private FlowFilterDataTable tableFlowFilter;

            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            internal FlowFilterRow(global::System.Data.DataRowBuilder rb) : 
                    base(rb) {
                this.tableFlowFilter = ((FlowFilterDataTable)(this.Table));
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public string PageName {
                get {
                    return ((string)(this[this.tableFlowFilter.PageNameColumn]));
                }
                set {
                    this[this.tableFlowFilter.PageNameColumn] = value;
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public string FieldName {
                get {
                    return ((string)(this[this.tableFlowFilter.FieldNameColumn]));
                }
                set {
                    this[this.tableFlowFilter.FieldNameColumn] = value;
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public string RealValue {
                get {
                    try {
                        return ((string)(this[this.tableFlowFilter.RealValueColumn]));
                    }
                    catch (global::System.InvalidCastException e) {
                        throw new global::System.Data.StrongTypingException("The value for column \'RealValue\' in table \'FlowFilter\' is DBNull.", e);
                    }
                }
                set {
                    this[this.tableFlowFilter.RealValueColumn] = value;
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public bool Modified {
                get {
                    try {
                        return ((bool)(this[this.tableFlowFilter.ModifiedColumn]));
                    }
                    catch (global::System.InvalidCastException e) {
                        throw new global::System.Data.StrongTypingException("The value for column \'Modified\' in table \'FlowFilter\' is DBNull.", e);
                    }
                }
                set {
                    this[this.tableFlowFilter.ModifiedColumn] = value;
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public string VisibleValue {
                get {
                    try {
                        return ((string)(this[this.tableFlowFilter.VisibleValueColumn]));
                    }
                    catch (global::System.InvalidCastException e) {
                        throw new global::System.Data.StrongTypingException("The value for column \'VisibleValue\' in table \'FlowFilter\' is DBNull.", e);
                    }
                }
                set {
                    this[this.tableFlowFilter.VisibleValueColumn] = value;
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public long ModifiedTime {
                get {
                    try {
                        return ((long)(this[this.tableFlowFilter.ModifiedTimeColumn]));
                    }
                    catch (global::System.InvalidCastException e) {
                        throw new global::System.Data.StrongTypingException("The value for column \'ModifiedTime\' in table \'FlowFilter\' is DBNull.", e);
                    }
                }
                set {
                    this[this.tableFlowFilter.ModifiedTimeColumn] = value;
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public bool IsRealValueNull() {
                return this.IsNull(this.tableFlowFilter.RealValueColumn);
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public void SetRealValueNull() {
                this[this.tableFlowFilter.RealValueColumn] = global::System.Convert.DBNull;
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public bool IsModifiedNull() {
                return this.IsNull(this.tableFlowFilter.ModifiedColumn);
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public void SetModifiedNull() {
                this[this.tableFlowFilter.ModifiedColumn] = global::System.Convert.DBNull;
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public bool IsVisibleValueNull() {
                return this.IsNull(this.tableFlowFilter.VisibleValueColumn);
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public void SetVisibleValueNull() {
                this[this.tableFlowFilter.VisibleValueColumn] = global::System.Convert.DBNull;
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public bool IsModifiedTimeNull() {
                return this.IsNull(this.tableFlowFilter.ModifiedTimeColumn);
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public void SetModifiedTimeNull() {
                this[this.tableFlowFilter.ModifiedTimeColumn] = global::System.Convert.DBNull;
            }
        }
        
        /// <summary>
        ///Row event argument class
        ///</summary>
        public class UserKeySelectionRowChangeEvent : global::System.EventArgs {
            
            private UserKeySelectionRow eventRow;

            private global::System.Data.DataRowAction eventAction;

            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public UserKeySelectionRowChangeEvent(UserKeySelectionRow row, global::System.Data.DataRowAction action) {
                this.eventRow = row;
                this.eventAction = action;
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public UserKeySelectionRow Row {
                get {
                    return this.eventRow;
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public global::System.Data.DataRowAction Action {
                get {
                    return this.eventAction;
                }
            }
        }
        
        /// <summary>
        ///Row event argument class
        ///</summary>
        public class NoSeriesRowChangeEvent : global::System.EventArgs {
            
            private NoSeriesRow eventRow;

            private global::System.Data.DataRowAction eventAction;

            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public NoSeriesRowChangeEvent(NoSeriesRow row, global::System.Data.DataRowAction action) {
                this.eventRow = row;
                this.eventAction = action;
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public NoSeriesRow Row {
                get {
                    return this.eventRow;
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public global::System.Data.DataRowAction Action {
                get {
                    return this.eventAction;
                }
            }
        }
        
        /// <summary>
        ///Row event argument class
        ///</summary>
        public class FlowFilterRowChangeEvent : global::System.EventArgs {
            
            private FlowFilterRow eventRow;

            private global::System.Data.DataRowAction eventAction;

            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public FlowFilterRowChangeEvent(FlowFilterRow row, global::System.Data.DataRowAction action) {
                this.eventRow = row;
                this.eventAction = action;
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public FlowFilterRow Row {
                get {
                    return this.eventRow;
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public global::System.Data.DataRowAction Action {
                get {
                    return this.eventAction;
                }
            }
        }
        
        /// <summary>
        ///Row event argument class
        ///</summary>
        public class PageRowChangeEvent : global::System.EventArgs {
            
            private PageRow eventRow;

            private global::System.Data.DataRowAction eventAction;

            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public PageRowChangeEvent(PageRow row, global::System.Data.DataRowAction action) {
                this.eventRow = row;
                this.eventAction = action;
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public PageRow Row {
                get {
                    return this.eventRow;
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public global::System.Data.DataRowAction Action {
                get {
                    return this.eventAction;
                }
            }
        }
        
        /// <summary>
        ///Row event argument class
        ///</summary>
        public class FieldRowChangeEvent : global::System.EventArgs {
            
            private FieldRow eventRow;

            private global::System.Data.DataRowAction eventAction;

            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public FieldRowChangeEvent(FieldRow row, global::System.Data.DataRowAction action) {
                this.eventRow = row;
                this.eventAction = action;
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public FieldRow Row {
                get {
                    return this.eventRow;
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public global::System.Data.DataRowAction Action {
                get {
                    return this.eventAction;
                }
            }
        }
        
        /// <summary>
        ///Row event argument class
        ///</summary>
        public class RelationRowChangeEvent : global::System.EventArgs {
            
            private RelationRow eventRow;

            private global::System.Data.DataRowAction eventAction;

            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public RelationRowChangeEvent(RelationRow row, global::System.Data.DataRowAction action) {
                this.eventRow = row;
                this.eventAction = action;
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public RelationRow Row {
                get {
                    return this.eventRow;
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public global::System.Data.DataRowAction Action {
                get {
                    return this.eventAction;
                }
            }
        }
        
        /// <summary>
        ///Row event argument class
        ///</summary>
        public class ConditionRowChangeEvent : global::System.EventArgs {
            
            private ConditionRow eventRow;

            private global::System.Data.DataRowAction eventAction;

            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public ConditionRowChangeEvent(ConditionRow row, global::System.Data.DataRowAction action) {
                this.eventRow = row;
                this.eventAction = action;
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public ConditionRow Row {
                get {
                    return this.eventRow;
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public global::System.Data.DataRowAction Action {
                get {
                    return this.eventAction;
                }
            }
        }
        
        /// <summary>
        ///Row event argument class
        ///</summary>
        public class OperationRowChangeEvent : global::System.EventArgs {
            
            private OperationRow eventRow;

            private global::System.Data.DataRowAction eventAction;

            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public OperationRowChangeEvent(OperationRow row, global::System.Data.DataRowAction action) {
                this.eventRow = row;
                this.eventAction = action;
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public OperationRow Row {
                get {
                    return this.eventRow;
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public global::System.Data.DataRowAction Action {
                get {
                    return this.eventAction;
                }
            }
        }
        
        /// <summary>
        ///Row event argument class
        ///</summary>
        public class FilterRowChangeEvent : global::System.EventArgs {
            
            private FilterRow eventRow;

            private global::System.Data.DataRowAction eventAction;

            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public FilterRowChangeEvent(FilterRow row, global::System.Data.DataRowAction action) {
                this.eventRow = row;
                this.eventAction = action;
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public FilterRow Row {
                get {
                    return this.eventRow;
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public global::System.Data.DataRowAction Action {
                get {
                    return this.eventAction;
                }
            }
        }
        
        /// <summary>
        ///Row event argument class
        ///</summary>
        public class UserInfoRowChangeEvent : global::System.EventArgs {
            
            private UserInfoRow eventRow;

            private global::System.Data.DataRowAction eventAction;

            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public UserInfoRowChangeEvent(UserInfoRow row, global::System.Data.DataRowAction action) {
                this.eventRow = row;
                this.eventAction = action;
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public UserInfoRow Row {
                get {
                    return this.eventRow;
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public global::System.Data.DataRowAction Action {
                get {
                    return this.eventAction;
                }
            }
        }
        
        /// <summary>
        ///Row event argument class
        ///</summary>
        public class ExchangeRateRowChangeEvent : global::System.EventArgs {
            
            private ExchangeRateRow eventRow;

            private global::System.Data.DataRowAction eventAction;

            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public ExchangeRateRowChangeEvent(ExchangeRateRow row, global::System.Data.DataRowAction action) {
                this.eventRow = row;
                this.eventAction = action;
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public ExchangeRateRow Row {
                get {
                    return this.eventRow;
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public global::System.Data.DataRowAction Action {
                get {
                    return this.eventAction;
                }
            }
        }
        
        /// <summary>
        ///Represents the method that will handle the <see cref="PageRowChanging"/> event.
        ///</summary>
        public delegate void PageRowChangeEventHandler(object sender, PageRowChangeEvent e);
        
        /// <summary>
        ///Represents the method that will handle the <see cref="FieldRowChanging"/> event.
        ///</summary>
        public delegate void FieldRowChangeEventHandler(object sender, FieldRowChangeEvent e);
        
        /// <summary>
        ///Represents the method that will handle the <see cref="RelationRowChanging"/> event.
        ///</summary>
        public delegate void RelationRowChangeEventHandler(object sender, RelationRowChangeEvent e);
        
        /// <summary>
        ///Represents the method that will handle the <see cref="ConditionRowChanging"/> event.
        ///</summary>
        public delegate void ConditionRowChangeEventHandler(object sender, ConditionRowChangeEvent e);
        
        /// <summary>
        ///Represents the method that will handle the <see cref="OperationRowChanging"/> event.
        ///</summary>
        public delegate void OperationRowChangeEventHandler(object sender, OperationRowChangeEvent e);
        
        /// <summary>
        ///Represents the method that will handle the <see cref="FilterRowChanging"/> event.
        ///</summary>
        public delegate void FilterRowChangeEventHandler(object sender, FilterRowChangeEvent e);
        
        /// <summary>
        ///Represents the method that will handle the <see cref="UserInfoRowChanging"/> event.
        ///</summary>
        public delegate void UserInfoRowChangeEventHandler(object sender, UserInfoRowChangeEvent e);
        
        /// <summary>
        ///Represents the method that will handle the <see cref="ExchangeRateRowChanging"/> event.
        ///</summary>
        public delegate void ExchangeRateRowChangeEventHandler(object sender, ExchangeRateRowChangeEvent e);
        
        /// <summary>
        ///Represents the method that will handle the <see cref="UserKeySelectionRowChanging"/> event.
        ///</summary>
        public delegate void UserKeySelectionRowChangeEventHandler(object sender, UserKeySelectionRowChangeEvent e);
        
        /// <summary>
        ///Represents the method that will handle the <see cref="NoSeriesRowChanging"/> event.
        ///</summary>
        public delegate void NoSeriesRowChangeEventHandler(object sender, NoSeriesRowChangeEvent e);
        
        /// <summary>
        ///Represents the method that will handle the <see cref="FlowFilterRowChanging"/> event.
        ///</summary>
        public delegate void FlowFilterRowChangeEventHandler(object sender, FlowFilterRowChangeEvent e);
    }
}

#pragma warning restore 1591

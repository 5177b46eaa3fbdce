namespace AldeLin.Database {
    using System;
    
    
    /// <summary>
    ///Represents a strongly typed in-memory cache of data.
    ///</summary>
    public partial class DSAldeLin : global::System.Data.DataSet {
        /// <summary>
        ///Represents strongly named DataRow class.
        ///</summary>
        public partial class FieldRow : global::System.Data.DataRow {
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public void SetFieldClassNull() {
                this[this.tableField.FieldClassColumn] = global::System.Convert.DBNull;
            }

            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public bool IsFilterTypeNull() {
                return this.IsNull(this.tableField.FilterTypeColumn);
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public void SetFilterTypeNull() {
                this[this.tableField.FilterTypeColumn] = global::System.Convert.DBNull;
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public bool IsKey_FieldNull() {
                return this.IsNull(this.tableField.Key_FieldColumn);
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public void SetKey_FieldNull() {
                this[this.tableField.Key_FieldColumn] = global::System.Convert.DBNull;
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public bool IsDisplayInMenuNull() {
                return this.IsNull(this.tableField.DisplayInMenuColumn);
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public void SetDisplayInMenuNull() {
                this[this.tableField.DisplayInMenuColumn] = global::System.Convert.DBNull;
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public bool IsEditableNull() {
                return this.IsNull(this.tableField.EditableColumn);
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public void SetEditableNull() {
                this[this.tableField.EditableColumn] = global::System.Convert.DBNull;
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public bool IsVisibleNull() {
                return this.IsNull(this.tableField.VisibleColumn);
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public void SetVisibleNull() {
                this[this.tableField.VisibleColumn] = global::System.Convert.DBNull;
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public bool IsFunction_NameNull() {
                return this.IsNull(this.tableField.Function_NameColumn);
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public void SetFunction_NameNull() {
                this[this.tableField.Function_NameColumn] = global::System.Convert.DBNull;
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public bool IsRequired_for_InsertNull() {
                return this.IsNull(this.tableField.Required_for_InsertColumn);
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public void SetRequired_for_InsertNull() {
                this[this.tableField.Required_for_InsertColumn] = global::System.Convert.DBNull;
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public bool IsCategoryLocalizedNameNull() {
                return this.IsNull(this.tableField.CategoryLocalizedNameColumn);
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public void SetCategoryLocalizedNameNull() {
                this[this.tableField.CategoryLocalizedNameColumn] = global::System.Convert.DBNull;
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public bool IsField_NoNull() {
                return this.IsNull(this.tableField.Field_NoColumn);
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public void SetField_NoNull() {
                this[this.tableField.Field_NoColumn] = global::System.Convert.DBNull;
            }
        }
        
        /// <summary>
        ///Represents strongly named DataRow class.
        ///</summary>
        public class RelationRow : global::System.Data.DataRow {
            private RelationDataTable tableRelation;
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            internal RelationRow(global::System.Data.DataRowBuilder rb) : 
                    base(rb) {
                this.tableRelation = ((RelationDataTable)(this.Table));
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public string PageName {
                get {
                    try {
                        return ((string)(this[this.tableRelation.PageNameColumn]));
                    }
                    catch (global::System.InvalidCastException e) {
                        throw new global::System.Data.StrongTypingException("The value for column \'PageName\' in table \'Relation\' is DBNull.", e);
                    }
                }
                set {
                    this[this.tableRelation.PageNameColumn] = value;
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public string FieldName {
                get {
                    try {
                        return ((string)(this[this.tableRelation.FieldNameColumn]));
                    }
                    catch (global::System.InvalidCastException e) {
                        throw new global::System.Data.StrongTypingException("The value for column \'FieldName\' in table \'Relation\' is DBNull.", e);
                    }
                }
                set {
                    this[this.tableRelation.FieldNameColumn] = value;
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public int Relation_No {
                get {
                    try {
                        return ((int)(this[this.tableRelation.Relation_NoColumn]));
                    }
                    catch (global::System.InvalidCastException e) {
                        throw new global::System.Data.StrongTypingException("The value for column \'Relation_No\' in table \'Relation\' is DBNull.", e);
                    }
                }
                set {
                    this[this.tableRelation.Relation_NoColumn] = value;
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public string RelatedPageName {
                get {
                    try {
                        return ((string)(this[this.tableRelation.RelatedPageNameColumn]));
                    }
                    catch (global::System.InvalidCastException e) {
                        throw new global::System.Data.StrongTypingException("The value for column \'RelatedPageName\' in table \'Relation\' is DBNull.", e);
                    }
                }
                set {
                    this[this.tableRelation.RelatedPageNameColumn] = value;
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public string RelatedPgCodeFldName {
                get {
                    try {
                        return ((string)(this[this.tableRelation.RelatedPgCodeFldNameColumn]));
                    }
                    catch (global::System.InvalidCastException e) {
                        throw new global::System.Data.StrongTypingException("The value for column \'RelatedPgCodeFldName\' in table \'Relation\' is DBNull.", e);
                    }
                }
                set {
                    this[this.tableRelation.RelatedPgCodeFldNameColumn] = value;
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public string RelatedPgDescFldName {
                get {
                    try {
                        return ((string)(this[this.tableRelation.RelatedPgDescFldNameColumn]));
                    }
                    catch (global::System.InvalidCastException e) {
                        throw new global::System.Data.StrongTypingException("The value for column \'RelatedPgDescFldName\' in table \'Relation\' is DBNull.", e);
                    }
                }
                set {
                    this[this.tableRelation.RelatedPgDescFldNameColumn] = value;
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public bool IsPageNameNull() {
                return this.IsNull(this.tableRelation.PageNameColumn);
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public void SetPageNameNull() {
                this[this.tableRelation.PageNameColumn] = global::System.Convert.DBNull;
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public bool IsFieldNameNull() {
                return this.IsNull(this.tableRelation.FieldNameColumn);
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public void SetFieldNameNull() {
                this[this.tableRelation.FieldNameColumn] = global::System.Convert.DBNull;
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public bool IsRelation_NoNull() {
                return this.IsNull(this.tableRelation.Relation_NoColumn);
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public void SetRelation_NoNull() {
                this[this.tableRelation.Relation_NoColumn] = global::System.Convert.DBNull;
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public bool IsRelatedPageNameNull() {
                return this.IsNull(this.tableRelation.RelatedPageNameColumn);
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public void SetRelatedPageNameNull() {
                this[this.tableRelation.RelatedPageNameColumn] = global::System.Convert.DBNull;
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public bool IsRelatedPgCodeFldNameNull() {
                return this.IsNull(this.tableRelation.RelatedPgCodeFldNameColumn);
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public void SetRelatedPgCodeFldNameNull() {
                this[this.tableRelation.RelatedPgCodeFldNameColumn] = global::System.Convert.DBNull;
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public bool IsRelatedPgDescFldNameNull() {
                return this.IsNull(this.tableRelation.RelatedPgDescFldNameColumn);
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public void SetRelatedPgDescFldNameNull() {
                this[this.tableRelation.RelatedPgDescFldNameColumn] = global::System.Convert.DBNull;
            }
        }
        
        /// <summary>
        ///Represents strongly named DataRow class.
        ///</summary>
        public class ConditionRow : global::System.Data.DataRow {
            private ConditionDataTable tableCondition;
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            internal ConditionRow(global::System.Data.DataRowBuilder rb) : 
                    base(rb) {
                this.tableCondition = ((ConditionDataTable)(this.Table));
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public string PageName {
                get {
                    try {
                        return ((string)(this[this.tableCondition.PageNameColumn]));
                    }
                    catch (global::System.InvalidCastException e) {
                        throw new global::System.Data.StrongTypingException("The value for column \'PageName\' in table \'Condition\' is DBNull.", e);
                    }
                }
                set {
                    this[this.tableCondition.PageNameColumn] = value;
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public string FieldName {
                get {
                    try {
                        return ((string)(this[this.tableCondition.FieldNameColumn]));
                    }
                    catch (global::System.InvalidCastException e) {
                        throw new global::System.Data.StrongTypingException("The value for column \'FieldName\' in table \'Condition\' is DBNull.", e);
                    }
                }
                set {
                    this[this.tableCondition.FieldNameColumn] = value;
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public int Relation_No {
                get {
                    try {
                        return ((int)(this[this.tableCondition.Relation_NoColumn]));
                    }
                    catch (global::System.InvalidCastException e) {
                        throw new global::System.Data.StrongTypingException("The value for column \'Relation_No\' in table \'Condition\' is DBNull.", e);
                    }
                }
                set {
                    this[this.tableCondition.Relation_NoColumn] = value;
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public string SourceFieldName {
                get {
                    try {
                        return ((string)(this[this.tableCondition.SourceFieldNameColumn]));
                    }
                    catch (global::System.InvalidCastException e) {
                        throw new global::System.Data.StrongTypingException("The value for column \'SourceFieldName\' in table \'Condition\' is DBNull.", e);
                    }
                }
                set {
                    this[this.tableCondition.SourceFieldNameColumn] = value;
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public string FilterValue {
                get {
                    try {
                        return ((string)(this[this.tableCondition.FilterValueColumn]));
                    }
                    catch (global::System.InvalidCastException e) {
                        throw new global::System.Data.StrongTypingException("The value for column \'FilterValue\' in table \'Condition\' is DBNull.", e);
                    }
                }
                set {
                    this[this.tableCondition.FilterValueColumn] = value;
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public string FilterType {
                get {
                    try {
                        return ((string)(this[this.tableCondition.FilterTypeColumn]));
                    }
                    catch (global::System.InvalidCastException e) {
                        throw new global::System.Data.StrongTypingException("The value for column \'FilterType\' in table \'Condition\' is DBNull.", e);
                    }
                }
                set {
                    this[this.tableCondition.FilterTypeColumn] = value;
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public bool IsPageNameNull() {
                return this.IsNull(this.tableCondition.PageNameColumn);
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public void SetPageNameNull() {
                this[this.tableCondition.PageNameColumn] = global::System.Convert.DBNull;
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public bool IsFieldNameNull() {
                return this.IsNull(this.tableCondition.FieldNameColumn);
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public void SetFieldNameNull() {
                this[this.tableCondition.FieldNameColumn] = global::System.Convert.DBNull;
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public bool IsRelation_NoNull() {
                return this.IsNull(this.tableCondition.Relation_NoColumn);
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public void SetRelation_NoNull() {
                this[this.tableCondition.Relation_NoColumn] = global::System.Convert.DBNull;
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public bool IsSourceFieldNameNull() {
                return this.IsNull(this.tableCondition.SourceFieldNameColumn);
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public void SetSourceFieldNameNull() {
                this[this.tableCondition.SourceFieldNameColumn] = global::System.Convert.DBNull;
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public bool IsFilterValueNull() {
                return this.IsNull(this.tableCondition.FilterValueColumn);
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public void SetFilterValueNull() {
                this[this.tableCondition.FilterValueColumn] = global::System.Convert.DBNull;
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public bool IsFilterTypeNull() {
                return this.IsNull(this.tableCondition.FilterTypeColumn);
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public void SetFilterTypeNull() {
                this[this.tableCondition.FilterTypeColumn] = global::System.Convert.DBNull;
            }
        }
        
        /// <summary>
        ///Represents strongly named DataRow class.
        ///</summary>
        public class OperationRow : global::System.Data.DataRow {
            private OperationDataTable tableOperation;
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            internal OperationRow(global::System.Data.DataRowBuilder rb) : 
                    base(rb) {
                this.tableOperation = ((OperationDataTable)(this.Table));
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public string PageName {
                get {
                    try {
                        return ((string)(this[this.tableOperation.PageNameColumn]));
                    }
                    catch (global::System.InvalidCastException e) {
                        throw new global::System.Data.StrongTypingException("The value for column \'PageName\' in table \'Operation\' is DBNull.", e);
                    }
                }
                set {
                    this[this.tableOperation.PageNameColumn] = value;
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public string FieldName {
                get {
                    try {
                        return ((string)(this[this.tableOperation.FieldNameColumn]));
                    }
                    catch (global::System.InvalidCastException e) {
                        throw new global::System.Data.StrongTypingException("The value for column \'FieldName\' in table \'Operation\' is DBNull.", e);
                    }
                }
                set {
                    this[this.tableOperation.FieldNameColumn] = value;
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public int Relation_No {
                get {
                    try {
                        return ((int)(this[this.tableOperation.Relation_NoColumn]));
                    }
                    catch (global::System.InvalidCastException e) {
                        throw new global::System.Data.StrongTypingException("The value for column \'Relation_No\' in table \'Operation\' is DBNull.", e);
                    }
                }
                set {
                    this[this.tableOperation.Relation_NoColumn] = value;
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public string Operation_Type {
                get {
                    try {
                        return ((string)(this[this.tableOperation.Operation_TypeColumn]));
                    }
                    catch (global::System.InvalidCastException e) {
                        throw new global::System.Data.StrongTypingException("The value for column \'Operation_Type\' in table \'Operation\' is DBNull.", e);
                    }
                }
                set {
                    this[this.tableOperation.Operation_TypeColumn] = value;
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public string DestFieldName {
                get {
                    try {
                        return ((string)(this[this.tableOperation.DestFieldNameColumn]));
                    }
                    catch (global::System.InvalidCastException e) {
                        throw new global::System.Data.StrongTypingException("The value for column \'DestFieldName\' in table \'Operation\' is DBNull.", e);
                    }
                }
                set {
                    this[this.tableOperation.DestFieldNameColumn] = value;
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public string SourceFieldName {
                get {
                    try {
                        return ((string)(this[this.tableOperation.SourceFieldNameColumn]));
                    }
                    catch (global::System.InvalidCastException e) {
                        throw new global::System.Data.StrongTypingException("The value for column \'SourceFieldName\' in table \'Operation\' is DBNull.", e);
                    }
                }
                set {
                    this[this.tableOperation.SourceFieldNameColumn] = value;
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public string FilterValue {
                get {
                    try {
                        return ((string)(this[this.tableOperation.FilterValueColumn]));
                    }
                    catch (global::System.InvalidCastException e) {
                        throw new global::System.Data.StrongTypingException("The value for column \'FilterValue\' in table \'Operation\' is DBNull.", e);
                    }
                }
                set {
                    this[this.tableOperation.FilterValueColumn] = value;
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public string FilterType {
                get {
                    try {
                        return ((string)(this[this.tableOperation.FilterTypeColumn]));
                    }
                    catch (global::System.InvalidCastException e) {
                        throw new global::System.Data.StrongTypingException("The value for column \'FilterType\' in table \'Operation\' is DBNull.", e);
                    }
                }
                set {
                    this[this.tableOperation.FilterTypeColumn] = value;
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public bool IsPageNameNull() {
                return this.IsNull(this.tableOperation.PageNameColumn);
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public void SetPageNameNull() {
                this[this.tableOperation.PageNameColumn] = global::System.Convert.DBNull;
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public bool IsFieldNameNull() {
                return this.IsNull(this.tableOperation.FieldNameColumn);
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public void SetFieldNameNull() {
                this[this.tableOperation.FieldNameColumn] = global::System.Convert.DBNull;
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public bool IsRelation_NoNull() {
                return this.IsNull(this.tableOperation.Relation_NoColumn);
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public void SetRelation_NoNull() {
                this[this.tableOperation.Relation_NoColumn] = global::System.Convert.DBNull;
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public bool IsOperation_TypeNull() {
                return this.IsNull(this.tableOperation.Operation_TypeColumn);
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public void SetOperation_TypeNull() {
                this[this.tableOperation.Operation_TypeColumn] = global::System.Convert.DBNull;
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public bool IsDestFieldNameNull() {
                return this.IsNull(this.tableOperation.DestFieldNameColumn);
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public void SetDestFieldNameNull() {
                this[this.tableOperation.DestFieldNameColumn] = global::System.Convert.DBNull;
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public bool IsSourceFieldNameNull() {
                return this.IsNull(this.tableOperation.SourceFieldNameColumn);
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public void SetSourceFieldNameNull() {
                this[this.tableOperation.SourceFieldNameColumn] = global::System.Convert.DBNull;
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public bool IsFilterValueNull() {
                return this.IsNull(this.tableOperation.FilterValueColumn);
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public void SetFilterValueNull() {
                this[this.tableOperation.FilterValueColumn] = global::System.Convert.DBNull;
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public bool IsFilterTypeNull() {
                return this.IsNull(this.tableOperation.FilterTypeColumn);
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public void SetFilterTypeNull() {
                this[this.tableOperation.FilterTypeColumn] = global::System.Convert.DBNull;
            }
        }
        
        /// <summary>
        ///Represents strongly named DataRow class.
        ///</summary>
        public class FilterRow : global::System.Data.DataRow {
            private FilterDataTable tableFilter;
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            internal FilterRow(global::System.Data.DataRowBuilder rb) : 
                    base(rb) {
                this.tableFilter = ((FilterDataTable)(this.Table));
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public string PageName {
                get {
                    try {
                        return ((string)(this[this.tableFilter.PageNameColumn]));
                    }
                    catch (global::System.InvalidCastException e) {
                        throw new global::System.Data.StrongTypingException("The value for column \'PageName\' in table \'Filter\' is DBNull.", e);
                    }
                }
                set {
                    this[this.tableFilter.PageNameColumn] = value;
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public string FieldName {
                get {
                    try {
                        return ((string)(this[this.tableFilter.FieldNameColumn]));
                    }
                    catch (global::System.InvalidCastException e) {
                        throw new global::System.Data.StrongTypingException("The value for column \'FieldName\' in table \'Filter\' is DBNull.", e);
                    }
                }
                set {
                    this[this.tableFilter.FieldNameColumn] = value;
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public int Relation_No {
                get {
                    try {
                        return ((int)(this[this.tableFilter.Relation_NoColumn]));
                    }
                    catch (global::System.InvalidCastException e) {
                        throw new global::System.Data.StrongTypingException("The value for column \'Relation_No\' in table \'Filter\' is DBNull.", e);
                    }
                }
                set {
                    this[this.tableFilter.Relation_NoColumn] = value;
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public string DestFieldName {
                get {
                    try {
                        return ((string)(this[this.tableFilter.DestFieldNameColumn]));
                    }
                    catch (global::System.InvalidCastException e) {
                        throw new global::System.Data.StrongTypingException("The value for column \'DestFieldName\' in table \'Filter\' is DBNull.", e);
                    }
                }
                set {
                    this[this.tableFilter.DestFieldNameColumn] = value;
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public string SourceFieldName {
                get {
                    try {
                        return ((string)(this[this.tableFilter.SourceFieldNameColumn]));
                    }
                    catch (global::System.InvalidCastException e) {
                        throw new global::System.Data.StrongTypingException("The value for column \'SourceFieldName\' in table \'Filter\' is DBNull.", e);
                    }
                }
                set {
                    this[this.tableFilter.SourceFieldNameColumn] = value;
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public string FilterValue {
                get {
                    try {
                        return ((string)(this[this.tableFilter.FilterValueColumn]));
                    }
                    catch (global::System.InvalidCastException e) {
                        throw new global::System.Data.StrongTypingException("The value for column \'FilterValue\' in table \'Filter\' is DBNull.", e);
                    }
                }
                set {
                    this[this.tableFilter.FilterValueColumn] = value;
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public string FilterType {
                get {
                    try {
                        return ((string)(this[this.tableFilter.FilterTypeColumn]));
                    }
                    catch (global::System.InvalidCastException e) {
                        throw new global::System.Data.StrongTypingException("The value for column \'FilterType\' in table \'Filter\' is DBNull.", e);
                    }
                }
                set {
                    this[this.tableFilter.FilterTypeColumn] = value;
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public string ComparisonType {
                get {
                    try {
                        return ((string)(this[this.tableFilter.ComparisonTypeColumn]));
                    }
                    catch (global::System.InvalidCastException e) {
                        throw new global::System.Data.StrongTypingException("The value for column \'ComparisonType\' in table \'Filter\' is DBNull.", e);
                    }
                }
                set {
                    this[this.tableFilter.ComparisonTypeColumn] = value;
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public bool IsPageNameNull() {
                return this.IsNull(this.tableFilter.PageNameColumn);
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public void SetPageNameNull() {
                this[this.tableFilter.PageNameColumn] = global::System.Convert.DBNull;
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public bool IsFieldNameNull() {
                return this.IsNull(this.tableFilter.FieldNameColumn);
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public void SetFieldNameNull() {
                this[this.tableFilter.FieldNameColumn] = global::System.Convert.DBNull;
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public bool IsRelation_NoNull() {
                return this.IsNull(this.tableFilter.Relation_NoColumn);
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public void SetRelation_NoNull() {
                this[this.tableFilter.Relation_NoColumn] = global::System.Convert.DBNull;
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public bool IsDestFieldNameNull() {
                return this.IsNull(this.tableFilter.DestFieldNameColumn);
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public void SetDestFieldNameNull() {
                this[this.tableFilter.DestFieldNameColumn] = global::System.Convert.DBNull;
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public bool IsSourceFieldNameNull() {
                return this.IsNull(this.tableFilter.SourceFieldNameColumn);
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public void SetSourceFieldNameNull() {
                this[this.tableFilter.SourceFieldNameColumn] = global::System.Convert.DBNull;
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public bool IsFilterValueNull() {
                return this.IsNull(this.tableFilter.FilterValueColumn);
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public void SetFilterValueNull() {
                this[this.tableFilter.FilterValueColumn] = global::System.Convert.DBNull;
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public bool IsFilterTypeNull() {
                return this.IsNull(this.tableFilter.FilterTypeColumn);
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public void SetFilterTypeNull() {
                this[this.tableFilter.FilterTypeColumn] = global::System.Convert.DBNull;
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public bool IsComparisonTypeNull() {
                return this.IsNull(this.tableFilter.ComparisonTypeColumn);
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public void SetComparisonTypeNull() {
                this[this.tableFilter.ComparisonTypeColumn] = global::System.Convert.DBNull;
            }
        }
        
        /// <summary>
        ///Represents strongly named DataRow class.
        ///</summary>
        public class UserInfoRow : global::System.Data.DataRow {
            private UserInfoDataTable tableUserInfo;
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            internal UserInfoRow(global::System.Data.DataRowBuilder rb) : 
                    base(rb) {
                this.tableUserInfo = ((UserInfoDataTable)(this.Table));
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public string Name {
                get {
                    return ((string)(this[this.tableUserInfo.NameColumn]));
                }
                set {
                    this[this.tableUserInfo.NameColumn] = value;
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public string Value {
                get {
                    try {
                        return ((string)(this[this.tableUserInfo.ValueColumn]));
                    }
                    catch (global::System.InvalidCastException e) {
                        throw new global::System.Data.StrongTypingException("The value for column \'Value\' in table \'UserInfo\' is DBNull.", e);
                    }
                }
                set {
                    this[this.tableUserInfo.ValueColumn] = value;
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public bool IsValueNull() {
                return this.IsNull(this.tableUserInfo.ValueColumn);
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public void SetValueNull() {
                this[this.tableUserInfo.ValueColumn] = global::System.Convert.DBNull;
            }
        }
        
        /// <summary>
        ///Represents strongly named DataRow class.
        ///</summary>
        public class ExchangeRateRow : global::System.Data.DataRow {
            private ExchangeRateDataTable tableExchangeRate;
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            internal ExchangeRateRow(global::System.Data.DataRowBuilder rb) : 
                    base(rb) {
                this.tableExchangeRate = ((ExchangeRateDataTable)(this.Table));
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public string Code {
                get {
                    return ((string)(this[this.tableExchangeRate.CodeColumn]));
                }
                set {
                    this[this.tableExchangeRate.CodeColumn] = value;
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public double Rate {
                get {
                    try {
                        return ((double)(this[this.tableExchangeRate.RateColumn]));
                    }
                    catch (global::System.InvalidCastException e) {
                        throw new global::System.Data.StrongTypingException("The value for column \'Rate\' in table \'ExchangeRate\' is DBNull.", e);
                    }
                }
                set {
                    this[this.tableExchangeRate.RateColumn] = value;
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public bool IsRateNull() {
                return this.IsNull(this.tableExchangeRate.RateColumn);
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public void SetRateNull() {
                this[this.tableExchangeRate.RateColumn] = global::System.Convert.DBNull;
            }
        }
    }
}

/*
 * Builds SQL text for per-page card tables and leaves the dialect-specific pieces (column type
 * definitions, value tokens, row limits, table naming, case-insensitive equality) to subclasses
 * through abstract hooks. The public Generate* methods assemble whole statements with
 * string.Format from shared helpers: CollectColumns gives the select list, MakeCardIdWhere,
 * MakeKeysWhere and MakeFilterWhere give the row predicates, MakeDeletedCondition gives the
 * soft-delete test on MarkedForDelete, and GetTableName gives the bracketed table name. Compared
 * or assigned field values are not written into the text; each one is represented by the token
 * GetColumnId returns for its column name. Filter criteria go through MakeFilterWhere, which
 * writes one comparison per field type or hands an operator expression to AppendExpression. Most
 * Generate* methods come in pairs whose short form passes null for the instance id and type
 * postfix.
 */
using AldeLin.Card;
using AldeLin.Card.FieldValues;
using AldeLin.List.Filter;
using AldeLin.Model;
using AldeLin.Model.Configuration;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace AldeLin.Database
{
    /// <summary>
    /// Holds no state of its own; every piece of a statement comes from constants, arguments or the
    /// abstract hooks, so one instance can produce scripts for any page.
    /// </summary>
    public abstract class SQLScriptGeneratorBase
    {
        /// <summary>
        /// Names of configuration tables; these and the constants below are the shared vocabulary
        /// of table and column names used across the statements.
        /// </summary>
        public const string TABLE_PAGE = "Page";
        public const string TABLE_FIELD = "Field";
        public const string TABLE_RELATION = "Relation";
        public const string TABLE_OPERATION = "Operation";
        public const string TABLE_FILTER = "Filter";
        public const string TABLE_CONDITION = "Condition";

        /// <summary>
        /// Column holding the card's key as stored on the server side; GenerateUpdateSqlForKeys and
        /// GenerateCardUpdateSql assign it and GenerateKeySelectSql reads it.
        /// </summary>
        public const String COLUMN_NAME_KEY = "NAVKey";
        public const String COLUMN_NAME_ROW_VERSION = "SystemRowVersion";
        /// <summary>
        /// Row identifier used by every card-id predicate, by CollectColumns as the first selected
        /// column, and as the sort column of several selects.
        /// </summary>
        public const String COLUMN_NAME_CARD_ID = "CardId";

        /// <summary>
        /// The four parent columns MakeParentRelationWhere compares; ParentPageName alone is tested
        /// by MakeParentRelationNotSetWhere to find rows with no parent.
        /// </summary>
        public const String COLUMN_NAME_PARENT_PAGE_NAME = "ParentPageName";
        public const String COLUMN_NAME_PARENT_CARD_ID = "ParentCardId";
        public const String COLUMN_NAME_PARENT_FIELD_NAME = "ParentFieldName";
        public const String COLUMN_NAME_PARENT_RELATION_NO = "ParentRelationNo";
        public const String COLUMN_NAME_CHILD_HIERARCHY_ID = "ChildHierarchyId";

        public const String COLUMN_NAME_GPS_TRACKING_LONGITUDE = "GPSLongitude";
        public const String COLUMN_NAME_GPS_TRACKING_LATITUDE = "GPSLatitude";
        public const String COLUMN_NAME_GPS_TRACKING_ACCURACY = "GPSAccuracy";
        public const String COLUMN_NAME_GPS_TRACKING_DATETIME = "GPSDateTime";

        /// <summary>
        /// Soft-delete flag; MakeDeletedCondition compares it with 1 or 0 and the mark/unmark
        /// updates write those same two values.
        /// </summary>
        public const String COLUMN_NAME_DELETED = "MarkedForDelete";

        public const String TABLE_USER_INFO = "UserInfo";
        public const String TABLE_USER_KEY_SELECTION = "UserKeySelection";
        public const String TABLE_SETTING = "Setting";
        public const String TABLE_FLOW_FILTER = "FlowFilter";
        public const String TABLE_NOSERIES = "NoSeries";
        public const String TABLE_GPS_TRACKING = "GPSTracking";
        public const string TABLE_EXCHANGE_RATE = "ExchangeRate";
        public const string TABLE_LOCATION_CACHE = "LocationCache";
        public const string TABLE_NOTIFICATION_HUBS = "NotificationHubs";

        public const String TABLE_NAME_CHANGELOG = "ChangeLog";
        public const String TABLE_NAME_CHANGELOG_MODIFIED_VALUE = "ChangeLogModifiedValue";
        public const String TABLE_NAME_CHANGELOG_HIERARCHY = "ChangeLogParentHierarchy";
        public const String TABLE_NAME_CHANGELOG_LIST_REFRESH_FILTER = "ChangeLogListRefreshFilter";
        public const String COLUMN_NAME_MODIFIED_TIME = "ModifiedTime";
        /// <summary>
        /// Holds the same text as COLUMN_NAME_HIERARCHY_ITEM_ID below, so both constants refer to a
        /// column named "Id".
        /// </summary>
        public const String COLUMN_NAME_ID = "Id";
        public const String COLUMN_NAME_PAGE_NAME = "PageName";
        public const String COLUMN_NAME_LIST_PAGE_NAME = "ListPageName";
        public const String COLUMN_NAME_FIELD_NAME = "FieldName";
        public const String COLUMN_NAME_FIELD_CAPTION = "FieldCaption";
        public const String COLUMN_NAME_RELATION_NO = "RelationNo";
        public const String COLUMN_NAME_PARENT_HIERARCHY_ID = "ParentHierarchyId";
        public const String COLUMN_NAME_HIERARCHY_ITEM_ID = "Id";
        public const String COLUMN_NAME_UPLOAD_NEEDED = "UploadNeeded";
        public const String COLUMN_NAME_FIRST_LINE = "FirstLine";
        public const String COLUMN_NAME_SECOND_LINE = "SecondLine";
        public const String COLUMN_NAME_TYPE = "Type";
        public const String COLUMN_NAME_STATUS = "Status";
        public const String COLUMN_NAME_ERROR_TEXT = "ErrorText";
        public const String COLUMN_NAME_ERROR_TYPE = "ErrorType";
        public const String COLUMN_NAME_HIERARCHY_ID = "HierarchyId";
        public const String COLUMN_NAME_CREATION_TIME = "CreationTime";
        public const String COLUMN_NAME_GROUP_ID = "GroupId";
        public const String COLUMN_NAME_PARENT_KEY = "ParentNAVKey";
        public const String COLUMN_NAME_PARENT_CHANGE_LOG_ID = "ParentChangeLogId";
        public const String COLUMN_NAME_RFID_GROUP_ID = "RFIDGroupId";
        public const String COLUMN_NAME_RFID_GROUP_TYPE = "RFIDGroupType";
        public const String COLUMN_NAME_IS_INITIATED_BY_ONCLOSE = "IsInitiatedByOnClose";
        public const String COLUMN_NAME_CHANGE_LOG_ID = "ChangeLogId";
        public const String COLUMN_NAME_ORIGINAL_VALUE = "OriginalValue";
        public const String COLUMN_NAME_ORIGINAL_VISIBLE_VALUE = "OriginalVisibleValue";
        public const String COLUMN_NAME_NEW_VALUE = "NewValue";
        public const String COLUMN_NAME_NEW_VISIBLE_VALUE = "NewVisibleValue";
        public const String COLUMN_NAME_INSERTION_ORDER = "InsertOrder";

        public const String TABLE_NAME_LAST_CARD_ID = "LastCardId";
        public const String TABLE_NAME_LAST_CHANGELOG_AND_HIERARCHY_ID = "LastChangeLogAndHierarchyId";
        /// <summary>
        /// Holds the same text as TABLE_NAME_CHANGELOG_LIST_REFRESH_FILTER above, so both name one
        /// table.
        /// </summary>
        public const String TABLE_NAME_LIST_REFRESH_FILTER = "ChangeLogListRefreshFilter";
        public const String COLUMN_NAME_IS_PREDEFINED = "IsPredefined";

        public const String COLUMN_NAME_VALUE = "Value";
        public const String COLUMN_NAME_SEARCH_TYPE = "SearchType";
        public const String COLUMN_NAME_FILTER_TYPE = "FilterType";

        // Event CALENDAR
        // Event
        public const String TABLE_EVENT_CONFIG_RELATION = "EventLoginConfigRelation";
        /// <summary>
        /// Calendar event table; no statement here refers to it.
        /// </summary>
        public const String TABLE_CALENDAR_EVENT = "CalendarEvents";

        /// <summary>
        /// Name of the scratch column used by the two RemoveAutoInc scripts to hold a copy of
        /// CardId.
        /// </summary>
        protected static string GetTempCardIdColumnName()
        {
            return "CardId2";
        }

        /// <summary>
        /// Escapes the LIKE wildcards of a value for a pattern with ESCAPE '!'. '[' opens a set in
        /// SQL Server CE's LIKE; in SQLite's, "![" matches a plain '[' as well.
        /// </summary>
        public static string EscapeLikeValue(string value)
        {
            // Order matters: '!' is doubled first, so the '!' added in front of '%', '_' and '['
            // by the later replacements is not doubled again. Example: "5%_a!" becomes "5!%!_a!!".
            return value.Replace("!", "!!").Replace("%", "!%").Replace("_", "!_").Replace("[", "![");
        }

        /// <summary>
        /// Dialect hooks for table creation: each returns the column definition text for one field
        /// of the matching kind, and MakeFieldColumn picks which one to call.
        /// </summary>
        protected abstract string MakeOptionColumn(Field field);

        protected abstract string MakeBooleanColumn(Field field);

        protected abstract string MakeTextColumn(Field field);

        protected abstract string MakeDecimalColumn(Field field);

        protected abstract string MakeTimeColumn(Field field);
        /// <summary>
        /// Returns the token written in place of a value for a column; the overload with a
        /// dictionary lets calls within one statement share that dictionary, which MakeFilterWhere
        /// and AppendExpression pass along.
        /// </summary>
        public abstract string GetColumnId(string name);
        public abstract string GetColumnId(string name, Dictionary<string, int> lastColIdIndices);

        /// <summary>
        /// The row limit is split into a prefix placed right after SELECT and a postfix placed at
        /// the very end, so a dialect can put its limit syntax in either spot.
        /// </summary>
        protected abstract string MakeLimitPrefix(int limit);

        protected abstract string MakeLimitPostfix(int limit);

        /// <summary>
        /// Extra condition appended when onlineOnly is set in the select builders; it is placed
        /// right after the deleted condition and before ORDER BY.
        /// </summary>
        protected abstract string MakeKeyNotSetCondition();

        /// <summary>
        /// Dialect-specific table name; the Page overload below wraps the result in brackets.
        /// </summary>
        protected abstract string GetTableName(String pageName, String aldeLinInstanceId, String dbTypePostFix);

        /// <summary>
        /// Appended after text and code comparisons and after some expression values; the subclass
        /// decides what, if anything, to add for the given search type.
        /// </summary>
        protected abstract void AppendEqualOperatorNoCaseString(StringBuilder sql, FilterSearchType filterSearchType);

        /// <summary>
        /// Copies CardId into the scratch column for every row, as there is no WHERE clause; this
        /// script ends with a semicolon while its counterpart below does not.
        /// </summary>
        public string GenerateRemoveAutoIncMoveCardIdToTempScript(Page page, String aldeLinInstanceId, String dbTypePostFix)
        {
            return string.Format("UPDATE {0} SET {1} = {2};", GetTableName(page, aldeLinInstanceId, dbTypePostFix), GetTempCardIdColumnName(), COLUMN_NAME_CARD_ID);
        }

        /// <summary>
        /// Reverse of the script above: copies the scratch column back into CardId for every row.
        /// </summary>
        public string GenerateRemoveAutoIncMoveTempToCardIdScript(Page page, String aldeLinInstanceId, String dbTypePostFix)
        {
            return string.Format(
                "UPDATE {0} SET {1} = {2}",
                GetTableName(page, aldeLinInstanceId, dbTypePostFix), COLUMN_NAME_CARD_ID,
                GetTempCardIdColumnName());
        }


        /// <summary>
        /// Returns an empty string for fields that IsColumnField rejects, so callers can
        /// concatenate the result for every field of a page.
        /// </summary>
        protected string GenerateFieldColumnScript(Field fieldObject)
        {
            string script = string.Empty;

            // skip automatically managed columns
            if (IsColumnField(fieldObject))
            {
                // When IsColumnField is true one of the branches in MakeFieldColumn always
                // matches, because both test the same set of field kinds.
                script += MakeFieldColumn(fieldObject);
            }

            return script;
        }

        /// <summary>
        /// Decides whether a field has its own table column; CollectColumns uses the same test, so
        /// selected columns match the ones created.
        /// </summary>
        public static bool IsColumnField(Field field)
        {
            return field.IsOption || field.IsBoolean || field.IsDate || field.IsInteger || field.IsDecimal || field.HasSearchType || field.IsDateTime || field.IsTime;
        }

        /// <summary>
        /// Builds a constraint fragment with a leading comma, to be appended after the column
        /// definitions. Example: fields No (key), Name, Code (key) give ", PRIMARY KEY ([No],
        /// [Code])", in page field order.
        /// </summary>
        protected static string GeneratePrimaryKeyScript(List<Field> fields)
        {
            string script = string.Empty;
            script += ", PRIMARY KEY (";

            // isFirst puts the separator only between names, not before the first one.
            bool isFirst = true;
            foreach (Field field in fields)
            {
                if (field.IsKeyField)
                {
                    if (!isFirst)
                    {
                        script += ", ";
                    }
                    else
                    {
                        isFirst = false;
                    }
                    script += AddBracketNotation(field.Name);
                }
            }

            script += ")";

            return script;
        }

        /// <summary>
        /// Same walk as GeneratePrimaryKeyScript, producing a UNIQUE constraint over the key fields
        /// instead of a primary key.
        /// </summary>
        protected static string GenerateUniqueKeyScript(List<Field> fields)
        {
            string script = string.Empty;
            script += ", UNIQUE (";

            bool isFirst = true;
            foreach (Field field in fields)
            {
                if (field.IsKeyField)
                {
                    if (!isFirst)
                    {
                        script += ", ";
                    }
                    else
                    {
                        isFirst = false;
                    }
                    script += AddBracketNotation(field.Name);
                }
            }

            script += ")";

            return script;
        }

        /// <summary>
        /// These three helpers start with " WHERE", so a statement can use only one of them and
        /// must add further conditions with AND.
        /// </summary>
        protected string MakeCardIdWhere()
        {
            return string.Format(" WHERE {0} = {1}", AddBracketNotation(COLUMN_NAME_CARD_ID), GetColumnId(COLUMN_NAME_CARD_ID));
        }

        protected string MakeCardIdNotEqualWhere()
        {
            return string.Format(" WHERE {0} <> {1}", AddBracketNotation(COLUMN_NAME_CARD_ID), GetColumnId(COLUMN_NAME_CARD_ID));
        }

        /// <summary>
        /// Used with ascending CardId order and a row limit in GenerateSelectByMinCardIdSql, so the
        /// result is the next batch of rows starting at a given id.
        /// </summary>
        protected string MakeMinCardIdWhere()
        {
            return string.Format(" WHERE {0} >= {1}", AddBracketNotation(COLUMN_NAME_CARD_ID), GetColumnId(COLUMN_NAME_CARD_ID));
        }

        /// <summary>
        /// The values of dataItem are not written into the SQL; their count only limits how many
        /// page fields are looked at, and each key field among them gets a GetColumnId token.
        /// </summary>
        public string MakeKeysWhere(Page page, DataItem dataItem)
        {
            StringBuilder script = new StringBuilder();
            // "1=1" lets every key test start with " AND" and keeps the clause valid when there is
            // no key field.
            script.Append(" WHERE 1=1");

            // Example: a page with 5 fields and an item with 3 values only checks fields 0 to 2,
            // so a key field at index 4 adds no condition.
            int count = Math.Min(dataItem.Values.Length, page.Fields.Count);
            for (int i = 0; i < count; ++i)
            {
                Field pageField = page.Fields[i];
                if (pageField.IsKeyField)
                {
                    script.AppendFormat(" AND {0} = {1}", AddBracketNotation(pageField.Name), GetColumnId(pageField.Name));
                }
            }

            return script.ToString();
        }

        /// <summary>
        /// Order of the checks decides the column kind when a field reports several; dates and
        /// date-times share MakeDateColumn. Returns null only when none match, which IsColumnField
        /// rules out for GenerateFieldColumnScript.
        /// </summary>
        protected string MakeFieldColumn(Field field)
        {
            if (field.IsOption)
            {
                return MakeOptionColumn(field);
            }
            else if (field.IsBoolean)
            {
                return MakeBooleanColumn(field);
            }
            else if (field.IsDate || field.IsDateTime)
            {
                return MakeDateColumn(field);
            }
            else if (field.IsTime)
            {
                return MakeTimeColumn(field);
            }
            else if (field.IsInteger)
            {
                return MakeIntegerColumn(field);
            }
            else if (field.IsDecimal)
            {
                return MakeDecimalColumn(field);
            }
            else if (field.HasSearchType)
            {
                return MakeTextColumn(field);
            }
            return null;
        }
        
        /// <summary>
        /// Brackets the dialect table name; AddBracketNotation leaves it unchanged if the subclass
        /// already returned it in brackets.
        /// </summary>
        protected string GetTableName(Page page, String aldeLinInstanceId, String dbTypePostFix)
        {
            return AddBracketNotation(GetTableName(page.Name, aldeLinInstanceId, dbTypePostFix));
        }

        /// <summary>
        /// Like MakeIntegerColumn, fixed across dialects and written with a leading comma so
        /// definitions can be chained after the first column.
        /// </summary>
        protected string MakeDateColumn(Field field)
        {
            return ", " + AddBracketNotation(field.Name) + " DATETIME";
        }

        private string MakeIntegerColumn(Field field)
        {
            return ", " + AddBracketNotation(field.Name) + " INT";
        }

        /// <summary>
        /// Starts a fresh token dictionary, so this statement's filter tokens are tracked
        /// independently of any other statement.
        /// </summary>
        protected string MakeFilterWhere(Page page, IList<FilterCriteria> predefinedFilters, IList<FilterCriteria> configuredFilters)
        {
            Dictionary<string, int> lastColIdIndices = new Dictionary<string, int>();
            return MakeFilterWhere(page, predefinedFilters, configuredFilters, lastColIdIndices);
        }

        /// <summary>
        /// Builds a predicate with no leading WHERE, starting from "1=1" so every filter appends "
        /// AND ...". Filters on fields of none of the handled kinds add nothing, and a null in both
        /// lists yields just "1=1".
        /// </summary>
        protected string MakeFilterWhere(Page page, IList<FilterCriteria> predefinedFilters, IList<FilterCriteria> configuredFilters, Dictionary<string, int> lastColIdIndices)
        {
            if (predefinedFilters == null && configuredFilters == null)
            {
                return "1=1";
            }

            StringBuilder script = new StringBuilder("1=1");

            // Merges both filter lists into one sequence; only the FilterCriteria key of each pair
            // is read below.
            IEnumerable<KeyValuePair<FilterCriteria, bool>> joinFilters = FilterHelper.JoinFilters(predefinedFilters, configuredFilters);

            foreach (KeyValuePair<FilterCriteria, bool> field in joinFilters)
            {
                FilterCriteria filter = field.Key;
                Field fieldObject = filter.Field;

                // A null filter value is checked before the field kind: Equal gives IS NULL and
                // every other search type gives IS NOT NULL, whatever the field type.
                if (filter.FieldValue.IsNull)
                {
                    if (filter.SearchType != FilterSearchType.Equal)
                    {
                        script.AppendFormat(" AND {0} IS NOT NULL", AddBracketNotation(fieldObject.Name));
                    }
                    else
                    {
                        script.AppendFormat(" AND {0} IS NULL", AddBracketNotation(fieldObject.Name));
                    }
                }
                else if (fieldObject.IsOption)
                {
                    // For options, operators inside the value always compare with "=", and in the
                    // plain case every search type other than NotEqual also becomes "=".
                    if (!AppendExpression(filter, "=", script, lastColIdIndices))
                    {
                        if (filter.SearchType == FilterSearchType.NotEqual)
                        {
                            // A plain <> drops rows where the column is NULL, so the extra IS NULL
                            // test keeps them in the result of a not-equal filter.
                            script.AppendFormat(" AND ({0} <> {1} OR {0} IS NULL)", AddBracketNotation(fieldObject.Name), GetColumnId(fieldObject.Name, lastColIdIndices));
                        }
                        else
                        {
                            script.AppendFormat(" AND {0} = {1}", AddBracketNotation(fieldObject.Name), GetColumnId(fieldObject.Name, lastColIdIndices));
                        }
                    }
                }
                else if (fieldObject.IsDate || fieldObject.IsDateTime || fieldObject.IsTime)
                {
                    if (!AppendExpression(filter, "=", script, lastColIdIndices))
                    {
                        // Dates, date-times and times follow the search type (for example Greater
                        // gives ">"), while an operator expression in the value still compares
                        // with "=".
                        string filterRelationOperator = GetFilterRelationOperator(filter.SearchType);

                        if (filter.SearchType == FilterSearchType.NotEqual)
                        {
                            script.AppendFormat(" AND ({0} {1} {2} OR {0} IS NULL)", AddBracketNotation(fieldObject.Name), filterRelationOperator, GetColumnId(fieldObject.Name, lastColIdIndices));
                        }
                        else
                        {
                            script.AppendFormat(" AND {0} {1} {2}", AddBracketNotation(fieldObject.Name), filterRelationOperator, GetColumnId(fieldObject.Name, lastColIdIndices));
                        }
                        // Adds the escape clause only for BeginMatch and AnyMatch, when the
                        // operator above is LIKE.
                        AppendLikeOperatorEscapeString(script, filter.SearchType);
                    }
                }
                else if (fieldObject.IsText || fieldObject.IsCode)
                {
                    // For text and code the operator from the search type is also passed to
                    // AppendExpression, so an Equal inside an expression becomes LIKE for match
                    // searches.
                    string filterRelationOperator = GetFilterRelationOperator(filter.SearchType);

                    if (!AppendExpression(filter, filterRelationOperator, script, lastColIdIndices))
                    {
                        if (filter.SearchType == FilterSearchType.NotEqual)
                        {
                            script.AppendFormat(" AND ({0} {1} {2} OR {0} IS NULL)", AddBracketNotation(fieldObject.Name), filterRelationOperator, GetColumnId(fieldObject.Name, lastColIdIndices));
                        }
                        else
                        {
                            script.AppendFormat(" AND {0} {1} {2}", AddBracketNotation(fieldObject.Name), filterRelationOperator, GetColumnId(fieldObject.Name, lastColIdIndices));
                        }

                        AppendLikeOperatorEscapeString(script, filter.SearchType);
                        // Unlike the other kinds, text and code also get the dialect's case
                        // handling after the comparison.
                        AppendEqualOperatorNoCaseString(script, filter.SearchType);
                    }
                }
                else if (fieldObject.IsInteger || fieldObject.IsDecimal)
                {
                    // Numbers use the same structure as dates: "=" inside expressions, the
                    // search-type operator otherwise.
                    if (!AppendExpression(filter, "=", script, lastColIdIndices))
                    {
                        string filterRelationOperator = GetFilterRelationOperator(filter.SearchType);

                        if (filter.SearchType == FilterSearchType.NotEqual)
                        {
                            script.AppendFormat(" AND ({0} {1} {2} OR {0} IS NULL)", AddBracketNotation(fieldObject.Name), filterRelationOperator, GetColumnId(fieldObject.Name, lastColIdIndices));
                        }
                        else
                        {
                            script.AppendFormat(" AND {0} {1} {2}", AddBracketNotation(fieldObject.Name), filterRelationOperator, GetColumnId(fieldObject.Name, lastColIdIndices));
                        }

                        AppendLikeOperatorEscapeString(script, filter.SearchType);
                    }
                }
                else if (fieldObject.IsBoolean)
                {
                    // Booleans skip AppendExpression, so an operator expression in a boolean value
                    // is not expanded; only NotEqual changes the operator.
                    if (filter.SearchType == FilterSearchType.NotEqual)
                    {
                        script.AppendFormat(" AND {0} <> {1}", AddBracketNotation(fieldObject.Name), GetColumnId(fieldObject.Name, lastColIdIndices));
                    }
                    else
                    {
                        script.AppendFormat(" AND {0} = {1}", AddBracketNotation(fieldObject.Name), GetColumnId(fieldObject.Name, lastColIdIndices));
                    }
                }
            }

            return script.ToString();
        }

        /// <summary>
        /// Returns false and writes nothing when the value has no operator, letting the caller
        /// write a single comparison. Otherwise it writes the processed expression as one
        /// parenthesised AND group, using a GetColumnId token for each value.
        /// </summary>
        protected bool AppendExpression(FilterCriteria filter, string compOp, StringBuilder sql, Dictionary<string, int> lastColIdIndices)
        {
            if (!filter.FieldValue.ContainsOperator)
            {
                return false;
            }

            // needLike and needNullCheck carry information from an operator to the part after it;
            // needLike is recomputed at every operator, needNullCheck is cleared once used.
            bool needLike = false;
            bool needNullCheck = false;

            string fieldName = AddBracketNotation(filter.Field.Name);

            sql.Append(" AND ( ");

            foreach (IExpressionPart part in filter.FieldValue.ExpressionProcessed)
            {
                switch (part.Type)
                {
                // Trace with compOp "LIKE", BeginMatch on a text field and parts Field, Equal,
                // Value, Or, Field, NotEqual, Value: the output is " AND (  [Name] LIKE t1 escape
                // '\' OR [Name] <> t2 OR [Name] IS NULL )", where t1 and t2 are GetColumnId
                // tokens.
                case ExpressionPartType.Value:
                    sql.AppendFormat(" {0}", GetColumnId(filter.Field.Name, lastColIdIndices));
                    if (needLike)
                    {
                        AppendLikeOperatorEscapeString(sql, filter.SearchType);
                        // Only option and code fields get the case-handling suffix here; text
                        // fields in an expression do not.
                        if (filter.Field.Type == FieldType.Option || filter.Field.Type == FieldType.Code)
                        {
                            AppendEqualOperatorNoCaseString(sql, filter.SearchType);
                        }
                    }
                        
                    // After a value that followed "<>", adds an IS NULL test so rows with a NULL
                    // column also pass the not-equal comparison.
                    if (needNullCheck)
                    {
                        sql.AppendFormat(" OR {0} IS NULL", fieldName);
                        needNullCheck = false;
                    }
                        
                    break;
                case ExpressionPartType.Operator:
                        if (part.OperatorType == OperatorType.Or)
                        {
                            sql.Append(" OR");
                        }
                        else if (part.OperatorType == OperatorType.And)
                        {
                            sql.Append(" AND");
                        }
                        else if (part.OperatorType == OperatorType.Equal)
                        {
                            // Equal inside the expression becomes the caller's operator, so it
                            // reads as "=", LIKE or another comparison depending on field kind and
                            // search type.
                            sql.AppendFormat(" {0}", compOp);
                        }
                        else
                        {
                            string opString = null;
                            if (part.OperatorType == OperatorType.NotEqual)
                            {
                                opString = "<>";
                            }
                            else if (part.OperatorType == OperatorType.LessThen)
                            {
                                opString = "<";
                            }
                            else if (part.OperatorType == OperatorType.LessThenOrEqual)
                            {
                                opString = "<=";
                            }
                            else if (part.OperatorType == OperatorType.GreaterThen)
                            {
                                opString = ">";
                            }
                            else if (part.OperatorType == OperatorType.GreaterThenOrEqual)
                            {
                                opString = ">=";
                            }
                            else
                            {
                                // Any operator type not listed above stops statement building with
                                // an exception instead of producing partial SQL.
                                throw new Exception("Operator type not handled: " + part.OperatorType);
                            }

                            sql.AppendFormat(" {0}", opString);
                        }
                    // Set after every operator, so only an Equal or NotEqual directly before a
                    // part affects that part.
                    needLike = part.OperatorType == OperatorType.Equal;
                    needNullCheck = part.OperatorType == OperatorType.NotEqual;
                    break;
                case ExpressionPartType.Field:
                    // A field part can also close a not-equal comparison, for expressions that put
                    // the field after the operator.
                    sql.AppendFormat(" {0}", fieldName);
                    if (needNullCheck)
                    {
                        sql.AppendFormat(" OR {0} IS NULL", fieldName);
                        needNullCheck = false;
                    }
                    break;
                }
            }

            sql.Append(" )");

            return true;
        }

        /// <summary>
        /// Looks up the part after expPart by its position in the list; if expPart is not in the
        /// list, IndexOf gives -1 and the first part is examined instead.
        /// </summary>
        static bool IsNextExpPartNotEqualOperator(IList<IExpressionPart> expParts, IExpressionPart expPart)
        {
            IExpressionPart nextExpressionPart = expParts.Skip(expParts.IndexOf(expPart) + 1).FirstOrDefault();
            return nextExpressionPart != null && nextExpressionPart.Type == ExpressionPartType.Operator && nextExpressionPart.OperatorType == OperatorType.NotEqual;
        }

        /// <summary>
        /// Returns text with a leading space, or an empty string for null or empty input, so it can
        /// sit in a format string without leaving a dangling ORDER BY.
        /// </summary>
        protected static string MakeOrderBy(string orderByClause)
        {
            if (string.IsNullOrEmpty(orderByClause))
            {
                return "";
            }
            else
            {
                return string.Format(" ORDER BY {0}", orderByClause);
            }
        }

        /// <summary>
        /// Compares all four parent columns with GetColumnId tokens. The trailing term is "1=1"
        /// when some predefined filter has a null value and "1=2" when all are filled, which makes
        /// this whole branch false in the latter case.
        /// </summary>
        protected string MakeParentRelationWhere(bool allPredefinedFiltersFilled)
        {
            return string.Format(
                    "[{0}] = {1} AND [{2}] = {3} AND [{4}] = {5} AND [{6}] = {7} AND {8} ",
                    COLUMN_NAME_PARENT_PAGE_NAME, GetColumnId(COLUMN_NAME_PARENT_PAGE_NAME),
                    COLUMN_NAME_PARENT_CARD_ID, GetColumnId(COLUMN_NAME_PARENT_CARD_ID),
                    COLUMN_NAME_PARENT_FIELD_NAME, GetColumnId(COLUMN_NAME_PARENT_FIELD_NAME),
                    COLUMN_NAME_PARENT_RELATION_NO, GetColumnId(COLUMN_NAME_PARENT_RELATION_NO), (!allPredefinedFiltersFilled) ? "1=1" : "1=2");
        }

        /// <summary>
        /// When some predefined filter is null this matches rows whose ParentPageName is NULL or
        /// empty, that is rows with no parent; when all are filled it matches every row.
        /// </summary>
        protected static string MakeParentRelationNotSetWhere(bool allPredefinedFiltersFilled)
        {
            if (!allPredefinedFiltersFilled)
            {
                return string.Format("[{0}] IS NULL OR [{0}] = ''", COLUMN_NAME_PARENT_PAGE_NAME);
            }
            else
            {
                return "1=1";
            }
        }

        /// <summary>
        /// Starts with "AND", so it must follow an existing WHERE condition; callers use "WHERE
        /// 1=1" or a card-id or key WHERE for that.
        /// </summary>
        protected static string MakeDeletedCondition(bool deleted)
        {
            return string.Format("AND [{0}] = {1}", COLUMN_NAME_DELETED, deleted ? 1 : 0);
        }

        /// <summary>
        /// Maps the search type to an SQL operator: both match types become LIKE, and any value not
        /// listed falls back to "=".
        /// </summary>
        protected static string GetFilterRelationOperator(FilterSearchType filterSearchType)
        {
            switch (filterSearchType)
            {
                case FilterSearchType.BeginMatch:
                case FilterSearchType.AnyMatch:
                    return "LIKE";
                case FilterSearchType.Equal:
                    return "=";
                case FilterSearchType.NotEqual:
                    return "<>";
                case FilterSearchType.Greater:
                    return ">";
                case FilterSearchType.GreaterOrEqual:
                    return ">=";
                case FilterSearchType.Less:
                    return "<";
                case FilterSearchType.LessOrEqual:
                    return "<=";
            }
            return "=";
        }

        public string GenerateDeleteByKeysSql(Page page, IList<FilterCriteria> predefinedFilters, IList<FilterCriteria> configuredFilters)
        {
            return GenerateDeleteByKeysSql(page, predefinedFilters, configuredFilters, null, null);
        }

        /// <summary>
        /// Deletes the rows matched by both filter lists; with null for both lists the WHERE is
        /// "1=1" and the whole table is deleted.
        /// </summary>
        public string GenerateDeleteByKeysSql(Page page, IList<FilterCriteria> predefinedFilters, IList<FilterCriteria> configuredFilters, String aldeLinInstanceId, String dbTypePostFix)
        {
            return string.Format(
                "DELETE FROM {0} WHERE {1}", GetTableName(page, aldeLinInstanceId, dbTypePostFix),
                MakeFilterWhere(page, predefinedFilters, configuredFilters));
        }

        public string GenerateDeleteByCardIdSql(Page page)
        {
            return GenerateDeleteByCardIdSql(page, null, null);
        }

        /// <summary>
        /// Physically removes the single card row, unlike GenerateUpdateMarkForDeleteByCardIdSql,
        /// which only sets the flag.
        /// </summary>
        public string GenerateDeleteByCardIdSql(Page page, String aldeLinInstanceId, String dbTypePostFix)
        {
            return string.Format("DELETE FROM {0} {1}", GetTableName(page, aldeLinInstanceId, dbTypePostFix), MakeCardIdWhere());
        }

        public string GenerateDeleteByMarkingSql(Page page)
        {
            return GenerateDeleteByMarkingSql(page, null, null);
        }
        /// <summary>
        /// Removes every row currently flagged in MarkedForDelete.
        /// </summary>
        public string GenerateDeleteByMarkingSql(Page page, String aldeLinInstanceId, String dbTypePostFix)
        {
            return string.Format("DELETE FROM {0} WHERE 1=1 {1}", GetTableName(page, aldeLinInstanceId, dbTypePostFix), MakeDeletedCondition(true));
        }

        public string GenerateSelectByFilterSql(Page page, IList<FilterCriteria> predefinedFilters, 
            IList<FilterCriteria> configuredFilters, IList<Field> fieldsNeeded, int limit, string orderByClause, 
            bool onlineOnly)
        {
            return GenerateSelectByFilterSql(page, predefinedFilters, configuredFilters, fieldsNeeded, limit, orderByClause, onlineOnly, null, null);
        }

        /// <summary>
        /// Reads non-deleted rows matching the filters. fieldsNeeded narrows the select list and
        /// null selects every column field; CardId and NAVKey are always the first two columns.
        /// </summary>
        public string GenerateSelectByFilterSql(Page page, IList<FilterCriteria> predefinedFilters,
            IList<FilterCriteria> configuredFilters, IList<Field> fieldsNeeded, int limit, string orderByClause,
            bool onlineOnly, String aldeLinInstanceId, String dbTypePostFix)
        {
            StringBuilder sql = new StringBuilder();

            CollectColumns(page, sql, fieldsNeeded);
            return string.Format(
                "SELECT {0} {1} FROM {2} WHERE {3} {4} {5} {6} {7}", MakeLimitPrefix(limit), sql,
                GetTableName(page, aldeLinInstanceId, dbTypePostFix), MakeFilterWhere(page, predefinedFilters, configuredFilters),
                MakeDeletedCondition(false), onlineOnly ? MakeKeyNotSetCondition() : string.Empty, MakeOrderBy(orderByClause), MakeLimitPostfix(limit));
        }

        /// <summary>
        /// Short overload of the parent-aware select below; predefinedFilters must not be null here
        /// either.
        /// </summary>
        public string GenerateSelectByFilterAndParentSql(Page page, IList<FilterCriteria> predefinedFilters,
            IList<FilterCriteria> configuredFilters, int limit, string orderByClause, bool onlineOnly)
        {
            return GenerateSelectByFilterAndParentSql(page, predefinedFilters, configuredFilters, limit, orderByClause, onlineOnly, null, null);
        }

        /// <summary>
        /// Selects rows that pass the configured filters and either belong to the given parent or
        /// have no parent and pass the predefined filters.
        /// </summary>
        public string GenerateSelectByFilterAndParentSql(Page page, IList<FilterCriteria> predefinedFilters,
            IList<FilterCriteria> configuredFilters, int limit, string orderByClause, bool onlineOnly, String aldeLinInstanceId, String dbTypePostFix)
        {
            StringBuilder sql = new StringBuilder();
            CollectColumns(page, sql, null);

            // Shared by both MakeFilterWhere calls below, so tokens for configured and predefined
            // filters are tracked in one dictionary within this statement.
            Dictionary<string, int> lastColIdIndices = new Dictionary<string, int>();

            // All is called on the list, so a null list throws; an empty list counts as all
            // filled. Example: filters [Customer = "10000"] give true, so the parent branch
            // becomes false and rows are matched by the predefined filters alone.
            bool allPredefinedFiltersFilled = predefinedFilters.All(pf => !pf.FieldValue.IsNull);

            // WHERE (configured) AND ((parent relation) OR ((no parent) AND (predefined))); the
            // parentheses keep the OR inside MakeParentRelationNotSetWhere from escaping into the
            // rest of the condition.
            return string.Format(
                "SELECT {0} {1} FROM {2} WHERE ({3}) AND (({4}) OR (({5}) AND ({6}))) {7} {8} {9} {10}",
                MakeLimitPrefix(limit), sql, GetTableName(page, aldeLinInstanceId, dbTypePostFix), MakeFilterWhere(page, null, configuredFilters, lastColIdIndices),
                MakeParentRelationWhere(allPredefinedFiltersFilled),
                MakeParentRelationNotSetWhere(allPredefinedFiltersFilled),
                MakeFilterWhere(page, predefinedFilters, null, lastColIdIndices), MakeDeletedCondition(false),
                onlineOnly ? MakeKeyNotSetCondition() : string.Empty, MakeOrderBy(orderByClause), MakeLimitPostfix(limit));
        }

        public string GenerateSelectMarkedForDelete(Page page)
        {
            return GenerateSelectMarkedForDelete(page, null, null);
        }
        /// <summary>
        /// Lists every flagged row ordered by CardId, with all column fields selected.
        /// </summary>
        public string GenerateSelectMarkedForDelete(Page page, String aldeLinInstanceId, String dbTypePostFix)
        {
            StringBuilder sql = new StringBuilder();
            CollectColumns(page, sql, null);
            return string.Format(
                "SELECT {0} FROM {1} WHERE 1=1 {2} ORDER BY {3}", sql, GetTableName(page, aldeLinInstanceId, dbTypePostFix),
                MakeDeletedCondition(true), COLUMN_NAME_CARD_ID);
        }

        public string GenerateSelectByCardId(Page page, bool notDeletedOnly)
        {
            return GenerateSelectByCardId(page, notDeletedOnly, null, null);
        }
        /// <summary>
        /// notDeletedOnly adds the MarkedForDelete = 0 test; without it a flagged card is still
        /// returned.
        /// </summary>
        public string GenerateSelectByCardId(Page page, bool notDeletedOnly, String aldeLinInstanceId, String dbTypePostFix)
        {
            StringBuilder sql = new StringBuilder();
            CollectColumns(page, sql, null);
            return string.Format(
                "SELECT {0} FROM {1} {2} {3}", sql, GetTableName(page, aldeLinInstanceId, dbTypePostFix),
                MakeCardIdWhere(), notDeletedOnly ? MakeDeletedCondition(false) : string.Empty);
        }

        public string GenerateSelectByMinCardIdSql(Page page, int limit)
        {
            return GenerateSelectByMinCardIdSql(page, limit, null, null);
        }
        /// <summary>
        /// Example: a start id token and limit 50 return up to 50 rows with CardId at or above that
        /// id, in ascending order, deleted rows included.
        /// </summary>
        public string GenerateSelectByMinCardIdSql(Page page, int limit, String aldeLinInstanceId, String dbTypePostFix)
        {
            StringBuilder sql = new StringBuilder();
            CollectColumns(page, sql, null);
            return string.Format(
                "SELECT {0} {1} FROM {2} {3} ORDER BY {4} ASC {5}", MakeLimitPrefix(limit), sql, GetTableName(page, aldeLinInstanceId, dbTypePostFix),
                MakeMinCardIdWhere(), COLUMN_NAME_CARD_ID, MakeLimitPostfix(limit));
        }

        public string GenerateSelectByKeysSql(Page page, DataItem dataItem)
        {
            return GenerateSelectByKeysSql(page, dataItem, null, null);
        }
        /// <summary>
        /// Finds non-deleted rows whose key fields match, ordered by CardId; only the key fields
        /// within the item's value count are compared.
        /// </summary>
        public string GenerateSelectByKeysSql(Page page, DataItem dataItem, String aldeLinInstanceId, String dbTypePostFix)
        {
            StringBuilder sql = new StringBuilder();
            CollectColumns(page, sql, null);
            return string.Format(
                "SELECT {0} FROM {1} {2} {3} ORDER BY {4}", sql, GetTableName(page, aldeLinInstanceId, dbTypePostFix),
                MakeKeysWhere(page, dataItem), MakeDeletedCondition(false), COLUMN_NAME_CARD_ID);
        }

        public string GenerateCardExistingSql(Page page)
        {
            return GenerateCardExistingSql(page, null, null);
        }
        /// <summary>
        /// Returns the CardId of any non-deleted row whose key fields all equal the given tokens;
        /// with no key fields every non-deleted row matches.
        /// </summary>
        public string GenerateCardExistingSql(Page page, String aldeLinInstanceId, String dbTypePostFix)
        {
            StringBuilder sql = new StringBuilder();
            sql.AppendFormat(
                "SELECT {0} FROM {1} WHERE 1=1 {2}", AddBracketNotation(COLUMN_NAME_CARD_ID), GetTableName(page, aldeLinInstanceId, dbTypePostFix),
                MakeDeletedCondition(false));

            foreach (Field field in page.KeyFields)
            {
                sql.AppendFormat(" AND {0} = {1}", AddBracketNotation(field.Name), GetColumnId(field.Name));
            }

            return sql.ToString();
        }

        public string GenerateCardExistingSqlWithCardId(Page page)
        {
            return GenerateCardExistingSqlWithCardId(page, null, null);
        }

        /// <summary>
        /// Same key match as above but excludes the row with the given CardId, so a result means
        /// another card already uses these keys.
        /// </summary>
        public string GenerateCardExistingSqlWithCardId(Page page, String aldeLinInstanceId, String dbTypePostFix)
        {
            StringBuilder sql = new StringBuilder();
            sql.AppendFormat(
                "SELECT {0} FROM {1} {2} {3}", AddBracketNotation(COLUMN_NAME_CARD_ID), GetTableName(page, aldeLinInstanceId, dbTypePostFix),
                MakeCardIdNotEqualWhere(), MakeDeletedCondition(false));

            foreach (Field field in page.KeyFields)
            {
                sql.AppendFormat(" AND {0} = {1}", AddBracketNotation(field.Name), GetColumnId(field.Name));
            }

            return sql.ToString();
        }

        public string GenerateKeysSelectSql(Page page)
        {
            return GenerateKeysSelectSql(page, null, null);
        }

        /// <summary>
        /// Selects only the key columns, in page field order, for the row with the given CardId;
        /// the length of sb tells whether a separator is needed.
        /// </summary>
        public string GenerateKeysSelectSql(Page page, String aldeLinInstanceId, String dbTypePostFix)
        {
            StringBuilder sb = new StringBuilder();
            foreach (Field field in page.Fields)
            {
                if (field.IsKeyField)
                {
                    if (sb.Length == 0)
                    {
                        sb.AppendFormat("{0}", AddBracketNotation(field.Name));
                    }
                    else
                    {
                        sb.AppendFormat(", {0}", AddBracketNotation(field.Name));
                    }
                }
            }
            return string.Format(
                "SELECT {0} FROM {1} WHERE [{2}] = {3}", sb.ToString(), GetTableName(page, aldeLinInstanceId, dbTypePostFix),
                COLUMN_NAME_CARD_ID, GetColumnId(COLUMN_NAME_CARD_ID));
        }

        public string GenerateUpdateSqlForKeys(Page page, bool isRowVersionUpdateNeeded)
        {
            return GenerateUpdateSqlForKeys(page, isRowVersionUpdateNeeded, null, null);
        }
        /// <summary>
        /// Writes NAVKey, optionally the row version, and every key field of one card in one
        /// statement; the fixed first assignment lets each key field start with a comma.
        /// </summary>
        public string GenerateUpdateSqlForKeys(Page page, bool isRowVersionUpdateNeeded, String aldeLinInstanceId, String dbTypePostFix)
        {
            StringBuilder sql = new StringBuilder();
            if (isRowVersionUpdateNeeded)
            {
                sql.AppendFormat(
                    "UPDATE {0} SET [{1}] = {2}, [{3}] = {4}", GetTableName(page, aldeLinInstanceId, dbTypePostFix), COLUMN_NAME_KEY, GetColumnId(COLUMN_NAME_KEY),
                    COLUMN_NAME_ROW_VERSION, GetColumnId(COLUMN_NAME_ROW_VERSION));
            }
            else
            {
                sql.AppendFormat("UPDATE {0} SET [{1}] = {2}", GetTableName(page, aldeLinInstanceId, dbTypePostFix), COLUMN_NAME_KEY, GetColumnId(COLUMN_NAME_KEY));
            }

            foreach (Field field in page.KeyFields)
            {
                sql.AppendFormat(", {0} = {1}", AddBracketNotation(field.Name), GetColumnId(field.Name));
            }

            sql.Append(MakeCardIdWhere());
            return sql.ToString();
        }

        public string GenerateCardUpdateSql(
            Page page, IList<FieldAndValue> modValues, bool updateKey, bool isRowVersionUpdateNeeded)
        {
            return GenerateCardUpdateSql(page, modValues, updateKey, isRowVersionUpdateNeeded, null, null);
        }

        /// <summary>
        /// isFirst tracks whether a comma is needed, because the SET list may start with NAVKey or
        /// with the first modified field.
        /// </summary>
        public string GenerateCardUpdateSql(
            Page page, IList<FieldAndValue> modValues, bool updateKey, bool isRowVersionUpdateNeeded, String aldeLinInstanceId, String dbTypePostFix)
        {
            StringBuilder sql = new StringBuilder();
            sql.AppendFormat("UPDATE {0} SET ", GetTableName(page, aldeLinInstanceId, dbTypePostFix));
            bool isFirst = true;

            if (updateKey)
            {
                sql.AppendFormat("{0} = {1}", AddBracketNotation(COLUMN_NAME_KEY), GetColumnId(COLUMN_NAME_KEY));
                isFirst = false;

                // The row version is only written together with the key; with updateKey false this
                // flag has no effect.
                if (isRowVersionUpdateNeeded)
                {
                    sql.AppendFormat(", {0} = {1}", AddBracketNotation(COLUMN_NAME_ROW_VERSION), GetColumnId(COLUMN_NAME_ROW_VERSION));
                }
            }

            // Each modified field is assigned from its GetColumnId token; the values themselves
            // are not read here.
            foreach (FieldAndValue fieldAndValue in modValues)
            {
                if (isFirst)
                {
                    sql.AppendFormat("{0} = {1}", AddBracketNotation(fieldAndValue.Field.Name), GetColumnId(fieldAndValue.Field.Name));
                    isFirst = false;
                }
                else
                {
                    sql.AppendFormat(", {0} = {1}", AddBracketNotation(fieldAndValue.Field.Name), GetColumnId(fieldAndValue.Field.Name));
                }
            }

            sql.Append(MakeCardIdWhere());
            return sql.ToString();
        }

        public string GenerateUpdateMarkForDeleteByCardIdSql(Page page, bool markDeleted)
        {
            return GenerateUpdateMarkForDeleteByCardIdSql(page, null, null, markDeleted);
        }
        /// <summary>
        /// Parameter order differs from the short form: markDeleted comes last, after the instance
        /// id and postfix.
        /// </summary>
        public string GenerateUpdateMarkForDeleteByCardIdSql(Page page, String aldeLinInstanceId, String dbTypePostFix, bool markDeleted)
        {
            return GenerateUpdateMarkForDeleteSql(page, false, aldeLinInstanceId, dbTypePostFix, markDeleted);
        }

        public string GenerateUpdateMarkForDeleteAllSql(Page page)
        {
            // The short form always marks rows as deleted; unmarking every row needs the long
            // overload.
            return GenerateUpdateMarkForDeleteAllSql(page, null, null, true);
        }
        public string GenerateUpdateMarkForDeleteAllSql(Page page, String aldeLinInstanceId, String dbTypePostFix, bool markDeleted)
        {
            return GenerateUpdateMarkForDeleteSql(page, true, aldeLinInstanceId, dbTypePostFix, markDeleted);
        }

        /// <summary>
        /// all chooses between every row (no WHERE) and the single card given by the CardId token;
        /// markDeleted writes 1 or 0 directly into the SQL.
        /// </summary>
        public string GenerateUpdateMarkForDeleteSql(Page page, bool all, String aldeLinInstanceId, String dbTypePostFix, bool markDeleted)
        {
            return string.Format(
                "UPDATE {0} SET {1} = {2} {3}", GetTableName(page, aldeLinInstanceId, dbTypePostFix), AddBracketNotation(COLUMN_NAME_DELETED),
                markDeleted ? "1" : "0", all ? string.Empty : MakeCardIdWhere());
        }

        public string GenerateUpdateUnmarkForDeleteByKeysSql(Page page, DataItem dataItem)
        {
            return GenerateUpdateUnmarkForDeleteByKeysSql(page, null, null, dataItem);
        }
        /// <summary>
        /// Clears the flag for the rows matched by key fields, for example to bring back a flagged
        /// card whose keys appear again.
        /// </summary>
        public string GenerateUpdateUnmarkForDeleteByKeysSql(Page page, String aldeLinInstanceId, String dbTypePostFix, DataItem dataItem)
        {
            return string.Format(
                "UPDATE {0} SET {1} = 0 {2}", GetTableName(page, aldeLinInstanceId, dbTypePostFix), AddBracketNotation(COLUMN_NAME_DELETED),
                MakeKeysWhere(page, dataItem));
        }

        public string GenerateUpdateCardIdSql(Page page, OfflineCardId oriCardId, OfflineCardId newCardId)
        {
            return GenerateUpdateCardIdSql(page, oriCardId, newCardId, null, null);
        }

        /// <summary>
        /// Unlike the other builders, the old and new ids are written into the text by
        /// string.Format from their Value properties instead of through GetColumnId tokens.
        /// </summary>
        public string GenerateUpdateCardIdSql(Page page, OfflineCardId oriCardId, OfflineCardId newCardId, String aldeLinInstanceId, String dbTypePostFix)
        {
            return string.Format(
                "UPDATE {0} SET {1} = {2} WHERE {1} = {3}", GetTableName(page, aldeLinInstanceId, dbTypePostFix), AddBracketNotation(COLUMN_NAME_CARD_ID), newCardId.Value,
                oriCardId.Value);
        }

        /// <summary>
        /// Reads NAVKey for one card; deleted rows are not excluded.
        /// </summary>
        public string GenerateKeySelectSql(Page page, String aldeLinInstanceId, String dbTypePostFix)
        {
            return string.Format(
                "SELECT {0} FROM {1} WHERE [{2}] = {3}", COLUMN_NAME_KEY, GetTableName(page, aldeLinInstanceId, dbTypePostFix),
                COLUMN_NAME_CARD_ID, GetColumnId(COLUMN_NAME_CARD_ID));
        }

        public string GenerateCardIdSelectSql(Page page, bool notDeletedOnly, DataItem dataItem)
        {
            return GenerateCardIdSelectSql(page, notDeletedOnly, null, null, dataItem);
        }

        /// <summary>
        /// Returns CardId of rows matching the key fields; notDeletedOnly adds the MarkedForDelete
        /// = 0 test after the key WHERE.
        /// </summary>
        public string GenerateCardIdSelectSql(Page page, bool notDeletedOnly, String aldeLinInstanceId, String dbTypePostFix, DataItem dataItem)
        {
            return string.Format(
                "SELECT {0} FROM {1} {2} {3}", COLUMN_NAME_CARD_ID, GetTableName(page, aldeLinInstanceId, dbTypePostFix),
                MakeKeysWhere(page, dataItem), notDeletedOnly ? MakeDeletedCondition(false) : string.Empty);
        }

        /// <summary>
        /// Idempotent: "Name" becomes "[Name]" and "[Name]" is returned unchanged, so names may be
        /// passed in either form.
        /// </summary>
        public static String AddBracketNotation(String name)
        {
            if (IsSurroundedWithBracketNotation(name))
            {
                return name;
            }

            return string.Format("[{0}]", name);
        }

        /// <summary>
        /// Inverse of AddBracketNotation: "[Name]" gives "Name", "[]" gives an empty string, and
        /// any name not both starting with '[' and ending with ']' is returned as is.
        /// </summary>
        public static String RemoveBracketNotation(String name)
        {
            if (IsSurroundedWithBracketNotation(name))
            {
                return name.Substring(1, name.Length - 2);
            }

            return name;
        }

        private static bool IsSurroundedWithBracketNotation(String name)
        {
            return name.StartsWith("[") && name.EndsWith("]");
        }

        /// <summary>
        /// Writes the select list into sql: CardId and NAVKey first, then each column field of
        /// fieldsNeeded, or of all page fields when fieldsNeeded is null. Fields without their own
        /// column are skipped.
        /// </summary>
        protected static void CollectColumns(Page page, StringBuilder sql, IList<Field> fieldsNeeded)
        {
            sql.AppendFormat("{0}, {1}", AddBracketNotation(COLUMN_NAME_CARD_ID), AddBracketNotation(COLUMN_NAME_KEY));
            foreach (Field field in fieldsNeeded ?? page.Fields)
            {
                if (IsColumnField(field))
                {
                    sql.AppendFormat(", {0}", AddBracketNotation(field.Name));
                }
            }
        }
        
        /// <summary>
        /// Writes escape '\' (one backslash in the SQL text) after a LIKE comparison; other search
        /// types add nothing.
        /// </summary>
        protected static void AppendLikeOperatorEscapeString(StringBuilder sql, FilterSearchType filterSearchType)
        {
            switch (filterSearchType)
            {
            case FilterSearchType.AnyMatch:
            case FilterSearchType.BeginMatch:
                sql.Append(" escape '\\'"); // Escape sequent must be defined for Postgres
                break;
            default:
                return;
            }
        }

    }
}

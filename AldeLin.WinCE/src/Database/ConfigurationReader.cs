/*
 * Loads the configuration tables Page, Field, Relation, Condition, Operation and Filter from a SQL
 * Server Compact database into lists of model objects. Each method runs an unfiltered SELECT * on
 * an already open connection that the caller owns and leaves open. It reads the rows forward once
 * and maps each column by ordinal position into a new object. The six methods share no state and
 * can be called in any order. An empty table gives an empty list. Because the mapping is
 * positional, each table's column order must match the indexes used here.
 */
using System.Collections.Generic;
using System.Text;
using System.Data.SqlServerCe;
using AldeLin.Model.AldeLinConfiguration;

namespace AldeLin.Database
{
    /// <summary>
    /// Only static, stateless readers. Disposing the command and result set stays inside each
    /// method, and the connection stays with the caller.
    /// </summary>
    public static class ConfigurationReader
    {
        /// <summary>
        /// Returns one AldeLinPage per Page row, in the order the engine returns them. No ORDER BY
        /// is given, so callers should not rely on row order.
        /// </summary>
        public static List<AldeLinPage> GetAldeLinPages(SqlCeConnection connection)
        {
            System.Collections.Generic.List<AldeLinPage> pages = new List<AldeLinPage>();
            using (SqlCeCommand cmd = connection.CreateCommand())
            {
                // SELECT * ties the reads below to the table's physical column order. If a column
                // is inserted at position 3, DisplayInMenu would be read from the FirstLineFormat
                // column, and every later index would shift by one.
                cmd.CommandText = "SELECT * FROM Page";
                // ResultSetOptions.None gives a plain forward-only cursor. The using block closes
                // it before the command is disposed.
                using (SqlCeResultSet rs = cmd.ExecuteResultSet(ResultSetOptions.None))
                {
                    // Read returns false at the end of the rows, and also at once for an empty
                    // table.
                    while (rs.Read())
                    {
                        AldeLinPage page = new AldeLinPage();
                        // Ordinals 0 to 20 cover 21 columns. Each getter has to match the stored
                        // column type, for example GetBoolean for the bit flags at 3 and 8 to 10.
                        page.Name = rs.GetString(0); //Name
                        page.LocalizedName = rs.GetString(1); //LocalizedName
                        page.TypeName = rs.GetString(2); //TypeName
                        page.DisplayInMenu = rs.GetBoolean(3); //DisplayInMenu
                        page.FirstLineFormat = rs.GetString(4); //FirstLineFormat
                        page.SecondLineFormat = rs.GetString(5); //SecondLineFormat
                        page.RelatedPageName = rs.GetString(6); //RelatedPageName
                        page.MenuPictureVersion = rs.GetInt32(7); //MenuPictureVersion
                        page.InsertAllowed = rs.GetBoolean(8); //InsertAllowed
                        page.UpdateAllowed = rs.GetBoolean(9); //UpdateAllowed
                        page.DeleteAllowed = rs.GetBoolean(10); //DeleteAllowed
                        page.CategoryLocalizedName = rs.GetString(11); //CategoryLocalizedName
                        // OrderIndex is read as a string here, not as a number.
                        page.OrderIndex = rs.GetString(12); //OrderIndex
                        page.DefaultDrillDown = rs.GetString(13); //DefaultDrillDown
                        page.TableNo = rs.GetInt32(14); //TableNo
                        page.ObjectID = rs.GetInt32(15); //ObjectID
                        page.DefaultKeyNo = rs.GetInt32(16); //DefaultKeyNo
                        page.DefaultKeyAscending = rs.GetBoolean(17); //DefaultKeyAscending
                        page.LastModifiedFieldName = rs.GetString(18); //LastModifiedFieldName
                        page.TabletsOnlyDrillDown = rs.GetBoolean(19); //TabletsOnlyDrillDown
                        page.AutoRefreshOnOpen = rs.GetBoolean(20); //AutoRefreshOnOpen
                        // Every row is added, with no filtering on DisplayInMenu or other flags.
                        // Filtering is left to the callers.
                        pages.Add(page);
                    }
                }
            }
            return pages;
        }

        /// <summary>
        /// Same pattern for the Field table, using 19 columns at ordinals 0 to 18. PageName comes
        /// first here, unlike Page, where Name is at 0.
        /// </summary>
        public static List<AldeLinField> GetAldeLinFields(SqlCeConnection connection)
        {
            System.Collections.Generic.List<AldeLinField> fields = new List<AldeLinField>();
            using (SqlCeCommand cmd = connection.CreateCommand())
            {
                cmd.CommandText = "SELECT * FROM Field";
                using (SqlCeResultSet rs = cmd.ExecuteResultSet(ResultSetOptions.None))
                {
                    while (rs.Read())
                    {
                        AldeLinField field = new AldeLinField();
                        field.PageName = rs.GetString(0); //PageName
                        field.Name = rs.GetString(1); //Name
                        field.TypeName = rs.GetString(2); //TypeName
                        field.LocalizedName = rs.GetString(3); //LocalizedName
                        field.MobileTypeName = rs.GetString(4); //MobileTypeName
                        field.OptionValues = rs.GetString(5); //OptionValues
                        field.OptionCaptions = rs.GetString(6); //OptionCaptions
                        field.ClassName = rs.GetString(7); //ClassName
                        field.FilterTypeName = rs.GetString(8); //FilterTypeName
                        // Ordinals 9 to 12 and 14 are flags read with GetBoolean. Ordinals 16 to
                        // 18 are integers.
                        field.IsKeyField = rs.GetBoolean(9); //IsKeyField
                        field.IsDisplayInMenu = rs.GetBoolean(10); //IsDisplayInMenu
                        field.IsEditable = rs.GetBoolean(11); //IsEditable
                        field.IsVisible = rs.GetBoolean(12); //IsVisible
                        field.FunctionName = rs.GetString(13); //FunctionName
                        field.IsRequiredForInsert = rs.GetBoolean(14); //IsRequiredForInsert
                        field.CategoryLocalizedName = rs.GetString(15); //CategoryLocalizedName
                        field.No = rs.GetInt32(16); //No
                        field.MenuPictureVersion = rs.GetInt32(17); //MenuPictureVersion
                        field.DataLength = rs.GetInt32(18); //DataLength
                        fields.Add(field);
                    }
                }
            }
            return fields;
        }

        /// <summary>
        /// Reads the Relation table, six columns at ordinals 0 to 5. PageName, FieldName and
        /// RelationNo appear to link a row to a field and relation number.
        /// </summary>
        public static List<AldeLinRelation> GetAldeLinRelations(SqlCeConnection connection)
        {
            System.Collections.Generic.List<AldeLinRelation> relations = new List<AldeLinRelation>();
            using (SqlCeCommand cmd = connection.CreateCommand())
            {
                cmd.CommandText = "SELECT * FROM Relation";
                using (SqlCeResultSet rs = cmd.ExecuteResultSet(ResultSetOptions.None))
                {
                    while (rs.Read())
                    {
                        AldeLinRelation relation = new AldeLinRelation();
                        relation.PageName = rs.GetString(0); //PageName
                        relation.FieldName = rs.GetString(1); //FieldName
                        relation.RelationNo = rs.GetInt32(2); //RelationNo
                        relation.RelatedPageName = rs.GetString(3); //RelatedPageName
                        relation.RelatedPageCodeField = rs.GetString(4); //RelatedPageCodeField
                        relation.RelatedPageDescField = rs.GetString(5); //RelatedPageDescField
                        relations.Add(relation);
                    }
                }
            }
            return relations;
        }

        /// <summary>
        /// Reads the Condition table, six columns. The first three ordinals have the same PageName,
        /// FieldName, RelationNo layout as Relation.
        /// </summary>
        public static List<AldeLinCondition> GetAldeLinConditions(SqlCeConnection connection)
        {
            System.Collections.Generic.List<AldeLinCondition> conditions = new List<AldeLinCondition>();
            using (SqlCeCommand cmd = connection.CreateCommand())
            {
                cmd.CommandText = "SELECT * FROM Condition";
                using (SqlCeResultSet rs = cmd.ExecuteResultSet(ResultSetOptions.None))
                {
                    while (rs.Read())
                    {
                        AldeLinCondition condition = new AldeLinCondition();
                        condition.PageName = rs.GetString(0); //PageName
                        condition.FieldName = rs.GetString(1); //FieldName
                        condition.RelationNo = rs.GetInt32(2); //RelationNo
                        condition.SourceFieldName = rs.GetString(3); //SourceFieldName
                        condition.FilterValue = rs.GetString(4); //FilterValue
                        condition.FilterType = rs.GetString(5); //FilterType
                        conditions.Add(condition);
                    }
                }
            }
            return conditions;
        }

        /// <summary>
        /// Reads the Operation table, eight columns at ordinals 0 to 7, with the same three leading
        /// columns as Relation.
        /// </summary>
        public static List<AldeLinOperation> GetAldeLinOperations(SqlCeConnection connection)
        {
            System.Collections.Generic.List<AldeLinOperation> operations = new List<AldeLinOperation>();
            using (SqlCeCommand cmd = connection.CreateCommand())
            {
                cmd.CommandText = "SELECT * FROM Operation";
                using (SqlCeResultSet rs = cmd.ExecuteResultSet(ResultSetOptions.None))
                {
                    while (rs.Read())
                    {
                        AldeLinOperation operation = new AldeLinOperation();
                        operation.PageName = rs.GetString(0); //PageName
                        operation.FieldName = rs.GetString(1); //FieldName
                        operation.RelationNo = rs.GetInt32(2); //RelationNo
                        operation.OperationType = rs.GetString(3); //OperationType
                        operation.DestFieldName = rs.GetString(4); //DestFieldName
                        operation.SourceFieldName = rs.GetString(5); //SourceFieldName
                        operation.FilterValue = rs.GetString(6); //FilterValue
                        operation.FilterType = rs.GetString(7); //FilterType
                        operations.Add(operation);
                    }
                }
            }
            return operations;
        }

        /// <summary>
        /// Reads the Filter table, eight columns. It differs from Operation in that ordinal 3 is
        /// DestFieldName with no OperationType, and ComparisonType is last at 7.
        /// </summary>
        public static List<AldeLinFilter> GetAldeLinFilters(SqlCeConnection connection)
        {
            System.Collections.Generic.List<AldeLinFilter> filters = new List<AldeLinFilter>();
            using (SqlCeCommand cmd = connection.CreateCommand())
            {
                cmd.CommandText = "SELECT * FROM Filter";
                using (SqlCeResultSet rs = cmd.ExecuteResultSet(ResultSetOptions.None))
                {
                    while (rs.Read())
                    {
                        AldeLinFilter filter = new AldeLinFilter();
                        filter.PageName = rs.GetString(0); //PageName
                        filter.FieldName = rs.GetString(1); //FieldName
                        filter.RelationNo = rs.GetInt32(2); //RelationNo
                        filter.DestFieldName = rs.GetString(3); //DestFieldName
                        filter.SourceFieldName = rs.GetString(4); //SourceFieldName
                        filter.FilterValue = rs.GetString(5); //FilterValue
                        filter.FilterType = rs.GetString(6); //FilterType
                        filter.ComparisonType = rs.GetString(7); //ComparisonType
                        filters.Add(filter);
                    }
                }
            }
            // The list is built in full before it is returned. No partial list is handed out if a
            // read throws midway.
            return filters;
        }
    }
}

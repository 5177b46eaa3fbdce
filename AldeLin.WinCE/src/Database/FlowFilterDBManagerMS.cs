/*
 * Stores flow filter items in one configuration table with one row per PageName and FieldName
 * pair. Insert and Update both go through UpdateOrInsert. It loads the whole table into a typed
 * DataSet, finds existing rows by key when updating, adds new rows otherwise, and writes
 * everything back with a single adapter Update. The Get overloads read rows through GetRows, which
 * maps each row to a FlowFilterItem. Delete empties the table.
 */
using System.Collections.Generic;
using System.Data.SqlServerCe;
using System.Globalization;
using AldeLin.Model;
using AldeLin.Model.Configuration;

namespace AldeLin.Database
{
    internal class FlowFilterDBManagerMS : OneTableDBManagerBaseMS, IFlowFilterDBManager<ISQLTransaction>
    {
        /// <summary>
        /// {0} is the table name. The composite primary key allows one row per page and field.
        /// ModifiedTime is the only column declared nullable.
        /// </summary>
        public const string CREATE_SQL = @"CREATE TABLE {0} 
			(
			PageName NVARCHAR(100), 
			FieldName NVARCHAR(100), 
			RealValue NVARCHAR(200), 
			VisibleValue NVARCHAR(200), 
			Modified BIT,
			ModifiedTime BIGINT NULL,
			PRIMARY KEY (PageName, FieldName));";
        const string ADD_MODIFIED_TIME_SQL = "ALTER TABLE {0} ADD COLUMN ModifiedTime BIGINT NULL;";
        const string SET_MODIFIED_TIME_SQL = "UPDATE {0} SET ModifiedTime = 1 WHERE ModifiedTime IS NULL AND Modified = 1;";

        override public string CreateSQLWithoutTableName
        {
            get { return CREATE_SQL; }
        }

        override public string PureTableName
        {
            get { return "FlowFilter"; }
        }

        public FlowFilterDBManagerMS(ISQLConnection connection, bool connectionOwned, string aldeLinInstanceId, string dbTypePostFix)
            : base(connection, connectionOwned, aldeLinInstanceId, DatabaseFileType.Config, dbTypePostFix)
        { }

        public void AddModifiedTimeColumn()
        {
        }

        public void Insert(IList<FlowFilterItem> flowFilters)
        {
            // With updateAlso false every item becomes a new row. An item whose key is already in
            // the table makes adding the row to the keyed DataTable throw, and then nothing is
            // written.
            UpdateOrInsert(flowFilters, false);            
        }

        public void Update(IList<FlowFilterItem> flowFilters)
        {
            // Works as an upsert: items whose key exists overwrite that row, and any others are
            // inserted.
            UpdateOrInsert(flowFilters, true);
        }

        public void Delete()
        {
            // Removes every row, not only the rows for one page.
            using (var cmd = GetCommand("DELETE FROM " + TableName))
            {
                cmd.ExecuteNonQuery();
            }
        }

        private void UpdateOrInsert(IList<FlowFilterItem> flowFilters, bool updateAlso)
        {
            var ds = new DSAldeLin();
            ds.Locale = CultureInfo.InvariantCulture;
            // Renaming the DataSet table to the real table name makes Fill and Update below target
            // ds.FlowFilter.
            ds.FlowFilter.TableName = TableName;
            ISQLDataAdapter adapter = _Connection.CreateDataAdapter(GetCommand(string.Format("SELECT * FROM {0}", TableName)));
            // FillSchema then Fill loads key information and all current rows into memory.
            // FindByPageNameFieldName can only locate existing rows once both have run.
            adapter.FillSchema(ds, TableName);
            adapter.Fill(ds, TableName);

            using (ISQLCommandBuilder cb = adapter.CreateCommandBuilder())
            {
                foreach (FlowFilterItem item in flowFilters)
                {
                    if (updateAlso)
                    {
                        DSAldeLin.FlowFilterRow existRow = ds.FlowFilter.FindByPageNameFieldName(item.PageName,
                                                                                                   item.FieldName);

                        if (existRow != null)
                        {
                            // The command builder creates the update command only when a matching
                            // row is found, and the insert command only when a row is added. The
                            // adapter gets only the commands it needs.
                            if (adapter.UpdateCommand == null)
                                adapter.UpdateCommand = cb.GetUpdateCommand();

                            // Editing the loaded row marks it as modified, so Update writes an
                            // UPDATE for it. The continue skips the insert path.
                            SetRow(item, existRow);
                            continue;
                        }
                    }

                    if (adapter.InsertCommand == null)
                        adapter.InsertCommand = cb.GetInsertCommand();

                    DSAldeLin.FlowFilterRow row = ds.FlowFilter.NewFlowFilterRow();

                    SetRow(item, row);
                    ds.FlowFilter.AddFlowFilterRow(row);
                }

                // One Update call sends every added and modified row. An empty list loads the
                // table and writes nothing.
                adapter.Update(ds, TableName);
            }
        }

        /// <summary>
        /// BeginEdit and EndEdit apply all field changes as one edit. A null ModifiedTime becomes
        /// DBNull through SetModifiedTimeNull, because the typed long property cannot take null.
        /// </summary>
        private static void SetRow(FlowFilterItem flowFilter, DSAldeLin.FlowFilterRow row)
        {
            row.BeginEdit();

            row.PageName = flowFilter.PageName;
            row.FieldName = flowFilter.FieldName;
            row.RealValue = flowFilter.RealValue;
            row.VisibleValue = flowFilter.VisibleValue;
            row.Modified = flowFilter.Modified;

            if (flowFilter.ModifiedTime != null)
            {
                row.ModifiedTime = flowFilter.ModifiedTime.Value;
            }
            else
            {
                row.SetModifiedTimeNull();
            }

            row.EndEdit();
        }

        public IList<FlowFilterItem> Get()
        {
            return GetRows(string.Format("SELECT * FROM {0}", TableName));
        }

        public IList<FlowFilterItem> Get(string pageName)
        {
            // The page name goes in as a parameter, not into the SQL text. AddParameter turns a
            // null page name into DBNull.
            var cmd = GetCommand(string.Format("SELECT * FROM {0} WHERE PageName = @pageName", TableName));
            cmd.AddParameter("@pageName", pageName);
            return GetRows(cmd);
        }

        private IList<FlowFilterItem> GetRows(string sql)
        {
            return GetRows(GetCommand(sql));
        }

        /// <summary>
        /// Only Fill runs here, without FillSchema. The command decides which rows come back, and
        /// each row is copied into a new FlowFilterItem.
        /// </summary>
        private IList<FlowFilterItem> GetRows(ISQLCommand command)
        {
            var ds = new DSAldeLin();
            ds.Locale = CultureInfo.InvariantCulture;
            ds.FlowFilter.TableName = TableName;
            ISQLDataAdapter dataAdapter = _Connection.CreateDataAdapter(command);
            dataAdapter.Fill(ds, TableName);

            var list = new List<FlowFilterItem>();
            foreach (DSAldeLin.FlowFilterRow row in ds.FlowFilter.Rows)
            {
                // A NULL ModifiedTime must be checked with IsModifiedTimeNull first, since reading
                // the typed property on a null cell throws; such a row gives ModifiedTime null.
                list.Add(new FlowFilterItem
                         {
                             PageName = row.PageName, 
                             FieldName = row.FieldName,
                             RealValue = row.RealValue,
                             VisibleValue = row.VisibleValue,
                             ModifiedTime = row.IsModifiedTimeNull() ? (long?)null : row.ModifiedTime,
                         });
            }
            // A table or page with no rows gives an empty list, not null.
            return list;
        }
    }
}

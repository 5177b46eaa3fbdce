/*
 * Stores flow filter values in the FlowFilter table, one row per page name and field name pair.
 * Rows are written by plain insert or by update-or-insert, or all cleared at once. They are read
 * back as a whole, per page, or through SQL supplied by the caller, and CreateFFItem turns each
 * row into a FlowFilterItem. AddModifiedTimeColumn brings an older table that lacks ModifiedTime
 * up to the schema that GetCreateSQLs creates.
 */
using SQLite;
using System.Collections.Generic;
using System.Linq;
using AldeLin.Model.Configuration;

namespace AldeLin.Database
{
	class FlowFilterDBManager : SimpleDBManagerBase, IFlowFilterDBManager<object>
	{
		[TableAttribute("FlowFilter")]
		class FlowFilterRow
		{
			[PrimaryKeyAttribute()]
			public string PageName { get; set; }
			/// <summary>
			/// The key is the pair (PageName, FieldName), as in the CREATE statement, so a page can
			/// hold any number of fields but each field only once.
			/// </summary>
			[PrimaryKeyAttribute()]
			public string FieldName { get; set; }
			public string RealValue { get; set; }
			public string VisibleValue { get; set; }
			public bool Modified { get; set; }
			public long? ModifiedTime { get; set; } = null;
		}

		public FlowFilterDBManager(SQLiteConnection connection)  : base(connection)
		{
		}

		public string[] GetCreateSQLs(string dbTypePostFix)
		{
			return new string[] {@"CREATE TABLE IF NOT EXISTS [FlowFilter] 
			(
			[PageName] TEXT, 
			[FieldName] TEXT, 
			[RealValue] TEXT, 
			[VisibleValue] TEXT, 
			[Modified] BOOLEAN, 
			[ModifiedTime] INT64 NULL,
			PRIMARY KEY ([PageName], [FieldName]))"};
		}

		public string[] GetTableNames(string dbTypePostFix)
		{
			return new string[] { "FlowFilter" };
		}

		/*
		// Update FlowFilter table with new column, for tracking the modified time of filters
		*/
		public void AddModifiedTimeColumn()
		{
			var dbHelper = new DatabaseHelper(_Connection);

			// The check comes first because SQLite rejects adding a column that already exists,
			// which makes repeated calls harmless. The column must exist before the UPDATE below
			// can set it.
			if (!dbHelper.CheckColumnExists("FlowFilter", "ModifiedTime"))
			{
				// Create new column
				dbHelper.RunSql("ALTER TABLE FlowFilter ADD COLUMN ModifiedTime INT64 NULL;");
				// Set existing modified filters to modifiedtime 1 (modifed at epoc + 1 microsecond)
				dbHelper.RunSql("UPDATE FlowFilter SET ModifiedTime = 1 WHERE ModifiedTime IS NULL AND Modified = 1;");
			}
		}


		/// <summary>
		/// Inserts each item without looking for an existing row, so it expects page and field
		/// pairs that are not stored yet; a stored pair fails on the primary key. Update covers
		/// that case.
		/// </summary>
		public void Insert(IList<FlowFilterItem> flowFilters)
		{
			foreach(var ffItem in flowFilters)
			{
				var ffRow = new FlowFilterRow() {
					PageName = ffItem.PageName, FieldName = ffItem.FieldName, RealValue = ffItem.RealValue,
					VisibleValue = ffItem.VisibleValue, Modified = ffItem.Modified, ModifiedTime = ffItem.ModifiedTime
				};
				_Connection.Insert(ffRow);
			}
		}

        public void Update(IList<FlowFilterItem> flowFilters)
        {
            foreach (var ffItem in flowFilters)
            {
                // Bind adds values by position. The six Bind calls must therefore follow the order
                // in which the parameters appear in the SQL text, not match their names.
                var updateCommand = _Connection.CreateCommand("UPDATE FlowFilter SET RealValue=@RealValue, VisibleValue=@VisibleValue, Modified=@Modified, ModifiedTime=@ModifiedTime " +
                        "WHERE PageName=@PageName AND FieldName=@FieldName");
                updateCommand.Bind(ffItem.RealValue);
                updateCommand.Bind(ffItem.VisibleValue);
                updateCommand.Bind(ffItem.Modified);
                updateCommand.Bind(ffItem.ModifiedTime);
                updateCommand.Bind(ffItem.PageName);
                updateCommand.Bind(ffItem.FieldName);
                int updated = updateCommand.ExecuteNonQuery();
                // Zero changed rows means this page and field pair is not stored yet, so the same
                // values are inserted, here bound in the INSERT column order.
                if (updated == 0)
                {
                    var insertCommand = _Connection.CreateCommand("INSERT INTO FlowFilter (PageName, FieldName, RealValue, VisibleValue, Modified, ModifiedTime) "
                            + "VALUES (@PageName, @FieldName, @RealValue, @VisibleValue, @Modified, @ModifiedTime)");
                    insertCommand.Bind(ffItem.PageName);
                    insertCommand.Bind(ffItem.FieldName);
                    insertCommand.Bind(ffItem.RealValue);
                    insertCommand.Bind(ffItem.VisibleValue);
                    insertCommand.Bind(ffItem.Modified);
                    insertCommand.Bind(ffItem.ModifiedTime);
                    insertCommand.ExecuteNonQuery();
                }
            }
        }

		public void Delete()
		{
			_Connection.Execute("DELETE FROM FlowFilter");
		}

		public IList<FlowFilterItem> Get()
		{
			return GetRows("SELECT * FROM FlowFilter");
		}

		public IList<FlowFilterItem> Get(string pageName)
		{
			return _Connection.CreateCommand("SELECT * FROM FlowFilter WHERE PageName = ?", pageName).ExecuteQuery<FlowFilterRow>().Select(r => CreateFFItem(r)).ToList();
		}

		/// <summary>
		/// Runs the given SQL as it is, so the statement must select columns that map onto
		/// FlowFilterRow.
		/// </summary>
		public IList<FlowFilterItem> GetRows(string sql)
		{
			return _Connection.CreateCommand(sql).ExecuteQuery<FlowFilterRow>().Select(r => CreateFFItem(r)).ToList();
		}

        private static FlowFilterItem CreateFFItem(FlowFilterRow row)
        {
            return new FlowFilterItem
            {
                PageName = row.PageName,
                FieldName = row.FieldName,
                RealValue = row.RealValue,
                VisibleValue = row.VisibleValue,
                ModifiedTime = row.ModifiedTime
            };
        }
	}
}

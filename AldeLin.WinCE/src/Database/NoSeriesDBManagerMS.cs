/*
 * Stores number-series settings, one per page, in a NoSeries table of the configuration database,
 * using a typed DataSet and data adapter. Insert and Update load the whole table, find rows by
 * PageName and write the changes back through commands generated by the command builder. The Get
 * overloads and GetRows read rows into NoSeries objects keyed by PageName. Delete empties the
 * table.
 */
using System.Globalization;
using System.Collections.Generic;
using System.Linq;
using AldeLin.Model.Configuration;

namespace AldeLin.Database
{
	internal class NoSeriesDBManagerMS : OneTableDBManagerBaseMS, INoSeriesDBManager<ISQLTransaction>
	{
		/// <summary>
		/// PageName is the primary key, so each page has at most one series row.
		/// </summary>
		public const string CREATE_SQL = @"CREATE TABLE {0} (PageName nvarchar(100), FieldName nvarchar(100), Last nvarchar(100), Increment INT, PRIMARY KEY (PageName));";

		public override string CreateSQLWithoutTableName
		{
			get { return CREATE_SQL; }
		}

		public override string PureTableName
		{
			get { return "NoSeries"; }
		}

        public NoSeriesDBManagerMS(ISQLConnection connection, bool connectionOwned, string aldeLinInstanceId, string dbTypePostFix) :
			base(connection, connectionOwned, aldeLinInstanceId, DatabaseFileType.Config, dbTypePostFix)
		{
		}

        public void Insert(IDictionary<string, NoSeries> noSeries)
		{
			DSAldeLin ds = new DSAldeLin();
            // An invariant locale keeps DataSet comparisons and conversions independent of the
            // device culture.
            ds.Locale = CultureInfo.InvariantCulture;
			ds.NoSeries.TableName = TableName;
			

			ISQLDataAdapter adapter = _Connection.CreateDataAdapter(GetCommand(string.Format("SELECT * FROM {0}", TableName)));
			// FillSchema runs before Fill so the table carries the database schema and key before
			// any rows are looked up or commands generated.
			adapter.FillSchema(ds, TableName);
			adapter.Fill(ds, TableName);

            using (ISQLCommandBuilder builder = adapter.CreateCommandBuilder())
            {

                foreach (NoSeries noSery in noSeries.Values)
                {
                    DSAldeLin.NoSeriesRow row = ds.NoSeries.FindByPageName(noSery.PageName);
                    if (row != null)
                    {
                        // Update and insert commands are created only the first time a matching
                        // case occurs, so a batch of pure inserts never builds an update command.
                        if (adapter.UpdateCommand == null)
                        {
                            adapter.UpdateCommand = builder.GetUpdateCommand();
                        }

                        row.BeginEdit();
                        row.FieldName = noSery.FieldName;
                        row.Last = noSery.Last;
                        row.Increment = noSery.Increment;
                        row.EndEdit();
                    }
                    else
                    {
                        if (adapter.InsertCommand == null)
                        {
                            adapter.InsertCommand = builder.GetInsertCommand();
                        }

                        ds.NoSeries.AddNoSeriesRow(noSery.PageName, noSery.FieldName,
                            noSery.Last, noSery.Increment);
                    }
                }
                // All changes for the whole dictionary are written in one adapter.Update after the
                // loop. Two entries with the same PageName would both land on one row, and the
                // later one wins.
                adapter.Update(ds, TableName);
            }
		}

		public void Delete()
		{
			using (ISQLCommand cmd = GetCommand("DELETE FROM " + TableName))
			{
				cmd.ExecuteNonQuery();
			}
		}

        /// <summary>
        /// The page must already have a row. FindByPageName returns null otherwise, and
        /// row.BeginEdit then throws; unlike Insert, this method never adds a row.
        /// </summary>
        public void Update(NoSeries noSeries)
		{
			DSAldeLin ds = new DSAldeLin();
            ds.Locale = CultureInfo.InvariantCulture;
			ds.NoSeries.TableName = TableName;

			ISQLDataAdapter adapter = _Connection.CreateDataAdapter(GetCommand(string.Format("SELECT * FROM {0}", TableName)));
			adapter.FillSchema(ds, TableName);
			adapter.Fill(ds, TableName);

            using (ISQLCommandBuilder builder = adapter.CreateCommandBuilder())
            {
                DSAldeLin.NoSeriesRow row = ds.NoSeries.FindByPageName(noSeries.PageName);
                adapter.UpdateCommand = builder.GetUpdateCommand();
                row.BeginEdit();
                row.FieldName = noSeries.FieldName;
                row.Last = noSeries.Last;
                row.Increment = noSeries.Increment;
                row.EndEdit();
                adapter.Update(ds, TableName);
            }
		}


        public IDictionary<string, NoSeries> Get() 
		{
			return GetRows(string.Format("SELECT * FROM {0}", TableName));
		}

        public NoSeries Get(string pageName)
		{
			// A null page name is treated as empty, and single quotes are doubled for the SQL
			// literal, so a'b becomes 'a''b'.
			var series = GetRows(string.Format("SELECT * FROM {0} WHERE PageName = '{1}'", TableName, (pageName ?? string.Empty).Replace("'", "''")));
			if (series.Count == 0)
			{
				return null;
			}
			// Because PageName is the key, the dictionary holds at most one entry here.
			return series.Values.First();
		}

        public IDictionary<string, NoSeries> GetRows(string sql) 
		{
            var newNoSeries = new Dictionary<string, NoSeries>();

			DSAldeLin ds = new DSAldeLin();
            ds.Locale = CultureInfo.InvariantCulture;
			ds.NoSeries.TableName = TableName;

			ISQLDataAdapter adapter = _Connection.CreateDataAdapter(GetCommand(sql));
            adapter.Fill(ds, TableName);

			foreach (DSAldeLin.NoSeriesRow row in ds.NoSeries.Rows)
			{
				// Entries are keyed by PageName, so a repeated page name overwrites the earlier
				// entry.
				newNoSeries[row.PageName] = new NoSeries 
                    {  
                        PageName = row.PageName,  
                        FieldName = row.FieldName,
						Last = row.Last,
						Increment = row.Increment
					};
			}

			return newNoSeries;
		}
	}
}

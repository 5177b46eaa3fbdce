/*
 * Persists number series, each made of a page name, field name, last value and increment, in a
 * NoSeries table keyed by page name on a shared SQLite connection. Delete and Insert work on the
 * whole set, Get returns it as a dictionary keyed by page name, and Update and Get(pageName) work
 * on a single row. Rows are copied field by field between the NoSeries model and the private
 * mapped row class in both directions.
 */
using AldeLin.Model.Configuration;
using SQLite;
using System.Collections.Generic;

namespace AldeLin.Database
{
    class NoSeriesDBManager : SimpleDBManagerBase, INoSeriesDBManager<object>
    {
		/// <summary>
		/// Used by the create SQL, every query and the Table attribute, so the mapped class and the
		/// raw SQL always name the same table.
		/// </summary>
		const string TABLE_NO_SERIES = "NoSeries";
		const string COLUMN_PAGE_NAME = "PageName";

		public NoSeriesDBManager(SQLiteConnection connection) : base(connection)
        {
        }

        public string[] GetCreateSQLs(string dbTypePostFix)
        {
            return new string[] { $"CREATE TABLE IF NOT EXISTS [{TABLE_NO_SERIES}] ([{COLUMN_PAGE_NAME}] TEXT, [FieldName] TEXT, [Last] TEXT, [Increment] INT, PRIMARY KEY ([{COLUMN_PAGE_NAME}]))" };
        }

		public string[] GetTableNames(string dbTypePostFix)
		{
			return new string[] { TABLE_NO_SERIES };
		}

		/// <summary>
		/// Only the dictionary values are stored; the keys are ignored and each row is keyed by its
		/// own PageName. A page name already in the table breaks the primary key, so inserting the
		/// same set again needs Delete first.
		/// </summary>
		public void Insert(IDictionary<string, NoSeries> noSeries)
        {
            foreach (var qry in noSeries.Values)
            {
                var noSeriesDB = new NoSeriesRow
                {
                    PageName = qry.PageName,
                    FieldName = qry.FieldName,
                    Last = qry.Last,
                    Increment = qry.Increment
                };
                _Connection.Insert(noSeriesDB);
            }
        }

        public void Delete()
        {
            _Connection.Execute($"DELETE FROM {TABLE_NO_SERIES}");
        }

        /// <summary>
        /// Page names are unique by the primary key, so no entry is overwritten while the result is
        /// built; an empty table gives an empty dictionary.
        /// </summary>
        public IDictionary<string, NoSeries> Get()
        {
            var result = new Dictionary<string, NoSeries>();

            var lst = _Connection.CreateCommand($"SELECT * FROM {TABLE_NO_SERIES}").ExecuteQuery<NoSeriesRow>();
            foreach(var value in lst)
            {
                result[value.PageName] = new NoSeries
                {
                    PageName = value.PageName,
                    FieldName = value.FieldName,
                    Last = value.Last,
                    Increment = value.Increment
                };
            }

            return result;
        }

        /// <summary>
        /// Matches the row by its PageName primary key and overwrites the other three columns. A
        /// page name not in the table changes nothing, because the returned row count is not
        /// checked.
        /// </summary>
        public void Update(NoSeries noSeries)
        {
            var noSeriesRow = new NoSeriesRow() { PageName = noSeries.PageName, FieldName = noSeries.FieldName, Last = noSeries.Last, Increment = noSeries.Increment };
            _Connection.Update(noSeriesRow);
        }

		/// <summary>
		/// The page name is bound as a ? parameter. At most one row can match, so the loop returns
		/// on its first row or falls through to null.
		/// </summary>
		public NoSeries Get(string pageName)
		{
			var noSeriesRows = _Connection.CreateCommand($"SELECT * FROM {TABLE_NO_SERIES} WHERE {COLUMN_PAGE_NAME} = ?", pageName).ExecuteQuery<NoSeriesRow>();
			foreach (var value in noSeriesRows)
			{
				return new NoSeries
				{
					PageName = value.PageName,
					FieldName = value.FieldName,
					Last = value.Last,
					Increment = value.Increment
				};
			}

			return null;
		}

		[Table(TABLE_NO_SERIES)]
        private class NoSeriesRow
        {
            [PrimaryKey]
            //a way of indentifying
            public string PageName { get; set; }
            //ex. No., No. Series
            public string FieldName { get; set; }
            //last field value ex. for  No. single -> KASSE 35
            public string Last { get; set; }
            //the count
            public int Increment { get; set; }
        }
    }
}

/*
 * Keeps one key selection per page in a SQLite table keyed by page number, converting between
 * UserKeySelection objects and a private row class. Writes go through Insert, which updates an
 * existing row or adds a new one, and through Update; reads load either the whole table or a
 * single page. Each selection carries a Status, stored as an integer, and an optional
 * ModifiedTime, and GetModified returns those whose status marks a pending change.
 * AddModifiedTimeColumn brings tables created without ModifiedTime up to the current schema.
 */
using AldeLin.Model.Configuration;
using SQLite;
using System;
using System.Collections.Generic;
using System.Linq;

namespace AldeLin.Database
{
	/// <summary>
	/// Provides CRUD operations for the <see cref="UserKeySelection"/> table.
	/// </summary>
	public class UserKeySelectionDBManager : SimpleDBManagerBase, IUserKeySelectionDBManager<object>
	{
		private const string TableName = "UserKeySelection";

		/// <summary>
		/// Defines a table with User Key Selection.
		/// </summary>
		[Table(TableName)]
		private class UserKeySelectionRow
		{
			/// <summary>
			/// PageNo is the key, so each page holds at most one selection, and the Update calls
			/// locate rows by page number.
			/// </summary>
			[PrimaryKey]
			public int PageNo { get; set; }

			public int KeyNo { get; set; }

			public bool Ascending { get; set; }

			public int Status { get; set; }

			public long? ModifiedTime { get; set; } = null;
		}

		/// <summary>
		/// Creates a new <see cref="UserKeySelectionDBManager"/> instance.
		/// </summary>
		/// <param name="connection">The <see cref="SQLiteConnection"/> to use.</param>
		public UserKeySelectionDBManager(SQLiteConnection connection) : base(connection)
		{
		}

		/// <inheritdoc />
		public string[] GetCreateSQLs(string dbTypePostFix)
		{
			// The ModifiedTime column is already part of this statement, so a table created here
			// needs no migration by AddModifiedTimeColumn.
			return new[]
			{
				"CREATE TABLE IF NOT EXISTS UserKeySelection\r\n\t\t\t(\r\n\t\t\tPageNo INT PRIMARY KEY NOT NULL,\r\n\t\t\tKeyNo INT NOT NULL,\r\n\t\t\tAscending INTEGER NOT NULL,\r\n\t\t\tStatus INTEGER NOT NULL,\r\n\t\t\tModifiedTime INT64 NULL\r\n\t\t\t);"
			};
		}

		public string[] GetTableNames(string dbTypePostFix)
		{
			return new[] { TableName };
		}

		/// <inheritdoc />
		public void AddModifiedTimeColumn()
		{
			var dbHelper = new DatabaseHelper(_Connection);

			// The column check makes the migration take effect once; after the column exists,
			// later calls do nothing.
			if (!dbHelper.CheckColumnExists(TableName, nameof(UserKeySelectionRow.ModifiedTime)))
			{
				dbHelper.RunSql($"ALTER TABLE {TableName} ADD COLUMN {nameof(UserKeySelectionRow.ModifiedTime)} INT64 NULL;");
				// Rows that already carried unsynchronized New or Modified changes before the
				// column existed get ModifiedTime 1, so they are not left NULL next to rows
				// modified later.
				dbHelper.RunSql($"UPDATE {TableName} SET {nameof(UserKeySelectionRow.ModifiedTime)} = 1 WHERE {nameof(UserKeySelectionRow.ModifiedTime)} IS NULL AND ({nameof(UserKeySelectionRow.Status)} = {(int)UserKeySelection.State.New} OR {nameof(UserKeySelectionRow.Status)} = {(int)UserKeySelection.State.Modified});");
			}
		}

		/// <inheritdoc />
		public void Insert(IList<UserKeySelection> userKeySelections)
		{
			foreach (UserKeySelection userKeySelection in userKeySelections)
			{
				var newRow = CreateRow(userKeySelection);

				// Update matches on PageNo and returns the changed row count; 0 means the page has
				// no row yet, so the selection is inserted instead.
				if (_Connection.Update(newRow) == 0)
				{
					_Connection.Insert(newRow);
				}
			}
		}

		/// <inheritdoc />
		public void Update(UserKeySelection userKeySelection)
		{
			var row = CreateRow(userKeySelection);
			// The affected row count is ignored, so updating a page without a stored row stores
			// nothing and raises no error.
			_Connection.Update(row);
		}

		private IList<UserKeySelection> Get()
		{
			string getSQL = $"SELECT * FROM {TableName}";

			return _Connection.CreateCommand(getSQL).ExecuteQuery<UserKeySelectionRow>()
							.Select(r => CreateUKS(r))
							.ToList();
		}

		/// <inheritdoc />
		public IList<UserKeySelection> Get(string customerNo, CustomerNoFiltering filterType)
		{
			// NoFilter yields an empty array; any other filter value returns every row of the
			// table.
			if (filterType == CustomerNoFiltering.NoFilter)
			{
				return Array.Empty<UserKeySelection>();
			}

			return Get();
		}

		/// <inheritdoc />
		public UserKeySelection Get(Page page, string customerNo)
		{
			string getSQL = $"SELECT * FROM {TableName} WHERE {nameof(UserKeySelectionRow.PageNo)} = ?";

			// Binds the page's ObjectID to the positional ? parameter; returns null when the page
			// has no stored selection.
			return _Connection.CreateCommand(getSQL, page.ObjectID).ExecuteQuery<UserKeySelectionRow>()
							.Select(r => CreateUKS(r))
							.FirstOrDefault();
		}

		/// <inheritdoc />
		public IList<UserKeySelection> GetModified()
		{
			// Every state other than NotModified counts as pending change.
			return Get().Where(uks => uks.Status != UserKeySelection.State.NotModified).ToList();
		}

		/// <inheritdoc />
		public void DeleteAll()
		{
			new DatabaseHelper(_Connection).DeleteDataFromTable(TableName);
		}

		private static UserKeySelectionRow CreateRow(UserKeySelection uks)
		{
			return new UserKeySelectionRow()
			{
				PageNo = uks.PageNo,
				KeyNo = uks.KeyNo,
				Ascending = uks.Ascending,
				Status = (int)uks.Status,
				ModifiedTime = uks.ModifiedTime
			};
		}

		/// <summary>
		/// Casts the stored integer back to the State enum, the reverse of the cast in CreateRow.
		/// </summary>
		private static UserKeySelection CreateUKS(UserKeySelectionRow row)
		{
			return new UserKeySelection()
			{
				PageNo = row.PageNo,
				KeyNo = row.KeyNo,
				Ascending = row.Ascending,
				Status = (UserKeySelection.State)row.Status,
				ModifiedTime = row.ModifiedTime
			};
		}
	}
}

using SQLite;
using System.Collections.Generic;
using System.Linq;

namespace AldeLin.Database
{

	/// <summary>
	/// Handles CRUD operations for the <see cref="UserInfo"/> table.
	/// </summary>
	internal class UserInfoDBManager : SimpleDBManagerBase, IUserInfoDBManagerTransaction<object>
	{
		/// <summary>
		/// Used both as the mapped table name and in the raw SQL, so renaming it changes which
		/// table every query reads.
		/// </summary>
		private const string TableName = "UserInfo";

		/// <summary>
		/// Defines a table with User Info.
		/// </summary>
		[Table(TableName)]
		private class UserInfoRow
		{
			[PrimaryKey]
			public string Name { get; set; }

			public string Value { get; set; }
		}

		/// <summary>
		/// Creates a new <see cref="UserInfoDBManager"/> instance.
		/// </summary>
		/// <param name="connection">The <see cref="SQLiteConnection"/> to use.</param>
		public UserInfoDBManager(SQLiteConnection connection) : base(connection)
		{
		}

		/// <inheritdoc />
		public string[] GetCreateSQLs(string dbTypePostFix)
		{
			return new[]
			{
				$"CREATE TABLE IF NOT EXISTS [{TableName}] ([Name] TEXT, [Value] TEXT, PRIMARY KEY ([Name]))"
			};
		}

		/// <inheritdoc />
		public string[] GetTableNames(string dbTypePostFix)
		{
			return new[] { TableName };
		}

		/// <inheritdoc />
		public void Insert(Dictionary<string, string> userInfos)
		{
			foreach (KeyValuePair<string, string> keyValuePair in userInfos)
			{
				var newRow = new UserInfoRow
				{
					Name = keyValuePair.Key,
					Value = keyValuePair.Value
				};

				// Update returns zero when no row has this Name, so the pair is inserted instead;
				// an existing name keeps one row with the new value rather than failing on the
				// primary key.
				if (_Connection.Update(newRow) == 0)
				{
					_Connection.Insert(newRow);
				}
			}
		}

		/// <inheritdoc />
		public Dictionary<string, string> Get()
		{
			string getSQL = $"SELECT * FROM {TableName}";

			// Name is the primary key, so ToDictionary never sees a duplicate key here; an empty
			// table yields an empty dictionary.
			return _Connection.CreateCommand(getSQL).ExecuteQuery<UserInfoRow>()
				.ToDictionary(ui => ui.Name, ui => ui.Value);
		}

		/// <inheritdoc />
		public void DeleteAll()
		{
			new DatabaseHelper(_Connection).DeleteDataFromTable(TableName);
		}
	}
}

/*
 * Stores per-page sort-key choices, optionally per customer, in a UserKeySelection table of the
 * configuration database. Writes go through a typed DataSet. Rows are matched on PageNo and
 * CustomerNo, and SetRow copies the model into a row, storing a null customer as an empty string
 * and a missing ModifiedTime as a database null. Get builds a SELECT with a customer filter chosen
 * by CustomerNoFiltering. The other read methods narrow that list in memory, and DeleteAll
 * delegates clearing the table to DatabaseHelperMS.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using AldeLin.Model.Configuration;

namespace AldeLin.Database
{
    internal class UserKeySelectionDBManagerMS : OneTableDBManagerBaseMS, IUserKeySelectionDBManager<ISQLTransaction>
    {
        /// <summary>
        /// The key is PageNo plus CustomerNo, and "no customer" is stored as an empty string. This
        /// is why lookups and SetRow substitute string.Empty for null.
        /// </summary>
        private const string CREATE_SQL = @"CREATE TABLE {0} 
			(
			PageNo int, 
			KeyNo int, 
			Ascending bit, 
			Status int, 
			ModifiedTime bigint NULL,
			CustomerNo NVARCHAR(200),
			PRIMARY KEY (PageNo, CustomerNo));";

        public override string CreateSQLWithoutTableName
        {
            get { return CREATE_SQL; }
        }

        public override string PureTableName
        {
            get { return "UserKeySelection"; }
        }

        public UserKeySelectionDBManagerMS(ISQLConnection connection, bool connectionOwned, string aldeLinInstanceId, string dbTypePostFix) :
			base(connection, connectionOwned, aldeLinInstanceId, DatabaseFileType.Config, dbTypePostFix)
		{
		}

		public void AddModifiedTimeColumn()
		{
		}

        public void Insert(IList<UserKeySelection> userKeySelections)
		{
			DSAldeLin ds = new DSAldeLin();
            ds.Locale = System.Globalization.CultureInfo.InvariantCulture;
			ds.UserKeySelection.TableName = TableName;

			ISQLDataAdapter adapter = _Connection.CreateDataAdapter(GetCommand(InsertTableNameToSql("SELECT * FROM {0}")));
			adapter.FillSchema(ds, TableName);
			adapter.Fill(ds, TableName);

            using (ISQLCommandBuilder builder = adapter.CreateCommandBuilder())
            {
                foreach (UserKeySelection userKeySelection in userKeySelections)
                {
                    // A null CustomerNo is searched as empty, matching how SetRow stores it.
                    DSAldeLin.UserKeySelectionRow row = ds.UserKeySelection.FindByPageNoCustomerNo(userKeySelection.PageNo, userKeySelection.CustomerNo ?? string.Empty);
                    if (row != null)
                    {
                        if (adapter.UpdateCommand == null)
                        {
                            adapter.UpdateCommand = builder.GetUpdateCommand();
                        }

                        SetRow(userKeySelection, row);
                    }
                    else
                    {
                        if (adapter.InsertCommand == null)
                        {
                            adapter.InsertCommand = builder.GetInsertCommand();
                        }

                        DSAldeLin.UserKeySelectionRow newRow = ds.UserKeySelection.NewUserKeySelectionRow();
                        SetRow(userKeySelection, newRow);
                        ds.UserKeySelection.AddUserKeySelectionRow(newRow);
                    }
                    // Unlike the NoSeries manager, each item is written to the database as soon as
                    // it is processed, inside the loop.
                    adapter.Update(ds, TableName);
                }
            }
		}

		private static void SetRow(UserKeySelection userKeySelection, DSAldeLin.UserKeySelectionRow row) 
		{
			row.BeginEdit();
			row.KeyNo = userKeySelection.KeyNo;
			row.PageNo = userKeySelection.PageNo;
			row.Ascending = userKeySelection.Ascending;
			row.Status = (int)userKeySelection.Status;
			row.CustomerNo = userKeySelection.CustomerNo ?? string.Empty;
            // A missing ModifiedTime is written as a database null, which Get turns back into a
            // null long.
            if (userKeySelection.ModifiedTime.HasValue)
            {
                row.ModifiedTime = userKeySelection.ModifiedTime.Value;
            }
            else
            {
                row.SetModifiedTimeNull();
            }
			row.EndEdit();
		}

        public IList<UserKeySelection> Get(string customerNo, CustomerNoFiltering filterType)
		{
			var userKeySelections = new List<UserKeySelection>();

			DSAldeLin ds = new DSAldeLin();
            ds.Locale = System.Globalization.CultureInfo.InvariantCulture;
			ds.UserKeySelection.TableName = TableName;
			
			const string selectSQL = "SELECT * FROM {0}";
			string sql = selectSQL;
            // With Filter, an empty or null customer selects the rows with no customer, and any
            // other value selects an exact match with quotes doubled. Set selects every row that
            // has a customer, and any other filter value adds no WHERE clause.
            if (filterType == CustomerNoFiltering.Filter)
            {
                if (string.IsNullOrEmpty(customerNo))
                {
                    sql += " WHERE len(CustomerNo) = 0";
                }
                else
                {
                    sql += string.Format(" WHERE CustomerNo = '{0}'", customerNo.Replace("'", "''"));
                }
            }
            else if (filterType == CustomerNoFiltering.Set)
            {
                sql += " WHERE len(CustomerNo) > 0";
            }
			

			ISQLDataAdapter adapter = _Connection.CreateDataAdapter(GetCommand(InsertTableNameToSql(sql)));
			adapter.Fill(ds, TableName);

			foreach (DSAldeLin.UserKeySelectionRow row in ds.UserKeySelection.Rows)
			{
				userKeySelections.Add(new UserKeySelection()
				{
					Ascending = row.Ascending,
					KeyNo = row.KeyNo,
					PageNo = row.PageNo,
					Status = (UserKeySelection.State)row.Status,
					ModifiedTime = row.IsModifiedTimeNull() ? null : (long?)row.ModifiedTime,
					CustomerNo = row.CustomerNo
				});
			}
			return userKeySelections;
		}

        public UserKeySelection Get(Page page, string customerNo)
		{
			var userKeySelections = Get(customerNo, CustomerNoFiltering.Filter);
			if (userKeySelections.Count == 0)
			{
				return null;
			}
            // This returns the first selection whose PageNo equals the page's ObjectID, or null
            // when that customer has none for the page.
            return userKeySelections.Where(uks => uks.PageNo == page.ObjectID).FirstOrDefault();
		}
		
		public IList<UserKeySelection> GetModified()
		{
			// Only rows without a customer are considered, and of those, every row whose Status is
			// anything but NotModified is returned.
			var userKeySelections = Get((string)null, CustomerNoFiltering.Filter);
			if (userKeySelections.Count == 0)
			{
				return new List<UserKeySelection>();
			}

            return userKeySelections.Where(uks => uks.Status != UserKeySelection.State.NotModified).ToList();
		}

        
        public void Update(UserKeySelection userKeySelection)
		{
			DSAldeLin ds = new DSAldeLin();
            ds.Locale = System.Globalization.CultureInfo.InvariantCulture;
			ds.UserKeySelection.TableName = TableName;

			const string selectSQL = "SELECT * FROM {0} WHERE PageNo=";

			// The query loads only the rows for this PageNo, across all customers. The page number
			// is an int appended directly to the SQL.
			ISQLDataAdapter adapter = _Connection.CreateDataAdapter(GetCommand(InsertTableNameToSql(selectSQL + userKeySelection.PageNo)));
			adapter.FillSchema(ds, TableName);
			adapter.Fill(ds, TableName);
            using (ISQLCommandBuilder builder = adapter.CreateCommandBuilder())
            {
                DSAldeLin.UserKeySelectionRow row = ds.UserKeySelection.FindByPageNoCustomerNo(userKeySelection.PageNo, userKeySelection.CustomerNo ?? string.Empty);
                // When a customer is given but has no row, the method retries the lookup with a
                // null customer number.
                if ((row == null) && (!string.IsNullOrEmpty(userKeySelection.CustomerNo)))
                {
                    row = ds.UserKeySelection.FindByPageNoCustomerNo(userKeySelection.PageNo, null);
                }
                if (row == null)
                {
                    if (adapter.InsertCommand == null)
                    {
                        adapter.InsertCommand = builder.GetInsertCommand();
                    }

                    DSAldeLin.UserKeySelectionRow newRow = ds.UserKeySelection.NewUserKeySelectionRow();
                    SetRow(userKeySelection, newRow);
                    ds.UserKeySelection.AddUserKeySelectionRow(newRow);
                    adapter.Update(ds, TableName);
                }
                else
                {
                    adapter.UpdateCommand = builder.GetUpdateCommand();
                    // If the fallback row was found, SetRow also overwrites its CustomerNo with
                    // this selection's customer.
                    SetRow(userKeySelection, row);
                    adapter.Update(ds, TableName);
                }
            }
		}

		public void DeleteAll()
		{
			// A helper is built with this manager's connection, instance id, file type and
			// postfix, and clears the table.
			new DatabaseHelperMS(_Connection, _AldeLinInstanceId, _DbFileType, _DbTypePostFix).DeleteDataFromTable(TableName);
		}
	}
}

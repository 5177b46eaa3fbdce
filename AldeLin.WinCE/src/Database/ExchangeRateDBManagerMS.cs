/*
 * Stores currency exchange rates in one Config-type table, keyed by currency code and named per
 * instance. InsertExchangeRates works as an upsert. It loads the whole table into a typed
 * DSAldeLin dataset, updates rows whose code already exists and adds the rest. It then writes all
 * changes in one adapter Update, using commands from a command builder. GetExchangeRate reads the
 * rate for one code, or returns null.
 */
using System;
using System.Collections.Generic;

namespace AldeLin.Database
{
    internal class ExchangeRateDBManagerMS : OneTableDBManagerBaseMS, IExchangeRateDBManager<ISQLTransaction>
    {
        /// <summary>
        /// Code is the primary key and holds up to 10 characters. The key is what lets FindByCode
        /// and the command builder locate rows.
        /// </summary>
        private const string CREATE_SQL = "CREATE TABLE {0} (Code nvarchar(10), Rate float, PRIMARY KEY (Code));";
        private const string SELECT_SQL = "SELECT Rate FROM {0} WHERE Code = @Code";

        public override string CreateSQLWithoutTableName
        {
            get { return CREATE_SQL; }
        }

        public override string PureTableName
        {
            get { return "ExchangeRate"; }
        }

        public ExchangeRateDBManagerMS(ISQLConnection connection, bool connectionOwned, String aldeLinInstanceId, string dbTypePostFix)
            : base(connection, connectionOwned, aldeLinInstanceId, DatabaseFileType.Config, dbTypePostFix)
        {
        }

        public void InsertExchangeRates(Dictionary<string, double> exchangeRates)
        {
            DSAldeLin ds = new DSAldeLin();
            ds.Locale = System.Globalization.CultureInfo.InvariantCulture;
            // The typed table is renamed to the instance's real table name, so Fill and Update map
            // onto it.
            ds.ExchangeRate.TableName = TableName;

            string selectTableSql = string.Format("SELECT * FROM {0}", TableName);
            ISQLDataAdapter dataAdapter = _Connection.CreateDataAdapter(GetCommand(selectTableSql));
            // Schema and data are loaded before matching, so every existing code is already in the
            // dataset when FindByCode runs.
            dataAdapter.FillSchema(ds, TableName);
            dataAdapter.Fill(ds, TableName);

            using (ISQLCommandBuilder commandBuilder = dataAdapter.CreateCommandBuilder())
            {
                foreach (var exchangeRatePair in exchangeRates)
                {
                    DSAldeLin.ExchangeRateRow rowToUpdate = ds.ExchangeRate.FindByCode(exchangeRatePair.Key);
                    if (rowToUpdate != null)
                    {
                        // Update and insert commands are generated only when the first row of that
                        // kind appears, and then reused.
                        if (dataAdapter.UpdateCommand == null)
                        {
                            dataAdapter.UpdateCommand = commandBuilder.GetUpdateCommand();
                        }
                        rowToUpdate.BeginEdit();
                        rowToUpdate.Rate = exchangeRatePair.Value;
                        rowToUpdate.EndEdit();
                    }
                    else
                    {
                        if (dataAdapter.InsertCommand == null)
                        {
                            dataAdapter.InsertCommand = commandBuilder.GetInsertCommand();
                        }
                        ds.ExchangeRate.AddExchangeRateRow(exchangeRatePair.Key, exchangeRatePair.Value);
                    }
                }

                // One Update call writes every row changed or added in the loop above.
                dataAdapter.Update(ds, TableName);
            }
        }

        public double? GetExchangeRate(string code)
        {
            // Fills the table placeholder in SELECT_SQL with this manager's table name.
            string selectSql = InsertTableNameToSql(SELECT_SQL);

            using (ISQLCommand command = GetCommand(selectSql))
            {
                command.AddParameter("@Code", code);

                using (ISQLDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        // Returns the first matching rate. No matching row gives null.
                        return reader.GetDouble(0);
                    }
                }
            }
            return null;
        }
    }
}

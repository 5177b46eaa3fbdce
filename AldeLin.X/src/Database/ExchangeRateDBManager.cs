/*
 * Keeps one exchange rate per currency code in the ExchangeRate table, saving rates by
 * update-or-insert and reading a single rate by code.
 */
using SQLite;
using System.Collections.Generic;
using System.Linq;
using AldeLin.Model.Configuration;

namespace AldeLin.Database
{
	class ExchangeRateDBManager : SimpleDBManagerBase, IExchangeRateDBManager<object>
	{
		[TableAttribute("ExchangeRate")]
		class ExchangeRateRow
		{
			[PrimaryKeyAttribute()]
			public string Code { get; set; }
			public double Rate { get; set; }
		}

		public ExchangeRateDBManager(SQLiteConnection connection) : base(connection)
		{
		}

		public string[] GetCreateSQLs(string dbTypePostFix)
		{
			return new string[]{ @"CREATE TABLE IF NOT EXISTS [ExchangeRate] ([Code] TEXT, [Rate] DECIMAL, PRIMARY KEY ([Code]))" };
		}

		public void InsertExchangeRates(Dictionary<string, double> exchangeRates)
		{
			foreach (KeyValuePair<string, double> rateAndFcy in exchangeRates)
			{
				var exchangeRateRow = new ExchangeRateRow()
				{
					Code = rateAndFcy.Key,
					Rate = rateAndFcy.Value
				};

				// Update matches the row by its Code primary key and returns 0 when that code is
				// not stored yet, so only new codes are inserted and existing codes get the new
				// rate.
				if (_Connection.Update(exchangeRateRow) == 0)
				{
					_Connection.Insert(exchangeRateRow);
				}
			}
		}

		public string[] GetTableNames(string dbTypePostFix)
		{
			return new string[] { "ExchangeRate" };
		}

		public double? GetExchangeRate(string code)
		{
			// Gives null instead of throwing when the code has no row, because each rate is cast
			// to double? before FirstOrDefault.
			return _Connection.CreateCommand("SELECT * FROM ExchangeRate WHERE Code = ?", code).ExecuteQuery<ExchangeRateRow>().Select(ex => (double?)ex.Rate).FirstOrDefault();
		}
	}
}

/*
 * Binds the shared transaction wrapper to SQL Server Compact transactions.
 */
using System.Data.SqlServerCe;

namespace AldeLin.Database
{
	internal class SQLTransaction : SQLTransactionBase<SqlCeTransaction>
	{
		public SQLTransaction(SqlCeTransaction transaction)
			: base(transaction)
		{
		}
	}
}

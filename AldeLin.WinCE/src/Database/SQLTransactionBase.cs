/*
 * Wraps a database transaction and forwards commit, rollback and disposal to it, while
 * RealInstance exposes the wrapped object to callers.
 */
using AldeLin.Database;
using System.Data;

namespace AldeLin.Database
{
	internal abstract class SQLTransactionBase<T> : ISQLTransactionIns<T> where T : IDbTransaction
	{
		private T _RealInstance;

		public T RealInstance
		{
			get
			{
				return this._RealInstance;
			}
		}
	
		public SQLTransactionBase(T transaction)
		{
			this._RealInstance = transaction;
		}

		public void Commit() 
		{
			this.RealInstance.Commit();
		}

		public void Rollback()
		{
			this.RealInstance.Rollback();
		}

		/// <summary>
		/// Disposing the wrapper disposes the wrapped transaction itself, so RealInstance is
		/// unusable afterwards.
		/// </summary>
		public void Dispose()
		{
			this.RealInstance.Dispose();
		}
	}
}

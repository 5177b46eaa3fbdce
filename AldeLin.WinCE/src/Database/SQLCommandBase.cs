/*
 * Generic base that wraps any IDbCommand. Execution calls and Dispose are forwarded to the wrapped
 * instance, while command type, readers and parameters are left to provider subclasses such as
 * SQLCommand.
 */
using System.Data;
using System.Data.SqlServerCe;

namespace AldeLin.Database
{
	internal abstract class SQLCommandBase<T> : ISQLCommandIns<T> where T : IDbCommand
	{
        private T _RealInstance;
	    public T RealInstance
	    {
	        get { return _RealInstance; }
	    }

        public abstract SQLCommandType CommandType { get; set; }

        public SQLCommandBase(T command)
		{
            _RealInstance = command;
		}

		public int ExecuteNonQuery()
		{
            return RealInstance.ExecuteNonQuery();
		}

		public object ExecuteScalar()
		{
            return RealInstance.ExecuteScalar();
		}

        public abstract ISQLDataReader ExecuteReader();

        public abstract void AddParameter(string name, object value);

        public abstract void AddParameterTS(string name, object value);

        public abstract void ClearParameters();

        /// <summary>
        /// Disposing the wrapper disposes the wrapped command, so RealInstance must not be used
        /// after Dispose.
        /// </summary>
        public void Dispose()
        {
            RealInstance.Dispose();
        }
	}
}

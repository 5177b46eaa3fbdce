/*
 * A disposable database command. Parameters are added by name or cleared, and the command then
 * runs as a non-query, a reader or a scalar.
 */
using System;

namespace AldeLin.Database
{
    public interface ISQLCommand : IDisposable
    {
        SQLCommandType CommandType { get;  set; }

        int ExecuteNonQuery();
        ISQLDataReader ExecuteReader();
		object ExecuteScalar();
        void AddParameter(string name, object value);
        void AddParameterTS(string name, object value);
        void ClearParameters();
    }
}

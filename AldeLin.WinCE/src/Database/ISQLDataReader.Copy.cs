/*
 * A disposable row reader. The managers call Read in a loop until it returns false, and the
 * current row's values are read by index or name, typed by ordinal, or checked with IsDBNull.
 */
using System;

namespace AldeLin.Database
{
    public interface ISQLDataReader : IDisposable
    {
        bool Read();
        object this[int index] { get; }
        object this[string name] { get; }
        int GetInt32(int ordinal);
        long GetInt64(int ordinal);
        DateTime GetDateTime(int ordinal);
        string GetString(int ordinal);
        bool GetBoolean(int ordinal);
        double GetDouble(int ordinal);
        Guid GetGuid(int ordinal);
        bool IsDBNull(int ordinal);
    }
}

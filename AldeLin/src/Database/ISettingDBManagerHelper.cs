/*
 * Declares the low-level operations a setting store can build on: date-string conversion with an
 * explicit format, an Update that returns bool, an Insert, raw SQL execution and a
 * string-returning select.
 */
using System;

namespace AldeLin.Database
{
    public interface ISettingDBManagerHelper
    {
        string TableName { get; }
        string DateToString(DateTime date, string format);
        DateTime StringToDate(string value, string format);
        bool Update(string name, string value);
        void Insert(string name, string value);
        void RunSql(string sql);
        string Select(string sql);
    }
}

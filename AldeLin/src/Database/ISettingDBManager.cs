/*
 * Declares the generic name/value settings table behind the typed setting calls. Values save as
 * string, DateTime, int, ulong or bool and load back with optional int and bool defaults. Entries
 * can be cleared one by one or by name prefix.
 */
using System;

namespace AldeLin.Database
{
    public interface ISettingDBManager : IDisposable
    {
        string[] GetCreateSQLs(string dbTypePostFix);
        string[] GetTableNames(string dbTypePostFix);
        string TableName { get; }
        string LoadSetting(string name);
        void SaveSetting(string name, string value);
        void ClearSetting(string name);
        void ClearSettingStartsWith(string name);
        void SaveSetting(string name, DateTime value);
        void SaveSetting(string name, int value);
        void SaveSetting(string name, ulong value);
        void SaveSetting(string name, bool value);
        int LoadSettingInt(string name);
        int LoadSettingInt(string name, int defaultValue);
        ulong LoadSettingULong(string name);
        bool LoadSettingBool(string name);
        bool LoadSettingBool(string name, bool defaultValue);

        DateTime LoadSettingDateTime(string name);
        /// <summary>
        /// UpdateValueColumnLength is a schema change on an existing table, separate from
        /// GetCreateSQLs.
        /// </summary>
        void UpdateValueColumnLength();
    }
}

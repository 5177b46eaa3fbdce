/*
 * Declares the user-info store: string key/value pairs inserted as a dictionary, read back whole,
 * or deleted all at once.
 */
using System;
using System.Collections.Generic;

namespace AldeLin.Database
{
    public interface IUserInfoDBManager : IDisposable
    {
        string[] GetCreateSQLs(string dbTypePostFix);
        string[] GetTableNames(string dbTypePostFix);
        void Insert(Dictionary<string, string> userInfos);
        Dictionary<string, string> Get();
        void DeleteAll();
    }
}

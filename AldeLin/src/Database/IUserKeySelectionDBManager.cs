/*
 * Declares the store of per-page user key selections, with reads filtered by customer number,
 * reads of modified entries, single-entry updates and a separate schema step adding a
 * modified-time column.
 */
using AldeLin.Model.Configuration;
using System;
using System.Collections.Generic;

namespace AldeLin.Database
{
    public interface IUserKeySelectionDBManager<T> : ITransactionDBManager<T>, IDisposable
    {
        string[] GetCreateSQLs(string dbTypePostFix);
        string[] GetTableNames(string dbTypePostFix);

        /// <summary>
        /// The CustomerNoFiltering argument sets how customerNo narrows the list read.
        /// </summary>
        IList<UserKeySelection> Get(string customerNo, CustomerNoFiltering filterType);
        UserKeySelection Get(Page page, string customerNo);
        IList<UserKeySelection> GetModified();
        void Insert(IList<UserKeySelection> userKeySelections);
        void Update(UserKeySelection userKeySelection);
        void DeleteAll();
        void AddModifiedTimeColumn();
    }
}

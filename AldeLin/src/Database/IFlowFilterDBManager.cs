/*
 * Declares the flow-filter store: create SQL and table names per database-type postfix, bulk
 * insert and update, a parameterless delete, and reads of all items or of one page name's items.
 */
using AldeLin.Model.Configuration;
using System;
using System.Collections.Generic;

namespace AldeLin.Database
{
    public interface IFlowFilterDBManager<T> : ITransactionDBManager<T>, IDisposable
    {
        string[] GetCreateSQLs(string dbTypePostFix);
        string[] GetTableNames(string dbTypePostFix);

        /// <summary>
        /// AddModifiedTimeColumn is a separate schema step, apart from GetCreateSQLs.
        /// </summary>
        void AddModifiedTimeColumn();
        void Insert(IList<FlowFilterItem> flowFilters);

        void Update(IList<FlowFilterItem> flowFilters);
        void Delete();
        IList<FlowFilterItem> Get();
        IList<FlowFilterItem> Get(string pageName);
    }
}

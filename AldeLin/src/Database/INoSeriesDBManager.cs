/*
 * Declares the number-series store keyed by page name. Get returns the whole map or one page's
 * NoSeries, and Update writes back a single entry.
 */
using AldeLin.Model.Configuration;
using System;
using System.Collections.Generic;

namespace AldeLin.Database
{
    public interface INoSeriesDBManager<T> : ITransactionDBManager<T>, IDisposable
    {
        string[] GetCreateSQLs(string dbTypePostFix);
        string[] GetTableNames(string dbTypePostFix);
        void Insert(IDictionary<string, NoSeries> noSeries);
        void Delete();
        IDictionary<string, NoSeries> Get();
        NoSeries Get(string pageName);
        void Update(NoSeries noSeries);
    }
}

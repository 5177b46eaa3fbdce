/*
 * Declares a store of exchange rates keyed by string code. GetExchangeRate returns double?, so a
 * code can yield null instead of a number.
 */
using System;
using System.Collections.Generic;

namespace AldeLin.Database
{
    public interface IExchangeRateDBManager<T> : ITransactionDBManager<T>, IDisposable
    {
        string[] GetCreateSQLs(string dbTypePostFix);
        string[] GetTableNames(string dbTypePostFix);

        void InsertExchangeRates(Dictionary<string, double> exchangeRates);

        double? GetExchangeRate(string code);
    }
}

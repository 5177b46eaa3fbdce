/*
 * A disposable data adapter. It fills a DataSet table with schema and rows and writes changes back
 * through its update and insert commands, which a command builder can supply.
 */
using System;
using System.Data;

namespace AldeLin.Database
{
    public interface ISQLDataAdapter : IDisposable
    {
        ISQLCommand UpdateCommand { get; set; }
        ISQLCommand InsertCommand { get; set; }

        void FillSchema(DataSet dataSet, String srcTable);
        int Fill(DataSet dataSet, String srcTable);
        ISQLCommandBuilder CreateCommandBuilder();
        int Update(DataSet dataSet, string srcTable);
    }
}

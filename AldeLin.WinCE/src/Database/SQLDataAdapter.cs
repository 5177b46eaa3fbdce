using System.Data;
using System.Data.Common;
using System.Data.SqlServerCe;

namespace AldeLin.Database
{
#if WindowsCE
    /// <summary>
    /// Base class for ISQLDataAdapter.
    /// These calsses can encapsulate ODBCDataAdapter, OleDbDataAdapter and SqlCeDataAdapter.
    /// </summary>
    /// <typeparam name="T">Inner RealInstance in form of T</typeparam>
    internal abstract class SQLDataAdapterBase<T> : ISQLDataAdapterIns<T> where T : DbDataAdapter
    {
        private T _RealInstance;
        public T RealInstance { get { return _RealInstance; } }

        public abstract ISQLCommand UpdateCommand { get; set; }
        public abstract ISQLCommand InsertCommand { get; set; }


        public SQLDataAdapterBase(T dataAdapter)
        {
            _RealInstance = dataAdapter;
        }

        public abstract void FillSchema(DataSet dataSet, string srcTable);

        public abstract int Fill(DataSet dataSet, string srcTable);

        public abstract ISQLCommandBuilder CreateCommandBuilder();

        public abstract int Update(DataSet dataSet, string srcTable);

        public void Dispose()
        {
            RealInstance.Dispose();
        }
    }

    /// <summary>
    /// This calss encapsulate SqlCeDataAdapter.
    /// </summary>
    internal class SQLDataAdapter : SQLDataAdapterBase<SqlCeDataAdapter>
    {
        public override ISQLCommand UpdateCommand
        {
            get
            {
                return new SQLCommand(RealInstance.UpdateCommand);
            }
            set
            {
                RealInstance.UpdateCommand = ((ISQLCommandIns<SqlCeCommand>)value).RealInstance;
            }
        }

        public override ISQLCommand InsertCommand
        {
            get
            {
                return new SQLCommand(RealInstance.InsertCommand);
            }
            set
            {
                RealInstance.InsertCommand = ((ISQLCommandIns<SqlCeCommand>)value).RealInstance;
            }
        }

        public SQLDataAdapter(SqlCeDataAdapter dataAdapter) : base(dataAdapter) { }

        public override void FillSchema(DataSet dataSet, string srcTable)
        {
            RealInstance.FillSchema(dataSet, SchemaType.Mapped, srcTable);
        }

        public override int Fill(DataSet dataSet, string srcTable)
        {
            return RealInstance.Fill(dataSet, srcTable);
        }

        public override ISQLCommandBuilder CreateCommandBuilder()
        {
            return new SQLCommandBuilder(new SqlCeCommandBuilder(this.RealInstance));
        }

        public override int Update(DataSet dataSet, string srcTable)
        {
            return RealInstance.Update(dataSet, srcTable);
        }
    }
#endif
}

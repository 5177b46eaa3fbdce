/*
 * Adapts a SqlCeCommand to the app's command interface. It converts the command type in both
 * directions and wraps readers in SQLDataReader. Parameters are added with null values mapped to
 * DBNull.
 */
using System;
using System.Data;
using System.Data.SqlServerCe;

namespace AldeLin.Database
{
    internal class SQLCommand : SQLCommandBase<System.Data.SqlServerCe.SqlCeCommand>
    {
        public override SQLCommandType CommandType
        {
            get
            {
                // StoredProcedure and TableDirect map directly; Text and any other provider value
                // are reported as Text.
                switch (RealInstance.CommandType)
                {
                    case System.Data.CommandType.StoredProcedure:
                        return SQLCommandType.StoredProcedure;
                    case System.Data.CommandType.TableDirect:
                        return SQLCommandType.TableDirect;
                    default:
                        return SQLCommandType.Text;
                }
            }
            set
            {
                switch (value)
                {
                    case SQLCommandType.StoredProcedure:
                        RealInstance.CommandType = System.Data.CommandType.StoredProcedure;
                        break;
                    case SQLCommandType.TableDirect:
                        RealInstance.CommandType = System.Data.CommandType.TableDirect;
                        break;
                    // Any SQLCommandType other than the two explicit cases sets the provider type
                    // to Text.
                    default:
                        RealInstance.CommandType = System.Data.CommandType.Text;
                        break;
                }
            }
        }

        public SQLCommand(System.Data.SqlServerCe.SqlCeCommand cmd) : base(cmd)
        {
        }

        public override ISQLDataReader ExecuteReader()
        {
            return new SQLDataReader(RealInstance.ExecuteReader());
        }

        public override void AddParameter(string name, object value)
        {
            // The parameter type is inferred from the value. A null argument is sent as
            // DBNull.Value so it reaches the database as SQL NULL.
            RealInstance.Parameters.Add(name, value ?? DBNull.Value);
        }

        public override void AddParameterTS(string name, object value)
        {
            // Here the type is fixed to Timestamp rather than inferred, and null is again mapped
            // to DBNull.Value.
            var parameter = RealInstance.Parameters.Add(name, SqlDbType.Timestamp);
            parameter.Value = value ?? DBNull.Value;
        }

        public override void ClearParameters()
        {
            RealInstance.Parameters.Clear();
        }
    }
}

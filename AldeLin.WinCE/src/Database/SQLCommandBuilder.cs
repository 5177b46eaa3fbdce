/*
 * Adapts a SqlCeCommandBuilder to the project's builder abstraction; each getter asks the wrapped
 * builder for its generated command and wraps it in a new SQLCommand.
 */
using System.Data.SqlServerCe;

namespace AldeLin.Database
{
   internal class SQLCommandBuilder : SQLCommandBuilderBase<SqlCeCommandBuilder>
   {
      public SQLCommandBuilder(SqlCeCommandBuilder commandBuilder) : base(commandBuilder)
      {
      }

      public override ISQLCommand GetInsertCommand()
      {
         return new SQLCommand(this.RealInstance.GetInsertCommand());
      }

      public override ISQLCommand GetUpdateCommand()
      {
         return new SQLCommand(this.RealInstance.GetUpdateCommand());
      }
   }
}

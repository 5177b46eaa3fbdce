/*
 * Wraps a provider's DbCommandBuilder so that subclasses can return its update and insert commands
 * as ISQLCommand.
 */
using System.Data.Common;

namespace AldeLin.Database
{
    internal abstract class SQLCommandBuilderBase<T> : ISQLCommandBuilderIns<T>
        where T : DbCommandBuilder
    {
        private T _RealInstance;
        public abstract ISQLCommand GetUpdateCommand();
        public abstract ISQLCommand GetInsertCommand();
        public T RealInstance { get { return _RealInstance; } }

        public SQLCommandBuilderBase(T commandBuilder)
        {
            _RealInstance = commandBuilder;
        }

        public void Dispose()
        {
            // Disposing the wrapper disposes the wrapped builder, so RealInstance refers to a
            // disposed builder afterwards.
            _RealInstance.Dispose();
        }
    }
}

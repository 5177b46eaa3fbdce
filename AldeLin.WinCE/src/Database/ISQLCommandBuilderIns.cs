/*
 * Exposes the wrapped builder object of type T.
 */
namespace AldeLin.Database
{
    public interface ISQLCommandBuilderIns<T> : ISQLCommandBuilder
    {
        T RealInstance { get; }
    }
}

/*
 * Exposes the wrapped command object of type T.
 */
namespace AldeLin.Database
{
    public interface ISQLCommandIns<T> : ISQLCommand
    {
        T RealInstance { get; }
    }
}

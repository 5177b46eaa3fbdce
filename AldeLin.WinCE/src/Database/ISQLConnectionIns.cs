/*
 * Exposes the wrapped connection object of type T.
 */
namespace AldeLin.Database
{
    public interface ISQLConnectionIns<T> : ISQLConnection
    {
        T RealInstance { get; }
    }
}

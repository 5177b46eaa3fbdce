/*
 * Exposes the wrapped adapter object of type T.
 */
namespace AldeLin.Database
{
    public interface ISQLDataAdapterIns<T> : ISQLDataAdapter
    {
        T RealInstance { get; }
    }
}

/*
 * Exposes the wrapped reader object of type T.
 */
namespace AldeLin.Database
{
    public interface ISQLDataReaderIns<T> : ISQLDataReader
    {
        T RealInstance { get; }
    }
}

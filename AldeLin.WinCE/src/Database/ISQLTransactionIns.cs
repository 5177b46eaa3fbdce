/*
 * Exposes the wrapped transaction object of type T.
 */
namespace AldeLin.Database
{
    public interface ISQLTransactionIns<T> : ISQLTransaction
    {
        T RealInstance { get; }
    }
}

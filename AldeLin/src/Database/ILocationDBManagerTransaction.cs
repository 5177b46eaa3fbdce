namespace AldeLin.Database
{
    /// <summary>
    /// The location cache on a manager that runs its statements in a transaction of type T.
    /// </summary>
    public interface ILocationDBManagerTransaction<T> : ILocationCacheDBManager, ITransactionDBManager<T>
    {
    }
}

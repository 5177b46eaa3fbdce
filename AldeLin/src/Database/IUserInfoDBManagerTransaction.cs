namespace AldeLin.Database
{
    /// <summary>
    /// The user info table on a manager that runs its statements in a transaction of type T.
    /// </summary>
    public interface IUserInfoDBManagerTransaction<T> : IUserInfoDBManager, ITransactionDBManager<T>
    {
    }
}

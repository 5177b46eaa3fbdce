namespace AldeLin.Database
{
    /// <summary>
    /// The settings table on a manager that runs its statements in a transaction of type T.
    /// </summary>
    public interface ISettingDBManagerTransaction<T> : ISettingDBManager, ITransactionDBManager<T>
    {
    }
}

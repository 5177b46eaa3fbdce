namespace AldeLin.Database
{
    /// <summary>
    /// The push notification hubs on a manager that runs its statements in a transaction of type T.
    /// </summary>
    public interface INotificationHubDBManagerTransaction<T> : INotificationHubDBManager, ITransactionDBManager<T>
    {
    }
}

/*
 * Connection status flags, two of them settable, plus a notification that change log items
 * changed.
 */
namespace AldeLin
{
    public interface IConnectionStateManager
    {
        bool IsConnected { get; }
        bool IsReconnectWarningDisplayed { get; set; }
        void OnChangeLogItemsChanged();
        bool IsReconnectingByUserInProgress { get; set; }
        bool IsAutoOnlineOfflineMode { get; }
        bool IsConnectedOffline { get; }
    }
}

/*
 * Classifies connection-mode values: both helpers return true only for the two automatic members,
 * AutoOnlineOffline and StrictAutoOnlineOffline, one for ConnectionMode and one for
 * CurrentConnectionMode.
 */
namespace AldeLin
{
    public static class ConnectionModeHelper
    {

        public static bool IsConnectionModeAutoOnlineOffline(ConnectionMode connectionMode)
        {
            return (connectionMode == ConnectionMode.AutoOnlineOffline || connectionMode == ConnectionMode.StrictAutoOnlineOffline);
        }

        public static bool IsCurrentConnectionModeAutoOnlineOffline(CurrentConnectionMode currentConnectionMode)
        {
            return (currentConnectionMode == CurrentConnectionMode.AutoOnlineOffline || currentConnectionMode == CurrentConnectionMode.StrictAutoOnlineOffline);
        }

    }
}

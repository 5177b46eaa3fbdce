/*
 * Plain data holder for connection settings. It covers background sync, automatic online and
 * offline switching, connection state, change log clean-up and connection timeout, as flags and
 * values with no logic.
 */
using System.Collections.Generic;

namespace AldeLin.Settings
{
    public class ConnectionSettingParam
    {
        public bool BackgroundSyncEnabled { get; set; }
        public bool BackgroundSyncOn { get; set; }
        public bool BackgroundSyncIntervalEnabled { get; set; }
        public int BackgroundSyncInterval { get; set; }
        public bool AutoOnlineOfflineEnabled { get; set; }
        public bool AutoOnlineOfflineOn { get; set; }
        public bool ConnectionStateEnabled { get; set; }
        public int ChangeLogCleanUpInterval { get; set; }
        public bool ConnectionTimeoutEnabled { get; set; }
        public int ConnectionTimeoutIntervalIndex { get; set; }
        public List<string> ConnectionTimeoutText { get; set; }
    }
}

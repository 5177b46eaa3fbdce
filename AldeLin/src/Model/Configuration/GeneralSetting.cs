using AldeLin.Utils;

namespace AldeLin.Model.Configuration
{
    /// <summary>
    /// Client-wide settings sent by the server. The interval fields are in seconds, unlike
    /// GPSSetting.MinimumTimeInterval.
    /// </summary>
    public class GeneralSetting
    {
        /// <summary>
        /// Only these four members get non-default values. GPS stays null, intervals stay zero, and
        /// ConnectionStateMonitoringTimeout and ConnectionModeNAV stay null. A deserializer that
        /// calls this constructor and sets only the members present keeps these defaults for absent
        /// ones.
        /// </summary>
        public GeneralSetting()
        {
            this.IsConnectionModeSetByClient = true;
            this.IsConnectionStateMonitoringSetByClient = true;
            // OnlineOffline is the default mode when the server does not send one.
            this.ConnectionMode = AldeLin.ConnectionMode.OnlineOffline;
            this.SavePasswordEnabled = true;
        }
        
        /// <summary>
        /// Gets or sets if the use of Offline PIN has been enabled
        /// </summary>
        /// <value>The offline admin enabled</value>
        public bool OfflineAdminEnabled { get; set; }

        /// <summary>
        /// Gets or sets the GPS settings.
        /// </summary>
        /// <value>The GPS settings.</value>
        public GPSSetting GPS { get; set; }

        /// <summary>
        /// Gets or sets the backround synchronization client type.
        /// </summary>
        /// <value>The type of the backround synchronization client.</value>
        public BackgroundSyncClientType BackgroundSyncClientType { get; set; }

        /// <summary>
        /// Gets or sets the background syncronization interval in seconds.
        /// </summary>
        /// <value>The background syncronization interval.</value>
        public int BackgroundSyncronizationInterval { get; set; }

        /// <summary>
        /// Gets or sets the default value for IsConnectionStateMonitoringSetByClient flag.
        /// </summary>
        /// <value>The is connection state monitoring by client.</value>
        public bool IsConnectionStateMonitoringSetByClient { get; set; }

        /// <summary>
        /// Gets or sets the connection state monitoring interval in seconds.
        /// </summary>
        /// <value>The connection state monitoring interval.</value>
        public int ConnectionStateMonitoringInterval { get; set; }

        /// <summary>
        /// Gets or sets the connection state monitoring timeout in seconds.
        /// </summary>
        /// <value>The connection state monitoring timeout.</value>
        public int? ConnectionStateMonitoringTimeout { get; set; }

        /// <summary>
        /// Gets or sets the default value for IsConnectionModeSetByClient flag.
        /// </summary>
        /// <value>The is connection mode by client.</value>
        public bool IsConnectionModeSetByClient { get; set; }

        /// <summary>
        /// Gets or sets the connection mode.
        /// </summary>
        /// <value>The connection mode.</value>
        public ConnectionMode ConnectionMode { get; set; }

        /// <summary>
        /// Gets or sets the NAV connection mode.
        /// </summary>
        /// <value>The NAV connection mode.</value>
        public ConnectionMode? ConnectionModeNAV { get; set; }
        
        /// <summary>
        /// Gets or sets the save password enabled.
        /// </summary>
        /// <value>The save password enabled.</value>
        public bool SavePasswordEnabled { get; set; }
        
        /// <summary>
        /// Gets or sets the bing maps api key which should be used by clients.
        /// </summary>
        /// <value>The bing maps api key.</value>
        public string BingMapsApiKey { get; set; }
        /// <summary>
        /// Gets or sets the push notification service name.
        /// </summary>
        /// <value>The push notification service name.</value>
        public string PushNotificationName { get; set; }

        /// <summary>
        /// Gets or sets the push notification connection string.
        /// </summary>
        /// <value>The push notification connection string.</value>
        public string PushNotificationConnectionString { get; set; }
        
        /// <summary>
        /// Gets or sets the notification categories in JSON format.
        /// </summary>
        /// <value>The notification categories.</value>
        public string PushNotificationCategories { get; set; }

        /// <summary>
        /// Gets or sets the app settings hash.
        /// </summary>
        /// <value>The app settings hash.</value>
        public string AppSettingHash { get; set; }

        /// <summary>
        /// Gets or sets the app settings.
        /// </summary>
        /// <value>The app settings.</value>
        public string AppSettings { get; set; }

        /// <summary>
        /// Gets or sets the compression method which server requested to use.
        /// </summary>
        /// <value>The compression method.</value>
        public CompressionMethod CompressionMethod { get; set; }

        /// <summary>
        /// Gets or set the lock wait interval
        /// </summary>
        public float LockWaitInterval { get; set; }

        /// <summary>
        /// Gets or sets if Tenant user is allowed to login with PIN
        /// </summary>
        public bool IsPINLoginAllowed { get; set; }
    }
    
    /// <summary>
    /// Units differ per member: UploadInterval is in seconds, MinimumDistance in meters and
    /// MinimumTimeInterval in milliseconds. All three default to zero.
    /// </summary>
    public class GPSSetting
    {
        /// <summary>Gets or sets threshold (in seconds) in location updates.  If an update arrives sonner that this interval, then it will be replaced by a new value.</summary>
        public int UploadInterval { get; set; }
        /// <summary>Gets or sets threshold (in meters) in location updates.  If  update does not change location by at least 
        /// this distance, the location update will be replaced by a new value.</summary>
        public int MinimumDistance { get; set; }
        /// <summary>Gets or sets threshold (in milliseconds) in location updates.  If successive updates are closer together 
        /// in time then this threshold, some updates might be dropped.</summary>
        public int MinimumTimeInterval
        {
            get;
            set;
        }
    }
}

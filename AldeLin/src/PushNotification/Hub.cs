using System.Collections.Generic;
using Newtonsoft.Json;

namespace AldeLin.PushNotification
{/// <summary>
    /// Push notification hub configuration object.
    /// </summary>
    public class Hub
    {
        #region Properties

        /// <summary>
        /// Name of LoginConfig object.
        /// </summary>
        public string LoginConfigName { get; set; }

        /// <summary>
        /// Name of notification hub.
        /// </summary>
        public string Name { get; set; }
        
        /// <summary>
        /// The hub connection string.
        /// </summary>
        public string ConnectionString { get; set; }

        /// <summary>
        /// Categories the hub is registered for.
        /// </summary>
        public List<string> Categories { get; set; }
        #endregion

        #region functions
        /// <summary>
        /// Two hubs count as the same only if both the name and the connection string match.
        /// Categories are ignored. The argument must not be null.
        /// </summary>
        public bool IsConnectToSameHub(Hub notificationHub)
        {
            return Name == notificationHub.Name && ConnectionString == notificationHub.ConnectionString;
        }
        #endregion
    }
}

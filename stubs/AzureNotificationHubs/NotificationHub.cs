// Stand-in for Azure Notification Hubs' Android client (WindowsAzure.Messaging.NotificationHub). The hub is a
// cloud service that this machine does not reach: the connection string is read as the client reads it, and
// every registration call fails, as it would with no connection, so no registration is ever taken as made.
using System;
using System.Net.Http;
using Android.Content;

namespace WindowsAzure.Messaging
{
    public class NotificationHub
    {
        private readonly string _Path;
        private readonly string _Endpoint;

        public NotificationHub(string notificationHubPath, string connectionString, Context context)
        {
            if (string.IsNullOrEmpty(notificationHubPath))
                throw new ArgumentException("The notification hub path is empty", nameof(notificationHubPath));
            if (string.IsNullOrEmpty(connectionString))
                throw new ArgumentException("The connection string is empty", nameof(connectionString));

            string keyName = null;
            string key = null;
            foreach (string part in connectionString.Split(';'))
            {
                int equals = part.IndexOf('=');
                if (equals <= 0)
                    continue;
                string name = part.Substring(0, equals).Trim();
                string value = part.Substring(equals + 1).Trim();
                if (name.Equals("Endpoint", StringComparison.OrdinalIgnoreCase))
                    _Endpoint = value;
                else if (name.Equals("SharedAccessKeyName", StringComparison.OrdinalIgnoreCase))
                    keyName = value;
                else if (name.Equals("SharedAccessKey", StringComparison.OrdinalIgnoreCase))
                    key = value;
            }
            if (_Endpoint == null || !Uri.IsWellFormedUriString(_Endpoint, UriKind.Absolute)
                || string.IsNullOrEmpty(keyName) || string.IsNullOrEmpty(key))
                throw new ArgumentException("The connection string has no valid Endpoint, SharedAccessKeyName and SharedAccessKey", nameof(connectionString));
            _Path = notificationHubPath;
        }

        public void UnregisterAll(string pnsHandle)
        {
            throw Unreachable();
        }

        public void RegisterTemplate(string pnsHandle, string templateName, string template, params string[] tags)
        {
            throw Unreachable();
        }

        private HttpRequestException Unreachable()
        {
            return new HttpRequestException("The notification hub '" + _Path + "' at " + _Endpoint + " cannot be reached from this machine");
        }
    }
}

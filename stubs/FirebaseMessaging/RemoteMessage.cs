// Stand-in for Firebase Cloud Messaging's RemoteMessage: a push message's data values and, for a
// notification message, its notification part.
using System.Collections.Generic;

namespace Firebase.Messaging
{
    public class RemoteMessage
    {
        private readonly Notification _Notification;

        public RemoteMessage(IDictionary<string, string> data, Notification notification = null)
        {
            Data = data ?? new Dictionary<string, string>();
            _Notification = notification;
        }

        public IDictionary<string, string> Data { get; }

        public Notification GetNotification()
        {
            return _Notification;
        }

        public class Notification
        {
            public Notification(string title, string body)
            {
                Title = title;
                Body = body;
            }

            public string Title { get; }

            public string Body { get; }
        }
    }
}

// Stand-in for Firebase Cloud Messaging's Android service (Firebase.Messaging.FirebaseMessagingService). No
// Firebase server is reached from this machine, so no token is issued and no message arrives on its own: a
// token is handed to OnNewToken when the service is created only if the setting (environment variable)
// FIREBASE_MESSAGING_TOKEN gives one, and a host delivers a message by calling OnMessageReceived.
using System;
using Android.App;

namespace Firebase.Messaging
{
    public class FirebaseMessagingService : Service
    {
        public const string TokenSetting = "FIREBASE_MESSAGING_TOKEN";

        public override void OnCreate()
        {
            base.OnCreate();
            string token = Environment.GetEnvironmentVariable(TokenSetting);
            if (!string.IsNullOrEmpty(token))
                OnNewToken(token);
        }

        public virtual void OnMessageReceived(RemoteMessage message)
        {
        }

        public virtual void OnNewToken(string token)
        {
        }
    }
}

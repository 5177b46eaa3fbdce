// Stand-in for Firebase Cloud Messaging's Android service (Firebase.Messaging.FirebaseMessagingService). No
// Firebase server is reached from this machine, so no token is issued and no message arrives on its own: a
// token is handed to OnNewToken when the service is created only if the setting (environment variable)
// FIREBASE_MESSAGING_TOKEN gives one, and a host delivers a message with Deliver (the app's messaging service is
// started as the system starts it, and its OnMessageReceived gets the message).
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
            running = this;
            string token = Environment.GetEnvironmentVariable(TokenSetting);
            if (!string.IsNullOrEmpty(token))
                OnNewToken(token);
        }

        /// <summary>A message arrives for the app: the host starts the app's messaging service T and hands it the message.</summary>
        public static void Deliver<T>(RemoteMessage message) where T : FirebaseMessagingService
        {
            var context = Application.Context;
            context.StartService(new Android.Content.Intent(context, typeof(T)));
            running.OnMessageReceived(message);
        }

        static FirebaseMessagingService running;

        public virtual void OnMessageReceived(RemoteMessage message)
        {
        }

        public virtual void OnNewToken(string token)
        {
        }
    }
}

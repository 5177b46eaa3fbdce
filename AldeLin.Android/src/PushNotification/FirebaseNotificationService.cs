/*
 * Receives Firebase Cloud Messaging events. Each incoming message is reduced to a body and an
 * optional title, logged, and passed to AndroidPushNotificationHelper to be shown as a local
 * notification. Each new registration token is stored as the "PushNotificationToken" app setting.
 * The two callbacks share no state.
 */
using System.Linq;
using Android.App;
using Firebase.Messaging;
using AldeLin.Utils;

namespace AldeLin.PushNotification
{
    [Service(Exported = true)]
    [IntentFilter(new[] { "com.google.firebase.MESSAGING_EVENT" })]
    [IntentFilter(new[] { "com.google.firebase.INSTANCE_ID_EVENT" })]
    public class FirebaseNotificationService : FirebaseMessagingService
    {
        public override void OnMessageReceived(RemoteMessage remoteMessage)
        {
            base.OnMessageReceived(remoteMessage);

            string message;
            string title = null;

            // A notification payload takes precedence: only its body is used and the title stays
            // null, even if data keys arrive as well.
            if (remoteMessage.GetNotification() != null)
            {
                message = remoteMessage.GetNotification().Body;
            }
            else
            {
                // Data-only messages are read by their "message" and "pushData" keys; without a
                // "message" key, the first value is the body and the second is the push data.
                // An empty payload throws here.
                if (remoteMessage.Data.TryGetValue("message", out message))
                {
                    remoteMessage.Data.TryGetValue("pushData", out title);
                }
                else
                {
                    var newArray = remoteMessage.Data.Values.ToList();
                    message = newArray[0];
                    title = newArray.Count > 1 ? newArray[1] : null;
                }
            }

            Trace.LogError("OnMessageReceived: " + message);

            AndroidPushNotificationHelper.SendLocalNotification(this, message, title);
        }

        public override void OnNewToken(string token)
        {
            Trace.LogError("FCM token received");

            // A database manager is opened for each token and disposed right after the single
            // write.
            using (var db = MNPlatform.Inst.CreateAppDBManager())
            {
                db.SaveSetting("PushNotificationToken", token);
            }
        }
    }
}

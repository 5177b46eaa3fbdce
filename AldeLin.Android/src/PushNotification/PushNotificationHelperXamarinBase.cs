/*
 * Holds the APNS and FCM template bodies and names used when registering with a notification hub.
 * It runs a registration callback over every hub and collects the LoginConfigName of each hub
 * whose callback returns false. Hubs after a failed one are still tried. All failures are then
 * reported together in one NotificationHubRegisterException, and with none the method returns
 * normally.
 */
using AldeLin.Utils;
using System.Collections.Generic;

namespace AldeLin.PushNotification
{

    public class PushNotificationHelperXamarinBase
    {
        protected const string TemplateBody_APNS = "{\"aps\":{\"alert\":\"$(messageParam)\",\"pushData\":\"$(messageCommand)\"}}";
        protected const string TemplateName_APNS = "simpleAPNSTemplate";
        protected const string TemplateBody_FCM = "{\"data\":{\"message\":\"$(messageParam)\",\"pushData\":\"$(messageCommand)\"}}";
        protected const string TemplateName_FCM = "defaultTemplate";

        //Helper function for multiple Hubs/Names
        protected static void RegisterAndSubscribeToCategories(List<Hub> hubs, System.Func<Hub, bool> registerCallback)
        {
            List<string> hubNames = new List<string>();

            foreach (var hub in hubs)
            {
                if (!registerCallback(hub))
                {
                    hubNames.Add(hub.LoginConfigName);
                }
            }

            if (hubNames == null || hubNames.Count == 0)
                return;

            throw new NotificationHubRegisterException(hubNames);
        }
    }
}

/*
 * Handles push notifications on Android: checks Google Play Services, creates the notification
 * channel, registers the device token with each notification hub under its categories, and posts
 * local notifications that open PagesView. CreateNotificationChannel returns early without Play
 * Services, and on API 26 and up notifications posted with CHANNEL_ID need that channel to exist.
 * RegisterAndSubscribeToCategories hands a per-hub callback to the base class, which gathers the
 * hubs whose callback returns false. SendLocalNotification increments the static counter _ID and
 * uses it both as an intent extra and as the notification id.
 */
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Gms.Common;
using Android.OS;
using AndroidX.Core.App;
using AldeLin.And.Native.Pages;
using AldeLin.Resources.Strings;
using AldeLin.Utils;
using System;
using System.Linq;
using System.Collections.Generic;
using Android.Telecom;
using Application = Android.App.Application;
using Trace = AldeLin.Utils.Trace;
using Android.Util;
using Plugin.CurrentActivity;
using WindowsAzure.Messaging;

namespace AldeLin.PushNotification
{
    public class AndroidPushNotificationHelper : PushNotificationHelperXamarinBase
    {
        /// <summary>
        /// Static counter starting at 0, so the first local notification gets id 1, the next id 2.
        /// </summary>
        private static int _ID;
        public const string CHANNEL_ID = "my_notification_channel";
        public const string ACTION = "PushNotification";

        public static bool IsPlayServicesAvailable(Context context)
        {
            int resultCode = GoogleApiAvailability.Instance.IsGooglePlayServicesAvailable(context);
            // Any code other than Success returns false; resolvable errors log the Play Services
            // message and others a generic one.
            if (resultCode != ConnectionResult.Success)
            {
                if (GoogleApiAvailability.Instance.IsUserResolvableError(resultCode))
                {
                    Trace.LogError(GoogleApiAvailability.Instance.GetErrorString(resultCode));
                }
                else
                {
                    Trace.LogError("This device is not supported for PushNotification.");
                }

                return false;
            }
            else
            {
                Trace.LogInfo("Google Play Services is available.");
                return true;
            }
        }

        public static void CreateNotificationChannel(Context context)
        {
            if (!IsPlayServicesAvailable(context))
            {
                return;
            }

            if ((int)Build.VERSION.SdkInt < 26)
            {
                // Notification channels are new in API 26 (and not a part of the
                // support library). There is no need to create a notification
                // channel on older versions of Android.
                return;
            }

            string name = Strings.PUSH_NOTIFICATION_CHANNEL_NAME;
            string description = string.Empty;
            NotificationChannel channel = new NotificationChannel(CHANNEL_ID, name, NotificationImportance.Default)
            {
                Description = description
            };

            // Register the channel with the system. You can't change the importance
            // or other notification behaviors after this.
            NotificationManager notificationManager =
                (NotificationManager)context.GetSystemService(Context.NotificationService);
            notificationManager.CreateNotificationChannel(channel);
        }

        public static void RegisterAndSubscribeToCategories(Context context, string token, List<Hub> hubs)
        {
            // Runs once per hub; returning false marks the hub as failed, while a failure
            // constructing the hub throws NotificationHubError out of the base loop and skips the
            // remaining hubs.
            RegisterAndSubscribeToCategories(hubs, (hub) =>
            {
                bool result = false;
                NotificationHub notificationHub;
                try
                {
                    notificationHub = new NotificationHub(hub.Name, hub.ConnectionString, context);
                }
                catch (Exception e)
                {
                    Trace.LogError(e);
                    throw new NotificationHubError();
                }
                try
                {
                    // Clears earlier registrations for this token so the template registration
                    // below does not pile up on them; a failure is only logged and registration
                    // still goes ahead.
                    notificationHub.UnregisterAll(token);
                }
                catch (Exception e)
                {
                    Trace.LogError("Failed to Unregister from Hub, maybe wrong Hub data");
                    Trace.LogError(e);
                }

                // With no categories the hub counts as a success right after unregistering,
                // leaving the token with no registration on that hub.
                if (hub.Categories != null && hub.Categories.Count > 0)
                {
                    try
                    {
                        // Registers the FCM template from the base class with the categories as
                        // tags; only a call that does not throw sets result to true.
                        notificationHub.RegisterTemplate(token, TemplateName_FCM, TemplateBody_FCM, hub.Categories.ToArray());
                        result = true;
                    }
                    catch (Exception e)
                    {
                        Trace.LogError(e);
                    }
                }
                else
                {
                    result = true;
                }

                return result;
            });
        }

        public static void SendLocalNotification(Context context, string message, string extraData)
        {
            _ID++;
            // ClearTop removes activities above an existing PagesView and delivers the intent to
            // it; the action and extras travel with the tap.
            Intent intent = new Intent(context, typeof(PagesView));
            intent.AddFlags(ActivityFlags.ClearTop);
            intent.SetAction(ACTION);
            intent.PutExtra("id", _ID);
            intent.PutExtra("extraData", extraData);
            // A random request code gives each notification its own PendingIntent, so
            // UpdateCurrent does not overwrite an earlier one's extras unless two numbers collide.
            int pendingIntentId = new Random().Next();
            PendingIntent pendingIntent = PendingIntent.GetActivity(context, pendingIntentId, intent, PendingIntentFlags.Immutable | PendingIntentFlags.UpdateCurrent);

            NotificationCompat.Builder builder = new NotificationCompat.Builder(context, CHANNEL_ID)
                .SetContentTitle(message)
                .SetAutoCancel(false)
                .SetShowWhen(false)
                .SetContentIntent(pendingIntent);

            // API 21 and up use a separate small icon plus an accent color; older versions fall
            // back to the other drawable.
            if ((int)Build.VERSION.SdkInt >= 21)
            {
                builder.SetSmallIcon(Resource.Drawable.noti_torretix);
                builder.SetColor(Color.Argb(255, 37, 50, 100));
            }
            else
            {
                builder.SetSmallIcon(Resource.Drawable.lg_torretix);
            }


            if ((int)Build.VERSION.SdkInt >= 26)
            {
                builder.SetChannelId(CHANNEL_ID);
            }

            NotificationManager notificationManager = NotificationManager.FromContext(context);
            // The id grows with every call, so each call posts a new notification rather than
            // replacing the previous one.
            notificationManager.Notify(_ID, builder.Build());
        }
    }
}

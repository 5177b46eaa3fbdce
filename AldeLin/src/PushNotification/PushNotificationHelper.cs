/*
 * Keeps stored push notification hub entries in line with the login configurations and routes
 * incoming notifications to one of them. LoadNotificationHubs updates the current configuration's
 * entry from the general settings, saves or deletes it, then merges entries sharing a hub into the
 * list used for registration. Incoming base64 XML is parsed through NotificationParser, and
 * GetValidLoginConfigNameToAllowPushNotification matches it against the stored entries, showing a
 * toast whenever no single configuration fits. UpdatePushNotificationHubConfigName moves an entry
 * to a renamed configuration.
 */
using System.Collections.Generic;
using System.Linq;
using AldeLin.Database;
using AldeLin.Login;
using AldeLin.Utils;
using Strings = AldeLin.Resources.Strings.Strings;

namespace AldeLin.PushNotification
{
    public class PushNotificationHelper
    {
        /// <summary>
        /// For app registration handling.
        /// - NAV App requests push notification - This method return hub item with pass variables using loaded the login configuration.
        /// - Push notification disabled - Serves a purpose to allow unregistration.
        /// </summary>
        public static List<Hub> LoadNotificationHubs()
        {
            // An empty hub name in the general settings means push notification is off for the
            // current configuration.
            bool supportPushNotification = !string.IsNullOrEmpty(SessionManager.Instance.GeneralSetting.PushNotificationName);
            string currentLoginConfigName = SessionManager.Instance.LoginConfiguration.ConfigurationName;
            // A null result from the database is treated as no stored hubs.
            List<Hub> notificationHubs = SessionManager.Instance.AppDataBaseManager.GetPushNotificationHubs() ?? new List<Hub>();

            // Only the first stored entry for the current configuration is considered.
            var currentNotification = notificationHubs.Where(h => h.LoginConfigName == currentLoginConfigName).FirstOrDefault();
            if (supportPushNotification)
            {
                Hub notificationHub = new Hub
                {
                    LoginConfigName = currentLoginConfigName,
                    Name = SessionManager.Instance.GeneralSetting.PushNotificationName,
                    ConnectionString = SessionManager.Instance.GeneralSetting.PushNotificationConnectionString,
                    Categories = StringHelper.Split(SessionManager.Instance.GeneralSetting.PushNotificationCategories, ",", true).ToList(),
                };

                if (currentNotification != null)
                {
                    // Same hub name and connection string: the stored entry is dropped and
                    // replaced by the freshly built one, so changed categories take effect.
                    if (currentNotification.IsConnectToSameHub(notificationHub))
                    {
                        notificationHubs.Remove(currentNotification);
                    }
                    else
                    {
                        // Hub changed: the old entry stays in the list with no categories, so
                        // after merging its hub is still returned and this configuration's
                        // categories can be withdrawn from it.
                        currentNotification.Categories.Clear();
                    }
                }

                notificationHubs.Add(notificationHub);
                SessionManager.Instance.AppDataBaseManager.SaveNotificationHub(notificationHub);
            }
            else if (currentNotification != null)
            {
                // Push notification turned off: the entry is deleted from the database but kept in
                // the list with empty categories, so the merged result still carries the hub for
                // unregistration.
                currentNotification.Categories.Clear();
                SessionManager.Instance.AppDataBaseManager.DeleteNotificationHub(currentLoginConfigName);
            }

            return MergeNotificationHubsForRegistration(notificationHubs);
        }


        /// <summary>
        /// Merge notification hubs by hub name and get registered categories.
        /// </summary>
        private static List<Hub> MergeNotificationHubsForRegistration(List<Hub> notificationHubs)
        {
            // Entries are grouped by hub identity (name plus connection string) and their
            // categories united; entries whose configuration no longer exists are deleted from the
            // database and left out. Example: config A on hub H with [x, y] and config B on H with
            // [y, z] give one H with [x, y, z].
            List<string> sortedLoginConfigNames = LoginConfigurationManager.Instance.GetSortedNames();
            List<Hub> newNotificationHubs = new List<Hub>();
            foreach (Hub notificationHub in notificationHubs)
            {
                if (!sortedLoginConfigNames.Contains(notificationHub.LoginConfigName))
                {
                    SessionManager.Instance.AppDataBaseManager.DeleteNotificationHub(notificationHub.LoginConfigName);
                }
                else
                {
                    Hub newnNotificationHub = newNotificationHubs.Where(n => n.IsConnectToSameHub(notificationHub)).FirstOrDefault();
                    if (newnNotificationHub == null)
                    {
                        newNotificationHubs.Add(notificationHub);
                    }
                    else
                    {
                        // Union drops duplicates and sets a new list on the first entry for that
                        // hub, which is the object returned.
                        newnNotificationHub.Categories = newnNotificationHub.Categories.Union(notificationHub.Categories).ToList();
                    }
                }
            }

            return newNotificationHubs;
        }

        /// <summary>
        /// Parse notification content string to NotificationInfo.
        /// </summary>
        public static NotificationInfo ParseData(string base64Content)
        {
            // The base64 text is decoded to bytes before XML parsing.
            byte[] contentBytes = StringHelper.Base64DecodeArray(base64Content);
            NotificationInfo notificationInfo = NotificationParser.Parse(contentBytes);
            return notificationInfo;
        }

        #region IsPushNotificationExecutable

        /// <summary>
        /// If the push notification can be handled.
        /// </summary>
        public static bool IsPushNotificationExecutable
        {
            get
            {
                // If any message box is displayed;
                return !MNPlatform.Inst.MessageBoxHelper.IsDisplayed
                    // If any modal dialog is showing;
                    && !MNPlatform.Inst.ModalDialogHandler.IsModalDialogShowing
                    // If any BackgroundWork is processing;
                    && !BackgroundWorkHelper.BackgroundWorkStarter.IsInProgress
                    // If any modal menu is displayed;
                    && !MNPlatform.Inst.ModalMenuHandler.IsDisplayed;
            }
        }
        #endregion

        /// <summary>
        /// Get login configuration name by Notification info.
        /// </summary>
        public static string GetValidLoginConfigNameToAllowPushNotification(NotificationInfo notificationInfo)
        {
            string result = null;
            // Default toast text, shown by the finally block when the loop ends without exactly
            // one matching configuration.
            string message = Strings.PUSH_NOTIFICATION_HAVE_TO_LOGGED_IN;
            try
            {
                if (!IsPushNotificationExecutable)
                {
                    message = Strings.PUSH_NOTIFICATION_CAN_NOT_EXECUTED;
                    // Returning here still runs the finally block, so the cannot-execute toast
                    // appears.
                    return result;
                }

                List<string> sortedLoginConfigNames = LoginConfigurationManager.Instance.GetSortedNames();
                List<Hub> notificationHubs = null;
                // A separate database manager is opened only to read the hubs and is disposed
                // before the loop.
                using (IAppDBManager dBManager = MNPlatform.Inst.CreateAppDBManager())
                {
                    notificationHubs = dBManager.GetPushNotificationHubs();
                }
                // Configurations are tried in sorted-name order; one counts only if it has a
                // stored hub with the notification's name and access signature, a shared category
                // (or the notification names none), and a saved password.
                foreach (string loginConfigName in sortedLoginConfigNames)
                {
                    Hub notificationHub = notificationHubs.Where(w => w.LoginConfigName == loginConfigName).FirstOrDefault();
                    if (notificationHub == null)
                    {
                        continue;
                    }
                    if (notificationHub.Name != notificationInfo.HubName || notificationHub.ConnectionString != notificationInfo.HubAccessSignature)
                    {
                        continue;
                    }
                    if (!notificationInfo.IsContainsSameCategory(notificationHub.Categories))
                    {
                        continue;
                    }

                    if (!LoginConfigurationManager.Instance.Get(loginConfigName).SavePassword)
                    {
                        continue;
                    }

                    // If notification fit two or more configurations, diplsay notification of no one configuration.
                    if (!string.IsNullOrEmpty(result))
                    {
                        result = null;
                        break;
                    }
                    else
                    {
                        result = loginConfigName;
                    }
                }

                return result;
            }
            catch (System.Exception e)
            {
                // Any failure, including a null hub list when configurations exist, is logged and
                // ends with a null result and the cannot-execute toast.
                AldeLin.Utils.Trace.LogError(e);
                message = Strings.PUSH_NOTIFICATION_CAN_NOT_EXECUTED;
                result = null;
                return result;
            }
            finally
            {
                // Runs on every exit path, so a null result (blocked, unmatched, ambiguous or
                // failed) always shows one toast with the message chosen above.
                if (string.IsNullOrEmpty(result))
                {
                    MNPlatform.Inst.ToastHelper.Show(message);
                }
            }
        }

        /// <summary>
        /// Update notification config name when a config file name changed
        /// </summary>
        /// <param name="oriConfigName">Original config name</param>
        /// <param name="newConfigName">New config name</param>
        public static void UpdatePushNotificationHubConfigName(string oriConfigName, string newConfigName)
        {
            // Nothing to rename when the platform has no push notification support.
            if (!MNPlatform.Inst.PlatformBehavior.IsPushNotificationSupported)
                return;

            using (IAppDBManager appDBManager = MNPlatform.Inst.CreateAppDBManager())
            {
                List<Hub> notificationHubs = appDBManager.GetPushNotificationHubs();
                if (notificationHubs == null)
                    return;
                Hub hub = notificationHubs.Where(w => w.LoginConfigName == oriConfigName).FirstOrDefault();
                if (hub != null)
                {
                    // Deletion is keyed by configuration name, so the entry is deleted under its
                    // old name before renaming and then saved under the new one; only the first
                    // entry with the old name is moved.
                    appDBManager.DeleteNotificationHub(hub.LoginConfigName);
                    hub.LoginConfigName = newConfigName;
                    appDBManager.SaveNotificationHub(hub);
                }
            }
        }
    }
}

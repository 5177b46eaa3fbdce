/*
 * Decides whether calendar integration may be used by checking, in turn, a per-login setting,
 * platform support and the platform calendar permission. Either early failure reports false to
 * finished at once. Otherwise finished goes to AskPermission, and its result is returned.
 */
using System;
using AldeLin.Database;
using AldeLin.Utils;

namespace AldeLin.Calendar
{
    public static class CalendarIntegration
    {
        public static bool IsEnabled(ILoginSettingDatabaseManager db, Action<bool> finished = null)
        {
            if (!db.LoadSettingBool("CalendarIntegrationEnabled"))
            {
                finished?.Invoke(false);
                return false;
            }
            return IsEnabled(finished);
        }

        public static bool IsEnabled(Action<bool> finished = null)
        {
            var platform = MNPlatform.Inst;
            if (!platform.PlatformBehavior.IsCalendarIntegrationSupported)
            {
                finished?.Invoke(false);
                return false;
            }

            return platform.CalendarManager.AskPermission(finished);
        }
    }
}

/*
 * Small holders for the current shortcut setting and a nullable background sync change.
 */
namespace AldeLin.Settings
{
    public class ActualSettings
    {
        public bool IsShortcutEnabled { get; set; }
    }

    public class ChangedSettings
    {
        public bool? IsBgSyncEnabled { get; set; }
    }
}

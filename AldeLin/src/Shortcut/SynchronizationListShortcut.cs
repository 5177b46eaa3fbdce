/*
 * Names the shortcut actions of the synchronization list, numbered zero to four.
 */
namespace AldeLin.Shortcut
{
    public enum SynchronizationListShortcut
    {
        // Standard Actions
        PendingOnly = 0,
        Synchronize = 1,
        DismissAll = 2,
        StatusRefresh = 3,
        UploadForAdmin = 4,
    }
}

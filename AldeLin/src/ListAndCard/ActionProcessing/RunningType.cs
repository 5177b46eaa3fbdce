/*
 * Chooses its own thread with or without a progress bar, or the caller's thread.
 */
namespace AldeLin.ListAndCard.ActionProcessing
{
    public enum RunningType
    {
        OwnThreadWithProgressBar,
        OwnThreadWithoutProgressBar,
        CallerThread
    }
}

/*
 * Three states, Running, RunningInProgress and Stopped, with default values zero to two.
 */
namespace AldeLin.Synchronization
{
    public enum BSState
    {
        Running,
        RunningInProgress,
        Stopped
    }
}

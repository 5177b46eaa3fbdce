/*
 * Carries one settable boolean, IsPendingOnlySet, and has no logic of its own.
 */
namespace AldeLin.State
{
    public class SynchronizationState
    {
        public bool IsPendingOnlySet { get; set; }
    }
}

/*
 * Saved sync marker; Restore treats its mere presence in the page state as pending changes.
 */
namespace AldeLin.State
{
  public class SynchronizationState
  {
    public bool IsPendingOnlySet { get; set; }
  }
}

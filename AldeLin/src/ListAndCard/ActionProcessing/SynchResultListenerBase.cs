using AldeLin.Synchronization;
using System;

namespace AldeLin.ListAndCard.ActionProcessing
{
  /// <summary>
  /// Records synchronization failures for callers that inspect the listener after a synchronous
  /// run, as ReconnectionHandler does. Each interface method is implemented explicitly and forwards
  /// to an empty protected virtual hook, so subclasses can react without bypassing the recording.
  /// Only the most recent failure of each kind is kept, because each report overwrites the previous
  /// one.
  /// </summary>
  public class SynchResultListenerBase : ISynchResultListener
  {
    public Exception ExceptionOfChangeLogItem { get; private set; }
    public VisibleChangeLogItem FailedChanglogItem { get; private set; }
    public Exception UnknownException { get; private set; }

    #region Interface ISynchResultListener

    void ISynchResultListener.OnSynchFinished(bool noItemsToSynch)
    {
      OnSynchFinished(noItemsToSynch);
    }

    protected virtual void OnSynchFinished(bool noItemsToSynch)
    {
    }

    void ISynchResultListener.OnSynchFailed(VisibleChangeLogItem changeLogItem, Exception ex)
    {
      // Both are stored before the hook runs, so an overriding hook can read them.
      FailedChanglogItem = changeLogItem;
      ExceptionOfChangeLogItem = ex;

      OnSynchFailed(changeLogItem, ex);
    }

    protected virtual void OnSynchFailed(VisibleChangeLogItem changeLogItem, Exception ex)
    {
    }

    void ISynchResultListener.OnSynchFailedUnknown(Exception ex)
    {
      UnknownException = ex;

      OnSynchFailedUnknown(ex);
    }

    protected virtual void OnSynchFailedUnknown(Exception ex)
    {
    }

    void ISynchResultListener.OnSynchProgress(VisibleChangeLogItem changeLogItem, string functionCallReturnValue, int index, int count)
    {
      OnSynchProgress(changeLogItem, functionCallReturnValue, index, count);
    }

    protected virtual void OnSynchProgress(VisibleChangeLogItem changeLogItem, string functionCallReturnValue, int index, int count)
    {
    }

    void ISynchResultListener.OnChangeLogItemsChanged(bool refresh, bool force)
    {
      OnChangeLogItemsChanged(refresh, force);
    }

    protected virtual void OnChangeLogItemsChanged(bool refresh, bool force)
    {
    }

    void ISynchResultListener.OnSynchCancelled()
    {
      OnSynchCancelled();
    }

    protected virtual void OnSynchCancelled()
    {
    }

    #endregion

  }
}

/*
 * Receives synchronization outcomes: finish with a no-items flag, failure for one item or unknown,
 * progress as index of count with the call's return value, change-log list changes and
 * cancellation.
 */
using System;

namespace AldeLin.Synchronization
{
    public interface ISynchResultListener
    {
        void OnSynchFinished(bool noItemsToSynch);
        void OnSynchFailed(VisibleChangeLogItem changeLogItem, Exception ex);
        void OnSynchFailedUnknown(Exception ex);
        void OnSynchProgress(VisibleChangeLogItem changeLogItem, string functionCallReturnValue, int index, int count);
        void OnChangeLogItemsChanged(bool refresh, bool force);
        void OnSynchCancelled();
    }
}

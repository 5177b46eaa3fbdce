/*
 * Receives upload outcomes: success with whether anything was uploaded, failure for one item or
 * unknown, progress with the first item of the current chunk, and status-refresh completion.
 */
using System;

namespace AldeLin.Synchronization
{
    public interface IUploadResultListener
    {
        void OnUploadFinished(bool somethingUploaded, bool refreshPossible);
        void OnUploadFailed(VisibleChangeLogItem changeLogItem, Exception ex, bool refreshPossible);
        void OnUploadFailedUnknown(Exception ex);
        void OnUploadProgress(VisibleChangeLogItem changeLogItem, int index, int count, int firstItemInChunk);
        void OnStatusRefreshFinished(Exception ex, bool refresh);
    }
}

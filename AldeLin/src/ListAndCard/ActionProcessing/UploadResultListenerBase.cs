/*
 * Records the exceptions an upload reports through IUploadResultListener, so callers can inspect
 * them after the upload. Only the two failure callbacks store anything; the status, progress and
 * finish callbacks do nothing.
 */
using AldeLin.Synchronization;
using System;

namespace AldeLin.ListAndCard.ActionProcessing
{
    public class UploadResultListenerBase : IUploadResultListener
    {
        public Exception ExceptionOfChangeLogItem { get; private set; }

        public Exception UnknownException { get; private set; }

        void IUploadResultListener.OnStatusRefreshFinished(Exception ex, bool refresh)
        {
        }

        void IUploadResultListener.OnUploadFailed(VisibleChangeLogItem changeLogItem, Exception ex, bool refreshPossible)
        {
            // Each failure overwrites the previous value, so after several failed items only the
            // last exception remains; the failing item itself is not kept.
            ExceptionOfChangeLogItem = ex;
        }

        void IUploadResultListener.OnUploadFailedUnknown(Exception ex)
        {
            // Overwritten on each call, like ExceptionOfChangeLogItem.
            UnknownException = ex;
        }

        void IUploadResultListener.OnUploadFinished(bool somethingUploaded, bool refreshPossible)
        {
        }

        void IUploadResultListener.OnUploadProgress(VisibleChangeLogItem changeLogItem, int index, int count, int firstItemInChunk)
        {
        }
    }
}

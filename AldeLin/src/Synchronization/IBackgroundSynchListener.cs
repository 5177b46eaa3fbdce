/*
 * Receives progress text during background synchronization, then its change-log items, a cancelled
 * flag and any exception.
 */
using System;
using System.Collections.Generic;

namespace AldeLin.Synchronization
{
    public interface IBackgroundSynchListener
    {
        void OnProgress(string progressText);
        void OnFinished(IList<VisibleChangeLogItem> changeLogItems, bool cancelled, Exception ex);
    }
}

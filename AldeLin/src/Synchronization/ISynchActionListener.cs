/*
 * Callbacks from the synchronization page to its host: a finished refresh with a config-changed
 * flag and unread counts per page, closing, reopening, showing settings and logout. It also asks
 * the host for a PageActionStarter and inherits menu and settings events.
 */
using System.Collections.Generic;
using AldeLin.ListAndCard.ActionProcessing;
using AldeLin.List;
using AldeLin.Model.Configuration;
using AldeLin.Pages;
using AldeLin.Settings;
using AldeLin.ViewModelController;

namespace AldeLin.Synchronization
{
    public interface ISynchActionListener : IMenuActionListener, IPageEventListener
    {
        void OnSyncRefreshFinished(bool isConfigChanged, Dictionary<Page, UnreadCountResult> unreadCountResultsByPage);
        void OnSyncClosed();
        void OnSyncCloseReopened();
        void OnSyncShowSetting();
        PageActionStarter CreatePageActionStarter();
        void OnSyncLogout();
    }
}

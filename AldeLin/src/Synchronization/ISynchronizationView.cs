/*
 * Contract for the synchronization page view. Init hands it callbacks for toolbar taps with an
 * MNRect and optional bool, row clicks and load, plus a SynchPageStyle; afterwards the presenter
 * pushes toolbar items and images, change-log rows, background-sync state and text, scroll
 * position and per-row property changes.
 */
using System;
using System.Collections.Generic;
using AldeLin.Pages;
using AldeLin.Style;
using AldeLin.ViewModelController;

namespace AldeLin.Synchronization
{
    public interface ISynchronizationView : IPageView, IViewBase
    {
        void Init(Action<string, MNRect, bool?> toolbarDel, Action<VisibleChangeLogItemRow> itemClicked, Action onLoaded, SynchPageStyle synchPageStyle);
        void SetToolBarItems(IList<MNMenuItem> items);
        void SetToolbarItemImage(string id, string imageNameOrPath);
        void HandleToolbarShow();
        void ScrollTo(int pos);
        void SetChangeLogItems(IList<VisibleChangeLogItemRow> items);
        void SetBackgroundSyncInProgress(bool inProgress);
        void SetBackgroundSyncProgress(string progressText);
        MNRect GetToolbarItemRect(string id);
        void ShowRowChanges(ChangeLogItemAction action, Dictionary<int, List<ChangeLogItemRowProperty>> rowChanges);
    }
}

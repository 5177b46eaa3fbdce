/*
 * Drives the offline synchronization page. It keeps the change log items loaded from the offline
 * store and turns them into display rows, collapsing runs of RFID group items into one row each.
 * It routes toolbar, menu, shortcut and row clicks to an OfflineChangeSynchronizer and an
 * OfflineChangeUploader, which share its progress view and report back through the listener
 * interfaces this class implements. _ChangeLogItems, _Rows and _RowIndicesByChangeLogItemId must
 * stay in step, and DisplaySyncItems rebuilds the last two from the first. When a background sync
 * is already attached at construction, the list stays empty until that job finishes or is
 * cancelled.
 */
using AldeLin.Common;
using AldeLin.Database;
using AldeLin.List;
using AldeLin.Login;
using AldeLin.Model.Configuration;
using AldeLin.ListAndCard.ActionProcessing;
using AldeLin.Offline;
using AldeLin.Resources.Strings;
using AldeLin.State;
using AldeLin.Utils;
using AldeLin.Utils.UI;
using AldeLin.ViewModelController;
using System;
using System.Collections.Generic;
using System.Linq;
using static AldeLin.Card.ICardActionListener;
using AldeLin.Help;
using AldeLin.Shortcut;
using AldeLin.Pages;

namespace AldeLin.Synchronization
{
    /// <summary>
    /// Acts as the result listener for the synchronizer, the uploader, the card repair actions and
    /// the background synchronizer, so progress and results from all four arrive here and are
    /// turned into row updates, scrolling and dialogs.
    /// </summary>
    public class SynchronizationController : PageControllerBase, ISynchResultListener, IUploadResultListener, Card.ISyncRepairActionListener, IBackgroundSynchListener
    {
        /// <summary>
        /// Carries everything the worker-side Refresh produces to OnRefreshFinished, so the result
        /// can be applied on the completion callback in one step.
        /// </summary>
        private class RefreshResult
        {
            public Configuration Configuration { get; set; }
            public IList<VisibleChangeLogItem> ChangeLogItems { get; set; }
            public DatabaseType ActiveLiveDbType { get; set; }
            public Dictionary<Page, UnreadCountResult> UnreadCountResultsByPage { get; set; }
        }

        /// <summary>
        /// These IDs link the items built in CollectToolbarItems to the branches in
        /// OnToolBarClicked. The "show more" ID is compared as a literal there instead.
        /// </summary>
        private const string TOOLBAR_BUTTON_ID_PENDING_ONLY = "BUTTON_ID_PENDING_ONLY";
        private const string TOOLBAR_BUTTON_ID_SYNC = "BUTTON_ID_SYNC";
        private const string TOOLBAR_BUTTON_ID_DISMISS_ALL = "BUTTON_ID_DISMISS_ALL";
        private const string TOOLBAR_BUTTON_ID_STATUS_SYNC = "BUTTON_ID_SYNC_STATUS";
        private const string TOOLBAR_BUTTON_ID_UPLOAD_FOR_ADMIN = "BUTTON_ID_UPLOAD_FOR_ADMIN";
        private const string TOOLBAR_BUTTON_ID_CANCEL_BACKGROUND_SYNC = "BUTTON_ID_CANCEL";

        private ISynchronizationView _View;
        private IProgressView _ProgressView;
        private bool _IsLoaded;
        private bool _IsPendingOnly;
        private OfflineChangeSynchronizer _Synchronizer;
        private OfflineChangeUploader _Uploader;

        /// <summary>
        /// The full item list in load order; the same content is given to _Synchronizer in
        /// SetChangeLogItems. Order matters because DisplaySyncItems merges only RFID group items
        /// that follow one another.
        /// </summary>
        private List<VisibleChangeLogItem> _ChangeLogItems;
        /// <summary>
        /// In pending-only mode, each read builds a new filtered list, so positions in it differ
        /// from positions in _ChangeLogItems, and repeated reads inside a loop each rebuild it.
        /// </summary>
        private List<VisibleChangeLogItem> VisibleChangeLogItems
        {
            get { return _IsPendingOnly ? PendingOnlyChangeLogItems.ToList() : _ChangeLogItems; }
        }

        /// <summary>
        /// "Pending" here means IsForRevert; the query is deferred and re-evaluated against the
        /// current _ChangeLogItems on each use.
        /// </summary>
        private IEnumerable<VisibleChangeLogItem> PendingOnlyChangeLogItems
        {
            get { return _ChangeLogItems.Where(x => x.IsForRevert); }
        }

        /// <summary>
        /// Each row's Index equals its position in this list, because rows are created with
        /// _Rows.Count just before being added.
        /// </summary>
        private List<VisibleChangeLogItemRow> _Rows;
        /// <summary>
        /// Set by SetGoOnlineInProgress so that Destroy skips restarting the background
        /// synchronizer.
        /// </summary>
        private bool _IsGoOnlineInProgress;

        private ISynchActionListener _ActionListener;
        /*key - change log item id, value - index in _Rows*/
        private Dictionary<int, int> _RowIndicesByChangeLogItemId = new Dictionary<int, int>();
        /// <summary>
        /// The same dictionary instance is handed to every row and later to ShowRowChanges.
        /// StartRowUpdate clears it before the row setters run in UpdateDisplayedItems, so the view
        /// receives only entries added during that update.
        /// </summary>
        private Dictionary<int, List<ChangeLogItemRowProperty>> _RowChanges = new Dictionary<int, List<ChangeLogItemRowProperty>>();
        /// <summary>
        /// One icon path per status (the five client statuses and their five server counterparts),
        /// built once and shared by every row.
        /// </summary>
        private Dictionary<CLStatus, string> _StatusImagePathes;

        /// <summary>
        /// The order of steps matters: the view is initialised first, and the uploader is created
        /// before the synchronizer because the synchronizer takes it. SetChangeLogItems needs
        /// _Synchronizer, so item loading comes last.
        /// </summary>
        public SynchronizationController(ISynchronizationView view, IProgressView progressView, IList<VisibleChangeLogItem> visibleChangeLogItems, ISynchActionListener actionListener, bool isPendingOnlySet, FocusManager focusManager, PageFocusInfo focusInfo)
            : base(view, true, 1, focusManager, actionListener)
        {
            _View = view;
            _ProgressView = progressView;
            _ActionListener = actionListener;

            _IsPendingOnly = isPendingOnlySet;
            _View.Init(OnToolBarClicked, OnItemClicked, OnLoaded, ThemeManager.Instance.SynchPageStyle);
            CollectStatusImagePathes();

            // AttachUI registers this controller as the listener for a running background job; its
            // return value decides both the toolbar layout and whether the list is filled now or
            // later.
            var backgroundSyncInProgress = BackgroundSynchronizer.Instance.AttachUI(this, this, this);
            _View.SetToolBarItems(CollectToolbarItems(_IsPendingOnly, backgroundSyncInProgress));

            _Uploader = new OfflineChangeUploader(this, progressView);
            _Synchronizer = new OfflineChangeSynchronizer(this, progressView, _Uploader);

            StartTitlebarChangeTracking();
            _TitlebarDescriptor.SetTitle(GetSingleLineTitle(), null);

            if (ThemeManager.Instance.IsModernDesign)
            {
                _TitlebarDescriptor.LeftIconPath = IconFactory.Instance.GetAppImagePath(AppImageType.chevron_back, IconViewType.Titlebar);
                _TitlebarDescriptor.RightIconPath = IconFactory.Instance.GetAppImagePath(AppImageType.menu, IconViewType.Titlebar);
            }
            else
            {
                _TitlebarDescriptor.IsDefaultCloseVisible = true;
                _TitlebarDescriptor.LeftIconPath = IconFactory.Instance.GetLogoImagePath(LogoSize.Small, IconViewType.Titlebar);
            }

            DisplayTitlebarChanges();

            // While a background sync runs, the list starts empty and no rows are built. The real
            // items arrive in IBackgroundSynchListener.OnFinished or after a cancel through
            // OnCancellingFinished.
            if (backgroundSyncInProgress)
            {
                _ChangeLogItems = new List<VisibleChangeLogItem>();
                _View.SetBackgroundSyncInProgress(true);
            }
            else
            {
                SetChangeLogItems(visibleChangeLogItems, _IsPendingOnly);
            }

            _HelpType = HelpType.Sync;
            // The page takes keyboard focus only when shortcuts are enabled and the focus info
            // says this page held it.
            if (ShortcutHelper.IsShortcutEnabled && focusInfo.HasPageFocus)
                _View.SetPageFocus();
        }

        /// <summary>
        /// Builds the status-to-icon lookup that every row receives, so rows can show their status
        /// image without asking IconFactory again.
        /// </summary>
        private void CollectStatusImagePathes()
        {
            _StatusImagePathes = new Dictionary<CLStatus, string>()
            {
                { CLStatus.NotSynchronized, IconFactory.Instance.GetAppImagePath(AppImageType.syn_notsynch, IconViewType.PageContent) },
                { CLStatus.Synchronized, IconFactory.Instance.GetAppImagePath(AppImageType.syn_ok, IconViewType.PageContent) },
                { CLStatus.SynchDismissed, IconFactory.Instance.GetAppImagePath(AppImageType.syn_dismissed, IconViewType.PageContent) },
                { CLStatus.SynchError, IconFactory.Instance.GetAppImagePath(AppImageType.syn_error, IconViewType.PageContent) },
                { CLStatus.SynchWarning, IconFactory.Instance.GetAppImagePath(AppImageType.syn_warning, IconViewType.PageContent) },
                { CLStatus.NotSynchronizedServer, IconFactory.Instance.GetAppImagePath(AppImageType.syn_notsynch_svr, IconViewType.PageContent) },
                { CLStatus.SynchronizedServer, IconFactory.Instance.GetAppImagePath(AppImageType.syn_ok_svr, IconViewType.PageContent) },
                { CLStatus.SynchDismissedServer, IconFactory.Instance.GetAppImagePath(AppImageType.syn_dismissed_svr, IconViewType.PageContent) },
                { CLStatus.SynchErrorServer, IconFactory.Instance.GetAppImagePath(AppImageType.syn_error_svr, IconViewType.PageContent) },
                { CLStatus.SynchWarningServer, IconFactory.Instance.GetAppImagePath(AppImageType.syn_warning_svr, IconViewType.PageContent) }
            };
        }

        /// <summary>
        /// The guard makes the last-error check and the background sync question run once per
        /// controller, even if the view raises its loaded event more than once.
        /// </summary>
        private void OnLoaded()
        {
            if (_IsLoaded)
            {
                return;
            }
            // AskEnablingBackgroundSync is passed as a continuation, so the question appears only
            // after any stored background error has been dismissed, or at once if there is none.
            ShowLastError(AskEnablingBackgroundSync);
            _IsLoaded = true;
        }

        /// <summary>
        /// While a background sync runs, only the Stop button is offered. Otherwise the bar holds
        /// the pending-only toggle, Sync, the two admin buttons when OfflineAdminEnabled, and
        /// Dismiss All: three buttons with admin off, five with it on.
        /// </summary>
        private IList<MNMenuItem> CollectToolbarItems(bool isPendingOnlySet, bool isBackgroundSyncInProgress)
        {
            var toolbarItems = new List<MNMenuItem>();

            if (isBackgroundSyncInProgress)
            {
                toolbarItems.Add(new MNMenuItem(TOOLBAR_BUTTON_ID_CANCEL_BACKGROUND_SYNC, Strings.STOP_BUTTON_TEXT, IconFactory.Instance.GetAppImagePath(AppImageType.syn_cancel, IconViewType.Toolbar)));
                return toolbarItems;
            }

            toolbarItems.Add(new MNMenuItem(TOOLBAR_BUTTON_ID_PENDING_ONLY, Strings.SYNCH_LIST_TOOLBAR_ONLY_WAIT, GetPendingOnlyImage(isPendingOnlySet)));
            toolbarItems.Add(new MNMenuItem(TOOLBAR_BUTTON_ID_SYNC, Strings.SYNCH_LIST_TOOLBAR_SYNCHRONIZE, IconFactory.Instance.GetAppImagePath(AppImageType.start_sync, IconViewType.Toolbar)));
            if (SessionManager.Instance.GeneralSetting.OfflineAdminEnabled)
            {
                toolbarItems.Add(new MNMenuItem(TOOLBAR_BUTTON_ID_STATUS_SYNC, Strings.MENU_OFFLINE_ADMIN_STATE_SYNC, IconFactory.Instance.GetAppImagePath(AppImageType.status_sync, IconViewType.Toolbar)));
                toolbarItems.Add(new MNMenuItem(TOOLBAR_BUTTON_ID_UPLOAD_FOR_ADMIN, Strings.MENU_OFFLINE_UPLOAD_FOR_ADMIN, IconFactory.Instance.GetAppImagePath(AppImageType.start_sync_svr, IconViewType.Toolbar)));
            }
            toolbarItems.Add(new MNMenuItem(TOOLBAR_BUTTON_ID_DISMISS_ALL, Strings.SYNCH_LIST_TOOLBAR_DISMISS_ALL, IconFactory.Instance.GetAppImagePath(AppImageType.revert_all, IconViewType.Toolbar)));

            return toolbarItems;
        }

        /// <summary>
        /// The toggle button's image reflects the current pending-only state, and
        /// OnPendingOnlyClicked swaps it on each press.
        /// </summary>
        private static string GetPendingOnlyImage(bool pendingOnly)
        {
            return pendingOnly ? IconFactory.Instance.GetAppImagePath(AppImageType.pending_only_on, IconViewType.Toolbar) :
                IconFactory.Instance.GetAppImagePath(AppImageType.pending_only_off, IconViewType.Toolbar);
        }

        public override string GetSingleLineTitle()
        {
            return Strings.OFFLINE_SYNC_TITLE;
        }

        public override TitlebarDescriptor GetTitle()
        {
            return _TitlebarDescriptor;
        }

        /// <summary>
        /// Rebuilds all rows and the id-to-row map from _ChangeLogItems. RFID group items that
        /// follow one another with the same group id become one row, which is flushed when another
        /// group id starts, when a plain item follows, or at the end. Example: A plain, B and C in
        /// g1, D in g2, E plain gives rows 0:A, 1:g1 (B and C map to 1), 2:g2 (D maps to 2), 3:E.
        /// </summary>
        public void DisplaySyncItems()
        {
            _Rows = new List<VisibleChangeLogItemRow>();
            List<ChangeLogItem> currentRFIDGroupItems = new List<ChangeLogItem>();
            _RowIndicesByChangeLogItemId.Clear();

            foreach (var currentChangeLogItem in _ChangeLogItems)
            {
                // In pending-only mode, skipped items do not flush an open group, so same-group
                // items separated only by hidden items still merge into one row.
                if (!_IsPendingOnly || currentChangeLogItem.IsForRevert)
                {
                    if (currentChangeLogItem.RFIDGroupInfo != null)
                    {
                        // A new group begins when none is open or the id differs, but the previous
                        // group is flushed only in the second case, since an empty buffer has
                        // nothing to flush.
                        if (currentRFIDGroupItems.Count == 0 || currentChangeLogItem.RFIDGroupInfo.Id != currentRFIDGroupItems[0].RFIDGroupInfo.Id)
                        {
                            if (currentRFIDGroupItems.Count > 0 && currentChangeLogItem.RFIDGroupInfo.Id != currentRFIDGroupItems[0].RFIDGroupInfo.Id)
                            {
                                /*Add an RFIDGroup row*/
                                AddRFIDGroupRow(currentRFIDGroupItems);
                            }
                        }
                        currentRFIDGroupItems.Add(currentChangeLogItem);

                        // No row is added for a group member yet; _Rows.Count is the index the
                        // group row will get when it is flushed, so every member maps to that same
                        // row.
                        _RowIndicesByChangeLogItemId[currentChangeLogItem.Id] = _Rows.Count;
                    }
                    else
                    {
                        if (currentRFIDGroupItems.Count > 0)
                        {
                            /*This is the last item of an RFIDGroup*/
                            AddRFIDGroupRow(currentRFIDGroupItems);
                        }
                        /*Add a newly created row*/
                        var row = new VisibleChangeLogItemRow(_Rows.Count, currentChangeLogItem.Id, currentChangeLogItem.FirstLine, 
                            currentChangeLogItem.SecondLine, currentChangeLogItem.ErrorText, currentChangeLogItem.Status, 
                            currentChangeLogItem.IsStatusError || currentChangeLogItem.IsStatusWarning, currentChangeLogItem.IsForRevert, _RowChanges, _StatusImagePathes);

                        // The index is recorded before Add, so it equals the new row's position
                        // and its Index.
                        _RowIndicesByChangeLogItemId[currentChangeLogItem.Id] = _Rows.Count;
                        _Rows.Add(row);
                    }
                }
            }

            if (currentRFIDGroupItems.Count > 0)
            {
                /*The last item is an RFIDGroup*/
                AddRFIDGroupRow(currentRFIDGroupItems);
            }
            _View.SetChangeLogItems(_Rows);
        }

        /// <summary>
        /// The group row takes the first member's id, so a click on it finds that member, and it
        /// takes its label from the group type. The buffer is cleared in place, which
        /// DisplaySyncItems relies on to start the next group empty.
        /// </summary>
        private void AddRFIDGroupRow(List<ChangeLogItem> currentRFIDGroupItems)
        {
            ChangeLogItem item = currentRFIDGroupItems[0];

            CLStatus rfidStatus;
            string rfidErrorText;
            CalculateRFIDGroupStatus(currentRFIDGroupItems, out rfidStatus, out rfidErrorText);

            // A Read group is shown with the scan text; any other group type is shown with the
            // reset text.
            string rfidText = item.RFIDGroupInfo.Type == RFIDGroupType.Read ? Strings.CHANGE_LOG_ITEM_RFID_SCAN : Strings.CHANGE_LOG_ITEM_RFID_RESET;
            var rfidRow = new VisibleChangeLogItemRow(_Rows.Count, item.Id, rfidText, string.Empty,
                            rfidErrorText, rfidStatus, ChangeLogItem.IsErrorOrWarningStatus(rfidStatus), ChangeLogItem.IsForRevertStatus(rfidStatus), _RowChanges, _StatusImagePathes);
            _Rows.Add(rfidRow);
            currentRFIDGroupItems.Clear();
        }

        /*Calculate and returns the status of the whole RFIDGroup (error>warning>servererror>serverwarning), and the errorText of the error/warning row.*/
        private static void CalculateRFIDGroupStatus(IEnumerable<ChangeLogItem> currentRFIDGroupItems, out CLStatus rfidGroupStatus, out string rfidGroupErrorText)
        {
            // Starts from the last member's status. The first member in sequence order that has an
            // error or warning status then overrides it and supplies the error text, so for
            // [Synchronized, Warning, Error] the result is Warning. The sequence must not be
            // empty, because Last throws on empty input.
            rfidGroupStatus = currentRFIDGroupItems.Last().Status;
            ChangeLogItem item = currentRFIDGroupItems.FirstOrDefault(cli => ChangeLogItem.IsErrorOrWarningStatus(cli.Status));
            if (item != null)
            {
                rfidGroupStatus = item.Status;
                rfidGroupErrorText = item.ErrorText;
                return;
            }
            rfidGroupErrorText = null;
        }

        /// <summary>
        /// Applies one progress report to the existing rows and returns the row index to scroll to,
        /// or null. Index -1 or an item with no row means there is nothing to update.
        /// firstItemInChunk of -1 marks a single-item report from the synchronizer; any other value
        /// is a chunk from the uploader.
        /// </summary>
        private int? UpdateDisplayedItems(int index, int firstItemInChunk, VisibleChangeLogItem changeLogItem)
        {
            if (index == -1)
            {
                return null;
            }

            int visibleIndex;
            if (!_RowIndicesByChangeLogItemId.TryGetValue(changeLogItem.Id, out visibleIndex))
            {
                return null;
            }

            VisibleChangeLogItemRow row = _Rows[visibleIndex];
            int? scrollTo = null;
            StartRowUpdate();

            if (firstItemInChunk == -1)
            {
                /*normal offline modify*/
                if (changeLogItem.RFIDGroupInfo == null)
                {
                    /*Update the existing row normally*/
                    UpdateRow(row, changeLogItem);
                    // Only plain rows set a scroll target in the single-item path; a group row is
                    // recalculated without scrolling.
                    scrollTo = row.Index;                    
                }
                else
                {
                    /*This item is part of an RFIDGroup*/
                    IEnumerable<VisibleChangeLogItem> currentRFIDGroupItems = _ChangeLogItems.Where(cli => cli.RFIDGroupInfo != null &&
                        cli.RFIDGroupInfo.Id == changeLogItem.RFIDGroupInfo.Id);
                    // The whole group is gathered from the full list, not the visible one, so
                    // hidden members still count toward the group status.
                    UpdateRFIDGroupRow(row, currentRFIDGroupItems);                    
                }
            }
            else
            {
                /*multi modify - need to update all the items in this chunk*/
                var lastVisibleChangeLogItem = VisibleChangeLogItems.FindIndex(0, r => r.Id == changeLogItem.Id);
                // The reported positions are mapped onto the visible list by their offset.
                // Example: index 7, firstItemInChunk 5, and the item at visible position 12 gives
                // i from 10 to 12, the last three items of the chunk.
                for (int i = (lastVisibleChangeLogItem - index) + firstItemInChunk; i <= lastVisibleChangeLogItem; i++)
                {
                    var currentChangeLogItem = VisibleChangeLogItems[i];

                    int currentVisibleIndex;
                    if (_RowIndicesByChangeLogItemId.TryGetValue(currentChangeLogItem.Id, out currentVisibleIndex))
                    {
                        VisibleChangeLogItemRow currentRow = _Rows[currentVisibleIndex];
                        if (currentChangeLogItem.RFIDGroupInfo == null)
                        {
                            /*Update the existing row normally*/
                            UpdateRow(currentRow, currentChangeLogItem);
                            scrollTo = currentRow.Index;
                        }
                        else
                        {
                            /*This item is part of an RFIDGroup*/
                            List<VisibleChangeLogItem> currentRFIDGroupItems =
                                VisibleChangeLogItems.Skip(i).Where(cli => cli.RFIDGroupInfo != null && cli.RFIDGroupInfo.Id == currentChangeLogItem.RFIDGroupInfo.Id).ToList();
                            UpdateRFIDGroupRow(currentRow, currentRFIDGroupItems);

                            scrollTo = currentRow.Index;
                            // Jumps past the group's other members by their count, so the group
                            // row is recalculated once per pass rather than once per member.
                            i += currentRFIDGroupItems.Count - 1;
                        }
                    }
                }
            }

            // One ShowRowChanges call covers every row changed by this report.
            _View.ShowRowChanges(ChangeLogItemAction.Update, _RowChanges);
            return scrollTo;
        }

        /// <summary>
        /// Copies the five display fields onto the existing row; the row keeps its Index and Id, so
        /// _RowIndicesByChangeLogItemId stays valid.
        /// </summary>
        private static void UpdateRow(VisibleChangeLogItemRow row, VisibleChangeLogItem changeLogItem)
        {
            row.ErrorText = changeLogItem.ErrorText;
            row.FirstLine = changeLogItem.FirstLine;
            row.SecondLine = changeLogItem.SecondLine;
            row.Status = changeLogItem.Status;
            row.IsForRevert = changeLogItem.IsForRevert;
        }

        /// <summary>
        /// A group row gets only its status, error text and revert flag; its text lines keep the
        /// scan or reset label set in AddRFIDGroupRow.
        /// </summary>
        private static void UpdateRFIDGroupRow(VisibleChangeLogItemRow row, IEnumerable<VisibleChangeLogItem> currentRFIDGroupItems)
        {
            CLStatus rfidStatus;
            string rfidErrorText;
            CalculateRFIDGroupStatus(currentRFIDGroupItems.Cast<ChangeLogItem>(), out rfidStatus, out rfidErrorText);
            row.ErrorText = rfidErrorText;
            row.Status = rfidStatus;
            row.IsForRevert = ChangeLogItem.IsForRevertStatus(rfidStatus);
        }

        private void StartRowUpdate()
        {
            _RowChanges.Clear();
        }

        /// <summary>
        /// Flipping the filter rebuilds all rows, so row indices and the id map change with it.
        /// </summary>
        private void OnPendingOnlyClicked()
        {
            _IsPendingOnly = !_IsPendingOnly;
            _View.SetToolbarItemImage(TOOLBAR_BUTTON_ID_PENDING_ONLY, GetPendingOnlyImage(_IsPendingOnly));
            DisplaySyncItems();
        }

        /// <summary>
        /// "Show more" is left to the view and returns early; unknown IDs are ignored.
        /// </summary>
        public void OnToolBarClicked(string id, MNRect rect, bool? yesAnswered)
        {
            if (id == "TOOLBAR_BUTTON_ID_SHOW_MORE")
            {
                _View.HandleToolbarShow();
                return;
            }
            else if (id == TOOLBAR_BUTTON_ID_PENDING_ONLY)
            {
                OnPendingOnlyClicked();
            }
            else if (id == TOOLBAR_BUTTON_ID_SYNC)
            {
                OnSynchronizeClicked();
            }
            else if (id == TOOLBAR_BUTTON_ID_DISMISS_ALL)
            {
                OnDismissAllClicked();
            }
            else if (id == TOOLBAR_BUTTON_ID_STATUS_SYNC)
            {
                OnStatusRefresh();
            }
            else if (id == TOOLBAR_BUTTON_ID_UPLOAD_FOR_ADMIN)
            {
                UploadForAdmin(false);
            }
            else if (id == TOOLBAR_BUTTON_ID_CANCEL_BACKGROUND_SYNC)
            {
                OnCancelClicked();
            }
        }

        /// <summary>
        /// Redraws only in pending-only mode and reports whether it did. OnSynchFailed and
        /// OnChangeLogItemsChanged call DisplaySyncItems themselves when this returns false; other
        /// callers leave full-mode rows as the progress reports last set them.
        /// </summary>
        private bool RemoveNotPendings()
        {
            if (!_IsPendingOnly)
            {
                return false;
            }

            DisplaySyncItems();
            return true;
        }

        private void OnSynchronizeClicked()
        {
            _Synchronizer.SynchChangeLogItems(true);
        }

        /// <summary>
        /// The check runs over the synchronizer's items. When every item is already synchronized or
        /// dismissed, no question is asked.
        /// </summary>
        private void OnDismissAllClicked()
        {
            if (_Synchronizer.ChangeLogItems.Where(cli => !cli.IsStatusSynchronized && !cli.IsStatusDismissed).Count() == 0)
            {
                return;
            }
            MNPlatform.Inst.MessageBoxHelper.ShowYesNoQuestion(Strings.WARNING_TITLE, Strings.SYNC_REVERT_ALL_QUESTION,
                yes =>
                {
                    if (yes)
                    {
                        RevertAll(false);
                    }
                });
        }

        /// <summary>
        /// The rows are rebuilt right after the revert is started and the listener is told about
        /// it. The flag is forwarded unchanged, and HandleConfigChangedException passes true.
        /// </summary>
        private void RevertAll(bool callRefreshAfterFinished)
        {
            _Synchronizer.RevertChangeLogItems(null, false, callRefreshAfterFinished);
            DisplaySyncItems();
            _ActionListener.OnSyncCloseReopened();
        }

        /// <summary>
        /// The row's id leads to one item; for a group row that is the first member, and the whole
        /// group is then gathered from the full list. Revertable items are offered for revert after
        /// confirmation. Otherwise a plain item in error or warning reopens its failed pages, and a
        /// group with nothing revertable does nothing. The row id must exist in _ChangeLogItems.
        /// </summary>
        private void OnItemClicked(VisibleChangeLogItemRow itemRow)
        {
            VisibleChangeLogItem item = _ChangeLogItems.FirstOrDefault(x => x.Id == itemRow.Id);
            var itemsForRevert = new List<VisibleChangeLogItem>();
            if (item.RFIDGroupInfo == null)
            {
                if (IsItemForRevert(item))
                {
                    itemsForRevert.Add(item);
                }   
            }
            else
            {
                /*RFIDGroupPart*/
                foreach (var i in _ChangeLogItems.Where(i => i.RFIDGroupInfo != null && i.RFIDGroupInfo.Id == item.RFIDGroupInfo.Id))
                {
                    if (IsItemForRevert(i))
                    {
                        itemsForRevert.Add(i);
                    }
                }
            }            
            if (itemsForRevert.Count > 0)
            {
                MNPlatform.Inst.MessageBoxHelper.ShowYesNoQuestion(Strings.WARNING_TITLE, Strings.SYNCH_LIST_DISMISS_ITEM_WARNING,
                    yes =>
                    {
                        if (yes)
                        {
                            _Synchronizer.RevertChangeLogItems(itemsForRevert.Cast<ChangeLogItem>().ToList(), false, false);
                        }
                    });
                return;
            }
            if (item.RFIDGroupInfo == null)
            {
                if (item.IsStatusError || item.IsStatusWarning)
                {
                    _ActionListener.CreatePageActionStarter().ReopenFailedSyncPages(item);
                }
            }
            
        }

        /// <summary>
        /// True for unsynchronized items, for errors of type Deleted, and for errors or warnings
        /// that cannot be reopened. Example: a Warning with CanNotReopen false is not revertable
        /// and goes to ReopenFailedSyncPages instead.
        /// </summary>
        private static bool IsItemForRevert(VisibleChangeLogItem item)
        {
            return item.IsStatusNotSynchronized || (item.IsStatusError && item.ErrorType == CLErrorType.Deleted) || ((item.IsStatusError || item.IsStatusWarning) && item.CanNotReopen);
        }

        /// <summary>
        /// The UI switches back to the normal toolbar at once; stopping the job and reloading the
        /// list happen on a worker, and the result arrives in OnCancellingFinished.
        /// </summary>
        private void OnCancelClicked()
        {
            _View.SetBackgroundSyncInProgress(false);
            _View.SetToolBarItems(CollectToolbarItems(_IsPendingOnly, false));
            BackgroundWorkHelper.BackgroundWorkStarter.StartWithRet(_ProgressView,
                          (p) =>
                          {
                              ThreadHierarchy.Inst.SetName("can");
                              return Cancelling(p);
                          },
                            (ex, ret) =>
                            {
                                OnCancellingFinished(ex, ret);
                            });
        }

        /// <summary>
        /// Runs on the worker thread: it stops the background job, detaches this listener so no
        /// further background callbacks arrive, and then reloads the items from the store.
        /// </summary>
        private IList<VisibleChangeLogItem> Cancelling(IProgressView progressView)
        {
            progressView.ProgressMessage = Strings.PLEASE_WAIT;
            BackgroundSynchronizer.Instance.Stop(true, false);
            BackgroundSynchronizer.Instance.DetachUI();

            return new ChangeLogItemLoader().LoadChangeLogItems(UploadNeededType.UploadedNeeded);
        }

        /// <summary>
        /// On failure the error is shown and the list is left as it was, which is empty when a
        /// background sync was attached at construction.
        /// </summary>
        private void OnCancellingFinished(Exception ex, IList<VisibleChangeLogItem> changeLogItems)
        {
            if (ex != null)
            {
                ErrorHelper.ShowError(ex);
                return;
            }

            SetChangeLogItems(changeLogItems, false);
        }

        /// <summary>
        /// The synchronizer is updated before the rows are rebuilt. The local copy is a new List,
        /// so clearing it in Destroy leaves the caller's list untouched.
        /// </summary>
        private void SetChangeLogItems(IList<VisibleChangeLogItem> changeLogItems, bool pendingOnly)
        {
            _Synchronizer.SetChangeLogItems(changeLogItems);
            _ChangeLogItems = new List<VisibleChangeLogItem>(changeLogItems);
            DisplaySyncItems();
        }

        /// <summary>
        /// The success dialog and refresh offer are queued through MNPlatform.Inst.BeginInvoke
        /// rather than shown inline. Only when something was synchronized are non-pending rows
        /// dropped in pending-only mode.
        /// </summary>
        void ISynchResultListener.OnSynchFinished(bool noItemsToSynch)
        {
            ConnectionStateManager.Inst.OnSyncFinishedSuccessfully(noItemsToSynch);
            var title = Strings.OFFLINE_SYNC_TITLE;
            string message;
            if (noItemsToSynch)
            {
                message = Strings.OFFLINE_SYNC_FINISHED_NO_CHANGES;
            }
            else
            {
                message = Strings.OFFLINE_SYNC_FINISHED_OK;
                RemoveNotPendings();
            }
            MNPlatform.Inst.BeginInvoke(() =>
            {
                CallRefreshAfterSync(title, message, true, !noItemsToSynch);
            });
        }

        /// <summary>
        /// Redraws, builds the error text, scrolls to the failing item, and then offers either an
        /// admin upload or a refresh.
        /// </summary>
        void ISynchResultListener.OnSynchFailed(VisibleChangeLogItem changeLogItem, Exception ex)
        {
            ConnectionStateManager.Inst.OnSyncErrorOccured(ex, changeLogItem);
            if (!RemoveNotPendings())
            {
                DisplaySyncItems();
            }

            string errorMessage;
            // Example: on Android a 200-character ErrorText is cut to 150 characters by
            // StringHelper.Truncate and then gets "..." appended; other platforms show the full
            // text.
            int maxCharacterNumber = 150;
            /*Long errorMessages infinitely doesn't fit to the message window on Android devices - so need to truncate it*/
            if (MNPlatform.Inst.PlatformType == MNPlatformType.Android && changeLogItem.ErrorText.Length > maxCharacterNumber)
            {
                errorMessage = StringHelper.Truncate(changeLogItem.ErrorText, maxCharacterNumber) + "...";
            }
            else
            {
                errorMessage = changeLogItem.ErrorText;
            }

            ScrollToChangeLog(changeLogItem);

            // With offline admin on, when the failed item is not uploaded yet or a pending item is
            // still NotSynchronized, the user may upload instead. Yes uploads with refreshPossible
            // true, so the upload result offers the refresh; No asks about the refresh without
            // repeating the error.
            if (SessionManager.Instance.GeneralSetting.OfflineAdminEnabled)
            {
                if (!changeLogItem.IsUploaded || PendingOnlyChangeLogItems.Any(cli => cli.Status == CLStatus.NotSynchronized))
                {
                    MNPlatform.Inst.MessageBoxHelper.ShowYesNoQuestion(Strings.OFFLINE_SYNC_TITLE, Strings.OFFLINE_SYNC_FINISHED_ERROR + "\r\n" + errorMessage + "\r\n" + Strings.OFFLINE_ADMIN_ASK_UPLOAD_MODIFICATION,
                        yes =>
                        {
                            if (yes)
                            {
                                UploadForAdmin(true);
                            }
                            else
                            {
                                CallRefreshAfterSyncError(null);
                            }
                        });
                    return;
                }
            }
            CallRefreshAfterSyncError(Strings.OFFLINE_SYNC_FINISHED_ERROR + "\r\n" + errorMessage);
        }

        /// <summary>
        /// Scrolls to the first pending visible item. A configuration change leads to the
        /// revert-all question, a CancelledException stays silent, and anything else is shown as an
        /// error.
        /// </summary>
        void ISynchResultListener.OnSynchFailedUnknown(Exception ex)
        {
            RemoveNotPendings();
            ScrollToChangeLog(VisibleChangeLogItems.FirstOrDefault(cli => cli.IsForRevert));
            if (!HandleConfigChangedException(ex) && !(ex is CancelledException))
            {
                ErrorHelper.ShowError(ex);
            }
        }

        /// <summary>
        /// The return value is ignored, and -1 marks this as a single-item report.
        /// </summary>
        void ISynchResultListener.OnSynchProgress(VisibleChangeLogItem changeLogItem, string functionCallReturnValue, int index, int count)
        {
            OnSynchProgress(changeLogItem, index, count, 10, -1);
        }

        /// <summary>
        /// When the report is for the last item (index == count - 1) in pending-only mode, the view
        /// is not scrolled. Example: count 5, index 4. skipCount is not read.
        /// </summary>
        private void OnSynchProgress(VisibleChangeLogItem changeLogItem, int index, int count, int? skipCount, int firstItemInChunk)
        {
            bool inOldMetadata = index == count - 1;

            int? scrollTo = UpdateDisplayedItems(index, firstItemInChunk, changeLogItem);
            if (!inOldMetadata || !_IsPendingOnly)
            {
                if (scrollTo != null)
                {
                    _View.ScrollTo(scrollTo.Value);
                }
            }
        }

        /// <summary>
        /// After redrawing, a refresh runs directly when callRefreshAfterFinished is set. Otherwise
        /// it is offered only once no pending item is left unsynchronized and undismissed.
        /// </summary>
        void ISynchResultListener.OnChangeLogItemsChanged(bool refresh, bool callRefreshAfterFinished)
        {
            if (!RemoveNotPendings())
            {
                DisplaySyncItems();
            }
            ConnectionStateManager.Inst.OnChangeLogItemsChanged();

            if (!refresh)
            {
                return;
            }

            if (callRefreshAfterFinished)
            {
                RefreshAfterSync();
            }
            else
            {
                if (PendingOnlyChangeLogItems.Any(vci => !vci.IsStatusSynchronized && !vci.IsStatusDismissed))
                {
                    return;
                }
                CallRefreshAfterSync(Strings.OFFLINE_DOWNLOAD_DATA_MESSAGE_TITLE, null, false, false);
            }
        }

        void ISynchResultListener.OnSynchCancelled()
        {
        }

        /// <summary>
        /// A stored YES or NO answer skips the question. For a sync, the result message is still
        /// shown and a refresh follows its OK only for YES; otherwise nothing is shown, and a
        /// refresh runs only for YES. Without a stored answer, the question carries a remember
        /// checkbox, and checking it saves whatever was answered.
        /// </summary>
        private void CallRefreshAfterSync(string title, string message, bool isSync, bool synched)
        {
            AnswerStored dontAskRefresh = DontAskOrRememberHelper.LoadSetting(DontAskOrRememberHelper.Id.DownloadAfterUpload);
            if (dontAskRefresh == AnswerStored.YES || dontAskRefresh == AnswerStored.NO)
            {
                if (isSync)
                {
                    MNPlatform.Inst.MessageBoxHelper.Show(title, message,
                            () =>
                            {
                                if (dontAskRefresh == AnswerStored.YES)
                                {
                                    RefreshAfterSync();
                                }
                            });
                }
                else
                {
                    if (dontAskRefresh == AnswerStored.YES)
                    {
                        RefreshAfterSync();
                    }
                }
                return;
            }

            MNPlatform.Inst.MessageBoxHelper.ShowQuestionWithCheckbox(title, isSync ? (message + "\n" + Strings.OFFLINE_DOWNLOAD_DATA_REFRESH) : Strings.OFFLINE_DOWNLOAD_DATA_REFRESH, Strings.QUESTION_DIALOG_REMEMBER,
                false,
                (ok, isChecked) =>
                {
                    if (isChecked)
                    {
                        DontAskOrRememberHelper.SaveSetting(DontAskOrRememberHelper.Id.DownloadAfterUpload, ok);
                    }
                    if (ok)
                    {
                        RefreshAfterSync();
                    }
                });
        }

        /// <summary>
        /// Unlike CallRefreshAfterSync, this always asks and never uses the stored answer. A null
        /// or empty prefix leaves only the refresh question.
        /// </summary>
        private void CallRefreshAfterSyncError(string messagePrefix)
        {
            string message;
            if (string.IsNullOrEmpty(messagePrefix))
                message = Strings.OFFLINE_DOWNLOAD_DATA_REFRESH;
            else
                message = messagePrefix + "\r\n" + Strings.OFFLINE_DOWNLOAD_DATA_REFRESH;

            MNPlatform.Inst.MessageBoxHelper.ShowYesNoQuestion(Strings.OFFLINE_SYNC_TITLE, message,
                (yes) =>
                {
                    if (yes)
                    {
                        RefreshAfterSync();
                    }
                });
        }

        /// <summary>
        /// A null item is ignored. A non-null item must have a row in the map built by the last
        /// DisplaySyncItems, because the indexer throws for a missing key.
        /// </summary>
        private void ScrollToChangeLog(VisibleChangeLogItem changeLogItem)
        {
            if (changeLogItem == null)
            {
                return;
            }
            _View.ScrollTo(_RowIndicesByChangeLogItemId[changeLogItem.Id]);
        }

        /// <summary>
        /// Forwards the card's repaired values to the synchronizer.
        /// </summary>
        void Card.ISyncRepairActionListener.OnRestart(ChangeLogItem changeLogItem, IList<ChangeLogModifiedValue> modifiedValues, string onlineKey)
        {
            _Synchronizer.Restart(changeLogItem, modifiedValues, onlineKey);
        }

        void Card.ISyncRepairActionListener.OnUpload()
        {
            UploadForAdmin(false);
        }

        /// <summary>
        /// A creation is reverted together with its other changes without asking. When other
        /// pending changes hit the same card, the user's answer becomes the all flag. Otherwise
        /// only this item is reverted.
        /// </summary>
        void Card.ISyncRepairActionListener.OnRevert(ChangeLogItem changeLogItem)
        {
            RevertableModifications revertableModifications = CheckRevertableModificationsOnCard(changeLogItem);
            if (revertableModifications == RevertableModifications.Creation)
            {
                HandleRevert(changeLogItem, true);
            }
            else if (revertableModifications == RevertableModifications.OtherExist)
            {
                MNPlatform.Inst.MessageBoxHelper.ShowYesNoQuestion(Strings.WARNING_TITLE, Strings.REVERT_EVERY_CARD_CHANGES_QUESTION, ret =>
                {
                    this.HandleRevert(changeLogItem, ret);
                });
            }
            else
            {
                HandleRevert(changeLogItem, false);
            }
        }

        /// <summary>
        /// Applies the same revert decision as OnRevert, but only after the user agrees to revert
        /// the item whose reopening failed.
        /// </summary>
        public void HandleReopeningRevert(SynchronizationReopeningException ex)
        {
            MNPlatform.Inst.MessageBoxHelper.ShowYesNoQuestion(Strings.ERROR_TITLE, ex.Message + "\n\n" + Strings.SYNC_REVERT_DURING_REOPENING_QUESTION,
                yes =>
                {
                    if (!yes)
                    {
                        return;
                    }
                    RevertableModifications revertableModifications = CheckRevertableModificationsOnCard(ex.ChangeLogItem);
                    if (revertableModifications == RevertableModifications.Creation)
                    {
                        HandleRevert(ex.ChangeLogItem, true);
                    }
                    else if (revertableModifications == RevertableModifications.OtherExist)
                    {
                        MNPlatform.Inst.MessageBoxHelper.ShowYesNoQuestion(Strings.OFFLINE_SYNC_TITLE, Strings.REVERT_EVERY_CARD_CHANGES_QUESTION, ret =>
                        {
                            this.HandleRevert(ex.ChangeLogItem, ret);
                        });
                    }
                    else
                    {
                        HandleRevert(ex.ChangeLogItem, false);
                    }
                });
        }

        /// <summary>
        /// A null item gives an empty list rather than null; the all flag is forwarded unchanged.
        /// </summary>
        private void HandleRevert(ChangeLogItem changeLogItem, bool all)
        {
            var changeLogItems = new List<ChangeLogItem>();
            if (changeLogItem != null)
            {
                changeLogItems.Add(changeLogItem);
            }
            _Synchronizer.RevertChangeLogItems(changeLogItems, all, false);
        }

        private enum RevertableModifications
        {
            NoOther,
            OtherExist,
            Creation
        }

        /// <summary>
        /// Creation wins over everything; otherwise OtherExist when another pending change with an
        /// error, warning or unsynchronized status and a card-affecting type targets the same page
        /// and card id. Only pending items are checked, and items without a card id never match.
        /// </summary>
        private RevertableModifications CheckRevertableModificationsOnCard(ChangeLogItem changeLogItem)
        {
            if (changeLogItem.Type == CLType.Creation)
                return RevertableModifications.Creation;

            // Example: item 7 updates card 42 on page P, and pending item 9, a Deletion in Error
            // on page P and card 42, gives OtherExist. A pending Creation on that card does not
            // count.
            if (PendingOnlyChangeLogItems.Any(vcli =>
                ((vcli.IsStatusError || vcli.IsStatusWarning || vcli.IsStatusNotSynchronized)
                && (vcli.Type == CLType.Update || vcli.Type == CLType.Deletion || vcli.Type == CLType.BlobDeletion || vcli.Type == CLType.BlobUpload || vcli.Type == CLType.FunctionCall || vcli.Type == CLType.OnOpen || vcli.Type == CLType.OnClose))
                && vcli.Id != changeLogItem.Id && vcli.PageName == changeLogItem.PageName && vcli.CardId != null && vcli.CardId == changeLogItem.CardId))
                return RevertableModifications.OtherExist;

            return RevertableModifications.NoOther;
        }

        /// <summary>
        /// Tells the listener the reopened pages are closed before asking, then applies the same
        /// three-way revert decision as OnRevert.
        /// </summary>
        private void HandleReopeningRevert(Exception ex, VisibleChangeLogItem changeLogItem)
        {
            _ActionListener.OnSyncCloseReopened();
            MNPlatform.Inst.MessageBoxHelper.ShowYesNoQuestion(Strings.ERROR_TITLE, ex.Message +  "\n\n" + Strings.SYNC_REVERT_DURING_REOPENING_QUESTION,
                yes =>
                {
                    if (!yes)
                    {
                        return;
                    }
                    RevertableModifications revertableModifications = CheckRevertableModificationsOnCard(changeLogItem);
                    if (revertableModifications == RevertableModifications.Creation)
                    {
                        HandleRevert(changeLogItem, true);
                    }
                    else if (revertableModifications == RevertableModifications.OtherExist)
                    {
                        MNPlatform.Inst.MessageBoxHelper.ShowYesNoQuestion(Strings.OFFLINE_SYNC_TITLE, Strings.REVERT_EVERY_CARD_CHANGES_QUESTION, ret =>
                        {
                            this.HandleRevert(changeLogItem, ret);
                        });
                    }
                    else
                    {
                        HandleRevert(changeLogItem, false);
                    }
                });
        }

        /// <summary>
        /// Platforms with a full page menu get the common items; others get Help, plus Shortcuts
        /// when shortcuts are enabled.
        /// </summary>
        public override List<MNMenuItem> GetMainMenuItems()
        {
            var menuItems = new List<MNMenuItem>();
            if (MNPlatform.Inst.PlatformBehavior.FullMenuOnPage)
            {
                menuItems.AddRange(GetCommonMenuItems());
            }
            else
            {
                menuItems.Add(new MNMenuItem("MENU_HELP", Strings.MENU_HELP));
                if (ShortcutHelper.IsShortcutEnabled)
                    menuItems.Add(new MNMenuItem("MENU_SHORTCUT", Strings.MENU_SHORTCUT));
            }
            return menuItems;
        }

        /// <summary>
        /// IDs not handled here are passed to the action listener.
        /// </summary>
        public override void OnMainMenuItemClicked(string id)
        {
            if (id == "MENU_HELP")
            {
                ShowHelp(_HelpType, null, null);
                return;
            }

            if (id == "MENU_SHORTCUT")
            {
                ShowShortcut(ShortcutPageType.SynchronizationList, null);
                return;
            }

            _ActionListener.OnMainMenuItemClicked(id);
        }

        public override string GetPageImagePath()
        {
            return IconFactory.Instance.GetAppImagePath(AppImageType.syn_icon, IconViewType.Titlebar);
        }

        /// <summary>
        /// Only the pending-only toggle is kept in the page state.
        /// </summary>
        internal SynchronizationState GetState()
        {
            return new SynchronizationState { IsPendingOnlySet = this._IsPendingOnly };
        }    

        /// <summary>
        /// Refresh runs on a worker with the shared progress view; OnRefreshFinished receives
        /// either the exception or the result.
        /// </summary>
        private void RefreshAfterSync()
        {
            BackgroundWorkHelper.BackgroundWorkStarter.StartWithRet(_ProgressView,
                (p) =>
                {
                    ThreadHierarchy.Inst.SetName("ras");
                    return Refresh(p);
                },
                (ex, ret) =>
                {
                    OnRefreshFinished(ex, ret);
                });
        }

        /// <summary>
        /// Logs in again with a goal chosen by the current offline state, reads the active live
        /// database type, and reloads the items that still need upload.
        /// </summary>
        private RefreshResult Refresh(IProgressView progressView)
        {
            progressView.ProgressMessage = Strings.LOGIN_AUTHENTICATION; 
            var downloadResult = new ConfigurationDownloader(progressView, (SessionManager.Instance.LoginConfiguration))
                .Login(new LoginInfo(ConnectionStateManager.Inst.IsOffline ? LoginGoal.IsDownloadAfterLoginOffline : LoginGoal.IsDownloadAfterLoginOnline,
                    ConnectionStateManager.Inst.CurrentConnectionMode,
                    SessionManager.Instance.GeneralSetting.ConnectionMode));
            var activeLiveDbType = new DatabaseManagerUtils(SessionManager.Instance.LoginConfiguration).GetActiveLiveDbType();

            return new RefreshResult
            {
                Configuration = downloadResult.Configuration,
                ChangeLogItems = new ChangeLogItemLoader().LoadChangeLogItems(UploadNeededType.UploadedNeeded),
                ActiveLiveDbType = activeLiveDbType,
                UnreadCountResultsByPage = downloadResult.UnreadCountResultsByPage
            };
        }

        /// <summary>
        /// Fatal download errors and login mode changes can lead to logout, and a
        /// ConfigLoadedException shows its inner message as a warning. On success the list is
        /// reloaded, and the listener is told whether the session was recreated.
        /// </summary>
        private void OnRefreshFinished(Exception ex, RefreshResult res)
        {
            if (ex != null)
            {
                if (ex is ConfigurationDownloadFatalException)
                {
                    MNPlatform.Inst.MessageBoxHelper.ShowError(ex.Message, () =>
                    {
                        _ActionListener.OnSyncLogout();
                    });
                }
                else if (ex is ConfigurationDownloader.LoginModeChangedException)
                {
                    MNPlatform.Inst.MessageBoxHelper.ShowYesNoQuestion(Strings.WARNING_TITLE, Strings.ERROR_LOGIN_MODE_CHANGED, y =>
                    {
                        if (y)
                        {
                            _ActionListener.OnSyncLogout();
                        }
                    });
                }
                else if (ex is ConfigLoadedException)
                {
                    MNPlatform.Inst.MessageBoxHelper.ShowWarning(ex.InnerException.Message);
                }
                else
                {
                    ErrorHelper.ShowError(ex);
                }               
            }
            // the user may close the view while the refresh runs: its rows and listener are gone then
            else if (!_IsDestroyed)
            {
                /* Update changelogitems to display the offline changes remained after the refresh */
                SetChangeLogItems(res.ChangeLogItems, false);
                DisplaySyncItems();
                if (res.Configuration != null)
                {
                    // These are reference comparisons: the session is recreated only when the
                    // downloaded configuration carries different metadata or page objects than the
                    // current one. Otherwise the listener is told that nothing changed.
                    if ((object)res.Configuration.MetadataInfo != (object)SessionManager.Instance.Configuration.MetadataInfo ||
                        (object)res.Configuration.Pages != (object)SessionManager.Instance.Configuration.Pages)
                    {
                        // The current O365 auth result is read before Recreate and passed into the
                        // new session.
                        O365AuthResult oldAuthResult = SessionManager.Instance.O365AuthResult;
                        SessionManager.Recreate(res.Configuration,
                            SessionManager.Instance.SettingsByLogin.GetUserInfo(),
                            new LoginSettingDatabaseHelper(SessionManager.Instance.SettingsByLogin).LoadGeneralSetting(),
                            res.ActiveLiveDbType, oldAuthResult, true, FeatureHelper.LoadFeatures(), SessionManager.Instance.ServerCaller.GetServerLocaleId());

                        if (MNPlatform.Inst.PlatformBehavior.IsGPSSupported)
                        {
                            SessionManager.Instance.GPSTrackingManager.Start(true);
                        }

                        if (ConnectionStateManager.Inst.IsOffline && MNPlatform.Inst.PlatformBehavior.IsJSSupported)
                        {
                            SessionManager.Instance.JavaScriptExecutor.InitEngine(res.Configuration.Pages, ConnectionStateManager.Inst.CurrentConnectionMode, false);
                        }
                        _ActionListener.OnSyncRefreshFinished(true, res.UnreadCountResultsByPage);
                        ConnectionStateManager.Inst.OnChangeLogItemsChanged();
                    }
                    else
                    {
                        _ActionListener.OnSyncRefreshFinished(false, res.UnreadCountResultsByPage);
                    }
                }
                else
                {
                    _ActionListener.OnSyncRefreshFinished(false, res.UnreadCountResultsByPage);
                }
                // When the hash stored as approved differs from the server's hash, the
                // settings-difference message is shown with the new hash.
                var newServerHash = SessionManager.Instance.SettingsByLogin.LoadSetting("AppSettingsHashServer");
                if(SessionManager.Instance.SettingsByLogin.LoadSetting("AppSettingsHashApproved") != newServerHash)
                {
                    new DeviceSettingsHelper().ShowMessageAppSettingsDifferent(this, newServerHash, null);  
                }
            }
        }      

        protected override void OnCloseClicked()
        {
            _ActionListener.OnSyncClosed();
        }

        /// <summary>
        /// The Cancel shortcut closes the page whenever any shortcut is enabled, while list
        /// shortcuts need full shortcuts. The status refresh and admin upload keys are consumed
        /// even when offline admin is off, so they do nothing but still return true.
        /// </summary>
        public override bool OnKeyUp(int key)
        {
            if (!ShortcutHelper.IsAnyShortcutEnabled)
                return false;

            GlobalShortcut? globalShortcut = SessionManager.Instance.ShortcutSettingsManager.GetGlobal(key);
            if (globalShortcut != null && globalShortcut.Value == GlobalShortcut.Cancel)
            {
                _ActionListener.OnSyncClosed();
                return true;
            }

            if (!ShortcutHelper.IsShortcutEnabled)
                return false;

            SynchronizationListShortcut? synchronizationListShortcut = SessionManager.Instance.ShortcutSettingsManager.GetSynchronization(key);
            bool isServerSyncEnabled = SessionManager.Instance.GeneralSetting.OfflineAdminEnabled;
            if (synchronizationListShortcut != null)
            {
                switch (synchronizationListShortcut.Value)
                {
                    case SynchronizationListShortcut.DismissAll:
                        OnDismissAllClicked();
                        return true;
                    case SynchronizationListShortcut.PendingOnly:
                        OnPendingOnlyClicked();
                        return true;
                    case SynchronizationListShortcut.StatusRefresh:
                        if (isServerSyncEnabled)
                            OnStatusRefresh();
                        return true;
                    case SynchronizationListShortcut.Synchronize:
                        OnSynchronizeClicked();
                        return true;
                    case SynchronizationListShortcut.UploadForAdmin:
                        if (isServerSyncEnabled)
                            UploadForAdmin(false);
                        return true;
                }
            }
            return false;
        }

        public override void HandleFocusChange(FocusChangeInfo info)
        {
            base.HandleFocusChange(info);
        }

        #region UploadResultListener

        /// <summary>
        /// Without refreshPossible, only a completion note is shown, and only if something was
        /// uploaded. With it, the refresh question follows, prefixed by the completion text with a
        /// trailing period added if missing.
        /// </summary>
        void IUploadResultListener.OnUploadFinished(bool somethingUploaded, bool refreshPossible)
        {
            ConnectionStateManager.Inst.OnChangeLogItemsChanged();
            if (!refreshPossible)
            {
                if (somethingUploaded)
                {
                    MNPlatform.Inst.MessageBoxHelper.Show(Strings.OFFLINE_SYNC_TITLE, Strings.UPLOAD_COMPLETED);
                }
                return;
            }

            string messagePrefix = null;
            if (somethingUploaded)
            {
                messagePrefix = Strings.UPLOAD_COMPLETED;
                if (!messagePrefix.EndsWith("."))
                {
                    messagePrefix += ".";
                }
            }
            CallRefreshAfterSyncError(messagePrefix);
        }

        /// <summary>
        /// The failing item is scrolled into view first; with refreshPossible, the exception
        /// message becomes the prefix of the refresh question instead of an error dialog.
        /// </summary>
        void IUploadResultListener.OnUploadFailed(VisibleChangeLogItem changeLogItem, Exception ex, bool refreshPossible)
        {
            ScrollToChangeLog(changeLogItem);
            if (!refreshPossible)
            {
                ErrorHelper.ShowError(ex);
                return;
            }

            CallRefreshAfterSyncError(ex.Message);
        }

        /// <summary>
        /// A configuration change leads to the revert-all question; anything else is shown as an
        /// error.
        /// </summary>
        void IUploadResultListener.OnUploadFailedUnknown(Exception ex)
        {
            if (!HandleConfigChangedException(ex))
            {
                ErrorHelper.ShowError(ex);
            }
        }

        /// <summary>
        /// A null skip count and the chunk start make UpdateDisplayedItems update every item of the
        /// chunk.
        /// </summary>
        void IUploadResultListener.OnUploadProgress(VisibleChangeLogItem changeLogItem, int index, int count, int firstItemInChunk)
        {
            OnSynchProgress(changeLogItem, index, count, null, firstItemInChunk);
        }

        /// <summary>
        /// Non-pending rows are dropped in pending-only mode only when refresh is set; the error,
        /// if any, is shown after that.
        /// </summary>
        void IUploadResultListener.OnStatusRefreshFinished(Exception ex, bool refresh)
        {
            ConnectionStateManager.Inst.OnChangeLogItemsChanged();
            if (refresh)
            {
                RemoveNotPendings();
            }
            if (ex != null)
            {
                ErrorHelper.ShowError(ex);
            }
        }

        #endregion UploadResultListener

        #region BackgroundSynchListener

        void IBackgroundSynchListener.OnProgress(string progressText)
        {
            _View.SetBackgroundSyncProgress(progressText);
        }

        /// <summary>
        /// Detaches first so no further background reports arrive, restores the normal toolbar, and
        /// takes the returned list whether the job finished, was cancelled or failed; an error is
        /// shown after the list is in place.
        /// </summary>
        void IBackgroundSynchListener.OnFinished(IList<VisibleChangeLogItem> changeLogItems, bool cancelled, Exception ex)
        {
            BackgroundSynchronizer.Instance.DetachUI();
            _View.SetToolBarItems(CollectToolbarItems(_IsPendingOnly, false));
            _View.SetBackgroundSyncInProgress(false);

            SetChangeLogItems(changeLogItems, false);

            if (ex != null)
            {
                MNPlatform.Inst.MessageBoxHelper.ShowError(Strings.BACKGROUND_SYNC_ERROR + ": " + ex.Message);
            }
        }

        #endregion BackgroundSynchListener

        /// <summary>
        /// Only pending (IsForRevert) items are uploaded; refreshPossible decides whether the
        /// upload result offers a refresh.
        /// </summary>
        private void UploadForAdmin(bool refreshPossible)
        {
            _Uploader.UploadChangeLogItems(PendingOnlyChangeLogItems.ToList(), refreshPossible);
        }

        /// <summary>
        /// Unlike the upload, the status refresh covers every item the synchronizer holds.
        /// </summary>
        private void OnStatusRefresh()
        {
            _Uploader.RefreshStatuses(_Synchronizer.ChangeLogItems);
        }

        /// <summary>
        /// True when no item is both uploaded and not ready, which includes an empty list.
        /// </summary>
        private bool IsUploadedChangeLogsReady()
        {
            return !_Synchronizer.ChangeLogItems.Any(cli => cli.IsUploadedAndNotReady);
        }

        /// <summary>
        /// Returns true for any ConfigChangedException, whatever the user answers. Yes reverts
        /// everything and asks for a refresh when the revert is done.
        /// </summary>
        private bool HandleConfigChangedException(Exception ex)
        {
            if (!(ex is ConfigChangedException))
            {
                return false;
            }

            MNPlatform.Inst.MessageBoxHelper.ShowYesNoQuestion(
                Strings.OFFLINE_CHANGES_LOSE_ON_DOWNLOADING_SCHEMA_CHECK_CONFIGURATION,
                yes =>
                {
                    if (!yes)
                    {
                        return;
                    }
                    RevertAll(true);
                });

            return true;
        }

        /// <summary>
        /// Asks nothing when background sync is already enabled in the login settings or the
        /// general setting is not Off, or when the don't-ask flag is stored. Checking the box
        /// stores that flag whatever the answer, and Yes opens the settings.
        /// </summary>
        private void AskEnablingBackgroundSync()
        {
            var settings = SessionManager.Instance.SettingsByLogin;
            if (settings.LoadSettingBool("BGSyncEnabled", false) ||
                SessionManager.Instance.GeneralSetting.BackgroundSyncClientType != BackgroundSyncClientType.Off)
            {
                return;
            }

            string propName = DontAskOrRememberHelper.Id.AskEnablingBGSync.ToString();
            if (settings.LoadSettingBool(propName))
                return;

            MNPlatform.Inst.MessageBoxHelper.ShowQuestionWithCheckbox(
                Strings.WARNING_TITLE,
                Strings.QUESTION_ENABLING_BACKGROUND_SYNC, Strings.QUESTION_DIALOG_DONT_ASK, false,
                (yes, isChecked) =>
                {
                    if (isChecked)
                    {
                        SessionManager.Instance.SettingsByLogin.SaveSetting(propName, true);
                    }
                    if (!yes)
                    {
                        return;
                    }
                    _ActionListener.OnSyncShowSetting();
                });
        }

        /// <summary>
        /// Reads the last background error stored in the database. With no error, the continuation
        /// runs at once. A config-changed error asks about logout, and the continuation never runs.
        /// Any other error is shown, and the continuation runs after the dialog closes. The stored
        /// error is not cleared here.
        /// </summary>
        private void ShowLastError(Action finished)
        {
            var lastError = SessionManager.Instance.DatabaseManager.LoadSetting("BGSyncLastError");
            if (string.IsNullOrEmpty(lastError))
            {
                finished();
                return;
            }

            var lastErrorType = SessionManager.Instance.DatabaseManager.LoadSettingInt("BGSyncLastErrorType");
            if (lastErrorType == (int)BackgroundSyncErrorType.ConfigChanged)
            {
                MNPlatform.Inst.MessageBoxHelper.ShowYesNoQuestion(Strings.WARNING_TITLE, Strings.ERROR_LOGIN_MODE_CHANGED,
                    y =>
                    {
                        if (y)
                        {
                            _ActionListener.OnSyncLogout();
                        }
                    });
                return;
            }

            MNPlatform.Inst.MessageBoxHelper.ShowError(Strings.BACKGROUND_SYNC_ERROR + ": " + lastError, finished);
        }

        /// <summary>
        /// Detaches from the background synchronizer and sets the flag that stops Destroy from
        /// restarting it.
        /// </summary>
        public void SetGoOnlineInProgress()
        {
            BackgroundSynchronizer.Instance.DetachUI();
            _IsGoOnlineInProgress = true;
        }       

        public override PageInfo GetPageInfo(int index)
        {
            return new SyncPageInfo(index);
        }

        /// <summary>
        /// Unregistering from both workers keeps late callbacks from reaching a destroyed page, and
        /// OnRefreshFinished checks _IsDestroyed for the same reason. Unless a go-online switch is
        /// in progress, the background synchronizer is detached and started again, and any failure
        /// there is only logged.
        /// </summary>
        public override void Destroy()
        {
            base.Destroy();
            _View = null;
            _ActionListener = null;
            _ProgressView = null;

            if (_Synchronizer != null)
            {
                _Synchronizer.UnregisterListener();
                _Synchronizer = null;
            }

            if (_Uploader != null)
            {
                _Uploader.UnregisterListener();
                _Uploader = null;
            }

            _RowChanges.Clear();

            if (_Rows != null)
            {
                _Rows.Clear();
                _Rows = null;
            }

            if (_ChangeLogItems != null)
            {
                _ChangeLogItems.Clear();
                _ChangeLogItems = null;
            }

            if (_IsGoOnlineInProgress)
            {
                return;
            }

            try
            {
                BackgroundSynchronizer.Instance.DetachUI();
                BackgroundSynchronizerHelper.Start();
            }
            catch (Exception e)
            {
                Trace.LogError(e);
            }
        }
    }
}

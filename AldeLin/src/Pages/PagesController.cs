using System;
using System.Collections.Generic;
using System.Linq;
using AldeLin.Barcode;
using AldeLin.Calendar;
using AldeLin.Card;
using AldeLin.Database;
using AldeLin.Favorite;
using AldeLin.GPSTracking;
using AldeLin.Home;
using AldeLin.List;
using AldeLin.ListAndCard;
using AldeLin.ListAndCard.ActionProcessing;
using AldeLin.Lock;
using AldeLin.Login;
using AldeLin.Model.Configuration;
using AldeLin.Offline;
using AldeLin.PushNotification;
using AldeLin.RFID;
using AldeLin.Resources.Strings;
using AldeLin.Settings;
using AldeLin.Shortcut;
using AldeLin.State;
using AldeLin.Synchronization;
using AldeLin.Utils;
using AldeLin.Utils.Modal;
using AldeLin.Utils.UI;
using AldeLin.ViewModelController;
using AldeLin.WebService;
using AldeLin.WebService.Exceptions;
using AldeLin.WebService.Parser;

namespace AldeLin.Pages
{
    /// <summary>
    /// Central coordinator for the page row. The code treats _ControllersA[0] as the
    /// HomeController, casting it without a check in many places, and looks for the
    /// SynchronizationController only at position 1. Every index stored in a PageInfo or a
    /// FocusChangeInfo is used directly as a position in _ControllersA.
    /// </summary>
    public sealed class PagesController : ControllerBase, IHomeActionListener, IMenuActionListener, IPageEventListener, IListActionListener, IListAndCardActionListener, ICardActionListener, ISynchActionListener, IPageActionProcessingEvents, IBarcodeListener
    {
        /// <summary>
        /// Ordered from the home page at 0 to the rightmost page, and including controllers whose
        /// IsVisible is false. AddPage appends to it and RemoveControllerA cuts it from an index to
        /// the end. The same list instance is handed to PageActionStarter, so both classes see the
        /// same contents.
        /// </summary>
        private readonly List<PageControllerBase> _ControllersA = new List<PageControllerBase>();
        /// <summary>
        /// Shared with the TitlebarDescriptor at construction. StartTitlebarChanges clears it
        /// before a batch of descriptor updates, and ShowTitlebarChanges hands it to the view.
        /// </summary>
        private readonly List<TitlebarProperty> _TitlebarChanges = new List<TitlebarProperty>();
        /// <summary>
        /// While true, HandleFocusChange stores focus changes in _ChangedFocusInfosByPageIndexA
        /// instead of passing them to controllers at once. It starts as true, so changes reported
        /// before the first processing result are buffered, and then dropped when that result
        /// clears the dictionary.
        /// </summary>
        private bool _CollectFocusChangeInfo = true;
        /// <summary>
        /// Focus changes buffered during one page action processing, keyed by controller position;
        /// a second change for the same position is merged into the stored one. An entry counts as
        /// consumed once SignFocusInfoToHandled marks it, and HandleNotHandledFocusChanges delivers
        /// the entries that are left.
        /// </summary>
        private readonly Dictionary<int, FocusChangeInfo> _ChangedFocusInfosByPageIndexA = new Dictionary<int, FocusChangeInfo>();

        /// <summary>
        /// Returns the live list itself, so callers see later additions and removals.
        /// </summary>
        public List<PageControllerBase> Controllers { get { return _ControllersA; } }

        private IPagesView _View;
        /// <summary>
        /// Navigation frame passed on to every CardController and used by CloseAll to navigate back
        /// on logout.
        /// </summary>
        private readonly object _Frame;
        private PageActionStarter _PageActionStarter;
        private FocusManager _FocusManager;
        /// <summary>
        /// Run once by CloseAll after logout, then cleared.
        /// </summary>
        private Action _LoggedOutAction;
        private TitlebarDescriptor _TitlebarDescriptor;
        private bool _IsGoOnlineInProgress;
        private bool _IsGoOfflineInProgress;
        /// <summary>
        /// True from the moment GoOnlineOrOffline starts closing pages until the switch finishes or
        /// is refused; the key handlers ignore input while it holds.
        /// </summary>
        private bool IsSwitchOnlineOfflineInProgress {get { return _IsGoOnlineInProgress || _IsGoOfflineInProgress; } }
        /// <summary>
        /// Set around view calls that change the selected page by code, so OnPageSelected tells the
        /// FocusManager that the user did not cause the change.
        /// </summary>
        private bool _PageChangedByCode;
        /// <summary>
        /// Makes OnLoaded run its startup work only once.
        /// </summary>
        private bool _Loaded;
        /// <summary>
        /// Set in the finally block of OnPageActionProcessed, so it becomes true after the first
        /// processing result even if that result failed. Barcode, RFID and key handling stay inert
        /// until then.
        /// </summary>
        private bool _IsInitialPagesDisplayed;
        /// <summary>
        /// Last tablet layout flag seen by OnViewModeChanged, so the layout is only rebuilt when it
        /// actually changes.
        /// </summary>
        private bool _PreviousUITablet;
        /// <summary>
        /// Position among visible pages of the page shown in full screen, or null in normal view
        /// mode.
        /// </summary>
        private int? _FullScreenPageIndexV;
        /// <summary>
        /// Visible position to select again when full screen ends; ResetFullScreenPageIndex
        /// consumes it and sets it back to null.
        /// </summary>
        private int? _SelectedPageIndexVBeforeFullScreen;

        /// <summary>
        /// Same as the main constructor with loadListAtRestore set to true.
        /// </summary>
        public PagesController(IPagesView view, object frame, AppState appState, PageActionProcessingResult restoreProcessingRes, Action loggedOutAction) : this(view, frame, appState, true, restoreProcessingRes, loggedOutAction)
        {
        }

        /// <summary>
        /// Wires the controller into the platform helpers, creates the focus and action machinery,
        /// and hands the view its callbacks. Startup work does not run here; it runs in OnLoaded
        /// once the view reports that it has loaded.
        /// </summary>
        public PagesController(IPagesView view, object frame, AppState appState, bool loadListAtRestore, PageActionProcessingResult restoreProcessingRes, Action loggedOutAction) : base(view)
        {
            Trace.LogDebug("PagesController::PagesController: called");
            _View = view;
            _Frame = frame;
            // The modal dialog handler and the message box helper keep a reference back to this
            // controller; Destroy sets both back to null.
            MNPlatform.Inst.ModalDialogHandler.PagesController = this;
            MNPlatform.Inst.MessageBoxHelper.PagesController = this;
            _LoggedOutAction = loggedOutAction;

            // The FocusManager reads the current page infos through GetPageInfos and reports focus
            // changes through HandleFocusChange, so buffering in HandleFocusChange depends on
            // _CollectFocusChangeInfo.
            _FocusManager = new FocusManager(GetPageInfos, HandleFocusChange);

            // The starter shares _ControllersA. Its last argument is a callback that returns to
            // normal view mode before an action runs: it does nothing when no page is in full
            // screen, and otherwise calls ChangePageViewModeSyncInThread with a null tag, which
            // takes the normal-mode branch because _FullScreenPageIndexV is set.
            _PageActionStarter = new PageActionStarter(_ControllersA, this, _FocusManager, _View, () =>
            {
                if (!_FullScreenPageIndexV.HasValue)
                    return;

                ChangePageViewModeSyncInThread(null, null);
            });

            // Must run before _View.Init, which receives the descriptor built here.
            InitTitlebar();

            // The loaded callback captures the restore arguments, so OnLoaded receives them only
            // when the view is ready.
            _View.Init(
                _TitlebarDescriptor,
                OnPageSelected,
                OnBackKeySelected,
                OnOrientationChanged,
                finishedAction => OnLoaded(appState, loadListAtRestore, restoreProcessingRes, finishedAction),
                OnNavigationClicked,
                OnPushNotificationClicked,
                OnViewModeChanged,
                OnChangedToNormalPageViewMode,
                OnCalendarEventClicked,
                HandleUnlockResult,
                IconFactory.Instance.GetLogoImagePath(LogoSize.Large, IconViewType.LargeLogo));

            // Both handlers are unregistered in Destroy; SwitchOnlineOffline registers the
            // displayed-state handler again after a mode switch.
            ConnectionStateManager.Inst.RegisterConnDisplayedStateChangeEventHandler(OnConnectionDisplayedStateChanged);
            ConnectionStateManager.Inst.RegisterConnStateChangeEventHandler(OnConnectionStateChanged);

            // Shows the state that holds now instead of waiting for the next change event.
            DisplayConnectionState(ConnectionStateManager.Inst.DisplayedState);

            BarcodeManager.SetBarcodeListener(this);

            // Stored as the inverse of FullMenuOnPage, matching OnViewModeChanged, which sets
            // FullMenuOnPage to the inverse of the tablet flag.
            _PreviousUITablet = !MNPlatform.Inst.PlatformBehavior.FullMenuOnPage;

            ThemeManager.Instance.Initialize(SessionManager.Instance.SettingsByLogin);
            ThemeManager.Instance.ApplyColors();

            // Lets shortcut handling report lock results to HandleUnlockResult; Destroy clears
            // this again.
            ShortcutHelper.SetHandleUnlockResultFunction(HandleUnlockResult);
        }

        /// <summary>
        /// Builds the titlebar descriptor. In modern design the left logo goes to the home page and
        /// the right person icon opens the main menu; otherwise the left logo opens the main menu
        /// and the right side shows the default close button, which asks to log out (see
        /// OnLeftIconClicked and OnRightIconClicked).
        /// </summary>
        private void InitTitlebar()
        {
            _TitlebarDescriptor = new TitlebarDescriptor(
                _TitlebarChanges,
                OnLeftIconClicked,
                OnRightIconClicked
            );

            _TitlebarDescriptor.FirstLineStyle = ThemeManager.Instance.TitleFontStyle;
            if (MNPlatform.Inst.PlatformBehavior.IsStyleAndIconsSupported)
            {
                _TitlebarDescriptor.ButtonSize = ThemeManager.Instance.ScaledIconSizes.TitleBarIconSize;
            }

            // With no session there is no company name, and the title is left unset.
            if (SessionManager.Instance != null)
                _TitlebarDescriptor.SetTitle(SessionManager.Instance.LoginConfiguration.Company, null);

            if (ThemeManager.Instance.IsModernDesign)
            {
                _TitlebarDescriptor.IsStatusOnRight = true;
                _TitlebarDescriptor.RightIconPath = IconFactory.Instance.GetAppImagePath(
                    AppImageType.person, IconViewType.Titlebar);
            }
            else
            {
                _TitlebarDescriptor.IsStatusOnRight = false;
                _TitlebarDescriptor.IsDefaultCloseVisible = true;
            }

            _TitlebarDescriptor.LeftIconPath =
                IconFactory.Instance.GetLogoImagePath(LogoSize.Small, IconViewType.SmallLogo);
        }

        /// <summary>
        /// Runs the startup actions one after another. Each action is taken off the head of the
        /// list before it runs and calls this method again when it is done, so the list shrinks to
        /// empty and each action starts only after the previous one has finished. A null entry at
        /// the head ends the chain and leaves that entry and the rest in the list.
        /// </summary>
        private void OnLoadedEventHandler(IList<LoadedActionParams> actions)
        {
            Trace.LogDebug("[::] OnLoaded actions count: " + actions.Count);

            if (actions.Count == 0)
            {
                return;
            }

            var tempAction = actions.First();
            if (tempAction != null)
            {
                actions.RemoveAt(0);
                // Actions flagged to run without a background worker run on the current thread and
                // chain on at once by recursion.
                if (tempAction.WithoutBGWorkerThread)
                {
                    tempAction.ActionWithoutBackgroundWorker();
                    tempAction.Destroy();

                    OnLoadedEventHandler(actions);
                }
                else
                {
                    // Other actions run on a background worker with a wait message. Actions
                    // flagged IsInvokeNeeded run inside a modal dialog and get a callback that
                    // closes it; the rest receive the progress view directly.
                    BackgroundWorkHelper.BackgroundWorkStarter.Start(_View, p =>
                    {
                        p.ProgressMessage = Strings.PLEASE_WAIT;
                        if (tempAction.IsInvokeNeeded)
                        {
                            p.ShowModalDialog(finishAction =>
                            {
                                tempAction.ActionWithoutProgress(() => { finishAction(); });
                            });
                        }
                        else
                        {
                            tempAction.Action(p);
                        }
                    }, ex =>
                    {
                        // Destroy is called and the chain continues either way; after an error the
                        // continuation is handed to HandleOnLoadedExceptions, so it runs through
                        // the error display's callback.
                        if (ex != null)
                        {
                            HandleOnLoadedExceptions(ex, () =>
                            {
                                tempAction.Destroy();
                                OnLoadedEventHandler(actions);
                            });
                        }
                        else
                        {
                            tempAction.Destroy();
                            OnLoadedEventHandler(actions);
                        }
                    });
                }
            }
        }

        /// <summary>
        /// In modern design the left icon selects the home page. If a page is in full screen, that
        /// mode is left first and home is selected in the callback, because selection works on
        /// positions in the normal layout.
        /// </summary>
        private void OnLeftIconClicked(MNRect rect)
        {
            if (ThemeManager.Instance.IsModernDesign)
            {
                if (_FullScreenPageIndexV.HasValue)
                {
                    ChangePageViewModeAsync(null, null, () => SelectPageA(0, false));
                }
                else
                {
                    SelectPageA(0, false);
                }
            }
            else
            {
                OnMainMenuClicked(rect);
            }
        }

        /// <summary>
        /// The right icon opens the main menu in modern design; otherwise it asks whether to log
        /// out.
        /// </summary>
        private void OnRightIconClicked(MNRect rect)
        {
            if (ThemeManager.Instance.IsModernDesign)
            {
                OnMainMenuClicked(rect);
            }
            else
            {
                OnCloseClicked();
            }
        }

        /// <summary>
        /// Called when the app navigates back to this page. The modal dialog is shown again and, in
        /// camera mode, the camera scan resumes; both are posted through BeginInvoke. Every
        /// controller then gets the navigation mode, and background sync and connection monitoring
        /// start again.
        /// </summary>
        public void OnNavigatedToAgain(MNNavigationMode mode)
        {
            Trace.LogInfo("PagesController::OnNavigatedToAgain: called");

            MNPlatform.Inst.BeginInvoke(() =>
            {
                MNPlatform.Inst.ModalDialogHandler.ReShow();

                if (BarcodeManager.IsCameraMode)
                {
                    BarcodeManager.CameraReaderInstance.HandleScan();
                }
            });

            foreach (var c in _ControllersA)
                c.OnNavigatedToAgain(mode);

            BackgroundSynchronizerHelper.Start();
            ConnectionStateMonitorHelper.Start(true);
        }

        /// <summary>
        /// Builds the startup action queue and starts it. With no session nothing happens and
        /// _Loaded stays false, so a later call can still run the startup.
        /// </summary>
        private void OnLoaded(AppState appState, bool loadListAtRestore, PageActionProcessingResult restoreProcessingRes, Action finishedAction)
        {
            Trace.LogDebug("PagesController::OnLoaded: called");
            if (_Loaded || SessionManager.Instance == null)
                return;
            _Loaded = true;

            var actions = new List<LoadedActionParams>();

            // A processing result handed in by the caller is applied at once, before any queued
            // action; the queue then holds push notification setup, the PIN prompt, the optional
            // demo notice and the offline-changes check.
            if (restoreProcessingRes != null)
            {
                ((IPageActionProcessingEvents)this).OnPageActionProcessed(restoreProcessingRes);

                actions.Add(new LoadedActionParams(progress => InitPushNotification()));
                actions.Add(new LoadedActionParams(PinSetHandler.ShowSetPinIfNeeded, true));

                // The demo notice is queued only on a demo server, only until the user has
                // accepted it, and only where the platform shows information automatically.
                var demoAttentionAccepted = SessionManager.Instance.SettingsByLogin.LoadSettingBool("DemoAttentionAccepted");
                if (IsConnectedToDemoServer() && demoAttentionAccepted == false && MNPlatform.Inst.PlatformBehavior.ShowInformationAutomatically)
                {
                    actions.Add(new LoadedActionParams(ShowInformation, true));
                }

                actions.Add(new LoadedActionParams(CheckSynchronizationNeeded, true));
            }
            else
            {
                // Without a processing result, the pages are rebuilt from the saved app state
                // through the starter, using the current configuration, connection mode and RFID
                // setting. finishedAction is passed on to RestorePages.
                Action startAction = () =>
                {
                    CreatePageActionStarter().RestorePages(appState, loadListAtRestore, SessionManager.Instance.Configuration,
                        ConnectionStateManager.Inst.CurrentConnectionMode, null, SessionManager.Instance.SettingsByLogin.LoadSettingBool("SettingRFIDEnabled"), true, finishedAction, null);
                };

                // Barcoding is set up first and push notifications second, so page restoring, the
                // last action in this branch, starts after both.
                actions.Add(new LoadedActionParams(ConfigurationDownloader.InitializeBarcoding));
                actions.Add(new LoadedActionParams(progress => InitPushNotification()));
                actions.Add(new LoadedActionParams(startAction));
            }

            // The app-settings notice is queued last, and only when the approved settings hash
            // differs from the one reported by the server.
            if (MNPlatform.Inst.PlatformBehavior.IsDeviceSettingExpImpSupported)
            {
                var appsettingsServerHash = SessionManager.Instance.SettingsByLogin.LoadSetting("AppSettingsHashServer");
                if (SessionManager.Instance.SettingsByLogin.LoadSetting("AppSettingsHashApproved") != appsettingsServerHash)
                {
                    actions.Add(new LoadedActionParams(() =>
                    {
                        new DeviceSettingsHelper().ShowMessageAppSettingsDifferent(this, appsettingsServerHash, null);
                    }));
                }
            }

            OnLoadedEventHandler(actions);
        }

        /// <summary>
        /// Startup step that may open the synchronization page when there are unsent offline
        /// changes. finish must be called exactly once: the try/finally calls it for every early
        /// return, and finishDeferred hands that duty to the code after the block.
        /// </summary>
        private void CheckSynchronizationNeeded(Action finish)
        {
            AnswerStored answerStored;
            var finishDeferred = false;
            try
            {
                // Offline, no pending changes, or a stored answer of NO: nothing to show, and
                // finish runs from the finally block.
                if (ConnectionStateManager.Inst.IsOffline)
                    return;

                if (!SessionManager.Instance.DatabaseManager.ArePendingOfflineChanges())
                    return;

                answerStored = DontAskOrRememberHelper.LoadSetting(DontAskOrRememberHelper.Id.ShowSyncIfThereAreOfflineChanges);
                if (answerStored == AnswerStored.NO)
                    return;

                finishDeferred = true;
            }
            finally
            {
                if (!finishDeferred)
                    finish();
            }

            // YES_OR_NO means no answer is stored, so the user is asked; any other stored answer
            // opens the synchronization page without asking.
            if (answerStored == AnswerStored.YES_OR_NO)
            {
                MNPlatform.Inst.MessageBoxHelper.ShowQuestionWithCheckbox(Strings.WARNING_TITLE, Strings.SHOW_SYNC_FORM_IF_THERE_IS_OFFLINE_CHANGES, Strings.QUESTION_DIALOG_REMEMBER, false, (ok, isChecked) =>
                {
                    // When the remember box is ticked the answer is stored, so later starts take
                    // the NO early return or the direct branch below.
                    if (isChecked) DontAskOrRememberHelper.SaveSetting(DontAskOrRememberHelper.Id.ShowSyncIfThereAreOfflineChanges, ok);

                    if (ok)
                    {
                        ShowSynchronization();
                    }

                    finish();

                });
            }
            else
            {
                ShowSynchronization();
                finish();
            }
        }

        /// <summary>
        /// Shows the exception and continues through its callback; with no exception the callback
        /// runs at once.
        /// </summary>
        private void HandleOnLoadedExceptions(Exception ex, Action finishCallback)
        {
            if (ex != null)
            {
                Trace.LogError(ex);
                ErrorHelper.ShowError(ex, finishCallback);
            }
            else
            {
                ActionHelper.Call(finishCallback);
            }
        }

        /// <summary>
        /// Maps a controller to its position among visible controllers; -1 when it is not in the
        /// list or is hidden.
        /// </summary>
        private int GetControllerIndexV(PageControllerBase controller)
        {
            var controllerIndexA = _ControllersA.IndexOf(controller);
            return GetControllerIndexVA(controllerIndexA);
        }

        /// <summary>
        /// Maps a position in _ControllersA to a position among visible controllers. Example:
        /// [Home, List, hidden Card, Card] gives 3 for index 3, because the hidden card is left out
        /// of the filtered list; the hidden card itself gives -1. It builds a new filtered list on
        /// each call.
        /// </summary>
        private int GetControllerIndexVA(int indexA)
        {
            if (indexA == -1)
                return -1;
            return _ControllersA.Where(c => c.IsVisible).ToList().IndexOf(_ControllersA[indexA]);
        }

        /// <summary>
        /// Every controller joins _ControllersA and gets InitView, but only visible ones get a page
        /// in the view. The connection state is shown again after each visible page is added,
        /// because on desktop layouts each controller shows it itself (see DisplayConnectionState).
        /// </summary>
        private void AddPage(PageControllerBase controller)
        {
            _ControllersA.Add(controller);

            controller.InitView();

            if (controller.IsVisible)
            {
                _View.AddPage(controller, false);
                DisplayConnectionState(ConnectionStateManager.Inst.DisplayedState);
            }
        }

        /// <summary>
        /// View callback giving the visible position of the last page on screen. A negative
        /// position, or an empty controller list, is ignored. Open toolbars close before the
        /// FocusManager is told about the change and whether code caused it.
        /// </summary>
        private void OnPageSelected(int lastVisiblePlaceIndexV)
        {
            Trace.LogDebug("PagesController::OnPageSelected: called last visible place index = " + lastVisiblePlaceIndexV);
            if (lastVisiblePlaceIndexV < 0 || _ControllersA.Count == 0)
                return;

            Trace.LogDebug("PagesController::OnPageSelected: visible pages count = " + _View.VisiblePagesCount);

            CloseToolbars();

            _FocusManager.HandlePageSelectionChangeV(lastVisiblePlaceIndexV, _PageChangedByCode, _View.VisiblePagesCount);
        }


        /// <summary>
        /// Position among visible pages of the page the FocusManager has selected; -1 when nothing
        /// is selected or the selected controller is hidden.
        /// </summary>
        public int SelectedIndexV
        {
            get
            {
                var indexA = _FocusManager.GetSelectedIndexA();
                if (!indexA.HasValue)
                {
                    return -1;
                }

                return GetControllerIndexVA(indexA.Value);
            }
        }

        /// <summary>
        /// Only position 1 is checked. If the list page for this home entry is already open there,
        /// it is selected and true tells the caller that nothing needs to be opened; false
        /// otherwise.
        /// </summary>
        bool IHomeActionListener.OnMainPageSelecting(Page page)
        {
            if (_ControllersA.Count > 1 && _ControllersA[1] is ListAndCardControllerBase &&
                ((ListAndCardControllerBase)_ControllersA[1]).TagName == TagNameHelper.GetListTagNameByPage(page))
            {
                SelectPageV(1, false);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Selects the first list-or-card page showing the same page definition and returns true;
        /// false when none is open.
        /// </summary>
        bool IHomeActionListener.OnReportsSelecting(Page page)
        {
            foreach (var ctrl in _ControllersA.Where(ctrl => ctrl is ListAndCardControllerBase).Cast<ListAndCardControllerBase>())
            {
                if (page.Name == ctrl.Page.Name)
                {
                    SelectPage(ctrl, false);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Same lookup as OnReportsSelecting, but only among card controllers.
        /// </summary>
        bool IHomeActionListener.OnReportSelecting(Page page)
        {
            foreach (var ctrl in _ControllersA.Where(ctrl => ctrl is CardController).Cast<CardController>())
            {
                if (page.Name == ctrl.Page.Name)
                {
                    SelectPage(ctrl, false);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Selects the first list-or-card page opened for this favorite and returns true; false
        /// when none is open.
        /// </summary>
        bool IHomeActionListener.OnFavoriteSelecting(FavoriteId favoriteId)
        {
            foreach (var ctrl in _ControllersA.Where(ctrl => ctrl is ListAndCardControllerBase).Cast<ListAndCardControllerBase>())
            {
                if (favoriteId == ctrl.FavoriteId)
                {
                    SelectPage(ctrl, false);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Adds the list and then calls finished. When the item count limit must be checked,
        /// finished runs from the check's callback whether or not the limit was reached, so the add
        /// chain in AddAndFinishProcessedPages waits for the check.
        /// </summary>
        private void AddListPage(ListController listController, bool checkCountLimit, Action finished)
        {
            AddPage(listController);
            if (!checkCountLimit)
            {
                finished();
            }
            else
            {
                listController.CheckListItemCountLimit(null, reached => finished());
            }
        }

        IList<Card.Card> IListActionListener.GetParentCards(string tagName, ChangeLogHierarchyItem hierarchyItem)
        {
            return GetParentCards(tagName, hierarchyItem);
        }

        /// <summary>
        /// True when index is at or past the last controller; with 4 controllers, index 3 or more
        /// gives true.
        /// </summary>
        bool IListActionListener.IsLastOpenedPage(int index)
        {
            return _ControllersA.Count - 1 <= index;
        }

        /// <summary>
        /// The parent card of a list is taken to be the controller directly left of it, and the
        /// parent action runs on that card.
        /// </summary>
        void IListActionListener.OnExecuteParentAction(string tagName, string toolbarItemId, MNRect rect, ParentActionParameters parameters)
        {
            ((CardController)_ControllersA[GetControllerIndexA(tagName) - 1]).ExecuteParentAction(toolbarItemId, rect, parameters);
        }

        void IListActionListener.ChangePageFullScreenMode(string tagName, Action finished)
        {
            ChangePageViewModeAsync(tagName, null, finished);
        }

        void IListActionListener.OnIsReadStateChanged(string tagName, IList<ListItemIdentifier> listItemIds, bool isRead)
        {
            HandleIsReadStateChangeOfList(tagName, listItemIds, isRead);
        }

        /// <summary>
        /// Resolves the tag to a position in _ControllersA and collects parent cards from there.
        /// </summary>
        private IList<Card.Card> GetParentCards(string tagName, ChangeLogHierarchyItem hierarchyItem)
        {
            var pageIndexA = GetControllerIndexA(tagName);
            return GetParentCardsA(pageIndexA, hierarchyItem);
        }

        /// <summary>
        /// Walks left from the page just before pageIndexA down to position 1, so home is never
        /// included. Card controllers are collected nearest first and list controllers are skipped.
        /// It stops as soon as it holds as many cards as the hierarchy item names parents. Example:
        /// [Home, List, Card A, List, Card B, List] with pageIndexA 5 and two parent ids gives
        /// [Card B, Card A]. With no parent ids the result is empty.
        /// </summary>
        private IList<Card.Card> GetParentCardsA(int pageIndexA, ChangeLogHierarchyItem hierarchyItem)
        {
            var ret = new List<Card.Card>();

            var unifiedIds = HierarchyItemHelper.GetParentCards(hierarchyItem);
            if (unifiedIds.Count == 0)
                return ret;

            for (var i = pageIndexA - 1; i >= 1; i--)
            {
                if (_ControllersA[i] is CardController)
                {
                    var cc = ((CardController)_ControllersA[i]).GetCard();
                    ret.Add(cc);
                    if (ret.Count >= unifiedIds.Count)
                        return ret;
                }
            }
            return ret;
        }

        public void OnModifyToolBarItem(MNMenuItem item)
        {
            _View.ModifyToolBarItem(item);
        }

        /// <summary>
        /// Handles the hardware back key and returns true on every path, so the platform never acts
        /// on the key itself. While a modal dialog or background work is running the key is
        /// swallowed. With more than one page and a page other than the first selected, the given
        /// page is closed; otherwise the logout question is shown.
        /// </summary>
        public bool OnBackKeySelected(int index)
        {
            if (MNPlatform.Inst.ModalDialogHandler.IsModalDialogShowing)
            {
                return true;
            }

            if (BackgroundWorkHelper.BackgroundWorkStarter.IsInProgress)
            {
                return true;
            }

            if (_View.ItemsCount > 1 && _View.SelectedIndex != 0)
            {
                CreatePageActionStarter().Close(index, false, null);
                return true;
            }

            OnCloseClicked();
            return true;
        }

        /// <summary>
        /// Asks whether to log out. Button 0 is the log-out button; any other index, such as
        /// Cancel, leaves things as they are.
        /// </summary>
        private void OnCloseClicked()
        {
            MNPlatform.Inst.MessageBoxHelper.ShowQuestionWithButtons(Strings.LOG_OUT_MESSAGE_TITLE, Strings.LOG_OUT_MESSAGE, new ModalDialogButton[] { new ModalDialogButtonText(Strings.LOG_OUT_TEXT, ModalDialogButtonType.Apply), new ModalDialogButtonText(ModalDialogButtonType.Cancel) }, (index, isChecked) =>
            {
                if (index != 0)
                    return;

                Logout();
            });
        }

        /// <summary>
        /// Logs out. Full screen mode is left first and Logout runs again from the callback. Pages
        /// are then closed quickly, from position 1 on WinCE and from 0 elsewhere; if closing is
        /// refused, nothing more happens.
        /// </summary>
        private void Logout()
        {
            if (_FullScreenPageIndexV.HasValue)
            {
                ChangePageViewModeAsync(null, null, Logout);
            }
            else
            {
                CreatePageActionStarter().CloseFast(MNPlatform.Inst.PlatformType == MNPlatformType.WinCE ? 1 : 0, closed =>
                {
                    if (!closed)
                        return;

                    // Stopping background sync returns an event. Waiting on it with a zero timeout
                    // only tests whether it is already set; if not, a background worker shows a
                    // wait message and blocks on the event, and CloseAll runs when the worker
                    // ends.
                    var readyEvent = BackgroundSynchronizer.Instance.Stop(false, !ConnectionStateManager.Inst.IsOnlineCallPossible);
                    if (!MNPlatform.Inst.WaitOne(readyEvent, 0))
                    {
                        BackgroundWorkHelper.BackgroundWorkStarter.Start(_View, p => BackgroundSyncCancelThread(p, readyEvent), ex => OnBackgroundSyncCancelled(ex));
                    }
                    else
                    {
                        CloseAll();
                    }
                });
            }
        }

        /// <summary>
        /// Final logout steps. When not in offline mode the logout handler is started and not
        /// awaited, so the rest runs while it works. Saved state is dropped, monitoring stops, the
        /// caller's logout action runs, and the frame navigates back.
        /// </summary>
        private void CloseAll()
        {
            if (ConnectionStateManager.Inst.CurrentConnectionMode != CurrentConnectionMode.Offline)
            {
#pragma warning disable 4014
                SessionManager.Instance.LogoutHandler.StartAsync();
#pragma warning restore 4014
            }

            // State restoring stops tracking this controller before the saved state is deleted
            // below.
            if (MNPlatform.Inst.PlatformBehavior.SaveRestoreState && StateRestoreHelper.Instance != null)
            {
                StateRestoreHelper.Instance.UnregisterPagesController();
            }

            ConnectionStateMonitor.Instance.Stop();

            // Hack!
            if (MNPlatform.Inst.PlatformType == MNPlatformType.WinMobile)
            {
                _View.ClosePage(0);
            }

            // A failure while deleting the saved state is only logged, so the logout action and
            // the navigation back still run.
            try
            {
				StateRestoreHelper.Instance.DeleteSavedAppState();
            }
            catch (Exception ex)
            {
                Trace.LogError(ex);
            }

            ActionHelper.Call(_LoggedOutAction);

            MNPlatform.Inst.GoBack(_Frame);

            // Cleared so the controller no longer holds the caller's action after logout.
            _LoggedOutAction = null;
        }

        /// <summary>
        /// Runs on the background worker and blocks it until background sync signals that it has
        /// stopped.
        /// </summary>
        private void BackgroundSyncCancelThread(IProgressView progressView, System.Threading.ManualResetEvent readyEvent)
        {
            progressView.ProgressMessage = Strings.PLEASE_WAIT;

            readyEvent.WaitOne();
        }

        /// <summary>
        /// Logout goes on whether or not waiting failed.
        /// </summary>
        private void OnBackgroundSyncCancelled(Exception ex)
        {
            CloseAll();
        }

        /// <summary>
        /// A controller asked to close itself; a hidden page directly before it is closed too.
        /// </summary>
        void IListAndCardActionListener.StartPageClosing(int indexA)
        {
            CreatePageActionStarter().Close(GetClosePageIndex(indexA), false, null);
        }

        private int GetClosePageIndex(int indexA)
        {
            return GetClosePageIndex(indexA, true);
        }

        /// <summary>
        /// Moves the index one step left when the controller before it is hidden, so a hidden
        /// parent closes together with its child. Example: [Home, List, hidden Card, List] with
        /// index 3 gives 2. It moves at most one step and never moves index 0.
        /// </summary>
        private int GetClosePageIndex(int indexA, bool handlePrevHidden)
        {
            if (handlePrevHidden && indexA > 0 && !_ControllersA[indexA - 1].IsVisible)
            {
                indexA--;
            }

            return indexA;
        }

        /// <summary>
        /// Destroys and removes every controller from the (possibly adjusted) index to the end,
        /// starting with the last. Example: 5 controllers and index 3 removes 4, then 3. Returns
        /// the adjusted index, which is the first position that was removed.
        /// </summary>
        private int RemoveControllerA(int indexA, bool closePrevHiddenAlso)
        {
            indexA = GetClosePageIndex(indexA, closePrevHiddenAlso);

            for (var i = _ControllersA.Count - 1; i >= indexA; i--)
            {
                _ControllersA[i].Destroy();
                _ControllersA.RemoveAt(i);
            }

            return indexA;
        }

        /// <summary>
        /// Closes a page and, through the overload, a hidden page directly before it.
        /// </summary>
        private int? ClosePageA(int indexA, bool isFocusHandled)
        {
            return ClosePageA(indexA, isFocusHandled, true);
        }

        /// <summary>
        /// Closes the controller at indexA and everything to its right. Returns the first position
        /// removed, or null when indexA is past the end of the list and nothing was closed.
        /// </summary>
        private int? ClosePageA(int indexA, bool isFocusHandled, bool closePrevHiddenAlso)
        {
            Trace.LogInfo("PagesController::ClosePage: called " + indexA);

            var controller = _ControllersA.Count > indexA ? _ControllersA[indexA] : null;
            if (controller == null)
            {
                return null;
            }

            // Closing the synchronization page while offline starts the logout handler when
            // background sync is not running, no switch to online is in progress and no online
            // call is possible. During a switch to online the controller is marked instead.
            if (controller is SynchronizationController && ConnectionStateManager.Inst.IsOffline)
            {
                if (BackgroundSynchronizer.Instance.State != BSState.RunningInProgress
                    && !_IsGoOnlineInProgress
                    && !ConnectionStateManager.Inst.IsOnlineCallPossible)
                {
                    SessionManager.Instance.LogoutHandler.StartAsync();
                }

                if (_IsGoOnlineInProgress)
                {
                    ((SynchronizationController) controller).SetGoOnlineInProgress();
                }
            }

            // The view only has pages for visible controllers, so closing starts at the first
            // visible controller at or after this one; if none is visible, the view is left alone
            // and only the controllers are removed.
            var firstVisibleIndexA = GetFirstVisibleIndexFromIndexA(controller.PageIndex); // Closed index A

            if (firstVisibleIndexA >= 0)
            {
                var firstVisibleIndexV = GetControllerIndexV(_ControllersA[firstVisibleIndexA]);
                if (firstVisibleIndexV >= 0)
                {
                    // The view raises OnPageSelected while closing a page; the flag tells that
                    // handler that code caused the change, and the finally block clears it even if
                    // the view throws.
                    _PageChangedByCode = true;
                    try
                    {
                        _View.ClosePage(firstVisibleIndexV);
                    }
                    finally
                    {
                        _PageChangedByCode = false;
                    }
                }
            }

            // Callers that have already settled focus pass true so the FocusManager is not told
            // twice.
            if (!isFocusHandled)
            {
                _FocusManager.HandlePageClosedA(indexA);
            }
			
			// The controllers are removed only after the view page is gone, because the visible
			// position above is computed from the controllers still in the list.
			var newSelectedIndexA = RemoveControllerA(indexA, closePrevHiddenAlso);

            // A full collection is forced after the destroyed controllers have been dropped.
            GC.Collect();

            return newSelectedIndexA;
        }

        /// <summary>
        /// Selects a page given by its position in _ControllersA.
        /// </summary>
        private void SelectPageA(int indexA, bool isFocusHandled)
        {
            SelectPageV(GetControllerIndexVA(indexA), isFocusHandled);
        }

        private void SelectPageA(int indexA, bool force, bool isFocusHandled)
        {
            SelectPageA(indexA, force, isFocusHandled, false);
        }

        /// <summary>
        /// With byCode the selection is made with _PageChangedByCode set, so OnPageSelected reports
        /// it as a change made by code; the finally block clears the flag even if the view throws.
        /// </summary>
        private void SelectPageA(int indexA, bool force, bool byCode, bool isFocusHandled)
        {
            if (byCode)
                _PageChangedByCode = true;
            try
            {
                var indexV = GetControllerIndexVA(indexA);
                SelectPageV(indexV, force, isFocusHandled);
            }
            finally
            {
                if (byCode)
                    _PageChangedByCode = false;
            }
        }

        private void SelectPageV(int indexV, bool isFocusHandled)
        {
            SelectPageV(indexV, false, isFocusHandled);
        }

        /// <summary>
        /// Unless forced, nothing happens when the page is already on screen, meaning within the
        /// VisiblePagesCount positions that end at SelectedIndexV. Example: with 2 pages on screen
        /// and SelectedIndexV 3, indices 2 and 3 are skipped and index 1 is selected. The
        /// FocusManager is told unless the caller has already handled focus.
        /// </summary>
        private void SelectPageV(int indexV, bool force, bool isFocusHandled)
        {
            if (!force && indexV >= SelectedIndexV - _View.VisiblePagesCount + 1 && indexV <= SelectedIndexV)
            {
                return;
            }

            _View.SelectPage(indexV);

            if (!isFocusHandled)
            {
                _FocusManager.HandlePageSelectedV(indexV);
            }
        }

        private void SelectPage(PageControllerBase controller, bool isFocusHandled)
        {
            SelectPageV(GetControllerIndexV(controller), isFocusHandled);
        }


    	private int GetControllerIndexV(string tagName)
        {
            return GetControllerIndexVA(GetControllerIndexA(tagName));
        }

        /// <summary>
        /// Finds the first list-or-card controller with the tag, starting at position 1 because
        /// home carries no tag. Returns -1 when none matches.
        /// </summary>
        private int GetControllerIndexA(string tagName)
        {
            for (var i = 1; i < _ControllersA.Count; i++)
            {
                var controller = _ControllersA[i];
                if (controller is ListAndCardControllerBase && ((ListAndCardControllerBase) controller).TagName == tagName)
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// Null for controllers that are not list-or-card controllers, such as home or
        /// synchronization.
        /// </summary>
        private string GetPageTagNameA(int indexA)
        {
            var controller = _ControllersA[indexA];
            if (!(controller is ListAndCardControllerBase))
                return null;

            return ((ListAndCardControllerBase)controller).TagName;
        }

        /// <summary>
        /// Returns the controller at the given position among visible controllers by counting only
        /// visible ones; null when the position is out of range.
        /// </summary>
        private ControllerBase GetController(int indexV)
        {
            var iV = -1;
            for (var iA = 0; iA < _ControllersA.Count; iA++)
            {
                var c = _ControllersA[iA];
                if (c.IsVisible)
                {
                    iV++;
                    if (iV == indexV)
                        return c;
                }
            }
            return null;
        }

        /// <summary>
        /// Starting right of the tagged page, walks the run of controllers that were opened by
        /// default drill-down and remembers the last visible one; the first controller not opened
        /// that way ends the walk. Example: [Home, List X, hidden Card (drill-down), List
        /// (drill-down, visible), Card (not drill-down)] for X gives the tag of position 3. If no
        /// visible one is found, X's own tag is returned when X is visible. Null for an unknown tag
        /// or a hidden result.
        /// </summary>
        string IListAndCardActionListener.GetNextVisibleDefaultDrillDownTagName(string tagName)
        {
            var index = GetControllerIndexA(tagName);
            if (index < 0)
                return null;
            var indexVisible = index;
            foreach (var c in _ControllersA.Skip(index + 1).Cast<ListAndCardControllerBase>())
            {
                if (!c.OpenedByDefaultDrillDown)
                    break;
                if (c.IsVisible)
                    indexVisible = c.PageIndex;
            }
            var controller = (ListAndCardControllerBase)_ControllersA[indexVisible];
            if (!controller.IsVisible)
                return null;
            return controller.TagName;
        }

        /// <summary>
        /// Closes the page at position 2 and everything to its right.
        /// </summary>
        void ICardActionListener.OnSyncRepairClose()
        {
            ClosePageA(2, false);
        }

        /// <summary>
        /// After a card resets its toolbar, a list directly to its right gets the parent action
        /// buttons computed again from that card. A list with no parent hierarchy gets null. An
        /// unknown tag gives -1 and is ignored.
        /// </summary>
        void ICardActionListener.OnToolbarReset(string tagName)
        {
            var indexA = GetControllerIndexA(tagName);
            if (indexA < 1)
                return;

            var cardController = (CardController) _ControllersA[indexA];

            var nextIndex = cardController.PageIndex + 1;
            if (_ControllersA.Count > nextIndex && _ControllersA[nextIndex] is ListController)
            {
                var listController = (ListController)_ControllersA[nextIndex];

                var items = listController.ParentHierarchyItem == null
                    ? null
                    : GetParentActionToolbarItemsFromCardController(cardController, listController.ParentHierarchyItem);

                listController.UpdateParentActionToolbarItems(items);
            }
        }

        IList<Card.Card> ICardActionListener.GetParentCards(string tagName, ChangeLogHierarchyItem hierarchyItem)
        {
            return GetParentCards(tagName, hierarchyItem);
        }

        /// <summary>
        /// Describes the child pages to the right of the tagged page as a hierarchy item. There are
        /// four cases: no page follows (null); a card follows; a list follows and is the last page;
        /// or a list follows with a card after it, in which case the card two places right is
        /// described.
        /// </summary>
        ChangeLogHierarchyItem ICardActionListener.GetChildHierarchyItem(string tagName)
        {
            var pageIndexA = GetControllerIndexA(tagName);
            if (pageIndexA == _ControllersA.Count - 1)
            {
                return null;
            }

            // The card's own parent item is cloned and its ParentHierarchy cut, so the result
            // holds one level of parent, and the card controller's item is left untouched. A card
            // with no parent item gets an empty item instead.
            if (_ControllersA[pageIndexA + 1] is CardController)
            {
                var cardController = (CardController)_ControllersA[pageIndexA + 1];
                ChangeLogHierarchyItem parentHierarchyItem;
                if (cardController.ParentHierarchyItem == null)
                {
                    parentHierarchyItem = new ChangeLogHierarchyItem();
                }
                else
                {
                    parentHierarchyItem = cardController.ParentHierarchyItem.Clone();
                    parentHierarchyItem.ParentHierarchy = null;
                }
                return new ChangeLogHierarchyItem
                {
                    PageName = cardController.Page.Name,
                    UnifiedCardId = new UnifiedCardId(cardController.GetCard()),
                    ParentHierarchy = parentHierarchyItem
                };
            }

            // The list is the last page, so only its page name and its one-level parent are
            // returned, without any card id.
            if (pageIndexA + 1 == _ControllersA.Count - 1)
            {
                var listController = (ListController)_ControllersA[pageIndexA + 1];

                ChangeLogHierarchyItem parentHierarchyItem;
                if (listController.ParentHierarchyItem == null)
                {
                    parentHierarchyItem = new ChangeLogHierarchyItem();
                }
                else
                {
                    parentHierarchyItem = listController.ParentHierarchyItem.Clone();
                    parentHierarchyItem.ParentHierarchy = null;
                }
                return new ChangeLogHierarchyItem
                {
                    ListPageName = listController.Page.Name,
                    ParentHierarchy = parentHierarchyItem
                };
            }

            {
                // List followed by a card. With no parent item the result has none; a parent item
                // with no parent of its own is used as it is, without cloning; otherwise two
                // levels are kept: the parent and a clone of its parent with the chain cut below
                // it.
                var cardController = (CardController)_ControllersA[pageIndexA + 2];
                ChangeLogHierarchyItem parentHierarchyItem;
                if (cardController.ParentHierarchyItem == null)
                {
                    parentHierarchyItem = null;
                }
                else if (cardController.ParentHierarchyItem.ParentHierarchy == null)
                {
                    parentHierarchyItem = cardController.ParentHierarchyItem;
                }
                else
                {
                    var holder = cardController.ParentHierarchyItem.ParentHierarchy.Clone();
                    holder.ParentHierarchy = null;
                    parentHierarchyItem = cardController.ParentHierarchyItem.Clone();
                    parentHierarchyItem.ParentHierarchy = holder;
                }
                return new ChangeLogHierarchyItem
                {
                    PageName = cardController.Page.Name,
                    UnifiedCardId = new UnifiedCardId(cardController.GetCard()),
                    ParentHierarchy = parentHierarchyItem
                };
            }

        }

        void ICardActionListener.OnIsReadStateChanged(string tagName, bool isRead, int? unreadCount)
        {
            HandleIsReadStateChangeOfCard(tagName, isRead, unreadCount);
        }

        /// <summary>
        /// On layouts that show the full menu on each page, the selected page builds the menu;
        /// otherwise the common menu is used. The rect anchors the popup.
        /// </summary>
        public void OnMainMenuClicked(MNRect rect)
        {
            List<MNMenuItem> items;
            if (MNPlatform.Inst.PlatformBehavior.FullMenuOnPage)
            {
                items = _ControllersA[_FocusManager.GetSelectedIndexA().Value].GetMainMenuItems();
            }
            else
            {
                items = GetCommonMenuItems();
            }

            MNPlatform.Inst.ModalMenuHandler.Show(items, OnMainMenuItemClicked, null, rect);
        }

        /// <summary>
        /// Dispatches a main menu choice. Fixed ids are handled here, then the emulation ids are
        /// matched by prefix; any other id goes to the selected page's controller, so the prefix
        /// checks must stay ahead of that fallback.
        /// </summary>
        private void OnMainMenuItemClicked(string id)
        {
            if (id == "MENU_SYNC")
            {
                ShowSynchronization();
            }
            else if (id == "MENU_GO_OFFLINE" || id == "MENU_GO_ONLINE")
            {
                GoOnlineOrOffline();
            }
            else if (id == "MENU_ABOUT")
            {
                OnShowAboutClicked();
            }
            else if (id == "MENU_ATTENTION")
            {
                ShowInformation(null);
            }
            else if (id == "MENU_LOGOUT")
            {
                OnCloseClicked();
            }
            else if (id == "SETTINGS")
            {
                ShowSetting();
            }
            else if (id == "MENU_SHORTCUT")
            {
                ShowShortcut(ShortcutPageType.Global, null);
            }
            else if (id == "MENU_LOCK")
            {
                LockManager.Instance.Lock(null, HandleUnlockResult);
            }
            else if (id.StartsWith("MENU_ID_BARCODE_EMULATION_ITEM_PREFIX_"))
            {
                EmulateBarcodeReading(id);     
            }
            else if (id.StartsWith("MENU_ID_RFID_EMULATION_ITEM_PREFIX_"))
            {
                EmulateRFIDReading(id, false);
            }
            else if (id.StartsWith("MENU_ID_RFID_EMULATION_GROUP_SEND_ALL_"))
            {
                EmulateRFIDReading(id, true);
            }
            else
            {
                _ControllersA[_FocusManager.GetSelectedIndexA().Value].OnMainMenuItemClicked(id);
            }
        }

        /// <summary>
        /// Both casts expect the emulation barcode reader and handler to be installed. The menu id
        /// is turned into a barcode, and the reader is fed with it so it arrives through the normal
        /// scan path.
        /// </summary>
        private void EmulateBarcodeReading(string menuId)
        {
            var barcode = ((BarcodeReaderHandlerEmulation)BarcodeManager.ReaderHandler).GetBarcode(menuId);
            ((BarcodeReaderEmulation)BarcodeManager.Reader).ReadTestBarcode(barcode);
        }

        /// <summary>
        /// Replays RFID reads through this class's own listener methods in the order a reader would
        /// call them. Scanned and finished run inside the callback given to the scanning start, so
        /// they follow only once the focused page has started processing. The last read item is
        /// passed as the closest one; with no items that is null.
        /// </summary>
        private void EmulateRFIDReading(string menuId, bool isGroup)
        {
            var readItems = ((RFIDReaderHandlerEmulation) BarcodeManager.RFIDReaderHandler).GetReadItems(menuId, isGroup);

            ((IBarcodeListener)this).OnRFIDScanningStarted(() =>
            {
                ((IBarcodeListener)this).OnRFIDScanned(readItems);
                ((IBarcodeListener)this).OnRFIDScanningFinished(readItems.LastOrDefault());

            });
        }

        /// <summary>
        /// Opens settings. Its first callback reloads home, gives home its focus info, and closes
        /// pages from position 1; the action passed in runs only if that closing went through.
        /// Logout is passed as the second callback, and the third argument is true when the
        /// synchronization page is open at position 1.
        /// </summary>
        private void ShowSetting()
        {
            ShowSetting(a =>
            {
                ReloadHome(false);
                ((HomeController)_ControllersA[0]).UpdateFocus(_FocusManager.GetHomeFocusInfo());
                CreatePageActionStarter().Close(1, false, closed =>
                {
                    if (!closed)
                        return;

                    if (a != null)
                        a();
                });
            }, Logout, Controllers.Count > 1 && Controllers[1] is SynchronizationController);
        }

        void IHomeActionListener.OnShowSynchronization()
        {
            ShowSynchronization();
        }

        /// <summary>
        /// The synchronization page only ever sits at position 1, so it is selected there if open
        /// and opened through the starter otherwise.
        /// </summary>
        private void ShowSynchronization()
        {
            if (_ControllersA.Count > 1 && _ControllersA[1] is SynchronizationController)
            {
                SelectPageA(1, false);
            }
            else
            {
                CreatePageActionStarter().OpenSynch();
            }
        }

        /// <summary>
        /// After a sync refresh, a changed configuration reloads home with a sync check; otherwise
        /// only the unread counts are updated.
        /// </summary>
        void ISynchActionListener.OnSyncRefreshFinished(bool isConfigChanged, Dictionary<Page, UnreadCountResult> unreadCountResultsByPage)
        {
            if (isConfigChanged)
            {
                ReloadHome(true);
            }
            else
            {
                HandleUnreadCountsChangeBySynchronization(unreadCountResultsByPage);
            }
        }

        /// <summary>
        /// Closes the synchronization page at position 1 and everything to its right.
        /// </summary>
        void ISynchActionListener.OnSyncClosed()
        {
            ClosePageA(1, false);
        }

        /// <summary>
        /// Closes from position 2, leaving the synchronization page at 1 open.
        /// </summary>
        void ISynchActionListener.OnSyncCloseReopened()
        {
            ClosePageA(2, false);
        }

        void ISynchActionListener.OnSyncShowSetting()
        {
            ShowSetting();
        }

        void ISynchActionListener.OnSyncLogout()
        {
            Logout();
        }

        private void ReloadHome(bool checkForSyncNeeded)
        {
            ((HomeController)_ControllersA[0]).OnGoOfflineOrOnline(checkForSyncNeeded);
        }

        public bool IsSyncPageOpened()
        {
            return _ControllersA != null && _ControllersA.Count > 1 && _ControllersA[1] is SynchronizationController;
        }

        /// <summary>
        /// Toggles between online and offline. Full screen mode is left first and this method runs
        /// again from the callback. The direction flags are set before pages to the right of home
        /// close quickly; if closing is refused they are cleared and nothing switches.
        /// </summary>
        private void GoOnlineOrOffline()
        {
            if (_FullScreenPageIndexV.HasValue)
            {
                ChangePageViewModeAsync(null, null, GoOnlineOrOffline);
                return;
            }

            _IsGoOnlineInProgress = ConnectionStateManager.Inst.IsOffline;
            _IsGoOfflineInProgress = !ConnectionStateManager.Inst.IsOffline;

            CreatePageActionStarter().CloseFast(1, closed =>
            {
                if (!closed)
                {
                    _IsGoOnlineInProgress = false;
                    _IsGoOfflineInProgress = false;
                    return;
                }

                // The switch runs on a background worker with the online flag set to the current
                // offline state, so an offline session asks to go online and the other way round.
                // The completion handler always clears both flags, even if handling the result
                // throws.
                BackgroundWorkHelper.BackgroundWorkStarter.StartWithRet(_View, p =>
                {
                    ThreadHierarchy.Inst.SetName("gof");
                    return SwitchOnlineOffline(ConnectionStateManager.Inst.IsOffline);
                }, (e, p) =>
                {
                    try
                    {
                        OnSwitchOnlineOfflineFinished(e, p);
                    }
                    finally
                    {
                        _IsGoOnlineInProgress = false;
                        _IsGoOfflineInProgress = false;
                    }
                });
            });
        }

        /// <summary>
        /// Runs on the background worker. Background sync, connection monitoring and GPS stop
        /// first, a login is made for the target mode, and the session is recreated from the
        /// configuration that comes back. The finally block restarts the services whatever the
        /// outcome. Returns the new configuration, or null when the login reports a changed login
        /// mode and returns no configuration.
        /// </summary>
        private Configuration SwitchOnlineOffline(bool online)
        {
            _View.ProgressMessage = Strings.PLEASE_WAIT;
            
            Configuration conf = null;

            BackgroundSynchronizer.Instance.Stop(true, ConnectionStateManager.Inst.IsOnlineCallPossible);

            ConnectionStateMonitor.Instance.Stop();

            if (MNPlatform.Inst.PlatformBehavior.IsGPSSupported)
            {
                SessionManager.Instance.GPSTrackingManager.Stop();
            }

            _View.ProgressMessage = Strings.LOGIN_AUTHENTICATION;

            var loginInfo = new LoginInfo(online ? LoginGoal.GoOnline : LoginGoal.GoOffline, online ? CurrentConnectionMode.Online : CurrentConnectionMode.Offline, SessionManager.Instance.GeneralSetting.ConnectionMode);

            var errorOccurred = false;
            var loginModeChanged = false;
            try
            {
                var configurationDownloader = new ConfigurationDownloader(_View, SessionManager.Instance.LoginConfiguration);

                CurrentConnectionMode currentConnectionModeBefore;
                conf = configurationDownloader.Login(loginInfo, null, null, out currentConnectionModeBefore, out loginModeChanged).Configuration;
                // No configuration and an unchanged login mode: the session is rebuilt from the
                // locally stored schema for the target mode. A changed login mode leaves conf null
                // for OnSwitchOnlineOfflineFinished.
                if (conf == null)
                {
                    if (!loginModeChanged)
                        conf = RecreateSessionManagerIfSwitchOnlineOfflineFailed(online);
                }
                else
                {
                    var dbType = new DatabaseManagerUtils(SessionManager.Instance.LoginConfiguration).GetActiveLiveDbType();
                    var o365AuthResult = SessionManager.Instance.O365AuthResult;

                    // The session is recreated with the new configuration but the same user,
                    // general settings, database type, authentication result, features and server
                    // locale. Only then is the new mode saved.
                    SessionManager.Recreate(conf,
                        SessionManager.Instance.SettingsByLogin.GetUserInfo(),
                        new LoginSettingDatabaseHelper(SessionManager.Instance.SettingsByLogin).LoadGeneralSetting(),
                        dbType,
                        o365AuthResult,
                        true,
                        FeatureHelper.LoadFeatures(), 
                        SessionManager.Instance.ServerCaller.GetServerLocaleId());

                    SaveCurrentConnectionMode(online);
                }
                // When going offline with an unchanged login mode, the JavaScript engine is
                // started with the pages of the configuration now in use.
                if (!loginModeChanged && !online)
                {
                    if (MNPlatform.Inst.PlatformBehavior.IsJSSupported)
                    {
                        SessionManager.Instance.JavaScriptExecutor.InitEngine(conf.Pages, ConnectionStateManager.Inst.CurrentConnectionMode, false);
                    }
                }
            }
            catch (Exception ex)
            {
                errorOccurred = true;
                Trace.LogError(ex);

                // On failure the session is rebuilt for a mode derived from the error. A
                // ConfigLoadedException saves offline mode and rebuilds for offline. Any other
                // error rebuilds for the opposite of the target: a failed switch to online
                // rebuilds offline, a failed switch to offline rebuilds online.
                var offlineCreation = false;
                if (ex is ConfigLoadedException)
                {
                    SaveCurrentConnectionMode(false);
                }
                else
                {
                    offlineCreation = !online;
                }

                // A failure while rebuilding is only logged, so the original exception, rethrown
                // below, reaches the worker's completion handler.
                try
                {
                    RecreateSessionManagerIfSwitchOnlineOfflineFailed(offlineCreation);
                }
                catch (Exception exRecreate)
                {
                    Trace.LogError(exRecreate);
                }

                throw;
            }
            finally
            {
                // Unregistering first keeps the displayed-state handler from being registered
                // twice.
                ConnectionStateManager.Inst.UnregisterConnDisplayedStateChangeEventHandler(OnConnectionDisplayedStateChanged);
                ConnectionStateManager.Inst.RegisterConnDisplayedStateChangeEventHandler(OnConnectionDisplayedStateChanged);

                BackgroundSynchronizerHelper.Start();
                ConnectionStateMonitorHelper.Start(false);

                if (MNPlatform.Inst.PlatformBehavior.IsGPSSupported)
                {
                    SessionManager.Instance.GPSTrackingManager.Start(false);
                }

                // Push notifications are set up again only after a successful switch to a mode
                // that is not offline with an unchanged login mode. Their errors are shown but do
                // not fail the switch.
                if (!loginModeChanged && !errorOccurred && !ConnectionStateManager.Inst.IsOffline)
                {
                    try
                    {
                        InitPushNotification();
                    }
                    catch (Exception ex)
                    {
                        Trace.LogError(ex);
                        _View.ShowError(ex, null);
                    }
                }
            }

            return conf;
        }

        /// <summary>
        /// Sets the mode on the connection state manager and saves it as an integer setting.
        /// </summary>
        private static void SaveCurrentConnectionMode(bool online)
        {
            ConnectionStateManager.Inst.SetCurrentConnectionMode(online ? CurrentConnectionMode.Online : CurrentConnectionMode.Offline);
            SessionManager.Instance.SettingsByLogin.SaveSetting("CurrentConnectionMode", (int)ConnectionStateManager.Inst.CurrentConnectionMode);
        }

        /// <summary>
        /// Builds a configuration from the locally stored schema for the given mode and recreates
        /// the session with it, keeping the current user, settings, database type, authentication
        /// result, features and locale.
        /// </summary>
        private static Configuration RecreateSessionManagerIfSwitchOnlineOfflineFailed(bool online)
        {
            var schemaHandler = new SchemaHandler(SessionManager.Instance.LoginConfiguration);
            var conf = new Configuration(schemaHandler.Load(online ? CurrentConnectionMode.Online : CurrentConnectionMode.Offline, SessionManager.Instance.AddonVersionHelper.Version), schemaHandler.LoadMetadataInfo());

            var userInfo = SessionManager.Instance.SettingsByLogin.GetUserInfo();
            var dbType = new DatabaseManagerUtils(SessionManager.Instance.LoginConfiguration).GetActiveLiveDbType();
            var o365AuthResult = SessionManager.Instance.O365AuthResult;
            SessionManager.Recreate(conf, userInfo, new LoginSettingDatabaseHelper(SessionManager.Instance.SettingsByLogin).LoadGeneralSetting(), dbType, o365AuthResult, true, FeatureHelper.LoadFeatures(), SessionManager.Instance.ServerCaller.GetServerLocaleId());
            return conf;
        }

        /// <summary>
        /// Runs when the switch worker ends. A changed login mode asks the user and logs out on
        /// yes. A loaded-configuration error shows its inner message and then rebuilds the pages.
        /// Other errors are shown. A non-null configuration rebuilds the pages. Without an error, a
        /// null configuration comes only from a changed login mode; in that case home just
        /// reconnects its favorites events.
        /// </summary>
        private void OnSwitchOnlineOfflineFinished(Exception ex, Configuration configuration)
        {
            if (ex != null)
            {
                if (ex is ConfigurationDownloader.LoginModeChangedException)
                {
                    MNPlatform.Inst.MessageBoxHelper.ShowYesNoQuestion(Strings.WARNING_TITLE, Strings.ERROR_LOGIN_MODE_CHANGED, x =>
                    {
                        if (x)
                        {
                            Logout();
                        }
                    });
                }
                else if (ex is ConfigLoadedException)
                {
                    MNPlatform.Inst.MessageBoxHelper.ShowWarning(ex.InnerException.Message, SwitchOnlineOfflinePages);
                }
                else
                {
                    ErrorHelper.ShowError(ex, null);
                }
            }
            else if (configuration != null)
            {
                SwitchOnlineOfflinePages();
            }
            else
            {
                ((HomeController)_ControllersA[0]).InitFavoritesManagerEvents();
            }
        }

        /// <summary>
        /// Closes every page right of home with focus already handled, shows the connection state,
        /// and reloads home with a sync check. Offline with a displayed Warning is shown as
        /// Nothing.
        /// </summary>
        private void SwitchOnlineOfflinePages()
        {
            ClosePageA(1, true);
            
            var state = ConnectionStateManager.Inst.DisplayedState;
            if (ConnectionStateManager.Inst.IsOffline && ConnectionStateManager.Inst.DisplayedState == ConnDisplayedState.Warning)
                state = ConnDisplayedState.Nothing;
            DisplayConnectionState(state);
            ((HomeController)_ControllersA[0]).OnGoOfflineOrOnline(true);
        }

        /// <summary>
        /// Closes any open toolbar on list and card pages.
        /// </summary>
        public void CloseToolbars()
        {
            foreach (var c in _ControllersA.Where(ctrl => ctrl is ListAndCardControllerBase).Cast<ListAndCardControllerBase>())
            {
                c.CloseToolbarIfOpened();
            }
        }

        /// <summary>
        /// Every controller gets the new orientation before the modal dialog handler.
        /// </summary>
        private void OnOrientationChanged(MNOrientation orientation)
        {
            foreach (var controller in _ControllersA)
                controller.OnOrientationChanged(orientation);

            MNPlatform.Inst.ModalDialogHandler.OnOrientationChanged(orientation);
        }

        /// <summary>
        /// Snapshot used for state restoring: focus state, home state, the state of each list and
        /// card keyed by its position in _ControllersA, the synchronization state and the full
        /// screen position. A restore applies the full screen position at the end of
        /// OnPageActionProcessed.
        /// </summary>
        public PagesState GetState()
        {
            var state = new PagesState();

            state.FocusState = _FocusManager.GetState();

            for (var i = 0; i < _ControllersA.Count; i++)
            {
                if (_ControllersA[i] is HomeController)
                {
                    state.HomeState = ((HomeController)_ControllersA[i]).GetState();
                }
                else if (_ControllersA[i] is ListController)
                {
                    state.Lists[i] = ((ListController)_ControllersA[i]).GetState();
                }
                else if (_ControllersA[i] is CardController)
                {
                    state.Cards[i] = ((CardController)_ControllersA[i]).GetState();
                }
                else if (_ControllersA[i] is SynchronizationController)
                {
                    state.SynchronizationState = ((SynchronizationController)_ControllersA[i]).GetState();
                }
            }

            state.FullScreenPageIndexV = _FullScreenPageIndexV;

            return state;
        }

        /// <summary>
        /// On layouts without the full menu on each page, the state goes into the titlebar as one
        /// batch of changes. Otherwise each controller shows it itself. The offline flag comes from
        /// the manager's displayed state and not from the state argument.
        /// </summary>
        private void DisplayConnectionState(ConnDisplayedState state)
        {
            var isOffline = ConnectionStateManager.Inst.IsOfflineDisplayedState;
			var isDesktop = MNPlatform.Inst.PlatformBehavior.FullMenuOnPage;
            Trace.LogInfo("[::] connection state = " + state + ", isOffline = " + isOffline);

            if (!isDesktop)
            {
                StartTitlebarChanges();
                _TitlebarDescriptor.IsOffline = isOffline;
                _TitlebarDescriptor.SetState(state);
                ShowTitlebarChanges();
	            return;
            }
            foreach (var c in _ControllersA)
                c.SetConnectionStatus(isOffline, state);
        }

        private void StartTitlebarChanges()
        {
            _TitlebarChanges.Clear();
        }

        private void ShowTitlebarChanges()
        {
            _View.ShowTitlebarChanges(_TitlebarChanges);
        }

        void IMenuActionListener.OnMainMenuItemClicked(string menuItemID)
        {
            OnMainMenuItemClicked(menuItemID);
        }

        void IMenuActionListener.OnCloseClicked()
        {
            OnCloseClicked();
        }

        void IListAndCardActionListener.OnRefreshFinished()
        {
            ReloadHome(true);
        }

        private void OnConnectionDisplayedStateChanged(ConnDisplayedState state)
        {
            DisplayConnectionState(state);
        }

        /// <summary>
        /// In automatic online/offline mode, coming back online on its own with offline changes not
        /// yet synchronized starts background sync at once. Reconnects started by the user are
        /// skipped.
        /// </summary>
        private void OnConnectionStateChanged(bool online, bool isReconnectingByUserInProgress)
        {
            if (online && !isReconnectingByUserInProgress && ConnectionStateManager.Inst.IsAutoOnlineOfflineMode && ConnectionStateManager.Inst.OfflineChangeStatus != OfflineChangeLogStatus.Synchronized)
            {
                BackgroundSynchronizer.Instance.StartNow();
            }
        }

        PageActionStarter IListAndCardActionListener.CreatePageActionStarter()
        {
            return CreatePageActionStarter();
        }

        PageActionStarter IHomeActionListener.CreatePageActionStarter()
        {
            return CreatePageActionStarter();
        }

        PageActionStarter ISynchActionListener.CreatePageActionStarter()
        {
            return CreatePageActionStarter();
        }

        /// <summary>
        /// Despite the name this creates nothing; every caller gets the one starter built in the
        /// constructor.
        /// </summary>
        private PageActionStarter CreatePageActionStarter()
        {
            return _PageActionStarter;
        }

        void IListAndCardActionListener.OnPageActionProcessed(PageActionProcessingResult res)
        {
        }

        /// <summary>
        /// Applies a page action processing result to the controllers. Focus changes are buffered
        /// for the whole run, so controllers receive them through Update, Replace or Add, or at the
        /// end through HandleNotHandledFocusChanges. Existing pages are closed and updated before
        /// new ones are added, and scrolling, quick actions and selection are settled after that.
        /// </summary>
        void IPageActionProcessingEvents.OnPageActionProcessed(PageActionProcessingResult res)
        {
            LogPageInfos(res.AllPageInfos);

            SignToCollectFocusChange(true);

            var isRestore = res.ActionTypeInfo.Type == PageActionType.Restore;
            try
            {
                // Not during a restore: closing a page whose hidden parent is left alone would
                // leave a hidden page with no visible page, so the parent is marked closed too.
                if (!isRestore)
                {
                    SetModificationTypeToClosedOfNotVisibleParentPageIfNeeded(res.AllPageInfos);
                }

                CalculateFocusesByPageActionProcessing(res, isRestore);

                // Runs right to left, so later steps see the list after removals; its closed
                // positions drive the scrolling step below.
                var closedIndicesA = CloseAndUpdateProcessedPages(res);

                // Starts the left-to-right add chain at slot 0; FinishPageProcessing runs at the
                // end of that chain.
                AddAndFinishProcessedPages(res, 0, isRestore);

                ScrollToLastUsedListItemA(closedIndicesA, res.AllPageInfos);

                RecalculateListQuickActionsIfNeeded(res.AllPageInfos);

                HandleNotHandledFocusChanges(res.AllPageInfos);

                SelectPageByPageActionProcessing(isRestore);

                HandleRFIDProcessingFinished(res.ActionTypeInfo.Type, res.AllPageInfos, res.Ex != null);

                // A restored full screen mode is applied only after the pages exist and the
                // selection is made, because it reads the visible layout.
                if (isRestore)
                {
                    var fullScreenPageIndex = ((PageActionTypeInfoParamRestore)res.ActionTypeInfo.Parameter).AppState.Pages
                        .FullScreenPageIndexV;
                    if (fullScreenPageIndex.HasValue)
                    {
                        ChangePageViewModeToFullScreenSync(fullScreenPageIndex.Value);
                    }
                }
            }
            catch (StateRestoringException)
            {
                SetFocusToHome();
            }
            catch (Exception ex)
            {
                Trace.LogError(ex);

                // Other failures are logged and shown; during a restore, home is selected first.
                if (isRestore)
                {
                    SetFocusToHome();
                }

                ErrorHelper.ShowError(ex, null);
            }
            finally
            {
                // Buffering ends and the initial pages count as shown even after a failure, so
                // scans and keys are no longer ignored.
                SignToCollectFocusChange(false);

                _IsInitialPagesDisplayed = true;
            }
        }

        /// <summary>
        /// Toolbars close before processing starts so none stays open over a page that may change.
        /// </summary>
        void IPageActionProcessingEvents.OnPageActionProcessingStarted()
        {
            foreach (var ctrl in _ControllersA.Where(c => c is ListAndCardControllerBase).Cast<ListAndCardControllerBase>())
            {
                ctrl.CloseToolbarIfOpened();
            }
        }

        /// <summary>
        /// Delivers buffered focus changes that no Update, Replace or Add consumed. Each goes to
        /// the controller at the index of the last page info in its slot.
        /// </summary>
        private void HandleNotHandledFocusChanges(IList<IList<PageInfo>> allPageInfos)
        {
            foreach (var focusInfo in _ChangedFocusInfosByPageIndexA.Values.Where(fci => !fci.IsHandledByController))
            {
                var notModifiedPageInfo = allPageInfos[focusInfo.PageIndex].Last();
                _ControllersA[notModifiedPageInfo.Index].HandleFocusChange(focusInfo);
            }
        }

        /// <summary>
        /// Scans from slot 2 for the first page marked closed whose parent slot is hidden, marks
        /// that parent closed and stops. Example: slots [Home, List, hidden Card, closed List] mark
        /// slot 2 closed. Only the first such pair is changed, and slots 0 and 1 are never checked
        /// as closed children.
        /// </summary>
        private void SetModificationTypeToClosedOfNotVisibleParentPageIfNeeded(IList<IList<PageInfo>> allPageInfos)
        {
            for (var i = 2; i < allPageInfos.Count; i++)
            {
                if (allPageInfos[i].Last().ModificationType == PageModificationType.Closed)
                {
                    var parentPageInfo = allPageInfos[i - 1].Last();
                    if (!parentPageInfo.IsVisible)
                    {
                        parentPageInfo.SetModificationTypeToClosed();
                        Trace.LogInfo("[::] Hidden page modified to closed " + parentPageInfo.Index);
                        LogPageInfos(allPageInfos);
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// After a restore, the leftmost visible page saved in the focus state is selected with
        /// force, by code and with focus handled. Otherwise a page is selected only when its
        /// buffered selection change is set and asks for scrolling.
        /// </summary>
        private void SelectPageByPageActionProcessing(bool isRestore)
        {
            var selectedIndexA = _FocusManager.GetSelectedIndexA();

            if (!selectedIndexA.HasValue)
            {
                return;
            }

            FocusChangeInfo focusInfo;
            if (isRestore)
            {
                int rightmostIndexA, leftmostIndexA;
                _FocusManager.GetVisibleIndices(out rightmostIndexA, out leftmostIndexA);

                SelectPageA(leftmostIndexA, true, true, true);
            }
            else if (_ChangedFocusInfosByPageIndexA.TryGetValue(selectedIndexA.Value, out focusInfo))
            {
                if (focusInfo.SelectionChangeInfo != null && focusInfo.SelectionChangeInfo.Set && focusInfo.SelectionChangeInfo.ScrollNeeded)
                {
                    SelectPageA(selectedIndexA.Value, true, true, true);
                }
            }
        }

        private void SetFocusToHome()
        {
            SelectPageA(0, false);
        }

        /// <summary>
        /// During a restore the saved focus state is loaded first, so the result is processed on
        /// top of it. Of the result items, only barcode focus requests are passed on.
        /// </summary>
        private void CalculateFocusesByPageActionProcessing(PageActionProcessingResult processingRes, bool restore)
        {
            if (restore)
            {
                _FocusManager.SetState(((PageActionTypeInfoParamRestore)processingRes.ActionTypeInfo.Parameter).AppState.Pages.FocusState);
            }

            _FocusManager.ProcessPageActionProcessingResult(processingRes.ActionTypeInfo, processingRes.AllPageInfos,
                processingRes.Result.Items.Where(ri => ri is BarcodeFocusToSetResultItem).Cast<BarcodeFocusToSetResultItem>().ToList(),
                processingRes.UpdatedListFocuses, _View.VisiblePagesCount);
        }

        /// <summary>
        /// Takes the first closed slot and the position before it. If the controller there is now
        /// the last one, is a list and was not modified, its quick actions are computed again.
        /// Later closed slots are not looked at.
        /// </summary>
        private void RecalculateListQuickActionsIfNeeded(IList<IList<PageInfo>> allPageInfos)
        {
            for (var i = 1; i < allPageInfos.Count; i++)
            {
                if (allPageInfos[i].Last().ModificationType == PageModificationType.Closed)
                {
                    var prevVisibleIndexA = GetVisibleIndexBeforeA(i);
                    if (_ControllersA.Last() == _ControllersA[prevVisibleIndexA] && _ControllersA[prevVisibleIndexA] is ListController && allPageInfos[prevVisibleIndexA].Last().ModificationType == PageModificationType.NotModified)
                    {
                        ((ListController) _ControllersA[prevVisibleIndexA]).RecalculateQuickActions();
                    }
                    break;
                }
            }
        }

        /// <summary>
        /// Only for RFID scans: the first open RFID list page left of any closed slot is told that
        /// processing ended, with the error flag.
        /// </summary>
        private void HandleRFIDProcessingFinished(PageActionType type, IList<IList<PageInfo>> allPageInfos, bool isError)
        {
            if (type != PageActionType.RFIDScanning)
                return;

            for (var i = 1; i < allPageInfos.Count; i++)
            {
                var pageInfo = allPageInfos[i].Last();
                if (pageInfo.ModificationType == PageModificationType.Closed)
                    break;

                if (pageInfo is ListPageInfo && ((ListPageInfo) pageInfo).Page.IsRFIDPage)
                {
                    ((ListController)_ControllersA[pageInfo.Index]).OnRFIDDataProcessingFinished(isError);
                    break;
                }
            }
        }

        /// <summary>
        /// Last page info of each slot up to, not including, the first slot marked closed; empty
        /// for a null list.
        /// </summary>
        private static IList<PageInfo> GetOpenedPageInfos(IList<IList<PageInfo>> allPageInfos)
        {
            var ret = new List<PageInfo>();
            if (allPageInfos == null)
                return ret;
            foreach (var pageInfos in allPageInfos)
            {
                var pageInfo = pageInfos.Last();
                if (pageInfo.ModificationType == PageModificationType.Closed)
                {
                    return ret;
                }

                ret.Add(pageInfo);
            }
            return ret;
        }

        /// <summary>
        /// Writes one trace line per open slot with its kind, page, tag, item count or card id and
        /// first line, modification type and visibility.
        /// </summary>
        private static void LogPageInfos(IList<IList<PageInfo>> allPageInfos)
        {
            Trace.LogInfo("[::] Page infos:");

            var openedPageInfos = GetOpenedPageInfos(allPageInfos);

            for (var i = 0; i < openedPageInfos.Count; i++)
            {
                var pageInfo = openedPageInfos[i];

                if (pageInfo.ModificationType == PageModificationType.Closed)
                    return;

                if (pageInfo is SyncPageInfo)
                {
                    Trace.LogInfo("[::]  {0}. Sync", i.ToString());
                }
                else  if (pageInfo is ListPageInfo)
                {
                    var listPageInfo = (ListPageInfo)pageInfo;
                    Trace.LogInfo("[::]  {0}. List: page = {1}, tag = {2}, items = {3}, state = {4}, visible = {5}",
                        i.ToString(), listPageInfo.Page.Name, listPageInfo.TagName, listPageInfo.ListItems == null ? "null" : listPageInfo.ListItems.Count.ToString(), pageInfo.ModificationType.ToString(), pageInfo.IsVisible.ToString());
                }
                else if (pageInfo is CardPageInfo)
                {
                    var cardPageInfo = (CardPageInfo)pageInfo;
                    Trace.LogInfo("[::]  {0}. Card: page = {1}, tag = {2}, {3}first line = '{4}', state = {5}, visible = {6}",
                        i.ToString(), cardPageInfo.Card.Page.Name, cardPageInfo.TagName, cardPageInfo.Card.OfflineCardId == null ?
                        string.Empty : string.Format("card Id = {0}, ", cardPageInfo.Card.OfflineCardId.Value.ToString()), cardPageInfo.Card.FirstLine, pageInfo.ModificationType.ToString(), pageInfo.IsVisible.ToString());
                }
            }
        }

        /// <summary>
        /// Walks the slots from last to 1, so home is never closed here. Only slots with a single
        /// page info, or whose last info is closed, are handled; others are left to
        /// AddAndFinishProcessedPages. Going right to left keeps each index valid while later
        /// controllers are removed. Returns the closed positions in descending order, or null when
        /// there are no page infos.
        /// </summary>
        private List<int> CloseAndUpdateProcessedPages(PageActionProcessingResult processingRes)
        {
            if (processingRes.AllPageInfos == null)
                return null;

            var closedIndicesA = new List<int>();

            for (var iA = processingRes.AllPageInfos.Count - 1; iA >= 1; iA--)
            {
                var pageInfos = processingRes.AllPageInfos[iA];
                var pageInfo = pageInfos.Last();

                if (pageInfos.Count == 1 || pageInfo.ModificationType == PageModificationType.Closed)
                {
                    if (pageInfo.ModificationType == PageModificationType.Modified)
                    {
                        // A modified page with any closed slot to its left has lost its parent, so
                        // it is closed too.
                        if (processingRes.AllPageInfos.Take(iA).Any(pis => pis.Last().ModificationType == PageModificationType.Closed))
                        {
                            ClosePageA(iA, true);
                            closedIndicesA.Add(iA);
                        }
                        else if (pageInfo is ListPageInfo)
                        {
                            var listController = (ListController)_ControllersA[iA];
                            var listPageInfo = (ListPageInfo) pageInfo;

                            PageActionTypeInfoParamListRefresh listRefreshItem = null;
                            // The refresh parameters are passed only when this list is the one the
                            // RefreshList action was started on.
                            if (processingRes.ActionTypeInfo.Type == PageActionType.RefreshList && processingRes.ActionTypeInfo.Parameter != null && processingRes.ActionTypeInfo.Parameter is PageActionTypeInfoParamListRefresh && listPageInfo == processingRes.ActionTypeInfo.PageInfo)
                            {
                                listRefreshItem = (PageActionTypeInfoParamListRefresh)processingRes.ActionTypeInfo.Parameter;
                            }

                            FocusChangeInfo focusChangeInfo;
                            // Any buffered focus change for this list goes into Update, which
                            // consumes it, so it is marked handled.
                            _ChangedFocusInfosByPageIndexA.TryGetValue(listPageInfo.Index, out focusChangeInfo);
                            listController.Update(listPageInfo, listRefreshItem, _FocusManager.GetListFocusInfoA(listPageInfo.Index), focusChangeInfo);

                            SignFocusInfoToHandled(listPageInfo);
                        }
                        else if (pageInfo is CardPageInfo)
                        {
                            var cardController = (CardController)_ControllersA[iA];
                            var cardPageInfo = (CardPageInfo)pageInfo;
                            UpdateCard(cardController, cardPageInfo, processingRes.ActionTypeInfo, processingRes.Result, processingRes.Ex);
                        }
                    }
                    else if (pageInfo.ModificationType == PageModificationType.Closed)
                    {
                        // Closed slots close without their hidden predecessor, since that slot is
                        // processed on its own.
                        ClosePageA(iA, true, false);
                        closedIndicesA.Add(iA);
                    }
                }
            }

            return closedIndicesA;
        }

        /// <summary>
        /// Handles slot i and then slot i + 1 through the finished continuation, so an add that
        /// waits for a callback holds back the rest. Past the last slot, or with no page infos at
        /// all, FinishPageProcessing runs once.
        /// </summary>
        private void AddAndFinishProcessedPages(PageActionProcessingResult processingRes, int i, bool isRestore)
        {
            if (processingRes.AllPageInfos == null || i > processingRes.AllPageInfos.Count - 1)
            {
                FinishPageProcessing(processingRes.Ex, processingRes.AllPageInfos, processingRes.Result, isRestore);
                return;
            }

            var pageInfos = processingRes.AllPageInfos[i];
            Action finished = () => AddAndFinishProcessedPages(processingRes, i + 1, isRestore);


            // A slot with one page info is added only when it is marked Added.
            if (pageInfos.Count == 1)
            {
                if (pageInfos[0].ModificationType != PageModificationType.Added)
                {
                    finished();
                }
                else
                {
                    AddProcessedPage(pageInfos[0], processingRes, isRestore, finished);
                }
                return;
            }

            var currentPageInfo = pageInfos.Last();
            if (currentPageInfo.ModificationType != PageModificationType.Added)
            {
                finished();
                return;
            }

            // A synchronization page is always rebuilt: whatever stands at position i is closed
            // first.
            if (currentPageInfo is SyncPageInfo)
            {
                ClosePageA(i, true);
                AddProcessedPage(currentPageInfo, processingRes, isRestore, finished);
                return;
            }

            var currentLACPageInfo  = (ListAndCardPageInfo)pageInfos.Last();
            var nextLACPageInfo = i + 1 < processingRes.AllPageInfos.Count && processingRes.AllPageInfos[i+1].Last() is ListAndCardPageInfo
                    ? (ListAndCardPageInfo)processingRes.AllPageInfos[i + 1].Last()
                    : null;
            // An existing controller may be reused when the page appeared, or when it is hidden
            // and the page to its right is added and appeared.
            var nextPageInfoHandled = nextLACPageInfo != null && nextLACPageInfo.ModificationType == PageModificationType.Added && nextLACPageInfo.IsAppeared;
            if (currentLACPageInfo.IsAppeared || (!currentLACPageInfo.IsVisible && nextPageInfoHandled))
            {
                if (_ControllersA.Count > i)
                {
                    // Same list type: the list is replaced only when the tag changed; with the
                    // same tag it is kept as it is.
                    if (_ControllersA[i] is ListController && currentLACPageInfo is ListPageInfo)
                    {
                        var listController = (ListController)_ControllersA[i];
                        var listPageInfo = (ListPageInfo) currentLACPageInfo;
                        if (listController.TagName != currentLACPageInfo.TagName)
                        {
                            var parentActionToolbarItems = GetParentActionToolbarsItems(listPageInfo);

                            listController.Replace(listPageInfo
                                , GetParentCardsA(i, listPageInfo.HierarchyItem).FirstOrDefault()
                                , _FocusManager.GetListFocusInfoA(listPageInfo.Index)
                                , parentActionToolbarItems);

                            SignFocusInfoToHandled(listPageInfo);
                        }

                        finished();
                        return;
                    }

                    // Same card type and same visibility: updated in place when the tag matches
                    // and the card was not just created, replaced otherwise. A change in
                    // visibility falls through to close-and-add.
                    if (_ControllersA[i] is CardController && currentLACPageInfo is CardPageInfo)
                    {
                        var cardController = (CardController)_ControllersA[i];
                        var cardPageInfo = (CardPageInfo)currentLACPageInfo;
                        if (cardController.IsVisible == cardPageInfo.IsVisible)
                        {
                            if (cardController.TagName == currentLACPageInfo.TagName && (!cardPageInfo.JustCreated))
                            {
                                UpdateCard(cardController, cardPageInfo, processingRes.ActionTypeInfo, processingRes.Result, processingRes.Ex);
                            }
                            else
                            {
                                ReplaceCard(cardController, cardPageInfo, processingRes);
                            }

                            finished();
                            return;
                        }
                    }
                }
            }

            // In all other cases the controllers from i on are closed, without the hidden
            // predecessor, and a new one is added.
            ClosePageA(i, true, false);
            AddProcessedPage(currentLACPageInfo, processingRes, isRestore, finished);
        }

        /// <summary>
        /// Runs once at the end of the add chain. It shows quick actions, toasts and sound, stops
        /// at an exception after handling it, and otherwise updates unread states, shows message
        /// boxes one by one and then runs the first action item.
        /// </summary>
        private void FinishPageProcessing(Exception ex, IList<IList<PageInfo>> allPageInfos, PageActionResult res, bool isRestore)
        {
            if (allPageInfos != null)
            {
                for (var i = 1; i < allPageInfos.Count; i++)
                {
                    var pageInfo = allPageInfos[i].Last();
                    // A list followed by an open card shows or hides its quick actions for that
                    // card.
                    if (pageInfo is ListPageInfo && pageInfo.ModificationType != PageModificationType.Closed && allPageInfos.Count > (i + 1) && allPageInfos[i + 1].Last() is CardPageInfo && allPageInfos[i + 1].Last().ModificationType != PageModificationType.Closed)
                    {
                        var cardPageInfo = (CardPageInfo) allPageInfos[i + 1].Last();
                        ((ListController) _ControllersA[i]).ShowHideQuickActions(cardPageInfo.Card);
                    }
                }
            }

            // Toasts apply when they have no card, their card is visible, or they are flagged to
            // apply to a hidden card. On WinMobile the first forced toast ends the loop.
            foreach (var toastMessage in res.ToastMessages.Where(t => t.CardPageInfo == null || t.CardPageInfo.IsVisible || (t.CardPageInfo.IsVisible == false && t.ApplyIfCardNotVisible)))
            {
                if (toastMessage.ForceToShow)
                {
                    MNPlatform.Inst.ToastHelper.ShowWithForce(toastMessage.Text);
                    if (MNPlatform.Inst.PlatformType == MNPlatformType.WinMobile)
                    {
                        break;
                    }
                }
                else
                {
                    MNPlatform.Inst.ToastHelper.Show(toastMessage.Text);
                }
            }

            // The first sound item that passes the same visibility test decides between the
            // success and error sounds; whether one was found is passed to the error handlers
            // below.
            var soundNotification = res.Items.Where(i => i is SoundNotificationResultItem &&(i.CardPageInfo == null || i.CardPageInfo.IsVisible || (i.CardPageInfo.IsVisible == false && i.ApplyIfCardNotVisible))).FirstOrDefault() as SoundNotificationResultItem;
            if (soundNotification != null)
            {
                Utilities.PlaySound(soundNotification.IsSuccess ? SoundType.Success : SoundType.Error);
            }


            // An exception ends processing here. A card modification that was already handled and
            // offline logic errors handled by the executor stop quietly. An unreachable favorite
            // shows an error and then removes and saves the favorite.
            if (ex != null)
            {
                if (ex is CardModifiedException && ((CardModifiedException)ex).Handled)
                {
                    return;
                }

                if (OfflineLogicExecutor.HandleOfflineLogicError(ex, soundNotification == null))
                {
                    return;
                }

                if (ex is FavoriteCardNoReachableException)
                {
                    MNPlatform.Inst.MessageBoxHelper.ShowError(Strings.ERROR_FAVORITE_NOT_REACHABLE, () =>
                    {
                        SessionManager.Instance.FavoritesManager.Remove(((FavoriteCardNoReachableException)ex).Id);
                        SessionManager.Instance.FavoritesManager.Save();
                    });
                    return;
                }

                // A synchronization reopening error is first reverted on the synchronization page
                // at position 1 and then shown like any other error.
                if (ex is SynchronizationReopeningException)
                {
                    ((SynchronizationController) _ControllersA[1]).HandleReopeningRevert((SynchronizationReopeningException) ex);
                }

                ErrorHelper.ShowError(ex, false, null, null, soundNotification == null);
                return;
            }

            HandleUnreadStateChangesOfPageProcessing(allPageInfos, isRestore);

            // Message boxes for visible cards are shown one after another; the action item is
            // taken only after the last one closes.
            ShowPageActionResultMessageBoxes(res.MessagesBoxes.Where(msg => msg.CardPageInfo.IsVisible).ToList(), 0, () =>
            {
                // Only the first action item that passes the visibility test runs; it is skipped
                // while a modal dialog is showing.
                var actionItem = res.Items.FirstOrDefault(i => i.IsAction && (i.CardPageInfo.IsVisible || (i.CardPageInfo.IsVisible == false && i.ApplyIfCardNotVisible)));

                if (actionItem == null)
                {
                    return;
                }

                if (!MNPlatform.Inst.ModalDialogHandler.IsModalDialogShowing)
                {
                    var fileToDisplay = actionItem as FileToDisplayResultItem;
                    if (fileToDisplay != null)
                    {
                        var fileToDisplayResultItem = fileToDisplay;
                        // A generated file is offered for sending when its card page has email
                        // fields and the platform is not Portal; in that case a menu lets the user
                        // choose between viewing and sending.
                        var isSharable = fileToDisplayResultItem.IsGeneratedBLOB && fileToDisplayResultItem.CardPageInfo.Card.Page.GetEmailFields().Count > 0 && MNPlatform.Inst.PlatformType != MNPlatformType.Portal;
                        // Collects the visible values of the card's email fields as recipients,
                        // then opens the file by type: PDF, Excel, HTML or picture viewer, or a
                        // new email with the file attached.
                        Action<FileToDisplayType> action = type =>
                        {
                            var emailFields = new List<string>();
                            foreach (var field in fileToDisplayResultItem.CardPageInfo.Card.Page.GetEmailFields())
                            {
                                var cardItem = fileToDisplayResultItem.CardPageInfo.Card.GetCardItemByField(field);
                                emailFields.Add(cardItem.GetVisibleValue());
                            }

                            switch (type)
                            {
                                case FileToDisplayType.Pdf:
                                    MNPlatform.Inst.ExtraActionHelper.ShowPdfOrExcel(fileToDisplayResultItem.Path, true, fileToDisplayResultItem.IsGenerated, fileToDisplayResultItem.IsCacheable, fileToDisplayResultItem.CardPageInfo.Title, emailFields);
                                    break;
                                case FileToDisplayType.Excel:
                                    MNPlatform.Inst.ExtraActionHelper.ShowPdfOrExcel(fileToDisplayResultItem.Path, false, fileToDisplayResultItem.IsGenerated, fileToDisplayResultItem.IsCacheable, fileToDisplayResultItem.CardPageInfo.Title, emailFields);
                                    break;
                                case FileToDisplayType.Html:
                                    MNPlatform.Inst.ExtraActionHelper.ShowHtml(fileToDisplayResultItem.Path, fileToDisplayResultItem.IsGenerated, fileToDisplayResultItem.CardPageInfo.Title, emailFields);
                                    break;
                                case FileToDisplayType.Picture:
                                    MNPlatform.Inst.ExtraActionHelper.DisplayPicture(fileToDisplayResultItem.Title, fileToDisplayResultItem.Path, fileToDisplayResultItem.IsGenerated, fileToDisplayResultItem.IsCacheable, fileToDisplayResultItem.CardPageInfo.Title, emailFields);
                                    break;
                                case FileToDisplayType.Send:
                                    MNPlatform.Inst.ExtraActionHelper.SendEmailWithAttachment(emailFields, fileToDisplayResultItem.CardPageInfo.Title, fileToDisplayResultItem.Path, fileToDisplayResultItem.IsCacheable);
                                    break;
                            }
                        };

                        if (!isSharable)
                        {
                            action(fileToDisplay.Type);
                        }
                        else
                        {
                            List<MNMenuItem> items = new List<MNMenuItem>();
                            items.Add(new MNMenuItem("MENU_ID_PREFIX_BLOB_DOWNLOAD_VIEW", Strings.MENU_VIEW));
                            items.Add(new MNMenuItem("MENU_ID_PREFIX_BLOB_SEND", Strings.SEND_EMAIL_TOOLBAR_BTN));
                            MNPlatform.Inst.ModalMenuHandler.Show(items, id =>
                            {
                                if ("MENU_ID_PREFIX_BLOB_SEND" == id)
                                {
                                    action(FileToDisplayType.Send);
                                }
                                else
                                {
                                    action(fileToDisplay.Type);
                                }

                            }, _ControllersA[fileToDisplay.CardPageInfo.Index], fileToDisplay.Rect);
                        }
                    }
                    else
                    {
                        var fileToUpload = actionItem as FileToUploadResultItem;
                        if (fileToUpload != null)
                        {
                            // The upload goes to the card at the item's position, unless that card
                            // was closed, after a GPS position is taken when the field asks for
                            // one.
                            if (fileToUpload.CardPageInfo.ModificationType != PageModificationType.Closed)
                            {
                                Action<GPSTrackingPosition> startUpload = a => ((CardController) _ControllersA[fileToUpload.CardPageInfo.Index]).UploadBlob(fileToUpload.Field, fileToUpload.ByCamera, a);
                                GPSPositionHandler.HandleGPSRecordIfNeeded(fileToUpload.Field.RecordGPS, startUpload);
                            }
                        }
                        else
                        {
                            var fileToSave = actionItem as FileToSaveResultItem;
                            if (fileToSave != null)
                            {
                                // Saves the content through the card at the item's position unless
                                // that card was closed.
                                if (fileToSave.CardPageInfo.ModificationType != PageModificationType.Closed)
                                {
                                    ((CardController) _ControllersA[fileToSave.CardPageInfo.Index]).SaveBlob(fileToSave.Content, fileToSave.Name, fileToSave.ButtonRect);
                                }
                            }
                            else
                            {
                                var labelFieldPictureToDisplay = actionItem as ZplPrintingResultItem;
                                if (labelFieldPictureToDisplay != null)
                                {
                                    if (labelFieldPictureToDisplay.CardPageInfo.ModificationType != PageModificationType.Closed)
                                    {
                                        // The remember id ties the printer choice to this page and
                                        // field. PrepareToPrint calls printReport with the printer
                                        // and quantity to use.
                                        string rememberId = DontAskOrRememberHelper.MakeSettingsId(DontAskOrRememberHelper.Id.FunctionButton, labelFieldPictureToDisplay.CardPageInfo.Page, labelFieldPictureToDisplay.Field);
                                        Action<string, int> printReport = (printerName, printQuantity) =>
                                        {

                                            // Printing runs on a background worker. When the error
                                            // message contains the template-not-supported text,
                                            // the remembered setting is set to false before the
                                            // error is shown.
                                            BackgroundWorkHelper.BackgroundWorkStarter.Start(_View, p =>
                                            {
                                                p.ProgressMessage = Strings.PLEASE_WAIT;
                                                SessionManager.Instance.PrinterManager.Print(labelFieldPictureToDisplay.Path, printerName, printQuantity);
                                            }, exPr =>
                                            {
                                                if (exPr != null)
                                                {
                                                    Trace.LogError(exPr);
                                                    if (exPr.Message.Contains(Strings.PRINT_TEMPLATE_NOT_SUPPORTED))
                                                    {
                                                        SessionManager.Instance.SettingsByLogin.SaveSetting(rememberId, false);
                                                    }

                                                    ErrorHelper.ShowError(exPr, null);
                                                }
                                            });
                                        };

                                        SessionManager.Instance.PrinterManager.PrepareToPrint(rememberId, null, printReport);
                                    }
                                }
                                else
                                {
                                    // Starts editing the workflow field on the card, unless that
                                    // card was closed.
                                    var fceEditField = actionItem as FCEditFieldResultItem;
                                    if (fceEditField != null)
                                    {
                                        if (fceEditField.CardPageInfo.ModificationType == PageModificationType.Closed)
                                        {
                                            return;
                                        }

                                        ((CardController)_ControllersA[fceEditField.CardPageInfo.Index]).ExecuteFCEdit(fceEditField.CardPageInfo.Card, fceEditField.Field);
                                    }
                                    else
                                    {
                                        var fcMsgBoxResult = actionItem as FCMessageBoxResultItem;
                                        if (fcMsgBoxResult != null)
                                        {
                                            if (fcMsgBoxResult.CardPageInfo.ModificationType == PageModificationType.Closed)
                                            {
                                                return;
                                            }

                                            // Shows the field control message box. The clicked
                                            // button is mapped to its type and then to its id, and
                                            // both ids are reported back to the card.
                                            MNPlatform.Inst.MessageBoxHelper.ShowQuestionWithButtons(FieldsControlParser.GetMessageBoxId(fcMsgBoxResult.FCMsgBox), fcMsgBoxResult.FCMsgBox.Caption, fcMsgBoxResult.FCMsgBox.Text, fcMsgBoxResult.Buttons.ToArray(), (buttonIndex, selected) =>
                                            {
                                                var buttonType = PageActionFieldControl.GetButtonType(fcMsgBoxResult.Buttons[buttonIndex]);
                                                ((CardController) _ControllersA[fcMsgBoxResult.CardPageInfo.Index]).OnCardItemEditedByFCMessageBox(FieldsControlParser.GetMessageBoxId(fcMsgBoxResult.FCMsgBox), FieldsControlParser.GetMessageBoxButtonId(buttonType));
                                            });
                                        }
                                        else
                                        {
                                            // A lookup editor for a hidden card is shown by the
                                            // list directly left of it; otherwise the card shows
                                            // it. For a closed card it is skipped unless it
                                            // applies to hidden cards.
                                            var lookupList = actionItem as LookupListResultItem;
                                            if (lookupList != null)
                                            {
                                                var cpi = lookupList.CardPageInfo;
                                                if (cpi.ModificationType == PageModificationType.Closed && !lookupList.ApplyIfCardNotVisible)
                                                {
                                                    return;
                                                }

                                                if (lookupList.ApplyIfCardNotVisible)
                                                {
                                                    ((ListController)_ControllersA[cpi.Index - 1]).ShowLookupListEditor(lookupList);
                                                }
                                                else
                                                {
                                                    ((CardController)_ControllersA[cpi.Index]).ShowLookupListEditor(lookupList);
                                                }
                                            }

                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            });
        }

        /// <summary>
        /// Shows the message boxes in order, each from the close callback of the one before, and
        /// calls finished after the last. An empty list calls finished at once.
        /// </summary>
        private static void ShowPageActionResultMessageBoxes(IList<MessageBoxResultItem> msgBoxes, int msgBoxIndex, Action finished)
        {
            if (msgBoxIndex > msgBoxes.Count - 1)
            {
                finished();
                return;
            }

            MNPlatform.Inst.MessageBoxHelper.Show(msgBoxes[msgBoxIndex].Title, msgBoxes[msgBoxIndex].Text, () => ShowPageActionResultMessageBoxes(msgBoxes, msgBoxIndex + 1, finished));
        }

        /// <summary>
        /// Updates a card in place. A card reload picks an update type with or without a toolbar
        /// reset, and the card gets the fields whose files were deleted and the files uploaded for
        /// it. A field the workflow wants edited is added as an action item, which
        /// FinishPageProcessing can still run because it runs after this.
        /// </summary>
        private void UpdateCard(CardController cardController, CardPageInfo cardPageInfo, PageActionTypeInfo actionTypeInfo, PageActionResult res, Exception ex)
        {
            var processType = CardControllerUpdateType.Update;
            if (actionTypeInfo.Type == PageActionType.ReloadCard)
            {
                processType = ((PageActionTypeInfoParamCardReload)actionTypeInfo.Parameter).IsToolbarResetNeeded
                    ? CardControllerUpdateType.UpdateWithToolbar
                    : CardControllerUpdateType.UpdateReload;
            }

            cardController.Update(cardPageInfo, processType, res.GetTypedItemsToCardPageInfo<DeletedFileResultItem>(cardPageInfo).Select(df => df.Field).ToList(), res.GetTypedItemsToCardPageInfo<UploadedFileResultItem>(cardPageInfo), ex != null, cardPageInfo.IsUpdateStartedOnThisCard, _FocusManager.GetCardFocusInfoA(cardPageInfo.Index));

            SignFocusInfoToHandled(cardPageInfo);

            if (cardPageInfo.FieldToEditByWorkflow != null)
            {
                res.Items.Add(new FCEditFieldResultItem(cardPageInfo, cardPageInfo.FieldToEditByWorkflow));
            }
        }

        /// <summary>
        /// Marks the buffered focus change for this page as consumed, so
        /// HandleNotHandledFocusChanges does not deliver it again.
        /// </summary>
        private void SignFocusInfoToHandled(PageInfo pageInfo)
        {
            FocusChangeInfo focusInfo;
            if (_ChangedFocusInfosByPageIndexA.TryGetValue(pageInfo.Index, out focusInfo))
            {
                focusInfo.IsHandledByController = true;
            }
        }

        /// <summary>
        /// Creates and adds the controller for one page info, then calls finished. Lists return
        /// early because AddListPage calls finished itself, possibly after the item count check.
        /// </summary>
        private void AddProcessedPage(PageInfo currentPageInfo, PageActionProcessingResult processingRes, bool isRestore, Action finished)
        {
            if (currentPageInfo is HomePageInfo)
            {
                var homeController = new HomeController(MNPlatform.Inst.ViewFactory.CreateHomeView(), this, (HomePageInfo)currentPageInfo, _FocusManager.GetHomeFocusInfo(), _FocusManager);
                AddPage(homeController);
            }
            else if (currentPageInfo is ListPageInfo)
            {
                var listPageInfo = (ListPageInfo)currentPageInfo;
                // A list with a hierarchy item takes its parent card from the last info of the
                // slot to its left, and its tag is built from that card's item for the hierarchy
                // field; a list without one is tagged by page.
                var parentCard = listPageInfo.HierarchyItem == null ? null : ((CardPageInfo) processingRes.AllPageInfos[currentPageInfo.Index - 1].Last()).Card;
                listPageInfo.TagName = listPageInfo.HierarchyItem == null ? TagNameHelper.GetListTagNameByPage(listPageInfo.Page) : TagNameHelper.GetListTagNameByPageAndCardItem(listPageInfo.Page, parentCard, parentCard.GetCardItemByField(listPageInfo.HierarchyItem.FieldName));
                var parentActionToolbarItems = GetParentActionToolbarsItems(listPageInfo);
                var listController = new ListController(MNPlatform.Inst.ViewFactory.CreateListView(currentPageInfo.Index), _View, listPageInfo, parentCard, _FocusManager.GetListFocusInfoA(listPageInfo.Index), parentActionToolbarItems, this, _FocusManager);
                // The item count limit is checked only for editable lists and not during a
                // restore.
                AddListPage(listController, ! listPageInfo.ReadOnly && !isRestore, finished);

                SignFocusInfoToHandled(listPageInfo);
                return;
            }
            else if (currentPageInfo is CardPageInfo)
            {
                var cardPageInfo = (CardPageInfo)currentPageInfo;
                ICardView cardView;
                // A hidden card gets a DummyCardView instead of a real view; AddPage gives it no
                // page in the view.
                if (!cardPageInfo.IsVisible)
                {
                    var dummyView = new DummyCardView();
                    cardView = dummyView;
                }
                else
                {
                    cardView = MNPlatform.Inst.ViewFactory.CreateCardView(currentPageInfo.Index);
                }

                // A card for a failed synchronization gets the synchronization controller at
                // position 1.
                var cardController = new CardController(cardView, _Frame, _View, cardPageInfo, _FocusManager.GetCardFocusInfoA(cardPageInfo.Index), this, _FocusManager,
                    cardPageInfo.Type == CardControllerType.SyncFailed ? (SynchronizationController)_ControllersA[1] : null);
                AddPage(cardController);

                SignFocusInfoToHandled(cardPageInfo);
            }
            else if (currentPageInfo is SyncPageInfo)
            {
                var syncPageInfo = (SyncPageInfo)currentPageInfo;
                var synchronizationController = new SynchronizationController(MNPlatform.Inst.ViewFactory.CreateSynchronizationView(), _View,
                    syncPageInfo.ChangeLogItems, this, syncPageInfo.IsPendingOnlySet, _FocusManager, _FocusManager.GetSyncFocusInfoA(syncPageInfo.Index));
                AddPage(synchronizationController);

                SignFocusInfoToHandled(syncPageInfo);
            }
            finished();
        }

        /// <summary>
        /// Replaces the card's contents. The view is swapped only when visibility changes: a dummy
        /// view when it becomes hidden, a new real view when it becomes visible, and null, keeping
        /// the current view, otherwise.
        /// </summary>
        private void ReplaceCard(CardController cardController, CardPageInfo cardPageInfo, PageActionProcessingResult processingRes)
        {
            ICardView cardView = null;
            if (cardController.IsVisible && !cardPageInfo.IsVisible)
            {
                cardView = new DummyCardView();
            }
            else if (!cardController.IsVisible && cardPageInfo.IsVisible)
            {
                cardView = MNPlatform.Inst.ViewFactory.CreateCardView(cardPageInfo.Index);
            }

            cardController.Replace(cardPageInfo, _FocusManager.GetCardFocusInfoA(cardPageInfo.Index), cardView);

            SignFocusInfoToHandled(cardPageInfo);

            _View.SignPageReplaced(cardPageInfo.Index);
        }

        private static bool IsDelayedCardCreationFinished(CardController cardController, CardPageInfo cardPageInfo)
        {
            return cardController.GetCard().IsInDelayedCreationPhase() && !cardPageInfo.Card.IsInDelayedCreationPhase();
        }

        /// <summary>
        /// Camera scans go to the page the FocusManager names for camera barcodes, or are only
        /// logged when there is none.
        /// </summary>
        void IBarcodeListener.OnBarcodeScannedByCamera(string barcode)
        {
            Trace.LogInfo("PagesController::OnBarcodeScannedByCamera: called");
            var pageIndexA = _FocusManager.GetCameraBarcodePageIndexA();
            if (pageIndexA.HasValue)
            {
                _ControllersA[pageIndexA.Value].OnBarcodeScannedByCamera(barcode);
            }
            else
            {
                Trace.LogInfo("PagesController::OnBarcodeScannedByCamera: no focused page");
            }
        }

        /// <summary>
        /// Device scans are ignored until the first processing result has been applied, and go only
        /// to the barcode-focused page when it is visible.
        /// </summary>
        void IBarcodeListener.OnBarcodeScannedByDevice(string barcode, string originalCharacters)
        {
            Trace.LogInfo("PagesController::OnBarcodeScannedByDevice: called");
            if (!_IsInitialPagesDisplayed)
            { 
                Trace.LogInfo("PagesController::OnBarcodeScannedByDevice: initial pages are not displayed yet");
                return;
            }
            
            bool pageVisible;
            var pageIndexA = _FocusManager.GetBarcodeFocusedPageIndexA(out pageVisible);
            if (pageIndexA.HasValue)
            {
                if (pageVisible)
                {
                    _ControllersA[pageIndexA.Value].OnBarcodeScannedByDevice(barcode, originalCharacters);
                }
                else
                {
                    Trace.LogInfo("PagesController::OnBarcodeScannedByDevice: focused page not visible");
                }
            }
            else
            {
                Trace.LogInfo("PagesController::OnBarcodeScannedByDevice: no focused page");
            }
        }

        /// <summary>
        /// RFID events go first to the focused RFID list page and otherwise to the visible
        /// barcode-focused page. Everything is ignored before the initial pages are shown.
        /// </summary>
        void IBarcodeListener.OnRFIDScanningStarted(Action processingStarted)
        {
            if (!_IsInitialPagesDisplayed)
            {
                Trace.LogInfo("PagesController::OnRFIDScanningStarted: initial pages are not displayed yet");
                return;
            }

            if (RFIDListControllerFocusedExecute(lc => lc.OnRFIDScanningStarted(processingStarted)))
                return;

            RFIDFocusedPageExecute(index => _ControllersA[index].OnRFIDScanningStarted(processingStarted));
        }

        void IBarcodeListener.OnRFIDScanningFinished(RFIDReadItem closestItem)
        {
            if (!_IsInitialPagesDisplayed)
            {
                Trace.LogInfo("PagesController::OnRFIDScanningFinished: initial pages are not displayed yet");
                return;
            }

            if (RFIDListControllerFocusedExecute(lc => lc.OnRFIDScanningFinished(closestItem)))
                return;

            RFIDFocusedPageExecute(index => _ControllersA[index].OnRFIDScanningFinished(closestItem));
        }

        void IBarcodeListener.OnRFIDScanned(IList<RFIDReadItem> items)
        {
            if (!_IsInitialPagesDisplayed)
            {
                Trace.LogInfo("PagesController::OnRFIDScanned: initial pages are not displayed yet");
                return;
            }

            if (RFIDListControllerFocusedExecute(lc => lc.OnRFIDScanned(items)))
                return;

            RFIDFocusedPageExecute(index => _ControllersA[index].OnRFIDScanned(items));
        }

        /// <summary>
        /// Readers run in inventory mode with no further settings.
        /// </summary>
        RFIDReaderConfig IBarcodeListener.GetRFIDReaderConfig()
        {
            return new RFIDReaderConfig(RFIDReadingMode.Inventory, null);
        }

        private bool RFIDListControllerFocusedExecute(Action<ListController> action)
        {
            var lc = GetPageFocusedRFIDListController();
            if (lc != null)
            {
                action(lc);
                return true;
            }

            return false;
        }

        private bool RFIDFocusedPageExecute(Action<int> action)
        {
            bool pageVisible;
            var pageIndexA = _FocusManager.GetBarcodeFocusedPageIndexA(out pageVisible);
            if (pageIndexA.HasValue && pageVisible)
            {
                action(pageIndexA.Value);
                return true;
            }

            Trace.LogInfo("PagesController::OnRFIDScanned: no visible barcode focused page");

            return false;
        }

        /// <summary>
        /// The page that holds page-and-row focus, when it is a list for an RFID page; null
        /// otherwise.
        /// </summary>
        private ListController GetPageFocusedRFIDListController()
        {
            var pageIndexA = _FocusManager.GetPageAndRowFocusedPageIndexA().Value;
            var lc = _ControllersA[pageIndexA] as ListController;
            if (lc == null || !lc.Page.IsRFIDPage)
                return null;

            return lc;
        }

        /// <summary>
        /// Returns true when the key is consumed. Before the initial pages are shown every key is
        /// swallowed; during an online/offline switch, or with shortcuts off, keys are left
        /// unhandled. The open modal menu gets the key first.
        /// </summary>
        public override bool OnKeyDown(int key)
        {
            if (!_IsInitialPagesDisplayed)
            {
                return true;
            }

            if (IsSwitchOnlineOfflineInProgress || !SessionManager.Instance.ShortcutSettingsManager.ShortcutEnabled)
                return false;

            if (MNPlatform.Inst.ModalMenuHandler.OnKeyDown(key))
                return true;

            // Outside full screen, the left and right global shortcuts are only swallowed on key
            // down; the page move happens in OnKeyUp.
            if (!_FullScreenPageIndexV.HasValue)
            {
                var shortcut = SessionManager.Instance.ShortcutSettingsManager.GetGlobal(key);
                if (shortcut.HasValue)
                {
                    if (shortcut == GlobalShortcut.Right)
                        return true;
                    else if (shortcut == GlobalShortcut.Left)
                        return true;
                }
            }

            // Otherwise the page holding page-and-row focus handles the key.
            return _ControllersA[_FocusManager.GetPageAndRowFocusedPageIndexA().Value].OnKeyDown(key);
        }

        /// <summary>
        /// Key-up handling in a fixed order: the lock shortcut, open picture or file dialogs, which
        /// swallow the key, WinMobile base handling, and the modal menu. With shortcuts off but
        /// Enter/Esc closing enabled, the focused page gets the key directly.
        /// </summary>
        public override bool OnKeyUp(int key)
        {
            if (!_IsInitialPagesDisplayed)
            {
                return true;
            }

            if (!ShortcutHelper.IsAnyShortcutEnabled)
                return false;

            if (ShortcutHelper.HandleLockShortcut(null, key))
                return true;

            if (IsSwitchOnlineOfflineInProgress)
            {
                return false;
            }

            if (MNPlatform.Inst.PictureImportHandler.IsDialogVisible || MNPlatform.Inst.FileOpenSaveHandler.IsDialogVisible)
                return true;

            if (MNPlatform.Inst.PlatformType == MNPlatformType.WinMobile)
            {
                return base.OnKeyUp(key);
            }

            if (MNPlatform.Inst.ModalMenuHandler.OnKeyUp(key))
                return true;

            var pageIndexA = _FocusManager.GetPageAndRowFocusedPageIndexA().Value;

            if (!SessionManager.Instance.ShortcutSettingsManager.ShortcutEnabled && SessionManager.Instance.ShortcutSettingsManager.CloseWindowOnEnterEscEnabled)
            {
                return _ControllersA[pageIndexA].OnKeyUp(key);
            }

            // Outside full screen, left and right global shortcuts move page-and-row focus one
            // page.
            if (!_FullScreenPageIndexV.HasValue)
            {
                var shortcut = SessionManager.Instance.ShortcutSettingsManager.GetGlobal(key);
                if (shortcut.HasValue)
                {
                    if (shortcut == GlobalShortcut.Right || shortcut == GlobalShortcut.Left)
                    {
                        _FocusManager.HandlePageAndRowFocusMove(shortcut == GlobalShortcut.Left);
                        return true;
                    }
                }
            }

            return _ControllersA[pageIndexA].OnKeyUp(key);
        }

        /// <summary>
        /// For each closed position, a list just before it that is now the last controller and was
        /// not closed scrolls to the item last used; each list scrolls at most once.
        /// </summary>
        private void ScrollToLastUsedListItemA(List<int> closedIndicesA, IList<IList<PageInfo>> allPageInfos)
        {
            if (closedIndicesA == null)
                return;

            var handledPageIndexA = new List<int>();
            foreach (var closedIndexA in closedIndicesA)
            {
                var visibleIndexBeforeA = GetVisibleIndexBeforeA(closedIndexA);
                if (visibleIndexBeforeA < _ControllersA.Count && _ControllersA.Last() == _ControllersA[visibleIndexBeforeA]
                    && _ControllersA[visibleIndexBeforeA] is ListController && allPageInfos[visibleIndexBeforeA].Last().ModificationType != PageModificationType.Closed && !handledPageIndexA.Contains(visibleIndexBeforeA))
                {
                    ((ListController)_ControllersA[visibleIndexBeforeA]).ScrollToLastUsedListItem();
                    handledPageIndexA.Add(visibleIndexBeforeA);
                }
            }
        }

        /// <summary>
        /// Position before indexA; when that is already past the last controller it steps back once
        /// more. Example: with 3 controllers, index 4 gives 2.
        /// </summary>
        private int GetVisibleIndexBeforeA(int indexA)
        {
            var visibleBefore = indexA - 1;
            if (visibleBefore > _ControllersA.Count - 1)
                visibleBefore--;
            return visibleBefore;
        }

        /// <summary>
        /// First visible controller at or after indexA; -1 when none is visible.
        /// </summary>
        private int GetFirstVisibleIndexFromIndexA(int indexA)
        {
            for (var i = indexA; i < _ControllersA.Count; i++)
            {
                if (_ControllersA[i].IsVisible)
                    return i;
            }
            return -1;
        }

        /// <summary>
        /// Callback for the FocusManager that builds page infos from the current controllers.
        /// </summary>
        private IList<PageInfo> GetPageInfos()
        {
            IList<PageInfo> pageInfos = new List<PageInfo>();
            PageInfosManager.CollectPageInfos(_ControllersA, out pageInfos);
            return pageInfos;
        }

        /// <summary>
        /// Turning collecting on also clears changes buffered by the previous run.
        /// </summary>
        private void SignToCollectFocusChange(bool collect)
        {
            _CollectFocusChangeInfo = collect;
            if (collect)
            {
                _ChangedFocusInfosByPageIndexA.Clear();
            }
        }

        /// <summary>
        /// Handles focus changes in page order. While collecting they are stored or merged.
        /// Otherwise each goes straight to its controller, and the page is selected by code when
        /// its selection change asks for scrolling.
        /// </summary>
        private void HandleFocusChange(Dictionary<int, FocusChangeInfo> focusInfosByPage)
        {
            foreach (var focusInfo in focusInfosByPage.Values.OrderBy(f => f.PageIndex))
            {
                if (_CollectFocusChangeInfo)
                {
                    FocusChangeInfo storedFocusChangeInfo;
                    if (_ChangedFocusInfosByPageIndexA.TryGetValue(focusInfo.PageIndex, out storedFocusChangeInfo))
                    {
                        MergeFocusChangeInfos(focusInfo, storedFocusChangeInfo);
                    }
                    else
                    {
                        _ChangedFocusInfosByPageIndexA[focusInfo.PageIndex] = focusInfo;
                    }
                }
                else
                {
                    _ControllersA[focusInfo.PageIndex].HandleFocusChange(focusInfo);

                    if (focusInfo.SelectionChangeInfo != null && focusInfo.SelectionChangeInfo.Set && focusInfo.SelectionChangeInfo.ScrollNeeded)
                    {
                        SelectPageA(focusInfo.PageIndex, true, true, true);
                    }
                }
            }
        }

        /// <summary>
        /// Folds a newer change into the stored one. Page focus and selection are replaced only
        /// when the newer change sets them, and the lists are appended. Example: a stored page
        /// focus of true with one row change, merged with a change carrying no page focus and two
        /// row changes, keeps true and ends with three row changes.
        /// </summary>
        private static void MergeFocusChangeInfos(FocusChangeInfo focusChangeInfo, FocusChangeInfo storedFocusChangeInfo)
        {
            if (focusChangeInfo.PageFocusSet.HasValue)
            {
                storedFocusChangeInfo.PageFocusSet = focusChangeInfo.PageFocusSet;
            }

            storedFocusChangeInfo.OpenedListItemChangeInfos.AddRange(focusChangeInfo.OpenedListItemChangeInfos);
            storedFocusChangeInfo.RowFocusChangeInfos.AddRange(focusChangeInfo.RowFocusChangeInfos);
            storedFocusChangeInfo.BarcodeFocusChangeInfos.AddRange(focusChangeInfo.BarcodeFocusChangeInfos);
            if (focusChangeInfo.SelectionChangeInfo != null)
            {
                storedFocusChangeInfo.SelectionChangeInfo = focusChangeInfo.SelectionChangeInfo;
            }      
        }

        /// <summary>
        /// In full screen, moving first or previous from any page but 0, or last or next from any
        /// page but the last visible one, leaves full screen first and navigates in the callback.
        /// Other navigation happens directly.
        /// </summary>
        private void OnNavigationClicked(PageNavigationType type)
        {
            if (_FullScreenPageIndexV.HasValue && ((type == PageNavigationType.First || type == PageNavigationType.Prev) && _FullScreenPageIndexV.Value != 0 || (type == PageNavigationType.Last || type == PageNavigationType.Next) && _FullScreenPageIndexV.Value !=_ControllersA.Last(c => c.IsVisible).PageIndex))
            {
                ChangePageViewModeAsync(((ListAndCardControllerBase)GetController(_FullScreenPageIndexV.Value)).TagName, () => Navigate(type), null);
                return;
            }

            Navigate(type);
        }

        private void Navigate(PageNavigationType type)
        {
            _FocusManager.HandlePageNavigation(type);
        }

        /// <summary>
        /// Returns true when the notification was accepted. Unparseable data, or hub name, hub
        /// signature or categories that do not match the login settings, give a toast and false. A
        /// notification without a field control is accepted with nothing to run.
        /// </summary>
        private bool OnPushNotificationClicked(string extraData)
        {
            NotificationInfo notificationInfo;

            try
            {
                notificationInfo = PushNotificationHelper.ParseData(extraData);
            }
            catch (Exception e)
            {
                Trace.LogError(e);

                MNPlatform.Inst.ToastHelper.Show(Strings.PUSH_NOTIFICATION_CAN_NOT_EXECUTED);
                return false;
            }

            var categories = new List<string>();
            if (SessionManager.Instance.GeneralSetting.PushNotificationCategories != null)
            {
                categories = StringHelper.Split(SessionManager.Instance.GeneralSetting.PushNotificationCategories, ",", true).ToList();
            }

            if (SessionManager.Instance.GeneralSetting.PushNotificationName != notificationInfo.HubName ||
                SessionManager.Instance.GeneralSetting.PushNotificationConnectionString != notificationInfo.HubAccessSignature ||
                !notificationInfo.IsContainsSameCategory(categories))
            {
                MNPlatform.Inst.ToastHelper.Show(Strings.PUSH_NOTIFICATION_LOGIN_CONFIG_MISMATCH);
                return false;
            }

            if (string.IsNullOrEmpty(notificationInfo.FieldControl))
            {
                return true;
            }

            if (!PushNotificationHelper.IsPushNotificationExecutable)
            {
                MNPlatform.Inst.ToastHelper.Show(Strings.PUSH_NOTIFICATION_CAN_NOT_EXECUTED);
                return false;
            }

            // The result kinds listed below count as failures and show a toast; all other results
            // count as success.
            var res = _PageActionStarter.ExecutePushNotificationCommand(notificationInfo.FieldControl);
            switch (res.Key)
            {
                case PushNotificationCommandResult.FunctionNotApplicable:
                case PushNotificationCommandResult.LinkIsNotReachable:
                case PushNotificationCommandResult.PageNotFound:
                case PushNotificationCommandResult.UnkownError:
                    MNPlatform.Inst.ToastHelper.Show(Strings.PUSH_NOTIFICATION_CAN_NOT_EXECUTED);
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Registers for push notifications when the platform supports them, the mode is not
        /// offline, and automatic mode has a connection. A stored token is used only on Android.
        /// </summary>
        private void InitPushNotification()
        {
            if (!MNPlatform.Inst.PlatformBehavior.IsPushNotificationSupported)
            {
                return;
            }

            if (ConnectionStateManager.Inst.CurrentConnectionMode == CurrentConnectionMode.Offline ||
                (ConnectionStateManager.Inst.IsAutoOnlineOfflineMode &&
                 !ConnectionStateManager.Inst.IsConnected))
            {
                return;
            }

            var hubs = PushNotificationHelper.LoadNotificationHubs();

            if (hubs.Count > 0)
            {
                var registrationToken = MNPlatform.Inst.PlatformType == MNPlatformType.Android
                    ? SessionManager.Instance.AppDataBaseManager.LoadSetting("PushNotificationToken")
                    : null;
                MNPlatform.Inst.RegisterForPushNotifications(registrationToken, hubs);
            }
        }

        /// <summary>
        /// Acts only when the layout really changes. Tablet layout drops the full menu on each page
        /// and pages by floor; phone layout does the reverse and shows header and connection
        /// controls on each page. The connection state is then shown again for the new layout.
        /// </summary>
        private void OnViewModeChanged(bool isTablet)
        {
            if (_PreviousUITablet != isTablet)
            {
                MNPlatform.Inst.PlatformBehavior.FullMenuOnPage = !isTablet;
                MNPlatform.Inst.PlatformBehavior.PagingType = isTablet ? PagingType.Floor : PagingType.Flat;

                foreach (var ctrl in Controllers)
                {
                    if (ctrl is HomeController)
                    {
                        ((HomeController)ctrl).ShowHeaderControls(!isTablet);
                    }

                    ctrl.ShowConnectionControls(!isTablet);
                }

                DisplayConnectionState(ConnectionStateManager.Inst.DisplayedState);

                _PreviousUITablet = isTablet;
            }
        }

        private IList<MNMenuItem> GetParentActionToolbarsItems(ListPageInfo listPageInfo)
        {
            // Lists with a hierarchy item take parent action buttons from the card directly left
            // of them; null otherwise.
            return listPageInfo.HierarchyItem == null ? null : GetParentActionToolbarItemsFromCardController((CardController)_ControllersA[listPageInfo.Index - 1], listPageInfo.HierarchyItem);
        }

        /// <summary>
        /// The relation is found by the hierarchy item's field name and relation number on the
        /// card's page; the button ids get the parent action prefix.
        /// </summary>
        private static IList<MNMenuItem> GetParentActionToolbarItemsFromCardController(CardController cardController,
            ChangeLogHierarchyItem hierarchyItem)
        {
            return cardController.GetParentActionToolbarItems(cardController.Page.GetFieldByName(hierarchyItem.FieldName).Relations[hierarchyItem.RelationNo], "TOOLBAR_BUTTON_ID_PREFIX_PARENT_ACTION_");
        }

        private void OnChangedToNormalPageViewMode()
        {
            ResetFullScreenPageIndex();
        }

        /// <summary>
        /// Leaves full screen bookkeeping and restores the selection. If the earlier selection lies
        /// beyond the right edge of the window that starts at the full screen page, the right edge
        /// is selected instead. Example: full screen page 1 with 3 pages on screen gives an edge of
        /// 3, so an earlier selection of 5 becomes 3, while 2 stays 2.
        /// </summary>
        private void ResetFullScreenPageIndex()
        {
            int? fullScreenPageIndexV = _FullScreenPageIndexV;
            _FullScreenPageIndexV = null;

            if (_SelectedPageIndexVBeforeFullScreen.HasValue)
            {
                if (fullScreenPageIndexV.HasValue && fullScreenPageIndexV.Value + _View.VisiblePagesCount - 1 < _SelectedPageIndexVBeforeFullScreen.Value)
                {
                    SelectPageV(fullScreenPageIndexV.Value + _View.VisiblePagesCount - 1, true, true);
                }
                else
                {
                    SelectPageV(_SelectedPageIndexVBeforeFullScreen.Value, true, true);
                }
                _SelectedPageIndexVBeforeFullScreen = null;
            }
        }

        private void ChangePageViewModeAsync(string tagName)
        {
            ChangePageViewModeAsync(tagName, null, null);
        }

        /// <summary>
        /// Posts the mode change to the UI thread and blocks the caller until it is done, so it is
        /// run from background work. With a page in full screen it goes back to normal mode;
        /// otherwise the tagged page goes full screen. doAfter runs inside the posted work, and an
        /// exception there is rethrown on the calling thread.
        /// </summary>
        private void ChangePageViewModeSyncInThread(string tagName, Action doAfter)
        {
            var readyEvent = new System.Threading.ManualResetEvent(false);
            Exception ex = null;
            MNPlatform.Inst.BeginInvoke(() =>
            {
                try
                {
                    if (_FullScreenPageIndexV.HasValue)
                    {
                        ChangePageViewModeToNormalSync();
                    }
                    else
                    {
                        ChangePageViewModeToFullScreenSync(GetControllerIndexV(tagName));
                    }
                    ActionHelper.Call(doAfter);
                }
                catch (Exception ex1)
                {
                    ex = ex1;
                }

                readyEvent.Set();
            });

            readyEvent.WaitOne();

            if (ex != null)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Runs the mode change on a background worker after a 200 ms pause. Errors are logged and
        /// shown; finished runs only on success.
        /// </summary>
        private void ChangePageViewModeAsync(string tagName, Action doAfter, Action finished)
        {
            BackgroundWorkHelper.BackgroundWorkStarter.Start(_View, p =>
            {
                p.ProgressMessage = Strings.PLEASE_WAIT;

                MNPlatform.Inst.Sleep(200);

                ChangePageViewModeSyncInThread(tagName, doAfter);
            }, ex =>
            {
                if (ex != null)
                {
                    Trace.LogError(ex);
                    ErrorHelper.ShowError(ex, null);
                }
                else
                {
                    ActionHelper.Call(finished);
                }
            });
        }

        /// <summary>
        /// The position is read before ResetFullScreenPageIndex clears it, so the right controller
        /// is told that it left full screen.
        /// </summary>
        private void ChangePageViewModeToNormalSync()
        {
            var pageIndexV = _FullScreenPageIndexV.Value;
            _PageChangedByCode = true;
            try
            {
                _View.ChangePageViewMode(_FullScreenPageIndexV.Value, false);
            }
            finally
            {
                _PageChangedByCode = false;
            }

            ResetFullScreenPageIndex();
            ((PageControllerBase)GetController(pageIndexV)).FullScreenModeChanged(false);
        }

        /// <summary>
        /// Remembers the leftmost page on screen before switching, so ResetFullScreenPageIndex can
        /// select it again later.
        /// </summary>
        private void ChangePageViewModeToFullScreenSync(int pageIndexV)
        {
            int rightmostIndexA;
            int leftmostIndexA;
            _FocusManager.GetVisibleIndices(out rightmostIndexA, out leftmostIndexA);
            _View.ChangePageViewMode(pageIndexV, true);
            _FullScreenPageIndexV = pageIndexV;
            _SelectedPageIndexVBeforeFullScreen = GetControllerIndexVA(leftmostIndexA);
            ((PageControllerBase)GetController(pageIndexV)).FullScreenModeChanged(true);
        }

        /// <summary>
        /// Opens the card behind a calendar event. Exactly one card entry whose page is valid for
        /// the current mode opens through the starter. Several entries, none, or an invalid page
        /// show an error posted through BeginInvoke.
        /// </summary>
        public void OnCalendarEventClicked(string url)
        {
            if (!PushNotificationHelper.IsPushNotificationExecutable)
            {
                MNPlatform.Inst.ToastHelper.Show(Strings.CALENDAR_CAN_NOT_EXECUTED);
                return;
            }
            var calendarCardOpenInfos =  MNPlatform.Inst.CalendarManager.CreateCalendarCardOpenInfo(url, true, SessionManager.Instance.AppDataBaseManager);
            string errorMessage;
            if (calendarCardOpenInfos != null && calendarCardOpenInfos.Count == 1)
            {
                var info = calendarCardOpenInfos[0];
                var page = SessionManager.Instance.Configuration.GetPageByName(info.PageName);
                if (Configuration.IsPagePageIsValidForConnectionMode(page, ConnectionStateManager.Inst.CurrentConnectionMode))
                {
                    _PageActionStarter.OpenCardOfCalendar(page, info.NAVKey, info.CardId);
                    return;
                }
                errorMessage = Strings.CALENDAR_CAN_NOT_EXECUTED;
            }
            else
            {
                errorMessage = Strings.CALENDAR_DIFFERENT_LOGIN;
            }
            MNPlatform.Inst.BeginInvoke(
                () =>
                    MNPlatform.Inst.MessageBoxHelper.ShowError(errorMessage, null));
        }

        /// <summary>
        /// Keeps read states and home unread counts in line with the processed pages, in two
        /// passes. It collects the list pages whose counts changed, with a flag telling whether
        /// home tracks them, and then updates home for the flagged ones.
        /// </summary>
        private void HandleUnreadStateChangesOfPageProcessing(IList<IList<PageInfo>> allPageInfos, bool isRestore)
        {
            var modifiedListPages = new Dictionary<Page, bool>();
            for (var iA = 1; iA < allPageInfos.Count; iA++)
            {
                // for visible card page
                var cardPageInfo = allPageInfos[iA].Last() as CardPageInfo;
                // Cards added or modified outside a restore are set to read, except an added card
                // still in delayed creation and a modified card whose delayed creation has not
                // finished.
                if (cardPageInfo != null && !isRestore)
                {
                    if (cardPageInfo.ModificationType == PageModificationType.Added || cardPageInfo.ModificationType == PageModificationType.Modified)
                    {
                        if (!(cardPageInfo.ModificationType == PageModificationType.Added && cardPageInfo.Card.IsInDelayedCreationPhase())
                            && !(cardPageInfo.ModificationType == PageModificationType.Modified && !cardPageInfo.IsDelayedCardCreationFinished))
                        {
                            var unreadCountSetToReadResult = SessionManager.Instance.UnreadTrackingManager.SetToReadByCard(true, cardPageInfo.Card, cardPageInfo.HierarchyItem, SetToReadExistingChangeType.None);
                            // A non-null result updates the list to the card's left when it shows
                            // one of the card's list pages. Pages are recorded only when the read
                            // state actually changed.
                            if (unreadCountSetToReadResult != null) // for processed visible card with action
                            {
                                var listController = _ControllersA[cardPageInfo.Index - 1] as ListController;

                                var listPages = UnreadStateTrackingManager.GetListPagesOfCardPage(cardPageInfo.Page);

                                if (listPages != null)
                                {
                                    foreach (var listPage in listPages) // corresponding visible list pages
                                    {
                                        if (listController != null && listController.Page == listPage)
                                        {
                                            listController.UpdateListItemIsReadState(true, cardPageInfo.Card, null); // for corresponding visible list
                                        }

                                        if (unreadCountSetToReadResult.IsReadChanged)
                                        {
                                            StoreModifiedListPage(listPage, modifiedListPages);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // for unread count calculation of list pages (including not-visible list pages)
            for (var iA = 1; iA < allPageInfos.Count; iA++)
            {
                // Every page info in a slot is checked, not only the last. Added or modified lists
                // are recorded, and the list now at that position recomputes its count when it
                // shows the same page and tracks unread state.
                var listController = iA < _ControllersA.Count ? _ControllersA[iA] as ListController : null;
                for (var iP = 0; iP < allPageInfos[iA].Count; iP++)
                {
                    var listPageInfo = allPageInfos[iA][iP] as ListPageInfo;
                    if (listPageInfo != null && (listPageInfo.IsModified || listPageInfo.ModificationType == PageModificationType.Added))
                    {
                        if (UnreadStateTrackingManager.IsUnreadStateTrackingEnabledForList(listPageInfo.Page, false) && listController != null && listController.Page == listPageInfo.Page)
                        {
                            ((ListController)_ControllersA[iA]).CalculateUnreadCountByListItems();
                        }

                        StoreModifiedListPage(listPageInfo.Page, modifiedListPages);
                    }
                }
            }

            foreach (var modifiedListPageAndIsForHome in modifiedListPages.Where(modifiedListPageAndIsForHome => modifiedListPageAndIsForHome.Value))
            {
                ((HomeController)_ControllersA[0]).UpdateUnreadCount(modifiedListPageAndIsForHome.Key, SessionManager.Instance.UnreadTrackingManager.GetUnreadCount(modifiedListPageAndIsForHome.Key));
            }
        }

        /// <summary>
        /// The first entry for a page wins; its value says whether the home item for that page
        /// tracks unread state.
        /// </summary>
        private static void StoreModifiedListPage(Page listPageOfCard, Dictionary<Page, bool> modifiedListPages)
        {
            if (!modifiedListPages.ContainsKey(listPageOfCard))
                modifiedListPages[listPageOfCard] = SessionManager.Instance.UnreadTrackingManager.IsUnreadStateTrackingEnabledForHomeItem(listPageOfCard, null);
        }

        /// <summary>
        /// After list items change read state, home gets the list page's new unread count, and a
        /// visible card to its right showing one of those items is updated too.
        /// </summary>
        private void HandleIsReadStateChangeOfList(string tagName, IList<ListItemIdentifier> listItemIds, bool isRead)
        {
            var listPageIndexA = GetControllerIndexA(tagName);
            var listController = (ListController)_ControllersA[listPageIndexA];

            var count = SessionManager.Instance.UnreadTrackingManager.GetUnreadCount(listController.Page);
            ((HomeController)_ControllersA[0]).UpdateUnreadCount(listController.Page, count);

            if (_ControllersA.Count > listPageIndexA + 1)
            {
                var controller = _ControllersA[listPageIndexA + 1] as CardController;
                var card = controller.GetCard();
                var cardListItemIdentifier = new ListItemIdentifier(card.OfflineCardId, card.GetKeys(), 0);
                if (controller != null && controller.IsVisible && listItemIds.Any(li => li == cardListItemIdentifier))
                {
                    controller.HandleIsReadStateChanged(isRead);
                }
            }
        }

        /// <summary>
        /// After a card changes read state, home gets the count when one is given, and the list to
        /// its left updates that item.
        /// </summary>
        private void HandleIsReadStateChangeOfCard(string tagName, bool isRead, int? unreadCount)
        {
            var cardPageIndexA = GetControllerIndexA(tagName);
            var cardController = (CardController)_ControllersA[cardPageIndexA];
            var listController = _ControllersA[cardPageIndexA - 1] as ListController;

            if (unreadCount.HasValue)
            {
                ((HomeController) _ControllersA[0]).UpdateUnreadCount(listController.Page, unreadCount.Value);
            }

            if (listController != null)
            {
                listController.UpdateListItemIsReadState(isRead, cardController.GetCard(), null);
            }
        }

        /// <summary>
        /// Nothing happens while there are no controllers, because the counts go to the home
        /// controller at position 0.
        /// </summary>
        public void HandleUnreadCountsChangeBySynchronization(Dictionary<Page, UnreadCountResult> unreadCountListRefreshResultsByPage)
        {
            if (_ControllersA.Count == 0)
                return;

            ((HomeController)_ControllersA[0]).UpdateUnreadCount(unreadCountListRefreshResultsByPage);
        }

        /// <summary>
        /// After an unlock, a changed password recreates the session from the stored login
        /// configuration. If background sync last failed on O365 authentication, a retry starts at
        /// once through background sync or, when that is off, through the connection monitor. A
        /// failed unlock closes open message boxes and all dialogs but the topmost, then logs out.
        /// </summary>
        public void HandleUnlockResult(LockResult lockResult)
        {
            if (lockResult.IsUnlocked)
            {
                if (lockResult.PasswordChanged)
                {
                    SessionManager.Recreate((LoginConfiguration)LoginConfigurationManager.Instance.Get(SessionManager.Instance.LoginConfiguration.ConfigurationName));
                }

                if (SessionManager.Instance.DatabaseManager.LoadSettingInt("BGSyncLastErrorType") == (int)BackgroundSyncErrorType.O365AuthenticationFailed)
                {
                    if (BackgroundSynchronizerHelper.IsBackgroundSyncTurnedOn)
                    {
                        BackgroundSynchronizer.Instance.StartNow();
                    }
                    else
                    {
                        ConnectionStateMonitor.Instance.CheckNow();
                    }
                }
            }
            else
            {
                if (MNPlatform.Inst.MessageBoxHelper.IsDisplayed)
                {
                    MNPlatform.Inst.MessageBoxHelper.CloseMessageBox();
                }

                if (MNPlatform.Inst.ModalDialogHandler.IsModalDialogShowing)
                {
                    MNPlatform.Inst.ModalDialogHandler.CloseDialogsButTopMost();
                }

                Logout();
            }
        }

        /// <summary>
        /// Only a change of the background sync setting matters here: home shows or hides unread
        /// counts for online pages.
        /// </summary>
        protected override void HandleSettingsChange(ChangedSettings changedSettings)
        {
            if (changedSettings.IsBgSyncEnabled.HasValue)
            {
                ((HomeController)_ControllersA[0]).ShowHideUnreadCountsForOnlinePages(changedSettings.IsBgSyncEnabled.Value);
            }
        }

        void IPageEventListener.OnSettingsChanges(ChangedSettings changedSettings)
        {
            HandleSettingsChange(changedSettings);
        }

        /// <summary>
        /// Tears everything down. All controllers are destroyed by closing from position 0, the
        /// platform hooks are cleared, and the view is destroyed. Background sync, the connection
        /// state manager and the session are destroyed after their handlers are unregistered,
        /// followed by the starter, focus manager and titlebar.
        /// </summary>
        public override void Destroy()
        {
            Trace.LogInfo("PagesController::Destroy: called");
            base.Destroy();
            ClosePageA(0, true);

            MNPlatform.Inst.ModalDialogHandler.PagesController = null;
            MNPlatform.Inst.MessageBoxHelper.PagesController = null;

            BarcodeManager.SetBarcodeListener(null);

            ShortcutHelper.SetHandleUnlockResultFunction(null);

            _View.Destroy();
            _View = null;

            if (MNPlatform.Inst.PlatformBehavior.IsGPSSupported)
            {
                SessionManager.Instance.GPSTrackingManager.Stop();
            }

            BackgroundSynchronizer.Destroy();

            ConnectionStateManager.Inst.UnregisterConnStateChangeEventHandler(OnConnectionStateChanged);
            ConnectionStateManager.Inst.UnregisterConnDisplayedStateChangeEventHandler(OnConnectionDisplayedStateChanged);
            ConnectionStateManager.DestroyInstance();

            SessionManager.Destroy();

            _PageActionStarter.Destroy();

            _FocusManager.Destroy();

            _TitlebarDescriptor.Destroy();

            GC.Collect();
        }


    }
}

/*
 * Manages the strip of side-by-side pages: an ordered list of page controllers, with the home page
 * at index 0 and list, card or synchronization pages after it, kept in the same order as the pages
 * in the pages view. Events from the view, the child pages, the connection manager and the barcode
 * manager all come here and are routed to the right page. Page actions go through one shared
 * PageActionStarter, which reports back to OnPageActionProcessed; that method closes or updates
 * pages from right to left, adds new pages left to right through a callback chain, then shows
 * toasts, errors, message boxes and the follow-up action. Selection, page focus and barcode focus
 * indices are shared state that must stay within the controller list, and _PageChangedByUser stops
 * the view's selection callback from moving focus while pages are added or closed from code.
 * Switching between online and offline runs on a background worker that rebuilds the session and
 * then rebuilds the pages.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using AldeLin.Barcode;
using AldeLin.Card;
using AldeLin.Database;
using AldeLin.Favorite;
using AldeLin.Home;
using AldeLin.List;
using AldeLin.ListAndCard;
using AldeLin.ListAndCard.ActionProcessing;
using AldeLin.Login;
using AldeLin.Model.Configuration;
using AldeLin.Offline;
using AldeLin.Resources.Strings;
using AldeLin.Shortcut;
using AldeLin.State;
using AldeLin.Synchronization;
using AldeLin.Utils;
using AldeLin.Utils.BackgroundWorkHelper;
using AldeLin.Utils.Modal;
using AldeLin.ViewModelController;
using AldeLin.WebService;
using AldeLin.WebService.Exceptions;
using AldeLin.WebService.Parser;

namespace AldeLin.Pages
{
    /// <summary>
    /// Acts as the listener for home, list, card, list-and-card and synchronization pages, for
    /// menus, for page action results and for barcode scans. Most interface members are implemented
    /// explicitly and only forward to the private helpers below, so the real logic lives in a
    /// single place.
    /// </summary>
    public sealed class PagesController : ControllerBase, IHomeActionListener, IListActionListener, ICardActionListener, IListAndCardActionListener,
        ISynchActionListener, IMenuActionListener, IPageActionResultListener, IBarcodeFocusSetter, IBarcodeListener
    {
        #region Member variables
        
        /// <summary>
        /// Page controllers in view order. The constructor adds home first, so index 0 is the home
        /// controller. Code below treats index 1 as the first page after home, for example when it
        /// checks for the synchronization page. Index i here must match page i in _View.
        /// </summary>
        private readonly List<PageControllerBase> _Controllers = new List<PageControllerBase>(); 
        private IPagesView _View;
        /// <summary>
        /// Frame object passed unchanged to card controllers and to MNPlatform.GoBack when the user
        /// logs out.
        /// </summary>
        private object _Frame;
        /// <summary>
        /// Created once in the constructor. CreatePageActionStarter returns this same instance
        /// every time, and Destroy tears it down.
        /// </summary>
        private PageActionStarter _PageActionStarter;
        /// <summary>
        /// Index of the rightmost visible page, as reported by the view's selection callback. The
        /// visible window runs from _SelectedIndex - VisiblePagesCount + 1 up to _SelectedIndex
        /// (see SelectPage and GetVisiblePageIndices).
        /// </summary>
        private int _SelectedIndex;
        /// <summary>
        /// GoOnlineOrOffline sets exactly one of these two flags for the whole switch and clears it
        /// afterwards. While either is set, key events are ignored, and closing the synchronization
        /// page while offline tells that page a go-online is running.
        /// </summary>
        private bool _IsGoOnlineInProgress;
        private bool _IsGoOfflineInProgress;
        /// <summary>
        /// Page that currently has page focus, or -1 for none. OnKeyDown and OnKeyUp send keys to
        /// this page.
        /// </summary>
        private int _CurrentFocusedPageIndex;
        /// <summary>
        /// Last page the user focused through MovePageFocus. MovePageFocusIfNeeded tries to give
        /// focus back to it whenever it becomes visible again, and resets it to -1 once it points
        /// past the end of the list.
        /// </summary>
        private int _LastUserSetFocusedPageIndex;
        /// <summary>
        /// Page the user last chose for barcode focus. -1 means none, and MoveBarcodeFocusIfNeeded
        /// does nothing while it is -1.
        /// </summary>
        private int _LastUserSetBarcodeFocusPageIndex = -1;
        /// <summary>
        /// Page that receives barcode scans. -1 means none. The scan handlers also skip index 0, so
        /// the home page never receives scans.
        /// </summary>
        private int _CurrentBarcodeFocusPageIndex = -1;
        /// <summary>
        /// Set to true around page adds and closes done from code, and reset in finally blocks.
        /// While it is true, OnPageSelected still selects and deselects pages but does not move
        /// page focus or barcode focus.
        /// </summary>
        private bool _PageChangedByUser;
        
        #endregion

        /// <summary>
        /// Returns the field itself, so callers see the live list and any change they make to it
        /// also changes the page order used here.
        /// </summary>
        public List<PageControllerBase> Controllers
        {
            get { return _Controllers; }
        }

        #region Controller Init
        
        /// <summary>
        /// Same as the main constructor, with loadListAtRestore set to true.
        /// </summary>
        public PagesController(IPagesView view, object frame, AppState appState)
            : this(view, frame, appState, true)
        {}
        
        /// <summary>
        /// Sets up the pages screen. Order matters: the page action starter is created before any
        /// page is added, because RestorePages goes through it. Home is added before restored pages
        /// so it lands at index 0. Connection handlers are registered only after all pages exist,
        /// so DisplayConnectionState can reach every page view.
        /// </summary>
        public PagesController(IPagesView view, object frame, AppState appState, bool loadListAtRestore)
            : base(view)
        {
            _View = view;
            _Frame = frame;
            
            // Lets the shared modal dialog and message box helpers call back into this controller.
            // Destroy sets both back to null.
            MNPlatform.Inst.ModalDialogHandler.PagesController = this;
            MNPlatform.Inst.MessageBoxHelper.PagesController = this;
            
            _View.SetTitle(SessionManager.Instance.LoginConfiguration.Company);
            // Wires view events to the handlers below. The selection callback passes the index of
            // the rightmost visible page.
            _View.SetSelectionChanged(OnPageSelected);
            _View.SetBackKeyClicked(OnBackKeySelected);
            _View.SetMainMenuClicked(OnMainMenuClicked);
            _View.SetCloseClicked(OnCloseClicked);
            _View.SetOrientationChanged(OnOrientationChanged);

            // Must exist before RestorePages runs two lines below, because CreatePageActionStarter
            // only returns this field.
            _PageActionStarter = new PageActionStarter(_Controllers, this, _View);

            // The flag tells the home controller whether a saved state is being restored.
            AddHome(appState != null);
            if (appState != null)
            {
                RestorePages(appState, loadListAtRestore);
            }

            ConnectionStateManager.Inst.RegisterConnDisplayedStateChangeEventHandler(OnConnectionDisplayedStateChanged);
            ConnectionStateManager.Inst.RegisterConnStateChangeEventHandler(OnConnectionStateChanged);
            // Shows the current connection state straight away instead of waiting for the first
            // change event.
            DisplayConnectionState(ConnectionStateManager.Inst.DisplayedState);
            
            // Makes this instance the receiver for scanned barcodes. Destroy removes it again by
            // passing null.
            BarcodeManager.SetBarcodeListener(this);
        }

        /// <summary>
        /// Called when navigation comes back to the pages screen. Showing the dialog again and
        /// resuming the camera scan are posted with BeginInvoke, so they run after the current call
        /// returns, while the pages are notified right away. It also restarts the background
        /// synchronizer and the connection monitor, which logout and the online/offline switch
        /// stop.
        /// </summary>
        public void OnNavigatedToAgain(MNNavigationMode mode)
        {
        
            MNPlatform.Inst.BeginInvoke(
                delegate()
                {
                    MNPlatform.Inst.ModalDialogHandler.ReShow();
                    if (BarcodeManager.IsCameraMode)
                    {
                        BarcodeManager.CameraReaderInstance.HandleScan();
                    }
                });
            foreach (PageControllerBase pageController in _Controllers)
            {
                pageController.OnNavigatedToAgain(mode);
            }
            
            BackgroundSynchronizerHelper.Start();
            ConnectionStateMonitorHelper.Start();
        }
        
        /// <summary>
        /// Builds the home view and controller and appends them. The constructor calls this first,
        /// which is why home sits at index 0.
        /// </summary>
        public void AddHome(bool isRestored)
        {
            IHomeView homeView = MNPlatform.Inst.ViewFactory.CreateHomeView();
            HomeController homeController = new HomeController(homeView, this, _View, isRestored);
            
            AddPage(homeController);
        }
        
        /// <summary>
        /// Adds a page with scrolling, which also moves page focus and barcode focus to the new
        /// page.
        /// </summary>
        private void AddPage(PageControllerBase controller)
        {
            AddPage(controller, true);
        }
        
        /// <summary>
        /// Appends the controller, copies its title and image path onto its view, and adds it to
        /// the pages view. With withScroll set, focus follows the new last page. Without it, moving
        /// focus is left to the caller, as AddProcessedPage does with its no-scroll and
        /// explicit-focus cases.
        /// </summary>
        private void AddPage(PageControllerBase controller, bool withScroll)
        {
            _Controllers.Add(controller);
            
            // Every page controller's View must implement IPageView, or this cast throws.
            IPageView pageView = (IPageView) controller.View;
            pageView.SetTitle(controller.GetTitle());
            pageView.PageImagePath = controller.GetPageImagePath();
            
            _View.AddPage(controller, withScroll);
            
            if (withScroll)
            {
                // MovePageFocus also selects the page, which scrolls it into view, and passes
                // justOpened as true to the barcode focus call.
                MovePageFocus(_Controllers.Count - 1, true);
                if (BarcodeManager.IsFocusVisible)
                {
                    // Barcode focus goes to the nearest page at or to the left of the new page
                    // that can take it. Home is never chosen.
                    TrySetUserBarcodeFocusToAPreviousPage(_Controllers.Count - 1);
                }
            }
        }
        
        #endregion

        #region PageSelection
        
        /// <summary>
        /// View callback; index is the new rightmost visible page. On Windows Phone only one page
        /// is visible, so only the old and new pages change state. Elsewhere, every page inside the
        /// visible window is selected and every other page is deselected. If the selection really
        /// changed and the change did not come from an add or close done in code, barcode focus and
        /// page focus then follow the new visible range.
        /// </summary>
        private void OnPageSelected(int index)
        {
            Trace.LogInfo("PagesController::OnPageSelected:  called " + index);
            
            // Negative indices are ignored completely: toolbars stay open and no page is selected
            // or deselected.
            if (index < 0)
            {
                return;
            }

            // Open toolbars on list-and-card pages are closed before the selection changes.
            CloseToolbars();
          
            if (MNPlatform.Inst.PlatformType == MNPlatformType.WP)
            {
                // only 1 page visible, deselect / select front and back pages
                if (_Controllers.Count > _SelectedIndex)
                {
                    // The guard is needed because _SelectedIndex can still point past the end
                    // after pages were closed.
                    _Controllers[_SelectedIndex].OnDeselected();
                }
                _Controllers[index].OnSelected();
            }
            else
            {
                for (int i = 0; i < _Controllers.Count; i++)
                {
                    // Example: with VisiblePagesCount 2 and index 3, pages 2 and 3 are selected
                    // and pages 0, 1 and 4 are deselected.
                    if (i <= index && (i >= index - _View.VisiblePagesCount + 1))
                    {
                        _Controllers[i].OnSelected(); // should be called at left side visible controller too
                    }
                    else
                    {
                        _Controllers[i].OnDeselected();
                    }
                }
            }
            
            // Compared before _SelectedIndex is overwritten on the next line.
            bool selectedPageChanged = (index != _SelectedIndex);
            
            _SelectedIndex = index;
            
            if (selectedPageChanged && !_PageChangedByUser)
            {
                // Barcode focus is moved before page focus. Both use the updated _SelectedIndex to
                // work out the visible range.
                MoveBarcodeFocusIfNeeded();
                MovePageFocusIfNeeded();
            }
        }

        public int SelectedIndex
        {
            get { return _SelectedIndex; }
        }

        /// <summary>
        /// Checks only slot 1, the page right after home. It returns true and selects that page if
        /// it is a list-and-card page whose tag matches the list tag for the given page. Returning
        /// false tells the caller that the page still has to be opened.
        /// </summary>
        bool IHomeActionListener.OnMainPageSelecting(Page page)
        {
            if (_Controllers.Count > 1 && _Controllers[1] is ListAndCardControllerBase && ((ListAndCardControllerBase) _Controllers[1]).TagName ==
                TagNameHelper.GetListTagNameByPage(page))
            {
                SelectPage(1);
                return true;
            }
            
            return false;
        }

        /// <summary>
        /// Looks at list-and-card pages in order and selects the first one whose page name matches.
        /// Returns false when none match.
        /// </summary>
        bool IHomeActionListener.OnReportsSelecting(Page page)
        {
            // if so, select it, otherwise return false
            foreach (ListAndCardControllerBase ctrl in _Controllers.Where(ctrl => ctrl is ListAndCardControllerBase).Cast<ListAndCardControllerBase>())
            {
                if (page.Name == ctrl.Page.Name)
                {
                    SelectPage(ctrl);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Same as OnReportsSelecting, but only card pages are checked.
        /// </summary>
        bool IHomeActionListener.OnReportSelecting(Page page)
        {
            // if so, select it, otherwise return false
            foreach (CardController ctrl in _Controllers.Where(ctrl => ctrl is CardController).Cast<CardController>())
            {
                if (page.Name == ctrl.Page.Name)
                {
                    SelectPage(ctrl);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Selects the first list-and-card page whose FavoriteId equals the given id. Returns false
        /// if there is none.
        /// </summary>
        bool IHomeActionListener.OnFavoriteSelecting(FavoriteId favoriteId)
        {
            // if so, select it, otherwise return false
            foreach (ListAndCardControllerBase ctrl in _Controllers.Where(ctrl => ctrl is ListAndCardControllerBase).Cast<ListAndCardControllerBase>())
            {
                if (favoriteId == ctrl.FavoriteId)
                {
                    SelectPage(ctrl);
                    return true;
                }
            }
            return false;
        }
        
        /// <summary>
        /// Adds a list page and then calls finished exactly once, which continues the page-adding
        /// chain. With checkCountLimit set, finished is called from the count-limit check's
        /// callback whether or not the limit was reached. Otherwise it is called right away.
        /// </summary>
        private void AddListPage(ListController listController, bool withScroll, bool checkCountLimit, Action finished)
        {
            if (checkCountLimit)
            {
                AddPage(listController, withScroll);
                
                listController.CheckListItemCountLimit(null, (reached => finished()));
            }
            else
            {
                AddPage(listController, withScroll);
                finished();
            }
        }
        
        /// <summary>
        /// Builds the card tag name from the card page and the list item. If that card is already
        /// open, it is selected and true is returned.
        /// </summary>
        bool IListActionListener.OnListItemSelecting(Page cardPage, ListItem listItem)
        {
            int index = GetPageIndex(TagNameHelper.GetCardTagNameByListItem(cardPage, listItem));
            if (index > -1)
            {
                SelectPage(index);
                return true;
            }

            return false;
        }
        
        /// <summary>
        /// Forwards to the private overload, which looks the page up by its tag name.
        /// </summary>
        IList<Card.Card> IListActionListener.GetParentCards(string tagName, ChangeLogHierarchyItem hierarchyItem)
        {
            return GetParentCards(tagName, hierarchyItem);
        }

        /// <summary>
        /// If the tag is not found, index is -1. The loop below then runs zero times and returns an
        /// empty list.
        /// </summary>
        private IList<Card.Card> GetParentCards(string tagName, ChangeLogHierarchyItem hierarchyItem)
        {
            int index = GetPageIndex(tagName);
            return GetParentCards(index, hierarchyItem);
        }
        
        /// <summary>
        /// Collects the cards of open card pages left of pageIndex, nearest first, stopping at
        /// index 1 so home is never included. It stops as soon as it has as many cards as the
        /// hierarchy item yields parent ids. Example: with pages [home, list, card A, list, card B,
        /// list] and pageIndex 5, two ids give [B, A].
        /// </summary>
        private IList<Card.Card> GetParentCards(int pageIndex, ChangeLogHierarchyItem hierarchyItem)
        {
            List<Card.Card> cards = new List<Card.Card>();
            
            IList<UnifiedCardId> Ids = HierarchyItemHelper.GetParentCards(hierarchyItem);
            // With no parent ids there is nothing to collect, so the empty list is returned
            // without scanning.
            if (Ids.Count == 0)
            {
                return cards;
            }

            for(int i = pageIndex - 1; i >= 1; i--) // not the first home page
            {
                if (_Controllers[i] is CardController)
                {
                    Card.Card card = ((CardController) _Controllers[i]).GetCard();
                    
                    cards.Add(card);
                    if (cards.Count >= Ids.Count)
                    {
                        return cards;
                    }
                }
            }
            
            return cards;
        }
        
        #endregion
        
        #region Menu and Toolbar
        
        /// <summary>
        /// Passes toolbar item changes from the pages straight to the shared view.
        /// </summary>
        public void OnModifyToolBarItem(MNMenuItem item)
        {
            _View.ModifyToolBarItem(item);
        }

        /// <summary>
        /// Always returns true, so the back key is always consumed. While a modal dialog or
        /// background work is running it does nothing else. If more than one page exists and home
        /// is not the selected page, the page at index and every page after it are closed through
        /// the starter. Otherwise, the logout question is shown.
        /// </summary>
        public bool OnBackKeySelected(int index)
        {
            if (MNPlatform.Inst.ModalDialogHandler.IsModalDialogShowing)
            {
                return true;
            }
            if (BackgroundWorkStarter.IsInProgress)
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

        private void OnCloseClicked()
        {
            // Asks the user whether to log out. Button 0 is the log-out button and any other
            // index, such as Cancel, just returns.
            MNPlatform.Inst.MessageBoxHelper.ShowQuestionWithButtons(
                Strings.LOG_OUT_MESSAGE_TITLE,
                Strings.LOG_OUT_MESSAGE,
                new ModalDialogButton[]
                    {
                        new ModalDialogButtonText(Strings.LOG_OUT_TEXT),
                        new ModalDialogButtonText(ModalDialogButtonType.Cancel)
                    },
                (index, isChecked) =>
                    {
                        if (index != 0)
                        {
                            return;
                        }
                        
                        Logout();
                    });
        }

        /// <summary>
        /// Closes pages quickly through the starter, starting at index 1 on iOS and index 0
        /// elsewhere; on iOS, CloseAll then closes page 0 through the view. If closing is refused,
        /// logout stops there. Otherwise the background synchronizer is stopped, and CloseAll runs
        /// either right away or once the synchronizer signals that it has finished stopping.
        /// </summary>
        private void Logout()
        {
           CreatePageActionStarter().CloseFast((MNPlatform.Inst.PlatformType == MNPlatformType.iOS) ? 1 : 0,
                                               closed =>
                                               {
                                                   if (!closed) return;
                                                   
                                                   // The second argument is true when no online call is
                                                   // possible. The returned event is set once the
                                                   // synchronizer has stopped.
                                                   ManualResetEvent readyEvent = BackgroundSynchronizer.Instance.Stop(false, !ConnectionStateManager.Inst.IsOnlineCallPossible);

                                                   // A zero timeout only checks whether the event is
                                                   // already set. If it is not, a background task shows
                                                   // a wait message and blocks until it is.
                                                   if (!MNPlatform.Inst.WaitOne(readyEvent, 0))
                                                   {
                                                       BackgroundWorkStarter.Start(
                                                           _View,
                                                           p => BackgroundSyncCancelThread(p, readyEvent),
                                                           exInner => OnBackgroundSyncCancelled(exInner));
                                                   }
                                                   else
                                                   {
                                                       CloseAll();
                                                   }
                                               });
        }

        /// <summary>
        /// Ends the session. The logout handler is started only when the connection mode is not
        /// Offline. The state-restore helper is released so this controller is no longer saved, the
        /// connection monitor is stopped, and navigation goes back using the stored frame.
        /// </summary>
        private void CloseAll()
        {
            if (ConnectionStateManager.Inst.CurrentConnectionMode != CurrentConnectionMode.Offline)
            {
                SessionManager.Instance.LogoutHandler.StartAsync();
            }
            
            if (MNPlatform.Inst.PlatformBehavior.SaveRestoreState && StateRestoreHelper.Instance != null)
            {
                StateRestoreHelper.Instance.UnregisterPagesController();
            }
            
            ConnectionStateMonitor.Instance.Stop();
            
            if (MNPlatform.Inst.PlatformType == MNPlatformType.iOS)
            {
                _View.ClosePage(0);
            }
            MNPlatform.Inst.GoBack(_Frame);
        }

        /// <summary>
        /// Runs on the background worker started by Logout and blocks until the synchronizer sets
        /// readyEvent.
        /// </summary>
        private void BackgroundSyncCancelThread(IProgressView progressView, ManualResetEvent readyEvent)
        {
            progressView.ProgressMessage = Strings.PLEASE_WAIT;
            readyEvent.WaitOne();
        }
        
        /// <summary>
        /// Completion callback of the wait task. It ignores the exception and calls CloseAll in
        /// every case.
        /// </summary>
        private void OnBackgroundSyncCancelled(Exception ex)
        {
            CloseAll();
        }

        #endregion

        #region Closing pages
        
        /// <summary>
        /// Destroys and removes the page at index and every page after it, working from the end so
        /// each RemoveAt leaves the remaining indices unchanged. Example: with 5 pages and index 2,
        /// pages 4, 3 and 2 are removed and pages 0 and 1 remain.
        /// </summary>
        private void RemoveController(int index)
        {
            for (int i = _Controllers.Count - 1; i >= index; i--)
            {
                _Controllers[i].Destroy();
                _Controllers.RemoveAt(i);
            }
        }
        
        /// <summary>
        /// Closes the page at index together with every page to its right, in both the view and the
        /// controller list. Page focus then moves to the page just before it, and barcode focus is
        /// checked again. Closing the synchronization page while offline can also start the logout
        /// handler.
        /// </summary>
        private void ClosePage(int index)
        {
            Trace.LogInfo("PagesController::ClosePage: called " + index);
          
            if (_Controllers.Count > index && (_Controllers[index] is SynchronizationController))
            {
                // Only while offline. The logout handler starts when no background sync run is in
                // progress, no go-online is running and no online call is possible.
                if (ConnectionStateManager.Inst.IsOffline)
                {
                    if (BackgroundSynchronizer.Instance.State != BSState.RunningInProgress &&
                        !_IsGoOnlineInProgress && !ConnectionStateManager.Inst.IsOnlineCallPossible)
                    {
                        SessionManager.Instance.LogoutHandler.StartAsync();
                    }
                    if (_IsGoOnlineInProgress)
                    {
                        ((SynchronizationController)_Controllers[index]).SetGoOnlineInProgress();
                    }
                }
            }
            
            // The view may report a new selection while it closes the page. The flag keeps
            // OnPageSelected from moving focus to pages that are about to be removed.
            _PageChangedByUser = true;
            try
            {
                _View.ClosePage(index);
            }
            finally
            {
                _PageChangedByUser = false;
            }

            // Controllers are removed only after the view has closed the page, so the view and the
            // list agree again once this line finishes.
            RemoveController(index);
            // For index 0, as called by Destroy, the list is empty by now, so MovePageFocus
            // returns at once.
            MovePageFocus(index - 1);
            MoveBarcodeFocusIfNeeded();
            // force GC, because there are some cases, when the forms not collected, while controller destroyed (at restore for example)
            GC.Collect();
        }
        
        /// <summary>
        /// Closes the first list-and-card page with the given tag name, together with every page
        /// after it. Does nothing if no such page is open.
        /// </summary>
        private void ClosePage(string tagName)
        {
            ListAndCardControllerBase controller = _Controllers.Where(ctrl => ctrl is ListAndCardControllerBase).Cast<ListAndCardControllerBase>()
                                                                         .Where(ctrl => ctrl.TagName == tagName).FirstOrDefault();
            if (controller == null)
            {
                return;
            }

            ClosePage(_Controllers.IndexOf(controller));
        }
        
        /// <summary>
        /// Runs after the visible range changed. It only acts when the user has chosen a page
        /// before. If that page is visible, focus goes back to it. Because TrySetPageFocus always
        /// returns true, the first loop step wins: focus goes to the leftmost visible page when the
        /// user's page lies to the left of the range, and to the rightmost visible page otherwise.
        /// Example: VisiblePagesCount 2, _SelectedIndex 4 and user page 1 give the range 3 to 4, so
        /// page 3 gets focus.
        /// </summary>
        private void MovePageFocusIfNeeded()
        {
            int first;
            int last;
            // first and last are the inclusive bounds of the visible pages, worked out from
            // _SelectedIndex.
            GetVisiblePageIndices(out first, out last);
         
            Trace.LogInfo("PagesController::MovePageFocusIfNeeded: first index = " + first + ", last index = " + last);
            Trace.LogInfo("PagesController::MovePageFocusIfNeeded: last user set focused page = " + _LastUserSetFocusedPageIndex);

            if (_LastUserSetFocusedPageIndex >= 0)
            {
                if (first <= _LastUserSetFocusedPageIndex && _LastUserSetFocusedPageIndex <= last)
                {
                    if (_CurrentFocusedPageIndex != _LastUserSetFocusedPageIndex)
                    {
                        if (_CurrentFocusedPageIndex >= 0)
                        {
                            _Controllers[_CurrentFocusedPageIndex].RemovePageFocus();
                        }
                        
                        _CurrentFocusedPageIndex = _LastUserSetFocusedPageIndex;
                        _Controllers[_CurrentFocusedPageIndex].SetPageFocus();
                    }
                    
                    return;
                }
                if (first > _LastUserSetFocusedPageIndex)
                {
                    for (int i = first; i <= last; i++)
                    {
                        if (TrySetPageFocus(i))
                        {
                            // When focus moves to a page off the user's choice, barcode focus
                            // follows it if that page can take it and does not have it already.
                            if (_Controllers[i].CanBarcodeFocus && _CurrentBarcodeFocusPageIndex != i)
                            {
                                if (_CurrentBarcodeFocusPageIndex != -1 && _CurrentBarcodeFocusPageIndex < _Controllers.Count())
                                {
                                    _Controllers[_CurrentBarcodeFocusPageIndex].RemoveBarcodeFocus();
                                }
                                _CurrentBarcodeFocusPageIndex = i;
                                _Controllers[i].SetBarcodeFocus();
                            }
                            return;
                        }
                    }
                }
                else
                {
                    for (int i = last; i >= first; i--)
                    {
                        if (TrySetPageFocus(i))
                        {
                            // In this branch barcode focus moves only when the current barcode
                            // page is outside the visible range.
                            if (!(_CurrentBarcodeFocusPageIndex <= last && _CurrentBarcodeFocusPageIndex >= first))
                            {
                                if (_Controllers[i].CanBarcodeFocus && _CurrentBarcodeFocusPageIndex != i)
                                {
                                    if (_CurrentBarcodeFocusPageIndex != -1)
                                    {
                                        _Controllers[_CurrentBarcodeFocusPageIndex].RemoveBarcodeFocus();
                                    }
                                    _CurrentBarcodeFocusPageIndex = i;
                                    _Controllers[i].SetBarcodeFocus();
                                }
                            }
                            return;
                        }
                    }
                }

                // Reached only when the visible range is empty (first greater than last). Page
                // focus is then cleared, and the user's choice is forgotten if it points past the
                // end of the list.
                _CurrentFocusedPageIndex = -1;
                if (_LastUserSetFocusedPageIndex > _Controllers.Count - 1)
                {
                    _LastUserSetFocusedPageIndex = -1;
                }
            }
        }
        
        /// <summary>
        /// Removes page focus from the current page if its index is still in range, then gives
        /// focus to index. It always returns true, so callers stop at the first page they try.
        /// </summary>
        private bool TrySetPageFocus(int index)
        {
            if (_CurrentFocusedPageIndex >= 0 && _CurrentFocusedPageIndex < _Controllers.Count)
            {
                _Controllers[_CurrentFocusedPageIndex].RemovePageFocus();
            }
            _CurrentFocusedPageIndex = index;
            
            _Controllers[index].SetPageFocus();
            return true;
        }
        
        /// <summary>
        /// Does nothing when index is already inside the visible window. Example: with
        /// _SelectedIndex 3 and VisiblePagesCount 2, indices 2 and 3 are skipped and any other
        /// index is passed to the view.
        /// </summary>
        private void SelectPage(int index)
        {
            if (index >= _SelectedIndex - _View.VisiblePagesCount + 1 && index <= _SelectedIndex)
            {
                // already visible, no need to call the select
                return;
            }

            _View.SelectPage(index);
        }

        /// <summary>
        /// Looks up the controller's index and selects that page.
        /// </summary>
        private void SelectPage(PageControllerBase controller)
        {
            SelectPage(_Controllers.IndexOf(controller));
        }
        
        /// <summary>
        /// Returns the index of the first list-and-card page with the given tag, or -1. The search
        /// starts at 1, so home is never matched.
        /// </summary>
        private int GetPageIndex(string tagName)
        {
            for (int i = 1; i < _Controllers.Count; i++) // not the first home page
            {
                PageControllerBase ctrl = _Controllers[i];
                if (ctrl is ListAndCardControllerBase)
                {
                    ListAndCardControllerBase listAndCardCtrl = (ListAndCardControllerBase) ctrl;
                    if (listAndCardCtrl.TagName == tagName)
                    {
                        return i;
                    }
                }
            }
            return -1;
        }

        /// <summary>
        /// Returns null for pages that are not list-and-card pages, such as home or
        /// synchronization.
        /// </summary>
        private string GetPageTagName(int index)
        {
            PageControllerBase ctrl = _Controllers[index];
            if (!(ctrl is ListAndCardControllerBase))
            {
                return null;
            }

            ListAndCardControllerBase listAndCardCtrl = (ListAndCardControllerBase)ctrl;
            return listAndCardCtrl.TagName;
        }
        
        #endregion
        
        #region ICardActionListener Members

        /// <summary>
        /// Builds the tag of the list opened from this card item. If that list is already open, it
        /// is selected and true is returned.
        /// </summary>
        bool ICardActionListener.OnFlowFieldListSelecting(Page listPage, Card.Card card, CardItem item)
        {
            int index = GetPageIndex(TagNameHelper.GetListTagNameByPageAndCardItem(listPage, card, item));
            if (index > -1)
            {
                SelectPage(index);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Selects the page with the related tag if it is open. Returns false so the caller opens
        /// it otherwise.
        /// </summary>
        bool ICardActionListener.OnCardOpening(string relatedTagName)
        {
            int index = GetPageIndex(relatedTagName);
            if (index > -1)
            {
                SelectPage(index);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Closes page 2 and every page after it, keeping home and page 1.
        /// </summary>
        void ICardActionListener.OnSyncRepairClose()
        {
            ClosePage(2);
        }

        /// <summary>
        /// Forwards to the same lookup used by the list listener.
        /// </summary>
        IList<Card.Card> ICardActionListener.GetParentCards(string tagName, ChangeLogHierarchyItem hierarchyItem)
        {
            return GetParentCards(tagName, hierarchyItem);
        }

        #endregion

        #region IMainMenuHandler Members
        
        /// <summary>
        /// Shows the selected page's full menu when the platform puts the whole menu on the page.
        /// Otherwise it shows the common items. The chosen id comes back through
        /// OnMainMenuItemClicked.
        /// </summary>
        public void OnMainMenuClicked(MNRect rect)
        {
            List<MNMenuItem> menuItems = MNPlatform.Inst.PlatformBehavior.FullMenuOnPage ? _Controllers[_SelectedIndex].GetMainMenuItems() : GetCommonMenuItems();
            
            MNPlatform.Inst.ModalMenuHandler.Show(menuItems, OnMainMenuItemClicked, null, rect);
        }
        
        /// <summary>
        /// Handles the global menu ids here and passes any other id to the selected page. Go
        /// offline and go online share one handler because GoOnlineOrOffline picks the direction
        /// from the current state.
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
               ShowAbout();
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
                ShowShortcut(ShortcutPageType.Global);
            }
            else
            {
                _Controllers[_SelectedIndex].OnMainMenuItemClicked(id);
            }
        }

        /// <summary>
        /// Opens settings with two callbacks. The first reloads home without a sync check, closes
        /// every page after home, and, if closing succeeded and navigateToHome is not null, calls
        /// it. The second logs out.
        /// </summary>
        private void ShowSetting()
        {
            ShowSetting((Action navigateToHome) => 
                    {
                        ReloadHome(false);
                        CreatePageActionStarter().Close(1, false, 
                                                        closed =>
                                               {
                                                   if (!closed)
                                                   {
                                                       return;
                                                   }
                                                   
                                                   if (navigateToHome != null)
                                                   {
                                                       navigateToHome();
                                                   }
                                               });
                    }, 
                    () => Logout());
        }
        
        /// <summary>
        /// Forwards the home page's request to the same method the menu uses.
        /// </summary>
        void IHomeActionListener.OnShowSynchronization()
        {
            ShowSynchronization();
        }

        /// <summary>
        /// If the synchronization page already sits at index 1, it is selected. Otherwise every
        /// page after home is closed, and only if that succeeds are the pending change log items
        /// loaded in the background.
        /// </summary>
        private void ShowSynchronization()
        {
            if (_Controllers.Count > 1 && _Controllers[1] is SynchronizationController)
            {
                SelectPage(1);
            }
            else
            {
                CreatePageActionStarter().Close(1, false,
                                                closed =>
                                                {
                                                    if (!closed)
                                                    {
                                                        return;
                                                    }

                                                    BackgroundWorkStarter.
                                                        StartWithRet(_View, LoadChangeLogItems, OnChangeLogItemsLoaded);
                                                });
            }
        }
        
        /// <summary>
        /// Runs on the background worker and loads only the change log items whose upload is still
        /// pending.
        /// </summary>
        private IList<AldeLin.Synchronization.VisibleChangeLogItem> LoadChangeLogItems(IProgressView progressView)
        {
            progressView.ProgressMessage = Strings.PLEASE_WAIT;
            return new ChangeLogItemLoader().LoadChangeLogItems(UploadNeededType.UploadedNeededPendingOnly);
        }
        
        /// <summary>
        /// Completion callback on the result of LoadChangeLogItems. Errors are shown and nothing is
        /// opened. Otherwise any page at index 1 or beyond is closed again before the new
        /// synchronization page is added, so it lands at index 1, where ShowSynchronization and the
        /// sync-failed card pages look for it.
        /// </summary>
        private void OnChangeLogItemsLoaded(Exception ex, IList<AldeLin.Synchronization.VisibleChangeLogItem> changeLogItems)
        {
            if (ex != null)
            {
                ErrorHelper.ShowError(ex);
                return;
            }
            
            ISynchronizationView syncView = MNPlatform.Inst.ViewFactory.CreateSynchronizationView();
            SynchronizationController syncController = new SynchronizationController(syncView, _View, changeLogItems, true, this, true);
            
            ClosePage(1);
            AddPage(syncController);
        }

        void ISynchActionListener.OnSyncRefreshFinished()
        {
            // Reloads home with a sync check once a sync refresh has finished.
            ReloadHome(true);
        }

        void ISynchActionListener.OnSyncClosed()
        {
            // Closes the synchronization page at index 1 and every page after it.
            ClosePage(1);
        }

        void ISynchActionListener.OnSyncCloseReopened()
        {
            // Closes page 2 onward, keeping the synchronization page itself open.
            ClosePage(2);
        }

        void ISynchActionListener.OnSyncShowSetting()
        {
            ShowSetting();
        }

        void ISynchActionListener.OnSyncLogout()
        {
            Logout();
        }

        #endregion

        #region OnlineOfflineLogic
        
        /// <summary>
        /// Home is always at index 0. The flag is passed on to tell home whether to check if a sync
        /// is needed.
        /// </summary>
        private void ReloadHome(bool checkForSyncNeeded)
        {
            HomeController home = ((HomeController) _Controllers[0]);
            home.OnGoOfflineOrOnline(checkForSyncNeeded);
        }
        
        /// <summary>
        /// Switches to the opposite of the current state: if offline now, the target is online. The
        /// in-progress flags are set before any page closes and are cleared if closing is refused,
        /// or after the result handler has run, even if it throws.
        /// </summary>
        private void GoOnlineOrOffline()
        {
            _IsGoOnlineInProgress = ConnectionStateManager.Inst.IsOffline;
            _IsGoOfflineInProgress = !ConnectionStateManager.Inst.IsOffline;
            
            CreatePageActionStarter().CloseFast(
                1,
                closed =>
                    {
                        if (!closed)
                        {
                            _IsGoOnlineInProgress = false;
                            _IsGoOfflineInProgress = false;
                            return;
                        }

                        BackgroundWorkStarter.StartWithRet(
                            _View,
                            p => SwitchOnlineOffline(ConnectionStateManager.Inst.IsOffline),
                            (e, p) =>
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
        /// Runs on a background worker. online is true when switching to online. It stops sync,
        /// connection monitoring and GPS, logs in for the target mode, rebuilds the session, and
        /// restarts those services in the finally block. It returns the newly loaded pages, the
        /// pages rebuilt from the stored schema, or null.
        /// </summary>
        private IList<Page> SwitchOnlineOffline(bool online)
        {
            // Progress messages go straight to the pages view, which serves as the progress view
            // here.
            _View.ProgressMessage = Strings.PLEASE_WAIT;

            IList<Page> loadedPages = null;

            BackgroundSynchronizer.Instance.Stop(true, ConnectionStateManager.Inst.IsOnlineCallPossible);
            ConnectionStateMonitor.Instance.Stop();
            if (MNPlatform.Inst.PlatformBehavior.IsGPSSupported)
            {
                SessionManager.Instance.GPSTrackingManager.Stop();
            }
            
            _View.ProgressMessage = Strings.LOGIN_AUTHENTICATION;

            // Target online: goal EnableAutomaticOnline, mode Online. Target offline: goal
            // DisableAutomaticOnline, mode AutomaticOnline. The third argument carries the
            // connection mode from the general settings.
            LoginInfo loginInfo = new LoginInfo(
                online ? LoginGoal.EnableAutomaticOnline : LoginGoal.DisableAutomaticOnline,
                online ? CurrentConnectionMode.Online : CurrentConnectionMode.AutomaticOnline,
                SessionManager.Instance.GeneralSetting.ConnectionMode);

            try
            {
                bool shouldIgnoredOnSwitchOnlineOfflineFailed;
                CurrentConnectionMode loginMode;
                loadedPages =
                    new ConfigurationDownloader(_View, SessionManager.Instance.LoginConfiguration, SessionManager.Instance.O365AuthResult)
                        .Login(loginInfo, out loginMode, out shouldIgnoredOnSwitchOnlineOfflineFailed);
                // null means no new configuration came back. Unless the downloader says to ignore
                // this, the session is rebuilt from the stored schema of the target mode.
                if (loadedPages == null)
                {
                    // login not need, but get config was needed in ConfigurationDownloader.Login 
                    if (!shouldIgnoredOnSwitchOnlineOfflineFailed)
                    {
                        loadedPages = RecreateSessionManagerIfSwitchOnlineOfflineFailed(online);
                    }
                }
                else
                {
                    // login needed and done!
                    DatabaseType dbType =
                        (new DatabaseManagerUtils(SessionManager.Instance.LoginConfiguration)).GetActiveLiveDbType();
                    O365AuthResult o365AuthResult = SessionManager.Instance.O365AuthResult;
                    SessionManager.Recreate(new Configuration(loadedPages), SessionManager.Instance.SettingsByLogin.GetUserInfo(), 
                                            SessionManager.Instance.SettingsByLogin.LoadGeneralSetting(), dbType, o365AuthResult, true);
                    // save currentMode
                    SaveCurrentConnectionMode(online);
                }
                // When going offline with script support, the script engine is started on the
                // pages now in use.
                if (!online && MNPlatform.Inst.PlatformBehavior.IsJSSupported)
                {
                    SessionManager.Instance.JavaScriptExecutor.InitEngine(loadedPages, ConnectionStateManager.Inst.CurrentConnectionMode, false);
                }
            }
            catch (Exception e)
            {
                Trace.LogError(e);
                // we don't need to clean up after successful switches. But in case of failed ones we would like to shut down the possibly freshly created (but invalid) db.
                bool shouldIgnoredOnSwitchOnlineOfflineFailed;
                // A ConfigLoadedException always saves and rebuilds for AutomaticOnline. Other
                // failures pass !online, which rebuilds the session from the stored schema of the
                // mode being left: Online when the target was offline, AutomaticOnline when it was
                // online.
                if (e is ConfigLoadedException)
                {
                    SaveCurrentConnectionMode(false);
                    shouldIgnoredOnSwitchOnlineOfflineFailed = false;
                }
                else
                {
                    shouldIgnoredOnSwitchOnlineOfflineFailed = !online;
                }
                // A failure while rebuilding is only logged, so the original exception is still
                // the one rethrown.
                try
                {
                    RecreateSessionManagerIfSwitchOnlineOfflineFailed(shouldIgnoredOnSwitchOnlineOfflineFailed);
                }
                catch (Exception ex)
                {
                    Trace.LogError(ex);
                }

                throw;
            }
            finally
            {
                // setup handler again to handle minor connection changes e.g. during connection check
                ConnectionStateManager.Inst.UnregisterConnDisplayedStateChangeEventHandler(
                    OnConnectionDisplayedStateChanged);
                // Unregistering first keeps the handler registered only once.
                ConnectionStateManager.Inst.RegisterConnDisplayedStateChangeEventHandler(OnConnectionDisplayedStateChanged);

                BackgroundSynchronizerHelper.Start();
                ConnectionStateMonitorHelper.Start();

                if (MNPlatform.Inst.PlatformBehavior.IsGPSSupported)
                {
                    SessionManager.Instance.GPSTrackingManager.Start(false);
                }
            }

            return loadedPages;
        }

        /// <summary>
        /// true saves Online and false saves AutomaticOnline. The mode is set on the connection
        /// manager and stored as an integer under the "CurrentConnectionMode" setting.
        /// </summary>
        private static void SaveCurrentConnectionMode(bool online)
        {
            ConnectionStateManager.Inst.SetCurrentConnectionMode(online
                                                                     ? CurrentConnectionMode.Online
                                                                     : CurrentConnectionMode.AutomaticOnline);
            SessionManager.Instance.SettingsByLogin.SaveSetting("CurrentConnectionMode", (int) ConnectionStateManager.Inst.CurrentConnectionMode);
        }

        /// <summary>
        /// Loads the stored schema for Online (true) or AutomaticOnline (false) and recreates the
        /// session with it, keeping user info, general settings, live database type and the O365
        /// result. Returns that configuration's pages.
        /// </summary>
        private static IList<Page> RecreateSessionManagerIfSwitchOnlineOfflineFailed(bool online)
        {
            Configuration oldConfig =
                new Configuration(new SchemaHandler(SessionManager.Instance.LoginConfiguration).Load(
                    online ? CurrentConnectionMode.Online : CurrentConnectionMode.AutomaticOnline));
            IDictionary<string, string> userInfo = SessionManager.Instance.SettingsByLogin.GetUserInfo();
            DatabaseType dbType = (new DatabaseManagerUtils(SessionManager.Instance.LoginConfiguration)).GetActiveLiveDbType();
            O365AuthResult o365AuthResult = SessionManager.Instance.O365AuthResult;
            SessionManager.Recreate(oldConfig, userInfo, SessionManager.Instance.SettingsByLogin.LoadGeneralSetting(), dbType, o365AuthResult, true);
            return oldConfig.Pages;
        }

        /// <summary>
        /// Runs once the switch is done. A login mode change asks whether to log out. A
        /// ConfigLoadedException shows its inner exception's message and rebuilds the pages once
        /// dismissed. Other errors are shown. Success with pages rebuilds the pages. Success
        /// without pages only re-attaches home's favorites events.
        /// </summary>
        private void OnSwitchOnlineOfflineFinished(Exception ex, IList<Page> pages)
        {
            if (ex != null)
            {
                if (ex is ConfigurationDownloader.LoginModeChangedException)
                {
                    MNPlatform.Inst.MessageBoxHelper.ShowYesNoQuestion(
                        Strings.WARNING_TITLE,
                        Strings.ERROR_LOGIN_MODE_CHANGED,
                        x =>
                            {
                                if (x)
                                {
                                    Logout();
                                }
                            });
                }
                else if (ex is ConfigLoadedException)
                {
                    MNPlatform.Inst.MessageBoxHelper.ShowWarning(ex.InnerException.Message, () => SwitchOnlineOfflinPages());
                }
                else
                {
                    ErrorHelper.ShowError(ex);
                }
            }
            else if (pages != null)
            {
                // new config came
                SwitchOnlineOfflinPages();
            }
            else
            {
                HomeController home = ((HomeController)_Controllers[0]);
                home.InitFavoritesManagerEvents();
            }
        }

        /// <summary>
        /// Closes every page after home, refreshes the connection indicator and reloads home with a
        /// sync check.
        /// </summary>
        private void SwitchOnlineOfflinPages()
        {
            ClosePage(1); // close the old home, and reopen it
            DisplayConnectionState(ConnectionStateManager.Inst.DisplayedState);
            HomeController home = ((HomeController)_Controllers[0]);
            home.OnGoOfflineOrOnline(true);
        }
        
        #endregion

        /// <summary>
        /// Closes any open toolbar on each list-and-card page.
        /// </summary>
        public void CloseToolbars()
        {
            foreach (ListAndCardControllerBase ctrl in _Controllers.Where(ctrl => ctrl is ListAndCardControllerBase).Cast<ListAndCardControllerBase>())
            {
                ctrl.CloseToolbarIfOpened();
            }
        }
        
        /// <summary>
        /// Each page is told about the new orientation first, then the modal dialog handler.
        /// </summary>
        private void OnOrientationChanged(MNOrientation orientation)
        {
            foreach (PageControllerBase controller in _Controllers)
            {
                controller.OnOrientationChanged(orientation);
            }

            MNPlatform.Inst.ModalDialogHandler.OnOrientationChanged(orientation);
        }
        
        /// <summary>
        /// Takes a snapshot used for restoring later. The selected index is capped at the last
        /// visible page. Example: with VisiblePagesCount 3, two pages and _SelectedIndex 2, the
        /// visible range is 0 to 1, so 1 is saved. List and card states are stored under their page
        /// index. Home and synchronization each have a single slot.
        /// </summary>
        public PagesState GetState()
        {
            PagesState ret = new PagesState();

            ret.SelectedIndex = _SelectedIndex;
            ret.LastUserSetBarcodeFocusPageIndex = _LastUserSetBarcodeFocusPageIndex;
            ret.CurrentFocusedPageIndex = _CurrentFocusedPageIndex;
            ret.LastUserSetFocusedPageIndex = _LastUserSetFocusedPageIndex;

            int first;
            int last;
            GetVisiblePageIndices(out first, out last);
            ret.FirstVisibleIndex = first;

            if (ret.SelectedIndex > last)
            {
                ret.SelectedIndex = last;
            }
            
            for (int i = 0; i < _Controllers.Count; i++)
            {
                if (_Controllers[i] is HomeController)
                {
                    ret.HomeState = ((HomeController) _Controllers[i]).GetState();
                }
                else if (_Controllers[i] is ListController)
                {
                    ret.Lists[i] = ((ListController) _Controllers[i]).GetState();
                }
                else if (_Controllers[i] is CardController)
                {
                    ret.Cards[i] = ((CardController) _Controllers[i]).GetState();
                }
                else if (_Controllers[i] is SynchronizationController)
                {
                    ret.SynchronizationState = ((SynchronizationController) _Controllers[i]).GetState();
                }
            }
            
            return ret;
        }

        /// <summary>
        /// Restoring goes through the shared starter, which rebuilds the saved pages.
        /// loadListAtRestore is passed along unchanged.
        /// </summary>
        private void RestorePages(AppState state, bool loadListAtRestore)
        {
            CreatePageActionStarter().RestorePages(state.Pages, loadListAtRestore);
        }
        
        /// <summary>
        /// Passes the new page width to the view so it can resize the pages.
        /// </summary>
        public void OnResize(int pageWidth)
        {
            _View.ResizePages(pageWidth);
        }

        /// <summary>
        /// Shows offline only when offline and not in automatic online/offline mode. The state is
        /// pushed to the pages view and to every page view.
        /// </summary>
        private void DisplayConnectionState(ConnDisplayedState state)
        {
            bool isOffline = ConnectionStateManager.Inst.IsOffline && !ConnectionStateManager.Inst.IsAutoOnlineOfflineMode;

            _View.SetIsOffline(isOffline);
            _View.SetConnectionState(state);
            foreach (PageControllerBase pageController in _Controllers)
            {
                IPageView view = (IPageView) pageController.View;
                view.SetIsOffline(isOffline);
                view.SetConnectionState(state);
            }
        }

        void IMenuActionListener.OnMainMenuItemClicked(string menuItemID)
        {
            OnMainMenuItemClicked(menuItemID);
        }

        void IMenuActionListener.OnCloseClicked()
        {
            OnCloseClicked();
        }

        /// <summary>
        /// Reloads home with a sync check after a list or card refresh.
        /// </summary>
        void IListAndCardActionListener.OnRefreshFinished()
        {
            ReloadHome(true);
        }

        /// <summary>
        /// Connection manager callback. Re-registered in SwitchOnlineOffline and unregistered in
        /// Destroy.
        /// </summary>
        private void OnConnectionDisplayedStateChanged(ConnDisplayedState state)
        {
            DisplayConnectionState(state);
        }

        /// <summary>
        /// When the connection comes back in automatic online/offline mode and offline changes were
        /// made, a background sync starts at once.
        /// </summary>
        private void OnConnectionStateChanged(bool online)
        {
            if (online && ConnectionStateManager.Inst.IsAutoOnlineOfflineMode &&
                ConnectionStateManager.Inst.OfflineChangeStatus != OfflineChangeStatus.NoOfflineChangeMade)
            {
                BackgroundSynchronizer.Instance.StartNow();
            }
        }
        
        /// <summary>
        /// Despite the name, no new object is created: each listener gets the single shared
        /// starter.
        /// </summary>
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
        
        private PageActionStarter CreatePageActionStarter()
        {
            return _PageActionStarter;
        }

        #region Block page action rsult

        /// <summary>
        /// Callback from the starter. allPageInfos holds, for each page position, the history of
        /// that page's PageInfo, where the last entry is the final state. Pages are closed or
        /// updated from right to left, then added from left to right, then finished. If the result
        /// asked for a focus change, the requested selection, barcode focus, row focus and page
        /// focus are applied last. Any exception is logged and shown.
        /// </summary>
        public void OnPageActionProcessed(Exception ex, IList<IList<PageInfo>> allPageInfos, PageActionResult res)
        {
            LogPageInfos(allPageInfos);
            try
            {
                bool isSelectionSet = false;
                bool isBarcodeFocusSet = false;
                // Explicit selection or barcode focus is only looked for when the result contains
                // a SetFocusResultItem.
                bool focusSetResult = res.Items.Any(ri => ri is SetFocusResultItem);
                if (focusSetResult)
                {
                    CheckIfSelectionOrBarcodeFocusSet(allPageInfos, out isSelectionSet, out isBarcodeFocusSet);
                }
                
                CloseAndUpdateProcessedPages(allPageInfos, res, ex);
                // The last argument is false only when an opened page explicitly asks for
                // selection or barcode focus. Then new pages are added without scrolling, so the
                // scrolling and focus moves do not undo the request.
                AddAndFinishProcessedPages(ex, allPageInfos, res, 0, !(isSelectionSet||isBarcodeFocusSet));

                if (focusSetResult)
                {
                    if (isSelectionSet || isBarcodeFocusSet)
                    {
                        SetSelectionAndBarcodeFocus(allPageInfos);
                    }
                    SetPageAndRowFocus(allPageInfos);
                }
            }
            catch (Exception ex2)
            {
                Trace.LogError(ex2);
                ErrorHelper.ShowError(ex2);
            }
        }

        /// <summary>
        /// Scans the pages that stay open and reports whether any of them is marked selected, or is
        /// a list-and-card page marked with barcode focus.
        /// </summary>
        private static void CheckIfSelectionOrBarcodeFocusSet(IList<IList<PageInfo>> allPageInfos, out bool isSelectionSet, out bool isBarcodeFocusSet)
        {
            isSelectionSet = false;
            isBarcodeFocusSet = false;
            foreach (PageInfo pageInfo in GetOpenedPageInfos(allPageInfos))
            {
                if(pageInfo.IsSelected)
                {
                    isSelectionSet = true;
                }
                if (pageInfo is ListAndCardPageInfo && ((ListAndCardPageInfo) pageInfo).HasBarcodeFocus)
                {
                    isBarcodeFocusSet = true;
                }
            }
        }
        
        /// <summary>
        /// Opened page info i is taken to match controller i. The first pass puts the barcode focus
        /// of card pages onto their named field. The second pass selects pages marked first-visible
        /// or selected, with later ones overriding earlier ones, and gives barcode focus to the
        /// marked pages.
        /// </summary>
        private void SetSelectionAndBarcodeFocus(IList<IList<PageInfo>> allPageInfos)
        {
            IList<PageInfo> openedPageInfos = GetOpenedPageInfos(allPageInfos);
            for (int i = 0; i < openedPageInfos.Count; i++)
            {
                PageInfo pageInfo = openedPageInfos[i];
                if (pageInfo is CardPageInfo)
                {
                    CardPageInfo cardPageInfo = (CardPageInfo) pageInfo;
                    if (!String.IsNullOrEmpty(cardPageInfo.BarcodeFocusFieldName))
                    {
                        CardController cardController = (CardController) _Controllers[i];
                        cardController.RemoveBarcodeFocus();
                        cardController.SetBarcodeFocusField(cardPageInfo.BarcodeFocusFieldName);
                    }
                }
            }
            for (int i = 0; i < openedPageInfos.Count; i++)
            {
                PageInfo pageInfo = openedPageInfos[i];
                if (pageInfo.IsFirstVisible || pageInfo.IsSelected)
                {
                    SelectPage(i);
                }

                if (pageInfo is ListAndCardPageInfo && ((ListAndCardPageInfo) pageInfo).HasBarcodeFocus)
                {
                    TrySetBarcodeFocus(i);
                }
            }
        }
        
        /// <summary>
        /// Applies the saved row index, page focus and user focus choices to each opened page.
        /// .Value requires every opened page info to carry a FocusedRowIndex.
        /// </summary>
        private void SetPageAndRowFocus(IList<IList<PageInfo>> allPageInfos)
        {
            IList<PageInfo> openedPageInfos = GetOpenedPageInfos(allPageInfos);
            for (int i = 0; i < openedPageInfos.Count; i++)
            {
                PageInfo pageInfo = openedPageInfos[i];
                _Controllers[i].SetFocusedRowIndex(pageInfo.FocusedRowIndex.Value);
                if (pageInfo.IsCurrentFocused)
                {
                    TrySetPageFocus(i);
                }
                if (pageInfo.IsLastUserSetFocused)
                {
                    _LastUserSetFocusedPageIndex = i;
                }
                if (pageInfo is ListAndCardPageInfo && ((ListAndCardPageInfo) pageInfo).IsLastUserSetBarcodeFocus)
                {
                    _LastUserSetBarcodeFocusPageIndex = i;
                }
            }
        }
        
        /// <summary>
        /// Returns the final PageInfo of each position, stopping at the first position whose final
        /// state is Closed, because ClosePage removes every page to its right. Example: final
        /// states [Modified, Added, Closed, Closed] give the first two. Null input gives an empty
        /// list.
        /// </summary>
        private static IList<PageInfo> GetOpenedPageInfos(IList<IList<PageInfo>> allPageInfos)
        {
            List<PageInfo> openedPageInfos = new List<PageInfo>();
            if (allPageInfos != null) // in case of modal error
            {
                foreach (IList<PageInfo> pageInfos in allPageInfos)
                {
                    PageInfo lastPageInfo = pageInfos.Last();
                    if (lastPageInfo.ModificationType == PageModificationType.Closed)
                    {
                        return openedPageInfos;
                    }
                    openedPageInfos.Add(lastPageInfo);
                }
            }
            return openedPageInfos;
        }
        
        /// <summary>
        /// Writes one trace line for each opened page: its position, its kind, and for lists the
        /// page name and item count, for cards the page name, offline card id when present and
        /// first line.
        /// </summary>
        private static void LogPageInfos(IList<IList<PageInfo>> allPageInfos)
        {
            Trace.LogInfo("[::] Page infos:");

            IList<PageInfo> infos = GetOpenedPageInfos(allPageInfos);

            for (int index = 0; index < infos.Count; index++)
            {
                PageInfo page = infos[index];

                if (page.ModificationType == PageModificationType.Closed)
                {
                    return;
                }

                if (page is SyncPageInfo)
                {
                    Trace.LogInfo("[::]  {0}. Sync", index.ToString());
                    continue;
                }

                if (page is ListPageInfo)
                {
                    ListPageInfo listPageInfo = (ListPageInfo)page;
                    Trace.LogInfo("[::]  {0}. List: page = {1}, items = {2}, state = {3}", index.ToString(),
                        listPageInfo.Page.Name, listPageInfo.ListItems == null ? "null" : listPageInfo.ListItems.Count.ToString(),
                        page.ModificationType.ToString());
                    continue;
                }

                if (page is CardPageInfo)
                {
                    CardPageInfo cardPageInfo = (CardPageInfo)page;
                    Trace.LogInfo("[::]  {0}. Card: page = {1}, {2}first line = '{3}', state = {4}", index.ToString(),
                        cardPageInfo.Card.Page.Name,
                        cardPageInfo.Card.OfflineCardId == null
                            ? string.Empty
                            : string.Format("card Id = {0}, ", cardPageInfo.Card.OfflineCardId.Value),
                        cardPageInfo.Card.FirstLine, page.ModificationType.ToString());
                    continue;
                }
            }
        }
        
        /// <summary>
        /// Walks positions from the last one down to 1, so home is never touched, and ClosePage(i)
        /// only removes pages that were already handled. Only positions where no new page was
        /// opened, or whose final state is Closed, are handled here. Modified pages are closed when
        /// a page to their left is closed, and are otherwise updated in place.
        /// </summary>
        private void CloseAndUpdateProcessedPages(IList<IList<PageInfo>> allPageInfos, PageActionResult res, Exception ex)
        {
            if (allPageInfos == null) // in case of modal error
            {
                return;
            }
            
            for (int i = allPageInfos.Count - 1; i >= 1; i--)
            {
                IList<PageInfo> pageInfos = allPageInfos[i];
                PageInfo lastPageInfo = pageInfos.Last();
                
                if (pageInfos.Count() == 1 || lastPageInfo.ModificationType == PageModificationType.Closed) // not opened or closed (if the page mods were reseted by an error case)
                {
                    if (lastPageInfo.ModificationType == PageModificationType.Modified || 
                        (lastPageInfo.ModificationType == PageModificationType.Closed && MNPlatform.Inst.ModalDialogHandler.IsAlreadyShowing(null)))
                    {
                        // A closed page to the left means this page would be removed anyway, so it
                        // is closed now instead of being updated.
                        if (allPageInfos.Take(i).Any(pis => pis.Last().ModificationType == PageModificationType.Closed))
                        {
                            ClosePage(i);
                            RemoveSelectionIfNeeded(i - 1);
                        }
                        else if (lastPageInfo is ListPageInfo)
                        {
                            ListController listController = (ListController) _Controllers[i];
                            ListPageInfo listPageInfo = (ListPageInfo) lastPageInfo;
                            listController.UpdateListItems(listPageInfo.ListItems, listPageInfo.Filter, listPageInfo.IsFilterChanged);
                        }
                        else if (lastPageInfo is CardPageInfo)
                        {
                            CardController cardController = ((CardController) _Controllers[i]);
                            CardPageInfo cardPageInfo = (CardPageInfo) lastPageInfo;
                        
                            // Worked out before UpdateCard, so the comparison uses the card the
                            // controller held before this action.
                            bool isDelayedCardCreationFinished = IsDelayedCardCreationFinished(cardController, cardPageInfo);

                            UpdateCard(cardController, cardPageInfo, res, ex);
                            if (isDelayedCardCreationFinished)
                            {
                                MovePageFocus(cardPageInfo.Index);
                                if (BarcodeManager.IsFocusVisible)
                                {
                                    TrySetBarcodeFocus(cardPageInfo.Index);
                                }
                            }
                        }
                    }
                    // Closing removes this page and every page after it. The page to the left, if
                    // it is a list and is now last, is scrolled to its item and its selection is
                    // cleared.
                    if (lastPageInfo.ModificationType == PageModificationType.Closed)
                    {
                        ClosePage(i);
                        RemoveSelectionIfNeeded(i - 1);
                    }
                }
            }
        }

        /// <summary>
        /// Handles positions one by one starting at i. Each step ends by calling finishedCallback,
        /// which handles position i + 1, so steps can finish later through callbacks, as the list
        /// count check does. When the index runs past the end, or allPageInfos is null,
        /// FinishPageProcessing runs once.
        /// </summary>
        private void AddAndFinishProcessedPages(Exception ex, IList<IList<PageInfo>> allPageInfos, PageActionResult res, int i, bool isSelectionAndBarcodeFocusHandlingNeeded)
        {
            if (allPageInfos == null || i > allPageInfos.Count - 1) // in case of modal error or all processed
            {
                FinishPageProcessing(ex, allPageInfos, res);
                return;
            }
            
            IList<PageInfo> pageInfos = allPageInfos[i];
            
            Action finishedCallback = () => AddAndFinishProcessedPages(ex, allPageInfos, res, i + 1, isSelectionAndBarcodeFocusHandlingNeeded);

            // A single entry means the page's state did not change during the action. It is added
            // only if its state is Added.
            if (pageInfos.Count() == 1) // already processed
            {
                if (pageInfos[0].ModificationType != PageModificationType.Added)
                {
                    finishedCallback();
                    return;
                }

                AddProcessedPage(pageInfos[0], allPageInfos, res, isSelectionAndBarcodeFocusHandlingNeeded, finishedCallback);
                return;
            }
            
            // Positions with more than one entry must end with a list-and-card page info, or this
            // cast throws.
            ListAndCardPageInfo currentPageInfo = (ListAndCardPageInfo)pageInfos.Last();
            if (currentPageInfo.ModificationType != PageModificationType.Added)
            {
                finishedCallback();
                return;
            }

            // true for the WithScrollOrReplace open type. In that case the existing page is reused
            // and then selected.
            bool isReplaceOrNoScrollNeeded = currentPageInfo.OpenType != null && currentPageInfo.OpenType.Value == FlowFieldListOpenType.WithScrollOrReplace;
            if (currentPageInfo.IsReplaceNeeded || isReplaceOrNoScrollNeeded)
            {
                // An existing page is reused only when its kind matches: a list for a list, a card
                // for a card. Other cases fall through to close and re-add.
                if (_Controllers.Count > i)
                {
                    if (_Controllers[i] is ListController && currentPageInfo is ListPageInfo)
                    {
                        ListController existingController = (ListController)_Controllers[i];
                        ListPageInfo listPageInfo = (ListPageInfo)currentPageInfo;
                        // The list's contents are replaced only when its tag changes. The parent
                        // card is the nearest open card to its left.
                        if (existingController.TagName != currentPageInfo.TagName)
                        {
                            existingController.ReplaceList(listPageInfo.Page, listPageInfo.ListItems, listPageInfo.TagName, 
                                GetParentCards(i, listPageInfo.HierarchyItem).FirstOrDefault(), 
                                listPageInfo.HierarchyItem, listPageInfo.HierarchyItem, listPageInfo.Filter, listPageInfo.IsDefaultDrillDown);
                        }
                        if (isReplaceOrNoScrollNeeded)
                        {
                            SelectPage(i);
                        }
                    
                        finishedCallback();

                        return;
                    }
                    if (_Controllers[i] is CardController && currentPageInfo is CardPageInfo)
                    {
                        CardController existingController = (CardController)_Controllers[i];
                        CardPageInfo cardPageInfo = (CardPageInfo) currentPageInfo;
                        bool delayedCreationFinished = false;
                        // The same card that was not just created is updated in place. Otherwise
                        // it is replaced, which counts as finishing any delayed creation, so focus
                        // moves to it.
                        if (existingController.TagName == currentPageInfo.TagName && !cardPageInfo.JustCreated)
                        {
                            delayedCreationFinished = IsDelayedCardCreationFinished(existingController, cardPageInfo);
                            UpdateCard(existingController, cardPageInfo, res, ex);
                        }
                        else
                        {
                            ReplaceCard(existingController, cardPageInfo, res);
                            delayedCreationFinished = true;
                        }
                        
                        if (delayedCreationFinished)
                        {
                            MovePageFocus(cardPageInfo.Index, true);
                            if (BarcodeManager.IsFocusVisible)
                            {
                                TrySetBarcodeFocus(cardPageInfo.Index);
                            }
                        }
                        if (isReplaceOrNoScrollNeeded)
                        {
                            SelectPage(i);
                        }

                        finishedCallback();
                        
                        return;
                    }
                }
            }
            
            // Reached for plain adds and for replace requests that cannot reuse the page. The page
            // at i and every page after it are closed before the new page is added.
            ClosePage(i);
            AddProcessedPage(currentPageInfo, allPageInfos, res, isSelectionAndBarcodeFocusHandlingNeeded, finishedCallback);
        }

        /// <summary>
        /// Runs once after all pages are handled. It updates list selections next to cards and
        /// notifies lists whose following pages closed. It then shows toasts and plays the sound,
        /// and finally either handles the error or shows the message boxes and runs the first
        /// follow-up action.
        /// </summary>
        private void FinishPageProcessing(Exception ex, IList<IList<PageInfo>> allPageInfos, PageActionResult res)
        {
            // This if has no braces and governs only the for loop. Toasts, sound and error
            // handling below run even when allPageInfos is null.
            if (allPageInfos != null) // in case of modal error
            
            for (int i = 1; i < allPageInfos.Count; i++)
            {
                // An open list followed by an open card moves its selection to that card. The
                // change counts as a modification when the card was added or when its
                // AllKeysFilled value differs from the original card.
                if (allPageInfos[i].Last() is ListPageInfo && allPageInfos[i].Last().ModificationType != PageModificationType.Closed &&
                    allPageInfos.Count > i + 1 && allPageInfos[i + 1].Last() is CardPageInfo && allPageInfos[i + 1].Last().ModificationType != PageModificationType.Closed)
                {
                    CardPageInfo pageInfo = (CardPageInfo) allPageInfos[i + 1].Last();

                    bool isModified = pageInfo.ModificationType == PageModificationType.Added || pageInfo.Card.AllKeysFilled != pageInfo.OriginalCard.AllKeysFilled;
                        
                    ((ListController)_Controllers[i]).MoveSelection(pageInfo.Card, isModified);
                }

                // For the first closed position whose left neighbour is a list controller, that
                // list is told its following pages closed. The break stops the loop there.
                if (allPageInfos[i].Last().ModificationType == PageModificationType.Closed && 
                    allPageInfos[i - 1].Last() is ListPageInfo && i - 1 < _Controllers.Count())
                {
                    ((ListController)_Controllers[i - 1]).OnNextPagesClosed();
                    break;
                }
            }
            
            // On iOS the loop stops after the first forced toast, so no later toast of either kind
            // is shown.
            foreach (ToastResultItem info in res.ToastMessages)
            {
                if (info.ForceToShow)
                {
                    MNPlatform.Inst.ToastHelper.ShowWithForce(info.Text);
                    if (MNPlatform.Inst.PlatformType == MNPlatformType.iOS)
                    {
                        break;
                    }
                }
                else
                {
                    MNPlatform.Inst.ToastHelper.Show(info.Text);
                }
            }

            
            // Only the first sound item counts, and it plays only if the PlaySoundOnModification
            // setting is on (default false).
            SoundNotificationResultItem soundNotificationResultItem = (SoundNotificationResultItem)res.Items.Where(i => i is SoundNotificationResultItem).FirstOrDefault();
            if (soundNotificationResultItem != null && SessionManager.Instance.SettingsByLogin.LoadSettingBool("PlaySoundOnModification", false))
            {
                MNPlatform.Inst.PlaySound(soundNotificationResultItem.IsSuccess);
            }
            
            if (ex != null)
            {
                // A CardModifiedException marked as handled ends processing with no message.
                if (ex is CardModifiedException && ((CardModifiedException) ex).Handled)
                {
                    return;
                }
                
                // If the offline logic handler takes the error, nothing else is shown.
                if (OfflineLogicExecutor.HandleOfflineLogicError(ex))
                {
                    return;
                }

                if (ex is FavoriteCardNoReachableException)
                {
                    // The favorite is removed and the list saved only after the user dismisses the
                    // error.
                    MNPlatform.Inst.MessageBoxHelper.ShowError(Strings.ERROR_FAVORITE_NOT_REACHABLE,
                                                                () =>
                                                                    {
                                                                        SessionManager.Instance.FavoritesManager.Remove(
                                                                            ((FavoriteCardNoReachableException) ex).Id);
                                                                        SessionManager.Instance.FavoritesManager.Save();
                                                                    });
                }
                else
                {
                    // The synchronization page at index 1 reverts its reopening before the error
                    // is shown.
                    if (ex is SynchronizationReopeningException)
                    {
                        ((SynchronizationController) _Controllers[1]).HandleReopeningRevert((SynchronizationReopeningException) ex);
                    }

                    ErrorHelper.ShowError(ex);
                }
            }
            else
            {
                // With no error, the result's message boxes are shown one after another. After the
                // last one, only the first action item is run, and only if no modal dialog is
                // already showing.
                ShowPageActionResultMessageBoxes(res.MessagesBoxes.ToList(), 0, delegate
                    {
                        PageActionResultItem item = res.FirstActionItem;
                        if (item == null)
                        {
                            return;
                        }

                        if (MNPlatform.Inst.ModalDialogHandler.IsAlreadyShowing(null))
                        {
                            return;
                        }

                        // Files are shown by type. PDF and Excel share one call, with true meaning
                        // PDF. Unknown types show nothing.
                        var fileToDisplay = item as FileToDisplayResultItem;
                        if (fileToDisplay != null)
                        {
                            switch (fileToDisplay.Type)
                            {
                                case FileToDisplayType.Pdf:
                                    MNPlatform.Inst.ExtraActionHelper.ShowPdfOrExcel(fileToDisplay.Path, true, fileToDisplay.IsGenerated, fileToDisplay.IsCacheable);
                                    break;
                                
                                case FileToDisplayType.Excel:
                                    MNPlatform.Inst.ExtraActionHelper.ShowPdfOrExcel(fileToDisplay.Path, false, fileToDisplay.IsGenerated, fileToDisplay.IsCacheable);
                                    break;
                                
                                case FileToDisplayType.Html:
                                    MNPlatform.Inst.ExtraActionHelper.ShowHtml(fileToDisplay.Path, fileToDisplay.IsGenerated);
                                    break;
                                
                                case FileToDisplayType.Picture:
                                    MNPlatform.Inst.ExtraActionHelper.DisplayPicture(fileToDisplay.Title, fileToDisplay.Path, fileToDisplay.IsGenerated, fileToDisplay.IsCacheable);
                                    break;
                                default:
                                    break;
                            }

                            return;
                        }

                        var fileToUpload = item as FileToUploadResultItem;
                        if (fileToUpload != null)
                        {
                            // Uploads, saves, printing and the field control actions below do
                            // nothing if the card page they belong to was closed.
                            if (fileToUpload.CardPageInfo.ModificationType != PageModificationType.Closed)
                            {
                                (_Controllers[fileToUpload.CardPageInfo.Index] as CardController).UploadBlob(
                                    fileToUpload.Field, fileToUpload.ByCamera);
                            }
                            return;
                        }

                        var fileToSave = item as FileToSaveResultItem;
                        if (fileToSave != null)
                        {
                            if (fileToSave.CardPageInfo.ModificationType != PageModificationType.Closed)
                            {
                                (_Controllers[fileToSave.CardPageInfo.Index] as CardController).SaveBlob(
                                    fileToSave.Content, fileToSave.Name, fileToSave.ButtonRect);
                            }
                            return;
                        }

                        var zplPrinting = item as ZplPrintingResultItem;
                        if (zplPrinting != null)
                        {
                            if (zplPrinting.CardPageInfo.ModificationType != PageModificationType.Closed)
                            {
                                // Printing runs on a background worker with a wait message. Print
                                // errors are logged and shown.
                                BackgroundWorkStarter.Start(_View,
                                    p =>
                                    {
                                        p.ProgressMessage = Strings.PLEASE_WAIT;
                                        SessionManager.Instance.PrinterManager.Print(zplPrinting.Path, zplPrinting.PrinterName);
                                    },
                                    exPr =>
                                    {
                                        if (exPr != null)
                                        {
                                            Trace.LogError(exPr);
                                            ErrorHelper.ShowError(exPr);
                                        }
                                    });
                            }
                            return;
                        }

                        var fcEditField = item as FCEditFieldResultItem;
                        if (fcEditField != null)
                        {
                            if (fcEditField.CardPageInfo.ModificationType == PageModificationType.Closed)
                            {
                                return;
                            }
                            CardItem cardItem = fcEditField.CardPageInfo.Card.GetCardItemByField(fcEditField.Field);
                            // Fields shown in the menu run as toolbar items. Other fields are
                            // opened as if the user had clicked the card item.
                            if (fcEditField.Field.IsDisplayInMenu)
                            {
                                (_Controllers[fcEditField.CardPageInfo.Index] as CardController).ExecuteToolbarItem(cardItem);
                            }
                            else
                            {
                                (_Controllers[fcEditField.CardPageInfo.Index] as CardController).OnItemClicked(cardItem, null, true);
                            }
                            return;
                        }

                        var fcMsgBoxResult = item as FCMessageBoxResultItem;
                        if (fcMsgBoxResult != null)
                        {
                            if (fcMsgBoxResult.CardPageInfo.ModificationType == PageModificationType.Closed)
                            {
                                return;
                            }
                            MNPlatform.Inst.MessageBoxHelper.ShowQuestionWithButtons(
                                FieldsControlParser.GetMessageBoxId(fcMsgBoxResult.FCMsgBox),
                                fcMsgBoxResult.FCMsgBox.Caption,
                                fcMsgBoxResult.FCMsgBox.Text, fcMsgBoxResult.Buttons.ToArray(),
                                (buttonIndex, selected) =>
                                    {
                                        // The clicked button index is mapped back to its button
                                        // type, and the message box id and button id are sent to
                                        // the owning card.
                                        FCMessageBoxButton buttonType =
                                            PageActionFieldControl.GetButtonType(fcMsgBoxResult.Buttons[buttonIndex]);
                                        (_Controllers[fcMsgBoxResult.CardPageInfo.Index] as CardController).OnCardItemEditedByFCMessageBox
                                            (
                                                FieldsControlParser.GetMessageBoxId(fcMsgBoxResult.FCMsgBox),
                                                FieldsControlParser.GetMessageBoxButtonId(buttonType)
                                            );
                                    }
                                );
                            return;
                        }

                        var lookupListResultItem = item as LookupListResultItem;
                        if (lookupListResultItem != null)
                        {
                            var pageInfo = lookupListResultItem.CardPageInfo;
                            if (pageInfo.ModificationType == PageModificationType.Closed)
                            {
                                return;
                            }
                            // Opens the lookup list editor on the owning card with the lookup
                            // result's page, item, list items and filters.
                            var result = lookupListResultItem.LookupListResult;
                            (_Controllers[pageInfo.Index] as CardController).ShowLookupListEditor(result.Page, result.CardItem, result.ListItems,
                                                                                                  result.Filter, result.FilterHierarchyItem,
                                                                                                  result.OnRelatedPage,
                                                                                                  result.ForceDownload);
                        }
                    });
            }
        }

        /// <summary>
        /// Shows msgBoxes[msgBoxIndex] and, once it is closed, the next one, calling finished after
        /// the last. An empty list calls finished at once.
        /// </summary>
        private static void ShowPageActionResultMessageBoxes(IList<MessageBoxResultItem> msgBoxes, int msgBoxIndex,
                                                             Action finished)
        {
            if (msgBoxIndex > msgBoxes.Count - 1)
            {
                finished();
                return;
            }

            MNPlatform.Inst.MessageBoxHelper.Show(msgBoxes[msgBoxIndex].Title, msgBoxes[msgBoxIndex].Text,
                                                  () =>
                                                  ShowPageActionResultMessageBoxes(msgBoxes, msgBoxIndex + 1, finished));
        }
        
        /// <summary>
        /// Updates the card with the deleted files, uploaded files, workflow changes and barcode
        /// focuses that belong to this card page, and tells it whether the action failed. If the
        /// card reports a field control to trigger, an edit item for it is added to res.Items.
        /// </summary>
        private void UpdateCard(CardController cardController, CardPageInfo cardPageInfo, PageActionResult res, Exception ex)
        {
            AldeLin.Model.Configuration.Field triggeredFC = cardController.UpdateCard(cardPageInfo.Card, cardPageInfo.TagName, cardPageInfo.FieldControl,
                                                           cardPageInfo.HasFavoriteMenu, cardPageInfo.EditedByBarcodeScan,
                                                           GetResultItemsToPage<DeletedFileResultItem>(res.DeletedFiles, cardPageInfo).Select(df => df.Field).ToList(),
                                                           GetResultItemsToPage<UploadedFileResultItem>(res.UploadedFiles, cardPageInfo), 
                                                           ex != null,
                                                           GetResultItemsToPage<StageManipulationResultItem>(res.WorkflowManipulations, cardPageInfo),
                                                           GetResultItemsToPage<BarcodeFocusToSetResultItem>(res.BarcodeFocusesToSet, cardPageInfo));

            if (triggeredFC != null)
            {
                res.Items.Add(new FCEditFieldResultItem(cardPageInfo, triggeredFC));
            }
        }
        
        /// <summary>
        /// Creates the controller for a new page and appends it at index _Controllers.Count. List
        /// and card pages are added under _PageChangedByUser. finished is called once for every
        /// kind of page: through AddListPage for lists, and at the end for the others.
        /// </summary>
        private void AddProcessedPage(PageInfo currentPageInfo, IList<IList<PageInfo>> allPageInfos, PageActionResult res, bool isSelectionAndBarcodeFocusHandlingNeeded, Action finished)
        {
            if (currentPageInfo is ListPageInfo)
            {
                ListPageInfo listPageInfo = (ListPageInfo) currentPageInfo;
                // A list with a hierarchy item is a drill-down from the card at the previous
                // position. That card becomes the parent and is used to build the list's tag.
                Card.Card parentCard = listPageInfo.HierarchyItem != null ? ((CardPageInfo) allPageInfos[currentPageInfo.Index - 1].Last()).Card : null;

                // NoScroll lists and cards are added without scrolling. When focus handling is
                // needed, the previous page is selected instead.
                bool noScroll = listPageInfo.OpenType != null && listPageInfo.OpenType.Value == FlowFieldListOpenType.NoScroll;
                
                ListController controller = new ListController(MNPlatform.Inst.ViewFactory.CreateListView(currentPageInfo.Index), _View,
                        listPageInfo.Page, listPageInfo.HierarchyItem == null ? TagNameHelper.GetListTagNameByPage(listPageInfo.Page) : 
                        TagNameHelper.GetListTagNameByPageAndCardItem(listPageInfo.Page, parentCard, parentCard.GetCardItemByField(listPageInfo.HierarchyItem.FieldName)), 
                        _Controllers.Count, listPageInfo.ListItems, listPageInfo.Filter, listPageInfo.HierarchyItem, listPageInfo.HierarchyItem, false,
                        listPageInfo.HasFavoriteMenu, listPageInfo.FavoriteId, 
                        parentCard, this, listPageInfo.ReadOnly, this, 
                        listPageInfo.ParentFieldCaption, listPageInfo.IsDefaultDrillDown);
                
                _PageChangedByUser = true;
                try
                {
                    // The item count limit is checked only for lists that are not read-only.
                    AddListPage(controller, noScroll ? false : isSelectionAndBarcodeFocusHandlingNeeded,
                                 !listPageInfo.ReadOnly, 
                        finished);
                    if (isSelectionAndBarcodeFocusHandlingNeeded)
                    {
                        if (noScroll)
                        {
                            SelectPage(listPageInfo.Index - 1);
                        }
                        else if (BarcodeManager.IsFocusVisible)
                        {
                            // Otherwise barcode focus goes to the nearest capable page at or to
                            // the left of the new page.
                            TrySetUserBarcodeFocusToAPreviousPage(listPageInfo.Index);
                        }
                    }
                }
                finally
                {
                    _PageChangedByUser = false;
                }
                return;
            }
            else if (currentPageInfo is CardPageInfo)
            {
                CardPageInfo cardPageInfo = (CardPageInfo) currentPageInfo;
                
                ICardView cardView = MNPlatform.Inst.ViewFactory.CreateCardView(currentPageInfo.Index);

                string tagName = cardPageInfo.TagName ?? TagNameHelper.GetCardTagNameByCard(cardPageInfo.Card);

                bool noScroll = cardPageInfo.OpenType != null && cardPageInfo.OpenType.Value == FlowFieldListOpenType.NoScroll;

                CardController controller;
                switch (cardPageInfo.Type)
                {
                    // Sync-failed parent and sync-failed cards use their own constructors. The
                    // sync-failed one needs the synchronization controller at index 1.
                    case CardControllerType.SyncFailedParent:
                        controller = new CardController(cardView, _Frame, _View, tagName, _Controllers.Count, cardPageInfo.Card, cardPageInfo.HierarchyItem, this, true);
                        break;
                    case CardControllerType.SyncFailed:
                        controller = new CardController(cardView, _Frame, _View, tagName, _Controllers.Count, cardPageInfo.Card,
                            cardPageInfo.FailedChangeLogItem, this, (SynchronizationController) _Controllers[1], cardPageInfo.PredefinedFilters, true);
                        break;
                    default:
                        controller = new CardController(cardView, _Frame, _View, tagName, _Controllers.Count, cardPageInfo.Card, cardPageInfo.HierarchyItem,
                                                        cardPageInfo.Type == CardControllerType.Report, cardPageInfo.HasFavoriteMenu, cardPageInfo.FavoriteId,
                                                        this, cardPageInfo.IsNavigationPossible, false, cardPageInfo.JustCreated, cardPageInfo.SelectedCacheableImageIndex,
                                                        cardPageInfo.WorkFlowFieldStates, cardPageInfo.WorkFlowCurrentStage, cardPageInfo.WorkFlowPreviousClickedCount, cardPageInfo.WorkFlowStageRestarted, this, cardPageInfo.IsDefaultDrillDown,
                                                        GetResultItemsToPage(res.WorkflowManipulations, cardPageInfo), GetResultItemsToPage(res.BarcodeFocusesToSet, cardPageInfo));
                        break;
                }

                _PageChangedByUser = true;
                try
                {
                    AddPage(controller, noScroll ? false : isSelectionAndBarcodeFocusHandlingNeeded);
                    if (isSelectionAndBarcodeFocusHandlingNeeded)
                    {
                        if (noScroll)
                        {
                            SelectPage(cardPageInfo.Index - 1);
                        }
                        else if (BarcodeManager.IsFocusVisible)
                        {
                            TrySetUserBarcodeFocusToAPreviousPage(cardPageInfo.Index);
                        }
                    }
                }
                finally
                {
                    _PageChangedByUser = false;
                }
            }
            else if (currentPageInfo is SyncPageInfo)
            {
                SyncPageInfo syncPageInfo = (SyncPageInfo)currentPageInfo;

                ISynchronizationView syncView = MNPlatform.Inst.ViewFactory.CreateSynchronizationView();
                // IsPendingOnlySet is passed for two parameters of the synchronization controller.
                SynchronizationController syncController = new SynchronizationController(syncView, _View, syncPageInfo.ChangeLogItems,
                                                                                        syncPageInfo.IsPendingOnlySet, this, syncPageInfo.IsPendingOnlySet);

                AddPage(syncController, isSelectionAndBarcodeFocusHandlingNeeded);
            }
            
            finished();
        }

        /// <summary>
        /// Replaces the card in the existing controller, passing the workflow changes and barcode
        /// focuses that belong to this card page.
        /// </summary>
        private void ReplaceCard(CardController cardController, CardPageInfo cardPageInfo, PageActionResult res)
        {
            cardController.ReplaceCard(cardPageInfo.Card, cardPageInfo.TagName, cardPageInfo.JustCreated, cardPageInfo.FieldControl, cardPageInfo.IsDefaultDrillDown,
                                       GetResultItemsToPage(res.WorkflowManipulations, cardPageInfo), GetResultItemsToPage(res.BarcodeFocusesToSet, cardPageInfo));
        }

        /// <summary>
        /// Keeps only the result items whose CardPageInfo equals the given card page info.
        /// </summary>
        private static IList<T> GetResultItemsToPage<T>(IEnumerable<T> resultItems, CardPageInfo cardPageInfo) where T : PageActionResultItem
        {
            return resultItems.Where(df => df.CardPageInfo == cardPageInfo).Cast<T>().ToList();
        }

        /// <summary>
        /// True when the controller's current card is still in its delayed creation phase and the
        /// incoming card no longer is.
        /// </summary>
        private static bool IsDelayedCardCreationFinished(CardController cardController, CardPageInfo cardPageInfo)
        {
            return cardController.GetCard().IsInDelayedCreationPhase() && !cardPageInfo.Card.IsInDelayedCreationPhase();
        }


        #endregion

        #region IBarcodeListener

        void IBarcodeListener.OnBarcodeScannedByCamera(string barcode)
        {
            // Index 0 is home and -1 means none, so scans reach only pages after home.
            if (_CurrentBarcodeFocusPageIndex > 0)
            {
                _Controllers[_CurrentBarcodeFocusPageIndex].OnBarcodeScannedByCamera(barcode);
            }
        }

        void IBarcodeListener.OnBarcodeScannedByDevice(string barcode, string originalCharacters)
        {
            if (_CurrentBarcodeFocusPageIndex > 0)
            {
                _Controllers[_CurrentBarcodeFocusPageIndex].OnBarcodeScannedByDevice(barcode, originalCharacters);
            }
        }

        #endregion

        /// <summary>
        /// Works out the inclusive range of visible pages. Examples: with VisiblePagesCount 1, both
        /// bounds are _SelectedIndex. With 3 visible and _SelectedIndex 5, the range is 3 to 5.
        /// With 3 visible, _SelectedIndex 0 and 4 pages, the range is 0 to 2, capped by the page
        /// count.
        /// </summary>
        private void GetVisiblePageIndices(out int first, out int last)
        {
            if (_View.VisiblePagesCount == 1)
            {
                first = _SelectedIndex;
                last = _SelectedIndex;
            }
            else if (_SelectedIndex - _View.VisiblePagesCount + 1 > 0)
            {
                first = _SelectedIndex - _View.VisiblePagesCount + 1;
                last = _SelectedIndex;
            }
            else
            {
                first = 0;
                last = Math.Min(_Controllers.Count, _View.VisiblePagesCount) - 1;
            }
        }

        private bool TrySetBarcodeFocus(int index)
        {
            return TrySetBarcodeFocus(index, false);
        }
        
        /// <summary>
        /// Only pages that can take barcode focus get it. The previous holder loses it if its index
        /// is still in range. Returns whether focus was set.
        /// </summary>
        private bool TrySetBarcodeFocus(int index, bool justOpened)
        {
            if (_Controllers[index].CanBarcodeFocus)
            {
                if (_CurrentBarcodeFocusPageIndex >= 0 && _CurrentBarcodeFocusPageIndex < _Controllers.Count)
                {
                    _Controllers[_CurrentBarcodeFocusPageIndex].RemoveBarcodeFocus();
                }
                _CurrentBarcodeFocusPageIndex = index;
                _Controllers[index].SetBarcodeFocus(justOpened);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Works like MovePageFocusIfNeeded, but for barcode focus and only when the focus marker
        /// is visible. Focus goes back to the user's choice if it is visible and can take focus.
        /// Otherwise it goes to the first capable visible page, scanning from the left when the
        /// choice lies left of the range and from the right otherwise. If there is none, barcode
        /// focus is cleared.
        /// </summary>
        private void MoveBarcodeFocusIfNeeded()
        {
            if (!BarcodeManager.IsFocusVisible)
            {
                return;
            }
            
            int first;
            int last;
            GetVisiblePageIndices(out first, out last);
            
            Trace.LogInfo("PagesController::MoveBarcodeFocusIfNeeded:  first index = " + first + ", last index = " + last);
           
            if (_LastUserSetBarcodeFocusPageIndex >= 0)
            {
                if (first <= _LastUserSetBarcodeFocusPageIndex && _LastUserSetBarcodeFocusPageIndex <= last && _Controllers[_LastUserSetBarcodeFocusPageIndex].CanBarcodeFocus)
                {
                    if (_CurrentBarcodeFocusPageIndex != _LastUserSetBarcodeFocusPageIndex)
                    {
                        if (_CurrentBarcodeFocusPageIndex >= 0)
                        {
                            _Controllers[_CurrentBarcodeFocusPageIndex].RemoveBarcodeFocus();
                        }
                        
                        _CurrentBarcodeFocusPageIndex = _LastUserSetBarcodeFocusPageIndex;
                        _Controllers[_CurrentBarcodeFocusPageIndex].SetBarcodeFocus();
                    }
                    
                    return;
                }
                if (first > _LastUserSetBarcodeFocusPageIndex)
                {
                    for (int i = first; i <= last; i++)
                    {
                        if (TrySetBarcodeFocus(i))
                        {
                            return;
                        }
                    }
                }
                else
                {
                    for (int i = last; i >= first; i--)
                    {
                        if (TrySetBarcodeFocus(i))
                        {
                            return;
                        }
                    }
                }
                _CurrentBarcodeFocusPageIndex = -1;
                // The user's choice is forgotten only when it points past the end of the list.
                if (_LastUserSetBarcodeFocusPageIndex > _Controllers.Count - 1)
                {
                    _LastUserSetBarcodeFocusPageIndex = -1;
                }
            }
        }
        
        /// <summary>
        /// Pages report a user-chosen focus here, and MovePageFocus records it as the user's
        /// choice.
        /// </summary>
        void ICardActionListener.OnPageFocusSelected(int index)
        {
            MovePageFocus(index);
        }

        void IListActionListener.OnPageFocusSelected(int index)
        {
            MovePageFocus(index);
        }

        void IHomeActionListener.OnPageFocusSelected(int index)
        {
            MovePageFocus(index);
        }

        private void MovePageFocus(int index)
        {
            MovePageFocus(index, false);
        }

        /// <summary>
        /// Records index as the user's choice, moves page focus to it, brings it into view, and
        /// gives it barcode focus if it can take it. Indices past the end are clamped: with 3
        /// pages, 5 becomes 2. Nothing happens when the list is empty or the page already has
        /// focus.
        /// </summary>
        private void MovePageFocus(int index, bool justOpened)
        {
            if (_Controllers.Count == 0 || index == _CurrentFocusedPageIndex)
            {
                return;
            }
            
            if (_Controllers.Count - 1 < index)
            {
                index = _Controllers.Count - 1;
            }
            _LastUserSetFocusedPageIndex = index;
            
            if (_Controllers.Count > _CurrentFocusedPageIndex)
            {
                _Controllers[_CurrentFocusedPageIndex].RemovePageFocus();
            }
            _Controllers[index].SetPageFocus();
            SelectPage(_Controllers[index]);
            TrySetBarcodeFocus(index, justOpened);

            _CurrentFocusedPageIndex = index;
        }

        /// <summary>
        /// Lets pages control barcode focus by tag. An empty tag only clears the current index.
        /// RemoveAndMoveFocus is ignored when another page holds barcode focus. Remove takes focus
        /// from the current page and gives it to the tagged page. SetWithoutFocus only records the
        /// tagged page. Any other type recomputes focus through MoveBarcodeFocusIfNeeded.
        /// </summary>
        void IBarcodeFocusSetter.SetBarcodeFocus(string tagName, BarcodeFocusSetType type)
        {
            if (String.IsNullOrEmpty(tagName))
            {
                _CurrentBarcodeFocusPageIndex = -1;
                return;
            }
            
            int index = GetPageIndex(tagName);
            // index > 0 means the tagged page was found after home.
            if (type == BarcodeFocusSetType.RemoveAndMoveFocus && index > 0 && _CurrentBarcodeFocusPageIndex != index)
            {
                return;
            }
            
            if (type == BarcodeFocusSetType.Remove && _CurrentBarcodeFocusPageIndex != -1)
            {
                _Controllers[_CurrentBarcodeFocusPageIndex].RemoveBarcodeFocus();
            }
            
            if (type == BarcodeFocusSetType.SetWithoutFocus || type == BarcodeFocusSetType.Remove)
            {
                _CurrentBarcodeFocusPageIndex = index;
                _LastUserSetBarcodeFocusPageIndex = index;
                if (type == BarcodeFocusSetType.Remove)
                {
                    _Controllers[index].SetBarcodeFocus();
                }
            }
            else
            {
                MoveBarcodeFocusIfNeeded();
            }
        }
        
        /// <summary>
        /// Walks left from index down to 1, so home is excluded, and gives barcode focus to the
        /// first page that can take it, recording it as both the current page and the user's
        /// choice. If no page can, both are set to -1. Does nothing when the focus marker is
        /// hidden.
        /// </summary>
        private void TrySetUserBarcodeFocusToAPreviousPage(int index)
        {
            if (!BarcodeManager.IsFocusVisible)
            {
                return;
            }
            
            bool found = false;
            for (int i = index; i > 0; i--)
            {
                if (_Controllers[i].CanBarcodeFocus)
                {
                    // That page already holds barcode focus as the user's choice, so nothing
                    // changes.
                    if (_CurrentBarcodeFocusPageIndex == i && _LastUserSetBarcodeFocusPageIndex == i)
                    {
                        return;
                    }

                    if (_CurrentBarcodeFocusPageIndex >= 0 && _CurrentBarcodeFocusPageIndex < _Controllers.Count)
                    {
                        _Controllers[_CurrentBarcodeFocusPageIndex].RemoveBarcodeFocus();
                    }
                    
                    _CurrentBarcodeFocusPageIndex = i;
                    _LastUserSetBarcodeFocusPageIndex = i;
                    
                    _Controllers[i].SetBarcodeFocus();
                    found = true;
                    break;
                }
            }
            if (!found)
            {
                _CurrentBarcodeFocusPageIndex = -1;
                _LastUserSetBarcodeFocusPageIndex = -1;
            }
        }
        
        /// <summary>
        /// Key presses are ignored during an online/offline switch or when shortcuts are off.
        /// Otherwise an open modal menu gets the key first, then the page with page focus.
        /// </summary>
        public override bool OnKeyDown(int key)
        {
            if (IsSwitchOnlineOfflineInProgress || !SessionManager.Instance.ShortcutSettingsManager.ShortcutEnabled)
            {
                return false;
            }

            if (MNPlatform.Inst.ModalMenuHandler.OnKeyDown(key))
            {
                return true;
            }
            
            return _Controllers[_CurrentFocusedPageIndex].OnKeyDown(key);
        }
        
        /// <summary>
        /// Key releases are also passed on when only close-on-Enter/Esc is enabled. An open picture
        /// import or file dialog swallows them, iOS hands them to the base class, and otherwise the
        /// modal menu and then the focused page get them.
        /// </summary>
        public override bool OnKeyUp(int key)
        {
            if (IsSwitchOnlineOfflineInProgress || (!SessionManager.Instance.ShortcutSettingsManager.ShortcutEnabled &&
                                                     !SessionManager.Instance.ShortcutSettingsManager.CloseWindowOnEnterEscEnabled))
            {
                return false;
            }

            if (MNPlatform.Inst.PictureImportHandler.IsDialogVisible || MNPlatform.Inst.FileOpenSaveHandler.IsDialogVisible)
            {
                return true; // do not pass on any key to upper
            }
            
            if (MNPlatform.Inst.PlatformType == MNPlatformType.iOS)
            {
                return base.OnKeyUp(key);
            }
            
            if (MNPlatform.Inst.ModalMenuHandler.OnKeyUp(key))
            {
                return true;
            }

            return _Controllers[_CurrentFocusedPageIndex].OnKeyUp(key);
        }

        /// <summary>
        /// True while either direction of the online/offline switch is running.
        /// </summary>
        private bool IsSwitchOnlineOfflineInProgress
        {
            get { return _IsGoOnlineInProgress || _IsGoOfflineInProgress; }
        }

        /// <summary>
        /// Called with the index just left of a closed page. Only when that page is now the last
        /// page and is a list, it scrolls to its item and clears its selection.
        /// </summary>
        private void RemoveSelectionIfNeeded(int index)
        {
            if (_Controllers.Last() == _Controllers[index] &&
                _Controllers[index] is ListController)
            {
                ((ListController)_Controllers[index]).ScrollToListItem();
                ((ListController)_Controllers[index]).RemoveSelection();
            }
        }

        /// <summary>
        /// Tears down the pages screen. ClosePage(0) removes every page, home included, while the
        /// view still exists. The view is destroyed only after the dialog helpers and the barcode
        /// manager are detached. GPS, the synchronizer, the connection manager and its handlers,
        /// the session and the shared starter are released last.
        /// </summary>
        public override void Destroy()
        {
            Trace.LogInfo("PagesController::Destroy: called");
            
            base.Destroy();
            
            ClosePage(0);
            
            MNPlatform.Inst.ModalDialogHandler.PagesController = null;
            MNPlatform.Inst.MessageBoxHelper.PagesController = null;
            
            BarcodeManager.SetBarcodeListener(null);
            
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

            GC.Collect();
        }
    }
}

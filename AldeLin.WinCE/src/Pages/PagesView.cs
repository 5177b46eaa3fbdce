using System;
using System.Collections.Generic;
using System.Windows.Forms;
using AldeLin.Utils;
using AldeLin.Utils.Modal;
using AldeLin.Utils.BackgroundWorkHelper;
using AldeLin.State;
using AldeLin.ListAndCard.ActionProcessing;
using AldeLin.Lock;
using AldeLin.ViewModelController;



namespace AldeLin.Pages
{
    /// <summary>
    /// Shows each page as a modal dialog stacked on the previous one instead of as tabs; many
    /// IPagesView members are empty here for that reason.
    /// </summary>
    class PagesView : UserControlWithProgressBase, IPagesView
    {
		PagesController _PagesController;
		Action<int> _DelSelChanged;
        List<Object> _Owners = new List<Object>();
		bool _IsDestroyInProgress;
		Action<Action> _OnLoadedDel;
		Func<int, bool> _BackDel;

        public PagesView(AppState appState, PageActionProcessingResult restoreProcessingRes, Action loggedOutAction)
        {					
			// This view is never shown; its window handle lets its progress and dialogs be invoked on
			// the thread that created it.
			CreateHandle();
			_PagesController = new PagesController(this, this, appState, restoreProcessingRes, loggedOutAction);
			// This view itself is never shown, so it counts as loaded once the work that created it
			// is done.
			BeginInvoke(new Action(() => _OnLoadedDel(() => { })));
        }

        public void Init(TitlebarDescriptor title, Action<int> delSelChanged, Func<int, bool> backDel, Action<MNOrientation> orientationChangedDel,
            Action<Action> onLoadedDel, Action<PageNavigationType> pageNavigationClicked, Func<string, bool> pushNotificationDel, Action<bool> viewModeChanged,
            Action changedToNormalPageViewMode, Action<string> handleCalendarDel, Action<LockResult> handleUnlockResultDel, string logoPath)
        {
            _DelSelChanged = delSelChanged;
            _OnLoadedDel = onLoadedDel;
            _BackDel = backDel;
        }

        #region IPagesView Members

        public void AddPage(AldeLin.ViewModelController.PageControllerBase controller, bool withScroll)
        {
            // The title and the connection state reach the page through its controller's title bar.
            PageUserControl page = (PageUserControl)controller.View;
			page.PageImagePath = controller.GetPageImagePath();
			// The page's header menu button lists its controller's main menu and hands the chosen id back.
			page.SetMainMenuClicked(controller.GetMainMenuItems);
			page.SetMainMenuItemClicked(controller.OnMainMenuItemClicked);

			// Index of the newest controller, used as the dialog owner slot; one owner object is
			// added for each new stacking level and then reused.
			int controllersIndex = _PagesController == null ? 0 : _PagesController.Controllers.Count - 1;
            if (controllersIndex > _Owners.Count-1)
            {
                _Owners.Add(new object());
            }


			// Shown as a page: its dialog keeps the controller when closed, which the pages
			// controller destroys itself when it closes the page.
			MNPlatform.Inst.ModalDialogHandler.ShowPage(_Owners[controllersIndex], controller);

			// The page's close button is the back key of its page: it closes the page above the
			// first one, and on the first one asks whether to log out.
			page.SetCloseClicked(() => _BackDel(controllersIndex));

			// Throws if SetSelectionChanged has not been called first.
			_DelSelChanged(controllersIndex);
        }

        public void ResizePages(int pageWidth)
        {
		}

		public void SetPageTitle(int index, string title)
        {
			((PageUserControl)_PagesController.Controllers[index].View).SetTitle(title);
        }

		public void ClosePage(int index)
        {
			// Closing page 0 tears down the whole controller; the flag makes a re-entrant close
			// during Destroy skip this branch.
			if (index == 0 && !_IsDestroyInProgress)
			{
				_IsDestroyInProgress = true;
				_PagesController.Destroy();
				_PagesController = null;
				return;
			}

			// Hides from the top of the stack down to the given index, so every page above it
			// closes too.
			for (int i = _PagesController.Controllers.Count - 1; i >= index; i--)
			{
				MNPlatform.Inst.ModalDialogHandler.HideModalDialog(_PagesController.Controllers[i]);
			}

			_DelSelChanged(index - 1);
        }

        public void SelectPage(int index)
        {
        }

		public void SetSelectionChanged(Action<int> delSelChanged)
        {
			_DelSelChanged = delSelChanged;
		}

        public void ModifyToolBarItem(AldeLin.MNMenuItem item)
        {
        }

        public void SetMainMenuClicked(Action<AldeLin.ViewModelController.MNRect> func)
        {
		}

        public void SetBackKeyClicked(Func<int, bool> backDel)
        {
        }

        /// <summary>
        /// The page on top of the stack is the one shown.
        /// </summary>
        public int SelectedIndex
        {
            get { return ItemsCount - 1; }
        }

        public int ItemsCount
        {
            get { return _PagesController == null ? 1 : _PagesController.Controllers.Count; }
        }

        public void SetOrientationChanged(Action<ViewModelController.MNOrientation> orientationChangedDel)
        {
        }

        public int VisiblePagesCount
        {
            get { return 1; }
        }

        public void OnViewModeChanged(bool isTablet)
        {
        }

        public void SignPageReplaced(int index)
        {
        }

        public void ChangePageViewMode(int indexV, bool fullscreen)
        {
        }

        #endregion

		public override void Destroy()
		{
			base.Destroy();
			_DelSelChanged = null;
		}
	}
}

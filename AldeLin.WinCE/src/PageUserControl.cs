/*
 * Turns a Windows Forms user control into a page view whose header mirrors a title bar descriptor,
 * and whose close, menu and load events run callbacks set by its owner. Subclasses supply the
 * header by overriding GetHeaderControl; while it returns null, every header setter returns at
 * once and changes nothing. SetTitlebarDescriptor stores the descriptor, points the close callback
 * at its right icon and draws the title, offline sign and sync state at once; ShowTitlebarChanges
 * redraws them later. Destroy drops the callbacks before the base control is torn down.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using AldeLin.Controls;
using AldeLin.Pages;
using AldeLin.Resources.Strings;
using AldeLin.ViewModelController;

namespace AldeLin
{
    public class PageUserControl : MNUserControl, IPageView
    {
        /// <summary>
        /// SetIsOffline stores this before it checks for a header, so subclasses can read the
        /// offline state even on pages without one.
        /// </summary>
        protected bool _IsOffline;
        private System.Action _CloseDel;
        private System.Func<List<MNMenuItem>> _MainMenuClicked;
        private System.Action<string> _MainMenuItemClicked;
        private System.Action _Loaded;

        /// <summary>
        /// Without a delegate set (SetCloseClicked), the title bar descriptor closes the page.
        /// </summary>
        protected virtual void OnCloseClicked()
        {
            // A page of the pages' controller is closed through its title bar's close icon (the
            // left one in the modern design, else the right one).
            if (_CloseDel == null && _TitlebarDescriptor != null)
            {
                // Reached only when no close callback is set but a descriptor is, for example
                // after SetCloseClicked(null) or Destroy, because SetTitlebarDescriptor always
                // installs a callback.
                if (AldeLin.Utils.ThemeManager.Instance.IsModernDesign)
                    _TitlebarDescriptor.LeftIconClick(null);
                else
                    _TitlebarDescriptor.RightIconClick(null);
                return;
            }
            // Runs either the callback from SetCloseClicked or the one that SetTitlebarDescriptor
            // installed.
            _CloseDel();
        }

        /// <summary>
        /// Default for pages without a header; subclasses return their header here, and the setters
        /// below call this again on every use.
        /// </summary>
        protected virtual HeaderControl GetHeaderControl()
        {
            return null;
        }

        /// <summary>
        /// Asks the owner for the main menu's items through the delegate from SetMainMenuClicked,
        /// so that setter must have run first.
        /// </summary>
        protected List<MNMenuItem> OnMainMenuClicked()
        {
            return _MainMenuClicked();
        }

        /// <summary>
        /// Passes the chosen item's id to the delegate from SetMainMenuItemClicked, which must have
        /// been set first.
        /// </summary>
        protected void OnMainMenuItemClicked(string id)
        {
            _MainMenuItemClicked(id);
        }

        #region IPageView

        public void SetTitle(string title)
        {
            if (GetHeaderControl() == null)
            {
                return;
            }
            GetHeaderControl().Title = title;
        }

        public void SetIsOffline(bool offline)
        {
            this._IsOffline = offline;
            if (GetHeaderControl() == null)
            {
                return;
            }
            GetHeaderControl().IsOfflineIconVisible = offline;
        }

        public void SetConnectionState(ConnDisplayedState state)
        {
            if (GetHeaderControl() == null)
            {
                return;
            }

            // InProgress, Error and Warning each set exactly one of the three flags; any other
            // state, such as Nothing, clears all three.
            if (state == ConnDisplayedState.InProgress)
            {
                GetHeaderControl().IsBackgroundSyncInProgress = true;
                GetHeaderControl().IsBackgroundSyncError = false;
                GetHeaderControl().IsBackgroundSyncWarning = false;
            }
            else if (state == ConnDisplayedState.Error)
            {
                GetHeaderControl().IsBackgroundSyncInProgress = false;
                GetHeaderControl().IsBackgroundSyncError = true;
                GetHeaderControl().IsBackgroundSyncWarning = false;
            }
            else if (state == ConnDisplayedState.Warning)
            {
                GetHeaderControl().IsBackgroundSyncInProgress = false;
                GetHeaderControl().IsBackgroundSyncError = false;
                GetHeaderControl().IsBackgroundSyncWarning = true;
            }
            else
            {
                GetHeaderControl().IsBackgroundSyncInProgress = false;
                GetHeaderControl().IsBackgroundSyncError = false;
                GetHeaderControl().IsBackgroundSyncWarning = false;
            }
        }

        public int PageWidth
        {
            // The value is dropped and there is no getter, so setting the width has no effect
            // here.
            set { return; }
        }

        public void SetMainMenuClicked(System.Func<List<MNMenuItem>> mainMenuClicked)
        {
            this._MainMenuClicked = mainMenuClicked;
        }

        public void SetMainMenuItemClicked(System.Action<string> mainMenuItemClicked)
        {
            this._MainMenuItemClicked = mainMenuItemClicked;
        }


        public void SetCloseClicked(System.Action del)
        {
            this._CloseDel = del;
        }

        public virtual string PageImagePath { get; set; }

        private TitlebarDescriptor _TitlebarDescriptor;

        public void SetTitlebarDescriptor(TitlebarDescriptor titlebarDescriptor)
        {
            _TitlebarDescriptor = titlebarDescriptor;
            // The header's close button is the title bar's right icon: it closes the page.
            _CloseDel = () => titlebarDescriptor.RightIconClick(null);
            // Passing null works because ShowTitlebarChanges never reads its argument.
            ShowTitlebarChanges(null);
        }

        /// <summary>
        /// The header shows the title, the offline sign and the background sync state of the
        /// descriptor, whichever of them changed.
        /// </summary>
        public void ShowTitlebarChanges(IList<TitlebarProperty> titleBarChanges)
        {
            // Without a descriptor nothing is redrawn. The changes list is ignored, so each call
            // refreshes the title, the offline sign and the sync state together.
            if (_TitlebarDescriptor == null)
            {
                return;
            }
            SetTitle(_TitlebarDescriptor.FirstLine);
            SetIsOffline(_TitlebarDescriptor.IsOffline);
            // Error wins over warning, and warning over in progress: a descriptor with both
            // IsBGSyncError and IsBGSyncInProgress true shows Error.
            SetConnectionState(_TitlebarDescriptor.IsBGSyncError ? ConnDisplayedState.Error
                : _TitlebarDescriptor.IsBGSyncWarning ? ConnDisplayedState.Warning
                : _TitlebarDescriptor.IsBGSyncInProgress ? ConnDisplayedState.InProgress
                : ConnDisplayedState.Nothing);
        }

        public void SetPageFocus()
        {
            Focus();
        }

        /// <summary>
        /// Does nothing; focus is not taken away from the control.
        /// </summary>
        public void RemovePageFocus()
        {
        }

        #endregion

        public override void Destroy()
        {
            // The page drops its references to the owner's callbacks before base.Destroy runs;
            // _TitlebarDescriptor stays set.
            this._CloseDel = null;
            this._MainMenuClicked = null;
            this._MainMenuItemClicked = null;
            this._Loaded = null;

            base.Destroy();
        }

        public static void SetMenuItems(Menu.MenuItemCollection menuItems)
        {
            string translated;

            // Each item's current text is used as the resource key. When the lookup gives null or
            // empty, the text stays, so an item whose text has no entry keeps it. Recursion covers
            // submenus, so one call translates a whole menu tree. A second call would look up the
            // already translated texts as keys.
            foreach (MenuItem item in menuItems)
            {
                translated = Strings.ResourceManager.GetString(item.Text);
                if (!string.IsNullOrEmpty(translated)) item.Text = translated;
                if (item.MenuItems.Count > 0) SetMenuItems(item.MenuItems);
            }
        }

        public void SetOnLoadedDelegate(System.Action del)
        {
            this._Loaded = del;
        }

        public void OnLoaded()
        {
            // Does nothing when SetOnLoadedDelegate was never called or Destroy has cleared the
            // delegate.
            if (_Loaded != null) _Loaded();
        }
    }
}

/*
 * Holds the display state of one page: toolbar visibility and items, a titlebar wrapper, focus
 * highlighting, side margins and full-screen mode. Callers supply delegates through InitEvents,
 * SetToolBarClicked and SetOnPageFocusSetAction. The full-screen button command forwards to the
 * delegate from InitEvents. FullScreenChanged records the new mode and column number before
 * notifying OnFullScreenChanged. Focus is exposed to the view only through PageBorder, whose
 * colour follows the flag changed by SetPageFocus and RemovePageFocus, and Destroy drops the four
 * delegates held here after the base teardown.
 */
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using AldeLin.Common.ViewModelController;
using System;
using System.Collections.Generic;

namespace AldeLin.ViewModelController
{
    public abstract class PageViewModelBase : ToolbarViewModelBase
    {
        /// <summary>
        /// Stored by SetToolBarClicked and cleared in Destroy; nothing in this class invokes it, so
        /// calling it is left to derived pages.
        /// </summary>
        protected Action<string, MNRect, bool?> _DelToolBarClicked;

        /// <summary>
        /// Runs on every SetPageFocus call, even when the page was already focused, because the
        /// early return in SetIsPageFocused only skips the notification.
        /// </summary>
        Action _OnPageFocusSetAction;


        #region Public properties

        bool _IsToolbarVisible;
        /// <summary>
        /// Gets the IsToolbarVisible property. Changes to that property's value raise the PropertyChanged event. 
        /// Use SetToolbarVisibility to change it.
        /// </summary>
        public bool IsToolbarVisible
        {
            get
            {
                return _IsToolbarVisible;
            }
            // Outside code changes visibility only through SetToolbarVisibility; PropertyChanged
            // is raised on every assignment, even when the value is the same.
            private set
            {
                _IsToolbarVisible = value;

                RaisePropertyChanged("IsToolbarVisible");
            }
        }

        int _PageWidth;

        /// <summary>
        /// Gets or sets the PageWidth property. Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public int PageWidth
        {
            get
            {
                return _PageWidth;
            }
            set
            {
                _PageWidth = value;

                RaisePropertyChanged("PageWidth");
            }
        }

        public TitlebarDescriptorViewModel TitlebarDescriptor { get; private set; }

        /// <summary>
        /// Builds a fresh wrapper on each call without raising PropertyChanged, whereas
        /// ShowTitlebarChanges does announce TitlebarDescriptor.
        /// </summary>
        public void SetTitlebarDescriptor(TitlebarDescriptor titlebarDescriptor)
        {
            TitlebarDescriptor = new TitlebarDescriptorViewModel(titlebarDescriptor);
        }

        public int ColumnNumber { get; set; }

        public bool IsPageFocused => _IsPageFocused;

        private void SetIsPageFocused(bool focused)
        {
            // Returning on an unchanged flag keeps repeated focus calls from raising redundant
            // notifications.
            if (_IsPageFocused == focused)
                return;
            _IsPageFocused = focused;
            // PageBorder is announced rather than IsPageFocused, because PageBorder is the value
            // computed from this flag.
            RaisePropertyChanged(nameof(PageBorder));
        }

        protected bool _IsPageFocused = false;
        public MNColor PageBorder
        {
            get
            {
                // A new colour object on each read: the highlight background when focused, the
                // page background otherwise.
                return _IsPageFocused ? new MNColor(MNColorType.HighlightBackground) : new MNColor(MNColorType.PageBackground);
            }
        }

        /// <summary>
        /// Side margins of 1 on a UWP phone and 3 everywhere else; IsUWPApp and IsPhone are not
        /// declared in this class.
        /// </summary>
        public MNThickness ViewMargin => IsUWPApp && IsPhone ? new MNThickness(1, 0, 1, 0) : new MNThickness(3, 0, 3, 0);

        public virtual bool IsFullScreenModeChangeButtonVisible { get; private set; }
        public string FullScreenModeChangeButtonImageNameOrPath { get; private set; }

        public RelayCommand FullScreenModeChangeButtonCommand { get; set; }

        Action _FullScreenModeChangeDel;

        public bool IsFullScreenMode { get; private set; }
        #endregion //Public properties

        //Events

        public System.Action<bool, int> OnFullScreenChanged;

        public PageViewModelBase()
        {
            // The command calls _FullScreenModeChangeDel, so InitEvents has to run before the
            // button is used.
            FullScreenModeChangeButtonCommand = new RelayCommand(OnFullScreenModeChangeButtonCommand);
        }

        public void InitEvents(Action fullScreenModeChangeDel)
        {
            _FullScreenModeChangeDel = fullScreenModeChangeDel;
        }

        public void SetToolBarItems(IList<AldeLin.MNMenuItem> items)
        {
            ToolbarViewModel.UpdateItems(items);
        }

        public void SetToolbarVisibility(bool visible, bool longerCaptionDisplayNeeded)
        {
            // Visibility is announced before the caption setting reaches the toolbar view model.
            IsToolbarVisible = visible;

            ToolbarViewModel.DisplayLongerCaption = longerCaptionDisplayNeeded;
        }

        public void SetToolBarClicked(Action<string, MNRect, bool?> del)
        {
            _DelToolBarClicked = del;
        }

        public virtual void SetPageFocus()
        {
            SetIsPageFocused(true);
            _OnPageFocusSetAction?.Invoke();
        }

        public virtual void RemovePageFocus()
        {
            SetIsPageFocused(false);
        }

        public void SetOnPageFocusSetAction(Action action)
        {
            _OnPageFocusSetAction = action;
        }

        private void OnFullScreenModeChangeButtonCommand()
        {
            // Requires a delegate stored by InitEvents; there is no null check.
            _FullScreenModeChangeDel();
        }

        public virtual void FullScreenChanged(bool isFullScreen, int columnNumber)
        {
            // Mode and column are stored before the listener runs, so handlers that read
            // IsFullScreenMode or ColumnNumber see the new values; neither property raises
            // PropertyChanged.
            IsFullScreenMode = isFullScreen;
            ColumnNumber = columnNumber;
            OnFullScreenChanged?.Invoke(isFullScreen, columnNumber);
        }

        public void ShowTitlebarChanges(IList<TitlebarProperty> changes)
        {
            // Announces the descriptor first, then lets the wrapper announce each changed
            // property; SetTitlebarDescriptor must have been called first, since Update is called
            // on the wrapper.
            RaisePropertyChanged(nameof(TitlebarDescriptor));
            TitlebarDescriptor.Update(changes);
        }

        public override void Destroy()
        {
            // Base teardown runs first, then the stored delegates are dropped so this page no
            // longer keeps their targets reachable.
            base.Destroy();

            _DelToolBarClicked = null;

            _FullScreenModeChangeDel = null;

            OnFullScreenChanged = null;

            _OnPageFocusSetAction = null;
        }
    }
}

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using AldeLin.Lock;
using AldeLin.ViewModelController;

namespace AldeLin.Pages
{
    /// <summary>
    /// The page strip after login: the open pages (their controllers) and the selected one. The
    /// host shows the pages and passes its events (back key, rotation, navigation, push
    /// notifications, calendar, unlock) on to the pages controller.
    /// </summary>
    public class PagesViewModel : ProgressViewModelBase, IPagesView
    {
        private readonly int _PageWidth;
        private Action<string> _DelToolBarCommand;
        private Action<int, bool> _ScrollToPage;
        private Action<int> _PageCountChanged;
        private Action<int> _SwitchFullScreen;

        private Action<int> _DelSelChanged;
        private Func<int, bool> _BackDel;
        private Action<MNOrientation> _OrientationChangedDel;
        private Action<PageNavigationType> _PageNavigationClicked;
        private Func<string, bool> _PushNotificationDel;
        private Action<bool> _ViewModeChanged;
        private Action _ChangedToNormalPageViewMode;
        private Action<string> _HandleCalendarDel;
        private Action<LockResult> _HandleUnlockResultDel;

        private int _SelectedIndex = -1;

        public PagesViewModel(int pageWidth, Action<string> delToolBarCommand, Action<int, bool> scrollToPage, Action<int> pageCountChanged, Action<int> switchFullScreen)
        {
            _PageWidth = pageWidth;
            _DelToolBarCommand = delToolBarCommand;
            _ScrollToPage = scrollToPage;
            _PageCountChanged = pageCountChanged;
            _SwitchFullScreen = switchFullScreen;
        }

        public ObservableCollection<PageControllerBase> Items { get; } = new ObservableCollection<PageControllerBase>();

        public TitlebarDescriptorViewModel TitlebarDescriptor { get; private set; }

        public string LogoPath { get; private set; }

        public void Init(TitlebarDescriptor title, Action<int> delSelChanged, Func<int, bool> backDel, Action<MNOrientation> orientationChangedDel,
            Action<Action> onLoadedDel, Action<PageNavigationType> pageNavigationClicked, Func<string, bool> pushNotificationDel,
            Action<bool> viewModeChanged, Action changedToNormalPageViewMode, Action<string> handleCalendarDel,
            Action<LockResult> handleUnlockResultDel, string logoPath)
        {
            TitlebarDescriptor = new TitlebarDescriptorViewModel(title);
            LogoPath = logoPath;
            _DelSelChanged = delSelChanged;
            _BackDel = backDel;
            _OrientationChangedDel = orientationChangedDel;
            SetOnLoadedDelegate(onLoadedDel);
            _PageNavigationClicked = pageNavigationClicked;
            _PushNotificationDel = pushNotificationDel;
            _ViewModeChanged = viewModeChanged;
            _ChangedToNormalPageViewMode = changedToNormalPageViewMode;
            _HandleCalendarDel = handleCalendarDel;
            _HandleUnlockResultDel = handleUnlockResultDel;
            RaisePropertyChanged(nameof(TitlebarDescriptor));
            RaisePropertyChanged(nameof(LogoPath));
        }

        /// <summary>
        /// A new page goes to the end of the strip and becomes the selected one.
        /// </summary>
        public virtual void AddPage(PageControllerBase controller, bool withScroll)
        {
            Items.Add(controller);
            _PageCountChanged?.Invoke(Items.Count);
            Select(Items.Count - 1, withScroll);
        }

        /// <summary>
        /// Closes the page and every page after it; the page before it becomes the selected one.
        /// </summary>
        public virtual void ClosePage(int index)
        {
            for (int i = Items.Count - 1; i >= index && i >= 0; i--)
            {
                Items.RemoveAt(i);
            }

            _PageCountChanged?.Invoke(Items.Count);
            Select(Math.Min(index, Items.Count) - 1, true);
        }

        public void SelectPage(int index)
        {
            Select(index, true);
        }

        private void Select(int index, bool withScroll)
        {
            _SelectedIndex = index;
            RaisePropertyChanged(nameof(SelectedIndex));
            if (index >= 0)
            {
                _ScrollToPage?.Invoke(index, withScroll);
            }

            _DelSelChanged?.Invoke(index);
        }

        /// <summary>
        /// A menu item changed (e.g. its image): the pages' toolbars show the new image.
        /// </summary>
        public void ModifyToolBarItem(MNMenuItem item)
        {
            foreach (var controller in Items)
            {
                (controller.View as ToolbarViewModelBase)?.SetToolbarItemImage(item.Id, item.ImageNameOrPath);
            }
        }

        public int SelectedIndex => _SelectedIndex;

        public int ItemsCount => Items.Count;

        /// <summary>
        /// As many pages as fit side by side on the screen, at least one.
        /// </summary>
        public int VisiblePagesCount => _PageWidth > 0 ? Math.Max(1, Math.Min(Items.Count, (int)(ScreenWidth / _PageWidth))) : 1;

        /// <summary>
        /// The host reports a change between phone and tablet layout.
        /// </summary>
        public void OnViewModeChanged(bool isTablet)
        {
            _ViewModeChanged?.Invoke(isTablet);
            RaisePropertyChanged(nameof(VisiblePagesCount));
        }

        /// <summary>
        /// The controller of the page at the index has a new view: the strip shows the page anew.
        /// </summary>
        public void SignPageReplaced(int index)
        {
            Items[index] = Items[index];
        }

        public void ChangePageViewMode(int indexV, bool fullscreen)
        {
            _SwitchFullScreen?.Invoke(fullscreen ? indexV : -1);
        }

        public void ShowTitlebarChanges(IList<TitlebarProperty> titlebarProperties)
        {
            TitlebarDescriptor.Update(titlebarProperties);
        }

        // Events of the host, passed on to the pages controller.

        public void OnToolBarCommand(string id) => _DelToolBarCommand?.Invoke(id);

        public bool OnBackKeyPressed() => _BackDel != null && _BackDel(_SelectedIndex);

        public void OnOrientationChanged(MNOrientation orientation) => _OrientationChangedDel?.Invoke(orientation);

        public void OnPageNavigationClicked(PageNavigationType type) => _PageNavigationClicked?.Invoke(type);

        public bool HandlePushNotification(string extraData) => _PushNotificationDel != null && _PushNotificationDel(extraData);

        public void OnChangedToNormalPageViewMode() => _ChangedToNormalPageViewMode?.Invoke();

        public void HandleCalendarAction(string absoluteUri) => _HandleCalendarDel?.Invoke(absoluteUri);

        public void HandleUnlockResult(LockResult lockResult) => _HandleUnlockResultDel?.Invoke(lockResult);

        public override void Destroy()
        {
            base.Destroy();
            Items.Clear();
            _DelToolBarCommand = null;
            _ScrollToPage = null;
            _PageCountChanged = null;
            _SwitchFullScreen = null;
            _DelSelChanged = null;
            _BackDel = null;
            _OrientationChangedDel = null;
            _PageNavigationClicked = null;
            _PushNotificationDel = null;
            _ViewModeChanged = null;
            _ChangedToNormalPageViewMode = null;
            _HandleCalendarDel = null;
            _HandleUnlockResultDel = null;
        }
    }
}

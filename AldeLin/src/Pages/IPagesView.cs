/*
 * Contract for the host view that holds the open pages. Init wires selection, back, orientation,
 * load, navigation, push notification, view mode, calendar and unlock callbacks. Pages are then
 * added, selected and closed by index, and SelectedIndex, ItemsCount and VisiblePagesCount report
 * the current state.
 */
using AldeLin.Lock;
using AldeLin.ViewModelController;
using System;
using System.Collections.Generic;

namespace AldeLin.Pages
{
    public enum PageNavigationType
    {
        First,
        Prev,
        Next,
        Last
    }

    public interface IPagesView : IProgressView, IViewBase
    {
        /// <summary>
        /// backDel and pushNotificationDel return a bool to the view, while onLoadedDel hands the
        /// presenter an Action rather than plain data.
        /// </summary>
        void Init(
            TitlebarDescriptor title,
            Action<int> delSelChanged, 
            Func<int, bool> backDel, 
            Action<MNOrientation> orientationChangedDel, 
            Action<Action> onLoadedDel,
            Action<PageNavigationType> pageNavigationClicked,
            Func<string, bool> pushNotificationDel,
            Action<bool> viewModeChanged,
            Action changedToNormalPageViewMode,
            Action<string> handleCalendarDel,
            Action<LockResult> handleUnlockResultDel,
            string logoPath);

        void AddPage(PageControllerBase controller, bool withScroll);
        void ClosePage(int index);

        void SelectPage(int index);
        void ModifyToolBarItem(MNMenuItem item);

        int SelectedIndex { get; }
        int ItemsCount { get; }
        int VisiblePagesCount { get; }

        void OnViewModeChanged(bool isTablet);

        void SignPageReplaced(int index);

        void ChangePageViewMode(int indexV, bool fullscreen);

        void ShowTitlebarChanges(IList<TitlebarProperty> titlebarProperties);
    }
}

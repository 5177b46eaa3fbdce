/*
 * Toolbar handling for list and card page views; clicks return through the delegate passed to
 * SetToolBarClicked, with a string, a rectangle and an optional flag.
 */
using System;
using System.Collections.Generic;
using AldeLin.Pages;
using AldeLin.ViewModelController;

namespace AldeLin.ListAndCard
{
    public interface IListAndCardViewBase : IPageView, IViewBase
    {
        void SetToolBarItems(IList<MNMenuItem> items);
        void SetToolBarClicked(Action<string, MNRect, bool?> del);
        void SetToolbarVisibility(bool visible, bool longerCaptionDisplayNeeded);
        void CloseToolbarIfOpened();
        void HandleToolbarShow();
    }
}

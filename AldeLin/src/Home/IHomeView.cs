/*
 * Declares the home page view, which is filled with grouped rows and wired to click, open/close
 * and loaded callbacks.
 */
using AldeLin.Pages;
using AldeLin.Style;
using System;
using System.Collections.Generic;

namespace AldeLin.Home
{
    public interface IHomeView : IPageView
    {
        void SetItems(List<HomeGroupItemRow> items);
        void Init(Action<HomeItemRow, bool> onItemClicked, Action<bool, HomeGroupItemRow> onGroupViewOpenedClosed, Action onLoaded, HomePageStyle homeStyle);

        /// <summary>
        /// Both actions are nullable, so one call can report group-row changes, item-row changes or
        /// both. Each map lists the changed properties per HomeRowId.
        /// </summary>
        void ShowRowChanges(HomeGroupItemRowAction? action, Dictionary<HomeRowId, List<HomeGroupItemRowProperty>> groupRowChanges, HomeItemRowAction? homeAction, Dictionary<HomeRowId, List<HomeItemRowProperty>> rowChanges);
    }
}

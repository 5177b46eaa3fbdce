/*
 * Declares what the list page calls back into, on top of the shared list/card, menu and page-event
 * contracts. It covers toolbar edits, parent actions addressed by tag name, full-screen switching
 * with a completion callback, and read-state changes for several list items at once.
 */
using AldeLin.Card;
using AldeLin.ListAndCard;
using System.Collections.Generic;
using AldeLin.Pages;
using AldeLin.ViewModelController;

namespace AldeLin.List
{
    public interface IListActionListener : IListAndCardActionListener, IMenuActionListener, IPageEventListener
    {
        void OnModifyToolBarItem(MNMenuItem item);
        void OnExecuteParentAction(string tagName, string toolbarItemId, MNRect rect, ParentActionParameters parameters);
        IList<Card.Card> GetParentCards(string tagName, ChangeLogHierarchyItem hierarchyItem);
        /// <summary>
        /// Takes a page index and returns whether it is the last opened page.
        /// </summary>
        bool IsLastOpenedPage(int index);
        void ChangePageFullScreenMode(string tagName, System.Action finished);
        void OnIsReadStateChanged(string tagName, IList<ListItemIdentifier> listItemIds, bool isRead);
    }
}

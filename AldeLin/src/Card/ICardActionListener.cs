/*
 * Card-page callbacks. It combines the list/card, menu and page listener contracts and adds
 * sync-repair close, toolbar reset, parent-card lookup and read-state updates keyed by tag name.
 */
using AldeLin.ListAndCard;
using AldeLin.Pages;
using AldeLin.ViewModelController;
using System.Collections.Generic;

namespace AldeLin.Card
{
    public interface ICardActionListener : IListAndCardActionListener, IMenuActionListener, IPageEventListener
    {
        void OnSyncRepairClose();

        IList<Card> GetParentCards(string tagName, ChangeLogHierarchyItem hierarchyItem);

        ChangeLogHierarchyItem GetChildHierarchyItem(string tagName);

        void OnToolbarReset(string tagName);

        void OnIsReadStateChanged(string tagName, bool isRead, int? unreadCount);
    }
}

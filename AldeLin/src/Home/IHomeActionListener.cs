/*
 * Declares callbacks from the home page, on top of the menu and page-event listener contracts. The
 * four Selecting methods return bool to the caller, and the listener also creates the
 * PageActionStarter.
 */
using AldeLin.Favorite;
using AldeLin.ListAndCard.ActionProcessing;
using AldeLin.Model.Configuration;
using AldeLin.Pages;
using AldeLin.ViewModelController;

namespace AldeLin.Home
{
    public interface IHomeActionListener : IMenuActionListener, IPageEventListener
    {
        bool OnMainPageSelecting(Page page);
        bool OnFavoriteSelecting(FavoriteId favoriteId);
        bool OnReportSelecting(Page page);
        bool OnReportsSelecting(Page page);
        void OnShowSynchronization();
        PageActionStarter CreatePageActionStarter();
    }
}

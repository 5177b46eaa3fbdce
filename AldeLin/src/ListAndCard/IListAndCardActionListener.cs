/*
 * Listener for list and card pages that adds refresh, action-result, page-closing and drill-down
 * queries to the menu and page event listeners it extends.
 */
using AldeLin.ListAndCard.ActionProcessing;
using AldeLin.Pages;
using AldeLin.ViewModelController;

namespace AldeLin.ListAndCard
{
    public interface IListAndCardActionListener : IMenuActionListener, IPageEventListener
    {
        void OnRefreshFinished();
        void OnPageActionProcessed(PageActionProcessingResult res);
        PageActionStarter CreatePageActionStarter();
        void StartPageClosing(int indexA);
        string GetNextVisibleDefaultDrillDownTagName(string tagName);
    }
}

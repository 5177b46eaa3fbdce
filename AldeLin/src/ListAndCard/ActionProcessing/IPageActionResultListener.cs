/*
 * Callback contract that receives a PageActionProcessingResult once a page action has been
 * processed.
 */
namespace AldeLin.ListAndCard.ActionProcessing
{
    public interface IPageActionResultListener
    {
        void OnPageActionProcessed(PageActionProcessingResult res);
    }
}

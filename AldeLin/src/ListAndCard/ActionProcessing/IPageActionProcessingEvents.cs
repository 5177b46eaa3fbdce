/*
 * Notified when page action processing starts and when it ends with its result.
 */
namespace AldeLin.ListAndCard.ActionProcessing
{
    public interface IPageActionProcessingEvents
    {
        void OnPageActionProcessingStarted();

        void OnPageActionProcessed(PageActionProcessingResult res);
    }
}

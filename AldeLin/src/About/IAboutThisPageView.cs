/*
 * View contract for a per-page about screen, filled in one Init call.
 */
namespace AldeLin.About
{
    public interface IAboutThisPageView : IViewBase
    {
        void Init(int objectId, string serviceName, string webServiceUrl, string userName, string domain, System.Action onWebServiceURLClicked, bool isDomainVisible);
    }
}

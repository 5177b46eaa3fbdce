/*
 * Holds the AppState passed at construction as a page action parameter.
 */
using AldeLin.State;

namespace AldeLin.ListAndCard.ActionProcessing
{
    public class PageActionTypeInfoParamRestore : PageActionTypeInfoParamBase    {
        public PageActionTypeInfoParamRestore(AppState appState )
        {
            this.AppState = appState;
        }
        /// <summary>
        /// Only the constructor assigns this, so the reference stays fixed afterward.
        /// </summary>
        public AppState AppState { get; private set; }
    }
}

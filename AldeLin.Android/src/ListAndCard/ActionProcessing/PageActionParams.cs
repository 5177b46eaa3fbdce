/*
 * Groups the state for one page action run: the page infos manager, progress view, accumulated
 * result, online-call and connected-offline flags, and the refreshed pages or cards.
 */
using System.Collections.Generic;

namespace AldeLin.ListAndCard.ActionProcessing
{
    public class PageActionParams
    {
        public PageInfosManager PageInfosManager { get; set; }
        public IProgressView ProgressView { get; set; }
        public PageActionResult Result { get; set; }
        public bool IsOnlineCallChecked { get; set; }
        public bool IsStartedInConnectedOfflineMode { get; set; }
        public List<RefreshedInfo> RefreshedInfos { get; set; }
    }
}

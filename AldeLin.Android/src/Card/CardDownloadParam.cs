/*
 * Carries the options for CardDownloader.LoadOrDownload and its helpers: the page and card to
 * fetch, filters, values to pre-apply, and flags steering online or offline loading, the on-open
 * function, image caching and related-value filling.
 */
using System.Collections.Generic;
using AldeLin.Model;
using AldeLin.Model.Configuration;
using AldeLin.Offline;

namespace AldeLin.Card
{
    public class CardDownloadParam
    {
        /// <summary>
        /// Page is fixed here. FillRelatedVisibleValues defaults to true, while every other flag
        /// defaults to false.
        /// </summary>
        public CardDownloadParam(Page page)
        {
            FillRelatedVisibleValues = true;
            Page = page;
        }

        public IProgressView ProgressView { get; set; }
        public Page Page { get; private set; }
        public Page ListPage { get; set; }
        public OfflineCardId CardId { get; set; }
        public IList<FilterCriteria> Filters { get; set; }
        public IList<ChangeLogModifiedValue> ModifiedValues { get; set; }
        public bool SetDefaultToModified { get; set; }
        public bool ForceOnline { get; set; }
        public bool DownloadCacheableImages { get; set; }
        public bool CallOnOpenFunction { get; set; }
        public bool FillRelatedVisibleValues { get; set; }
        public IList<Card> ParentCards { get; set; }
        public ChangeLogHierarchyItem ParentHierarchy { get; set; }
        public bool NotDeletedOnly { get; set; }
        public bool IsConnectedOffline { get; set; }
    }
}

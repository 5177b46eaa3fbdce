/*
 * Bundles the options CardDownloader.LoadOrDownload uses to locate a card, choose between local
 * and server data, apply modified values and decide whether on-open logic and cacheable image
 * downloads run. Only the page is fixed at construction.
 */
using System.Collections.Generic;
using AldeLin.Model;
using AldeLin.Model.Configuration;
using AldeLin.Offline;

namespace AldeLin.Card
{
	public class CardDownloadParam
	{
		public CardDownloadParam(Page page)
		{
			FillRelatedVisibleValues = true;
			Page = page;
		}

		public IProgressView ProgressView { get; set; }

		public Page Page { get; private set; }

		public Page ListPage { get; set; }

		public OfflineCardId CardId { get; set; }

		/// <summary>
		/// When Filters is null and Key is non-empty the card is looked up by Key, and
		/// LoadOrDownload may then fill Filters itself from the downloaded card.
		/// </summary>
		public IList<FilterCriteria> Filters { get; set; }

		public string Key { get; set; }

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

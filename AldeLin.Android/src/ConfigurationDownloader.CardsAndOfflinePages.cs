/*
 * Downloads cards and the rows of offline and cacheable pages into a backup database, and copies
 * flow filter and user key selection changes from the live session database into another database
 * manager. SaveOfflineAndCacheablePages picks the pages with GetDownloadablePages and skips any
 * page the server reports as unchanged. For each remaining page, SaveOfflineAndCacheablePage first
 * fetches and removes deleted records, then DownloadAndSaveDataByChunks pages through the data by
 * bookmark key. The card helpers run CardDownloader calls through the shared _Cancellation and
 * report progress through _ProgressView. Page lookups and the live database come from
 * SessionManager.Instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AldeLin.Card;
using AldeLin.Card.ActionResultList;
using AldeLin.Card.CardListView;
using AldeLin.Card.FieldValues;
using AldeLin.Database;
using AldeLin.Database.SchemaElements;
using AldeLin.Database.SchemaElements.DotNetRepresentables;
using AldeLin.Devices;
using AldeLin.Menu;
using AldeLin.Message;
using AldeLin.Model;
using AldeLin.Model.Configuration;
using AldeLin.Offline;
using AldeLin.Resources.Strings;
using AldeLin.Security;
using AldeLin.Settings;
using AldeLin.Synchronization;
using AldeLin.Utils;
using AldeLin.Voucher;
using AldeLin.Voucher.Posting;
using AldeLin.WebService;
using AldeLin.WebService.DataAccess.Database;
using AldeLin.WebService.DataAccess.Note;
using AldeLin.WebService.Exceptions;
using AldeLin.WebService.Parser;
using AldeLin.WebService.RequestResults;
using AldeLin.WebService.WebManagement;
using SettingsV3;
using Resources = AldeLin.Resources;

#pragma warning disable 618
namespace AldeLin
{
	public partial class ConfigurationDownloader: ICancelable
	{
		/// <summary>
		/// Fetches a fresh copy of the client card's page, using the card's own filters as the
		/// lookup, with ForceOnline set; the call runs through _Cancellation.CallSoap and the
		/// result's Current.Card is returned.
		/// </summary>
		private Card.Card DownloadCard(Card.Card clientCard)
		{
			return _Cancellation.CallSoap(() =>
			                              new CardDownloader().
			                              	LoadOrDownload(new CardDownloadParam(clientCard.Page)
			                              	               	{ProgressView = this._ProgressView, Filters = clientCard.GetFilters(), ForceOnline = true}).
			                              	Current.Card);
		}

		/// <summary>
		/// Resolves the page from the change log item's page name, then downloads by CardKey, not
		/// by CardId.
		/// </summary>
		private Card.Card DownloadCard(ChangeLogItem changeLogItem)
		{
			return DownloadCard(SessionManager.Instance.Configuration.GetPageByName(changeLogItem.PageName),
			                    changeLogItem.CardKey);
		}

		private Card.Card DownloadCard(Page page, string key)
		{
			return _Cancellation.CallSoap(() =>
			                              new CardDownloader().
			                              	Download(page, key));
		}

		/// <summary>
		/// Loads at most once per LoadedCards instance; the flag is set even when both lookups
		/// return null, so a later call does not query the database again.
		/// </summary>
		private static void LoadClientCard(ChangeLogItem changeLogItem, LoadedCards loadedCard)
		{
			if (loadedCard.ActiveLiveCardLoaded)
				return;

			// A non-deleted card goes to ActiveLiveCard; a deleted one is only looked for when
			// that fails and goes to DeletedActiveLiveCard instead.
			loadedCard.ActiveLiveCard = LoadCardByCardId(changeLogItem, true, SessionManager.Instance.DatabaseManager);

			if (loadedCard.ActiveLiveCard == null) // first try with "notdeletedonly"
				loadedCard.DeletedActiveLiveCard = LoadCardByCardId(changeLogItem, false,
				                                                    SessionManager.Instance.DatabaseManager);

			loadedCard.ActiveLiveCardLoaded = true;
		}

		/// <summary>
		/// Loads from the given local database by CardId without filling related visible values;
		/// CardNotFoundException becomes null, and any other exception reaches the caller.
		/// </summary>
		private static Card.Card LoadCardByCardId(ChangeLogItem changeLogItem, bool notDeletedOnly,
		                                          IDatabaseManager dbManager)
		{
			var pageTemp = SessionManager.Instance.Configuration.GetPageByName(changeLogItem.PageName);
			try
			{
				return new CardDownloader().Load(new CardLoadParam(pageTemp, changeLogItem.CardId)
				                                 	{
				                                 		FillRelatedVisibleValues = false,
				                                 		NotDeletedOnly = notDeletedOnly,
				                                 		DbManager = dbManager
				                                 	}).Current.Card;
			}
			catch (CardNotFoundException)
			{
			}
			return null;
		}

		/// <summary>
		/// Same online lookup as the client-card overload, but with caller-supplied key filters; a
		/// card that is not found yields null rather than an exception.
		/// </summary>
		private Card.Card DownloadCard(Page page, IList<FilterCriteria> keyFilters)
		{
			try
			{
				return _Cancellation.CallSoap(() =>
				                              new CardDownloader().
				                              	LoadOrDownload(new CardDownloadParam(page)
				                              	               	{ProgressView = _ProgressView, Filters = keyFilters, ForceOnline = true}).
				                              	Current.Card);
			}
			catch (CardNotFoundException)
			{
			}
			return null;
		}

		/// <summary>
		/// Returns the ids of cards that were both created and deleted within the given items;
		/// every value in the result is true, so only key presence carries meaning.
		/// </summary>
		IDictionary<UnifiedCardId, bool> CollectByChangeLogCreatedAndDeletedCardIds(
			IList<KeyValuePair<ChangeLogItem, ChangeLogHierarchyItem>> modifiedChangeLogItems)
		{
			var createdAndDeletedCards = new Dictionary<UnifiedCardId, CardCreationDeletionInfo>();

			foreach (var kvp in modifiedChangeLogItems)
			{
				var changeLogItem = kvp.Key;

				// Only synchronized records
				if (!changeLogItem.IsStatusSynchronized)
					continue;

				// A creation records the card as Created and remembers its parent id when a parent
				// page name is present; a repeated creation for the same id overwrites the earlier
				// entry.
				if (changeLogItem.Type == CLType.Creation)
				{
					UnifiedCardId parentCardId = null;

					if (!string.IsNullOrEmpty(changeLogItem.ParentPageName))
						parentCardId = new UnifiedCardId(changeLogItem.ParentPageName, changeLogItem.ParentCardId, null, true);

					createdAndDeletedCards[new UnifiedCardId(changeLogItem)] = new CardCreationDeletionInfo
					                                                           	{
					                                                           		Type = CardCreationDeletionInfo.CreationType.Created,
					                                                           		ParentCardId = parentCardId
					                                                           	};
					continue;
				}

				// A deletion only upgrades an entry that an earlier creation in the list already
				// added, so a deletion listed before its creation, or of a card not created here,
				// is ignored.
				if (changeLogItem.Type == CLType.Deletion)
				{
					var cardId = new UnifiedCardId(changeLogItem);

					CardCreationDeletionInfo createdCardInfo;
					if (createdAndDeletedCards.TryGetValue(cardId, out createdCardInfo))
						createdCardInfo.Type = CardCreationDeletionInfo.CreationType.CreatedAndDeleted;
				}
			}

			// Collect part cards with deleted parent cards
			foreach (var createdAndDeletedCard in createdAndDeletedCards)
			{
				// A created child whose parent is CreatedAndDeleted is marked too; the pass runs
				// once, so a card is upgraded only if its parent was already marked when this loop
				// reached it.
				if (createdAndDeletedCard.Value.Type != CardCreationDeletionInfo.CreationType.CreatedAndDeleted &&
				    createdAndDeletedCard.Value.ParentCardId != null
				    && createdAndDeletedCards.TryGetValue(createdAndDeletedCard.Value.ParentCardId, out var parentInfo)
				    && parentInfo.Type == CardCreationDeletionInfo.CreationType.CreatedAndDeleted)
				{
					createdAndDeletedCard.Value.Type = CardCreationDeletionInfo.CreationType.CreatedAndDeleted;
				}
			}

			return createdAndDeletedCards.Where(
				info => info.Value.Type == CardCreationDeletionInfo.CreationType.CreatedAndDeleted).
				ToDictionary(kvp => kvp.Key, kvp => true);
		}

		/// <summary>
		/// Copies flow filters changed since the stored replay watermark into the other database
		/// and advances the watermark. On the first call the watermark is reset to
		/// FFLastUploadTime. Returns false without touching the lock when nothing is newer.
		/// </summary>
		private static bool CopyChangedFlowFilters(
			IDatabaseManager notActiveLiveDbManager, bool isFirst, ref bool isDbLocked)
		{
			Trace.LogInfo("CopyChangedFlowFilters: called");
			var currItems = SessionManager.Instance.DatabaseManager.GetFlowFilters();
			long lastReplayTime;
			if (isFirst)
			{
				lastReplayTime = (long) notActiveLiveDbManager.LoadSettingULong("FFLastUploadTime");
				notActiveLiveDbManager.SaveSetting("FFLastReplayTime", (ulong) lastReplayTime);
			}
			else
			{
				lastReplayTime = (long) notActiveLiveDbManager.LoadSettingULong("FFLastReplayTime");
			}

			// Filters without ModifiedTime are never copied, and the comparison is strict: with a
			// watermark of 100, a filter modified at 100 is skipped and one at 120 is copied.
			IList<FlowFilterItem> items = currItems.Where(ff => ff.ModifiedTime != null && ff.ModifiedTime.Value > lastReplayTime).ToList();
			if (items.Count() == 0)
				return false;

			if(isDbLocked)
			{
				// Needed for transaction!
				SessionManager.Instance.DatabaseManager.ReleaseLock(true);
				// Reported back through the ref parameter so the caller knows the lock is no
				// longer held.
				isDbLocked = false;
				Trace.LogInfo("CopyChangedFlowFilters: unlocked for replaying");
			}
			// Finds the newest ModifiedTime among the copied items; with times 120 and 150 the new
			// watermark is 150. Items is not empty here, so the value is set before it is saved.
			long? lastModifiedTime = null;
			foreach (var uks in items)
			{
				if (lastModifiedTime != null)
				{
					if (lastModifiedTime.Value < uks.ModifiedTime.Value)
						lastModifiedTime = uks.ModifiedTime.Value;
				}
				else
					lastModifiedTime = uks.ModifiedTime.Value;
			}
			notActiveLiveDbManager.UpdateFlowFilters(items);
			notActiveLiveDbManager.SaveSetting("FFLastReplayTime", (ulong)lastModifiedTime);
			return true;
		}
		/// <summary>
		/// Same watermark scheme as CopyChangedFlowFilters, using the UKS settings. On the first
		/// call it also copies the whole list from GetUserKeySelections(false), which this method
		/// applies as deleted selections before the modified ones.
		/// </summary>
		private static bool CopyChangedUserKeySelections(
			IDatabaseManager notActiveLiveDbManager, bool isFirst, ref bool isDbLocked)
		{
			Trace.LogInfo("CopyChangedUserKeySelections: called");
			var currUserKeySelections = SessionManager.Instance.DatabaseManager.GetModifiedUserKeySelections();
			long lastReplayTime;
			if (isFirst)
			{
				lastReplayTime = (long)notActiveLiveDbManager.LoadSettingULong("UKSLastUploadTime");
				notActiveLiveDbManager.SaveSetting("UKSLastReplayTime", (ulong)lastReplayTime);
			}
			else
			{
				lastReplayTime = (long)notActiveLiveDbManager.LoadSettingULong("UKSLastReplayTime");
			}
			// Lazy query; it is enumerated again by each Count() and by the foreach below.
			var selectionItems = currUserKeySelections.Where(uks => uks.ModifiedTime.Value > lastReplayTime);

			IList<UserKeySelection> deletedUserKeySelections = new List<UserKeySelection>();
			if (isFirst)
				deletedUserKeySelections = SessionManager.Instance.DatabaseManager.GetUserKeySelections(false);

			// No change?
			if(selectionItems.Count() == 0 && deletedUserKeySelections.Count == 0)
				return false;

			if (isDbLocked)
			{
				// Needed for transaction!
				SessionManager.Instance.DatabaseManager.ReleaseLock(true);
				isDbLocked = false;
				Trace.LogInfo("CopyChangedUserKeySelections: unlocked for replaying");
			}

			// First copy deleted selections!
			foreach (var uks in deletedUserKeySelections)
				notActiveLiveDbManager.UpdateUserKeySelection(uks);

			// Then updates
			if (selectionItems.Count() > 0)
			{
				long? lastModifiedTime = null;
				foreach (var uks in selectionItems)
				{
					notActiveLiveDbManager.UpdateUserKeySelection(uks);
					if (lastModifiedTime != null)
					{
						if (lastModifiedTime.Value < uks.ModifiedTime.Value)
							lastModifiedTime = uks.ModifiedTime.Value;
					}
					else
						lastModifiedTime = uks.ModifiedTime.Value;
				}
				// Saved only when updates were copied; a replay with only deleted selections keeps
				// the watermark saved at the start of the first call.
				notActiveLiveDbManager.SaveSetting("UKSLastReplayTime", (ulong)lastModifiedTime);
			}

			return true;
		}

		/// <summary>
		/// With onlyUsedInOnline, keeps pages used online or report pages; otherwise keeps offline
		/// pages. Order follows _Pages.
		/// </summary>
		private Page[] GetDownloadablePages(bool onlyUsedInOnline)
		{
			var pages = new List<Page>();
			foreach (var page in _Pages)
			{
				if (onlyUsedInOnline)
				{
					if (page.OfflineUsedInOnline || page.IsReportPage)
						pages.Add(page);
				}
				else
				{
					if (page.IsOffline)
						pages.Add(page);
				}
			}

			return pages.ToArray();
		}

		/// <summary>
		/// The server date from the configuration is both the upper bound of each page's
		/// last-modified filter and the date stored as the page's new sync point afterwards.
		/// </summary>
		private void SaveOfflineAndCacheablePages(
			bool onlyUsedInOnline, string queryID,
			Config config, IDatabaseManager backupDbManager)
		{
			var syncMessage = onlyUsedInOnline ? Strings.LOGIN_SAVECACHEABLE : Strings.OFFLINE_DOWNLOAD_PROGRESS;
			_ProgressView.ProgressMessage = syncMessage;
			var currentOfflineSyncDate = config.ConfigInfo.ServerDate;

			Page[] pages = GetDownloadablePages(onlyUsedInOnline);

			var pageSyncInfos = new List<PageSyncInfo>();
			for (int pagei = 0; pagei < pages.Length; pagei++)
			{
				var page = pages[pagei];

				// DateTime.MinValue here marks a page that has never been synced into the backup
				// database.
				var lastSyncDate = backupDbManager.LoadSettingPageLastModified(page);

				DateTime? offlineLastModified = null;
				int? recordCount = null;
				bool? isPageLevelSync = null;
				OfflinePageInfo offlinePageInfo = null;
				if (config.OfflinePages.TryGetValue(page.Name, out offlinePageInfo))
				{
					offlineLastModified = offlinePageInfo.LastModified;
					recordCount = offlinePageInfo.RecordCount;
					isPageLevelSync = offlinePageInfo.IsPageLevelSync;
				}

				// Check if changed ....
				var isTableLastModifiedSyncType = (page.IsTableLastModifiedSyncType || (isPageLevelSync!=null && isPageLevelSync.Value));
				// Pages with table-level sync or with a server LastModified are skipped unless
				// never synced or changed on the server since the last sync: with a last sync of
				// 10:00, a server date of 09:00 skips the page and 11:00 includes it. Pages with
				// neither are always downloaded.
				if (isTableLastModifiedSyncType || offlineLastModified != null)
				{
					if (!(lastSyncDate == DateTime.MinValue || (offlineLastModified != null && offlineLastModified > lastSyncDate)))
						continue;
				}

				//We do not need it more
				if (recordCount != null && recordCount < 1)
					recordCount = null;

				pageSyncInfos.Add(new PageSyncInfo
				                  	{
				                  		Page = page,
				                  		LastSyncDate = lastSyncDate,
				                  		RecordCount = recordCount,
				                  		IsTableLastModifiedSyncType = isTableLastModifiedSyncType
				                  	});
			}

			if (pageSyncInfos.Count == 0)
				return; // Do not open DB if no changes!

			// Downloads
			int pageSyncIndex = 0;
			// Collected once, when the first page is about to be downloaded, and shared by all
			// later pages.
			IEnumerable<ChangeLogItem> notDownloadedCreationChangeLogItems = null;
			IEnumerable<ChangeLogItem> notDownloadedDeletionChangeLogItems = null;
			foreach (var pageSyncInfo in pageSyncInfos)
			{
				string progressFormat = null;
				// Builds text such as the sync message, then "2 / 5" and the page name, on
				// separate lines.
				var progress = syncMessage +
				               string.Format("\n{0} / {1}\n{2}", pageSyncIndex + 1, pageSyncInfos.Count(),
				                             pageSyncInfo.Page.LocalizedName);
				if (pageSyncInfo.RecordCount != null)
				{
					// The doubled braces survive this format as a placeholder: with 250 records
					// the result ends in "{0} / 250", which is filled later with the running
					// count.
					progressFormat = progress + string.Format("\n{{0}} / {0}", pageSyncInfo.RecordCount.Value);
					_ProgressView.ProgressMessage = string.Format(progressFormat, 1);
				}
				else
					_ProgressView.ProgressMessage = progress;

				if (notDownloadedCreationChangeLogItems == null || notDownloadedDeletionChangeLogItems == null)
					CollectNotDownloadedCreationChangeLogItems(out notDownloadedCreationChangeLogItems,
					                                           out notDownloadedDeletionChangeLogItems);

				SaveOfflineAndCacheablePage(
					pageSyncInfo,
					currentOfflineSyncDate,
					progressFormat,
					queryID, notDownloadedCreationChangeLogItems, notDownloadedDeletionChangeLogItems,
					backupDbManager);

				++pageSyncIndex;
			}
		}

		/// <summary>
		/// Reads synchronized change log items that have a CardKey from the live database.
		/// Deletions are always kept; a creation is kept only if no deletion for the same CardId
		/// comes after it in the list.
		/// </summary>
		private static void CollectNotDownloadedCreationChangeLogItems(
			out IEnumerable<ChangeLogItem> notDownloadedCreationChangeLogItems,
			out IEnumerable<ChangeLogItem> notDownloadedDeletionChangeLogItems)
		{
			notDownloadedCreationChangeLogItems = new List<ChangeLogItem>();
			notDownloadedDeletionChangeLogItems = new List<ChangeLogItem>();

			var changeLogItems =
				SessionManager.Instance.DatabaseManager.
					GetChangeLogItems(UploadNeededType.UploadedNeeded, false).
					Where(cli => cli.IsStatusSynchronized && !string.IsNullOrEmpty(cli.CardKey)).ToList();

			for (var i = 0; i < changeLogItems.Count(); ++i)
			{
				var changeLogItem = changeLogItems[i];
				if (changeLogItem.Type == CLType.Deletion)
					((List<ChangeLogItem>) notDownloadedDeletionChangeLogItems).Add(changeLogItem);
				else if (changeLogItem.Type == CLType.Creation)
				{
					//has deletion -> has modified -> will be synchronized soon
					if (!changeLogItems.Skip(i + 1).Any(
					     	cli => cli.CardId.Value == changeLogItem.CardId.Value &&
					     	       cli.Type == CLType.Deletion))
						((List<ChangeLogItem>) notDownloadedCreationChangeLogItems).Add(changeLogItem);
				}
			}
		}

		/// <summary>
		/// A page uses one of two strategies. Incremental pages filter on the last-modified range
		/// and first remove records the server reports as deleted. Table-level pages mark every
		/// backup card for deletion, download everything, then delete the cards still marked. If
		/// any step throws, the new sync date is not saved, so the page is processed again on the
		/// next run.
		/// </summary>
		private void SaveOfflineAndCacheablePage(
			PageSyncInfo pageSyncInfo, DateTime currentOfflineSyncDate,
			string progressFormat,
			string queryID, IEnumerable<ChangeLogItem> notDownloadedCreationChangeLogItems,
			IEnumerable<ChangeLogItem> notDownloadedDeletionChangeLogItems,
			IDatabaseManager backupDbManager)
		{
			// This method uses 2 dbmanager instance: the live session database and the backup database.
			var sessionDbManager = SessionManager.Instance.DatabaseManager;
			var filters = new List<FilterCriteriaCommon>();

			var page = pageSyncInfo.Page;
			if (!pageSyncInfo.IsTableLastModifiedSyncType)
				AddLastModifiedFilter(currentOfflineSyncDate, pageSyncInfo.LastSyncDate, page, filters, false);
			else
				backupDbManager.MarkAllCardForDelete(page); //Can not use last modified.

			// Report pages are also narrowed to the current query id.
			if (page.IsReportPage)
				filters.Add(new FilterCriteriaCommon("Query_ID", queryID));

			bool isTableEmpty = !backupDbManager.AnyCardExists(page);
			//Is Live DB empty?
			var isLiveTableEmpty = !sessionDbManager.AnyCardExists(page);
			// True only when the page has no cards in either the backup or the live table; the
			// chunk loop then inserts without a transaction.
			bool isBackupTableEmpty = isTableEmpty && isLiveTableEmpty;

			int downloadedDataCount = 0;
			// Deleted-record download is skipped for an empty backup table because there is
			// nothing to remove.
			if (!pageSyncInfo.IsTableLastModifiedSyncType && !isTableEmpty)
			{
				var deletedCardFilter = new List<FilterCriteriaCommon>();
				// Last modified
				AddLastModifiedFilter(currentOfflineSyncDate, pageSyncInfo.LastSyncDate, page, deletedCardFilter, true);

				// Object ID
				deletedCardFilter.Add(new FilterCriteriaCommon("Object_ID", page.ObjectID.ToString()));

				var downloadedDeletedDataCount =
					DownloadAndDeleteDeletedCards(page, deletedCardFilter, backupDbManager, downloadedDataCount,
					                              pageSyncInfo.RecordCount, progressFormat);
				// Progress for the page's data continues from the number of deleted records
				// already counted.
				downloadedDataCount += downloadedDeletedDataCount.Count;    
			}

			// Download and save data by chunks
			DownloadAndSaveDataByChunks(sessionDbManager, backupDbManager, pageSyncInfo, filters, progressFormat, isBackupTableEmpty,
										notDownloadedCreationChangeLogItems, notDownloadedDeletionChangeLogItems, downloadedDataCount);

			if (pageSyncInfo.IsTableLastModifiedSyncType)
				backupDbManager.DeleteMarkedCards(page);

			backupDbManager.SaveSettingPageLastModified(page, currentOfflineSyncDate);
		}

		/// <summary>
		/// Requests sorted by candidate for table-level sync and by ID otherwise, continuing each
		/// time from the last item's key. The loop ends on a short chunk: with a ChunkSize of 100,
		/// 250 records take requests of 100, 100 and 50, while exactly 200 needs a third, empty
		/// request.
		/// </summary>
		private void DownloadAndSaveDataByChunks(
			IDatabaseManager liveDbManager, IDatabaseManager backupDbManager,
			PageSyncInfo pageSyncInfo,
			List<FilterCriteriaCommon> filters, string progressFormat,
			bool isTableEmpty,
			IEnumerable<ChangeLogItem> notDownloadedCreationChangeLogItems,
			IEnumerable<ChangeLogItem> notDownloadedDeletionChangeLogItems,
			int downloadedDataCount)
		{
			var recordCount = pageSyncInfo.RecordCount;
			var page = pageSyncInfo.Page;

			Trace.LogInfo("Downloading {0}", page.Name);

			string bookmarkKey = null;
			bool isTableLevelSync = pageSyncInfo.IsTableLastModifiedSyncType;
			while (true)
			{
				Data data = _Cancellation.CallSoap(() =>
				                                       isTableLevelSync
				                                       	? liveDbManager.LoadDataSortedByCandidate(page, null, bookmarkKey,
				                                       	                                          filters, true)
				                                       	: liveDbManager.LoadDataSortedByID(page, null, bookmarkKey, filters,
				                                       	                                   true));
				// Cancellation is checked after each call and before the chunk is written.
				_Cancellation.Check();

				downloadedDataCount += data.Items.Count;
				Trace.LogInfo("Downloaded {0} record count : {1} / {2}", page.Name, downloadedDataCount.ToString(),
				              (recordCount == null) ? string.Empty : recordCount.Value.ToString());

				// Capped at the server's record count: 260 downloaded against a reported 250 shows
				// 250.
				if (recordCount != null)
					_ProgressView.ProgressMessage = string.Format(progressFormat,
					                                              Math.Min(downloadedDataCount, recordCount.Value));

				// An empty table takes plain inserts; otherwise each chunk is inserted in its own
				// transaction.
				if (isTableEmpty)
					backupDbManager.InsertData(data, page, true);
				else backupDbManager.RunInTransaction(() =>
				                                      backupDbManager.InsertData(data, page, true));

				if (data.Items.Count < page.ChunkSize)
					break;
				bookmarkKey = data.Items.Last().Key;
			}
		}

		/// <summary>
		/// Adds a "from..to" range filter. Deleted-record queries use the Last_DateTime_Modified
		/// fields instead of the page's own field. A never-synced page gets 1900-01-01 as its lower
		/// bound instead of DateTime.MinValue.
		/// </summary>
		private static void AddLastModifiedFilter(
			DateTime currentOfflineSyncDate, DateTime lastOfflineSyncDate, Page page, List<FilterCriteriaCommon> filters,
			bool isDeletion)
		{
			// Last modified
			bool isDecimal = page.LastModifiedField.IsDecimal;
			//On deleted table we have last_datetime_modified_ticks instead on the last modified fields (so we can not filter by this field)
			string currentOfflineSyncDateString = GetDateTimeFilterString(isDecimal, currentOfflineSyncDate);

			string lastModifiedFieldName = page.LastModifiedField.Name;
			if (isDeletion)
				lastModifiedFieldName = page.LastModifiedField.IsDecimal
				                        	? "Last_DateTime_Modified_Ticks"
				                        	: "Last_DateTime_Modified";

			if (lastOfflineSyncDate == DateTime.MinValue)
				lastOfflineSyncDate = new DateTime(1900, 1, 1);
			string lastOfflineSyncDateString = GetDateTimeFilterString(isDecimal, lastOfflineSyncDate);

			var filterCrit = new FilterCriteriaCommon(lastModifiedFieldName,
			                                          lastOfflineSyncDateString + ".." + currentOfflineSyncDateString);
			filters.Add(filterCrit);
		}

		/// <summary>
		/// Decimal fields get milliseconds since 0001-01-01: 1900-01-01 has 599266080000000000
		/// ticks, giving 59926608000000. Other fields use the server date filter format.
		/// </summary>
		private static string GetDateTimeFilterString(bool isDecimal, DateTime currentOfflineSyncDate)
		{
			string currentOfflineSyncDateString = isDecimal
			                                      	? (currentOfflineSyncDate.Ticks/TimeSpan.TicksPerMillisecond).ToString()
			                                      	: DateTimeFieldValue.DateToServerFilter(currentOfflineSyncDate);
			return currentOfflineSyncDateString;
		}

		/// <summary>
		/// Downloads every deleted-record entry first, in bookmark-paged chunks sorted by last
		/// modified, and only then deletes, so a cancel during the download removes nothing.
		/// </summary>
		private IList<DeletedCard> DownloadAndDeleteDeletedCards(
			Page page, IList<FilterCriteriaCommon> filterCrits,
			IDatabaseManager dbManager, int downloadedDataCount,
			int? recordCount, string progressFormat)
		{
			// Download
			string bookmarkKey = null;
			var parser = new DeletedCardsParser();
			var deletables = new List<DeletedCard>();
			while (true)
			{
				IList<DeletedCard> partDeletables = _Cancellation.CallSoap(() =>
				                                                           dbManager.
				                                                           	LoadDeletablesSortedByLastModified(page,
				                                                           	                                   bookmarkKey,
				                                                           	                                   filterCrits));
				_Cancellation.Check();

				deletables.AddRange(partDeletables);

				// This count is a local copy; the caller adds the returned list's Count to its own
				// total.
				downloadedDataCount += partDeletables.Count;
				Trace.LogInfo("Downloaded {0} record count : {1} / {2}", page.Name, downloadedDataCount.ToString(),
				              (recordCount == null) ? string.Empty : recordCount.Value.ToString());
				if (recordCount != null)
					_ProgressView.ProgressMessage = string.Format(progressFormat, Math.Min(downloadedDataCount, recordCount.Value));

				if (partDeletables.Count < page.ChunkSize)
					break;
				bookmarkKey = partDeletables.Last().Key;
			}

			// Delete
			int chunkStartIndex = 0;
			// Deletes in transactions of at most ChunkSize entries: 250 entries with a ChunkSize
			// of 100 give transactions of 100, 100 and 50.
			while (chunkStartIndex < deletables.Count)
			{
				int chunkCount = deletables.Count - chunkStartIndex > page.ChunkSize
				                 	? page.ChunkSize
				                 	: deletables.Count - chunkStartIndex;
				dbManager.RunInTransaction(() =>
				                           	{
				                           		dbManager.DeleteDeletables(deletables, chunkStartIndex, chunkCount, page);
				                           	});
				chunkStartIndex += chunkCount;
			}

			return deletables;
		}
	}
}
#pragma warning restore 618

/*
 * Downloads offline and cacheable page data from the server into a backup database, then pictures,
 * app icons and printing templates, reporting progress through the shared progress view.
 * SaveOfflineAndCacheablePages compares stored sync dates with the server's to decide which pages
 * need a download, then hands each such page to SaveOfflineAndCacheablePage, which builds filters,
 * removes deleted cards and calls DownloadAndSaveDataByChunks. A page syncs in one of two ways.
 * Incremental sync filters to a last-modified range. Table-level sync marks all cards, unmarks
 * those the server returns and deletes the rest. Local change log items, collected once per run,
 * decide whether a downloaded record updates, replaces or sits beside an existing local card.
 */
using AldeLin.Card;
using AldeLin.Card.FieldValues;
using AldeLin.Database;
using AldeLin.List;
using AldeLin.List.Filter;
using AldeLin.Model;
using AldeLin.Model.Configuration;
using AldeLin.Offline;
using AldeLin.Resources.Strings;
using AldeLin.Synchronization;
using AldeLin.Utils;
using AldeLin.Utils.UI;
using System;
using System.Collections.Generic;
using System.Linq;

namespace AldeLin
{
    public partial class ConfigurationDownloader : ICancelable
    {
        #region Methods

        /// <summary>
        /// Returns only the pages that were actually downloaded; pages judged up to date are left
        /// out, and an empty list comes back when none need work. currentOfflineSyncDate is read
        /// once from the server date, so every page processed in this run stores the same sync
        /// stamp.
        /// </summary>
        private List<Page> SaveOfflineAndCacheablePages(bool onlyUsedInOnline, string queryID, Config config, IDatabaseManager backupDbManager, IList<Page> pages)
        {
            string progressMessage = onlyUsedInOnline ? Strings.LOGIN_SAVECACHEABLE : Strings.OFFLINE_DOWNLOAD_PROGRESS;
            _ProgressView.ProgressMessage = progressMessage;
            DateTime currentOfflineSyncDate = config.ConfigInfo.ServerDate;

            var downloadablePages = GetDownloadablePages(onlyUsedInOnline, pages);
            var pageSyncInfos = new List<PageSyncInfo>();

            foreach (var downloadablePage in downloadablePages)
            {
                // DateTime.MinValue here means the page has never been synced into the backup
                // database, which forces a download below.
                DateTime lastOfflineSyncDate = backupDbManager.LoadSettingPageLastModified(downloadablePage);
                DateTime? lastPageSyncDate = null;
                int? recordCount = null;
                bool? isPageLevelSync = null;

                OfflinePageInfo offlineSyncInfo = null;
                // Server-side metadata for the page is optional; when the config has no entry for
                // the page name, the three nullable values stay null.
                if (config.OfflinePages.TryGetValue(downloadablePage.Name, out offlineSyncInfo))
                {
                    lastPageSyncDate = offlineSyncInfo.LastModified;
                    recordCount = offlineSyncInfo.RecordCount;
                    isPageLevelSync = offlineSyncInfo.IsPageLevelSync;
                }

                // A page counts as table-level sync if the page itself says so or the server
                // reports page-level sync for it.
                var isTableLastModifiedSyncType = downloadablePage.IsTableLastModifiedSyncType || (isPageLevelSync.HasValue && isPageLevelSync.Value);
                Trace.LogDebug($"ConfigurationDownloader::SaveOfflineAndCacheablePages: {downloadablePage.Name}, isTableLastModifiedSyncType = {isTableLastModifiedSyncType}");
                // Incremental pages with no server last-modified date skip this check and are
                // always downloaded. Example: local date 1 March and server date 5 March give
                // downloadNeeded true; equal dates skip the page.
                if (isTableLastModifiedSyncType || lastPageSyncDate.HasValue)
                {
                    bool downloadNeeded = lastOfflineSyncDate == DateTime.MinValue || (lastPageSyncDate.HasValue && (lastPageSyncDate.Value > lastOfflineSyncDate));
                    Trace.LogDebug($"ConfigurationDownloader::SaveOfflineAndCacheablePages: downloadNeeded = {downloadNeeded}, lastSyncDate = {lastOfflineSyncDate}, currentSyncDate = {lastPageSyncDate}");
                    if (!downloadNeeded)
                    {
                        continue;
                    }
                }

                // A zero or negative count becomes null, so the progress text shows only the page
                // position and no record counter.
                if (recordCount.HasValue && recordCount.Value < 1)
                {
                    recordCount = null;
                }

                pageSyncInfos.Add(new PageSyncInfo { Page = downloadablePage, LastSyncDate = lastOfflineSyncDate, RecordCount = recordCount, IsTableLastModifiedSyncType = isTableLastModifiedSyncType });
            }

            // When nothing needs downloading, the change log query below is never run.
            if (pageSyncInfos.Count == 0)
            {
                return new List<Page>();
            }

            var pageIndex = 0;
            FilteredChangeLogItems filteredChangeLogItems = null;
            foreach (var pageSyncInfo in pageSyncInfos)
            {
                string progressFormat = null;
                // Shared progress header: the progress message, the page position such as "2 / 5",
                // and the localized page name, each on its own line.
                var progressMessageBase = $"{progressMessage}\n{pageIndex + 1} / {pageSyncInfos.Count()}\n{pageSyncInfo.Page.LocalizedName}";
                if (pageSyncInfo.RecordCount.HasValue)
                {
                    // The doubled braces leave a literal {0} placeholder in the format string,
                    // which the chunk downloaders fill in later. With 250 records the first text
                    // shown ends in "1 / 250".
                    progressFormat = progressMessageBase + $"\n{{0}} / {pageSyncInfo.RecordCount.Value}";
                    _ProgressView.ProgressMessage = string.Format(progressFormat, 1);
                }
                else
                {
                    _ProgressView.ProgressMessage = progressMessageBase;
                }
                // Change log items are read lazily, once, and the same lists are reused for every
                // page in this run.
                if (filteredChangeLogItems == null)
                {
                    filteredChangeLogItems = CollectChangeLogItemListsForDownload();
                }
                SaveOfflineAndCacheablePage(pageSyncInfo, currentOfflineSyncDate, progressFormat, queryID, filteredChangeLogItems, backupDbManager);
                pageIndex++;
            }

            return pageSyncInfos.Select(psi => psi.Page).ToList();
        }

        /// <summary>
        /// Sorts the change log items that need upload into three lists used when merging
        /// downloaded records. Synchronized items with a card key become not-downloaded deletions,
        /// or not-downloaded creations. Unsynchronized creations become not-synched creations;
        /// every other item is ignored.
        /// </summary>
        private static FilteredChangeLogItems CollectChangeLogItemListsForDownload()
        {
            FilteredChangeLogItems result = new FilteredChangeLogItems();
            var ownChangeLogItemList = SessionManager.Instance.DatabaseManager.GetChangeLogItems(UploadNeededType.UploadedNeeded, false);
            for (int i = 0; i < ownChangeLogItemList.Count(); i++)
            {
                var changeLogItem = ownChangeLogItemList[i];
                if (changeLogItem.IsStatusSynchronized && !string.IsNullOrEmpty(changeLogItem.CardKey))
                {
                    // A creation is skipped when a later item in the list deletes the same card
                    // id. Example: items [create card 7, delete card 7] yield one deletion and no
                    // creation.
                    if (changeLogItem.Type == CLType.Deletion)
                    {
                        result.NotDownloadedDeletions.Add(changeLogItem);
                    }
                    else if (changeLogItem.Type == CLType.Creation && !ownChangeLogItemList.Skip(i + 1).Any(cli => (cli.CardId.Value == changeLogItem.CardId.Value) && (cli.Type == CLType.Deletion)))
                    {
                        result.NotDownloadedCreations.Add(changeLogItem);
                    }
                }
                else if (!changeLogItem.IsStatusSynchronized && changeLogItem.Type == CLType.Creation)
                {
                    result.NotSynchedCreations.Add(changeLogItem);
                }
            }

            return result;
        }

        /// <summary>
        /// Downloads one page into the backup database. Deleted cards are removed before new data
        /// arrives. Marked cards are deleted only after all chunks are in. The page's sync date is
        /// saved last, so an interrupted run keeps the old date and repeats the page next time.
        /// </summary>
        private void SaveOfflineAndCacheablePage(PageSyncInfo pageSyncInfo, DateTime currentOfflineSyncDate, string progressFormat, string queryID, FilteredChangeLogItems filteredChangeLogItems, IDatabaseManager backupDbManager)
        {
            var liveDbManager = SessionManager.Instance.DatabaseManager;
            List<FilterCriteria> localFilters = new List<FilterCriteria>();
            List<FilterCriteria> serverOnlyFilters = new List<FilterCriteria>();
            var page = pageSyncInfo.Page;
            //if its a table level sync we get all the data from server and delete what we dont need
            //on the other hand we must mark the cards and intersect all the data after download the cards, so we get the data to delete
            //we get all the data from backup because we are intersecting all the results of the download and the offline changelog items
            if (!pageSyncInfo.IsTableLastModifiedSyncType)
            {
                // Incremental sync asks the server only for records modified between the last sync
                // and the current server date; this range filter is sent only to the server.
                AddLastModifiedFilter(currentOfflineSyncDate, pageSyncInfo.LastSyncDate, page, serverOnlyFilters, false);
            }
            else
            {
                // Leftover marks from an interrupted table-level run are resolved first. Every
                // card is then marked, so anything the server no longer returns can be deleted
                // afterwards.
                CleanupMarkedForDeleted(page, backupDbManager);
                backupDbManager.MarkAllCardForDelete(page);
            }

            if (page.IsReportPage)
            {
                // Report pages are filtered on the query id passed in by the caller.
                serverOnlyFilters.Add(new FilterCriteria(new Field { Name = "Query_ID", Type = FieldType.Code }, new TextFieldValue(queryID), FilterSearchType.Equal, false, CriteriaFilterType.Filter));
            }

            IFieldValue fieldValue;
            Field field;
            // When the page has an own field that is not offered as a visible filter, its value is
            // applied as a local filter.
            OwnFilterHelper.GetOwnFieldAndValue(page, out field, out fieldValue);
            if ((field != null) && (!field.IsVisibleAsFilter))
            {
                localFilters.Add(new FilterCriteria(field, fieldValue));
            }

            // Both databases are checked. Direct insert without merging is allowed only when
            // neither the backup nor the live database holds cards for the page.
            var isTableEmpty = !backupDbManager.AnyCardExists(page);
            var liveContainsData = liveDbManager.AnyCardExists(page);

            // If the table is empty then we can download the records directly without marking them
            bool dataNotExistsLocally = isTableEmpty && !liveContainsData;
            var downloadedDataCount = 0;
            // Deleted cards are downloaded only for incremental pages that already have backup
            // data; table-level pages handle deletions through marking. The filter uses the same
            // date range plus the page object id.
            if (!pageSyncInfo.IsTableLastModifiedSyncType && !isTableEmpty)
            {
                List<FilterCriteria> deleteFilters = new List<FilterCriteria>();
                AddLastModifiedFilter(currentOfflineSyncDate, pageSyncInfo.LastSyncDate, page, deleteFilters, true);
                deleteFilters.Add(new FilterCriteria(new Field() { Name = "Object_ID", Type = FieldType.Integer }, new IntegerFieldValue(page.ObjectID), FilterSearchType.Equal, false, CriteriaFilterType.Filter));
                // The number of deleted cards becomes the starting value of downloadedDataCount,
                // so the record progress counter continues from there.
                downloadedDataCount = DownloadAndDeleteDeletedCards(page, new Filters(null, deleteFilters), backupDbManager, downloadedDataCount, pageSyncInfo.RecordCount, progressFormat).Count;
            }

            // This happens in both sync types
            DownloadAndSaveDataByChunks(liveDbManager, backupDbManager, pageSyncInfo, new Filters(localFilters, serverOnlyFilters), progressFormat, dataNotExistsLocally, filteredChangeLogItems, downloadedDataCount);

            //After downlaod clean all the data which is not on the server
            if (pageSyncInfo.IsTableLastModifiedSyncType)
            {
                // Cards still marked at this point are those the server did not return in any
                // chunk.
                backupDbManager.DeleteMarkedCards(page);
            }
            backupDbManager.SaveSettingPageLastModified(page, currentOfflineSyncDate);
        }

        /// <summary>
        /// Sometimes when a whole table is downloaded (ex.: versionlist, helppages) and the download is interrupted,
        /// some cards are left there marked for delete. This method cleans those records and the duplicates
        /// of the same record.
        /// </summary>
        private static void CleanupMarkedForDeleted(Page page, IDatabaseManager backupDbManager)
        {
            List<DataItem> dataItemsMarkedForDelete = backupDbManager.GetDataMarkedForDelete(page).Items.ToList();
            if (dataItemsMarkedForDelete.Count > 0)
            {
                Trace.LogInfo("ConfigurationDownloader::CleanupMarkedForDeleted: marked for delete found, page = " + page.Name);
                foreach (DataItem dataItem in dataItemsMarkedForDelete)
                    Trace.LogInfo("CardId = " + dataItem.OfflineCardId.Value);
            }

            // Each pass of the while loop removes one group of marked items that share the same
            // key values, so the loop ends once the list is empty.
            while (dataItemsMarkedForDelete.Count > 0)
            {
                IList<string> dataItemKeys = null;
                List<DataItem> sameDataItems = new List<DataItem>();
                // Walking backwards keeps indexes valid while items are removed. The last
                // remaining item starts the group, and later matches are inserted at the front, so
                // sameDataItems keeps the original list order. Example: marked [A(k1), B(k2),
                // C(k1)] gives group [A, C] and leaves [B].
                for (int i = dataItemsMarkedForDelete.Count - 1; i >= 0; i--)
                {
                    DataItem dataItem = dataItemsMarkedForDelete[i];
                    if (sameDataItems.Count == 0)
                    {
                        sameDataItems.Add(dataItem);
                        dataItemKeys = GetKeysOfDataItem(page, dataItem);
                        dataItemsMarkedForDelete.RemoveAt(i);
                    }
                    else
                    {
                        var dataItemKeys2 = GetKeysOfDataItem(page, dataItem);
                        var itemsAreEqual = true;
                        // Key lists are compared position by position; any differing value keeps
                        // the item out of this group.
                        for (int j = 0; j < dataItemKeys.Count; j++)
                        {
                            if (dataItemKeys[j] != dataItemKeys2[j])
                            {
                                itemsAreEqual = false;
                                break;
                            }
                        }

                        if (itemsAreEqual)
                        {
                            sameDataItems.Insert(0, dataItem);
                            dataItemsMarkedForDelete.RemoveAt(i);
                        }
                    }
                }

                // The key values of sameDataItems[0], shared by the whole group, are used to look
                // up other stored cards with the same keys.
                var otherDataItems = backupDbManager.GetDataByKeys(page, sameDataItems[0]);
                // If the lookup returns any cards, every marked card in the group is deleted;
                // otherwise the last marked one is kept as the only copy. Example: group [A, C]
                // with an empty lookup deletes A and keeps C.
                for (int i = 0; i < (otherDataItems.Items.Count > 0 ? sameDataItems.Count : sameDataItems.Count - 1); i++)
                {
                    OfflineCardId cardId = sameDataItems[i].OfflineCardId;
                    Trace.LogInfo("ConfigurationDownloader::CleanupMarkedForDeleted: deleting marked for delete, CardId = " + cardId.Value);
                    backupDbManager.DeleteCard(page, cardId);
                }

                // Of the cards returned by the key lookup, the last one is kept and all earlier
                // ones are deleted, so at most one of them remains.
                if (otherDataItems.Items.Count > 1)
                {
                    OfflineCardId cardId = otherDataItems.Items[otherDataItems.Items.Count - 1].OfflineCardId;
                    Trace.LogInfo("ConfigurationDownloader::CleanupMarkedForDeleted: keep newest not marked for delete, CardId = " + cardId.Value);

                    for (int i = 0; i < otherDataItems.Items.Count - 1; i++)
                    {
                        cardId = otherDataItems.Items[i].OfflineCardId;
                        Trace.LogInfo("ConfigurationDownloader::CleanupMarkedForDeleted: deleting not marked for delete, CardId = " + cardId.Value);
                        backupDbManager.DeleteCard(page, cardId);
                    }
                }
            }
        }

        /// <summary>
        /// Collects the values of key fields in field order. It matches dataItem.Values to
        /// page.Fields by position and stops at the shorter of the two.
        /// </summary>
        private static IList<string> GetKeysOfDataItem(Page page, DataItem dataItem)
        {
            List<string> dataItemKeys = new List<string>();
            for (int i = 0; i < Math.Min(dataItem.Values.Length, page.Fields.Count); i++)
            {
                if (page.Fields[i].IsKeyField)
                {
                    dataItemKeys.Add(dataItem.Values[i]);
                }
            }

            return dataItemKeys;
        }

        /// <summary>
        /// Pulls the page from the server chunk by chunk and writes each chunk to the backup
        /// database. The isTableEmpty parameter receives dataNotExistsLocally from the caller.
        /// downloadedDataCount starts at the number of deleted cards already fetched and drives
        /// only the progress text.
        /// </summary>
        private void DownloadAndSaveDataByChunks(IDatabaseManager liveDbManager, IDatabaseManager backupDbManager, 
            PageSyncInfo pageSyncInfo, Filters filters, string progressFormat, bool isTableEmpty, 
            FilteredChangeLogItems filteredChangeLogItems, int downloadedDataCount)
        {
            Page page = pageSyncInfo.Page;
            int? recordCount = pageSyncInfo.RecordCount;

            Trace.LogInfo("Downloading {0}", page.Name);

            string nextChunkInfo = null;
            bool isTableLevelSync = pageSyncInfo.IsTableLastModifiedSyncType;
            while (true)
            {
                // Each server call passes the paging token returned with the previous chunk, and
                // null requests the first chunk. The cancellation check after each call can stop
                // the loop between chunks.
                Data records = _Cancellation.CallSoap(() => new DataDownloader().DownloadData(page, filters, page.ChunkSize, nextChunkInfo));
                _Cancellation.Check();
                downloadedDataCount += records.Items.Count;

                Trace.LogInfo("Downloaded {0} record count : {1} / {2}", page.Name, downloadedDataCount.ToString(), (!recordCount.HasValue) ? string.Empty : recordCount.Value.ToString());

                if (recordCount.HasValue)
                {
                    // The shown counter is capped at the expected record count, since deleted
                    // cards and downloaded records together can exceed it. Example: 30 deleted
                    // plus 240 downloaded against 250 shows "250 / 250".
                    _ProgressView.ProgressMessage = string.Format(progressFormat, Math.Min(downloadedDataCount, recordCount.Value));
                }

                // With no local data there is nothing to merge, so the whole chunk is inserted at
                // once.
                if (isTableEmpty)
                {
                    backupDbManager.InsertData(records, page, true);
                }
                else
                {
                    // Each chunk is merged record by record inside one transaction.
                    backupDbManager.RunInTransaction
                    (
                        () =>
                        {
                            foreach (DataItem dataItem in records.Items)
                            {
                                var updated = true;
                                // For table-level pages, a record is matched against
                                // not-downloaded local deletions by unique id without version. If
                                // its server version is newer than a matching deletion's, the
                                // direct update is skipped and the record goes through the card-id
                                // lookup below.
                                if (isTableLevelSync && (filteredChangeLogItems.NotDownloadedDeletions.Count() > 0))
                                {
                                    var keyWithoutVersion = NAVKeyHelper.GetUniqueIdFromKey(dataItem.Key);
                                    var version = NAVKeyHelper.GetVersionFromKey(dataItem.Key);
                                    foreach (var notDownloadedDeletion in filteredChangeLogItems.NotDownloadedDeletions.Where(cli => (cli.PageName == page.Name) && (NAVKeyHelper.GetUniqueIdFromKey(cli.CardKey) == keyWithoutVersion)))
                                    {
                                        if (version > NAVKeyHelper.GetVersionFromKey(notDownloadedDeletion.CardKey))
                                        {
                                            updated = false;
                                            break;
                                        }
                                    }
                                }
                                // A successful update of an existing card also clears its delete
                                // mark, so the table-level cleanup keeps it.
                                if (updated && backupDbManager.UpdateDataItem(dataItem, page, false))
                                {
                                    if (isTableLevelSync)
                                    {
                                        backupDbManager.UnmarkCardForDelete(page, dataItem);
                                    }
                                }
                                else
                                {
                                    // When the update fails or is skipped, the card is looked up
                                    // in the live database by its key field values.
                                    var cardId = liveDbManager.GetCardIdByKeys(page, dataItem, true);
                                    var usingKeyForFind = false;
                                    //InsertData overwrites so we don't need to find it by key if this it a real record (not a changelog item)
                                    if (cardId == null)
                                    {
                                        // Without a live match, a synchronized local creation with
                                        // the same unique id (version stripped) supplies the card
                                        // id. The server record then replaces that card and is not
                                        // inserted again.
                                        var keyWithoutVersion = NAVKeyHelper.GetUniqueIdFromKey(dataItem.Key);
                                        var changeLogItem = filteredChangeLogItems.NotDownloadedCreations.FirstOrDefault(cli => (cli.PageName == page.Name) && (NAVKeyHelper.GetUniqueIdFromKey(cli.CardKey) == keyWithoutVersion));
                                        if (changeLogItem != null)
                                        {
                                            cardId = changeLogItem.CardId;
                                            usingKeyForFind = true;
                                        }
                                    }
                                    else if (filteredChangeLogItems.NotSynchedCreations.Any(cli => (cli.CardId == cardId) && (cli.PageName == page.Name)))
                                    {
                                        // A live card that is still an unsynchronized local
                                        // creation is not overwritten; the server record is
                                        // inserted as a separate card instead.
                                        cardId = null;
                                    }

                                    // No usable card id means the record is new to the backup
                                    // database.
                                    if (cardId == null)
                                    {
                                        Data data = new Data();
                                        data.AddItem(dataItem);
                                        backupDbManager.InsertData(data, page, false);
                                    }
                                    else
                                    {
                                        Trace.LogInfo($"CardId {cardId.Value} found by {(usingKeyForFind ? "Key" : "keys")}");
                                        // If updating by card id fails, the record is inserted
                                        // under that same card id.
                                        if (backupDbManager.UpdateDataItem(dataItem, cardId, page))
                                        {
                                            if (isTableLevelSync)
                                            {
                                                backupDbManager.UnmarkCardForDelete(page, dataItem);
                                            }
                                        }
                                        else
                                        {
                                            backupDbManager.InsertDataItem(dataItem, cardId, page, false);
                                        }
                                    }
                                }
                            }
                        }
                    );
                }

                // A chunk shorter than ChunkSize ends the loop. A full chunk always triggers
                // another request, so a total that is an exact multiple of ChunkSize ends only
                // after one more call.
                if (records.Items.Count < page.ChunkSize)
                {
                    break;
                }
                else
                {
                    nextChunkInfo = records.NextChunkInfo;
                }
            }
        }

        /// <summary>
        /// Adds a filter that selects records whose last-modified value lies between the previous
        /// sync date and the current server date. Decimal last-modified fields are filtered as
        /// millisecond counts, other fields as date-time values. Deletion filters use fixed field
        /// names instead of the page's own last-modified field.
        /// </summary>
        private static void AddLastModifiedFilter(DateTime currentOfflineSyncDate, DateTime lastOfflineSyncDate, Page page, List<FilterCriteria> filters, bool isDeletion)
        {
            var isDecimal = page.LastModifiedField.IsDecimal;
            IFieldValue filterFieldValue1 = GetDateTimeFilterFieldValue(isDecimal, currentOfflineSyncDate);
            string filterFieldName;
            if (isDeletion)
            {
                filterFieldName = isDecimal ? "Last_DateTime_Modified_Ticks" : "Last_DateTime_Modified";
            }
            else
            {
                filterFieldName = page.LastModifiedField.Name;
            }

            // A never-synced page gets 1900-01-01 as its lower bound, so the range covers all
            // records up to the current sync date.
            if (lastOfflineSyncDate == DateTime.MinValue)
            {
                lastOfflineSyncDate = new DateTime(1900, 1, 1);
            }

            IFieldValue filterFieldValue2 = GetDateTimeFilterFieldValue(isDecimal, lastOfflineSyncDate);
            IExpressionPart[] expressionParts;
            IFieldValue fieldValue;
            if (isDecimal)
            {
                // The older date is passed first, giving the expression [last sync, Between,
                // current sync].
                expressionParts = CreateExpressionParts<long?>(filterFieldValue2, filterFieldValue1);
                fieldValue = new LongFieldValue(expressionParts, expressionParts);
            }
            else
            {
                expressionParts = CreateExpressionParts<DateOrTimeRealObjectInfo<DateTime?>>(filterFieldValue2, filterFieldValue1);
                fieldValue = new DateTimeFieldValue(expressionParts, expressionParts);
            }
            FilterCriteria filterCriteria = new FilterCriteria(new Field { Name = filterFieldName, Type = isDecimal ? FieldType.DateTime : FieldType.DateOrTime }, fieldValue);
            filters.Add(filterCriteria);
        }

        /// <summary>
        /// Builds a three-part Between expression with the first argument as the lower bound. The
        /// casts require both values to derive from FieldValueBase&lt;T&gt; for the T chosen by the
        /// caller.
        /// </summary>
        private static IExpressionPart[] CreateExpressionParts<T>(IFieldValue filterFieldValue1, IFieldValue filterFieldValue2)
        {
            return new IExpressionPart[]
            {
                new ExpressionPart<T>((FieldValueBase<T>)filterFieldValue1),
                new ExpressionPart<T>(OperatorType.Between),
                new ExpressionPart<T>((FieldValueBase<T>)filterFieldValue2),
            };
        }

        private static IFieldValue GetDateTimeFilterFieldValue(bool isDecimal, DateTime currentOfflineSyncDate)
        {
            IFieldValue filterFieldValue1;
            if (isDecimal)
            {
                // Ticks are 100-nanosecond units, so dividing by 10000 gives milliseconds since
                // 0001-01-01. One second is 10,000,000 ticks, or 1000.
                filterFieldValue1 = new LongFieldValue(new long?(currentOfflineSyncDate.Ticks / 10000L));
            }
            else
            {
                filterFieldValue1 = new DateTimeFieldValue(new DateTime?(currentOfflineSyncDate));
            }

            return filterFieldValue1;
        }

        /// <summary>
        /// First pages through all deleted cards matching the filters, then deletes them in
        /// transactions of at most ChunkSize cards each. The caller uses the returned list's count
        /// to continue the progress counter.
        /// </summary>
        private IList<DeletedCard> DownloadAndDeleteDeletedCards(Page page, Filters filters, IDatabaseManager dbManager, int downloadedDataCount, int? recordCount, string progressFormat)
        {
            string bookmarkKey = null;
            List<DeletedCard> deletables = new List<DeletedCard>();
            while (true)
            {
                IList<DeletedCard> deletedCards = _Cancellation.CallSoap(() => AldeLin.SessionManager.Instance.ServerCaller.GetDeletedCards(page, page.ChunkSize, filters, bookmarkKey));
                _Cancellation.Check();
                deletables.AddRange(deletedCards);
                downloadedDataCount += deletedCards.Count;

                Trace.LogInfo("Downloaded {0} deleted record count : {1} / {2}", page.Name, downloadedDataCount.ToString(), (!recordCount.HasValue) ? string.Empty : recordCount.Value.ToString());

                if (recordCount.HasValue)
                {
                    _ProgressView.ProgressMessage = string.Format(progressFormat, Math.Min(downloadedDataCount, recordCount.Value));
                }

                // A page shorter than ChunkSize ends the paging.
                if (deletedCards.Count < page.ChunkSize)
                {
                    break;
                }
                else
                {
                    //last item key, is the bookmark key
                    bookmarkKey = deletedCards.Last().Key;
                }
            }

            int chunkStartIndex = 0;
            while (chunkStartIndex < deletables.Count)
            {
                // Example: 250 deleted cards with a chunk size of 100 are deleted in transactions
                // of 100, 100 and 50.
                var chunkCount = (deletables.Count - chunkStartIndex) > page.ChunkSize ? page.ChunkSize : deletables.Count - chunkStartIndex;
                dbManager.RunInTransaction(() => dbManager.DeleteCards(page, deletables.GetRange(chunkStartIndex, chunkCount)));
                chunkStartIndex += chunkCount;
            }

            return deletables;
        }

        /// <summary>
        /// Downloads app icons, page pictures and field pictures in sequence under one progress
        /// range. Each step starts its counter where the previous one ended: icons from 0, page
        /// pictures from the icon count, and field pictures after those, all out of the combined
        /// total.
        /// </summary>
        private void DownloadPictures(bool forceRefresh, List<Page> pages, Version addonVersion)
        {
            Trace.LogInfo("ConfigurationDownloader::DownloadPictures: called");

            List<Page> pagesWithPicture;
            List<KeyValuePair<Page, Field>> fieldsWithPicture;
            CollectPageAndFieldPicturesToDownload(forceRefresh, pages, out pagesWithPicture, out fieldsWithPicture);

            var appIconCount = DownloadAppIcons(_Config, pagesWithPicture.Count + fieldsWithPicture.Count, addonVersion);
            DownloadPageBlobs(Strings.LOGIN_SAVEPICTURES, appIconCount, appIconCount + pagesWithPicture.Count + fieldsWithPicture.Count,
                pagesWithPicture, _FileHelper.GetPageImages, _FileHelper.GetPageImagePath,
                SessionManager.Instance.ServerCaller.GetPagePicture, true);
            DownloadFieldBlobs(Strings.LOGIN_SAVEPICTURES, appIconCount + pagesWithPicture.Count, appIconCount + pagesWithPicture.Count + fieldsWithPicture.Count,
                fieldsWithPicture, _FileHelper.GetFieldImages, _FileHelper.GetFieldImagePath);

            Trace.LogInfo("ConfigurationDownloader::DownloadPictures: finished");
        }

        /// <param name="otherDownloadableCount">Pages in the next Strings.LOGIN_SAVEPICTURES phase</param>
        /// <returns>Icons count</returns>
        private int DownloadAppIcons(Config config, int otherDownloadableCount, Version addonVersion)
        {
            // Returns 0 when no icon download happened and AppImageNames.Length when it did, which
            // shifts the starting point of the later picture progress.
            bool isAvailable;
            var isDownloadNeeded = IsAppIconsDownloadingNeeded(config, out isAvailable);

            // When the server offers no app icons, the local icon folder and cached app icons are
            // removed. isDownloadNeeded is then false, so the method returns 0 on both paths
            // below.
            if (!isAvailable)
            {
                var iconsDirectory = _FileHelper.GetIconsDirectory();
                MNPlatform.Inst.SystemFileHelper.DeleteDirectory(iconsDirectory);
                IconFactory.Instance.Clear
                (
                    logo: false,
                    app: true,
                    config: false,
                    styleVersion: false,
                    isSaveNeeded: true,
                    fileHelper: _FileHelper
                );
            }

            if (!config.IsLoginOptimized)
            {
                if (!isDownloadNeeded)
                {
                    return 0;
                }
                else
                {
                    // The total passed here covers the icons plus the later pictures, so this
                    // phase shares one progress bar with them.
                    DownloadResourceBlobs(Strings.LOGIN_SAVEPICTURES, 0, AppImageNames.Length + otherDownloadableCount, AppImageNames,
                    SessionManager.Instance.ServerCaller.GetLogoPicture);
                }
            }
            else
            {
                // The optimized path is called even when no download is needed, and the flag is
                // passed along to it.
                DownloadOptimizedAppIconsAndLogos(config, isDownloadNeeded, addonVersion);
                if (!isDownloadNeeded)
                {
                    return 0;
                }
            }

            // Icon version and scale factor are saved only after a download;
            // IsAppIconsDownloadingNeeded compares against them next time.
            SessionManager.Instance.SettingsByLogin.SaveSetting("AppIconVersion", config.AppIcon.Version);
            SessionManager.Instance.SettingsByLogin.SaveSetting("ScaleFactor", (int)MNPlatform.Inst.GetImageSize());

            return AppImageNames.Length;
        }

        /// <summary>
        /// A download is needed when the theme needs a new icon set, the stored icon version or
        /// image scale factor differs from the current one, or the icon directory is missing.
        /// isAvailable reports whether the server offers app icons at all.
        /// </summary>
        private bool IsAppIconsDownloadingNeeded(Config config, out bool isAvailable)
        {
            if (!config.AppIcon.Available)
            {
                isAvailable = false;
                return false;
            }

            var appIconDownloadedVersion = SessionManager.Instance.SettingsByLogin.LoadSettingInt("AppIconVersion");
            var iconsDirectory = _FileHelper.GetIconsDirectory();
            var lastScaleFactor = SessionManager.Instance.SettingsByLogin.LoadSettingInt("ScaleFactor");
            isAvailable = true;
            return ThemeManager.Instance.IsNewIconSetDownloadNeeded(config) || 
                (appIconDownloadedVersion != config.AppIcon.Version || lastScaleFactor != (int)MNPlatform.Inst.GetImageSize() ||
                !MNPlatform.Inst.SystemFileHelper.IsDirecoryExists(iconsDirectory));
        }

        /// <summary>
        /// Collects the fields whose printing templates need downloading and downloads them, with
        /// their own progress range starting at 0.
        /// </summary>
        private void DownloadPrintingTemplates(bool forceRefresh, List<Page> pages)
        {
            Trace.LogInfo("ConfigurationDownloader::DownloadPrintingTemplates: called");

            List<KeyValuePair<Page, Field>> fieldsWithPrinting;
            CollectPrintingTemplatesToDownload(forceRefresh, pages, out fieldsWithPrinting);

            DownloadFieldBlobs(Strings.LOGIN_DOWNLOAD_PRINTING_TEMPLATES, 0, fieldsWithPrinting.Count,
                fieldsWithPrinting, _FileHelper.GetPrintingTemplates, _FileHelper.GetPrintingTemplatePath);

            Trace.LogInfo("ConfigurationDownloader::DownloadPrintingTemplates: finished");
        }

        #endregion Methods
    }
}

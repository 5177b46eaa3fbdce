/*
 * Replays synchronized change-log entries into a local database and decides whether a card change
 * is already reflected by downloaded data. Aggregatable changes are merged per table number and
 * card into one synthetic Update entry that keeps each field's first original value and latest new
 * value. That pending entry is replayed when a change for another page on the same table arrives,
 * when a deletion hits the same card, or when the overload taking the whole table map is called.
 * Other entries are replayed at once, and missing-card and key-constraint failures are tolerated
 * in specific cases. Helpers also copy flow filters and user key selections newer than a stored
 * timestamp into another database manager.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AldeLin.Card;
using AldeLin.Database;
using AldeLin.Utils;
using AldeLin.Model;
using AldeLin.Synchronization;
using AldeLin.WebService.Exceptions;
using AldeLin.Model.Configuration;
using AldeLin.Offline;


namespace AldeLin
{
    public partial class ConfigurationDownloader : ICancelable
    {
        /// <summary>
        /// Stores the change-log row first, then either merges the item into the pending aggregate
        /// for its table or replays it directly, and finally advances the page's number series.
        /// Created card ids are appended to replayCreatedCardIds, and pending aggregates live in
        /// aggregateReplayChangeLogItemsByTableNo between calls, so callers must pass the same
        /// collections for a whole replay run.
        /// </summary>
        private static void ReplayOrAggregateChangeLog(
            IDatabaseManager dbManager, ChangeLogItem changeLogItem, ChangeLogHierarchyItem hierarchyItem, ChangeLogHierarchyItem childHierarchyItem, LoadedCards loadedCard,
            List<UnifiedCardId> replayCreatedCardIds, IList<ChangeLogItem> currentChangeLogItems, List<KeyValuePair<ChangeLogItem, IList<ChangeLogHierarchyItem>>> changeLogInfosToDb,
            Dictionary<Int32, Dictionary<OfflineCardId, KeyValuePair<ChangeLogItem, ChangeLogHierarchyItem>>> aggregateReplayChangeLogItemsByTableNo,
            Dictionary<int, int> insertedHierarchyIds,
            Dictionary<UnifiedCardId, UnifiedCardId> cardIdsWithConstraintProblem)
        {
            // An item that already exists is updated in place, but the queued inserts are written
            // and the queue is emptied first, so rows collected earlier reach the database before
            // this update.
            if (currentChangeLogItems.Any(cli => cli.Id == changeLogItem.Id))
            {
                dbManager.InsertChangeLogs(changeLogInfosToDb);
                changeLogInfosToDb.Clear();
                dbManager.UpdateChangeLog(changeLogItem);
            }
            else
            {
                // New items are only queued here; they are written when a later item triggers the
                // flush above or when the caller writes the queue.
                CollectChangeLogForInsert(changeLogItem, hierarchyItem, childHierarchyItem, insertedHierarchyIds, changeLogInfosToDb);
            }

            // The aggregation map is keyed by page.TableNo, so pages sharing a table number share
            // one pending dictionary.
            Page page = SessionManager.Instance.Configuration.GetPageByName(changeLogItem.PageName);
            UnifiedCardId cardId = new UnifiedCardId(changeLogItem);
            
            Dictionary<OfflineCardId, KeyValuePair<ChangeLogItem, ChangeLogHierarchyItem>> aggregateReplayChangeLogItems = null;
            // TryGetValue leaves the variable null when nothing is pending for this table.
            aggregateReplayChangeLogItemsByTableNo.TryGetValue(page.TableNo, out aggregateReplayChangeLogItems);


            if (changeLogItem.IsAggregatable)
            {
                // ha az elozo uzletek mas tablara vonatkoztak, akkor azokat azonnal vegre kell hajtani
                if (aggregateReplayChangeLogItems != null && aggregateReplayChangeLogItems.Count() > 0)
                {
                    // A table's pending dictionary only holds entries of one page name. For
                    // example, if pages A and B both map to table 18 and A updates are pending, a
                    // B update makes all A entries replay and the table entry is dropped before B
                    // starts a new one.
                    if (aggregateReplayChangeLogItems.First().Value.Key.PageName != changeLogItem.PageName)
                    {
                        ReplayAggregateChangeLogItems(aggregateReplayChangeLogItems.Values, dbManager, cardIdsWithConstraintProblem);
                        aggregateReplayChangeLogItemsByTableNo.Remove(page.TableNo);
                        aggregateReplayChangeLogItems = null;
                    }
                }
                IEnumerable<ChangeLogModifiedValue> modifiedValuesToEnumerate;
                if (changeLogItem.Type == CLType.BlobUpload || changeLogItem.Type == CLType.BlobDeletion)  // A blob modifications do not have to be aggregated (cumulated) so we just "skip" the first modified value which contains its own blob type inf, because we are at the adminsitartion of an update changelog item.
                {
                    modifiedValuesToEnumerate = changeLogItem.ModifiedValues.Skip(1);
                }
                else
                    modifiedValuesToEnumerate = changeLogItem.ModifiedValues;
                // Registering the new dictionary in the outer map lets later items for the same
                // table find and extend it.
                if (aggregateReplayChangeLogItems == null)
                {
                    aggregateReplayChangeLogItems = new Dictionary<OfflineCardId, KeyValuePair<ChangeLogItem, ChangeLogHierarchyItem>>();
                    aggregateReplayChangeLogItemsByTableNo[page.TableNo] = aggregateReplayChangeLogItems;
                }

                KeyValuePair<ChangeLogItem, ChangeLogHierarchyItem> changeLogItemInfo;
                // The first change for a card creates a synthetic Update that copies Id, page,
                // card id and status from that change and keeps its hierarchy item; later changes
                // for the card only merge their values into it.
                if (!aggregateReplayChangeLogItems.TryGetValue(changeLogItem.CardId, out changeLogItemInfo))
                {
                    changeLogItemInfo = new KeyValuePair<ChangeLogItem, ChangeLogHierarchyItem>(new ChangeLogItem(), hierarchyItem);
                    changeLogItemInfo.Key.Id = changeLogItem.Id;
                    changeLogItemInfo.Key.PageName = changeLogItem.PageName;
                    changeLogItemInfo.Key.CardId = changeLogItem.CardId;
                    changeLogItemInfo.Key.Type = CLType.Update;
                    changeLogItemInfo.Key.Status = changeLogItem.Status;
                    aggregateReplayChangeLogItems[changeLogItem.CardId] = changeLogItemInfo;
                }
                // Each synchronized change overwrites the card key, so the aggregate carries the
                // key of the latest synchronized change.
                if (changeLogItem.IsStatusSynchronized)
                {
                    changeLogItemInfo.Key.CardKey = changeLogItem.CardKey;
                }
                foreach (ChangeLogModifiedValue currentModValue in modifiedValuesToEnumerate)
                {
                    // Each field appears once in the aggregate. The first change copies it,
                    // including OriginalValue, and later changes replace only the new values. For
                    // example, Qty 1→2 followed by Qty 2→5 yields original 1 and new 5.
                    ChangeLogModifiedValue latestModValue = changeLogItemInfo.Key.ModifiedValues.FirstOrDefault(mv => mv.FieldName == currentModValue.FieldName);
                    if (latestModValue == null)
                    {
                        changeLogItemInfo.Key.ModifiedValues.Add(new ChangeLogModifiedValue
                        {
                            ChangeLogItemId = currentModValue.ChangeLogItemId,
                            FieldName = currentModValue.FieldName,
                            FieldCaption = currentModValue.FieldCaption,
                            NewValue = currentModValue.NewValue,
                            NewVisibleValue = currentModValue.NewVisibleValue,
                            OriginalValue = currentModValue.OriginalValue,
                            OriginalVisibleValue = currentModValue.OriginalVisibleValue,
                            IsUploadNeeded = currentModValue.IsUploadNeeded
                        });
                    }
                    else
                    {
                        latestModValue.NewValue = currentModValue.NewValue;
                        latestModValue.NewVisibleValue = currentModValue.NewVisibleValue;
                    }
                }
            }
            else
            {
                KeyValuePair<ChangeLogItem, ChangeLogHierarchyItem> prevChangeLogItemForTheSameRecord;
                // ha torles volt, akkor a korabbi vegere kell hajtani azehhez, hogy legyen mit majd torolnunk
                if (aggregateReplayChangeLogItems != null && changeLogItem.Type == CLType.Deletion && aggregateReplayChangeLogItems.TryGetValue(changeLogItem.CardId, out prevChangeLogItemForTheSameRecord))
                {
                    // Only this card's pending entry is replayed and removed; other cards pending
                    // for the table stay queued.
                    ReplayAggregateChangeLogItems(new[] { prevChangeLogItemForTheSameRecord }, dbManager, cardIdsWithConstraintProblem);
                    aggregateReplayChangeLogItems.Remove(changeLogItem.CardId);
                }

                // A creation is recorded only after its replay returns, so a creation that throws
                // is not listed, and a later replay of a creation for the same card passes true as
                // the third argument to the database replay.
                ReplayChangeLog(changeLogItem, hierarchyItem, dbManager, replayCreatedCardIds, cardIdsWithConstraintProblem);
                if (changeLogItem.Type == CLType.Creation)
                {
                    replayCreatedCardIds.Add(cardId);
                }
            }

            // Runs for both paths. When this change set the page's number-series field, the series
            // read from the session database gets that value as Last and is written through
            // dbManager.
            Field noSeriesField = page.NoSeriesField;
            if (noSeriesField != null)
            {
                ChangeLogModifiedValue noseriesmodval = changeLogItem.ModifiedValuesForUpload.FirstOrDefault(mv => mv.FieldName == noSeriesField.Name);
                if (noseriesmodval != null)
                {
                    Trace.LogDebug("ReplayChangeLog: no series found in change log: " + noseriesmodval.NewValue);
                    NoSeries noSeries = SessionManager.Instance.DatabaseManager.GetNoSeries(changeLogItem.PageName);
                    if (noSeries != null)
                    {
                        Trace.LogDebug("ReplayChangeLog: no series found: last = " + noSeries.Last);
                        noSeries.Last = noseriesmodval.NewValue;
                        dbManager.UpdateNoSeries(noSeries);
                    }
                }
            }

        }

        /// <summary>
        /// Replays the entries in enumeration order. replayCreatedCardIds is passed as null;
        /// aggregated entries are always typed Update, so the Creation test in ReplayChangeLog
        /// short-circuits and the list is never read.
        /// </summary>
        private static void ReplayAggregateChangeLogItems(IEnumerable<KeyValuePair<ChangeLogItem, ChangeLogHierarchyItem>> changeLogItemInfos, IDatabaseManager dbManager, Dictionary<UnifiedCardId, UnifiedCardId> cardIdsWithConstraintProblem)
        {
            foreach (KeyValuePair<ChangeLogItem, ChangeLogHierarchyItem> changeLogItemInfo in changeLogItemInfos)
            {
                ReplayChangeLog(changeLogItemInfo.Key, changeLogItemInfo.Value, dbManager, null, cardIdsWithConstraintProblem);
            }
        }

        /// <summary>
        /// Replays the pending entries of every table but leaves the map itself unchanged, so the
        /// caller decides when to clear it.
        /// </summary>
        private static void ReplayAggregateChangeLogItems(Dictionary<int, Dictionary<OfflineCardId, KeyValuePair<ChangeLogItem, ChangeLogHierarchyItem>>> aggregateReplayChangeLogItemsByTableNo, IDatabaseManager dbManager, Dictionary<UnifiedCardId, UnifiedCardId> cardIdsWithConstraintProblem)
        {
            foreach (Dictionary<OfflineCardId, KeyValuePair<ChangeLogItem, ChangeLogHierarchyItem>> dictOfTableNo in aggregateReplayChangeLogItemsByTableNo.Values)
            {
                ReplayAggregateChangeLogItems(dictOfTableNo.Values, dbManager, cardIdsWithConstraintProblem);
            }
        }

        /// <summary>
        /// Replays one entry and decides which failures are swallowed. CardNotFoundException is
        /// rethrown for creations and for entries with a card key. For keyless entries it is only
        /// logged when the client has no creation entry for the card or that creation was
        /// dismissed. CardKeyConstraintException is logged for creations and updates, and creations
        /// are also recorded in cardIdsWithConstraintProblem, whose keys map to themselves. Other
        /// change types rethrow it.
        /// </summary>
        private static void ReplayChangeLog(ChangeLogItem changeLogItem, ChangeLogHierarchyItem hierarchyItem, IDatabaseManager dbManager, List<UnifiedCardId> replayCreatedCardIds, Dictionary<UnifiedCardId, UnifiedCardId> cardIdsWithConstraintProblem)
        {
            UnifiedCardId cardId = new UnifiedCardId(changeLogItem);
            try
            {
                // The third argument is true only for a creation whose card id was already
                // replayed as created in this run.
                dbManager.ReplayChangeLog(changeLogItem, hierarchyItem, changeLogItem.Type == CLType.Creation && replayCreatedCardIds.Contains(cardId), SessionManager.Instance.DatabaseManager);
            }
            catch (CardNotFoundException ex)
            {
                if (changeLogItem.Type == CLType.Creation)
                    throw;              
                if (!string.IsNullOrEmpty(changeLogItem.CardKey))
                    throw;
                else
                {
                    // Only reached for non-creation entries without a card key; the first
                    // client-side creation entry for the same page and card decides whether the
                    // missing card is tolerated.
                    ChangeLogItem creationModificationOnClient = dbManager.GetChangeLogItems(changeLogItem.PageName, changeLogItem.CardId, UploadNeededType.All,false).FirstOrDefault(cli => cli.Type == CLType.Creation);
                    if (creationModificationOnClient == null || creationModificationOnClient.IsStatusDismissed)
                    {
                        Trace.LogError(ex);
                    }
                    else
                        throw;
                }
            }
            catch (AldeLin.Database.CardKeyConstraintException ex)
            {
                if (changeLogItem.Type == CLType.Creation || changeLogItem.Type == CLType.Update)
                {
                    Trace.LogError(ex);
                    Trace.LogInfo("ReplayChangeLogs: constraint problem (insert only)");
                    if (changeLogItem.Type == CLType.Creation)
                    {
                        UnifiedCardId ucid = new UnifiedCardId(changeLogItem);
                        cardIdsWithConstraintProblem[ucid] = ucid;
                    }
                }
                else
                {
                    throw;
                }
            }

        }

        /// <summary>
        /// Decides whether a synchronized change is already contained in the downloaded state and
        /// fills loadedCard along the way. Synchronized entries without a card key count as
        /// downloaded. With a server card, deletions return false, creations return true, and other
        /// changes compare key versions; for example, a server key version of 7 against a change
        /// key version of 5 returns true.
        /// </summary>
        private Boolean IsSynchedChangeDownloaded(ChangeLogItem changeLogItem, LoadedCards loadedCard)
        {
            if (changeLogItem.IsStatusSynchronized && String.IsNullOrEmpty(changeLogItem.CardKey))
            {
                return true;
            }

            if (loadedCard.ServerCard != null)
            {
                if (changeLogItem.Type == CLType.Deletion) // torolve
                {
                    return false; // ez igy nem triviális
                }
                else if (changeLogItem.Type == CLType.Creation)
                {
                    return true; // mert ez most jott le
                }
                else
                {
                    return NAVKeyHelper.GetVersionFromKey(loadedCard.ServerCard.Key) >= NAVKeyHelper.GetVersionFromKey(changeLogItem.CardKey);
                }
            }

            // Without a server card, a deletion counts as already applied.
            if (changeLogItem.Type == CLType.Deletion) // torolve
            {
                return true;
            }

            // Loads the local card once per LoadedCards, including a deleted copy when no live one
            // exists.
            LoadClientCard(changeLogItem, loadedCard);

            if (loadedCard.ActiveLiveCard == null && loadedCard.ServerCard == null)
            {
                // When no local or server card exists but the change has a key, the card is
                // fetched directly by key and stored as the server card, and false is returned. If
                // it is not found or there is no key, the server card is marked Deleted.
                if (!String.IsNullOrEmpty(changeLogItem.CardKey))
                {
                    //  Don't care about filters or other stuff in this special scenario.
                    try
                    {
                        loadedCard.ServerCard = DownloadCard(changeLogItem);
                        return false;
                    }
                    catch (CardNotFoundException )
                    {
                        // ignored
                    }
                }

                loadedCard.ServerCardState = ServerCardState.Deleted;
                return false;
            }

            // A live local card exists here, so only the server-side deletion check remains, and
            // the method still reports the change as not downloaded.
            CheckServerCardIsDeleted(changeLogItem, loadedCard);

            return false;
        }

        /// <summary>
        /// Downloads online with the client card's page and filters through the cancellation
        /// wrapper. A CardNotFoundException from the downloader propagates to the caller.
        /// </summary>
        private Card.Card DownloadCard(Card.Card clientCard)
        {
            return _Cancellation.CallSoap(() => new CardDownloader().LoadOrDownload(new CardDownloadParam(clientCard.Page)
            {
                ProgressView = _ProgressView,
                Filters = clientCard.GetFilters(),
                ForceOnline = true
            }).Current.Card);
        }

        /// <summary>
        /// Resolves the change log's page by name and downloads the card by the change's card key.
        /// </summary>
        private Card.Card DownloadCard(ChangeLogItem changeLogItem)
        {
            return this.DownloadCard(SessionManager.Instance.Configuration.GetPageByName(changeLogItem.PageName), changeLogItem.CardKey);
        }

        private Card.Card DownloadCard(Page page, String key)
        {
            return _Cancellation.CallSoap(() => new CardDownloader().Download(page, key));
        }

        /// <summary>
        /// The loaded flag is set even when both lookups return null, so later calls with the same
        /// LoadedCards do not query the database again.
        /// </summary>
        private static void LoadClientCard(ChangeLogItem changeLogItem, LoadedCards loadedCard)
        {
            if (loadedCard.ActiveLiveCardLoaded)
            {
                return;
            }

            //  Work with live card
            loadedCard.ActiveLiveCard = LoadCardByCardId(changeLogItem, true, SessionManager.Instance.DatabaseManager);
            if (loadedCard.ActiveLiveCard == null)
            {
                loadedCard.DeletedActiveLiveCard = LoadCardByCardId(changeLogItem, false, SessionManager.Instance.DatabaseManager);
            }

            loadedCard.ActiveLiveCardLoaded = true;
        }

        /// <summary>
        /// Loads by the change log's card id from the given database manager. notDeletedOnly
        /// chooses whether deleted cards are excluded, and null is returned instead of throwing
        /// when the card is not found.
        /// </summary>
        private static Card.Card LoadCardByCardId(ChangeLogItem changeLogItem, bool notDeletedOnly, Database.IDatabaseManager dbManager)
        {
            Page clientPage = SessionManager.Instance.Configuration.GetPageByName(changeLogItem.PageName);
            try
            {
                return new CardDownloader().Load(new CardLoadParam(clientPage, changeLogItem.CardId)
                {
                    FillRelatedVisibleValues = false,
                    NotDeletedOnly = notDeletedOnly,
                    DbManager = dbManager
                }).Current.Card;
            }
            catch (CardNotFoundException )
            {
                return null;
            }
        }

        /// <summary>
        /// Unlike the other download overloads, returns null instead of throwing when no card
        /// matches the key filters.
        /// </summary>
        private Card.Card DownloadCard(Page page, IList<FilterCriteria> keyFilters)
        {
            try
            {
                return _Cancellation.CallSoap(() => new CardDownloader().LoadOrDownload(new CardDownloadParam(page)
                {
                    ProgressView = _ProgressView,
                    Filters = keyFilters,
                    ForceOnline = true
                }).Current.Card);
            }
            catch (CardNotFoundException)
            {
                return null;
            }
        }

        /// <summary>
        /// Returns the ids of cards created and deleted among synchronized entries, as a dictionary
        /// whose values are all true. A deletion only marks a card whose creation appeared earlier
        /// in the list. A second single pass also marks children of a marked parent, so a
        /// grandchild is marked only when its parent was already marked earlier in that pass.
        /// </summary>
        private IDictionary<UnifiedCardId, Boolean> CollectByChangeLogCreatedAndDeletedCardIds(IList<ChangeLogItemWithHierarchies> modifiedChangeLogItems)
        {
            Dictionary<UnifiedCardId, CardCreationDeletionInfo> cardId2Info = new Dictionary<UnifiedCardId, CardCreationDeletionInfo>();
            foreach (ChangeLogItemWithHierarchies modifiedChangeLogItem in modifiedChangeLogItems)
            {
                ChangeLogItem changeLogItem = modifiedChangeLogItem.ChangeLogItem;
                if (!changeLogItem.IsStatusSynchronized)
                    continue;
                if (changeLogItem.Type == CLType.Creation)
                {
                    UnifiedCardId parentUCID = null;
                    if (!String.IsNullOrEmpty(changeLogItem.ParentPageName))
                    {
                        parentUCID = new UnifiedCardId(changeLogItem.ParentPageName, changeLogItem.ParentCardId, null, true);
                    }
                    cardId2Info[new UnifiedCardId(changeLogItem)] = new CardCreationDeletionInfo { Type = CardCreationDeletionInfo.CreationType.Created, ParentCardId = parentUCID };
                }
                else if (changeLogItem.Type == CLType.Deletion)
                {
                    UnifiedCardId unifiedCardId = new UnifiedCardId(changeLogItem);
                    CardCreationDeletionInfo cardCreationDeletionInfo;
                    if (cardId2Info.TryGetValue(unifiedCardId, out cardCreationDeletionInfo))
                    {
                        cardCreationDeletionInfo.Type = CardCreationDeletionInfo.CreationType.CreatedAndDeleted;
                    }
                }
            }
            foreach (KeyValuePair<UnifiedCardId, CardCreationDeletionInfo> kvp in cardId2Info)
            {
                CardCreationDeletionInfo parentInfo;
                // Already marked entries are skipped, and changing Type during enumeration alters
                // the value objects without changing the dictionary's keys.
                if (kvp.Value.Type != CardCreationDeletionInfo.CreationType.CreatedAndDeleted && kvp.Value.ParentCardId != null && cardId2Info.TryGetValue(kvp.Value.ParentCardId, out parentInfo) && parentInfo.Type == CardCreationDeletionInfo.CreationType.CreatedAndDeleted)
                {
                    kvp.Value.Type = CardCreationDeletionInfo.CreationType.CreatedAndDeleted;
                }
            }
            return cardId2Info.Where(info => info.Value.Type == CardCreationDeletionInfo.CreationType.CreatedAndDeleted).ToDictionary(kvp => kvp.Key, kvp => true);
        }

        /// <summary>
        /// Copies flow filters changed since the last replay from the session database to
        /// notActiveLiveDbManager. On the first call, the baseline is the stored last upload time,
        /// which is also saved as the replay time. Returns false without touching the lock when
        /// nothing is newer. Otherwise it releases a held lock, reports that through isDbLocked,
        /// and saves the highest copied time. For example, with baseline 120 and filters at 100,
        /// 250 and 180, it copies 250 and 180 and saves 250.
        /// </summary>
        private static Boolean CopyChangedFlowFilters(IDatabaseManager notActiveLiveDbManager, Boolean isFirst,ref Boolean isDbLocked)
        {
            Trace.LogInfo("CopyChangedFlowFilters: called");
            IList<FlowFilterItem> flowFilters = SessionManager.Instance.DatabaseManager.GetFlowFilters();
            Int64 lastReplayTime;
            if (isFirst)
            {
                lastReplayTime = (Int64)notActiveLiveDbManager.LoadSettingULong("FFLastUploadTime");
                notActiveLiveDbManager.SaveSetting("FFLastReplayTime", (UInt64)lastReplayTime);
            }
            else
            {
                lastReplayTime = (Int64)notActiveLiveDbManager.LoadSettingULong("FFLastReplayTime");
            }
            IList<FlowFilterItem> modifiedFlowFilters = flowFilters.Where(ff => ff.ModifiedTime.HasValue && ff.ModifiedTime.Value > lastReplayTime).ToList();
            if (modifiedFlowFilters.Count() == 0)
                return false;
            if (isDbLocked)
            {
                SessionManager.Instance.DatabaseManager.ReleaseLock(true);
                isDbLocked = false;
                Trace.LogInfo("CopyChangedFlowFilters: unlocked for replaying");
            }
            // The highest ModifiedTime is computed so the next call only picks up filters changed
            // after this batch.
            Int64? lastModifiedTime = null;
            foreach (FlowFilterItem modifiedFlowFilter in modifiedFlowFilters)
            {
                if (lastModifiedTime != null && lastModifiedTime.Value >= modifiedFlowFilter.ModifiedTime.Value)
                    continue;
                lastModifiedTime = modifiedFlowFilter.ModifiedTime.Value;
            }
            notActiveLiveDbManager.UpdateFlowFilters(modifiedFlowFilters);
            notActiveLiveDbManager.SaveSetting("FFLastReplayTime", (UInt64)lastModifiedTime.Value);
            return true;
        }

        /// <summary>
        /// Uses the same timestamp scheme for user key selections, with its own setting names. On
        /// the first call, it also copies every selection returned by GetUserKeySelections(false).
        /// It returns false only when there are neither newer nor first-call selections, and it
        /// advances the replay time only when newer selections were copied.
        /// </summary>
        private static Boolean CopyChangedUserKeySelections(IDatabaseManager notActiveLiveDbManager, Boolean isFirst, ref Boolean isDbLocked)
        {
            Trace.LogInfo("CopyChangedUserKeySelections: called");
            IList<UserKeySelection> userKeySelections = SessionManager.Instance.DatabaseManager.GetModifiedUserKeySelections();
            Int64 lastReplayTime;
            if (isFirst)
            {
                lastReplayTime = (Int64)notActiveLiveDbManager.LoadSettingULong("UKSLastUploadTime");
                notActiveLiveDbManager.SaveSetting("UKSLastReplayTime", (UInt64)lastReplayTime);
            }
            else
            {
                lastReplayTime = (Int64)notActiveLiveDbManager.LoadSettingULong("UKSLastReplayTime");
            }
            // The query is deferred and is evaluated again by each Count call and by the loop
            // below.
            IEnumerable<UserKeySelection> modifiedNewUserKeySelections = userKeySelections.Where(uks => uks.ModifiedTime.Value > lastReplayTime);
            IList<UserKeySelection> modifiedDeletedUserKeySelections = (isFirst) ? SessionManager.Instance.DatabaseManager.GetUserKeySelections(false) : new List<UserKeySelection>();
            if (modifiedNewUserKeySelections.Count() == 0 && modifiedDeletedUserKeySelections.Count==0)
                return false;
            if (isDbLocked)
            {
                SessionManager.Instance.DatabaseManager.ReleaseLock(true);
                isDbLocked = false;
                Trace.LogInfo("CopyChangedUserKeySelections: unlocked for replaying");
            }
            foreach (UserKeySelection modifiedDeletedUserKeySelection in modifiedDeletedUserKeySelections)
            {
                notActiveLiveDbManager.UpdateUserKeySelection(modifiedDeletedUserKeySelection);
            }
            if (modifiedNewUserKeySelections.Count() > 0)
            {
                Int64? lastModifiedTime = null;
                foreach (UserKeySelection modifiedNewUserKeySelection in modifiedNewUserKeySelections)
                {
                    notActiveLiveDbManager.UpdateUserKeySelection(modifiedNewUserKeySelection);
                    if (lastModifiedTime != null && lastModifiedTime.Value >= modifiedNewUserKeySelection.ModifiedTime.Value)
                        continue;
                    lastModifiedTime = modifiedNewUserKeySelection.ModifiedTime.Value;
                }
                notActiveLiveDbManager.SaveSetting("UKSLastReplayTime", (UInt64)lastModifiedTime.Value);
            }
            return true;
        }

        /// <summary>
        /// With onlyUsedInOnline, keeps pages marked OfflineUsedInOnline or that are report pages;
        /// otherwise, keeps offline pages. Input order is preserved, and an empty list gives an
        /// empty array.
        /// </summary>
        private Page[] GetDownloadablePages(Boolean onlyUsedInOnline, IList<Page> pages)
        {
            List<Page> usedInOnlinePages = new List<Page>();
            foreach (Page page in pages)
            {
                if (onlyUsedInOnline)
                {
                    if (page.OfflineUsedInOnline || page.IsReportPage)
                    {
                        usedInOnlinePages.Add(page);
                    }
                }
                else
                {
                    if (page.IsOffline)
                    {
                        usedInOnlinePages.Add(page);
                    }
                }
            }

            return usedInOnlinePages.ToArray();
        }
    }
}

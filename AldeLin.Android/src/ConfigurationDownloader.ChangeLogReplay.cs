/*
 * Replays locally recorded change logs from the session's database into a second, not active
 * database. ReplayChangeLogs reads the last replay time from the target database and loads newer
 * change logs with their hierarchy items from the session database. A first pass over synchronized
 * items finds changes the server already holds, cards that were created, and groups that have
 * synchronized members. A second pass, split into transactions of up to 200 queued inserts, either
 * cleans items up in place or hands them to ReplayOrAggregateChangeLog. That method replays some
 * items at once and merges aggregatable ones per table and card into one synthetic Update. A
 * shared LoadedCards cache per UnifiedCardId is used by both passes and by the helpers that load
 * and download cards.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using AldeLin.Card;
using AldeLin.Communication.Resolution;
using AldeLin.Database;
using AldeLin.Filter;
using AldeLin.Model;
using AldeLin.Model.Configuration;
using AldeLin.Model.Information;
using AldeLin.Resolution;
using AldeLin.Synchronization;
using AldeLin.Utils;
using AldeLin.WebService;
using AldeLin.WebService.Exceptions;
using AldeLin.Offline;

namespace AldeLin
{
    public partial class ConfigurationDownloader : AldeLin.Synchronization.ICancelable
    {
        /// <summary>
        /// Returns false when nothing is left to replay and true otherwise. When it gets past the
        /// empty check it releases a held database lock and clears isDbLocked for the caller.
        /// Creation items it replays are appended to replayCreatedCardIds. Items whose Id appears
        /// in currentChangeLogItems are updated in the target instead of inserted.
        /// </summary>
        private bool ReplayChangeLogs(AldeLin.Database.IDatabaseManager notActiveLiveDbManager, bool isFirst, List<UnifiedCardId> replayCreatedCardIds, IList<AldeLin.Offline.ChangeLogItem> currentChangeLogItems, ref bool isDbLocked)
        {
            Trace.LogInfo("ReplayChangeLogs: called");

            // get change logs to synchronize
            UInt64 lastReplayTime = notActiveLiveDbManager.LoadSettingULong("ChangeLogLastReplayTime");
            Trace.LogDebug("ReplayChangeLogs: last replay time = {0}", lastReplayTime.ToString());

            IList<KeyValuePair<ChangeLogItem, ChangeLogHierarchyItem>> modifiedChangeLogItems = SessionManager.Instance.DatabaseManager.GetChangeLogItemsWithHierarchy(lastReplayTime, true);
            Trace.LogInfo("ReplayChangeLogs: change logs loaded");

            // optimize upload needed to limit trips
            var tempChangeLogItems = modifiedChangeLogItems.Select(cli => cli.Key).ToList();
            OfflineLogicExecutor.OptimizeNotUploadNeeded<ChangeLogItem, ChangeLogModifiedValue>(tempChangeLogItems);

            // Keyed by item reference so each surviving item can recover its hierarchy item;
            // ToDictionary throws if the same item appears twice in the loaded list.
            var originalChangeLogItems = modifiedChangeLogItems.ToDictionary(cli => cli.Key, cli => cli.Value);

            // Pairs are rebuilt in the optimized order, and that order drives both passes below.
            var changeLogsWithHierarchy = tempChangeLogItems.Select(cli => new KeyValuePair<ChangeLogItem, ChangeLogHierarchyItem>(cli, originalChangeLogItems[cli])).ToList();
            modifiedChangeLogItems = changeLogsWithHierarchy;

            // Nothing to do: return before the lock is touched or any setting is written, so
            // isDbLocked keeps its incoming value.
            if (modifiedChangeLogItems.Count() == 0)
            {
                return false;
            }
            _Cancellation.Check();

            // save apply at ids to database because these will be needed when 
            // selecting which change logs to synchronize next time
            IDictionary<string, int> lastChangeLogIds = SessionManager.Instance.DatabaseManager.GetLastChangeLogIds();
            // The lock is released only if the caller holds it, and the ref flag is cleared so the
            // caller does not release it a second time.
            if (isDbLocked)
            {
                SessionManager.Instance.DatabaseManager.ReleaseLock(true);
                isDbLocked = false;
                Trace.LogInfo("ReplayChangeLogs: unlocked for replaying");
            }

            notActiveLiveDbManager.SetLastChangeLogIds(lastChangeLogIds);
            Trace.LogInfo("ReplayChangeLogs: last change log ids set");

            _Cancellation.Check();

            // create change logs
            UInt64? newLastReplayTime = null;

            // Cut-off is the current time minus the ChangeLogCleanUpInterval setting in days
            // (default 10), converted to UTC; with the default, a replay run now gets a cut-off
            // ten days back. CleanFinishedChangeLogs may return a new value that later items then
            // use.
            DateTime cleanUpTime = DateTime.Now.Subtract(new TimeSpan(SessionManager.Instance.SettingsByLogin.LoadSettingInt("ChangeLogCleanUpInterval", 10), 0, 0, 0)).ToUniversalTime();
            bool anyExpiredButNotCleaned = false;
            // Cache of card state per UnifiedCardId, filled in the first pass and reused in the
            // second so each server card is loaded at most once.
            Dictionary<UnifiedCardId, LoadedCards> cards = new Dictionary<UnifiedCardId, LoadedCards>();
            // Ids of synchronized items whose change the server already holds; the second pass
            // only cleans these up and never replays them.
            Dictionary<int, bool> synchedChangeDownloadedChangedLogIds = new Dictionary<int, bool>();
            // Group GUIDs of synchronized items; a hierarchy item in a positive group missing from
            // here aborts the replay.
            Dictionary<Guid, bool> synchronizedGroupIds = new Dictionary<Guid, bool>();

            // query synched among all change logs
            List<UnifiedCardId> createdCardIds = new List<UnifiedCardId>();
            // First pass: only synchronized items are inspected here, to sort them into already
            // downloaded changes and created cards.
            foreach (KeyValuePair<ChangeLogItem, ChangeLogHierarchyItem> changeLogInfo in modifiedChangeLogItems.Where(changeLogInfo => changeLogInfo.Key.IsStatusSynchronized))
            {
                _Cancellation.Check();
                ChangeLogItem changeLogItem = changeLogInfo.Key;
                Trace.LogInfo("ReplayChangeLogs: (collect synched) {0}", changeLogItem.ToString());

                long synchedGroupLongId = changeLogItem.GroupId.ToLong();
                if (synchedGroupLongId > 0)
                {
                    synchronizedGroupIds[ChangeLogService.GetChangeLogGroupGuidFromChangeLogGroupLongId(synchedGroupLongId)] = true;
                }

                UnifiedCardId unifiedCardId = new UnifiedCardId(changeLogItem);

                LoadedCards loadedCard = LoadServerCard(notActiveLiveDbManager, cards, changeLogItem, unifiedCardId);

                // Cards already recorded as created, or whose server card is marked deleted, are
                // not inspected again.
                if (!createdCardIds.Contains(unifiedCardId) && loadedCard.ServerCardState != ServerCardState.Deleted)
                {
                    if (IsSynchedChangeDownloaded(changeLogItem, loadedCard))
                    {
                        synchedChangeDownloadedChangedLogIds[changeLogItem.Id] = true;
                    }
                    else if(changeLogItem.Type == CLType.Creation && loadedCard.ServerCardState != ServerCardState.Deleted)
                    {
                        // A synchronized creation whose change is not yet reflected marks the card
                        // as created; in the second pass, creation and blob creation items of that
                        // card are then cleaned up instead of replayed.
                        createdCardIds.Add(unifiedCardId);
                    }
                }
            }

            Dictionary<UnifiedCardId, ChangeLogsOfCard> byChangeLogCreatedAndDeletedCardIds = CollectByChangeLogCreatedAndDeletedCardIds(modifiedChangeLogItems);

            // Hierarchy ids already queued for insert across all batches, so a parent shared by
            // several items is inserted only once.
            Dictionary<int, int> insertedHierarchyIds = new Dictionary<int, int>();

            int i = 0;

            // The index i is shared across transactions: each RunInTransaction continues from i
            // until the list ends or 200 inserts are queued. For example, 450 items that are all
            // queued give batches of 200, 200 and 50; skipped items do not count toward the 200.
            DateTime start = DateTime.Now;
            while (i < modifiedChangeLogItems.Count)
            {
                // The lambda advances the captured index, and the outer loop ends once it reaches
                // Count.
                notActiveLiveDbManager.RunInTransaction(() =>
                    {
                        // creation change logs will be merged in batches of 200
                        List<KeyValuePair<ChangeLogItem, IList<ChangeLogHierarchyItem>>> changeLogInfosToDb = new List<KeyValuePair<ChangeLogItem, IList<ChangeLogHierarchyItem>>>();
                        // aggregatable change logs are aggregated per table
                        Dictionary<int, Dictionary<OfflineCardId, KeyValuePair<ChangeLogItem, ChangeLogHierarchyItem>>> aggregateReplayChangeLogItemsByTableNo = new Dictionary<int, Dictionary<OfflineCardId, KeyValuePair<ChangeLogItem, ChangeLogHierarchyItem>>>();

                        bool hasNext = i < modifiedChangeLogItems.Count;
                        while (hasNext)
                        {
                            KeyValuePair<ChangeLogItem, ChangeLogHierarchyItem> changeLogInfo = modifiedChangeLogItems[i];
                            ChangeLogItem changeLogItem = changeLogInfo.Key;
                            ChangeLogHierarchyItem hierarchyItem = changeLogInfo.Value;
                            Trace.LogInfo("ReplayChangeLogs: {0}", changeLogItem.ToString());

                            // The index moves on before any continue below, so a skipped item is
                            // never visited again.
                            i++;
                            hasNext = i < modifiedChangeLogItems.Count;

                            // An item with a hierarchy item that is not new is skipped without
                            // cleanup and does not advance the replay time.
                            if (hierarchyItem != null && !hierarchyItem.IsNew)
                            {
                                Trace.LogDebug("ReplayChangeLogs: ignoring creation or blob creation because hierarchy item is not new");
                                continue;
                            }

                            if (changeLogItem.Type == CLType.BlobUpload || changeLogItem.Type == CLType.BlobDeletion)
                            {
                                // Blob upload and deletion are dropped when the cached card's
                                // client state is Deleted.
                                LoadedCards loadedCardAssociated = cards[new UnifiedCardId(changeLogItem)];
                                if (loadedCardAssociated.CardState == CardState.Deleted)
                                {
                                    Trace.LogDebug("ReplayChangeLogs: ignoring blob creation or blob deletion because card is deleted");
                                    continue;
                                }
                            }

                            // The first pass found the server already has this change: the item is
                            // cleaned up with its key cleared, and the replay marker advances.
                            if (synchedChangeDownloadedChangedLogIds.ContainsKey(changeLogItem.Id))
                            {
                                Trace.LogDebug("ReplayChangeLogs: is synched and change has been downloaded");
                                CleanupChangeLogItem(changeLogItem, hierarchyItem, cards[new UnifiedCardId(changeLogItem)], true);
                                SetNewLastReplayTime(ref newLastReplayTime, changeLogItem);
                                continue;
                            }

                            UnifiedCardId unifiedCardId = new UnifiedCardId(changeLogItem);
                            LoadedCards loadedCard = LoadServerCard(notActiveLiveDbManager, cards, changeLogItem, unifiedCardId);

                            // When cleanup is enabled, CleanFinishedChangeLogs may return a new
                            // cut-off and may set anyExpiredButNotCleaned.
                            bool mayClearExpiredChangeLogging = Setup.EnableChangeLogCleanUp;
                            // clean up is enabled
                            if (mayClearExpiredChangeLogging)
                            {
                                cleanUpTime = ChangeLogItemLoader.CleanFinishedChangeLogs(cleanUpTime, ref anyExpiredButNotCleaned, changeLogItem, hierarchyItem, loadedCard, synchedChangeDownloadedChangedLogIds, unifiedCardId);
                            }

                            if (hierarchyItem != null)
                            {
                                long changeLogGroupId = changeLogItem.GroupId.ToLong();

                                // An item in a positive group is only accepted if some
                                // synchronized item of that group was seen in the first pass.
                                // Otherwise the exception aborts this transaction and the rest of
                                // the replay.
                                if (changeLogGroupId > 0)
                                {
                                    Guid groupId = ChangeLogService.GetChangeLogGroupGuidFromChangeLogGroupLongId(changeLogGroupId);

                                    if (!synchronizedGroupIds.ContainsKey(groupId))
                                    {
                                        throw new AldeLin.Communication.SynchronizationFailedException(Resources.Strings.GroupIsNotSynchronizedYet(groupId.ToString()));
                                    }
                                }
                            }

                            // With cleanup disabled, a creation that still has no key but whose
                            // card was found takes the live card's key and is marked Synchronized.
                            if (!Setup.EnableChangeLogCleanUp && loadedCard.CardState != CardState.NotFound && changeLogItem.Type == CLType.Creation && string.IsNullOrEmpty(changeLogItem.CardKey))
                            {
                                Trace.LogDebug("ReplayChangeLogs: Card created and synchronized!");
                                changeLogItem.CardKey = loadedCard.ActiveLiveCard.Key;
                                changeLogItem.Status = (int)ChangeLogStatus.Synchronized;
                            }

                            // Also used as the clearKey flag for cleanup below.
                            bool containsCreatedCard = createdCardIds.Contains(unifiedCardId) || loadedCard.ServerCardState == ServerCardState.Deleted;

                            // The && binds tighter than ||: cleanup happens when cleanup is
                            // enabled and the card was found, or when a creation or blob creation
                            // belongs to a created or server-deleted card. For example, with
                            // cleanup disabled, an Update on a server-deleted card satisfies
                            // neither half and is replayed.
                            if (mayClearExpiredChangeLogging && loadedCard.CardState != CardState.NotFound || (changeLogItem.Type == CLType.Creation || changeLogItem.Type == CLType.BlobCreation) && containsCreatedCard)
                            {
                                CleanupChangeLogItem(changeLogItem, hierarchyItem, loadedCard, containsCreatedCard);

                                SetNewLastReplayTime(ref newLastReplayTime, changeLogItem);
                                continue;
                            }

                            // Any item that reaches here is replayed or aggregated, and it may be
                            // queued for insert.
                            ReplayOrAggregateChangeLog(notActiveLiveDbManager, changeLogItem, hierarchyItem, loadedCard, replayCreatedCardIds, currentChangeLogItems, changeLogInfosToDb, aggregateReplayChangeLogItemsByTableNo, insertedHierarchyIds);

                            // Only queued inserts count toward the limit, and
                            // ReplayOrAggregateChangeLog can flush and clear the queue early,
                            // which resets the count.
                            if (changeLogInfosToDb.Count >= 200)
                            {
                                hasNext = false;
                            }
                        }

                        // Queued inserts are written before the pending aggregates are replayed,
                        // inside the same transaction. The aggregate dictionary is created per
                        // transaction, so merged updates never span two batches.
                        notActiveLiveDbManager.InsertChangeLogs(changeLogInfosToDb);
                        ReplayAggregateChangeLogItems(aggregateReplayChangeLogItemsByTableNo, notActiveLiveDbManager);
                    });
            }
                        // Measures the whole second pass across all transactions.
                        DateTime end =DateTime.Now;
                        Trace.LogInfo("Elapsed time:" + (end - start));

            // The marker is set only by cleanup paths, so it stays unset when every item was
            // replayed rather than cleaned up.
            if (newLastReplayTime != null)
            {
                notActiveLiveDbManager.SaveSetting("ChangeLogLastReplayTime", newLastReplayTime.Value);
            }

            return true;
        }

        /// <summary>
        /// Downloads the server card through the live card when all its keys are filled, or
        /// otherwise through the change log's key. CardNotFoundException marks the server card
        /// Deleted, while other exceptions propagate. With neither key available, nothing changes.
        /// </summary>
        private void CheckServerCardIsDeleted(ChangeLogItem changeLogItem, LoadedCards loadedCard)
        {
            try
            {
                if (loadedCard.ActiveLiveCard != null && loadedCard.ActiveLiveCard.AllKeysFilled && loadedCard.ActiveLiveCard.KeyFilled)
                {
                    loadedCard.ServerCard = DownloadCard(loadedCard.ActiveLiveCard);
                }
                else if (!string.IsNullOrEmpty(changeLogItem.CardKey))
                {
                    loadedCard.ServerCard = DownloadCard(changeLogItem);
                }
            }
            catch (CardNotFoundException)
            {
                loadedCard.ServerCardState = ServerCardState.Deleted;
            }
        }

        /// <summary>
        /// Walks from the item's hierarchy entry up through ParentHierarchy to the root and
        /// collects entries not inserted yet, inserting each at the front so parents come first.
        /// Example: chain C, then parent B, then root A, with B already inserted, gives [A, C]. The
        /// list stays null when there is no hierarchy or nothing is new.
        /// </summary>
        private static void CollectChangeLogForInsert(ChangeLogItem changeLogItem, ChangeLogHierarchyItem hierarchyItem, Dictionary<int, int> insertedHierarchyIds, List<KeyValuePair<ChangeLogItem, IList<ChangeLogHierarchyItem>>> changeLogInfosToDb)
        {
            List<ChangeLogHierarchyItem> hierarchyItemsToInsert = null;
            if (hierarchyItem != null)
            {
                ChangeLogHierarchyItem currentHierarchyItem = hierarchyItem;
                do
                {
                    if (!insertedHierarchyIds.ContainsKey(currentHierarchyItem.Id))
                    {
                        insertedHierarchyIds[currentHierarchyItem.Id] = currentHierarchyItem.Id;

                        if (hierarchyItemsToInsert == null)
                        {
                            hierarchyItemsToInsert = new List<ChangeLogHierarchyItem>();
                        }

                        hierarchyItemsToInsert.Insert(0, currentHierarchyItem);
                    }
                    currentHierarchyItem = currentHierarchyItem.ParentHierarchy;
                } while (currentHierarchyItem != null);
            }
            changeLogInfosToDb.Add(new KeyValuePair<ChangeLogItem, IList<ChangeLogHierarchyItem>>(changeLogItem, hierarchyItemsToInsert));
        }

        /// <summary>
        /// Fills missing display lines before ModifiedValues is cleared, because CreateSecondLine
        /// reads those values. HierarchyId is set to -1 to detach the item from its hierarchy.
        /// </summary>
        private static void CleanupChangeLogItem(ChangeLogItem changeLogItem, ChangeLogHierarchyItem hierarchyItem, LoadedCards loadedCard, bool clearKey)
        {
            if (clearKey)
            {
                changeLogItem.CardKey = null;
            }

            if (string.IsNullOrEmpty(changeLogItem.FirstLine) || string.IsNullOrEmpty(changeLogItem.SecondLine))
            {
                FillFirstAndSecondLine(changeLogItem, hierarchyItem, loadedCard);
            }

            changeLogItem.HierarchyId = -1;

            changeLogItem.ModifiedValues.Clear();
        }

        /// <summary>
        /// Only empty lines are filled, and only when a live or deleted client card is loaded and
        /// the item still needs upload; the live card is preferred over the deleted one.
        /// </summary>
        private static void FillFirstAndSecondLine(ChangeLogItem changeLogItem, AldeLin.Card.ChangeLogHierarchyItem hierarchyItem, LoadedCards loadedCard)
        {
            bool isFirstLineEmpty = string.IsNullOrEmpty(changeLogItem.FirstLine);
            bool isSecondLineEmpty = string.IsNullOrEmpty(changeLogItem.SecondLine);

            if (!isFirstLineEmpty && !isSecondLineEmpty)
            {
                return;
            }

            LoadClientCard(changeLogItem, loadedCard);

            if (loadedCard.ActiveLiveCard != null || loadedCard.DeletedActiveLiveCard != null)
            {
                if (changeLogItem.IsUploadNeeded)
                {
                    if (isFirstLineEmpty)
                    {
                        changeLogItem.FirstLine = AldeLin.Synchronization.ChangeLogItemLoader.CreateFirstLine(loadedCard.ActiveLiveCard ?? loadedCard.DeletedActiveLiveCard, hierarchyItem, changeLogItem.Type);
                    }
                    if (isSecondLineEmpty)
                    {
                        changeLogItem.SecondLine = AldeLin.Synchronization.ChangeLogItemLoader.CreateSecondLine((loadedCard.ActiveLiveCard != null ? loadedCard.ActiveLiveCard.Page : loadedCard.DeletedActiveLiveCard.Page), changeLogItem.ModifiedValues, changeLogItem.Type);
                    }
                }
            }
        }

        /// <summary>
        /// Keeps the largest ModifiedTime seen: starting from null, times 5 then 3 leave 5.
        /// </summary>
        private static void SetNewLastReplayTime(ref UInt64? newLastReplayTime, ChangeLogItem changeLogItem)
        {
            if (newLastReplayTime == null || newLastReplayTime.Value < changeLogItem.ModifiedTime)
            {
                newLastReplayTime = changeLogItem.ModifiedTime;
            }
        }

        /// <summary>
        /// Gets or creates the cache entry. The server card is loaded only while the state is
        /// NotLoaded, and the entry is then marked Loaded even if the result is null, so later
        /// calls never load it again. A state of Deleted also prevents a reload.
        /// </summary>
        private static LoadedCards LoadServerCard(IDatabaseManager notActiveLiveDbManager, Dictionary<UnifiedCardId, LoadedCards> cards, ChangeLogItem changeLogItem, UnifiedCardId unifiedCardId)
        {
            LoadedCards loadedCard;
            cards.TryGetValue(unifiedCardId, out loadedCard);

            if (loadedCard == null)
            {
                loadedCard = new LoadedCards();
                cards[unifiedCardId] = loadedCard;
            }

            if (loadedCard.ServerCardState == ServerCardState.NotLoaded)
            {
                loadedCard.ServerCard = LoadCardByCardId(changeLogItem, true, notActiveLiveDbManager);
                loadedCard.ServerCardState = ServerCardState.Loaded;
            }

            return loadedCard;
        }

        /// <summary>
        /// Items that are already in the target are updated and the others are queued for insert.
        /// The item is then either merged into its card's aggregate or replayed at once. Last, a
        /// number series value in the item is saved to the target's series.
        /// </summary>
        private static void ReplayOrAggregateChangeLog(IDatabaseManager dbManager, ChangeLogItem changeLogItem, ChangeLogHierarchyItem hierarchyItem, LoadedCards loadedCard, List<UnifiedCardId> replayCreatedCardIds, IList<ChangeLogItem> currentChangeLogItems, List<KeyValuePair<ChangeLogItem, IList<ChangeLogHierarchyItem>>> changeLogInfosToDb, Dictionary<int, Dictionary<OfflineCardId, KeyValuePair<ChangeLogItem, ChangeLogHierarchyItem>>> aggregateReplayChangeLogItemsByTableNo, Dictionary<int, int> insertedHierarchyIds)
        {
            // Pending inserts are flushed before the in-place update so the target sees changes in
            // list order.
            if (currentChangeLogItems.Any(cli => cli.Id == changeLogItem.Id))
            {
                dbManager.InsertChangeLogs(changeLogInfosToDb);
                changeLogInfosToDb.Clear();

                dbManager.UpdateChangeLog(changeLogItem);
            }
            else
            {
                CollectChangeLogForInsert(changeLogItem, hierarchyItem, insertedHierarchyIds, changeLogInfosToDb);
            }

            // The page's TableNo is the key for the aggregate buckets.
            Page page = SessionManager.Instance.Configuration.GetPageByName(changeLogItem.PageName);
            UnifiedCardId cardId = new UnifiedCardId(changeLogItem);

            Dictionary<OfflineCardId, KeyValuePair<ChangeLogItem, ChangeLogHierarchyItem>> aggregateReplayChangeLogItems = null;
            aggregateReplayChangeLogItemsByTableNo.TryGetValue(page.TableNo, out aggregateReplayChangeLogItems);

            // aggregatable change logs will be merged in batches, so that we don't create version conflict
            if (changeLogItem.IsAggregatable)
            {
                if (aggregateReplayChangeLogItems != null && aggregateReplayChangeLogItems.Count > 0)
                {
                    // replay previously aggregated change logs of the card
                    if (aggregateReplayChangeLogItems.Values.First().Key.PageName != changeLogItem.PageName)
                    {
                        ReplayAggregateChangeLogItems(aggregateReplayChangeLogItems.Values, dbManager);

                        aggregateReplayChangeLogItemsByTableNo.Remove(page.TableNo);
                        aggregateReplayChangeLogItems = null;
                    }
                }

                IEnumerable<ChangeLogModifiedValue> modValues;
                if (changeLogItem.Type == CLType.BlobUpload || changeLogItem.Type == CLType.BlobDeletion)
                {
                    // For blob upload and deletion the first modified value is not merged; the
                    // rest are.
                    modValues = changeLogItem.ModifiedValues.Skip(1);
                }
                else
                {
                    modValues = changeLogItem.ModifiedValues;
                }

                if (aggregateReplayChangeLogItems == null)
                {
                    aggregateReplayChangeLogItems = new Dictionary<OfflineCardId, KeyValuePair<ChangeLogItem, ChangeLogHierarchyItem>>();
                    aggregateReplayChangeLogItemsByTableNo[page.TableNo] = aggregateReplayChangeLogItems;
                }

                KeyValuePair<ChangeLogItem, ChangeLogHierarchyItem> aggregateReplayChangeLogItemInfo;
                // The first aggregatable item for a card creates a synthetic Update with its Id,
                // page, card id and status, and later items only add their values to it. The
                // hierarchy item also comes from that first item.
                if (!aggregateReplayChangeLogItems.TryGetValue(changeLogItem.CardId, out aggregateReplayChangeLogItemInfo))
                {
                    ChangeLogItem aggregateReplayChangeLogItem = new ChangeLogItem();
                    aggregateReplayChangeLogItem.Id = changeLogItem.Id;
                    aggregateReplayChangeLogItem.PageName = changeLogItem.PageName;
                    aggregateReplayChangeLogItem.CardId = changeLogItem.CardId;
                    aggregateReplayChangeLogItem.Type = CLType.Update;
                    aggregateReplayChangeLogItem.Status = changeLogItem.Status;

                    aggregateReplayChangeLogItemInfo = new KeyValuePair<ChangeLogItem, ChangeLogHierarchyItem>(aggregateReplayChangeLogItem, hierarchyItem);

                    aggregateReplayChangeLogItems[changeLogItem.CardId] = aggregateReplayChangeLogItemInfo;
                }

                // The key of the most recent synchronized item merged wins.
                if (changeLogItem.IsStatusSynchronized)
                {
                    aggregateReplayChangeLogItemInfo.Key.CardKey = changeLogItem.CardKey;
                }

                foreach (ChangeLogModifiedValue currentModValue in modValues)
                {
                    IList<ChangeLogModifiedValue> modifiedValues = aggregateReplayChangeLogItemInfo.Key.ModifiedValues;
                    // A new field is copied whole. An existing field only takes the newer value,
                    // so the original value stays from the earliest change: field changes a→b then
                    // b→c give original a and new c.
                    ChangeLogModifiedValue existingModValue = modifiedValues.FirstOrDefault(mv => mv.FieldName == currentModValue.FieldName);

                    if (existingModValue == null)
                    {
                        modifiedValues.Add(new ChangeLogModifiedValue()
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
                        existingModValue.NewValue = currentModValue.NewValue;
                        existingModValue.NewVisibleValue = currentModValue.NewVisibleValue;
                    }
                }
            }
            else
            {
                // replay previously aggregated change logs of this card before the non aggregate one
                if (aggregateReplayChangeLogItems != null && changeLogItem.Type == CLType.Deletion)
                {
                    KeyValuePair<ChangeLogItem, ChangeLogHierarchyItem> aggregateReplayChangeLogItemInfo;
                    if (aggregateReplayChangeLogItems.TryGetValue(changeLogItem.CardId, out aggregateReplayChangeLogItemInfo))
                    {
                        ReplayAggregateChangeLogItems(new[] { aggregateReplayChangeLogItemInfo }, dbManager);

                        aggregateReplayChangeLogItems.Remove(changeLogItem.CardId);
                    }
                }

                ReplayChangeLog(changeLogItem, hierarchyItem, dbManager, replayCreatedCardIds);

                // other change log types that are not aggregatable cannot be merged in batches,
                // it would break user defined triggers, for example
                // they are replayed immediately

                if (changeLogItem.Type == CLType.Creation)
                {
                    // Recorded after the replay, so a later creation of the same card is replayed
                    // with the already-created flag set.
                    replayCreatedCardIds.Add(cardId);
                }
            }

            Field noSeriesField = page.NoSeriesField;
            // if card is no series card and has new no series then save last used no set no series last to the new
            if (noSeriesField != null)
            {
                // The series is read from the session database and written to the target with the
                // item's new value as Last.
                ChangeLogModifiedValue noSeriesModifiedValue = changeLogItem.ModifiedValuesForUpload.FirstOrDefault(mv => mv.FieldName == noSeriesField.Name);

                if (noSeriesModifiedValue != null)
                {
                    Trace.LogDebug("ReplayChangeLog: no series found in change log: " + noSeriesModifiedValue.NewValue);

                    NoSeries noSeries = SessionManager.Instance.DatabaseManager.GetNoSeries(changeLogItem.PageName);
                    if (noSeries != null)
                    {
                        Trace.LogDebug("ReplayChangeLog: no series found: last = " + noSeries.Last);

                        noSeries.Last = noSeriesModifiedValue.NewValue;
                        dbManager.UpdateNoSeries(noSeries);
                    }
                }
            }
        }

        /// <summary>
        /// Passes null for replayCreatedCardIds. This works because every aggregate is built as an
        /// Update, so ReplayChangeLog's creation check stops before the list is used.
        /// </summary>
        private static void ReplayAggregateChangeLogItems(IEnumerable<KeyValuePair<ChangeLogItem, ChangeLogHierarchyItem>> changeLogItemInfos, AldeLin.Database.IDatabaseManager dbManager)
        {
            foreach (KeyValuePair<ChangeLogItem, ChangeLogHierarchyItem> replayCLInfo in changeLogItemInfos)
            {
                ReplayChangeLog(replayCLInfo.Key, replayCLInfo.Value, dbManager, null);
            }
        }

        /// <summary>
        /// Replays every pending aggregate in every table bucket.
        /// </summary>
        private static void ReplayAggregateChangeLogItems(Dictionary<int, Dictionary<OfflineCardId, KeyValuePair<ChangeLogItem, ChangeLogHierarchyItem>>> aggregateReplayChangeLogItemsByTableNo, IDatabaseManager dbManager)
        {
            foreach (Dictionary<OfflineCardId, KeyValuePair<ChangeLogItem, ChangeLogHierarchyItem>> changeLogInfos in aggregateReplayChangeLogItemsByTableNo.Values)
            {
                ReplayAggregateChangeLogItems(changeLogInfos.Values, dbManager);
            }
        }

        /// <summary>
        /// The flag passed on is true only for a creation whose card was already replayed in this
        /// run. A missing card is only logged for a keyless non-creation item whose card has no
        /// creation change log or a dismissed one; in all other cases the exception is rethrown.
        /// </summary>
        private static void ReplayChangeLog(ChangeLogItem changeLogItem, ChangeLogHierarchyItem hierarchyItem, IDatabaseManager dbManager, List<UnifiedCardId> replayCreatedCardIds)
        {
            UnifiedCardId cardId = new UnifiedCardId(changeLogItem);

            try
            {
                dbManager.ReplayChangeLog(changeLogItem, hierarchyItem, (changeLogItem.Type == CLType.Creation && replayCreatedCardIds.Contains(cardId)), SessionManager.Instance.DatabaseManager);
            }
            catch (CardNotFoundException cnfEx)
            {
                if (changeLogItem.Type == CLType.Creation)
                {
                    throw;
                }

                if (!string.IsNullOrEmpty(changeLogItem.CardKey))
                {
                    throw;
                }

                // The card's own change logs in the target are searched for its creation to decide
                // whether the missing card is expected.
                IList<ChangeLogItem> createCLoperCardStatus = dbManager.GetChangeLogItems(changeLogItem.PageName, changeLogItem.CardId, UploadNeededType.All, false);

                ChangeLogItem createCardLogItem = createCLoperCardStatus.FirstOrDefault(cli => cli.Type == CLType.Creation);

                if (createCardLogItem == null || createCardLogItem.IsStatusDismissed)
                {
                    Trace.LogError(cnfEx);
                }
                else
                {
                    throw;
                }
            }
        }

        /// <summary>
        /// Returns true for a synchronized item with no key, for a creation when a server card
        /// exists, for an update whose server key version is at least the item's version (server 7
        /// against item 5 gives true), and for a deletion when no server card exists. It may
        /// download cards or mark the server card Deleted on the way.
        /// </summary>
        private bool IsSynchedChangeDownloaded(ChangeLogItem changeLogItem, LoadedCards loadedCard)
        {
            if (changeLogItem.IsStatusSynchronized && String.IsNullOrEmpty(changeLogItem.CardKey))
            {
                return true;
            }

            if (loadedCard.ServerCard != null)
            {
                if (changeLogItem.Type == CLType.Deletion)
                {
                    return false;
                }
                else if (changeLogItem.Type == CLType.Creation)
                {
                    return true;
                }
                else
                {
                    return Card.Card.GetVersionFromKey(loadedCard.ServerCard.Key) >= Card.Card.GetVersionFromKey(changeLogItem.CardKey);
                }
            }
            else
            {
                if(changeLogItem.Type == CLType.Deletion)
                {
                    return true;
                }

                // With neither a client nor a server card, a keyed item tries a download: success
                // stores the card, while no key or not found marks it Deleted. Both return false.
                LoadClientCard(changeLogItem, loadedCard);

                if (loadedCard.ActiveLiveCard == null && loadedCard.ServerCard == null)
                {
                    if (!string.IsNullOrEmpty(changeLogItem.CardKey))
                    {
                        try
                        {
                            loadedCard.ServerCard = DownloadCard(changeLogItem);
                            return false;
                        }
                        catch (CardNotFoundException) { }
                    }
                    loadedCard.ServerCardState = ServerCardState.Deleted;
                    return false;
                }
                else
                {
                    // A client card exists, so only the server side is checked for deletion; the
                    // change counts as not downloaded.
                    CheckServerCardIsDeleted(changeLogItem, loadedCard);
                    return false;
                }
            }
        }
    }
}

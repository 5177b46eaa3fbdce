/*
 * Replays locally recorded change log items into a second, not-active live database so that its
 * change history matches the active one. ReplayChangeLogs reads the items changed since the stored
 * "ChangeLogLastReplayTime", lets OfflineLogicExecutor prune them, and then handles them in
 * transactions of 100 on the not-active manager. Each item is skipped as expired, stored as a
 * plain record with its hierarchy, or replayed and aggregated into card updates. Server card
 * lookups are cached per UnifiedCardId in one dictionary that lives for the whole call. At the end
 * the newest ModifiedTime that was handled becomes the next starting point.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AldeLin.Card;
using AldeLin.Common;
using AldeLin.Database;
using AldeLin.Offline;
using AldeLin.Synchronization;
using Newtonsoft.Json;
using AldeLin.WebService.Exceptions;
using Trace = AldeLin.Utils.Trace;
using AldeLin.Model.Configuration;

namespace AldeLin
{
    public partial class ConfigurationDownloader : ICancelable
    {
        /// <param name="notActiveLiveDbManager">Needed for transaction</param>
        private bool ReplayChangeLogs(IDatabaseManager notActiveLiveDbManager, bool isFirst, List<UnifiedCardId> replayCreatedCardIds, IList<ChangeLogItem> currentChangeLogItems, ref bool isDbLocked)
        {
            Trace.LogInfo("ReplayChangeLogs: called");

            // The starting point is read from the not-active database, but the items themselves
            // come from the active session database on the next line.
            ulong lastReplayTime = notActiveLiveDbManager.LoadSettingULong("ChangeLogLastReplayTime");
            Trace.LogDebug("ReplayChangeLogs: last replay time = {0}", lastReplayTime.ToString());

            var modifiedChangeLogItems = SessionManager.Instance.DatabaseManager.GetChangeLogItemsWithHierarchies(lastReplayTime, true);
            Trace.LogDebug("ReplayChangeLogs: change logs loaded");

            // optimize not upload needed
            var modifiedChangeLogs = modifiedChangeLogItems
                .Select(cli => cli.ChangeLogItem)
                .ToList();
            // Only the list as it stands after this call decides which items go on and in what
            // order; the hierarchy pairs are restored from the map built next.
            OfflineLogicExecutor.OptimizeNotUploadNeeded<ChangeLogItem, ChangeLogModifiedValue>(modifiedChangeLogs);

            // ToDictionary throws on duplicate keys, so each ChangeLogItem is expected to appear
            // once among the loaded items.
            var modChangeLogToHierarchyMap = modifiedChangeLogItems
                .ToDictionary(
                    cli => cli.ChangeLogItem,
                    cli => new KeyValuePair<ChangeLogHierarchyItem, ChangeLogHierarchyItem>(cli.ParentHierachyItem, cli.ChildHierachyItem));
            var modifiedChangeLogItems2 = new List<ChangeLogItemWithHierarchies>();
            foreach (var changeLogItem in modifiedChangeLogs)
            {
                // The indexer throws if the pruned list holds an item that was not among the
                // loaded ones, so pruning may only remove or reorder items.
                var hierarchies = modChangeLogToHierarchyMap[changeLogItem];
                modifiedChangeLogItems2.Add(new ChangeLogItemWithHierarchies()
                {
                    ChangeLogItem = changeLogItem,
                    ParentHierachyItem = hierarchies.Key,
                    ChildHierachyItem = hierarchies.Value
                });
            }
            modifiedChangeLogItems = modifiedChangeLogItems2;

            // With nothing to replay the call returns false: the lock stays as the caller had it
            // and the replay time is not saved.
            if (modifiedChangeLogItems.Count() == 0)
            {
                return false;
            }

            _Cancellation.Check();

            // The ids are read from the active database before the lock is released, so they match
            // the items loaded above.
            IDictionary<string, int> lastChangeLogIds = SessionManager.Instance.DatabaseManager.GetLastChangeLogIds();
            if (isDbLocked)
            {
                // changes should be committed and commit / rollback call release lock
                SessionManager.Instance.DatabaseManager.ReleaseLock(true);
                isDbLocked = false;
                Trace.LogDebug("ReplayChangeLogs: unlocked for replaying");
            }
            notActiveLiveDbManager.SetLastChangeLogIds(lastChangeLogIds);
            Trace.LogDebug("ReplayChangeLogs: last change log ids set");

            _Cancellation.Check();

            ulong? newLastReplayTime = null;
            DateTime cleanupDatetime = DateTime.Now;
            // The TimeSpan takes days first, so with the default of 10 the cut-off is now minus 10
            // days; older items become candidates for cleanup.
            cleanupDatetime = cleanupDatetime.Subtract(new TimeSpan(SessionManager.Instance.SettingsByLogin.LoadSettingInt("ChangeLogCleanUpInterval", 10), 0, 0, 0));
            var cleanUpTime = cleanupDatetime.ToUniversalTime();
            // Once one expired item has to be kept, no later item is skipped as expired, so only a
            // leading run of expired items in processing order is dropped.
            bool anyExpiredButNotCleaned = false;
            // Shared by both loops and every batch, so each card is loaded at most once per call.
            var cards = new Dictionary<UnifiedCardId, LoadedCards>();

            // get and save change logs
            // after creation change log it is possible to call a page which needs change log's unified id - so we should queue it
            var synchedChangeDownloadedChangedLogIds = new Dictionary<int, bool>();
            var replayCreatedCardIdsQueue = new List<UnifiedCardId>();
            // This first pass looks only at synchronized items, records which of them are already
            // reflected on the server, and fills the card cache for every one of them.
            foreach (var changeLogInfo in modifiedChangeLogItems.Where(changeLogInfo => changeLogInfo.ChangeLogItem.IsStatusSynchronized))
            {
                _Cancellation.Check();
                var changeLogItem = changeLogInfo.ChangeLogItem;
                Trace.LogDebug("ReplayChangeLogs: (collect synched) {0}", changeLogItem.ToString());

                var unifiedCardId = new UnifiedCardId(changeLogItem);
                var loadedCard = LoadServerCard(notActiveLiveDbManager, cards, changeLogItem, unifiedCardId);
                // Ids that are already queued and cards deleted on the server are not looked at
                // again.
                if (!replayCreatedCardIdsQueue.Contains(unifiedCardId) && loadedCard.ServerCardState != ServerCardState.Deleted)
                {
                    if (IsSynchedChangeDownloaded(changeLogItem, loadedCard))
                    {
                        synchedChangeDownloadedChangedLogIds[changeLogItem.Id] = true;
                    }
                    else if (changeLogItem.Type == CLType.Creation && loadedCard.ServerCardState != ServerCardState.Deleted)
                    {
                        replayCreatedCardIdsQueue.Add(unifiedCardId);
                    }
                }
            }
            // Items whose unified id is in this set always take the insert path below.
            var byChangeLogCreatedAndDeletedCardIds = CollectByChangeLogCreatedAndDeletedCardIds(modifiedChangeLogItems);

            Dictionary<Guid, GroupSynchState> synchStatesByGroupId = new Dictionary<Guid, GroupSynchState>();
            // Kept across batches so that a hierarchy record shared by several items is written
            // only once in the whole call.
            var insertedHierarchyIds = new Dictionary<int, int>();

            // Filled during replay and aggregation; any later item for such a card, or for a child
            // whose parent is in it, is only inserted and not replayed.
            var cardIdsWithConstraintProblem = new Dictionary<UnifiedCardId, UnifiedCardId>();
            int i = 0;
            DateTime dt1 = DateTime.Now;
            // The index is advanced inside the transaction body, after its inserts and aggregated
            // updates. For example, 250 items give three transactions of 100, 100 and 50 items.
            while (i < modifiedChangeLogItems.Count)
            {
                notActiveLiveDbManager.RunInTransaction(() =>
                {
                    var changeLogInfosToDb = new List<KeyValuePair<ChangeLogItem, IList<ChangeLogHierarchyItem>>>();
                    // Skip and Take are lazy and read the captured i when the foreach runs, which
                    // is before i is advanced.
                    var allHierarchyAdd = modifiedChangeLogItems.Skip(i).Take(100);

                    // Aggregating Update abilities
                    // Use dictionary instead of list because lookup is faster
                    var cardHierarhyItemsToUpdateStatementsAggregationByCardId = new Dictionary<int, Dictionary<OfflineCardId, KeyValuePair<ChangeLogItem, ChangeLogHierarchyItem>>>();

                    foreach (var changeLogInfo in allHierarchyAdd)
                    {
                        _Cancellation.Check();

                        var changeLogItem = changeLogInfo.ChangeLogItem;
                        var hierarchyItem = changeLogInfo.ParentHierachyItem;
                        var childHierarchyItem = changeLogInfo.ChildHierachyItem;

                        var unifiedCardId = new UnifiedCardId(changeLogItem);
                        var needForceInsert = false;

                        Trace.LogDebug("ReplayChangeLogs: (replay) {0}", changeLogItem.ToString());
                        if (cardIdsWithConstraintProblem.ContainsKey(unifiedCardId))
                        {
                            Trace.LogDebug("ReplayChangeLogs: constraint problem (insert only)");
                            needForceInsert = true;
                        }
                        else if (changeLogItem.ParentCardId != null)
                        {
                            // This id refers to the parent card, so a constraint problem on the
                            // parent also forces the child to be inserted.
                            var parentUnifiedCardId = new UnifiedCardId(changeLogItem, true, true);
                            if (cardIdsWithConstraintProblem.ContainsKey(parentUnifiedCardId))
                            {
                                Trace.LogDebug("ReplayChangeLogs: constraint problem by parent (insert only)");
                                cardIdsWithConstraintProblem[parentUnifiedCardId] = parentUnifiedCardId;
                                needForceInsert = true;
                            }
                        }
                        var loadedCard = LoadServerCard(notActiveLiveDbManager, cards, changeLogItem, unifiedCardId);

                        var groupSynchState = GroupSynchState.Unknown;
                        // The group state is only worked out on the first run and for items that
                        // need no upload; in every other case it stays Unknown.
                        if (!changeLogItem.IsUploadNeeded && isFirst)
                        {
                            if (!changeLogItem.GroupId.HasValue)
                            {
                                groupSynchState = GroupSynchState.NotUploadNeededOnly;
                            }
                            else
                            {
                                // The result is cached per group id, so the group's items are
                                // scanned once even when many items share the group.
                                if (!synchStatesByGroupId.TryGetValue(changeLogItem.GroupId.Value, out groupSynchState))
                                {
                                    var sameGroupIdModifiedChangeLogItems = modifiedChangeLogItems
                                        .Where(changeLogInfo => Nullable.Equals(changeLogInfo.ChangeLogItem.GroupId, changeLogItem.GroupId) && changeLogInfo.ChangeLogItem.IsUploadNeeded)
                                        .Select(changeLogInfo => changeLogInfo.ChangeLogItem);

                                    // A group counts as synchronized when every upload-needed
                                    // member is dismissed, or is synchronized and either already
                                    // downloaded or deleted on the server. The cards indexer is
                                    // only reached for synchronized members, and the first pass
                                    // loaded every one of those into the cache.
                                    if (sameGroupIdModifiedChangeLogItems.Count() > 0
                                        && sameGroupIdModifiedChangeLogItems.All(changeLog => changeLog.IsStatusSynchronized
                                               && (synchedChangeDownloadedChangedLogIds.ContainsKey(changeLog.Id) || cards[new UnifiedCardId(changeLog)].ServerCardState == ServerCardState.Deleted)
                                               || changeLog.IsStatusDismissed))
                                    {
                                        groupSynchState = GroupSynchState.Synchronized;
                                    }
                                    else
                                    {
                                        // For example, a group with no upload-needed members
                                        // becomes NotUploadNeededOnly, and one with a member still
                                        // pending becomes NotSynchronized.
                                        groupSynchState = sameGroupIdModifiedChangeLogItems.Count() == 0
                                            ? GroupSynchState.NotUploadNeededOnly
                                            : GroupSynchState.NotSynchronized;
                                    }

                                    synchStatesByGroupId[changeLogItem.GroupId.Value] = groupSynchState;
                                }
                            }
                        }

                        if (!anyExpiredButNotCleaned && changeLogItem.CreationTime < cleanUpTime)
                        {
                            // An expired item is dropped when it is dismissed, synchronized and
                            // settled on the server, or part of a fully synchronized or
                            // not-upload-only group. A dropped item only moves the replay time
                            // forward and is neither stored nor added to currentChangeLogItems.
                            if (changeLogItem.IsStatusDismissed
                                || changeLogItem.IsStatusSynchronized && (synchedChangeDownloadedChangedLogIds.ContainsKey(changeLogItem.Id) || loadedCard.ServerCardState == ServerCardState.Deleted)
                                || (!changeLogItem.IsUploadNeeded && (groupSynchState == GroupSynchState.Synchronized || groupSynchState == GroupSynchState.NotUploadNeededOnly)))
                            {
                                SetNewLastReplayTime(ref newLastReplayTime, changeLogItem);
                                continue;
                            }

                            anyExpiredButNotCleaned = true;
                        }

                        // Display lines are filled whenever the server card is missing or the card
                        // was deleted locally, because the cleanup below clears what they would be
                        // built from.
                        if (loadedCard.ServerCard == null || loadedCard.DeletedActiveLiveCard != null)
                            FillFirstAndSecondLine(changeLogItem, hierarchyItem, loadedCard);

                        // Dismissed items, cards deleted on the server, cards created and deleted
                        // by change logs, and forced inserts are stored as records rather than
                        // replayed.
                        if (changeLogItem.IsStatusDismissed || loadedCard.ServerCardState == ServerCardState.Deleted
                            || byChangeLogCreatedAndDeletedCardIds.ContainsKey(unifiedCardId) || needForceInsert)
                        {
                            Trace.LogDebug("ReplayChangeLogs: insert");

                            // Usually this part - Card deleted - clientCard don't exists and only collect logs
                            // but have to check card still exists on the server to be sure
                            var saveHierarchyItem = hierarchyItem;
                            var saveChildHierarchyItem = childHierarchyItem;
                            // Unless the item is meant for revert, its key, hierarchy ids and
                            // modified values are cleared and it is stored without hierarchy
                            // records.
                            if (!changeLogItem.IsForRevert)
                            {
                                CleanupChangeLogItem(changeLogItem, hierarchyItem, loadedCard, true);
                                saveHierarchyItem = null;
                                saveChildHierarchyItem = null;
                            }

                            CollectChangeLogForInsert(changeLogItem, saveHierarchyItem, saveChildHierarchyItem, insertedHierarchyIds, changeLogInfosToDb);
                        }
                        else // synch changelog do not appeared in server's changelog
                        if (changeLogItem.IsStatusSynchronized)
                        {
                            // could get under race condition - status of change log changed between getting change logs and shrinking upload needed (hoping this is very unusual case)
                            if (synchedChangeDownloadedChangedLogIds.ContainsKey(changeLogItem.Id) || loadedCard.ServerCardState == ServerCardState.Deleted)
                            {
                                Trace.LogDebug("ReplayChangeLogs: insert");

                                CleanupChangeLogItem(changeLogItem, hierarchyItem, loadedCard, true);
                                CollectChangeLogForInsert(changeLogItem, null, null, insertedHierarchyIds, changeLogInfosToDb);
                            }
                            else
                            {
                                Trace.LogDebug("ReplayChangeLogs: replay");

                                ReplayOrAggregateChangeLog(notActiveLiveDbManager, changeLogItem, hierarchyItem, childHierarchyItem, loadedCard, replayCreatedCardIds, currentChangeLogItems, changeLogInfosToDb, cardHierarhyItemsToUpdateStatementsAggregationByCardId, insertedHierarchyIds, cardIdsWithConstraintProblem);
                            }
                        }
                        else
                        {
                            // do need for refresh if loaded before (and in case of missing record or removed upload needed) - eliminates extra download, but move to the online & offline sync 
                            if (changeLogItem.IsUploadNeeded && loadedCard.ServerCardState == ServerCardState.Loaded && loadedCard.ServerCard == null)
                            {
                                CheckServerCardIsDeleted(changeLogItem, loadedCard);
                            }

                            // When the whole group is already synchronized, the item is stored as
                            // is, together with its hierarchy records.
                            if (!changeLogItem.IsUploadNeeded && isFirst && groupSynchState == GroupSynchState.Synchronized)
                            {
                                Trace.LogDebug("ReplayChangeLogs: insert");

                                CollectChangeLogForInsert(changeLogItem, hierarchyItem, childHierarchyItem, insertedHierarchyIds, changeLogInfosToDb);
                            }
                            // removed from the server - creation - just collect for insert
                            else if (loadedCard.ServerCardState == ServerCardState.Deleted)
                            {
                                Trace.LogDebug("ReplayChangeLogs: insert (deleted on the server)");

                                var saveHierarchyItem = hierarchyItem;
                                var saveChildHierarchyItem = childHierarchyItem;
                                if (!changeLogItem.IsForRevert)
                                {
                                    // Unlike the first insert path, the card key is kept here
                                    // because clearKey is false.
                                    CleanupChangeLogItem(changeLogItem, hierarchyItem, loadedCard, false);
                                    saveHierarchyItem = null;
                                    saveChildHierarchyItem = null;
                                }

                                CollectChangeLogForInsert(changeLogItem, saveHierarchyItem, saveChildHierarchyItem, insertedHierarchyIds, changeLogInfosToDb);
                            }
                            // not upload needed - deletion of creation doesn't found - means missing or removed record
                            else if (!changeLogItem.IsUploadNeeded && loadedCard.ServerCardState != ServerCardState.NotLoaded
                                && loadedCard.ServerCard == null && !replayCreatedCardIds.Contains(unifiedCardId))
                            {
                                Trace.LogDebug("ReplayChangeLogs: insert (missing record)");

                                CollectChangeLogForInsert(changeLogItem, hierarchyItem, childHierarchyItem, insertedHierarchyIds, changeLogInfosToDb);
                            }
                            else
                            {
                                Trace.LogDebug("ReplayChangeLogs: replay");

                                ReplayOrAggregateChangeLog(notActiveLiveDbManager, changeLogItem, hierarchyItem, childHierarchyItem, loadedCard, replayCreatedCardIds, currentChangeLogItems, changeLogInfosToDb, cardHierarhyItemsToUpdateStatementsAggregationByCardId, insertedHierarchyIds, cardIdsWithConstraintProblem);
                            }
                        }

                        // The caller's list collects every item that was not dropped as expired;
                        // the same list is also passed to ReplayOrAggregateChangeLog.
                        currentChangeLogItems.Add(changeLogItem);
                        SetNewLastReplayTime(ref newLastReplayTime, changeLogItem);
                    }
                    // Inserts are written before the aggregated updates, inside the same
                    // transaction as the batch.
                    notActiveLiveDbManager.InsertChangeLogs(changeLogInfosToDb);
                    ReplayAggregateChangeLogItems(cardHierarhyItemsToUpdateStatementsAggregationByCardId, notActiveLiveDbManager, cardIdsWithConstraintProblem);
                    i += 100;
                });
            }

            DateTime dt2 = DateTime.Now;
            Trace.LogInfo("ReplayChangeLogs: Elapsed time:" + (dt2 - dt1).ToString());

            // The new replay time is saved outside the batch transactions and only if at least one
            // item was handled.
            if (newLastReplayTime.HasValue)
            {
                notActiveLiveDbManager.SaveSetting("ChangeLogLastReplayTime", newLastReplayTime.Value);
            }

            return true;
        }

        /// <summary>
        /// Downloads the server copy using the live card when all its keys are filled, and
        /// otherwise using the item's card key. A CardNotFoundException marks the card as Deleted,
        /// other exceptions propagate, and if neither source exists nothing changes.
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
        /// Gathers the hierarchy records that still need writing along with an item and appends one
        /// pair to the batch list. The pair's list stays null when every record was already
        /// written.
        /// </summary>
        private static void CollectChangeLogForInsert(ChangeLogItem changeLogItem, ChangeLogHierarchyItem hierarchyItem, ChangeLogHierarchyItem childHierarchyItem,
            Dictionary<int, int> insertedHierarchyIds, List<KeyValuePair<ChangeLogItem, IList<ChangeLogHierarchyItem>>> changeLogInfosToDb)
        {
            List<ChangeLogHierarchyItem> hierarchyItemsToInsert = null;
            Action<ChangeLogHierarchyItem> insertHierarchyItem = (hierarchyItemParam) =>
            {
                var singleHierarchyItem = hierarchyItemParam;
                // The walk always goes up to the root, but only ids not seen before are added, and
                // each one is put at the front. For a chain C to B to A, the list becomes A, B, C,
                // so parents are written before children.
                do
                {
                    if (!insertedHierarchyIds.ContainsKey(singleHierarchyItem.Id))
                    {
                        insertedHierarchyIds[singleHierarchyItem.Id] = singleHierarchyItem.Id;

                        if (hierarchyItemsToInsert == null)
                        {
                            hierarchyItemsToInsert = new List<ChangeLogHierarchyItem>();
                        }
                        hierarchyItemsToInsert.Insert(0, singleHierarchyItem);
                    }
                    singleHierarchyItem = singleHierarchyItem.ParentHierarchy;
                } while (singleHierarchyItem != null);
            };
            if (hierarchyItem != null)
            {
                insertHierarchyItem(hierarchyItem);
            }
            if (childHierarchyItem != null)
            {
                // Ancestors the child shares with the parent chain are already recorded, so only
                // the child's own new records are added.
                insertHierarchyItem(childHierarchyItem);
            }

            changeLogInfosToDb.Add(new KeyValuePair<ChangeLogItem, IList<ChangeLogHierarchyItem>>(changeLogItem, hierarchyItemsToInsert));
        }

        /// <summary>
        /// Turns the item into a plain record by clearing its hierarchy links and modified values,
        /// and optionally its card key.
        /// </summary>
        private static void CleanupChangeLogItem(ChangeLogItem changeLogItem, ChangeLogHierarchyItem hierarchyItem, LoadedCards loadedCard, bool clearKey)
        {
            if (clearKey)
            {
                //in case of offline insert it should be null
                changeLogItem.CardKey = null;
            }
            // The lines are built before ModifiedValues is cleared, because the second line is
            // made from those values.
            if (string.IsNullOrEmpty(changeLogItem.FirstLine) || string.IsNullOrEmpty(changeLogItem.SecondLine))
            {
                FillFirstAndSecondLine(changeLogItem, hierarchyItem, loadedCard);
            }

            // Setting -1 here detaches the item from any hierarchy record; the callers then store
            // it without hierarchy items.
            changeLogItem.HierarchyId = -1;
            changeLogItem.ChildHierarchyId = -1;
            changeLogItem.ModifiedValues.Clear();
        }

        private static void FillFirstAndSecondLine(ChangeLogItem changeLogItem, ChangeLogHierarchyItem hierarchyItem, LoadedCards loadedCard)
        {
            // Only the empty lines are filled; a line that already has text is kept.
            bool needFillFirstLine = string.IsNullOrEmpty(changeLogItem.FirstLine);
            bool needFillSecondLine = string.IsNullOrEmpty(changeLogItem.SecondLine);

            if (!needFillFirstLine && !needFillSecondLine)
            {
                return;
            }

            // Loads the client cards used below, on the same cached LoadedCards entry.
            LoadClientCard(changeLogItem, loadedCard);

            if (loadedCard.ActiveLiveCard != null || loadedCard.DeletedActiveLiveCard != null)
            {
                // Lines are only built for items that need upload, from the live card when present
                // and from the deleted live card otherwise.
                if (changeLogItem.IsUploadNeeded)
                {
                    Func<Page> getTempOrDeletedActiveLiveCardPage = () => loadedCard.ActiveLiveCard != null ? loadedCard.ActiveLiveCard.Page : loadedCard.DeletedActiveLiveCard.Page;
                    if (needFillFirstLine)
                        changeLogItem.FirstLine = ChangeLogItemLoader.CreateFirstLine(loadedCard.ActiveLiveCard ?? loadedCard.DeletedActiveLiveCard, getTempOrDeletedActiveLiveCardPage.Invoke(), hierarchyItem, changeLogItem.Type);
                    if (needFillSecondLine)
                        changeLogItem.SecondLine = ChangeLogItemLoader.CreateSecondLine(getTempOrDeletedActiveLiveCardPage.Invoke(), changeLogItem.ModifiedValues, changeLogItem.Type);
                }
            }
        }

        /// <summary>
        /// Keeps the largest ModifiedTime seen. For example, items with times 5, 9 and 7 leave 9.
        /// </summary>
        private static void SetNewLastReplayTime(ref ulong? newLastReplayTime, ChangeLogItem changeLogItem)
        {
            if (!newLastReplayTime.HasValue || newLastReplayTime.Value < changeLogItem.ModifiedTime)
            {
                newLastReplayTime = changeLogItem.ModifiedTime;
            }
        }

        /// <summary>
        /// Gets or creates the cache entry for the id and loads the server card only while the
        /// entry is NotLoaded.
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
                // The state becomes Loaded even when no card was found, which is why callers test
                // for a null ServerCard together with Loaded. A Deleted state set later is kept,
                // because loading only happens while the state is NotLoaded.
                loadedCard.ServerCardState = ServerCardState.Loaded;
            }
            return loadedCard;
        }
    }
}

using System;
using System.Collections.Generic;
using System.Linq;
using AldeLin.Forms;
using AldeLin.Utils;
using AldeLin.Model.Configuration;
using AldeLin.Model.Configuration.SingleCompanyConfig;
using AldeLin.Model;
using AldeLin.Database;
using AldeLin.Card;
using AldeLin.Offline;
using AldeLin.List;
using AldeLin.Shortcut;
using AldeLin.Synchronization;

namespace AldeLin
{
    public partial class ConfigurationDownloader : ICancelable
    {
        /// <summary>
        /// Represents download need for a resource on client side
        /// </summary>
        private enum DownloadNeeded
        {
            /// <summary>
            /// Download Needed
            /// </summary>
            Yes,
            /// <summary>
            /// Download Not Needed
            /// </summary>
            No,
            /// <summary>
            /// No file downloaded yet
            /// </summary>
            NoFile
        }

        /// <summary>
        /// Represents state of a card on the server as seen by the client
        /// </summary>
        enum ServerCardState
        {
            /// <summary>
            /// Loaded means the server card lookup ran; ServerCard may still be null then, which
            /// later branches check separately.
            /// </summary>
            Loaded,
            NotLoaded,
            Deleted
        }

        #region Replay ChangeLogItems
        /// <summary>
        /// Replays unsynchronized changes that have been made disconnected to the new server db (not activated).
        /// Resolves conflicts between changes
        /// Gets the new value from the live server db (the value from server before synchronization)
        /// </summary>
        /// <param name="company">Company</param>
        /// <param name="modifiedChangeLogItems">Change log items to replay</param>
        /// <param name="cards">Live server cards (all base tables) before synchronization</param>
        /// <param name="cleanUpTime">Change logs before this time can be deleted</param>
        public void ReplayChangeLogs(IDatabaseManager notActiveLiveDbManager, string company, IList<KeyValuePair<ChangeLogItem, ChangeLogHierarchyItem>> modifiedChangeLogItems,
            Dictionary<UnifiedCardId, LoadedCards> cards, IDictionary<UnifiedCardId, bool> byChangeLogCreatedAndDeletedCardIds, DateTime cleanUpTime)
        {
            // GroupId (bool value indicates synchronized)
            Dictionary<Guid, bool> synchronizedGroupIds = new Dictionary<Guid, bool>();
            // Ids of synchronized change logs whose change already came down with the fresh server
            // data; nothing in this method adds to it, so its lookups only succeed if it is filled
            // elsewhere.
            Dictionary<int, bool> synchedChangeDownloadedChangedLogIds = new Dictionary<int, bool>();
            // Hierarchy change log item containing inserted hierarchy ids (Key: change log id, Value: serverId)
            Dictionary<int, int> insertedHierarchyIds = new Dictionary<int, int>();
            // Stays null unless some change log is processed, or the company was just synchronized
            // with nothing to replay.
            ulong? newLastReplayTime = null;
            // Cards created by replay in this run; a later item for such a card is replayed rather
            // than inserted as a missing record.
            List<UnifiedCardId> replayCreatedCardIds = new List<UnifiedCardId>();
            // Items already handled in this run, in order, passed on so replay can see earlier
            // changes to the same card.
            IList<ChangeLogItem> currentChangeLogItems = new List<ChangeLogItem>();
            // Once one expired item has to be kept, no later item is dropped as expired; replay
            // continues with everything from there on.
            bool anyExpiredButNotCleaned = false;

            // Find out if company is just synchronized (makes sense only if modifiedChangeLogItems.Count == 0)
            bool isFirst = notActiveLiveDbManager.IsFirst;
            // With no items to replay, the loop never runs, so the replay time has to come from
            // the database manager here.
            if (modifiedChangeLogItems.Count == 0 && isFirst)
            {
                newLastReplayTime = notActiveLiveDbManager.NewLastReplayTime;
            }
            _Cancellation.Check();

            // Work goes in batches of 100; each batch's inserts and aggregated changes are written
            // before the next batch starts, so a cancel only loses the current batch.
            for (int i = 0; i < modifiedChangeLogItems.Count; i += 100)
            {
                // Change logs copied as they are into the new database, with the hierarchy items
                // that go with them.
                List<KeyValuePair<ChangeLogItem, IList<ChangeLogHierarchyItem>>> changeLogItemsToInsert = new List<KeyValuePair<ChangeLogItem, IList<ChangeLogHierarchyItem>>>();
                // Changes grouped by an int key and offline card id so several edits to one card
                // are written together after the batch.
                Dictionary<int, Dictionary<OfflineCardId, KeyValuePair<ChangeLogItem, ChangeLogHierarchyItem>>> changeLogItemsToAggregate = new Dictionary<int, Dictionary<OfflineCardId, KeyValuePair<ChangeLogItem, ChangeLogHierarchyItem>>>();

                foreach (var changeLogEntry in modifiedChangeLogItems.Skip(i).Take(100))
                {
                    _Cancellation.Check();

                    ChangeLogItem changeLogItem = changeLogEntry.Key;
                    var hierarchyItem = changeLogEntry.Value;
                    var cardId = new UnifiedCardId(changeLogItem);
                    Trace.LogInfo("ReplayChangeLogs: (replay) {0}", changeLogItem.ToString());

                    // Resolves the server state of this card, loading it from the database when
                    // the cards dictionary does not have it yet.
                    LoadedCards loadedCards = LoadServerCard(notActiveLiveDbManager, cards, changeLogItem, cardId);
                    
                    bool grptrue = false, grpLast = false;

                    // A group is only worked out once, on the first of its items that needs no
                    // upload; the answer is cached in synchronizedGroupIds.
                    if (!changeLogItem.IsUploadNeeded && isFirst)
                    {
                        // GroupId.Value throws if the item has no group, so items here are
                        // expected to carry one.
                        if (!synchronizedGroupIds.TryGetValue(changeLogItem.GroupId.Value, out grptrue))
                        {
                            IEnumerable<ChangeLogItem> allInTransaction = modifiedChangeLogItems.Where(
                                changeLogInfo =>
                                changeLogInfo.Key.GroupId == changeLogItem.GroupId &&
                                changeLogInfo.Key.IsUploadNeeded).Select(
                                    changeLogInfo => changeLogInfo.Key);

                            // The group counts as synchronized only when every item that still
                            // needed upload either came back synchronized or was dismissed.
                            if (allInTransaction.Count() > 0 && allInTransaction.All(changeLog =>
                                //do we have change for it in _Downloaded_ and successfully synced OR deleted on the server
                                (changeLog.IsStatusSynchronized &&
                                (synchedChangeDownloadedChangedLogIds.ContainsKey(changeLog.Id) ||
                                LoadServerCard(notActiveLiveDbManager, cards, changeLog, new UnifiedCardId(changeLog)).ServerCardState == ServerCardState.Deleted))
                                ||
                                //sync reverted
                                changeLog.IsStatusDismissed)
                                )
                            {
                                synchronizedGroupIds[changeLogItem.GroupId.Value] = true;
                                grptrue = true;
                            }
                            //trans with only dismissed/sync removed due to clean up but should be synchronized finally
                            else if (allInTransaction.Count() == 0)
                            {
                                // No item in the group needs upload, so cleanup has removed the
                                // rest; the group is treated as finished.
                                synchronizedGroupIds[changeLogItem.GroupId.Value] = true;
                                grpLast = true;
                            }
                            else
                            {
                                synchronizedGroupIds[changeLogItem.GroupId.Value] = false;
                                grptrue = false;
                            }
                        }
                    }

                    // Items older than cleanUpTime that are already settled are dropped; they only
                    // advance the replay time and are not copied across.
                    if (!anyExpiredButNotCleaned && changeLogItem.CreationTime < cleanUpTime)
                    {
                        //is it a dismissed/synchronized changelog?
                        if (changeLogItem.IsStatusDismissed ||
                            (changeLogItem.IsStatusSynchronized &&
                                (synchedChangeDownloadedChangedLogIds.ContainsKey(changeLogItem.Id) ||
                                    // set the LastReplayTime property also when we removed a card which is already 
                                    // removed from the server.
                                    loadedCards.ServerCardState == ServerCardState.Deleted) ||


                            (grptrue || grpLast)))
                        {
                            SetNewLastReplayTime(ref newLastReplayTime, changeLogItem);
                            continue;
                        }

                        anyExpiredButNotCleaned = true;
                    }

                    // Without a server card, the first and second line are taken from the change
                    // log so the record can still show something.
                    if (loadedCards.ServerCard == null)
                    {
                        FillFirstAndSecondLine(changeLogItem, hierarchyItem, loadedCards);
                    }

                    // Dismissed changes, cards deleted on the server, and cards both created and
                    // deleted locally are copied as they are, not replayed.
                    if (changeLogItem.IsStatusDismissed ||
                        loadedCards.ServerCardState == ServerCardState.Deleted ||
                        byChangeLogCreatedAndDeletedCardIds.ContainsKey(cardId))
                    {
                        Trace.LogInfo("ReplayChangeLogs: insert");

                        ChangeLogHierarchyItem newIerarchyItem = hierarchyItem;
                        // An item flagged for revert keeps its hierarchy item so the revert can
                        // run later; any other item has its card's change logs cleaned up.
                        if (!changeLogItem.IsForRevert)
                        {
                            // Remove change logs of that card (if revert is not needed, reverted later)
                            CleanupChangeLogItem(changeLogItem, hierarchyItem, loadedCards, true);
                            newIerarchyItem = null;
                        }

                        CollectChangeLogForInsert(changeLogItem, newIerarchyItem, insertedHierarchyIds, changeLogItemsToInsert);
                    }
                    else if (changeLogItem.IsStatusSynchronized)
                    {
                        // Should not upload the changelog because it's status = completed
                        // We just want to update the SrvRecId and DATA table.

                        // If it's not completed (it has error status) it upload first
                        // then do this logic on the next download

                        if (synchedChangeDownloadedChangedLogIds.ContainsKey(changeLogItem.Id) || loadedCards.ServerCardState == ServerCardState.Deleted)
                        {
                            Trace.LogInfo("ReplayChangeLogs: insert");

                            // Remove change logs of that card (no revert here, only sync), won't be reverted later
                            CleanupChangeLogItem(changeLogItem, hierarchyItem, loadedCards, true);

                            CollectChangeLogForInsert(changeLogItem, null, insertedHierarchyIds, changeLogItemsToInsert);
                        }
                        else
                        {
                            Trace.LogInfo("ReplayChangeLogs: replay");

                            // Replay
                            ReplayOrAggregateChangeLog(notActiveLiveDbManager, changeLogItem, hierarchyItem, loadedCards, replayCreatedCardIds, 
                                currentChangeLogItems, changeLogItemsToInsert, changeLogItemsToAggregate, insertedHierarchyIds);
                        }
                    }
                    else
                    {
                        // The card was looked up but found nowhere, so check whether the server
                        // deleted it before choosing a branch.
                        if (changeLogItem.IsUploadNeeded && loadedCards.ServerCardState == ServerCardState.Loaded && loadedCards.ServerCard == null)
                        {
                            CheckServerCardIsDeleted(changeLogItem, loadedCards);
                        }

                        // grptrue is only set on the first item of a group, so later items of that
                        // group fall through to the other branches.
                        if (!changeLogItem.IsUploadNeeded && grptrue)
                        {
                            if (!changeLogItem.GroupId.HasValue ||
                                !synchronizedGroupIds.ContainsKey(changeLogItem.GroupId.Value) ||
                                !synchronizedGroupIds[changeLogItem.GroupId.Value])
                            {
                                Trace.LogInfo("ReplayChangeLogs: insert");

                                CollectChangeLogForInsert(changeLogItem, hierarchyItem, insertedHierarchyIds, changeLogItemsToInsert);
                            }
                        }
                        else if (loadedCards.ServerCardState == ServerCardState.Deleted)
                        {
                            Trace.LogInfo("ReplayChangeLogs: insert (deleted on the server)");
                            ChangeLogHierarchyItem newIerarchyItem = hierarchyItem;
                            if (!changeLogItem.IsForRevert)
                            {
                                // Remove change logs of that card
                                CleanupChangeLogItem(changeLogItem, hierarchyItem, loadedCards, false);

                                newIerarchyItem = null;
                            }

                            CollectChangeLogForInsert(changeLogItem, newIerarchyItem, insertedHierarchyIds, changeLogItemsToInsert);
                        }
                        else if (!changeLogItem.IsUploadNeeded && loadedCards.ServerCardState != ServerCardState.NotLoaded && loadedCards.ServerCard == null && !replayCreatedCardIds.Contains(cardId))
                        {
                            //card was created by a changeLog item of another company so there's no locally created card replay record
                            //insert
                            Trace.LogInfo("ReplayChangeLogs: insert (missing record)");

                            CollectChangeLogForInsert(changeLogItem, hierarchyItem, insertedHierarchyIds, changeLogItemsToInsert);
                        }
                        else
                        {
                            Trace.LogInfo("ReplayChangeLogs: replay");

                            // Replay
                            ReplayOrAggregateChangeLog(notActiveLiveDbManager, changeLogItem, hierarchyItem, loadedCards, replayCreatedCardIds, 
                                 currentChangeLogItems, changeLogItemsToInsert, changeLogItemsToAggregate, insertedHierarchyIds);
                        }
                    }

                    // Added only when the item is handled, so items dropped as expired are not
                    // seen as earlier changes.
                    currentChangeLogItems.Add(changeLogItem);

                    SetNewLastReplayTime(ref newLastReplayTime, changeLogItem);
                }

                // Inserts go before aggregates, so aggregated replays find the inserted change
                // logs in place.
                notActiveLiveDbManager.InsertChangeLogs(changeLogItemsToInsert);
                ReplayAggregateChangeLogItems(changeLogItemsToAggregate, notActiveLiveDbManager);
            }

            // The next run loads only the change logs after the stored replay time.
            if (newLastReplayTime.HasValue)
            {
                notActiveLiveDbManager.SaveSetting("ChangeLogLastReplayTime", newLastReplayTime.Value);
            }
        }
        #endregion
    }
}

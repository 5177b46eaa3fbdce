/*
 * Writes batches of change log data into SQL Server CE tables through TableDirect updatable result
 * sets rather than INSERT statements. Each batch entry pairs a ChangeLogItem with its optional
 * chain of parent hierarchy items. InsertChangeLogs fills three tables in turn: parent hierarchy
 * rows, then the change log rows, then each item's modified values. Values are placed by column
 * ordinal, so every SetValue index has to follow the column order of its table.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.SqlServerCe;
using AldeLin.Card;
using AldeLin.Offline;
using AldeLin.Utils;

namespace AldeLin.Database
{
    /// <summary>
    /// ChangeLog-related operations with the database for ChangeLog notifications
    /// </summary>
    class ChangeLogDbManager : ChangeLogDbManagerMS
    {
        public ChangeLogDbManager(ISQLConnection connection, ISQLConnection nextIdConnection, bool connectionOwned, string aldeLinInstanceId, string dbTypePostFix)
            : base(connection, nextIdConnection, connectionOwned, aldeLinInstanceId, dbTypePostFix)
        {
        }

        public override void InsertChangeLogs(IList<KeyValuePair<ChangeLogItem, IList<ChangeLogHierarchyItem>>> changeLogInfos)
        {
            // Rows whose ids other rows carry go in first: hierarchy rows before change logs
            // holding a HierarchyId, and change logs before modified values holding a
            // ChangeLogItemId.
            BulkInsertHierachyItems(changeLogInfos);
            BulkInsertChangeLogs(changeLogInfos);
            BulkInsertModifiedValues(changeLogInfos);
        }

        /// <summary>
        /// Bulk insert change log items
        /// </summary>
        /// <param name="changeLogInfos"></param>
        private void BulkInsertChangeLogs(IList<KeyValuePair<ChangeLogItem, IList<ChangeLogHierarchyItem>>> changeLogInfos)
        {
            // GetCommand is given a table name, and TableDirect with an Updatable result set opens
            // that table for direct record inserts.
            using (ISQLCommandIns<SqlCeCommand> cmd = (ISQLCommandIns<SqlCeCommand>)GetCommand("ChangeLog"))
            {
                cmd.CommandType = SQLCommandType.TableDirect;
                using (SqlCeResultSet rs = cmd.RealInstance.ExecuteResultSet(ResultSetOptions.Updatable))
                {
                    foreach (KeyValuePair<ChangeLogItem, IList<ChangeLogHierarchyItem>> changeLogInfo in changeLogInfos)
                    {
                        ChangeLogItem item = changeLogInfo.Key;

                        SqlCeUpdatableRecord rec = rs.CreateRecord();
                        rec.SetValue(0, item.Id);
                        rec.SetValue(1, item.PageName);
                        // CardId is read through Value, so every item is expected to carry a card
                        // id.
                        rec.SetValue(2, item.CardId.Value);
                        rec.SetValue(3, item.Type);
                        rec.SetValue(4, item.Status);
                        rec.SetValue(5, item.ErrorType);
                        rec.SetValue(6, item.ErrorText);
                        // A negative HierarchyId means the item has no hierarchy row and is stored
                        // as NULL, so -1 becomes NULL while 0 is kept.
                        if (item.HierarchyId < 0)
                            rec.SetValue(7, DBNull.Value);
                        else
                            rec.SetValue(7, item.HierarchyId);
                        rec.SetValue(8, item.CreationTime);
                        rec.SetValue(9, item.IsUploadNeeded);
                        rec.SetValue(11, item.CardKey);
                        // Both display lines are cut to their column lengths so that long text
                        // fits the columns.
                        rec.SetValue(12, StringHelper.Truncate(item.FirstLine, FIRST_LINE_COLUMN_LENGTH));
                        rec.SetValue(13, StringHelper.Truncate(item.SecondLine, SECOND_LINE_COLUMN_LENGTH));
                        rec.SetValue(14, item.GroupId);
                        rec.SetValue(15, item.ParentCardKey);

                        // The parent page name and parent card id are written together, both set
                        // or both NULL, depending only on ParentCardId.
                        if (item.ParentCardId != null)
                        {
                            rec.SetValue(16, item.ParentPageName);
                            rec.SetValue(17, item.ParentCardId.Value);
                        }
                        else
                        {
                            rec.SetValue(16, DBNull.Value);
                            rec.SetValue(17, DBNull.Value);
                        }

                        rs.Insert(rec);
                    }
                }
            }
        }

        /// <summary>
        /// Bulk insert changelog modified values
        /// </summary>
        /// <param name="changeLogInfos"></param>
        private void BulkInsertModifiedValues(IList<KeyValuePair<ChangeLogItem, IList<ChangeLogHierarchyItem>>> changeLogInfos)
        {
            using (ISQLCommandIns<SqlCeCommand> cmd = (ISQLCommandIns<SqlCeCommand>)GetCommand("ChangeLogModifiedValue"))
            {
                cmd.CommandType = SQLCommandType.TableDirect;

                using (SqlCeResultSet rs = cmd.RealInstance.ExecuteResultSet(ResultSetOptions.Updatable))
                {
                    foreach (KeyValuePair<ChangeLogItem, IList<ChangeLogHierarchyItem>> changeLogInfo in changeLogInfos)
                    {
                        // The counter restarts for every change log item, so column 6 is the
                        // position within that item: three values get 0, 1 and 2, and the next
                        // item starts again at 0.
                        int recordNo = 0;
                        foreach (ChangeLogModifiedValue modValue in changeLogInfo.Key.ModifiedValues)
                        {
                            SqlCeUpdatableRecord rec = rs.CreateRecord();
                            rec.SetValue(0, modValue.ChangeLogItemId);
                            // Each nullable text column gets DBNull instead of a null reference,
                            // the form SqlCe records take for NULL.
                            if (modValue.FieldName == null)
                                rec.SetValue(1, DBNull.Value);
                            else
                                rec.SetValue(1, modValue.FieldName);
                            if (modValue.OriginalValue == null)
                                rec.SetValue(2, DBNull.Value);
                            else
                                rec.SetValue(2, modValue.OriginalValue);
                            if (modValue.OriginalVisibleValue == null)
                                rec.SetValue(3, DBNull.Value);
                            else
                                rec.SetValue(3, modValue.OriginalVisibleValue);
                            if (modValue.NewValue == null)
                                rec.SetValue(4, DBNull.Value);
                            else
                                rec.SetValue(4, modValue.NewValue);
                            if (modValue.NewVisibleValue == null)
                                rec.SetValue(5, DBNull.Value);
                            else
                                rec.SetValue(5, modValue.NewVisibleValue);
                            rec.SetValue(6, recordNo);
                            if (modValue.FieldCaption == null)
                                rec.SetValue(7, DBNull.Value);
                            else
                                rec.SetValue(7, modValue.FieldCaption);
                            // Unlike the text columns, IsUploadNeeded is written as is, without a
                            // NULL check.
                            rec.SetValue(8, modValue.IsUploadNeeded);

                            rs.Insert(rec);

                            recordNo++;
                        }
                    }
                }
            }
        }

        private void BulkInsertHierachyItems(IList<KeyValuePair<ChangeLogItem, IList<ChangeLogHierarchyItem>>> changeLogInfos)
        {
            // Entries with no chain, or an empty one, are dropped; the query is lazy and is
            // evaluated again by both Count and the foreach below.
            var parentChains = from changeLogInfo in changeLogInfos
                               select changeLogInfo.Value into h
                               where h != null && h.Count() > 0
                               select h;

            // With nothing to write, the method returns before opening the hierarchy table.
            if (parentChains.Count() == 0)
                return;

            using (ISQLCommandIns<SqlCeCommand> cmd = (ISQLCommandIns<SqlCeCommand>)GetCommand("ChangeLogParentHierarchy"))
            {
                cmd.CommandType = SQLCommandType.TableDirect;
                using (SqlCeResultSet rs = cmd.RealInstance.ExecuteResultSet(ResultSetOptions.Updatable))
                {
                    // Chains are written in batch order, and each chain in its own list order.
                    foreach (IList<ChangeLogHierarchyItem> parentChain in parentChains)
                    {
                        foreach (ChangeLogHierarchyItem hierarchyItem in parentChain)
                        {
                            AddHierarchyItemRow(rs, hierarchyItem);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Writes one hierarchy item, using NULL for every missing part: a null name, a negative
        /// RelationNo or ParentHierarchyId, or a missing UnifiedCardId or part of it.
        /// </summary>
        private static void AddHierarchyItemRow(SqlCeResultSet rs, ChangeLogHierarchyItem hierarchyItem)
        {
            SqlCeUpdatableRecord rec = rs.CreateRecord();

            rec.SetValue(0, hierarchyItem.Id);
            if (hierarchyItem.PageName == null)
                rec.SetValue(1, DBNull.Value);
            else
                rec.SetValue(1, hierarchyItem.PageName);
            if (hierarchyItem.ListPageName == null)
                rec.SetValue(2, DBNull.Value);
            else
                rec.SetValue(2, hierarchyItem.ListPageName);
            // A missing UnifiedCardId nulls both the card id column here and the key column 7
            // below; otherwise each part is checked on its own.
            if (hierarchyItem.UnifiedCardId == null || hierarchyItem.UnifiedCardId.CardId == null)
                rec.SetValue(3, DBNull.Value);
            else
                rec.SetValue(3, hierarchyItem.UnifiedCardId.CardId.Value);
            if (hierarchyItem.FieldName == null)
                rec.SetValue(4, DBNull.Value);
            else
                rec.SetValue(4, hierarchyItem.FieldName);
            if (hierarchyItem.RelationNo < 0)
                rec.SetValue(5, DBNull.Value);
            else
                rec.SetValue(5, hierarchyItem.RelationNo);
            if (hierarchyItem.ParentHierarchyId < 0)
                rec.SetValue(6, DBNull.Value);
            else
                rec.SetValue(6, hierarchyItem.ParentHierarchyId);
            if (hierarchyItem.UnifiedCardId == null || hierarchyItem.UnifiedCardId.Key == null)
                rec.SetValue(7, DBNull.Value);
            else
                rec.SetValue(7, hierarchyItem.UnifiedCardId.Key);

            rs.Insert(rec);
        }
    }
}

/*
 * Inserts cards into SQL Server Compact tables. It opens the table named after the page directly
 * as an updatable result set and fills each new record by column position. Column 0 holds the card
 * id and column 1 the key. Then come one column per page field that counts as a column field, four
 * parent-relation columns and a deleted flag. InsertData either reserves a block of ids once and
 * counts up from it, or lets SetDataInsert fetch one id per row.
 */
using AldeLin.Card;
using AldeLin.Card.FieldValues;
using AldeLin.Model;
using AldeLin.Model.Configuration;
using AldeLin.Utils;
using System;
using System.Data;
using System.Data.SqlServerCe;
using System.Linq;

namespace AldeLin.Database
{
    internal class CardDBManager : CardDBManagerBaseMS
    {
        public CardDBManager(ISQLConnection connection, bool connectionOwned)
            : base(connection, null, connectionOwned, null, null)
        {
        }

        /// <summary>
        /// The id, file type and postfix arguments are ignored. The helper copies the manager's
        /// Transaction reference at creation time, so a transaction set on the manager afterwards
        /// is not seen by this helper.
        /// </summary>
        override protected DatabaseHelperMS CreateDatabaseHelper(ISQLConnection connection, string aldeLinInstanceId, DatabaseFileType dbFileType, string dbTypePostFix)
        {
            DatabaseHelper helper = new DatabaseHelper(connection);
            helper.Transaction = Transaction;
            return helper;
        }

        public override void InsertData(Page page, Data data, bool chunkCardIdCreation)
        {
            using (ISQLCommandIns<SqlCeCommand> cmd = GetCommand(page.Name) as ISQLCommandIns<SqlCeCommand>)
            {
                // Under TableDirect the page name given to GetCommand is used as a table name, so
                // no SQL text is needed to open the result set.
                cmd.CommandType = SQLCommandType.TableDirect;
                using (SqlCeResultSet rs = cmd.RealInstance.ExecuteResultSet(ResultSetOptions.Updatable))
                {
                    if (chunkCardIdCreation)
                    {
                        // One call covers every item, and each row adds 1 to the previous id. If
                        // the returned id is 100 and there are 3 items, the rows get 100, 101 and
                        // 102.
                        OfflineCardId cardId = GetNextCardIds(page, false, true, data.Items.Count);
                        for (int i = 0; i < data.Items.Count; i++)
                        {
                            var dataItem = data.Items[i];
                            SqlCeUpdatableRecord newRow = rs.CreateRecord();
                            SetDataInsert(dataItem, page, newRow, cardId);
                            rs.Insert(newRow);
                            cardId = new OfflineCardId(cardId.Value + 1);
                        }
                    }
                    else
                    {
                        foreach (var dataItem in data.Items)
                        {
                            SqlCeUpdatableRecord newRow = rs.CreateRecord();
                            // Passing null makes SetDataInsert request a separate id for each row.
                            SetDataInsert(dataItem, page, newRow, null);
                            rs.Insert(newRow);
                        }
                    }
                }
            }
        }

        private void SetDataInsert(DataItem dataItem, Page page, SqlCeUpdatableRecord newRow, OfflineCardId cardId)
        {
            SetCardId((cardId != null) ? cardId : GetNextCardIds(page, true, 1), newRow);
            SetKey(dataItem.Key, newRow);
            // index counts only column fields and so gives the column position, while i keeps
            // pointing into Values, which holds one entry per page field. With fields A (column),
            // B (not a column) and C (column), A goes to column 2 and C goes to column 3 from
            // Values[2].
            int index = 0;
            for (int i = 0; i < page.Fields.Count; i++)
            {
                Field field = page.Fields[i];
                if (SQLScriptGeneratorBase.IsColumnField(field))
                {
                    SetField(new BindableValue(field, FieldValueFactory.CreateWithRealValue(field, dataItem.Values[i])),
                        2 + index, newRow);
                    index++;
                }
            }
            // The four relation columns start right after the last field column and get DBNull
            // here because no parent is given.
            SetParentRelation(null, 2 + index, newRow);
            // The flag follows the four relation columns. With 3 field columns, the relation
            // columns are 5 to 8 and the flag is column 9.
            SetMarkedForDelete(false, 2 + index + 4, newRow);
        }

        static void SetKey(string key, SqlCeUpdatableRecord newRow)
        {
            newRow.SetValue(1, key);
        }

        static void SetCardId(OfflineCardId cardId, SqlCeUpdatableRecord newRow)
        {
            newRow.SetValue(0, cardId.Value);
        }

        static void SetField(BindableValue value, int index, SqlCeUpdatableRecord newRow)
        {
            bool nullOrDefaultValue;
            // The out flag is discarded; only the converted value is written to the column.
            newRow.SetValue(index, CardDBManagerBaseMS.GetField(value, BindFieldType.NoFiltering, out nullOrDefaultValue));
        }

        static void SetParentRelation(ParentInfo parentInfo, int startIndex, SqlCeUpdatableRecord newRow)
        {
            if (parentInfo == null)
            {
                newRow.SetValue(startIndex++, DBNull.Value);
                newRow.SetValue(startIndex++, DBNull.Value);
                newRow.SetValue(startIndex++, DBNull.Value);
                newRow.SetValue(startIndex++, DBNull.Value);
            }
            else
            {
                // Column order is page name, parent card id, field name, relation number, matching
                // the four DBNull slots above.
                newRow.SetValue(startIndex++, parentInfo.UnifiedCardId.PageName);
                newRow.SetValue(startIndex++, parentInfo.UnifiedCardId.CardId.Value);
                newRow.SetValue(startIndex++, parentInfo.FieldName);
                newRow.SetValue(startIndex++, parentInfo.RelationNo);
            }
        }

        static void SetMarkedForDelete(bool marked, int index, SqlCeUpdatableRecord newRow)
        {
            newRow.SetValue(index, marked);
        }

        static void SetLastModifiedTime(DateTime lastModifiedTime, int index, SqlCeUpdatableRecord newRow)
        {
            // The time is stored as a tick count, not as a date value.
            newRow.SetValue(index, lastModifiedTime.Ticks);
        }
    }
}

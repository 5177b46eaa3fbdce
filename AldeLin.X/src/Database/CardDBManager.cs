/*
 * Keeps the cards of configured pages in SQLite, with one table per page named after the page and
 * a LastCardId table holding the last issued card id per page name. Inserts bind placeholders in a
 * fixed order: card id, key, each column field in page order, then four parent-relation slots;
 * updates, key changes, delete marks and reads follow matching layouts. Statements reused across
 * calls are prepared once, cached by an id string and reset before each binding; the rest are
 * prepared per call and finalized in a finally block. New cards and key changes first pass
 * CheckCardExisting, which throws on duplicate keys.
 */
using AldeLin.Card;
using AldeLin.Card.FieldValues;
using AldeLin.Model;
using AldeLin.Model.Configuration;
using AldeLin.Offline;
using AldeLin.Utils;
using SQLite;
using SQLitePCL;
using System;
using System.Collections.Generic;
using System.Linq;

namespace AldeLin.Database
{
	/// <summary>
	/// Manager for creating DB tables and accessing cards in a DB
	/// </summary>
	internal class CardDBManager : SimpleDBManagerBase, ICardDBManager<object>, ILastCardDbManager
	{
		/// <summary>
		/// Prepared statements reused across calls, keyed by a statement id built from a prefix,
		/// the page name and sometimes flags or data-item details; they stay prepared until Dispose
		/// finalizes them.
		/// </summary>
		private Dictionary<string, sqlite3_stmt> _StatementsByPageName;
		private ExpressionParser _ExpParser;
		/// <summary>
		/// Runs generic SQL on the same connection: listing tables, raw scripts, emptiness checks
		/// and reads and writes of last-id rows; disposed together with this manager.
		/// </summary>
		private DatabaseHelper _DbHelper;
		/// <summary>
		/// Receives this instance, so its reads and writes of LastCardId rows go through the
		/// explicit ILastCardDbManager members near the end of the class.
		/// </summary>
		private LastCardIdHelper _LastCardIdHelper;

		public CardDBManager(SQLiteConnection connection)
			: base(connection)
		{
			_StatementsByPageName = new Dictionary<string, sqlite3_stmt>();
			_ExpParser = new ExpressionParser();
			_DbHelper = new DatabaseHelper(connection);
			_LastCardIdHelper = new LastCardIdHelper(this);
		}

		public IList<string> GetTableNames()
		{
			return _DbHelper.GetTableNames();
		}

		/// <summary>
		/// The table name is the page name itself, which GetPageTableName, FillLastCardId and
		/// DeleteAll also rely on; the column layout comes from the generated create script.
		/// </summary>
		public string CreateTable(Page page)
		{
			string tableName = page.Name;
			string createTableSql = SQLScriptGenerator.Instance.GenerateCardCreateTableScript(page);
			_Connection.CreateCommand(createTableSql).ExecuteNonQuery();
			return tableName;
		}

		/// <summary>
		/// Both name lookups return the same fixed names that CreateTable and CreateLastCardIdTable
		/// produce.
		/// </summary>
		public string GetPageTableName(Page page, string dbTypePostFix)
		{
			return page.Name;
		}

		public string GetLastCardIdTableName(string dbTypePostFix)
		{
			return "LastCardId";
		}

		public void RemoveAutoIncrementColumn(Page page)
		{
			// The helper receives a callback that yields this page's create-table script for
			// whatever temporary table name it passes in.
			_DbHelper.RemoveAutoIncrementColumn(page.Name,
				(tempTableName) => SQLScriptGenerator.Instance.GenerateCardCreateTableScript(page, tempTableName));
		}

		public void SetNullValuesToEmpty(Page page, Field field)
		{
			string sql = SQLScriptGenerator.Instance.GenerateUpdateSqlForNullValues(page, field);
			_DbHelper.RunSql(sql);
		}

		public void AddIndexToTable(Page page)
		{
			string indexScript = SQLScriptGenerator.Instance.GenerateCardTableIndexScript(page);
			_Connection.CreateCommand(indexScript).ExecuteNonQuery();
		}

		/// <summary>
		/// IF NOT EXISTS makes repeated calls harmless; Name as primary key allows one row per
		/// page, and a new row's Id starts at 0 unless a value is given.
		/// </summary>
		public string CreateLastCardIdTable()
		{
			string tableName = "LastCardId";
			_Connection.CreateCommand(
				$@"CREATE TABLE IF NOT EXISTS {tableName}
			(
				Name TEXT PRIMARY KEY,
				Id INTEGER DEFAULT 0
			);")
				.ExecuteNonQuery();
			return tableName;
		}

		public void FillLastCardId(Page page)
		{
			FillLastCardId(page, true);
		}

		/// <summary>
		/// With check set, a non-null id from GetNextCardIds (called without fill) ends the method
		/// before any insert, so an existing page row is left as it is.
		/// </summary>
		public void FillLastCardId(Page page, bool check)
		{
			if (check && GetNextCardIds(page, false, 1) != null)
			{
				return;
			}
			// Single quotes are doubled so the page name can sit inside a SQL string literal; for
			// example O'Neil becomes 'O''Neil'. The table name uses the raw name in brackets.
			string pageNameLiteral = page.Name.Replace("'", "''");
			// Seeds the counter with the largest stored CardId, or 0 when the table is empty and
			// MAX yields NULL; a table holding ids 3, 7 and 12 gives a row with Id 12.
			_DbHelper.RunSql(
				$"INSERT INTO LastCardId (Id, Name) SELECT IFNULL(MAX(CardId), 0), '{pageNameLiteral}' FROM [{page.Name}]");
		}

		public void InsertData(Page page, Data data, bool chunkCardIdCreation)
		{
			// Chunk mode reserves ids for all items in one call and treats the returned id as the
			// first of the block: a first id of 41 for three items gives 41, 42 and 43.
			if (chunkCardIdCreation)
			{
				OfflineCardId cardId = GetNextCardIds(page, true, data.Items.Count);

				for (int i = 0; i < data.Items.Count; i++)
				{
					DataItem dataItem = data.Items[i];
					InsertDataItem(page, dataItem, cardId);
					cardId = new OfflineCardId(cardId.Value + 1);
				}
			}
			else
			{
				foreach (DataItem dataItem in data.Items)
				{
					// A null card id makes BindDataItemInsert ask GetNextCardIds for one id per
					// item.
					InsertDataItem(page, dataItem, null);
				}
			}
		}

		/// <summary>
		/// Updates the row whose key-field values match the data item: the cached statement is
		/// reset, SET values are bound, then the key values for the WHERE clause.
		/// </summary>
		public bool UpdateDataItem(Page page, DataItem dataItem, bool notDeletedOnly)
		{
			sqlite3_stmt statement = GetCardUpdateStatement(page, dataItem, notDeletedOnly);
			SQLite3.Reset(statement);
			BindDataItemUpdate(page, dataItem, statement);
			SQLite3.Result result = SQLite3.Step(statement);
			if (result != SQLite3.Result.Done)
			{
				throw SQLiteException.New(result, $"Update failed: {result}, error message: {SQLite3.GetErrmsg(_Connection.Handle)}");
			}
			// Changes reports rows touched by the most recent statement on the connection, so true
			// means at least one row matched.
			return SQLite3.Changes(_Connection.Handle) > 0;
		}
		/// <summary>
		/// Same update as above, but the row is found by card id instead of by key values.
		/// </summary>
		public bool UpdateDataItem(Page page, DataItem dataItem, OfflineCardId cardId)
		{
			sqlite3_stmt statement = GetCardUpdateByCardIdStatement(page);
			SQLite3.Reset(statement);
			BindDataItemUpdate(page, dataItem, cardId, statement);
			SQLite3.Result result = SQLite3.Step(statement);
			if (result != SQLite3.Result.Done)
			{
				throw SQLiteException.New(result, $"Update failed: {result}, error message: {SQLite3.GetErrmsg(_Connection.Handle)}");
			}
			return SQLite3.Changes(_Connection.Handle) > 0;
		}

		/// <summary>
		/// With a null card id a fresh id is reserved during binding; the parent slots are bound as
		/// NULL because no parent is passed.
		/// </summary>
		public void InsertDataItem(Page page, DataItem dataItem, OfflineCardId cardId)
		{
			sqlite3_stmt statement = GetCardInsertStatement(page);
			SQLite3.Reset(statement);
			BindDataItemInsert(page, dataItem, null, cardId, statement);
			SQLite3.Result result = SQLite3.Step(statement);
			if (result != SQLite3.Result.Done)
			{
				throw SQLiteException.New(result, $"Insert failed: {result}, error message: {SQLite3.GetErrmsg(_Connection.Handle)}");
			}
		}

		/// <summary>
		/// For list items only the page's FieldsForOfflineListItem columns are selected, and the
		/// same list goes to FillDataItem so column positions line up with the reads.
		/// </summary>
		public Data GetData(Page page, IList<FilterCriteria> predefinedFilters, IList<FilterCriteria> configuredFilters, bool forListItem,
							int limit, string orderByClause, bool onlineOnly = false)
		{
			Trace.LogDebug("CardDBManager: GetData started - page: {0}", page.Name);
			IList<Field> fieldsNeeded = null;
			if (forListItem)
			{
				fieldsNeeded = page.FieldsForOfflineListItem;
			}
			sqlite3_stmt statement = CreateDataItemSelectByFilterStatement(page, predefinedFilters, configuredFilters, fieldsNeeded, limit, orderByClause, onlineOnly);
			try
			{
				BindDataItemSelectByFilter(page, predefinedFilters, configuredFilters, statement, 1);
				Data data = new Data();
				while (SQLite3.Step(statement) == SQLite3.Result.Row)
				{
					data.AddItem(FillDataItem(page, statement, fieldsNeeded));
				}
				return data;
			}
			finally
			{
				SQLite3.Finalize(statement);
				Trace.LogDebug("CardDBManager: GetData finished - page: {0}", page.Name);
			}
		}

		public Data GetData(Page page,
							IList<FilterCriteria> predefinedFilters, IList<FilterCriteria> configuredFilters,
							ParentInfo parentInfo, int limit, string orderByClause, bool onlineOnly = false)
		{
			Trace.LogInfo("CardDBManager: GetData started - page: {0}", page.Name);
			sqlite3_stmt statement = CreateDataItemSelectByFilterAndParentStatement(page, predefinedFilters, configuredFilters, limit, orderByClause, onlineOnly);
			try
			{
				// Placeholder layout: configured filters from 1, then the four parent slots, then
				// predefined filters; the offset counts one placeholder per configured criterion.
				int offset = configuredFilters == null ? 0 : configuredFilters.Count;
				BindDataItemSelectByFilter(page, null, configuredFilters, statement, 1);
				BindParentRelation(parentInfo, statement, 1 + offset);
				// With two configured filters: configured at 1 and 2, parent at 3 through 6,
				// predefined from 4 + 2 + 1 = 7.
				BindDataItemSelectByFilter(page, predefinedFilters, null, statement, 4 + offset + 1);
				Data data = new Data();
				while (SQLite3.Step(statement) == SQLite3.Result.Row)
				{
					data.AddItem(FillDataItem(page, statement, null));
				}
				return data;
			}
			finally
			{
				SQLite3.Finalize(statement);
				Trace.LogDebug("CardDBManager: GetData finished - page: {0}", page.Name);
			}
		}

		/// <summary>
		/// Reads cards from a minimum card id upward; only the minimum id is bound, and the limit
		/// is part of the generated SQL.
		/// </summary>
		public Data GetData(Page page, OfflineCardId minCardId, int limit)
		{
			Trace.LogDebug("CardDBManager: GetData started - page: {0}", page.Name);
			sqlite3_stmt statement = CreateDataItemSelectByMinCardIdStatement(page, limit);
			try
			{
				BindCardId(minCardId, statement, 1);
				Data data = new Data();
				while (SQLite3.Step(statement) == SQLite3.Result.Row)
				{
					data.AddItem(FillDataItem(page, statement, null));
				}
				return data;
			}
			finally
			{
				SQLite3.Finalize(statement);
				Trace.LogDebug("CardDBManager: GetData finished - page: {0}", page.Name);
			}
		}

		public Data GetDataByKeys(Page page, DataItem dataItem)
		{
			sqlite3_stmt statement = CreateDataItemSelectByKeysStatement(page, dataItem);
			try
			{
				// Key values are bound from 1 in page field order; a null text or code key takes
				// no placeholder, so the key values after it move down one slot each.
				BindDataItemKeys(page, dataItem, statement, 1);
				Data data = new Data();
				while (SQLite3.Step(statement) == SQLite3.Result.Row)
				{
					data.AddItem(FillDataItem(page, statement, null));
				}
				return data;
			}
			finally
			{
				SQLite3.Finalize(statement);
				Trace.LogDebug("CardDBManager: GetData finished - page: {0}", page.Name);
			}
		}

		public Data GetDataMarkedForDelete(Page page)
		{
			sqlite3_stmt statement = CreateDataItemSelectMarkedForDeleteStatement(page);
			try
			{
				Data data = new Data();
				while (SQLite3.Step(statement) == SQLite3.Result.Row)
				{
					data.AddItem(FillDataItem(page, statement, null));
				}
				return data;
			}
			finally
			{
				SQLite3.Finalize(statement);
			}
		}

		/// <summary>
		/// Writes the changes, then reads the card back through the not-deleted-only select.
		/// </summary>
		public Data UpdateCard(Page page, OfflineCardId cardId, IEnumerable<ChangeLogModifiedValue> modifications)
		{
			UpdateCardWithoutReturn(page, cardId, modifications);
			return GetCard(page, cardId, true);
		}

		/// <summary>
		/// Public overloads differ only in whether the key and row version are written along with
		/// the field values.
		/// </summary>
		public void UpdateCardWithoutReturn(Page page, OfflineCardId cardId, string key, ulong? rowVersion, IEnumerable<ChangeLogModifiedValue> modifications)
		{
			UpdateCardWithoutReturn(page, cardId, key, rowVersion, true, modifications);
		}

		public void UpdateCardWithoutReturn(Page page, OfflineCardId cardId, IEnumerable<ChangeLogModifiedValue> modifications)
		{
			UpdateCardWithoutReturn(page, cardId, null, null, false, modifications);
		}

		private void UpdateCardWithoutReturn(Page page, OfflineCardId cardId, string key, ulong? rowVersion, bool updateKey, IEnumerable<ChangeLogModifiedValue> modifications)
		{
			// The duplicate-key check runs before the empty-modification test, so it can throw
			// even when nothing is written.
			CheckCardExisting(page, cardId, modifications);

			// The modifications are enumerated several times here and in the callees, so the
			// sequence must yield the same items on each pass.
			if (modifications.Count() > 0)
			{
				sqlite3_stmt statement = CreateCardUpdateStatement(page, modifications, updateKey, rowVersion.HasValue);
				try
				{
					// Layout with key and row version plus three column values: key 1, version 2,
					// values 3 to 5, card id 6. Without the key, two values take 1 and 2 and the
					// card id takes 3.
					int nextColIndex = 0;
					if (updateKey)
					{
						BindKey(key, 1, statement);
						nextColIndex = 1;
						if (rowVersion.HasValue)
						{
							BindRowVersion(rowVersion.Value, nextColIndex + 1, statement);
							nextColIndex++;
						}
					}
					// Returns the last placeholder it used, so the card id goes right after it.
					nextColIndex = BindUpdateModifications(page, modifications, statement, nextColIndex + 1);
					BindCardId(cardId, statement, nextColIndex + 1);

					SQLite3.Result result = SQLite3.Step(statement);
					if (result != SQLite3.Result.Done)
					{
						throw SQLiteException.New(result, $"Update failed: {result}, error message: {SQLite3.GetErrmsg(_Connection.Handle)}");
					}
				}
				finally
				{
					SQLite3.Finalize(statement);
				}
			}
		}

		public void UpdateKeysToCard(Page page, OfflineCardId cardId, string key, ulong? rowVersion, IList<FilterCriteria> keyCriterias, bool checkCardExisting)
		{
			if (checkCardExisting)
			{
				// The new key values are turned into modifications so the duplicate check compares
				// against the values about to be written.
				CheckCardExisting(page, cardId, keyCriterias.Select(f => new ChangeLogModifiedValue()
				{
					FieldName = f.Field.Name,
					NewValue = f.FieldValue.GetReal(),
				}));
			}

			// Placeholders: key 1, row version 2 when given, then the key criteria values, then
			// the card id; with a version and two criteria the card id lands at 5.
			sqlite3_stmt statement = CreateCardKeysUpdateStatement(page, rowVersion.HasValue);
			try
			{
				BindUpdateKeys(page, cardId, key, rowVersion, keyCriterias, statement);

				SQLite3.Result result = SQLite3.Step(statement);
				if (result != SQLite3.Result.Done)
				{
					throw SQLiteException.New(result, $"Update failed: {result}, error message: {SQLite3.GetErrmsg(_Connection.Handle)}");
				}
			}
			finally
			{
				SQLite3.Finalize(statement);
			}
		}

		/// <summary>
		/// Sets the key, and the row version when given, on a single card found by its id; the card
		/// id lands at 2 or 3.
		/// </summary>
		public void UpdateKeyToCard(Page page, OfflineCardId cardId, string key, ulong? rowVersion)
		{
			sqlite3_stmt statement = CreateCardKeyAndRowVersionUpdateStatementByPageAndCardId(page, rowVersion.HasValue);
			try
			{
				BindKey(key, 1, statement);
				int nextColIndex = 2;
				if (rowVersion.HasValue)
				{
					BindRowVersion(rowVersion.Value, nextColIndex, statement);
					nextColIndex++;
				}
				BindCardId(cardId, statement, nextColIndex);

				SQLite3.Result result = SQLite3.Step(statement);
				if (result != SQLite3.Result.Done)
				{
					throw SQLiteException.New(result, $"Update failed: {result}, error message: {SQLite3.GetErrmsg(_Connection.Handle)}");
				}
			}
			finally
			{
				SQLite3.Finalize(statement);
			}
		}

		/// <summary>
		/// Rewrites the key of every row whose key starts with the old key; the return value tells
		/// whether any row changed.
		/// </summary>
		public bool UpdateKeyToCard(Page page, string key, ulong? rowVersion, string oldKeyWithoutVersion)
		{
			sqlite3_stmt statement = CreateCardKeyAndRowVersionUpdateStatement(page, rowVersion.HasValue);
			try
			{
				BindKey(key, 1, statement);
				// The old key passes through EscapeLikeValue and gets %% appended, so under SQL
				// LIKE any stored key that begins with the old key matches.
				BindKey(SQLScriptGenerator.EscapeLikeValue(oldKeyWithoutVersion) + "%%", 2, statement);
				if (rowVersion.HasValue)
				{
					// The row version takes the slot after the match pattern, so in this statement
					// it follows the WHERE value.
					BindRowVersion(rowVersion.Value, 3, statement);
				}

				SQLite3.Result result = SQLite3.Step(statement);
				if (result != SQLite3.Result.Done)
				{
					throw SQLiteException.New(result, $"Update failed: {result}, error message: {SQLite3.GetErrmsg(_Connection.Handle)}");
				}

				return SQLite3.Changes(_Connection.Handle) > 0;
			}
			finally
			{
				SQLite3.Finalize(statement);
			}
		}

		public string GetKey(Page page, OfflineCardId cardId)
		{
			// The generated select takes the card id as its only parameter and returns the key in
			// column 0.
			string sql = SQLScriptGenerator.Instance.GenerateKeySelectSql(page, null, null);

			sqlite3_stmt selectStatement = CreateStatement(page, sql);
			try
			{
				BindCardId(cardId, selectStatement, 1);

				SQLite3.Result result = SQLite3.Step(selectStatement);
				if (result == SQLite3.Result.Error)
				{
					throw SQLiteException.New(result,
						$"Failed select key, sql = {sql}, error = {result}, error message = {SQLite3.GetErrmsg(_Connection.Handle)}");
				}
				// No stored row for the card gives no key, as the change log's back-fill expects;
				// a finished statement has no column to read.
				if (result != SQLite3.Result.Row)
				{
					return null;
				}

				return SQLite3.ColumnString(selectStatement, 0);
			}
			finally
			{
				SQLite3.Finalize(selectStatement);
			}
		}

		/// <summary>
		/// Uses a cached statement per page and flag; Reset restarts it from the previous run
		/// before the card id is bound again.
		/// </summary>
		public Data GetCard(Page page, OfflineCardId cardId, bool notDeletedOnly)
		{
			sqlite3_stmt statement = GetDataItemSelectByCardIdStatement(page, notDeletedOnly);
			SQLite3.Reset(statement);
			BindCardId(cardId, statement, 1);
			return ReadDataItems(page, statement);
		}

		/// <summary>
		/// Collects rows until Step returns anything other than Row.
		/// </summary>
		private Data ReadDataItems(Page page, sqlite3_stmt selectStatement)
		{
			Data data = new Data();
			while (SQLite3.Step(selectStatement) == SQLite3.Result.Row)
			{
				data.AddItem(FillDataItem(page, selectStatement, null));
			}
			return data;
		}

		/// <summary>
		/// Only the first matching row is read: no row gives null, and an Error result throws with
		/// the connection's message.
		/// </summary>
		public OfflineCardId GetCardIdByKeys(Page page, DataItem dataItem, bool notDeletedOnly)
		{
			sqlite3_stmt statement = GetCardIdSelectKeysStatement(page, notDeletedOnly, dataItem);
			SQLite3.Reset(statement);
			BindDataItemKeys(page, dataItem, statement, 1);
			SQLite3.Result result = SQLite3.Step(statement);
			if (result == SQLite3.Result.Error)
			{
				throw SQLiteException.New(result, $"Failed to select cardId, error = {result}, error message = {SQLite3.GetErrmsg(_Connection.Handle)}");
			}
			if (result != SQLite3.Result.Row)
			{
				return null;
			}
			return new OfflineCardId(SQLite3.ColumnInt(statement, 0));
		}

		/// <summary>
		/// The card is read back with the not-deleted-only flag off.
		/// </summary>
		public Data CreateCard(Page page, OfflineCardId cardId, string key, IEnumerable<ChangeLogModifiedValue> modifications, ParentInfo parentInfo)
		{
			CreateCardWithoutReturn(page, cardId, key, modifications, parentInfo);
			return GetCard(page, cardId, false);
		}

		public void CreateCardWithoutReturn(Page page, OfflineCardId cardId, string key, IEnumerable<ChangeLogModifiedValue> modifications, ParentInfo parentInfo)
		{
			// A null card id makes the check look for any stored row with the same key values.
			CheckCardExisting(page, null, modifications);

			sqlite3_stmt statement = GetCardInsertStatement(page);
			SQLite3.Reset(statement);
			// The caller supplies the card id; a null key is stored as an empty string and fields
			// without a modification are bound as null values.
			BindModificationInsert(page, cardId, key, modifications, parentInfo, statement);
			SQLite3.Result result = SQLite3.Step(statement);
			if (result != SQLite3.Result.Done)
			{
				throw SQLiteException.New(result, $"Insert failed: {result}, error message: {SQLite3.GetErrmsg(_Connection.Handle)}");
			}
		}

		public void MarkCardForDelete(Page page, OfflineCardId cardId)
		{
			// The mark and unmark statements are cached separately per page, since the flag is
			// part of the statement id.
			sqlite3_stmt statement = GetUpdateMarkForDeleteByCardIdStatement(page, true);
			SQLite3.Reset(statement);
			BindCardId(cardId, statement, 1);
			SQLite3.Result result = SQLite3.Step(statement);
			if (result != SQLite3.Result.Done)
			{
				throw SQLiteException.New(result, $"Mark for delete failed: {result}, error message: {SQLite3.GetErrmsg(_Connection.Handle)}");
			}
		}

		public void UnmarkCardForDelete(Page page, OfflineCardId cardId)
		{
			sqlite3_stmt statement = GetUpdateMarkForDeleteByCardIdStatement(page, false);
			SQLite3.Reset(statement);
			BindCardId(cardId, statement, 1);
			SQLite3.Result result = SQLite3.Step(statement);
			if (result != SQLite3.Result.Done)
			{
				throw SQLiteException.New(result, $"Unmark for delete failed: {result}, error message: {SQLite3.GetErrmsg(_Connection.Handle)}");
			}
		}

		public void MarkAllForDelete(Page page)
		{
			sqlite3_stmt statement = GetUpdateMarkForDeleteAllStatement(page);
			SQLite3.Reset(statement);
			SQLite3.Result result = SQLite3.Step(statement);
			if (result != SQLite3.Result.Done)
			{
				throw SQLiteException.New(result, $"Mark all for delete failed: {result}, error message: {SQLite3.GetErrmsg(_Connection.Handle)}");
			}
		}

		/// <summary>
		/// Clears the delete mark on rows whose key values match the data item, using the same key
		/// binding as GetDataByKeys.
		/// </summary>
		public void UnmarkCardForDelete(Page page, DataItem dataItem)
		{
			sqlite3_stmt statement = GetUpdateUnmarkForDeleteByKeysStatement(page, dataItem);
			SQLite3.Reset(statement);
			BindDataItemKeys(page, dataItem, statement, 1);
			SQLite3.Result result = SQLite3.Step(statement);
			if (result != SQLite3.Result.Done)
			{
				throw SQLiteException.New(result, $"Unmark for delete failed: {result}, error message: {SQLite3.GetErrmsg(_Connection.Handle)}");
			}
		}

		public void DeleteCard(Page page, IList<FilterCriteria> keyFilters)
		{
			// Only key filters are used, so the predefined filter list passed to the SQL generator
			// is empty.
			sqlite3_stmt statement = CreateDeleteByKeysStatement(page, new FilterCriteria[0], keyFilters);
			try
			{
				BindDeletionKeys(page, keyFilters, statement);
				SQLite3.Result result = SQLite3.Step(statement);
				if (result != SQLite3.Result.Done)
				{
					throw SQLiteException.New(result, $"Deletion failed: {result}, error message: {SQLite3.GetErrmsg(_Connection.Handle)}");
				}
			}
			finally
			{
				SQLite3.Finalize(statement);
			}
		}

		public void DeleteCard(Page page, OfflineCardId cardId)
		{
			sqlite3_stmt statement = CreateDeleteByCardIdStatement(page);
			try
			{
				BindCardId(cardId, statement, 1);
				SQLite3.Result result = SQLite3.Step(statement);
				if (result != SQLite3.Result.Done)
				{
					throw SQLiteException.New(result, $"Deletion failed: {result}, error message: {SQLite3.GetErrmsg(_Connection.Handle)}");
				}
			}
			finally
			{
				SQLite3.Finalize(statement);
			}
		}

		/// <summary>
		/// Throws CardKeyConstraintException when any stored row already holds the key values this
		/// change would produce, and returns quietly when those values cannot all be determined.
		/// </summary>
		public void CheckCardExisting(Page page, OfflineCardId cardId, IEnumerable<ChangeLogModifiedValue> modifications)
		{
			Dictionary<string, string> originalValues = null;

			List<ChangeLogModifiedValue> modificationList = new List<ChangeLogModifiedValue>(modifications);
			foreach (var keyField in page.KeyFields)
			{
				// Each key field needs a value: a non-null new value from the modifications, or
				// else the value stored for the existing card.
				ChangeLogModifiedValue modification = modifications.FirstOrDefault(m => m.FieldName == keyField.Name);
				if (modification == null || modification.NewValue == null)
				{
					// A new card with a missing key value is not checked at all.
					if (cardId == null)
					{
						return;
					}
					if (originalValues == null)
					{
						// Stored keys are loaded at most once and only when a modification lacks a
						// key value.
						originalValues = GetKeys(page, cardId);
					}
					// A key stored as NULL has no entry in the map, which also ends the check.
					if (!originalValues.ContainsKey(keyField.Name))
					{
						return;
					}
					else
					{
						// Example: key fields A and B, a change setting only A to X on card 5
						// whose stored B is Y, gives the list A=X, B=Y.
						modificationList.Add(new ChangeLogModifiedValue()
						{
							FieldName = keyField.Name,
							NewValue = originalValues[keyField.Name],
						});
					}
				}
			}

			string sql;
			if (cardId == null)
			{
				sql = SQLScriptGenerator.Instance.GenerateCardExistingSql(page);
			}
			else
			{
				sql = SQLScriptGenerator.Instance.GenerateCardExistingSqlWithCardId(page);
			}

			sqlite3_stmt selectStatement = CreateStatement(page, sql);
			try
			{
				// The card id takes placeholder 1 when present; key values follow in page
				// key-field order, for example card 5 at 1, A at 2, B at 3.
				int nextColIndex = 1;
				if (cardId != null)
				{
					BindCardId(cardId, selectStatement, nextColIndex);
					nextColIndex++;
				}

				BindKeys(page, modificationList, selectStatement, nextColIndex);
				List<OfflineCardId> duplicates = null;
				SQLite3.Result result;
				// Column 0 of each returned row is read as the card id of a conflicting card.
				while ((result = SQLite3.Step(selectStatement)) == SQLite3.Result.Row)
				{
					if (duplicates == null)
					{
						duplicates = new List<OfflineCardId>();
					}
					duplicates.Add(new OfflineCardId(SQLite3.ColumnInt(selectStatement, 0)));
				}
				// Constraint and Done both end the scan; any collected row means a duplicate, and
				// the exception carries the page, the conflicting ids and every key and modified
				// value.
				if (result == SQLite3.Result.Constraint || result == SQLite3.Result.Done)
				{
					if (duplicates != null && duplicates.Count > 0)
					{
						throw new CardKeyConstraintException(page, duplicates, modificationList.ToDictionary(mv => mv.FieldName, mv => mv.NewValue));
					}
					return;
				}
				else if (result == SQLite3.Result.Error)
				{
					throw SQLiteException.New(result,
						$"Failed select rowsPage = {page.Name}, sql = {sql}, error = {result}, error message = {SQLite3.GetErrmsg(_Connection.Handle)}");
				}
				else
				{
					throw SQLiteException.New(result,
						$"Failed select rowsPage = {page.Name}, sql = {sql}, res = {result}");
				}
			}
			finally
			{
				SQLite3.Finalize(selectStatement);
			}
		}

		/// <summary>
		/// Requires the card row to exist; any result other than Row throws. Key columns are read
		/// from column 0 in page key-field order, and NULL columns are left out of the map.
		/// </summary>
		private Dictionary<string, string> GetKeys(Page page, OfflineCardId cardId)
		{
			Dictionary<string, string> keys = new Dictionary<string, string>();

			string sql = SQLScriptGenerator.Instance.GenerateKeysSelectSql(page);

			sqlite3_stmt selectStatement = CreateStatement(page, sql);
			try
			{
				BindCardId(cardId, selectStatement, 1);

				SQLite3.Result result = SQLite3.Step(selectStatement);
				if (result != SQLite3.Result.Row)
				{
					throw SQLiteException.New(result, $"Select failed: {result}");
				}

				int index = 0;
				foreach (var field in page.KeyFields)
				{
					string value = ReadDataItemString(field, selectStatement, index);
					if (value != null)
					{
						keys[field.Name] = value;
					}
					index++;
				}

				return keys;
			}
			finally
			{
				SQLite3.Finalize(selectStatement);
			}
		}

		/// <summary>
		/// A null key binds SQL NULL; any other string, including an empty one, binds as text.
		/// </summary>
		private void BindKey(string key, int colIndex, sqlite3_stmt statement)
		{
			if (key == null)
			{
				SQLite3.BindNull(statement, colIndex);
			}
			else
			{
				SQLite3.BindText(statement, colIndex, key, -1, new IntPtr(0));
			}
		}

		/// <summary>
		/// Bound as decimal text so the full ulong range survives; SQLite integers are signed
		/// 64-bit, and 18446744073709551615 would not fit one.
		/// </summary>
		private void BindRowVersion(ulong rowVersion, int colIndex, sqlite3_stmt statement)
		{
			SQLite3.BindText(statement, colIndex, rowVersion.ToString(), -1, new IntPtr(0));
		}

		/// <summary>
		/// Layout: card id 1, key 2, column fields from 3 in page order, parent slots after them.
		/// With fields Name, a non-column field and Qty: Name 3, Qty 4, parent 5 to 8.
		/// </summary>
		private void BindDataItemInsert(Page page, DataItem dataItem, ParentInfo parentInfo, OfflineCardId cardId, sqlite3_stmt insertStatement)
		{
			List<BindableValue> insertedValues = new List<BindableValue>();

			// When no id is given, one id per row is taken from the LastCardId counter.
			BindCardId(cardId ?? GetNextCardIds(page, true, 1), insertStatement, 1);
			BindKey(dataItem.Key, 2, insertStatement);
			for (int i = 0; i < page.Fields.Count; i++)
			{
				Field field = page.Fields[i];
				if (SQLScriptGeneratorBase.IsColumnField(field))
				{
					// Values are read by the field's position in page.Fields, so the data item
					// must hold one value per page field.
					insertedValues.Add(new BindableValue(field, FieldValueFactory.CreateWithRealValue(field, dataItem.Values[i])));
				}
			}
			BindFields(insertedValues, insertStatement, 3, BindFieldType.NoFiltering);
			BindParentRelation(parentInfo, insertStatement, 3 + insertedValues.Count);
		}

		private void BindModificationInsert(Page page, OfflineCardId cardId, string key, IEnumerable<ChangeLogModifiedValue> modifications, ParentInfo parentInfo, sqlite3_stmt insertStatement)
		{
			List<BindableValue> insertedValues = new List<BindableValue>();
			BindCardId(cardId, insertStatement, 1);
			BindKey(key ?? string.Empty, 2, insertStatement);
			for (int i = 0; i < page.Fields.Count; i++)
			{
				Field field = page.Fields[i];
				if (SQLScriptGeneratorBase.IsColumnField(field))
				{
					bool found = false;
					// The first modification with a matching field name wins, so later duplicates
					// for the same field are ignored.
					foreach (ChangeLogModifiedValue cv in modifications)
					{
						if (cv.FieldName == field.Name)
						{
							insertedValues.Add(new BindableValue(field, FieldValueFactory.CreateWithRealValue(field, cv.NewValue)));
							found = true;
							break;
						}
					}
					if (!found)
					{
						insertedValues.Add(new BindableValue(field, FieldValueFactory.CreateWithRealValue(field, null)));
					}
				}
			}
			BindFields(insertedValues, insertStatement, 3, BindFieldType.NoFiltering);
			BindParentRelation(parentInfo, insertStatement, 3 + insertedValues.Count);
		}

		private void BindDataItemUpdate(Page page, DataItem dataItem, sqlite3_stmt updateStatement)
		{
			// WHERE key values follow directly after the last SET placeholder.
			int lastPlaceholder = BindDataItemUpdateWithoutWhere(page, dataItem, updateStatement);

			BindDataItemKeys(page, dataItem, updateStatement, lastPlaceholder + 1);
		}
		private void BindDataItemUpdate(Page page, DataItem dataItem, OfflineCardId cardId, sqlite3_stmt updateStatement)
		{
			int lastPlaceholder = BindDataItemUpdateWithoutWhere(page, dataItem, updateStatement);

			BindCardId(cardId, updateStatement, lastPlaceholder + 1);
		}

		/// <summary>
		/// Key at 1, column fields from 2; with three column fields they take 2 to 4 and the method
		/// returns 4, so the WHERE values start at 5.
		/// </summary>
		private int BindDataItemUpdateWithoutWhere(Page page, DataItem dataItem, sqlite3_stmt updateStatement)
		{
			List<BindableValue> updatedValues = new List<BindableValue>();
			SQLite3.BindText(updateStatement, 1, dataItem.Key, -1, new IntPtr(0));
			for (int i = 0; i < page.Fields.Count; i++)
			{
				Field field = page.Fields[i];
				if (SQLScriptGeneratorBase.IsColumnField(field))
				{
					updatedValues.Add(new BindableValue(field, FieldValueFactory.CreateWithRealValue(field, dataItem.Values[i])));
				}
			}
			BindFields(updatedValues, updateStatement, 2, BindFieldType.NoFiltering);
			int lastPlaceholder = 1 + updatedValues.Count;
			return lastPlaceholder;
		}

		private void BindDataItemSelectByFilter(Page page, IList<FilterCriteria> predefinedFilters, IList<FilterCriteria> configuredFilters,
			sqlite3_stmt selectStatement, int startColIndex)
		{
			// With no filters at all nothing is bound, which matches SQL generated without filter
			// placeholders.
			if (predefinedFilters == null && configuredFilters == null)
			{
				return;
			}

			List<BindableValue> filterValues;
			var helper = new CardDbManagerHelper();
			// The helper flattens both filter lists into values in placeholder order; Filtering
			// mode lets the formatters produce filter forms of text, code and option values.
			helper.CollectFilterValues(page, predefinedFilters, configuredFilters, out filterValues);

			BindFields(filterValues, selectStatement, startColIndex, BindFieldType.Filtering);
		}

		private void BindDataItemSelectByFilter(Page page, IList<FilterCriteria> predefinedFilters, sqlite3_stmt selectStatement, int startColIndex)
		{
			if (predefinedFilters == null)
			{
				return;
			}

			List<BindableValue> filterValues;
			var helper = new CardDbManagerHelper();
			helper.CollectFilterValues(page, predefinedFilters, null, out filterValues);

			BindFields(filterValues, selectStatement, startColIndex, BindFieldType.Filtering);
		}

		/// <summary>
		/// Collects every key field in page field order; KeysFiltering mode lets null text and code
		/// keys skip their placeholder.
		/// </summary>
		private void BindDataItemKeys(Page page, DataItem dataItem, sqlite3_stmt statement, int startColIndex)
		{
			List<BindableValue> updatedValues = new List<BindableValue>();
			for (int i = 0; i < page.Fields.Count; i++)
			{
				Field field = page.Fields[i];
				if (field.IsKeyField)
				{
					updatedValues.Add(new BindableValue(field, FieldValueFactory.CreateWithRealValue(field, dataItem.Values[i])));
				}
			}
			BindFields(updatedValues, statement, startColIndex, BindFieldType.KeysFiltering);
		}

		private void BindKeys(Page page, IEnumerable<ChangeLogModifiedValue> modifications, sqlite3_stmt statement, int startColIndex)
		{
			int index = 0;
			foreach (var kf in page.KeyFields)
			{
				// First throws when a key field has no entry; CheckCardExisting calls this only
				// after giving every key field an entry.
				ChangeLogModifiedValue thisModification = modifications.First(mod => mod.FieldName == kf.Name);
				if (BindField(new BindableValue(kf, FieldValueFactory.CreateWithRealValue(kf, thisModification.NewValue)),
					statement, startColIndex + index, BindFieldType.NoFiltering))
				{
					index++;
				}
			}
		}

		private void BindDeletionKeys(Page page, IList<FilterCriteria> keyFilters, sqlite3_stmt statement)
		{
			List<BindableValue> bindableValues;
			CardDbManagerHelper.CollectDeletionKeysForBinding(page, keyFilters, out bindableValues);
			BindFields(bindableValues, statement, 1, BindFieldType.NoFiltering);
		}

		/// <summary>
		/// Card ids bind as integers; a null id cannot be bound, so callers must pass one.
		/// </summary>
		private void BindCardId(OfflineCardId cardId, sqlite3_stmt statement, int colIndex)
		{
			SQLite3.BindInt(statement, colIndex, cardId.Value);
		}

		/// <summary>
		/// Modifications bind in the caller's order, skipping non-column fields; the return value
		/// is the last placeholder used, start + count - 1, so zero values return start - 1.
		/// </summary>
		private int BindUpdateModifications(Page page, IEnumerable<ChangeLogModifiedValue> modifications, sqlite3_stmt updateStatement, int startColIndex)
		{
			List<BindableValue> updatedValues = new List<BindableValue>();
			foreach (ChangeLogModifiedValue cv in modifications)
			{
				Field field = page.GetFieldByName(cv.FieldName);
				if (SQLScriptGeneratorBase.IsColumnField(field))
				{
					updatedValues.Add(new BindableValue(field, FieldValueFactory.CreateWithRealValue(field, cv.NewValue)));
				}
			}
			BindFields(updatedValues, updateStatement, startColIndex, BindFieldType.NoFiltering);
			// Example: start 3 with two column values binds 3 and 4 and returns 4.
			return startColIndex + updatedValues.Count - 1;
		}

		private void BindUpdateKeys(Page page, OfflineCardId cardId, string key, ulong? rowVersion, IList<FilterCriteria> keyCriterias, sqlite3_stmt updateStatement)
		{
			BindKey(key, 1, updateStatement);
			int nextColIndex = 2;
			if (rowVersion.HasValue)
			{
				BindRowVersion(rowVersion.Value, nextColIndex, updateStatement);
				nextColIndex++;
			}

			List<BindableValue> fieldvalues = new List<BindableValue>();
			foreach (FilterCriteria f in keyCriterias)
			{
				// The page's own field definition is looked up by name, so binding uses that
				// field's type.
				Field field = page.GetFieldByName(f.Field.Name);
				fieldvalues.Add(new BindableValue(field, f));
			}

			BindFields(fieldvalues, updateStatement, nextColIndex, BindFieldType.NoFiltering);
			BindCardId(cardId, updateStatement, nextColIndex + fieldvalues.Count);
		}

		private void BindKeys(Page page, IList<FilterCriteria> keyCriterias, sqlite3_stmt statement)
		{
			List<BindableValue> fieldvalues = new List<BindableValue>();
			foreach (FilterCriteria f in keyCriterias)
			{
				Field field = page.GetFieldByName(f.Field.Name);
				fieldvalues.Add(new BindableValue(field, f));
			}
			BindFields(fieldvalues, statement, 1, BindFieldType.KeysFiltering);
		}

		/// <summary>
		/// Placeholder numbers advance only when BindField binds something, so the SQL must have
		/// been generated with the same skip rule.
		/// </summary>
		private void BindFields(IList<BindableValue> values, sqlite3_stmt statement, int startColIndex, BindFieldType type)
		{
			int nextColIndex = startColIndex;
			for (int i = 0; i < values.Count; i++)
			{
				if (BindField(values[i], statement, nextColIndex, type))
				{
					nextColIndex++;
				}
			}
		}

		/// <summary>
		/// Returns whether a placeholder was used; a non-null value of a type none of the branches
		/// handles binds nothing and returns false.
		/// </summary>
		private bool BindField(BindableValue bindableValue, sqlite3_stmt statement, int colIndex, BindFieldType type)
		{
			if (bindableValue.Value.IsNull)
			{
				// We use this for card insert, card update and deletion
				// - for key field values (filter case or if not null value is provided) we need an exact match, so we use = at sql
				// - for not key fields we can set the column value null for insert or update if value is provided null (unnecessary for deletion)
				// - for non key values when filter is provided null (or no filter provided), we need to accept every value if the
				//   stored value is null, or if it is not null, so we can't use "=" especially in that case
				// In these cases (INSERT, UPDATE, DELETE for non-key fields) the SQL script doesn't contain any reference to these fields, so binding is also irrelevant.
				// For filters (selection by filter), check method "GenerateSqlForNullOrEmptyFilter" in ExpressionParser
				if (type == BindFieldType.KeysFiltering)
				{
					// In KeysFiltering mode a null text or code key binds nothing and takes no
					// placeholder; null values of other types bind SQL NULL.
					if (bindableValue.Field.IsText || bindableValue.Field.IsCode)
					{
						return false;
					}
				}
				RunBindingWithCheck(() => SQLite3.BindNull(statement, colIndex));
				return true;
			}

			// Only Filtering mode asks the option, text and code formatters for their filter
			// forms.
			bool forFiltering = type == BindFieldType.Filtering;
			if (bindableValue.Field.IsOption)
			{
				RunBindingWithCheck(() => SQLite3.BindText(statement, colIndex, DbValueFormatter.OptionFieldValueToDbString(bindableValue.Value, forFiltering), -1, new IntPtr(0)));
				return true;
			}
			if (bindableValue.Field.IsBoolean)
			{
				RunBindingWithCheck(() => SQLite3.BindInt(statement, colIndex, DbValueFormatter.BooleanFieldValueToDbInt(bindableValue.Value)));
				return true;
			}
			if (bindableValue.Field.IsDate)
			{
				string dateTimeFormatted = DbValueFormatter.DateFieldValueToDbString(bindableValue.Value);
				RunBindingWithCheck(() => SQLite3.BindText(statement, colIndex, dateTimeFormatted, -1, new IntPtr(0)));
				return true;
			}
			if (bindableValue.Field.IsDateTime)
			{
				string dateTimeFormatted = DbValueFormatter.DateTimeFieldValueToDbString(bindableValue.Value);
				RunBindingWithCheck(() => SQLite3.BindText(statement, colIndex, dateTimeFormatted, -1, new IntPtr(0)));
				return true;
			}
			if (bindableValue.Field.IsTime)
			{
				string dateTimeFormatted = DbValueFormatter.TimeFieldValueToDbString(bindableValue.Value);
				RunBindingWithCheck(() => SQLite3.BindText(statement, colIndex, dateTimeFormatted, -1, new IntPtr(0)));
				return true;
			}
			if (bindableValue.Field.IsInteger)
			{
				RunBindingWithCheck(() => SQLite3.BindInt(statement, colIndex, DbValueFormatter.IntFieldValueToDbInt(bindableValue.Value)));
				return true;
			}
			if (bindableValue.Field.IsDecimal)
			{
				RunBindingWithCheck(() => SQLite3.BindDouble(statement, colIndex, DbValueFormatter.DecimalFieldValueToDbDouble(bindableValue.Value)));
				return true;
			}
			if (bindableValue.Field.IsText)
			{
				// Text and code values get prefixes from the search type before binding; how they
				// change the value is up to CardDbManagerHelper.
				string text = CardDbManagerHelper.AddTextFilterPrefixesToCriteria(DbValueFormatter.TextFieldValueToDbString(bindableValue.Value, forFiltering), bindableValue.SearchType);
				RunBindingWithCheck(() => SQLite3.BindText(statement, colIndex, text, -1, new IntPtr(0)));
				return true;
			}
			if (bindableValue.Field.IsCode)
			{
				string code = CardDbManagerHelper.AddTextFilterPrefixesToCriteria(DbValueFormatter.CodeFieldValueToDbString(bindableValue.Value, forFiltering), bindableValue.SearchType);
				RunBindingWithCheck(() => SQLite3.BindText(statement, colIndex, code, -1, new IntPtr(0)));
				return true;
			}

			return false;
		}

		/// <summary>
		/// SQLite bind calls return 0 on success; any other result code becomes an exception that
		/// shows the code.
		/// </summary>
		private static void RunBindingWithCheck(Func<int> bindFunction)
		{
			int result = bindFunction();
			if (result != 0)
			{
				throw new Exception($"Sqlite Binding problem = {result})");
			}
		}

		/// <summary>
		/// Always fills four slots (page name, card id, field name, relation number), binding NULL
		/// for each when there is no parent, so the statement layout is the same either way.
		/// </summary>
		private void BindParentRelation(ParentInfo parentInfo, sqlite3_stmt statement, int startColIndex)
		{
			if (parentInfo == null)
			{
				SQLite3.BindNull(statement, startColIndex);
				SQLite3.BindNull(statement, startColIndex + 1);
				SQLite3.BindNull(statement, startColIndex + 2);
				SQLite3.BindNull(statement, startColIndex + 3);
				return;
			}

			// A parent whose unified id has no card id throws before anything is bound.
			if (parentInfo.UnifiedCardId.CardId == null)
			{
				throw new Exception($"ParentInfo used without CardId - {parentInfo.UnifiedCardId} - Field: {parentInfo.FieldName} - RelationNo: {parentInfo.RelationNo}");
			}

			SQLite3.BindText(statement, startColIndex, parentInfo.UnifiedCardId.PageName, -1, new IntPtr(0));
			SQLite3.BindInt(statement, startColIndex + 1, parentInfo.UnifiedCardId.CardId.Value);
			SQLite3.BindText(statement, startColIndex + 2, parentInfo.FieldName, -1, new IntPtr(0));
			SQLite3.BindInt(statement, startColIndex + 3, parentInfo.RelationNo);
		}

		private DataItem FillDataItem(Page page, sqlite3_stmt selectStatement, IList<Field> fieldsNeeded)
		{
			// Column 0 is the card id and column 1 the key; field columns start at 2.
			OfflineCardId cardId = new OfflineCardId(SQLite3.ColumnInt(selectStatement, 0));
			DataItem dataItem = new DataItem(SQLite3.ColumnString(selectStatement, 1), page.Fields.Count, cardId);

			int index = 2;
			foreach (Field field in page.Fields)
			{
				if (!SQLScriptGeneratorBase.IsColumnField(field))
				{
					continue;
				}
				// When only some fields were selected, the column index advances only for those,
				// and each value is stored at its field's Index; fields not selected keep the data
				// item's initial value.
				if (fieldsNeeded == null || fieldsNeeded.Any(f => f.Name == field.Name))
				{
					dataItem.Values[field.Index] = ReadDataItemString(field, selectStatement, index);
					index++;
				}
			}

			return dataItem;
		}

		private string ReadDataItemString(Field field, sqlite3_stmt selectStatement, int index)
		{
			// NULL columns come back as null for any field type.
			if (SQLite3.ColumnType(selectStatement, index) == SQLite3.ColType.Null)
			{
				return null;
			}
			if (field.IsOption)
			{
				return DbValueFormatter.DbOptionStringToRealValue(SQLite3.ColumnString(selectStatement, index));
			}
			if (field.IsBoolean)
			{
				return DbValueFormatter.DbBoolToRealValue(SQLite3.ColumnInt(selectStatement, index));
			}
			if (field.IsDate)
			{
				return DbValueFormatter.DbDateToRealValue(SQLite3.ColumnString(selectStatement, index));
			}
			if (field.IsTime)
			{
				return DbValueFormatter.DbTimeToRealValue(SQLite3.ColumnString(selectStatement, index));
			}
			if (field.IsDateTime)
			{
				return DbValueFormatter.DbDateTimeToRealValue(SQLite3.ColumnString(selectStatement, index));
			}
			if (field.IsInteger)
			{
				return DbValueFormatter.DbIntegerToRealValue(SQLite3.ColumnInt(selectStatement, index));
			}
			if (field.IsDecimal)
			{
				return DbValueFormatter.DbDoubleToDecimalRealValue(SQLite3.ColumnDouble(selectStatement, index));
			}
			if (field.IsText)
			{
				return DbValueFormatter.DbTextToRealValue(SQLite3.ColumnString(selectStatement, index));
			}
			if (field.IsCode)
			{
				return DbValueFormatter.DbCodeToRealValue(SQLite3.ColumnString(selectStatement, index));
			}
			// A field type none of the branches handles reads as an empty string.
			return string.Empty;
		}

		/// <summary>
		/// SQL is generated and prepared only on a cache miss, so the statement id must cover
		/// everything that changes the SQL, such as page, flags and data-item key shape. Cached
		/// statements must be reset before each use.
		/// </summary>
		private sqlite3_stmt GetStatement(Func<string> getSqlCallback, string statementId)
		{
			if (_StatementsByPageName.ContainsKey(statementId))
			{
				return _StatementsByPageName[statementId];
			}
			string sql = getSqlCallback();
			sqlite3_stmt statement = SQLite3.Prepare2(_Connection.Handle, sql);
			_StatementsByPageName[statementId] = statement;
			return statement;
		}

		private sqlite3_stmt GetCardInsertStatement(Page page)
		{
			return GetStatement(() => SQLScriptGenerator.GenerateCardInsertSql(page), CardDbManagerHelper.GetStatementIdByPage("DataItemInsert_{0}", page));
		}

		private sqlite3_stmt GetCardUpdateStatement(Page page, DataItem dataItem, bool notDeletedOnly)
		{
			// The id includes the page name, the flag and details taken from the data item, so
			// data items that lead to different update SQL get separate statements.
			return GetStatement(() => SQLScriptGenerator.Instance.GenerateCardUpdateSql(page, dataItem, notDeletedOnly),
				CardDbManagerHelper.GetStatementIdByPageAndDataItem($"DataItemUpdate_{page.Name}_{notDeletedOnly}", page, dataItem));
		}

		private sqlite3_stmt GetCardUpdateByCardIdStatement(Page page)
		{
			return GetStatement(() => SQLScriptGenerator.Instance.GenerateCardUpdateByCardIdSql(page), CardDbManagerHelper.GetStatementIdByPage("DataItemUpdateByCardId_{0}", page));
		}

		private sqlite3_stmt CreateDeleteByKeysStatement(Page page, IList<FilterCriteria> predefinedFilters, IList<FilterCriteria> configuredFilters)
		{
			return CreateStatement(page, SQLScriptGenerator.Instance.GenerateDeleteByKeysSql(page, predefinedFilters, configuredFilters));
		}

		private sqlite3_stmt CreateDeleteByCardIdStatement(Page page)
		{
			return CreateStatement(page, SQLScriptGenerator.Instance.GenerateDeleteByCardIdSql(page));
		}

		private sqlite3_stmt CreateDataItemSelectByFilterStatement(Page page, IList<FilterCriteria> predefinedFilters, IList<FilterCriteria> configuredFilters, IList<Field> fieldsNeeded, int limit,
			string orderByClause, bool onlineOnly)
		{
			string sql = SQLScriptGenerator.Instance.GenerateSelectByFilterSql(page, predefinedFilters, configuredFilters, fieldsNeeded, limit,
				orderByClause, onlineOnly);
			return CreateStatement(page, sql);
		}

		private sqlite3_stmt CreateDataItemSelectByFilterAndParentStatement(Page page, IList<FilterCriteria> predefinedFilters, IList<FilterCriteria> configuredFilters, int limit, string orderByClause, bool onlineOnly)
		{
			string sql = SQLScriptGenerator.Instance.GenerateSelectByFilterAndParentSql(page, predefinedFilters, configuredFilters, limit, orderByClause, onlineOnly);
			return CreateStatement(page, sql);
		}

		private sqlite3_stmt CreateDataItemSelectByMinCardIdStatement(Page page, int limit)
		{
			string sql = SQLScriptGenerator.Instance.GenerateSelectByMinCardIdSql(page, limit);
			return CreateStatement(page, sql);
		}

		private sqlite3_stmt CreateDataItemSelectByKeysStatement(Page page, DataItem dataItem)
		{
			string sql = SQLScriptGenerator.Instance.GenerateSelectByKeysSql(page, dataItem);
			return CreateStatement(page, sql);
		}

		private sqlite3_stmt GetDataItemSelectByCardIdStatement(Page page, bool notDeletedOnly)
		{
			return GetStatement(() => SQLScriptGenerator.Instance.GenerateSelectByCardId(page, notDeletedOnly), $"DataItemSelectCardId_{page.Name}_{notDeletedOnly}");
		}

		private sqlite3_stmt CreateDataItemSelectMarkedForDeleteStatement(Page page)
		{
			string sql = SQLScriptGenerator.Instance.GenerateSelectMarkedForDelete(page);
			return CreateStatement(page, sql);
		}

		private sqlite3_stmt GetCardIdSelectKeysStatement(Page page, bool notDeletedOnly, DataItem dataItem)
		{
			return GetStatement(() => SQLScriptGenerator.Instance.GenerateCardIdSelectSql(page, notDeletedOnly, dataItem),
				CardDbManagerHelper.GetStatementIdByDataItem($"CardIdSelectKeys_{page.Name}_{notDeletedOnly}", page, dataItem));
		}

		private sqlite3_stmt GetUpdateMarkForDeleteByCardIdStatement(Page page, bool markDeleted)
		{
			return GetStatement(() => SQLScriptGenerator.Instance.GenerateUpdateMarkForDeleteByCardIdSql(page, markDeleted),
				CardDbManagerHelper.GetStatementIdByPage("CardpdateMarkForDeleteByCardId_{0}_" + markDeleted.ToString(), page));
		}

		private sqlite3_stmt GetUpdateMarkForDeleteAllStatement(Page page)
		{
			return GetStatement(() => SQLScriptGenerator.Instance.GenerateUpdateMarkForDeleteAllSql(page), CardDbManagerHelper.GetStatementIdByPage("CardUpdateMarkForDeleteAllId_{0}", page));
		}

		private sqlite3_stmt GetUpdateUnmarkForDeleteByKeysStatement(Page page, DataItem dataItem)
		{
			return GetStatement(() => SQLScriptGenerator.Instance.GenerateUpdateUnmarkForDeleteByKeysSql(page, dataItem),
				CardDbManagerHelper.GetStatementIdByPageAndDataItem("CardUpdateUnmarkForDeleteKeys_{0}", page, dataItem));
		}

		private sqlite3_stmt CreateCardUpdateStatement(Page page, IEnumerable<ChangeLogModifiedValue> modifications, bool updateKey, bool isRowVersionUpdateNeeded)
		{
			return CreateStatement(page, SQLScriptGenerator.Instance.GenerateCardUpdateSql(
					page, CardDbManagerHelper.ConvertModificationsToFieldAndValue(page, modifications), updateKey, isRowVersionUpdateNeeded));
		}

		private sqlite3_stmt CreateCardKeysUpdateStatement(Page page, bool isRowVersionUpdateNeededed)
		{
			return CreateStatement(page, SQLScriptGenerator.Instance.GenerateUpdateSqlForKeys(page, isRowVersionUpdateNeededed));
		}

		private sqlite3_stmt CreateCardKeyAndRowVersionUpdateStatement(Page page, bool isRowVersionUpdateNeeded)
		{
			return CreateStatement(page, SQLScriptGenerator.GenerateUpdateSqlForKeyAndRowVersion(page, isRowVersionUpdateNeeded));
		}

		private sqlite3_stmt CreateCardKeyAndRowVersionUpdateStatementByPageAndCardId(Page page, bool isRowVersionUpdateNeededed)
		{
			return CreateStatement(page, SQLScriptGenerator.GenerateUpdateSqlForKeyAndRowVersionByPageAndCardId(page, isRowVersionUpdateNeededed));
		}

		/// <summary>
		/// Uncached; the caller owns the statement and finalizes it in a finally block.
		/// </summary>
		private sqlite3_stmt CreateStatement(Page page, string sql)
		{
			sqlite3_stmt statement = SQLite3.Prepare2(_Connection.Handle, sql);
			return statement;
		}

		public void DeleteAll(Page page)
		{
			_DbHelper.DeleteDataFromTable(page.Name);
		}

		public void DeleteMarked(Page page)
		{
			string sql = SQLScriptGenerator.Instance.GenerateDeleteByMarkingSql(page);
			_DbHelper.RunSql(sql);
		}

		public bool IsEmpty(Page page)
		{
			return _DbHelper.IsTableEmpty(page.Name);
		}

		public OfflineCardId GetNextCardIds(Page page, bool fillIfDoesNotExist, int countOfIds)
		{
			// The page name is the row key in LastCardId; a null result from the helper stays
			// null.
			int? cardIdOrNull = _LastCardIdHelper.GetNextIds("LastCardId", page.Name, fillIfDoesNotExist, countOfIds);
			return cardIdOrNull != null ? new OfflineCardId(cardIdOrNull.Value) : null;
		}

		public IDictionary<string, OfflineCardId> GetLastCardIds()
		{
			// A missing LastCardId table gives an empty map instead of an error.
			if (!_DbHelper.CheckTableExists("LastCardId"))
			{
				return new Dictionary<string, OfflineCardId>();
			}
			return _DbHelper.GetLastIds("LastCardId").ToDictionary(li => li.Key, li => new OfflineCardId(li.Value));
		}

		public OfflineCardId GetLastCardId(Page page)
		{
			int? value = _DbHelper.GetLastId("LastCardId", page.Name);
			return value != null ? new OfflineCardId(value.Value) : null;
		}

		public void ResetLastCardIds(IDictionary<string, OfflineCardId> lastCardIds)
		{
			// Each id is unwrapped to its int value, so the map must not hold null ids.
			_DbHelper.ResetLastIds("LastCardId", lastCardIds.ToDictionary(lci => lci.Key, lci => lci.Value.Value));
		}

		public void SetLastCardId(Page page, OfflineCardId cardId)
		{
			_DbHelper.SetLastId("LastCardId", page.Name, cardId.Value);
		}

		/// <summary>
		/// The LastCardId row is set to the new id before the card's rows are rewritten from the
		/// current id to the new one by generated SQL.
		/// </summary>
		public void ReplaceCardIdWithNew(Page page, OfflineCardId currentCardId, OfflineCardId newCardId)
		{
			_DbHelper.SetLastId("LastCardId", page.Name, newCardId.Value);
			string replaceCardIdSql = SQLScriptGenerator.Instance.GenerateUpdateCardIdSql(page, currentCardId, newCardId);
			_DbHelper.RunSql(replaceCardIdSql);
		}

		/// <summary>
		/// Explicit implementations are callable only through ILastCardDbManager, which is how
		/// _LastCardIdHelper reaches the generic last-id storage.
		/// </summary>
		int? ILastCardDbManager.GetLastId(string tableName, string key)
		{
			return _DbHelper.GetLastId(tableName, key);
		}

		void ILastCardDbManager.SetLastId(string tableName, string key, int nextId)
		{
			_DbHelper.SetLastId(tableName, key, nextId);
		}

		void ILastCardDbManager.InsertLastId(string tableName, string key, int id)
		{
			_DbHelper.InsertLastId(tableName, key, id);
		}

		protected override void Dispose(bool disposing)
		{
			// Use this just to finalize statements, the base will call closing the DB connection
			foreach (var statement in _StatementsByPageName.Values.ToArray())
			{
				SQLite3.Finalize(statement);
			}
			// Cached statements are finalized first; then the helper that shares the connection is
			// disposed, and the base class runs last.
			_DbHelper.Dispose();
			base.Dispose(disposing);
		}
	}
}

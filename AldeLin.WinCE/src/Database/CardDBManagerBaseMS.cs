using System;
using System.Collections.Generic;
using System.Linq;
using AldeLin.Card;
using AldeLin.Card.FieldValues;
using AldeLin.Model;
using AldeLin.Model.Configuration;
using AldeLin.Offline;
using AldeLin.Utils;

namespace AldeLin.Database
{
	/// <summary>
	/// Database manager class. It is able to create tables and items primarly. 
	/// </summary>
	internal abstract class CardDBManagerBaseMS : DBManagerBaseMS, ICardDBManager<ISQLTransaction>, ILastCardDbManager
	{
		/// <summary>
		/// Helper class for table operations and card ids.
		/// </summary>
		private readonly LastCardIdHelper _LastCardIdHelper;

		/// <summary>
		/// The database helper that GetNextCardIds hands the id counter's reads and writes to: its
		/// connection and its transaction.
		/// </summary>
		private DatabaseHelperMS _LastCardIdDbHelper;

		/// <summary>
		/// Inserts the specified data into the table of the specified page.
		/// </summary>
		/// <param name="page"></param>
		/// <param name="data"></param>
		/// <param name="chunkCardIdCreation"></param>
		public abstract void InsertData(Page page, Data data, bool chunkCardIdCreation);

		#region .ctr

		/// <summary>
		/// Create a CardDBManagerBaseMS instance. 
		/// </summary>
		/// <param name="connection">The source connection for the created commands of the instance.</param>
		/// <param name="nextIdConnection">An variable indicating whether to create the commands with the connection specified. This parameter is required for implicite wrapping transaction operations.</param>
		/// <param name="connectionOwned">An boolean variable indicating whether to dispose the connection object when the instance is disposed.</param>
		/// <param name="aldeLinInstanceId"></param>
		/// <param name="dbTypePostFix"></param>
		public CardDBManagerBaseMS(ISQLConnection connection, ISQLConnection nextIdConnection, bool connectionOwned, string aldeLinInstanceId, string dbTypePostFix)
			: base(connection, nextIdConnection, connectionOwned, aldeLinInstanceId, DatabaseFileType.Config, dbTypePostFix)
		{
			// The helper gets this instance so id counters are read and written through the
			// LastCardId methods of this class.
			_LastCardIdHelper = new LastCardIdHelper(this);
		}

		#endregion .ctr

		/// <summary>
		/// Ritorna la lista dei nomi delle tabelle del database da considerare nell'elaborazione delle modifiche.
		/// </summary>
		/// <returns>Lista dei nomi di tabella</returns>
		public IList<string> GetTableNames()
		{
			// No tables take part in change processing, so the list is always empty.
			return new string[0];
		}

		/// <summary>
		/// Return the name of the table created according to the specified page.
		/// </summary>
		/// <param name="page"></param>
		/// <param name="dbTypePostFix"></param>
		/// <returns></returns>
		public string GetPageTableName(Page page, string dbTypePostFix)
		{
			return BuildTableName(page.Name, dbTypePostFix);
		}

		/// <summary>
		/// Returns the name of LastCardId table that is created.
		/// </summary>
		/// <returns></returns>
		public string GetLastCardIdTableName(string dbTypePostFix)
		{
			return BuildTableName("LastCardId", dbTypePostFix);
		}

		#region Table

		/// <summary>
		/// Create a table according to the specified specification.
		/// </summary>
		/// <param name="page"></param>
		/// <returns></returns>
		public string CreateTable(Page page)
		{
			var dbHelper = CreateDatabaseHelper(_Connection);

			// build the table name first according to the page type
			var tableName = GetPageTableName(page, _DbTypePostFix);

			// check whether the table exists
			if (dbHelper.CheckTableExists(tableName))
			{
				// the table exists. create none.
				return null;
			}

			// generate the sql for create table
			var sql = SQLScriptGenerator.Instance.GenerateCardCreateTableScript(page, _AldeLinInstanceId, _DbTypePostFix);

			// run the sql
			dbHelper.RunSql(sql);

			return tableName;
		}

		/// <summary>
		/// RemoveAutoIncrementColumn.
		/// </summary>
		/// <param name="page"></param>
		public void RemoveAutoIncrementColumn(Page page)
		{
		}

		/// <summary>
		/// SetNullValuesToEmpty.
		/// </summary>
		/// <param name="page"></param>
		/// <param name="field"></param>
		public void SetNullValuesToEmpty(Page page, Field field)
		{
			var dbHelper = CreateDatabaseHelper(_Connection);

			dbHelper.RunSql(SQLScriptGenerator.Instance.GenerateUpdateSqlForNullValues(page, field, _AldeLinInstanceId, _DbTypePostFix));
		}

		/// <summary>
		/// Adds a non-unique index on Key and Rein fields.
		/// </summary>
		/// <param name="page"></param>
		public void AddIndexToTable(Page page)
		{
			var dbHelper = CreateDatabaseHelper(_Connection);

			var sql = SQLScriptGenerator.Instance.GenerateCardTableIndexScript(page, _AldeLinInstanceId, _DbTypePostFix);
			dbHelper.RunSql(sql);
		}

		#endregion Table

		#region LastCardIdTable

		/// <summary>
		/// Creates the table for the last card ids_ stored. 
		/// Stores the last generated number for Card Id column for any page.
		/// </summary>
		/// <returns></returns>
		public string CreateLastCardIdTable()
		{
			var dbHelper = CreateDatabaseHelper(_Connection);

			// build the table name
			var tableName = BuildTableName("LastCardId");

			// check whether the table exists
			if (!dbHelper.CheckTableExists(tableName))
			{
				// not existing, create the table
				dbHelper.RunSql(
					string.Format(
						"CREATE TABLE {0} " +
						"(" +
						"Name NVARCHAR(75) PRIMARY KEY," +
						"Id INT DEFAULT 0" +
						");", tableName));
			}

			return tableName;
		}

		/// <summary>
		/// Initializes the LastCardId value to be the maximum current ID in the database for the given page.
		/// </summary>
		public void FillLastCardId(Page page)
		{
			var dbHelper = CreateDatabaseHelper(_Connection);

			// We are relying on the behavior of GetNextCardIds to fill the table if it is not already filled.
			// We therefore don't want to fill from the max id, so check if it already exists.
			// If not, run the fill query.
			var cardId = GetNextCardIds(page, false, 1);
			// A null id means the page has no row in the LastCardId table yet; only then is it
			// seeded with the page's current maximum CardId, or 0 for an empty table.
			if (cardId == null)
			{
				var lastIdTable = BuildTableName("LastCardId");
				dbHelper.RunSql(
					string.Format("INSERT INTO {0} (Id, Name) SELECT ISNULL(MAX({1}), 0), '{2}' FROM {3}",
						lastIdTable,
						"CardId",
						page.Name == null ? null : page.Name.Replace("'", "''"),
						BuildTableName(page.Name)));
			}
		}

		#endregion LastCardIdTable

		#region Insertion

		/// <summary>
		/// Insert a DataItem into the specified table. If CardId is not provided,
		/// an unique CardId is generated per page and sets so that it can not be
		/// repeadted.
		/// </summary>
		/// <param name="page"></param>
		/// <param name="dataItem"></param>
		/// <param name="cardId"></param>
		public void InsertDataItem(Page page, DataItem dataItem, OfflineCardId cardId)
		{
			var sql = SQLScriptGenerator.Instance.GenerateCardInsertScript(page, _AldeLinInstanceId, _DbTypePostFix);
			using (var cmd = GetCommand(sql))
			{
				// bind valid card id or if (cardId == null) get the next valid free card id for the next item the this page
				BindCardId(cardId ?? GetNextCardIds(page, true, 1), cmd);

				// bind values for insert
				BindDataItemInsert(dataItem, page, cmd);

				// excecute
				cmd.ExecuteNonQuery();
			}
		}

		private static void BindDataItemInsert(DataItem dataItem, Page page, ISQLCommand cmd)
		{
			// Adding Key first
			BindKey(dataItem.Key, cmd);

			// Adding rest of the fields
			for (int i = 0; i < page.Fields.Count; i++)
			{
				Field field = page.Fields[i];
				if (SQLScriptGeneratorBase.IsColumnField(field))
				{
					BindField(new BindableValue(field, FieldValueFactory.CreateWithRealValue(field, dataItem.Values[i])), cmd, BindFieldType.NoFiltering);
				}
			}

			// Adding ParentInfo
			BindParentRelation(null, cmd);
		}

		#endregion Insertion

		#region Update

		/// <summary>
		/// Updates the values of a record in the database.<p/>
		/// Returns an updated dataItem with all fields!
		/// </summary>
		/// <param name="page"></param>
		/// <param name="dataItem"></param>
		/// <param name="notDeletedOnly"></param>
		/// <returns></returns>
		public bool UpdateDataItem(Page page, DataItem dataItem, bool notDeletedOnly)
		{
			// Generating sql statement
			var sql = SQLScriptGenerator.Instance.GenerateCardUpdateScript(page, _AldeLinInstanceId, _DbTypePostFix, dataItem, notDeletedOnly);
			using (var cmd = GetCommand(sql))
			{
				// bind values
				BindDataItemUpdate(page, dataItem, cmd);

				// execute
				return cmd.ExecuteNonQuery() > 0;
			}
		}

        /// <summary>
        /// Updates the values of a record in the database. Identified by CardId directly.
        /// </summary>
        /// <param name="page"></param>
        /// <param name="dataItem"></param>
        /// <param name="cardId"></param>
        /// <returns></returns>
        public bool UpdateDataItem(Page page, DataItem dataItem, OfflineCardId cardId)
        {
            // Generating sql statement
            var sql = SQLScriptGenerator.Instance.GenerateCardUpdateByCardIdSql(page, _AldeLinInstanceId, _DbTypePostFix);
            using (var cmd = GetCommand(sql))
            {
                // bind values
                BindDataItemUpdate(page, dataItem, cardId, cmd);

                // execute
                return cmd.ExecuteNonQuery() > 0;
            }
        }

		private static void BindDataItemUpdate(Page page, DataItem dataItem, ISQLCommand cmd)
		{
			// Key fields are left out of the SET part here because they identify the record in the
			// WHERE clause bound next.
			BindDataItemUpdateWithoutWhere(page, dataItem, false, cmd);

			// Binding keys for where condition
			BindDataItemKeys(page, dataItem, cmd);
		}

		private static void BindDataItemUpdate(Page page, DataItem dataItem, OfflineCardId cardId, ISQLCommand cmd)
		{
			// When the record is found by CardId, key fields can change too, so they are bound as
			// ordinary values.
			BindDataItemUpdateWithoutWhere(page, dataItem, true, cmd);

			// Binding CardId for where condition
			BindCardId(cardId, cmd);
		}

		private static void BindDataItemUpdateWithoutWhere(Page page, DataItem dataItem, bool forKeyFieldsAlso, ISQLCommand cmd)
		{
			// Binding the Key and Rein first
			BindKey(dataItem.Key, cmd);

			// Binding the other values
			for (int i = 0; i < page.Fields.Count; i++)
			{
				Field field = page.Fields[i];
				if (SQLScriptGeneratorBase.IsColumnField(field))
				{
					// Binding order must follow the column order of the generated UPDATE script.
					if (forKeyFieldsAlso || !field.IsKeyField)
					{
						BindField(new BindableValue(field, FieldValueFactory.CreateWithRealValue(field, dataItem.Values[i])), cmd, BindFieldType.NoFiltering);
					}
				}
			}
		}

		private static void BindKey(string key, ISQLCommand cmd)
		{
			// A null key is stored as DB NULL; callers that need an empty string pass one, as
			// BindModificationInsert does.
			cmd.AddParameter(SQLScriptGenerator.Instance.GetColumnId("NAVKey"), key == null ? (object)DBNull.Value : key);
		}

		private static void BindParentRelation(ParentInfo parentInfo, ISQLCommand cmd)
		{
			if (parentInfo == null)
			{
				cmd.AddParameter(SQLScriptGenerator.Instance.GetColumnId("ParentPageName"), DBNull.Value);
				cmd.AddParameter(SQLScriptGenerator.Instance.GetColumnId("ParentCardId"), DBNull.Value);
				cmd.AddParameter(SQLScriptGenerator.Instance.GetColumnId("ParentFieldName"), DBNull.Value);
				cmd.AddParameter(SQLScriptGenerator.Instance.GetColumnId("ParentRelationNo"), DBNull.Value);
			}
			else
			{
				// A parent link is only valid with a stored CardId, since ParentCardId is written
				// as its value.
				if (parentInfo.UnifiedCardId.CardId == null)
				{
					throw new Exception(string.Format("ParentInfo used without CardId - {0} - Field: {1} - RelationNo: {2}", parentInfo.UnifiedCardId, parentInfo.FieldName, parentInfo.RelationNo));
				}

				cmd.AddParameter(SQLScriptGenerator.Instance.GetColumnId("ParentPageName"), parentInfo.UnifiedCardId.PageName);
				cmd.AddParameter(SQLScriptGenerator.Instance.GetColumnId("ParentCardId"), parentInfo.UnifiedCardId.CardId.Value);
				cmd.AddParameter(SQLScriptGenerator.Instance.GetColumnId("ParentFieldName"), parentInfo.FieldName);
				cmd.AddParameter(SQLScriptGenerator.Instance.GetColumnId("ParentRelationNo"), parentInfo.RelationNo);
			}
		}

		private static void BindField(BindableValue value, ISQLCommand cmd, BindFieldType type)
		{
			BindField(value, -1, cmd, type);
		}

		private static void BindField(BindableValue value, int index, ISQLCommand cmd, BindFieldType type)
		{
			// Index -1 means a plain column parameter name; any other index gives an indexed name
			// used when one column appears more than once.
			string paramName = index == -1 ? SQLScriptGenerator.Instance.GetColumnId(value.Field.Name) : SQLScriptGenerator.Instance.GetColumnId(value.Field.Name, index);
			bool addNeeded;
			object fieldValue = GetField(value, type, out addNeeded);
			if (addNeeded)
			{
				cmd.AddParameter(paramName, fieldValue);
			}
		}

		private static void BindField(BindableValue value, Dictionary<string, int> lastColIdIndices, ISQLCommand cmd, BindFieldType type)
		{
			bool addNeeded;
			object fieldValue = GetField(value, type, out addNeeded);
			if (addNeeded)
			{
				cmd.AddParameter(SQLScriptGenerator.Instance.GetColumnId(value.Field.Name, lastColIdIndices), fieldValue);
			}
		}

		protected static object GetField(BindableValue bindableValue, BindFieldType type, out bool addNeeded)
		{
			addNeeded = true;
			if (bindableValue.Value.IsNull)
			{
				// In case of update where the NULL value should be converted to string empty value only for code or text
				if (BindFieldType.KeysFiltering == type && (bindableValue.Field.IsText || bindableValue.Field.IsCode))
				{
					addNeeded = false;
					return null;
				}
				// Any other null value, and any null on insert or filter, is stored as DB NULL.
				return DBNull.Value;
			}

			// Filter binding lets the formatters produce search strings instead of plain stored
			// values.
			bool forFilter = type == BindFieldType.Filtering;

			if (bindableValue.Field.IsOption)
			{
				return DbValueFormatter.OptionFieldValueToDbString(bindableValue.Value, forFilter);
			}
			if (bindableValue.Field.IsBoolean)
			{
				return DbValueFormatter.BooleanFieldValueToDbBool(bindableValue.Value);
			}
			if (bindableValue.Field.IsDate || bindableValue.Field.IsDateTime)
			{
				var dbDate = (DateTime?)null;
				if (bindableValue.Field.IsDate)
				{
					dbDate = DbValueFormatter.DateFieldValueToDbDate(bindableValue.Value);
				}
				else if (bindableValue.Field.IsDateTime)
				{
					dbDate = DbValueFormatter.DateTimeFieldValueToDbDate(bindableValue.Value);
				}
				
				// A date the formatter cannot convert is stored as DB NULL.
				if (dbDate.HasValue)
				{
					return dbDate.Value;
				}
				return DBNull.Value;
			}
			if (bindableValue.Field.IsTime)
			{
				var dbTime = DbValueFormatter.TimeFieldValueToDbLong(bindableValue.Value);
				if (dbTime.HasValue)
				{
					return dbTime.Value;
				}
				return DBNull.Value;
			}
			if (bindableValue.Field.IsInteger)
			{
				return DbValueFormatter.IntegerFieldValueToDbInt(bindableValue.Value);
			}
			if (bindableValue.Field.IsDecimal)
			{
				return DbValueFormatter.DecimalFieldValueToDbDouble(bindableValue.Value);
			}
			if (bindableValue.Field.IsText || bindableValue.Field.IsCode)
			{
				return bindableValue == null ? (object)DBNull.Value
					: CardDbManagerHelper.AddTextFilterPrefixesToCriteria(DbValueFormatter.TextOrCodeFieldValueToDbString(bindableValue.Value, forFilter), bindableValue.SearchType);
			}

			// A field of no known type returns null with addNeeded still true, so a parameter with
			// a null value is added.
			return null;
		}

        #endregion Update

		#region Select

		/// <summary>
		/// Returns a list of DataItems filled with the specified fields, which originate from records filtered by the 
		/// the specified predefined and configured filters and limited up to the specidied number of items.
		/// </summary>
		/// <param name="page"></param>
		/// <param name="predefinedFilters"></param>
		/// <param name="configuredFilters"></param>
		/// <param name="forListItem">Whether to return only those columns that are required for list fields.</param>
		/// <param name="limit"></param>
		/// <param name="orderByClause"></param>
		/// <param name="onlineOnly"></param>
		/// <returns></returns>
		public Data GetData(Page page, IList<FilterCriteria> predefinedFilters, IList<FilterCriteria> configuredFilters, bool forListItem, int limit, string orderByClause, bool onlineOnly)
		{
			IList<Field> fieldsNeeded = null;
			if (forListItem)
			{
				fieldsNeeded = page.FieldsForOfflineListItem;
			}
			var ret = new Data();
			var sql = SQLScriptGenerator.Instance.GenerateSelectByFilterSql(page, predefinedFilters, configuredFilters, fieldsNeeded, limit, orderByClause, onlineOnly, _AldeLinInstanceId, _DbTypePostFix);
			Trace.LogSQL(sql);
			using (var cmd = GetCommand(sql))
			{
				BindSelectByFilter(page, predefinedFilters, configuredFilters, limit, cmd);
				using (var reader = cmd.ExecuteReader())
				{
					int valueCount = page.Fields.Count();
					while (reader.Read())
					{
						ret.AddItem(FillDataItem(page, fieldsNeeded, reader, valueCount));
					}
				}
			}

			return ret;
		}

		/// <summary>
		/// Returns a list of DataItems with the specified filter and with the parent info specified too.
		/// </summary>
		/// <param name="page"></param>
		/// <param name="predefinedFilters"></param>
		/// <param name="configuredFilters"></param>
		/// <param name="parentInfo"></param>
		/// <param name="limit"></param>
		/// <param name="orderByClause"></param>
		/// <param name="onlineOnly"></param>
		/// <returns></returns>
		public Data GetData(Page page, IList<FilterCriteria> predefinedFilters, IList<FilterCriteria> configuredFilters, ParentInfo parentInfo, int limit, string orderByClause, bool onlineOnly)
		{
			var ret = new Data();
			var sql = SQLScriptGenerator.Instance.GenerateSelectByFilterAndParentSql(page, predefinedFilters, configuredFilters, limit, orderByClause, onlineOnly, _AldeLinInstanceId, _DbTypePostFix);
			Trace.LogInfo(sql);
			using (var cmd = GetCommand(sql))
			{
				var lastColIdIndices = new Dictionary<string, int>();
				// Configured filters are bound before predefined ones and share one index map, so
				// parameter names follow the order in which the combined SQL uses them.
				BindSelectByFilter(page, null, configuredFilters, limit, cmd, lastColIdIndices);
				BindSelectByFilter(page, predefinedFilters, null, limit, cmd, lastColIdIndices);
				// Parent parameters come after all filter parameters, matching their place in the
				// generated SQL.
				BindParentRelation(parentInfo, cmd);
				using (var reader = cmd.ExecuteReader())
				{
					int valueCount = page.Fields.Count();
					while (reader.Read())
					{
						ret.AddItem(FillDataItem(page, null, reader, valueCount));
					}
				}
			}

			return ret;
		}

		/// <summary>
		/// Used for synchronization where the whole data of specified page sholud be returned.
		/// </summary>
		/// <param name="page"></param>
		/// <param name="minCardId"></param>
		/// <param name="limit"></param>
		/// <returns></returns>
		public Data GetData(Page page, OfflineCardId minCardId, int limit)
		{
			var ret = new Data();
			var sql = SQLScriptGenerator.Instance.GenerateSelectByMinCardIdSql(page, limit, _AldeLinInstanceId, _DbTypePostFix);
			using (var cmd = GetCommand(sql))
			{
				BindCardId(minCardId, cmd);
				using (var reader = cmd.ExecuteReader())
				{
					int valueCount = page.Fields.Count();
					while (reader.Read())
					{
						ret.AddItem(FillDataItem(page, null, reader, valueCount));
					}
				}
			}

			return ret;
		}

		private static DataItem FillDataItem(Page page, IList<Field> fieldsNeeded, ISQLDataReader reader, int valueCount)
		{
			// assume that first comes the key and then the CardId, card id is a new column
			var item = new DataItem(ReadKey(1, reader), valueCount, ReadCardId(0, reader));
			// Columns 0 and 1 hold CardId and key, so field values start at index 2 and advance
			// only for fields actually selected.
			int colIndex = 2;
			foreach (var field in page.Fields)
			{
				if (SQLScriptGeneratorBase.IsColumnField(field))
				{
					// With a field list for list items, fields outside that list are skipped
					// without moving colIndex, matching the narrower SELECT; their values stay
					// unset in the item.
					if (fieldsNeeded != null && fieldsNeeded.Count(f => f.Name == field.Name) == 0)
					{
						continue;
					}
					// Values are stored by field.Index, so the item keeps full page width even
					// when only some columns are read.
					item.Values[field.Index] = ReadDataItemString(field, colIndex, reader);
					colIndex++;
				}
			}

			return item;
		}

		private static void BindSelectByFilter(Page page, IList<FilterCriteria> predefinedFilters, IList<FilterCriteria> configuredFilters, int limit, ISQLCommand cmd)
		{
			// A fresh index map numbers repeated filter columns from the start for each single
			// query.
			var lastColIdIndices = new Dictionary<string, int>();
			BindSelectByFilter(page, predefinedFilters, configuredFilters, limit, cmd, lastColIdIndices);
		}

		private static void BindSelectByFilter(Page page, IList<FilterCriteria> predefinedFilters, IList<FilterCriteria> configuredFilters, int limit, ISQLCommand cmd, Dictionary<string, int> lastColIdIndices)
		{
			// With no filters at all the query has no filter parameters to bind.
			if (predefinedFilters == null && configuredFilters == null)
			{
				return;
			}

			// bind the table fields - collecting through all filters with selected table specified
			CardDbManagerHelper helper = new CardDbManagerHelper();
			List<BindableValue> boundFilters;
			helper.CollectFilterValues(page, predefinedFilters, configuredFilters, out boundFilters);
			for (int i = 0; i < boundFilters.Count; i++)
			{
				// the values has to be binded in the position of column as they appeared in the sql query
				BindField(boundFilters[i], lastColIdIndices, cmd, BindFieldType.Filtering);
			}			
		}

		private static void BindCardId(OfflineCardId cardId, ISQLCommand cmd)
		{
			cmd.AddParameter(SQLScriptGenerator.Instance.GetColumnId("CardId"), cardId.Value);
		}

		private static string ReadKey(int colIndex, ISQLDataReader reader)
		{
			return reader.IsDBNull(colIndex) ? null : reader.GetString(colIndex);
		}

		private static OfflineCardId ReadCardId(int colIndex, ISQLDataReader reader)
		{
			return new OfflineCardId(reader.GetInt32(colIndex));
		}
		
		private static string ReadDataItemString(Field field, int colIndex, ISQLDataReader reader)
		{
			if (reader.IsDBNull(colIndex))
			{
				return null;
			}

			if (field.IsOption)
			{
				return DbValueFormatter.DbOptionStringToRealValue(reader.GetString(colIndex));
			}
			
			if (field.IsDate)
			{
				return DbValueFormatter.DbDateToRealValue(reader.GetDateTime(colIndex));
			}
			if (field.IsDateTime)
			{
				return DbValueFormatter.DbDateTimeToRealValue(reader.GetDateTime(colIndex));
			}
			if (field.IsTime)
			{
				return DbValueFormatter.DbTimeToRealValue(reader.GetInt64(colIndex));
			}
			
			if (field.IsText || field.IsCode)
			{
				return DbValueFormatter.DbStringToRealValue(reader.GetString(colIndex));
			}
			if (field.IsInteger)
			{
				return DbValueFormatter.DbIntegerToRealValue(reader.GetInt32(colIndex));
			}
			if (field.IsDecimal)
			{
				return DbValueFormatter.DbDoubleToRealValue(reader.GetDouble(colIndex));
			}
			if (field.IsBoolean)
			{
				return DbValueFormatter.DbBoolToRealValue(reader.GetBoolean(colIndex));
			}

			return string.Empty;
		}

		#endregion Select

		#region Card related selects

		/// <summary>
		/// Return the record identified by the CardId column.
		/// </summary>
		/// <param name="page"></param>
		/// <param name="cardId"></param>
		/// <param name="notDeletedOnly"></param>
		/// <returns></returns>
		public Data GetCard(Page page, OfflineCardId cardId, bool notDeletedOnly)
		{
			string sql = SQLScriptGenerator.Instance.GenerateSelectByCardId(page, notDeletedOnly, _AldeLinInstanceId, _DbTypePostFix);
			using (var cmd = GetCommand(sql))
			{
				BindCardId(cardId, cmd);
				return ReadDataItems(page, cmd);
			}
		}

		/// <summary>
		/// Reads all data items in the selected page
		/// </summary>
		/// <param name="page"></param>
		/// <param name="cmd"></param>
		/// <returns></returns>
		private static Data ReadDataItems(Page page, ISQLCommand cmd)
		{
			var ret = new Data();
			using (ISQLDataReader reader = cmd.ExecuteReader())
			{
				while (reader.Read())
				{
					// assume that first comes the key and then the CardId, card id is a new column
					DataItem item = new DataItem(ReadKey(1, reader), page.Fields.Count, ReadCardId(0, reader));
					// All column fields are read here in page order, so the SELECT for a card must
					// list every column field after CardId and key.
					int colIndex = 2;
					foreach (Field field in page.Fields)
					{
						if (SQLScriptGeneratorBase.IsColumnField(field))
						{
							item.Values[field.Index] = ReadDataItemString(field, colIndex, reader);
							colIndex++;
						}
					}
					ret.AddItem(item);
				}
			}

			return ret;
		}

		/// <summary>
		/// Returns the card id for a data item identified by the keys in the data item.
		/// </summary>
		/// <param name="page"></param>
		/// <param name="dataItem"></param>
		/// <param name="notDeletedOnly"></param>
		/// <returns></returns>
		public OfflineCardId GetCardIdByKeys(Page page, DataItem dataItem, bool notDeletedOnly)
		{
			var sql = SQLScriptGenerator.Instance.GenerateCardIdSelectSql(page, notDeletedOnly, _AldeLinInstanceId, _DbTypePostFix, dataItem);
			using (var cmd = GetCommand(sql))
			{
				BindDataItemKeys(page, dataItem, cmd);
				using (var reader = cmd.ExecuteReader())
				{
					while (reader.Read())
					{
						// Only the first matching CardId is returned; with no match the result is
						// null.
						return new OfflineCardId(reader.GetInt32(0));
					}
				}
			}

			return null;
		}

		/// <summary>
		/// Create a card that has the same key identified by the specified CardId, and the card content are the same 
		/// with the specified modifications. The operation will fail if the key is specified by the modifications.
		/// </summary>
		/// <param name="page"></param>
		/// <param name="cardId"></param>
		/// <param name="key"></param>
		/// <param name="modifications"></param>
		/// <param name="parentInfo"></param>
		/// <returns></returns>
		public Data CreateCard(Page page, OfflineCardId cardId, string key, IEnumerable<ChangeLogModifiedValue> modifications, ParentInfo parentInfo)
		{
			CreateCardWithoutReturn(page, cardId, key, modifications, parentInfo);

			// The new card is read back including records marked for deletion, so it is returned
			// even if it carries that mark.
			return GetCard(page, cardId, false);
		}

		/// <summary>
		/// Create a card that has the same key indentified by the specified CardId and change the fields to the values specified in modifications.
        /// The operation will fail if the key is specified by the modifications.
		/// </summary>
		/// <param name="page"></param>
		/// <param name="cardId"></param>
		/// <param name="key"></param>
		/// <param name="modifications"></param>
		/// <param name="parentInfo"></param>
		public void CreateCardWithoutReturn(Page page, OfflineCardId cardId, string key, IEnumerable<ChangeLogModifiedValue> modifications, ParentInfo parentInfo)
		{
			// Checks the card existing constraint
			CheckCardExisting(page, null, modifications);

			// Generating sql statement
			var sql = SQLScriptGenerator.Instance.GenerateCardInsertScript(page, _AldeLinInstanceId, _DbTypePostFix);
			using (var cmd = GetCommand(sql))
			{
				// bind values
				BindModificationInsert(page, cardId, key, modifications, parentInfo, cmd);

				// execute
				cmd.ExecuteNonQuery();
			}
		}

		/// <summary>
		/// Updates the record identified with the specified CardId according to the specified modifications.
		/// </summary>
		/// <param name="page"></param>
		/// <param name="cardId"></param>
		/// <param name="modifications"></param>
		/// <returns></returns>
		public Data UpdateCard(Page page, OfflineCardId cardId, IEnumerable<ChangeLogModifiedValue> modifications)
		{
			UpdateCardWithoutReturn(page, cardId, modifications);
			
			// Only records not marked for deletion are returned, so a marked card yields empty
			// data.
			return GetCard(page, cardId, true);
		}

		/// <summary>
        /// Updates the record identified with the specified CardId and sets the Key to the specified value. 
        /// The modifications are also applied to the card.
        /// </summary>
        /// <param name="page"></param>
        /// <param name="cardId"></param>
        /// <param name="key"></param>
        /// <param name="modifications"></param>
        public void UpdateCardWithoutReturn(Page page, OfflineCardId cardId, string key, ulong? rowVersion, IEnumerable<ChangeLogModifiedValue> modifications)
		{
            // The card tables of this platform keep no row version, so rowVersion is not stored
            // here or in the key updates below.
            UpdateCardWithoutReturn(page, cardId, key, true, modifications);
		}

        /// <summary>
        /// Updates the record identified with the specified CardId. The specified modifications are applied on the Card.
        /// Key fields cannot be specified in modifications.
        /// </summary>
        /// <param name="page"></param>
        /// <param name="cardId"></param>
        /// <param name="modifications"></param>
        public void UpdateCardWithoutReturn(Page page, OfflineCardId cardId, IEnumerable<ChangeLogModifiedValue> modifications)
        {
            UpdateCardWithoutReturn(page, cardId, null, false, modifications);
        }


        private void UpdateCardWithoutReturn(Page page, OfflineCardId cardId, string key, bool updateKey, IEnumerable<ChangeLogModifiedValue> modifications)
        {
            // Checks the card existing constraint
            CheckCardExisting(page, cardId, modifications);

            // The existence check runs even when nothing changes; with no modifications no UPDATE
            // is issued.
            if (modifications.Count() <= 0)
            {
                return;
            }

            // Generating sql statement
            var sql = SQLScriptGenerator.Instance.GenerateCardUpdateSql(page, CardDbManagerHelper.ConvertModificationsToFieldAndValue(page, modifications), updateKey, false, _AldeLinInstanceId, _DbTypePostFix);
            using (var cmd = GetCommand(sql))
            {
                // bind values
                if (updateKey)
                {
                    BindKey(key, cmd);
                }
                BindModificationUpdate(page, modifications, cmd);
                BindCardId(cardId, cmd);

                // execute
                cmd.ExecuteNonQuery();
            }
        }


		/// <summary>
		/// Update the card identified by the specified cardId to use the specified keys.
		/// If keyCriterias is specified, then the fields specified will be updated in the 
		/// db with the values supplied.
		/// </summary>
		/// <param name="page"></param>
		/// <param name="cardId"></param>
		/// <param name="key"></param>
		/// <param name="keyCriterias"></param>
		/// <param name="checkCardExisting"></param>
		public void UpdateKeysToCard(Page page, OfflineCardId cardId, string key, ulong? rowVersion, IList<FilterCriteria> keyCriterias, bool checkCardExisting)
		{
			// Checks the card existing constraint
			if (checkCardExisting)
			{
				// Key criteria are turned into modifications so the same uniqueness check as for
				// updates applies.
				CheckCardExisting(page, cardId, 
					keyCriterias.Select(
						f => new ChangeLogModifiedValue()
						{
							FieldName = f.Field.Name,
							NewValue = f.FieldValue.GetReal()
						}));
			}

			// Generating sql statement
			var sql = SQLScriptGenerator.Instance.GenerateUpdateSqlForKeys(page, false, _AldeLinInstanceId, _DbTypePostFix);
			using (var cmd = GetCommand(sql))
			{
				// bind values
				BindUpdateKeys(page, key, keyCriterias, cmd);
				BindCardId(cardId, cmd);

				// execute
				if (cmd.ExecuteNonQuery() != 1)
				{
					throw new Exception("UpdateKeysToCard failed");	
				}
			}
		}

		/// <summary>
		/// Updates the key field to the specifid key value in the card idetified by CardId and the specified page.
		/// </summary>
		/// <param name="page"></param>
		/// <param name="cardId"></param>
		/// <param name="key"></param>
		public void UpdateKeyToCard(Page page, OfflineCardId cardId, string key, ulong? rowVersion)
		{
			// Generating sql statement
			var sql = SQLScriptGenerator.Instance.GenerateUpdateSqlForKeyByPageAndCardId(page, _AldeLinInstanceId, _DbTypePostFix);
			using (var cmd = GetCommand(sql))
			{
				// bind values
				BindKey(key, cmd);
				BindCardId(cardId, cmd);

				// execute
				cmd.ExecuteNonQuery();
			}
		}

		/// <summary>
		/// Updates the key field to the specifid key value in the card idetified by its ole key without version and the specified page.
		/// </summary>
		/// <param name="page"></param>
		/// <param name="key"></param>
		/// <param name="oldKeyWithoutVersion"></param>
		public bool UpdateKeyToCard(Page page, string key, ulong? rowVersion, string oldKeyWithoutVersion)
		{
			// Generating sql statement
			var sql = SQLScriptGenerator.Instance.GenerateUpdateSqlForKey(page, _AldeLinInstanceId, _DbTypePostFix);
			using (var cmd = GetCommand(sql))
			{
				// bind values
				BindKey(key, cmd);
				// The old key is matched as a prefix, so all stored versions of that key are
				// updated.
				cmd.AddParameter(SQLScriptGenerator.GetOldKeyColumnId(), SQLScriptGenerator.EscapeLikeValue(oldKeyWithoutVersion) + "%%");

				// execute
				return cmd.ExecuteNonQuery() > 0;
			}
		}
		
		/// <summary>
		/// Returns the key of the card identified by the specified cardId.
		/// </summary>
		/// <param name="page"></param>
		/// <param name="cardId"></param>
		/// <returns></returns>
		public string GetKey(Page page, OfflineCardId cardId)
		{
			// Generating sql statement
			var sql = SQLScriptGenerator.Instance.GenerateKeySelectSql(page, _AldeLinInstanceId, _DbTypePostFix);
			using (var cmd = GetCommand(sql))
			{
				// bind values
				BindCardId(cardId, cmd);

				// execute
				var ret = cmd.ExecuteScalar();
				// A NULL key comes back as null; a missing record yields whatever ExecuteScalar
				// returns for no rows.
				return ret == DBNull.Value ? null : (string)ret;
			}
		}

		/// <summary>
		/// Marks the card for delete
		/// </summary>
		/// <param name="page"></param>
		/// <param name="cardId"></param>
		public void MarkCardForDelete(Page page, OfflineCardId cardId)
		{
			// Generating sql statement
			var sql = SQLScriptGenerator.Instance.GenerateUpdateMarkForDeleteByCardIdSql(page, _AldeLinInstanceId, _DbTypePostFix, true);
			using (var cmd = GetCommand(sql))
			{
				// bind values
				BindCardId(cardId, cmd);

				// execute
				cmd.ExecuteNonQuery();
			}
		}

		/// <summary>
		/// Unmarks the card for delete
		/// </summary>
		/// <param name="page"></param>
		/// <param name="cardId"></param>
		public void UnmarkCardForDelete(Page page, OfflineCardId cardId)
		{
			// Generating sql statement
			var sql = SQLScriptGenerator.Instance.GenerateUpdateMarkForDeleteByCardIdSql(page, _AldeLinInstanceId, _DbTypePostFix, false);
			using (var cmd = GetCommand(sql))
			{
				// bind values
				BindCardId(cardId, cmd);

				// execute
				cmd.ExecuteNonQuery();
			}
		}

		/// <summary>
		/// Marks all records in the table for deletion
		/// </summary>
		/// <param name="page"></param>
		public void MarkAllForDelete(Page page)
		{
			// Generating sql statement
			var sql = SQLScriptGenerator.Instance.GenerateUpdateMarkForDeleteAllSql(page, _AldeLinInstanceId, _DbTypePostFix, true);
			using (var cmd = GetCommand(sql))
			{
				// execute
				cmd.ExecuteNonQuery();
			}
		}

		public void UnmarkCardForDelete(Page page, DataItem dataItem)
		{
			var sql = SQLScriptGenerator.Instance.GenerateUpdateUnmarkForDeleteByKeysSql(page, _AldeLinInstanceId, _DbTypePostFix, dataItem);
			using (var cmd = GetCommand(sql))
			{
				BindDataItemKeys(page, dataItem, cmd);
				cmd.ExecuteNonQuery();
			}
		}

		/// <summary>
		/// Deletes cards with keys matching the given FilterCriteria list.
		/// </summary>
		/// <param name="page"></param>
		/// <param name="keyFilters"></param>
		public void DeleteCard(Page page, IList<FilterCriteria> keyFilters)
		{
			var sql = SQLScriptGenerator.Instance.GenerateDeleteByKeysSql(page, new FilterCriteria[] { }, keyFilters, _AldeLinInstanceId, _DbTypePostFix);
			using (var cmd = GetCommand(sql))
			{
				BindDeletionKeys(page, keyFilters, cmd);
				cmd.ExecuteNonQuery();
			}
		}

		public void DeleteCard(Page page, OfflineCardId cardId)
		{
			var sql = SQLScriptGenerator.Instance.GenerateDeleteByCardIdSql(page, _AldeLinInstanceId, _DbTypePostFix);
			using (var cmd = GetCommand(sql))
			{
				BindCardId(cardId, cmd);
				cmd.ExecuteNonQuery();
			}
		}

		public Data GetDataMarkedForDelete(Page page)
		{
			var sql = SQLScriptGenerator.Instance.GenerateSelectMarkedForDelete(page, _AldeLinInstanceId, _DbTypePostFix);
			using (var cmd = GetCommand(sql))
			{
				return ReadDataItems(page, cmd);
			}
		}

		public Data GetDataByKeys(Page page, DataItem dataItem)
		{
			var sql = SQLScriptGenerator.Instance.GenerateSelectByKeysSql(page, dataItem, _AldeLinInstanceId, _DbTypePostFix);
			using (var cmd = GetCommand(sql))
			{
				BindDataItemKeys(page, dataItem, cmd);
				return ReadDataItems(page, cmd);
			}
		}

		/// <summary>
		/// Checks for key constraint for insert and update operations.
		/// </summary>
		/// <param name="page"></param>
		/// <param name="cardId"></param>
		/// <param name="modifications"></param>
		/// <exception cref="CardKeyConstraintException"></exception>
		public void CheckCardExisting(Page page, OfflineCardId cardId, IEnumerable<ChangeLogModifiedValue> modifications)
		{
			// The card has to be inserted or updated by this. Here it is checked whether the given Key does not point to an existing Key in a different card.
			// The statement takes the following steps for insertion and update.
			// 1) Collect key values - INSERT/UPDATE.
			//     a) In case of keys specified get all key values from the modifications.
			//     b) In case of a key is not specified get all key values from database.
			// 2) Check whether there is no DataItem in the Card database which points to the same key than the dataItem intends.

			// Comparision with keys
			var keys = (Dictionary<string, string>)null;
			// A copy is extended with key values read from the database, so the caller's
			// modifications stay as given.
			var modificationList = new List<ChangeLogModifiedValue>(modifications);
			foreach (Field field in page.Fields.Where(f => f.IsKeyField))
			{
				var modValue = modifications.FirstOrDefault(m => m.FieldName == field.Name);
				// A key field missing from the modifications, or set to null there, is filled from
				// the stored record; a new record (null cardId) or a stored key that reads as null
				// skips the whole check, since NULL keys never collide.
				if (modValue == null || modValue.NewValue == null)	// Null keys AIN'T UNIQUE constraints in SQL.
				{
					if (cardId == null) // This is for not inserted things
					{
						return;
					}

					// For existing things it has to be collect the key values from database
					if (keys == null)
					{
						// Stored keys are read at most once per check, and only when some key
						// field lacks a modified value.
						keys = GetKeys(page, cardId);
					}

					if (!keys.ContainsKey(field.Name))
					{
						return;
					}

					// The modified value has to be extended with the value of the key.
					modificationList.Add(new ChangeLogModifiedValue() { FieldName = field.Name, NewValue = keys[field.Name] });
				}
			}

			// Running the selectsql
			var sql =
				cardId == null
					? SQLScriptGenerator.Instance.GenerateCardExistingSql(page, _AldeLinInstanceId, _DbTypePostFix)
					: SQLScriptGenerator.Instance.GenerateCardExistingSqlWithCardId(page, _AldeLinInstanceId, _DbTypePostFix); // This is for edited

			using (var cmd = GetCommand(sql))
			{
				// Parameters go in key-field order of the page; BindKeys uses First, so every key
				// field must by now have an entry in modificationList.
				BindKeys(page, modificationList, cmd);

				// For an edited record its own CardId is bound last so the query can exclude it
				// from the duplicate search.
				if (cardId != null)
				{
					// To ignore the record identified by the CardId field
					BindCardId(cardId, cmd);
				}

				List<OfflineCardId> cardIds = null;

				using (var reader = cmd.ExecuteReader())
				{
					while (reader.Read())
					{
						if (cardIds == null)
							cardIds = new List<OfflineCardId>();

						cardIds.Add(ReadCardId(0, reader));
					}
				}
				if (cardIds != null && cardIds.Count > 0)
				{
					// Every duplicate CardId found is reported together with the full key set that
					// was checked, including key values read back from the stored record.
					throw new CardKeyConstraintException(page, cardIds, modificationList.ToDictionary(mv => mv.FieldName, mv => mv.NewValue));
				}
			}
		}

		private Dictionary<string, string> GetKeys(Page page, OfflineCardId cardId)
		{
			var ret = new Dictionary<string, string>();
			string sql = SQLScriptGenerator.Instance.GenerateKeysSelectSql(page, _AldeLinInstanceId, _DbTypePostFix);
			using (var cmd = GetCommand(sql))
			{
				BindCardId(cardId, cmd);
				using (ISQLDataReader reader = cmd.ExecuteReader())
				{
					// A missing record is an error here, since callers need its stored key values.
					if (!reader.Read())
					{
						throw new Exception("Keys select failed");
					}
					int colIndex = 0;
					foreach (Field field in page.Fields.Where(f => f.IsKeyField))
					{
						string value = ReadDataItemString(field, colIndex, reader);
						// Null key values are left out of the result, and CheckCardExisting then
						// skips the uniqueness check.
						if (value != null)
						{
							ret[field.Name] = value;
						}
						colIndex++;
					}
				}
			}

			return ret;
		}

		private void BindModificationInsert(Page page, OfflineCardId cardId, string key, IEnumerable<ChangeLogModifiedValue> modifications, ParentInfo parentInfo, ISQLCommand cmd)
		{
			BindCardId(cardId, cmd);
			// Inserted records always get a non-null key, an empty string when none is given.
			BindKey(key ?? string.Empty, cmd);
			foreach (Field field in page.Fields)
			{
				if (SQLScriptGeneratorBase.IsColumnField(field))
				{
					ChangeLogModifiedValue fc = modifications.FirstOrDefault(fc1 => fc1.FieldName == field.Name);
					// Column fields without a modification are bound as null so every column
					// parameter of the insert script is present.
					if (fc == null)
					{
						BindField(new BindableValue(field, FieldValueFactory.CreateWithRealValue(field, null)), cmd, BindFieldType.NoFiltering);
					}
					else
					{
						BindField(new BindableValue(field, FieldValueFactory.CreateWithRealValue(field, fc.NewValue)), cmd, BindFieldType.NoFiltering);
					}
				}
			}

			// binding parent
			BindParentRelation(parentInfo, cmd);
		}


		private static void BindModificationUpdate(Page page, IEnumerable<ChangeLogModifiedValue> modifications, ISQLCommand cmd)
		{
			foreach (ChangeLogModifiedValue fc in modifications)
			{
				Field field = page.GetFieldByName(fc.FieldName);
				// Modifications for fields that are not table columns are skipped, matching the
				// SET list built from the same modifications.
				if (SQLScriptGeneratorBase.IsColumnField(field))
				{
					BindField(new BindableValue(field, FieldValueFactory.CreateWithRealValue(field, fc.NewValue)), cmd, BindFieldType.NoFiltering);
				}
			}
		}

		private static void BindUpdateKeys(Page page, string key, IList<FilterCriteria> keyCriterias, ISQLCommand cmd)
		{
			BindKey(key, cmd);
			foreach (FilterCriteria criteria in keyCriterias)
			{
				Field field = page.GetFieldByName(criteria.Field.Name);
				BindField(new BindableValue(field, criteria.FieldValue), cmd, BindFieldType.NoFiltering);
			}
		}

		private static void BindKeys(Page page, IEnumerable<ChangeLogModifiedValue> modifications, ISQLCommand cmd)
		{
			foreach (Field field in page.KeyFields)
			{
				ChangeLogModifiedValue fc = modifications.First(mod => mod.FieldName == field.Name);
				BindField(new BindableValue(field, FieldValueFactory.CreateWithRealValue(field, fc.NewValue)), cmd, BindFieldType.NoFiltering);
			}
		}

		private void BindDeletionKeys(Page page, IList<FilterCriteria> keyFilters, ISQLCommand cmd)
		{
			List<BindableValue> boundFilters;
			CardDbManagerHelper.CollectDeletionKeysForBinding(page, keyFilters, out boundFilters);
			for (int i = 0; i < boundFilters.Count; i++)
			{
				// the values has to be binded in the position of column as they appeared in the sql query
				BindField(boundFilters[i], 1, cmd, BindFieldType.NoFiltering);
			}
		}

		private void BindKeys(Page page, IList<string> keyValues, ISQLCommand cmd)
		{
			for (int i = 0; i < page.Fields.Count; i++)
			{
				Field field = page.Fields[i];
				if (field.IsKeyField)
				{
					BindField(new BindableValue(field, FieldValueFactory.CreateWithRealValue(field, keyValues[i])), cmd, BindFieldType.NoFiltering);
				}
			}
		}

		private static void BindDataItemKeys(Page page, DataItem dataItem, ISQLCommand cmd)
		{
			for (int i = 0; i < page.Fields.Count; i++)
			{
				Field field = page.Fields[i];
				if (field.IsKeyField)
				{
					// Update binding is used so that a null text or code key adds no parameter,
					// which must match the SQL built from the same data item.
					BindField(new BindableValue(field, FieldValueFactory.CreateWithRealValue(field, dataItem.Values[i])), cmd, BindFieldType.KeysFiltering);
				}
			}
		}

		#endregion Card related selects

		#region Maintenance

		/// <summary>
		/// Delete all the records in the specified table.
		/// </summary>
		/// <param name="page"></param>
		public void DeleteAll(Page page)
		{
			CreateDatabaseHelper(_Connection).DeleteDataFromTable(BuildTableName(page.Name));
		}

		/// <summary>
		/// Delete the records that is marked to be deleted in the specified table.
		/// </summary>
		/// <param name="page"></param>
		public void DeleteMarked(Page page)
		{
			var dbHelper = CreateDatabaseHelper(_Connection);

			var sql = SQLScriptGenerator.Instance.GenerateDeleteByMarkingSql(page, _AldeLinInstanceId, _DbTypePostFix);
			dbHelper.RunSql(sql);
		}

		/// <summary>
		/// Check whether the specified table is empty.
		/// </summary>
		/// <param name="page"></param>
		/// <returns></returns>
		public bool IsEmpty(Page page)
		{
			return CreateDatabaseHelper(_Connection).IsEmpty(BuildTableName(page.Name));
		}

		/// <summary>
		/// Gets a next card id without transaction for the specified page.
		/// </summary>
		/// <param name="page"></param>
		/// <param name="fillIfDoesNotExist">If true then the row created in the id table does not exist yet for the table it will be filled according to the current id state in database.</param>
		/// <param name="countOfIds">The count of card ids need</param>
		/// <returns></returns>
		public OfflineCardId GetNextCardIds(Page page, bool fillIfDoesNotExist, int countOfIds)
		{
			return GetNextCardIds(page, true, fillIfDoesNotExist, countOfIds);
		}

		#endregion Maintenance

		#region Next Id

		/// <summary>
		/// Gets the next valid card id for a record in the specified page.
		/// </summary>
		/// <param name="page"></param>
		/// <param name="useOwnTransaction"></param>
		/// <param name="fillIfDoesNotExist"></param>
		/// <param name="countOfIds"></param>
		/// <returns></returns>
		protected OfflineCardId GetNextCardIds(Page page, bool useOwnTransaction, bool fillIfDoesNotExist, int countOfIds)
		{
			// A separate transaction is only possible when a second connection for ids exists;
			// otherwise the id is taken on the main connection inside whatever transaction is
			// already running there.
			useOwnTransaction = useOwnTransaction && _NextIdConnection != null;
			// The helper owns the connection only when it is the main one, so the next-id
			// connection stays open after this call.
			var dbHelper = CreateDatabaseHelper(useOwnTransaction ? _NextIdConnection : _Connection, !useOwnTransaction);

			if (useOwnTransaction)
			{
				using (var tr = _NextIdConnection.BeginTransaction())
				{
					try
					{
						// The helper must carry the transaction before the id is read, so that the
						// read and the increment commit or roll back together.
						dbHelper.Transaction = tr;
						// select last used id
						OfflineCardId ret = GetNextCardIds(page, dbHelper, _DbTypePostFix, fillIfDoesNotExist, countOfIds);

						// commit the changes
						tr.Commit();
						return ret;
					}
					catch (Exception)
					{
						// Any failure rolls back the id reservation and rethrows, so no id is
						// handed out without a matching counter update.
						tr.Rollback();
						throw;
					}
				}
			}

			return GetNextCardIds(page, dbHelper, _DbTypePostFix, fillIfDoesNotExist, countOfIds);
		}

		/// <summary>
		/// Gets the next valid card id in the specified database for a record in the specified page.
		/// Does not create and does not commit any tranasaction.
		/// </summary>
		/// <param name="page"></param>
		/// <param name="dbHelper"></param>
		/// <param name="dbTypePostFix"></param>
		/// <param name="fillIfDoesNotExist"></param>
		/// <param name="countOfIds">The count of card ids need.</param>
		/// <returns></returns>
		public OfflineCardId GetNextCardIds(Page page, DatabaseHelperMS dbHelper, string dbTypePostFix, bool fillIfDoesNotExist, int countOfIds)
		{
			// The counter is kept per page name; with countOfIds greater than 1 a block of ids is
			// reserved, and the returned value is the one reported by the helper, which reads and
			// writes the counter through dbHelper.
			_LastCardIdDbHelper = dbHelper;
			int? ret = _LastCardIdHelper.GetNextIds(BuildTableName("LastCardId", dbTypePostFix), page.Name, fillIfDoesNotExist, countOfIds);
			// Null is passed through when no counter row exists and none was filled.
			return ret.HasValue ? new OfflineCardId(ret.Value) : null;
		}

		/// <summary>
		/// Returns the last card id object list.
		/// </summary>
		/// <returns></returns>
		public IDictionary<string, OfflineCardId> GetLastCardIds()
		{
			var dbHelper = CreateDatabaseHelper(_Connection);
			if (!dbHelper.CheckTableExists(BuildTableName("LastCardId")))
			{
				return new Dictionary<string, OfflineCardId>();
			}
			// With no counter table yet, an empty map is returned instead of failing.
			return dbHelper.GetLastIds(BuildTableName("LastCardId")).ToDictionary(li => li.Key, li => new OfflineCardId(li.Value));
		}

		/// <summary>
		/// Returns the last used id by the specified page. Useful for checking the last card id for adding data sources.
		/// </summary>
		/// <param name="page"></param>
		/// <returns></returns>
		public OfflineCardId GetLastCardId(Page page)
		{
			var dbHelper = CreateDatabaseHelper(_Connection);
			int? ret = dbHelper.GetLastId(BuildTableName("LastCardId"), page.Name);
			return ret.HasValue ? new OfflineCardId(ret.Value) : null;
		}

		/// <summary>
		/// Resets the last card ids by new values.
		/// </summary>
		/// <param name="lastCardIds"></param>
		public void ResetLastCardIds(IDictionary<string, OfflineCardId> lastCardIds)
		{
			Trace.LogInfo("ResetLastCardIds");
			var dbHelper = CreateDatabaseHelper(_Connection);
			dbHelper.ResetLastIds(BuildTableName("LastCardId"), lastCardIds.ToDictionary(lci => lci.Key, lci => lci.Value.Value));
			foreach (var lci in lastCardIds)
			{
				Trace.LogInfo(" {0}: {1}", lci.Key, lci.Value.Value.ToString());
			}
		}

		/// <summary>
		/// Sets the last id for the given page only
		/// </summary>
		/// <param name="page"></param>
		/// <param name="cardId"></param>
		public void SetLastCardId(Page page, OfflineCardId cardId)
		{
			Trace.LogInfo("SetLastCardId");
			var dbHelper = CreateDatabaseHelper(_Connection);
			dbHelper.SetLastId(BuildTableName("LastCardId"), page.Name, cardId.Value);
			Trace.LogInfo(" {0}: {1}", page.Name, cardId.Value.ToString());
		}

		/// <summary>
		/// Sets the new card id as the last card id of the page and replaces the current card id of the card with the new one.
		/// </summary>
		/// <param name="page">Page.</param>
		/// <param name="currentCardId">Current card id.</param>
		/// <param name="newCardId">New card id.</param>
		public void ReplaceCardIdWithNew(Page page, OfflineCardId currentCardId, OfflineCardId newCardId)
		{
			Trace.LogInfo("ReplaceCardIdWithNew");
			var dbHelper = CreateDatabaseHelper(_Connection);
			// The built LastCardId name is used here, as elsewhere.
			dbHelper.SetLastId(BuildTableName("LastCardId"), page.Name, newCardId.Value);
			dbHelper.RunSql(SQLScriptGenerator.Instance.GenerateUpdateCardIdSql(page, currentCardId, newCardId, _AldeLinInstanceId, _DbTypePostFix));
			Trace.LogInfo(" {0}: {1}", page.Name, newCardId.Value.ToString());
		}

		/// <summary>
		/// Returns the last used value in the specified database for the specified table.
		/// </summary>
		/// <param name="tableName"></param>
		/// <param name="key"></param>
		/// <returns></returns>
		int? ILastCardDbManager.GetLastId(string tableName, string key)
		{
			var dbHelper = _LastCardIdDbHelper;
			// The tableName argument is ignored; the built LastCardId name is always read.
			return dbHelper.GetLastId(BuildTableName("LastCardId"), key);
		}
		
		/// <summary>
		/// Sets the last generated number to the specified value in the specified database for the specified table.
		/// </summary>
		/// <param name="tableName"></param>
		/// <param name="key"></param>
		/// <param name="nextId"></param>
		void ILastCardDbManager.SetLastId(string tableName, string key, int nextId)
		{
			var dbHelper = _LastCardIdDbHelper;
			dbHelper.SetLastId(tableName, key, nextId);
		}

		void ILastCardDbManager.InsertLastId(string tableName, string key, int id)
		{
			var dbHelper = _LastCardIdDbHelper;
			dbHelper.InsertLastId(tableName, key, id);
		}
		#endregion
	}
}

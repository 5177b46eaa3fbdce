/*
 * Stores calendar events and their links to login configurations in two SQLite tables, converting
 * between the domain types CalendarEvent and EventLoginConfigRelation and private row classes used
 * only for reading and writing. Each public method builds SQL text from the table and column name
 * constants, binds values to its named parameters, and runs it on the connection held by the base
 * class. Events are keyed by EventId and relations by the pair EventId and ConfigName.
 * GetEventsForCardId joins both tables to find the events tied to one card. The statements from
 * GetCreateSQLs must have run before any other method can find its tables.
 */
using AldeLin.Calendar;
using AldeLin.Card;
using SQLite;
using System;
using System.Collections.Generic;
using System.Linq;

namespace AldeLin.Database
{

	/// <summary>
	/// Handles CRUD operations for the Calendar database table.
	/// </summary>
	public class CalendarDBManager : SimpleDBManagerBase, ICalendarDBManagerTransaction<object>
	{
		/// <summary>
		/// The same constant names the table in the [Table] mapping attribute, in the CREATE
		/// statement and in every hand-written query, so changing it here keeps all three in step.
		/// </summary>
		private const string TableName = "CalendarEvents";

		/// <summary>
		/// Used in the same three places as TableName; the schema keys this table on EventId and
		/// ConfigName together, so one event can be linked to several configurations but to each of
		/// them only once.
		/// </summary>
		private const string RelationTableName = "EventLoginConfigRelation";

		/// <summary>
		/// Defines a Calendar row.
		/// </summary>
		[Table(TableName)]
		private class CalendarEventRow
		{
			/// <summary>
			/// Marks EventId as the key for the connection's Insert, matching the PRIMARY KEY in
			/// the CREATE statement, so a second insert with the same EventId fails.
			/// </summary>
			[PrimaryKey]
			public string EventId { get; set; }

			public string NAVKey { get; set; }

			public string PageName { get; set; }

			public string Subject { get; set; }

			public string Location { get; set; }

			public DateTime Start { get; set; }

			public DateTime End { get; set; }

			/// <summary>
			/// ExecuteQuery needs a parameterless constructor to create rows of this type from
			/// query results.
			/// </summary>
			public CalendarEventRow()
			{
			}

			/// <summary>
			/// Copies every event field one to one, so this constructor and CreateEventFromRow are
			/// the reverse of each other.
			/// </summary>
			public CalendarEventRow(CalendarEvent calendarEvent)
			{
				EventId = calendarEvent.EventId;
				NAVKey = calendarEvent.NAVKey;
				PageName = calendarEvent.PageName;
				Subject = calendarEvent.Subject;
				Location = calendarEvent.Location;
				Start = calendarEvent.Start;
				End = calendarEvent.End;
			}
		}

		/// <summary>
		/// Defines an EventLoginConfigRelation row.
		/// </summary>
		[Table(RelationTableName)]
		private class EventLoginConfigRelationRow
		{
			public string EventId { get; set; }

			public string ConfigName { get; set; }

			/// <summary>
			/// Nullable so that a relation without a card is stored as NULL in the INT column.
			/// </summary>
			public int? CardId { get; set; }

			/// <summary>
			/// Needed by ExecuteQuery, which creates rows of this type when reading relations.
			/// </summary>
			public EventLoginConfigRelationRow()
			{
			}

			public EventLoginConfigRelationRow(EventLoginConfigRelation relation)
			{
				EventId = relation.EventId;
				ConfigName = relation.ConfigName;
				// Unwraps the card id into its integer; for example, a card id holding 7 stores 7,
				// and a missing card id stores NULL, which CreateRelationFromRow turns back into
				// null.
				CardId = relation.CardId == null ? (int?)null : relation.CardId.Value;
			}
		}


		/// <summary>
		/// Creates a new <see cref="CalendarDBManager"/> instance.
		/// </summary>
		/// <param name="connection">The <see cref="SQLiteConnection"/> to use.</param>
		public CalendarDBManager(SQLiteConnection connection) : base(connection)
		{
		}

		/// <inheritdoc />
		public string[] GetCreateSQLs()
		{
			// Both statements use IF NOT EXISTS, so running them again on a database that already
			// has the tables changes nothing and keeps the existing rows.
			return new[]
			{
				// Calendar Events
				$"CREATE TABLE IF NOT EXISTS [{TableName}] ([EventId] TEXT, [NAVKey] TEXT, [PageName] TEXT, [Subject] TEXT, [Location] TEXT, [Start] DATETIME, [End] DATETIME, PRIMARY KEY (EventId))",
				// Event Login Config Relations
				$"CREATE TABLE IF NOT EXISTS [{RelationTableName}] ([EventId] TEXT, [ConfigName] TEXT, [CardId] INT, PRIMARY KEY ([EventId], [ConfigName]))"
			};
		}

		//*************************************
		// Calendar Events
		//*************************************

		/// <inheritdoc />
		public CalendarEvent GetEvent(string eventId)
		{
			var cmd = _Connection.CreateCommand(GetSelectEventByIdSql());
			// The bound name must match the @EventId parameter in the SQL text; the value is
			// passed as a parameter rather than pasted into the query.
			cmd.Bind(SQLScriptGenerator.GetBindableColumnId(nameof(CalendarEventRow.EventId)), eventId);

			// EventId is the primary key, so the query returns at most one row; finding no row
			// yields null rather than an exception.
			var row = cmd.ExecuteQuery<CalendarEventRow>().FirstOrDefault();
			if (row == null)
			{
				return null;
			}

			return CreateEventFromRow(row);
		}

		/// <inheritdoc />
		public void InsertEvent(CalendarEvent calendarEvent)
		{
			// No upsert happens here: an event whose EventId already exists violates the primary
			// key, so existing events must be changed through UpdateEvent.
			_Connection.Insert(new CalendarEventRow(calendarEvent));
		}

		/// <inheritdoc />
		public void UpdateEvent(CalendarEvent calendarEvent)
		{
			// Each value is bound by parameter name, so the order of the Bind calls need not
			// follow the SET list; EventId only selects the row and is never changed.
			var cmd = _Connection.CreateCommand(GetUpdateEventSql());
			cmd.Bind(SQLScriptGenerator.GetBindableColumnId(nameof(CalendarEventRow.NAVKey)), calendarEvent.NAVKey);
			cmd.Bind(SQLScriptGenerator.GetBindableColumnId(nameof(CalendarEventRow.PageName)), calendarEvent.PageName);
			cmd.Bind(SQLScriptGenerator.GetBindableColumnId(nameof(CalendarEventRow.Subject)), calendarEvent.Subject);
			cmd.Bind(SQLScriptGenerator.GetBindableColumnId(nameof(CalendarEventRow.Location)), calendarEvent.Location);
			cmd.Bind(SQLScriptGenerator.GetBindableColumnId(nameof(CalendarEventRow.Start)), calendarEvent.Start);
			cmd.Bind(SQLScriptGenerator.GetBindableColumnId(nameof(CalendarEventRow.End)), calendarEvent.End);
			cmd.Bind(SQLScriptGenerator.GetBindableColumnId(nameof(CalendarEventRow.EventId)), calendarEvent.EventId);

			// With EventId as primary key the count is 0 or 1; 0 means no event with that id
			// exists, which is reported as an exception instead of inserting the event.
			if (cmd.ExecuteNonQuery() != 1)
			{
				throw new Exception("Calendar Event update failed");
			}
		}

		/// <inheritdoc />
		public List<CalendarEvent> GetEventsForPage(string pageName)
		{
			// Returns an empty list, not null, when no event belongs to the page.
			var cmd = _Connection.CreateCommand(GetCalendarEventsForPageSql());
			cmd.Bind(SQLScriptGenerator.GetBindableColumnId(nameof(CalendarEventRow.PageName)), pageName);

			return CreateEventsFromRows(cmd.ExecuteQuery<CalendarEventRow>());
		}

		/// <inheritdoc />
		public List<CalendarEvent> GetEventsForCardId(string configName, string pageName, OfflineCardId cardId)
		{
            // The filters sit in the ON clause of an INNER JOIN, where they act like a WHERE
            // clause: an event is returned only if it is on the given page and has a relation row
            // for this configuration whose CardId equals the bound value. Since a relation is
            // unique per event and configuration, each event appears at most once. Relations with
            // a NULL CardId never match, because NULL equals no value.
            string sql = $"SELECT * FROM {TableName} INNER JOIN {RelationTableName} ON {TableName}.{nameof(CalendarEventRow.PageName)} = @{nameof(CalendarEventRow.PageName)} AND {RelationTableName}.{nameof(EventLoginConfigRelationRow.EventId)} = {TableName}.{nameof(EventLoginConfigRelationRow.EventId)} AND {RelationTableName}.{nameof(EventLoginConfigRelationRow.ConfigName)} = @{nameof(EventLoginConfigRelationRow.ConfigName)} AND {RelationTableName}.{nameof(EventLoginConfigRelationRow.CardId)} = @{nameof(EventLoginConfigRelationRow.CardId)}";
			var cmd = _Connection.CreateCommand(sql);
			cmd.Bind(SQLScriptGenerator.GetBindableColumnId(nameof(EventLoginConfigRelationRow.ConfigName)), configName);
			cmd.Bind(SQLScriptGenerator.GetBindableColumnId(nameof(CalendarEventRow.PageName)), pageName);
			// cardId must not be null, since its Value is read here; joined columns without a
			// matching property in CalendarEventRow are not mapped into the rows.
			cmd.Bind(SQLScriptGenerator.GetBindableColumnId(nameof(EventLoginConfigRelationRow.CardId)), cardId.Value);

			return CreateEventsFromRows(cmd.ExecuteQuery<CalendarEventRow>());
		}

		/// <inheritdoc />
		public void DeleteEvent(string eventId)
		{
			var cmd = _Connection.CreateCommand(GetDeleteEventByIdSql());
			cmd.Bind(SQLScriptGenerator.GetBindableColumnId(nameof(CalendarEventRow.EventId)), eventId);
			// The affected row count is not checked, so deleting an id that does not exist is
			// silent; relation rows for the event stay in their own table.
			cmd.ExecuteNonQuery();
		}

		/// <inheritdoc />
		public void DeleteEvents()
		{
			// Clears every event but leaves the relation table untouched; DeleteRelations() clears
			// that one.
			var cmd = _Connection.CreateCommand(GetDeleteEventsSql());
			cmd.ExecuteNonQuery();
		}

		//*************************************
		// Event Login Config Relations
		//*************************************

		/// <inheritdoc />
		public void InsertRelation(EventLoginConfigRelation calendarRelation)
		{
			// A relation already stored for the same EventId and ConfigName violates the key, so
			// changing the card of an existing link must go through UpdateRelation.
			_Connection.Insert(new EventLoginConfigRelationRow(calendarRelation));
		}

		/// <inheritdoc />
		public List<EventLoginConfigRelation> GetRelationsForEventId(string eventId)
		{
			// false selects the query filtered by EventId; the parameter bound next must match
			// that choice, since the other query only has a ConfigName parameter.
			var cmd = _Connection.CreateCommand(GetSelectRelationsSql(false));
			cmd.Bind(SQLScriptGenerator.GetBindableColumnId(nameof(EventLoginConfigRelationRow.EventId)), eventId);

			var rows = cmd.ExecuteQuery<EventLoginConfigRelationRow>();

			var result = new List<EventLoginConfigRelation>();
			// The null check turns a missing result into an empty list, so callers receive a list
			// in either case.
			if (rows == null)
			{
				return result;
			}

			foreach (var row in rows)
			{
				result.Add(CreateRelationFromRow(row));
			}

			return result;
		}

		/// <inheritdoc />
		public List<EventLoginConfigRelation> GetRelationsForConfig(string configName)
		{
			// true selects the query filtered by ConfigName, matching the parameter bound next.
			var cmd = _Connection.CreateCommand(GetSelectRelationsSql(true));
			cmd.Bind(SQLScriptGenerator.GetBindableColumnId(nameof(EventLoginConfigRelationRow.ConfigName)), configName);

			var rows = cmd.ExecuteQuery<EventLoginConfigRelationRow>();

			var result = new List<EventLoginConfigRelation>();
			if (rows == null)
			{
				return result;
			}

			foreach (var row in rows)
			{
				result.Add(CreateRelationFromRow(row));
			}

			return result;
		}

		/// <inheritdoc />
		public void UpdateRelation(EventLoginConfigRelation rel)
		{
			var cmd = _Connection.CreateCommand(GetUpdateRelationSql());
			// A missing card id binds as NULL, so the CardId column is cleared rather than set to a
			// number.
			cmd.Bind(SQLScriptGenerator.GetBindableColumnId(nameof(EventLoginConfigRelationRow.CardId)), rel.CardId == null ? (int?)null : rel.CardId.Value);
			cmd.Bind(SQLScriptGenerator.GetBindableColumnId(nameof(EventLoginConfigRelationRow.EventId)), rel.EventId);
			cmd.Bind(SQLScriptGenerator.GetBindableColumnId(nameof(EventLoginConfigRelationRow.ConfigName)), rel.ConfigName);

			// The WHERE clause covers the whole key, so at most one row changes; 0 means the
			// relation does not exist and is reported as an exception.
			if (cmd.ExecuteNonQuery() != 1)
			{
				throw new Exception("Calendar Relation update failed");
			}
		}

		/// <inheritdoc />
		public void DeleteRelations(string configName)
		{
			var cmd = _Connection.CreateCommand(GetDeleteRelationsByConfigSql());
			cmd.Bind(SQLScriptGenerator.GetBindableColumnId(nameof(EventLoginConfigRelationRow.ConfigName)), configName);
			// Removes every relation of the configuration across all events; the events themselves
			// remain.
			cmd.ExecuteNonQuery();
		}

		/// <inheritdoc />
		public void DeleteRelations()
		{
			var cmd = _Connection.CreateCommand(GetDeleteRelationsSql());
			cmd.ExecuteNonQuery();
		}

		/// <inheritdoc />
		public void DeleteRelation(string eventId, string configName)
		{
			var cmd = _Connection.CreateCommand(GetDeleteRelationsByEventAndConfigSql());
			cmd.Bind(SQLScriptGenerator.GetBindableColumnId(nameof(EventLoginConfigRelationRow.EventId)), eventId);
			cmd.Bind(SQLScriptGenerator.GetBindableColumnId(nameof(EventLoginConfigRelationRow.ConfigName)), configName);
			cmd.ExecuteNonQuery();
		}

		//*************************************
		// Queries
		//*************************************

		private static string GetDeleteRelationsByEventAndConfigSql()
		{
			return $"DELETE FROM {RelationTableName} WHERE {nameof(EventLoginConfigRelationRow.EventId)} = @{nameof(EventLoginConfigRelationRow.EventId)} AND {nameof(EventLoginConfigRelationRow.ConfigName)} = @{nameof(EventLoginConfigRelationRow.ConfigName)}";
		}

		private static string GetDeleteRelationsByConfigSql()
		{
			return $"DELETE FROM {RelationTableName} WHERE {nameof(EventLoginConfigRelationRow.ConfigName)} = @{nameof(EventLoginConfigRelationRow.ConfigName)}";
		}

		private static string GetDeleteRelationsSql()
		{
			return $"DELETE FROM {RelationTableName}";
		}

		private static string GetSelectEventByIdSql()
		{
			return $"SELECT * FROM {TableName} WHERE {nameof(CalendarEventRow.EventId)} = @{nameof(CalendarEventRow.EventId)}";
		}

		private static string GetCalendarEventsForPageSql()
		{
			return $"SELECT * FROM {TableName} WHERE {nameof(CalendarEventRow.PageName)} = @{nameof(CalendarEventRow.PageName)}";
		}

		private static string GetDeleteEventByIdSql()
		{
			return $"DELETE FROM {TableName} WHERE {nameof(CalendarEventRow.EventId)} = @{nameof(CalendarEventRow.EventId)}";
		}

		private static string GetDeleteEventsSql()
		{
			return $"DELETE FROM {TableName}";
		}

		/// <summary>
		/// One helper serves both relation lookups; the flag picks the key column the WHERE clause
		/// filters on, and the caller must bind the matching parameter.
		/// </summary>
		private static string GetSelectRelationsSql(bool searchWithConfigName)
		{
			if (searchWithConfigName)
			{
				return $"SELECT * FROM {RelationTableName} WHERE {nameof(EventLoginConfigRelationRow.ConfigName)} = @{nameof(EventLoginConfigRelationRow.ConfigName)}";
			}

			return $"SELECT * FROM {RelationTableName} WHERE {nameof(EventLoginConfigRelationRow.EventId)} = @{nameof(EventLoginConfigRelationRow.EventId)}";
		}

		private static string GetUpdateEventSql()
		{
			return $"UPDATE {TableName} SET " +
				$"{nameof(CalendarEventRow.NAVKey)} = @{nameof(CalendarEventRow.NAVKey)}, " +
				$"{nameof(CalendarEventRow.PageName)} = @{nameof(CalendarEventRow.PageName)}, " +
				$"{nameof(CalendarEventRow.Subject)} = @{nameof(CalendarEventRow.Subject)}, " +
				$"{nameof(CalendarEventRow.Location)} = @{nameof(CalendarEventRow.Location)}, " +
				$"{nameof(CalendarEventRow.Start)} = @{nameof(CalendarEventRow.Start)}, " +
				$"{nameof(CalendarEventRow.End)} = @{nameof(CalendarEventRow.End)} " +
				$"WHERE {nameof(CalendarEventRow.EventId)} = @{nameof(CalendarEventRow.EventId)}";
		}

		/// <summary>
		/// Only CardId is set; EventId and ConfigName identify the row and are never changed by an
		/// update.
		/// </summary>
		private static string GetUpdateRelationSql()
		{
			return $"UPDATE {RelationTableName} SET " +
				$"{nameof(EventLoginConfigRelationRow.CardId)} = @{nameof(EventLoginConfigRelationRow.CardId)} " +
				$"WHERE {nameof(EventLoginConfigRelationRow.EventId)} = @{nameof(EventLoginConfigRelationRow.EventId)} " +
				$"AND {nameof(EventLoginConfigRelationRow.ConfigName)} = @{nameof(EventLoginConfigRelationRow.ConfigName)}";
		}

		private static EventLoginConfigRelation CreateRelationFromRow(EventLoginConfigRelationRow row)
		{
			// Mirrors the relation row constructor: NULL becomes a null card id, and any stored
			// number n becomes new OfflineCardId(n).
			return new EventLoginConfigRelation(row.EventId, row.ConfigName, row.CardId == null ? null : new OfflineCardId(row.CardId.Value));
		}

		private static List<CalendarEvent> CreateEventsFromRows(List<CalendarEventRow> rows)
		{
			// Starting with an empty list makes a null and an empty query result both return an
			// empty list.
			var result = new List<CalendarEvent>();
			if (rows == null)
			{
				return result;
			}

			foreach (var row in rows)
			{
				result.Add(CreateEventFromRow(row));
			}

			return result;
		}

		private static CalendarEvent CreateEventFromRow(CalendarEventRow row)
		{
			return new CalendarEvent(row.EventId, row.NAVKey, row.PageName, row.Subject, row.Location, row.Start, row.End);
		}
	}
}

/*
 * Keeps device calendar entries in step with cards that have start and end fields, using database
 * rows for events and for event-to-login-configuration relations as the link between the two.
 * Refresh is the central path: for each card it finds the linked event by record key or offline
 * card id, then creates, updates, re-creates or deletes the device and database entries; Create
 * and Update reuse it for a single card. One event row may be shared by several login
 * configurations, and the database and device events go only when the last relation is removed.
 * Subclasses supply device calendar access and the permission prompt.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using AldeLin.Card;
using AldeLin.Card.FieldValues;
using AldeLin.Database;
using AldeLin.Login;
using AldeLin.Model;
using AldeLin.Model.Configuration;
using AldeLin.List;
using AldeLin.Utils;

namespace AldeLin.Calendar
{
	public abstract class CalendarManagerBase
	{
		/// <summary>
		/// Prefix of every URL written into device events; GetMNEventsFromCalendar uses it to pick
		/// this app's entries out of the calendar, and GetIdFromUrl strips it to recover the event
		/// id.
		/// </summary>
		protected const string BASE_URL = "aldelin://";

		#region Abstract methods

		protected abstract IEnumerable<DeviceCalendarEvent> GetAllEventsFromCalendar();

		protected abstract DeviceCalendarEvent GetEventFromCalendar(string id);

		protected abstract string CreateEventIntoCalendar(DeviceCalendarEvent ev);

		protected abstract void UpdateEventInCalendar(DeviceCalendarEvent ev);

		protected abstract void DeleteEventFromCalendar(string id);

	    protected abstract void AskPermissionReal(Action<bool> finished);

		#endregion

		#region Public methods

		public virtual bool IsAvailable()
		{
			return true;
		}

        /// <summary>
        /// With a null callback this blocks on readyEvent until AskPermissionReal reports back,
        /// then returns the reported value. With a callback it returns at once, so the return value
        /// is the reported one only if AskPermissionReal invoked its callback before returning;
        /// otherwise it is false and the answer arrives through finished.
        /// </summary>
        public bool AskPermission(Action<bool> finished)
        {
			var isPermissionEnabled = false;
			var readyEvent = new ManualResetEvent(false);
			AskPermissionReal(enabled =>
			    {
			        isPermissionEnabled = enabled;
			        if (finished == null)
			        {
			            readyEvent.Set();
			            return;
			        }
			        finished(isPermissionEnabled);
			    });
			if (finished == null)
			{
				readyEvent.WaitOne();
			}

			return isPermissionEnabled;
		}

		/// <summary>
		/// isDeletionPossible must be true only when cards holds every card of the page, because
		/// any event whose key matches no card is then deleted. Per card: no event and both times
		/// set creates one; an event but a missing time deletes it with all its relations; an event
		/// whose device entry is gone is re-created; otherwise changed data or a newly filled key
		/// updates both sides, and the current configuration's relation is added or given the card
		/// id.
		/// </summary>
		public void Refresh(Page page, IEnumerable<Card.Card> cards, bool isDeletionPossible, IAppDBManager db)
		{
			var configName = GetCurrentLoginConfig().ConfigurationName;
			// Configurations pointing at the same server, instance, tenant and company; an event
			// linked to any of them is found for this card too, which leads to an update instead
			// of a second device event.
			var sameConfigNames = CollectSameConfigNames(configName);

			var dbEventsForPage = db.GetCalendarEventsForPage(page.Name);

			if (isDeletionPossible)
			{
				DeleteEventsOfMissingCards(cards, dbEventsForPage, configName, db);
			}

			foreach (Card.Card card in cards)
			{
				bool areStartAndEndTimeFilled = AreStartAndEndTimeFilled(card);

				IList<EventLoginConfigRelation> relations;
                CalendarEvent dbEvent = SearchForEventInDb(configName, card, dbEventsForPage, sameConfigNames, db, out relations);

				if (dbEvent == null)
				{
					if (areStartAndEndTimeFilled)
					{
						CreateNewEvent(card, configName, db);
					}
					continue;
				}

				if (!areStartAndEndTimeFilled)
				{
					DeleteEventByEventId(dbEvent.EventId, db);
					continue;
				}

				DeviceCalendarEvent deviceEvent = GetEventFromCalendar(dbEvent.EventId);

				if (deviceEvent == null)
				{
					deviceEvent = CreateFromDeviceMissingEvent(configName, db, card, dbEvent);
				}
				else
				{
					CalendarEvent cardDbEvent = CreateDbEvent(card);
                    // Besides a data change, an event stored before the card had a key is updated
                    // once the key is filled, so later lookups by key find it.
                    if (!CompareEventsData(dbEvent, cardDbEvent) || (string.IsNullOrEmpty(dbEvent.NAVKey) && card.KeyFilled))
					{
						UpdateDevicEvent(deviceEvent, cardDbEvent);
					    // CreateDbEvent leaves EventId unset, so the existing id is copied in
					    // before the row is written.
					    cardDbEvent.EventId = dbEvent.EventId;
						db.UpdateCalendarEvent(cardDbEvent);
					}

					// Update event-login relations
				    var relation = relations == null ? null : (from rel in relations where rel.ConfigName == configName select rel).FirstOrDefault();
				    if (relation == null)
					{
                        relation = new EventLoginConfigRelation(deviceEvent.Id, configName, card.OfflineCardId);
						db.InsertCalendarRelation(relation);
					}
                    else if (relation.CardId == null && card.OfflineCardId != null)
                    {
                        // A relation created before the card had an offline id receives it now.
                        relation.CardId = card.OfflineCardId;
                        db.UpdateCalendarRelation(relation);
                    }
				}
			}
		}

		/// <summary>
		/// Uses the edited values; a null or minimum value in either field counts as unfilled,
		/// which Refresh treats as the card having no event.
		/// </summary>
		private static bool AreStartAndEndTimeFilled(Card.Card card)
		{
			IFieldValue startFielValue = card.GetCardItemByField(card.Page.CalendarStartField).ValueModified;
            IFieldValue endFieldValue = card.GetCardItemByField(card.Page.CalendarEndField).ValueModified;

			return (!(startFielValue.IsNull || startFielValue.IsMinValue || endFieldValue.IsNull || endFieldValue.IsMinValue));
		}

        public void Reset(IAppDBManager db, bool isPermissionToCalendarGranted)
        {
            Reset(GetCurrentLoginConfig().ConfigurationName, db, isPermissionToCalendarGranted);
        }

		/// <summary>
		/// Removes this configuration's link to each of its events; an event still linked to
		/// another configuration stays in the database and on the device.
		/// </summary>
		public void Reset(string configName, IAppDBManager db, bool isPermissionToCalendarGranted)
		{
			var rels = db.GetCalendarRelationsForConfig(configName);

			foreach (var rel in rels)
			{
			    DeleteEventAndRelation(configName, db, rel, isPermissionToCalendarGranted);
			}
		}

        /// <summary>
        /// Device deletion covers only entries whose URL starts with BASE_URL and is skipped
        /// without permission; both database tables are emptied either way.
        /// </summary>
        public void ResetAll(IAppDBManager db, bool isPermissionToCalendarGranted)
        {
            if (isPermissionToCalendarGranted)
            {
            	var events = GetMNEventsFromCalendar();
                foreach (var ev in events)
                {
                    DeleteEventFromCalendar(ev.Id);
                }
            }

            db.DeleteCalendarEvents();
            db.DeleteCalendarRelations();
        }

		/// <summary>
		/// Drops this configuration's links to events of pages that are missing from pages or no
		/// longer support the calendar. dictPages caches each page name's verdict, so pages is
		/// searched once per page rather than once per event.
		/// </summary>
		public void CheckCalendarPages(string configName, IAppDBManager db, IList<Page> pages, bool isPermissionToCalendarGranted)
		{
			var dictPages = new Dictionary<string, bool>();

			var rels = db.GetCalendarRelationsForConfig(configName);

			foreach (var rel in rels)
			{
				var ev = db.GetCalendarEvent(rel.EventId);

				bool isCalendarSupported;
				if (!dictPages.TryGetValue(ev.PageName, out isCalendarSupported))
				{
                    Page page = pages.FirstOrDefault(p => p.Name == ev.PageName);
					isCalendarSupported = (page != null) && page.IsCalendarSupported;
					dictPages[ev.PageName] = isCalendarSupported;
				}

				if (!isCalendarSupported)
				{
                    DeleteEventAndRelation(configName, db, rel, isPermissionToCalendarGranted);
				}
			}
		}

		/// <summary>
		/// Deletion of other events stays off because only one card is passed.
		/// </summary>
		public void Create(Card.Card card, IAppDBManager db)
		{
			Refresh(card.Page, new[] { card }, false, db);
		}

		public void Update(Card.Card card, IAppDBManager db)
		{
			Refresh(card.Page, new[] { card }, false, db);
		}

		/// <summary>
		/// Removes only the current configuration's link; the device event goes only when that was
		/// its last relation. A keyed card is matched by version-free key, stopping at the first
		/// event this configuration was linked to. An unkeyed card is matched by offline id, where
		/// more than one hit throws and none does nothing.
		/// </summary>
		public void Delete(Card.Card card, IAppDBManager db)
		{
			var configName = GetCurrentLoginConfig().ConfigurationName;
			var dbEventsForPage = db.GetCalendarEventsForPage(card.Page.Name);

			if (card.KeyFilled)
			{
                var cardKeyWithoutVersion = NAVKeyHelper.GetUniqueIdFromKey(card.Key);
				foreach (var ev in dbEventsForPage.Where(e => NAVKeyHelper.GetUniqueIdFromKey(e.NAVKey) == cardKeyWithoutVersion))
				{
					if (DeleteEventByEventId(ev.EventId, configName, db))
					{
					    break;
					}
				}
			}
			else
			{
				var calEvents = db.GetCalendarEventsByCardId(configName, card.Page.Name, card.OfflineCardId);
				if (calEvents.Count > 1)
				{
					ThrowTooManyEventsFoundException(card);
					return;
				}
				else if (calEvents.Count == 0)
				{
					return;
				}
				DeleteEventByEventId(calEvents.First().EventId, configName, db);
			}
		}

		#endregion

		#region Private methods

        /// <summary>
        /// Runs when the database knows an event whose device entry has vanished. A new device
        /// entry is created, and the old row and each of its relations move to the new id, with the
        /// relations taking the card's offline id. The stored row keeps its previous data and only
        /// EventId changes, so the next Refresh compares that data with the card again.
        /// </summary>
        private DeviceCalendarEvent CreateFromDeviceMissingEvent(string configName, IAppDBManager db, Card.Card card, CalendarEvent dbEvent)
		{
			DeviceCalendarEvent deviceEvent = CreateDeviceEventAndSetUrl(card);
            db.DeleteCalendarEvent(dbEvent.EventId);

		    var relations = db.GetCalendarRelationsForEventId(dbEvent.EventId);
            foreach (var rel in relations)
            {
                db.DeleteCalendarRelation(dbEvent.EventId, rel.ConfigName);
                var newRel = new EventLoginConfigRelation(deviceEvent.Id, rel.ConfigName, card.OfflineCardId);
                db.InsertCalendarRelation(newRel);
            }

		    dbEvent.EventId = deviceEvent.Id;
			db.InsertCalendarEvent(dbEvent);
			return deviceEvent;
		}

		/// <summary>
		/// The device entry is created first because its id keys both database rows; the two rows
		/// are then inserted in one transaction.
		/// </summary>
		private void CreateNewEvent(Card.Card card, string configName, IAppDBManager db)
		{
			DeviceCalendarEvent deviceEvent = CreateDeviceEventAndSetUrl(card);
			CalendarEvent dbEvent = CreateDbEventFromDeviceEvent(card.Page, card, deviceEvent);
			var eventLoginConfigRelation = new EventLoginConfigRelation(deviceEvent.Id, configName, card.OfflineCardId);

			db.RunInTransaction(() =>
				{
					db.InsertCalendarEvent(dbEvent);
					db.InsertCalendarRelation(eventLoginConfigRelation);
				});
		}

		private DeviceCalendarEvent CreateDeviceEventAndSetUrl(Card.Card card)
		{
			DeviceCalendarEvent deviceEvent = CreateDeviceEvent(card);
			deviceEvent.Id = CreateEventIntoCalendar(deviceEvent);
			deviceEvent.Url = GetUrlFromId(deviceEvent.Id);
			UpdateEventInCalendar(deviceEvent);
			return (deviceEvent);
		}

        /// <summary>
        /// Looks up by record key first, comparing keys without version so a newer version of the
        /// same record still matches, and takes the first such event linked to this or an
        /// equivalent configuration. Failing that, the offline card id is tried: exactly one event
        /// is returned with a relation built in memory for the current configuration, more than one
        /// throws, and none returns null. relations is null whenever null is returned.
        /// </summary>
        private static CalendarEvent SearchForEventInDb(string configName, Card.Card card, List<CalendarEvent> dbEventsForPage, IEnumerable<string> sameConfigNames, IAppDBManager db, out IList<EventLoginConfigRelation> relations)
        {
            if (!string.IsNullOrEmpty(card.Key))
            {
                var keyWithoutVersion = NAVKeyHelper.GetUniqueIdFromKey(card.Key);
                foreach (var dbEv in dbEventsForPage.Where(dbEv => NAVKeyHelper.GetUniqueIdFromKey(dbEv.NAVKey) == keyWithoutVersion))
                {
                    relations = db.GetCalendarRelationsForEventId(dbEv.EventId).Where(r => r.ConfigName == configName || sameConfigNames.Contains(r.ConfigName)).ToList();
                    if (relations.Count > 0) return dbEv;
                }
				if (card.OfflineCardId == null)
				{
					relations = null;
					return null;
				}
			}

			if (card.OfflineCardId == null)
            {
                relations = null;
                return null;
            }

			var dbEvents = db.GetCalendarEventsByCardId(configName, card.Page.Name, card.OfflineCardId);
			if (dbEvents.Count > 1)
			{
				throw new Exception("Too many calendar events found " + card.Page.Name + ", " + card.OfflineCardId.Value);
			}
			else if (dbEvents.Count == 0)
			{
                relations = null;
				return null;
			}
            relations = new List<EventLoginConfigRelation>(new[] { new EventLoginConfigRelation(dbEvents[0].EventId, configName, card.OfflineCardId) });
            return dbEvents[0];
        }

		/// <summary>
		/// The query is lazy, so GetLoginConfigurations and GetCurrentLoginConfig run again on each
		/// enumeration.
		/// </summary>
		protected IEnumerable<string> CollectSameConfigNames(string configName)
		{
			return GetLoginConfigurations().Where(lc => lc.ConfigurationName != configName && CompareLoginConfigs(GetCurrentLoginConfig(), lc)).Select(lc => lc.ConfigurationName);
		}

		/// <summary>
		/// Compares version-free keys, so an event is kept as long as any card shares its record
		/// key. Only the current configuration's link is removed, and the event goes with it only
		/// if that link was the last one.
		/// </summary>
		private void DeleteEventsOfMissingCards(IEnumerable<Card.Card> cards, List<CalendarEvent> dbEventsForPage, string configName, IAppDBManager db)
		{
			foreach (var dbEv in dbEventsForPage)
			{
                var keyWithoutVersion = NAVKeyHelper.GetUniqueIdFromKey(dbEv.NAVKey);
				var notFound = (cards.FirstOrDefault(c => NAVKeyHelper.GetUniqueIdFromKey(c.Key) == keyWithoutVersion) == null);
				if (notFound)
				{
					// Card not exists any more => delete it
					DeleteEventByEventId(dbEv.EventId, configName, db);
				}
			}
		}

		/// <summary>
		/// Returns false and changes nothing when this configuration has no link to the event.
		/// relations is read before the delete, so a count of 1 means the removed link was the
		/// last, and only then are the database row and device entry removed.
		/// </summary>
		private bool DeleteEventByEventId(string eventId, string configName, IAppDBManager db)
		{
			var relations = db.GetCalendarRelationsForEventId(eventId);
			if (relations.FirstOrDefault(r => r.ConfigName == configName) == null)
			{
				return false;
			}
			db.DeleteCalendarRelation(eventId, configName);

			// If it is the last relation => delete event
			if (relations.Count == 1)
			{
				db.DeleteCalendarEvent(eventId);
				DeleteEventFromCalendar(eventId);
			}
			return true;
		}

		/// <summary>
		/// Unlike the overload above, this removes every configuration's link as well as the row
		/// and the device entry; Refresh uses it when a card has lost its start or end time.
		/// </summary>
		private void DeleteEventByEventId(string eventId, IAppDBManager db)
		{
            var relations = db.GetCalendarRelationsForEventId(eventId);
            foreach (var rel in relations)
            {
                db.DeleteCalendarRelation(eventId, rel.ConfigName);
            }
            db.DeleteCalendarEvent(eventId);
            DeleteEventFromCalendar(eventId);
		}

		/// <summary>
		/// Missing-card deletion is allowed only when neither filter list has entries, since a
		/// filtered list does not hold every card of the page.
		/// </summary>
		public void Refresh(Page page, IEnumerable<ListItem> listItems, IList<FilterCriteria> predefinedFilters, IList<FilterCriteria> configuredFilters, IAppDBManager db)
		{
		    IEnumerable<Card.Card> cards = listItems.Select((ListItem listItem) => CardCreator.CreateCard(page, listItem));
			Refresh(page, cards, ((predefinedFilters == null || predefinedFilters.Count == 0) && (configuredFilters == null || configuredFilters.Count == 0)), db);
		}

		/// <summary>
		/// A missing start or end becomes DateTime.MinValue. An end before the start is raised to
		/// the start: start 10:00 with end 09:00 gives end 10:00. Location comes from the card's
		/// address text and Subject from its first line.
		/// </summary>
		private static T CreateEventFromCard<T>(Card.Card card) where T : ICalendarEventData, new()
		{
			DateTime? startValue = card.GetCardItemByField(card.Page.CalendarStartField).GetDateTime();
			DateTime? endValue = card.GetCardItemByField(card.Page.CalendarEndField).GetDateTime();
			DateTime start = (startValue != null) ? startValue.Value : DateTime.MinValue;
			DateTime end = (endValue != null) ? endValue.Value : DateTime.MinValue;
			if (end < start)
			{
				end = start;
			}

			var calEvent = new T
				               {
					Start = start, 
					End = end,
					Location = ExtraActionHelperBase.GetAddressText(card), 
					Subject = card.FirstLine
				};
			return calEvent;
		}

		/// <summary>
		/// EventId stays unset; callers copy it in when they need it.
		/// </summary>
		public static CalendarEvent CreateDbEvent(Card.Card card)
		{
			var calEvent = CreateEventFromCard<CalendarEvent>(card);
            calEvent.PageName = card.Page.Name;
            calEvent.NAVKey = card.Key;
            return calEvent;
		}

		private static DeviceCalendarEvent CreateDeviceEvent(Card.Card card)
		{
			DeviceCalendarEvent calEvent = CreateEventFromCard<DeviceCalendarEvent>(card);
			calEvent.IsAllDay = CalculateIsAllDay(calEvent.Start, calEvent.End);
			return (calEvent);
		}

		/// <summary>
		/// Compares in local time, and values of another Kind go through ToLocalTime, which treats
		/// Unspecified as UTC. The event is all-day only when both ends fall exactly on midnight:
		/// 00:00 to 00:00 the next day qualifies, but 00:00 to 23:59 does not.
		/// </summary>
		private static bool CalculateIsAllDay(DateTime start, DateTime end)
		{
			var localStart = start.Kind == DateTimeKind.Local ? start : start.ToLocalTime();
			var localEnd = end.Kind == DateTimeKind.Local ? end : end.ToLocalTime();
			return localStart.TimeOfDay == TimeSpan.Zero && localEnd.TimeOfDay == TimeSpan.Zero;
		}

		private static CalendarEvent CreateDbEventFromDeviceEvent(Page page, Card.Card card, DeviceCalendarEvent deviceEvent)
		{
			return new CalendarEvent
				       {
					       EventId = deviceEvent.Id,
					       Start = deviceEvent.Start,
					       End = deviceEvent.End,
					       Location = deviceEvent.Location,
					       Subject = deviceEvent.Subject,
					       PageName = page.Name,
					       NAVKey = card.Key,
				       };
		}

		/// <summary>
		/// Writes the card data into the device entry with a recomputed all-day flag, then saves it
		/// to the calendar.
		/// </summary>
		private void UpdateDevicEvent(DeviceCalendarEvent deviceEvent, CalendarEvent dbEvent)
		{
			deviceEvent.UpdateData(dbEvent, CalculateIsAllDay(dbEvent.Start, dbEvent.End));
			UpdateEventInCalendar(deviceEvent);
		}

		/// <summary>
		/// Compares only times, location and subject; key, page and id are ignored, so Refresh
		/// checks a newly filled key separately.
		/// </summary>
		public static bool CompareEventsData(ICalendarEventData ev1, ICalendarEventData ev2)
		{
			return (
				ev1.Start == ev2.Start &&
				ev1.End == ev2.End &&
				ev1.Location == ev2.Location &&
				ev1.Subject == ev2.Subject
				);
		}

		private static void ThrowTooManyEventsFoundException(Card.Card card)
		{
			throw new Exception("Too many calendar events found " + card.Page.Name + ", " + card.OfflineCardId.Value);
		}

		protected virtual string GetUrlFromId(string id)
		{
			return string.Format("{0}{1}", BASE_URL, id);
		}

		protected virtual string GetIdFromUrl(string url)
		{
			return (url.Remove(0, BASE_URL.Length));
		}

		/// <summary>
		/// Instance is compared case-insensitively; server, tenant and company must match exactly.
		/// </summary>
		private static bool CompareLoginConfigs(LoginConfiguration lc1, LoginConfiguration lc2)
		{
			return (
				(lc1.Server == lc2.Server) &&
				(lc1.Instance.ToLower() == lc2.Instance.ToLower()) &&
				(lc1.Tenant == lc2.Tenant) &&
				(lc1.Company == lc2.Company)
				);
		}

		protected virtual LoginConfiguration GetCurrentLoginConfig()
		{
			return (SessionManager.Instance.LoginConfiguration);
		}

		protected virtual IEnumerable<LoginConfiguration> GetLoginConfigurations()
		{
			return LoginConfigurationManager.Instance.Get().Cast<LoginConfiguration>();
		}

		protected virtual IEnumerable<Page> GetPages()
		{
			return SessionManager.Instance.Configuration.Pages;
		}

		/// <summary>
		/// When logged in, returns one entry for the current configuration, or null if the event is
		/// not linked to it. Otherwise it returns one entry per linked configuration and loads the
		/// event row at most once; with no relations the list is empty.
		/// </summary>
		public IList<CalendarCardOpenInfo> CreateCalendarCardOpenInfo(string url, bool loggedIn, IAppDBManager appDBManager)
		{
			var eventId = GetIdFromUrl(url);
			var relations = appDBManager.GetCalendarRelationsForEventId(eventId);
			CalendarEvent ev = null;

			if (loggedIn)
			{
				var currentConfigName = GetCurrentLoginConfig().ConfigurationName;
				var relation = (from x in relations where x.ConfigName == currentConfigName select x).FirstOrDefault();
				if (relation == null)
				{
					return (null);
				}
				ev = appDBManager.GetCalendarEvent(eventId);
                return (new[] { new CalendarCardOpenInfo(ev.PageName, ev.NAVKey, relation.CardId, currentConfigName) });
			}

            var result = new List<CalendarCardOpenInfo>();
            foreach (var relation in relations)
			{
				if (ev == null)
				{
					ev = appDBManager.GetCalendarEvent(eventId);
				}
                result.Add(new CalendarCardOpenInfo(ev.PageName, ev.NAVKey, relation.CardId, relation.ConfigName));
            }
			return (result);
		}

		protected virtual IEnumerable<DeviceCalendarEvent> GetMNEventsFromCalendar()
		{
			var result = from deviceEvent in GetAllEventsFromCalendar()
						 where (deviceEvent.Url != null && deviceEvent.Url.StartsWith(BASE_URL))
						 select deviceEvent;
			return (result);
		}

        /// <summary>
        /// Relations are counted before the delete, so a count of 1 means this was the last link.
        /// Only then is the event row removed, along with the device entry if permission was
        /// granted.
        /// </summary>
        private void DeleteEventAndRelation(string configName, IAppDBManager db, EventLoginConfigRelation rel, bool isPermissionToCalendarGranted)
        {
			var relations = db.GetCalendarRelationsForEventId(rel.EventId);
			db.DeleteCalendarRelation(rel.EventId, configName);
            if (relations.Count == 1)
            {
                db.DeleteCalendarEvent(rel.EventId);
                if (isPermissionToCalendarGranted)
                {
                    DeleteEventFromCalendar(rel.EventId);
                }
            }
        }
		#endregion
	}
}

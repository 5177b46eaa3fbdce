/*
 * Pairs a calendar event id with a configuration name and an offline card id; all three come from
 * the constructor and stay writable.
 */
using AldeLin.Card;

namespace AldeLin.Calendar
{
    public class EventLoginConfigRelation
    {
        public string EventId { get; set; }
        public string ConfigName { get; set; }
        public OfflineCardId CardId { get; set; }

        public EventLoginConfigRelation(string eventId, string configName, OfflineCardId cardId)
        {
            EventId = eventId;
            ConfigName = configName;
            CardId = cardId;
        }
    }
}

/*
 * Holds one keyed row of string values plus an optional offline card id.
 */
using AldeLin.Card;
using System.Linq;

namespace AldeLin.Model {
    public class DataItem {
        public string Key { get; private set; }
        public string[] Values { get; private set; }
        public OfflineCardId OfflineCardId { get; set; }
        
        public DataItem(string key, int valueCount) {
            Key = key;
            // Every slot starts as an empty string rather than null; a negative count throws.
            Values = Enumerable.Repeat("", valueCount).ToArray();
        }

        public DataItem(string key, int valueCount, OfflineCardId offlineCardId)
            : this(key, valueCount) {
                OfflineCardId = offlineCardId;
        }
    }
}

/*
 * One row holding a key and valueCount positional values, each starting as an empty string rather
 * than null; the array's size is fixed, but its elements remain writable.
 */
using System.Linq;

namespace AldeLin.Model {
    public class DataItem {
        public string Key { get; private set; }
        public string[] Values { get; private set; }

        public Card.OfflineCardId OfflineCardId { get; set; }

        public DataItem(string key, int valueCount) {
            Key = key;
            Values = Enumerable.Repeat("", valueCount).ToArray();
        }

        public DataItem(string key, int valueCount, Card.OfflineCardId offlineCardId)
            : this(key, valueCount) {
                OfflineCardId = offlineCardId;
        }
    }
}

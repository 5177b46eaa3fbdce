/*
 * A single tag read from the hardware. It holds the Id, read count and signal strength, plus the
 * decoded URI, text and tag values that are filled in later.
 */
using System.Collections.Generic;
using System.Text;

namespace AldeLin.RFID
{
    public class RFIDReadItem
    {
        public string Id { get; private set; }
        public int SeenCount { get; set; }
        public short RSSI { get; set; }

        public Dictionary<string, string> TagValues { get; set; }
        public string TagUri { get; set; }
        public string Text { get; set; }

        public int RelativeDistance { get; set; }      

        /// <summary>
        /// Leaves Id null. The locate reset marker is built this way.
        /// </summary>
        public RFIDReadItem()
        {
        }

        public RFIDReadItem(string id, int count, short rssi)
        {
            Id = id;
            SeenCount = count;
            RSSI = rssi;
        }

        /// <summary>
        /// Writes one "key: value" line per tag value, and returns an empty string when TagValues
        /// is null.
        /// </summary>
        public string GetTagValuesString()
        {
            StringBuilder strBuilder = new StringBuilder();

            if (TagValues != null)
            {
                foreach (var tag in TagValues)
                {
                    strBuilder.AppendFormat("{0}: {1}", tag.Key, tag.Value);
                    strBuilder.AppendLine();
                }
            }

            return strBuilder.ToString();
        }

        public override string ToString()
        {
            return string.Format("Id:{0} SeenCount:{1} RSSI:{2}", Id, SeenCount, RSSI);
        }
    }
}

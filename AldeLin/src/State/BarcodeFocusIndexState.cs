/*
 * Records barcode-scan focus as a PageFocusState plus three lists: card page indices, focused
 * field names and focused set types. The lists serialize as XML arrays with short item names.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace AldeLin.State
{
    public class BarcodeFocusIndexState
    {
        public PageFocusState PageFocusState { get; set; }
        [XmlArray("CardPageIndices", IsNullable = false)]
        [XmlArrayItem(typeof(int), ElementName = "I")]
        public List<int> CardPageIndices { get; set; }
        [XmlArray("CardPageFocusedFieldsNames", IsNullable = false)]
        [XmlArrayItem(typeof(string), ElementName = "F")]
        public List<string> CardPageFocusedFieldsNames { get; set; }
        [XmlArray("CardPageFocusedSetTypes", IsNullable = false)]
        [XmlArrayItem(typeof(string), ElementName = "ST")]
        public List<string> CardPageFocusedSetTypes { get; set; }

        /// <summary>
        /// All three lists start empty, so they are never null after construction. Nothing here
        /// keeps their lengths equal. With IsNullable false, a list later set to null is left out
        /// of the XML.
        /// </summary>
        public BarcodeFocusIndexState()
        {
            this.CardPageIndices = new List<int>();
            this.CardPageFocusedFieldsNames = new List<string>();
            this.CardPageFocusedSetTypes = new List<string>();
        }
    }
}

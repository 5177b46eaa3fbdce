/*
 * Defines the XML shape of a script run result, read with XmlSerializer. The root "Result" element
 * holds ChangeLogs, an optional Error string and a batch of ChangeLog elements. Each ChangeLog
 * element carries attributes for its type, card, page, field and parent, plus nullable value
 * elements. ChangeLogItems.Add consumes these records to rebuild cards and entries.
 */
using AldeLin.Card;
using AldeLin.Model.Configuration;
using AldeLin.Offline;

using System.IO;
using System.Xml.Serialization;
using Newtonsoft.Json;

namespace AldeLin.Offline
{
    /// <summary>
    /// The class wraps the results of NAV logic running on the mobile device.
    /// </summary>
    [XmlRootAttribute("Result", IsNullable = false)]
    public class JavaScriptExecutionResultXml
    {
        public JSChangeLogItems ChangeLogs { get; set; }

        public string Error { get; set; }

		/// <summary>
		/// Deserializes the whole stream at once; XmlSerializer raises InvalidOperationException
		/// when the XML does not match this shape.
		/// </summary>
		public static JavaScriptExecutionResultXml ReadFrom(Stream stream)
        {
            XmlSerializer deserializer = new XmlSerializer(typeof(JavaScriptExecutionResultXml));
            return (JavaScriptExecutionResultXml)deserializer.Deserialize(stream);
        }
    }
}

namespace AldeLin.Offline
{
    public class JSChangeLogItems
    {
        [XmlAttribute("processedIndex")]
        public int ProcessedIndex { get; set; }

        /// <summary>
        /// Each repeated ChangeLog element becomes one array item, kept in document order, which
        /// the fold-updates-into-insert logic relies on.
        /// </summary>
        [XmlElement("ChangeLog")]
        public JSChangeLogItem[] Items { get; set; }
    }

	public class JSChangeLogItem
    {
        [XmlAttribute("type")]
        public JSChangeLogItemTypeEnum Type { get; set; }

        [XmlAttribute("cardId")]
        public int OfflineCardId { get; set; }

        [XmlAttribute("pageName")]
        public string PageName { get; set; }

        [XmlAttribute("fieldName")]
        public string FieldName { get; set; }

        /// <summary>
        /// IsNullable lets xsi:nil give a null value, which is distinct from an empty string.
        /// </summary>
        [XmlElement("OriginalValue", IsNullable=true)]
        public string OriginalValue { get; set; }

        [XmlElement("NewValue", IsNullable = true)]
        public string NewValue { get; set; }

        [XmlAttribute("parentCardId")]
        public int ParentOfflineCardId { get; set; }

        [XmlAttribute("parentNAVKey")]
        public string ParentNAVKey { get; set; }

        [XmlAttribute("parentPageName")]
        public string ParentPageName { get; set; }

        [XmlAttribute("parentFieldName")]
        public string ParentFieldName { get; set; }
        
        [XmlAttribute("validate")]
        public bool Validate { get; set; }

        [XmlAttribute("processedIndex")]
        public int ProcessedIndex { get; set; }

        /// <summary>
        /// Having no XML attribute, this property maps to a child element named IsInitial and is
        /// false when that element is absent.
        /// </summary>
        public bool IsInitial { get; set; }

        [XmlAttribute("id")]
        public string Id { get; set; }
    }
}

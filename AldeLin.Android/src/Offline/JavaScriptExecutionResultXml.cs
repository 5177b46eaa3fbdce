/*
 * Maps the XML result of a script run onto objects: either the change-log items it produced, with
 * a processed index, or an error text. ReadFrom deserializes one whole document from a stream.
 */
using System;
using System.IO;
using System.Xml.Serialization;

namespace AldeLin.Offline
{
	[XmlRoot("Result", IsNullable = false)]
	public class JavaScriptExecutionResultXml
	{
		public JSChangeLogItems ChangeLogs { get; set; }

		public string Error { get; set; }

		public static JavaScriptExecutionResultXml ReadFrom(Stream stream)
		{
			XmlSerializer serializer = new XmlSerializer(typeof(JavaScriptExecutionResultXml));
			return (JavaScriptExecutionResultXml)serializer.Deserialize(stream);
		}
	}

    public class JSChangeLogItems
    {
        [XmlAttribute("processedIndex")]
        public int ProcessedIndex { get; set; }

        /// <summary>
        /// ChangeLog elements sit directly inside ChangeLogs, with no wrapping array element.
        /// </summary>
        [XmlElement("ChangeLog")]
        public JSChangeLogItem[] Items { get; set; }
    }

	public class JSChangeLogItem
	{
		[XmlAttribute("type")]
		public JSChangeLogItemTypeEnum Type { get; set; }

		/// <summary>
		/// An absent attribute leaves 0 here and in the other int attributes.
		/// </summary>
		[XmlAttribute("cardId")]
		public int OfflineCardId { get; set; }

        [XmlAttribute("pageName")]
		public String PageName { get; set; }

        [XmlAttribute("fieldName")]
		public String FieldName { get; set; }

        /// <summary>
        /// Nullable elements let xsi:nil produce null, as distinct from an empty string.
        /// </summary>
        [XmlElement("OriginalValue", IsNullable = true)]
		public String OriginalValue { get; set; }

        [XmlElement("NewValue", IsNullable = true)]
		public String NewValue { get; set; }

        [XmlAttribute("parentCardId")]
		public int ParentOfflineCardId { get; set; }

		[XmlAttribute("parentNAVKey")]
		public String ParentNAVKey { get; set; }

		[XmlAttribute("parentPageName")]
		public String ParentPageName { get; set; }

		[XmlAttribute("parentFieldName")]
		public String ParentFieldName { get; set; }

        [XmlAttribute("validate")]
        public bool Validate { get; set; }

        [XmlAttribute("processedIndex")]
        public int ProcessedIndex { get; set; }

        /// <summary>
        /// Without an attribute mapping, XmlSerializer reads this value from an IsInitial child
        /// element.
        /// </summary>
        public bool IsInitial { get; set; }

        [XmlAttribute("id")]
        public String Id { get; set; }
	}
}

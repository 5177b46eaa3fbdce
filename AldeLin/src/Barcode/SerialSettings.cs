using System.IO;
using System.Xml.Serialization;

namespace AldeLin.Barcode
{
    /// <summary>
    /// Serial port settings stored as XML with short element names; renaming an XmlElement name
    /// makes earlier saved XML lose that value on load.
    /// </summary>
    public class SerialSettings
    {
        /// <summary>
        /// Gets or sets the name of the port.
        /// </summary>
        /// <value>
        /// The name of the port.
        /// </value>
        [XmlElement(ElementName = "Po")]
        public string PortName { get; set; }

        /// <summary>
        /// Gets or sets the baud rate.
        /// </summary>
        /// <value>
        /// The baud rate.
        /// </value>
        [XmlElement(ElementName = "B")]
        public int BaudRate { get; set; }

        /// <summary>
        /// Gets or sets the parity.
        /// </summary>
        /// <value>
        /// The parity.
        /// </value>
        [XmlElement(ElementName = "Pa")]
        public int Parity { get; set; }

        /// <summary>
        /// Gets or sets the data bits.
        /// </summary>
        /// <value>
        /// The data bits.
        /// </value>
        [XmlElement(ElementName = "Da")]
        public int DataBits { get; set; }

        /// <summary>
        /// Gets or sets the stop bits.
        /// </summary>
        /// <value>
        /// The stop bits.
        /// </value>
        [XmlElement(ElementName = "S")]
        public int StopBits { get; set; }

        /// <summary>
        /// Gets or sets the handshake.
        /// </summary>
        /// <value>
        /// The handshake.
        /// </value>
        [XmlElement(ElementName = "H")]
        public int Handshake { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [DTR enable].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [DTR enable]; otherwise, <c>false</c>.
        /// </value>
        [XmlElement(ElementName = "Dt")]
        public bool DtrEnable { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [RTS enable].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [RTS enable]; otherwise, <c>false</c>.
        /// </value>
        [XmlElement(ElementName = "Rt")]
        public bool RtsEnable { get; set; }

        /// <summary>
        /// Serializes an object to XML string.
        /// </summary>
        /// <param name="settings">The object to serialize.</param>
        /// <returns></returns>
        public static string ToXML(SerialSettings settings)
        {
            // A null settings object gives null rather than an empty XML document.
            if (settings == null)
            {
                return null;
            }

            StringWriter StringWriter = new StringWriter();
            // Serializes by the runtime type, so a subclass instance is written with its own
            // type's shape.
            XmlSerializer Serializer = new XmlSerializer(settings.GetType());
            Serializer.Serialize(StringWriter, settings);
            return StringWriter.ToString();
        }

        /// <summary>
        /// Restores an object from an XML string
        /// </summary>
        /// <param name="xmlText">The XML string with the serialized data.</param>
        /// <returns>restored object</returns>
        public static SerialSettings LoadFromXMLString(string xmlText)
        {
            // Null or empty text yields null instead of a deserializer error; malformed XML still
            // throws.
            if (string.IsNullOrEmpty(xmlText))
            {
                return null;
            }

            StringReader StringReader = new StringReader(xmlText);
            XmlSerializer Serializer = new XmlSerializer(typeof(SerialSettings));
            // A root element that is not SerialSettings throws; the as cast only covers a
            // non-matching result type.
            return Serializer.Deserialize(StringReader) as SerialSettings;
        }
    }
}

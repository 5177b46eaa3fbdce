/*
 * Holds the parameters of a serial port and turns them into XML text and back with XmlSerializer.
 * The short element names keep the stored text small. Both conversions return null for null input,
 * and the loader also returns null for empty input.
 */
using System.IO;
using System.Xml.Serialization;

namespace AldeLin.Barcode
{
    public class SerialSettings
    {
        [XmlElement(ElementName = "Po")]
        public string PortName { get; set; }

        [XmlElement(ElementName = "B")]
        public int BaudRate { get; set; }

        [XmlElement(ElementName = "Pa")]
        public int Parity { get; set; }

        [XmlElement(ElementName = "Da")]
        public int DataBits { get; set; }

        [XmlElement(ElementName = "S")]
        public int StopBits { get; set; }

        [XmlElement(ElementName = "H")]
        public int Handshake { get; set; }

        [XmlElement(ElementName = "Dt")]
        public bool DtrEnable { get; set; }

        [XmlElement(ElementName = "Rt")]
        public bool RtsEnable { get; set; }

        public static string ToXML(SerialSettings settings)
        {
            if (settings == null)
            {
                return null;
            }

            StringWriter strWriter = new StringWriter();
            // The serializer is built from the runtime type, so a derived instance such as
            // PrinterSetting is written with its own root element and its extra properties.
            XmlSerializer xmlSerializer = new XmlSerializer(settings.GetType());
            xmlSerializer.Serialize(strWriter, settings);
            return strWriter.ToString();
        }

        public static SerialSettings LoadFromXMLString(string xmlText)
        {
            if (string.IsNullOrEmpty(xmlText))
            {
                return null;
            }

            var strReader = new StringReader(xmlText);
            var xmlSerializer = new XmlSerializer(typeof(SerialSettings));
            // The result is always read as the base type; the `as` cast gives SerialSettings or
            // null.
            return xmlSerializer.Deserialize(strReader) as SerialSettings;
        }
    }
}

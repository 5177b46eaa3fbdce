/*
 * Reads and writes the printer list as XML, with a `PrintersRoot` root element holding a
 * `Printers` array of `Printer` elements; `WriteTo` and `ReadFrom` use the same serializer shape,
 * so a stream written by one can be read back by the other.
 */
using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace AldeLin.Printer
{
    [XmlRoot("PrintersRoot", IsNullable = false)]
    public class PrinterXml
    {
        [XmlArray("Printers", IsNullable = false)]
        [XmlArrayItem(typeof(PrinterSetting), ElementName = "Printer")]
        public System.Collections.Generic.List<PrinterSetting> Printers { get; set; }

        public void WriteTo(Stream stream)
        {
            XmlSerializer ps = new XmlSerializer(typeof(PrinterXml));
            // `CheckCharacters = false` lets the writer emit characters that the XML character
            // rules would otherwise reject, so odd characters in printer settings do not abort the
            // save.
            XmlWriterSettings settings = new XmlWriterSettings {CheckCharacters = false};

            ps.Serialize(XmlWriter.Create(stream, settings), this);
        }

        public static PrinterXml ReadFrom(Stream stream)
        {
            XmlSerializer ps = new XmlSerializer(typeof(PrinterXml));
            // Matches the writer's setting, so files that contain those characters can still be
            // read back.
            XmlReaderSettings settings = new XmlReaderSettings {CheckCharacters = false};

            // The cast cannot fail for a successful call, because the serializer was built for
            // `PrinterXml`; malformed input throws from `Deserialize` instead.
            return (PrinterXml)ps.Deserialize(XmlReader.Create(stream, settings));
        }
    }
}

/*
 * Root object for the printers file, a PrintersRoot element holding a Printers list of Printer
 * items. It is written and read on a stream given by the caller, using XmlSerializer.
 */
using System.Xml;
using System.Xml.Serialization;
using System.Collections.Generic;
using System.IO;

namespace AldeLin.Printer
{
    // class that help to serialize the data
    [XmlRoot("PrintersRoot", IsNullable = false)]
    public class PrinterXml
    {
        [XmlArray("Printers", IsNullable = false)]
        [XmlArrayItem(typeof(PrinterSetting), ElementName = "Printer")]
        public List<PrinterSetting> Printers { get; set; }

        public void WriteTo(Stream stream)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(PrinterXml));
            var settings = new XmlWriterSettings();
            // With character checking off, characters outside XML's allowed range are not rejected
            // when writing, and the reader below also accepts them.
            settings.CheckCharacters = false;
            serializer.Serialize(XmlWriter.Create(stream, settings), this);
        }

        public static PrinterXml ReadFrom(Stream stream)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(PrinterXml));
            var settings = new XmlReaderSettings();
            settings.CheckCharacters = false;
            return (PrinterXml)serializer.Deserialize(XmlReader.Create(stream, settings));
        }
    }
}

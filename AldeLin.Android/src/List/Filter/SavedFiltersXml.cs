/*
 * Stores saved filters as XML: each SavedFilter element sits inside SavedFilters under a
 * SavedFiltersRoot element. The data is read and written through XmlSerializer on the stream the
 * caller gives.
 */
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace AldeLin.List.Filter
{
    [XmlRootAttribute("SavedFiltersRoot", IsNullable = false)]
    public class SavedFiltersXml
    {
        [XmlArrayAttribute("SavedFilters", IsNullable = false)]
        [XmlArrayItemAttribute(typeof(SavedFilterXml), ElementName = "SavedFilter")]
        public List<SavedFilterXml> SavedFilters { get; set; }

        public void WriteTo(Stream stream)
        {
            var x = new XmlSerializer(typeof (SavedFiltersXml));
            var settings = new XmlWriterSettings();
            // Character checking is off for both writing and reading, so text with characters
            // outside the XML range round-trips without an exception.
            settings.CheckCharacters = false;
            x.Serialize(XmlWriter.Create(stream, settings), this);
        }

        public static SavedFiltersXml ReadFrom(Stream stream)
        {
            var x = new XmlSerializer(typeof(SavedFiltersXml));
            var settings = new XmlReaderSettings();
            settings.CheckCharacters = false;
            return (SavedFiltersXml)x.Deserialize(XmlReader.Create(stream, settings));
        }
    }
}

/*
 * Root object of the favorites file, read and written with XmlSerializer as a FavoritesRoot
 * element holding a Favorites list of Favorite elements. Both directions turn off character
 * checking, so characters not allowed in XML are not rejected while writing or reading favorite
 * names and filter criteria.
 */
using AldeLin.Utils;
using AldeLin.Model.Configuration;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;
using AldeLin.Resources.Strings;
using System.IO;

namespace AldeLin.Favorite
{
    [XmlRoot("FavoritesRoot", IsNullable = false)]
    public class FavoritesXml
    {
        [XmlArray("Favorites", IsNullable = false)]
        [XmlArrayItem(typeof(FavoriteItem), ElementName = "Favorite")]
        public List<FavoriteItem> Favorites { get; set; }

        public void WriteTo(Stream stream)
        {
            var serializer = new XmlSerializer(typeof(FavoritesXml));

            var xmlSettings = new XmlWriterSettings()
            {
                CheckCharacters = false
            };
            serializer.Serialize(XmlWriter.Create(stream, xmlSettings), this);
        }

        public static FavoritesXml ReadFrom(Stream stream)
        {
            var serializer = new XmlSerializer(typeof(FavoritesXml));

            var xmlReaderSettings = new XmlReaderSettings()
            {
                CheckCharacters = false
            };

            return (FavoritesXml)serializer.Deserialize(XmlReader.Create(stream, xmlReaderSettings));
        }
    }
}

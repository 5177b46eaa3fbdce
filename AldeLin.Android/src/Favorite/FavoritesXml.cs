/*
 * Stores the favorites list as XML: a FavoritesRoot element holds the Favorite items inside a
 * Favorites element. WriteTo and ReadFrom each build an XmlSerializer for this type and work on
 * the stream they are given.
 */
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace AldeLin.Favorite
{
    [XmlRootAttribute("FavoritesRoot", IsNullable = false)]
    public class FavoritesXml
    {
        [XmlArrayAttribute("Favorites", IsNullable = false)]
        [XmlArrayItemAttribute(typeof(FavoriteItem), ElementName = "Favorite")]
        public List<FavoriteItem> Favorites { get; set; }

        public void WriteTo(Stream stream)
        {
            var x = new XmlSerializer(typeof (FavoritesXml));
            var settings = new XmlWriterSettings();
            // With character checking off, characters outside the XML character range are written
            // instead of raising an exception; ReadFrom turns the check off too so such data reads
            // back.
            settings.CheckCharacters = false;
            x.Serialize(XmlWriter.Create(stream, settings), this);
        }

        public static FavoritesXml ReadFrom(Stream stream)
        {
            var x = new XmlSerializer( typeof( FavoritesXml ) );
            var settings = new XmlReaderSettings();
            settings.CheckCharacters = false;
            return (FavoritesXml)x.Deserialize( XmlReader.Create( stream, settings ) );
        }
    }
}

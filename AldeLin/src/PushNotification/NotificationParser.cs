/*
 * Turns raw notification bytes into a NotificationInfo by XML deserialization, expecting the
 * Notification root element declared on that class.
 */
using System.Xml;
using System.Xml.Serialization;

namespace AldeLin.PushNotification
{
    public static class NotificationParser
    {
        public static NotificationInfo Parse(byte[] contentBytes)
        {
            using (System.IO.Stream stream = new System.IO.MemoryStream(contentBytes))
            {
                XmlSerializer serializer = new XmlSerializer(typeof(NotificationInfo));
                XmlReaderSettings settings = new XmlReaderSettings();
                // Character checking is off so that invalid XML characters in the payload do not
                // stop reading.
                settings.CheckCharacters = false;
                settings.IgnoreWhitespace = true;
                return (NotificationInfo)serializer.Deserialize(XmlReader.Create(stream, settings));
            }
        }
    }
}

/*
 * Maps the shortcut configuration to and from XML with XmlSerializer, using a Shortcuts root
 * element. The root has five arrays: Globals, Lists, Cards, CardFields and SynchronizationList.
 * Most arrays hold id/key action entries. CardFields instead groups actions under a field id,
 * nesting an Actions array. WriteTo serializes this object to a stream, and ReadFrom builds one
 * back. Malformed XML, a different root or non-integer keys make ReadFrom throw
 * InvalidOperationException.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.IO;

namespace AldeLin.Shortcut
{
    [XmlRoot("Shortcuts", IsNullable = false)]
    public class ShortcutSettingXml
    {
        [XmlArray("Globals")]
        [XmlArrayItem(typeof(ShortcutActionXml), ElementName = "Action")]
        public List<ShortcutActionXml> Global { get; set; }

        [XmlArray("Lists")]
        [XmlArrayItem(typeof(ShortcutActionXml), ElementName = "Action")]
        public List<ShortcutActionXml> List { get; set; }

        [XmlArray("Cards")]
        [XmlArrayItem(typeof(ShortcutActionXml), ElementName = "Card")]
        public List<ShortcutActionXml> Card { get; set; }

        [XmlArray("CardFields")]
        [XmlArrayItem(typeof(ShortcutActionsXml), ElementName = "CardField")]
        public List<ShortcutActionsXml> CardFields { get; set; }

        [XmlArray("SynchronizationList")]
        [XmlArrayItem(typeof(ShortcutActionXml), ElementName = "SynchronizationList")]
        public List<ShortcutActionXml> SynchronizationList { get; set; }

        /// <summary>
        /// All lists start empty, so an array element missing from the read XML leaves an empty
        /// list rather than null.
        /// </summary>
        public ShortcutSettingXml()
        {
            Global = new List<ShortcutActionXml>();
            List = new List<ShortcutActionXml>();
            Card = new List<ShortcutActionXml>();
            CardFields = new List<ShortcutActionsXml>();
            SynchronizationList = new List<ShortcutActionXml>();
        }

        public void WriteTo(Stream stream)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(ShortcutSettingXml));
            serializer.Serialize(stream, this);
        }

        public static ShortcutSettingXml ReadFrom(Stream stream)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(ShortcutSettingXml));
            return (ShortcutSettingXml) serializer.Deserialize(stream);
        }
    }

    public class ShortcutActionXml
    {
        public string Id { get; set; }

        /// <summary>
        /// Serialized as a Key child element and must parse as an int when read.
        /// </summary>
        public int Key { get; set; }
    }

    public class ShortcutActionsXml
    {
        public string Id { get; set; }

        [XmlArray("Actions")]
        [XmlArrayItem(typeof(ShortcutActionXml), ElementName = "Action")]
        public List<ShortcutActionXml> Actions { get; set; }

        public ShortcutActionsXml()
        {
            Actions = new List<ShortcutActionXml>();
        }
    }
}

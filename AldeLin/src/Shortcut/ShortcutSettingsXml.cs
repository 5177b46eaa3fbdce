/*
 * Defines the XML format of shortcut settings and reads and writes it with XmlSerializer. The root
 * element Shortcuts holds five containers: Globals, Lists, Cards, CardFields and
 * SynchronizationList. Card fields group further actions under an Id. WriteTo and ReadFrom each
 * build a new serializer per call and neither closes nor rewinds the stream.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using System.IO;

namespace AldeLin.Shortcut
{
    [XmlRoot("Shortcuts", IsNullable = false)]
    public class ShortcutSettingXml
    {
        [XmlArray("Globals", IsNullable = false), XmlArrayItem(typeof(ShortcutActionXml), ElementName = "Action")]
        public List<ShortcutActionXml> Global { get; set; }
        [XmlArray("Lists", IsNullable = false), XmlArrayItem(typeof(ShortcutActionXml), ElementName = "Action")]
        public List<ShortcutActionXml> List { get; set; }
        /// <summary>
        /// Items here are named Card, and in SynchronizationList they repeat the container name.
        /// These element names are the file format, so renaming them stops existing files from
        /// reading back.
        /// </summary>
        [XmlArray("Cards", IsNullable = false), XmlArrayItem(typeof(ShortcutActionXml), ElementName = "Card")]
        public List<ShortcutActionXml> Card { get; set; }
        [XmlArray("CardFields", IsNullable = false), XmlArrayItem(typeof(ShortcutActionsXml), ElementName = "CardField")]
        public List<ShortcutActionsXml> CardFields { get; set; }
        [XmlArray("SynchronizationList", IsNullable = false), XmlArrayItem(typeof(ShortcutActionXml), ElementName = "SynchronizationList")]
        public List<ShortcutActionXml> SynchronizationList { get; set; }

        /// <summary>
        /// Starts every list empty, so a new instance serializes empty containers and callers can
        /// add entries without null checks; a container missing from the XML being read keeps its
        /// empty list.
        /// </summary>
        public ShortcutSettingXml()
        {
            this.Global = new List<ShortcutActionXml>();
            this.List = new List<ShortcutActionXml>();
            this.Card = new List<ShortcutActionXml>();
            this.CardFields = new List<ShortcutActionsXml>();
            this.SynchronizationList = new List<ShortcutActionXml>();
        }

        public void WriteTo(Stream stream)
        {
            System.Xml.Serialization.XmlSerializer serializer = new System.Xml.Serialization.XmlSerializer(typeof(ShortcutSettingXml));
            serializer.Serialize(stream, this);
        }

        /// <summary>
        /// XmlSerializer throws InvalidOperationException when the stream does not hold matching
        /// XML.
        /// </summary>
        public static ShortcutSettingXml ReadFrom(Stream stream)
        {
            System.Xml.Serialization.XmlSerializer serializer = new System.Xml.Serialization.XmlSerializer(typeof(ShortcutSettingXml));
            return (ShortcutSettingXml)serializer.Deserialize(stream);
        }
    }

    /// <summary>
    /// One shortcut binding, an action Id and its key code, serialized as child elements.
    /// </summary>
    public class ShortcutActionXml
    {
        public string Id { get; set; }
        public int Key { get; set; }
    }
    /// <summary>
    /// Groups actions under an Id for one card field, nested as Actions containing Action elements.
    /// </summary>
    public class ShortcutActionsXml
    {
        public string Id { get; set; }
        [XmlArray("Actions", IsNullable = false), XmlArrayItem(typeof(ShortcutActionXml), ElementName = "Action")]
        public List<ShortcutActionXml> Actions { get; set; }

        public ShortcutActionsXml()
        {
            this.Actions = new List<ShortcutActionXml>();
        }
    }
}

/*
 * Describes a font by its size, format and text color.
 */
using System.Xml.Serialization;
using AldeLin.ViewModelController;

namespace AldeLin.Style
{
    public class FontStyle
    {
        public FontSize Size { get; set; }
        [XmlIgnore]
        public MNColor TextColor { get; set; }
        /// <summary>
        /// XmlSerializer skips TextColor and uses this property instead. Each read wraps the color
        /// in a new MNColorXml, and each write rebuilds TextColor from the XML form.
        /// </summary>
        [XmlElement(ElementName = "TextColor")]
        public MNColorXml TextXmlColor
        {
            get
            {
                return new MNColorXml(TextColor);
            }
            set
            {
                TextColor = new MNColor(value);
            }
        }        
        public FontFormat FontFormat { get; set; }
    }
}

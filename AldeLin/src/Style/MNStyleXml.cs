/*
 * Holds the whole style configuration as one XML document. It contains a design flag, string ids
 * for the global list style and several font roles, paddings, and three keyed collections of list,
 * card and font styles. Each collection exists as an XML-ignored dictionary used by code and a
 * proxy property that XmlSerializer handles. Either form is built lazily from the other when first
 * read. WriteTo and ReadFrom serialize the whole object to and from a stream with a new
 * XmlSerializer on each call.
 */
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using AldeLin.Common.Utils;

namespace AldeLin.Style
{
    public class MNStyleXml
    {
        private Dictionary<string, ListStyleXml> _ListStyles;
        private DictionaryProxy<string, ListStyleXml> _ListStylesProxy;
        private Dictionary<string, CardStyleXml> _CardStyles;
        private DictionaryProxy<string, CardStyleXml> _CardStylesProxy;
        private Dictionary<string, FontStyle> _FontStyles;
        private DictionaryProxy<string, FontStyle> _FontStylesProxy;

        public bool IsModernDesign { get; set; }
        public string GlobalListStyleId { get; set; }
        public string ToolbarFontStyleId { get; set; }
        public string TitleFontStyleId { get; set; }
        public string TitleFirstLineFontStyleId { get; set; }
        public string TitleSecondLineFontStyleId { get; set; }
        public string HomeCategoryFontStyleId { get; set; }
        public string HomeElementFontStyleId { get; set; }
        public string ExtraActionFontStyleId { get; set; }

        [XmlIgnore]
        public Dictionary<string, ListStyleXml> ListStyles
        {
            get
            {
                // The dictionary is built once, on first read. It comes from the proxy when one
                // was supplied, otherwise it starts empty. Once built, assigning a new proxy no
                // longer changes it.
                if (_ListStyles == null)
                {
                    _ListStyles = _ListStylesProxy == null ? new Dictionary<string, ListStyleXml>() : 
                        _ListStylesProxy.ToDictionary();
                }
                return _ListStyles;
            }
            // Setting the dictionary leaves an existing proxy in place, and that proxy is what
            // serialization reads. So the dictionary must be assigned before the proxy is first
            // read.
            set
            {
                _ListStyles = value;
            }
        }
        public DictionaryProxy<string, ListStyleXml> ListStylesProxy
        {
            get
            {
                // With no proxy yet, one is created over ListStyles. That read creates an empty
                // dictionary if neither form exists.
                if (_ListStylesProxy == null)
                {
                    _ListStylesProxy = new DictionaryProxy<string, ListStyleXml>(ListStyles);
                }
                return _ListStylesProxy;
            }
            set
            {
                _ListStylesProxy = value;
            }
        }
        
        [XmlIgnore]
        public Dictionary<string, CardStyleXml> CardStyles
        {
            get
            {
                // Follows the same lazy rules as ListStyles: built once, from the proxy if
                // present, otherwise empty.
                if (_CardStyles == null)
                {
                    _CardStyles = _CardStylesProxy == null ? new Dictionary<string, CardStyleXml>() :
                        _CardStylesProxy.ToDictionary();
                }
                return _CardStyles;

            }
            set
            {
                _CardStyles = value;
            }
        }
        public DictionaryProxy<string, CardStyleXml> CardStylesProxy
        {
            get
            {
                // Built over CardStyles when first read without a proxy.
                if (_CardStylesProxy == null)
                {
                    _CardStylesProxy = new DictionaryProxy<string, CardStyleXml>(CardStyles);
                }
                return _CardStylesProxy;
            }
            set
            {
                _CardStylesProxy = value;
            }
        }

        [XmlIgnore]
        public Dictionary<string, FontStyle> FontStyles
        {
            get
            {
                // Follows the same lazy rules as ListStyles for the font styles.
                if (_FontStyles == null)
                {
                    _FontStyles = _FontStylesProxy == null ? new Dictionary<string, FontStyle>() : 
                        _FontStylesProxy.ToDictionary();
                }
                return _FontStyles;
            }
            set
            {
                _FontStyles = value;
            }
        }
        public DictionaryProxy<string, FontStyle> FontStylesProxy
        {
            get
            {
                if (_FontStylesProxy == null)
                {
                    // Built over FontStyles when first read without a proxy.
                    _FontStylesProxy = new DictionaryProxy<string, FontStyle>(FontStyles);
                }
                return _FontStylesProxy;
            }
            set
            {
                _FontStylesProxy = value;
            }
        }

        public PaddingsAndSeparators PaddingsAndSeparators { get; set; }

        public void WriteTo(Stream stream)
        {
            // Writes the public read-write members, which include the three proxies but not the
            // XmlIgnore dictionaries.
            XmlSerializer xmlSerializer = new XmlSerializer(typeof(MNStyleXml));
            xmlSerializer.Serialize(stream, this);
        }

        public static MNStyleXml ReadFrom(Stream stream)
        {
            // Deserialize throws InvalidOperationException when the stream does not hold a
            // matching document.
            XmlSerializer xmlSerializer = new XmlSerializer(typeof(MNStyleXml));
            return (MNStyleXml)xmlSerializer.Deserialize(stream);
        }
    }
}

/*
 * Collects the actions declared in an OData metadata document and indexes them for lookup.
 * MetadataParser.ParseOData streams the XML, turns each Action element and its Parameter children
 * into a MetadataActionInfo, then calls BuildDictionaries. MetadataInfo can be written to a stream
 * with XmlSerializer and read back. Only the Actions list is serialized, so ReadFrom rebuilds the
 * two lookup dictionaries.
 */
using AldeLin.Utils;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Xml;
using System.Xml.Serialization;
namespace AldeLin.WebService.Parser
{
    public class MetadataInfo
    {
        /// <summary>
        /// Filled only by BuildDictionaries, so it goes stale if Actions changes afterwards.
        /// </summary>
        [XmlIgnore]
        public Dictionary<string, IList<MetadataActionInfo>> BoundActionsByPageName { get; set; }
        [XmlIgnore]
        public Dictionary<string, MetadataActionInfo> GlobalActionsByName { get; set; }

        public List<MetadataActionInfo> Actions = new List<MetadataActionInfo>();

        public void BuildDictionaries()
        {
            BoundActionsByPageName = new Dictionary<string, IList<MetadataActionInfo>>();
            GlobalActionsByName = new Dictionary<string, MetadataActionInfo>();
            foreach (var action in Actions)
            {
                // Bound actions are grouped by PageName in list order. A bound action with a null
                // PageName makes TryGetValue throw ArgumentNullException.
                if (action.IsBound)
                {
                    IList<MetadataActionInfo> boundAction;
                    if (!BoundActionsByPageName.TryGetValue(action.PageName, out boundAction))
                    {
                        boundAction = new List<MetadataActionInfo>();
                        BoundActionsByPageName[action.PageName] = boundAction;
                    }
                    boundAction.Add(action);
                }
                else
                {
                    // Unbound actions are keyed by Name, so a later duplicate replaces an earlier
                    // one.
                    GlobalActionsByName[action.Name] = action;
                }
            }
        }

        public void WriteTo(Stream stream)
        {
            XmlSerializer xmlSerializer = new XmlSerializer(typeof(MetadataInfo));
            XmlWriterSettings settings = new XmlWriterSettings();
            // Turning off character checks, as ReadFrom does, lets text read with illegal XML
            // characters be written back out.
            settings.CheckCharacters = false;
            xmlSerializer.Serialize(XmlWriter.Create(stream, settings), this);
        }

        public static MetadataInfo ReadFrom(Stream stream)
        {
            XmlSerializer xmlSerializer = new XmlSerializer(typeof(MetadataInfo));
            XmlReaderSettings settings = new XmlReaderSettings();
            settings.CheckCharacters = false; //This is very important because 0x1F can be sent to us from server, this char is illegal for xml when we turn off check char this illegal char could passed in to xml reading without exception.
            MetadataInfo meta = (MetadataInfo)xmlSerializer.Deserialize(XmlReader.Create(stream, settings));
            // The dictionaries are XmlIgnore, so they are rebuilt after every load.
            meta.BuildDictionaries();
            return meta;
        }
    }

    public class MetadataActionInfo
    {
        public string Name { get; set; }
        public bool IsBound { get; set; }
        public String PageName { get; set; }
        /// <summary>
        /// Null rather than empty when the action has no parameters besides the binding one.
        /// </summary>
        public List<string> ParameterNames { get; set; }
    }

    class MetadataParser
    {
        public static MetadataInfo ParseOData(StreamReader reader)
        {
            MetadataInfo info = new MetadataInfo();

            using (XmlReader xmlReader = XmlReader.Create(reader))
            {
                // ReadToFollowing compares the qualified name, so only elements named exactly
                // "Action" with no prefix are found.
                while (xmlReader.ReadToFollowing("Action"))
                {
                    var action = new MetadataActionInfo()
                    {
                        Name = xmlReader.GetAttribute("Name")
                    };
                    string isBound = xmlReader.GetAttribute("IsBound");
                    if (isBound != null)
                    {
                        // Any letter case of "true" counts, and a missing attribute leaves IsBound
                        // false.
                        action.IsBound = isBound.ToLower() == "true";
                    }

                    List<String> paramList = new List<String>();
                    // A self-closing Action has no children, and reading on would run into the
                    // next element, so the inner loop is skipped.
                    bool isEmptyAction = xmlReader.IsEmptyElement;

                    while (!isEmptyAction && xmlReader.Read())
                    {
                        if (xmlReader.NodeType == XmlNodeType.EndElement)
                        {
                            // Closing tags of children such as Parameter are passed over; only the
                            // Action's own end tag stops the inner loop.
                            if (xmlReader.Name == "Action")
                                break;
                            else
                                continue;
                        }

                        if (xmlReader.NodeType == XmlNodeType.Element)
                        {
                            if (xmlReader.Name == "Parameter")
                            {
                                String parameterName = xmlReader.GetAttribute("Name");
                                if (parameterName == "bindingParameter")
                                {
                                    // The first four characters are dropped, e.g. "NAV.Customer"
                                    // gives "Customer"; the prefix itself is not checked.
                                    action.PageName = xmlReader.GetAttribute("Type").Substring("NAV.".Length);
                                }
                                else
                                {
                                    paramList.Add(parameterName);
                                }
                            }
                        }
                    }
                    if (paramList.Count > 0)
                    {
                        action.ParameterNames = paramList;
                    }
                    info.Actions.Add(action);
                }
            }

            info.BuildDictionaries();
            return info;
        }
    }
}

/*
 * Builds the list of AldeLinCondition filter records from a configuration response, reading SOAP
 * XML or OData JSON depending on the isOData flag. The XML path reads each result element under
 * the "AldeLinCondition" page and copies its child values into a condition. It keeps the parsed
 * document in an XDocSaver next to the items, and turns any failure into InvalidSOAPException.
 * Both JSON overloads leave all the work to ODataConfigItemParserHelper.
 */
using System.Collections.Generic;
using System.IO;
using System.Xml.Linq;
using AldeLin.Model;
using AldeLin.Model.AldeLinConfiguration;
using AldeLin.WebService.Exceptions;

namespace AldeLin.WebService.Parser
{
    public static class ConditionParser
    {
        const string TAG_FILTERS_PAGE = "PageName";
        const string TAG_FILTERS_FIELD = "FieldName";
        const string TAG_SRC_FIELD_NAME = "SourceFieldName";
        const string TAG_FILTER_TYPE = "FilterType";
        const string TAG_FILTER_VALUE = "FilterValue";
        public const string TAG_FILTER_RELATION_NO = "Relation_No";

        public static SchemaItems<AldeLinCondition> Parse(StreamReader reader, bool isOData)
        {
            if (isOData)
            {
                return ParseJson(reader);
            }
            return Parse(reader);
        }

        public static SchemaItems<AldeLinCondition> Parse(StreamReader reader)
        {
            var items = new List<AldeLinCondition>();

            XDocument doc;
            var root = ParserBase.ParseBody(reader, out doc);
            try
            {
                // The condition elements are looked up under the page name "AldeLinCondition",
                // so the same name is used for their namespace below.
                var results = ParserBase.GetResultElements("AldeLinCondition", root);
                foreach (var item in results)
                {
                    var condition = ParseCondition(item, "AldeLinCondition");
                    if (condition != null)
                    {
                        items.Add(condition);
                    }
                }
                // The parsed XDocument travels with the items, wrapped in an XDocSaver.
                return new SchemaItems<AldeLinCondition>(items, new XDocSaver(doc));
            }
            catch (System.Exception e)
            {
                throw new InvalidSOAPException(e);
            }
        }

        /// <summary>
        /// Each child is looked up in the page's XML namespace, and the explicit XElement casts
        /// turn a missing child into null, including RelationNo as int?. Relation_No text that is
        /// not an integer makes the cast throw, and Parse reports that as InvalidSOAPException.
        /// </summary>
        public static AldeLinCondition ParseCondition(XElement item, string pageName)
        {
            var ns = ParserBase.GetPageXMLNamespace(pageName);
            var filter = new AldeLinCondition
            {
                PageName = (string)item.Element(XName.Get(TAG_FILTERS_PAGE, ns)),
                FieldName = (string)item.Element(XName.Get(TAG_FILTERS_FIELD, ns)),
                SourceFieldName = (string)item.Element(XName.Get(TAG_SRC_FIELD_NAME, ns)),
                FilterType = (string)item.Element(XName.Get(TAG_FILTER_TYPE, ns)),
                FilterValue = (string)item.Element(XName.Get(TAG_FILTER_VALUE, ns)),
                RelationNo = (int?)item.Element(XName.Get(TAG_FILTER_RELATION_NO, ns))
            };
            return filter;
        }

        public static SchemaItems<AldeLinCondition> ParseJson(StreamReader reader)
        {
            return ODataConfigItemParserHelper.Parse<AldeLinCondition>(reader);
        }

        /// <summary>
        /// Same as the stream overload, but reads from a file path.
        /// </summary>
        public static SchemaItems<AldeLinCondition> ParseJson(string path)
        {
            return ODataConfigItemParserHelper.Parse<AldeLinCondition>(path);
        }
    }
}

/*
 * Reads filter definitions from a SOAP response stream and returns them together with the parsed
 * document's schema. Each AldeLinFilter result element becomes one filter, built from its
 * condition plus its destination field and comparison type.
 */
using AldeLin.Model.AldeLinConfiguration;
using System.Xml.Linq;
using AldeLin.WebService.Exceptions;
using System.IO;
using System.Collections.Generic;

namespace AldeLin.WebService.Parser
{
    public static class FilterParser
    {
        const string TAG_DST_FIELD_NAME = "DestFieldName";
        const string TAG_COMPARISON_FIELD_NAME = "Filter_Comparison_Type";

        public static SchemaItems<AldeLinFilter> Parse(StreamReader reader)
        {
            List<AldeLinFilter> filters = new List<AldeLinFilter>();
            XDocument schema;
            // Body parsing sits outside the try, so its errors are not wrapped in
            // InvalidSOAPException.
            var body = ParserBase.ParseBody(reader, out schema);

            try
            {
                IEnumerable<XElement> results = ParserBase.GetResultElements("AldeLinFilter", body);
                foreach (XElement result in results)
                {
                    AldeLinFilter filter = ParseFilter(result);
                    if (filter != null)
                        filters.Add(filter);
                }
                return new SchemaItems<AldeLinFilter>(filters, schema);
            }
            catch (System.Exception e)
            {
                // An error in any filter aborts the whole parse, so no partial list is returned.
                throw new InvalidSOAPException(e);
            }
        }

        private static AldeLinFilter ParseFilter(XElement item)
        {
            string ns = ParserBase.GetPageXMLNamespace("AldeLinFilter");

            // Both tags are read in the page namespace for AldeLinFilter; a missing tag leaves its
            // property null.
            AldeLinFilter filter = new AldeLinFilter(ConditionParser.ParseCondition(item, "AldeLinFilter"))
            {
                DestFieldName = (string)item.Element(XName.Get(TAG_DST_FIELD_NAME, ns)),
                ComparisonType = (string)item.Element(XName.Get(TAG_COMPARISON_FIELD_NAME, ns))
            };

            return filter;
        }
    }
}

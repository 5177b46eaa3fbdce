/*
 * Loads filter definitions either from an XML response body or from OData JSON, and returns them
 * as SchemaItems. The XML path reads each filter result element, takes its condition from
 * ConditionParser plus two child elements, and keeps the document in an XDocSaver. The JSON path
 * relies on the OData helper, then rewrites symbolic comparison operators to enum names.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Linq;

namespace AldeLin.WebService.Parser
{
	public static class FilterParser
	{
        /// <summary>
        /// isOData chooses the JSON reader; otherwise the XML reader below is used.
        /// </summary>
        public static SchemaItems<AldeLin.Model.AldeLinConfiguration.AldeLinFilter> Parse(StreamReader reader, bool isOData)
        {
            if (isOData)
            {
                return ParseJson(reader);
            }
            else
            {
                return Parse(reader);
            }           
        }

        public static SchemaItems<AldeLin.Model.AldeLinConfiguration.AldeLinFilter> Parse(StreamReader reader)
		{
            var items = new List<Model.AldeLinConfiguration.AldeLinFilter>();

            XDocument doc;
            // ParseBody runs outside the try, so its own failures are not wrapped in
            // InvalidSOAPException; failures while reading filters are.
            XElement body = ParserBase.ParseBody(reader, out doc);
            try
            {
                foreach (XElement item in ParserBase.GetResultElements(ParserBase.TAG_ALDELIN_FILTER, body))
                {
                    var tmpItem = ParseFilter(item);

                    if (tmpItem != null)
                    {
                        items.Add(tmpItem);
                    }
                }

				return new SchemaItems<AldeLin.Model.AldeLinConfiguration.AldeLinFilter>(items, new XDocSaver(doc));
            }
            catch (Exception ex)
            {
                throw new Exceptions.InvalidSOAPException(ex);
            }
		}

        static AldeLin.Model.AldeLinConfiguration.AldeLinFilter ParseFilter(XElement item)
        {
            // Child elements are looked up in the namespace ParserBase gives for the filter tag; a
            // missing element casts to a null string.
            string ns = ParserBase.GetPageXMLNamespace(ParserBase.TAG_ALDELIN_FILTER);

            return new AldeLin.Model.AldeLinConfiguration.AldeLinFilter(ConditionParser.ParseCondition(item, ParserBase.TAG_ALDELIN_FILTER))
            {
                DestFieldName = (string)item.Element(XName.Get(TAG_DST_FIELD_NAME, ns)),
                ComparisonType = (string)item.Element(XName.Get(TAG_COMPARISON_FIELD_NAME, ns))
            };
        }

        #region Json

        public static SchemaItems<AldeLin.Model.AldeLinConfiguration.AldeLinFilter> ParseJson(StreamReader reader)
        {
            var result = ODataConfigItemParserHelper.Parse<AldeLin.Model.AldeLinConfiguration.AldeLinFilter>(reader);

            FixJson(result.Items);

            return result;
        }

        /// <summary>
        /// Same as the reader overload, but it loads through the helper's path overload.
        /// </summary>
        public static SchemaItems<AldeLin.Model.AldeLinConfiguration.AldeLinFilter> ParseJson(string path)
        {
            var result = ODataConfigItemParserHelper.Parse<AldeLin.Model.AldeLinConfiguration.AldeLinFilter>(path);

            FixJson(result.Items);

            return result;
        }

        /// <summary>
        /// Rewrites each symbolic operator in place to a ComparisonType enum name, for example
        /// &gt;= becomes GreaterOrEqual and &lt;&gt; becomes NotEqual. Any other string, including
        /// one already in name form, is left unchanged.
        /// </summary>
        static void FixJson(IList<Model.AldeLinConfiguration.AldeLinFilter> filters)
        {
            foreach (var filter in filters)
            {
                if (filter.ComparisonType == "=") {
                    filter.ComparisonType = Model.Configuration.ComparisonType.Equal.ToString();
                }
                else if (filter.ComparisonType == ">=") {
                    filter.ComparisonType = Model.Configuration.ComparisonType.GreaterOrEqual.ToString();
                }
                else if (filter.ComparisonType == "<=") {
                    filter.ComparisonType = Model.Configuration.ComparisonType.LessOrEqual.ToString();
                }
                else if (filter.ComparisonType == ">") {
                    filter.ComparisonType = Model.Configuration.ComparisonType.Greater.ToString();
                }
                else if (filter.ComparisonType == "<") {
                    filter.ComparisonType = Model.Configuration.ComparisonType.Less.ToString();
                }
                else if (filter.ComparisonType == "<>") {
                    filter.ComparisonType = Model.Configuration.ComparisonType.NotEqual.ToString();
                }
            }
        }

        #endregion
        private const string TAG_DST_FIELD_NAME = "DestFieldName";
        public const string TAG_COMPARISON_FIELD_NAME = "Filter_Comparison_Type";
    }
}

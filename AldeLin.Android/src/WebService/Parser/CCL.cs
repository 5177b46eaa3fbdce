using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using AldeLin.Model.AldeLinConfiguration;
using AldeLin.WebService.Exceptions;

namespace AldeLin.WebService.Parser
{
    /// <summary>
    /// Condition parser class.
    /// </summary>
    public static class ConditionParser
    {
        private const string TAG_FILTERS_PAGE = "PageName";
        private const string TAG_FILTERS_FIELD = "FieldName";
        private const string TAG_SRC_FIELD_NAME = "SourceFieldName";
        private const string TAG_FILTER_TYPE = "FilterType";
        private const string TAG_FILTER_VALUE = "FilterValue";
        private const string TAG_FILTER_RELATION_NO = "Relation_No";

        /// <summary>
        /// Creates a conditons object from the given streamed content.
        /// </summary>
        /// <param name="reader">The streaming object containing the xml result of the supported container view method.</param>
        /// <returns>The fill conditions object with data specified in the content.</returns>
        public static SchemaItems<AldeLinCondition> Parse(StreamReader reader)
        {
            //create list
            var items = new System.Collections.Generic.List<AldeLinCondition>();

            //parse document
            XDocument doc;
            XElement element = ParserBase.ParseBody(reader, out doc);

            //iterate over the result elements
            try
            {
                // Unlike ParseRelation, ParseCondition takes the page name, so it can read
                // condition elements under another page's namespace.
                foreach (XElement item in ParserBase.GetResultElements("AldeLinCondition", element))
                {
                    //create the new conditon from element
                    AldeLinCondition condition = ParseCondition(item, "AldeLinCondition");
                    if (condition != null) items.Add(condition);
                }

                //return the list
                return new SchemaItems<AldeLinCondition>(items, doc);
            }
            catch (Exception exc)
            {
                throw new InvalidSOAPException(exc);
            }
        }
        
        /// <summary>
        /// Every element is optional. Missing elements give null, including RelationNo, which is an
        /// int?. A value that does not parse as a number still throws.
        /// </summary>
        public static AldeLinCondition ParseCondition(XElement item, string pageName)
        {
            //get the xml namespace
            string xmlNameSpace = ParserBase.GetPageXMLNamespace(pageName);

            return new AldeLinCondition()
                       {
                               PageName = (string)item.Element(System.Xml.Linq.XName.Get(TAG_FILTERS_PAGE, xmlNameSpace)),
                               FieldName = (string)item.Element(System.Xml.Linq.XName.Get(TAG_FILTERS_FIELD, xmlNameSpace)),
                               SourceFieldName = (string)item.Element(System.Xml.Linq.XName.Get(TAG_SRC_FIELD_NAME, xmlNameSpace)),
                               FilterType = (string)item.Element(System.Xml.Linq.XName.Get(TAG_FILTER_TYPE, xmlNameSpace)),
                               FilterValue = (string)item.Element(System.Xml.Linq.XName.Get(TAG_FILTER_VALUE, xmlNameSpace)),
                               RelationNo = (int?)item.Element(System.Xml.Linq.XName.Get(TAG_FILTER_RELATION_NO, xmlNameSpace))
                       };
        }
    }
}

using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using AldeLin.Model.AldeLinConfiguration;
using AldeLin.WebService.Exceptions;

namespace AldeLin.WebService.Parser
{
    /// <summary>
    /// Relation parser class.
    /// </summary>
    public static class RelationParser
    {
        private const string TAG_RELATION_PAGE = "PageName";
        private const string TAG_RELATION_FIELD = "FieldName";
        private const string TAG_RELATION_NO = "Relation_No";
        private const string TAG_RELATED_PAGE = "RelatedPageName";
        private const string TAG_RELATED_PAGE_CODE_FIELD = "RelatedPgCodeFldName";
        private const string TAG_RELATED_PAGE_DESC_FIELD = "RelatedPgDescFldName";
        private const string TAG_SKIP_FOR_JAVASCRIPT = "Skip_for_JavaScript";
        private const string TAG_PARENT_ACTIONS = "Parent_Actions";

        public static SchemaItems<AldeLinRelation> Parse(StreamReader reader, bool isOData)
        {
            return isOData ? ParseJson(reader) : Parse(reader);
        }

        public static SchemaItems<AldeLinRelation> ParseJson(StreamReader reader)
        {
            return ODataConfigItemParserHelper.Parse<AldeLinRelation>(reader);
        }

        public static SchemaItems<AldeLinRelation> ParseJson(string path)
        {
            return ODataConfigItemParserHelper.Parse<AldeLinRelation>(path);
        }

        /// <summary>
        /// Creates a relation object from the given streamed content.
        /// </summary>
        /// <param name="reader">The streaming object containing the xml result of the supported container view method.</param>
        /// <returns>The fill relation object with data specified in the content.</returns>
        public static SchemaItems<AldeLinRelation> Parse(StreamReader reader)
        {
            //create list
            var items = new System.Collections.Generic.List<AldeLinRelation>();
            
            //parse document
            XDocument doc;
            // ParseBody is called outside the try, so its errors are not wrapped as
            // InvalidSOAPException.
            XElement element = ParserBase.ParseBody(reader, out doc);

            //iterate over the result elements
            try
            {
                foreach (XElement item in ParserBase.GetResultElements("AldeLinRelation", element))
                {
                    //create the new relation from element
                    AldeLinRelation relation = ParseRelation(item);
                    if (relation != null) items.Add(relation);
                }

                //return the list
                return new SchemaItems<AldeLinRelation>(items, new XDocSaver(doc));
            }
            catch (Exception exc)
            {
                // Any failure while reading elements, such as a missing or non-numeric
                // Relation_No, comes out as InvalidSOAPException.
                throw new InvalidSOAPException(exc);
            }
        }

        private static AldeLinRelation ParseRelation(XElement item)
        {
            //get the xml namespace
            string xmlNameSpace = ParserBase.GetPageXMLNamespace("AldeLinRelation");

            // The explicit int cast throws if Relation_No is missing. Missing text elements become
            // null, and a missing skip flag becomes null, not false.
            return new AldeLinRelation
                {
                        RelationNo = (int)item.Element(System.Xml.Linq.XName.Get(TAG_RELATION_NO, xmlNameSpace)),
                        PageName = (string)item.Element(System.Xml.Linq.XName.Get(TAG_RELATION_PAGE, xmlNameSpace)),
                        FieldName = (string)item.Element(System.Xml.Linq.XName.Get(TAG_RELATION_FIELD, xmlNameSpace)),
                        RelatedPageName = (string)item.Element(System.Xml.Linq.XName.Get(TAG_RELATED_PAGE, xmlNameSpace)),
                        RelatedPageCodeField =
                                (string)item.Element(System.Xml.Linq.XName.Get(TAG_RELATED_PAGE_CODE_FIELD, xmlNameSpace)),
                        RelatedPageDescField =
                                (string)item.Element(System.Xml.Linq.XName.Get(TAG_RELATED_PAGE_DESC_FIELD, xmlNameSpace)),
                        SkipForJavaScript =
                                (bool?)item.Element(System.Xml.Linq.XName.Get(TAG_SKIP_FOR_JAVASCRIPT, xmlNameSpace)),
                        ParentActionFieldNames = (string)item.Element(System.Xml.Linq.XName.Get(TAG_PARENT_ACTIONS, xmlNameSpace))
                };
        }
    }
}

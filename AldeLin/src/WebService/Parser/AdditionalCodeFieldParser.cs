/*
 * Turns a server response into a SchemaItems of AldeLinAdditionalCodeField records, using either a
 * JSON helper or SOAP parsing. On the SOAP path the body is parsed first. Each matching result
 * element is then mapped to a record from child elements in the page namespace. The list is
 * returned together with an XDocSaver that holds the parsed document. Failures while reading the
 * result elements are rethrown as InvalidSOAPException.
 */
using AldeLin.Model.AldeLinConfiguration;
using AldeLin.WebService.Exceptions;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Linq;

namespace AldeLin.WebService.Parser
{
    public class AdditionalCodeFieldParser
    {
        public const string TAG_DST_FIELD_NAME = "DestFieldName";
        const string TAG_SRC_FIELD_NAME = "SourceFieldName";
        const string TAG_PAGE_NAME = "PageName";
        const string TAG_FIELD_NAME = "FieldName";
        public const string TAG_RELATION_NO = "Relation_No";

        public static SchemaItems<AldeLinAdditionalCodeField> Parse(StreamReader reader, bool isOData)
        {
            // The flag alone picks the format: true routes to the OData/JSON helper, false to the
            // SOAP overload below.
            if (isOData)
                return ParseJson(reader);
            return Parse(reader);
        }

        /// <summary>
        /// Reads every AldeLinAdditionalCodeField element from the SOAP body and keeps the
        /// document in the result through an XDocSaver.
        /// </summary>
        public static SchemaItems<AldeLinAdditionalCodeField> Parse(StreamReader reader)
        {
            var items = new List<AldeLinAdditionalCodeField>();
            XDocument doc;

            // ParseBody runs outside the try, so its own exceptions reach the caller unwrapped
            // rather than as InvalidSOAPException.
            var soap = ParserBase.ParseBody(reader, out doc);

            try
            {
                var resultItems = ParserBase.GetResultElements("AldeLinAdditionalCodeField", soap);
                foreach (var item in resultItems)
                {
                    var accessData = ParseAdditonalCodeField(item);
                    if (accessData != null)
                        items.Add(accessData);
                }
                return new SchemaItems<AldeLinAdditionalCodeField>(items, new XDocSaver(doc));
            }
            catch (System.Exception e)
            {
                throw new InvalidSOAPException(e);
            }
        }
        private static AldeLinAdditionalCodeField ParseAdditonalCodeField(XElement item)
        {
            var ns = ParserBase.GetPageXMLNamespace("AldeLinAdditionalCodeField");
            // A missing string element becomes null, but the int cast throws when Relation_No is
            // missing or not an integer, which the caller wraps as InvalidSOAPException.
            var codeField = new AldeLinAdditionalCodeField()
            {
                PageName = (string)item.Element(XName.Get(TAG_PAGE_NAME, ns)),
                FieldName = (string)item.Element(XName.Get(TAG_FIELD_NAME, ns)),
                RelationNo = (int)item.Element(XName.Get(TAG_RELATION_NO, ns)),
                SourceFieldName = (string)item.Element(XName.Get(TAG_SRC_FIELD_NAME, ns)),
                DestinationFieldName = (string)item.Element(XName.Get(TAG_DST_FIELD_NAME, ns))
            };
            return codeField;
        }

        public static SchemaItems<AldeLinAdditionalCodeField> ParseJson(StreamReader reader)
        {
            return ODataConfigItemParserHelper.Parse<AldeLinAdditionalCodeField>(reader);
        }

        /// <summary>
        /// Uses the same generic helper as the stream overload, but takes a path instead of an open
        /// reader.
        /// </summary>
        public static SchemaItems<AldeLinAdditionalCodeField> ParseJson(string path)
        {
            return ODataConfigItemParserHelper.Parse<AldeLinAdditionalCodeField>(path);
        }
    }

}

/*
 * Reads AldeLinOperation configuration records from either OData JSON or a SOAP XML response and
 * returns them as SchemaItems. On the XML path, ParserBase extracts the body and each
 * AldeLinOperation result element is mapped to an operation. The source XDocument is then wrapped
 * in an XDocSaver next to the list. JSON input, from a stream or a path, is handed to
 * ODataConfigItemParserHelper.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Linq;

using Newtonsoft.Json;

using AldeLin.Model.AldeLinConfiguration;
using AldeLin.WebService.Exceptions;

namespace AldeLin.WebService.Parser
{
    public static class OperationParser
    {
        private const String TAG_OPERATIONS_PAGE = "PageName";
        private const String TAG_OPERATIONS_FIELD = "FieldName";
        public const String TAG_OPERATION_RELATION_NO = "Relation_No";
        public const String TAG_OPERATION_TYPE = "Operation_Type";
        private const String TAG_OPERATION_DEST_FIELD_NAME = "DestFieldName";
        private const String TAG_OPERATION_SRC_FIELD_NAME = "SourceFieldName";
        private const String TAG_OPERATION_FILTER_VALUE = "FilterValue";
        private const String TAG_OPERATION_FILTER_TYPE = "FilterType";

        public static SchemaItems<AldeLinOperation> Parse(StreamReader reader, bool isOData)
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

        public static SchemaItems<AldeLinOperation> Parse(StreamReader reader)
        {
            List<AldeLinOperation> result = new List<AldeLinOperation>();
            XDocument document;
            // ParseBody runs before the try, so its errors are not wrapped in
            // InvalidSOAPException, unlike failures while mapping items.
            XElement bodyElement = ParserBase.ParseBody(reader, out document);

            try
            {
                foreach (XElement currentItemElement in ParserBase.GetResultElements("AldeLinOperation", bodyElement))
                {
                    AldeLinOperation currentOperation = ParseOperation(currentItemElement);

                    if (currentOperation != null)
                    {
                        result.Add(currentOperation);
                    }
                }

                return new SchemaItems<AldeLinOperation>(result, new XDocSaver(document));
            }
            catch (Exception ex)
            {
                throw new InvalidSOAPException(ex);
            }
        }
        private static AldeLinOperation ParseOperation(XElement item)
        {
            // The namespace is looked up per item, keyed by the same page name that selected the
            // result elements.
            String ns = ParserBase.GetPageXMLNamespace("AldeLinOperation");
            // String fields become null when their element is absent, but the Int32 conversion of
            // Relation_No throws if it is missing or not an integer, which Parse reports as
            // InvalidSOAPException.
            return new AldeLinOperation()
            {
                RelationNo = (Int32)item.Element(XName.Get(TAG_OPERATION_RELATION_NO, ns)),
                PageName = (String)item.Element(XName.Get(TAG_OPERATIONS_PAGE, ns)),
                FieldName = (String)item.Element(XName.Get(TAG_OPERATIONS_FIELD, ns)),
                OperationType = (String)item.Element(XName.Get(TAG_OPERATION_TYPE, ns)),
                DestFieldName = (String)item.Element(XName.Get(TAG_OPERATION_DEST_FIELD_NAME, ns)),
                SourceFieldName = (String)item.Element(XName.Get(TAG_OPERATION_SRC_FIELD_NAME, ns)),
                FilterValue = (String)item.Element(XName.Get(TAG_OPERATION_FILTER_VALUE, ns)),
                FilterType = (String)item.Element(XName.Get(TAG_OPERATION_FILTER_TYPE, ns))};
        }

        public static SchemaItems<AldeLinOperation> ParseJson(StreamReader reader)
        {
            // This returns the same SchemaItems type as the XML path, so Parse(reader, isOData)
            // gives one result type for both formats.
            return ODataConfigItemParserHelper.Parse<AldeLinOperation>(reader);
        }

        public static SchemaItems<AldeLinOperation> ParseJson(String path)
        {
            return ODataConfigItemParserHelper.Parse<AldeLinOperation>(path);
        }
    }
}

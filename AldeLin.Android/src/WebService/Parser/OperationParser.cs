/*
 * Turns a SOAP response stream into a SchemaItems list of AldeLinOperation objects together with
 * the parsed document. ParserBase.ParseBody supplies the element and the document, and
 * GetResultElements yields the AldeLinOperation entries. ParseOperation then maps each entry's
 * child tags, looked up in that page's XML namespace, onto one operation. Errors raised while
 * mapping are wrapped in InvalidSOAPException.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Linq;
using AldeLin.Model.AldeLinConfiguration;
using AldeLin.WebService.Exceptions;

namespace AldeLin.WebService.Parser
{
    public static class OperationParser
    {
        private const string TAG_OPERATIONS_PAGE = "PageName";
        private const string TAG_OPERATIONS_FIELD = "FieldName";
        private const string TAG_OPERATION_RELATION_NO = "Relation_No";
        private const string TAG_OPERATION_TYPE = "Operation_Type";
        private const string TAG_OPERATION_DEST_FIELD_NAME = "DestFieldName";
        private const string TAG_OPERATION_SRC_FIELD_NAME = "SourceFieldName";
        private const string TAG_OPERATION_FILTER_VALUE = "FilterValue";
        private const string TAG_OPERATION_FILTER_TYPE = "FilterType";

        public static SchemaItems<AldeLinOperation> Parse(StreamReader reader)
        {
            List<AldeLinOperation> res = new List<AldeLinOperation>();

            XDocument root;
            // ParseBody is called outside the try, so exceptions it raises are not wrapped here.
            XElement element = ParserBase.ParseBody(reader, out root);

            try
            {
                foreach (XElement xml in ParserBase.GetResultElements("AldeLinOperation", element))
                {
                    AldeLinOperation item = ParseOperation(xml);
                    if (item != null)
                    {
                        res.Add(item);
                    }
                }

                return new SchemaItems<AldeLinOperation>(res, root);
            }
            catch (Exception ex)
            {
                throw new InvalidSOAPException(ex);
            }
        }

        private static AldeLinOperation ParseOperation(XElement item)
        {
            // The namespace is resolved from the page name and used for every tag lookup below; a
            // tag in any other namespace is treated as absent.
            string xns = ParserBase.GetPageXMLNamespace("AldeLinOperation");
            // Relation_No goes through a plain int cast first, so a missing or non-numeric value
            // throws and fails the whole parse even though RelationNo is nullable. Every other
            // field is a string and becomes null when its tag is absent.
            AldeLinOperation operation = new AldeLinOperation
            								   {
                                                RelationNo = new int?((int) item.Element(XName.Get(TAG_OPERATION_RELATION_NO, xns))),
                                                PageName = (string) item.Element(XName.Get(TAG_OPERATIONS_PAGE, xns)),
                                                FieldName = (string)item.Element(XName.Get(TAG_OPERATIONS_FIELD, xns)),
                                                OperationType = (string)item.Element(XName.Get(TAG_OPERATION_TYPE, xns)),
                                                DestFieldName = (string)item.Element(XName.Get(TAG_OPERATION_DEST_FIELD_NAME, xns)),
                                                SourceFieldName = (string)item.Element(XName.Get(TAG_OPERATION_SRC_FIELD_NAME, xns)),
                                                FilterValue = (string)item.Element(XName.Get(TAG_OPERATION_FILTER_VALUE, xns)),
                                                FilterType = (string)item.Element(XName.Get(TAG_OPERATION_FILTER_TYPE, xns))
											};
            return operation;
        }
    }
}

/*
 * Turns a SOAP response holding records of one page into DataItem objects, taking the body either
 * as a stream or as a string. Each result element becomes one item whose values are placed by the
 * page's field indexes. Records without a key element are dropped.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using AldeLin.Model;
using AldeLin.Model.Configuration;
using AldeLin.Resources.Strings;
using AldeLin.WebService.Exceptions;
using System;


namespace AldeLin.WebService.Parser
{
    public static class DataParser
    {
        public const string TAG_DATA_KEY = "Key";

        public static IList<DataItem> Parse(StreamReader reader, Page page, bool ignoreKey)
        {
            XElement body = ParserBase.ParseBody(reader);
            return Parse(page, ignoreKey, body);
        }

        public static IList<DataItem> Parse(string soap, Page page, bool ignoreKey)
        {
            XElement body = ParserBase.ParseBody(soap);
            return Parse(page, ignoreKey, body);
        }

        private static IList<DataItem> Parse(Page page, bool ignoreKey, XElement body)
        {
            List<DataItem> items = new List<DataItem>();

            try
            {
                IEnumerable<XElement> elements = ParserBase.GetResultElements(page.Name, body);
                foreach (XElement element in elements)
                {
                    DataItem item = ParseItem(element, page, ignoreKey);
                    if (item != null)
                        items.Add(item);
                }
                return items;
            }
            catch (System.Exception e)
            {
                // Any failure while reading records is rethrown with the configuration-mismatch
                // message followed by the cause's message, and the cause is kept as the inner
                // exception.
                throw new Exception(string.Format("{0}\n\n{1}",Strings.ERROR_CONFIGURATION_MISMATCH ,e.Message),e);
            }
        }

        public static DataItem ParseItem(XElement item, Page page, bool ignoreKey)
        {
            XElement keyXml = item.Element(XName.Get(TAG_DATA_KEY, ParserBase.GetPageXMLNamespace(page.Name)));
            if (keyXml == null || keyXml.Value == null)
                return null;

            // With ignoreKey, the item gets an empty key instead of the server's. The values array
            // is sized to the page's field count so that f.Index can address it.
            DataItem dataItem = new DataItem(ignoreKey ? string.Empty : keyXml.Value, page.Fields.Count);

            foreach (XElement field in item.Elements())
            {
                if (field.Name.LocalName == TAG_DATA_KEY)
                    continue;

                // Fields are matched by local name only, ignoring namespace. Unknown names are
                // skipped, and a repeated name overwrites the earlier value.
                Field f = page.GetFieldByName(field.Name.LocalName);
                if (f != null)
                    dataItem.Values[f.Index] = field.Value;
            }
            return dataItem;
        }
    }
}

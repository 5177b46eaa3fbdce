/*
 * Reads deleted-card records from either a SOAP body or an OData JSON stream and returns them as
 * DeletedCard arrays. The SOAP route walks each AldeLinDeletion result element and reads Key,
 * Object_ID and Record_ID in that page's namespace. The JSON route reads each entry of the "value"
 * array by property name. Both routes pass the Record_ID text through ParseKeys, which keeps only
 * the part after the first ": " and splits it into trimmed key values.
 */
using AldeLin.Model.Configuration;
using AldeLin.Utils;
using AldeLin.WebService.Exceptions;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace AldeLin.WebService.Parser
{
    public class DeletedCardsParser
    {
        const string TAG_DC_KEY = "Key";
        const string TAG_DC_OBJECT_ID = "Object_ID";
        const string TAG_DC_KEYS = "Record_ID";
		/// <summary>
		/// Page name with two uses: it selects the result elements, and it looks up the XML
		/// namespace that every child tag is qualified with.
		/// </summary>
		public const string TAG_DC_PAGE = "AldeLinDeletion";

		public static DeletedCard[] Parse(string soap)
        {
            List<DeletedCard> dcs = new List<DeletedCard>();
            // ParseBody runs before the try, so its exceptions reach the caller unchanged;
            // anything thrown while mapping items is rethrown as InvalidSOAPException with the
            // original as its cause.
            XElement body = ParserBase.ParseBody(soap);
            try
            {
                foreach (XElement item in ParserBase.GetResultElements(TAG_DC_PAGE, body))
                {
                    var dc = ParseDeletedCard(item);
                    if (dcs != null)
                    {
                        dcs.Add(dc);
                    }
                }
                return dcs.ToArray();
            }
            catch (Exception e)
            {
                throw new InvalidSOAPException(e);
            }
        }

        private static DeletedCard ParseDeletedCard(XElement item)
        {
            // The namespace is looked up again for every item; a child element in any other
            // namespace is not found and its property stays null.
            var dcXmlNamespaceString = ParserBase.GetPageXMLNamespace(TAG_DC_PAGE);
            var dc = new DeletedCard
            {
                Key = (string)item.Element(XName.Get(TAG_DC_KEY, dcXmlNamespaceString)),
                ObjectId = (string)item.Element(XName.Get(TAG_DC_OBJECT_ID, dcXmlNamespaceString)),
            };
            var itemElement = item.Element(XName.Get(TAG_DC_KEYS, dcXmlNamespaceString));
            // A missing Record_ID element becomes null text, which ParseKeys turns into an empty
            // list, so Keys is never null on the SOAP route.
            dc.Keys = ParseKeys(itemElement == null ? null : (string)itemElement);
            return dc;
        }

        /// <summary>
        /// Example: "Customer: 10000, 20000" uses the comma delimiter, keeps "10000, 20000" after
        /// ": ", and yields ["10000", "20000"] once each piece is trimmed.
        /// </summary>
        private static List<string> ParseKeys(string keys)
        {
            List<string> keyValues = new List<string>();
            if (keys == null)
            {
                return keyValues;
            }

            // Text that starts with '#' is split on the three-character "#_#" instead of a comma,
            // so commas inside those values stay intact.
            string keyDelim = keys.StartsWith("#") ? "#_#" : ",";
            // Only the first ": " counts and everything before it is dropped; text without it
            // yields an empty list.
            int i = keys.IndexOf(": ");
            if (i < 0)
            {
                return keyValues;
            }

            foreach (string key in StringHelper.Split(keys.Substring(i + 2), keyDelim, false))
            {
                string value = key.Trim();
                keyValues.Add(value);
            }
            return keyValues;
        }

        public static DeletedCard[] ParseJson(StreamReader reader)
        {
            var root = ParserBase.ParseJson((TextReader)reader);
            var listCards = new List<DeletedCard>();
            string nextLink = null;
            foreach (var child in root.Children())
            {
                var property = (Newtonsoft.Json.Linq.JProperty) child;
                if (property.Name == "value")
                {
                    foreach (var aFix in property.First.Children())
                    {
                        listCards.Add(ParseDeletedCard(aFix.Children()));
                    }
                }
                else if (property.Name == "@odata.nextLink")
                {
                    // The last "@odata.nextLink" property seen wins if more than one appears.
                    nextLink = property.Value.ToString();
                }
            }
            if (listCards.Count > 0)
            {
                // The next-page link is stored in the Key of the last card, and it is null when
                // the response has no link; with zero cards the link is discarded.
                listCards.Last().Key = nextLink;
            }
            return listCards.ToArray();
        }

        /// <summary>
        /// JSON counterpart of the XML mapper: Key is left unset, and Keys stays null when no
        /// Record_ID property is present, unlike the empty list on the SOAP route.
        /// </summary>
        private static DeletedCard ParseDeletedCard(Newtonsoft.Json.Linq.JEnumerable<Newtonsoft.Json.Linq.JToken> tokens)
        {
            string objectId = null;
            List<string> recordIds = null;
            foreach (var token in tokens)
            {
                var prop = token.Value<Newtonsoft.Json.Linq.JProperty>();
                string tag = prop.Name;
                if (tag == TAG_DC_OBJECT_ID)
                {
                    objectId = prop.Value.ToString();
                }
                else if (tag == TAG_DC_KEYS)
                {
                    recordIds = ParseKeys(prop.Value.ToString());
                }
            }
            return new DeletedCard
            {
                ObjectId = objectId,
                Keys = recordIds
            };
        }
    }
}

/*
 * Turns page data responses into Data objects made of DataItems, whose Values array is indexed by
 * page field index. The XML paths find the page's result elements, or multi-create results, in a
 * SOAP body and copy each child's text into the slot of the matching field, keyed by the record's
 * Key element. The JSON paths read OData: with isRefresh, a "value" array plus an optional next
 * link used as the continuation token; otherwise a single object. Each JSON record needs SystemId
 * and SystemRowVersion, which together with the etag make up the item key.
 */
using AldeLin.Card;
using AldeLin.Card.FieldValues;
using AldeLin.Model;
using AldeLin.Model.Configuration;
using AldeLin.Resources.Strings;
using AldeLin.Utils;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace AldeLin.WebService.Parser
{
    public static class DataParser
    {
        public const string TAG_DATA_KEY = "Key";
        public const string TAG_SYSTEM_ID = "SystemId";
        public const string TAG_SYSTEM_ROW_VERSION = "SystemRowVersion";
        
        public static Data Parse(StreamReader reader, Page page, bool ignoreKey)
        {
            var body = ParserBase.ParseBody(reader);            
            return Parse(page, ignoreKey, body);            
        }

        public static Data Parse(string soap, Page page, bool ignoreKey)
        {
            return Parse(soap, page, ignoreKey, false);
        }

        public static Data Parse(string soap, Page page, bool ignoreKey, bool isMultiCreation)
        {
            var body = ParserBase.ParseBody(soap);
            return Parse(page, ignoreKey, body, isMultiCreation);
        }

        static Data Parse(Page page, bool ignoreKey, XElement body)
        {
            return Parse(page, ignoreKey, body, false);
        }

        static Data Parse(Page page, bool ignoreKey, XElement body, bool isMultiCreation)
        {
            var items = new List<DataItem>();
            try
            {
                var results = isMultiCreation
                    ? ParserBase.GetMultipleCreateResultElements(page.Name, body)
                    : ParserBase.GetResultElements(page.Name, body);
                foreach (var item in results)
                {
                    var dataItem = ParseItem(item, page, ignoreKey);
                    if (dataItem != null)
                    {
                        items.Add(dataItem);
                    }
                }
                // The key of the last parsed item fills the Data slot that the JSON path fills
                // with the next link; with no items it is null.
                return new Data(items, items.Count > 0 ? items.Last().Key : null);
            }
            catch (Exception e)
            {
                // Any failure is rethrown with the localized configuration-mismatch text put in
                // front of the message, keeping the original as the inner exception.
                throw new Exception(string.Format("{0}\n\n{1}",
                    Strings.ERROR_CONFIGURATION_MISMATCH,
                    e.Message), e);
            }
        }

        public static DataItem ParseItem(XElement item, Page page, bool ignoreKey)
        {
            var tagKey = item.Element(XName.Get(TAG_DATA_KEY, ParserBase.GetPageXMLNamespace(page.Name)));
            // An element without a Key child is skipped by returning null, and Parse leaves such
            // nulls out.
            if(tagKey==null || tagKey.Value==null)
                return null;

            // With ignoreKey the item gets an empty key, though the Key element must still be
            // present.
            var dataItem = new DataItem(ignoreKey ? string.Empty : tagKey.Value, page.Fields.Count);

            foreach (var f in item.Elements())
            {
                if(f.Name.LocalName == TAG_DATA_KEY)
                    continue;

                // Children whose lookup returns null are skipped, and flow-filter fields always
                // store an empty string whatever value was sent.
                var field = page.GetFieldByName(f.Name.LocalName);
                if (field == null)
                    continue;

                var fieldRealValue = field.IsFlowFilter ? string.Empty : f.Value;
                dataItem.Values[field.Index] = fieldRealValue;
            }
            return dataItem;
        }

        public static Data ParseJson(Page page, StreamReader reader, bool isRefresh)
        {
            JToken rootObject = ParserBase.ParseJson(reader);
            return ParseJson(page, rootObject, isRefresh);
        }

        public static Data ParseJson(Page page, string json, bool isRefresh)
        {
            JToken rootObject = ParserBase.ParseJson(json);
            return ParseJson(page, rootObject, isRefresh);
        }

        static Data ParseJson(Page page, JToken jToken, bool isRefresh)
        {
            var items = new List<DataItem>();
            string skipToken = null;

            // One OptionFieldValue per field is cached here and reused for every record in the
            // response, rather than built again from the field's options for each item.
            var optionFieldValuesByField = new Dictionary<Field, OptionFieldValue>();

            var skippedFieldNames = CollectSkippedFieldNames();
            if (isRefresh)
            {
                foreach (JProperty jsonProperty in jToken.Children())
                {
                    if (jsonProperty.Name == "value")
                    {
                        foreach (JToken jItem in jsonProperty.First.Children())
                            items.Add(ParseJsonDataItem(page, jItem.Children(), optionFieldValuesByField, skippedFieldNames));
                    }
                    else if (jsonProperty.Name == "@odata.nextLink")
                    {
                        skipToken = jsonProperty.Value.ToString();
                        // Surrounding quotes are stripped if present, e.g. text printed as "abc"
                        // with quotes becomes abc, while unquoted text is kept as is.
                        if (skipToken.StartsWith("\"") && skipToken.EndsWith("\""))
                            skipToken = skipToken.Substring(1, skipToken.Length - 2);
                    }
                }
            }
            else
                items.Add(ParseJsonDataItem(page, jToken.Children(), optionFieldValuesByField, skippedFieldNames));

            return new Data(items, skipToken);
        }

        /// <summary>
        /// A fresh dictionary is returned on each call because ParseJsonDataItem adds media-link
        /// names to it, so those additions last for one response only.
        /// </summary>
        private static Dictionary<string, bool> CollectSkippedFieldNames()
        {
            return new Dictionary<string, bool>
            {
                { "@odata.context", true }
            };
        }

        public static DataItem ParseJsonDataItem(Page page, JEnumerable<JToken> tokens)
        {
            var optionFieldValuesByField = new Dictionary<Field, OptionFieldValue>();
            var skippedFieldNames = CollectSkippedFieldNames();
            return ParseJsonDataItem(page, tokens, optionFieldValuesByField, skippedFieldNames);
        }

        private static DataItem ParseJsonDataItem(
                            Page page,
                            JEnumerable<JToken> tokens,
                            Dictionary<Field, OptionFieldValue> optionFieldValuesByField,
                            Dictionary<string, bool> skippedFieldNames)
        {
            string id = null;
            string systemId = null;
            ulong? systemRowVersion = null;

            var fieldsData = new List<KeyValuePair<string, string>>();

            foreach (var tok in tokens)
            {
                var jProp = tok.Value<JProperty>();
                var fieldName = jProp.Name;
                // The skip list starts with @odata.context and grows as media-link properties turn
                // up in earlier records.
                if (skippedFieldNames.ContainsKey(fieldName)) continue;
                var realValueStr = ParseRealValue(jProp);

                // The etag goes only into the key and is not stored as a field value.
                if (fieldName == "@odata.etag")
                {
                    id = realValueStr;
                    continue;
                }
                else if (fieldName == TAG_SYSTEM_ID)
                {
                    systemId = realValueStr;
                }
                else if (fieldName == TAG_SYSTEM_ROW_VERSION)
                {
                    try
                    {
                        // Text that is not numeric, is negative, or is above the ulong range is
                        // logged and replaced by an exception naming the value and the page.
                        systemRowVersion = ulong.Parse(realValueStr);
                    }
                    catch (Exception e)
                    {
                        Trace.LogError(e);
                        throw new Exception(string.Format("Invalid SystemRowVersion value = '{0}', page = {1}",
                                                          realValueStr, page.Name));

                    }
                }
                fieldsData.Add(new KeyValuePair<string, string>(fieldName, realValueStr));
            }

            if (string.IsNullOrEmpty(systemId))
                throw new Exception("SystemId field is missing, page = " + page.Name);
            if(!systemRowVersion.HasValue)
                throw new Exception("SystemRowVersion field is missing, page = " + page.Name);

            // The item key combines etag, SystemId and row version through NAVKeyHelper.
            var itemKey = NAVKeyHelper.CreateODataKey(id, systemId, systemRowVersion.Value);
            var dataItem = new DataItem(itemKey, page.Fields.Count);
            foreach (var fieldData in fieldsData)
            {
                Field field;
                try
                {
                    field = page.GetFieldByName(fieldData.Key);
                }
                catch (KeyNotFoundException)
                {
                    // Names ending in @odata.mediaEditLink or @odata.mediaReadLink that match no
                    // field are skipped and added to the skip list, so later records in the same
                    // response drop them before parsing; any other unknown name rethrows
                    // KeyNotFoundException.
                    if (fieldData.Key.EndsWith("@odata.mediaEditLink") || fieldData.Key.EndsWith("@odata.mediaReadLink"))
                    {
                        skippedFieldNames[fieldData.Key] = true;
                        continue;
                    }
                    throw;
                }

                if (field == null) continue;

                string fieldRealValue;

                if (field.IsFlowFilter)
                {
                    fieldRealValue = string.Empty;
                }
                else if (field.IsOption)
                {
                    // Non-empty option text is set on the cached OptionFieldValue as editable text
                    // and read back as the real value; an empty option value is stored unchanged.
                    if (!string.IsNullOrEmpty(fieldData.Value))
                    {
                        OptionFieldValue fv;
                        if (!optionFieldValuesByField.TryGetValue(field, out fv))
                        {
                            fv = new OptionFieldValue(field.Options);
                            optionFieldValuesByField[field] = fv;
                        }
                        fv.SetEditable(fieldData.Value, false);
                        fieldRealValue = fv.GetReal();
                    }
                    else
                    {
                        fieldRealValue = fieldData.Value;
                    }
                }
                else
                {
                    fieldRealValue = fieldData.Value;
                }
                dataItem.Values[field.Index] = fieldRealValue;
            }
            return dataItem;
        }

        public static string ParseRealValue(JProperty jValueProp)
        {
            // Booleans are written with JSON formatting, giving "true" or "false"; every other
            // value is converted with Value<string>().
            if (jValueProp.Value.Type == JTokenType.Boolean)
            {
                return jValueProp.Value.ToString(Formatting.None);
            }
            return jValueProp.Value.Value<string>();
        }
    }
}

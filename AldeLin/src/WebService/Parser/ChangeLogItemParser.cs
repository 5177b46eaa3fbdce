/*
 * Turns web-service responses about offline modifications into ChangeLogItemUploaded objects, each
 * carrying a list of ChangeLogModifiedValueUploaded lines. One set of readers handles SOAP/XML
 * bodies taken from ParserBase.ParseBody, with every element looked up in a single page namespace.
 * The other set handles OData JSON taken from ParserBase.ParseJson, walking each property of an
 * entry through an else-if chain. Along the way, key parts (etag, system id, row version) are
 * gathered into local variables and joined into keys only after the whole entry has been read. The
 * JSON entry readers and the modified-line reader share the helpers ParseKeyPartsJson,
 * ParseCardKeyPartsJson and BuildKey. Two embedded JSON samples can be fed through the JSON
 * readers without a server.
 */
namespace AldeLin.WebService.Parser
{
    using AldeLin.Offline;
    using System.Xml.Linq;
    using AldeLin.WebService.Exceptions;
    using System.IO;
    using System.Text;
    using Newtonsoft.Json.Linq;
    using System.Collections.Generic;
    using AldeLin.Card;
    using System;
    using System.Linq;

    /// <summary>
    /// Stateless parser: all members are static, and the only shared value is the XML namespace
    /// built from the constants.
    /// </summary>
    public class ChangeLogItemParser
    {
        /// <summary>
        /// Evaluates to "urn:microsoft-dynamics-schemas/page/aldelinofflinemodification".
        /// TAG_PAGE_MAIN is a const, so it is already set when this static field is initialised,
        /// even though it is declared below it. Every XML lookup in the XML region uses this
        /// namespace, so an element sent in any other namespace reads as absent.
        /// </summary>
        private static string NAMESPACE = "urn:microsoft-dynamics-schemas/page/" + TAG_PAGE_MAIN.ToLower();

        /// <summary>
        /// Page name for the XML service; its lower-cased form forms the tail of NAMESPACE.
        /// </summary>
        public const string TAG_PAGE_MAIN = "AldeLinOfflineModification";
        /// <summary>
        /// Tag of the XML element that holds the modification lines, and also one of the two
        /// accepted tags for each line inside it.
        /// </summary>
        public const string TAG_PAGE_LINE = "Offline_Modification_Line";
        public const string TAG_PAGE_MAIN_ODATA = "offlineModificationHeaderAPI";
        /// <summary>
        /// JSON property name under which an entry's modification lines arrive as an array; both
        /// JSON entry readers dispatch on it.
        /// </summary>
        public const string TAG_PAGE_LINE_ODATA = "offlineModificationLine";
        /// <summary>
        /// Second tag accepted for a single line inside the TAG_PAGE_LINE container.
        /// </summary>
        public const string TAG_PAGE_INNERLINE = "AldeLin_Offline_Mod_Line";
        /// <summary>
        /// The names from here on serve both as XML element names (in NAMESPACE) and as JSON
        /// property names, so one rename affects both formats.
        /// </summary>
        public const string TAG_NAME_USER_ID = "User_ID";
        public const string TAG_NAME_DEVICE_ID = "Device_ID";
        public const string TAG_NAME_ID = "Entry_ID";
        public const string TAG_NAME_STATUS = "Status";
        /// <summary>
        /// Holds the card's etag part in JSON. It is the first of three parts that BuildKey joins
        /// into CardKey; the other two are TAG_NAME_CARD_SYSTEM_ID and TAG_NAME_CARD_ROW_VERSION.
        /// </summary>
        public const string TAG_NAME_CARD_KEY = "WS_Key";
        /// <summary>
        /// Parent counterpart of WS_Key. In each sample entry it is "", so BuildKey returns an
        /// empty ParentCardKey for them.
        /// </summary>
        public const string TAG_NAME_PARENT_CARD_KEY = "Parent_WS_Key";
        public const string TAG_NAME_ERROR_MESSAGE = "Error_Message";
        public const string TAG_NAME_ERROR_TYPE = "Error_Type";
        public const string TAG_NAME_LAST_MODIFIED_TIME = "Last_Modified_DateTime";
        public const string TAG_NAME_CREATION_TIME = "Created_DateTime";
        public const string TAG_NAME_CREATION_TIME_2 = "Created_DateTime2";
        public const string TAG_NAME_LINE_NO = "Line_No"; 
        public const string TAG_NAME_MODIFICATION_FIELD_NAME = "Field_Name";
        public const string TAG_NAME_MODIFICATION_ORI_VALUE = "Original_Value";
        public const string TAG_NAME_MODIFICATION_ORI_VISIBLE_VALUE = "Original_Visible_Value";
        public const string TAG_NAME_MODIFICATION_NEW_VALUE = "New_Value";
        public const string TAG_NAME_MODIFICATION_NEW_VISIBLE_VALUE = "New_Visible_Value";
        public const string TAG_NAME_CARD_ROW_VERSION = "Record_RowVersion";
        public const string TAG_NAME_CARD_SYSTEM_ID = "Record_System_Id";
        public const string TAG_NAME_PARENT_CARD_ROW_VERSION = "Parent_Record_RowVersion";
        public const string TAG_NAME_PARENT_CARD_SYSTEM_ID = "Parent_Record_System_Id";
        public const string TAG_NAME_OPERATION = "Operation"; 

        /// <summary>
        /// Line number kept as text; header entries in the embedded samples carry Line_No 0.
        /// </summary>
        public const string MAIN_LINE_NO = "0";


        #region XML
        /// <summary>
        /// Reads a SOAP response listing several change-log entries. The body's first child, then
        /// that element's first child, is taken as the result container, and each of its child
        /// elements is parsed as one entry. Any failure, whether from navigation (First on an empty
        /// sequence) or from conversions inside ParseStatus, reaches the caller only as
        /// InvalidSOAPException.
        /// </summary>
        public static IList<ChangeLogItemUploaded> ParseStatuses(StreamReader reader)
        {
            List<ChangeLogItemUploaded> changeLogIems = new List<ChangeLogItemUploaded>();
            try
            {
                foreach (var statusElement in ParserBase.ParseBody(reader).Elements().
                                        First().Elements().First().Elements())
                {
                    changeLogIems.Add(ParseStatus(statusElement));
                }
                return changeLogIems;
            }
            catch (System.Exception e)
            {
                throw new InvalidSOAPException(e);
            }
        }

        /// <summary>
        /// Maps one XML entry element to a ChangeLogItemUploaded; an element that is missing reads
        /// as null through the string cast. Entry_ID, Status and Error_Type are required: the int
        /// cast throws on a missing element, and Enum.Parse throws on a null string. Enum names are
        /// matched case-insensitively. CreationTime unwraps the converted date with .Value, while
        /// LastModifiedTime keeps it as returned. Line keys are not read here (parseKey false).
        /// </summary>
        private static ChangeLogItemUploaded ParseStatus(XElement statusElement)
        {
            return new ChangeLogItemUploaded
            {
                Id = (int)statusElement.Element(XName.Get(TAG_NAME_ID, NAMESPACE)),
                Status = (CLStatus)System.Enum.Parse(typeof(CLStatus),
                                (string)statusElement.Element(XName.Get(TAG_NAME_STATUS, NAMESPACE)), true),
                CardKey = (string)statusElement.Element(XName.Get(TAG_NAME_CARD_KEY, NAMESPACE)),
                ParentCardKey = (string)statusElement.Element(XName.Get(TAG_NAME_PARENT_CARD_KEY, NAMESPACE)),
                ErrorType = (CLErrorType)System.Enum.Parse(typeof(CLErrorType),
                                (string)statusElement.Element(XName.Get(TAG_NAME_ERROR_TYPE, NAMESPACE)), true),
                ErrorText = (string)statusElement.Element(XName.Get(TAG_NAME_ERROR_MESSAGE, NAMESPACE)),
                LastModifiedTime =
                    AldeLin.Card.FieldValues.DateTimeFieldValue.RealValueToDate(
                                (string)statusElement.Element(XName.Get(TAG_NAME_LAST_MODIFIED_TIME, NAMESPACE))),
                CreationTime =
                    AldeLin.Card.FieldValues.DateTimeFieldValue.RealValueToDate(
                                (string)statusElement.Element(XName.Get(TAG_NAME_CREATION_TIME, NAMESPACE))).Value,
                Key = (string)statusElement.Element(XName.Get("Key", NAMESPACE)),
                ModifiedValues = ParseModifiedValues(statusElement, false)
            };
        }

        /// <summary>
        /// Reads a SOAP response for a single uploaded entry, taking its Key, CardKey and lines
        /// (with per-line keys). The loop assigns on every pass, so with several elements the last
        /// one's values remain. With no elements, an empty ChangeLogItemUploaded is returned.
        /// Errors are wrapped in InvalidSOAPException.
        /// </summary>
        public static ChangeLogItemUploaded Parse(StreamReader reader)
        {
            ChangeLogItemUploaded changeLog = new ChangeLogItemUploaded();
            try
            {
                foreach (var changeLogElement in ParserBase.ParseBody(reader).Elements().
                    First().Elements().First().Elements())
                {
                    changeLog.Key = (string)changeLogElement.Element(XName.Get("Key", NAMESPACE));
                    changeLog.CardKey = (string)changeLogElement.Element(XName.Get(TAG_NAME_CARD_KEY, NAMESPACE));
                    changeLog.ModifiedValues = ParseModifiedValues(changeLogElement, true);
                }
                return changeLog;
            }
            catch (Exception e)
            {
                throw new InvalidSOAPException(e);
            }
        }

        /// <summary>
        /// Collects the modification lines of one XML entry. parseKey controls whether each line's
        /// own Key element is read. Only the first TAG_PAGE_LINE container is used.
        /// </summary>
        private static IList<ChangeLogModifiedValueUploaded> ParseModifiedValues(XElement changeLogElement, bool parseKey)
        {
            // The first match is the line container; the lines inside it are written under the
            // container's tag or, for a newer add-on, under TAG_PAGE_INNERLINE (see the SOAP caller's
            // GetModifiedValuesInnerTagName), and are read under either.
            var parentModificationLinesSubelements = changeLogElement.Elements(XName.Get(TAG_PAGE_LINE, NAMESPACE)).FirstOrDefault();
            // An entry without a line container yields a zero-length array rather than null, so
            // callers can enumerate the result without checking.
            if (parentModificationLinesSubelements == null)
            {
                return new ChangeLogModifiedValueUploaded[0];
            }

            List<ChangeLogModifiedValueUploaded> modifiedValues = new List<ChangeLogModifiedValueUploaded>();
            // Children of the container with any other tag, or in another namespace, are skipped.
            // Each line's values are read as raw strings, unlike the JSON path, which converts
            // Original_Value and New_Value through DataParser.
            foreach (var modifiedValuesSubelements in parentModificationLinesSubelements.Elements().Where(e => e.Name == XName.Get(TAG_PAGE_LINE, NAMESPACE) || e.Name == XName.Get(TAG_PAGE_INNERLINE, NAMESPACE)))
            {
                ChangeLogModifiedValueUploaded value = new ChangeLogModifiedValueUploaded();
                if (parseKey)
                {
                    value.Key = (string)modifiedValuesSubelements.Element(XName.Get("Key", NAMESPACE));
                }
                value.FieldName = (string)modifiedValuesSubelements.Element(
                                            XName.Get(TAG_NAME_MODIFICATION_FIELD_NAME, NAMESPACE));
                value.OriginalValue = (string)modifiedValuesSubelements.Element(
                                            XName.Get(TAG_NAME_MODIFICATION_ORI_VALUE, NAMESPACE));
                value.OriginalVisibleValue = (string)modifiedValuesSubelements.Element(
                                            XName.Get(TAG_NAME_MODIFICATION_ORI_VISIBLE_VALUE, NAMESPACE));
                value.NewValue = (string)modifiedValuesSubelements.Element(
                                            XName.Get(TAG_NAME_MODIFICATION_NEW_VALUE, NAMESPACE));
                value.NewVisibleValue = (string)modifiedValuesSubelements.Element(
                                            XName.Get(TAG_NAME_MODIFICATION_NEW_VISIBLE_VALUE, NAMESPACE));

                modifiedValues.Add(value);
            }

            return modifiedValues;
        }
        #endregion

        /// <summary>
        /// Sample OData list response for the header page: an object whose "value" array holds
        /// three entries, with Entry_ID 13, 5 and 6. It lets the parameterless ParseStatusesJson be
        /// run without a server.
        /// </summary>
        private const string TEST_STATUSES =
@"{
  ""@odata.context"": ""http://bcserver.example:7048/BC210/ODataV4/$metadata#Company('CRONUS%20International%20Ltd.')/AldeLinOfflineModification"",
  ""value"": [
    {
      ""@odata.etag"": ""W/\""JzIwOzE0NjYxMzQ5NzA5MzkxMjAyMzEwMTswMDsn\"""",
      ""User_ID"": ""EXAMPLEDOM\\USER1"",
      ""Device_ID"": ""0300D6110300D87F0500AE37060001000400D69E0100C2CF020062670900C266"",
      ""Created_DateTime"": ""2022-11-30T10:52:14.000Z"",
      ""Entry_ID"": 13,
      ""Line_No"": 0,
      ""Created_DateTime2"": ""2022-11-30T10:52:14Z"",
      ""Last_Modified_DateTime"": ""2022-12-02T08:30:29.857Z"",
      ""Service_Name"": ""MNSalesOrder"",
      ""Operation"": ""Modify"",
      ""WS_Key"": ""W/\""JzE5OzMxMjMyMDMwNDkwNjU0NjYzMjUxOzAwOyc=\""@#!*^87cfb543-c556-ed11-bdeb-00155d01ec06@#!*^831365"",
      ""Offline_ID"": 1,
      ""Query_ID"": 12,
      ""Parent_Service_Name"": """",
      ""Parent_WS_Key"": """",
      ""Parent_Offline_ID"": 0,
      ""Parent_Field_Name"": """",
      ""Parent_Relation_No"": 0,
      ""Client_First_Line"": ""Sales Orders: 1001 - "",
      ""Client_Second_Line"": ""Correction : Yes -> No"",
      ""Status"": ""Dismissed"",
      ""Error_Type"": ""NoError"",
      ""Error_Message"": """"
    },
    {
      ""@odata.etag"": ""W/\""JzE5OzUxODI5NjQ1NzE1MjYxODYwOTUxOzAwOyc=\"""",
      ""User_ID"": ""EXAMPLEDOM\\USER1"",
      ""Device_ID"": ""0300D6110300D87F0500AE37060001000400D69E0100C2CF020062670900C266"",
      ""Created_DateTime"": ""2022-12-02T08:39:02.000Z"",
      ""Entry_ID"": 5,
      ""Line_No"": 0,
      ""Created_DateTime2"": ""2022-12-02T08:39:02Z"",
      ""Last_Modified_DateTime"": ""2022-12-02T10:33:09.437Z"",
      ""Service_Name"": ""MNSalesOrder"",
      ""Operation"": ""Modify"",
      ""WS_Key"": ""W/\""JzE5OzMxMjMyMDMwNTEwNDMyNjY0OTQxOzAwOyc=\""@#!*^87cfb543-c556-ed11-bdeb-00155d01ec06@#!*^838822"",
      ""Offline_ID"": 1,
      ""Query_ID"": 12,
      ""Parent_Service_Name"": """",
      ""Parent_WS_Key"": """",
      ""Parent_Offline_ID"": 0,
      ""Parent_Field_Name"": """",
      ""Parent_Relation_No"": 0,
      ""Client_First_Line"": ""Sales Orders: 1001 - "",
      ""Client_Second_Line"": ""Correction : No -> Yes"",
      ""Status"": ""Dismissed"",
      ""Error_Type"": ""NoError"",
      ""Error_Message"": """"
    },
    {
      ""@odata.etag"": ""W/\""JzIwOzEwNzQ4MjA0NzMzNzk5OTgxMzczMTswMDsn\"""",
      ""User_ID"": ""EXAMPLEDOM\\USER1"",
      ""Device_ID"": ""0300D6110300D87F0500AE37060001000400D69E0100C2CF020062670900C266"",
      ""Created_DateTime"": ""2022-12-02T10:24:47.000Z"",
      ""Entry_ID"": 6,
      ""Line_No"": 0,
      ""Created_DateTime2"": ""2022-12-02T10:24:47Z"",
      ""Last_Modified_DateTime"": ""2022-12-02T10:33:09.453Z"",
      ""Service_Name"": ""MNSalesOrder"",
      ""Operation"": ""Modify"",
      ""WS_Key"": ""W/\""JzE5OzMxMjMyMDMwNTEwNDMyNjY0OTQxOzAwOyc=\""@#!*^87cfb543-c556-ed11-bdeb-00155d01ec06@#!*^838822"",
      ""Offline_ID"": 1,
      ""Query_ID"": 12,
      ""Parent_Service_Name"": """",
      ""Parent_WS_Key"": """",
      ""Parent_Offline_ID"": 0,
      ""Parent_Field_Name"": """",
      ""Parent_Relation_No"": 0,
      ""Client_First_Line"": ""Sales Orders: 1001 - "",
      ""Client_Second_Line"": ""Correction : Yes -> No"",
      ""Status"": ""Dismissed"",
      ""Error_Type"": ""NoError"",
      ""Error_Message"": """"
    }
  ]
}";

        /// <summary>
        /// Sample batch response whose "responses" array holds one 201 result, carrying the created
        /// entry as "body", and one 400 result, whose "body" holds an "error" object with code and
        /// message.
        /// </summary>
        private const string TEST_UPLOAD_RESULT =
@"{
	""responses"":
	[
		{
			""id"":null,
			""status"":201,
			""headers"":
			{
				""location"":""http://bcserver.example:7048/BC210/ODataV4/Company('CRONUS%20International%20Ltd.')/AldeLinOfflineModification(User_ID='EXAMPLEDOM%5CUSER1',Device_ID='0300D6110300D87F0500AE37060001000400D69E0100C2CF020062670900C266',Created_DateTime='2022-12-08T10:06:59.000Z',Entry_ID=7,Line_No=0)"",""content-type"":""application/json; odata.metadata=minimal; odata.streaming=true; charset=utf-8"",""odata-version"":""4.0""
			}, 
			""body"" :
			{
				""@odata.context"":""http://bcserver.example:7048/BC210/ODataV4/$metadata#Company('CRONUS%20International%20Ltd.')/AldeLinOfflineModification/$entity"",
				""@odata.etag"":""W/\""JzIwOzE1NTg3NjY5NjkzNzMzMjgyOTcxMTswMDsn\"""",
				""User_ID"":""EXAMPLEDOM\\USER1"",
				""Device_ID"":""0300D6110300D87F0500AE37060001000400D69E0100C2CF020062670900C266"",
				""Created_DateTime"":""2022-12-08T10:06:59.000Z"",
				""Entry_ID"":7,
				""Line_No"":0,
				""Created_DateTime2"":""2022-12-08T10:06:59Z"",
				""Last_Modified_DateTime"":""2022-12-08T10:07:04.55Z"",
				""Service_Name"":""MNSalesOrder"",
				""Operation"":""Modify"",
				""WS_Key"":""W/\""JzE5OzMxMjMyMDMwNTczMzE4MjQ4MDgxOzAwOyc=\""@#!*^87cfb543-c556-ed11-bdeb-00155d01ec06@#!*^862532"",
				""Offline_ID"":1,
				""Query_ID"":14,
				""Parent_Service_Name"":"""",
				""Parent_WS_Key"":"""",
				""Parent_Offline_ID"":0,
				""Parent_Field_Name"":"""",
				""Parent_Relation_No"":0,
				""Client_First_Line"":""Sales Orders: 1001 - "",
				""Client_Second_Line"":""Correction : Yes -> No"",
				""Status"":""Not Synchronized"",
				""Error_Type"":""NoError"",
				""Error_Message"":""""
			}
		},
		{
			""id"":null,
			""status"":400,
			""headers"":
			{
				""content-type"":""application/json"",
				""content-length"":""158""
			}, 
			""body"" :
			{
				""error"":
				{
					""code"":""Unknown"",
					""message"":""Unable to compare operands of type NavBigText with NavBigText.  CorrelationId:  d787cb6d-f72b-43a1-9c3a-2c9b66a0e63f.""
				}
			}
		}
	]
}";

        /// <summary>
        /// Runs the embedded TEST_STATUSES sample through ParseStatusesJson and returns its
        /// entries. The sample is UTF-8 encoded into a memory stream, and the using block disposes
        /// the reader once parsing ends.
        /// </summary>
        public static IList<ChangeLogItemUploaded> ParseStatusesJson()
        {
            using (var reader = new StreamReader(new MemoryStream(Encoding.UTF8.GetBytes(TEST_STATUSES))))
            {
                return ParseStatusesJson(reader);
            }
        }

        public static IList<ChangeLogItemUploaded> ParseStatusesJson(StreamReader reader)
        {
            var root = ParserBase.ParseJson(reader);
            IList<ChangeLogItemUploaded> changeLogItems = new List<ChangeLogItemUploaded>();

            foreach (var rootChild in root.Children())
            {
                var rootChildProperty = (JProperty)rootChild;
                if (rootChildProperty.Name == "value")
                {
                    foreach (var operationElement in rootChildProperty.First.Children())
                    {
                        changeLogItems.Add(ParseStatusJson(operationElement));
                    }
                }
            }

            return changeLogItems;
        }

        /// <summary>
        /// Parses a SINGLE entry of the "value" array (see TEST_STATUSES). 
        ///  Example for the entry properties:
        ///      "Client_Second_Line" : "Name: The Old Nick -> The Old Nick xxxxxxxxxx",
        ///      "Client_First_Line"  : "Customers: 10000 - ",
        /// </summary>
        private static ChangeLogItemUploaded ParseStatusJson(JToken jToken)
        {
            // Key parts for three keys are gathered while the properties are read, since their
            // order in the JSON is not fixed: the entry itself (@odata.etag, SystemId,
            // SystemRowVersion), its card, and the parent card.
            ChangeLogItemUploaded changeLogItem = new ChangeLogItemUploaded();

            string eTag = null;
            string systemId = null;
            string rowVersion = null;

            string cardETag = null;
            string cardSystemId = null;
            string cardRowVersion = null;

            string parentCardETag = null;
            string parentCardSystemId = null;
            string parentCardRowVersion = null;

            foreach (JToken jProp in jToken)
            {
                JProperty jValueProp = jProp.Value<JProperty>();

                if (jValueProp.Name == TAG_NAME_ID)
                {
                    // Json.NET holds JSON integers as Int64, so the value is first unboxed as long
                    // and then narrowed to int; e.g. "Entry_ID": 13 yields Id 13.
                    changeLogItem.Id = (int)((long)jValueProp.Value);
                }
                else if (jValueProp.Name == TAG_NAME_STATUS)
                {
                    // Case-insensitive name match, so "Dismissed" maps to the CLStatus member of
                    // that name. A status text with no matching member makes Enum.Parse throw.
                    changeLogItem.Status = (CLStatus)System.Enum.Parse(typeof(CLStatus),
                        ((string)jValueProp.Value), true);
                }
                else if (ParseCardKeyPartsJson(jValueProp, ref cardETag, ref cardSystemId, ref cardRowVersion))
                {
                    // all done by ParseCardKeyPartsJson
                }
                else if (jValueProp.Name == TAG_NAME_PARENT_CARD_KEY)
                {
                    parentCardETag = (string)jValueProp.Value;
                }
                else if (jValueProp.Name == TAG_NAME_PARENT_CARD_SYSTEM_ID)
                {
                    parentCardSystemId = (string)jValueProp.Value;
                }
                else if (jValueProp.Name == TAG_NAME_PARENT_CARD_ROW_VERSION)
                {
                    parentCardRowVersion = (string)jValueProp.Value;
                }
                else if (jValueProp.Name == TAG_NAME_ERROR_TYPE)
                {
                    changeLogItem.ErrorType = (CLErrorType)System.Enum.Parse(typeof(CLErrorType),
                        ((string)jValueProp.Value), true);
                }
                else if (jValueProp.Name == TAG_NAME_ERROR_MESSAGE)
                {
                    changeLogItem.ErrorText = ((string)jValueProp.Value);
                }
                else if (jValueProp.Name == TAG_NAME_LAST_MODIFIED_TIME)
                {
                    // The token is converted to DateTime and then normalised to UTC; e.g.
                    // "2022-12-02T08:30:29.857Z" stays 08:30:29.857 in UTC.
                    changeLogItem.LastModifiedTime = ((DateTime)jValueProp.Value).ToUniversalTime();
                }
                else if (jValueProp.Name == TAG_NAME_CREATION_TIME)
                {
                    changeLogItem.CreationTime = ((DateTime)jValueProp.Value).ToUniversalTime();
                }
                else if (ParseKeyPartsJson(jValueProp, ref eTag, ref systemId, ref rowVersion))
                {
                    // all done by ParseKeyPartsJson
                }
                else if (jValueProp.Name == TAG_PAGE_LINE_ODATA)
                {
                    // Lines inside a status entry are read without per-line keys.
                    changeLogItem.ModifiedValues = ParseModifiedValuesJson(jValueProp.Value, false);
                }
                else if (jValueProp.Name == TAG_NAME_OPERATION)
                {
                    // Operation text such as "Modify" is matched case-insensitively to CLType.
                    // Properties not matched by any branch, e.g. Service_Name or
                    // Client_First_Line, are ignored.
                    changeLogItem.Type = (CLType)System.Enum.Parse(typeof(CLType), (string)jValueProp.Value, true);
                }
            }

            // The entry key is always built, and becomes empty when no @odata.etag was seen.
            changeLogItem.Key = BuildKey(eTag, systemId, rowVersion);

            // For a ListRefresh entry, the collected card and parent parts are discarded, and
            // CardKey and ParentCardKey stay at their defaults.
            if(changeLogItem.Type == CLType.ListRefresh)
            {
                return changeLogItem;
            }

            changeLogItem.CardKey = BuildKey(cardETag, cardSystemId, cardRowVersion);
            changeLogItem.ParentCardKey = BuildKey(parentCardETag, parentCardSystemId, parentCardRowVersion);

            return changeLogItem;
        }

        /// <summary>
        /// Joins the three parts through NAVKeyHelper.CreateODataKey. A null or empty etag
        /// short-circuits to string.Empty, so systemId and rowVersion are not checked in that case.
        /// When an etag is present, rowVersion must be a decimal string that fits in ulong,
        /// otherwise ulong.Parse throws (null, non-numeric or out of range).
        /// </summary>
        private static string BuildKey(string eTag, string systemId, string rowVersion)
        {
            if (string.IsNullOrEmpty(eTag))
            {
                return string.Empty;
            }

            return NAVKeyHelper.CreateODataKey(eTag, systemId, ulong.Parse(rowVersion));
        }

        /// <summary>
        /// Returns true when the property is one of the record's own key parts and has been stored
        /// through the matching ref variable; returns false and leaves all three unchanged
        /// otherwise. Callers rely on the bool to stop their else-if chain.
        /// </summary>
        private static bool ParseKeyPartsJson(JProperty jValueProp, ref string eTag, ref string systemId, ref string rowVersion)
        {
            if (jValueProp.Name == "@odata.etag")
            {
                eTag = (string)jValueProp.Value;
                return true;
            }
            else if (jValueProp.Name == "SystemId")
            {
                systemId = ((string)jValueProp.Value);
                return true;
            }
            else if (jValueProp.Name == "SystemRowVersion")
            {
                rowVersion = (string)jValueProp.Value;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Same contract as ParseKeyPartsJson, but for the card's parts, named by the WS_Key,
        /// Record_System_Id and Record_RowVersion constants.
        /// </summary>
        private static bool ParseCardKeyPartsJson(JProperty jValueProp, ref string eTag, ref string systemId, ref string rowVersion)
        {
            if (jValueProp.Name == TAG_NAME_CARD_KEY)
            {
                eTag = (string)jValueProp.Value;
                return true;
            }
            else if (jValueProp.Name == TAG_NAME_CARD_SYSTEM_ID)
            {
                systemId = ((string)jValueProp.Value);
                return true;
            }
            else if (jValueProp.Name == TAG_NAME_CARD_ROW_VERSION)
            {
                rowVersion = ((string)jValueProp.Value);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Reads the response to a single uploaded entry. It returns on the first "value" property
        /// it meets, or null if the root has none. Only the first element of that array is parsed;
        /// any further entries are ignored.
        /// </summary>
        public static ChangeLogItemUploaded ParseJson(StreamReader reader)
        {
            var jTokenValues = ParserBase.ParseJson(reader).Children().GetEnumerator();

            while (jTokenValues.MoveNext())
            {
                JProperty pageContextProp = (JProperty)jTokenValues.Current;
                if (pageContextProp.Name == "value")
                {
                    var changeLogItem = new ChangeLogItemUploaded();

                    string eTag = null;
                    string systemId = null;
                    string rowVersion = null;

                    string cardETag = null;
                    string cardSystemId = null;
                    string cardRowVersion = null;

                    // The "value" property's first child is the array, the array's first child is
                    // the entry object, and that object's children are its properties. An empty
                    // array makes First throw.
                    foreach (var element in pageContextProp.Children().First().Children().First().Children())
                    {
                        var property = element.Value<JProperty>();

                        // Card parts are tried before the record's own parts, although their names
                        // differ, so each property matches at most one helper. User and device ids
                        // are kept here, whereas the status reader does not read them.
                        if (ParseCardKeyPartsJson(property, ref cardETag, ref cardSystemId, ref cardRowVersion))
                        {
                            // all done by ParseCardKeyPartsJson
                        }
                        else if (ParseKeyPartsJson(property, ref eTag, ref systemId, ref rowVersion))
                        {
                            // all done by ParseKeyPartsJson
                        }
                        else if (property.Name == TAG_NAME_DEVICE_ID)
                        {
                            changeLogItem.DeviceId = (string)property.Value;
                        }
                        else if (property.Name == TAG_NAME_USER_ID)
                        {
                            changeLogItem.UserId = (string)property.Value;
                        }
                        else if (property.Name == TAG_PAGE_LINE_ODATA)
                        {
                            // Lines of an uploaded entry are read with their own keys (parseKey
                            // true).
                            changeLogItem.ModifiedValues = ParseModifiedValuesJson(property.Value, true);
                        }
                    }

                    changeLogItem.Key = BuildKey(eTag, systemId, rowVersion);
                    // No parent key is built on this path, so ParentCardKey keeps its default.
                    changeLogItem.CardKey = BuildKey(cardETag, cardSystemId, cardRowVersion);

                    return changeLogItem;
                }
            }

            return null;
        }

        /// <summary>
        /// Converts a JSON array of line objects into ChangeLogModifiedValueUploaded rows, one per
        /// element and in array order. Each element's children are cast to JProperty, so every
        /// element must be a JSON object.
        /// </summary>
        private static IList<ChangeLogModifiedValueUploaded> ParseModifiedValuesJson(JToken jToken, bool parseKey)
        {
            var jValues = jToken.Children();
            var rows = new List<ChangeLogModifiedValueUploaded>();
            JProperty jValueProp;
            var jValueChildren = jValues.GetEnumerator();

            while (jValueChildren.MoveNext())
            {
                var jValueChild   = jValueChildren.Current;
                var modifiedValue = new ChangeLogModifiedValueUploaded();
                // Key parts are reset for each line, so one line's etag never carries over into
                // the next line's key.
                string eTag       = null;
                string systemId   = null;
                string rowVersion = null;

                var jFields = jValueChild.Children().GetEnumerator();

                while (jFields.MoveNext())
                {
                    JProperty jProp = (JProperty)jFields.Current;

                    jValueProp = jProp.Value<JProperty>();

                    // With parseKey set, key-part properties are consumed first and skip the field
                    // checks. Without it, they fall through the field checks, match none, and are
                    // dropped.
                    if (!parseKey || !ParseKeyPartsJson(jValueProp, ref eTag, ref systemId, ref rowVersion))
                    {
                        if (jValueProp.Name == TAG_NAME_MODIFICATION_FIELD_NAME)
                        {
                            modifiedValue.FieldName = (string)jValueProp.Value;
                        }
                        else if (jValueProp.Name == TAG_NAME_MODIFICATION_ORI_VALUE)
                        {
                            // Original and new values go through DataParser.ParseRealValue, while
                            // the visible values are taken as plain strings.
                            modifiedValue.OriginalValue = DataParser.ParseRealValue(jValueProp);
                        }
                        else if (jValueProp.Name == TAG_NAME_MODIFICATION_ORI_VISIBLE_VALUE)
                        {
                            modifiedValue.OriginalVisibleValue = (string)jValueProp.Value;
                        }
                        else if (jValueProp.Name == TAG_NAME_MODIFICATION_NEW_VALUE)
                        {
                            modifiedValue.NewValue = DataParser.ParseRealValue(jValueProp);
                        }
                        else if (jValueProp.Name == TAG_NAME_LINE_NO)
                        {
                            // Line_No is read only on this JSON path; the XML line reader leaves
                            // LineNo unset.
                            modifiedValue.LineNo = (int)jValueProp.Value;
                        }
                        else if (jValueProp.Name == TAG_NAME_MODIFICATION_NEW_VISIBLE_VALUE)
                        {
                            modifiedValue.NewVisibleValue = (string)jValueProp.Value;
                        }
                    }
                }

                if (parseKey)
                {
                    // A line without @odata.etag gets an empty Key from BuildKey.
                    modifiedValue.Key = BuildKey(eTag, systemId, rowVersion);
                }

                rows.Add(modifiedValue);
            }

            return rows;
        }

        // TESTS!
        public static void ParseUploadResultJson()
        {
            using (var reader = new StreamReader(new MemoryStream(Encoding.UTF8.GetBytes(TEST_UPLOAD_RESULT))))
            {
                ParserBase.ParseBatchResultJson(reader);
            }
        }
    }
}

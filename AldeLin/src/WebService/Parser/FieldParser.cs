/*
 * Turns a response listing AldeLinField records into a SchemaItems collection of AldeLinField
 * objects. Parse(reader, isOData) picks the route. OData JSON goes to ODataConfigItemParserHelper.
 * SOAP XML is read through ParserBase, and ParseField maps each AldeLinField result element to one
 * object. The XML route also keeps the parsed XDocument and hands it to SchemaItems inside an
 * XDocSaver, so the source document travels with the fields. Failures while walking the results
 * become InvalidSOAPException, but errors from ParserBase.ParseBody itself are not rewrapped.
 */
using System.Collections.Generic;
using System.IO;
using AldeLin.WebService.Exceptions;
using System;
using AldeLin.Model.AldeLinConfiguration;
using System.Xml.Linq;

namespace AldeLin.WebService.Parser
{
    /// <summary>
    /// Maps AldeLinField records to field definitions, from SOAP XML or OData JSON.
    /// </summary>
    public static class FieldParser
    {
        /// <summary>
        /// These are the local names of the child elements read from each record. ParseField pairs
        /// each name with the page namespace, so a name that does not match the response leaves its
        /// property null without any error.
        /// </summary>
        public const string TAG_PAGE = "PageName";
        public const string TAG_FIELD = "FieldName";
        public const string TAG_LOCALIZED_FIELD = "LocalizedFieldName";
        public const string TAG_FIELD_TYPE = "FieldType";
        public const string TAG_MOBILE_TYPE = "MobileType";
        public const string TAG_FIELD_CLASS = "FieldClass";
        public const string TAG_FLOW_FIELD_FILTER_TYPE = "FilterType";
        public const string TAG_OPTION_VALUES = "OptionValues";
        public const string TAG_OPTION_CAPTIONS = "OptionCaptions";
        public const string TAG_OPTION_STRINGS = "OptionStrings";
        public const string TAG_KEY_FIELD = "Key_Field";
        public const string TAG_REQUIRED_FOR_INSERT = "Required_for_Insert";
        public const string TAG_FIELD_DISPLAY_IN_MENU = "DisplayInMenu";
        public const string TAG_FIELD_EDITABLE = "Editable";
        public const string TAG_FIELD_CATEGORY_LOCALIZED_NAME = "CategoryLocalizedName";
        public const string TAG_FIELD_CATEGORY = "Category";
        public const string TAG_FIELD_FUNCTION = "Function_Name";
        public const string TAG_VISIBLE = "Visible";
        public const string TAG_FIELD_NO = "Field_No";
        public const string TAG_MENU_PICTURE_VERSION = "Menu_Picture_Version";
        public const string TAG_DATA_LENGTH = "DataLength";
        public const string TAG_REG_EX = "RegExText";
        public const string TAG_REG_EX_RESULT = "RegExResult";
        public const string TAG_REG_EX_RESULT_PATTERN = "RegExResultPattern";
        public const string TAG_UPLOAD_OPERATION_RESULT = "UploadOperationResult";
        public const string TAG_JS_ON_PRESSED_DEFINED = "JS_OnPressed_Defined";
        public const string TAG_JS_ON_VALIDATE_DEFINED = "JS_OnValidate_Defined";
        public const string TAG_WORKFLOW_VALIDATION_BEHAVIOR = "ValidationBehavior";
        public const string TAG_WORKFLOW_VISIBLE_IN_STAGES = "Stages";
        public const string TAG_QUANTITY_INCREMENT = "QuantityIncrement";
        public const string TAG_DECIMAL_PLACES = "DecimalPlaces";
        public const string TAG_IS_QUICK_ACTION = "IsQuickAction";
        public const string TAG_FIELD_TO_INCREASE = "Field_to_Increase";
        public const string TAG_VISIBLE_AS_FILTER = "VisibleAsFilter";
        public const string TAG_WORKFLOW_SKIPPABLE = "AllowSkip";
        public const string TAG_RECORD_GPS = "RecordGPS";
        public const string TAG_QUANTITY_MIN = "MinValue";
        public const string TAG_QUANTITY_MAX = "MaxValue";
        public const string TAG_PROMOTED = "PromotedOnGroupHeader";

        /// <summary>
        /// The flag alone decides the format: true sends the stream to the JSON route, false to the
        /// SOAP route, and both produce the same SchemaItems type.
        /// </summary>
        public static SchemaItems<AldeLinField> Parse(StreamReader reader, bool isOData)
        {
            if (isOData) return ParseJson(reader);

            return Parse(reader);
        }
        public static SchemaItems<AldeLinField> Parse(StreamReader reader)
        {
            List<AldeLinField> fields = new List<AldeLinField>();
            XDocument xdoc;
            // ParseBody fills xdoc with the whole parsed document and returns only the body. It
            // runs outside the try, so its failures reach the caller without the
            // InvalidSOAPException wrapper.
            XElement body = ParserBase.ParseBody(reader, out xdoc);
            try
            {
                // Only result elements named AldeLinField are visited, in document order; any
                // other sibling is ignored.
                foreach (XElement item in ParserBase.GetResultElements("AldeLinField", body))
                {
                    AldeLinField field = ParseField(item);
                    if (field != null)
                        fields.Add(field);
                }

                // The XDocument is wrapped in an XDocSaver and stored alongside the list, so the
                // returned SchemaItems carries both the mapped fields and the document they came
                // from.
                return new SchemaItems<AldeLinField>(fields, new XDocSaver(xdoc));
            }
            catch (Exception e)
            {
                // This covers failures in GetResultElements and ParseField. For example, a
                // Key_Field text of "yes" is rejected by the bool? conversion with a
                // FormatException and reaches the caller as InvalidSOAPException.
                throw new InvalidSOAPException(e);
            }
        }

        /// <summary>
        /// All lookups use the AldeLinField page namespace; elements in another namespace are not
        /// found.
        /// </summary>
        private static AldeLinField ParseField(XElement item)
        {
            // The namespace is fetched once per record and reused for every lookup in the
            // initializer below.
            var mnvFieldPageNamespace = ParserBase.GetPageXMLNamespace("AldeLinField");

            // A missing element gives null for every property here, because the string and
            // nullable casts on a null XElement return null. An element that is present but holds
            // malformed boolean or numeric text throws instead. Boolean casts accept "true",
            // "false", "1" and "0". Numeric casts go through XmlConvert, so QuantityIncrement must
            // use a decimal point, as in "0.5", not "0,5". QuantityMin, QuantityMax and
            // DecimalPlaces are copied as raw text without conversion.
            return new AldeLinField
            {
                Name = (string)item.Element(XName.Get(TAG_FIELD, mnvFieldPageNamespace)),
                PageName = (string)item.Element(XName.Get(TAG_PAGE, mnvFieldPageNamespace)),
                TypeName = (string)item.Element(XName.Get(TAG_FIELD_TYPE, mnvFieldPageNamespace)),
                LocalizedName = (string)item.Element(XName.Get(TAG_LOCALIZED_FIELD, mnvFieldPageNamespace)),
                MobileTypeName = (string)item.Element(XName.Get(TAG_MOBILE_TYPE, mnvFieldPageNamespace)),
                OptionValues = (string)item.Element(XName.Get(TAG_OPTION_VALUES, mnvFieldPageNamespace)),
                OptionCaptions = (string)item.Element(XName.Get(TAG_OPTION_CAPTIONS, mnvFieldPageNamespace)),
                OptionStrings = (string)item.Element(XName.Get(TAG_OPTION_STRINGS, mnvFieldPageNamespace)),
                ClassName = (string)item.Element(XName.Get(TAG_FIELD_CLASS, mnvFieldPageNamespace)),
                FilterTypeName = (string)item.Element(XName.Get(TAG_FLOW_FIELD_FILTER_TYPE, mnvFieldPageNamespace)),
                IsKeyField = (bool?)item.Element(XName.Get(TAG_KEY_FIELD, mnvFieldPageNamespace)),
                IsDisplayInMenu = (bool?)item.Element(XName.Get(TAG_FIELD_DISPLAY_IN_MENU, mnvFieldPageNamespace)),
                IsEditable = (bool?)item.Element(XName.Get(TAG_FIELD_EDITABLE, mnvFieldPageNamespace)),
                IsVisible = (bool?)item.Element(XName.Get(TAG_VISIBLE, mnvFieldPageNamespace)),
                FunctionName = (string)item.Element(XName.Get(TAG_FIELD_FUNCTION, mnvFieldPageNamespace)),
                IsRequiredForInsert = (bool?)item.Element(XName.Get(TAG_REQUIRED_FOR_INSERT, mnvFieldPageNamespace)),
                CategoryLocalizedName = (string)item.Element(XName.Get(TAG_FIELD_CATEGORY_LOCALIZED_NAME, mnvFieldPageNamespace)),
                Category = (string)item.Element(XName.Get(TAG_FIELD_CATEGORY, mnvFieldPageNamespace)),
                No = (int?)item.Element(XName.Get(TAG_FIELD_NO, mnvFieldPageNamespace)),
                MenuPictureVersion = (int?)item.Element(XName.Get(TAG_MENU_PICTURE_VERSION, mnvFieldPageNamespace)),
                DataLength = (int?)item.Element(XName.Get(TAG_DATA_LENGTH, mnvFieldPageNamespace)),
                RegEx = (string)item.Element(XName.Get(TAG_REG_EX, mnvFieldPageNamespace)),
                RegExResultIndexes = (string)item.Element(XName.Get(TAG_REG_EX_RESULT, mnvFieldPageNamespace)),
                RegExResultPatterns = (string)item.Element(XName.Get(TAG_REG_EX_RESULT_PATTERN, mnvFieldPageNamespace)),
                UploadOperationResult = (bool?)item.Element(XName.Get(TAG_UPLOAD_OPERATION_RESULT, mnvFieldPageNamespace)),
                JSOnPressedDefined = (bool?)item.Element(XName.Get(TAG_JS_ON_PRESSED_DEFINED, mnvFieldPageNamespace)),
                JSOnValidateDefined = (bool?)item.Element(XName.Get(TAG_JS_ON_VALIDATE_DEFINED, mnvFieldPageNamespace)),
                WorkflowValidationBehavior = (string)item.Element(XName.Get(TAG_WORKFLOW_VALIDATION_BEHAVIOR, mnvFieldPageNamespace)),
                WorkflowVisibleInStages = (string)item.Element(XName.Get(TAG_WORKFLOW_VISIBLE_IN_STAGES, mnvFieldPageNamespace)),
                QuantityIncrement = (double?)item.Element(XName.Get(TAG_QUANTITY_INCREMENT, mnvFieldPageNamespace)),
                DecimalPlaces = (string)item.Element(XName.Get(TAG_DECIMAL_PLACES, mnvFieldPageNamespace)),
                IsQuickAction = (bool?)item.Element(XName.Get(TAG_IS_QUICK_ACTION, mnvFieldPageNamespace)),
                FieldToIncrease = (string)item.Element(XName.Get(TAG_FIELD_TO_INCREASE, mnvFieldPageNamespace)),
                IsVisibleAsFilter = (bool?)item.Element(XName.Get(TAG_VISIBLE_AS_FILTER, mnvFieldPageNamespace)),
                WorkflowSkippable = (bool?)item.Element(XName.Get(TAG_WORKFLOW_SKIPPABLE, mnvFieldPageNamespace)),
                RecordGPS = (bool?)item.Element(XName.Get(TAG_RECORD_GPS, mnvFieldPageNamespace)),
                QuantityMin = (string)item.Element(XName.Get(TAG_QUANTITY_MIN, mnvFieldPageNamespace)),
                QuantityMax = (string)item.Element(XName.Get(TAG_QUANTITY_MAX, mnvFieldPageNamespace)),
                IsPromoted = (bool?)item.Element(XName.Get(TAG_PROMOTED, mnvFieldPageNamespace))
            };
        }

        /// <summary>
        /// Reads OData JSON from a file path through the same generic helper that the stream
        /// overload uses.
        /// </summary>
        public static SchemaItems<AldeLinField> ParseJson(string path)
        {
            return ODataConfigItemParserHelper.Parse<AldeLinField>(path);
        }

        public static SchemaItems<AldeLinField> ParseJson(StreamReader reader)
        {
            // This is the overload that Parse(reader, true) reaches. The helper is generic, so the
            // whole JSON mapping of AldeLinField happens there and not in this class.
            return ODataConfigItemParserHelper.Parse<AldeLinField>(reader);
        }
    }
}

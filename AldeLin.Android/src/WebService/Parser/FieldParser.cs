/*
 * Parses the body of a reply into a list of AldeLinField models. Parse gets the body element and
 * the document from ParserBase.ParseBody, maps each result element named AldeLinField with
 * ParseField, and returns the list together with the document in a SchemaItems. ParseField reads
 * each child by local name and converts it with XElement's explicit casts, so absent children
 * become null. Failures while walking or mapping results are rethrown wrapped in
 * InvalidSOAPException.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Linq;
using AldeLin.Model.Application;
using AldeLin.Model.AldeLinConfiguration;
using AldeLin.Utils;
using AldeLin.WebService.Exceptions;
using AldeLin.Model.Configuration;

namespace AldeLin.WebService.Parser
{
    /// <summary>
    /// Turns a server reply listing AldeLinField records into field models.
    /// </summary>
    public static class FieldParser
    {
        /// <summary>
        /// These are the local names of the children read from each AldeLinField element, and they
        /// are matched exactly, case included.
        /// </summary>
        private const string TAG_PAGE = "PageName";
        private const string TAG_FIELD = "FieldName";
        private const string TAG_LOCALIZED_FIELD = "LocalizedFieldName";
        private const string TAG_FIELD_TYPE = "FieldType";
        private const string TAG_MOBILE_TYPE = "MobileType";
        private const string TAG_FIELD_CLASS = "FieldClass";
        private const string TAG_FLOW_FIELD_FILTER_TYPE = "FilterType";
        private const string TAG_OPTION_VALUES = "OptionValues";
        private const string TAG_OPTION_CAPTIONS = "OptionCaptions";
        private const string TAG_KEY_FIELD = "Key_Field";
        private const string TAG_REQUIRED_FOR_INSERT = "Required_for_Insert";
        private const string TAG_FIELD_DISPLAY_IN_MENU = "DisplayInMenu";
        private const string TAG_FIELD_EDITABLE = "Editable";
        private const string TAG_FIELD_CATEGORY_LOCALIZED_NAME = "CategoryLocalizedName";
        private const string TAG_FIELD_CATEGORY = "Category";
        private const string TAG_FIELD_FUNCTION = "Function_Name";
        private const string TAG_VISIBLE = "Visible";
        private const string TAG_FIELD_NO = "Field_No";
        private const string TAG_MENU_PICTURE_VERSION = "Menu_Picture_Version";
        private const string TAG_DATA_LENGTH = "DataLength";
        private const string TAG_REG_EX = "RegExText";
        private const string TAG_REG_EX_RESULT = "RegExResult";
        private const string TAG_UPLOAD_OPERATION_RESULT = "UploadOperationResult";
        private const string TAG_JS_ON_PRESSED_DEFINED = "JS_OnPressed_Defined";
        private const string TAG_JS_ON_VALIDATE_DEFINED = "JS_OnValidate_Defined";
        private const string TAG_WORKFLOW_VALIDATION_BEHAVIOR = "ValidationBehavior";
        private const string TAG_WORKFLOW_VISIBLE_IN_STAGES = "Stages";
        private const string TAG_QUANTITY_INCREMENT = "QuantityIncrement";
        private const string TAG_DECIMAL_PLACES = "DecimalPlaces";

        public static SchemaItems<AldeLinField> Parse(StreamReader reader)
        {
            List<AldeLinField> Fields = new List<AldeLinField>();

            XDocument document;
            // ParseBody runs outside the try, so its own exceptions reach the caller unwrapped.
            XElement rootElement = ParserBase.ParseBody(reader, out document);

            try
            {
                // Each matching result element yields one field, in document order.
                foreach (XElement item in ParserBase.GetResultElements("AldeLinField", rootElement))
                {
                    AldeLinField field = ParseField(item);

                    if (field != null)
                    {
                        Fields.Add(field);
                    }
                }

                // The parsed document travels with the fields, so callers get both from one call.
                return new SchemaItems<AldeLinField>(Fields, document);
            }
            catch (Exception e)
            {
                // Any exception from the loop, such as a bad number or flag in one field, is
                // handed to InvalidSOAPException. One malformed field therefore fails the whole
                // parse, and no partial list is returned.
                throw new InvalidSOAPException(e);
            }
        }

        /// <summary>
        /// Builds the model from one AldeLinField element. Children without a matching TAG constant
        /// are ignored, and a repeated child is read from its first occurrence only.
        /// </summary>
        private static AldeLinField ParseField(XElement item)
        {
            AldeLinField field;
            // Children are looked up in the AldeLinField namespace, so elements in any other
            // namespace read as missing.
            string xmlNS = ParserBase.GetPageXMLNamespace("AldeLinField");

            // Casting a missing element gives null for string, bool?, int? and double? alike.
            // Present elements follow XmlConvert rules: a flag of "1" or "true" gives true, "0" or
            // "false" gives false, and a value such as "yes" throws FormatException. Numbers use
            // invariant format, so QuantityIncrement "0.5" gives 0.5 while "0,5" throws. An empty
            // element gives "" for strings but throws for the typed casts.
            field = new AldeLinField()
            {
                Name = (string)item.Element(XName.Get(TAG_FIELD, xmlNS)),
                PageName = (string)item.Element(XName.Get(TAG_PAGE, xmlNS)),
                TypeName = (string)item.Element(XName.Get(TAG_FIELD_TYPE, xmlNS)),
                LocalizedName = (string)item.Element(XName.Get(TAG_LOCALIZED_FIELD, xmlNS)),
                MobileTypeName = (string)item.Element(XName.Get(TAG_MOBILE_TYPE, xmlNS)),
                OptionValues = (string)item.Element(XName.Get(TAG_OPTION_VALUES, xmlNS)),
                OptionCaptions = (string)item.Element(XName.Get(TAG_OPTION_CAPTIONS, xmlNS)),
                ClassName = (string)item.Element(XName.Get(TAG_FIELD_CLASS, xmlNS)),
                FilterTypeName = (string)item.Element(XName.Get(TAG_FLOW_FIELD_FILTER_TYPE, xmlNS)),
                IsKeyField = (bool?)item.Element(XName.Get(TAG_KEY_FIELD, xmlNS)),
                IsDisplayInMenu = (bool?)item.Element(XName.Get(TAG_FIELD_DISPLAY_IN_MENU, xmlNS)),
                IsEditable = (bool?)item.Element(XName.Get(TAG_FIELD_EDITABLE, xmlNS)),
                IsVisible = (bool?)item.Element(XName.Get(TAG_VISIBLE, xmlNS)),
                FunctionName = (string)item.Element(XName.Get(TAG_FIELD_FUNCTION, xmlNS)),
                IsRequiredForInsert = (bool?)item.Element(XName.Get(TAG_REQUIRED_FOR_INSERT, xmlNS)),
                CategoryLocalizedName = (string)item.Element(XName.Get(TAG_FIELD_CATEGORY_LOCALIZED_NAME, xmlNS)),
                Category = (string)item.Element(XName.Get(TAG_FIELD_CATEGORY, xmlNS)),
                No = (int?)item.Element(XName.Get(TAG_FIELD_NO, xmlNS)),
                MenuPictureVersion = (int?)item.Element(XName.Get(TAG_MENU_PICTURE_VERSION, xmlNS)),
                DataLength = (int?)item.Element(XName.Get(TAG_DATA_LENGTH, xmlNS)),
                RegEx = (string)item.Element(XName.Get(TAG_REG_EX, xmlNS)),
                RegExResultIndexes = (string)item.Element(XName.Get(TAG_REG_EX_RESULT, xmlNS)),
                UploadOperationResult = (bool?)item.Element(XName.Get(TAG_UPLOAD_OPERATION_RESULT, xmlNS)),
                JSOnPressedDefined = (bool?)item.Element(XName.Get(TAG_JS_ON_PRESSED_DEFINED, xmlNS)),
                JSOnValidateDefined = (bool?)item.Element(XName.Get(TAG_JS_ON_VALIDATE_DEFINED, xmlNS)),
                WorkflowValidationBehavior = (string)item.Element(XName.Get(TAG_WORKFLOW_VALIDATION_BEHAVIOR, xmlNS)),
                WorkflowVisibleInStages = (string)item.Element(XName.Get(TAG_WORKFLOW_VISIBLE_IN_STAGES, xmlNS)),
                QuantityIncrement = (double?)item.Element(XName.Get(TAG_QUANTITY_INCREMENT, xmlNS)),
                DecimalPlaces = (string)item.Element(XName.Get(TAG_DECIMAL_PLACES, xmlNS))
            };

            return field;
        }
    }
}

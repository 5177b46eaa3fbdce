/*
 * Describes one field's configuration as read from JSON by Newtonsoft.Json, with JsonProperty
 * attributes mapping the serialized keys onto differently named properties, such as "Field_No"
 * onto No. Most flags and numbers are nullable, so null marks a key that was missing from the
 * JSON, apart from an explicit false or zero. The class has no logic of its own: every value is
 * stored exactly as deserialized, and any interpretation of the text properties is left to the
 * code that reads them.
 */
namespace AldeLin.Model.AldeLinConfiguration
{
    public class AldeLinField
    {
        [Newtonsoft.Json.JsonProperty("FieldName")]
        public string Name { get; set; }

        public string PageName { get; set; }

        [Newtonsoft.Json.JsonProperty("FieldType")]
        public string TypeName { get; set; }

        [Newtonsoft.Json.JsonProperty("LocalizedFieldName")]
        public string LocalizedName { get; set; }

        [Newtonsoft.Json.JsonProperty("MobileType")]
        public string MobileTypeName { get; set; }

        public string OptionValues { get; set; }

        public string OptionCaptions { get; set; }

        public string OptionStrings { get; set; }

        [Newtonsoft.Json.JsonProperty("FieldClass")]
        public string ClassName { get; set; }

        [Newtonsoft.Json.JsonProperty("FilterType")]
        public string FilterTypeName { get; set; }

        /// <summary>
        /// Read from "Key_Field"; null here means the key was absent, which callers must not treat
        /// the same as an explicit false without deciding to.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("Key_Field")]
        public bool? IsKeyField { get; set; }

        [Newtonsoft.Json.JsonProperty("DisplayInMenu")]
        public bool? IsDisplayInMenu { get; set; }

        [Newtonsoft.Json.JsonProperty("Editable")]
        public bool? IsEditable { get; set; }

        [Newtonsoft.Json.JsonProperty("Visible")]
        public bool? IsVisible { get; set; }

        [Newtonsoft.Json.JsonProperty("Function_Name")]
        public string FunctionName { get; set; }

        [Newtonsoft.Json.JsonProperty("Required_for_Insert")]
        public bool? IsRequiredForInsert { get; set; }

        public string CategoryLocalizedName { get; set; }

        public string Category { get; set; }

        /// <summary>
        /// "Field_No" maps to No; a missing number stays null rather than becoming zero.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("Field_No")]
        public int? No { get; set; }

        [Newtonsoft.Json.JsonProperty("Menu_Picture_Version")]
        public int? MenuPictureVersion { get; set; }

        public int? DataLength { get; set; }

        [Newtonsoft.Json.JsonProperty("RegExText")]
        public string RegEx { get; set; }

        /// <summary>
        /// The "RegExResult" value is kept as raw text; nothing here splits or parses it into
        /// separate indexes.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("RegExResult")]
        public string RegExResultIndexes { get; set; }

        [Newtonsoft.Json.JsonProperty("RegExResultPattern")]
        public string RegExResultPatterns { get; set; }

        public bool? UploadOperationResult { get; set; }

        [Newtonsoft.Json.JsonProperty("JS_OnValidate_Defined")]
        public bool? JSOnValidateDefined { get; set; }

        [Newtonsoft.Json.JsonProperty("JS_OnPressed_Defined")]
        public bool? JSOnPressedDefined { get; set; }

        [Newtonsoft.Json.JsonProperty("ValidationBehavior")]
        public string WorkflowValidationBehavior { get; set; }

        /// <summary>
        /// The "Stages" value is stored as one unparsed string.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("Stages")]
        public string WorkflowVisibleInStages { get; set; }

        public double? QuantityIncrement { get; set; }

        /// <summary>
        /// MaxValue and MinValue arrive as strings and stay strings here, while QuantityIncrement
        /// is already a nullable double, so the limits need their own parsing before any numeric
        /// comparison with it.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("MaxValue")]
        public string QuantityMax { get; set; }

        [Newtonsoft.Json.JsonProperty("MinValue")]
        public string QuantityMin { get; set; }

        public string DecimalPlaces { get; set; }

        public bool? IsQuickAction { get; set; }

        [Newtonsoft.Json.JsonProperty("Field_to_Increase")]
        public string FieldToIncrease { get; set; }

        [Newtonsoft.Json.JsonProperty("VisibleAsFilter")]
        public bool? IsVisibleAsFilter { get; set; }

        [Newtonsoft.Json.JsonProperty("AllowSkip")]
        public bool? WorkflowSkippable { get; set; }

        public bool? RecordGPS { get; set; }

        [Newtonsoft.Json.JsonProperty("PromotedOnGroupHeader")]
        public bool? IsPromoted { get; set; }
    }
}

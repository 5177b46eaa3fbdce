/*
 * Holds one field's configuration as FieldParser reads it from a server reply, with one property
 * per XML element. The flags and numbers are nullable, so an element missing from the reply reads
 * as null rather than false or zero, and callers have to tell the two apart.
 */
namespace AldeLin.Model.AldeLinConfiguration
{
    public class AldeLinField
    {
        public string Name { get; set; }
        public string PageName { get; set; }
        public string TypeName { get; set; }
        public string LocalizedName { get; set; }
        public string MobileTypeName { get; set; }
        /// <summary>
        /// Values and captions stay as the raw element text, and nothing here splits them.
        /// </summary>
        public string OptionValues { get; set; }
        public string OptionCaptions { get; set; }
        public string ClassName { get; set; }
        public string FilterTypeName { get; set; }
        public bool? IsKeyField { get; set; }
        public bool? IsDisplayInMenu { get; set; }
        public bool? IsEditable { get; set; }
        public bool? IsVisible { get; set; }
        public string FunctionName { get; set; }
        public bool? IsRequiredForInsert { get; set; }
        public string CategoryLocalizedName { get; set; }
        public string Category { get; set; }
        public int? No { get; set; }
        public int? MenuPictureVersion { get; set; }
        public int? DataLength { get; set; }
        public string RegEx { get; set; }
        public string RegExResultIndexes { get; set; }
        public bool? UploadOperationResult { get; set; }

        public bool? JSOnValidateDefined { get; set; }
        public bool? JSOnPressedDefined { get; set; }

        public string WorkflowValidationBehavior { get; set; }
        public string WorkflowVisibleInStages { get; set; }
        public double? QuantityIncrement { get; set; }
        /// <summary>
        /// Kept as text, unlike the numeric QuantityIncrement, so it is neither parsed nor
        /// range-checked here.
        /// </summary>
        public string DecimalPlaces { get; set; }
    }
}

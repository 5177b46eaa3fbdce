/*
 * Builds empty or pre-filled IFieldValue instances from a field's configured type. Create picks
 * the concrete class and passes on the field's decimal places or options. Each CreateWith method
 * first calls Create and then feeds its string to SetReal, SetEditable or SetServerFilter, so
 * conversion and filter parsing stay inside the field value. Types not listed in the switch throw.
 */
using System;
using AldeLin.Model.Configuration;

namespace AldeLin.Card.FieldValues
{
    /// <summary>
    /// IFieldValue létrehozáshoz
    /// </summary>
    public static class FieldValueFactory
    {
        /// <summary>
        /// Üres fieldvalue létrehozása Field alapján
        /// </summary>
        public static IFieldValue Create(Field field)
        {
            // Each case returns a fresh, empty instance; only Decimal and Option take settings
            // from the field.
            switch (field.Type)
            {
                case FieldType.Integer:
                    return new IntegerFieldValue();
                case FieldType.Decimal:
                    return new DecimalFieldValue(field.FirstDecimalPlace, field.SecondDecimalPlace);
                case FieldType.Boolean:
                    return new BooleanFieldValue();
                case FieldType.Date:
                    return new DateFieldValue();
                case FieldType.DateTime:
                    return new DateTimeFieldValue();
                case FieldType.Time:
                    return new TimeFieldValue();
                case FieldType.Text:
                    return new TextFieldValue();
                case FieldType.Option:
                    return new OptionFieldValue(field.Options);
                case FieldType.Code:
                    return new CodeFieldValue();
                case FieldType.Blob:
                    return new BlobFieldValue();
                default:
                    // An unmapped type fails at creation time rather than returning null.
                    throw new Exception("No field value implemented to " + field.Type.ToString());
            }
        }

        /// <summary>
        /// Valóérték alapján létrehozza
        /// </summary>
        public static IFieldValue CreateWithRealValue(Field field, string realValue)
        {
            // A non-filter call, so operators in realValue are not parsed.
            return CreateWithRealValue(field, realValue, false);
        }

        /// <summary>
        /// Valóérték alapján létrehozza
        /// </summary>
        public static IFieldValue CreateWithRealValue(Field field, string realValue, bool isFilter)
        {
            IFieldValue fieldValue = Create(field);
            // Conversion errors from SetReal propagate; with isFilter true the string may become
            // an expression.
            fieldValue.SetReal(realValue, isFilter);
            return fieldValue;
        }

        /// <summary>
        /// Szerkeszthető érték alapján létrehozza
        /// </summary>
        public static IFieldValue CreateWithEditableValue(Field field, string editableValue, ValidationParameterBase validationParam)
        {
            // Defaults to a plain, non-filter value, so an empty editable value can throw for
            // types that reject it, as IntegerFieldValue does.
            return CreateWithEditableValue(field, editableValue, false, validationParam);
        }

        /// <summary>
        /// Szerkeszthető érték alapján létrehozza
        /// </summary>
        public static IFieldValue CreateWithEditableValue(Field field, string editableValue, bool isFilter)
        {
            return CreateWithEditableValue(field, editableValue, isFilter, null);
        }

        /// <summary>
        /// Szerkeszthető érték alapján létrehozza
        /// </summary>
        public static IFieldValue CreateWithEditableValue(Field field, string editableValue, bool isFilter, ValidationParameterBase validationParam)
        {
            IFieldValue fieldValue = Create(field);
            fieldValue.SetEditable(editableValue, isFilter, validationParam);
            return fieldValue;
        }

        /// <summary>
        /// Szerver filter érték alapján létrehozza
        /// </summary>
        public static IFieldValue CreateWithServerFilterValue(Field field, string serverFilterValue, bool isOData)
        {
            IFieldValue fieldValue = Create(field);
            // SetServerFilter always parses as a filter, so operators in the string are
            // recognized.
            fieldValue.SetServerFilter(serverFilterValue, isOData);
            return fieldValue;
        }

        public static IFieldValue CreateWithDate(Field field, DateTime date)
        {
            // Only the three time-based types accept a DateTime; any other type throws.
            switch (field.Type)
            {
                case FieldType.Date:
                    // Date and DateTime store the value wrapped in DateOrTimeRealObjectInfo.
                    return new DateFieldValue
                    {
                        RealObject = new DateOrTimeRealObjectInfo<DateTime?>(date)
                    };
                case FieldType.DateTime:
                    return new DateTimeFieldValue
                    {
                        RealObject = new DateOrTimeRealObjectInfo<DateTime?>(date)
                    };
                case FieldType.Time:
                    TimeFieldValue timeFieldValue = new TimeFieldValue();
                    // Time goes through SetTimeValue instead of setting RealObject directly.
                    timeFieldValue.SetTimeValue(date);
                    return timeFieldValue;
                default:
                    throw new Exception("No time field: " + field.Type.ToString());
            }
        }

        public static DecimalFieldValue CreateDecimalValue(string realValue)
        {
            // Uses the parameterless constructor, so no field's decimal places are applied.
            DecimalFieldValue decimalFieldValue = new DecimalFieldValue();
            decimalFieldValue.SetReal(realValue, false);
            return decimalFieldValue;
        }
    }
}

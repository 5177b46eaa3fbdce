/*
 * Holds a plain string for a card field, where every text form is the string itself. Parsing
 * returns the input unchanged, and formatting differs only in how null is rendered and whether new
 * lines are removed for display. Null and empty are kept apart: empty is the minimum value, and
 * IsFilled is true only for a string that is neither null nor empty. Filters parse the comparison,
 * equals and or operators but not between, and trimming during operation parsing applies only to
 * apostrophed text.
 */
using AldeLin.Database;
using AldeLin.Resources.Strings;
using AldeLin.Utils;
using System.Collections.Generic;

namespace AldeLin.Card.FieldValues
{
    public class TextFieldValue : FieldValueBase<string>
    {
        public override SpaceRemovingType SpaceRemovingNeededDuringOperationParsing
        {
            get
            {
                return SpaceRemovingType.TrimIfApostrophed;
            }
        }
        protected override bool ComparisonOperatorParsingNeeded
        {
            get { return true; }
        }

        protected override bool EqualsComparisonOperatorParsingNeeded
        {
            get { return true; }
        }

        protected override bool BeetwenOperatorParsingNeeded
        {
            get { return false; }
        }

        protected override bool OrOperatorParsingNeeded
        {
            get { return true; }
        }

        public override bool IsFilled
        {
            get
            {
                // A value set to empty by SetToMinValue therefore does not count as filled.
                return !base.IsNull && !this.IsMinValue;
            }
        }

        public override bool IsMinValue
        {
            get { return this.RealObject != null && this.RealObject.Length == 0; }
        }

        public TextFieldValue()
        {
        }

        public TextFieldValue(string realObject)
        {
            this.RealObject = realObject;
        }

        public TextFieldValue(IList<IExpressionPart> expressionOriginal, IList<IExpressionPart> expressionProcessed)
            : base(expressionOriginal, expressionProcessed)
        { }

        protected override FieldValueBase<string> CloneWithExpression(IList<IExpressionPart> expressionOriginalCloned, IList<IExpressionPart> expressionProcessedCloned)
        {
            return new TextFieldValue(expressionOriginalCloned, expressionProcessedCloned);
        }

        protected override FieldValueBase<string> CloneWithRealObject()
        {
            return new TextFieldValue(this.RealObject);
        }

        /// <summary>
        /// Real, editable and server filter text are all stored as given, with no trimming, parsing
        /// or range check.
        /// </summary>
        public override string RealToObject(string realValue)
        {
            return realValue;
        }

        protected override string EditableToObject(string editableValue, bool isFilter, ValidationParameterBase validationParam)
        {
            return editableValue;
        }

        protected override string ServerFilterToObject(string serverFilterValue)
        {
            return serverFilterValue;
        }

        protected override string ObjectToRealValue(string realObject, bool returnNull)
        {
            // Null stays null only when returnNull is true and becomes empty otherwise; the
            // editable, visible and filter forms all pass false, so they never return null.
            return realObject ?? (returnNull ? null : string.Empty);
        }

        protected override string ObjectToEditable(string realObject)
        {
            return ObjectToRealValue(realObject, false);
        }

        protected override string ObjectToVisible(string realObject, bool withoutNewLines)
        {
            var value = ObjectToRealValue(realObject, false);
            // When withoutNewLines is set, the text goes through StringHelper.RemoveNewLine for
            // single-line display; otherwise it is returned with its line breaks.
            return withoutNewLines ? StringHelper.RemoveNewLine(value) : value;
        }

        protected override string ObjectToServerFilter(string realObject, bool isReport, bool isFilter, bool isOData)
        {
            return ObjectToRealValue(realObject, false);
        }

        public override void SetToMinValue()
        {
            // Uses empty rather than null, which makes IsMinValue true and IsFilled false.
            this.RealObject = string.Empty;
        }

        protected override FieldValueBase<string> CreateByEditable(string editableValue, ValidationParameterBase validationParameter)
        {
            var fieldValue = new TextFieldValue();
            fieldValue.SetEditable(editableValue, false, validationParameter);
            return fieldValue;
        }

        protected override FieldValueBase<string> CreateByReal(string realValue)
        {
            var fieldValue = new TextFieldValue();
            fieldValue.SetReal(realValue);
            return fieldValue;
        }

        protected override FieldValueBase<string> CreateByServerFilter(string serverFilterValue, bool isOData)
        {
            var fieldValue = new TextFieldValue();
            fieldValue.SetServerFilter(serverFilterValue, isOData);
            return fieldValue;
        }
    }
}

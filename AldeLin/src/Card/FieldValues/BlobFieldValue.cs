/*
 * Gives a field a value type whose content never appears as text. Every conversion out to a text
 * form returns an empty string. Parsing from any text form only tells empty from non-empty: null
 * or "" gives null, and anything else gives "". All filter operator parsing is turned off, and the
 * Create and Clone helpers return fresh instances that ignore their input. The one exception is
 * CloneWithRealObject, which carries over the stored value.
 */
using System.Collections.Generic;
using AldeLin.Database;

namespace AldeLin.Card.FieldValues
{
    class BlobFieldValue : FieldValueBase<string>
    {
        /// <summary>
        /// Spaces are replaced everywhere rather than trimmed, and no comparison, between or or
        /// operators are parsed, so filter text is never split into parts.
        /// </summary>
        public override SpaceRemovingType SpaceRemovingNeededDuringOperationParsing
        {
            get { return SpaceRemovingType.ReplaceAll; }
        }
        protected override bool ComparisonOperatorParsingNeeded
        {
            get { return false; }
        }
        protected override bool EqualsComparisonOperatorParsingNeeded
        {
            get { return false; }
        }
        protected override bool BeetwenOperatorParsingNeeded
        {
            get { return false; }
        }
        protected override bool OrOperatorParsingNeeded
        {
            get { return false; }
        }
        public override bool IsMinValue
        {
            get { return false; }
        }
        public override bool IsNotAvailableVisibleValueEnabled
        {
            get { return false; }
        }
        protected override FieldValueBase<string> CloneWithExpression(IList<IExpressionPart> expressionOriginalCloned, IList<IExpressionPart> expressionProcessedCloned)
        {
            return new BlobFieldValue();
        }
        protected override FieldValueBase<string> CloneWithRealObject()
        {
            // Copies the string reference; since strings are immutable, the clone keeps the same
            // has-content or no-content state.
            return new BlobFieldValue() { RealObject = RealObject };
        }
        public override string RealToObject(string realValue)
        {
            // Only presence survives parsing. For example, "abc" gives "" and "" gives null, so
            // RealObject is null exactly when there was no input.
            if (string.IsNullOrEmpty(realValue)) return null;
            return string.Empty;
        }
        protected override string EditableToObject(string editableValue, bool isFilter, ValidationParameterBase validationParam)
        {
            if (string.IsNullOrEmpty(editableValue)) return null;
            return string.Empty;
        }
        protected override string ServerFilterToObject(string serverFilterValue)
        {
            if (string.IsNullOrEmpty(serverFilterValue)) return null;
            return string.Empty;
        }
        /// <summary>
        /// Content is never written back out, whatever is stored and whatever returnNull asks for.
        /// </summary>
        protected override string ObjectToRealValue(string realObject, bool returnNull)
        {
            return string.Empty;
        }
        protected override string ObjectToEditable(string realObject)
        {
            return string.Empty;
        }
        protected override string ObjectToVisible(string realObject, bool withoutNewLines)
        {
            return string.Empty;
        }
        protected override string ObjectToServerFilter(string realObject, bool isReport, bool isFilter, bool isOData)
        {
            return string.Empty;
        }
        public override void SetToMinValue()
        {
        }
        /// <summary>
        /// The editable, real and server-filter text passed in is ignored, and the new value starts
        /// with no RealObject.
        /// </summary>
        protected override FieldValueBase<string> CreateByEditable(string editableValue, ValidationParameterBase validationParameter)
        {
            return new BlobFieldValue();
        }
        protected override FieldValueBase<string> CreateByReal(string realValue)
        {
            return new BlobFieldValue();
        }
        protected override FieldValueBase<string> CreateByServerFilter(string serverFilterValue, bool isOData)
        {
            return new BlobFieldValue();
        }
    }
}

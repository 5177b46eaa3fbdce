/*
 * Stores a string value as is. Every conversion is an identity, except that null becomes an empty
 * string unless a nullable result is requested. Filters accept comparison, equality and or
 * expressions but not between, and parsing uses the TrimIfApostrophed space mode. Each filter
 * operand is built as a TextFieldValue through the CreateBy methods.
 */
using AldeLin.Database;
using AldeLin.Utils;
using System.Collections.Generic;

namespace AldeLin.Card.FieldValues
{
    public class GuidFieldValue : FieldValueBase<string>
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
            get
            {
                return true;
            }
        }

        protected override bool EqualsComparisonOperatorParsingNeeded
        {
            get
            {
                return true;
            }
        }

        protected override bool BeetwenOperatorParsingNeeded
        {
            get
            {
                return false;
            }
        }

        protected override bool OrOperatorParsingNeeded
        {
            get
            {
                return true;
            }
        }

        public override bool IsFilled
        {
            get
            {
                // Unlike the base class, an empty string counts as not filled even though it is
                // not null.
                return !base.IsNull && !IsMinValue;
            }
        }

        public override bool IsMinValue
        {
            get
            {
                // Only an empty string is the minimum. Null returns false here, and HasValue is
                // still false through IsNull.
                if (RealObject != null)
                {
                    return RealObject.Length == 0;
                }

                return false;
            }
        }

        public GuidFieldValue()
        {
        }

        public GuidFieldValue(string realObject)
        {
            RealObject = realObject;
        }

        public GuidFieldValue(IList<IExpressionPart> expressionOriginal, IList<IExpressionPart> expressionProcessed)
            : base(expressionOriginal, expressionProcessed)
        {
        }

        protected override FieldValueBase<string> CloneWithExpression(IList<IExpressionPart> expressionOriginalCloned, IList<IExpressionPart> expressionProcessedCloned)
        {
            return new TextFieldValue(expressionOriginalCloned, expressionProcessedCloned);
        }

        protected override FieldValueBase<string> CloneWithRealObject()
        {
            return new TextFieldValue(RealObject);
        }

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
            string result = realObject;
            // Null maps to an empty string unless returnNull asks for null, as GetRealNullable
            // does.
            if (realObject == null)
            {
                if (!returnNull)
                {
                    return string.Empty;
                }
                result = null;
            }
            return result;
        }

        protected override string ObjectToEditable(string realObject)
        {
            return ObjectToRealValue(realObject, false);
        }

        protected override string ObjectToVisible(string realObject, bool withoutNewLines)
        {
            string text = ObjectToRealValue(realObject, false);
            // The editable and server-filter forms reuse the real value unchanged; only the
            // visible form can drop newlines.
            if (!withoutNewLines)
            {
                return text;
            }
            return StringHelper.RemoveNewLine(text);
        }

        protected override string ObjectToServerFilter(string realObject, bool isReport, bool isFilter, bool isOData)
        {
            return ObjectToRealValue(realObject, false);
        }

        public override void SetToMinValue()
        {
            // Afterwards IsNull is false, but IsFilled and HasValue are both false.
            RealObject = string.Empty;
        }

        protected override FieldValueBase<string> CreateByEditable(string editableValue, ValidationParameterBase validationParameter)
        {
            // Operands are parsed with isFilter false, so each one holds a single plain string and
            // no nested operators.
            TextFieldValue textFieldValue = new TextFieldValue();
            textFieldValue.SetEditable(editableValue, false, validationParameter);
            return textFieldValue;
        }

        protected override FieldValueBase<string> CreateByReal(string realValue)
        {
            TextFieldValue textFieldValue = new TextFieldValue();
            textFieldValue.SetReal(realValue, false);
            return textFieldValue;
        }

        protected override FieldValueBase<string> CreateByServerFilter(string serverFilterValue, bool isOData)
        {
            TextFieldValue textFieldValue = new TextFieldValue();
            textFieldValue.SetServerFilter(serverFilterValue, isOData);
            return textFieldValue;
        }
    }
}

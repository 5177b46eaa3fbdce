/*
 * Is a TextFieldValue whose only change is that every clone and Create* path builds a
 * CodeFieldValue. Because of this, copying or re-parsing a value keeps its code type, while all
 * text conversion and parsing rules come from the base class.
 */
using System.Collections.Generic;

namespace AldeLin.Card.FieldValues
{
    public class CodeFieldValue : TextFieldValue
    {
        public CodeFieldValue()
        {
        }

        public CodeFieldValue(string realObject) : base(realObject)
        {
        }

        public CodeFieldValue(IList<IExpressionPart> expressionOriginal, IList<IExpressionPart> expressionProcessed)
            : base(expressionOriginal, expressionProcessed)
        {
        }

        /// <summary>
        /// Passes the cloned expression lists through, so a filter expression survives the copy.
        /// </summary>
        protected override FieldValueBase<string> CloneWithExpression(IList<IExpressionPart> expressionOriginalCloned, IList<IExpressionPart> expressionProcessedCloned)
        {
            return new CodeFieldValue(expressionOriginalCloned, expressionProcessedCloned);
        }

        protected override FieldValueBase<string> CloneWithRealObject()
        {
            return new CodeFieldValue(RealObject);
        }

        /// <summary>
        /// There is no CreateByServerFilter override here, so server-filter creation uses the
        /// inherited version.
        /// </summary>
        protected override FieldValueBase<string> CreateByEditable(string editableValue, ValidationParameterBase validationParameter)
        {
            var result = new CodeFieldValue();
            result.SetEditable(editableValue, false, validationParameter);
            return result;
        }

        protected override FieldValueBase<string> CreateByReal(string realValue)
        {
            var result = new CodeFieldValue();
            result.SetReal(realValue, false);
            return result;
        }
    }
}

/*
 * One operator, value or field token of an expression, copyable through Clone.
 */
using Newtonsoft.Json;

namespace AldeLin.Card.FieldValues
{
    public interface IExpressionPart
    {
        ExpressionPartType Type { get; }
        OperatorType OperatorType { get; }
        string OriginalOperator { get; }
        IFieldValue FieldValue { get; }

        IExpressionPart Clone();
    }
}

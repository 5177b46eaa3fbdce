/*
 * Represents one token of a parsed filter expression: a field reference, an operator, or a value
 * wrapping a field value. Each constructor fixes the token kind in Type, and the string
 * constructor also maps operator text to an OperatorType and keeps the text as written. Clone
 * copies each property and calls Clone on the held field value instead of sharing the reference.
 */
namespace AldeLin.Card.FieldValues
{
    public class ExpressionPart<T> : IExpressionPart
    {
        public ExpressionPartType Type { get; private set; }
        public OperatorType OperatorType { get; private set; }
        public string OriginalOperator { get; private set; }
        public IFieldValue FieldValue { get; private set; }

        public ExpressionPart()
        {
            Type = ExpressionPartType.Field;
        }
        public ExpressionPart(OperatorType opType)
        {
            Type = ExpressionPartType.Operator;
            OperatorType = opType;
        }
        /// <summary>
        /// OperatorValueToType runs first and throws on unknown text, so OriginalOperator is set
        /// only for recognised operators.
        /// </summary>
        public ExpressionPart(string op) : this(OperatorValueToType(op))
        {
            OriginalOperator = op;
        }
        public ExpressionPart(FieldValueBase<T> fieldValue)
        {
            Type = ExpressionPartType.Value;
            FieldValue = fieldValue;
        }
        public ExpressionPart(ExpressionPartType type, OperatorType operatorType, string originalOperator, IFieldValue fieldValue)
        {
            Type = type;
            OperatorType = operatorType;
            OriginalOperator = originalOperator;
            FieldValue = fieldValue;
        }

        public IExpressionPart Clone()
        {
            // The initializer overwrites the Field type that the parameterless constructor sets.
            return new ExpressionPart<T>
            {
                Type = Type,
                OperatorType = OperatorType,
                OriginalOperator = OriginalOperator,
                FieldValue = FieldValue == null ? null : FieldValue.Clone()
            };
        }

        private static OperatorType OperatorValueToType(string op)
        {
            // Matches exact text only, with no trimming, so " =" or "=>" throws.
            if (op == "=")
                return OperatorType.Equal;
            if (op == "<>")
                return OperatorType.NotEqual;
            if (op == "..")
                return OperatorType.Between;
            if (op == ">")
                return OperatorType.GreaterThen;
            if (op == ">=")
                return OperatorType.GreaterThenOrEqual;
            if (op == "<")
                return OperatorType.LessThen;
            if (op == "<=")
                return OperatorType.LessThenOrEqual;
            if (op == "|")
                return OperatorType.Or;
            throw new System.Exception("Invalid operator found: " + op);
        }
    }
}

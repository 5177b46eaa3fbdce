using System;
using System.Collections.Generic;

namespace AldeLin.Card.FieldValues
{
    /// <summary>
    /// Numeric values are given explicitly, so stored or serialized parts keep their meaning if
    /// members are reordered.
    /// </summary>
    public enum ExpressionPartType
    {
        Operator = 0,
        Value = 1,
        Field = 2
    }

    /// <summary>
    /// LessThen and GreaterThen are spelled as in the code; keep those names.
    /// </summary>
    public enum OperatorType
    {
        NotEqual,
        Equal,
        Between,
        LessThen,
        LessThenOrEqual,
        GreaterThen,
        GreaterThenOrEqual,
        Or,
        And,
    }

    public enum DateOrTimeRealObjectType
    {
        Value,
        Now,
        None,
        Date
    }

	/// <summary>
	/// Value of a field. Contains all possible formats of the value, the validation logic, the server filtering and the expression related logic.
	/// </summary>
    public interface IFieldValue : IEquatable<IFieldValue>
    {
        bool IsMinValue { get; }

        bool HasValue { get; }

        bool IsNull { get; }

        /// <summary>
        /// Returns true if the field is filled. False in case of nothing, an empty string or a min value.
        /// </summary>
        bool IsFilled { get; }

        /// <summary>
        /// Only for filter
        /// </summary>
        bool ContainsOperator { get; }

        /// <summary>
        /// Only for filter.
        /// </summary>
        bool IsOrExpression { get; }

        /// <summary>
        /// Only for filter.
        /// </summary>
        bool IsBetweenExpression { get; }

        /// <summary>
        /// Says whether spaces have to be removed when operations are parsed.
        /// </summary>
        AldeLin.Database.SpaceRemovingType SpaceRemovingNeededDuringOperationParsing { get; }

        /// <summary>
        /// Processed and Original are two forms of the same filter expression; Restore sets both
        /// together.
        /// </summary>
        IList<IExpressionPart> ExpressionProcessed { get; }

        IList<IExpressionPart> ExpressionOriginal { get; }

		/// <summary>
		/// Returns a deep clone of the instance.
		/// </summary>
		IFieldValue Clone();

        /// <summary>
        /// Returns a string that can be used in online filtering / reporting server requests.
        /// This should be called after a successful validation (in the validation phase a validation parameter should be used to remove spaces if needed)
        /// </summary>
        string GetServerFilter(bool isReport, bool isFilter, bool isOData);

        /// <summary>
        /// Retuns a string the user can see
        /// </summary>
        string GetVisible(bool withoutNewLines, bool showEmptyIsNull);

        string GetReal();

        /// <summary>
        /// Nullable counterpart of GetReal.
        /// </summary>
        string GetRealNullable();

        /// <summary>
        /// isFilter lets the value be parsed as a filter expression.
        /// </summary>
        void SetReal(string realValue, bool isFilter = false);

        void SetServerFilter(string serverFilterValue, bool isOData);

        /// <summary>
        /// Converts the object to a format that can be edited using the edit controls
        /// </summary>
        string GetEditable();

        void SetEditable(string editableValue, bool isFilter);

        /// <summary>
        /// The overload that takes a validation parameter; GetServerFilter expects spaces to be
        /// removed through it during validation.
        /// </summary>
        void SetEditable(string editableValue, bool isFilter, ValidationParameterBase validationParameter);

        void SetToMinValue();

        /// <summary>
        /// Rebuilds a value from its real string and both expression lists without parsing again.
        /// </summary>
        void Restore(string realValue, IList<IExpressionPart> expressionProcessed, IList<IExpressionPart> expressionOriginal);

        IExpressionPart CreateExpressionPart(ExpressionPartType type, OperatorType operatorType, string originalOperator, IFieldValue fieldValue);

        void Validate(ValidationParameterBase validationParameter);
    }

    /// <summary>
    /// Used to transfer what the user typed, so we know exactly if he/she typed "29" or "SUNDAY" in case of dates for example
    /// </summary>
    public interface IRealObjectWrapper
    {
        bool IsNull { get; }
    }
}

/*
 * Holds one typed field value that is either a single converted object or, for filters, a parsed
 * operator expression, and converts it between the real, editable, visible and server-filter
 * string forms. The Set methods all lead into SetRealObject. It clears any earlier expression,
 * then either converts the string directly or tries comparison, between and or parsing in that
 * order, as the abstract flags of each subclass allow. The Get methods all lead into
 * GetStringWithExpression, which either formats RealObject or rebuilds the text from
 * ExpressionOriginal. Subclasses supply the per-type conversions, the operand instances built by
 * the CreateBy methods, and the clones. Equality and hashing rest on the real string form.
 */
using AldeLin.Database;
using AldeLin.Model.Configuration;
using AldeLin.Resources.Strings;
using AldeLin.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace AldeLin.Card.FieldValues
{
    /// <summary>
    /// A field értéke.
    /// Lehet hozzáadni operátort, ilyenkor a RealObject property nem használható
    /// </summary>
    public abstract class FieldValueBase<T> : IFieldValue, IEquatable<IFieldValue>
    {
        /// <summary>
        /// Created on the first filter parse and then reused. A static field in a generic class
        /// exists once per type argument, so FieldValueBase&lt;int?&gt; and
        /// FieldValueBase&lt;string&gt; each get their own parser.
        /// </summary>
        private static ExpressionParser __ExpressionParser;

        /// <summary>
        /// objektummt tároló property, floatnál nem szoktam használni (csak integer esetén)
        /// </summary>
        public virtual T RealObject { get; set; }

        /// <summary>
        /// Ha real value fileld nem sikrült konvertálni, akkor az eredeti stringet tárolja
        /// </summary>
        public virtual string InvalidRealValue { get; set; }

        /// <summary>
        /// nem null és nem min value
        /// </summary>
        public bool HasValue
        {
            get
            {
                // A value counts only when it has content and is not at its type's minimum, so for
                // example an IntegerFieldValue holding 0 gives false here.
                return !IsNull && !IsMinValue;
            }
        }

        public virtual bool IsNull
        {
            get
            {
                // Casting to object makes an int? with no value compare equal to null. An
                // expression or an unconverted raw string also counts as content.
                return ExpressionOriginal == null && (object)RealObject == null && InvalidRealValue == null;
            }
        }

        public virtual bool IsFilled
        {
            get
            {
                // Subclasses may narrow this; the base only requires that some content exists.
                return !IsNull;
            }
        }

        /// <summary>
        /// Operátort tartalmaz e a value
        /// </summary>
        public bool ContainsOperator
        {
            get
            {
                // Only the expression constructor, the filter paths of SetRealObject and Restore
                // set ExpressionOriginal, so its presence marks expression mode.
                return ExpressionOriginal != null;
            }
        }

        public abstract SpaceRemovingType SpaceRemovingNeededDuringOperationParsing { get; }

        /// <summary>
        /// Lekezelte e a fieldvalue-type =, <>, >=, <=, >, <
        /// </summary>
        protected abstract bool ComparisonOperatorParsingNeeded { get; }

        /// <summary>
        /// Kezelteb le a fieldvalue-type =-t
        /// </summary>
        protected abstract bool EqualsComparisonOperatorParsingNeeded { get; }

        /// <summary>
        /// Lekezelteie a fieldvalue a .. operátort
        /// </summary>
        protected abstract bool BeetwenOperatorParsingNeeded { get; }

        /// <summary>
        /// Lekezelte e le a | operátort
        /// </summary>
        protected abstract bool OrOperatorParsingNeeded { get; }

        public virtual bool IsNotAvailableVisibleValueEnabled
        {
            get
            {
                // When true, GetVisible shows the not-available text for an empty value unless the
                // caller asks for an empty string instead.
                return true;
            }
        }

        /// <summary>
        /// Ha ez a fieldvalue minimális értéket tartalmaz:
        /// Time, Date, DateTime: !=""
        /// Boolean: false
        /// Integer: 0
        /// Code, Text: .Length == 0
        /// </summary>
        public abstract bool IsMinValue { get; }

        public IList<IExpressionPart> ExpressionOriginal { get; protected set; }

        public IList<IExpressionPart> ExpressionProcessed { get; protected set; }

        public bool IsOrExpression
        {
            get
            {
                if (ContainsOperator)
                {
                    // Scans the user-facing list for an operator part of type Or; a plain value
                    // always gives false.
                    return ExpressionOriginal.Any(ep => ep.Type == ExpressionPartType.Operator && ep.OperatorType == OperatorType.Or);
                }
                return false;
            }
        }

        public bool IsBetweenExpression
        {
            get
            {
                if (ContainsOperator)
                {
                    return ExpressionOriginal.Any(ep => ep.Type == ExpressionPartType.Operator && ep.OperatorType == OperatorType.Between);
                }
                return false;
            }
        }

        public FieldValueBase()
        {
        }

        /// <summary>
        /// Used by the CloneWithExpression overrides to build an expression-mode copy; RealObject
        /// keeps its default.
        /// </summary>
        public FieldValueBase(IList<IExpressionPart> expressionOriginal, IList<IExpressionPart> expressionProcessed)
        {
            ExpressionOriginal = expressionOriginal;
            ExpressionProcessed = expressionProcessed;
        }

        /// <summary>
        /// Visszaadja kliensre küldhető string
        /// </summary>
        public string GetServerFilter(bool isReport, bool isFilter, bool isOData)
        {
            // The lambda captures the three flags so the shared formatter can call it with just
            // the object and the invalid string.
            return GetStringWithExpression((realObject, invalidRealValue) => ObjectToServerFilter(realObject, invalidRealValue, isReport, isFilter, isOData));
        }

        /// <summary>
        /// Visszaadja a mezőbe beírható string
        /// </summary>
        public string GetEditable()
        {
            return GetStringWithExpression(ObjectToEditable);
        }

        /// <summary>
        /// Visszaadja a megjelenítésre szánt formátumot
        /// </summary>
        public string GetVisible(bool withoutNewLines, bool showEmptyIsNull)
        {
            return GetStringWithExpression(delegate (T realObject, string invalidRealValue)
            {
                // A wrapper that reports IsNull is treated the same as a null object.
                if ((object)realObject == null || realObject is IRealObjectWrapper && ((IRealObjectWrapper)(object)realObject).IsNull)
                {
                    // When a raw unconverted string exists, it is passed on to ObjectToVisible
                    // rather than hidden.
                    if (invalidRealValue == null)
                    {
                        if (showEmptyIsNull || !IsNotAvailableVisibleValueEnabled)
                        {
                            return string.Empty;
                        }

                        return AldeLin.Resources.Strings.Strings.NOT_AVAILABLE;
                    }
                }

                return ObjectToVisible(realObject, invalidRealValue, withoutNewLines);
            });
        }

        /// <summary>
        /// Visszaadja NAV-ba küldhető formátumot
        /// </summary>
        public string GetReal()
        {
            return GetStringWithExpression((realObject, invalidRealValue) => ObjectToRealValue(realObject, invalidRealValue, false));
        }

        /// <summary>
        /// Visszaadja NAV-ba küldhető formátumot vagy nullt
        /// </summary>
        public string GetRealNullable()
        {
            // Same as GetReal, but lets ObjectToRealValue return null for an empty object; the
            // equality members depend on this form.
            return GetStringWithExpression((realObject, invalidRealValue) => ObjectToRealValue(realObject, invalidRealValue, true));
        }

        private string GetStringWithExpression(Func<T, string, string> stringCreatorFunc)
        {
            // Plain mode formats the single object together with any invalid raw string.
            if (!ContainsOperator)
            {
                return stringCreatorFunc(RealObject, InvalidRealValue);
            }
            ExpressionPartType? expressionPartType = null;
            bool flag = false;
            StringBuilder stringBuilder = new StringBuilder();
            // The cast expects every part to be an ExpressionPart<T> for this same T, as the Set
            // methods and CreateExpressionPart build them.
            foreach (ExpressionPart<T> expressionOriginal in ExpressionOriginal)
            {
                if (expressionOriginal.Type == ExpressionPartType.Value)
                {
                    // Operands are formatted from their own RealObject with no invalid string,
                    // through the same formatter the caller chose.
                    string text = stringCreatorFunc(((FieldValueBase<T>)expressionOriginal.FieldValue).RealObject, null);
                    // The flag records whether this operand needs spacing: any space-removing mode
                    // other than the zero value, or an operand in apostrophes. It decides the
                    // space after a preceding operator and the space before the next operator.
                    flag = (SpaceRemovingNeededDuringOperationParsing != 0 || ExpressionParser.IsSourroundedWithApostrophes(text));
                    // With the flag set for both operands, the parts [5, .., 10] render as "5 ..
                    // 10"; with it clear, they render as "5..10".
                    if ((expressionPartType.HasValue && expressionPartType.Value == ExpressionPartType.Operator) && flag)
                    {
                        stringBuilder.Append(" ");
                    }
                    stringBuilder.Append(text);
                }
                else if (expressionOriginal.Type == ExpressionPartType.Operator)
                {
                    if (flag)
                    {
                        stringBuilder.Append(" ");
                    }
                    // Operators are written in the form the user typed, not as the normalized
                    // OperatorType.
                    stringBuilder.Append(expressionOriginal.OriginalOperator);
                    flag = false;
                }
                else
                {
                    // Other part types reset the flag, so the next operator gets no leading space.
                    flag = false;
                }
                expressionPartType = expressionOriginal.Type;
            }

            return stringBuilder.ToString();
        }

        /// <summary>
        /// Egy NAV-ból kapott string értékből kinyeri az valós értéket és beállítja a fieldvalue-nak
        /// </summary>
        public void SetReal(string realValue, bool isFilter = false)
        {
            // Operands of a real-value filter are themselves built through CreateByReal.
            SetRealObject(realValue, isFilter, RealToObject, CreateByReal);
        }

        /// <summary>
        /// Egy keresőmezőnek beadott szöveg valós értékét és az operátorokat adja meg ExpressionOriginalban és ExpressionProcessedben
        /// </summary>
        public void SetEditable(string editableValue, bool isFilter)
        {
            SetEditable(editableValue, isFilter, null);
        }

        /// <summary>
        /// Egy keresőmezőnek beadott szöveg valós értékét és az operátorokat adja meg ExpressionOriginalban és ExpressionProcessedben
        /// </summary>
        public void SetEditable(string editableValue, bool isFilter, ValidationParameterBase validationParameter)
        {
            // isFilter and the validation parameter are captured so SetRealObject can work with a
            // single-argument converter.
            SetRealObject(editableValue, isFilter, (value) => EditableToObject(value, isFilter, validationParameter), (v) => CreateByEditable(v, validationParameter));
        }

        /// <summary>
        /// Az ügyfelektől jövő servrfilter ból beállítja az értéket
        /// </summary>
        public void SetServerFilter(string serverFilterValue, bool isOData)
        {
            // Always parsed as a filter, so server filter strings may carry operators.
            SetRealObject(serverFilterValue, true, ServerFilterToObject, (sfv) => CreateByServerFilter(sfv, isOData));
        }

        private void SetRealObject(string value, bool isFilter, Func<string, T> toRealObject, Func<string, FieldValueBase<T>> createFunc)
        {
            // Clearing both lists first means a reused instance never keeps an older expression
            // next to a new plain value.
            ExpressionProcessed = null;
            ExpressionOriginal = null;
            if (!isFilter)
            {
                // Null stays default without calling the converter; an empty string is left to the
                // subclass converter.
                if (value == null)
                {
                    RealObject = default(T);
                    return;
                }
                RealObject = toRealObject(value);
                return;
            }
            if (__ExpressionParser == null)
            {
                __ExpressionParser = new ExpressionParser();
            }
            // The third argument is true only when a subclass wants equality parsing without the
            // other comparison operators.
            if (ComparisonOperatorParsingNeeded || EqualsComparisonOperatorParsingNeeded)
            {
                ComparisonParts comparisonParts = __ExpressionParser.ParseComparison(value, SpaceRemovingNeededDuringOperationParsing, !ComparisonOperatorParsingNeeded && EqualsComparisonOperatorParsingNeeded);
                if (comparisonParts != null)
                {
                    // In expression mode RealObject is reset, so the value lives only in the
                    // parts.
                    RealObject = default(T);
                    if (string.IsNullOrEmpty(comparisonParts.Value))
                    {
                        // A comparison match whose operand is empty is rejected rather than
                        // stored.
                        throw new FormatException();
                    }
                    try
                    {
                        ExpressionProcessed = new List<IExpressionPart>();
                        ExpressionOriginal = new List<IExpressionPart>();
                        ExpressionPart<T> expressionPart = new ExpressionPart<T>(comparisonParts.Operator);
                        ExpressionPart<T> expressionPart2 = new ExpressionPart<T>(comparisonParts.OperatorOriginal);
                        // createFunc builds the operand as its own field value through the
                        // subclass's CreateBy method; its exceptions reach the catch below.
                        ExpressionPart<T> expressionPart3 = new ExpressionPart<T>(createFunc(comparisonParts.Value));
                        // The argument-less part fills the other side of the comparison in the
                        // processed list; the original list has no counterpart for it.
                        ExpressionPart<T> item = new ExpressionPart<T>();
                        // ValueOperatorOrder keeps the side the user wrote the operator on. The
                        // processed list becomes [value, operator, blank] or [blank, operator,
                        // value], and the original list keeps only the value and the typed
                        // operator, in the same order.
                        if (comparisonParts.ValueOperatorOrder)
                        {
                            ExpressionProcessed.Add(expressionPart3);
                            ExpressionProcessed.Add(expressionPart);
                            ExpressionProcessed.Add(item);
                            ExpressionOriginal.Add(expressionPart3);
                            ExpressionOriginal.Add(expressionPart2);
                        }
                        else
                        {
                            ExpressionProcessed.Add(item);
                            ExpressionProcessed.Add(expressionPart);
                            ExpressionProcessed.Add(expressionPart3);
                            ExpressionOriginal.Add(expressionPart2);
                            ExpressionOriginal.Add(expressionPart3);
                        }
                    }
                    catch (Exception)
                    {
                        // On failure both lists are dropped, so no half-built expression remains.
                        // RealObject was already reset, so the instance ends up empty before the
                        // exception is rethrown.
                        ExpressionProcessed = null;
                        ExpressionOriginal = null;
                        throw;
                    }
                    return;
                }
            }
            if (this.BeetwenOperatorParsingNeeded)
            {
                // Between parsing is tried only when comparison parsing is off or did not match.
                BetweenParts betweenParts = __ExpressionParser.ParseBetween(value, SpaceRemovingNeededDuringOperationParsing);
                if (betweenParts != null)
                {
                    RealObject = default(T);
                    ExpressionProcessed = new List<IExpressionPart>();
                    ExpressionOriginal = new List<IExpressionPart>();
                    try
                    {
                        ExpressionPart<T> expressionPart4 = new ExpressionPart<T>(createFunc(betweenParts.MinValue));
                        ExpressionPart<T> expressionPart5 = new ExpressionPart<T>(createFunc(betweenParts.MaxValue));
                        // A range from min to max is normalized into two comparisons joined by
                        // And: [blank, >=, min, And, blank, <=, max]. The original list keeps
                        // [min, .., max].
                        ExpressionProcessed.Add(new ExpressionPart<T>());
                        ExpressionProcessed.Add(new ExpressionPart<T>(OperatorType.GreaterThenOrEqual));
                        ExpressionProcessed.Add(expressionPart4);
                        ExpressionProcessed.Add(new ExpressionPart<T>(OperatorType.And));
                        ExpressionProcessed.Add(new ExpressionPart<T>());
                        ExpressionProcessed.Add(new ExpressionPart<T>(OperatorType.LessThenOrEqual));
                        ExpressionProcessed.Add(expressionPart5);
                        ExpressionOriginal.Add(expressionPart4);
                        ExpressionOriginal.Add(new ExpressionPart<T>(".."));
                        ExpressionOriginal.Add(expressionPart5);
                    }
                    catch (Exception)
                    {
                        ExpressionProcessed = null;
                        ExpressionOriginal = null;
                        throw;
                    }
                    return;
                }
            }
            if (OrOperatorParsingNeeded)
            {
                OrOperatorParts orOperatorParts = __ExpressionParser.ParseOr(value, SpaceRemovingNeededDuringOperationParsing);
                // An or match needs at least one value; otherwise parsing falls through to a plain
                // value.
                if (orOperatorParts != null && orOperatorParts.Values != null && orOperatorParts.Values.Length != 0)
                {
                    RealObject = default(T);
                    ExpressionProcessed = new List<IExpressionPart>();
                    ExpressionOriginal = new List<IExpressionPart>();
                    try
                    {
                        for (int i = 0; i < orOperatorParts.Values.Count(); i++)
                        {
                            ExpressionPart<T> expressionPart6 = new ExpressionPart<T>(createFunc(orOperatorParts.Values[i]));
                            // For the values 1 and 2, the processed list becomes [blank, =, 1, |,
                            // blank, =, 2] and the original list [1, |, 2]. The same operand and
                            // "|" objects sit in both lists.
                            ExpressionProcessed.Add(new ExpressionPart<T>());
                            ExpressionProcessed.Add(new ExpressionPart<T>(OperatorType.Equal));
                            ExpressionProcessed.Add(expressionPart6);
                            ExpressionOriginal.Add(expressionPart6);

                            // No separator follows the last value.
                            if (i < orOperatorParts.Values.Count() - 1)
                            {
                                ExpressionPart<T> expressionPart7 = new ExpressionPart<T>("|");
                                ExpressionProcessed.Add(expressionPart7);
                                ExpressionOriginal.Add(expressionPart7);
                            }
                        }
                    }
                    catch (Exception)
                    {
                        ExpressionProcessed = null;
                        ExpressionOriginal = null;
                        throw;
                    }
                    return;
                }
            }
            // Without any operator the whole string is one value, passed through the subclass's
            // space handling first. Converter exceptions propagate to the caller.
            RealObject = toRealObject(ExpressionParser.ReplaceSpaces(value, SpaceRemovingNeededDuringOperationParsing));
        }

        public void Restore(string realValue, IList<IExpressionPart> expressionProcessed, IList<IExpressionPart> expressionOriginal)
        {
            // SetReal clears both expression lists, so they must be assigned after it. A null
            // realValue skips SetReal and leaves RealObject as it was.
            if (realValue != null)
            {
                SetReal(realValue, isFilter: false);
            }
            ExpressionProcessed = expressionProcessed;
            ExpressionOriginal = expressionOriginal;
        }

        public IExpressionPart CreateExpressionPart(ExpressionPartType type, OperatorType operatorType, string originalOperator, IFieldValue fieldValue)
        {
            // Lets code that only knows IFieldValue create parts of the right generic type.
            return new ExpressionPart<T>(type, operatorType, originalOperator, fieldValue);
        }

        public abstract T RealToObject(string realValue);

        protected abstract T EditableToObject(string editableValue, bool isFilter, ValidationParameterBase validationParam);

        protected abstract T ServerFilterToObject(string serverFilterValue);

        protected abstract string ObjectToRealValue(T realObject, bool returnNull);

        /// <summary>
        /// The default ignores invalidRealValue; a subclass overrides this overload to output the
        /// raw string.
        /// </summary>
        protected virtual string ObjectToRealValue(T realObject, string invalidRealValue, bool returnNull)
        {
            return ObjectToRealValue(realObject, returnNull);
        }

        protected abstract string ObjectToEditable(T realObject);

        protected virtual string ObjectToEditable(T realObject, string invalidRealValue)
        {
            return ObjectToEditable(realObject);
        }

        protected abstract string ObjectToVisible(T realObject, bool withoutNewLines);

        protected virtual string ObjectToVisible(T realObject, string invalidRealValue, bool withoutNewLines)
        {
            return ObjectToVisible(realObject, withoutNewLines);
        }

        protected abstract string ObjectToServerFilter(T realObject, bool isReport, bool isFilter, bool isOData);

        protected virtual string ObjectToServerFilter(T realObject, string invalidRealValue, bool isReport, bool isFilter, bool isOData)
        {
            return ObjectToServerFilter(realObject, isReport, isFilter, isOData);
        }

        public abstract void SetToMinValue();

        /// <summary>
        /// Performs no checks by default; IntegerFieldValue overrides it.
        /// </summary>
        public virtual void Validate(ValidationParameterBase validationParameter)
        {
        }

        protected abstract FieldValueBase<T> CloneWithExpression(IList<IExpressionPart> expressionOriginalCloned, IList<IExpressionPart> expressionProcessedCloned);

        protected abstract FieldValueBase<T> CloneWithRealObject();

        public IFieldValue Clone()
        {
            // Expression mode clones each part of both lists and hands them to the subclass; plain
            // mode goes through CloneWithRealObject.
            if (ContainsOperator)
            {
                List<IExpressionPart> list = new List<IExpressionPart>();
                List<IExpressionPart> list2 = new List<IExpressionPart>();
                foreach (var item in ExpressionOriginal)
                {
                    list.Add(item.Clone());
                }
                foreach (var item2 in ExpressionProcessed)
                {
                    list2.Add(item2.Clone());
                }
                return CloneWithExpression(list, list2);
            }
            return CloneWithRealObject();
        }

        protected abstract FieldValueBase<T> CreateByEditable(string editableValue, ValidationParameterBase validationParameter);

        protected abstract FieldValueBase<T> CreateByServerFilter(string serverFilterValue, bool isOData);

        protected abstract FieldValueBase<T> CreateByReal(string realValue);

        public static bool operator ==(FieldValueBase<T> x, FieldValueBase<T> y)
        {
            // Null only equals null, and a null on either side returns before any string
            // conversion.
            if ((object)x == null || (object)y== null)
            {
                return ((object)x == null && (object)y == null);
            }
            if ((object)x == (object)y)
            {
                return true;
            }

            // Distinct instances are compared by their nullable real strings, not by RealObject.
            return IsEqual(x, y);
        }

        private static bool IsEqual(IFieldValue x, IFieldValue y)
        {
            // The three null checks plus the final == amount to ordinal string equality in which
            // null matches only null.
            string realNullable = x.GetRealNullable();
            string realNullable2 = y.GetRealNullable();
            if (realNullable == null && realNullable2 == null)
            {
                return true;
            }
            if (realNullable != null && realNullable2 == null)
            {
                return false;
            }
            if (realNullable == null && realNullable2 != null)
            {
                return false;
            }

            return realNullable == realNullable2;
        }

        public static bool operator !=(FieldValueBase<T> x, FieldValueBase<T> y)
        {
            return !(x == y);
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }
            if ((Object)this == obj)
            {
                return true;
            }
            // Only the same closed generic type qualifies here; Equals(IFieldValue) compares
            // across implementations.
            FieldValueBase<T> fieldValueBase = obj as FieldValueBase<T>;
            if (fieldValueBase == null)
            {
                return false;
            }
            return (this == fieldValueBase);
        }

        public virtual bool Equals(IFieldValue other)
        {
            if (other == null)
            {
                return false;
            }
            // other may be any IFieldValue implementation; only the real strings are compared.
            return IsEqual(this, other);
        }

        public override int GetHashCode()
        {
            // Uses GetReal; an empty real string hashes like any empty string, and a null one
            // gives 0.
            string real = GetReal();
            if (real != null)
            {
                return real.GetHashCode();
            }
            return 0;
        }

        public override string ToString()
        {
            // The real form doubles as the text form.
            return GetReal();
        }
    }
}

/*
 * Converts a nullable double between its stored, editable, visible and server filter text forms
 * for a card field. Stored and server forms use en-US formatting so they read back the same under
 * any current culture, while editable and visible forms follow the current culture. Two optional
 * digit counts, -1 when unset, shape the visible format and cap the decimals accepted from user
 * input. Only cloning by value and parsing editable text carry those counts into the new instance.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using AldeLin.Database;

namespace AldeLin.Card.FieldValues
{
	public class DecimalFieldValue : FieldValueBase<double?>
	{
		/// <summary>
		/// Prints as many decimals as needed without trailing zeros or exponent notation.
		/// </summary>
		public const string DoubleFixedPoint = "0.###################################################################################################################################################################################################################################################################################################################################################";
		private static readonly CultureInfo __EnglishCulture = new CultureInfo("en-US");

		/// <summary>
		/// When set, replaces the en-US decimal point in server filter values; null or empty leaves
		/// them unchanged.
		/// </summary>
		public static string UP_FILTER_SEPARATOR { get; set; }

        public override SpaceRemovingType SpaceRemovingNeededDuringOperationParsing { get { return SpaceRemovingType.ReplaceAll; } }
		protected override bool ComparisonOperatorParsingNeeded { get { return true; } }
		protected override bool EqualsComparisonOperatorParsingNeeded { get { return true; } }
		protected override bool BeetwenOperatorParsingNeeded { get { return true; } }
		protected override bool OrOperatorParsingNeeded { get { return true; } }

		/// <summary>
		/// Null counts as the minimum, the same as zero.
		/// </summary>
		public override bool IsMinValue { get { return (RealObject ?? 0) == 0; } }

		private int _FirstDecimalPlacesNumber = -1;
		private int _SecondDecimalPlaceNumber = -1;

        public DecimalFieldValue() { }
		public DecimalFieldValue(double? realObject) { RealObject = realObject; }
		public DecimalFieldValue(int firstDecimalPlaceNumber, int secondDecimalPlaceNumber) : this(firstDecimalPlaceNumber, secondDecimalPlaceNumber, null) { }
		public DecimalFieldValue(int firstDecimalPlaceNumber, int secondDecimalPlaceNumber, double? realObject) : this(realObject)
		{
			_FirstDecimalPlacesNumber = firstDecimalPlaceNumber;
			_SecondDecimalPlaceNumber = secondDecimalPlaceNumber;
		}

		public DecimalFieldValue(IList<IExpressionPart> expressionOriginal, IList<IExpressionPart> expressionProcessed)
			: base(expressionOriginal, expressionProcessed)
		{
		}

		protected override FieldValueBase<double?> CloneWithExpression(IList<IExpressionPart> expressionOriginalCloned, IList<IExpressionPart> expressionProcessedCloned)
		{
			return new DecimalFieldValue(expressionOriginalCloned, expressionProcessedCloned);
		}
		protected override FieldValueBase<double?> CloneWithRealObject()
		{
			return new DecimalFieldValue(_FirstDecimalPlacesNumber, _SecondDecimalPlaceNumber, RealObject);
		}

		public override double? RealToObject(string realValue)
		{
			if (String.IsNullOrEmpty(realValue))
				return null;

			return double.Parse(realValue, __EnglishCulture);
		}

		protected override double? EditableToObject(string editableValue, bool isFilter)
		{
			if (String.IsNullOrEmpty(editableValue))
			{
				if (isFilter)
					return null;
				else
					throw new FormatException("\"" + editableValue + "\" is not a decimal editable value");
			}

			// A negative count means no limit. With a limit of 2 and a dot separator, "1.234"
			// splits into "1" and "234" and is rejected, because three digits exceed 2.
			if (_SecondDecimalPlaceNumber >= 0)
			{
				var splitResult = editableValue.Split(Convert.ToChar(CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator));
				if (splitResult.Length == 2 && splitResult[1].Length > _SecondDecimalPlaceNumber)
					throw new FormatException();
			}

			return double.Parse(editableValue, CultureInfo.CurrentCulture);
		}

		protected override double? ServerFilterToObject(string serverFilterValue)
		{
			return RealToObject(serverFilterValue);
		}

		protected override string ObjectToRealValue(double? realObject, bool returnNull)
		{
			// Stored values use the en-US dot, so RealToObject reads them back with the same
			// culture.
			if (realObject != null)
				return realObject.Value.ToString(DoubleFixedPoint, __EnglishCulture);
			else if (returnNull)
				return null;
			else
				return String.Empty;
		}

		protected override string ObjectToEditable(double? realObject)
		{
			if (realObject != null)
				return realObject.Value.ToString(DoubleFixedPoint);
			else
				return String.Empty;
		}

		protected override string ObjectToVisible(double? realObject, bool withoutNewLines)
		{
			if (realObject != null)
			{
				// A count above zero selects a custom format; otherwise two decimals are printed
				// and trailing zeros trimmed.
				if (_FirstDecimalPlacesNumber > 0 || _SecondDecimalPlaceNumber > 0)
				{
					var firstCount = Math.Max(0, _FirstDecimalPlacesNumber);
					var secondCount = Math.Max(0, _SecondDecimalPlaceNumber);
					var firstPartFormat = new string('0', firstCount);
					// Drops as many hashes as there are required zeros, so the total number of
					// decimals equals the larger count. For counts 2 and 5 the format is
					// "0.00###", showing 1.5 as "1.50" and 1.23456 in full; for 3 and 1 it is
					// "0.000".
					var secondPartFormat = new string('#', secondCount).Remove(0, firstCount < secondCount ? firstCount : secondCount);
					var format = "0." + firstPartFormat + secondPartFormat;
					return realObject.Value.ToString(format);
				}
				else
				{
					var result = realObject.Value.ToString("N2");
					// The separator stops the trim: "10.00" becomes "10." and then "10" below,
					// while "2.50" becomes "2.5".
					while (result.EndsWith("0"))
						result = result.Substring(0, result.Length - 1);

					if (result.EndsWith(CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator))
						result = result.Substring(0, result.Length - 1);

					return result;
				}
			}
			else
				return string.Empty;
		}

		protected override string ObjectToServerFilter(double? realObject, bool isReport, bool isFilter)
		{
			// Report values that are not filters use the stored form, with empty text for null.
			if (isReport && !isFilter)
				return ObjectToRealValue(realObject, false);

			if (!realObject.HasValue)
				return string.Empty;

			// For example 1.5 gives "1.5", which becomes "1,5" when the separator property is ",".
			var value = realObject.Value.ToString("G", __EnglishCulture);

			return String.IsNullOrEmpty(UP_FILTER_SEPARATOR) ? value : value.Replace(__EnglishCulture.NumberFormat.NumberDecimalSeparator, UP_FILTER_SEPARATOR);
		}

		public override void SetToMinValue()
		{
			RealObject = 0;
		}

		protected override FieldValueBase<double?> CreateByEditable(string editableValue)
		{
			// Carries the digit counts so the decimal limit applies to the parsed text; the real
			// and server filter variants below start from an unset instance.
			var parsedField = new DecimalFieldValue(_FirstDecimalPlacesNumber, _SecondDecimalPlaceNumber);
			parsedField.SetEditable(editableValue, false);
			return parsedField;
		}
		protected override FieldValueBase<double?> CreateByReal(string realValue)
		{
			var parsedField = new DecimalFieldValue();
			parsedField.SetReal(realValue, false);
			return parsedField;
		}
		protected override FieldValueBase<double?> CreateByServerFilter(string serverFilterValue)
		{
			var parsedField = new DecimalFieldValue();
			parsedField.SetServerFilter(serverFilterValue);
			return parsedField;
		}

		public static string DoubleToRealValue(double? decimalValue)
		{
			return new DecimalFieldValue(decimalValue).GetReal();
		}
		
		public static double? RealValueToDouble(string realValue)
		{
			var parsedField = new DecimalFieldValue();
			parsedField.SetReal(realValue, false);
			return parsedField.RealObject;
		}
	}
}

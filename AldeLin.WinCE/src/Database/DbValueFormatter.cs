/*
 * Converts card field values into the values written to the database, and converts stored values
 * back into their real string form. Minimum-value dates are written as MIN_DATE and read back as
 * fixed year-one strings, so the sentinel survives the round trip; all other values go through the
 * matching field value class.
 */
namespace AldeLin.Database
{
	using System;

	using AldeLin.Card.FieldValues;

	public static class DbValueFormatter
	{
		/// <summary>
		/// Represents the minimum value for a Date or DateTime
		/// </summary>
      public static readonly DateTime MIN_DATE = DateTime.SpecifyKind(DateTime.Parse("01/01/1753 00:00:00"),DateTimeKind.Utc);

        public static string OptionFieldValueToDbString(IFieldValue value, bool forFiltering)
		{
            string realValue = value.GetReal();
			// For filtering, apostrophes are stripped through ExpressionParser, which is also told
			// whether spaces must be removed.
			if (forFiltering)
			{
				realValue = ExpressionParser.RemoveAposthropes(realValue, value.SpaceRemovingNeededDuringOperationParsing);
			}
			return realValue;
		}

		/// <summary>
		/// Each typed converter casts to one field value class and throws InvalidCastException when
		/// given another.
		/// </summary>
		public static bool BooleanFieldValueToDbBool(IFieldValue value)
		{
			return ((BooleanFieldValue)value).RealObject.Value;
		}
		public static DateTime? DateFieldValueToDbDate(IFieldValue value)
		{
			// A minimum-value field is stored as 1753-01-01 UTC, the lowest value SQL Server
			// datetime accepts, instead of its calculated value.
			if (value.IsMinValue)
			{
				return MIN_DATE;
			}
			return ((Card.FieldValues.DateFieldValue)value).CalculatedValue;
		}
		public static DateTime? DateTimeFieldValueToDbDate(IFieldValue value)
		{
			if (value.IsMinValue)
			{
				return MIN_DATE;
			}
			return ((Card.FieldValues.DateTimeFieldValue)value).CalculatedValue;
		}
		public static long? TimeFieldValueToDbLong(IFieldValue value)
		{
			return ((Card.FieldValues.TimeFieldValue)value).CalculatedValue;
		}
		public static int? IntegerFieldValueToDbInt(IFieldValue value)
		{
			return ((IntegerFieldValue)value).RealObject;
		}
		public static double? DecimalFieldValueToDbDouble(IFieldValue value)
		{
			return ((DecimalFieldValue)value).RealObject;
		}
		
		public static string TextOrCodeFieldValueToDbString(IFieldValue value, bool forFiltering)
		{
			string realValue = value.GetReal();

			if (forFiltering)
			{
				realValue = ExpressionParser.RemoveAposthropes(realValue, value.SpaceRemovingNeededDuringOperationParsing);
			}
			return realValue;
		}

		public static string DbOptionStringToRealValue(string value)
		{
			return value;
		}
		public static string DbDateToRealValue(DateTime date)
		{
			// DateTime equality compares ticks only, so a stored 1753-01-01 matches whatever its
			// Kind.
			if (date == MIN_DATE)
			{
				return "0001-01-01";
			}
			return new DateFieldValue(date).GetReal();
		}
		public static string DbDateTimeToRealValue(DateTime date)
		{
			if (date == MIN_DATE)
			{
				return "0001-01-01T00:00:00.000Z";
			}
			return new DateTimeFieldValue(date).GetReal();
		}
		/// <summary>
		/// A null time is handed to TimeFieldValue unchanged.
		/// </summary>
		public static string DbTimeToRealValue(long? time)
		{
			return new TimeFieldValue(time).GetReal();
		}
		public static string DbStringToRealValue(string value)
		{
			return value;
		}
		public static string DbIntegerToRealValue(int value)
		{
			return new IntegerFieldValue(value).GetReal();
		}
		public static string DbDoubleToRealValue(double value)
		{
			return new DecimalFieldValue(value).GetReal();
		}
		public static string DbBoolToRealValue(bool value)
		{
			return new BooleanFieldValue(value).GetReal();
		}
	}
}

/*
 * Converts card field values into the int, double or string forms stored in SQLite columns, and
 * converts stored column values back into the strings the field values use. Each To-Db method
 * casts the IFieldValue to one concrete field type, so the caller must pick the method that
 * matches the field. The reverse methods either pass the stored string through or rebuild a field
 * value to get its string.
 */
using SQLite;

using AldeLin.Card;
using AldeLin.Utils;
using AldeLin.Card.FieldValues;

namespace AldeLin.Database
{
	public static class DbValueFormatter
	{
		/// <summary>
		/// True is stored as 1 and false as 0, which is the encoding DbBoolToRealValue reads back.
		/// </summary>
		public static int BooleanFieldValueToDbInt(IFieldValue value)
		{
			return ((BooleanFieldValue)value).RealObject.Value ? 1 : 0;
		}

		/// <summary>
		/// With forFiltering false the GetReal string is stored unchanged. With it true the string
		/// goes through ExpressionParser.RemoveAposthropes, which is passed the field's own
		/// space-removal flag.
		/// </summary>
		public static string OptionFieldValueToDbString(IFieldValue value, bool forFiltering)
		{
			string stringValue = value.GetReal();
			if(forFiltering)
			{
				stringValue = ExpressionParser.RemoveAposthropes(stringValue, value.SpaceRemovingNeededDuringOperationParsing);
			}
			return stringValue;
		}

		public static string DateFieldValueToDbString(IFieldValue value)
		{
			return ((DateFieldValue)value).GetCalculatedReal();
		}

		public static string DateTimeFieldValueToDbString(IFieldValue value)
		{
			return ((DateTimeFieldValue)value).GetCalculatedReal();
		}

		public static string TimeFieldValueToDbString(IFieldValue value)
		{
			return ((TimeFieldValue)value).GetCalculatedReal();
		}

		public static int IntFieldValueToDbInt(IFieldValue value)
		{
			return ((IntegerFieldValue)value).RealObject.Value;
		}

		public static double DecimalFieldValueToDbDouble(IFieldValue value)
		{
			return ((DecimalFieldValue)value).RealObject.Value;
		}

		public static string TextFieldValueToDbString(IFieldValue value, bool forFiltering)
		{
			string stringValue = value.GetReal();
			if (forFiltering)
			{
				stringValue = ExpressionParser.RemoveAposthropes(stringValue, value.SpaceRemovingNeededDuringOperationParsing);
			}
			return stringValue;
		}

		public static string CodeFieldValueToDbString(IFieldValue value, bool forFiltering)
		{
			string stringValue = value.GetReal();
			if (forFiltering)
			{
				stringValue = ExpressionParser.RemoveAposthropes(stringValue, value.SpaceRemovingNeededDuringOperationParsing);
			}
			return stringValue;
		}

		public static string DbOptionStringToRealValue(string value)
		{
			return value;
		}

		public static string DbDateToRealValue(string value)
		{
			return value;
		}

		public static string DbDateTimeToRealValue(string value)
		{
			return value;
		}

		public static string DbTimeToRealValue(string value)
		{
			return value;
		}

		public static string DbTextToRealValue(string value)
		{
			// A NULL text column comes back as an empty string, whereas the option, date and time
			// readers above return null unchanged.
			if(value == null)
			{
				return string.Empty;
			}
			return value;
		}

		public static string DbCodeToRealValue(string value)
		{
			if (value == null)
			{
				return string.Empty;
			}
			return value;
		}

		public static string DbIntegerToRealValue(int value)
		{
			return new IntegerFieldValue(new int?(value)).GetReal();
		}

		public static string DbBoolToRealValue(int value)
		{
			// Only exactly 1 reads as true; 0 or any other stored number, such as 2, reads as
			// false.
			return new BooleanFieldValue(new bool?(value == 1)).GetReal();
		}

		public static string DbDoubleToDecimalRealValue(double value)
		{
			return new DecimalFieldValue(new double?(value)).GetReal();
		}
	}
}

using System;
using AldeLin.Resources.Strings;

namespace AldeLin.WebService.Exceptions
{
	/// <summary>
	/// Exception that is thrown when the login entry has wrong format for the Company.
	/// </summary>
	public class InvalidCompanyFormatException : Exception
	{
		/// <summary>
		/// Read once when the type is first used, so the default text keeps the language active at
		/// that time.
		/// </summary>
		private static string _DefaultErrorMessage = Strings.ERROR_LOGIN_INVALID_COMPANY_FORMAT;

		public InvalidCompanyFormatException() : base(_DefaultErrorMessage) { }

		public InvalidCompanyFormatException(string message) : base(message) { }

		public InvalidCompanyFormatException(string message, Exception innerException) : base(message, innerException) { }

		public InvalidCompanyFormatException(Exception innerException) : base(_DefaultErrorMessage, innerException) { }
	}
}

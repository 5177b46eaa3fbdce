/*
 * Exception for an invalid company at login; constructors that take no message use the localized
 * ERROR_LOGIN_INVALID_COMPANY text.
 */
using System;
using AldeLin.Resources.Strings;

namespace AldeLin.WebService.Exceptions
{
	public class InvalidCompanyException : Exception
	{
		/// <summary>
		/// Read once when the type is initialized, then shared by the parameterless and
		/// inner-exception-only constructors.
		/// </summary>
		private static string _DefaultErrorMessage = Strings.ERROR_LOGIN_INVALID_COMPANY;

		public InvalidCompanyException() : base(_DefaultErrorMessage)
		{
		}

		/// <summary>
		/// A null message is passed through here, with no fallback to the default text.
		/// </summary>
		public InvalidCompanyException(string message) : base(message)
		{
		}

		public InvalidCompanyException(string message, Exception innerException) : base(message, innerException)
		{
		}

		public InvalidCompanyException(Exception innerException) : base(_DefaultErrorMessage, innerException)
		{
		}
	}
}

using System;
using AldeLin.Resources.Strings;

namespace AldeLin.WebService.Exceptions
{
	/// <summary>
	/// Exception that is thrown when the login entry has no company in it.
	/// </summary>
	public class InvalidCompanyException : Exception
	{
		/// <summary>
		/// Read once when the type is first used, so a later change of UI language is not reflected
		/// in the default text.
		/// </summary>
		private static string _DefaultErrorMessage = Strings.ERROR_LOGIN_INVALID_COMPANY;

		public InvalidCompanyException() : base(_DefaultErrorMessage) { }

		public InvalidCompanyException(string message) : base(message) { }

		public InvalidCompanyException(string message, Exception innerException) : base(message, innerException) { }

		public InvalidCompanyException(Exception innerException) : base(_DefaultErrorMessage, innerException) { }
	}
}

using System;
using AldeLin.Resources.Strings;

namespace AldeLin.WebService.Exceptions
{
	/// <summary>
	/// Exception that is thrown when the user gave wrong username and/or password.
	/// </summary>
	public class InvalidCredentialsException : Exception
	{
		/// <summary>
		/// Read once when the type is first used, so the default text keeps the language active at
		/// that time.
		/// </summary>
		private static string _DefaultErrorMessage = Strings.ERROR_LOGIN_AUTHENTICATION;

		public InvalidCredentialsException() : base(_DefaultErrorMessage) { }

		public InvalidCredentialsException(string message) : base(message) { }

		public InvalidCredentialsException(string message, Exception innerException) : base(message, innerException) { }

		public InvalidCredentialsException(Exception innerException) : base(_DefaultErrorMessage, innerException) { }
	}
}

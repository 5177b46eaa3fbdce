using System;
using AldeLin.Resources.Strings;

namespace AldeLin.WebService.Exceptions
{
	/// <summary>
	/// Exception that is thrown when the login entry has wrong format for the Instance.
	/// </summary>
	public class InvalidInstanceFormatException : Exception
	{
		/// <summary>
		/// Read once when the type is first used, so a later change of language does not update
		/// this default.
		/// </summary>
		private static string _DefaultErrorMessage = Strings.ERROR_LOGIN_INVALID_INSTANCE_FORMAT;

		public InvalidInstanceFormatException() : base(_DefaultErrorMessage) { }

		public InvalidInstanceFormatException(string message) : base(message) { }

		public InvalidInstanceFormatException(string message, Exception innerException) : base(message, innerException) { }

		public InvalidInstanceFormatException(Exception innerException) : base(_DefaultErrorMessage, innerException) { }
	}
}

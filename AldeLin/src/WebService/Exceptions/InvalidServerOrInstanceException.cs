/*
 * Exception for an unknown server or instance, with a localized default message and a settable
 * IsBadRequest flag. IsDisconnectedException treats it as a lost connection.
 */
using AldeLin.Resources.Strings;
using System;
namespace AldeLin.WebService.Exceptions
{
    public class InvalidServerOrInstanceException : Exception
    {
        private static string _DefaultErrorMessage = Strings.ERROR_LOGIN_INVALID_SERVER_OR_INSTANCE;
		/// <summary>
		/// No constructor sets this, so it stays false unless assigned after creation.
		/// </summary>
		public bool IsBadRequest { get; set; }

		public InvalidServerOrInstanceException() : base(_DefaultErrorMessage)
        {}

        public InvalidServerOrInstanceException(string message) : base(message)
        {}

        public InvalidServerOrInstanceException(string message, Exception innerException) : base(message, innerException)
        {}

        public InvalidServerOrInstanceException(Exception innerException) : base(_DefaultErrorMessage, innerException)
        {}
    }
}

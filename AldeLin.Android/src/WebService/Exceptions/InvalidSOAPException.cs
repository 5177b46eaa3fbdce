/*
 * Marks malformed SOAP XML. Both constructors prefix the given text, or the inner exception's
 * message, with a fixed header and a blank line.
 */
using System;

namespace AldeLin.WebService.Exceptions
{
	public class InvalidSOAPException : Exception
	{
		const string _ErrorMessage = "Invalid SOAP xml";

		public InvalidSOAPException(string message) : base(GetMessage(message)) { }
		public InvalidSOAPException(Exception innerException) : base(GetMessage(innerException.Message), innerException) { }

		private static string GetMessage(string message)
		{
			// For example, GetMessage("x") yields "Invalid SOAP xml\n\nx".
			return string.Format("{0}\n\n{1}", _ErrorMessage, message);
		}
	}
}

/*
 * Exception whose message starts with a fixed heading, then a blank line and the detail text.
 */
using System;
namespace AldeLin.WebService.Exceptions
{
    public class InvalidSOAPException : Exception
    {
        private const string _ErrorMessage = "Invalid SOAP xml";

        public InvalidSOAPException(string message) : base(GetMessage(message))
        {}

        /// <summary>
        /// innerException must not be null, since its Message is read to build the text.
        /// </summary>
        public InvalidSOAPException(Exception innerException) : base(GetMessage(innerException.Message), innerException)
        {}


        /// <summary>
        /// "bad root" becomes "Invalid SOAP xml\n\nbad root".
        /// </summary>
        static string GetMessage(string message)
        {
            return string.Format("{0}\n\n{1}", _ErrorMessage, message);
        }
    }
}

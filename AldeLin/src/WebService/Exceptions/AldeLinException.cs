/*
 * Base exception type with the three standard constructors, adding nothing beyond what Exception
 * provides.
 */
using System;
namespace AldeLin.WebService.Exceptions
{
    public class AldeLinException : Exception
    {
        public AldeLinException()
        {}

        public AldeLinException(string message) : base(message)
        {}

        public AldeLinException(string message, Exception innerException) : base(message, innerException)
        {}
    }
}

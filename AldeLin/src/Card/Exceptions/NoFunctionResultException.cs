using AldeLin.Resources.Strings;
using System;

namespace AldeLin.Card.Exceptions
{
    /// <summary>
    /// Its default message is the string resource for a missing file, not one about a missing
    /// function result.
    /// </summary>
    class NoFunctionResultException : Exception
    {
        // Summary:
        //     Initializes a new instance of the AldeLin.Card.Exceptions.NoFunctionResultException
        //     class.
        public NoFunctionResultException() : base(Strings.ERROR_NO_FILE_SPECIFIED) { }
        //
        // Summary:
        //     Initializes a new instance of the System.Exception class with a specified error
        //     message.
        //
        // Parameters:
        //   message:
        //     The message that describes the error.
        public NoFunctionResultException(string message) : base(message) { }
        //
        // Summary:
        //     Initializes a new instance of the System.Exception class with a specified error
        //     message and a reference to the inner exception that is the cause of this exception.
        //
        // Parameters:
        //   message:
        //     The error message that explains the reason for the exception.
        //
        //   innerException:
        //     The exception that is the cause of the current exception, or a null reference
        //     (Nothing in Visual Basic) if no inner exception is specified.
        public NoFunctionResultException(string message, Exception innerException) : base(message, innerException) { }
    }
}

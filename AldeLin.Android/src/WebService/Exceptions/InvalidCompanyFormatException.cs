/*
 * Defines the exception raised for a login company value in an invalid format; constructors
 * without a message fall back to a default from the string resources.
 */
using System;
using AldeLin.Resources.Strings;


namespace AldeLin.WebService.Exceptions
{
    public class InvalidCompanyFormatException : Exception
    {
        /// <summary>
        /// Static, so it is read once when the type is first used.
        /// </summary>
        private static string _DefaultErrorMessage = Strings.ERROR_LOGIN_INVALID_COMPANY_FORMAT;


        public InvalidCompanyFormatException()
            : base(_DefaultErrorMessage)
        {
            
        }


        public InvalidCompanyFormatException(string message)
            : base(message)
        {
            
        }


        public InvalidCompanyFormatException(string message, Exception innerException)
            : base(message, innerException)
        {
            
        }


        /// <summary>
        /// Wraps an underlying cause while keeping the default message.
        /// </summary>
        public InvalidCompanyFormatException(Exception innerException)
            : base(_DefaultErrorMessage, innerException)
        {

        }
    }
}

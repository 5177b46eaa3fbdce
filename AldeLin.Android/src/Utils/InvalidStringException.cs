/*
 * Exception type with only a parameterless constructor; it carries no message or data of its own.
 */
using System;

namespace AldeLin.Utils
{    
    public class InvalidStringException : Exception
    {
        public InvalidStringException()
        {
        }
    }
}

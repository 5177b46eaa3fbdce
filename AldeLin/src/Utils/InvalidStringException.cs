/*
 * Exception for an invalid string, made with the caller's message or with the default one.
 */
using System;

namespace AldeLin.Utils
{
    public class InvalidStringException : Exception
    {
        public InvalidStringException (string errormsg): base(errormsg)
        {
        }
        
        public InvalidStringException () : base()
        {
        }
    }
}

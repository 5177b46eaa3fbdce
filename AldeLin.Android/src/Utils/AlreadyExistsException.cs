/*
 * Defines an exception type that adds no members or message of its own.
 */
using System;

namespace AldeLin.Utils
{
    public class AlreadyExistsException : Exception
    {
        public AlreadyExistsException() : base() { }
    }
}

/*
 * Exception type with only a parameterless constructor and no message.
 */
using System;

namespace AldeLin.Utils
{
    public class AlreadyExistsException : Exception
    {

        public AlreadyExistsException()
        {
        }

    }
}

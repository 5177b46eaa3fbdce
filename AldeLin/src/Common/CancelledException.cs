/*
 * Adds nothing to Exception beyond a parameterless constructor and a message constructor.
 */
using System;

namespace AldeLin.Common
{
    public class CancelledException : Exception
    {
        public CancelledException()
        {
        }
        public CancelledException(string message) : base(message)
        {
        }
    }
}

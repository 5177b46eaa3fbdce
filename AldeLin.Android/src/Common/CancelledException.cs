/*
 * An exception that carries no message or data of its own.
 */
using System;

namespace AldeLin.Common
{
    public class CancelledException : Exception
    {
        public CancelledException()
        {
        }
    }
}

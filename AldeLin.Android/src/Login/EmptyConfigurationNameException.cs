/*
 * Defines an exception with no extra data, built only through Exception's parameterless
 * constructor.
 */
using System;

namespace AldeLin.Login
{
    public class EmptyConfigurationNameException : Exception
    {
        public EmptyConfigurationNameException() : base()
        {

        }
    }
}

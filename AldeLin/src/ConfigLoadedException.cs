/*
 * Wraps an exception, reusing its message, and can optionally tag it with a connection mode.
 */
using System;
namespace AldeLin
{
    public class ConfigLoadedException : Exception
    {
        /// <summary>
        /// Null unless the two-argument constructor set it.
        /// </summary>
        public CurrentConnectionMode? CurrentConnectionMode { get; private set; }

        /// <summary>
        /// Reading innerException.Message means a null argument throws here.
        /// </summary>
        public ConfigLoadedException(Exception innerException) : base(innerException.Message, innerException)
        {

        }

        public ConfigLoadedException(Exception innerException, CurrentConnectionMode currentConnectionMode) : this(innerException)
        {
            CurrentConnectionMode = currentConnectionMode;
        }
    }
}

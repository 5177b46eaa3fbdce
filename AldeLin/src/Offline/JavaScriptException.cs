using System;

namespace AldeLin.Offline
{
    /// <summary>
    /// Thrown if script execution failed until the final round.
    /// </summary>
    public class JavaScriptException : Exception
    {
        /// <summary>
        /// Round count at which execution gave up, kept so callers can report how far the script
        /// got.
        /// </summary>
        public int ExecutionRoundCount { get; private set; }
        public JavaScriptException(string message, int executionRoundCount) : base(message)
        {
            ExecutionRoundCount = executionRoundCount;
        }
    }
}

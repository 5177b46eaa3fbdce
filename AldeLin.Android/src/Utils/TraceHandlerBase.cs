/*
 * Base for platform log writers. Each public Log method builds a line from an optional timestamp,
 * the thread id, the message and a subclass postfix, then passes it with its level to the
 * subclass's TraceToFile. Subclasses decide whether time is added and supply Now, ThreadId and the
 * output target.
 */
using System;
using System.Globalization;
using AldeLin.Common.Interfaces.Utils;

namespace AldeLin.Utils
{
    public abstract class TraceHandlerBase
    {
        public const string TRACE_LOG_FILENAME = "AldeLinTrace";

        public void LogError(string error)
        {
            WriteLine(MNLogLevel.Error, GetPrefix() + error);
        }

        public void LogCritical(string error)
        {
            WriteLine(MNLogLevel.Critical, GetPrefix() + error);
        }

        public void LogWarning(string error)
        {
            WriteLine(MNLogLevel.Warning, GetPrefix() + error);
        }

        public void LogError(Exception ex)
        {
            WriteLine(MNLogLevel.Error, GetPrefix() + "Exception occured:");
            // The exception text is written as a second line without the prefix, so its full
            // ToString output, including any stack trace, follows the header line.
            WriteLine(MNLogLevel.Error, ex.ToString());
        }

        public void LogInfo(string text, params string[] para)
        {
            if (para == null)
            {
                para = new string[] { };
            }
            // string.Format runs only when arguments are given, so a message containing literal
            // braces and no arguments is logged unchanged.
            WriteLine(MNLogLevel.Info, GetPrefix() + ((para.Length > 0) ? string.Format(text, para) : text));
        }

        public void LogDebug(string text, params string[] para)
        {
            if (para == null)
            {
                para = new string[] { };
            }
            WriteLine(MNLogLevel.Debug, GetPrefix() + ((para.Length > 0) ? string.Format(text, para) : text));
        }

        private void WriteLine(MNLogLevel level, string text)
        {
            text += Postfix;

            TraceToFile(level, text);
        }

        public abstract void TraceToFile(MNLogLevel level, string message);

        protected abstract bool IsTimeAddingNeeded { get; }

        private string GetPrefix()
        {
            // With time enabled the prefix looks like "14:03:07.250: (12): ", and without it just
            // "(12): ", where 12 is the ThreadId.
            var datetime = IsTimeAddingNeeded ? Now.ToString("HH:mm:ss.fff", CultureInfo.InvariantCulture) + ": " : "";
            return datetime + string.Format("({0}): ", ThreadId);
        }

        protected virtual string Postfix
        {
            get { return string.Empty; }
        }

        protected abstract DateTime Now { get; }

        protected abstract int ThreadId { get; }
    }
}

/*
 * Sends log messages to the platform's trace handler, and provides a base class for handlers that
 * format and write those messages. The static Trace methods return silently when there is no
 * platform or no handler, so they can be called at any time. TraceHandlerBase puts a prefix of
 * optional time and thread hierarchy in front of each line and a postfix from the subclass after
 * it. The subclass also supplies the time, thread id, device information and the file writer.
 */
using System;
using System.Linq;
using System.Globalization;
using AldeLin.Database;

namespace AldeLin.Utils
{
    public static class Trace
    {
        public static void LogError(string text)
        {
            if (!IsTracingPossible)
                return;

            MNPlatform.Inst.TraceHandler.LogError(text);
        }

        /// <summary>
        /// Writes through the handler's LogError, so the line is logged at Error level.
        /// </summary>
        public static void LogCritical(string text)
        {
            if (!IsTracingPossible)
                return;

            MNPlatform.Inst.TraceHandler.LogError(text);
        }

        public static void LogWarning(string text)
        {
            if (!IsTracingPossible)
                return;

            MNPlatform.Inst.TraceHandler.LogWarning(text);
        }

        public static void LogError(Exception ex)
        {
            if (!IsTracingPossible)
                return;

            MNPlatform.Inst.TraceHandler.LogError(ex);
        }

        public static void LogInfo(string text, params string[] para)
        {
            if (!IsTracingPossible)
                return;

            MNPlatform.Inst.TraceHandler.LogInfo(text, para);
        }

        public static void LogDebug(string text, params string[] para)
        {
            if (!IsTracingPossible)
                return;

            MNPlatform.Inst.TraceHandler.LogDebug(text, para);
        }

        /// <summary>
        /// Turns each argument into a string, with null arguments becoming "null"; a null array is
        /// passed on as null, which the handler treats as no arguments.
        /// </summary>
        public static void LogDebugO(string text, params object[] para)
        {
            if (!IsTracingPossible)
                return;

            MNPlatform.Inst.TraceHandler.LogDebug(text, para == null ? null : para.Select(par => par == null ? "null" : par.ToString()).ToArray());
        }

        /// <summary>
        /// Logged at Debug level with no format arguments.
        /// </summary>
        public static void LogSQL(string text)
        {
            Trace.LogDebug(text);
        }

        private static bool IsTracingPossible
        {
            get { return MNPlatform.Inst != null && MNPlatform.Inst.TraceHandler != null; }
        }
    }

    /// <summary>
    /// Subclasses supply the clock, thread id, device information, whether to add the time, and
    /// TraceToFile, which receives the finished line with its level.
    /// </summary>
    public abstract class TraceHandlerBase
    {
        public const string TRACE_LOG_FILENAME = "AldeLinTrace";

        protected abstract bool IsTimeAddingNeeded { get; }
        protected abstract DateTime Now { get; }
        protected abstract int ThreadId { get; }
        protected abstract MNDeviceInformation MNDeviceInformation { get; }

        public abstract void TraceToFile(MNLogLevel level, string message);

        protected virtual string Postfix
        {
            get { return string.Empty; }
        }

        public void LogError(string error)
        {
            WriteLine(MNLogLevel.Error, Prefix + error);
        }

        public void LogCritical(string error)
        {
            WriteLine(MNLogLevel.Critical, Prefix + error);
        }

        public void LogWarning(string error)
        {
            WriteLine(MNLogLevel.Warning, Prefix + error);
        }

        /// <summary>
        /// Writes two lines; the second, the exception text, carries no prefix.
        /// </summary>
        public void LogError(Exception ex)
        {
            WriteLine(MNLogLevel.Error, Prefix + "Exception occured:");

            WriteLine(MNLogLevel.Error, ex.ToString());
        }

        /// <summary>
        /// string.Format runs only when arguments are given, so a message containing braces with no
        /// arguments is written as is.
        /// </summary>
        public void LogInfo(string text, params string[] para)
        {
            if (para == null)
                para = new string[] { };

            WriteLine(MNLogLevel.Info, Prefix + ((para.Length == 0) ? text : string.Format(text, para)));
        }

        public void LogDebug(string text, params string[] para)
        {
            if (para == null)
                para = new string[] { };

            WriteLine(MNLogLevel.Debug, Prefix + ((para.Length == 0) ? text : string.Format(text, para)));
        }

        private void WriteLine(MNLogLevel level, string text)
        {
            text += Postfix;
            TraceToFile(level, text);
        }

        private string Prefix
        {
            get
            {
                // With time enabled the prefix looks like "HH:mm:ss.fff: (5, worker_12): ", using
                // the invariant culture; without it, only the thread part.
                var time = IsTimeAddingNeeded ? Now.ToString("HH:mm:ss.fff", CultureInfo.InvariantCulture) + ": " : "";

                var hierarchy = ThreadHierarchy.Inst.GetHierarchy();
                var thread = string.Format("({0}): ", hierarchy == null ? ThreadId.ToString() : hierarchy);

                return time + thread;
            }
        }

        public virtual void LogSystemInformation()
        {
            // Device information is written at Error level.
            WriteLine(MNLogLevel.Error, MNDeviceInformation.ToString());
        }

        public virtual void ChangeLogLevel(MNLogLevel logLevel)
        {
        }

        /// <summary>
        /// Opens and disposes a database manager on every read; the "LogLevel" setting defaults to
        /// Info.
        /// </summary>
        public static MNLogLevel LogLevel
        {
            get
            {
                using (var dbManager = MNPlatform.Inst.CreateAppDBManager())
                {
                    return (MNLogLevel)dbManager.LoadSettingInt("LogLevel", (int)MNLogLevel.Info);
                }
            }
        }

        public static int CalculateMaxFileSize(MNLogLevel logLevel)
        {
            // One megabyte in bytes, so Debug allows 209,715,200 bytes and every other level
            // 5,242,880.
            int FILE_SIZE_MB = 1024 * 1024;
            switch (logLevel)
            {
                case MNLogLevel.Debug:
                    return 200 * FILE_SIZE_MB;

                default:
                    return 5 * FILE_SIZE_MB;
            }
        }
    }
}

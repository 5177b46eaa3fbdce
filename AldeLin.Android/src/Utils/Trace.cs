/*
 * Static logging entry point that forwards each call to the TraceHandler of the current MNPlatform
 * instance, and silently drops the message while the platform or its handler is not set.
 */
namespace AldeLin.Utils
{
    public static class Trace
    {
        public static void LogError(string text)
        {
            if (!IsTracingPossible ) return;

            MNPlatform.Inst.TraceHandler.LogError(text);
        }

        public static void LogCritical(string text)
        {
            // Critical messages are forwarded to the handler's LogError, so they are written at
            // error level from here.
            if (!IsTracingPossible) return;

            MNPlatform.Inst.TraceHandler.LogError(text);
        }

        public static void LogWarning(string text)
        {
            if (!IsTracingPossible) return;

            MNPlatform.Inst.TraceHandler.LogWarning(text);
        }

        public static void LogError(System.Exception ex)
        {
            if (!IsTracingPossible) return;

            MNPlatform.Inst.TraceHandler.LogError(ex);
        }

        public static void LogInfo(string text, params string[] para)
        {
            if (!IsTracingPossible) return;

            MNPlatform.Inst.TraceHandler.LogInfo(text, para);
        }

        public static void LogDebug(string text, params string[] para)
        {
            if (!IsTracingPossible) return;

            MNPlatform.Inst.TraceHandler.LogDebug(text, para);
        }

        public static void LogSQL(string text)
        {
            // SQL text goes through LogDebug with no format arguments, so braces in a statement
            // are never read as format placeholders.
            LogDebug(text);
        }

        private static bool IsTracingPossible
        {
            get { return (MNPlatform.Inst != null && MNPlatform.Inst.TraceHandler != null); }
        }
    }
}

/*
 * Routes the application's trace messages to an NLog file logger and, when given, to a
 * caller-supplied callback. The constructor builds the NLog configuration in code and installs it
 * as the global configuration. It holds one size-archived file target in the Documents folder and
 * a rule sending all levels to it. TraceToFile maps each MNLogLevel to the matching NLog call.
 * ChangeLogLevel narrows the enabled levels on every rule and resets each file target's archive
 * size for the chosen level.
 */
using NLog;
using NLog.Targets;
using System;
using System.Text;
using Environment = System.Environment;

namespace AldeLin.Utils
{
    class TraceHandler : TraceHandlerBase
    {
        #region Variables

        NLog.Logger _Logger;
        private readonly Action<MNLogLevel, string> _DebugLogger;
        #endregion

        #region Constructor

        public TraceHandler(Action<MNLogLevel, string> debugLogger) : base()
        {
            // The callback may be null, and TraceToFile then writes only to the file. The file
            // target's archive threshold starts at the size computed for Info, and MaxArchiveFiles
            // allows two archives.
            _DebugLogger = debugLogger;
            // Step 1. Create configuration object 
            var config = new NLog.Config.LoggingConfiguration();

            // Step 2. Create targets and add them to the configuration 
            var fileTarget = new FileTarget("logfile")
            {
                Layout = "${longdate} | ${level:uppercase=true} | ${message}",
                FileName = System.IO.Path.Combine(System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "AldeLinTrace.txt")),
                ArchiveFileName = System.IO.Path.Combine(System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "AldeLinTrace.{#####}.txt")),
                ArchiveAboveSize = (long)CalculateMaxFileSize(MNLogLevel.Info),
                ArchiveNumbering = ArchiveNumberingMode.Rolling,
                ConcurrentWrites = true,
                KeepFileOpen = false,
                Encoding = Encoding.UTF8,
                MaxArchiveFiles = 2
            };

            // The rule covers Trace through Fatal with the "*" pattern, so every logger writes to
            // the file until ChangeLogLevel narrows it.
            config.AddRule(NLog.LogLevel.Trace, NLog.LogLevel.Fatal, fileTarget,"*");

            // Step 4. Set this configuration as the default configuration used in the application 
            LogManager.Configuration = config;

            // Step 5. Finally initialize Logger class.             
            _Logger = LogManager.GetCurrentClassLogger();
        }
        #endregion
        public override void LogSystemInformation()
        {
            // The header is set only while empty, so repeated calls keep the first device
            // description. Without the "logfile" target nothing is logged.
            var target = _Logger.Factory.Configuration.FindTargetByName("logfile") as FileTarget;

            if (target != null)
            {
                if (target.Header == null)
                {
                    target.Header = MNDeviceInformation.ToString();
                }

                base.LogSystemInformation();
            }
        }

        /// <summary>
        /// The file layout already begins each line with ${longdate}.
        /// </summary>
        protected override bool IsTimeAddingNeeded => false;
        protected override DateTime Now => System.DateTime.Now;

        protected override int ThreadId => Environment.CurrentManagedThreadId;

        protected override MNDeviceInformation MNDeviceInformation => PlatformCreator.GetDeviceInformation();

        public override void TraceToFile(MNLogLevel level, string message)
        {
            // A level outside these five writes nothing to the file but still reaches the
            // callback.
            switch (level)
            {
                case MNLogLevel.Critical:
                    _Logger.Fatal(message);
                    break;
                case MNLogLevel.Error:
                    _Logger.Error(message);
                    break;
                case MNLogLevel.Warning:
                    _Logger.Warn(message);
                    break;
                case MNLogLevel.Info:
                    _Logger.Info(message);
                    break;
                case MNLogLevel.Debug:
                    _Logger.Debug(message);
                    break;
                default:
                    break;
            }
            _DebugLogger?.Invoke(level, message);
        }

        /// <summary>
        /// Unknown levels map to Trace, the lowest NLog level.
        /// </summary>
        private static LogLevel ConvertToLogLevel(MNLogLevel mnLogLevel)
        {
            switch (mnLogLevel)
            {
                case MNLogLevel.Critical:
                    return NLog.LogLevel.Fatal;
                case MNLogLevel.Error:
                    return NLog.LogLevel.Error;
                case MNLogLevel.Warning:
                    return NLog.LogLevel.Warn;
                case MNLogLevel.Info:
                    return NLog.LogLevel.Info;
                case MNLogLevel.Debug:
                    return NLog.LogLevel.Debug;
                default:
                    return NLog.LogLevel.Trace;
            }
        }

        public override void ChangeLogLevel(MNLogLevel logLevel)
        {
            var nLogLevel = ConvertToLogLevel(logLevel);

            foreach (var loggingRule in LogManager.LogFactory.Configuration.LoggingRules)
            {
                // Disabling runs from Trace up to the chosen level and enabling from that level to
                // Fatal, so the chosen level ends up enabled. For Warning, Trace, Debug and Info
                // are off, while Warn, Error and Fatal are on.
                loggingRule.DisableLoggingForLevels(NLog.LogLevel.Trace, nLogLevel);
                loggingRule.EnableLoggingForLevels(nLogLevel, NLog.LogLevel.Fatal);
                foreach (var target in loggingRule.Targets)
                {
                    if (target is FileTarget target1)
                        target1.ArchiveAboveSize = (long)CalculateMaxFileSize(logLevel);
                }
            }
            // Loggers that already exist keep their old rules until ReconfigExistingLoggers
            // applies the change.
            NLog.LogManager.LogFactory.ReconfigExistingLoggers();
        }
    }
}

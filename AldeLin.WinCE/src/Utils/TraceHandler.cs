/*
 * Trace messages are written through log4net, configured from a log4net.config file beside the
 * executing assembly. The base class is also given a tick-based timestamp, the current thread ID
 * and device details. If the config file is absent, no logger is created and every TraceToFile
 * call returns at once.
 */
using System;
using System.IO;
using System.Reflection;
using System.Threading;

using log4net.Config;

namespace AldeLin.Utils
{
    class TraceHandler : TraceHandlerBase
    {

        private log4net.ILog _Logger;

        protected override bool IsTimeAddingNeeded
        {
            get { return true; }
        }

        protected override DateTime Now
        {
            // Masking the sign bit keeps the value non-negative after Environment.TickCount wraps,
            // because negative ticks would make the DateTime constructor throw. For example, 90000
            // ms yields a DateTime 1 min 30 s after DateTime.MinValue, so this is time since
            // system start rather than wall-clock time.
            get { return new DateTime(TimeSpan.FromMilliseconds((Environment.TickCount & 0x7fffffff)).Ticks); }
        }

        protected override int ThreadId
        {
            get { return Thread.CurrentThread.ManagedThreadId; }
        }

        protected override string Postfix
        {
            get { return string.Empty; }
        }

        protected override MNDeviceInformation MNDeviceInformation
        {
            // A new object is built on each read from four parts: the platform name and version
            // joined by a space, the device info, the client version and the device ID.
            get { return new MNDeviceInformation(MNPlatform.Inst.About.Platform + " " + MNPlatform.Inst.About.PlatformVersion, MNPlatform.Inst.About.DeviceInfo, MNPlatform.Inst.About.ClientVersion, MNPlatform.Inst.GetDeviceId()); }
        }

        public TraceHandler()
        {
            // The config path is built from the folder of the executing assembly's first module.
            string path = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetModules()[0].FullyQualifiedName), "log4net.config");
            if (File.Exists(path))
            {
                log4net.Config.XmlConfigurator.Configure(new FileInfo(path));
                this._Logger = log4net.LogManager.GetLogger("AldeLinTrace");    
            }
        }
     
        public override void TraceToFile(MNLogLevel level, string message)
        {
            if (_Logger == null)
                return;

            // Each level maps to the matching log4net method; any level not listed here is
            // silently dropped.
            switch(level)
            {
                case MNLogLevel.Critical:
                    _Logger.Fatal(message);
                    return;

                case MNLogLevel.Error:
                    _Logger.Error(message);
                    return;

                case MNLogLevel.Warning:
                    _Logger.Warn(message);
                    return;

                case MNLogLevel.Info:
                    _Logger.Info(message);
                    return;

                case MNLogLevel.Debug:
                    _Logger.Debug(message);
                    return;
            }
        }
    }
}

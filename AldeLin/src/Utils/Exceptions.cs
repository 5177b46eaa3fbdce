/*
 * Exception types for failures in state restoring, push notification setup, configuration, printer
 * connection, RFID scanner start-up and configuration download. Each one only sets its message:
 * from a localized string resource, a fixed English text, the caller's text or the base default.
 * The RFID one also keeps the inner exception.
 */
using AldeLin.Resources.Strings;
using System;
using System.Collections.Generic;
using System.Linq;
using AldeLin.Utils.Modal;

namespace AldeLin.Utils
{
    public class StateRestoringException : Exception
    {
        public StateRestoringException() : base()
        {
        }
    }
    
    public class NotificationHubRegisterException : Exception
    {
        /// <summary>
        /// The config names are joined with a comma and a space, so the names A and B give
        /// "...LoginConfiguration(s): A, B ", including the trailing space.
        /// </summary>
        public NotificationHubRegisterException(List<string> configNames)
            : base(string.Format("Failed to register push notification in LoginConfiguration(s): {0} ", string.Join(", ", configNames.ToArray())))
        { }
    }

    public class NotificationHubError : Exception
    {
        public NotificationHubError() : base("Failed to init push notification.")
        { }
    }

    public class ConfigurationException : Exception
    {
        public ConfigurationException(string message) 
            : base(
                string.Format("{0} Please run 'Validate Configuration' report for configuration errors!", message))
        { }
    }

    public class PrinterConnectionException : Exception
    {
        /// <summary>
        /// The localized no-connection text comes first, then a newline, then the caller's detail.
        /// </summary>
        public PrinterConnectionException(string message)
            : base(string.Format("{0}\n{1}", Strings.PRINT_NO_CONNECTION, message))
        { }
    }

    public class RFIDScannerInitializationException : Exception
    {
        public RFIDScannerInitializationException(Exception innerException)
            : base(Strings.ERROR_RFID_INITIALIZATION_FAILED, innerException)
        { }
    }

    public class ConfigurationDownloadFatalException : Exception
    {
        public ConfigurationDownloadFatalException() : base(Strings.ERROR_CONFIGURATION_MISMATCH)
        { }
    }
}

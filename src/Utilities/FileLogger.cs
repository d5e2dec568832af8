using System;

namespace MessengerNotification.Utilities
{
    /// <summary>
    /// Log entry point used by every handler in this view model.
    /// </summary>
    internal class FileLogger
    {
        public enum LogType
        { Info, Error };

        /// <summary>
        /// Error is the default level when the caller passes none.
        /// </summary>
        public static void logMessage(String pstrMessage, LogType logType = LogType.Error)
        {
        }
    }
}

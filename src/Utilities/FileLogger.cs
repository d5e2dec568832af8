using System;
using System.IO;

namespace MessengerNotification.Utilities
{
    /// <summary>
    /// Log entry point used by every handler in this view model.
    /// </summary>
    internal class FileLogger
    {
        private static readonly object _logLock = new object();

        public enum LogType
        { Info, Error };

        /// <summary>
        /// Error is the default level when the caller passes none. Appends one line to the log
        /// file in the picture cache's folder; it is called from many threads and catch blocks, so
        /// it never throws.
        /// </summary>
        public static void logMessage(String pstrMessage, LogType logType = LogType.Error)
        {
            try
            {
                lock (_logLock)
                {
                    string folder = Path.Combine(Path.GetTempPath(), "MessengerNotification");
                    Directory.CreateDirectory(folder);
                    File.AppendAllText(Path.Combine(folder, "MessengerNotification.log"),
                        DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " " + logType + " " + pstrMessage + Environment.NewLine);
                }
            }
            catch (Exception)
            {
            }
        }
    }
}

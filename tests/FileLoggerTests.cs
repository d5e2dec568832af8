/*
 * Checks that logging an Info message appends it, after a space and its type name, to the shared
 * log file under the temp folder.
 */
using System;
using System.IO;
using MessengerNotification.Utilities;
using Xunit;

namespace MessengerNotification.Tests
{
    public class FileLoggerTests
    {
        [Fact]
        public void MessageIsAppendedToTheLogFile()
        {
            // A fresh GUID makes the text unique, so a match in the shared log can only come from
            // this call.
            string text = "logged " + Guid.NewGuid();
            FileLogger.logMessage(text, FileLogger.LogType.Info);

            string log = File.ReadAllText(Path.Combine(Path.GetTempPath(), "MessengerNotification", "MessengerNotification.log"));
            Assert.Contains(" Info " + text, log);
        }
    }
}

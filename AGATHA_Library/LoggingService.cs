using System;
using System.Globalization;
using System.IO;

namespace AGATHA_Library
{
    /// <summary>
    /// The application log: the file <c>agatha.log</c> in the profile folder, one time-stamped
    /// entry per message or exception, appended.
    /// </summary>
    public class LoggingService : ILoggingService
    {
        private readonly string _logPath;

        /// <summary>
        /// Creates the log of the profile in the folder.
        /// </summary>
        public LoggingService(string profileFolder)
        {
            _logPath = Path.Combine(Directory.CreateDirectory(profileFolder).FullName, "agatha.log");
        }

        /// <summary>
        /// Logs a message.
        /// </summary>
        public void LogMessage(string message)
        {
            File.AppendAllText(_logPath, $"{DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture)} {message}{Environment.NewLine}");
        }

        /// <summary>
        /// Logs an exception, with its stack trace.
        /// </summary>
        public void LogException(Exception ex)
        {
            LogMessage(ex.ToString());
        }
    }
}

using System;

namespace AGATHA_Library
{
    /// <summary>
    /// The application log.
    /// </summary>
    public interface ILoggingService
    {
        /// <summary>
        /// Logs a message.
        /// </summary>
        void LogMessage(string message);

        /// <summary>
        /// Logs an exception.
        /// </summary>
        void LogException(Exception ex);
    }
}

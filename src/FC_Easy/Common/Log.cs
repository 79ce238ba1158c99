using System;
using System.Globalization;
using System.IO;

namespace FC_Easy.Common
{
    /// <summary>
    /// Appends time-stamped lines to a log file in the temp folder, where the browser data is kept
    /// as well.
    /// </summary>
    public static class Log
    {
        #region Methods

        /// <summary>
        /// Gets the log file path.
        /// </summary>
        private static string GetLogFile() => Path.Combine(Path.GetTempPath(), "SELSALIO Easy Guide2.log");

        /// <summary>
        /// Writes a message to the log.
        /// </summary>
        /// <param name="message">The message.</param>
        public static void ToLog(string message)
        {
            File.AppendAllText(GetLogFile(), DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture) + " " + message + Environment.NewLine);
        }

        /// <summary>
        /// Writes an exception to the log.
        /// </summary>
        /// <param name="exception">The exception.</param>
        public static void ToLog(Exception exception) => ToLog(exception.ToString());

        /// <summary>
        /// Writes an exception to the log with the message it occurred for.
        /// </summary>
        /// <param name="exception">The exception.</param>
        /// <param name="message">The message.</param>
        public static void ToLog(Exception exception, string message) => ToLog(message + " " + exception);

        #endregion
    }
}

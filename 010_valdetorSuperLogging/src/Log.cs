using Serilog;
using System;

namespace valdetor.SuperLogging
{
    /// <summary>
    /// Thin static wrapper over the global Serilog logger; it writes nothing useful until
    /// InitializeStandardLogging has set Serilog.Log.Logger.
    /// </summary>
    public class Log
    {
        /// <summary>
        /// Write a log message to the logging system with the log level Error.
        /// </summary>
        /// <param name="messageTemplate">Log message.</param>
        public static void Error(string messageTemplate)
        {
            // The text is passed as a Serilog message template, so any braces in it are read as
            // property placeholders.
            Serilog.Log.Error(messageTemplate);
        }

		/// <summary>
		/// Write a log message to the logging system with the log level Error.
		/// </summary>
		/// <param name="exception">The exception that need puting in the log</param>
		/// <param name="messageTemplate">Log message.</param>
		public static void Error(Exception exception, string messageTemplate)
        {
            // The exception is attached to the Error event, and the Serilog.Exceptions enricher
            // adds its detailed properties.
            Serilog.Log.Error(exception, messageTemplate);
            // The same message is written a second time at Information, so one call gives two
            // events whenever the minimum level is Information or lower.
            Serilog.Log.Information(messageTemplate);
        }

        /// <summary>
        /// Write a log message to the logging system with the log level Warning.
        /// </summary>
        /// <param name="messageTemplate">Log message.</param>
        public static void Warning(string messageTemplate)
        {
            Serilog.Log.Warning(messageTemplate);
        }

        /// <summary>
        /// Write a log message to the logging system with the log level Information.
        /// </summary>
        /// <param name="messageTemplate">Log message.</param>
        public static void Information(string messageTemplate)
        {
            Serilog.Log.Information(messageTemplate);
        }

        /// <summary>
        /// Write a log message to the logging system with the log Debug level.
        /// </summary>
        /// <param name="messageTemplate">Log message.</param>
        public static void Debug(string messageTemplate)
        {
            Serilog.Log.Debug(messageTemplate);
        }

        /// <summary>
        /// Should be called to terminate the logging system.  If the applications ends before this gets called
        /// that last set of log messages might not get properly logged.
        /// </summary>
        public static void CloseAndFlush()
        {
            // Flushes and disposes the file sink; events written after this call are not recorded.
            Serilog.Log.CloseAndFlush();
        }
    }
}

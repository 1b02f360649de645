using Serilog;
using Serilog.Core;
using Serilog.Exceptions;
using Serilog.Events;
using System.IO;
using System;

namespace valdetor.SuperLogging
{
	/// <summary>
	/// Configures the global Serilog logger and holds the level switch used later by SetLogLevel.
	/// </summary>
	public class ValdetorLogHelper
	{
		/// <summary>
		/// Number of daily files kept; change it before initializing, because it is read only when
		/// the logger is built.
		/// </summary>
		public static int RetainedFileCountLimit = 30;

		/// <summary>
		/// Initialize the logging system
		/// </summary>
		/// <param name="applicationName">A name used for the log file. One log file is created per day in the valdetor\{applicationName}\log folder under the common application data folder.  The log file is named log-{appName}.txt</param>
		/// <remarks>
		/// Should be called once before using the logging system but not more than once.
		/// </remarks>
		public static void InitializeStandardLogging(string applicationName)
		{
            InitializeStandardLogging(applicationName, applicationName, null);
        }

        /// <summary>
        /// directoryName picks the folder and applicationName the file name; a non-null
        /// specialLogDir replaces the computed folder completely.
        /// </summary>
        public static void InitializeStandardLogging(string directoryName, string applicationName, string specialLogDir = null)
		{

			var logDir = GetLogDir(directoryName);
            if (specialLogDir != null) {
                logDir = specialLogDir;
            }

            // CreateDirectory also creates missing parent folders under the common application
            // data path.
            if (!System.IO.Directory.Exists(logDir))
				System.IO.Directory.CreateDirectory(logDir);

			// A new switch on each call, so calling this again replaces both the logger and the
			// level that SetLogLevel adjusts.
			_levelSwitch = new LoggingLevelSwitch(LogEventLevel.Information);

			// The sinks accept every level, so only the switch decides what gets written. Files
			// roll daily and also when a file reaches 1 GiB (1024*1024*1024 bytes).
			var log = new Serilog.LoggerConfiguration()
							.MinimumLevel.ControlledBy(_levelSwitch)
							.Enrich.WithExceptionDetails()
							.WriteTo.Console()
							.WriteTo.File(Path.Combine(logDir, "log-" + applicationName + ".txt"),
                                outputTemplate: "{Timestamp:yyyy-MM-dd HH:mm:ss.fff zzz} [{Level:u3}] {Message:lj}{NewLine}{Exception}", 
                                fileSizeLimitBytes:1024*1024*1024,
                                retainedFileCountLimit: RetainedFileCountLimit, 
                                restrictedToMinimumLevel: LogEventLevel.Verbose,
                                rollingInterval: RollingInterval.Day)
							.CreateLogger();

			// Replaces the global logger; a logger set earlier is not flushed or disposed here.
			Serilog.Log.Logger = log;

			// Written at Information, so it appears under the default level.
			Log.Information(directoryName + "/" + applicationName + " - logging initialized");
		}

		/// <summary>
		/// Gets the directory the log files are written to
		/// </summary>
		/// <param name="directoryName"></param>
		/// <returns></returns>
		public static string GetLogDir(string directoryName)
		{
			// The folder path is built with backslashes, so it is laid out for Windows.
			return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
					$@"valdetor\{directoryName}\log");
		}

		/// <summary>
		/// Changes the minimum log level used by the logging system.
		/// </summary>
		/// <param name="level">The minimum logging level to log messages</param>
		/// <remarks>
		/// Log messages lower than the log level will be ignored.
		/// </remarks>
		public static void SetLogLevel(ValdetorLogLevel level)
		{
			// Before initialization there is no switch to change, so the call fails here.
			if (_levelSwitch == null)
				throw new Exception("Logging not initialized");

			// A value outside the enum matches no case and leaves the level unchanged.
			switch(level)
			{
				case ValdetorLogLevel.Verbose:
					_levelSwitch.MinimumLevel = LogEventLevel.Verbose;
					break;

				case ValdetorLogLevel.Debug:
					_levelSwitch.MinimumLevel = LogEventLevel.Debug;
					break;

				case ValdetorLogLevel.Information:
					_levelSwitch.MinimumLevel = LogEventLevel.Information;
					break;

				case ValdetorLogLevel.Warning:
					_levelSwitch.MinimumLevel = LogEventLevel.Warning;
					break;

				case ValdetorLogLevel.Error:
					_levelSwitch.MinimumLevel = LogEventLevel.Error;
					break;

				case ValdetorLogLevel.Fatal:
					_levelSwitch.MinimumLevel = LogEventLevel.Fatal;
					break;
			}
		}
		
		/// <summary>
		/// Null until InitializeStandardLogging runs.
		/// </summary>
		private static LoggingLevelSwitch _levelSwitch;
		
	}
}

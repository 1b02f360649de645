/*
 * Writes console messages gated by a static level: Verbose prints everything, Info suppresses
 * verbose messages, and Error output always prints.
 */
using System;
using System.Diagnostics;
using System.Reflection;

namespace valdetor.Engine.ScriptEngine
{
    public enum LoggingLevelEnum
    {
        /// <summary>
        /// The numbers rise with severity, but the checks below compare for equality, not order.
        /// </summary>
        Verbose = 1,
        Info = 2,
        Error = 3
    };

    public class Logging
    {
        public static LoggingLevelEnum Level { get; set; } = LoggingLevelEnum.Verbose;

        public static void LogVerbose(string logText)
        {
            if (Level == LoggingLevelEnum.Verbose)
            {
                Console.WriteLine(logText);
            }
        }

        public static void LogInfo(string logText)
        {
            if ((Level == LoggingLevelEnum.Verbose) ||
                (Level == LoggingLevelEnum.Info))
            {
                Console.WriteLine(logText);
            }
        }

        public static void LogError(string logText)
        {
            Console.WriteLine(logText);
        }

        public static void LogError(string message, Exception ex)
        {
            Console.WriteLine(message + " : " + ex.Message);
        }

        /// <summary>
        /// Goes through LogInfo, so method timings are hidden when Level is Error.
        /// </summary>
        public static void LogMethodTime(MethodBase methodBase, Stopwatch stopwatch, string message = null)
        {
            if (string.IsNullOrEmpty(message))
            {
                Logging.LogInfo($"{methodBase.Name} - {stopwatch.ElapsedMilliseconds} ms");
            }
            else
            {
                Logging.LogInfo($"{methodBase.Name} - {stopwatch.ElapsedMilliseconds} ms - {message}");
            }
        }
    }
}

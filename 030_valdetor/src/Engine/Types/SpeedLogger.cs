using System;

namespace valdetor.Engine.Types
{
    /// <summary>
    /// A generic speed logger to allow finding slow sections in the code or performance issues. The logger will log the time from the construction of
    /// the logger the total speed of the code, and the time when the speed logger was called. With this logger you can determine the total speed of the
    /// speed logger construction to last speed logger log, as well as the time between knowing which speed loggs took the most time.
    /// </summary>
    public class SpeedLogger
    {
        private readonly System.Diagnostics.Stopwatch _stopwatch;
        private System.TimeSpan _previousTime;

        /// <summary>
        /// Constructs a speed logger with a name for the logger to make it easy to identify the current speed logger.
        /// </summary>
        /// <param name="name">The name of the speed logger.</param>
        public SpeedLogger( string name )
        {
            Name = name;
            // The stopwatch starts at construction, so Total counts from when the logger was
            // created.
            _stopwatch = System.Diagnostics.Stopwatch.StartNew();
            _previousTime = TimeSpan.Zero;
        }

        /// <summary>
        /// The name of the speed logger to identify this logger.
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// Returns the text for the log line for the current time.
        /// </summary>
        public string GetLogText( string message )
        {
            // Reading Elapsed once keeps the delta and the stored previous time consistent; a
            // second read would drift between them.
            TimeSpan currentTime = _stopwatch.Elapsed;
            TimeSpan deltaTime = currentTime - _previousTime;
            // Each call measures from the previous call, so the first call measures from
            // construction because the previous time starts at zero.
            _previousTime = currentTime;
            // Duration is rounded to whole milliseconds, while Total is the truncated millisecond
            // count, so the two can differ by one.
            return $"{ Name} - { message } - Duration: { deltaTime.TotalMilliseconds:0} ms, Total: { _stopwatch.ElapsedMilliseconds} ms";
        }

        /// <summary>
        /// Returns the amount of total time this log has been running.
        /// </summary>
        public System.TimeSpan Elapsed { get { return _stopwatch.Elapsed; } }
    }
}

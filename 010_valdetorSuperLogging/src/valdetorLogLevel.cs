/*
 * Levels for ValdetorLogHelper.SetLogLevel, each mapped to the matching Serilog LogEventLevel.
 */
namespace valdetor.SuperLogging
{
	public enum ValdetorLogLevel
	{
		Verbose,
		Debug,
		Information,
		Warning,
		Error,
		Fatal
	}
}

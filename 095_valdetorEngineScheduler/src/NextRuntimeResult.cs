/*
 * Holds the current time and next run time, each in UTC and local time.
 */
namespace valdetor.Engine.Scheduler
{
	public class NextRuntimeResult
	{
		public DateTime CurrentTimeUtc { get; internal set; }

		public DateTime NextRunTimeUtc { get; set; }
		public DateTime CurrentTimeLocal { get; set; }

		public DateTime NextRunTimeLocal { get; set; }
	}
}

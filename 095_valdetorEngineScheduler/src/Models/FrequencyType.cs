/*
 * Lists schedule kinds with explicit numbers; no member has value 3.
 */
namespace valdetor.Engine.Scheduler.Models
{
	public enum FrequencyType
	{
		Unknown = 0,
		Hourly = 1,
		Daily = 2,
		Monthly = 4,
		Minutely = 5
	}
}

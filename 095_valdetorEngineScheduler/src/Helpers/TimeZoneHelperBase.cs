/*
 * Declares a class with no members, state or behavior.
 */
namespace valdetor.Engine.Scheduler.Helpers
{
	public class TimeZoneHelperBase
	{

	}
}

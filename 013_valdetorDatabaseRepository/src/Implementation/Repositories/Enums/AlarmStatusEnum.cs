/*
 * Alarm statuses stored as bytes; Cleared is set to 100, apart from the others.
 */
namespace valdetor.DatabaseRepository.Implementation.Repositories.Enums
{
	public enum AlarmStatusEnum : byte
	{
		Active = 1,
		Assigned = 2,
		Notified = 3,
		Reviewed = 4,
		Cleared = 100
	}
}

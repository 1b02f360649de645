/*
 * Alarm severity levels stored as bytes; the values start at one.
 */
namespace valdetor.DatabaseRepository.Implementation.Repositories.Enums
{
	public enum AlarmLevelEnum : byte
	{
		Normal = 1,
		Warning = 2,
		High = 3
	}
}

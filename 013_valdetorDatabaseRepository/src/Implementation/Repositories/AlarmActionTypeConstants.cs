/*
 * Holds the three ActionType strings that AlarmRepository writes into alarm action records.
 */
namespace valdetor.DatabaseRepository.Implementation.Repositories
{
	public class AlarmActionTypeConstants
	{
		public const string Created = "Created";

		public const string Cleared = "Cleared";

		public const string LevelChanged = "LevelChanged";

		public AlarmActionTypeConstants ()
		{
		}
	}
}

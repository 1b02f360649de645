/*
 * Standard Outcome strings that OutcomeSuccess, OutcomeError, OutcomeCancel and OutcomeNotSuccess
 * assign.
 */
namespace valdetor.SuperLogging
{
	public class ActionLogOutcomes
	{
		public const string Success = "Success";
		public const string Error = "Error";
		public const string Cancel = "Cancel";
		public const string NotSuccess = "NotSuccess";
	}
}

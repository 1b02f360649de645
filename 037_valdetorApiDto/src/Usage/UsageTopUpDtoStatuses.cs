/*
 * Top-up status values as lowercase snake_case string constants, so callers compare and send one
 * shared spelling instead of repeated literals.
 */
namespace valdetor.Api.Dto.Usage
{
	public static class UsageTopUpDtoStatuses
	{
		public const string Added = "added";
		public const string Declined = "declined";
		public const string PayOnStripePage = "pay_on_stripe_page";
		public const string Pending = "pending";
		public const string NotStarted = "not_started";
	}
}

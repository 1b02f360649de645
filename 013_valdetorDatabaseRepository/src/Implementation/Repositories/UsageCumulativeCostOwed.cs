using System;

namespace valdetor.DatabaseRepository.Implementation.Repositories
{
	/// <summary>
	/// One priced LLMCostEvents row for the cumulative-owed report, in
	/// tenant-scoped form with the cost event's stored charged figure.
	/// </summary>
	public sealed record UsageCumulativeCostOwed(
		Guid CostEventId,
		Guid TenantId,
		string TenantName,
		Guid? ProjectId,
		string ProjectName,
		string LicenseKey,
		Guid SessionId,
		DateTime RunStartedUtc,
		Guid? UserId,
		string ModelId,
		int? InputTokens,
		int? OutputTokens,
		int? CacheReadTokens,
		int? CacheWriteTokens,
		decimal PricedCostUsd,
		decimal ChargedCostUsd,
		string FeatureKind)
	{
		/// <summary>What is still owed: the priced cost less what was already charged.</summary>
		public decimal OwedUsd => PricedCostUsd - ChargedCostUsd;
	}
}

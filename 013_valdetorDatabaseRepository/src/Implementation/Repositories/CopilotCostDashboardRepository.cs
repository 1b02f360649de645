using System;

namespace valdetor.DatabaseRepository.Implementation.Repositories
{
	/// <summary>Totals for the selected window.</summary>
	public sealed record CostWindowTotal(int Runs, decimal CostUsd, long InputTokens, long OutputTokens, int TenantCount);

	/// <summary>Per-tenant cost rollup row.</summary>
	public sealed record CostByTenantRow(Guid TenantId, string TenantName, int Runs, decimal CostUsd, DateTime? FirstSeen);

	/// <summary>Per-model cost rollup row.</summary>
	public sealed record CostByModelRow(string ModelId, int Runs, long InputTokens, long OutputTokens, decimal CostUsd);
}

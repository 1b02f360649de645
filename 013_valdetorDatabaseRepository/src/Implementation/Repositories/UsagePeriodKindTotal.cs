namespace valdetor.DatabaseRepository.Implementation.Repositories
{
	/// <summary>
	/// One SQL-grouped aggregate row: a period bucket, a kind and the summed
	/// ChargedCostUsd. Used where a breakdown is worth grouping in the
	/// database.
	/// </summary>
	public sealed record UsagePeriodKindTotal(string Period, string Kind, decimal Amount);
}

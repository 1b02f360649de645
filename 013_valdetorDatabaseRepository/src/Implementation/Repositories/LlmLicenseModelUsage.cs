namespace valdetor.DatabaseRepository.Implementation.Repositories
{
	/// <summary>
	/// Usage total and request count for one valdetor model within a license.
	/// </summary>
	public sealed record LlmLicenseModelUsage(
		/// <summary>
		/// The valdetor model the usage belongs to.
		/// </summary>
		string ValdetorModel,
		/// <summary>
		/// Total usage for the model.
		/// </summary>
		decimal Usage,
		/// <summary>
		/// Number of LLM requests for the model.
		/// </summary>
		int Requests);

	/// <summary>
	/// Total amount for one LLM license, period, and kind.
	/// </summary>
	public sealed record LlmLicensePeriodKindTotal(
		/// <summary>
		/// License id that owns the line.
		/// </summary>
		string LicenseId,
		/// <summary>
		/// Period the charges belong to.
		/// </summary>
		string Period,
		/// <summary>
		/// Charge kind.
		/// </summary>
		string Kind,
		/// <summary>
		/// Total amount for the line.
		/// </summary>
		decimal Amount);

	/// <summary>
	/// Request count and cost for one LLM license.
	/// </summary>
	public sealed record LlmLicenseChargeSummary(
		/// <summary>
		/// License id the requests roll up to.
		/// </summary>
		string LicenseId,
		/// <summary>
		/// Number of requests for the license.
		/// </summary>
		int Requests,
		/// <summary>
		/// Total cost in USD.
		/// </summary>
		decimal CostUsd);

	/// <summary>
	/// One LLM request row: the entry plus its additional columns.
	/// </summary>
	public sealed record LlmLicenseEntryRow(
		/// <summary>
		/// The usage-entry row.
		/// </summary>
		Models.TblSaasLlmLicenseEntry Entry,
		/// <summary>
		/// The valdetor model of the request.
		/// </summary>
		string ValdetorModel,
		/// <summary>
		/// Provider model identifier.
		/// </summary>
		string ProviderModel,
		/// <summary>
		/// Input tokens, when recorded.
		/// </summary>
		int? InputTokens,
		/// <summary>
		/// Output tokens, when recorded.
		/// </summary>
		int? OutputTokens,
		/// <summary>
		/// Outcome of the request.
		/// </summary>
		string Outcome,
		/// <summary>
		/// Duration in milliseconds, when recorded.
		/// </summary>
		int? DurationMs,
		/// <summary>
		/// True when the token counts are an estimate.
		/// </summary>
		bool UsageEstimated);

	/// <summary>
	/// Cost figures for one LLM request row.
	/// </summary>
	public sealed record LlmLicenseRequestCostRow(
		/// <summary>
		/// License id the request belongs to.
		/// </summary>
		string LicenseId,
		/// <summary>
		/// Email of the license.
		/// </summary>
		string LicenseEmail,
		/// <summary>
		/// Provider model identifier.
		/// </summary>
		string ProviderModel,
		/// <summary>
		/// Estimated cost in USD, when known.
		/// </summary>
		decimal? EstimatedCostUsd,
		/// <summary>
		/// Recorded charge amount, when present.
		/// </summary>
		decimal? ChargeAmount);
}

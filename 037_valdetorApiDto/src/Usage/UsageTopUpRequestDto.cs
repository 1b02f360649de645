namespace valdetor.Api.Dto.Usage;

/// <summary>
/// Body for POST /api/usage/top-up. <see cref="ReturnBaseUrl"/> is required (the backoffice origin to return
/// to) and must be on the configured allowlist; the trusted-caller gateway and the per-tier amount range are
/// enforced on the same endpoint. Amount is a tier quick-pick whole number from 20 to 100 dollars; omit it to
/// reuse the tenant's saved token.
/// </summary>
public sealed record UsageTopUpRequestDto
{
	/// <summary>The user triggering the top-up, written onto the resulting entry's audit range. Omit on whole-tenant spend.</summary>
	public Guid? UserId { get; init; }

	/// <summary>The amount to charge in US dollars, a whole number between 20 and 100. Omit to reuse the saved token.</summary>
	public decimal? Amount { get; init; }

	/// <summary>
	/// The backoffice origin to return to after checkout. Required: the hosted page's return destination;
	/// the service appends /Usage_AddCredit/TopUpReturn. Must be on the configured return-base allowlist or
	/// the request is refused with 400.
	/// </summary>
	public string? ReturnBaseUrl { get; init; }

	/// <summary>An optional UI locale the hosted page renders in, for example en-AU.</summary>
	public string? Locale { get; init; }

	/// <summary>An optional receipt email address the hosted page pre-fills, when the caller knows the user's email.</summary>
	public string? CustomerEmail { get; init; }

	/// <summary>An optional descriptor shown on the receipt, for example valdetor cloud. Keep it short and license-level only.</summary>
	public string? AccountName { get; init; }
}

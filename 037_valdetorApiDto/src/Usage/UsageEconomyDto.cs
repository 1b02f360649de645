using System;

namespace valdetor.Api.Dto.Usage;

/// <summary>
/// Result of reporting a completed Stripe Checkout session back to valdetor.
/// </summary>
public sealed record UsageTopUpDto
{
    /// <summary>
    /// "completed" on this call (value was credited), or "failed" if the
    /// payment failed.
    /// </summary>
    public required string Status { get; init; }

    /// <summary>
    /// The credit ledger entry the reported movement produced; present only
    /// when <see cref="Status"/> is "completed".
    /// </summary>
    public Guid? EntryId { get; init; }

    /// <summary>
    /// The decline reason; present only when <see cref="Status"/> is "failed".
    /// </summary>
    public string? DeclineReason { get; init; }

    /// <summary>
    /// The user's resulting figures, read fresh; null only when the function
    /// was invoked without a user id.
    /// </summary>
    public UsageFiguresDto? Figures { get; init; }

    /// <summary>
    /// The payment row in valdetor, when the verdict is a payment the caller
    /// may watch; null when the session carried no payment intent.
    /// </summary>
    public Guid? PaymentId { get; init; }

    /// <summary>
    /// Where the user is headed after the checkout: the valdetor payment page
    /// carrying the payment id, a verbatim valdetor <c>PageUrl</c> for formats
    /// that announce one, or another already same-origin value. The caller
    /// navigates to it at the platform's seam.
    /// </summary>
    public string? StripePageUrl { get; init; }
}

/// <summary>
/// A request for a link into the hosted Stripe card management page.
/// </summary>
public sealed record UsageCardPortalRequestDto
{
    /// <summary>
    /// The user managing their card; null is a license-ownership defect to
    /// the server, refused as a <c>PaymentError</c> rather than defaulted.
    /// </summary>
    public Guid? UserId { get; init; }

    /// <summary>
    /// The site root, scheme and domain only (for example
    /// <c>http://localhost:8241</c>). The server appends its success and
    /// cancel paths itself: a full return URL would need a provisioned
    /// allow-list, so none is accepted.
    /// </summary>
    public string? ReturnBaseUrl { get; init; }

    /// <summary>
    /// UI locale code, silently discarded when unsupported.
    /// </summary>
    public string? Locale { get; init; }
}

/// <summary>
/// A request to register a card with Stripe (setup mode).
/// </summary>
public sealed record UsageAddCardRequestDto
{
    /// <summary>
    /// The licensed user; null is a defect (<c>PaymentError</c>).
    /// </summary>
    public Guid? UserId { get; init; }

    /// <summary>
    /// The site root; the server appends its success and cancel paths under
    /// it (see <see cref="UsageCardPortalRequestDto.ReturnBaseUrl"/>).
    /// </summary>
    public string? ReturnBaseUrl { get; init; }

    /// <summary>
    /// UI locale code, silently discarded when unsupported.
    /// </summary>
    public string? Locale { get; init; }

    /// <summary>
    /// Optional billing email for a customer being created in this call;
    /// ignored when the license already has a customer.
    /// </summary>
    public string? CustomerEmail { get; init; }

    /// <summary>
    /// Optional Stripe account; must already be an account of the tenant's
    /// valdetor Stripe settings, else a ValidationError. Null selects the
    /// first account configured in the tenant's valdetor Stripe settings.
    /// </summary>
    public string? AccountName { get; init; }
}

/// <summary>
/// A link into the Stripe-hosted card management portal.
/// </summary>
public sealed record UsageCardPortalDto
{
    /// <summary>
    /// The portal url, already same-origin; open it at the platform's seam.
    /// </summary>
    public required string Url { get; init; }
}

/// <summary>
/// A one-time charge outcome.
/// </summary>
public sealed record UsagePaymentDto
{
    /// <summary>
    /// Identifies the payment row in valdetor; the same id a checkout reports as
    /// UsageTopUpDto.PaymentId, so a caller can match the two.
    /// </summary>
    public required Guid PaymentId { get; init; }

    /// <summary>
    /// The verdict word: Succeeded, Failed, Pending, RequiresAction or
    /// Cancelled.
    /// </summary>
    public required string Status { get; init; }

    /// <summary>
    /// The charge in dollars, as distinct from Credits: the two are carried separately because the
    /// credit a charge grants need not equal what it costs.
    /// </summary>
    public required decimal Amount { get; init; }

    /// <summary>
    /// The store credit the charge is worth: what grants on success.
    /// </summary>
    public required decimal Credits { get; init; }

    /// <summary>
    /// The error code of a failed charge, when the processor reported one.
    /// </summary>
    public string? DeclineCode { get; init; }

    /// <summary>
    /// The failure's plain-language reason, when Status is Failed.
    /// </summary>
    public string? DeclineReason { get; init; }
}

/// <summary>
/// The inputs of an auto top-up save, present fields only.
/// </summary>
public sealed record UsageAutoTopUpRequestDto
{
    /// <summary>
    /// The user whose settings these are; null is a defect (PaymentError).
    /// </summary>
    public Guid? UserId { get; init; }

    /// <summary>
    /// Turns the rule on or off.
    /// </summary>
    public bool? Enabled { get; init; }

    /// <summary>
    /// The balance below which a charge fires; must be greater than zero
    /// when set.
    /// </summary>
    public decimal? Below { get; init; }

    /// <summary>
    /// The dollars a firing charges.
    /// </summary>
    public decimal? Amount { get; init; }
}

/// <summary>
/// The settings after a save, read back as saved.
/// </summary>
public sealed record UsageAutoTopUpSavedDto
{
    /// <summary>
    /// The rule as saved, the same shape as the figures' <c>AutoTopUp</c>.
    /// </summary>
    public required UsageAutoTopUpDto AutoTopUp { get; init; }

    /// <summary>
    /// The user's resulting figures, read fresh after the save.
    /// </summary>
    public required UsageFiguresDto Figures { get; init; }
}

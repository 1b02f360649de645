using System;
using valdetor.DatabaseRepository.Models;

namespace valdetor.DatabaseRepository.Implementation.Repositories
{
    public partial class LlmLicenseCreditRepository
    {
        /// <summary>
        /// Checks a licence ledger entry before it is written, by the rules of the usage ledger:
        /// known kind and origin, a charge carrying its cost, factor and cost event, a payment
        /// kind on top-ups and refunds only, a valid period and an amount whose sign follows the
        /// kind. A missing id or timestamp is filled in.
        /// </summary>
        private static void PrepareEntry(TblSaasLlmLicenseEntry entry)
        {
            if (string.IsNullOrWhiteSpace(entry.LicenseId)) throw new ArgumentException("A licence entry needs its licence id.", nameof(entry));
            if (!UsageEntryKinds.IsValid(entry.Kind)) throw new ArgumentException($"'{entry.Kind}' is not a usage entry kind.", nameof(entry));
            if (!UsageOrigins.IsValid(entry.Origin)) throw new ArgumentException($"'{entry.Origin}' is not a usage entry origin.", nameof(entry));
            if (entry.PaymentKind != null && !UsagePaymentKinds.IsValid(entry.PaymentKind))
            {
                throw new ArgumentException($"'{entry.PaymentKind}' is not a usage payment kind.", nameof(entry));
            }
            if (entry.Kind == "charge"
                && (entry.CostUsd == null || entry.Factor == null || entry.CostEventId == null))
            {
                throw new ArgumentException("A charge must carry its cost_usd, its factor and its cost_event_id.", nameof(entry));
            }
            var entersWallet = entry.Kind == "topup" || entry.Kind == "refund";
            if (entersWallet && entry.PaymentKind == null)
            {
                throw new ArgumentException($"A {entry.Kind} must record how it was paid (payment_kind).", nameof(entry));
            }
            if (!entersWallet && entry.PaymentKind != null)
            {
                throw new ArgumentException($"Only a top-up or a refund records a payment; this entry is '{entry.Kind}'.", nameof(entry));
            }
            UsagePeriod.ThrowIfInvalid(entry.Period);
            var signedRight = UsageEntryKinds.Subtracts(entry.Kind)
                ? entry.Amount <= decimal.Zero
                : entry.Amount >= decimal.Zero;
            if (!signedRight)
            {
                throw new ArgumentException($"A {entry.Kind} cannot have the amount {entry.Amount}: a charge or refund is zero or negative, a grant or top-up zero or positive.", nameof(entry));
            }
            entry.Note ??= string.Empty;
            if (entry.EntryId == Guid.Empty) entry.EntryId = Guid.NewGuid();
            if (entry.Ts == default) entry.Ts = DateTime.UtcNow;
        }
    }

    /// <summary>
    /// One unmetered LLM service request and what it cost, as LoadRequestCostWindowAsync reads it.
    /// </summary>
    public sealed record LlmServiceRequestCostRow
    {
        public string CallerKind { get; init; }
        public string Tool { get; init; }
        public string Source { get; init; }
        public string ClientVersion { get; init; }
        public string Outcome { get; init; }
        public string EstimateCode { get; init; }
        public string Budget { get; init; }
        public decimal? EstimatedCost { get; init; }
        public int? DurationMs { get; init; }
    }
}

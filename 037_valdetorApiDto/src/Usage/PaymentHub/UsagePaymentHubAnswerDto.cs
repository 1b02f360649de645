namespace valdetor.Api.Dto.Usage.PaymentHub
{
    /// <summary>
    /// What valdetor.api answers paymentHub, so a webhook Stripe retries after a missed answer does not
    /// mark the same event delivered twice. AlreadyDone tells paymentHub the idempotency key already
    /// existed, and can safely be answered as handled rather than left to retry.
    /// </summary>
    /// <param name="AlreadyDone">
    /// Whether the event had been recorded before this delivery arrived.
    /// </param>
    public sealed record UsagePaymentHubAnswerDto (bool AlreadyDone);
}

using System;

namespace valdetor.DatabaseRepository.Models;

/// <summary>
/// Signup WhiteLabel Stripe webhook event log - the idempotency ledger (the Stripe event id is the primary key), the backstop for a missed checkout.session.completed and the record of a charge dispute.
/// </summary>
public class TblSignupStripeEvent
{
    /// <summary>
    /// The Stripe event id, the idempotency key.
    /// </summary>
    public string EventId { get; set; } = null!;

    /// <summary>
    /// Stripe event type as received.
    /// </summary>
    public string EventType { get; set; } = null!;

    /// <summary>
    /// Which signup WhiteLabel application in the central database received the event, four letter key.
    /// </summary>
    public string Region { get; set; }

    /// <summary>
    /// ReceivedAt is always set; ProcessedAt stays null on failure, with the reason in LastError.
    /// </summary>
    public DateTime ReceivedAt { get; set; }

    /// <summary>
    /// Null until processing succeeds, so a redelivered event is processed again.
    /// </summary>
    public DateTime? ProcessedAt { get; set; }

    public string LastError { get; set; }
}

namespace valdetor.DatabaseRepository.Implementation.Repositories
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using Serilog;
    using Microsoft.EntityFrameworkCore;
    using valdetor.DatabaseRepository.Models;

    /// <summary>
    /// The usage ledger and the payments that buy its credits.
    /// </summary>
    /// <remarks>A write Entity Framework reports as failed may in fact have committed. Each caller
    /// therefore has a way to learn, by its own key, what actually happened, and must prefer
    /// that to deciding on the exception it received.</remarks>
    public partial class UsageRepository
    {
        /// <summary>
        /// Write a usage payment that has already been decided. This is the explicit-reference
        /// path — an admin refund, or any caller that resolved its own reference.
        /// </summary>
        /// <param name="payment">The payment to write; its <c>PaymentId</c> is supplied by the caller.</param>
        /// <returns>The payment as it holds in the database.</returns>
        public async Task<TblSaasUsagePayment> InsertPaymentAsync(TblSaasUsagePayment payment)
        {
            ArgumentNullException.ThrowIfNull(payment);
            PreparePayment(payment);

            Context.TblSaasUsagePayments.Add(payment);

            try
            {
                await Context.SaveChangesAsync();
            }
            catch (DbUpdateException exception) when (IsUniqueOrPrimaryKeyViolation(exception))
            {
                // The failed insert is still tracked as Added; detaching it keeps later saves on
                // this context from retrying it, and lets the fresh read below come from the
                // database instead of the tracked copy.
                Context.Entry(payment).State = EntityState.Detached;
                var existing = await GetPaymentAsync(payment.PaymentId);

                // The key is the same only when the same payment was written twice.
                if (existing == null || existing.TenantId != payment.TenantId)
                {
                    throw;
                }

                Log.Information(
                    "UsageRepository::InsertPaymentAsync payment {PaymentId} was already written by this call",
                    payment.PaymentId);
                // The stored row is returned instead of the caller's object, so the caller sees
                // what the database actually holds after a write that may have committed on an
                // earlier attempt.
                return existing;
            }
            finally
            {
                // This runs on success, on the duplicate path and on any other failure, so the
                // payment never stays tracked in the shared context after this call.
                Context.Entry(payment).State = EntityState.Detached;
            }

            LogPayment(nameof(InsertPaymentAsync), payment);
            return payment;
        }

        /// <summary>
        /// Claim the standing automatic payment, writing <paramref name="payment"/> unless one
        /// already stands. This is the automatic path.
        /// </summary>
        /// <param name="payment">
        /// An automatic payment, written only when no automatic payment stands.
        /// </param>
        /// <returns>The standing automatic payment, and whether <paramref name="payment"/> is it.</returns>
        /// <remarks>
        /// The standing payment is looked up before the write. A caller whose write loses the
        /// race on the unique index reads the payment that won instead.
        /// </remarks>
        public async Task<UsagePaymentClaim<TblSaasUsagePayment>> TryClaimAutoPaymentAsync(TblSaasUsagePayment payment)
        {
            ArgumentNullException.ThrowIfNull(payment);

            // Only automatic payments go through this path, since the standing-payment check looks
            // only at automatic pending rows.
            if (payment.Origin != "auto")
            {
                throw new ArgumentException(
                    $"Only an automatic payment is claimed; this one is '{payment.Origin}'.",
                    nameof(payment));
            }

            // This read alone cannot stop two callers from both passing it; the unique index
            // caught below is what keeps a second automatic payment out.
            var standing = await FindOpenAutoPaymentAsync(payment.TenantId);
            if (standing != null)
            {
                // A standing payment is reported, not replaced. Whether it is this caller's own
                // depends only on the payment ids matching.
                return new UsagePaymentClaim<TblSaasUsagePayment>(standing, IsOwn(standing, payment));
            }

            PreparePayment(payment);

            Context.TblSaasUsagePayments.Add(payment);

            try
            {
                await Context.SaveChangesAsync();
            }
            catch (DbUpdateException exception) when (IsUniqueOrPrimaryKeyViolation(exception))
            {
                // Another caller wrote the open automatic payment after this one looked.
                Context.Entry(payment).State = EntityState.Detached;
                // The row that won the unique index is read back without tracking. If none is
                // found, the violation came from something other than the standing automatic
                // payment, so it is rethrown.
                var winner = await FindOpenAutoPaymentAsync(payment.TenantId);
                if (winner == null)
                {
                    throw;
                }

                Log.Information(
                    "UsageRepository::TryClaimAutoPaymentAsync tenant={TenantId} already has the open automatic payment {PaymentId}",
                    payment.TenantId, winner.PaymentId);
                // IsOwn can still be true here when this same payment was written by an earlier
                // attempt whose save was reported as failed.
                return new UsagePaymentClaim<TblSaasUsagePayment>(winner, IsOwn(winner, payment));
            }
            finally
            {
                // The payment never stays tracked in the shared context after this call.
                Context.Entry(payment).State = EntityState.Detached;
            }

            LogPayment(nameof(TryClaimAutoPaymentAsync), payment);
            return new UsagePaymentClaim<TblSaasUsagePayment>(payment, true);
        }

        /// <summary>
        /// Read a usage payment by key, or null when it does not exist.
        /// </summary>
        public async Task<TblSaasUsagePayment> GetPaymentAsync(Guid paymentId)
        {
            return await Context.TblSaasUsagePayments
                .AsNoTracking()
                .FirstOrDefaultAsync(tbl_saas_usage_payment => tbl_saas_usage_payment.PaymentId == paymentId);
        }

        /// <summary>
        /// Find the usage payment a Stripe payment intent belongs to, or null when there is none.
        /// </summary>
        /// <remarks>Read without tracking, so it never replaces a row the context already tracks.</remarks>
        public async Task<TblSaasUsagePayment> FindPaymentByPaymentIntentAsync(string stripePaymentIntentId)
        {
            // A blank intent id throws instead of matching rows whose intent is not set.
            ArgumentException.ThrowIfNullOrWhiteSpace(stripePaymentIntentId);

            return await Context.TblSaasUsagePayments
                .AsNoTracking()
                .FirstOrDefaultAsync(tbl_saas_usage_payment => tbl_saas_usage_payment.StripePaymentIntentId == stripePaymentIntentId);
        }

        /// <summary>
        /// Find the standing automatic payment of a tenant — automatic and still pending — or
        /// null when there is none.
        /// </summary>
        public async Task<TblSaasUsagePayment> FindOpenAutoPaymentAsync(Guid tenantId)
        {
            return await Context.TblSaasUsagePayments
                .AsNoTracking()
                .FirstOrDefaultAsync(tbl_saas_usage_payment =>
                    tbl_saas_usage_payment.TenantId == tenantId
                    && tbl_saas_usage_payment.Origin == "auto"
                    && tbl_saas_usage_payment.Status == "pending");
        }

        /// <summary>
        /// Every usage payment a tenant has ever started, newest first — the failed and the
        /// cancelled as well, so the history shows the top-up that never went through.
        /// </summary>
        public async Task<List<TblSaasUsagePayment>> ListAllPaymentsAsync(Guid tenantId)
        {
            return await Context.TblSaasUsagePayments
                .AsNoTracking()
                .Where(tbl_saas_usage_payment => tbl_saas_usage_payment.TenantId == tenantId)
                .OrderByDescending(tbl_saas_usage_payment => tbl_saas_usage_payment.DateCreated)
                .ThenByDescending(tbl_saas_usage_payment => tbl_saas_usage_payment.PaymentId)
                .ToListAsync();
        }

        /// <summary>
        /// The tenant's most recent usage payments, newest first, at most <paramref name="take"/>.
        /// </summary>
        /// <exception cref="ArgumentOutOfRangeException">When <paramref name="take"/> is not positive.</exception>
        public async Task<List<TblSaasUsagePayment>> ListPaymentsAsync(Guid tenantId, int take)
        {
            // A zero or negative count throws instead of returning an empty list.
            ArgumentOutOfRangeException.ThrowIfNegativeOrZero(take);

            return await Context.TblSaasUsagePayments
                .AsNoTracking()
                .Where(tbl_saas_usage_payment => tbl_saas_usage_payment.TenantId == tenantId)
                .OrderByDescending(tbl_saas_usage_payment => tbl_saas_usage_payment.DateCreated)
                .ThenByDescending(tbl_saas_usage_payment => tbl_saas_usage_payment.PaymentId)
                .Take(take)
                .ToListAsync();
        }

        /// <summary>
        /// Record the Stripe ids against a payment.
        /// </summary>
        /// <param name="checkoutSessionId">The checkout session the payment was sent through.</param>
        /// <param name="paymentIntentId">The charge behind it, where the intent already exists.</param>
        /// <param name="invoiceId">The receipt behind it, where it already exists.</param>
        /// <exception cref="InvalidOperationException">When the payment does not exist.</exception>
        public async Task<TblSaasUsagePayment> SetPaymentStripeIdsAsync(Guid paymentId, string checkoutSessionId, string paymentIntentId, string invoiceId)
        {
            var payment = await GetPaymentForUpdateAsync(paymentId);
            ApplyStripeIds(payment, checkoutSessionId, paymentIntentId, invoiceId);
            return await SavePaymentAsync(nameof(SetPaymentStripeIdsAsync), payment);
        }

        /// <summary>
        /// Record a usage payment as paid, and link the top-up belonging to it.
        /// </summary>
        /// <param name="topupEntryId">
        /// The top-up ledger entry the payment wrote. It is verified, not merely stored: a
        /// foreign one — another tenant's, or any other kind of entry — is refused.
        /// </param>
        /// <exception cref="ArgumentException">When <paramref name="topupEntryId"/> is empty.</exception>
        /// <exception cref="InvalidOperationException">
        /// When the payment does not exist, or is not pending or failed, or the top-up is not its own.
        /// </exception>
        public async Task<TblSaasUsagePayment> MarkPaymentPaidAsync(Guid paymentId, Guid topupEntryId, string checkoutSessionId, string paymentIntentId, string invoiceId)
        {
            if (topupEntryId == Guid.Empty)
            {
                throw new ArgumentException("A paid payment names the top-up entry it wrote.", nameof(topupEntryId));
            }

            var payment = await GetPaymentForUpdateAsync(paymentId);

            // Failed is accepted as a source state so a payment that was first declined and then
            // succeeds on retry can still become paid. Paid itself is not accepted, so a second
            // paid event throws.
            ThrowUnlessStatus(paymentId, payment.Status, "paid", new[] { "pending", "failed" });
            // The ownership check runs before any field is changed, so a refused top-up leaves the
            // tracked payment unmodified.
            await ThrowUnlessOwnTopUpAsync(topupEntryId, payment.TenantId);

            ApplyStripeIds(payment, checkoutSessionId, paymentIntentId, invoiceId);

            payment.Status = "paid";
            payment.TopupEntryId = topupEntryId;
            // The decline details are cleared so a payment that failed and later succeeded does
            // not keep showing the old decline.
            payment.DeclineCode = null;
            payment.DeclineReason = null;

            return await SavePaymentAsync(nameof(MarkPaymentPaidAsync), payment);
        }

        /// <summary>
        /// Record a usage payment as failed — its card declined, or an automatic charge has run
        /// out of attempts. Nothing was credited, so nothing is cancelled.
        /// </summary>
        /// <exception cref="InvalidOperationException">When the payment does not exist, or is neither pending nor failed.</exception>
        public async Task<TblSaasUsagePayment> MarkPaymentFailedAsync(Guid paymentId, string declineCode, string declineReason)
        {
            var payment = await GetPaymentForUpdateAsync(paymentId);
            // Failed to failed is allowed so a repeated decline event overwrites the code and
            // reason instead of throwing.
            ThrowUnlessStatus(paymentId, payment.Status, "failed", new[] { "pending", "failed" });

            payment.Status = "failed";
            // Both texts are passed through Fit before storing, which keeps them within the stated
            // lengths; the code is capped at 100 and the reason at AccountChangeReasonLength.
            payment.DeclineCode = UsagePaymentLimits.Fit(declineCode, 100);
            payment.DeclineReason = UsagePaymentLimits.Fit(declineReason, AccountChangeReasonLength);

            return await SavePaymentAsync(nameof(MarkPaymentFailedAsync), payment);
        }

        /// <summary>
        /// Record a usage payment as refunded.
        /// </summary>
        /// <exception cref="InvalidOperationException">When the payment does not exist, or is not paid, disputed or refunded.</exception>
        public async Task<TblSaasUsagePayment> MarkPaymentRefundedAsync(Guid paymentId)
        {
            var payment = await GetPaymentForUpdateAsync(paymentId);
            // Refunded is accepted as a source so a retried refund event succeeds again. Disputed
            // is accepted too, so a refund can follow a chargeback.
            ThrowUnlessStatus(paymentId, payment.Status, "refunded", new[] { "paid", "disputed", "refunded" });

            payment.Status = "refunded";
            return await SavePaymentAsync(nameof(MarkPaymentRefundedAsync), payment);
        }

        /// <summary>
        /// Record a usage payment as disputed — chargeback funds withdrawn on its charge.
        /// </summary>
        /// <exception cref="InvalidOperationException">When the payment does not exist, or is not paid, refunded or disputed.</exception>
        public async Task<TblSaasUsagePayment> MarkPaymentDisputedAsync(Guid paymentId)
        {
            var payment = await GetPaymentForUpdateAsync(paymentId);
            // Refunded is accepted as a source, so a dispute opened after a refund is still
            // recorded.
            ThrowUnlessStatus(paymentId, payment.Status, "disputed", new[] { "paid", "refunded", "disputed" });

            payment.Status = "disputed";
            return await SavePaymentAsync(nameof(MarkPaymentDisputedAsync), payment);
        }

        /// <summary>
        /// Close the dispute on a usage payment that was won.
        /// </summary>
        /// <remarks>
        /// A payment that already stands paid or refunded is returned as it is. A disputed payment
        /// whose top-up already has a refund written against it stands refunded; any other
        /// disputed payment returns to paid.
        /// </remarks>
        /// <exception cref="InvalidOperationException">When the payment does not exist, or is not disputed, paid or refunded.</exception>
        public async Task<TblSaasUsagePayment> MarkPaymentDisputeWonAsync(Guid paymentId)
        {
            var payment = await GetPaymentForUpdateAsync(paymentId);

            // "paid" is passed only as the target named in the error message; the status actually
            // written below may be refunded.
            ThrowUnlessStatus(paymentId, payment.Status, "paid", new[] { "disputed", "paid", "refunded" });

            // Paid and refunded are accepted only so a repeated dispute-won event is a no-op. The
            // entity is detached because it was loaded with tracking, and nothing is saved or
            // logged.
            if (payment.Status != "disputed")
            {
                Context.Entry(payment).State = EntityState.Detached;
                return payment;
            }

            bool deniedByRefund = false;

            if (payment.TopupEntryId != null)
            {
                var topupEntryId = payment.TopupEntryId.Value;

                // Any refund entry triggered by this top-up counts, whatever its amount, so even a
                // partial refund leaves the payment refunded after a won dispute.
                deniedByRefund = await Context.TblSaasUsageEntries
                    .AsNoTracking()
                    .AnyAsync(tbl_saas_usage_entry =>
                        tbl_saas_usage_entry.Kind == "refund"
                        && tbl_saas_usage_entry.TriggeredByEntryId == topupEntryId);
            }

            // A refund already written against the top-up took the credits back.
            payment.Status = deniedByRefund ? "refunded" : "paid";

            return await SavePaymentAsync(nameof(MarkPaymentDisputeWonAsync), payment);
        }

        /// <summary>
        /// Record the tenant's Stripe customer on the tenant's usage account.
        /// </summary>
        /// <remarks>
        /// This does not touch the account's credit-change reasons — a customer is not a credit change.
        /// </remarks>
        /// <exception cref="InvalidOperationException">When the tenant's account does not exist.</exception>
        public async Task<TblSaasUsageAccount> SetStripeCustomerAsync(Guid tenantId, string stripeCustomerId, bool hasSavedCard)
        {
            ThrowIfInvalidStripeId(stripeCustomerId, 100, "stripeCustomerId");

            var account = await GetAccountForUpdateAsync(tenantId);
            // A null customer id keeps the one already stored, while the saved-card flag is
            // written either way.
            account.StripeCustomerId = stripeCustomerId ?? account.StripeCustomerId;
            account.HasSavedCard = hasSavedCard;
            account.DateModified = DateTime.UtcNow;

            // Only the customer fields and the modified date change here; the credit-change
            // reasons are left as they were.
            await Context.SaveChangesAsync();
            Context.Entry(account).State = EntityState.Detached;

            Log.Information(
                "UsageRepository::SetStripeCustomerAsync tenant={TenantId} customer={StripeCustomerId} savedCard={HasSavedCard}",
                tenantId, account.StripeCustomerId, hasSavedCard);

            return account;
        }

        /// <summary>
        /// Forget the tenant's Stripe customer — deleted by a tenant admin, or reported gone by
        /// Stripe. Automatic charging needs a saved card, so the tenant is back on manual top-ups.
        /// </summary>
        /// <exception cref="InvalidOperationException">When the tenant's account does not exist.</exception>
        public async Task<TblSaasUsageAccount> ClearStripeCustomerAsync(Guid tenantId)
        {
            var account = await GetAccountForUpdateAsync(tenantId);
            account.StripeCustomerId = null;
            account.HasSavedCard = false;
            account.DateModified = DateTime.UtcNow;

            await Context.SaveChangesAsync();
            Context.Entry(account).State = EntityState.Detached;

            Log.Information("UsageRepository::ClearStripeCustomerAsync tenant={TenantId}", tenantId);

            return account;
        }

        /// <summary>
        /// Stop the tenant's automatic charging, and leave an admin a reason the UI can show.
        /// </summary>
        /// <remarks>
        /// The reason and the moment are recorded together, apart from the account's
        /// credit-change reasons.
        /// </remarks>
        /// <exception cref="ArgumentException">When the reason is blank.</exception>
        /// <exception cref="InvalidOperationException">When the tenant's account does not exist.</exception>
        public async Task<TblSaasUsageAccount> SetAutoTopUpPauseAsync(Guid tenantId, string reason, DateTime utcNow)
        {
            ArgumentException.ThrowIfNullOrWhiteSpace(reason);

            var account = await GetAccountForUpdateAsync(tenantId);
            // The reason is trimmed before it is capped, so surrounding whitespace does not use up
            // the stored length.
            account.AutoTopupPausedReason = UsagePaymentLimits.Fit(reason.Trim(), AccountChangeReasonLength);
            // The pause time and the modified date both come from the caller's utcNow, so they
            // always match.
            account.AutoTopupPausedAt = utcNow;
            account.DateModified = utcNow;

            await Context.SaveChangesAsync();
            Context.Entry(account).State = EntityState.Detached;

            Log.Information(
                "UsageRepository::SetAutoTopUpPauseAsync tenant={TenantId} reason={Reason}",
                tenantId, account.AutoTopupPausedReason);

            return account;
        }

        /// <summary>
        /// Write the refund of a top-up, keyed by Stripe's own refund id so a retried webhook
        /// event cannot write it twice.
        /// </summary>
        /// <param name="refundEntryId">
        /// The entry's own key, assigned by the caller before it writes — which is what lets a
        /// retry ask "does the row carrying this id exist" instead of re-running its logic.
        /// </param>
        /// <param name="tenantId">The tenant the refund belongs to.</param>
        /// <param name="period">The usage period the entry counts in.</param>
        /// <param name="amount">The credits taken back — zero or negative.</param>
        /// <param name="stripeRefundId">Stripe's refund id, the one reference a refund carries.</param>
        /// <param name="topupEntryId">
        /// The top-up the refund returns. Verified rather than trusted: a foreign one is refused.
        /// </param>
        /// <param name="note">Free text.</param>
        /// <exception cref="ArgumentException">When <paramref name="refundEntryId"/> is empty, or the refund id is blank.</exception>
        /// <exception cref="ArgumentOutOfRangeException">When <paramref name="amount"/> is positive.</exception>
        /// <exception cref="InvalidOperationException">
        /// When <paramref name="topupEntryId"/> is not one of this tenant's top-ups.
        /// </exception>
        public async Task<UsageLedgerWrite<TblSaasUsageEntry>> InsertRefundEntryAsync(Guid refundEntryId, Guid tenantId, string period, decimal amount, string stripeRefundId, Guid topupEntryId, string note)
        {
            if (refundEntryId == Guid.Empty)
            {
                throw new ArgumentException("A refund entry's id is chosen by the caller, so a retry can recognise its own row.", nameof(refundEntryId));
            }

            ThrowIfInvalidStripeId(stripeRefundId, 200, "stripeRefundId");
            ArgumentException.ThrowIfNullOrWhiteSpace(stripeRefundId);

            // Zero is allowed; only a positive amount, which would add credits, is refused.
            if (amount > 0)
            {
                throw new ArgumentOutOfRangeException(nameof(amount), amount, "A refund takes credits back: its amount is zero or negative.");
            }

            // This runs before the duplicate lookup, so a refund naming a foreign top-up is
            // refused even when its Stripe id was already written.
            await ThrowUnlessOwnTopUpAsync(topupEntryId, tenantId);

            // The refund is looked up by Stripe's refund id before writing, so a retried event
            // returns the existing row. The flag is true only when that row carries this caller's
            // own entry id.
            var existing = await FindStripeEntryAsync(stripeRefundId, "refund");
            if (existing != null)
            {
                // A row written under the same refund id with a different entry id belongs to
                // another writer, so the caller is told it did not write it.
                return new UsageLedgerWrite<TblSaasUsageEntry>(existing, existing.EntryId == refundEntryId);
            }

            var refund = new TblSaasUsageEntry
            {
                EntryId = refundEntryId,
                TenantId = tenantId,
                Kind = "refund",
                Period = period,
                Amount = amount,
                Origin = "system",
                PaymentKind = "stripe",
                PaymentReference = stripeRefundId,
                TriggeredByEntryId = topupEntryId,
                Note = note,
            };
            PrepareEntry(refund);

            Context.TblSaasUsageEntries.Add(refund);

            try
            {
                await Context.SaveChangesAsync();
            }
            catch (DbUpdateException exception) when (IsUniqueOrPrimaryKeyViolation(exception))
            {
                Context.Entry(refund).State = EntityState.Detached;
                // The losing write reads back the row that won, by the same Stripe refund id and
                // kind. If none is found, the violation had another cause and is rethrown.
                var winner = await FindStripeEntryAsync(stripeRefundId, "refund");
                if (winner == null)
                {
                    throw;
                }

                return new UsageLedgerWrite<TblSaasUsageEntry>(winner, winner.EntryId == refundEntryId);
            }
            finally
            {
                // The refund entry never stays tracked in the shared context after this call.
                Context.Entry(refund).State = EntityState.Detached;
            }

            LogEntry(nameof(InsertRefundEntryAsync), refund);
            return new UsageLedgerWrite<TblSaasUsageEntry>(refund, true);
        }

        /// <summary>
        /// Find the top-up ledger entry a Stripe reference was written under. Null when there is none.
        /// </summary>
        public async Task<TblSaasUsageEntry> FindTopUpByPaymentReferenceAsync(string paymentReference)
        {
            // A blank reference throws before any query runs.
            ArgumentException.ThrowIfNullOrWhiteSpace(paymentReference);
            return await FindStripeEntryAsync(paymentReference, "topup");
        }

        /// <summary>
        /// Read a ledger entry by key, or null when it does not exist.
        /// </summary>
        public async Task<TblSaasUsageEntry> GetEntryAsync(Guid entryId)
        {
            return await Context.TblSaasUsageEntries
                .AsNoTracking()
                .FirstOrDefaultAsync(tbl_saas_usage_entry => tbl_saas_usage_entry.EntryId == entryId);
        }

        /// <summary>
        /// Every refund entry returned against a top-up, oldest first. More than one is possible:
        /// Stripe allows partial refunds, so their sum is the total withdrawn.
        /// </summary>
        public async Task<List<TblSaasUsageEntry>> ListRefundsOfTopUpAsync(Guid topupEntryId)
        {
            return await Context.TblSaasUsageEntries
                .AsNoTracking()
                .Where(tbl_saas_usage_entry =>
                    tbl_saas_usage_entry.Kind == "refund"
                    && tbl_saas_usage_entry.TriggeredByEntryId == topupEntryId)
                .OrderBy(tbl_saas_usage_entry => tbl_saas_usage_entry.Ts)
                .ToListAsync();
        }

        /// <summary>
        /// The Stripe entry of one kind that a reference already wrote, or null when there is none.
        /// </summary>
        private async Task<TblSaasUsageEntry> FindStripeEntryAsync(string paymentReference, string kind)
        {
            return await Context.TblSaasUsageEntries
                .AsNoTracking()
                .FirstOrDefaultAsync(tbl_saas_usage_entry =>
                    tbl_saas_usage_entry.PaymentReference == paymentReference
                    && tbl_saas_usage_entry.PaymentKind == "stripe"
                    && tbl_saas_usage_entry.Kind == kind);
        }

        /// <summary>
        /// Refuse a top-up that is not this tenant's — a payment's link to its entry is checked
        /// here rather than trusted, because the entry and the payment are written apart.
        /// </summary>
        private async Task ThrowUnlessOwnTopUpAsync(Guid topupEntryId, Guid tenantId)
        {
            // A missing entry throws too, so a payment can never be linked to an entry id that
            // does not exist.
            var topup = await Context.TblSaasUsageEntries
                .AsNoTracking()
                .FirstOrDefaultAsync(tbl_saas_usage_entry => tbl_saas_usage_entry.EntryId == topupEntryId)
                ?? throw new InvalidOperationException($"Usage entry {topupEntryId} does not exist.");

            // The entry must both belong to this tenant and be of kind topup. A refund or other
            // entry of the same tenant is refused as well.
            if (topup.TenantId != tenantId || topup.Kind != "topup")
            {
                throw new InvalidOperationException(
                    $"Usage entry {topupEntryId} is a '{topup.Kind}' of tenant {topup.TenantId}, not a top-up of tenant {tenantId}.");
            }
        }

        /// <summary>
        /// Whether a claim made the standing payment itself rather than finding another's.
        /// A payment with an empty id is never the standing one.
        /// </summary>
        private static bool IsOwn(TblSaasUsagePayment standing, TblSaasUsagePayment payment)
        {
            // Without the empty-id check, two payments both left at Guid.Empty would compare
            // equal, and a caller would wrongly be told it owns the standing payment.
            return payment.PaymentId != Guid.Empty && standing.PaymentId == payment.PaymentId;
        }

        /// <summary>
        /// Read a usage payment for writing, failing with a clear error when it does not exist.
        /// </summary>
        private async Task<TblSaasUsagePayment> GetPaymentForUpdateAsync(Guid paymentId)
        {
            // The read is tracked on purpose, so the caller's field changes are saved by
            // SaveChangesAsync in SavePaymentAsync.
            return await Context.TblSaasUsagePayments
                .FirstOrDefaultAsync(tbl_saas_usage_payment => tbl_saas_usage_payment.PaymentId == paymentId)
                ?? throw new InvalidOperationException($"Usage payment {paymentId} does not exist.");
        }

        /// <summary>
        /// Read an account for writing, failing with a clear error when it does not exist.
        /// </summary>
        private async Task<TblSaasUsageAccount> GetAccountForUpdateAsync(Guid tenantId)
        {
            // The read is tracked so the account changes made by callers are saved; each caller
            // detaches the account after its save.
            return await Context.TblSaasUsageAccounts
                .FirstOrDefaultAsync(tbl_saas_usage_account => tbl_saas_usage_account.TenantId == tenantId)
                ?? throw new InvalidOperationException($"Tenant {tenantId} has no usage account.");
        }

        /// <summary>
        /// Save and detach a transition, and leave the audit trail of it — the one every transition
        /// ends with once the write has been decided on.
        /// </summary>
        private async Task<TblSaasUsagePayment> SavePaymentAsync(string method, TblSaasUsagePayment payment)
        {
            // The update time is set on every transition, including the no-change repeats that are
            // accepted as their own source state.
            payment.DateUpdated = DateTime.UtcNow;

            try
            {
                await Context.SaveChangesAsync();
            }
            finally
            {
                // The entity is detached even when the save throws, so a failed transition does
                // not stay pending in the context and get saved by a later, unrelated call.
                Context.Entry(payment).State = EntityState.Detached;
            }

            // Logging happens only after a successful save, so the audit trail never records a
            // transition that threw.
            LogPayment(method, payment);
            return payment;
        }
    }
}

/*
 * Checks and stamps usage payments before they are written, changes a tenant's monthly allowance
 * with an audit row, and lists an account's history. PreparePayment relies on
 * ThrowIfInvalidNewPayment and ThrowIfInvalidStripeId, then assigns an id and timestamps.
 * ApplyStripeIds reuses the same Stripe id check for later updates. ChangeAllowanceAsync does its
 * read, update and insert inside RunSerializedForTenantAsync and saves the allowance and its
 * change row in one SaveChangesAsync call. The two list methods read without tracking, newest
 * first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using valdetor.DatabaseRepository.Models;
using Serilog;

namespace valdetor.DatabaseRepository.Implementation.Repositories
{
	public partial class UsageRepository
	{
		/// <summary>
		/// Checks a new payment, gives it an id if it has none and stamps its dates.
		/// </summary>
		private static void PreparePayment(TblSaasUsagePayment payment)
		{
			// The tenant check runs before any other check, so a payment with no tenant fails here
			// whatever its other fields hold.
			if (payment.TenantId == Guid.Empty)
				throw new ArgumentException("A payment belongs to a tenant.", nameof(payment));
			ThrowIfInvalidNewPayment(payment.Origin, payment.Status, payment.Amount, payment.Credits,
				payment.Currency, payment.TopupEntryId);
			// Only the 'auto' origin is barred from having a user; a 'manual' payment passes with
			// or without one.
			if (payment.Origin == "auto" && payment.UserId.HasValue)
				throw new ArgumentException("An automatic payment is started by nobody: it has no user.", nameof(payment));
			// A null id passes. Only a non-null id that is blank or longer than 200 characters is
			// rejected.
			ThrowIfInvalidStripeId(payment.StripeCheckoutSessionId, 200, nameof(payment));
			ThrowIfInvalidStripeId(payment.StripePaymentIntentId, 200, nameof(payment));
			ThrowIfInvalidStripeId(payment.StripeInvoiceId, 200, nameof(payment));
			// An id the caller already set is kept; only Guid.Empty is replaced.
			if (payment.PaymentId == Guid.Empty)
				payment.PaymentId = Guid.NewGuid();
			// One captured value makes DateCreated and DateUpdated exactly equal on a new payment.
			var now = DateTime.UtcNow;
			payment.DateCreated = now;
			payment.DateUpdated = now;
		}

		/// <summary>
		/// Sets the Stripe ids that are given; an id passed as null leaves the current one.
		/// </summary>
		private static void ApplyStripeIds(TblSaasUsagePayment payment, string checkoutSessionId,
			string paymentIntentId, string invoiceId)
		{
			// All three ids are checked before any is assigned, so a bad id leaves the payment
			// unchanged.
			ThrowIfInvalidStripeId(checkoutSessionId, 200, nameof(checkoutSessionId));
			ThrowIfInvalidStripeId(paymentIntentId, 200, nameof(paymentIntentId));
			ThrowIfInvalidStripeId(invoiceId, 200, nameof(invoiceId));
			// Null keeps the stored id. An empty string is rejected above, so this method cannot
			// clear an id.
			payment.StripeCheckoutSessionId = checkoutSessionId ?? payment.StripeCheckoutSessionId;
			payment.StripePaymentIntentId = paymentIntentId ?? payment.StripePaymentIntentId;
			payment.StripeInvoiceId = invoiceId ?? payment.StripeInvoiceId;
		}

		internal static void ThrowIfInvalidNewPayment(string origin, string status, decimal amount,
			decimal credits, string currency, Guid? topupEntryId)
		{
			if (!UsagePaymentOrigins.IsValid(origin))
				throw new ArgumentException($"A payment is 'manual' or 'auto', not '{origin}'.", nameof(origin));
			// The comparison is exact, so 'Pending' is rejected.
			if (status != "pending")
				throw new ArgumentException($"A payment is written 'pending', not '{status}'.", nameof(status));
			// Both values must be above zero; the error names amount even when only credits is
			// wrong.
			if (amount <= 0 || credits <= 0)
				throw new ArgumentException($"A payment is for more than nothing: amount {amount}, credits {credits}.", nameof(amount));
			// Only the length is checked, so 'usd' passes as well as 'USD'.
			if (currency == null || currency.Length != 3)
				throw new ArgumentException("'" + currency + "' is not a three-letter currency code.", nameof(currency));
			if (topupEntryId.HasValue)
				throw new ArgumentException("A pending payment has written no top-up yet.", nameof(topupEntryId));
		}

		internal static void ThrowUnlessStatus(Guid paymentId, string current, string to, params string[] from)
		{
			// The from list holds the allowed current statuses, compared case-sensitively. For
			// example, current 'paid' with from = {'pending'} throws. An empty list throws for
			// every status.
			if (!from.Contains(current, StringComparer.Ordinal))
				throw new InvalidOperationException($"Payment {paymentId} is '{current}'; it cannot become '{to}'.");
		}

		internal static void ThrowIfInvalidStripeId(string stripeId, int maxLength, string parameterName)
		{
			// For example, null passes, while '' or '   ' throws, and so does a 201-character id
			// with maxLength 200.
			if (stripeId != null && (string.IsNullOrWhiteSpace(stripeId) || stripeId.Length > maxLength))
				throw new ArgumentException($"'{stripeId}' is not a Stripe id of at most {maxLength} characters.", parameterName);
		}

		private static void LogPayment(string method, TblSaasUsagePayment payment)
		{
			Log.Information(
				"UsageRepository::{Method} tenant={TenantId} payment={PaymentId} origin={Origin} status={Status} amount={Amount} currency={Currency} credits={Credits} topup={TopupEntryId} intent={PaymentIntentId}",
				method, payment.TenantId, payment.PaymentId, payment.Origin, payment.Status, payment.Amount,
				payment.Currency, payment.Credits, payment.TopupEntryId, payment.StripePaymentIntentId);
		}

		/// <summary>
		/// Changes the tenant's monthly allowance and records the change with its
		/// reason and the staff member who made it. Returns the allowance before the change.
		/// </summary>
		public async Task<decimal> ChangeAllowanceAsync(Guid tenantId, decimal monthlyAllowance,
			string reason, string staffEmail, Guid staffUserId, DateTime atUtc)
		{
			// These argument checks run before the serialized block is entered.
			ArgumentException.ThrowIfNullOrWhiteSpace(reason);
			ArgumentException.ThrowIfNullOrWhiteSpace(staffEmail);
			if (monthlyAllowance < 0)
				throw new ArgumentOutOfRangeException(nameof(monthlyAllowance), monthlyAllowance, "A monthly allowance is 0 or more.");
			var trimmedReason = reason.Trim();
			// The length limit applies to the trimmed reason, so surrounding spaces do not count
			// against it.
			if (trimmedReason.Length > AccountChangeReasonLength)
				throw new ArgumentException($"The reason has at most {AccountChangeReasonLength} characters.", nameof(reason));

			var before = await RunSerializedForTenantAsync(tenantId, async () =>
			{
				var account = await Context.TblSaasUsageAccounts
					.FirstOrDefaultAsync(tbl_saas_usage_account => tbl_saas_usage_account.TenantId == tenantId)
					?? throw new InvalidOperationException(
						$"Tenant {tenantId} has no usage account to change.");
				// The old value is read before it is overwritten. It is used for the change row
				// and as the return value.
				var oldAllowance = account.MonthlyAllowance;
				account.MonthlyAllowance = monthlyAllowance;
				account.ModifiedBy = staffUserId;
				account.DateModified = atUtc;
				// This runs after the fields are set but before saving, so if it throws,
				// SaveChangesAsync is not reached.
				ThrowIfInvalidAccount(account);

				Context.TblSaasUsageAccountChanges.Add(new TblSaasUsageAccountChange
				{
					ChangeId = Guid.NewGuid(),
					TenantId = tenantId,
					Kind = AccountChangeAllowance,
					OldValue = oldAllowance,
					NewValue = monthlyAllowance,
					Reason = trimmedReason,
					ChangedBy = staffEmail.Trim(),
					ChangedAt = atUtc,
				});
				// A single save writes both the updated account and the new change row.
				await Context.SaveChangesAsync();
				// Detaches the entities just saved, so later queries on this context load rows
				// again instead of reusing these instances.
				Context.ChangeTracker.Clear();
				return oldAllowance;
			});

			// The log line runs only after the serialized block has returned, so a failed change
			// is not logged here.
			Log.Information(
				"UsageRepository::ChangeAllowanceAsync tenant={TenantId} allowance {Before} -> {After} by {StaffEmail}: {Reason}",
				tenantId, before, monthlyAllowance, staffEmail, trimmedReason);
			return before;
		}

		/// <summary>
		/// The account's changes, newest first.
		/// </summary>
		public async Task<List<TblSaasUsageAccountChange>> ListAccountChangesAsync(Guid tenantId)
		{
			return await Context.TblSaasUsageAccountChanges.AsNoTracking()
				.Where(tbl_saas_usage_account_change => tbl_saas_usage_account_change.TenantId == tenantId)
				.OrderByDescending(tbl_saas_usage_account_change => tbl_saas_usage_account_change.ChangedAt)
				.ToListAsync();
		}

		/// <summary>
		/// The account's entries other than charges, newest first.
		/// </summary>
		public async Task<List<TblSaasUsageEntry>> ListNonChargeEntriesAsync(Guid tenantId)
		{
			// Equal timestamps are ordered by EntryId, which keeps the list order the same from
			// one call to the next.
			return await Context.TblSaasUsageEntries.AsNoTracking()
				.Where(tbl_saas_usage_entry => tbl_saas_usage_entry.TenantId == tenantId
					&& tbl_saas_usage_entry.Kind != "charge")
				.OrderByDescending(tbl_saas_usage_entry => tbl_saas_usage_entry.Ts)
				.ThenBy(tbl_saas_usage_entry => tbl_saas_usage_entry.EntryId)
				.ToListAsync();
		}
	}
}

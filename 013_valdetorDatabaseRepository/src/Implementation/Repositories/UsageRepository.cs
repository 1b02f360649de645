using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Threading.Tasks;
using valdetor.DatabaseRepository.Models;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using Microsoft.EntityFrameworkCore.Storage;
using Serilog;

namespace valdetor.DatabaseRepository.Implementation.Repositories
{
	/// <summary>
	/// Usage counting: the per-tenant account, the ledger (grants, charges and the other entry kinds, insert-only) and the cost events a
	/// charge is computed from.
	/// </summary>
	public partial class UsageRepository
	{
		/// <summary>
		/// The context is shared by every method. Each write detaches what it added, so the tracker
		/// is not left holding those rows between calls.
		/// </summary>
		protected readonly ValdetorContext Context;

		// Error numbers for a unique violation, the one failure the grant insert expects. SQL Server's 2601 and 2627
		// are duplicate key and unique constraint. SQLite's SQLITE_CONSTRAINT is 19, its extended
		// SQLITE_CONSTRAINT_UNIQUE is 2067 and SQLITE_CONSTRAINT_PRIMARYKEY is 1555.
		private const int SqlServerDuplicateKeyRow = 2601;
		private const int SqlServerUniqueConstraint = 2627;
		private const int SqliteConstraint = 19;
		private const int SqliteConstraintUnique = 2067;
		private const int SqliteConstraintPrimaryKey = 1555;

		private const int NotificationErrorMaxLength = 2000;

		/// <summary>The longest a spool row's last error may be.</summary>
		public const int SpoolLastErrorMaxLength = 2000;

		/// <summary>The account change that sets the allowance.</summary>
		public const string AccountChangeAllowance = "allowance";

		/// <summary>The longest an account change's reason may be.</summary>
		public const int AccountChangeReasonLength = 400;

		/// <summary>
		/// Constructs the repository.
		/// </summary>
		/// <param name="context">The usage context. Required.</param>
		public UsageRepository(ValdetorContext context)
		{
			ArgumentNullException.ThrowIfNull(context, nameof(context));

			Context = context;
		}

		#region accounts

		/// <summary>
		/// The tenant's account row, or null if it has none yet. AsNoTracking, so a caller that changes the balance cannot save the row back.
		/// </summary>
		/// <param name="tenantId">The tenant.</param>
		/// <returns>The account or null.</returns>
		public async Task<TblSaasUsageAccount> GetAccountAsync(Guid tenantId)
		{
			return await Context.TblSaasUsageAccounts
				.AsNoTracking()
				.FirstOrDefaultAsync(tbl_saas_usage_account => tbl_saas_usage_account.TenantId == tenantId);
		}

		/// <summary>
		/// Inserts the tenant's account. DateCreated and DateModified are filled here, and ModifiedBy defaults to CreatedBy.
		/// </summary>
		/// <param name="account">The account to insert, fully filled for the tier's defaults.</param>
		/// <returns>The inserted account.</returns>
		/// <exception cref="DbUpdateException">When the write fails, for example when the tenant already has an account.</exception>
		public async Task<TblSaasUsageAccount> InsertAccountAsync(TblSaasUsageAccount account)
		{
			ArgumentNullException.ThrowIfNull(account, nameof(account));
			ThrowIfInvalidAccount(account);

			var now = DateTime.UtcNow;

			account.DateCreated = now;
			account.DateModified = now;
			// ModifiedBy is only filled when the caller left it null.
			account.ModifiedBy ??= account.CreatedBy;

			// The tenant row is added in the same save when the tenant has none yet.
			EntityEntry tenantEntry = null;
			if (!await Context.TblSaasUsageTenants.AnyAsync(tbl_saas_usage_tenant => tbl_saas_usage_tenant.TenantId == account.TenantId))
			{
				// The tenant row and the account are written in the same save, so neither is
				// stored without the other.
				tenantEntry = Context.TblSaasUsageTenants.Add(UsageTenantRegistry.HomeRow(account.TenantId, now));
			}
			Context.TblSaasUsageAccounts.Add(account);
			try
			{
				await Context.SaveChangesAsync();
			}
			finally
			{
				// Detaching returns an untracked row, so later changes the caller makes to it are not
				// picked up by another save on this shared context.
				Context.Entry(account).State = EntityState.Detached;
				if (tenantEntry != null)
				{
					tenantEntry.State = EntityState.Detached;
				}
			}

			Log.Information("UsageRepository::InsertAccountAsync tenant={TenantId} allowance={MonthlyAllowance} currency={Currency} autoTopup={AutoTopupEnabled} below={AutoTopupBelow} amount={AutoTopupAmount} by={CreatedBy}",
				account.TenantId, account.MonthlyAllowance, account.Currency, account.AutoTopupEnabled, account.AutoTopupBelow,
				account.AutoTopupAmount, account.CreatedBy);

			return account;
		}

		/// <summary>
		/// Updates the account's editable fields for the tenant the account carries, never the audit columns (DateCreated, CreatedBy) and
		/// never the tenant id.
		/// </summary>
		/// <param name="account">The account, carrying its TenantId and the new fields.</param>
		/// <returns>The updated account.</returns>
		/// <exception cref="InvalidOperationException">When the tenant has no account to change.</exception>
		public async Task<TblSaasUsageAccount> UpdateAccountAsync(TblSaasUsageAccount account)
		{
			ArgumentNullException.ThrowIfNull(account, nameof(account));
			ThrowIfInvalidAccount(account);

			// This read is tracked on purpose: the field assignments below are what SaveChanges
			// writes.
			var existing = await Context.TblSaasUsageAccounts
				.FirstOrDefaultAsync(tbl_saas_usage_account => tbl_saas_usage_account.TenantId == account.TenantId);

			if (existing == null)
			{
				// Nothing is created here. A tenant without an account has to go through
				// InsertAccountAsync.
				throw new InvalidOperationException($"Tenant {account.TenantId} has no usage account to update.");
			}

			// Only these fields and the modified stamp are copied. TenantId, CreatedBy and
			// DateCreated on the stored row stay as they were.
			existing.MonthlyAllowance = account.MonthlyAllowance;
			existing.Currency = account.Currency;
			existing.AutoTopupEnabled = account.AutoTopupEnabled;
			existing.AutoTopupBelow = account.AutoTopupBelow;
			existing.AutoTopupAmount = account.AutoTopupAmount;
			existing.StopLimitUsd = account.StopLimitUsd;
			existing.ModifiedBy = account.ModifiedBy;
			existing.DateModified = DateTime.UtcNow;

			await Context.SaveChangesAsync();

			// The row is detached after the save, as in the insert, so the returned object is not
			// tracked.
			Context.Entry(existing).State = EntityState.Detached;

			Log.Information("UsageRepository::UpdateAccountAsync tenant={TenantId} allowance={MonthlyAllowance} currency={Currency} autoTopup={AutoTopupEnabled} below={AutoTopupBelow} amount={AutoTopupAmount} by={ModifiedBy}",
				existing.TenantId, existing.MonthlyAllowance, existing.Currency, existing.AutoTopupEnabled, existing.AutoTopupBelow,
				existing.AutoTopupAmount, existing.ModifiedBy);

			return existing;
		}

		#endregion

		#region ledger writes

		/// <summary>
		/// Writes one ledger entry for the tenant the entry carries. Insert-only.
		///
		/// Grants are not written here: a monthly grant goes through InsertGrantAsync, which keeps it to one per tenant per month.
		/// </summary>
		/// <param name="entry">The entry. Kind, TenantId and Period must be set.</param>
		/// <returns>The inserted entry.</returns>
		/// <exception cref="ArgumentException">When the entry is a grant.</exception>
		public async Task<TblSaasUsageEntry> InsertEntryAsync(TblSaasUsageEntry entry)
		{
			ArgumentNullException.ThrowIfNull(entry, nameof(entry));

			// Blocking grants here keeps them to the one-per-month path in InsertGrantAsync.
			if (entry.Kind == "grant")
			{
				throw new ArgumentException("A monthly grant is written with InsertGrantAsync, which keeps it to one per tenant per month.", nameof(entry));
			}

			PrepareEntry(entry);

			Context.TblSaasUsageEntries.Add(entry);
			try
			{
				await Context.SaveChangesAsync();
			}
			finally
			{
				Context.Entry(entry).State = EntityState.Detached;
			}
			LogEntry("InsertEntryAsync", entry);

			return entry;
		}

		/// <summary>
		/// Writes the tenant's monthly grant for a period, or returns the one already there. A repeated call (a worker that came back, two
		/// writers racing at the month close) changes nothing and returns the recorded entry. The existence check keeps the common case a
		/// single query, the unique violation catches the race the check cannot.
		/// </summary>
		/// <param name="tenantId">The tenant.</param>
		/// <param name="period">The period, YYYY-MM.</param>
		/// <param name="amount">The allowance the tenant has, in the tenant's currency.</param>
		/// <returns>The grant for the period, inserted or already there.</returns>
		/// <exception cref="DbUpdateException">When the write fails for another reason than a concurrent grant.</exception>
		public async Task<TblSaasUsageEntry> InsertGrantAsync(Guid tenantId, string period, decimal amount)
		{
			UsagePeriod.ThrowIfInvalid(period);

			// This read keeps the common repeat call to one query with no insert attempt.
			var existing = await GetGrantAsync(tenantId, period);

			if (existing != null)
			{
				return existing;
			}

			var grant = new TblSaasUsageEntry
			{
				TenantId = tenantId,
				Kind = "grant",
				Period = period,
				Amount = amount,
				Origin = "system"
			};
			PrepareEntry(grant);

			Context.TblSaasUsageEntries.Add(grant);

			try
			{
				await Context.SaveChangesAsync();
			}
			catch (DbUpdateException exception) when (IsUniqueViolation(exception))
			{
				// Another writer granted between the read and the insert. Detach the attempt and return theirs; if even that is
				// missing the violation was something else and must not be swallowed.
				Context.Entry(grant).State = EntityState.Detached;

				// This is a fresh untracked read, so it sees the other writer's committed row and
				// not the detached attempt.
				var racingGrant = await GetGrantAsync(tenantId, period);

				if (racingGrant == null)
				{
					// The bare throw rethrows the original DbUpdateException with its stack trace
					// intact.
					throw;
				}

				Log.Information("UsageRepository::InsertGrantAsync tenant={TenantId} period={Period} already granted by a concurrent writer (entry {EntryId})",
					tenantId, period, racingGrant.EntryId);

				return racingGrant;
			}
			finally
			{
				Context.Entry(grant).State = EntityState.Detached;
			}

			LogEntry("InsertGrantAsync", grant);

			return grant;
		}

		/// <summary>
		/// Writes a charge and the cost event it is computed from, together in one save. The charge takes the tenant from the event, and the
		/// user too when the charge names none.
		/// </summary>
		/// <param name="costEvent">The metered work. EventId is filled here when it is empty.</param>
		/// <param name="charge">The charge, a ledger row with Kind "charge".</param>
		/// <returns>The written charge.</returns>
		/// <exception cref="ArgumentException">When the charge is not Kind "charge", or the cost event names no tenant.</exception>
		public async Task<TblSaasUsageEntry> InsertCostEventAndChargeAsync(TblCentralCostEvent costEvent, TblSaasUsageEntry charge)
		{
			ArgumentNullException.ThrowIfNull(costEvent, nameof(costEvent));
			ArgumentNullException.ThrowIfNull(charge, nameof(charge));

			if (charge.Kind != "charge")
			{
				throw new ArgumentException($"Only a charge is written with its cost event; this entry is '{charge.Kind}'.", nameof(charge));
			}

			// The id is minted before the save so the charge can point at the event in the same
			// save.
			if (costEvent.EventId == Guid.Empty)
			{
				costEvent.EventId = Guid.NewGuid();
			}

			// This must come after the id is minted; otherwise the charge would reference
			// Guid.Empty.
			charge.CostEventId = costEvent.EventId;
			// The throw happens before either row is added, so a tenant-less event leaves nothing
			// tracked in the context.
			charge.TenantId = costEvent.TenantId ?? throw new ArgumentException("A charge is written against a tenant; this cost event has none.", nameof(costEvent));
			// A user id already set on the charge wins over the event's user.
			charge.UserId ??= costEvent.UserId;

			PrepareEntry(charge);

			// Both rows go into one SaveChanges, so they are written together or not at all.
			Context.TblCentralCostEvents.Add(costEvent);
			Context.TblSaasUsageEntries.Add(charge);

			try
			{
				await Context.SaveChangesAsync();
			}
			finally
			{
				// Detach both, whether the write went through or not: a refused charge left tracked would tell the next save to
				// write the rejected row again.
				Context.Entry(costEvent).State = EntityState.Detached;
				Context.Entry(charge).State = EntityState.Detached;
			}

			LogEntry("InsertCostEventAndChargeAsync", charge);

			return charge;
		}

		/// <summary>
		/// Writes one cost event: metered work, with no charge. InsertCostEventAndChargeAsync is the charged pair, this the uncharged one.
		/// </summary>
		/// <param name="costEvent">The metered work.</param>
		/// <returns>The event id, minted here when the caller passed an event without one.</returns>
		public async Task<Guid> InsertCostEventAsync(TblCentralCostEvent costEvent)
		{
			ArgumentNullException.ThrowIfNull(costEvent, nameof(costEvent));

			// The id is minted here so the caller can be handed an id even when it passed none.
			if (costEvent.EventId == Guid.Empty)
			{
				costEvent.EventId = Guid.NewGuid();
			}

			Context.TblCentralCostEvents.Add(costEvent);

			try
			{
				await Context.SaveChangesAsync();
			}
			finally
			{
				// The event is detached even when the save fails, so a rejected row is not retried
				// by a later save on this context.
				Context.Entry(costEvent).State = EntityState.Detached;
			}

			Log.Information("UsageRepository::InsertCostEventAsync tenant={TenantId} event={EventId} caller={CallerKind} model={ModelId} directCostUsd={DirectCostUsd}",
				costEvent.TenantId, costEvent.EventId, costEvent.CallerKind, costEvent.ModelId, costEvent.DirectCostUsd);

			return costEvent.EventId;
		}

		#endregion

		#region reads

		/// <summary>
		/// The tenant's grant for a period, or null if it has not been granted. AsNoTracking.
		/// </summary>
		/// <param name="tenantId">The tenant.</param>
		/// <param name="period">The period, YYYY-MM.</param>
		/// <returns>The grant or null.</returns>
		public async Task<TblSaasUsageEntry> GetGrantAsync(Guid tenantId, string period)
		{
			UsagePeriod.ThrowIfInvalid(period);

			return await Context.TblSaasUsageEntries
				.AsNoTracking()
				.FirstOrDefaultAsync(tbl_saas_usage_entry => tbl_saas_usage_entry.TenantId == tenantId
					&& tbl_saas_usage_entry.Period == period
					&& tbl_saas_usage_entry.Kind == "grant");
		}

		/// <summary>
		/// The tenant's earliest charge for the work a run reference names within a feature, or null. AsNoTracking.
		/// </summary>
		/// <param name="tenantId">The tenant.</param>
		/// <param name="featureKind">The feature whose ledger is consulted.</param>
		/// <param name="runReference">The work, namespaced by the reference it is measured against.</param>
		/// <returns>The charge, or null if the run has not been charged.</returns>
		/// <exception cref="ArgumentException">When the feature or the work identifier is missing.</exception>
		public async Task<TblSaasUsageEntry> FindChargeAsync(Guid tenantId, string featureKind, string runReference)
		{
			ArgumentException.ThrowIfNullOrEmpty(featureKind, nameof(featureKind));
			ArgumentException.ThrowIfNullOrEmpty(runReference, nameof(runReference));

			return await Context.TblSaasUsageEntries
				.AsNoTracking()
				.Where(tbl_saas_usage_entry => tbl_saas_usage_entry.TenantId == tenantId
					&& tbl_saas_usage_entry.FeatureKind == featureKind
					&& tbl_saas_usage_entry.RunReference == runReference
					&& tbl_saas_usage_entry.Kind == "charge")
				.OrderBy(tbl_saas_usage_entry => tbl_saas_usage_entry.Ts)
				.ThenBy(tbl_saas_usage_entry => tbl_saas_usage_entry.EntryId)
				.FirstOrDefaultAsync();
		}

		/// <summary>
		/// The tenant's ledger rows for a period, oldest first.
		/// </summary>
		/// <param name="tenantId">The tenant.</param>
		/// <param name="period">The period, YYYY-MM.</param>
		/// <returns>The rows, oldest first, empty when the period has no rows.</returns>
		public async Task<List<TblSaasUsageEntry>> ListEntriesForPeriodAsync(Guid tenantId, string period)
		{
			UsagePeriod.ThrowIfInvalid(period);

			return await Context.TblSaasUsageEntries
				.AsNoTracking()
				.Where(tbl_saas_usage_entry => tbl_saas_usage_entry.TenantId == tenantId
					&& tbl_saas_usage_entry.Period == period)
				.OrderBy(tbl_saas_usage_entry => tbl_saas_usage_entry.Ts)
				.ThenBy(tbl_saas_usage_entry => tbl_saas_usage_entry.EntryId)
				.ToListAsync();
		}

		/// <summary>
		/// The LLM request cost events of the period that ran on the tenant's own provider, oldest first. Events whose caller kind ends in
		/// "-unverified" are left out.
		/// </summary>
		/// <param name="tenantId">The tenant.</param>
		/// <param name="period">The period, YYYY-MM.</param>
		/// <returns>The runs, oldest first, empty when the period had none.</returns>
		public async Task<List<UsageOwnProviderRun>> ListOwnProviderRunsForPeriodAsync(Guid tenantId, string period)
		{
			// The bounds are used as a half-open range: an event stamped exactly at toUtc belongs
			// to the next period.
			var (fromUtc, toUtc) = UsagePeriod.BoundsUtc(period);

			return await Context.TblCentralCostEvents
				.AsNoTracking()
				.Where(tbl_central_cost_event => tbl_central_cost_event.TenantId == tenantId
					&& tbl_central_cost_event.OnTenantsOwnProvider
					&& tbl_central_cost_event.Kind == "llm_request"
					&& (tbl_central_cost_event.CallerKind == null
						|| !tbl_central_cost_event.CallerKind.EndsWith("-unverified"))
					&& tbl_central_cost_event.Ts >= fromUtc
					&& tbl_central_cost_event.Ts < toUtc)
				.OrderBy(tbl_central_cost_event => tbl_central_cost_event.Ts)
				.ThenBy(tbl_central_cost_event => tbl_central_cost_event.EventId)
				.Select(tbl_central_cost_event => new UsageOwnProviderRun(
					tbl_central_cost_event.Ts,
					tbl_central_cost_event.FeatureKind,
					tbl_central_cost_event.ModelId,
					(tbl_central_cost_event.InputTokens ?? 0) + (long)(tbl_central_cost_event.CacheReadTokens ?? 0) + (tbl_central_cost_event.CacheWriteTokens ?? 0),
					tbl_central_cost_event.OutputTokens ?? 0))
				.ToListAsync();
		}

		/// <summary>
		/// The tenant's signed amounts for the period, summed per kind. AsNoTracking.
		/// </summary>
		/// <param name="tenantId">The tenant.</param>
		/// <param name="period">The period, YYYY-MM.</param>
		/// <returns>One row per kind present in the period.</returns>
		public async Task<List<UsagePeriodKindTotal>> SumByKindForPeriodAsync(Guid tenantId, string period)
		{
			UsagePeriod.ThrowIfInvalid(period);

			var inPeriod = Context.TblSaasUsageEntries
				.AsNoTracking()
				.Where(tbl_saas_usage_entry => tbl_saas_usage_entry.TenantId == tenantId && tbl_saas_usage_entry.Period == period);

			// Both period sums share one grouping, so current and earlier totals are built the
			// same way.
			return await SumByPeriodAndKindAsync(inPeriod);
		}

		/// <summary>
		/// The tenant's kind sums over every period strictly earlier than the given one.
		/// </summary>
		/// <param name="tenantId">The tenant.</param>
		/// <param name="period">The period, YYYY-MM.</param>
		/// <returns>One row per kind present in an earlier period.</returns>
		public async Task<List<UsagePeriodKindTotal>> SumByKindForEarlierPeriodsAsync(Guid tenantId, string period)
		{
			UsagePeriod.ThrowIfInvalid(period);

			var inEarlierPeriods = Context.TblSaasUsageEntries
				.AsNoTracking()
				.Where(tbl_saas_usage_entry => tbl_saas_usage_entry.TenantId == tenantId && string.Compare(tbl_saas_usage_entry.Period, period) < 0);

			return await SumByPeriodAndKindAsync(inEarlierPeriods);
		}

		/// <summary>
		/// The earliest cost event a run reference names within a feature, or null.
		/// </summary>
		/// <param name="tenantId">The tenant.</param>
		/// <param name="featureKind">The feature.</param>
		/// <param name="runReference">The namespaced work identifier.</param>
		/// <returns>The event id, or null.</returns>
		/// <exception cref="ArgumentException">When the feature or the work identifier is missing.</exception>
		public async Task<Guid?> FindRunCostEventIdAsync(Guid tenantId, string featureKind, string runReference)
		{
			ArgumentException.ThrowIfNullOrEmpty(featureKind, nameof(featureKind));
			ArgumentException.ThrowIfNullOrEmpty(runReference, nameof(runReference));

			return await Context.TblCentralCostEvents
				.AsNoTracking()
				.Where(tbl_central_cost_event => tbl_central_cost_event.TenantId == tenantId
					&& tbl_central_cost_event.FeatureKind == featureKind
					&& tbl_central_cost_event.RunReference == runReference)
				.OrderBy(tbl_central_cost_event => tbl_central_cost_event.Ts)
				.ThenBy(tbl_central_cost_event => tbl_central_cost_event.EventId)
				.Select(tbl_central_cost_event => (Guid?)tbl_central_cost_event.EventId)
				.FirstOrDefaultAsync();
		}

		/// <summary>
		/// The tenant a cost event belongs to.
		/// </summary>
		/// <param name="costEventId">The event id.</param>
		/// <returns>The tenant, or null if the event does not exist.</returns>
		public async Task<Guid?> GetCostEventTenantIdAsync(Guid costEventId)
		{
			return await Context.TblCentralCostEvents
				.AsNoTracking()
				.Where(tbl_central_cost_event => tbl_central_cost_event.EventId == costEventId)
				.Select(tbl_central_cost_event => (Guid?)tbl_central_cost_event.TenantId)
				.FirstOrDefaultAsync();
		}

		/// <summary>
		/// The estimated cost of one cost event in USD, read through the priced cost event view, or null when the event is not there.
		/// </summary>
		/// <param name="costEventId">The event id.</param>
		/// <returns>The estimated cost in USD.</returns>
		public async Task<decimal?> GetPricedCostUsdAsync(Guid costEventId)
		{
			return await Context.VwCentralCostEventPriceds
				.AsNoTracking()
				.Where(vw_central_cost_event_priced => vw_central_cost_event_priced.EventId == costEventId)
				.Select(vw_central_cost_event_priced => (decimal?)vw_central_cost_event_priced.EstimatedCostUsd)
				.FirstOrDefaultAsync();
		}

		/// <summary>
		/// Returns the cost event's priced cost with the event row locked for the rest of the transaction, for the cost path to decide
		/// against. On SQL Server the row is read with UPDLOCK, HOLDLOCK first. Must run inside RunSerializedForTenantAsync.
		/// </summary>
		/// <param name="costEventId">The event id.</param>
		/// <returns>The estimated cost in USD, or null when the event does not exist.</returns>
		/// <exception cref="InvalidOperationException">When no transaction is open.</exception>
		public async Task<decimal?> LockAndReadPricedCostUsdAsync(Guid costEventId)
		{
			// Without an open transaction the lock would be released as soon as the statement
			// finished, so nothing would be held while the charge is decided.
			if (Context.Database.CurrentTransaction == null)
			{
				throw new InvalidOperationException(
					"LockAndReadPricedCostUsdAsync holds the cost event for a charge; call it inside RunSerializedForTenantAsync.");
			}

			if (Microsoft.EntityFrameworkCore.SqlServerDatabaseFacadeExtensions.IsSqlServer(Context.Database))
			{
				// UPDLOCK with HOLDLOCK keeps the row locked until the open transaction ends, so a
				// second caller deciding on the same event waits instead of reading the same cost.
				// On other providers no statement is sent and the read below runs without an
				// explicit row lock.
				await Microsoft.EntityFrameworkCore.RelationalDatabaseFacadeExtensions.ExecuteSqlInterpolatedAsync(Context.Database,
					$"SELECT event_id FROM tbl_central_cost_event WITH (UPDLOCK, HOLDLOCK) WHERE event_id = {costEventId}");
			}

			// The cost is read through the priced view after the lock is taken, so it is read
			// while the event row is held.
			return await GetPricedCostUsdAsync(costEventId);
		}
		#endregion
	}
}

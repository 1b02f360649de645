/*
 * Keeps a per-license credit ledger through one shared EF Core context. It holds four kinds of
 * rows: account rows (allowance, stop limit, auto top-up and Stripe settings), entry rows (grant,
 * topup, charge and refund, each tagged with a period), payment rows that move between statuses,
 * and allowance change rows. After a successful save each write detaches its row or clears the
 * tracker, so the next call on the same context starts without leftover tracked state. The
 * account, grant, payment, auto-payment claim and refund inserts catch a key violation, re-read
 * the row that won and return it, and rethrow when no matching row is found.
 * RunSerializedForLicenseAsync runs a caller's work in a retried transaction that, on SQL Server,
 * first locks the license's account row; the read methods aggregate entry amounts and costs by
 * period, kind, model or license.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Storage;
using Serilog;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using valdetor.DatabaseRepository.Models;

namespace valdetor.DatabaseRepository.Implementation.Repositories
{
    /// <summary>
    /// The license credit ledger: the license accounts, their entries
    /// (grants, top-ups, charges, refunds), allowance changes and payments.
    /// </summary>
    public partial class LlmLicenseCreditRepository
    {
        /// <summary>
        /// The single context behind every method. The write methods share it, so leaving an entity
        /// tracked after one call would be saved again by the next SaveChangesAsync. That is why
        /// each write detaches its row once saved.
        /// </summary>
        protected readonly ValdetorContext Context;

        /// <summary>
        /// The two license kinds an account accepts.
        /// </summary>
        public const string KindDesktop = "desktop";
        /// <summary>
        /// ThrowIfInvalidAccount accepts only this value or KindDesktop as an account's
        /// LicenseKind. It compares with ordinary string equality, so "Desktop" or "on-premise" is
        /// rejected.
        /// </summary>
        public const string KindOnPremise = "on_premise";

        /// <summary>
        /// The kind of the change row written when an account's monthly
        /// allowance changes.
        /// </summary>
        public const string ChangeAllowance = "allowance";

        /// <summary>
        /// Takes the context from its caller. The repository never disposes it, so its lifetime
        /// belongs to whoever created it.
        /// </summary>
        public LlmLicenseCreditRepository(ValdetorContext context)
        {
            ArgumentNullException.ThrowIfNull(context);

            Context = context;
        }

        /// <summary>
        /// Gets a license's credit account, or null when the license has none.
        /// </summary>
        public async Task<TblSaasLlmLicenseAccount> GetAccountAsync(string licenseId)
        {
            // A null, empty or whitespace-only id throws before any query runs.
            ArgumentException.ThrowIfNullOrWhiteSpace(licenseId);

            // The row is read without tracking. Editing the returned object and then saving
            // through this context writes nothing; the write methods load their own tracked rows
            // instead.
            return await Context.TblSaasLlmLicenseAccounts.AsNoTracking()
                .FirstOrDefaultAsync(tbl_saas_llm_license_account => tbl_saas_llm_license_account.LicenseId == licenseId);
        }

        /// <summary>
        /// Inserts a new license account and returns the stored row. When a
        /// concurrent caller created the same license's account first, that
        /// account is returned.
        /// </summary>
        public async Task<TblSaasLlmLicenseAccount> InsertAccountAsync(TblSaasLlmLicenseAccount account)
        {
            ArgumentNullException.ThrowIfNull(account);
            // Runs all the account rules (kind, currency length, non-negative allowance, stop
            // limit above zero when set, top-up threshold and amount) before anything is stamped
            // or added.
            ThrowIfInvalidAccount(account);

            // One timestamp feeds both columns, so a new account's created and modified times are
            // exactly equal.
            DateTime now = DateTime.UtcNow;
            account.DateCreated = now;
            account.DateModified = now;

            // Only this row is added, so the save below writes just this account.
            Context.TblSaasLlmLicenseAccounts.Add(account);
            try
            {
                await Context.SaveChangesAsync();
            }
            catch (DbUpdateException exception) when (UsageRepository.IsUniqueOrPrimaryKeyViolation(exception))
            {
                // Another caller created this license's account first; the
                // existing account is the one both asked for.
                Context.Entry(account).State = EntityState.Detached;

                // The caller's row was detached first so that this untracked re-read cannot
                // collide with it in the tracker. The lookup is by LicenseId, so it finds the
                // account a concurrent insert stored for the same license.
                TblSaasLlmLicenseAccount existing = await GetAccountAsync(account.LicenseId);

                // A key violation with no account for this license means some other unique key
                // clashed. Returning null there would hide the failure, so the original exception
                // is rethrown.
                if (existing == null)
                {
                    // Not a race: no account to resolve to, so this is
                    // another key's collision, reported as the server gave it.
                    throw;
                }

                Log.Information(
                    "LlmLicenseCreditRepository::InsertAccountAsync license={LicenseId} already created by a concurrent sign-in",
                    account.LicenseId);

                // The concurrent caller's row is returned, not the object passed in. Its
                // allowance, kind and dates may differ from what this call tried to insert.
                return existing;
            }

            // Detaching after a successful save keeps the context free of changes.
            // RunSerializedForLicenseAsync refuses to start when the tracker still has changes.
            Context.Entry(account).State = EntityState.Detached;

            Log.Information(
                "LlmLicenseCreditRepository::InsertAccountAsync license={LicenseId} product={ProductId} kind={Kind} allowance={Allowance}",
                account.LicenseId, account.ProductId, account.LicenseKind, account.MonthlyAllowance);

            // Returns the caller's own object, now carrying the stamped DateCreated and
            // DateModified.
            return account;
        }

        /// <summary>
        /// Inserts the period's allowance as a <c>grant</c> entry. Idempotent
        /// per license and period: an existing grant is returned and nothing
        /// is inserted.
        /// </summary>
        public async Task<TblSaasLlmLicenseEntry> InsertGrantAsync(string licenseId, string period, decimal amount)
        {
            ArgumentException.ThrowIfNullOrWhiteSpace(licenseId);
            // UsagePeriod.ThrowIfInvalid decides which period strings are accepted, and it runs
            // before any query.
            UsagePeriod.ThrowIfInvalid(period);

            // A cheap read handles the common repeat call without a failed insert. The catch below
            // covers two callers that both pass this check at the same time.
            TblSaasLlmLicenseEntry existing = await GetGrantAsync(licenseId, period);

            if (existing != null)
            {
                return existing;
            }

            // A grant is created only here, with Origin "system". The amount is not range-checked,
            // so whatever allowance the caller passes is stored as is.
            TblSaasLlmLicenseEntry grant = new TblSaasLlmLicenseEntry
            {
                LicenseId = licenseId,
                Kind = "grant",
                Period = period,
                Amount = amount,
                Origin = "system",
            };

            // PrepareEntry is applied to every entry before it is added: grants, charges, top-ups
            // and refunds all pass through it.
            PrepareEntry(grant);

            Context.TblSaasLlmLicenseEntries.Add(grant);
            try
            {
                // Only exceptions that UsageRepository.IsUniqueViolation accepts are caught. The
                // account, payment and refund inserts use IsUniqueOrPrimaryKeyViolation instead.
                await Context.SaveChangesAsync();
            }
            catch (DbUpdateException exception) when (UsageRepository.IsUniqueViolation(exception))
            {
                // A concurrent caller wrote the period's grant first; resolve
                // to it.
                Context.Entry(grant).State = EntityState.Detached;

                // The grant is re-read by license, period and kind. That finds the concurrent
                // caller's row whatever its EntryId.
                TblSaasLlmLicenseEntry existingGrant = await GetGrantAsync(licenseId, period);

                if (existingGrant == null)
                {
                    // A unique violation with no grant for this license and period is a different
                    // clash, so it propagates unchanged.
                    throw;
                }

                // The returned grant is the stored one, so its EntryId and amount are the
                // winner's, not this call's.
                return existingGrant;
            }

            Context.Entry(grant).State = EntityState.Detached;
            // Logs only after a successful save. The early returns for an existing grant log
            // nothing.
            LogEntry(nameof(InsertGrantAsync), grant);

            return grant;
        }

        /// <summary>
        /// Records one request's cost event and the charge that request drew
        /// from the license in one save, and returns the stored charge entry.
        /// </summary>
        /// <param name="costEvent">
        /// The request's cost event; it has no tenant, its caller kind is
        /// <c>llm_service</c> and its <c>LicenseKey</c> is the license charged.
        /// </param>
        /// <param name="charge">
        /// The charge entry; its cost event and license are set here.
        /// </param>
        public async Task<TblSaasLlmLicenseEntry> InsertCostEventAndChargeAsync(TblCentralCostEvent costEvent, TblSaasLlmLicenseEntry charge)
        {
            ArgumentNullException.ThrowIfNull(costEvent);
            ArgumentNullException.ThrowIfNull(charge);

            // Only entries of kind "charge" may be written here. The check uses exact string
            // comparison, so "Charge" is rejected.
            if (charge.Kind != "charge")
            {
                throw new ArgumentException($"Only a charge is written with its cost event; this entry is '{charge.Kind}'.", nameof(charge));
            }

            // Both conditions must hold: the cost event has no TenantId and its CallerKind is
            // exactly "llm_service". Either failure throws before anything is added.
            if (costEvent.TenantId.HasValue || costEvent.CallerKind != "llm_service")
            {
                throw new ArgumentException("A license charge points at a cost event of valdetorLlmService, which has no tenant.", nameof(costEvent));
            }

            // RunStartedAt must be set. The charge's period itself is not derived here; the charge
            // entry arrives with whatever Period the caller set.
            if (!costEvent.RunStartedAt.HasValue)
            {
                throw new ArgumentException("A charged cost event says when its request started (run_started_at): the month its charge belongs to.", nameof(costEvent));
            }

            // The id is filled in before the charge copies it on the next lines. Without this, a
            // caller that left EventId empty would link the charge to Guid.Empty.
            if (costEvent.EventId == Guid.Empty)
            {
                costEvent.EventId = Guid.NewGuid();
            }

            // Marking the event metered keeps it out of LoadRequestCostWindowAsync, which reads
            // only events whose UsageMetered is false. InsertCostEventAsync sets the opposite
            // value.
            costEvent.UsageMetered = true;
            charge.CostEventId = costEvent.EventId;
            // The charged license comes from the cost event's LicenseKey and overwrites any
            // LicenseId the caller put on the charge.
            charge.LicenseId = costEvent.LicenseKey;

            PrepareEntry(charge);

            // Both rows are added before a single SaveChangesAsync. EF Core saves them in one
            // transaction, or inside the caller's transaction if one is open, so either both rows
            // are stored or neither is.
            Context.TblCentralCostEvents.Add(costEvent);
            Context.TblSaasLlmLicenseEntries.Add(charge);

            // No unique-violation catch: a failed save rolls both rows back
            // and the exception reaches the caller.
            try
            {
                await Context.SaveChangesAsync();
            }
            finally
            {
                // Detaching in finally means a failed save still leaves the context clean. A retry
                // on the same repository then re-adds fresh rows instead of re-saving stale
                // tracked ones.
                Context.Entry(costEvent).State = EntityState.Detached;
                Context.Entry(charge).State = EntityState.Detached;
            }

            // Logs the charge with its CostEventId set, so a log line links the charge to its
            // request.
            LogEntry(nameof(InsertCostEventAndChargeAsync), charge);

            return charge;
        }

        /// <summary>
        /// Records a request's cost event without a charge and returns its id.
        /// </summary>
        public async Task<Guid> InsertCostEventAsync(TblCentralCostEvent costEvent)
        {
            ArgumentNullException.ThrowIfNull(costEvent);

            // As in the charge path, an empty id is replaced so the returned Guid always names a
            // stored row.
            if (costEvent.EventId == Guid.Empty)
            {
                costEvent.EventId = Guid.NewGuid();
            }

            // Unmetered events are the ones LoadRequestCostWindowAsync later reads. Any
            // UsageMetered value the caller set is overwritten.
            costEvent.UsageMetered = false;

            Context.TblCentralCostEvents.Add(costEvent);

            try
            {
                await Context.SaveChangesAsync();
            }
            finally
            {
                // Detaching in finally keeps the context free of this row whether or not the save
                // succeeded.
                Context.Entry(costEvent).State = EntityState.Detached;
            }

            // Returns the id, including one generated above, so the caller can link later rows to
            // this event.
            return costEvent.EventId;
        }

        /// <summary>
        /// Gets the charge entry that points at a cost event, or null when that
        /// request was not charged.
        /// </summary>
        public async Task<TblSaasLlmLicenseEntry> GetChargeForCostEventAsync(Guid costEventId)
        {
            // Both the CostEventId and the kind must match, so a non-charge entry that carries the
            // same CostEventId is not returned.
            return await Context.TblSaasLlmLicenseEntries.AsNoTracking()
                .FirstOrDefaultAsync(tbl_saas_llm_license_entry =>
                    tbl_saas_llm_license_entry.CostEventId == costEventId
                    && tbl_saas_llm_license_entry.Kind == "charge");
        }

        /// <summary>
        /// Gets the entry a charge triggered, or null when it triggered none.
        /// </summary>
        public async Task<TblSaasLlmLicenseEntry> GetAutoTopUpForChargeAsync(Guid chargeEntryId)
        {
            // No kind filter is applied: any entry whose TriggeredByEntryId equals the id matches.
            // Refund entries also set TriggeredByEntryId, pointing at a top-up, so passing a
            // top-up's id can return one of its refunds.
            return await Context.TblSaasLlmLicenseEntries.AsNoTracking()
                .FirstOrDefaultAsync(tbl_saas_llm_license_entry =>
                    tbl_saas_llm_license_entry.TriggeredByEntryId == chargeEntryId);
        }

        /// <summary>
        /// Gets the grant entry for a license and period, or null.
        /// </summary>
        public async Task<TblSaasLlmLicenseEntry> GetGrantAsync(string licenseId, string period)
        {
            ArgumentException.ThrowIfNullOrWhiteSpace(licenseId);
            UsagePeriod.ThrowIfInvalid(period);

            // Matches exactly one license, one period and kind "grant". InsertGrantAsync reuses
            // this both for its fast path and to resolve an insert race.
            return await Context.TblSaasLlmLicenseEntries.AsNoTracking()
                .FirstOrDefaultAsync(tbl_saas_llm_license_entry =>
                    tbl_saas_llm_license_entry.LicenseId == licenseId
                    && tbl_saas_llm_license_entry.Period == period
                    && tbl_saas_llm_license_entry.Kind == "grant");
        }

        /// <summary>
        /// A license's entries for one period, summed by kind.
        /// </summary>
        public async Task<List<UsagePeriodKindTotal>> SumByKindForPeriodAsync(string licenseId, string period)
        {
            ArgumentException.ThrowIfNullOrWhiteSpace(licenseId);
            UsagePeriod.ThrowIfInvalid(period);

            // The filter runs in the database; SumByPeriodAndKindAsync then groups the loaded rows
            // in memory. The result has at most one total per kind for this single period.
            return await SumByPeriodAndKindAsync(Context.TblSaasLlmLicenseEntries.AsNoTracking()
                .Where(tbl_saas_llm_license_entry =>
                    tbl_saas_llm_license_entry.LicenseId == licenseId
                    && tbl_saas_llm_license_entry.Period == period));
        }

        /// <summary>
        /// A license's entries summed by period and kind for every period
        /// strictly before <paramref name="period"/>.
        /// </summary>
        /// <remarks>
        /// Periods compare as strings, so a zero-padded <c>yyyyMM</c> period
        /// orders by year then month.
        /// </remarks>
        public async Task<List<UsagePeriodKindTotal>> SumByKindForEarlierPeriodsAsync(string licenseId, string period)
        {
            ArgumentException.ThrowIfNullOrWhiteSpace(licenseId);
            UsagePeriod.ThrowIfInvalid(period);

            // String.Compare is translated to a SQL string comparison. With period "202403", the
            // periods "202402" and "202312" are included, while "202403" itself and "202404" are
            // excluded.
            return await SumByPeriodAndKindAsync(Context.TblSaasLlmLicenseEntries.AsNoTracking()
                .Where(tbl_saas_llm_license_entry =>
                    tbl_saas_llm_license_entry.LicenseId == licenseId
                    && String.Compare(tbl_saas_llm_license_entry.Period, period) < 0));
        }

        /// <summary>
        /// The USD cost of a license's <c>charge</c> entries in one period.
        /// </summary>
        /// <remarks>
        /// A null cost counts as zero.
        /// </remarks>
        public async Task<decimal> SumChargedCostUsdAsync(string licenseId, string period)
        {
            ArgumentException.ThrowIfNullOrWhiteSpace(licenseId);
            UsagePeriod.ThrowIfInvalid(period);

            // Only the nullable CostUsd column is loaded; the summing happens in memory on the
            // next statement.
            List<decimal?> costs = await Context.TblSaasLlmLicenseEntries.AsNoTracking()
                .Where(tbl_saas_llm_license_entry =>
                    tbl_saas_llm_license_entry.LicenseId == licenseId
                    && tbl_saas_llm_license_entry.Period == period
                    && tbl_saas_llm_license_entry.Kind == "charge")
                .Select(tbl_saas_llm_license_entry => tbl_saas_llm_license_entry.CostUsd)
                .ToListAsync();

            // A null cost adds zero. Costs of 0.5, null and 1.25 give 1.75, and no charges at all
            // give 0.
            return costs.Sum(cost => cost ?? 0m);
        }

        /// <summary>
        /// A license's <c>charge</c> entries for one period, summed per model
        /// of their cost events: the negated amount and the count of charges,
        /// ordered by model.
        /// </summary>
        public async Task<List<LlmLicenseModelUsage>> SumChargesByModelAsync(string licenseId, string period)
        {
            ArgumentException.ThrowIfNullOrWhiteSpace(licenseId);
            UsagePeriod.ThrowIfInvalid(period);

            // An inner join on CostEventId = EventId pairs each entry with its cost event. The
            // filter keeps this license's charges in this period, and only the model and amount
            // are loaded.
            var rows = await Context.TblSaasLlmLicenseEntries.AsNoTracking()
                .Join(
                    Context.TblCentralCostEvents.AsNoTracking(),
                    tbl_saas_llm_license_entry => tbl_saas_llm_license_entry.CostEventId,
                    tbl_central_cost_event => tbl_central_cost_event.EventId,
                    (tbl_saas_llm_license_entry, tbl_central_cost_event) => new { tbl_saas_llm_license_entry, tbl_central_cost_event })
                .Where(joined =>
                    joined.tbl_saas_llm_license_entry.LicenseId == licenseId
                    && joined.tbl_saas_llm_license_entry.Period == period
                    && joined.tbl_saas_llm_license_entry.Kind == "charge")
                .Select(joined => new { joined.tbl_central_cost_event.ValdetorModel, joined.tbl_saas_llm_license_entry.Amount })
                .ToListAsync();

            // Grouped in memory, with a null model becoming the empty-string key. The amounts are
            // summed and negated: charges of -2.0 and -3.5 on one model give 5.5 with a count of
            // 2. The results are then sorted ordinally by model.
            return rows.GroupBy(row => row.ValdetorModel ?? String.Empty)
                .Select(group => new LlmLicenseModelUsage(
                    group.Key,
                    -group.Sum(row => row.Amount),
                    group.Count()))
                .OrderBy(usage => usage.ValdetorModel, StringComparer.Ordinal)
                .ToList();
        }

        /// <summary>
        /// Every license's entries up to and including <paramref name="period"/>,
        /// summed by license, period and kind.
        /// </summary>
        public async Task<List<LlmLicensePeriodKindTotal>> SumAllByLicensePeriodKindAsync(string period)
        {
            UsagePeriod.ThrowIfInvalid(period);

            // The period bound is inclusive (<= 0), unlike the strictly-earlier per-license query.
            // Grouping and summing run in the database, and the result comes back unordered.
            return await Context.TblSaasLlmLicenseEntries.AsNoTracking()
                .Where(tbl_saas_llm_license_entry => String.Compare(tbl_saas_llm_license_entry.Period, period) <= 0)
                .GroupBy(tbl_saas_llm_license_entry => new
                {
                    tbl_saas_llm_license_entry.LicenseId,
                    tbl_saas_llm_license_entry.Period,
                    tbl_saas_llm_license_entry.Kind,
                })
                .Select(group => new LlmLicensePeriodKindTotal(
                    group.Key.LicenseId,
                    group.Key.Period,
                    group.Key.Kind,
                    group.Sum(tbl_saas_llm_license_entry => tbl_saas_llm_license_entry.Amount)))
                .ToListAsync();
        }

        /// <summary>
        /// One period's <c>charge</c> entries per license: the count of
        /// charges and their summed USD cost, a null cost counting as zero.
        /// </summary>
        public async Task<List<LlmLicenseChargeSummary>> SumAllChargesForPeriodAsync(string period)
        {
            UsagePeriod.ThrowIfInvalid(period);

            // Count and sum are computed per license in the database. A charge with a null CostUsd
            // still adds one to the count but zero to the cost.
            return await Context.TblSaasLlmLicenseEntries.AsNoTracking()
                .Where(tbl_saas_llm_license_entry =>
                    tbl_saas_llm_license_entry.Period == period
                    && tbl_saas_llm_license_entry.Kind == "charge")
                .GroupBy(tbl_saas_llm_license_entry => tbl_saas_llm_license_entry.LicenseId)
                .Select(group => new LlmLicenseChargeSummary(
                    group.Key,
                    group.Count(),
                    group.Sum(tbl_saas_llm_license_entry =>
                        tbl_saas_llm_license_entry.CostUsd ?? 0m)))
                .ToListAsync();
        }

        /// <summary>
        /// The newest <c>charge</c> entry <c>Ts</c> per license across all
        /// periods; a license with no charge is absent. Keys compare ordinally.
        /// </summary>
        public async Task<Dictionary<string, DateTime>> LastChargeByLicenseAsync()
        {
            // The maximum Ts per license is computed in the database across every period. Licenses
            // without any charge produce no group at all.
            var rows = await Context.TblSaasLlmLicenseEntries.AsNoTracking()
                .Where(tbl_saas_llm_license_entry => tbl_saas_llm_license_entry.Kind == "charge")
                .GroupBy(tbl_saas_llm_license_entry => tbl_saas_llm_license_entry.LicenseId)
                .Select(group => new
                {
                    LicenseId = group.Key,
                    Last = group.Max(tbl_saas_llm_license_entry => tbl_saas_llm_license_entry.Ts),
                })
                .ToListAsync();

            // Ordinal keys make lookups case-sensitive. Because the database has already grouped
            // by license, each LicenseId appears once.
            return rows.ToDictionary(row => row.LicenseId, row => row.Last, StringComparer.Ordinal);
        }

        /// <summary>
        /// The licenses with a credit account, ordered by license id.
        /// </summary>
        public async Task<List<TblSaasLlmLicenseAccount>> ListAccountsAsync()
        {
            // The ordering is applied by the database, so it follows the column's collation rather
            // than an ordinal comparer.
            return await Context.TblSaasLlmLicenseAccounts.AsNoTracking()
                .OrderBy(tbl_saas_llm_license_account => tbl_saas_llm_license_account.LicenseId)
                .ToListAsync();
        }

        /// <summary>
        /// Accounts for a given set of license ids. Empty when
        /// <paramref name="licenseIds"/> holds no usable id; a license with no
        /// account is simply absent from the result.
        /// </summary>
        public async Task<List<TblSaasLlmLicenseAccount>> GetAccountsAsync(IReadOnlyCollection<string> licenseIds)
        {
            ArgumentNullException.ThrowIfNull(licenseIds);

            // Blank and null ids are dropped and duplicates removed before the query. For example,
            // ["a", " ", "a", null] becomes ["a"].
            List<string> ids = licenseIds.Where(id => !String.IsNullOrWhiteSpace(id)).Distinct().ToList();

            // With nothing left to look up, an empty list is returned without touching the
            // database.
            if (ids.Count == 0)
            {
                return new List<TblSaasLlmLicenseAccount>();
            }

            // ids.Contains is translated into an IN list over the remaining ids. The result order
            // is not specified.
            return await Context.TblSaasLlmLicenseAccounts.AsNoTracking()
                .Where(tbl_saas_llm_license_account => ids.Contains(tbl_saas_llm_license_account.LicenseId))
                .ToListAsync();
        }

        /// <summary>
        /// Gets a single ledger entry by its id, or null when no such entry
        /// exists.
        /// </summary>
        public async Task<TblSaasLlmLicenseEntry> GetEntryAsync(Guid entryId)
        {
            // Looks up by EntryId alone, with no license or kind filter.
            return await Context.TblSaasLlmLicenseEntries.AsNoTracking()
                .FirstOrDefaultAsync(tbl_saas_llm_license_entry => tbl_saas_llm_license_entry.EntryId == entryId);
        }

        /// <summary>
        /// Gets every <c>refund</c> entry that points back at one top-up
        /// entry, ordered by their time.
        /// </summary>
        public async Task<List<TblSaasLlmLicenseEntry>> ListRefundsOfTopUpAsync(Guid topupEntryId)
        {
            // Matches kind "refund" whose TriggeredByEntryId equals the top-up id, sorted oldest
            // first. The same condition decides the outcome in MarkPaymentDisputeWonAsync.
            return await Context.TblSaasLlmLicenseEntries.AsNoTracking()
                .Where(tbl_saas_llm_license_entry =>
                    tbl_saas_llm_license_entry.Kind == "refund"
                    && tbl_saas_llm_license_entry.TriggeredByEntryId == topupEntryId)
                .OrderBy(tbl_saas_llm_license_entry => tbl_saas_llm_license_entry.Ts)
                .ToListAsync();
        }

        /// <summary>
        /// Gets every ledger entry for a license that is not a <c>charge</c>,
        /// newest first.
        /// </summary>
        public async Task<List<TblSaasLlmLicenseEntry>> ListNonChargeEntriesAsync(string licenseId)
        {
            // Only licenseId is checked. Charges are filtered out in the query rather than
            // afterwards.
            ArgumentException.ThrowIfNullOrWhiteSpace(licenseId);

            // Newest Ts first, with EntryId breaking ties so that entries sharing a timestamp come
            // back in a repeatable order.
            return await Context.TblSaasLlmLicenseEntries.AsNoTracking()
                .Where(tbl_saas_llm_license_entry =>
                    tbl_saas_llm_license_entry.LicenseId == licenseId
                    && tbl_saas_llm_license_entry.Kind != "charge")
                .OrderByDescending(tbl_saas_llm_license_entry => tbl_saas_llm_license_entry.Ts)
                .ThenBy(tbl_saas_llm_license_entry => tbl_saas_llm_license_entry.EntryId)
                .ToListAsync();
        }

        /// <summary>
        /// A license's entries for one period with the fields of their cost
        /// events, grants first, then newest first.
        /// </summary>
        public async Task<List<LlmLicenseEntryRow>> ListEntriesForPeriodAsync(string licenseId, string period)
        {
            // An inner join on CostEventId = EventId; only entries matched to a cost event come
            // back. The whole entry plus selected cost-event columns are loaded, and sorting
            // happens in memory below.
            var rows = await Context.TblSaasLlmLicenseEntries.AsNoTracking()
                .Join(
                    Context.TblCentralCostEvents.AsNoTracking(),
                    tbl_saas_llm_license_entry => tbl_saas_llm_license_entry.CostEventId,
                    tbl_central_cost_event => tbl_central_cost_event.EventId,
                    (tbl_saas_llm_license_entry, tbl_central_cost_event) => new
                    {
                        tbl_saas_llm_license_entry,
                        tbl_central_cost_event,
                    })
                .Where(joined =>
                    joined.tbl_saas_llm_license_entry.LicenseId == licenseId
                    && joined.tbl_saas_llm_license_entry.Period == period)
                .Select(joined => new
                {
                    Entry = joined.tbl_saas_llm_license_entry,
                    joined.tbl_central_cost_event.ValdetorModel,
                    ProviderModel = joined.tbl_central_cost_event.ModelId,
                    joined.tbl_central_cost_event.InputTokens,
                    joined.tbl_central_cost_event.OutputTokens,
                    joined.tbl_central_cost_event.Outcome,
                    joined.tbl_central_cost_event.DurationMs,
                    Estimated = joined.tbl_central_cost_event.UsageEstimated,
                })
                .ToListAsync();

            // Ordering uses three keys: grant-or-not (0 before 1), then newest Ts, then EntryId.
            // For example, a grant at 09:00 comes before a charge at 10:00, and two charges at
            // 10:00 are ordered by their ids.
            return rows
                .OrderBy(row => row.Entry.Kind == "grant" ? 0 : 1)
                .ThenByDescending(row => row.Entry.Ts)
                .ThenBy(row => row.Entry.EntryId)
                .Select(row => new LlmLicenseEntryRow(
                    row.Entry,
                    row.ValdetorModel,
                    row.ProviderModel,
                    row.InputTokens,
                    row.OutputTokens,
                    row.Outcome,
                    row.DurationMs,
                    row.Estimated))
                .ToList();
        }

        /// <summary>
        /// The distinct periods a license has entries in, newest first.
        /// </summary>
        public async Task<List<string>> ListPeriodsAsync(string licenseId)
        {
            ArgumentException.ThrowIfNullOrWhiteSpace(licenseId);

            // Distinct runs in the database. Sorting is done afterwards in memory with an ordinal
            // comparer.
            List<string> periods = await Context.TblSaasLlmLicenseEntries.AsNoTracking()
                .Where(tbl_saas_llm_license_entry => tbl_saas_llm_license_entry.LicenseId == licenseId)
                .Select(tbl_saas_llm_license_entry => tbl_saas_llm_license_entry.Period)
                .Distinct()
                .ToListAsync();

            // Descending ordinal order of yyyyMM strings gives newest first: "202401" comes before
            // "202312".
            return periods.OrderByDescending(period => period, StringComparer.Ordinal).ToList();
        }

        /// <summary>
        /// Inserts a staff top-up entry for a license.
        /// </summary>
        public async Task<TblSaasLlmLicenseEntry> InsertTopUpAsync(string licenseId, string period, decimal amount, string staffMember, string note)
        {
            // The staff member is required, and its trimmed form is what gets stored.
            ArgumentException.ThrowIfNullOrWhiteSpace(licenseId);
            ArgumentException.ThrowIfNullOrWhiteSpace(staffMember);

            // Zero and negative amounts both throw, so a staff top-up always adds credit.
            if (amount <= 0m)
            {
                throw new ArgumentOutOfRangeException(nameof(amount), amount, "A top-up adds more than nothing.");
            }

            // A staff top-up records Origin "staff" and PaymentKind "none". A blank or whitespace
            // note is stored as null rather than as an empty string.
            TblSaasLlmLicenseEntry topUp = new TblSaasLlmLicenseEntry
            {
                LicenseId = licenseId,
                Kind = "topup",
                Period = period,
                Amount = amount,
                Origin = "staff",
                PaymentKind = "none",
                StaffMember = staffMember.Trim(),
                Note = String.IsNullOrWhiteSpace(note) ? null : note.Trim(),
            };

            PrepareEntry(topUp);

            Context.TblSaasLlmLicenseEntries.Add(topUp);
            // Saves, then detaches, so the returned entry is untracked.
            await Context.SaveChangesAsync();
            Context.Entry(topUp).State = EntityState.Detached;

            LogEntry(nameof(InsertTopUpAsync), topUp);

            return topUp;
        }

        /// <summary>
        /// Inserts an automatic top-up entry with the id its caller chose,
        /// optionally naming the charge that triggered it.
        /// </summary>
        public async Task<TblSaasLlmLicenseEntry> InsertAutoTopUpAsync(string licenseId, string period, decimal amount, Guid? triggeredByEntryId, DateTime ts, Guid entryId, string paymentKind, string paymentReference)
        {
            // paymentKind is required. paymentReference is stored as given, null included.
            ArgumentException.ThrowIfNullOrWhiteSpace(licenseId);
            ArgumentException.ThrowIfNullOrWhiteSpace(paymentKind);

            // The caller supplies the EntryId, so a retry can send the same id and be recognised.
            // An empty Guid is rejected.
            if (entryId == Guid.Empty)
            {
                throw new ArgumentException("An auto top-up's id is chosen by its caller.", nameof(entryId));
            }

            if (amount <= 0m)
            {
                throw new ArgumentOutOfRangeException(nameof(amount), amount, "An auto top-up adds more than nothing.");
            }

            // On a nullable Guid this comparison is true only when a value is present and that
            // value is Guid.Empty. A null trigger therefore passes, but Guid.Empty throws.
            if (triggeredByEntryId == Guid.Empty)
            {
                throw new ArgumentException("An auto top-up names the charge that triggered it, or none (null) at the read before a request - never an empty id.", nameof(triggeredByEntryId));
            }

            // Unlike the staff top-up, the caller's EntryId and Ts are used directly, and
            // TriggeredByEntryId links the top-up to its charge. GetAutoTopUpForChargeAsync finds
            // it through that link.
            TblSaasLlmLicenseEntry topUp = new TblSaasLlmLicenseEntry
            {
                EntryId = entryId,
                LicenseId = licenseId,
                Kind = "topup",
                Period = period,
                Amount = amount,
                Origin = "auto",
                PaymentKind = paymentKind,
                PaymentReference = paymentReference,
                TriggeredByEntryId = triggeredByEntryId,
                Ts = ts,
            };

            PrepareEntry(topUp);

            Context.TblSaasLlmLicenseEntries.Add(topUp);
            try
            {
                // The save is not guarded by a catch, so a duplicate EntryId surfaces as the
                // save's exception. The finally still detaches the row.
                await Context.SaveChangesAsync();
            }
            finally
            {
                Context.Entry(topUp).State = EntityState.Detached;
            }

            LogEntry(nameof(InsertAutoTopUpAsync), topUp);

            return topUp;
        }

        /// <summary>
        /// Inserts a manual top-up entry with the id its caller chose.
        /// </summary>
        public async Task<TblSaasLlmLicenseEntry> InsertManualTopUpAsync(string licenseId, string period, decimal amount, DateTime ts, Guid entryId, string paymentKind, string paymentReference)
        {
            // Same checks as the auto top-up, except there is no trigger argument. The entry is
            // stored with Origin "manual".
            ArgumentException.ThrowIfNullOrWhiteSpace(licenseId);
            ArgumentException.ThrowIfNullOrWhiteSpace(paymentKind);

            // The EntryId comes from the caller, as with auto top-ups, and an empty Guid is
            // rejected.
            if (entryId == Guid.Empty)
            {
                throw new ArgumentException("A manual top-up's id is chosen by its caller.", nameof(entryId));
            }

            if (amount <= 0m)
            {
                throw new ArgumentOutOfRangeException(nameof(amount), amount, "A top-up adds more than nothing.");
            }

            TblSaasLlmLicenseEntry topUp = new TblSaasLlmLicenseEntry
            {
                EntryId = entryId,
                LicenseId = licenseId,
                Kind = "topup",
                Period = period,
                Amount = amount,
                Origin = "manual",
                PaymentKind = paymentKind,
                PaymentReference = paymentReference,
                Ts = ts,
            };

            PrepareEntry(topUp);

            Context.TblSaasLlmLicenseEntries.Add(topUp);
            try
            {
                // Any failure propagates to the caller, and the finally detaches the row either
                // way.
                await Context.SaveChangesAsync();
            }
            finally
            {
                Context.Entry(topUp).State = EntityState.Detached;
            }

            LogEntry(nameof(InsertManualTopUpAsync), topUp);

            return topUp;
        }

        /// <summary>
        /// Runs <paramref name="work"/> in its own transaction, retried by the
        /// context's execution strategy. On SQL Server the transaction first
        /// locks the license's account row, so work on one license serialises.
        /// </summary>
        public async Task<T> RunSerializedForLicenseAsync<T>(string licenseId, Func<Task<T>> work)
        {
            ArgumentException.ThrowIfNullOrWhiteSpace(licenseId);
            ArgumentNullException.ThrowIfNull(work);

            // BeginTransactionAsync below starts a new transaction on this context. Running inside
            // one that is already open is refused here, before anything happens.
            if (Context.Database.CurrentTransaction != null)
            {
                throw new InvalidOperationException("RunSerializedForLicenseAsync starts its own transaction; it cannot run inside another.");
            }

            // Every attempt begins by clearing the tracker. Entering with pending changes would
            // silently discard them, so the call throws instead.
            if (Context.ChangeTracker.HasChanges())
            {
                throw new InvalidOperationException("RunSerializedForLicenseAsync was entered with unsaved changes on this repository; save or discard them first.");
            }

            // With a retrying execution strategy, EF Core requires a user transaction to be opened
            // inside ExecuteAsync. The whole delegate then reruns on a transient failure, so work
            // must be safe to run more than once.
            IExecutionStrategy executionStrategy = Context.Database.CreateExecutionStrategy();

            return await executionStrategy.ExecuteAsync(async () =>
            {
                // The first act of every attempt: a retry must not carry the
                // previous attempt's model, which the rollback discarded.
                Context.ChangeTracker.Clear();

                // await using disposes the transaction at the end of the attempt. If work or the
                // lock throws before CommitAsync, disposal rolls everything back.
                await using IDbContextTransaction transaction = await Context.Database.BeginTransactionAsync();

                // The lock statement passes licenseId as a parameter through the interpolated
                // overload. UPDLOCK with HOLDLOCK holds the lock until the transaction ends, so a
                // second caller for the same license waits at this point. Other providers run work
                // without this lock.
                if (Context.Database.IsSqlServer())
                {
                    // Serialise every license-changing path on the account row.
                    await Context.Database.ExecuteSqlInterpolatedAsync($@"SELECT license_id FROM tbl_saas_llm_license_account WITH (UPDLOCK, HOLDLOCK) WHERE license_id = {licenseId}");
                }

                // work must write through this repository's Context for its changes to fall inside
                // this transaction and under the lock.
                T result = await work();

                // Commit happens only after work returns, and the result is returned only after a
                // successful commit.
                await transaction.CommitAsync();

                return result;
            });
        }

        /// <summary>
        /// Loads only Period, Kind and Amount, then groups in memory and orders ordinally by period
        /// and then kind. For example, rows (202401, charge, -2), (202401, charge, -3) and (202401,
        /// grant, 10) give (202401, charge, -5) and (202401, grant, 10).
        /// </summary>
        private static async Task<List<UsagePeriodKindTotal>> SumByPeriodAndKindAsync(IQueryable<TblSaasLlmLicenseEntry> query)
        {
            var rows = await query
                .Select(tbl_saas_llm_license_entry => new
                {
                    tbl_saas_llm_license_entry.Period,
                    tbl_saas_llm_license_entry.Kind,
                    tbl_saas_llm_license_entry.Amount,
                })
                .ToListAsync();

            return rows.GroupBy(row => new { row.Period, row.Kind })
                .Select(group => new UsagePeriodKindTotal(
                    group.Key.Period,
                    group.Key.Kind,
                    group.Sum(row => row.Amount)))
                .OrderBy(total => total.Period, StringComparer.Ordinal)
                .ThenBy(total => total.Kind, StringComparer.Ordinal)
                .ToList();
        }

        /// <summary>
        /// Used both when inserting an account and after every account edit below. It checks the
        /// values already written onto the object, so an edit that breaks a rule throws before
        /// SaveChangesAsync runs.
        /// </summary>
        private static void ThrowIfInvalidAccount(TblSaasLlmLicenseAccount account)
        {
            ArgumentException.ThrowIfNullOrWhiteSpace(account.LicenseId);
            ArgumentException.ThrowIfNullOrWhiteSpace(account.ProductName);

            if (account.LicenseKind != KindDesktop && account.LicenseKind != KindOnPremise)
            {
                throw new ArgumentException($"'{account.LicenseKind}' is not a license kind.", nameof(account));
            }

            // Only the length is checked: any three characters pass, and null or "EURO" throws.
            if (account.Currency == null || account.Currency.Length != 3)
            {
                throw new ArgumentException($"'{account.Currency}' is not a three-letter currency code.", nameof(account));
            }

            // Zero is allowed; only a negative allowance throws.
            if (account.MonthlyAllowance < 0m)
            {
                throw new ArgumentException("The monthly allowance cannot be negative.", nameof(account));
            }

            // StopLimitUsd is nullable, and a lifted comparison with null is false, so a null stop
            // limit passes while 0 or -5 throws.
            if (account.StopLimitUsd <= 0m)
            {
                throw new ArgumentException("A stop limit, when set, is above zero.", nameof(account));
            }

            // A threshold of 0 passes, but an amount of 0 does not. Both rules are checked even
            // when auto top-up is switched off.
            if (account.AutoTopupBelow < 0m || account.AutoTopupAmount <= 0m)
            {
                throw new ArgumentException("The auto top-up threshold is zero or more and its amount above zero.", nameof(account));
            }
        }

        /// <summary>
        /// Shared log line for every entry write, carrying the same fields for each kind of entry.
        /// </summary>
        private static void LogEntry(string method, TblSaasLlmLicenseEntry entry)
        {
            Log.Information(
                "LlmLicenseCreditRepository::{Method} license={LicenseId} kind={Kind} period={Period} amount={Amount} origin={Origin} entry={EntryId} costEvent={CostEventId}",
                method, entry.LicenseId, entry.Kind, entry.Period, entry.Amount, entry.Origin, entry.EntryId, entry.CostEventId);
        }

        /// <summary>
        /// Inserts one payment row. A retried insert of the same payment
        /// resolves to the row already there.
        /// </summary>
        public async Task<TblSaasLlmLicensePayment> InsertPaymentAsync(TblSaasLlmLicensePayment payment)
        {
            ArgumentNullException.ThrowIfNull(payment);

            // Validates the payment and assigns an id if it was empty. That id, present from this
            // point on, is the one the catch below looks up.
            PreparePayment(payment);

            Context.TblSaasLlmLicensePayments.Add(payment);
            try
            {
                // Only exceptions accepted by UsageRepository.IsUniqueOrPrimaryKeyViolation are
                // caught; any other failure propagates, and the finally still detaches the
                // payment.
                await Context.SaveChangesAsync();
            }
            catch (DbUpdateException exception) when (UsageRepository.IsUniqueOrPrimaryKeyViolation(exception))
            {
                // The same payment was written before: resolve to that row.
                Context.Entry(payment).State = EntityState.Detached;

                // The row is re-read by PaymentId, so only a retry that reuses the same id
                // resolves here.
                TblSaasLlmLicensePayment existing = await GetPaymentAsync(payment.PaymentId);

                // A clash with no row for this id, or with a row belonging to another license, is
                // not a retry of this payment. In both cases the original exception is rethrown.
                if (existing == null || existing.LicenseId != payment.LicenseId)
                {
                    throw;
                }

                Log.Information(
                    "LlmLicenseCreditRepository::InsertPaymentAsync payment {PaymentId} was already written by this call",
                    payment.PaymentId);

                return existing;
            }
            finally
            {
                // Runs on every path, including the catch's return, so the payment never stays
                // tracked.
                Context.Entry(payment).State = EntityState.Detached;
            }

            LogPayment(nameof(InsertPaymentAsync), payment);

            return payment;
        }

        /// <summary>
        /// Claims a license's one open automatic payment: either this call
        /// inserts it, or the payment already open is returned instead.
        /// </summary>
        public async Task<UsagePaymentClaim<TblSaasLlmLicensePayment>> TryClaimAutoPaymentAsync(TblSaasLlmLicensePayment payment)
        {
            ArgumentNullException.ThrowIfNull(payment);

            // Only payments whose Origin is exactly "auto" may be claimed. This check runs before
            // the license id is validated.
            if (payment.Origin != "auto")
            {
                throw new ArgumentException($"Only an automatic payment is claimed; this one is '{payment.Origin}'.", nameof(payment));
            }

            ArgumentException.ThrowIfNullOrWhiteSpace(payment.LicenseId);

            // This fast path finds a pending auto payment that is already stored. The claim
            // reports it as this call's own only when the caller passed that same PaymentId.
            TblSaasLlmLicensePayment existing = await FindOpenAutoPaymentAsync(payment.LicenseId);

            if (existing != null)
            {
                return new UsagePaymentClaim<TblSaasLlmLicensePayment>(existing, IsOwn(existing, payment));
            }

            // PreparePayment runs only once the fast path has found nothing. An empty PaymentId is
            // given a new id here, and the final claim reports true for it.
            PreparePayment(payment);

            Context.TblSaasLlmLicensePayments.Add(payment);
            try
            {
                // A key violation here is taken as another caller winning the claim, which the
                // re-read below confirms.
                await Context.SaveChangesAsync();
            }
            catch (DbUpdateException exception) when (UsageRepository.IsUniqueOrPrimaryKeyViolation(exception))
            {
                Context.Entry(payment).State = EntityState.Detached;

                // Looks again for the pending auto payment. If one now exists, it is the payment
                // the competing caller stored.
                TblSaasLlmLicensePayment standing = await FindOpenAutoPaymentAsync(payment.LicenseId);

                // No open payment exists, so the clash came from something other than the claim.
                if (standing == null)
                {
                    // Not the claim race: reported as the server gave it.
                    throw;
                }

                Log.Information(
                    "LlmLicenseCreditRepository::TryClaimAutoPaymentAsync license={LicenseId} already has the open automatic payment {PaymentId}",
                    payment.LicenseId, standing.PaymentId);

                // IsOwn is true only when the caller's id matches the winner's. For a fresh claim
                // that lost a race, it is false.
                return new UsagePaymentClaim<TblSaasLlmLicensePayment>(standing, IsOwn(standing, payment));
            }

            Context.Entry(payment).State = EntityState.Detached;

            LogPayment(nameof(TryClaimAutoPaymentAsync), payment);

            // This call's insert succeeded, so the claim is always its own.
            return new UsagePaymentClaim<TblSaasLlmLicensePayment>(payment, true);
        }

        /// <summary>
        /// Gets a payment row by its id, or null.
        /// </summary>
        public async Task<TblSaasLlmLicensePayment> GetPaymentAsync(Guid paymentId)
        {
            // An untracked read. The mark methods load their rows through GetPaymentForUpdateAsync
            // instead.
            return await Context.TblSaasLlmLicensePayments.AsNoTracking()
                .FirstOrDefaultAsync(tbl_saas_llm_license_payment => tbl_saas_llm_license_payment.PaymentId == paymentId);
        }

        /// <summary>
        /// The license's pending automatic payment, or null when it has none.
        /// </summary>
        public async Task<TblSaasLlmLicensePayment> FindOpenAutoPaymentAsync(string licenseId)
        {
            ArgumentException.ThrowIfNullOrWhiteSpace(licenseId);

            // Matches Origin "auto" with Status "pending". A failed or paid automatic payment is
            // not open, so a new claim may be inserted after one.
            return await Context.TblSaasLlmLicensePayments.AsNoTracking()
                .FirstOrDefaultAsync(tbl_saas_llm_license_payment =>
                    tbl_saas_llm_license_payment.LicenseId == licenseId
                    && tbl_saas_llm_license_payment.Origin == "auto"
                    && tbl_saas_llm_license_payment.Status == "pending");
        }

        /// <summary>
        /// A license's payments, newest first.
        /// </summary>
        public async Task<List<TblSaasLlmLicensePayment>> ListPaymentsAsync(string licenseId, int take)
        {
            ArgumentException.ThrowIfNullOrWhiteSpace(licenseId);
            // take must be at least 1; zero or a negative value throws.
            ArgumentOutOfRangeException.ThrowIfNegativeOrZero(take);

            // Newest DateCreated first, with PaymentId breaking ties so that repeated calls return
            // the same page.
            return await Context.TblSaasLlmLicensePayments.AsNoTracking()
                .Where(tbl_saas_llm_license_payment => tbl_saas_llm_license_payment.LicenseId == licenseId)
                .OrderByDescending(tbl_saas_llm_license_payment => tbl_saas_llm_license_payment.DateCreated)
                .ThenByDescending(tbl_saas_llm_license_payment => tbl_saas_llm_license_payment.PaymentId)
                .Take(take)
                .ToListAsync();
        }

        /// <summary>
        /// Records the Stripe identifiers a payment now has. A null argument
        /// leaves the stored value as it is.
        /// </summary>
        public async Task<TblSaasLlmLicensePayment> SetPaymentStripeIdsAsync(Guid paymentId, string checkoutSessionId, string paymentIntentId, string invoiceId)
        {
            // Loads a tracked row, or throws if it does not exist. ApplyStripeIds validates all
            // three ids before any is assigned.
            TblSaasLlmLicensePayment payment = await GetPaymentForUpdateAsync(paymentId);

            ApplyStripeIds(payment, checkoutSessionId, paymentIntentId, invoiceId);

            return await SavePaymentAsync(nameof(SetPaymentStripeIdsAsync), payment);
        }

        /// <summary>
        /// Marks a pending or failed payment paid by the top-up entry it
        /// produced.
        /// </summary>
        public async Task<TblSaasLlmLicensePayment> MarkPaymentPaidAsync(Guid paymentId, Guid topupEntryId, string checkoutSessionId, string paymentIntentId, string invoiceId)
        {
            // An empty top-up id is rejected before any database read.
            if (topupEntryId == Guid.Empty)
            {
                throw new ArgumentException("A paid payment names the top-up entry it wrote.", nameof(topupEntryId));
            }

            TblSaasLlmLicensePayment payment = await GetPaymentForUpdateAsync(paymentId);

            // Passes the current status, the target status and the statuses accepted as a starting
            // point. Here a payment may become paid only from pending or failed.
            UsageRepository.ThrowUnlessStatus(
                payment.PaymentId, payment.Status, "paid", new[]
                {
                    "pending", "failed",
                });

            // The top-up must exist, be of kind "topup" and belong to the payment's license. This
            // runs before any field on the tracked payment is changed.
            await ThrowUnlessOwnTopUpAsync(topupEntryId, payment.LicenseId);

            ApplyStripeIds(payment, checkoutSessionId, paymentIntentId, invoiceId);

            // Paid clears any decline code and reason left behind by an earlier failure, and links
            // the payment to the top-up entry it produced.
            payment.Status = "paid";
            payment.TopupEntryId = topupEntryId;
            payment.DeclineCode = null;
            payment.DeclineReason = null;

            return await SavePaymentAsync(nameof(MarkPaymentPaidAsync), payment);
        }

        /// <summary>
        /// Marks a payment failed with its decline code and reason.
        /// </summary>
        public async Task<TblSaasLlmLicensePayment> MarkPaymentFailedAsync(Guid paymentId, string declineCode, string declineReason)
        {
            // Failed may be reached from pending, or from failed again. A repeat failure
            // overwrites the earlier decline details.
            TblSaasLlmLicensePayment payment = await GetPaymentForUpdateAsync(paymentId);

            UsageRepository.ThrowUnlessStatus(
                payment.PaymentId, payment.Status, "failed", new[]
                {
                    "pending", "failed",
                });

            payment.Status = "failed";
            // UsagePaymentLimits.Fit is given 100 for the code and 400 for the reason.
            payment.DeclineCode = UsagePaymentLimits.Fit(declineCode, 100);
            payment.DeclineReason = UsagePaymentLimits.Fit(declineReason, 400);

            return await SavePaymentAsync(nameof(MarkPaymentFailedAsync), payment);
        }

        /// <summary>
        /// Marks a paid, disputed or refunded payment refunded.
        /// </summary>
        public async Task<TblSaasLlmLicensePayment> MarkPaymentRefundedAsync(Guid paymentId)
        {
            TblSaasLlmLicensePayment payment = await GetPaymentForUpdateAsync(paymentId);

            // Refunded is among the accepted starting statuses, so marking an already refunded
            // payment again just saves the same status with a new DateUpdated.
            UsageRepository.ThrowUnlessStatus(
                payment.PaymentId, payment.Status, "refunded", new[]
                {
                    "paid",
                    "disputed",
                    "refunded",
                });

            payment.Status = "refunded";

            return await SavePaymentAsync(nameof(MarkPaymentRefundedAsync), payment);
        }

        /// <summary>
        /// Marks a paid, refunded or disputed payment disputed.
        /// </summary>
        public async Task<TblSaasLlmLicensePayment> MarkPaymentDisputedAsync(Guid paymentId)
        {
            TblSaasLlmLicensePayment payment = await GetPaymentForUpdateAsync(paymentId);

            // Accepts paid, refunded or disputed as the starting status. A payment that is already
            // disputed saves again with only DateUpdated changing.
            UsageRepository.ThrowUnlessStatus(
                payment.PaymentId, payment.Status, "disputed", new[]
                {
                    "paid",
                    "refunded",
                    "disputed",
                });

            payment.Status = "disputed";

            return await SavePaymentAsync(nameof(MarkPaymentDisputedAsync), payment);
        }

        /// <summary>
        /// Moves a disputed payment back to refunded when its top-up has a
        /// refund entry, and to paid otherwise. A payment that is not disputed
        /// is returned as it stands.
        /// </summary>
        public async Task<TblSaasLlmLicensePayment> MarkPaymentDisputeWonAsync(Guid paymentId)
        {
            TblSaasLlmLicensePayment payment = await GetPaymentForUpdateAsync(paymentId);

            // The guard passes "paid" as the target and accepts disputed, paid or refunded. The
            // actual outcome is decided below.
            UsageRepository.ThrowUnlessStatus(
                payment.PaymentId, payment.Status, "paid", new[]
                {
                    "disputed",
                    "paid",
                    "refunded",
                });

            // A paid or refunded payment passes the guard but is left unchanged. It was loaded
            // tracked, so it is detached here without a save and its DateUpdated stays as it was.
            if (payment.Status != "disputed")
            {
                Context.Entry(payment).State = EntityState.Detached;
                return payment;
            }

            bool refunded = false;

            // A disputed payment with no linked top-up cannot have a refund entry, so it goes back
            // to paid.
            if (payment.TopupEntryId.HasValue)
            {
                Guid topupEntryId = payment.TopupEntryId.Value;

                // Any refund entry whose TriggeredByEntryId is the linked top-up makes the payment
                // refunded. With one such refund it becomes refunded, and with none it becomes
                // paid.
                refunded = await Context.TblSaasLlmLicenseEntries.AsNoTracking()
                    .AnyAsync(tbl_saas_llm_license_entry =>
                        tbl_saas_llm_license_entry.Kind == "refund"
                        && tbl_saas_llm_license_entry.TriggeredByEntryId == topupEntryId);
            }

            payment.Status = refunded ? "refunded" : "paid";

            return await SavePaymentAsync(nameof(MarkPaymentDisputeWonAsync), payment);
        }

        /// <summary>
        /// Sets a license's Stripe customer and whether it has a saved card.
        /// A null customer id leaves the stored one as it is.
        /// </summary>
        public async Task<TblSaasLlmLicenseAccount> SetStripeCustomerAsync(string licenseId, string stripeCustomerId, bool hasSavedCard)
        {
            // Validated against a limit of 100 before the account is loaded. The payment ids use
            // 200.
            UsageRepository.ThrowIfInvalidStripeId(
                stripeCustomerId, 100, nameof(stripeCustomerId));

            TblSaasLlmLicenseAccount account = await GetAccountForUpdateAsync(licenseId);

            // A null customer id keeps the stored value, but the saved-card flag is always
            // overwritten.
            account.StripeCustomerId = stripeCustomerId ?? account.StripeCustomerId;
            account.HasSavedCard = hasSavedCard;
            account.DateModified = DateTime.UtcNow;

            await Context.SaveChangesAsync();
            Context.Entry(account).State = EntityState.Detached;

            Log.Information(
                "LlmLicenseCreditRepository::SetStripeCustomerAsync license={LicenseId} customer={StripeCustomerId} savedCard={HasSavedCard}",
                licenseId, account.StripeCustomerId, hasSavedCard);

            return account;
        }

        /// <summary>
        /// Clears a license's Stripe customer and saved card together.
        /// </summary>
        public async Task<TblSaasLlmLicenseAccount> ClearStripeCustomerAsync(string licenseId)
        {
            // The customer id and the saved-card flag are cleared in the same save, so no account
            // is left holding one without the other.
            TblSaasLlmLicenseAccount account = await GetAccountForUpdateAsync(licenseId);

            account.StripeCustomerId = null;
            account.HasSavedCard = false;
            account.DateModified = DateTime.UtcNow;

            await Context.SaveChangesAsync();
            Context.Entry(account).State = EntityState.Detached;

            Log.Information(
                "LlmLicenseCreditRepository::ClearStripeCustomerAsync license={LicenseId}",
                licenseId);

            return account;
        }

        /// <summary>
        /// Pauses a license's auto top-up, stamping when and why.
        /// </summary>
        public async Task<TblSaasLlmLicenseAccount> SetAutoTopUpPauseAsync(string licenseId, string reason, DateTime utcNow)
        {
            // The reason is required. It is trimmed and then passed to Fit with 400 before being
            // stored.
            ArgumentException.ThrowIfNullOrWhiteSpace(reason);

            TblSaasLlmLicenseAccount account = await GetAccountForUpdateAsync(licenseId);

            account.AutoTopupPausedReason = UsagePaymentLimits.Fit(reason.Trim(), 400);
            // The caller's utcNow stamps both the pause time and DateModified, so the two are
            // equal.
            account.AutoTopupPausedAt = utcNow;
            account.DateModified = utcNow;

            await Context.SaveChangesAsync();
            Context.Entry(account).State = EntityState.Detached;

            Log.Information(
                "LlmLicenseCreditRepository::SetAutoTopUpPauseAsync license={LicenseId} reason={Reason}",
                licenseId, account.AutoTopupPausedReason);

            return account;
        }

        /// <summary>
        /// Clears auto top-up's pause and its reason together, and returns
        /// whether a pause was set.
        /// </summary>
        public async Task<bool> ClearAutoTopUpPauseAsync(string licenseId)
        {
            TblSaasLlmLicenseAccount account = await GetAccountForUpdateAsync(licenseId);

            // A pause is judged by its reason alone, and the result is read before the reason is
            // cleared.
            bool wasSet = account.AutoTopupPausedReason != null;

            account.AutoTopupPausedReason = null;
            account.AutoTopupPausedAt = null;
            account.DateModified = DateTime.UtcNow;

            // The account is saved even when no pause was set, so DateModified changes on every
            // call.
            await Context.SaveChangesAsync();
            Context.Entry(account).State = EntityState.Detached;

            return wasSet;
        }

        /// <summary>
        /// Inserts the refund entry for a refunded or disputed top-up, with a
        /// zero or negative amount and the top-up it takes back. Idempotent on
        /// the Stripe refund id: a repeated delivery resolves to the row
        /// already there.
        /// </summary>
        public async Task<UsageLedgerWrite<TblSaasLlmLicenseEntry>> InsertRefundEntryAsync(Guid refundEntryId, string licenseId, string period, decimal amount, string stripeRefundId, Guid topupEntryId, string note)
        {
            // The caller-chosen id is what lets a retried delivery tell its own earlier row from a
            // row written by someone else.
            if (refundEntryId == Guid.Empty)
            {
                throw new ArgumentException("A refund entry's id is chosen by the caller, so a retry can recognise its own row.", nameof(refundEntryId));
            }

            ArgumentException.ThrowIfNullOrWhiteSpace(licenseId);
            ArgumentException.ThrowIfNullOrWhiteSpace(stripeRefundId);
            // The refund id is validated against a limit of 200 before anything is read from the
            // database.
            UsageRepository.ThrowIfInvalidStripeId(
                stripeRefundId, 200, nameof(stripeRefundId));

            // Only positive amounts throw, so a refund of 0 is accepted.
            if (amount > 0)
            {
                throw new ArgumentOutOfRangeException(
                    nameof(amount), amount, "A refund takes credits back: its amount is zero or negative.");
            }

            // The top-up must be a "topup" of this same license. This check runs before the dedupe
            // lookup, so even a repeated delivery with a mismatched top-up throws.
            await ThrowUnlessOwnTopUpAsync(topupEntryId, licenseId);

            // Deduplicates on the Stripe refund id among Stripe refund entries. If a row exists
            // with refundEntryId X, calling again with X reports it as this call's own, while a
            // different id reports it as someone else's.
            TblSaasLlmLicenseEntry existing = await FindStripeEntryAsync(stripeRefundId, "refund");

            if (existing != null)
            {
                return new UsageLedgerWrite<TblSaasLlmLicenseEntry>(
                    existing, existing.EntryId == refundEntryId);
            }

            // Stores the Stripe refund id as the PaymentReference with PaymentKind "stripe". That
            // pairing is exactly what FindStripeEntryAsync matches on.
            TblSaasLlmLicenseEntry refund = new TblSaasLlmLicenseEntry
            {
                EntryId = refundEntryId,
                LicenseId = licenseId,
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

            Context.TblSaasLlmLicenseEntries.Add(refund);
            try
            {
                await Context.SaveChangesAsync();
            }
            catch (DbUpdateException exception) when (UsageRepository.IsUniqueOrPrimaryKeyViolation(exception))
            {
                // Two deliveries of the same refund raced: resolve to the row
                // that won.
                Context.Entry(refund).State = EntityState.Detached;

                // Re-reads by the Stripe refund id, so the lookup finds the winning delivery's row
                // whatever its EntryId.
                TblSaasLlmLicenseEntry standing = await FindStripeEntryAsync(stripeRefundId, "refund");

                if (standing == null)
                {
                    // Not a delivery race: reported as the server gave it.
                    throw;
                }

                return new UsageLedgerWrite<TblSaasLlmLicenseEntry>(
                    standing, standing.EntryId == refundEntryId);
            }

            Context.Entry(refund).State = EntityState.Detached;

            LogEntry(nameof(InsertRefundEntryAsync), refund);

            // The insert succeeded, so the write is always this call's own.
            return new UsageLedgerWrite<TblSaasLlmLicenseEntry>(refund, true);
        }

        /// <summary>
        /// Gets the Stripe top-up entry with a payment reference, or null.
        /// </summary>
        public async Task<TblSaasLlmLicenseEntry> FindTopUpByPaymentReferenceAsync(string paymentReference)
        {
            ArgumentException.ThrowIfNullOrWhiteSpace(paymentReference);

            // Searches only among top-ups whose PaymentKind is "stripe". Staff and other top-ups
            // are never matched.
            return await FindStripeEntryAsync(paymentReference, "topup");
        }

        /// <summary>
        /// The <c>PaymentKind='stripe'</c> entry of <paramref name="kind"/>
        /// with one reference, or null.
        /// </summary>
        private async Task<TblSaasLlmLicenseEntry> FindStripeEntryAsync(string paymentReference, string kind)
        {
            // All three fields must match. At most one row is returned, and if several match, the
            // query does not say which.
            return await Context.TblSaasLlmLicenseEntries.AsNoTracking()
                .FirstOrDefaultAsync(tbl_saas_llm_license_entry =>
                    tbl_saas_llm_license_entry.PaymentReference == paymentReference
                    && tbl_saas_llm_license_entry.PaymentKind == "stripe"
                    && tbl_saas_llm_license_entry.Kind == kind);
        }

        /// <summary>
        /// Throws unless the entry exists and is a top-up of the license.
        /// </summary>
        private async Task ThrowUnlessOwnTopUpAsync(Guid topupEntryId, string licenseId)
        {
            // A missing entry throws an exception rather than returning null.
            TblSaasLlmLicenseEntry topUp = await Context.TblSaasLlmLicenseEntries.AsNoTracking()
                .FirstOrDefaultAsync(tbl_saas_llm_license_entry => tbl_saas_llm_license_entry.EntryId == topupEntryId)
                ?? throw new InvalidOperationException(
                    $"License entry {topupEntryId} does not exist.");

            // Both the license and the kind must match. A refund entry, or a top-up of another
            // license, throws.
            if (topUp.LicenseId != licenseId || topUp.Kind != "topup")
            {
                throw new InvalidOperationException(
                    $"License entry {topupEntryId} is a '{topUp.Kind}' of license {topUp.LicenseId}, not a top-up of license {licenseId}.");
            }
        }

        /// <summary>
        /// Whether a row found by the guard is the payment this call attempted.
        /// </summary>
        private static bool IsOwn(TblSaasLlmLicensePayment standing, TblSaasLlmLicensePayment payment)
        {
            // An empty caller id never counts as own, even against a stored row that also has an
            // empty id.
            return payment.PaymentId != Guid.Empty && standing.PaymentId == payment.PaymentId;
        }

        /// <summary>
        /// Gets a tracked payment row; throws when it does not exist.
        /// </summary>
        private async Task<TblSaasLlmLicensePayment> GetPaymentForUpdateAsync(Guid paymentId)
        {
            // Tracked, unlike the public reads, so the mark methods' edits are written by
            // SaveChangesAsync.
            return await Context.TblSaasLlmLicensePayments
                .FirstOrDefaultAsync(tbl_saas_llm_license_payment => tbl_saas_llm_license_payment.PaymentId == paymentId)
                ?? throw new InvalidOperationException(
                    $"License payment {paymentId} does not exist.");
        }

        /// <summary>
        /// Gets a tracked account row; throws when the license has no account.
        /// </summary>
        private async Task<TblSaasLlmLicenseAccount> GetAccountForUpdateAsync(string licenseId)
        {
            ArgumentException.ThrowIfNullOrWhiteSpace(licenseId);

            // Tracked, so the Stripe and pause edits below are saved. A license without an account
            // throws.
            return await Context.TblSaasLlmLicenseAccounts
                .FirstOrDefaultAsync(tbl_saas_llm_license_account => tbl_saas_llm_license_account.LicenseId == licenseId)
                ?? throw new InvalidOperationException(
                    $"License {licenseId} has no credit account; it is opened on the license's first sign-in to valdetorLlmService.");
        }

        /// <summary>
        /// Stamps <c>DateUpdated</c>, saves the payment, detaches it and logs it.
        /// </summary>
        private async Task<TblSaasLlmLicensePayment> SavePaymentAsync(string method, TblSaasLlmLicensePayment payment)
        {
            // Every status or Stripe-id change stamps DateUpdated, and DateCreated is left as it
            // was.
            payment.DateUpdated = DateTime.UtcNow;

            try
            {
                await Context.SaveChangesAsync();
            }
            finally
            {
                // Detaching even when the save fails keeps a rejected edit from being saved by a
                // later call.
                Context.Entry(payment).State = EntityState.Detached;
            }

            LogPayment(method, payment);

            return payment;
        }

        private static void PreparePayment(TblSaasLlmLicensePayment payment)
        {
            // All checks run before the id or the timestamps are assigned. An invalid payment
            // therefore throws with its fields left untouched.
            ArgumentException.ThrowIfNullOrWhiteSpace(payment.LicenseId);
            UsageRepository.ThrowIfInvalidNewPayment(payment.Origin, payment.Status, payment.Amount, payment.Credits, payment.Currency, payment.TopupEntryId);
            UsageRepository.ThrowIfInvalidStripeId(
                payment.StripeCheckoutSessionId, 200, nameof(payment));
            UsageRepository.ThrowIfInvalidStripeId(
                payment.StripePaymentIntentId, 200, nameof(payment));
            UsageRepository.ThrowIfInvalidStripeId(
                payment.StripeInvoiceId, 200, nameof(payment));

            // Ids given by the caller are kept. That is what lets InsertPaymentAsync and
            // TryClaimAutoPaymentAsync recognise a retry.
            if (payment.PaymentId == Guid.Empty)
            {
                payment.PaymentId = Guid.NewGuid();
            }

            // One timestamp feeds both columns, so a new payment's created and updated times are
            // equal.
            DateTime now = DateTime.UtcNow;
            payment.DateCreated = now;
            payment.DateUpdated = now;
        }

        private static void ApplyStripeIds(TblSaasLlmLicensePayment payment, string checkoutSessionId, string paymentIntentId, string invoiceId)
        {
            // All three ids are validated before any is assigned, so a single bad id leaves the
            // payment row untouched.
            UsageRepository.ThrowIfInvalidStripeId(
                checkoutSessionId, 200, nameof(checkoutSessionId));
            UsageRepository.ThrowIfInvalidStripeId(
                paymentIntentId, 200, nameof(paymentIntentId));
            UsageRepository.ThrowIfInvalidStripeId(
                invoiceId, 200, nameof(invoiceId));

            // A null argument keeps the stored value, so a later call can add an invoice id
            // without erasing the session id.
            payment.StripeCheckoutSessionId = checkoutSessionId ?? payment.StripeCheckoutSessionId;
            payment.StripePaymentIntentId = paymentIntentId ?? payment.StripePaymentIntentId;
            payment.StripeInvoiceId = invoiceId ?? payment.StripeInvoiceId;
        }

        /// <summary>
        /// Shared log line for every payment write, carrying the same fields, including the payment
        /// intent id.
        /// </summary>
        private static void LogPayment(string method, TblSaasLlmLicensePayment payment)
        {
            Log.Information(
                "LlmLicenseCreditRepository::{Method} license={LicenseId} payment={PaymentId} origin={Origin} status={Status} amount={Amount} currency={Currency} credits={Credits} topup={TopupEntryId} intent={PaymentIntentId}",
                method, payment.LicenseId, payment.PaymentId, payment.Origin, payment.Status, payment.Amount, payment.Currency, payment.Credits, payment.TopupEntryId, payment.StripePaymentIntentId);
        }

        /// <summary>
        /// Changes a license's monthly allowance, records the change with its
        /// reason and staff member, and returns the previous allowance.
        /// </summary>
        public async Task<decimal> ChangeAllowanceAsync(string licenseId, decimal monthlyAllowance, string reason, string staffMember, DateTime atUtc)
        {
            ArgumentException.ThrowIfNullOrWhiteSpace(licenseId);
            ArgumentException.ThrowIfNullOrWhiteSpace(reason);
            ArgumentException.ThrowIfNullOrWhiteSpace(staffMember);

            // Loads the account tracked, so the edits below are saved. A license without an
            // account throws.
            TblSaasLlmLicenseAccount account = await Context.TblSaasLlmLicenseAccounts
                .FirstOrDefaultAsync(tbl_saas_llm_license_account => tbl_saas_llm_license_account.LicenseId == licenseId)
                ?? throw new InvalidOperationException($"License {licenseId} has no credit account; it is opened on the license's first sign-in to valdetorLlmService.");

            // Keeps the old value for both the change row and the return value.
            decimal before = account.MonthlyAllowance;

            account.MonthlyAllowance = monthlyAllowance;
            account.ModifiedBy = staffMember.Trim();
            account.DateModified = atUtc;

            // Validates the edited account, so a negative allowance throws before anything is
            // written.
            ThrowIfInvalidAccount(account);

            // The change row is added next to the edited account, and the single save below writes
            // both together. Kind comes from ChangeAllowance, and the reason and staff member are
            // trimmed.
            Context.TblSaasLlmLicenseChanges.Add(new TblSaasLlmLicenseChange
            {
                ChangeId = Guid.NewGuid(),
                LicenseId = licenseId,
                Kind = ChangeAllowance,
                Detail = reason.Trim(),
                OldValue = before,
                NewValue = monthlyAllowance,
                StaffMember = staffMember.Trim(),
                Ts = atUtc,
            });

            await Context.SaveChangesAsync();
            // Clearing the whole tracker drops both the account and the change row.
            Context.ChangeTracker.Clear();

            return before;
        }

        /// <summary>
        /// Sets or clears a license's stop limit.
        /// </summary>
        public async Task<TblSaasLlmLicenseAccount> UpdateStopLimitAsync(string licenseId, decimal? stopLimitUsd, string modifiedBy)
        {
            ArgumentException.ThrowIfNullOrWhiteSpace(licenseId);
            ArgumentException.ThrowIfNullOrWhiteSpace(modifiedBy);

            TblSaasLlmLicenseAccount account = await Context.TblSaasLlmLicenseAccounts
                .FirstOrDefaultAsync(tbl_saas_llm_license_account => tbl_saas_llm_license_account.LicenseId == licenseId)
                ?? throw new InvalidOperationException($"License {licenseId} has no credit account; it is opened on the license's first sign-in to valdetorLlmService.");

            // A null argument clears the stop limit. ThrowIfInvalidAccount allows null but rejects
            // a value of zero or below.
            account.StopLimitUsd = stopLimitUsd;
            account.ModifiedBy = modifiedBy.Trim();
            account.DateModified = DateTime.UtcNow;

            ThrowIfInvalidAccount(account);

            await Context.SaveChangesAsync();
            Context.Entry(account).State = EntityState.Detached;

            return account;
        }

        /// <summary>
        /// Sets a license's auto top-up switch, threshold and amount.
        /// </summary>
        public async Task<TblSaasLlmLicenseAccount> UpdateAutoTopUpAsync(string licenseId, bool enabled, decimal below, decimal amount, string modifiedBy)
        {
            ArgumentException.ThrowIfNullOrWhiteSpace(licenseId);
            ArgumentException.ThrowIfNullOrWhiteSpace(modifiedBy);

            TblSaasLlmLicenseAccount account = await Context.TblSaasLlmLicenseAccounts
                .FirstOrDefaultAsync(tbl_saas_llm_license_account => tbl_saas_llm_license_account.LicenseId == licenseId)
                ?? throw new InvalidOperationException($"License {licenseId} has no credit account; it is opened on the license's first sign-in to valdetorLlmService.");

            // The threshold and amount are validated even when enabled is false.
            account.AutoTopupEnabled = enabled;
            account.AutoTopupBelow = below;
            account.AutoTopupAmount = amount;
            account.ModifiedBy = modifiedBy.Trim();
            account.DateModified = DateTime.UtcNow;

            ThrowIfInvalidAccount(account);

            await Context.SaveChangesAsync();
            Context.Entry(account).State = EntityState.Detached;

            return account;
        }

        /// <summary>
        /// Sets a license's monthly allowance and stop limit.
        /// </summary>
        public async Task<TblSaasLlmLicenseAccount> UpdateAccountAsync(string licenseId, decimal monthlyAllowance, decimal? stopLimitUsd, string modifiedBy)
        {
            ArgumentException.ThrowIfNullOrWhiteSpace(licenseId);
            ArgumentException.ThrowIfNullOrWhiteSpace(modifiedBy);

            TblSaasLlmLicenseAccount account = await Context.TblSaasLlmLicenseAccounts
                .FirstOrDefaultAsync(tbl_saas_llm_license_account => tbl_saas_llm_license_account.LicenseId == licenseId)
                ?? throw new InvalidOperationException($"License {licenseId} has no credit account; it is opened on the license's first sign-in to valdetorLlmService.");

            // Both values are written before validation, so either one can make the update throw,
            // and nothing is saved then.
            account.MonthlyAllowance = monthlyAllowance;
            account.StopLimitUsd = stopLimitUsd;
            account.ModifiedBy = modifiedBy.Trim();
            account.DateModified = DateTime.UtcNow;

            ThrowIfInvalidAccount(account);

            await Context.SaveChangesAsync();
            Context.Entry(account).State = EntityState.Detached;

            return account;
        }

        /// <summary>
        /// The unmetered LLM service cost events that finished within a time
        /// window.
        /// </summary>
        public async Task<List<LlmServiceRequestCostRow>> LoadRequestCostWindowAsync(
            DateTime fromUtc,
            DateTime toUtc)
        {
            // Keeps unmetered "llm_service" events whose AttemptFinishedAt falls in the half-open
            // window [fromUtc, toUtc). A null Tool is reported as "search_events". The estimated
            // cost is kept only when EstimateCode is null or "observed": a code of "observed"
            // keeps EstimatedCostUsd, while any other code gives null.
            return await Context.TblCentralCostEvents
                .AsNoTracking()
                .Where(e =>
                    e.UsageMetered == false
                    && e.CallerKind == "llm_service"
                    && e.AttemptFinishedAt >= fromUtc
                    && e.AttemptFinishedAt < toUtc)
                .Select(e => new LlmServiceRequestCostRow
                {
                    CallerKind = e.CallerKind,
                    Tool = e.Tool ?? "search_events",
                    Source = e.Source,
                    ClientVersion = e.ValdetorClientVersion,
                    Outcome = e.Outcome,
                    EstimateCode = e.EstimateCode,
                    Budget = e.BudgetKind,
                    EstimatedCost = e.EstimateCode == null || e.EstimateCode == "observed"
                        ? e.EstimatedCostUsd
                        : (decimal?)null,
                    DurationMs = e.DurationMs,
                })
                .ToListAsync();
        }
    }
}

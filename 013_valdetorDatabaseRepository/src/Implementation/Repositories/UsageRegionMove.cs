using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata;
using valdetor.DatabaseRepository.Models;
using Serilog;

namespace valdetor.DatabaseRepository.Implementation.Repositories;

//
// The copy of a region's metering out of its own database and up to production, against the
// source database's context and production's context. Copying is not deleting: nothing is
// removed from the region, and a later run -- plan or move -- is refused if any tenant is already
// on production, because the refusal is what makes a second run impossible.
//
public sealed class UsageRegionMove
{
    public UsageRegionMove(ValdetorContext regionDatabase, ValdetorContext production, string region)
    {
        ArgumentNullException.ThrowIfNull(regionDatabase);
        ArgumentNullException.ThrowIfNull(production);
        ArgumentException.ThrowIfNullOrWhiteSpace(region);
        // Copying a context onto itself would find every tenant already present, or would write
        // rows over their own source.
        if (ReferenceEquals(regionDatabase, production))
            throw new ArgumentException("The region's database and the production database are the same context.", nameof(production));
        // The region must pass UsageTenantRegistry.IsRegionName before anything is read.
        if (!UsageTenantRegistry.IsRegionName(region))
            throw new ArgumentException($"'{region}' is not another region's name: 2 to 20 lower-case letters a-z, never 'home'.", nameof(region));

        _regionDatabase = regionDatabase;
        _production = production;
        _region = region;
    }

    //
    // Reads what would be copied and where it would go, and refuses only what the move refuses.
    // Writes nothing.
    //
    public async Task<UsageRegionMovePlan> PlanAsync()
    {
        var tenants = await ReadRegionTenantsAsync();
        var rows = new List<UsageRegionMoveTenant>();
        var known = new List<Guid>();

        foreach (var tenant in tenants)
        {
            var source = await ReadUsageAsync(_regionDatabase, tenant.TenantId);
            var target = await ReadUsageAsync(_production, tenant.TenantId);
            var movingIds = source.CostEvents.Select((TblCentralCostEvent costEvent) => costEvent.EventId).ToList();
            // The short-circuit skips the query when nothing is moving. Any cost event id that
            // already exists on production refuses the tenant, even when no other usage row is
            // there.
            var costEventsOnProduction = movingIds.Count > 0 && await _production.TblCentralCostEvents.AsNoTracking().AnyAsync(tbl_central_cost_event => movingIds.Contains(tbl_central_cost_event.EventId));
            // A tenant is refused if production already holds anything of it: a registry row, a
            // tbl_tenant row, an account, entries, payments, email claims, or one of its moving
            // cost events. This check is what keeps a second run from copying twice.
            var refused = target.Account is not null
                       || target.Entries.Count > 0
                       || target.Payments.Count > 0
                       || target.Notifications.Count > 0
                       || costEventsOnProduction
                       || await _production.TblSaasUsageTenants.AsNoTracking().AnyAsync(tbl_saas_usage_tenant => tbl_saas_usage_tenant.TenantId == tenant.TenantId)
                       || await _production.TblTenants.AsNoTracking().AnyAsync(tbl_tenant => tbl_tenant.TenantId == tenant.TenantId);

            if (refused)
                known.Add(tenant.TenantId);

            // The earlier cost records are the tenant's cost events on production whose ids are
            // not among those being copied. An empty target gives count 0 and null first and last
            // times.
            rows.Add(new UsageRegionMoveTenant(tenant.TenantId, tenant.Name, FiguresOf(source), FiguresOf(target), EarlierOf(EarlierCostEvents(source, target))));
        }

        return new UsageRegionMovePlan(_region, UsageNewAccount.CurrencyOfRegion(_region), rows, known);
    }

    //
    // Copies the region's metering onto production in one transaction, then reads the result back
    // against what was read before writing. Any disagreement rolls the whole thing back; so does
    // a refusal, which is returned with nothing written. Outcome Moved commits what was written
    // and returns the before/after tallies.
    //
    public async Task<UsageRegionMoveResult> MoveAsync()
    {
        var plan = await PlanAsync();
        if (plan.IsRefused)
        {
            Log.Warning("UsageRegionMove REFUSED region={Region}: {Count} tenant(s) already on production: {Tenants}; {Metered} tenant(s) with an earlier cost record marked metered: {MeteredTenants}",
                        _region, plan.AlreadyOnProduction.Count, string.Join(", ", plan.AlreadyOnProduction), plan.EarlierMetered.Count, string.Join(", ", plan.EarlierMetered));
            return new UsageRegionMoveResult(UsageRegionMoveOutcome.Refused, plan, Array.Empty<string>());
        }

        // The tenant list is read again rather than taken from the plan. It is the same query, so
        // it yields the same tenants in TenantId order.
        var tenants = await ReadRegionTenantsAsync();
        var currency = UsageNewAccount.CurrencyOfRegion(_region);
        // One timestamp serves as DateModified on every registry row written in this run.
        var utcNow = DateTime.UtcNow;

        var read = new Dictionary<Guid, TenantUsage>();
        var earlierBefore = new Dictionary<Guid, List<TblCentralCostEvent>>();

        var transaction = await _production.Database.BeginTransactionAsync();
        try
        {
            foreach (var tenant in tenants)
            {
                var usage = await ReadUsageAsync(_regionDatabase, tenant.TenantId);
                read[tenant.TenantId] = usage;
                // This snapshot of production's earlier cost records is taken inside the
                // transaction but before anything is added. The check after the save compares
                // against it, so any change to those rows shows up as a difference.
                earlierBefore[tenant.TenantId] = EarlierCostEvents(usage, await ReadUsageAsync(_production, tenant.TenantId));
                AddToProduction(tenant, usage, currency, utcNow);
            }

            await _production.SaveChangesAsync();
            // This detaches the rows just saved. The context then holds nothing from the write,
            // and the check below is made from database reads alone.
            _production.ChangeTracker.Clear();

            // A second read, compared column for column with what was read from the region.
            var differences = new List<string>();
            var moved = new List<UsageRegionMoveTenant>();
            foreach (var tenant in tenants)
            {
                var usage = read[tenant.TenantId];
                var copy = await ReadUsageAsync(_production, tenant.TenantId);
                var registry = await _production.TblSaasUsageTenants.AsNoTracking()
                                                .FirstOrDefaultAsync(tbl_saas_usage_tenant => tbl_saas_usage_tenant.TenantId == tenant.TenantId);
                var earlier = earlierBefore[tenant.TenantId];
                differences.AddRange(Differences(tenant, registry, usage, copy, earlier, currency));
                moved.Add(new UsageRegionMoveTenant(tenant.TenantId, tenant.Name, FiguresOf(usage), FiguresOf(copy), EarlierOf(earlier)));
            }

            // The plan is kept as it was, with only its tenant figures replaced by the
            // read-versus-copy tallies.
            var result = plan with { Tenants = moved };
            if (differences.Count > 0)
            {
                // The rollback happens before the method returns, so a RolledBack outcome never
                // leaves rows on production. An exception anywhere in the try reaches the finally
                // without a commit, and disposing an uncommitted transaction rolls it back.
                await transaction.RollbackAsync();
                Log.Error("UsageRegionMove ROLLED BACK region={Region}: {Count} difference(s) after the copy: {Differences}", _region, differences.Count, string.Join(" | ", differences));
                return new UsageRegionMoveResult(UsageRegionMoveOutcome.RolledBack, result, differences);
            }

            await transaction.CommitAsync();
            Log.Information("UsageRegionMove MOVED region={Region} tenants={Tenants} currency={Currency}", _region, tenants.Count, currency);
            return new UsageRegionMoveResult(UsageRegionMoveOutcome.Moved, result, Array.Empty<string>());
        }
        finally
        {
            // Disposal runs on every path: commit, rollback, refusal inside the loop, or
            // exception.
            await transaction.DisposeAsync();
        }
    }

    //
    // The usage tenants in the source database, with their names off the source's own tbl_tenant
    // rows. A source holding a tenant of another region is not a database that meters its own
    // tenants, and is refused.
    //
    private async Task<List<RegionTenant>> ReadRegionTenantsAsync()
    {
        var usageTenants = await _regionDatabase.TblSaasUsageTenants.AsNoTracking()
                                                .OrderBy(tbl_saas_usage_tenant => tbl_saas_usage_tenant.TenantId)
                                                .ToListAsync();
        // A region's own database registers its tenants under region "home". Any other value there
        // means the source is not a region database.
        var foreign = usageTenants.Where(row => !string.Equals(row.Region, "home", StringComparison.Ordinal)).ToList();
        if (foreign.Count > 0)
            throw new InvalidOperationException(
                "The region's database holds tenants of another region (" + string.Join(", ", foreign.Select(row => $"{row.TenantId} '{row.Region}'")) + "): it is not a database that meters its own tenants. Nothing was moved.");

        var names = await _regionDatabase.TblTenants.AsNoTracking()
                                         .Select(tbl_tenant => new { tbl_tenant.TenantId, tbl_tenant.Name, tbl_tenant.DisplayName })
                                         .ToDictionaryAsync(tenant => tenant.TenantId);

        var tenants = new List<RegionTenant>();
        foreach (var usageTenant in usageTenants)
        {
            if (!names.TryGetValue(usageTenant.TenantId, out var name))
                throw new InvalidOperationException($"Usage tenant {usageTenant.TenantId} has no tbl_tenant row in the region's database. Nothing was moved.");

            // DisplayName is used when it has text; otherwise Name is used. Either is trimmed
            // before the length check.
            var displayName = string.IsNullOrWhiteSpace(name.DisplayName) ? name.Name : name.DisplayName;
            var trimmed = displayName?.Trim() ?? string.Empty;
            // A whitespace-only or missing name trims to length 0 and is refused. A name of 257
            // characters after trimming is refused as well.
            if (trimmed.Length == 0 || trimmed.Length > 256)
                throw new InvalidOperationException($"Tenant {usageTenant.TenantId}'s name is not 1 to {256} characters, which production's registry requires. Nothing was moved.");

            tenants.Add(new RegionTenant(usageTenant.TenantId, trimmed, usageTenant.DateCreated));
        }

        return tenants;
    }

    //
    // One tenant's metering out of one database: the account, its entries, payments, email
    // claims, and cost events.
    //
    private static async Task<TenantUsage> ReadUsageAsync(ValdetorContext context, Guid tenantId)
    {
        var account = await context.TblSaasUsageAccounts.AsNoTracking()
                                   .FirstOrDefaultAsync(tbl_saas_usage_account => tbl_saas_usage_account.TenantId == tenantId);
        var entries = await context.TblSaasUsageEntries.AsNoTracking()
                                   .Where(tbl_saas_usage_entry => tbl_saas_usage_entry.TenantId == tenantId)
                                   .OrderBy(tbl_saas_usage_entry => tbl_saas_usage_entry.EntryId).ToListAsync();
        var payments = await context.TblSaasUsagePayments.AsNoTracking()
                                    .Where(tbl_saas_usage_payment => tbl_saas_usage_payment.TenantId == tenantId)
                                    .OrderBy(tbl_saas_usage_payment => tbl_saas_usage_payment.PaymentId).ToListAsync();
        var notifications = await context.TblSaasUsageNotifications.AsNoTracking()
                                         .Where(tbl_saas_usage_notification => tbl_saas_usage_notification.TenantId == tenantId)
                                         .OrderBy(tbl_saas_usage_notification => tbl_saas_usage_notification.NotificationId).ToListAsync();
        var costEvents = await context.TblCentralCostEvents.AsNoTracking()
                                      .Where(tbl_central_cost_event => tbl_central_cost_event.TenantId == tenantId)
                                      .OrderBy(tbl_central_cost_event => tbl_central_cost_event.EventId).ToListAsync();

        return new TenantUsage(account, entries, payments, notifications, costEvents);
    }

    //
    // The account, its entries, payments, email claims and cost events carry across as rows,
    // unchanged but for the account's currency, which becomes the region's. The registry row is
    // written afresh on production rather than copied: region this region, no home tenant.
    //
    private void AddToProduction(RegionTenant tenant, TenantUsage usage, string currency, DateTime utcNow)
    {
        // Region, HomeTenantId and DateModified differ from the source registry row. The name is
        // the trimmed display name, and DateCreated is the source's.
        _production.TblSaasUsageTenants.Add(new TblSaasUsageTenant
        {
            TenantId = tenant.TenantId,
            Region = _region,
            HomeTenantId = null,
            TenantName = tenant.Name,
            DateCreated = tenant.DateCreated,
            DateModified = utcNow
        });

        if (usage.Account is not null)
        {
            // Currency is the only account column not copied from the source. The check later
            // exempts it from the column comparison and tests it on its own.
            _production.TblSaasUsageAccounts.Add(new TblSaasUsageAccount
            {
                TenantId = usage.Account.TenantId,
                MonthlyAllowance = usage.Account.MonthlyAllowance,
                Currency = currency,
                AutoTopupEnabled = usage.Account.AutoTopupEnabled,
                AutoTopupBelow = usage.Account.AutoTopupBelow,
                AutoTopupAmount = usage.Account.AutoTopupAmount,
                StopLimitUsd = usage.Account.StopLimitUsd,
                DateCreated = usage.Account.DateCreated,
                CreatedBy = usage.Account.CreatedBy,
                DateModified = usage.Account.DateModified,
                ModifiedBy = usage.Account.ModifiedBy,
                StripeCustomerId = usage.Account.StripeCustomerId,
                HasSavedCard = usage.Account.HasSavedCard,
                AutoTopupPausedReason = usage.Account.AutoTopupPausedReason,
                AutoTopupPausedAt = usage.Account.AutoTopupPausedAt
            });
        }

        // The source rows are added as they were read, untracked and with their own keys. Ids and
        // every other column therefore reach production unchanged.
        _production.TblCentralCostEvents.AddRange(usage.CostEvents);
        _production.TblSaasUsageEntries.AddRange(usage.Entries);
        _production.TblSaasUsagePayments.AddRange(usage.Payments);
        _production.TblSaasUsageNotifications.AddRange(usage.Notifications);
    }

    //
    // The cost events a tenant has on the target that are not among those being copied: the
    // earlier cost records, kept on record as they are, in time order.
    //
    private static List<TblCentralCostEvent> EarlierCostEvents(TenantUsage source, TenantUsage target)
    {
        var movingIds = source.CostEvents.Select(costEvent => costEvent.EventId).ToHashSet();
        return target.CostEvents.Where(costEvent => !movingIds.Contains(costEvent.EventId))
                     .OrderBy(costEvent => costEvent.Ts).ThenBy(costEvent => costEvent.EventId).ToList();
    }

    private static UsageRegionMoveEarlierCostEvents EarlierOf(IReadOnlyList<TblCentralCostEvent> earlier)
        => new(earlier.Count,
               earlier.Count == 0 ? null : earlier.Min(costEvent => costEvent.Ts),
               earlier.Count == 0 ? null : earlier.Max(costEvent => costEvent.Ts),
               earlier.Count(costEvent => costEvent.UsageMetered));

    //
    // Every way one tenant's metering on production fails to be what was read from the region.
    // The registry row must now be the region's own; everything that moved must be on production
    // unchanged in every column but the currency name; and every cost event that moved must be in
    // the same relation to the target as in the source, the earlier cost records left exactly as
    // they were.
    //
    private IEnumerable<string> Differences(
        RegionTenant tenant,
        TblSaasUsageTenant? registry,
        TenantUsage source,
        TenantUsage target,
        IReadOnlyList<TblCentralCostEvent> earlierBefore,
        string currency)
    {
        var who = $"tenant {tenant.TenantId} '{tenant.Name}'";

        if (registry is null
            || !string.Equals(registry.Region, _region, StringComparison.Ordinal)
            || registry.HomeTenantId.HasValue
            || !string.Equals(registry.TenantName, tenant.Name, StringComparison.Ordinal))
            yield return $"{who}: the registry row on production is not region '{_region}' with the tenant's name and no home tenant";

        // The account is compared as a list of zero or one rows. If it is missing on one side
        // only, the counts differ and that is reported.
        foreach (var difference in RowDifferences(who, "account", source.Account is null ? new List<TblSaasUsageAccount> { } : [source.Account], target.Account is null ? new List<TblSaasUsageAccount> { } : [target.Account], account => account.TenantId, nameof(TblSaasUsageAccount.Currency)))
            yield return difference;

        // The stored currency is trimmed before comparing. For example, a stored "EUR " matches a
        // currency of "EUR".
        if (target.Account is { } onTarget && !string.Equals(onTarget.Currency.Trim(), currency, StringComparison.Ordinal))
            yield return $"{who}: the account on production is in '{onTarget.Currency}', not {currency}";

        foreach (var difference in RowDifferences(who, "entry", source.Entries, target.Entries, entry => entry.EntryId))
            yield return difference;

        foreach (var difference in RowDifferences(who, "payment", source.Payments, target.Payments, payment => payment.PaymentId))
            yield return difference;

        foreach (var difference in RowDifferences(who, "email claim", source.Notifications, target.Notifications, notification => notification.NotificationId))
            yield return difference;

        var movingIds = source.CostEvents.Select(costEvent => costEvent.EventId).ToHashSet();
        // Only the target cost events whose ids were in the source are compared here. The rest are
        // checked as earlier cost records below.
        var movedCostEvents = target.CostEvents.Where(costEvent => movingIds.Contains(costEvent.EventId)).ToList();
        foreach (var difference in RowDifferences(who, "cost event", source.CostEvents, movedCostEvents, costEvent => costEvent.EventId))
            yield return difference;

        // The earlier cost records are recomputed from the copy and must match the snapshot taken
        // before writing, row for row and column for column.
        foreach (var difference in RowDifferences(who, "earlier cost record", earlierBefore, EarlierCostEvents(source, target), costEvent => costEvent.EventId))
            yield return difference;
    }

    //
    // Every column disagreement between one source row and its copy, found by machinery rather
    // than a list of typed properties. allowedToDiffer names the columns the copy changes on
    // purpose.
    //
    private IEnumerable<string> RowDifferences<TRow>(string who, string what, IReadOnlyList<TRow> source, IReadOnlyList<TRow> target, Func<TRow, Guid> idOf, params string[] allowedToDiffer) where TRow : class
    {
        // A count mismatch is reported but comparison goes on. Rows missing from production are
        // named one by one below. Extra rows on production show only in this count.
        if (source.Count != target.Count)
            yield return $"{who}: {source.Count} {what} row(s) read, {target.Count} on production";

        var entityType = _production.Model.FindEntityType(typeof(TRow))
                      ?? throw new InvalidOperationException($"{typeof(TRow).Name} is not mapped in the model.");
        // Columns are taken from the EF model of production, so a column added to the entity is
        // compared without changing this code.
        var columns = entityType.GetProperties().Where(property => !allowedToDiffer.Contains(property.Name, StringComparer.Ordinal)).ToList();
        // Ids are expected to be unique within the target rows; ToDictionary throws on a
        // duplicate.
        var onProduction = target.ToDictionary(idOf);

        foreach (var row in source)
        {
            var id = idOf(row);
            if (!onProduction.TryGetValue(id, out var copy))
            {
                yield return $"{who}: {what} {id} is not on production";
                continue;
            }

            foreach (var column in columns)
            {
                var getter = column.GetGetter();
                // Values are compared with object.Equals on the CLR values. A null on both sides
                // counts as equal.
                if (!Equals(getter.GetClrValue(row), getter.GetClrValue(copy)))
                    yield return $"{who}: {what} {id} column {column.GetColumnName()} differs on production";
            }
        }
    }

    private static UsageRegionMoveFigures FiguresOf(TenantUsage usage)
        => new(usage.Account is not null, usage.Account?.Currency.Trim(), usage.Entries.Count, usage.Entries.Sum(entry => entry.Amount), usage.Payments.Count, usage.Notifications.Count, usage.CostEvents.Count);

    private sealed record RegionTenant(Guid TenantId, string Name, DateTime DateCreated);

    private sealed record TenantUsage(TblSaasUsageAccount? Account, List<TblSaasUsageEntry> Entries, List<TblSaasUsagePayment> Payments, List<TblSaasUsageNotification> Notifications, List<TblCentralCostEvent> CostEvents);

    private readonly ValdetorContext _regionDatabase;
    private readonly ValdetorContext _production;
    private readonly string _region;
}

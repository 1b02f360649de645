/*
 * Builds the raw rows of the AI usage report from the central cost-event table, the priced view
 * over it and the SaaS usage ledger, then resolves the display names those rows refer to.
 * ListEventsAsync selects events by timestamp window and attaches whatever the ledger charged for
 * each. ListChargedEventsAsync starts from the ledger instead, selecting by tenant and usage
 * period, so it returns only events that were actually charged. GetNamesAsync takes rows from
 * either list and issues one lookup query per identifier kind. All three read through the single
 * injected context without change tracking and write nothing.
 */
using valdetor.DatabaseRepository.Models;
using Microsoft.EntityFrameworkCore;

namespace valdetor.DatabaseRepository.Implementation.Repositories
{
    /// <summary>
    /// Reads the raw usage and cost-event data the AI usage report is composed from - for the super admin hub
    /// and for a single tenant alike. Every report over it reads that one stream of facts, so the totals never
    /// disagree with one another.
    /// </summary>
    public class AiUsageReportRepository
    {
        // The kinds of cost event the report covers.
        private const string LlmRequest = "llm_request";
        private const string Transcription = "transcription";

        // The caller-kind suffix of cost events left out of the report.
        private const string UnverifiedSuffix = "-unverified";

        /// <summary>
        /// A null context is rejected here, so every query below can use Context without checking
        /// it.
        /// </summary>
        public AiUsageReportRepository(ValdetorContext context)
        {
            ArgumentNullException.ThrowIfNull(context);

            Context = context;
        }

        /// <summary>
        /// Shared by all three methods; every query goes through AsNoTracking, so the repository
        /// only reads.
        /// </summary>
        protected readonly ValdetorContext Context;

        /// <summary>
        /// Every raw cost event, of one tenant or of all of them, timestamped within the given window, together
        /// with the usage the SaaS usage ledger charged for it. An event the ledger never charged is kept with
        /// a charged usage of zero.
        /// </summary>
        public async Task<List<AiUsageEventRow>> ListEventsAsync(
            DateTime fromUtc,
            DateTime toUtc,
            Guid? tenantId,
            string? region = null)
        {
            // The window is half-open, and equal bounds leave it empty, so they are rejected too;
            // for example, 00:00 to 00:00 throws, while 00:00 to 00:01 is accepted.
            if (toUtc <= fromUtc)
            {
                throw new ArgumentException(
                    $"The period must end after it starts ({fromUtc:o} to {toUtc:o}).", nameof(toUtc));
            }

            // The query stays unexecuted and is composed further below and reused by the ledger
            // join, so both queries apply the same kind, caller, window, tenant and region
            // filters. An event with a null CallerKind is kept, and the upper bound is exclusive,
            // so an event stamped exactly at toUtc falls into the next window.
            var rawEvents = Context.TblCentralCostEvents.AsNoTracking()
                .Where(tbl_central_cost_event =>
                    (tbl_central_cost_event.Kind == LlmRequest || tbl_central_cost_event.Kind == Transcription)
                    && (tbl_central_cost_event.CallerKind == null || !tbl_central_cost_event.CallerKind.EndsWith(UnverifiedSuffix))
                    && tbl_central_cost_event.Ts >= fromUtc
                    && tbl_central_cost_event.Ts < toUtc);

            if (tenantId.HasValue)
            {
                // Copying the value into a plain Guid local makes the expression compare against a
                // non-nullable parameter rather than reading .Value inside the query.
                var tenant = tenantId.Value;
                rawEvents = rawEvents.Where(tbl_central_cost_event => tbl_central_cost_event.TenantId == tenant);
            }

            // Narrowed to a data region, this keeps only the tenants the region sync found homed on it.
            if (region != null)
            {
                // The region test is a correlated subquery per event, so an event is kept only
                // when the tenant table holds a row pairing its tenant with that region.
                rawEvents = rawEvents.Where(tbl_central_cost_event => Context.TblSaasUsageTenants.Any(tbl_saas_usage_tenant => tbl_saas_usage_tenant.TenantId == tbl_central_cost_event.TenantId && tbl_saas_usage_tenant.Region == region));
            }

            // This is an inner join, so an event with no matching row in the priced view is left
            // out of the result even if it passed every filter above.
            var events = await rawEvents
                .Join(
                    Context.VwCentralCostEventPriceds,
                    tbl_central_cost_event => tbl_central_cost_event.EventId,
                    vw_central_cost_event_priced => vw_central_cost_event_priced.EventId,
                    (tbl_central_cost_event, vw_central_cost_event_priced) => new
                    {
                        tbl_central_cost_event.EventId,
                        tbl_central_cost_event.TenantId,
                        tbl_central_cost_event.TenantName,
                        tbl_central_cost_event.LicenseKey,
                        tbl_central_cost_event.ProjectId,
                        tbl_central_cost_event.ProjectName,
                        tbl_central_cost_event.UserId,
                        tbl_central_cost_event.ModelId,
                        tbl_central_cost_event.Module,
                        tbl_central_cost_event.FeatureKind,
                        tbl_central_cost_event.CallerKind,
                        tbl_central_cost_event.RunReference,
                        tbl_central_cost_event.DrawingId,
                        tbl_central_cost_event.BackfillReference,
                        tbl_central_cost_event.OnTenantsOwnProvider,
                        tbl_central_cost_event.InputTokens,
                        tbl_central_cost_event.OutputTokens,
                        tbl_central_cost_event.CacheReadTokens,
                        tbl_central_cost_event.CacheWriteTokens,
                        tbl_central_cost_event.Kind,
                        tbl_central_cost_event.DirectCostUsd,
                        vw_central_cost_event_priced.EstimatedCostUsd,
                        tbl_central_cost_event.Ts,
                    })
                .ToListAsync();

            // A second round trip reuses the filtered event query as the join target, so only
            // ledger entries whose CostEventId points at a selected event are read. Entries with a
            // null CostEventId never match, and only entries of kind "charge" count.
            var charges = await Context.TblSaasUsageEntries.AsNoTracking()
                .Join(
                    rawEvents,
                    tbl_saas_usage_entry => tbl_saas_usage_entry.CostEventId,
                    tbl_central_cost_event => (Guid?)tbl_central_cost_event.EventId,
                    (tbl_saas_usage_entry, tbl_central_cost_event) => new { tbl_saas_usage_entry, tbl_central_cost_event })
                .Where(pair => pair.tbl_saas_usage_entry.Kind == "charge")
                .Select(pair => new
                {
                    pair.tbl_central_cost_event.EventId,
                    pair.tbl_saas_usage_entry.Amount,
                })
                .ToListAsync();

            // The ledger writes a charge as its negative, so it is negated back to a usage quantity.
            var chargedByEvent = charges.GroupBy(charge => charge.EventId)
                .ToDictionary(group => group.Key, group => -group.Sum(charge => charge.Amount));

            return events
                .Select(row =>
                {
                    // An event that the ledger never charged gets 0. Two charge entries of -3 and
                    // -2 for one event sum to -5 and are stored as 5.
                    var charged = chargedByEvent.TryGetValue(row.EventId, out var amount) ? amount : 0;

                    // LicenseId carries the license key only for events without a tenant. Missing
                    // token counts become 0, and IsBackfill is true whenever a backfill reference
                    // is present.
                    return new AiUsageEventRow
                    {
                        EventId = row.EventId,
                        TenantId = row.TenantId,
                        TenantName = row.TenantName,
                        LicenseId = row.TenantId == null ? row.LicenseKey : null,
                        ProjectId = row.ProjectId,
                        ProjectName = row.ProjectName,
                        UserId = row.UserId,
                        ModelId = row.ModelId,
                        Module = row.Module,
                        FeatureKind = row.FeatureKind,
                        CallerKind = row.CallerKind,
                        RunReference = row.RunReference,
                        DrawingId = row.DrawingId,
                        IsBackfill = row.BackfillReference != null,
                        InputTokens = row.InputTokens ?? 0,
                        OutputTokens = row.OutputTokens ?? 0,
                        CacheReadTokens = row.CacheReadTokens ?? 0,
                        CacheWriteTokens = row.CacheWriteTokens ?? 0,
                        OnTenantsOwnProvider = row.OnTenantsOwnProvider,

                        // Own-provider usage bills the tenant nothing. Otherwise the recorded DirectCostUsd wins;
                        // only a transcription carrying none falls back to the reporting price-list row
                        // (VwCentralCostEventPriced supplies it), and a token event is always priced on the
                        // adapter's side.
                        CostUsd = row.OnTenantsOwnProvider
                            ? 0
                            : PricedCost(row.Kind, row.DirectCostUsd, row.EstimatedCostUsd),

                        ChargedUsage = charged,

                        Ts = row.Ts,
                    };
                })
                .ToList();
        }

        /// <summary>
        /// Given a transcription with no direct cost, this returns the view's estimate. Any other
        /// case returns the direct cost as recorded, so an llm_request with no direct cost yields
        /// null.
        /// </summary>
        private static decimal? PricedCost(string kind, decimal? directCostUsd, decimal? estimatedCostUsd)
        {
            return kind == Transcription && directCostUsd == null
                ? estimatedCostUsd
                : directCostUsd;
        }

        /// <summary>
        /// The raw cost events the roll-up charged in a tenant's given usage period - the figure every total
        /// the report carries is derived from, rebuilt here as per-event rows.
        /// </summary>
        public async Task<List<AiUsageEventRow>> ListChargedEventsAsync(
            Guid tenantId,
            string period,
            string? region = null)
        {
            // The period is matched against the ledger's Period by exact string equality, so it
            // must be written the same way the ledger stores it.
            ArgumentException.ThrowIfNullOrWhiteSpace(period);

            // Selection here is driven by the ledger's tenant and period rather than by event
            // timestamps, so an event may be listed even if its Ts lies outside the period's
            // calendar span.
            var ledger = Context.TblSaasUsageEntries.AsNoTracking();

            var rawEvents = Context.TblCentralCostEvents.AsNoTracking();

            // The join yields one row per charge entry, so an event charged several times appears
            // several times here. The region test does not depend on the pair, so if the tenant is
            // not homed on the region, the whole result is empty.
            var charges = await ledger
                .Join(
                    rawEvents,
                    tbl_saas_usage_entry => tbl_saas_usage_entry.CostEventId,
                    tbl_central_cost_event => (Guid?)tbl_central_cost_event.EventId,
                    (tbl_saas_usage_entry, tbl_central_cost_event) => new { tbl_saas_usage_entry, tbl_central_cost_event })
                .Where(
                    pair =>
                        pair.tbl_saas_usage_entry.TenantId == tenantId
                        && pair.tbl_saas_usage_entry.Period == period
                        && pair.tbl_saas_usage_entry.Kind == "charge"
                        && (region == null || Context.TblSaasUsageTenants.Any(tbl_saas_usage_tenant => tbl_saas_usage_tenant.TenantId == tenantId && tbl_saas_usage_tenant.Region == region)))
                .Select(
                    pair =>
                        new
                        {
                            pair.tbl_central_cost_event.EventId,
                            pair.tbl_central_cost_event.TenantId,
                            pair.tbl_central_cost_event.TenantName,
                            pair.tbl_central_cost_event.ProjectId,
                            pair.tbl_central_cost_event.ProjectName,
                            pair.tbl_central_cost_event.UserId,
                            pair.tbl_central_cost_event.ModelId,
                            pair.tbl_central_cost_event.Module,
                            pair.tbl_central_cost_event.FeatureKind,
                            pair.tbl_central_cost_event.CallerKind,
                            pair.tbl_central_cost_event.RunReference,
                            pair.tbl_central_cost_event.DrawingId,
                            pair.tbl_central_cost_event.BackfillReference,
                            pair.tbl_central_cost_event.InputTokens,
                            pair.tbl_central_cost_event.OutputTokens,
                            pair.tbl_central_cost_event.CacheReadTokens,
                            pair.tbl_central_cost_event.CacheWriteTokens,
                            pair.tbl_central_cost_event.Ts,
                            pair.tbl_saas_usage_entry.Amount,
                        })
                .ToListAsync();

            // Grouping collapses the repeated rows back to one per event. Event fields are
            // identical within a group, so First is enough, and the amounts are summed and negated
            // as in ListEventsAsync. Price, license and own-provider fields are not read here, so
            // CostUsd is null and the others keep their defaults. Row order follows the query
            // results, which have no ordering.
            return charges.GroupBy(charge => charge.EventId)
                .Select(group =>
                {
                    var row = group.First();

                    return new AiUsageEventRow
                    {
                        EventId = row.EventId,
                        TenantId = row.TenantId,
                        TenantName = row.TenantName,
                        ProjectId = row.ProjectId,
                        ProjectName = row.ProjectName,
                        UserId = row.UserId,
                        ModelId = row.ModelId,
                        Module = row.Module,
                        FeatureKind = row.FeatureKind,
                        CallerKind = row.CallerKind,
                        RunReference = row.RunReference,
                        DrawingId = row.DrawingId,
                        IsBackfill = row.BackfillReference != null,
                        InputTokens = row.InputTokens ?? 0,
                        OutputTokens = row.OutputTokens ?? 0,
                        CacheReadTokens = row.CacheReadTokens ?? 0,
                        CacheWriteTokens = row.CacheWriteTokens ?? 0,
                        CostUsd = null,
                        ChargedUsage = -group.Sum(charge => charge.Amount),
                        Ts = row.Ts,
                    };
                })
                .ToList();
        }

        /// <summary>
        /// The human-readable name behind each identifier the rows carry - a tenant, a project, a user or a
        /// drawing - read from the application database.
        /// </summary>
        public async Task<AiUsageNames> GetNamesAsync(IReadOnlyCollection<AiUsageEventRow> rows)
        {
            // An empty collection still sends the five lookups with empty id lists, which match
            // nothing and produce empty dictionaries.
            ArgumentNullException.ThrowIfNull(rows);

            // OfType<Guid> drops null identifiers, so rows without a tenant, project, user or
            // drawing add nothing to the lookups.
            var tenantIds = rows.Select(row => row.TenantId)
                .OfType<Guid>()
                .Distinct()
                .ToList();
            var projectIds = rows.Select(row => row.ProjectId)
                .OfType<Guid>()
                .Distinct()
                .ToList();
            var userIds = rows.Select(row => row.UserId)
                .OfType<Guid>()
                .Distinct()
                .ToList();
            var drawingIds = rows.Select(row => row.DrawingId)
                .OfType<Guid>()
                .Distinct()
                .ToList();

            // The tenant's DisplayName is used unless it is blank or whitespace, in which case
            // Name is used instead.
            var tenants = await Context.TblTenants.AsNoTracking()
                .Where(tbl_tenant => tenantIds.Contains(tbl_tenant.TenantId))
                .Select(tbl_tenant => new { tbl_tenant.TenantId, tbl_tenant.DisplayName, tbl_tenant.Name })
                .ToListAsync();

            // A project id is looked up in both project tables, because the rows do not record
            // which table it came from.
            var trackedProjects = await Context.TblProjects.AsNoTracking()
                .Where(tbl_project => projectIds.Contains(tbl_project.ProjectId))
                .Select(tbl_project => new { Id = tbl_project.ProjectId, tbl_project.Name })
                .ToListAsync();

            // An id found in both tables is resolved below by taking the first entry. The tracked
            // projects come first in the concatenation, so their name wins.
            var piProjects = await Context.TblPiProjects.AsNoTracking()
                .Where(tbl_pi_project => projectIds.Contains(tbl_pi_project.PiProjectId))
                .Select(tbl_pi_project => new { Id = tbl_pi_project.PiProjectId, tbl_pi_project.Name })
                .ToListAsync();

            // A user with a blank DisplayName falls back to the Emails value, whatever form that
            // field holds.
            var users = await Context.TblUsers.AsNoTracking()
                .Where(tbl_user => userIds.Contains(tbl_user.UserId))
                .Select(tbl_user => new { tbl_user.UserId, tbl_user.DisplayName, tbl_user.Emails })
                .ToListAsync();

            var drawings = await Context.TblBpmnDiagrams.AsNoTracking()
                .Where(tbl_bpmn_diagram => drawingIds.Contains(tbl_bpmn_diagram.BpmnDiagramId))
                .Select(tbl_bpmn_diagram => new { tbl_bpmn_diagram.BpmnDiagramId, tbl_bpmn_diagram.Name })
                .ToListAsync();

            // Ids with no matching row are simply absent from these dictionaries, so a caller must
            // treat a missing key as an unknown name rather than expect every row's id to be
            // present.
            return new AiUsageNames
            {
                Tenants = tenants.ToDictionary(
                    tenant => tenant.TenantId,
                    tenant => string.IsNullOrWhiteSpace(tenant.DisplayName) ? tenant.Name : tenant.DisplayName),
                Projects = trackedProjects.Concat(piProjects).GroupBy(project => project.Id)
                    .ToDictionary(group => group.Key, group => group.First().Name),
                Users = users.ToDictionary(
                    user => user.UserId,
                    user => string.IsNullOrWhiteSpace(user.DisplayName) ? user.Emails : user.DisplayName),
                Drawings = drawings.ToDictionary(drawing => drawing.BpmnDiagramId, drawing => drawing.Name),
            };
        }
    }
}

/*
 * Totals a tenant's billable AI cost and groups usage entries by period and kind through Entity
 * Framework queries. Both methods check whether the provider is SQLite and, if so, load rows into
 * memory and aggregate there. Otherwise they aggregate in the database. Grouped totals are sorted
 * by period and then kind with ordinal comparison on both paths, so callers get the same order
 * either way.
 */
using valdetor.DatabaseRepository.Models;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using valdetor.Helpers;

namespace valdetor.DatabaseRepository.Implementation.Repositories
{
    public partial class UsageRepository
    {
        /// <summary>
        /// Sums the estimated cost of the tenant's LLM requests and transcriptions in [fromUtc, toUtc),
        /// skipping unverified callers and events run on the tenant's own provider or backfilled.
        /// </summary>
        public async Task<decimal> GetBillableAiCostUsdAsync(Guid tenantId, DateTime fromUtc, DateTime toUtc)
        {
            // An event is dropped only when its base-table row with the same EventId is flagged,
            // so a view row with no base row is still counted. A null CallerKind counts as
            // verified, and a null price adds 0.
            var costs = Context.VwCentralCostEventPriceds
                .AsNoTracking()
                .Where(vw_central_cost_event_priced =>
                    vw_central_cost_event_priced.TenantId == tenantId
                    && (vw_central_cost_event_priced.Kind == "llm_request" || vw_central_cost_event_priced.Kind == "transcription")
                    && (vw_central_cost_event_priced.CallerKind == null || !vw_central_cost_event_priced.CallerKind.EndsWith("-unverified"))
                    && vw_central_cost_event_priced.Ts >= fromUtc
                    && vw_central_cost_event_priced.Ts < toUtc
                    && !Context.TblCentralCostEvents.Any(tbl_central_cost_event =>
                        tbl_central_cost_event.EventId == vw_central_cost_event_priced.EventId
                        && (tbl_central_cost_event.OnTenantsOwnProvider || tbl_central_cost_event.BackfillReference != null)))
                .Select(vw_central_cost_event_priced => vw_central_cost_event_priced.EstimatedCostUsd ?? 0m);

            if (Context.Database.IsSqlite())
            {
                // SQLite cannot sum decimals server side.
                var values = await costs.ToListAsync();
                // An empty list sums to 0m.
                return values.Sum();
            }

            return await costs.SumAsync();
        }

        /// <summary>
        /// The caller applies any filtering to the query before passing it in.
        /// </summary>
        private async Task<List<UsagePeriodKindTotal>> SumByPeriodAndKindAsync(IQueryable<TblSaasUsageEntry> query)
        {
            if (Context.Database.IsSqlite())
            {
                // Only the three needed columns are loaded, not whole entities.
                var rows = await query
                    .Select(tbl_saas_usage_entry => new { tbl_saas_usage_entry.Period, tbl_saas_usage_entry.Kind, tbl_saas_usage_entry.Amount })
                    .ToListAsync();

                // Rows with the same Period and Kind merge into one total. For example, amounts 2
                // and 3 under one pair give 5.
                return rows
                    .GroupBy(row => new { row.Period, row.Kind })
                    .Select(group => new UsagePeriodKindTotal(group.Key.Period, group.Key.Kind, group.Sum(row => row.Amount)))
                    .OrderBy(total => total.Period, StringComparer.Ordinal)
                    .ThenBy(total => total.Kind, StringComparer.Ordinal)
                    .ToList();
            }

            // Grouping and summing run in the database, but sorting happens in memory with ordinal
            // comparison, so the database collation does not affect the order.
            var totals = await query
                .GroupBy(tbl_saas_usage_entry => new { tbl_saas_usage_entry.Period, tbl_saas_usage_entry.Kind })
                .Select(group => new { group.Key.Period, group.Key.Kind, Amount = group.Sum(tbl_saas_usage_entry => tbl_saas_usage_entry.Amount) })
                .ToListAsync();

            return totals
                .Select(total => new UsagePeriodKindTotal(total.Period, total.Kind, total.Amount))
                .OrderBy(total => total.Period, StringComparer.Ordinal)
                .ThenBy(total => total.Kind, StringComparer.Ordinal)
                .ToList();
        }
    }
}

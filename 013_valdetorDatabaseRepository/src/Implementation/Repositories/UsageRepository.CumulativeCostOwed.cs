/*
 * Finds metered AI-agent LLM request cost events that have a session, a model and an estimated
 * price, and whose tenant's usage account was created no later than the run start. It then
 * compares each event's estimate with the charges already recorded against it and keeps events
 * whose remainder reaches a minimum, ordered by timestamp. On SQLite the charges are totalled in
 * memory; otherwise the database does it in one query.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using valdetor.DatabaseRepository.Models;

namespace valdetor.DatabaseRepository.Implementation.Repositories
{
	public partial class UsageRepository
	{
		/// <summary>
		/// The minimum is inclusive: an estimate of 0.50 with 0.20 charged leaves 0.30, which
		/// passes a minimum of 0.30.
		/// </summary>
		public virtual async Task<List<UsageCumulativeCostOwed>> CumulativeCostOwedAsync (decimal minimumOwedUsd)
		{
			// Only composed here; each branch below executes it.
			var executions = Context.VwCentralCostEventPriceds
				.AsNoTracking ()
				.Join (
					Context.TblCentralCostEvents.AsNoTracking (),
					vw_central_cost_event_priced => vw_central_cost_event_priced.EventId,
					tbl_central_cost_event => tbl_central_cost_event.EventId,
					(vw_central_cost_event_priced, tbl_central_cost_event) =>
						new {
							vw_central_cost_event_priced,
							tbl_central_cost_event
						})
				.Where (@t0 => @t0.tbl_central_cost_event.Kind == "llm_request"
					&& @t0.tbl_central_cost_event.CallerKind == "ai_agent"
					&& @t0.tbl_central_cost_event.UsageMetered
					&& @t0.tbl_central_cost_event.SessionId != null
					&& @t0.tbl_central_cost_event.ModelId != null
					&& @t0.vw_central_cost_event_priced.EstimatedCostUsd != null && Context.TblSaasUsageAccounts.Any (
						tbl_saas_usage_account => tbl_saas_usage_account.TenantId == @t0.tbl_central_cost_event.TenantId
							&& @t0.tbl_central_cost_event.RunStartedAt >= tbl_saas_usage_account.DateCreated))
				.Select (@t0 => new {
					Cost = @t0.vw_central_cost_event_priced,
					@t0.tbl_central_cost_event.RunStartedAt,
					@t0.tbl_central_cost_event.UserId,
					@t0.tbl_central_cost_event.FeatureKind,
					@t0.tbl_central_cost_event.Ts
				});
			if (Context.Database.IsSqlite ())
			{
				// SQLite has no decimal in its type system,
				// so the sum is taken over the charges rather than aggregated by the server.
				var executed = await executions.ToListAsync ();
				// Restricts the charge lookup to the events just read rather than scanning every
				// charge.
				List<Guid> eventIds = executed.Select (row => row.Cost.EventId).ToList ();
				var charges = Context.TblSaasUsageEntries
					.AsNoTracking ()
					.Where (tbl_saas_usage_entry => tbl_saas_usage_entry.Kind == "charge"
						&& tbl_saas_usage_entry.CostEventId != null
						&& eventIds.Contains (tbl_saas_usage_entry.CostEventId.Value))
					.Select (tbl_saas_usage_entry => new { tbl_saas_usage_entry.CostEventId, tbl_saas_usage_entry.CostUsd });
				var chargeRows = await charges.ToListAsync ();
				// Charges are summed per event, with a null CostUsd counted as zero; an event with
				// no charges is missing from the dictionary, and GetValueOrDefault then supplies
				// 0.
				Dictionary<Guid, decimal> charged = chargeRows
					.GroupBy (charge => charge.CostEventId)
					.ToDictionary (group => group.Key ?? throw new InvalidOperationException ("A charge without a cost event was read; the query selects only charges against one."), group => group.Sum (charge => charge.CostUsd ?? 0m));
				return executed
					.OrderBy (row => row.Ts)
					.Select (row => Owed (row.Cost, row.RunStartedAt, row.UserId, row.FeatureKind, charged.GetValueOrDefault (row.Cost.EventId)))
					.Where (e => e.OwedUsd >= minimumOwedUsd)
					.ToList ();
			}
			// One round trip on SQL Server, with the addition still the server's.
			var settled = executions
				.Select (candidate => new {
					candidate.Cost,
					candidate.RunStartedAt,
					candidate.UserId,
					candidate.FeatureKind,
					candidate.Ts,
					Charged = Context.TblSaasUsageEntries
						.Where (tbl_saas_usage_entry => tbl_saas_usage_entry.CostEventId == candidate.Cost.EventId
							&& tbl_saas_usage_entry.Kind == "charge")
						.Sum (tbl_saas_usage_entry => tbl_saas_usage_entry.CostUsd) ?? 0m
				});
			// The subtraction and comparison run in SQL; the cast makes Charged nullable to match
			// EstimatedCostUsd.
			var owed = await settled
				.Where (row => row.Cost.EstimatedCostUsd - (decimal?) row.Charged >= minimumOwedUsd)
				.OrderBy (row => row.Ts)
				.ToListAsync ();
			// Rows are filtered before this point, so Owed only shapes results already known to
			// qualify.
			return owed.Select (row => Owed (row.Cost, row.RunStartedAt, row.UserId, row.FeatureKind, row.Charged)).ToList ();
		}
	}
}

using Microsoft.EntityFrameworkCore;
using Serilog;

using valdetor.DatabaseRepository.Models;

namespace valdetor.DatabaseRepository.Implementation.Repositories;

/// <summary>
/// Append-only writes to the central cost event stream plus the small set of
/// query helpers the admin cost views and the tenant cost page read.
/// Failures here are logged and swallowed so a broken cost write never
/// surfaces into the request that triggered it.
/// </summary>
public class CentralCostRepository
{
	/// <summary>
	/// The caller kind written on rows self-reported by the LLM service.
	/// </summary>
	public const string LlmServiceCallerKind = "llm_service";

	/// <summary>
	/// The partial UNIQUE index on the central cost event table that holds at
	/// most one cumulative row per Agent session and provider model.
	/// </summary>
	public const string AgentCumulativeUniqueIndexName =
		"UX_central_cost_agent_cumulative";

	/// <summary>
	/// The event kind for license grants, distinct from the usage-row kinds.
	/// </summary>
	public const string LicenseGrantedEventKind = "license_granted";

	protected readonly ValdetorContext Context;

	public CentralCostRepository(ValdetorContext context)
	{
		Context = context;
	}

	/// <summary>
	/// Records one provider-model call for a tenant against
	/// tbl_central_cost_event with kind "llm_request".
	/// </summary>
	public async Task<TblCentralCostEvent> RecordLlmRequestAsync(
		string licenseKey,
		Guid tenantId,
		Guid? projectId,
		Guid? sessionId,
		Guid? featureId,
		string callerKind,
		string modelId,
		int? inputTokens,
		int? outputTokens,
		decimal? directCostUsd = null,
		int? cacheReadTokens = null,
		int? cacheWriteTokens = null,
		string tenantName = null,
		string projectName = null,
		string licenseEmail = null,
		Guid? userId = null)
	{
		try
		{
			var ev = NewLlmRequestEvent(licenseKey, tenantId, projectId, sessionId, featureId, callerKind, modelId,
				inputTokens, outputTokens, directCostUsd, cacheReadTokens, cacheWriteTokens, tenantName, projectName,
				licenseEmail, userId);
			Context.TblCentralCostEvents.Add(ev);
			await Context.SaveChangesAsync();

			// Empty calls with no tokens and no direct cost are still saved but not logged, which
			// keeps the log free of zero-usage rows.
			if (inputTokens.GetValueOrDefault() + outputTokens.GetValueOrDefault() > 0 || directCostUsd.HasValue)
			{
				Log.Information(
					$"CentralCostRepository::RecordLlmRequestAsync caller={callerKind ?? "(null)"} model={modelId} in={inputTokens} out={outputTokens} cacheRead={cacheReadTokens} cacheWrite={cacheWriteTokens} directCostUsd={directCostUsd} tenant={tenantId} project={projectId} session={sessionId}");
			}

			return ev;
		}
		catch (Exception ex)
		{
			Log.Error(ex, "{Type}::{Method}", this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod()?.Name);

			// Returning null instead of throwing means a caller that needs the saved row must
			// check for null.
			return null;
		}
	}

	/// <summary>
	/// Records one call self-reported by the LLM service.
	/// </summary>
	public async Task<TblCentralCostEvent> RecordLlmServiceRequestAsync(LlmServiceCostEvent request)
	{
		// These guards sit outside the try, so a null request or blank LicenseId throws to the
		// caller rather than being logged and turned into null.
		ArgumentNullException.ThrowIfNull(request);
		ArgumentException.ThrowIfNullOrWhiteSpace(request.LicenseId);

		try
		{
			var ev = NewLlmServiceEvent(request);
			Context.TblCentralCostEvents.Add(ev);
			await Context.SaveChangesAsync();

			return ev;
		}
		catch (Exception ex)
		{
			Log.Error(ex, "{Type}::{Method}", this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod()?.Name);

			return null;
		}
	}

	/// <summary>
	/// Builds the central_cost_event row for one call self-reported by the
	/// LLM service: attributed to the issuing license, no tenant, and stamped
	/// with the call's end time. The usage is not metered by us.
	/// </summary>
	public static TblCentralCostEvent NewLlmServiceEvent(LlmServiceCostEvent request)
	{
		ArgumentNullException.ThrowIfNull(request);
		ArgumentException.ThrowIfNullOrWhiteSpace(request.LicenseId);

		return new TblCentralCostEvent
		{
			EventId = Guid.NewGuid(),
			Kind = "llm_request",
			CallerKind = LlmServiceCallerKind,
			LicenseKey = request.LicenseId,
			LicenseEmail = Clean(request.LicenseEmail),
			TenantId = null,
			// The provider model that served the call, with the valdetor
			// model carried alongside.
			ModelId = request.ProviderModel,
			ValdetorModel = request.ValdetorModel,
			Provider = request.Provider,
			Dialect = request.Dialect,
			InputTokens = request.InputTokens,
			OutputTokens = request.OutputTokens,
			CacheReadTokens = request.CacheReadTokens,
			CacheWriteTokens = request.CacheWriteTokens,
			ReasoningTokens = request.ReasoningTokens,
			UsageEstimated = request.UsageEstimated,
			Outcome = request.Outcome,
			DurationMs = request.DurationMs,
			UsageMetered = false,
			Ts = request.EndedAtUtc,
		};
	}

	/// <summary>
	/// Builds the central_cost_event row for one provider-model call: the exact
	/// column shape <see cref="RecordLlmRequestAsync"/> persists, but returned
	/// rather than added and saved. Ts is the current UTC time.
	/// </summary>
	public static TblCentralCostEvent NewLlmRequestEvent(
		string licenseKey,
		Guid tenantId,
		Guid? projectId,
		Guid? sessionId,
		Guid? featureId,
		string callerKind,
		string modelId,
		int? inputTokens,
		int? outputTokens,
		decimal? directCostUsd = null,
		int? cacheReadTokens = null,
		int? cacheWriteTokens = null,
		string tenantName = null,
		string projectName = null,
		string licenseEmail = null,
		Guid? userId = null)
	{
		// Only licenseKey is guarded here; a null modelId or callerKind is written as-is.
		ArgumentNullException.ThrowIfNull(licenseKey);

		return new TblCentralCostEvent
		{
			EventId = Guid.NewGuid(),
			Kind = "llm_request",
			CallerKind = callerKind,
			LicenseKey = licenseKey,
			TenantId = tenantId,
			TenantName = Clean(tenantName),
			ProjectName = Clean(projectName),
			LicenseEmail = Clean(licenseEmail),
			ProjectId = projectId,
			SessionId = sessionId,
			FeatureId = featureId,
			ModelId = modelId,
			InputTokens = inputTokens,
			OutputTokens = outputTokens,
			CacheReadTokens = cacheReadTokens,
			CacheWriteTokens = cacheWriteTokens,
			DirectCostUsd = directCostUsd,
			UserId = userId,
			Ts = DateTime.UtcNow,
		};
	}

	/// <summary>
	/// The cumulative llm_request row for one session, caller kind and model.
	/// </summary>
	private Task<TblCentralCostEvent> FindAgentLlmCumulativeAsync(Guid sessionId, string callerKind, string modelId)
	{
		// This uses FirstOrDefault with no ordering, so when more than one row matches, which one
		// comes back is up to the database. AsNoTracking means changes to the returned row are not
		// saved by SaveChangesAsync.
		return Context.TblCentralCostEvents
			.AsNoTracking()
			.FirstOrDefaultAsync(tbl_central_cost_event =>
				tbl_central_cost_event.Kind == "llm_request"
				&& tbl_central_cost_event.SessionId == sessionId
				&& tbl_central_cost_event.CallerKind == callerKind
				&& tbl_central_cost_event.ModelId == modelId);
	}

	/// <summary>
	/// Records one transcription call for a tenant against
	/// tbl_central_cost_event with kind "transcription". DurationSec carries
	/// the audio length in seconds; ModelId carries the transcription model.
	/// </summary>
	public async Task<TblCentralCostEvent> RecordTranscriptionAsync(
		string licenseKey,
		Guid tenantId,
		Guid? projectId,
		Guid? sessionId,
		Guid? featureId,
		string callerKind,
		string modelId,
		int audioSeconds,
		string tenantName = null,
		string projectName = null,
		string licenseEmail = null)
	{
		try
		{
			var ev = new TblCentralCostEvent
			{
				EventId = Guid.NewGuid(),
				Kind = "transcription",
				CallerKind = callerKind,
				LicenseKey = licenseKey,
				TenantId = tenantId,
				TenantName = Clean(tenantName),
				ProjectName = Clean(projectName),
				LicenseEmail = Clean(licenseEmail),
				ProjectId = projectId,
				SessionId = sessionId,
				FeatureId = featureId,
				ModelId = modelId,
				DurationSec = audioSeconds,
				Ts = DateTime.UtcNow,
			};
			Context.TblCentralCostEvents.Add(ev);
			await Context.SaveChangesAsync();

			// Zero-length audio is still saved so the call is on record, but it is not logged.
			if (audioSeconds > 0)
			{
				Log.Information(
					"CentralCostRepository::RecordTranscriptionAsync Caller={CallerKind} Model={ModelId} AudioSeconds={AudioSeconds} Tenant={TenantId} Project={ProjectId}",
					callerKind ?? "(null)", modelId, audioSeconds, tenantId, projectId);
			}

			return ev;
		}
		catch (Exception ex)
		{
			Log.Error(ex, "{Type}::{Method}", this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod()?.Name);

			return null;
		}
	}

	/// <summary>
	/// Records one container's vCPU + memory usage over a session (a
	/// "fargate_compute" row against tbl_central_cost_event) with the
	/// resource shape and the duration in seconds.
	/// </summary>
	public async Task<TblCentralCostEvent> RecordContainerComputeAsync(
		string licenseKey,
		Guid tenantId,
		Guid? projectId,
		Guid sessionId,
		Guid? featureId,
		decimal vcpu,
		decimal memGb,
		int durationSec,
		string tenantName = null,
		string projectName = null,
		string licenseEmail = null)
	{
		try
		{
			var ev = new TblCentralCostEvent
			{
				EventId = Guid.NewGuid(),
				Kind = "fargate_compute",
				LicenseKey = licenseKey,
				TenantId = tenantId,
				TenantName = Clean(tenantName),
				ProjectName = Clean(projectName),
				LicenseEmail = Clean(licenseEmail),
				ProjectId = projectId,
				SessionId = sessionId,
				FeatureId = featureId,
				Vcpu = vcpu,
				MemGb = memGb,
				DurationSec = durationSec,
				Ts = DateTime.UtcNow,
			};
			Context.TblCentralCostEvents.Add(ev);
			await Context.SaveChangesAsync();

			// As with transcription, a row with zero duration is saved but not logged.
			if (durationSec > 0)
			{
				Log.Information(
					$"CentralCostRepository::RecordContainerComputeAsync vcpu={vcpu} memGb={memGb} duration={durationSec}s tenant={tenantId} session={sessionId}");
			}

			return ev;
		}
		catch (Exception ex)
		{
			Log.Error(ex, "{Type}::{Method}", this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod()?.Name);

			return null;
		}
	}

	/// <summary>
	/// Sums the priced cost of every central cost event for ONE tenant over an
	/// optional Ts window [since, until). Rows whose caller kind ends in
	/// "-unverified" are left out unless <paramref name="includeUnverified"/>
	/// is set. Returns 0 when no rows match or the query fails.
	/// </summary>
	public async Task<decimal> SumCostByTenantAsync(Guid tenantId, DateTime? since = null, DateTime? until = null, bool includeUnverified = false)
	{
		try
		{
			IQueryable<VwCentralCostEventPriced> query = Context.VwCentralCostEventPriceds
				.Where(vw_central_cost_event_priced => vw_central_cost_event_priced.TenantId == tenantId);
			if (!includeUnverified)
			{
				// The null check is kept so rows without a caller kind still count; without it the
				// EndsWith test would drop them in SQL, since a NULL comparison is not true.
				query = query.Where(vw_central_cost_event_priced => vw_central_cost_event_priced.CallerKind == null
					|| !vw_central_cost_event_priced.CallerKind.EndsWith("-unverified"));
			}

			if (since.HasValue)
			{
				// since is inclusive and until is exclusive, so back-to-back windows such as [1st,
				// 8th) and [8th, 15th) count each row exactly once.
				query = query.Where(vw_central_cost_event_priced => vw_central_cost_event_priced.Ts >= since.Value);
			}

			if (until.HasValue)
			{
				query = query.Where(vw_central_cost_event_priced => vw_central_cost_event_priced.Ts < until.Value);
			}

			// Rows with no priced cost add 0 rather than making the sum null; a window with no
			// rows also returns 0, so a result of 0 cannot tell "no spend" apart from a failed
			// query.
			decimal total = await query
				.SumAsync(vw_central_cost_event_priced => vw_central_cost_event_priced.EstimatedCostUsd ?? 0m);

			return total;
		}
		catch (Exception ex)
		{
			Log.Error(ex, "{Type}::{Method}", this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod()?.Name);
			return decimal.Zero;
		}
	}

	/// <summary>
	/// Looks up the most recent llm_request rate row whose effective window
	/// covers <paramref name="atUtc"/>, preferring a rate scoped to this model
	/// over the model-agnostic rate. Returns null when no rate row covers the
	/// moment.
	/// </summary>
	public async Task<TblCentralCostRate> FindLlmRequestRateAsync(string modelId, DateTime atUtc)
	{
		// Unlike the other readers this method has no catch, so a blank modelId or a database
		// failure reaches the caller instead of coming back as null.
		ArgumentException.ThrowIfNullOrWhiteSpace(modelId);

		// The matching rate rows are ordered in memory and the model-scoped,
		// newest row wins.
		var rates = await Context.TblCentralCostRates
			.AsNoTracking()
			.Where(tbl_central_cost_rate =>
				tbl_central_cost_rate.Kind == "llm_request"
				&& (tbl_central_cost_rate.ModelId == null || tbl_central_cost_rate.ModelId == modelId)
				&& tbl_central_cost_rate.EffectiveFrom <= atUtc
				&& (tbl_central_cost_rate.EffectiveTo == null || tbl_central_cost_rate.EffectiveTo > atUtc))
			.ToListAsync();

		// Ordering on "ModelId != null" descending puts model-scoped rates ahead of the
		// model-agnostic rate, and only then the newest EffectiveFrom wins. A model-agnostic rate
		// that starts later still loses to an older model-scoped rate that covers the same moment.
		return rates
			.OrderByDescending(tbl_central_cost_rate => tbl_central_cost_rate.ModelId != null)
			.ThenByDescending(tbl_central_cost_rate => tbl_central_cost_rate.EffectiveFrom)
			.FirstOrDefault();
	}

	/// <summary>
	/// Priced rows for one tenant from the priced event view. Optional window
	/// bounds filter on Ts; ordered newest first and capped at
	/// <paramref name="take"/>.
	/// </summary>
	public async Task<List<VwCentralCostEventPriced>> ListPricedByTenantAsync(Guid tenantId, DateTime? since = null, DateTime? until = null, int take = 1000)
	{
		try
		{
			IQueryable<VwCentralCostEventPriced> query = Context.VwCentralCostEventPriceds
				.AsNoTracking()
				.Where(vw_central_cost_event_priced => vw_central_cost_event_priced.TenantId == tenantId);
			if (since.HasValue)
			{
				query = query.Where(vw_central_cost_event_priced => vw_central_cost_event_priced.Ts >= since.Value);
			}

			if (until.HasValue)
			{
				query = query.Where(vw_central_cost_event_priced => vw_central_cost_event_priced.Ts < until.Value);
			}

			// The order is applied before Take so the cap keeps the newest rows. A take of 0
			// returns an empty list.
			return await query
				.OrderByDescending(vw_central_cost_event_priced => vw_central_cost_event_priced.Ts)
				.Take(take)
				.ToListAsync();
		}
		catch (Exception ex)
		{
			Log.Error(ex, "{Type}::{Method}", this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod()?.Name);
			return new List<VwCentralCostEventPriced>();
		}
	}

	/// <summary>
	/// All priced event rows for one agent session, oldest first.
	/// </summary>
	public async Task<List<VwCentralCostEventPriced>> ListPricedBySessionAsync(Guid sessionId)
	{
		try
		{
			return await Context.VwCentralCostEventPriceds
				.AsNoTracking()
				.Where(vw_central_cost_event_priced => vw_central_cost_event_priced.SessionId == sessionId)
				.OrderBy(vw_central_cost_event_priced => vw_central_cost_event_priced.Ts)
				.ToListAsync();
		}
		catch (Exception ex)
		{
			Log.Error(ex, "{Type}::{Method}", this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod()?.Name);
			return new List<VwCentralCostEventPriced>();
		}
	}

	/// <summary>
	/// The priced rows that cost us money: every priced row except those whose
	/// raw event was run on the tenant's own provider key.
	/// </summary>
	private IQueryable<VwCentralCostEventPriced> ValdetorsCost()
	{
		// OnTenantsOwnProvider isn't on the priced view, so join back to the
		// raw rows by EventId for the filter.
		return Context.VwCentralCostEventPriceds
			.AsNoTracking()
			.Where(vw_central_cost_event_priced =>
				!Context.TblCentralCostEvents.Any(tbl_central_cost_event =>
					(tbl_central_cost_event.EventId == vw_central_cost_event_priced.EventId)
					&& tbl_central_cost_event.OnTenantsOwnProvider));
	}

	/// <summary>
	/// The Agent LLM request rows with a tenant in the window [from, to).
	/// </summary>
	private IQueryable<VwCentralCostEventPriced> AgentWindowQuery(DateTime from, DateTime to)
	{
		return ValdetorsCost().Where(vw_central_cost_event_priced => vw_central_cost_event_priced.Kind == "llm_request"
			&& vw_central_cost_event_priced.CallerKind == "ai_agent"
			&& vw_central_cost_event_priced.TenantId != null
			&& vw_central_cost_event_priced.Ts >= from
			&& vw_central_cost_event_priced.Ts < to);
	}

	/// <summary>
	/// One read of the Agent priced window, projected to the fields the admin
	/// breakdowns fold over in memory.
	/// </summary>
	private async Task<List<AgentCostRow>> LoadAgentWindowAsync(DateTime from, DateTime to)
	{
		// TenantId is non-null here because AgentWindowQuery already drops null tenants, so
		// GetValueOrDefault never yields Guid.Empty from a real row.
		return await AgentWindowQuery(from, to)
			.Select(row => new AgentCostRow(
				row.SessionId,
				row.TenantId.GetValueOrDefault(),
				row.ModelId,
				row.InputTokens,
				row.OutputTokens,
				row.EstimatedCostUsd,
				row.Ts))
			.ToListAsync();
	}

	/// <summary>
	/// Aggregate cost + engagement for the admin Agent window: one load of
	/// the Agent priced window folded locally.
	/// </summary>
	public async Task<CostWindowTotal> SumForWindowAsync(DateTime from, DateTime to)
	{
		try
		{
			List<AgentCostRow> rows = await LoadAgentWindowAsync(from, to);

			// Rows with no session still count toward cost and tokens but never toward
			// activeSessions, so activeSessions can be 0 while totalCost is above 0.
			var activeSessions = rows
				.Where(row => row.SessionId.HasValue)
				.Select(row => row.SessionId!.Value)
				.Distinct()
				.Count();
			var totalCost = rows.Sum(row => row.EstimatedCostUsd ?? 0m);
			// Tokens are widened to long before summing, because a window of many int-sized counts
			// can go past int.MaxValue; for example, three rows of 1,000,000,000 sum to
			// 3,000,000,000.
			var totalInput = rows.Sum(row => (long)(row.InputTokens ?? 0));
			var totalOutput = rows.Sum(row => (long)(row.OutputTokens ?? 0));
			var activeTenants = rows.Select(row => row.TenantId).Distinct().Count();

			return new CostWindowTotal(
				activeSessions,
				totalCost,
				totalInput,
				totalOutput,
				activeTenants);
		}
		catch (Exception ex)
		{
			Log.Error(ex, "{Type}::{Method}", this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod()?.Name);
			return new CostWindowTotal(0, decimal.Zero, 0L, 0L, 0);
		}
	}

	/// <summary>
	/// Cost + engagement per model for the admin Agent window, highest-spend
	/// first. One load of the Agent priced window, folded locally.
	/// </summary>
	public async Task<List<CostByModelRow>> SumByModelForWindowAsync(DateTime from, DateTime to)
	{
		try
		{
			List<AgentCostRow> rows = await LoadAgentWindowAsync(from, to);

			return rows
				.GroupBy(row => row.ModelId)
				.Select(group => new CostByModelRow(
					group.Key,
					group.Where(row => row.SessionId.HasValue).Select(row => row.SessionId!.Value).Distinct().Count(),
					group.Sum(row => (long)(row.InputTokens ?? 0)),
					group.Sum(row => (long)(row.OutputTokens ?? 0)),
					group.Sum(row => row.EstimatedCostUsd ?? 0m)))
				.OrderByDescending(model => model.CostUsd)
				.ToList();
		}
		catch (Exception ex)
		{
			Log.Error(ex, "{Type}::{Method}", this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod()?.Name);
			return new List<CostByModelRow>();
		}
	}

	/// <summary>
	/// Cost + engagement per tenant for the admin Agent window,
	/// highest-spend first, plus display names joined client-side from
	/// TblTenants. One load of the Agent priced window, folded locally.
	/// </summary>
	public async Task<List<CostByTenantRow>> SumByTenantForWindowAsync(DateTime from, DateTime to, int top)
	{
		try
		{
			List<AgentCostRow> rows = await LoadAgentWindowAsync(from, to);

			// The top cut is applied after grouping and ordering by cost, so Runs and Cost for
			// each kept tenant still include every row in the window. A top of 0 returns an empty
			// list.
			var windowTenants = rows
				.GroupBy(row => row.TenantId)
				.Select(group => new
				{
					TenantId = group.Key,
					Runs = group.Where(row => row.SessionId.HasValue).Select(row => row.SessionId!.Value).Distinct().Count(),
					Cost = group.Sum(row => row.EstimatedCostUsd ?? 0m),
					FirstSeen = group.Min(row => row.Ts),
				})
				.OrderByDescending(tenant => tenant.Cost)
				.Take(top)
				.ToList();

			List<Guid> tenantIds = windowTenants.Select(tenant => tenant.TenantId).ToList();
			// Names are looked up only for the tenants that survived the top cut, so at most top
			// keys go into the IN list. A tenant with no TblTenants row comes back with a null
			// name.
			var tenantNames = await Context.TblTenants
				.AsNoTracking()
				.Where(tbl_tenant => tenantIds.Contains(tbl_tenant.TenantId))
				.Select(tbl_tenant => new { tbl_tenant.TenantId, tbl_tenant.Name })
				.ToDictionaryAsync(tbl_tenant => tbl_tenant.TenantId, tbl_tenant => tbl_tenant.Name);

			return windowTenants
				.Select(tenant => new CostByTenantRow(
					tenant.TenantId,
					tenantNames.TryGetValue(tenant.TenantId, out string name) ? name : null,
					tenant.Runs,
					tenant.Cost,
					tenant.FirstSeen))
				.ToList();
		}
		catch (Exception ex)
		{
			Log.Error(ex, "{Type}::{Method}", this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod()?.Name);
			return new List<CostByTenantRow>();
		}
	}

	/// <summary>
	/// One row of the admin Agent window: the fields the per-tenant and
	/// per-model breakdowns read once LoadAgentWindowAsync has materialized
	/// the Agent priced window.
	/// </summary>
	private sealed record AgentCostRow(
		Guid? SessionId,
		Guid TenantId,
		string ModelId,
		int? InputTokens,
		int? OutputTokens,
		decimal? EstimatedCostUsd,
		DateTime Ts);

	/// <summary>
	/// Display names for the given TblTenants keys: the display name when set,
	/// otherwise the name.
	/// </summary>
	public async Task<Dictionary<Guid, string>> ResolveTenantDisplayNamesAsync(IReadOnlyCollection<Guid> tenantIds)
	{
		try
		{
			// Ids are deduplicated before the query; an empty input returns without querying,
			// which also keeps an empty IN list from being sent.
			var ids = tenantIds.Distinct().ToList();
			if (ids.Count == 0)
			{
				return new Dictionary<Guid, string>();
			}

			var names = await Context.TblTenants
				.AsNoTracking()
				.Where(tbl_tenant => ids.Contains(tbl_tenant.TenantId))
				.Select(tbl_tenant => new { tbl_tenant.TenantId, tbl_tenant.Name, tbl_tenant.DisplayName })
				.ToListAsync();

			var map = new Dictionary<Guid, string>();
			foreach (var row in names)
			{
				// A blank DisplayName falls back to Name. A tenant whose name and display name are
				// both blank is left out of the map, so callers must handle a missing key.
				var label = string.IsNullOrWhiteSpace(row.DisplayName) ? row.Name : row.DisplayName;
				if (!string.IsNullOrWhiteSpace(label))
				{
					map[row.TenantId] = label;
				}
			}
			return map;
		}
		catch (Exception ex)
		{
			Log.Error(ex, "{Type}::{Method}", this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod()?.Name);
			return new Dictionary<Guid, string>();
		}
	}

	/// <summary>
	/// Customer emails for the given license keys.
	/// </summary>
	public async Task<Dictionary<string, string>> ResolveLicenseCustomersAsync(IReadOnlyCollection<string> licenseKeys)
	{
		try
		{
			// Blank keys are dropped before the query, so they never match and never appear in the
			// result.
			var keys = licenseKeys.Where(key => !string.IsNullOrWhiteSpace(key)).Distinct().ToList();
			if (keys.Count == 0)
			{
				return new Dictionary<string, string>();
			}

			var rows = await Context.TblLicenseLookups
				.AsNoTracking()
				.Where(tbl_license_lookup => tbl_license_lookup.LicenseKey != null && keys.Contains(tbl_license_lookup.LicenseKey))
				.Select(tbl_license_lookup => new { tbl_license_lookup.LicenseKey, tbl_license_lookup.CustomerEmail })
				.ToListAsync();

			var map = new Dictionary<string, string>();
			foreach (var row in rows)
			{
				// When several lookup rows share a key, the first non-blank email returned wins.
				// That order comes from the database because the query has no ORDER BY.
				if (row.LicenseKey != null && !string.IsNullOrWhiteSpace(row.CustomerEmail) && !map.ContainsKey(row.LicenseKey))
				{
					map[row.LicenseKey] = row.CustomerEmail;
				}
			}
			return map;
		}
		catch (Exception ex)
		{
			Log.Error(ex, "{Type}::{Method}", this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod()?.Name);
			return new Dictionary<string, string>();
		}
	}

	/// <summary>
	/// Blank or whitespace-only names are stored as null rather than as empty strings, and real
	/// names are trimmed, so equal names compare equal in the stored columns.
	/// </summary>
	private static string Clean(string name)
	{
		if (string.IsNullOrWhiteSpace(name))
		{
			return null;
		}

		return name.Trim();
	}
}

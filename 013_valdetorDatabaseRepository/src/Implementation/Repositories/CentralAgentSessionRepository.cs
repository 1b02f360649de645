using valdetor.DatabaseRepository.Models;
using Microsoft.EntityFrameworkCore;
using Serilog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;

namespace valdetor.DatabaseRepository.Implementation.Repositories
{
	/// <summary>
	/// Repository for the tbl_central_agent_session table. Tracks one logical lifetime
	/// of a Central Agent container (provision → exit) per row.
	/// </summary>
	public class CentralAgentSessionRepository
	{
		protected readonly ValdetorContext Context;

		public CentralAgentSessionRepository(ValdetorContext context)
		{
			Context = context;
		}

		/// <summary>
		/// Insert a new session row in the 'created' state. The caller must populate every NOT NULL column —
		/// SessionId is generated here if it's left at the default sentinel value.
		/// </summary>
		public async Task<TblCentralAgentSession> CreateAsync(TblCentralAgentSession session)
		{
			try
			{
				// Only Guid.Empty triggers generation; a caller-supplied id is kept and a
				// duplicate fails on save, which returns null.
				if (session.SessionId == Guid.Empty)
					session.SessionId = Guid.NewGuid();
				var now = DateTime.UtcNow;
				// A caller-supplied DateCreated is kept, but DateModified is always overwritten
				// with the same instant.
				if (session.DateCreated == default)
					session.DateCreated = now;
				session.DateModified = now;
				if (string.IsNullOrWhiteSpace(session.State))
					session.State = "created";

				Context.TblCentralAgentSessions.Add(session);
				await Context.SaveChangesAsync();
				return session;
			}
			catch (Exception ex)
			{
				Log.Error(ex, $"{GetType().Name}::{MethodBase.GetCurrentMethod()}");
				// Any failure, including a constraint violation, becomes null after logging, so
				// callers must null-check rather than catch.
				return null;
			}
		}

		/// <summary>Get a session by its primary key. Returns null when no row matches.</summary>
		public async Task<TblCentralAgentSession> GetAsync(Guid sessionId)
		{
			try
			{
				return await Context.TblCentralAgentSessions
					.FirstOrDefaultAsync(tbl_central_agent_session => tbl_central_agent_session.SessionId == sessionId);
			}
			catch (Exception ex)
			{
				Log.Error(ex, $"{GetType().Name}::{MethodBase.GetCurrentMethod()}");
				return null;
			}
		}

		/// <summary>
		/// Get the most recent session for a given feature.
		/// </summary>
		public async Task<TblCentralAgentSession> GetLatestByFeatureAsync(Guid featureId, string featureKind)
		{
			try
			{
				return await Context.TblCentralAgentSessions
					.Where(tbl_central_agent_session => tbl_central_agent_session.FeatureId == featureId
						&& tbl_central_agent_session.FeatureKind == featureKind)
					.OrderByDescending(tbl_central_agent_session => tbl_central_agent_session.DateCreated)
					.FirstOrDefaultAsync();
			}
			catch (Exception ex)
			{
				Log.Error(ex, $"{GetType().Name}::{MethodBase.GetCurrentMethod()}");
				return null;
			}
		}

		/// <summary>
		/// Update the lifecycle state and (optionally) the task ARN. Stamps DateStarted on first
		/// transition into running and DateStopped on transition into a terminal state.
		/// Passing null for taskArn leaves the existing value untouched.
		/// </summary>
		public async Task<bool> UpdateStateAsync(Guid sessionId, string state, string taskArn = null)
		{
			try
			{
				var session = await Context.TblCentralAgentSessions
					.FirstOrDefaultAsync(tbl_central_agent_session => tbl_central_agent_session.SessionId == sessionId);
				if (session == null)
					return false;

				var now = DateTime.UtcNow;
				// The state is written as given with no transition check; any string is accepted,
				// including a move out of a terminal state.
				session.State = state;
				session.DateModified = now;
				// DateStarted is set only on the first move into "running"; later restarts keep
				// the original start time.
				if (state == "running" && !session.DateStarted.HasValue)
					session.DateStarted = now;
				// DateStopped is stamped once, so a session that errors after stopping keeps its
				// first stop time. Moving back to "running" does not clear it.
				if ((state == "stopped" || state == "errored")
					&& !session.DateStopped.HasValue)
					session.DateStopped = now;
				// Both null and an empty string keep the stored TaskArn, so this path cannot clear
				// it.
				if (!string.IsNullOrEmpty(taskArn))
					session.TaskArn = taskArn;

				await Context.SaveChangesAsync();
				return true;
			}
			catch (Exception ex)
			{
				Log.Error(ex, $"{GetType().Name}::{MethodBase.GetCurrentMethod()}");
				return false;
			}
		}

		/// <summary>
		/// Atomically claim a session that is queued for platform-driven commands.
		///
		/// <para>
		/// The conditional <c>UPDATE … SET NotificationPending = 0 WHERE NotificationPending = 1</c> is the
		/// race-guard: only the connection whose conditional update affects a row gets <c>true</c>, so two
		/// concurrent claims cannot both deliver the same command. Retired and shutting-down sessions are
		/// never claimed.
		/// </para>
		/// </summary>
		public async Task<bool> TryClaimNotificationAsync(Guid sessionId)
		{
			try
			{
				// A single conditional UPDATE; the race is decided by whether the WHERE predicate still
				// matched the row at write time. The session is matched by primary key or by its
				// session key (case-insensitive); null keys are excluded so they cannot cross-match.
				var keyLower = sessionId.ToString().ToLowerInvariant();
				// The claim only succeeds while NotificationPending is still 1 at write time, so
				// of two concurrent callers at most one sees a nonzero count. ExecuteUpdateAsync
				// runs straight against the database and leaves any tracked copy of the row in
				// this context stale.
				var claimed = await Context.TblCentralAgentSessions
					.Where(s => (s.SessionId == sessionId
							|| (s.SessionKey != null && s.SessionKey.ToLower() == keyLower))
						&& s.NotificationPending == 1
						&& s.State != TblCentralAgentSession.State_Retired
						&& s.State != TblCentralAgentSession.State_ShuttingDown)
					.ExecuteUpdateAsync(setters => setters
						.SetProperty(s => s.NotificationPending, (byte)0)
						.SetProperty(s => s.NotificationSentAt, (DateTime?)null));
				// More than one row can match when another row's SessionKey equals this Guid's
				// text, so the count may exceed one; any nonzero count counts as claimed.
				return claimed > 0;
			}
			catch (Exception ex)
			{
				Log.Error(ex, $"{GetType().Name}::{MethodBase.GetCurrentMethod()}");
				return false;
			}
		}

		/// <summary>
		/// Clear a session's pending-notification flag outside the normal poll-claim path.
		///
		/// <para>
		/// Single atomic UPDATE — same pattern as <see cref="TryClaimNotificationAsync"/>, no INSERT
		/// path, so concurrent clears are race-safe. Returns false when no row matches; caller decides
		/// whether to log.
		/// </para>
		/// </summary>
		public async Task<bool> ClearNotificationAsync(Guid sessionId)
		{
			try
			{
				// Match by primary key or session key (case-insensitive); no state exclusion here.
				var keyLower = sessionId.ToString().ToLowerInvariant();
				// Unlike the claim, this matches rows in any state and whatever the current flag,
				// so it returns true even when the flag was already 0, as long as a row matches.
				var cleared = await Context.TblCentralAgentSessions
					.Where(s => s.SessionId == sessionId
						|| (s.SessionKey != null && s.SessionKey.ToLower() == keyLower))
					.ExecuteUpdateAsync(setters => setters
						.SetProperty(s => s.NotificationPending, (byte)0)
						.SetProperty(s => s.NotificationSentAt, (DateTime?)null));
				return cleared > 0;
			}
			catch (Exception ex)
			{
				Log.Error(ex, $"{GetType().Name}::{MethodBase.GetCurrentMethod()}");
				return false;
			}
		}

		/// <summary>
		/// Bulk update of an entire TblCentralAgentSession row. Used by callers that already loaded the row
		/// and want to mutate a few fields together with one round-trip.
		/// </summary>
		public async Task<bool> UpdateAsync(TblCentralAgentSession session)
		{
			try
			{
				session.DateModified = DateTime.UtcNow;
				// Update marks every column modified, so the whole row is written, including
				// fields the caller did not change.
				Context.TblCentralAgentSessions.Update(session);
				await Context.SaveChangesAsync();
				return true;
			}
			catch (Exception ex)
			{
				Log.Error(ex, $"{GetType().Name}::{MethodBase.GetCurrentMethod()}");
				return false;
			}
		}

		/// <summary>List sessions for a given tenant. Hard-scoped by tenant_id.</summary>
		public async Task<List<TblCentralAgentSession>> ListByTenantAsync(Guid tenantId, int skip = 0, int take = 100)
		{
			try
			{
				return await Context.TblCentralAgentSessions
					.Where(tbl_central_agent_session => tbl_central_agent_session.TenantId == tenantId)
					.OrderByDescending(tbl_central_agent_session => tbl_central_agent_session.DateCreated)
					.Skip(skip)
					.Take(take)
					.ToListAsync();
			}
			catch (Exception ex)
			{
				Log.Error(ex, $"{GetType().Name}::{MethodBase.GetCurrentMethod()}");
				return new List<TblCentralAgentSession>();
			}
		}

		/// <summary>List sessions for a given license key (different from TenantId — includes everyone using that license).</summary>
		public async Task<List<TblCentralAgentSession>> ListByLicenseAsync(string licenseKey, int skip = 0, int take = 100)
		{
			try
			{
				return await Context.TblCentralAgentSessions
					.Where(tbl_central_agent_session => tbl_central_agent_session.LicenseKey == licenseKey)
					.OrderByDescending(tbl_central_agent_session => tbl_central_agent_session.DateCreated)
					.Skip(skip)
					.Take(take)
					.ToListAsync();
			}
			catch (Exception ex)
			{
				Log.Error(ex, $"{GetType().Name}::{MethodBase.GetCurrentMethod()}");
				return new List<TblCentralAgentSession>();
			}
		}

		/// <summary>List sessions in active lifecycle states (running, draining, or starting).</summary>
		public async Task<List<TblCentralAgentSession>> ListActiveAsync()
		{
			try
			{
				// These literals must match the values written by UpdateStateAsync; a state
				// outside these three, such as "created", is not listed.
				return await Context.TblCentralAgentSessions
					.Where(tbl_central_agent_session => tbl_central_agent_session.State == "running"
						|| tbl_central_agent_session.State == "draining"
						|| tbl_central_agent_session.State == "starting")
					.OrderByDescending(tbl_central_agent_session => tbl_central_agent_session.DateModified)
					.ToListAsync();
			}
			catch (Exception ex)
			{
				Log.Error(ex, $"{GetType().Name}::{MethodBase.GetCurrentMethod()}");
				return new List<TblCentralAgentSession>();
			}
		}

		/// <summary>List every session across all tenants.</summary>
		public async Task<List<TblCentralAgentSession>> ListAllAsync(int skip = 0, int take = 100)
		{
			try
			{
				return await Context.TblCentralAgentSessions
					.OrderByDescending(tbl_central_agent_session => tbl_central_agent_session.DateCreated)
					.Skip(skip)
					.Take(take)
					.ToListAsync();
			}
			catch (Exception ex)
			{
				Log.Error(ex, $"{GetType().Name}::{MethodBase.GetCurrentMethod()}");
				return new List<TblCentralAgentSession>();
			}
		}

		/// <summary>
		/// Return the distinct TenantId values present on at least one row in
		/// tbl_central_agent_session. Empty list when the table is empty.
		/// </summary>
		public async Task<List<Guid>> ListDistinctTenantIdsAsync()
		{
			try
			{
				return await Context.TblCentralAgentSessions
					.Select(tbl_central_agent_session => tbl_central_agent_session.TenantId)
					.Distinct()
					.ToListAsync();
			}
			catch (Exception ex)
			{
				Log.Error(ex, $"{GetType().Name}::{MethodBase.GetCurrentMethod()}");
				return new List<Guid>();
			}
		}

		/// <summary>
		/// Count sessions created since a given UTC timestamp. No state filter is applied.
		/// </summary>
		public async Task<int> CountCreatedSinceAsync(DateTime sinceUtc)
		{
			try
			{
				return await Context.TblCentralAgentSessions
					.CountAsync(tbl_central_agent_session => tbl_central_agent_session.DateCreated >= sinceUtc);
			}
			catch (Exception ex)
			{
				Log.Error(ex, $"{GetType().Name}::{MethodBase.GetCurrentMethod()}");
				// A failed query reads as zero sessions, indistinguishable from a true zero.
				return 0;
			}
		}
	}
}

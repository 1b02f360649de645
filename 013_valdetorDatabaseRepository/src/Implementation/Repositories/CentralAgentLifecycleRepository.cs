using System.Reflection;
using Microsoft.EntityFrameworkCore;
using valdetor.DatabaseRepository.Models;
using Serilog;
using System.Text.Json;

namespace valdetor.DatabaseRepository.Implementation.Repositories
{
    /// <summary>
    /// Persistence boundary for the central-agent lifecycle audit log. Events are appended on
    /// actor state transitions (launching → running → stopped/expired/killed/failed) and
    /// supervisor decisions (idle-shutdown, budget-breach, cold-start). High write rate —
    /// <c>TaskArn</c> is denormalized at write time so ECS task reaping can purge by task
    /// without joining back to the session table.
    /// </summary>
    public class CentralAgentLifecycleRepository
    {
        protected readonly ValdetorContext Context;

        public CentralAgentLifecycleRepository(ValdetorContext context)
        {
            Context = context;
        }

        /// <summary>
        /// Record a lifecycle event. <paramref name="detail"/> is serialized as JSON when
        /// non-null; pass null when the event kind has no structured payload (e.g. plain
        /// <c>started</c>). Returns the persisted row, or null on failure.
        /// </summary>
        public async Task<TblCentralAgentLifecycleEvent?> RecordAsync(
            Guid sessionId,
            string eventKind,
            string? taskArn = null,
            object? detail = null)
        {
            try
            {
                // Serialization runs inside the try, so a detail object that cannot be serialized
                // causes the method to return null rather than throw.
                var detailJson = detail == null
                    ? null
                    : JsonSerializer.Serialize(detail);

                var ev = new TblCentralAgentLifecycleEvent
                {
                    EventId = Guid.NewGuid(),
                    SessionId = sessionId,
                    EventKind = eventKind,
                    TaskArn = taskArn,
                    DetailJson = detailJson,
                    Ts = DateTime.UtcNow
                };

                // Each call saves a single row, so an event is persisted independently of other
                // pending changes in the context only if none are pending.
                Context.TblCentralAgentLifecycleEvents.Add(ev);
                try
                {
                    await Context.SaveChangesAsync();
                }
                catch
                {
                    Context.Entry(ev).State = EntityState.Detached;
                    throw;
                }
                return ev;
            }
            catch (Exception Ex)
            {
                Log.Error(Ex, $"{GetType().Name}::{MethodBase.GetCurrentMethod()}");
                return null;
            }
        }

        /// <summary>
        /// Delete events with <c>Ts</c> strictly before <paramref name="cutoffUtc"/>.
        /// Bulk-deletes in a single statement via EF Core 7+'s <c>ExecuteDeleteAsync</c> —
        /// no rows are materialized. Returns the affected row count, or 0 on error.
        /// </summary>
        public async Task<int> PruneOlderThanAsync(DateTime cutoffUtc)
        {
            try
            {
                // ExecuteDeleteAsync bypasses the change tracker, so already-tracked events are
                // not marked deleted in this context.
                return await Context.TblCentralAgentLifecycleEvents
                    .Where(tbl_central_agent_lifecycle_event => tbl_central_agent_lifecycle_event.Ts < cutoffUtc)
                    .ExecuteDeleteAsync();
            }
            catch (Exception Ex)
            {
                Log.Error(Ex, $"{GetType().Name}::{MethodBase.GetCurrentMethod()}");
                return 0;
            }
        }

        /// <summary>
        /// Count events with <c>Ts</c> at or after <paramref name="sinceUtc"/>. Returns 0 on
        /// error or when there are no matching events.
        /// </summary>
        public async Task<int> CountSinceAsync(DateTime sinceUtc)
        {
            try
            {
                // The bound is inclusive here while pruning is exclusive, so an event at exactly
                // the cutoff is kept by the prune and counted by this query.
                return await Context.TblCentralAgentLifecycleEvents
                    .CountAsync(tbl_central_agent_lifecycle_event => tbl_central_agent_lifecycle_event.Ts >= sinceUtc);
            }
            catch (Exception Ex)
            {
                Log.Error(Ex, $"{GetType().Name}::{MethodBase.GetCurrentMethod()}");
                return 0;
            }
        }

        /// <summary>
        /// Returns <c>true</c> if any lifecycle event matching
        /// <paramref name="sessionId"/> + <paramref name="eventKind"/> already exists.
        /// Used by the resurrector's startup reconciliation to detect prior resurrect
        /// attempts without a new schema column.
        /// </summary>
        /// <exception cref="ArgumentException"><paramref name="eventKind"/> is null/empty.</exception>
        public async Task<bool> HasEventAsync(Guid sessionId, string eventKind)
        {
            // Unlike the other methods here, this one has no try/catch, so database errors
            // propagate to the caller.
            ArgumentException.ThrowIfNullOrEmpty(eventKind);
            return await Context.TblCentralAgentLifecycleEvents
                .AnyAsync(tbl_central_agent_lifecycle_event =>
                    tbl_central_agent_lifecycle_event.SessionId == sessionId &&
                    tbl_central_agent_lifecycle_event.EventKind == eventKind);
        }

        /// <summary>
        /// List lifecycle events for a session, newest first, bounded by <paramref name="take"/>.
        /// </summary>
        public async Task<List<TblCentralAgentLifecycleEvent>> ListBySessionAsync(Guid sessionId, int take = 256)
        {
            try
            {
                // Take is applied after the newest-first ordering, so a non-positive take returns
                // no rows and events beyond take are the oldest ones dropped.
                return await Context.TblCentralAgentLifecycleEvents
                    .Where(tbl_central_agent_lifecycle_event => tbl_central_agent_lifecycle_event.SessionId == sessionId)
                    .OrderByDescending(tbl_central_agent_lifecycle_event => tbl_central_agent_lifecycle_event.Ts)
                    .Take(take)
                    .ToListAsync();
            }
            catch (Exception Ex)
            {
                Log.Error(Ex, $"{GetType().Name}::{MethodBase.GetCurrentMethod()}");
                return new List<TblCentralAgentLifecycleEvent>();
            }
        }
    }
}

/*
 * Records a numbered stream of activity events per agent session in the ValdetorContext and reads,
 * counts and prunes that stream. Single inserts go through AppendAsync, which saves right away and
 * turns SQL Server duplicate-key errors (found by walking the inner exception chain) into a null
 * result. AppendMissingAsync first loads which of the incoming Seq values already exist for the
 * session, then calls AppendAsync once per remaining event. Because those calls share one context,
 * every failed insert detaches the pending event entities so they are not sent again on the next
 * save. Errors are logged and mapped to 0, null or empty lists instead of being thrown.
 */
using Microsoft.Data.SqlClient;
using Microsoft.EntityFrameworkCore;
using valdetor.DatabaseRepository.Models;
using Serilog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
namespace valdetor.DatabaseRepository.Implementation.Repositories
{
	/// <summary>
	/// Stores one row per (SessionId, Seq) activity event. Seq values are supplied by the caller,
	/// not generated here.
	/// </summary>
	public class CentralAgentActivityRepository
{
	protected readonly ValdetorContext Context;

	public CentralAgentActivityRepository(ValdetorContext context)
	{
		this.Context = context;
	}

	/// <summary>
	/// SQL Server error numbers raised when an INSERT collides with a
	/// unique index (<c>2601</c>) or a PRIMARY KEY / UNIQUE constraint (<c>2627</c>).
	/// </summary>
	private const int SqlErrorDuplicateKey = 2601;
	private const int SqlErrorUniqueConstraint = 2627;

	/// <summary>
	/// Inserts a single activity row and returns the persisted entity, or
	/// <c>null</c> when the insert is rejected as a duplicate key.
	///
	/// Any other database error is logged via <see cref="Log.Error"/> and
	/// <c>null</c> is returned.
	/// </summary>
	public async Task<TblCentralAgentActivityEvent?> AppendAsync(
		Guid sessionId,
		int seq,
		string kind,
		string label,
		string? detailJson = null,
		DateTime? ts = null)
	{
		try
		{
			// When ts is omitted, the event is stamped with the current UTC time.
			var record = new TblCentralAgentActivityEvent
			{
				ActivityEventId = Guid.NewGuid(),
				SessionId = sessionId,
				Seq = seq,
				Kind = kind,
				Label = label,
				DetailJson = detailJson,
				Ts = ts ?? DateTime.UtcNow
			};
			this.Context.TblCentralAgentActivityEvents.Add(record);
			// Each call saves immediately, so every appended event is its own database round trip.
			await this.Context.SaveChangesAsync();
			return record;
		}
		catch (DbUpdateException ex) when (IsUniqueKeyViolation(ex))
		{
			// Duplicate key: detach the pending inserts and surface as null.
			foreach (var entry in this.Context.ChangeTracker.Entries<TblCentralAgentActivityEvent>().ToList())
			{
				// Every pending activity insert on the context is detached, not just this record.
				// Otherwise the rejected row would stay Added and fail again on the next
				// SaveChangesAsync, which AppendMissingAsync makes in its next loop pass.
				if (entry.State == EntityState.Added)
				{
					entry.State = EntityState.Detached;
				}
			}
			return null;
		}
		catch (Exception exc)
		{
			// Non-duplicate failures are logged, then cleaned up the same way, so the context
			// stays usable for later calls.
			Log.Error(exc, $"{GetType().Name}::{MethodBase.GetCurrentMethod()}");
			foreach (var entry in this.Context.ChangeTracker.Entries<TblCentralAgentActivityEvent>().ToList())
			{
				if (entry.State == EntityState.Added)
				{
					entry.State = EntityState.Detached;
				}
			}
			return null;
		}
	}

	/// <summary>
	/// Appends new rows for a batch of activity events while skipping any
	/// whose <c>(SessionId, Seq)</c> already exists.
	///
	/// Returns the count of rows actually written (excludes skips).
	/// </summary>
	public async Task<int> AppendMissingAsync(
		Guid sessionId,
		IReadOnlyList<(int seq, string kind, string label, string? detailJson, DateTime? ts)> events)
	{
		try
		{
			if (events.Count == 0)
			{
				return 0;
			}

			// This list becomes an IN filter in SQL, so only the incoming Seq values that already
			// exist are read back.
			var incomingSeqs = events.Select(e => e.seq).ToList();
			var existingSeqs = await this.Context.TblCentralAgentActivityEvents
				.Where(tbl_central_agent_activity_event => tbl_central_agent_activity_event.SessionId == sessionId && incomingSeqs.Contains(tbl_central_agent_activity_event.Seq))
				.Select(tbl_central_agent_activity_event => tbl_central_agent_activity_event.Seq)
				.ToListAsync();
			// Example: incoming 3, 4, 5 with 4 already stored gives a set of {4}, so only 3 and 5
			// are inserted.
			var existing = existingSeqs.ToHashSet();

			var written = 0;
			foreach (var event_ in events)
			{
				// Seq values repeated within events are not in this set. Each copy goes to
				// AppendAsync, and any copy the database rejects returns null and is not counted.
				if (existing.Contains(event_.seq))
				{
					continue;
				}

				// Earlier inserts stay committed if a later one fails, since each AppendAsync
				// saves on its own.
				var appended = await this.AppendAsync(sessionId, event_.seq, event_.kind, event_.label, event_.detailJson, event_.ts);
				if (appended != null)
				{
					written++;
				}
			}
			return written;
		}
		catch (Exception exc)
		{
			Log.Error(exc, $"{GetType().Name}::{MethodBase.GetCurrentMethod()}");
			return 0;
		}
	}

	/// <summary>
	/// Returns the highest <c>Seq</c> for the given session, or <c>0</c>
	/// when the session has no rows.
	/// </summary>
	public async Task<int> MaxSeqBySessionAsync(Guid sessionId)
	{
		try
		{
			var max = await this.Context.TblCentralAgentActivityEvents
				.Where(tbl_central_agent_activity_event => tbl_central_agent_activity_event.SessionId == sessionId)
				.MaxAsync(tbl_central_agent_activity_event => (int?)tbl_central_agent_activity_event.Seq);
			return max ?? 0;
		}
		catch (Exception exc)
		{
			Log.Error(exc, $"{GetType().Name}::{MethodBase.GetCurrentMethod()}");
			return 0;
		}
	}

	/// <summary>
	/// Lists activity rows for a session in <c>Seq</c> order. The optional
	/// <paramref name="take"/> caps the result set.
	/// </summary>
	public async Task<List<TblCentralAgentActivityEvent>> ListBySessionAsync(Guid sessionId, int take = 2048)
	{
		try
		{
			// Ordered by Seq ascending so the cap keeps the earliest events. The default cap is
			// 2048.
			var records = await this.Context.TblCentralAgentActivityEvents
				.Where(tbl_central_agent_activity_event => tbl_central_agent_activity_event.SessionId == sessionId)
				.OrderBy(tbl_central_agent_activity_event => tbl_central_agent_activity_event.Seq)
				.Take(take)
				.ToListAsync();
			return records;
		}
		catch (Exception exc)
		{
			Log.Error(exc, $"{GetType().Name}::{MethodBase.GetCurrentMethod()}");
			return new List<TblCentralAgentActivityEvent>();
		}
	}

	/// <summary>
	/// Returns the count of activity rows for a session.
	/// </summary>
	public async Task<int> CountBySessionAsync(Guid sessionId)
	{
		try
		{
			var count = await this.Context.TblCentralAgentActivityEvents
				.Where(tbl_central_agent_activity_event => tbl_central_agent_activity_event.SessionId == sessionId)
				.CountAsync();
			return count;
		}
		catch (Exception exc)
		{
			Log.Error(exc, $"{GetType().Name}::{MethodBase.GetCurrentMethod()}");
			return 0;
		}
	}

	/// <summary>
	/// Deletes activity rows with <c>Ts</c> older than <paramref name="cutoffUtc"/>
	/// in a single SQL DELETE without loading entities into memory.
	///
	/// Returns the number of rows removed.
	/// </summary>
	public async Task<int> PruneOlderThanAsync(DateTime cutoffUtc)
	{
		try
		{
			// The comparison is strict, so a row stamped exactly at cutoffUtc is kept.
			// ExecuteDeleteAsync bypasses the change tracker, so entities already tracked by this
			// context are not marked deleted.
			var removed = await this.Context.TblCentralAgentActivityEvents
				.Where(tbl_central_agent_activity_event => tbl_central_agent_activity_event.Ts < cutoffUtc)
				.ExecuteDeleteAsync();
			return removed;
		}
		catch (Exception exc)
		{
			Log.Error(exc, $"{GetType().Name}::{MethodBase.GetCurrentMethod()}");
			return 0;
		}
	}

	private static bool IsUniqueKeyViolation(DbUpdateException ex)
	{
		// Walks the exception and each InnerException in turn. A DbUpdateException wrapping a
		// SqlException with number 2627 returns true, while one with no SqlException in its chain
		// returns false.
		var current = ex as Exception;
		while (current != null)
		{
			if (current is SqlException sqlEx)
			{
				if (sqlEx.Number == SqlErrorDuplicateKey || sqlEx.Number == SqlErrorUniqueConstraint)
				{
					return true;
				}
			}
			current = current.InnerException;
		}
		return false;
	}
}
}

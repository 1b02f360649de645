/*
 * Keeps an in-memory registry of ServerSession objects, with every read and write guarded by the
 * single _lock object. Lookups return either the first match or a new list copy, so callers can
 * iterate without holding the lock. AddSession keeps one entry per SessionId. DisposeCircuit
 * cancels a session's token before removing it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using valdetor.Blazor.Configuration;

public class ServerConnectionService
{
	private readonly List<ServerSession> _sessions;

	private readonly object _lock;

	public ServerConnectionService()
	{
		this._sessions = new List<ServerSession>();
		this._lock = new object();
	}

	public bool RemoveSession(Guid sessionId)
	{
		lock (_lock)
		{
			var session = _sessions.FirstOrDefault(x => x.SessionId == sessionId);
			if (session != null)
				return _sessions.Remove(session);

			return false;
		}
	}

	public ServerSession GetSession(Guid sessionId)
	{
		lock(_lock)
			return _sessions.FirstOrDefault(x => x.SessionId == sessionId);
	}

	public IEnumerable<ServerSession> GetSessions(Func<ServerSession, bool> predicate)
	{
		// ToList runs inside the lock; a lazy Where would run the predicate later, without the
		// lock.
		lock(_lock)
			return _sessions.Where(predicate).ToList();
	}

	public IEnumerable<ServerSession> GetAllSessions()
	{
		lock (_lock)
			return _sessions.ToList();
	}

	/// <summary>
	/// Gets all sessions for a specific user
	/// </summary>
	public List<ServerSession> GetUserSessions(Guid userId)
	{
		return GetSessions(x => x.UserId == userId).ToList();
	}

	/// <summary>
	/// Gets all sessions for a specific tenant
	/// </summary>
	public List<ServerSession> GetTenantSessions(Guid tenantId)
	{
		return GetSessions(x => x.TenantId == tenantId).ToList();
	}

	/// <summary>
	/// Gets a session by circuit ID
	/// </summary>
	internal ServerSession GetSessionByCircuitId(string circuitId)
	{
		lock (_lock)
			return _sessions.FirstOrDefault(x => (x.Circuit?.Id ?? "") == circuitId);
	}

	/// <summary>
	/// Gets the active session for a project by project ID
	/// </summary>
	public ServerSession GetActiveSession(Guid projectId)
	{
		lock (_lock)
			return _sessions.FirstOrDefault(x => x.CurrentProjectId == projectId);
	}

	public ServerSession AddSession(ServerSession serverSession)
	{
		lock(_lock)
		{
			// A duplicate SessionId is not added; the stored instance is returned instead, so
			// callers should use the return value.
			var session = _sessions.FirstOrDefault(x => x.SessionId == serverSession.SessionId);
			if (session == null)
			{
				_sessions.Add(serverSession);
				return serverSession;
			}

			return session;
		}
	}

	public async Task DisposeCircuit(Guid sessionId)
	{
		// GetSession and RemoveSession each take the lock separately, so it is not held across the
		// await.
		var session = GetSession(sessionId);
		if (session != null && session.CancellationToken != null)
		{
			await session.CancellationToken.CancelAsync();
		}
		// Runs even when no session or token was found, and then simply returns false.
		RemoveSession(sessionId);
	}
}

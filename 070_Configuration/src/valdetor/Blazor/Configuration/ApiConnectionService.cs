using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using valdetor.SuperLogging;

namespace valdetor.Blazor.Configuration
{
	/// <summary>
	/// Tracks API connections and their project usage.
	/// Sessions are automatically expired after 30 minutes of inactivity.
	/// </summary>
	public class ApiConnectionService
	{
		private readonly List<ApiSession> _sessions = new List<ApiSession>();
		private readonly object _lock = new object();
		private const int SessionTimeoutMinutes = 30;
		private readonly Timer _cleanupTimer;
		public static ApiConnectionService Instance { get; private set; }

		public ApiConnectionService()
		{
			// The static Instance points to the most recently constructed service, so a second
			// construction replaces it.
			Instance = this;

			// Set up a timer to clean up expired sessions every minute
			_cleanupTimer = new Timer(
				CleanupExpiredSessions,
				null,
				TimeSpan.FromMinutes(1),
				TimeSpan.FromMinutes(1));

			Log.Information($"ApiConnectionService: Started with {SessionTimeoutMinutes} minute session timeout");
		}

		/// <summary>
		/// Adds or updates an API session for the specified project
		/// </summary>
		public ApiSession AddOrUpdateSession(Guid projectId, string projectName, Guid tenantId, string tenantName, string apiKeyName)
		{
			lock (_lock)
			{
				// Check if this API key already has a session on this project
				var existingSession = _sessions.FirstOrDefault(s =>
					s.ApiKeyName == apiKeyName &&
					s.CurrentProjectId == projectId);

				if (existingSession != null)
				{
					// Touch runs under the service lock, so it cannot race with the cleanup sweep
					// reading LastAccessed.
					existingSession.Touch();
					Log.Debug($"ApiConnectionService: Updated session for API key '{apiKeyName}' on project {projectId}");
					return existingSession;
				}

				// Create new session
				var newSession = new ApiSession { ApiKeyName = apiKeyName };
				newSession.SetProject(projectId, projectName, tenantId, tenantName);

				_sessions.Add(newSession);
				Log.Information($"ApiConnectionService: Created new session for API key '{apiKeyName}' on project '{projectName}' ({projectId})");
				return newSession;
			}
		}

		/// <summary>
		/// Removes a session by session ID
		/// </summary>
		public bool RemoveSession(Guid sessionId)
		{
			lock (_lock)
			{
				var session = _sessions.FirstOrDefault(s => s.SessionId == sessionId);
				if (session != null)
				{
					_sessions.Remove(session);
					Log.Information($"ApiConnectionService: Removed session {sessionId} for API key '{session.ApiKeyName}'");
					return true;
				}
				return false;
			}
		}

		/// <summary>
		/// Gets a session by session ID
		/// </summary>
		public ApiSession GetSession(Guid sessionId)
		{
			lock (_lock)
			{
				return _sessions.FirstOrDefault(s => s.SessionId == sessionId);
			}
		}

		/// <summary>
		/// Gets all sessions matching the predicate
		/// </summary>
		public IEnumerable<ApiSession> GetSessions(Func<ApiSession, bool> predicate)
		{
			lock (_lock)
			{
				return _sessions.Where(predicate).ToList();
			}
		}

		/// <summary>
		/// Gets all active sessions
		/// </summary>
		public IEnumerable<ApiSession> GetAllSessions()
		{
			lock (_lock)
			{
				return _sessions.ToList();
			}
		}

		/// <summary>
		/// Gets all sessions for a specific project
		/// </summary>
		public IEnumerable<ApiSession> GetProjectSessions(Guid projectId)
		{
			return GetSessions(s => s.CurrentProjectId == projectId);
		}

		/// <summary>
		/// Checks if there are any API sessions for a project
		/// </summary>
		public bool HasActiveSessionForProject(Guid projectId)
		{
			lock (_lock)
			{
				return _sessions.Any(s => s.CurrentProjectId == projectId);
			}
		}

		/// <summary>
		/// Gets the count of active API sessions
		/// </summary>
		public int GetSessionCount()
		{
			lock (_lock)
			{
				return _sessions.Count;
			}
		}

		/// <summary>
		/// Removes sessions that haven't been accessed within the timeout period
		/// </summary>
		private void CleanupExpiredSessions(object state)
		{
			// Runs on a thread-pool timer thread; taking the same lock keeps it from removing a
			// session while AddOrUpdateSession is touching it.
			lock (_lock)
			{
				// With a 30 minute timeout, at 12:45 UTC the cutoff is 12:15, and a session last
				// touched at 12:14 is removed.
				var cutoffTime = DateTime.UtcNow.AddMinutes(-SessionTimeoutMinutes);
				// Materialised first because the list is modified in the loop below.
				var expiredSessions = _sessions.Where(s => s.LastAccessed < cutoffTime).ToList();

				foreach (var session in expiredSessions)
				{
					_sessions.Remove(session);
					Log.Information($"ApiConnectionService: Expired session for API key '{session.ApiKeyName}' on project '{session.CurrentProjectName}' (inactive for {SessionTimeoutMinutes}+ minutes)");
				}

				if (expiredSessions.Count > 0)
				{
					Log.Information($"ApiConnectionService: Cleaned up {expiredSessions.Count} expired sessions, {_sessions.Count} active sessions remaining");
				}
			}
		}
	}
}

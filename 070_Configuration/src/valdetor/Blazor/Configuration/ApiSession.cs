using System;

namespace valdetor.Blazor.Configuration
{
	/// <summary>
	/// Represents an active API session in valdetor Studio.
	/// Sessions expire after 30 minutes of inactivity.
	/// </summary>
	public class ApiSession
	{
		public ApiSession()
		{
			// Creation and last access both start at construction, so a new session is not expired
			// before its first use.
			SessionId = Guid.NewGuid();
			DateCreated = DateTime.UtcNow;
			LastAccessed = DateTime.UtcNow;
		}

		/// <summary>
		/// Unique identifier for this session
		/// </summary>
		public Guid SessionId { get; }

		/// <summary>
		/// The tenant this session belongs to
		/// </summary>
		public Guid? TenantId { get; set; }

		/// <summary>
		/// The tenant name for display
		/// </summary>
		public string TenantName { get; set; }

		/// <summary>
		/// The API key name that initiated this session
		/// </summary>
		public string ApiKeyName { get; set; } = "Unknown API";

		/// <summary>
		/// The current project being used (null if not targeting a specific project)
		/// </summary>
		public Guid? CurrentProjectId { get; set; }

		/// <summary>
		/// The current project name for display
		/// </summary>
		public string CurrentProjectName { get; set; }

		/// <summary>
		/// When this session was created
		/// </summary>
		public DateTime DateCreated { get; }

		/// <summary>
		/// Last activity time - used for session timeout
		/// </summary>
		public DateTime LastAccessed { get; set; }

		/// <summary>
		/// Updates the last accessed time
		/// </summary>
		public void Touch()
		{
			LastAccessed = DateTime.UtcNow;
		}

		/// <summary>
		/// Updates the current project
		/// </summary>
		public void SetProject(Guid projectId, string projectName, Guid tenantId, string tenantName)
		{
			CurrentProjectId = projectId;
			CurrentProjectName = projectName;
			TenantId = tenantId;
			TenantName = tenantName;
			// Setting a project counts as activity and restarts the idle timeout.
			Touch();
		}
	}
}

using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace valdetor.Api.Dto.AgentSessions
{
	/// <summary>
	/// Values serialize by member name, so renaming a member changes the wire value the frontend
	/// reads.
	/// </summary>
	[JsonConverter(typeof(JsonStringEnumConverter))]
	public enum AgentSessionStatus
	{
		Provisioning,
		Pending,
		Running,
		/// <summary>
		/// The agent has reported its initial setup is finished and is
		/// now waiting for human input. Treated as "alive" by the
		/// frontend (poller doesn't trip recovery on this) but does
		/// not gate startup/post-restart heartbeats — those require
		/// IsReady to return true.
		/// </summary>
		Ready,
		Stopping,
		Stopped,
		Failed
	}
}

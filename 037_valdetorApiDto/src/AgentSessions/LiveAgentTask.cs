using System;

namespace valdetor.Api.Dto.AgentSessions
{
	/// <summary>
	/// Snapshot of a hosted task that is currently RUNNING. Helm's catch-all task picker renders
	/// this as an option so the user can re-attach the current browser tab to a task that survived
	/// a page refresh / navigation (in-process frontend state is wiped on those events but the
	/// underlying ECS task keeps running).
	///
	/// The picker is "Where to once this task finishes" — it does NOT cover the network-hiccup
	/// case which is solved automatically by a stuck-session watcher and a periodic poll.
	/// </summary>
	/// <param name="TaskArn">Full ECS task ARN. Used as the cache key and as the input to the task re-attach call (and for routing a deferred CHAT message into the right ECS task).</param>
	/// <param name="SessionId">Helm's tab id. Preserved across refreshes via sessionStorage. May be null if a task somehow lacks the tag (defensive — the agent task always tags it).</param>
	/// <param name="Purpose">Verbatim purpose tag. Unknown values are forwarded to the frontend which falls back to a generic "Resume task" label.</param>
	/// <param name="Variant">Verbatim taskvariant tag. Empty string if absent.</param>
	/// <param name="TenantId">Tenancy anchor. Surfaced as a row subtitle so a multi-tenant user can tell their tasks apart.</param>
	/// <param name="ProjectId">Project anchor. Surfaced as a row subtitle so a multi-project user can tell their tasks apart.</param>
	/// <param name="Label">Display-only friendly label set by the task at start (chat uses the first user message). Empty string when the tag is absent.</param>
	/// <param name="UsageContext">Which usage bucket this task's spend rolls up to. Verbatim wire value (chat / bot). Empty string when absent. The frontend renders this as a "Chat" / "Bot" badge next to the row.</param>
	/// <param name="OwnerLicenseId">Identifier of the developer license that claimed this task. Empty when the task was launched WITHOUT a claim — i.e. the legacy anonymous flow (no Authorization header on /start-task). The frontend uses this to decide whether to trigger the cross-device confirmation modal: when a developer is signed in (so the picker shows up at all) and OwnerLicenseId is set to a DIFFERENT license than the current one, the user is asked "the task is running on Device/Browser X — take the session over?" rather than silently re-attaching.</param>
	public record LiveAgentTask
	{
		/// <summary>
		/// The only required member: a task cannot be listed without it, because it is the cache
		/// key and the re-attach target.
		/// </summary>
		public required string TaskArn { get; init; }
		/// <summary>
		/// Null when the task carries no session tag, so callers must handle a task with no tab id.
		/// </summary>
		public string? SessionId { get; init; }
		public string Purpose { get; init; } = string.Empty;
		public string Variant { get; init; } = string.Empty;
		public string? TenantId { get; init; }
		public string? ProjectId { get; init; }
		public string Label { get; init; } = string.Empty;
		public string UsageContext { get; init; } = string.Empty;
		/// <summary>
		/// Empty means the task was started without a license claim. The cross-device prompt only
		/// applies when this is set and differs from the current license.
		/// </summary>
		public string OwnerLicenseId { get; init; } = string.Empty;
		public string LastStatus { get; init; } = string.Empty;
		/// <summary>
		/// Not required, so an unset value stays DateTime.MinValue rather than failing at
		/// construction.
		/// </summary>
		public DateTime StartedAt { get; init; }
		/// <summary>
		/// Kept as a string and nullable, so no date format is enforced here.
		/// </summary>
		public string? ClaimedAt { get; init; }
	}
}

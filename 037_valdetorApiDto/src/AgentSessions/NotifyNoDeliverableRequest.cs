namespace valdetor.Api.Dto.AgentSessions
{
	/// <summary>
	/// Request body for POST agent-sessions/notify-no-deliverable. Helm calls this when the user
	/// stops a session but the agent never emitted any work outputs (no Delivery artefact, no
	/// saved entity) and there is no error to report. The API sends the operator an email so
	/// they can investigate what the agent did instead of producing one.
	///
	/// Intentionally fire-and-forget from the client's perspective: Helm calls this BEFORE
	/// DELETE so that if the API process is recycled mid-request the SMTP send is preferably
	/// already in flight against the SMTP relay.
	/// </summary>
	public class NotifyNoDeliverableRequest
	{
		/// <summary>
		/// Why we're sending this notification. Today Helm only uses
		/// "no_deliverable_at_stop"; the field exists so we can extend without a wire-shape
		/// change (e.g. to email when the Delivery artefact is empty but other work products
		/// landed, or to flag a session that ended on idle without the agent ever calling
		/// finalize).
		/// </summary>
		public string Reason { get; set; } = string.Empty;
	}
}

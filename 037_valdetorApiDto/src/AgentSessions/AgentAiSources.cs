namespace valdetor.Api.Dto.AgentSessions
{
	/// <summary>
	/// Service identifiers the API forwards to valdetor-llm-service when acting on behalf of a user
	/// or pipeline call. The string values here MUST match valdetor-llm-service's
	/// TrackingForm.TrackingSources PLATFORM_* identifiers — the LLM service uses them to
	/// distinguish who initiated an AI request when it writes the tbl_AI_prompt / tbl_AI_response /
	/// tbl_AI_tracking rows that power the admin AI Cost Dashboard.
	///
	/// Why a constants class instead of hardcoding string literals at each callsite:
	/// - AI request source has matching server and frontend tracks that must agree
	///   byte-for-byte. A typo on one side silently classifies traffic as "unknown" (or worse,
	///   falls back to OTHER when the TrackingSource.Parse switch doesn't know the value).
	/// - Centralising the values makes the contract surface visible at a glance and gives a
	///   single place to grep when adding a new caller service.
	/// </summary>
	public static class AgentAiSources
	{
		/// <summary>
		/// valdetor-llm-service internal — RAG search, intent noderspath rewrites, and any other
		/// follow-up calls the LLM service fires off itself. Almost never set by an external
		/// caller; documented so a stray appearance still classifies cleanly on the cost report.
		/// Maps to LLM-service TrackingSource.PlatformValdetorLlmService.
		/// </summary>
		public const string ValdetorLlmService = "valdetor-llm-service";
	}
}

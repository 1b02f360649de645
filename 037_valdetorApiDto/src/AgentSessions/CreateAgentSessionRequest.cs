using System.ComponentModel.DataAnnotations;

namespace valdetor.Api.Dto.AgentSessions
{
    /// <summary>
    /// Only length is validated for UsageContext, Variant and AiSource, so the values listed in
    /// their summaries are not enforced here. Any string within the limit passes.
    /// </summary>
    public class CreateAgentSessionRequest
    {
        [Required]
        [StringLength(64, MinimumLength = 1)]
        public string? TenantId { get; set; }

        /// <summary>
        /// No MinimumLength, but Required still rejects an empty or whitespace-only name.
        /// </summary>
        [Required]
        [StringLength(128)]
        public string? TenantName { get; set; }

        [Required]
        [StringLength(64, MinimumLength = 1)]
        public string? ProjectId { get; set; }

        [Required]
        [StringLength(128)]
        public string? ProjectName { get; set; }

        /// <summary>
        /// Optional. One of: reporting | administration | qa | maintenance.
        /// A null / empty value means GENERIC (no context lock).
        /// </summary>
        [StringLength(32)]
        public string? UsageContext { get; set; }

        /// <summary>Optional operator-friendly label shown in the picker.</summary>
        [StringLength(128)]
        public string? Label { get; set; }

        /// <summary>
        /// Persona the operator launches into, e.g. "agent" or "assistant".
        /// </summary>
        [StringLength(16)]
        public string? Variant { get; set; }

        // ---- Launch origin (optional) ----
        /// <summary>Where launched from: dashboard | prompt | process-map | app-launch.</summary>
        public string? SourceKind { get; set; }

        /// <summary>Dashboard id / prompt id / map id / app kind, when applicable.</summary>
        public string? SourceIdentifier { get; set; }

        /// <summary>The user who clicked Launch. Id is the canonical anchor; email denormalized for display.</summary>
        public string? CreatedByUserId { get; set; }
        /// <summary>
        /// Unlike CreatedByUserId, this has no format or length check, and neither do SourceKind
        /// and SourceIdentifier.
        /// </summary>
        public string? CreatedByUserEmail { get; set; }

        /// <summary>
        /// Which AI-credential source to use for the agent's LLM calls, e.g.
        /// "private" (the tenant's own credential) or "shared" (a platform credential).
        /// </summary>
        [StringLength(16)]
        public string? AiSource { get; set; }
    }
}

using System;

namespace valdetor.Api.Dto.AgentSessions
{
    /// <summary>
    /// SessionId is a string here but a Guid in the timeline response. Status uses the data-layer
    /// enum, so renaming or reordering its members changes this contract.
    /// </summary>
    public class AgentSessionResponse
    {
        public string SessionId { get; set; } = string.Empty;

        public AgentSessionStatus Status { get; set; }

        public string? OwnerLicenseId { get; set; }

        public string? OwnerEmail { get; set; }

        public string? TenantId { get; set; }

        public string? ProjectId { get; set; }

        public string? UsageContext { get; set; }

        public string? TaskArn { get; set; }

        public DateTime StartedAt { get; set; }

        /// <summary>
        /// Upstream agent HTTP endpoint (host and port) used to drive the chat UI over HTTP.
        /// </summary>
        public string? AgentEndpoint { get; set; }

        public string? Message { get; set; }
    }
}

using System;

namespace valdetor.Studio.Website.Bot
{
    /// <summary>
    /// Represents a link between a Teams channel and a valdetor tenant.
    /// </summary>
    public class ChannelLink
    {
        /// <summary>
        /// Identifies the channel that is linked to one tenant.
        /// </summary>
        public required string ChannelId { get; set; }
        public Guid TenantId { get; set; }
        public required string TenantName { get; set; }
        public required string ApiKeyName { get; set; }
        /// <summary>
        /// Defaults to the UTC creation time of the object.
        /// </summary>
        public DateTime LinkedAt { get; set; } = DateTime.UtcNow;
    }

    /// <summary>
    /// Represents the result of a channel link validation.
    /// </summary>
    public class ChannelLinkResult
    {
        public bool IsLinked { get; set; }
        public Guid TenantId { get; set; }
        /// <summary>
        /// Not required and may be null, for example when the link is missing and only ErrorMessage
        /// is set.
        /// </summary>
        public string TenantName { get; set; }
        public string ErrorMessage { get; set; }
    }
}

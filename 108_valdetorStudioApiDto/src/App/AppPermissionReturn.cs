using System;
using System.Text.Json.Serialization;

namespace valdetor.Studio.Api.Dto.App
{
    /// <summary>
    /// API response model for application permission
    /// </summary>
    public record AppPermissionReturn
    {
        /// <summary>
        /// Permission identifier (GUID)
        /// </summary>
        [JsonPropertyName("appPermissionId")]
        public required Guid AppPermissionId { get; set; }

        /// <summary>
        /// User identifier
        /// </summary>
        [JsonPropertyName("userId")]
        public required Guid UserId { get; set; }

        /// <summary>
        /// Whether this user is the owner
        /// </summary>
        [JsonPropertyName("isOwner")]
        public required bool IsOwner { get; set; }

        /// <summary>
        /// Creation timestamp
        /// </summary>
        [JsonPropertyName("dateCreated")]
        public required DateTime DateCreated { get; set; }
    }
}

using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace valdetor.Studio.Api.Dto.Project
{
    /// <summary>
    /// Represents a user assigned to a project with their permission details.
    /// Combines user information with project access permissions.
    /// </summary>
    public record ProjectUserReturn
    {
        /// <summary>
        /// Gets or sets the unique identifier of the permission record.
        /// </summary>
        [JsonPropertyName("permissionId")]
        public required Guid PermissionId { get; set; }

        /// <summary>
        /// Gets or sets the unique identifier of the user.
        /// </summary>
        [JsonPropertyName("userId")]
        public required Guid UserId { get; set; }

        /// <summary>
        /// Gets or sets the email address of the user.
        /// </summary>
        [JsonPropertyName("email")]
        public required string Email { get; set; }

        /// <summary>
        /// Gets or sets the display name of the user.
        /// </summary>
        [JsonPropertyName("displayName")]
        public required string DisplayName { get; set; }

        /// <summary>
        /// Gets or sets whether the user is the project owner.
        /// </summary>
        [JsonPropertyName("isOwner")]
        public required bool IsOwner { get; set; }

        /// <summary>
        /// Gets or sets when the user was assigned to the project.
        /// </summary>
        [JsonPropertyName("dateAssigned")]
        public required DateTime DateAssigned { get; set; }
    }

    /// <summary>
    /// Represents a list of project users with a total count.
    /// </summary>
    public record ProjectUserListReturn
    {
        /// <summary>
        /// Gets or sets the list of project users.
        /// </summary>
        [JsonPropertyName("users")]
        public required List<ProjectUserReturn> Users { get; set; } = new();

        /// <summary>
        /// Gets or sets the total count of users in the project.
        /// </summary>
        [JsonPropertyName("totalCount")]
        public required int TotalCount { get; set; }
    }
}

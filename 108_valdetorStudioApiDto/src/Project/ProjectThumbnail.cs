using System;
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace valdetor.Studio.Api.Dto.Project
{
    /// <summary>
    /// Request DTO for setting a project thumbnail image.
    /// Contains the base64-encoded image data.
    /// </summary>
    public record ProjectThumbnailRequest
    {
        /// <summary>
        /// Gets or sets the base64-encoded image data.
        /// </summary>
        [JsonPropertyName("base64Image")]
        [Required(ErrorMessage = "Base64 image data is required")]
        public required string Base64Image { get; set; }
    }

    /// <summary>
    /// Return DTO for project thumbnail operations.
    /// Can contain either a reference to the thumbnail (without data) or the actual image data.
    /// </summary>
    public record ProjectThumbnailReturn
    {
        /// <summary>
        /// Gets or sets the project ID.
        /// </summary>
        [JsonPropertyName("projectId")]
        public required Guid ProjectId { get; set; }

        /// <summary>
        /// Gets or sets whether the project has a thumbnail.
        /// </summary>
        [JsonPropertyName("hasThumbnail")]
        public required bool HasThumbnail { get; set; }

        /// <summary>
        /// Gets or sets the base64-encoded thumbnail image.
        /// </summary>
        [JsonPropertyName("base64Image")]
        public string? Base64Image { get; set; }
    }
}

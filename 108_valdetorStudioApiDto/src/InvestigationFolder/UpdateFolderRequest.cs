using System.ComponentModel.DataAnnotations;
using System.Diagnostics.CodeAnalysis;
using System.Text.Json.Serialization;

namespace valdetor.Studio.Api.Dto.InvestigationFolder
{
    /// <summary>
    /// Request model for updating an existing investigation folder.
    /// Allows modification of folder name and description.
    /// </summary>
    public record UpdateFolderRequest
    {
        /// <summary>
        /// Gets or sets the updated folder name (optional).
        /// Used for folder organization and display.
        /// </summary>
        [StringLength(255, ErrorMessage = "Folder name cannot exceed 255 characters")]
        [JsonPropertyName("name")]
        public string? Name { get; set; }

        /// <summary>
        /// Gets or sets the updated folder description (optional).
        /// Provides additional context about the folder contents.
        /// </summary>
        [StringLength(1000, ErrorMessage = "Description cannot exceed 1000 characters")]
        [JsonPropertyName("description")]
        public string? Description { get; set; }
    }
}

using System.ComponentModel.DataAnnotations;
using System.Diagnostics.CodeAnalysis;
using System.Text.Json.Serialization;

namespace valdetor.Studio.Api.Dto.InvestigationFolder
{
    /// <summary>
    /// Request model for creating a new investigation folder.
    /// Matches the UI mockup requirements for folder organization.
    /// </summary>
    public record CreateFolderRequest
    {
        /// <summary>
        /// Gets or sets the folder name (required).
        /// Used for folder organization and display.
        /// </summary>
        [Required(ErrorMessage = "Folder name is required")]
        [StringLength(255, ErrorMessage = "Folder name cannot exceed 255 characters")]
        [JsonPropertyName("name")]
        public required string Name { get; set; }

        /// <summary>
        /// Gets or sets the folder description (optional).
        /// Provides additional context about the folder contents.
        /// </summary>
        [StringLength(1000, ErrorMessage = "Description cannot exceed 1000 characters")]
        [JsonPropertyName("description")]
        public string? Description { get; set; }
    }
}

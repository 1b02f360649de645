using System.ComponentModel.DataAnnotations;
using System.Diagnostics.CodeAnalysis;
using System.Text.Json.Serialization;

namespace valdetor.Studio.Api.Dto.Enrichment
{
    /// <summary>
    /// Request DTO for programmatically creating an enrichment notebook
    /// </summary>
    public record CreateEnrichmentNotebookRequest
    {
        /// <summary>
        /// Notebook name (required)
        /// </summary>
        [Required(ErrorMessage = "Notebook name is required")]
        [StringLength(255, ErrorMessage = "Name cannot exceed 255 characters")]
        [JsonPropertyName("name")]
        public required string Name { get; init; }

        /// <summary>
        /// Notebook description (optional)
        /// </summary>
        [StringLength(2000, ErrorMessage = "Description cannot exceed 2000 characters")]
        [JsonPropertyName("description")]
        public string? Description { get; init; }

        /// <summary>
        /// Notebook type (optional, defaults to Enrichment = 1).
        /// 1 = Enrichment, 2 = Workspace.
        /// </summary>
        [JsonPropertyName("notebookType")]
        public int? NotebookType { get; init; }
    }
}

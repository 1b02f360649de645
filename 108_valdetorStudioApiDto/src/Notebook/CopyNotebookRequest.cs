using System;
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace valdetor.Studio.Api.Dto.Notebook
{
    /// <summary>
    /// Request DTO for copying a notebook to another investigation.
    /// </summary>
    public record CopyNotebookRequest
    {
        /// <summary>
        /// Gets or sets the optional new name for the copied notebook.
        /// </summary>
        [JsonPropertyName("name")]
        [StringLength(255, ErrorMessage = "Name cannot exceed 255 characters")]
        public string? Name { get; set; }

        /// <summary>
        /// Gets or sets the optional destination investigation identifier.
        /// </summary>
        [JsonPropertyName("destinationInvestigationId")]
        public Guid? DestinationInvestigationId { get; set; }
    }
}

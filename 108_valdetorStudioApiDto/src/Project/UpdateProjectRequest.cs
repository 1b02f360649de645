using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace valdetor.Studio.Api.Dto.Project
{
    /// <summary>
    /// Request DTO for updating an existing project.
    /// </summary>
    public record UpdateProjectRequest
    {
        /// <summary>
        /// Gets or sets the name of the project.
        /// </summary>
        [JsonPropertyName("projectName")]
        [StringLength(255, ErrorMessage = "Project name cannot exceed 255 characters")]
        public string? ProjectName { get; set; }

        /// <summary>
        /// Gets or sets the description of the project.
        /// </summary>
        [JsonPropertyName("projectDescription")]
        [StringLength(1000, ErrorMessage = "Project description cannot exceed 1000 characters")]
        public string? ProjectDescription { get; set; }

        /// <summary>
        /// Gets or sets whether the project is active.
        /// </summary>
        [JsonPropertyName("isActive")]
        public bool? IsActive { get; set; }
    }
}

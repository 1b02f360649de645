using System;
using System.Diagnostics.CodeAnalysis;
using System.Text.Json.Serialization;

namespace valdetor.Studio.Api.Dto.InvestigationFolder
{
    /// <summary>
    /// Response model for investigation folder information.
    /// Matches the UI mockup requirements for folder display.
    /// </summary>
    public record FolderReturn
    {
        /// <summary>
        /// Gets or sets the unique folder identifier.
        /// </summary>
        [JsonPropertyName("folderId")]
        public Guid FolderId { get; set; }

        /// <summary>
        /// Gets or sets the project identifier this folder belongs to.
        /// </summary>
        [JsonPropertyName("projectId")]
        public Guid ProjectId { get; set; }

        /// <summary>
        /// Gets or sets the folder name.
        /// Used for organization and display in the folder list.
        /// </summary>
        [JsonPropertyName("name")]
        public string Name { get; set; } = string.Empty;

        /// <summary>
        /// Gets or sets the folder description (optional).
        /// Provides additional context about folder contents.
        /// </summary>
        [JsonPropertyName("description")]
        public string? Description { get; set; }

        /// <summary>
        /// Gets or sets the folder order for drag-drop sorting.
        /// Lower numbers appear first in the list.
        /// </summary>
        [JsonPropertyName("folderOrder")]
        public decimal FolderOrder { get; set; }

        /// <summary>
        /// Gets or sets the creation timestamp.
        /// Hidden from users but maintained for auditing.
        /// </summary>
        [JsonPropertyName("dateCreated")]
        public DateTime? DateCreated { get; set; }

        /// <summary>
        /// Gets or sets the modification timestamp.
        /// Hidden from users but maintained for auditing.
        /// </summary>
        [JsonPropertyName("dateModified")]
        public DateTime? DateModified { get; set; }

        /// <summary>
        /// Gets or sets the user who created this folder.
        /// Hidden from users but maintained for auditing.
        /// </summary>
        [JsonPropertyName("createdBy")]
        public Guid? CreatedBy { get; set; }

        /// <summary>
        /// Gets or sets the user who last modified this folder.
        /// Hidden from users but maintained for auditing.
        /// </summary>
        [JsonPropertyName("modifiedBy")]
        public Guid? ModifiedBy { get; set; }

        /// <summary>
        /// Gets or sets the count of investigations in this folder.
        /// Useful for display in the folder list.
        /// </summary>
        [JsonPropertyName("investigationCount")]
        public int InvestigationCount { get; set; }
    }
}

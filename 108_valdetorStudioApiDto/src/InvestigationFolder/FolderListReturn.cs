using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Text.Json.Serialization;

namespace valdetor.Studio.Api.Dto.InvestigationFolder
{
    /// <summary>
    /// Response model for folder list operations.
    /// Contains the list of folders and total count.
    /// </summary>
    public record FolderListReturn
    {
        /// <summary>
        /// Gets or sets the list of investigation folders.
        /// </summary>
        [JsonPropertyName("folders")]
        public List<FolderReturn> Folders { get; set; } = new List<FolderReturn>();

        /// <summary>
        /// Gets or sets the total count of folders.
        /// </summary>
        [JsonPropertyName("totalCount")]
        public int TotalCount { get; set; }
    }
}

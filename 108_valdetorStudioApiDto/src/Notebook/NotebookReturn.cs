using System.Text.Json.Serialization;

namespace valdetor.Studio.Api.Dto.Notebook
{
    /// <summary>
    /// Response Dto for returning notebook data
    /// </summary>
    public record NotebookReturn
    {
        /// <summary>
        /// The unique identifier of the notebook
        /// </summary>
        [JsonPropertyName("notebookId")]
        public required Guid NotebookId { get; set; }

        /// <summary>
        /// The dataset container this notebook belongs to
        /// </summary>
        [JsonPropertyName("investigationId")]
        public required Guid InvestigationId { get; set; }

        /// <summary>
        /// The name of the notebook
        /// </summary>
        [JsonPropertyName("name")]
        public required string Name { get; set; }

        /// <summary>
        /// The description of the notebook
        /// </summary>
        [JsonPropertyName("description")]
        public string? Description { get; set; }

        /// <summary>
        /// The date the notebook was created
        /// </summary>
        [JsonPropertyName("dateCreated")]
        public required DateTime DateCreated { get; set; }

        /// <summary>
        /// The date the notebook was last modified
        /// </summary>
        [JsonPropertyName("dateModified")]
        public DateTime? DateModified { get; set; }

        /// <summary>
        /// The ID of the user who created the notebook
        /// </summary>
        [JsonPropertyName("createdBy")]
        public Guid? CreatedBy { get; set; }

        /// <summary>
        /// The ID of the user who last modified the notebook
        /// </summary>
        [JsonPropertyName("modifiedBy")]
        public Guid? ModifiedBy { get; set; }

        /// <summary>
        /// The type of notebook
        /// </summary>
        [JsonPropertyName("notebookType")]
        public int? NotebookType { get; set; }

        /// <summary>
        /// Display order in the notebook list
        /// </summary>
        [JsonPropertyName("notebookOrder")]
        public required decimal NotebookOrder { get; set; }

        /// <summary>
        /// Duration of the last notebook execution in seconds
        /// </summary>
        [JsonPropertyName("lastExecutionDuration")]
        public required double LastExecutionDuration { get; set; }

        /// <summary>
        /// Number of blocks in this notebook
        /// </summary>
        [JsonPropertyName("blockCount")]
        public required int BlockCount { get; set; }
    }
}

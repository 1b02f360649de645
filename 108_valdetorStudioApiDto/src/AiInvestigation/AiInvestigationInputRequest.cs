using System;
using System.Text.Json.Serialization;

namespace valdetor.Studio.Api.Dto.AiInvestigation
{
    /// <summary>
    /// Data transfer object for AI Investigation Input.
    /// Datasets and supporting files available to an investigation.
    /// </summary>
    public record AiInvestigationInputRequest
    {
        /// <summary>
        /// Type of input: "Dataset" or "SupportingFile".
        /// </summary>
        [JsonPropertyName("inputType")]
        public required string InputType { get; set; }

        /// <summary>
        /// Dataset ID (if InputType = "Dataset").
        /// </summary>
        [JsonPropertyName("datasetId")]
        public Guid? DatasetId { get; set; }

        /// <summary>
        /// Supporting file ID (if InputType = "SupportingFile").
        /// </summary>
        [JsonPropertyName("supportingFileId")]
        public Guid? SupportingFileId { get; set; }
    }

    /// <summary>
    /// Data transfer object for replacing the inputs of an AI Investigation.
    /// </summary>
    public record ReplaceInputsRequest
    {
        /// <summary>
        /// List of dataset IDs to set as the new input set (dataset inputs only).
        /// </summary>
        [JsonPropertyName("datasetIds")]
        public required System.Collections.Generic.List<Guid> DatasetIds { get; set; }
    }
}

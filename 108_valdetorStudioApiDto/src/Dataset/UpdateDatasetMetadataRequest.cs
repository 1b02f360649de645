using System.Text.Json.Serialization;

namespace valdetor.Studio.Api.Dto.Dataset
{
    /// <summary>
    /// Changes to a dataset's name, description, column mapping (case id, activity, time, resource, begin time, expected order) and sorting options; a field left unset keeps its value.
    /// </summary>
    public record UpdateDatasetMetadataRequest
    {
        [JsonPropertyName("datasetName")]
        public string? DatasetName { get; set; }

        [JsonPropertyName("datasetDescription")]
        public string? DatasetDescription { get; set; }

        [JsonPropertyName("caseIdColumnName")]
        public string? CaseIdColumnName { get; set; }

        [JsonPropertyName("activityColumnName")]
        public string? ActivityColumnName { get; set; }

        [JsonPropertyName("timeColumnName")]
        public string? TimeColumnName { get; set; }

        [JsonPropertyName("resourceColumnName")]
        public string? ResourceColumnName { get; set; }

        [JsonPropertyName("beginTimeColumnName")]
        public string? BeginTimeColumnName { get; set; }

        [JsonPropertyName("expectedOrderColumnName")]
        public string? ExpectedOrderColumnName { get; set; }

        [JsonPropertyName("useDateOnlySorting")]
        public bool? UseDateOnlySorting { get; set; }

        [JsonPropertyName("useOnlyEventColumns")]
        public bool? UseOnlyEventColumns { get; set; }
    }
}

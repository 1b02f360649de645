using System.Text.Json.Serialization;

namespace valdetor.Studio.Api.Dto.Notebook
{
    /// <summary>
    /// Response Dto for returning a list of notebooks
    /// </summary>
    public record NotebookListReturn
    {
        /// <summary>
        /// The list of notebooks
        /// </summary>
        [JsonPropertyName("notebooks")]
        public required List<NotebookReturn> Notebooks { get; set; }

        /// <summary>
        /// Total count of notebooks matching the filter criteria
        /// </summary>
        [JsonPropertyName("totalCount")]
        public required int TotalCount { get; set; }
    }
}

using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace valdetor.Studio.Api.Dto.Block
{
    /// <summary>
    /// Names of the operators whose schemas are asked for in one request.
    /// </summary>
    public record BatchSchemaRequest
    {
        [JsonPropertyName("operatorNames")]
        public List<string> OperatorNames { get; set; } = new List<string>();
    }

    /// <summary>
    /// The schemas found for a batch of operator names, and the names that matched no operator.
    /// </summary>
    public record BatchSchemaReturn
    {
        [JsonPropertyName("requestedCount")]
        public int RequestedCount { get; set; }

        [JsonPropertyName("foundCount")]
        public int FoundCount { get; set; }

        [JsonPropertyName("schemas")]
        public List<OperatorSchemaReturn> Schemas { get; set; } = new List<OperatorSchemaReturn>();

        [JsonPropertyName("notFound")]
        public List<string> NotFound { get; set; } = new List<string>();
    }
}

using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace valdetor.Studio.Api.Dto.Block;

/// <summary>
/// Usage guidance of an operator (as an operator's OperatorDocumentation attribute gives it).
/// </summary>
public record OperatorDocumentation
{
    [JsonPropertyName("whenToUse")]
    public string? WhenToUse { get; set; }

    [JsonPropertyName("whenNotToUse")]
    public string? WhenNotToUse { get; set; }

    [JsonPropertyName("tips")]
    public List<string>? Tips { get; set; }

    [JsonPropertyName("relatedOperators")]
    public List<string>? RelatedOperators { get; set; }

    [JsonPropertyName("commonUseCases")]
    public List<string>? CommonUseCases { get; set; }
}

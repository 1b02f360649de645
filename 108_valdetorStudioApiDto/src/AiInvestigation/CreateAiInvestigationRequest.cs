using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace valdetor.Studio.Api.Dto.AiInvestigation;

/// <summary>
/// API request model for creating a new AI Investigation.
/// </summary>
public record CreateAiInvestigationRequest
{
    /// <summary>
    /// Gets or sets the name of the AI Investigation.
    /// </summary>
    [JsonPropertyName("name")]
    public required string Name { get; set; }

    /// <summary>
    /// Gets or sets the description of the AI Investigation.
    /// </summary>
    [JsonPropertyName("description")]
    public string? Description { get; set; }

    /// <summary>
    /// Gets or sets the list of bounded input data sources.
    /// </summary>
    [JsonPropertyName("inputs")]
    public required List<AiInvestigationInputRequest> Inputs { get; set; }

    /// <summary>
    /// Gets or sets the agent backend to use. Valid values: "Dynamo" or "LightLLM".
    /// </summary>
    [JsonPropertyName("agentBackend")]
    public string? AgentBackend { get; set; }

    /// <summary>
    /// Gets or sets the agent model/configuration to use.
    /// </summary>
    [JsonPropertyName("agentModel")]
    public string? AgentModel { get; set; }

    /// <summary>
    /// Gets or sets the reporting package, for example "pdf".
    /// </summary>
    [JsonPropertyName("reportingPackage")]
    public string? ReportingPackage { get; set; }

    /// <summary>
    /// Gets or sets the opening user prompt that kicks off the orchestrator.
    /// </summary>
    [JsonPropertyName("openingPrompt")]
    public string? OpeningPrompt { get; set; }
}

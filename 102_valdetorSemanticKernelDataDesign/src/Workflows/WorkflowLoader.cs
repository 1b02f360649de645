/*
 * Turns YAML workflow definitions into WorkflowConfig objects. Embedded resources, files and raw
 * strings all pass through LoadFromYaml. It deserializes camelCase keys into loosely typed DTOs,
 * then maps them: missing strings and lists become empty, and a missing or unknown gate type
 * becomes AILead. The mapper sets no index, collected data or completion flags, so a loaded config
 * starts at gate 0 with nothing collected.
 */
using System.Reflection;
using YamlDotNet.Serialization;
using YamlDotNet.Serialization.NamingConventions;

namespace valdetor.SemanticKernel.DataDesigner.Workflows;

/// <summary>
/// Loads workflow configurations from YAML files.
/// </summary>
public static class WorkflowLoader
{
    /// <summary>
    /// Shared by every load. The camelCase convention maps YAML keys such as "promptHint" or
    /// "requiredFields" onto the PascalCase DTO properties. Because IgnoreUnmatchedProperties is
    /// not set, a YAML key with no matching DTO property makes deserialization throw.
    /// </summary>
    private static readonly IDeserializer Deserializer = new DeserializerBuilder()
        .WithNamingConvention(CamelCaseNamingConvention.Instance)
        .Build();

    /// <summary>
    /// Loads a workflow configuration from an embedded YAML resource.
    /// </summary>
    /// <param name="workflowId">The workflow ID (e.g., "case-attribute-creator")</param>
    /// <returns>The loaded WorkflowConfig</returns>
    public static WorkflowConfig LoadEmbedded(string workflowId)
    {
        var assembly = typeof(WorkflowLoader).Assembly;
        // The name follows the namespace-plus-folder pattern, so "query-review" looks for
        // "valdetor.SemanticKernel.DataDesigner.Workflows.Definitions.query-review.yaml".
        // GetManifestResourceStream returns null when no resource matches, and the next statement
        // turns that into a FileNotFoundException.
        var resourceName = $"valdetor.SemanticKernel.DataDesigner.Workflows.Definitions.{workflowId}.yaml";

        using var stream = assembly.GetManifestResourceStream(resourceName)
            ?? throw new FileNotFoundException($"Workflow not found as embedded resource: {workflowId}. Expected resource: {resourceName}");

        using var reader = new StreamReader(stream);
        var yamlContent = reader.ReadToEnd();

        return LoadFromYaml(yamlContent);
    }

    /// <summary>
    /// Loads a workflow configuration from a YAML file.
    /// </summary>
    /// <param name="filePath">Path to the YAML file</param>
    /// <returns>The loaded WorkflowConfig</returns>
    public static WorkflowConfig LoadFromFile(string filePath)
    {
        if (!File.Exists(filePath))
            throw new FileNotFoundException($"Workflow file not found: {filePath}");

        var yamlContent = File.ReadAllText(filePath);
        return LoadFromYaml(yamlContent);
    }

    /// <summary>
    /// Loads a workflow configuration from YAML content.
    /// </summary>
    /// <param name="yamlContent">The YAML content string</param>
    /// <returns>The loaded WorkflowConfig</returns>
    public static WorkflowConfig LoadFromYaml(string yamlContent)
    {
        var yaml = Deserializer.Deserialize<WorkflowYamlDto>(yamlContent);
        return MapToWorkflowConfig(yaml);
    }

    /// <summary>
    /// Lists all available embedded workflow IDs.
    /// </summary>
    public static IReadOnlyList<string> ListEmbeddedWorkflows()
    {
        var assembly = typeof(WorkflowLoader).Assembly;
        var prefix = "valdetor.SemanticKernel.DataDesigner.Workflows.Definitions.";
        var suffix = ".yaml";

        // Keeps only names with the Definitions prefix and ".yaml" suffix and cuts both off. For
        // example, "...Definitions.activities-creator.yaml" yields "activities-creator", which can
        // be passed straight back to LoadEmbedded.
        return assembly.GetManifestResourceNames()
            .Where(name => name.StartsWith(prefix) && name.EndsWith(suffix))
            .Select(name => name.Substring(prefix.Length, name.Length - prefix.Length - suffix.Length))
            .ToList();
    }

    private static WorkflowConfig MapToWorkflowConfig(WorkflowYamlDto dto)
    {
        var config = new WorkflowConfig
        {
            Id = dto.Id ?? string.Empty,
            Name = dto.Name ?? string.Empty,
            Description = dto.Description ?? string.Empty,
            Gates = dto.Gates?.Select(MapToWorkflowGate).ToList() ?? new List<WorkflowGate>()
        };

        return config;
    }

    private static WorkflowGate MapToWorkflowGate(GateYamlDto dto)
    {
        return new WorkflowGate
        {
            Id = dto.Id ?? string.Empty,
            Name = dto.Name ?? string.Empty,
            ShortName = dto.ShortName ?? string.Empty,
            Type = ParseGateType(dto.Type),
            AutoAdvance = dto.AutoAdvance,
            PromptHint = dto.PromptHint ?? string.Empty,
            RequiredFields = dto.RequiredFields ?? new List<string>(),
            SuggestedQuestions = dto.SuggestedQuestions ?? new List<string>(),
            OnCompleteAction = dto.OnCompleteAction
        };
    }

    /// <summary>
    /// Matching ignores case, so "userLead", "UserLead" and "USERLEAD" all give UserLead. Null,
    /// empty or unrecognised text such as "user-lead" falls back to AILead, which is also
    /// WorkflowGate's default.
    /// </summary>
    private static GateType ParseGateType(string? typeString)
    {
        if (string.IsNullOrEmpty(typeString))
            return GateType.AILead;

        return typeString.ToUpperInvariant() switch
        {
            "AILEAD" => GateType.AILead,
            "AUTONOMOUS" => GateType.Autonomous,
            "USERLEAD" => GateType.UserLead,
            _ => GateType.AILead
        };
    }
}

// YAML DTOs for deserialization
internal class WorkflowYamlDto
{
    public string? Id { get; set; }
    public string? Name { get; set; }
    public string? Description { get; set; }
    public List<GateYamlDto>? Gates { get; set; }
}

/// <summary>
/// Mirrors a gate's YAML keys. Type stays raw text until ParseGateType reads it.
/// </summary>
internal class GateYamlDto
{
    public string? Id { get; set; }
    public string? Name { get; set; }
    public string? ShortName { get; set; }
    public string? Type { get; set; }
    /// <summary>
    /// Not nullable, so a gate without an autoAdvance key stays false.
    /// </summary>
    public bool AutoAdvance { get; set; }
    public string? PromptHint { get; set; }
    public List<string>? RequiredFields { get; set; }
    public List<string>? SuggestedQuestions { get; set; }
    public string? OnCompleteAction { get; set; }
}

/*
 * Turns YAML workflow definitions into WorkflowConfig objects. LoadEmbedded reads the named
 * manifest resource from this assembly and passes its text to LoadFromYaml. LoadFromYaml
 * deserializes the text into the internal DTOs using camelCase keys and then maps them, using
 * empty strings and lists for missing values and AILead for missing or unknown gate types. Only
 * definition fields are mapped, so every result starts at gate zero with no completion flags or
 * collected data.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using YamlDotNet.Serialization;
using YamlDotNet.Serialization.NamingConventions;

namespace valdetor.SemanticKernel.PiInfo.Workflows;

/// <summary>
/// Loads workflow configurations from embedded YAML resources.
/// </summary>
public static class WorkflowLoader
{
    /// <summary>
    /// One shared deserializer, built once. The camelCase convention maps YAML keys such as
    /// shortName, promptHint, requiredFields and autoAdvance to the DTO properties. A key matching
    /// no property makes YamlDotNet throw, because unmatched properties are not ignored here.
    /// </summary>
    private static readonly IDeserializer Deserializer = new DeserializerBuilder()
        .WithNamingConvention(CamelCaseNamingConvention.Instance)
        .Build();

    /// <summary>
    /// Loads a workflow from an embedded YAML resource.
    /// </summary>
    /// <param name="workflowId">The workflow ID (e.g., "business-case-builder").</param>
    /// <returns>The loaded WorkflowConfig.</returns>
    public static WorkflowConfig LoadEmbedded(string workflowId)
    {
        var assembly = typeof(WorkflowLoader).Assembly;
        // For example, "business-case-builder" becomes
        // "valdetor.SemanticKernel.PiInfo.Workflows.Definitions.business-case-builder.yaml", and
        // the lookup needs an exact, case-sensitive match.
        var resourceName = $"valdetor.SemanticKernel.PiInfo.Workflows.Definitions.{workflowId}.yaml";

        using var stream = assembly.GetManifestResourceStream(resourceName);
        // GetManifestResourceStream returns null when no resource has that name, and that case is
        // turned into a FileNotFoundException that names the expected resource.
        if (stream == null)
        {
            throw new FileNotFoundException($"Workflow not found as embedded resource: {workflowId}. Expected resource: {resourceName}");
        }

        using var reader = new StreamReader(stream);
        var yaml = reader.ReadToEnd();

        return LoadFromYaml(yaml);
    }

    /// <summary>
    /// Loads a workflow from a YAML string.
    /// </summary>
    /// <param name="yamlContent">The YAML content.</param>
    /// <returns>The loaded WorkflowConfig.</returns>
    public static WorkflowConfig LoadFromYaml(string yamlContent)
    {
        // The deserializer returns null for an empty document, and the null-coalescing throw turns
        // that into an exception rather than an empty config.
        var yamlDto = Deserializer.Deserialize<WorkflowYamlDto>(yamlContent)
            ?? throw new InvalidOperationException("Failed to deserialize workflow YAML content.");
        return MapToWorkflowConfig(yamlDto);
    }

    private static WorkflowConfig MapToWorkflowConfig(WorkflowYamlDto dto)
    {
        // Gates keep their YAML order, and that order becomes the required sequence. A definition
        // without gates gives an empty list, so CurrentGate is null at once and IsComplete is
        // already true, since 0 >= 0.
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
    /// Missing, empty and unrecognised values all fall back to AILead, so a typo never fails the
    /// load. AutoAdvance is read from its own key and is not derived from the type.
    /// </summary>
    private static GateType ParseGateType(string? typeString)
    {
        if (string.IsNullOrEmpty(typeString))
        {
            return GateType.AILead;
        }

        // Matching is case-insensitive: "userLead" becomes USERLEAD and maps to UserLead.
        // Spellings such as "user-lead" do not match and become AILead.
        return typeString.ToUpperInvariant() switch
        {
            "AILEAD" => GateType.AILead,
            "AUTONOMOUS" => GateType.Autonomous,
            "USERLEAD" => GateType.UserLead,
            _ => GateType.AILead
        };
    }
}

#region YAML DTOs

internal class WorkflowYamlDto
{
    public string? Id { get; set; }
    public string? Name { get; set; }
    public string? Description { get; set; }
    public List<GateYamlDto>? Gates { get; set; }
}

/// <summary>
/// Properties are nullable so that absent keys can be detected and defaulted during mapping.
/// AutoAdvance is a plain bool, so it is false when the key is missing.
/// </summary>
internal class GateYamlDto
{
    public string? Id { get; set; }
    public string? Name { get; set; }
    public string? ShortName { get; set; }
    public string? Type { get; set; }
    public bool AutoAdvance { get; set; }
    public string? PromptHint { get; set; }
    public List<string>? RequiredFields { get; set; }
    public List<string>? SuggestedQuestions { get; set; }
    public string? OnCompleteAction { get; set; }
}

#endregion

/*
 * Describes one model offered by an LLM provider: identifiers, display name, default temperature,
 * activity and default flags, capability booleans and token limits. It links to its provider
 * through LlmProvider and to the assistants that use it. Three separate provider collections
 * mirror TblLlmProvider's three default-model properties.
 */
using System;
using System.Collections.Generic;

namespace valdetor.DatabaseRepository.Models;

/// <summary>
/// Model class for the TblLlmModel table in the Azure Sql Database.
/// </summary>
public partial class TblLlmModel
{
    public Guid LlmModelId { get; set; }

    public Guid LlmProviderId { get; set; }

    /// <summary>
    /// ModelId, DisplayName and ProviderModelName use null! to mark them as required for nullable
    /// analysis. Nothing here enforces a value.
    /// </summary>
    public string ModelId { get; set; } = null!;

    public string DisplayName { get; set; } = null!;

    public string ProviderModelName { get; set; } = null!;

    public string ModelFamily { get; set; }

    /// <summary>
    /// Nullable, so a missing default temperature is distinguishable from 0.
    /// </summary>
    public double? DefaultTemperature { get; set; }

    public bool IsActive { get; set; }

    public bool IsDefault { get; set; }

    public bool IsAgentDefault { get; set; }

    public DateTime DateCreated { get; set; }

    public Guid? CreatedBy { get; set; }

    public DateTime? DateModified { get; set; }

    public Guid? ModifiedBy { get; set; }

    /// <summary>
    /// These capability flags are plain bools, so they default to false on a new instance.
    /// </summary>
    public bool SupportsTemperature { get; set; }

    public bool SupportsTopP { get; set; }

    public bool SupportsFrequencyPenalty { get; set; }

    public bool SupportsPresencePenalty { get; set; }

    public bool SupportsReasoningEffort { get; set; }

    public bool SupportsVerbosity { get; set; }

    public bool SupportsSystemMessages { get; set; }

    public bool SupportsToolCalling { get; set; }

    public bool SupportsVision { get; set; }

    public bool SupportsStreaming { get; set; }

    /// <summary>
    /// A null token limit means no limit is recorded, not a limit of zero.
    /// </summary>
    public int? MaxContextTokens { get; set; }

    public int? MaxOutputTokens { get; set; }

    public string ModelTier { get; set; }

    public virtual ICollection<TblCopilotAssistant> TblCopilotAssistants { get; set; } = new List<TblCopilotAssistant>();

    public virtual TblUser CreatedByNavigation { get; set; }

    /// <summary>
    /// Three collections are needed because TblLlmProvider refers to this type through three
    /// distinct ids. Each collection pairs with one of that class's default-model navigations.
    /// </summary>
    public virtual ICollection<TblLlmProvider> TblLlmProviderDefaultLargeModels { get; set; } = new List<TblLlmProvider>();

    public virtual ICollection<TblLlmProvider> TblLlmProviderDefaultSmallModels { get; set; } = new List<TblLlmProvider>();

    public virtual ICollection<TblLlmProvider> TblLlmProviderDefaultThinkingModels { get; set; } = new List<TblLlmProvider>();

    public virtual TblLlmProvider LlmProvider { get; set; }

    public virtual TblUser ModifiedByNavigation { get; set; }
}

using valdetor.DatabaseRepository.Models;

namespace valdetor.DatabaseRepository.Implementation;

/// <summary>
/// The AI settings that serve one tenant's query: one owner's active providers and their models,
/// with the model "ask a question" uses (the default model) and the one agent work uses.
/// </summary>
public sealed class ResolvedAiSettings
{
    private ResolvedAiSettings (AiSettingsSource source, List<TblLlmProvider> providers, List<TblLlmModel> models)
    {
        Source = source;
        Providers = providers;
        Models = models;
    }

    /// <summary>Whose settings these are: the tenant's own or the server's.</summary>
    public AiSettingsSource Source { get; }

    public IReadOnlyList<TblLlmProvider> Providers { get; }

    public IReadOnlyList<TblLlmModel> Models { get; }

    /// <summary>
    /// The small model of the default provider; else the active model flagged default; else the
    /// first active model. Null when the owner has no active model.
    /// </summary>
    public TblLlmModel DefaultModel => PickModel (provider => provider.DefaultSmallModelId, model => model.IsDefault);

    /// <summary>
    /// The large model of the default provider; else the active model flagged agent default;
    /// else the default model.
    /// </summary>
    public TblLlmModel AgentModel => PickModel (provider => provider.DefaultLargeModelId, model => model.IsAgentDefault);

    /// <summary>The provider hosting a model of these settings, or null for none.</summary>
    public TblLlmProvider ProviderOf (TblLlmModel model)
    {
        if (model == null)
            return null;

        return Providers.FirstOrDefault (provider => provider.LlmProviderId == model.LlmProviderId);
    }

    public static ResolvedAiSettings Create (AiSettingsSource source, List<TblLlmProvider> providers, List<TblLlmModel> models)
    {
        ArgumentNullException.ThrowIfNull (providers);
        ArgumentNullException.ThrowIfNull (models);

        var active = providers.Where (provider => provider.IsActive).ToList ();
        var activeIds = active.Select (provider => provider.LlmProviderId).ToHashSet ();

        return new ResolvedAiSettings (source, active, models.Where (model => model.IsActive && activeIds.Contains (model.LlmProviderId)).ToList ());
    }

    private TblLlmModel PickModel (Func<TblLlmProvider, Guid?> slot, Func<TblLlmModel, bool> flag)
    {
        var defaultProvider = Providers.FirstOrDefault (provider => provider.IsDefault) ?? Providers.FirstOrDefault ();
        var slotId = defaultProvider == null ? null : slot (defaultProvider);

        return Models.FirstOrDefault (model => slotId != null && model.LlmModelId == slotId)
            ?? Models.FirstOrDefault (flag)
            ?? Models.FirstOrDefault (model => model.IsDefault)
            ?? Models.FirstOrDefault ();
    }
}

/// <summary>The provider and model a tenant's request goes to, and whose settings chose them.</summary>
public sealed record ResolvedAiProvider (TblLlmProvider Provider, TblLlmModel Model, AiSettingsSource Source);

namespace valdetor.DatabaseRepository.Implementation.Repositories;

/// <summary>
/// The editable scalar columns of a <c>tbl_saas_llm_model</c> row - the single
/// shape both the add and update paths build.
/// </summary>
public sealed record LlmServiceModelValues(
    Guid ProviderId,
    string ProviderModel,
    string Dialects,
    bool Tools,
    bool Pictures,
    int ContextWindow,
    int MaxOutputTokens,
    bool IsOffered);

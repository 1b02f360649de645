using System;

namespace valdetor.DatabaseRepository.Models;

/// <summary>
/// Central catalogue of the LLM models the SaaS server offers for the LLM-subscription resale path.
/// </summary>
public class TblSaasLlmModel
{
    /// <summary>
    /// Catalogue entry; a model is listed for customers only while IsOffered is true.
    /// </summary>
    public Guid LlmModelId { get; set; }

    /// <summary>
    /// Staff's display name valdetor shows in the model picker.
    /// </summary>
    public string Name { get; set; } = null!;

    public Guid LlmProviderId { get; set; }

    /// <summary>
    /// The provider's own model identifier used for the per-model download.
    /// </summary>
    public string ProviderModel { get; set; }

    /// <summary>
    /// Dialect ASCII names (class names minus Syntax, lower camel case, comma-separated, the first is the preferred dialect) used for the download.
    /// </summary>
    public string Dialects { get; set; }

    public bool SupportsTools { get; set; }

    public bool SupportsPictures { get; set; }

    /// <summary>
    /// Token limits for the model; integers count tokens, not characters.
    /// </summary>
    public int ContextWindow { get; set; }

    public int MaxOutputTokens { get; set; }

    public bool IsOffered { get; set; }

    public DateTime DateCreated { get; set; }

    public DateTime DateModified { get; set; }

    public string ModifiedBy { get; set; }

    public virtual TblSaasLlmProvider LlmProvider { get; set; } = null!;
}

using System;
using System.Collections.Generic;

namespace valdetor.DatabaseRepository.Models;

/// <summary>
/// Central catalogue of the LLM model providers the SaaS server vends models from for the LLM-subscription resale path.
/// </summary>
public class TblSaasLlmProvider
{
    /// <summary>
    /// Provider row; its models hang off TblSaasLlmModels through LlmProviderId.
    /// </summary>
    public Guid LlmProviderId { get; set; }

    public string Name { get; set; } = null!;

    /// <summary>
    /// The provider's syntax-class short name X - the Syntax&lt;X&gt; type name the picker uses and the download names the per-model file.
    /// </summary>
    public string Kind { get; set; } = null!;

    /// <summary>
    /// The provider's base address.
    /// </summary>
    public string BaseAddress { get; set; }

    /// <summary>
    /// The provider's region - a code the provider's two-key licence carries (readable).
    /// </summary>
    public string Region { get; set; }

    /// <summary>
    /// When false the provider is switched off, independent of each model's IsOffered flag.
    /// </summary>
    public bool IsEnabled { get; set; }

    public DateTime DateCreated { get; set; }

    public DateTime DateModified { get; set; }

    public string ModifiedBy { get; set; }

    public virtual ICollection<TblSaasLlmModel> TblSaasLlmModels { get; set; } = new List<TblSaasLlmModel>();
}

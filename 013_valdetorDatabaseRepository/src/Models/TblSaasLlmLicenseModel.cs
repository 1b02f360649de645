using System;

namespace valdetor.DatabaseRepository.Models;

/// <summary>
/// SaaS LLM model a customer's LLM-subscription licence may be limited to when the licence is restricted to a bench of models.
/// </summary>
public class TblSaasLlmLicenseModel
{
    /// <summary>
    /// Join row: LicenseId and LlmModelId together name one granted model; only consulted while
    /// ModelsRestricted is true.
    /// </summary>
    public string LicenseId { get; set; } = null!;

    public Guid LlmModelId { get; set; }

    public DateTime DateCreated { get; set; }

    public string CreatedBy { get; set; }

    public virtual TblSaasLlmLicenseAccount License { get; set; } = null!;

    public virtual TblSaasLlmModel LlmModel { get; set; } = null!;
}

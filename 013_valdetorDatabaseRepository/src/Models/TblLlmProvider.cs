/*
 * Stores one LLM provider configuration: connection settings, activity and default flags, and the
 * models it offers in TblLlmModels. A provider can optionally be owned by a tenant through
 * TenantId and Tenant.
 */
using System;
using System.Collections.Generic;

namespace valdetor.DatabaseRepository.Models;

/// <summary>
/// Model class for the TblLlmProvider table in the Azure Sql Database.
/// </summary>
public partial class TblLlmProvider
{
    public Guid LlmProviderId { get; set; }

    /// <summary>
    /// Nullable, so a provider row may have no owning tenant.
    /// </summary>
    public Guid? TenantId { get; set; }

    public string ProviderName { get; set; } = null!;

    public string ProviderType { get; set; } = null!;

    public string ApiKey { get; set; }

    public string BaseUrl { get; set; }

    public string OrganizationId { get; set; }

    public string ApiVersion { get; set; }

    public bool IsActive { get; set; }

    public bool IsDefault { get; set; }

    public DateTime DateCreated { get; set; }

    public Guid? CreatedBy { get; set; }

    public DateTime? DateModified { get; set; }

    public Guid? ModifiedBy { get; set; }

    public string Settings { get; set; }

    /// <summary>
    /// Each nullable id points at a TblLlmModel and pairs with the matching DefaultSmallModel,
    /// DefaultLargeModel or DefaultThinkingModel navigation. A null id leaves that slot unset.
    /// </summary>
    public Guid? DefaultSmallModelId { get; set; }
    public Guid? DefaultLargeModelId { get; set; }
    public Guid? DefaultThinkingModelId { get; set; }

    public virtual TblUser CreatedByNavigation { get; set; }

    public virtual TblLlmModel DefaultLargeModel { get; set; }

    public virtual TblLlmModel DefaultSmallModel { get; set; }

    public virtual TblLlmModel DefaultThinkingModel { get; set; }

    public virtual TblUser ModifiedByNavigation { get; set; }

  /// <summary>
  /// Holds the models whose LlmProvider is this row, separate from the three default-slot links.
  /// </summary>
  public virtual ICollection<TblLlmModel> TblLlmModels { get; set; } = new List<TblLlmModel>();

    public virtual TblTenant Tenant { get; set; }
}

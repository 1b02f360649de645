namespace valdetor.Shared.Service.Requests;

/// <summary>
/// The values of the create / update tenant form.
/// </summary>
public class TenantViewModel
{
    /// <summary>
    /// The tenant's fixed key; stored in lower case.
    /// </summary>
    public string Name { get; set; }

    public string DisplayName { get; set; }

    public string Description { get; set; }

    public bool Autoload { get; set; }

    public bool IsAcademic { get; set; }

    public bool EnablePreReleaseFeatures { get; set; }

    public bool TemplateTenant { get; set; }

    public bool AllowMultiRegion { get; set; }

    public int MaxUsers { get; set; }

    public int MaxAnalyst { get; set; }

    /// <summary>
    /// Null for no limit.
    /// </summary>
    public int? MaxCases { get; set; }

    public bool TenantDisabled { get; set; }

    /// <summary>
    /// When the tenant is disabled (UTC); null when it never is.
    /// </summary>
    public DateTime? ExpirationDate { get; set; }

    /// <summary>
    /// Time zone id of the tenant.
    /// </summary>
    public string TimeZone { get; set; }

    public List<Guid> UserIds { get; set; }
}

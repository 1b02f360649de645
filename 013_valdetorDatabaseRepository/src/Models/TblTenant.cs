using System;
using System.Collections.Generic;

namespace valdetor.DatabaseRepository.Models;

/// <summary>
/// Tenant root: owns projects, users, settings and the usage-side record.
/// </summary>
public class TblTenant
{
    public Guid TenantId { get; set; }

    public string Name { get; set; }

    public string DisplayName { get; set; }

    public string Description { get; set; }

    public DateTime DateCreated { get; set; }

    /// <summary>
    /// Decrypts all encrypted text in the system
    /// Used by the GetEncryptedContent and PutEncryptedContent methods.
    /// </summary>
    public string EncryptionKey { get; set; }

    /// <summary>
    /// Authentication tokens for the API for this tenant
    /// </summary>
    public string ApiSecret { get; set; }

    /// <summary>
    /// Raw key and IV bytes for AES, held per tenant alongside the text key.
    /// </summary>
    public byte[] AesEncryptionKey { get; set; }

    public byte[] AesEncryptionIv { get; set; }

    /// <summary>
    /// Autoload and TemplateTenant are independent switches.
    /// </summary>
    public bool Autoload { get; set; }

    public bool TemplateTenant { get; set; }

    /// <summary>
    /// If the tenant has a custom URL for the home page a URL can be provided here.  If this value
    /// is provided it will be used instead of the homepage
    /// </summary>
    public string HomeUrl { get; set; }

    /// <summary>
    /// Indicates that this tenant has been disabled and the user should be returned to the login page
    /// </summary>
    public bool TenantDisabled { get; set; }

    public bool IsAcademic { get; set; }

    /// <summary>
    /// Tracks the last time this user was on the system
    /// </summary>
    public DateTime LastAccessTime { get; set; }

    /// <summary>
    /// Kept apart from LastAccessTime so customer access can be told from any other access.
    /// </summary>
    public DateTime LastAccessByCustomerTime { get; set; }

    /// <summary>
    /// Whether this tenant may span more than one region.
    /// </summary>
    public bool AllowMultiRegion { get; set; }

    /// <summary>
    /// This is the maximum number of cases that the database will allow in a given project.
    /// If this number is exceeded the system will announce that the case size is too large and terminate processing.  If this value
    /// is null then the maximum case limit will be ignored.   This provides complete confidence that we will catch the cases where people attempt to
    /// load too large a dataset.
    /// </summary>
    public int? MaxCases { get; set; }

    public bool PreRelease { get; set; }

    /// <summary>
    /// Seat caps: analysts and users are counted separately.
    /// </summary>
    public int MaxAnalystCount { get; set; }

    public int MaxUserCount { get; set; }

    /// <summary>
    /// Code by which the tenant can be named publicly.
    /// </summary>
    public string PublicTenantCode { get; set; }

    /// <summary>
    /// Method name plus its settings text; the two are read together.
    /// </summary>
    public string AuthenticationMethod { get; set; }

    public string AuthenticationSettings { get; set; }

    /// <summary>
    /// Null means the tenant has no expiration date.
    /// </summary>
    public DateTime? ExpirationDate { get; set; }

    public virtual ICollection<TblApp> TblApps { get; set; } = new List<TblApp>();

    public virtual ICollection<TblBpmnAuditEvent> TblBpmnAuditEvents { get; set; } = new List<TblBpmnAuditEvent>();

    public virtual ICollection<TblEnrichment> TblEnrichments { get; set; } = new List<TblEnrichment>();

    public virtual ICollection<TblLlmProvider> TblLlmProviders { get; set; } = new List<TblLlmProvider>();

    public virtual ICollection<TblProject> TblProjects { get; set; } = new List<TblProject>();

    public virtual ICollection<TblTenantSetting> TblTenantSettings { get; set; } = new List<TblTenantSetting>();

    public virtual ICollection<TblUserExternalAuth> TblUserExternalAuths { get; set; } = new List<TblUserExternalAuth>();

    public virtual ICollection<TblUserTenant> TblUserTenants { get; set; } = new List<TblUserTenant>();

    public virtual ICollection<TblUser> TblUsers { get; set; } = new List<TblUser>();

    /// <summary>
    /// Null unless a usage-side record exists for the tenant.
    /// </summary>
    public virtual TblSaasUsageTenant TblSaasUsageTenant { get; set; }
}

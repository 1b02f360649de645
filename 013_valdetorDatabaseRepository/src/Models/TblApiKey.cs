using System;

namespace valdetor.DatabaseRepository.Models;

public partial class TblApiKey
{
    /// <summary>
    /// Guid key for the key record itself; the secret string lives in Key and is a separate column.
    /// </summary>
    public Guid ApiKeyId { get; set; }

    /// <summary>
    /// Tenant scope of the key. Every key is bound to exactly one tenant; a key authenticates as a
    /// principal of that tenant and the API layer rejects any tenant-addressed request on that
    /// surface whose URL tenant does not match this value. Like the session-authenticated UI
    /// principal, cross-tenant management is achieved by issuing a key in the target tenant.
    /// </summary>
    public Guid TenantId { get; set; }

    public string Name { get; set; } = null!;

    public string Key { get; set; } = null!;

    public DateTime DateCreated { get; set; }

    public Guid? CreatedBy { get; set; }

    /// <summary>
    /// Null until the key first authenticates a request.
    /// </summary>
    public DateTime? LastUsed { get; set; }
}

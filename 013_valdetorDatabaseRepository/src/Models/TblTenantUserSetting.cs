using System;

namespace valdetor.DatabaseRepository.Models;

/// <summary>
/// A per-user setting the user stored while operating in one tenant context — their preferences
/// there, a choice, a favorite. Like UserSetting, but scoped to a tenant: the same user, in another tenant, has a
/// separate set of these rows that that context does not read.
/// </summary>
public partial class TblTenantUserSetting
{
    /// <summary>
    /// Together with UserId this scopes a row to one user in one tenant, so the same user's
    /// settings in another tenant are never read here.
    /// </summary>
    public Guid TenantId { get; set; }

    public Guid UserId { get; set; }

    public string SettingName { get; set; } = null!;

    public string SettingValue { get; set; } = null!;

    /// <summary>
    /// How the setting is grouped.
    /// </summary>
    public string Category { get; set; } = null!;

    public DateTime DateCreated { get; set; }

    public virtual TblUser User { get; set; } = null!;
}

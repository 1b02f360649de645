using System;

namespace valdetor.DatabaseRepository.Models;

/// <summary>
/// The caller's identity as the repositories see it: the user row with its role, and the tenants
/// the user may reach. Built by ValdetorDatabase when it opens for a user.
/// </summary>
public class PermissionProfile
{
    public Guid ValdetorUserId { get; set; }

    public TblUser UserAndRoleData { get; set; }

    public TblTenant[] TenantList { get; set; }

    public Guid UserId => ValdetorUserId;

    /// <summary>
    /// The normalized role name (as ValdetorRole names it), or null when the user is unknown or
    /// has no role loaded. A disabled user has role id 0 and so gets the NoRole name.
    /// </summary>
    public string RoleName
    {
        get
        {
            if (UserAndRoleData == null)
            {
                return null;
            }

            if (UserAndRoleData.Role != null && UserAndRoleData.Role.RoleId == UserAndRoleData.RoleId)
            {
                return UserAndRoleData.Role.NormalizedName;
            }

            return UserAndRoleData.RoleId == 0 ? valdetor.Roles.ValdetorRole.NoRole : null;
        }
    }
}

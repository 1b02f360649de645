/*
 * Selects which users the admin users grid lists: users, disabled, or all.
 */
using valdetor.Engine.EnrichmentAPI;
using valdetor.Roles;
using LicenseSpring;

namespace valdetor.Studio.Shared.Pages.Admin.Identity
{
    public enum EAdminUsersGridViewType
    {
        Users,
        DisabledUser,
        AllUsers
    }
}

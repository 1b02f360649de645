using Microsoft.AspNetCore.Components.Authorization;
using valdetor.Roles;

namespace valdetor.Services.Impersonation
{
    /// <summary>
    /// A role the signed-in user takes on to see what that role can do. It takes effect only for an
    /// authenticated user and a real role (not NOROLE); SuccessfullyImpersonated says whether it did.
    /// </summary>
    public class ValdetorImpersonatorRoleDefinition : IRoleDefinition<ValdetorRole>
    {
        private readonly ValdetorRole role;

        public ValdetorImpersonatorRoleDefinition(ValdetorRole role, AuthenticationState state)
        {
            this.role = role;
            SuccessfullyImpersonated = state?.User?.Identity?.IsAuthenticated == true
                && role != null
                && role.Name != ValdetorRole.NoRole;
        }

        public bool SuccessfullyImpersonated { get; }

        public string GetRoleName() => role?.Name;

        public string GetRoleDisplayName() => role?.Name;

        public bool IsCurrentRole(ValdetorRole roleType) => role != null && roleType != null && string.Equals(role.Name, roleType.Name, StringComparison.Ordinal);

        public bool IsCurrentRoleOneOf(IEnumerable<ValdetorRole> roleTypes) => roleTypes?.Any(IsCurrentRole) == true;
    }
}

using valdetor.DatabaseRepository.Models;
using valdetor.Roles;

namespace valdetor.Services.Impersonation
{
    /// <summary>
    /// The signed-in user's own role, as stored in tbl_role. Its name is the normalized one
    /// (ADMINISTRATOR, USER, ...), the form ValdetorRole and the callers compare with.
    /// </summary>
    public class ValdetorRoleDefinition : IRoleDefinition<ValdetorRole>
    {
        private readonly TblRole role;

        public ValdetorRoleDefinition(TblRole role)
        {
            ArgumentNullException.ThrowIfNull(role, nameof(role));
            this.role = role;
        }

        public string GetRoleName() => role.NormalizedName;

        /// <summary>
        /// The role's description where one is stored, else its name.
        /// </summary>
        public string GetRoleDisplayName() => string.IsNullOrWhiteSpace(role.Description) ? role.Name : role.Description;

        public bool IsCurrentRole(ValdetorRole roleType) => roleType != null && string.Equals(role.NormalizedName, roleType.Name, StringComparison.Ordinal);

        public bool IsCurrentRoleOneOf(IEnumerable<ValdetorRole> roleTypes) => roleTypes?.Any(IsCurrentRole) == true;
    }
}

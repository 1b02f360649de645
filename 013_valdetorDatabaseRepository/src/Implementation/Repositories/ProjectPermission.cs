using System;
using System.Linq;
using valdetor.DatabaseRepository.Models;
using valdetor.Roles;

namespace valdetor.DatabaseRepository.Implementation.Repositories
{
    /// <summary>
    /// Represents a user's permission on a project, combining user info with role information.
    /// </summary>
    public record ProjectPermission (
        string Email,
        string DisplayName,
        string ValdetorRoleName,
        bool IsOwner,
        Guid UserId,
        string Color,
        Guid? PermissionId = null
    )
    {
        /// <summary>
        /// Generates a user's initials from their display name.
        /// "" => ""
        /// </summary>
        public string Initials
        {
            get
            {
                // Whitespace-only names return early, so Split always yields at least one
                // non-empty entry and indexing [0][0] cannot fail.
                if (string.IsNullOrWhiteSpace(DisplayName))
                    return string.Empty;

                // Only these three characters split words; any other character stays inside a
                // word.
                var seperators = new[] { ' ', '\t', '\n' };
                var names = DisplayName.Split(seperators, StringSplitOptions.RemoveEmptyEntries);

                if (names.Length == 1)
                    return char.ToUpper(names[0][0]).ToString();
                else
                {
                    // Middle names are skipped: "ada mae lovelace" gives "AL".
                    var firstInitial = char.ToUpper(names.First()[0]);
                    var lastInitial = char.ToUpper(names.Last()[0]);

                    return $"{firstInitial}{lastInitial}";
                }
            }
        }

        /// <summary>
        /// Gets the role alias name for display purposes.
        /// </summary>
        public string RoleAlias
        {
            get
            {
                // Ownership overrides the role, so an owner always shows "Owner" whatever
                // ValdetorRoleName holds.
                if (this.IsOwner)
                    return "Owner";

                return ValdetorRole.GetRoleAliasName(this.ValdetorRoleName);
            }
        }

        /// <summary>
        /// Maps a database permission entity to the domain ProjectPermission.
        /// </summary>
        public static ProjectPermission Map(TblProjectPermission tblProjectPermission)
        {
            // Role and colour come from the user's RoleId; owners always get the fixed red instead
            // of the role colour.
            return new ProjectPermission(
                Email: tblProjectPermission.User.Emails,
                DisplayName: tblProjectPermission.User.DisplayName,
                ValdetorRoleName: (string)ValdetorRole.GetRoleFromId(tblProjectPermission.User.RoleId),
                IsOwner: tblProjectPermission.IsOwner,
                UserId: tblProjectPermission.User.UserId,
                Color: tblProjectPermission.IsOwner ? "#D60000" : ValdetorRole.GetHexColorForRole(tblProjectPermission.User.RoleId),
                PermissionId: tblProjectPermission.ProjectPermissionId
            );
        }
    }
}

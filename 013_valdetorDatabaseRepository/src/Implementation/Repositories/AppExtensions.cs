/*
 * Provides extension methods that check a user's access to a TblApp and turn its permission rows
 * into AppPermission records for display. These methods read TblAppPermissions and each row's
 * User, so both must be loaded beforehand. The file also holds plain data classes for app menus
 * and their categories and items.
 */
using valdetor.Roles;
using valdetor.DatabaseRepository.Models;
using System.Linq;
using System.Collections.Generic;
using System;

namespace valdetor.DatabaseRepository.Implementation.Repositories
{
    public static class AppExtensions
    {
        /// <summary>
        /// Any permission row for the user counts, whether or not it is an owner row.
        /// </summary>
        public static bool HasPermission(this TblApp app, Guid userId)
        {
            return app.TblAppPermissions.Any(p => p.UserId == userId);
        }

        public static bool IsOwner(this TblApp app, Guid userId)
        {
            // With no row the result is false. If the user has several rows, only the first one's
            // IsOwner flag is used.
            var permission = app.TblAppPermissions.Where(p => p.UserId == userId).FirstOrDefault();
            if (permission == null)
                return false;

            return permission.IsOwner;
        }

        public static AppPermission[] GetAppPermissions(this TblApp app)
        {
            // A null collection and an empty one both give an empty array.
            if (app.TblAppPermissions == null)
                return [];

            if (app.TblAppPermissions.Count == 0)
                return [];

            // Rows for disabled users are dropped. Owners sort first because true sorts above
            // false when descending, then rows sort by role alias and then display name. So an
            // owner named "Zed" comes before a non-owner named "Amy".
            return app.TblAppPermissions
                .Where(x => x.User.Disabled == false)
                .Select(AppPermission.Map)
                .OrderByDescending(x => x.IsOwner)
                .ThenBy(x => x.RoleAlias)
                .ThenBy(x => x.DisplayName)
                .ToArray();
        }
    }

    public class AppItemCategory
    {
        public Guid AppItemCategoryId { get; set; }
        public Guid AppId { get; set; }

        /// <summary>
        /// Starts as an empty list, so it is not null unless a caller assigns null.
        /// </summary>
        public List<AppItem> AppItems { get; set; } = new List<AppItem>();
        public string Title { get; set; }
        public string Description { get; set; }
        public decimal CategoryOrder { get; set; }
        public DateTime DateCreated { get; set; }
    }

    public class AppItem
    {
        public Guid AppItemId { get; set; }
        public Guid AppId { get; set; }
        public Guid AppItemCategoryId { get; set; }

        public string Title { get; set; }
        public string Description { get; set; }
        public decimal ItemOrder { get; set; }
        public DateTime DateCreated { get; set; }

        public byte EntityType { get; set; }
        public Guid? EntityId { get; set; }
        public string ItemJson { get; set; }
    }

    public class ApplicationMenu
    {
        /// <summary>
        /// Only code in this assembly can set AppId.
        /// </summary>
        public Guid AppId { get; internal set; }
        public List<AppItemCategory> AppItemCategoryList { get; set; } = new List<AppItemCategory>();
    }

    public record AppPermission(string Email, string DisplayName, string ValdetorRoleName, bool IsOwner, Guid UserId, string Color, Guid? PermissionId = null)
    {
        public string Initials
        {
            get
            {
                // A blank or whitespace-only name yields an empty string.
                if (string.IsNullOrWhiteSpace(DisplayName))
                {
                    return string.Empty;
                }

                // Splits on space, tab and newline only, so other whitespace such as a carriage
                // return stays part of a word. For example, "mary ann lee" gives "ML" because
                // middle words are skipped, and "cher" gives "C".
                var parts = DisplayName.Split(new[] { ' ', '\t', '\n' }, StringSplitOptions.RemoveEmptyEntries);

                if (parts.Length == 1)
                    return char.ToUpper(parts[0][0]).ToString();

                var first = char.ToUpper(parts.First()[0]);
                var last = char.ToUpper(parts.Last()[0]);

                return $"{first}{last}";
            }
        }

        public string RoleAlias
        {
            get
            {
                // Owners show "Owner" whatever their role; everyone else gets the alias
                // ValdetorRole returns for the role name.
                if (IsOwner)
                {
                    return "Owner";
                }

                return ValdetorRole.GetRoleAliasName(ValdetorRoleName);
            }
        }

        public static AppPermission Map(TblAppPermission tblAppPermission)
        {
            // Needs the row's User to be loaded. The role name and colour come from the user's
            // RoleId, except that owners get one fixed colour. The row's AppPermissionId becomes
            // PermissionId.
            return new AppPermission(
                tblAppPermission.User.Emails,
                tblAppPermission.User.DisplayName,
                ValdetorRole.GetRoleFromId(tblAppPermission.User.RoleId),
                tblAppPermission.IsOwner,
                tblAppPermission.User.UserId,
                tblAppPermission.IsOwner ? "#D60000" : ValdetorRole.GetHexColorForRole(tblAppPermission.User.RoleId),
                tblAppPermission.AppPermissionId
            );
        }
    }
}

/*
 * Defines a closed set of role names, each a string constant with a matching numeric id, and wraps
 * a name in a record that can only hold one of those names. The static constructor collects the
 * names by reflection into AllRoles, and the Name setter checks every later construction against
 * that list. Static helpers translate between ids, names, display colors and alias labels.
 * GetAllowedRoles decides which roles a caller's role may hand out.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Reflection;

namespace valdetor.Roles
{
    public record ValdetorRole : IEqualityComparer<ValdetorRole>, IComparable<ValdetorRole>, IEquatable<ValdetorRole>
    {
        /// <summary>
        /// These values are the only accepted names, matched case-sensitively; the lookups that
        /// call ToUpperInvariant first only match them while they stay upper case.
        /// </summary>
        public const string NoRole = "NOROLE";
        public const string User = "USER";
        public const string Analyst = "ANALYST";
        public const string ITAdmin = "ITADMIN";
        public const string Administrator = "ADMINISTRATOR";
        public const string CHATUSER = "CHATUSER";
        public const string TenantAdmin = "TENANTADMIN";
        public const string Developer = "DEVELOPER";

        /// <summary>
        /// Ids are not contiguous: 2, 6, 7 and 8 have no role, and GetRoleFromId throws for them.
        /// </summary>
        public const int NoRoleId = 0;
        public const int UserRoleId = 1;
        public const int AnalystRoleId = 3;
        public const int ITAdminRoleId = 4;
        public const int AdministratorRoleId = 5;
        public const int ChatUserId = 9;
        public const int TenantAdminId = 10;
        public const int DeveloperId = 11;

        /// <summary>
        /// The reflection scan below skips this field by name, so it never becomes a role.
        /// </summary>
        public const string OwnerHexColor = "#D60000";

#pragma warning disable 8618
        /// <summary>
        /// The static constructor sets _name directly through this constructor; assigning Name
        /// would read AllRoles while it is still null.
        /// </summary>
        private ValdetorRole()
        {
        }
#pragma warning restore 8618

        /// <summary>
        /// Every public string constant in this type except OwnerHexColor becomes a role, so adding such a constant here
        /// adds a name to AllRoles and lets the Name setter accept it.
        /// </summary>
        static ValdetorRole()
        {
            // IsLiteral keeps const fields only, so a static readonly string would not become a
            // role.
            var names = typeof(ValdetorRole)
                .GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.FlattenHierarchy)
                .Where(f => f.FieldType == typeof(string) && f.IsLiteral && !f.IsInitOnly && f.Name != nameof(OwnerHexColor))
                .Select(f => (string)f.GetValue(null)!)
                .ToArray();

            var result = new List<ValdetorRole>();

            foreach (var name in names)
            {
                var valdetorRole = new ValdetorRole
                {
                    _name = name
                };

                result.Add(valdetorRole);
            }

            AllRoles = result.AsReadOnly();
        }

        public static implicit operator string(ValdetorRole valdetorRole)
        {
                return valdetorRole.Name;
        }

        /// <summary>
        /// Goes through the validating constructor, so an unknown or wrongly cased string throws.
        /// </summary>
        public static implicit operator ValdetorRole(string role)
        {
                return new ValdetorRole(role);
        }

        public static IReadOnlyCollection<ValdetorRole> AllRoles { get; }

        private string? _name;

        public string Name
        {
            get => _name!;
            [MemberNotNull(nameof(_name))] private set
            {
                // Exact match: "USER" is accepted, "user" is rejected.
                if (!AllRoles.Select(f => (string)f).Contains(value))
                {
                    throw new Exception("the role '" + value + "' doesn\'t exist");
                }

                _name = value;
            }
        }

        public ValdetorRole(string name)
        {
            Name = name;
        }


        /// <summary>
        /// Record value equality compares names, so a separately built role with the same name
        /// matches.
        /// </summary>
        public bool IsOneOf(params ValdetorRole[] roles)
        {
            return roles.Contains(this);
        }

        public bool Equals(ValdetorRole? x, ValdetorRole? y)
        {
            // The record's == compares by value and treats two nulls as equal, so the next check
            // only sees exactly one null.
            if (x == y)
            {
                return true;
            }

            if (x == null || y == null)
            {
                return false;
            }

            return x.Name == y.Name;
        }

        public int GetHashCode([DisallowNull] ValdetorRole role)
        {
            if (role == null)
            {
                return 0;
            }

            return role.Name?.GetHashCode() ?? 0;
        }

        public int CompareTo(ValdetorRole? other)
        {
            // A null other sorts before any role; otherwise string.Compare orders the names.
            if (other == null)
            {
                return 1;
            }


            return string.Compare(Name, other.Name);
        }

        public override string ToString()
        {
            return Name;
        }

        public static bool IsAdministrator(string? roleName)
        {
            if (roleName == null)
            {
                return false;
            }

            return roleName == Administrator || roleName == TenantAdmin;
        }

        public static List<string> GetAllowedRoles(string? currentUserRole)
        {
            // Any non-empty caller role, even an undefined name, may assign these three.
            var roles = new List<string> { User, CHATUSER, Analyst };

            if (string.IsNullOrEmpty(currentUserRole))
            {
                return new List<string>(); // Return empty list for invalid/null roles
            }

            // Add administrator-only roles
            if (IsAdministrator(currentUserRole))
            {
                // Add roles that only administrators can assign
                roles.Add(Administrator);
                roles.Add(ITAdmin);
                roles.Add(Developer);
            }

            // Special case: only TenantAdmin can assign the TenantAdmin role
            if (currentUserRole == TenantAdmin)
            {
                roles.Add(TenantAdmin);
            }

            // For "USER" the result is ANALYST, CHATUSER, USER.
            return roles.Order().ToList();
        }

        public static ValdetorRole GetRoleFromName(string roleName)
        {
            // Upper-casing makes the lookup case-insensitive, and any unmatched name falls back to
            // NoRole instead of throwing.
            return roleName.ToUpperInvariant() switch
            {
                NoRole => NoRole,
                User => User,
                Analyst => Analyst,
                ITAdmin => ITAdmin,
                Administrator => Administrator,
                CHATUSER => CHATUSER,
                TenantAdmin => TenantAdmin,
                Developer => Developer,
                _ => NoRole
            };
        }

        public static string GetHexColorForRole(string roleName)
        {
            // This match is case-sensitive, so "user" throws here although GetRoleFromName accepts
            // it.
            switch (roleName)
            {
                case User:
                case NoRole:
                case ITAdmin:
                case CHATUSER:
                    return "#22C55E";
                case Analyst:
                case Administrator:
                case TenantAdmin:
                case Developer:
                    return "#006EFF";

                default:
                    throw new Exception("Role:" + roleName + " Not supported");
            }
        }

        public static ValdetorRole GetRoleFromId(int roleId)
        {
            return roleId switch
            {
                NoRoleId => NoRole,
                UserRoleId => User,
                AnalystRoleId => Analyst,
                ITAdminRoleId => ITAdmin,
                AdministratorRoleId => Administrator,
                ChatUserId => CHATUSER,

                TenantAdminId => TenantAdmin,
                DeveloperId => Developer,

                _ => throw new Exception($"Role Id:{roleId} Not supported")
            };
        }

        public static string GetHexColorForRole(int roleId)
        {
            // An unknown id throws in GetRoleFromId before any color is chosen.
            return ValdetorRole.GetHexColorForRole(ValdetorRole.GetRoleFromId(roleId).Name);
        }

        public static string GetRoleAliasName(string ValdetorRoleName)
        {
            // NoRole has no alias and throws; "chatuser" upper-cases to CHATUSER and returns "Read
            // Only".
            switch (ValdetorRoleName.ToUpperInvariant())
            {
                case User:
                case CHATUSER:
                    return "Read Only";
                case Analyst:
                case ITAdmin:
                case Developer:
                case Administrator:
                case TenantAdmin:
                    return "Contributor";
                default:
                    throw new Exception("Unsupported Role:" + ValdetorRoleName);
            }
        }

        /// <summary>
        /// Returns the alias name of the role with the given id.
        /// </summary>
        /// <exception cref="Exception"></exception>
        public static string GetRoleAliasName(int roleId)
        {
            // Id 0 resolves to NOROLE, which the string overload rejects, so id 0 throws as
            // unknown ids do.
            var roleName = ValdetorRole.GetRoleFromId(roleId).Name;
            return GetRoleAliasName(roleName);
        }
    }
}

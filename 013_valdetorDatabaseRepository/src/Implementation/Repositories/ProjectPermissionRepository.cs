/*
 * Manages the rows that grant users access to projects, working on the permission and user tables
 * through the shared context and the caller's permission profile from the base repository. Adding
 * a grant stamps the caller's user id as its creator, so that id must be set before either add
 * method runs. The add, remove and update methods save their changes at once. The read methods
 * return raw rows, a single role string, or display records for disabled-free member lists.
 */
using valdetor.Roles;
using valdetor.DatabaseRepository.Models;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace valdetor.DatabaseRepository.Implementation.Repositories;

public class ProjectPermissionRepository : RepositoryPermissioned<TblProject>
{
    public ProjectPermissionRepository(ValdetorContext context, PermissionProfile permissions) 
        : base(context, permissions)
    {
    }

    /// <summary>
    /// Returns an existing grant for the same project and user unchanged, even when its owner flag
    /// differs from isOwner. Otherwise it checks the user, creates the row and saves it
    /// immediately.
    /// </summary>
    public TblProjectPermission AddPermission(Guid projectId, Guid userId, bool isOwner)
    {
        // Fails with ArgumentNullException when there is no profile or no user id, because that id
        // becomes CreatedBy.
        ArgumentNullException.ThrowIfNull(Permissions?.ValdetorUserId);

        if (Context.TblProjectPermissions.Any(p => p.ProjectId == projectId && p.UserId == userId))
        {
            return Context.TblProjectPermissions.First(p => p.ProjectId == projectId && p.UserId == userId);
        }

        var u = Context.TblUsers.Find(userId);
        if (u == null)
        {
            throw new InvalidOperationException("User does not exist.");
        }

        // Users with role id 1 may join only as non-owners. For example, isOwner true for such a
        // user throws, while false adds an Editor grant.
        if ((u.RoleId == 1) && isOwner)
        {
            throw new InvalidOperationException("A tenant USER can only be added to a project as user.");
        }

        var permission = new TblProjectPermission
        {
            ProjectPermissionId = Guid.NewGuid(),
            ProjectId = projectId,
            UserId = userId,
            CreatedBy = Permissions.ValdetorUserId,
            DateCreated = DateTime.UtcNow,
            IsOwner = isOwner,
            Role = isOwner ? "Owner" : "Editor"
        };

        Context.TblProjectPermissions.Add(permission);
        Context.SaveChanges();
        return permission;
    }

    /// <summary>
    /// Follows the same rules and ordering as AddPermission, differing only in queuing the new row
    /// through AddAsync.
    /// </summary>
    public async Task<TblProjectPermission> AddPermissionAsync(Guid projectId, Guid userId, bool isOwner)
    {
        ArgumentNullException.ThrowIfNull(Permissions?.ValdetorUserId);
        if (Context.TblProjectPermissions.Any(p => p.ProjectId == projectId && p.UserId == userId))
        {
            return Context.TblProjectPermissions.First(p => p.ProjectId == projectId && p.UserId == userId);
        }

        var u = Context.TblUsers.Find(userId);
        if (u == null)
        {
            throw new InvalidOperationException("User does not exist.");
        }

        if ((u.RoleId == 1) && isOwner)
        {
            throw new InvalidOperationException("A tenant USER can only be added to a project as user.");
        }

        var tblPermission = new TblProjectPermission
        {
            ProjectPermissionId = Guid.NewGuid(),
            ProjectId = projectId,
            UserId = userId,
            CreatedBy = Permissions.ValdetorUserId,
            DateCreated = DateTime.UtcNow,
            IsOwner = isOwner,
            Role = isOwner ? "Owner" : "Editor"
        };

        await Context.TblProjectPermissions.AddAsync(tblPermission);
        Context.SaveChanges();
        return tblPermission;
    }

    /// <summary>
    /// Deletes every row for the project and user pair, including duplicates, and returns the
    /// removed entities. Throws when the pair has no grant.
    /// </summary>
    public TblProjectPermission[] RemovePermission(Guid projectId, Guid userId)
    {
        var list = Context.TblProjectPermissions.Where(p => p.ProjectId == projectId && p.UserId == userId).ToArray();
        if (list.Length == 0)
        {
            throw new InvalidOperationException("User does not have permission for this project.");
        }

        Context.TblProjectPermissions.RemoveRange(list);
        Context.SaveChanges();
        return list;
    }

    /// <summary>
    /// Loads each grant with its user so callers can read user details without further queries.
    /// </summary>
    public async Task<TblProjectPermission[]> GetPermissionsAsync(Guid projectId)
    {
        return await Context.TblProjectPermissions
            .Include(p => p.User)
            .Where(p => p.ProjectId == projectId)
            .ToArrayAsync();
    }

    /// <summary>
    /// Also loads each user's role entity, one level below the user.
    /// </summary>
    public async Task<TblProjectPermission[]> GetPermissionsWithUserRoleAsync(Guid projectId)
    {
        return await Context.TblProjectPermissions
            .Include(p => p.User)
            .ThenInclude(u => u.Role)
            .Where(p => p.ProjectId == projectId)
            .ToArrayAsync();
    }

    /// <summary>
    /// Returns null when the user has no grant on the project.
    /// </summary>
    public async Task<string> GetUserRoleForProjectAsync(Guid projectId, Guid userId)
    {
        return await Context.TblProjectPermissions
            .Where(p => p.ProjectId == projectId && p.UserId == userId)
            .Select(p => p.Role)
            .FirstOrDefaultAsync();
    }

    /// <summary>
    /// Builds display records for enabled members. The inner join drops grants whose user row is
    /// missing, and the filter drops disabled users.
    /// </summary>
    public async Task<ProjectPermission[]> GetProjectPermissions(Guid projectId)
    {
        var dbPermissions = await Context.TblProjectPermissions
            .Join(Context.TblUsers,
                permission => permission.UserId,
                User => User.UserId,
                (permission, User) => new { permission, User })
            .Where(h => h.permission.ProjectId == projectId && h.User.Disabled == false)
            .Select(h => new
            {
                h.User,
                h.User.DisplayName,
                h.User.RoleId,
                h.User.Disabled,
                h.permission.IsOwner,
                h.permission.ProjectPermissionId
            })
            .ToArrayAsync();

        var result = new List<ProjectPermission>();
        foreach (var permission in dbPermissions)
        {
            var tr = ValdetorRole.GetRoleFromId(permission.User.RoleId);
            // Owners get a fixed colour whatever their role, while other members take the colour
            // for their role id.
            var ownerHexRole = permission.IsOwner ? "#D60000" : ValdetorRole.GetHexColorForRole(permission.User.RoleId);
            ArgumentNullException.ThrowIfNull(permission.User);
            var projectPermission = new ProjectPermission(
                permission.User.Emails, 
                permission.User.DisplayName, 
                tr.Name, 
                permission.IsOwner,
                permission.User.UserId, 
                ownerHexRole, 
                permission.ProjectPermissionId);

            if (string.IsNullOrWhiteSpace(permission.User.DisplayName))
            {
                ArgumentNullException.ThrowIfNull(nameof(permission.User.DisplayName));
            }

            result.Add(projectPermission);
        }

        // Owners sort first because true ranks above false in descending order, then members sort
        // by role alias and then by name. For example, an owner named Zed comes before an editor
        // named Ann.
        return result.OrderByDescending(x => x.IsOwner)
            .ThenBy(x => x.RoleAlias)
            .ThenBy(x => x.DisplayName)      // Then alphabetically for users with same role
            .ToArray();
    }

    /// <summary>
    /// A null or unknown id finds no row and throws ArgumentNullException. The role text is reset
    /// to match the new owner flag.
    /// </summary>
    public async Task SetProjectPermissionOwner(Guid? permissionId, bool isOwner)
    {
        var permission = Context.TblProjectPermissions.FirstOrDefault(p => p.ProjectPermissionId == permissionId);
        ArgumentNullException.ThrowIfNull(permission);
        permission.IsOwner = isOwner;
        permission.Role = isOwner ? "Owner" : "Editor";
        Context.Update(permission);
        await Context.SaveChangesAsync();
    }

    /// <summary>
    /// Replaces only the role text and leaves IsOwner as it was.
    /// </summary>
    public async Task UpdateRoleAsync(Guid permissionId, string role)
    {
        var permission = Context.TblProjectPermissions.FirstOrDefault(p => p.ProjectPermissionId == permissionId);
        if (permission == null)
        {
            throw new InvalidOperationException($"Project permission {permissionId} not found.");
        }
        permission.Role = role;
        Context.Update(permission);
        await Context.SaveChangesAsync();
    }

    /// <summary>
    /// Having no grants is not an error. The save is skipped when there is nothing to remove.
    /// </summary>
    public async Task RemoveAllProjectPermissionsForUser(Guid userId)
    {
        var permissions = Context.TblProjectPermissions.Where(p => p.UserId == userId).ToArray();
        if (permissions.Length > 0)
        {
            Context.TblProjectPermissions.RemoveRange(permissions);
            await Context.SaveChangesAsync();
        }        
    }
    
    /// <summary>
    /// Checks grants across all projects, not one project.
    /// </summary>
    public bool UserHasProjectPermissions(Guid userId)
    {
        var exists = Context.TblProjectPermissions.Any(p => p.UserId == userId);
        return exists;
    }


}

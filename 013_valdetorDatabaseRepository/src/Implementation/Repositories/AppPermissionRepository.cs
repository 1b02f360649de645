/*
 * Stores and reads the rows that give users access to apps, using the context and caller
 * permission profile held by the base repository. The add methods reject a second row for the same
 * app and user, a missing user, and ownership for a user with role id 1. They stamp the new row
 * with the caller's id and save it at once. Removal and owner changes also save immediately. The
 * read methods load rows for an app or a user, and GetAppPermissions joins users into sorted view
 * objects.
 */
using Microsoft.EntityFrameworkCore;
using valdetor.DatabaseRepository.Models;
using valdetor.Roles;

namespace valdetor.DatabaseRepository.Implementation.Repositories
{
	public class AppPermissionRepository : RepositoryPermissioned<TblApp>
	{
		public AppPermissionRepository(ValdetorContext context, PermissionProfile permissions) : base(context, permissions)
		{
		}

		public TblAppPermission AddPermission(Guid appId, Guid userId, bool isOwner)
		{
			// A caller id is required because it becomes CreatedBy on the new row, and a null
			// profile or id throws before any query runs.
			ArgumentNullException.ThrowIfNull(Permissions?.ValdetorUserId);

			// Only one row per app and user pair is allowed, so a repeat grant throws instead of
			// adding a duplicate.
			if (Context.TblAppPermissions.Any(p => p.AppId == appId && p.UserId == userId))
			{
				throw new InvalidOperationException("User already has permission for this App.");
			}

			var user = Context.TblUsers.Find(userId);
			if (user == null)
			{
				throw new InvalidOperationException("User does not exist.");
			}

			// A user whose RoleId is 1 may be granted access as a plain user but not as an owner.
			if (user.RoleId == 1 && isOwner)
			{
				throw new InvalidOperationException("A tenant USER can only be added to a App as user.");
			}

			var tblPermission = new TblAppPermission
			{
				AppPermissionId = Guid.NewGuid(),
				AppId = appId,
				UserId = userId,
				CreatedBy = Permissions.ValdetorUserId,
				DateCreated = DateTime.UtcNow,
				IsOwner = isOwner
			};

			Context.TblAppPermissions.Add(tblPermission);
			// Saving here means the returned row is already stored, with its new Guid key set on
			// the client.
			Context.SaveChanges();

			return tblPermission;
		}

		/// <summary>
		/// Runs the same checks as AddPermission and builds the same row; only the Add call is
		/// awaited.
		/// </summary>
		public async Task<TblAppPermission> AddPermissionAsync(Guid appId, Guid userId, bool isOwner)
		{
			ArgumentNullException.ThrowIfNull(Permissions?.ValdetorUserId);

			if (Context.TblAppPermissions.Any(p => p.AppId == appId && p.UserId == userId))
			{
				throw new InvalidOperationException("User already has permission for this App.");
			}

			var user = Context.TblUsers.Find(userId);
			if (user == null)
			{
				throw new InvalidOperationException("User does not exist.");
			}

			if (user.RoleId == 1 && isOwner)
			{
				throw new InvalidOperationException("A tenant USER can only be added to a App as user.");
			}

			var tblPermission = new TblAppPermission
			{
				AppPermissionId = Guid.NewGuid(),
				AppId = appId,
				UserId = userId,
				CreatedBy = Permissions.ValdetorUserId,
				DateCreated = DateTime.UtcNow,
				IsOwner = isOwner
			};

			await Context.TblAppPermissions.AddAsync(tblPermission);
			Context.SaveChanges();

			return tblPermission;
		}

		public TblAppPermission[] RemovePermission(Guid appId, Guid userId)
		{
			// Gathers every row for the pair, so any extra rows are removed together, and an empty
			// result throws.
			var permissions = Context.TblAppPermissions.Where(p => p.AppId == appId && p.UserId == userId).ToArray();
			if (permissions.Length == 0)
			{
				throw new InvalidOperationException("User does not have permission for this App.");
			}

			Context.TblAppPermissions.RemoveRange(permissions);
			Context.SaveChanges();

			return permissions;
		}

		public async Task<TblAppPermission[]> GetPermissionsAsync(Guid appId)
		{
			// Include loads each row's User so callers can read user fields without another query.
			var permissions = await Context.TblAppPermissions.Include(p => p.User).Where(p => p.AppId == appId).ToArrayAsync();
			return permissions;
		}

		public async Task<TblAppPermission[]> GetPermissionsWithUserRoleAsync(Guid appId)
		{
			// ThenInclude also loads each user's Role along with the User.
			var permissions = await Context.TblAppPermissions
				.Include(p => p.User)
					.ThenInclude(u => u.Role)
				.Where(p => p.AppId == appId)
				.ToArrayAsync();
			return permissions;
		}

		public async Task<AppPermission[]> GetAppPermissions(Guid appId)
		{
			// The inner join on UserId drops permissions with no matching user row, and the filter
			// also drops disabled users.
			var permissions = await Context.TblAppPermissions
				.Join(Context.TblUsers,
					permission => permission.UserId,
					User => User.UserId,
					(permission, User) => new { permission, User })
				.Where(h => h.permission.AppId == appId && h.User.Disabled == false)
				.Select(h => new
				{
					User = h.User,
					h.User.DisplayName,
					h.User.RoleId,
					h.User.Disabled,
					h.permission.IsOwner,
					h.permission.AppPermissionId
				})
				.ToArrayAsync();

			var result = new List<AppPermission>();

			foreach (var joinedPermission in permissions)
			{
				var role = ValdetorRole.GetRoleFromId(joinedPermission.User.RoleId);
				// Owners get one fixed colour whatever their role, and other users take their
				// role's colour.
				var color = joinedPermission.IsOwner ? "#D60000" : ValdetorRole.GetHexColorForRole(joinedPermission.User.RoleId);

				ArgumentNullException.ThrowIfNull(joinedPermission.User, "permission.User");

				var appPermission = new AppPermission(
					joinedPermission.User.Emails,
					joinedPermission.User.DisplayName,
					role.Name,
					joinedPermission.IsOwner,
					joinedPermission.User.UserId,
					color,
					joinedPermission.AppPermissionId);

				if (string.IsNullOrWhiteSpace(joinedPermission.User.DisplayName))
				{
					ArgumentNullException.ThrowIfNull("DisplayName", nameof(joinedPermission.User.DisplayName));
				}

				result.Add(appPermission);
			}

			// Owners sort before non-owners. Within each group, rows are ordered by role alias and
			// then by display name, so two non-owners with the same alias fall in name order.
			var orderedPermissions = result.OrderByDescending(x => x.IsOwner).ThenBy(x => x.RoleAlias).ThenBy(x => x.DisplayName).ToArray();

			return orderedPermissions;
		}

		public async Task SetAppPermissionOwner(Guid? permissionId, bool isOwner)
		{
			var permission = Context.TblAppPermissions.FirstOrDefault(p => p.AppPermissionId == permissionId);

			// If no row has this id, this throws ArgumentNullException naming permission, and
			// nothing is saved.
			ArgumentNullException.ThrowIfNull(permission, nameof(permission));

			permission.IsOwner = isOwner;

			Context.Update(permission);

			await Context.SaveChangesAsync();
		}

		public async Task RemoveAllAppPermissionsForUser(Guid userId)
		{
			var permissions = Context.TblAppPermissions.Where(p => p.UserId == userId).ToArray();

			// Having nothing to remove is not an error here, unlike RemovePermission.
			if (permissions.Length == 0)
				return;

			Context.TblAppPermissions.RemoveRange(permissions);
			await Context.SaveChangesAsync();
		}

		public TblAppPermission[] GetUserPermissions(Guid userId)
		{
			// Returns the rows for every app the user can access, without loading User or App
			// data.
			var permissions = Context.TblAppPermissions.Where(p => p.UserId == userId).ToArray();
			return permissions;
		}
	}
}

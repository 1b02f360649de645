/*
 * Permission queries over a project's loaded permission rows: whether a user has any access,
 * whether the user's row marks ownership, and a sorted list for enabled users.
 */
using valdetor.DatabaseRepository.Models;
using System;
using System.Linq;

namespace valdetor.DatabaseRepository.Implementation.Repositories
{
	public static class ProjectExtensions
	{
		public static bool HasPermission(this TblProject project, Guid userId)
		{
			return project.TblProjectPermissions.Any(p => p.UserId == userId);
		}

		public static bool IsOwner(this TblProject project, Guid userId)
		{
			// Only the user's first matching row counts; a user with no row is not an owner.
			var userPermission = project.TblProjectPermissions.Where(p => p.UserId == userId).FirstOrDefault();
			if (userPermission == null)
				return false;
			return userPermission.IsOwner;
		}

		public static ProjectPermission[] GetProjectPermissions(this TblProject project) {
      if (project.TblProjectPermissions == null)
        return Array.Empty<ProjectPermission>();
      if (project.TblProjectPermissions.Count == 0)
        return Array.Empty<ProjectPermission>();
      // Rows of disabled users are dropped; descending order puts owners (true) first, then role
      // alias and display name break ties.
      return project.TblProjectPermissions
        .Where(x => !x.User.Disabled)
        .Select(ProjectPermission.Map)
        .OrderByDescending(x => x.IsOwner)
        .ThenBy(x => x.RoleAlias)
        .ThenBy(x => x.DisplayName).ToArray();
    }
	}
}

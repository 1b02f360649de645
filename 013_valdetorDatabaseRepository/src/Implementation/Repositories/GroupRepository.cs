/*
 * Reads and writes tenant groups and their user memberships through the context inherited from
 * RepositoryPermissioned. Most group lookups eager-load each group's TblGroupUsers rows and their
 * User, while GetGroup(Guid) loads only the group row. Every mutating method saves at once, and
 * the membership methods end by re-querying GetUsersForGroup, so callers get the group's current
 * users. Delete clears memberships and entity links before it removes the group row.
 */
using valdetor.DatabaseRepository.Models;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;

namespace valdetor.DatabaseRepository.Implementation.Repositories
{
	public class GroupRepository : RepositoryPermissioned<TblGroup>
	{
		public GroupRepository(ValdetorContext context, PermissionProfile permissions) : base(context, permissions)
		{
		}

		public TblGroup[] GetAllGroups(Guid tenantId)
		{
			return Context.TblGroups.Where(p => p.TenantId == tenantId).Include(p => p.TblGroupUsers).ThenInclude(e => e.User).ToArray();
		}

		public TblGroup[] GetAllGroups()
		{
			return Context.TblGroups.Include(p => p.TblGroupUsers).ThenInclude(e => e.User).ToArray();
		}

		public TblGroup GetGroup(Guid tenantId, string name)
		{
			return Context.TblGroups.Where(p => p.TenantId == tenantId && p.Name == name).Include(p => p.TblGroupUsers).ThenInclude(e => e.User).FirstOrDefault();
		}

		public List<TblGroup> GetGroups(IEnumerable<Guid> groupIds)
		{
			// groupIds becomes a membership test inside the query, so an empty sequence yields an
			// empty list.
			return Context.TblGroups.Where(x => groupIds.Contains(x.GroupId)).Include(p => p.TblGroupUsers).ThenInclude(e => e.User).ToList();
		}

		public TblGroup GetDefaultGroup(Guid tenantId)
		{
			// Returns the first group flagged as the tenant's default, or null when none is
			// flagged.
			return Context.TblGroups.Where(p => p.TenantId == tenantId && p.DefaultGroup).Include(p => p.TblGroupUsers).ThenInclude(e => e.User).FirstOrDefault();
		}

		public TblGroup GetGroup(Guid groupId)
		{
			// Unlike the other lookups this one does not include TblGroupUsers, so callers that
			// need members should use GetUsersForGroup.
			return Context.TblGroups.Where(p => p.GroupId == groupId).FirstOrDefault();
		}

		public TblGroup AddGroup(Guid tenantId, string name, string description, bool setAsDefault, Guid? createdByUserId, bool valdetorOnly = false)
		{
			// GroupId is generated here rather than by the database, so the returned entity
			// already carries its key. Setting DefaultGroup here leaves any existing default
			// flagged; SetDefaultGroup is the method that clears other defaults.
			var emailGroup = new TblGroup() { GroupId = Guid.NewGuid(), TenantId = tenantId, Name = name, Description = description, CreatedBy = createdByUserId, DefaultGroup = setAsDefault, ValdetorOnly = valdetorOnly };
			Context.TblGroups.Add(emailGroup);
			Context.SaveChanges();

			return emailGroup;
		}

		public TblGroup SetDefaultGroup(Guid tenantId, Guid groupId)
		{
			// Existence is checked first so that an unknown id throws before any tenant group is
			// changed.
			var emailGroup = this.GetGroup(groupId);

			if (emailGroup == null)
			{
				throw new ArgumentException($"Email group: {groupId} doesn't exist", "groupId");
			}

			// Walks every group of the tenant. The target is flagged, any other flagged group is
			// cleared, and groups that need no change are not marked as updated. All changes
			// commit in the single SaveChanges below. For example, with A as the default and B as
			// the target, A becomes false and B becomes true.
			foreach (var group in Context.TblGroups.Where(p => p.TenantId == tenantId))
			{
				if (group.GroupId == groupId)
				{
					group.DefaultGroup = true;
					Context.Update(group);
				}
				else
				{
					if (group.DefaultGroup)
					{
						group.DefaultGroup = false;
						Context.Update(group);
					}
				}
			}
			Context.SaveChanges();
			return emailGroup;
		}

		public TblGroup UpdateGroup(Guid groupId, string newName, string newDescription, bool setAsDefault, Guid? modifiedByUserId, bool valdetorOnly = false)
		{
			var emailGroup = this.GetGroup(groupId);

			if (emailGroup == null)
			{
				throw new ArgumentException($"Email group: {groupId} doesn't exist", "groupId");
			}

			emailGroup.Name = newName;
			emailGroup.Description = newDescription;
			// The modification time is stamped in UTC.
			emailGroup.DateModified = DateTime.UtcNow;
			emailGroup.ModifiedBy = modifiedByUserId;
			emailGroup.DefaultGroup = setAsDefault;
			emailGroup.ValdetorOnly = valdetorOnly;

			Context.TblGroups.Update(emailGroup);
			Context.SaveChanges();

			return emailGroup;
		}

		public TblUser[] GetUsersForGroup(Guid emailGroupId)
		{
			// Inner join on UserId, so only memberships whose user row exists are returned, then
			// filtered to the given group.
			var joinedCollection = from user in Context.TblUsers
								   join groupUser in Context.TblGroupUsers on user.UserId equals groupUser.UserId
								   select new { user, groupUser };
			var filteredCollection = joinedCollection.Where(h => h.groupUser.GroupId == emailGroupId);
			var userCollection = filteredCollection.Select(h => h.user);

			return userCollection.ToArray();
		}

		public TblUser[] AddUser(Guid emailGroupId, Guid user_id)
		{
			// The existence check keeps the call idempotent: adding a member twice leaves one
			// membership row and skips the save.
			var userExists = Context.TblGroupUsers.Where(p => p.GroupId == emailGroupId && p.UserId == user_id).FirstOrDefault();
			if (userExists == null)
			{
				var groupUser = new TblGroupUser() { UserId = user_id, GroupId = emailGroupId };
				Context.TblGroupUsers.Add(groupUser);
				Context.SaveChanges();
			}

			return GetUsersForGroup(emailGroupId);
		}

		public TblUser[] RemoveUser(Guid emailGroupId, Guid user_id)
		{
			// Removing a non-member does nothing, and the current member list is returned either
			// way.
			var emailGroupUser = Context.TblGroupUsers.Where(p => p.GroupId == emailGroupId && p.UserId == user_id).FirstOrDefault();
			if (emailGroupUser != null)
			{
				Context.TblGroupUsers.Remove(emailGroupUser);
				Context.SaveChanges();
			}

			return GetUsersForGroup(emailGroupId);
		}

		public TblUser[] ReplaceUsers(Guid groupId, Guid[] newUserIds)
		{
			// Remove existing users from the group
			var existingUserGroups = Context.TblGroupUsers.Where(p => p.GroupId == groupId);
			// Removals and additions are only staged here and commit together in the one
			// SaveChanges. An empty newUserIds leaves the group with no members.
			Context.TblGroupUsers.RemoveRange(existingUserGroups);

			// Add new users to the group
			foreach (var newUserId in newUserIds)
			{
				var groupUser = new TblGroupUser() { UserId = newUserId, GroupId = groupId };
				Context.TblGroupUsers.Add(groupUser);
			}
			Context.SaveChanges();

			return GetUsersForGroup(groupId);
		}

		public IEnumerable<TblGroup> GetUserGroups(Guid userId)
		{
			var groupUserList = Context.TblGroupUsers.Where(x => x.UserId == userId);

			if (groupUserList == null)
			{
				return null;
			}
			// Builds a query from the user's membership rows to their groups; it runs only when
			// ToHashSet materializes it.
			var groups = groupUserList.Include(x => x.Group.TblGroupUsers).Select(y => y.Group);

			if (groups == null)
			{
				return null;
			}


			return groups.ToHashSet();
		}

		public void Delete(Guid emailGroupId)
		{
			var group = this.GetGroup(emailGroupId);
			if (group != null)
			{
				// Each membership is removed through RemoveUser, which saves once per user. The
				// group's TblEntityGroups rows and the group itself are removed afterwards, in the
				// final SaveChanges.
				foreach (var u in GetUsersForGroup(emailGroupId))
				{
					RemoveUser(emailGroupId, u.UserId);
				}
				var entityGroupsToRemove = Context.TblEntityGroups.Where(x => x.GroupId == group.GroupId);
				Context.RemoveRange(entityGroupsToRemove);
				Context.TblGroups.Remove(group);
				Context.SaveChanges();
			}
		}
	}
}

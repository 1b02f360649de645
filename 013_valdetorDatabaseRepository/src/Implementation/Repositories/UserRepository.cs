using valdetor.DatabaseRepository.Models;
using Microsoft.EntityFrameworkCore;
using valdetor.Roles;
using System.Linq.Expressions;
using System.Linq;

namespace valdetor.DatabaseRepository.Implementation.Repositories
{
	/// <summary>
	/// Repository for user rows whose reads and writes are gated by the caller's PermissionProfile.
	/// Most methods check the role before touching the context, so a denied caller never triggers a
	/// query.
	/// </summary>
	public class UserRepository : RepositoryPermissioned<TblUser>
	{
		public UserRepository(ValdetorContext context, PermissionProfile permissions) : base(context, permissions)
		{
		}

		public TblUser AddUser(Guid userAdb2cKey, int roleId, string displayName, string emails, bool disabled)
		{

			// A null profile throws ArgumentNullException rather than AccessViolationException, so
			// callers can tell a missing profile apart from a denied one.
			ArgumentNullException.ThrowIfNull(Permissions, nameof(Permissions));
			if (!ValdetorRole.IsAdministrator(Permissions.RoleName))
			{
				throw new AccessViolationException("You don't have access to create a user");
			}
			// Find checks tracked entities before querying the database. An unknown roleId throws
			// before anything is added, so no row is written.
			var role = Context.TblRoles.Find(roleId);
			ArgumentNullException.ThrowIfNull(role, nameof(role));

			TblUser addedUser = new TblUser
			{
				UserId = Guid.NewGuid(),
				UserAdb2cKey = userAdb2cKey,
				RoleId = roleId,
				DisplayName = displayName,
				Emails = emails,
				Disabled = disabled
			};
			// Setting the navigation as well as RoleId lets the returned entity carry its Role
			// without a reload.
			addedUser.Role = role;
			Context.TblUsers.Add(addedUser);
			Context.SaveChanges();

			return addedUser;
		}

		public TblUser AddUser(Guid userAdb2cKey, int roleId, string displayName, string emails)
		{
			return AddUser(userAdb2cKey, roleId, displayName, emails, false);
		}

		public TblUser AddUser(string displayName, string email, string roleNormalizedName, bool disabled)
		{
			if (string.IsNullOrWhiteSpace(displayName))
			{
				throw new ArgumentNullException(nameof(displayName), "A valid display name is required.");
			}
			if (string.IsNullOrWhiteSpace(email))
			{
				throw new ArgumentNullException(nameof(email), "A valid email address is required.");
			}

			// Matching is on the exact stored Emails value. When a match exists, it is returned
			// unchanged and the displayName, role and disabled arguments are ignored.
			TblUser? existingUser = Context.TblUsers.FirstOrDefault(x => x.Emails == email);
			if (existingUser != null)
			{
				// User already exists, return the existing user
				return existingUser;
			}

			// Create user with minimal settings - will be linked to ADB2C later
			TblUser user = new TblUser
			{
				UserId = Guid.NewGuid(),
				UserAdb2cKey = Guid.NewGuid(), // Temporary value, will be updated when ADB2C login happens
				DisplayName = displayName,
				Emails = email,
				Disabled = disabled
			};

			// Check if the specified role exists
			TblRole? role = Context.TblRoles.FirstOrDefault(x => x.NormalizedName == roleNormalizedName);
			// An unknown roleNormalizedName does not throw. The user is saved with RoleId left at
			// its default value.
			if (role != null)
			{
				user.Role = role;
				user.RoleId = role.RoleId;
			}

			Context.TblUsers.Add(user);
			Context.SaveChanges();

			return user;
		}

		public TblUser[] GetAllUsersWithTenant(Guid TenantId, bool includeDisabled = false)
		{
            // Role and HomeTenant each need their own Include(User) chain, because ThenInclude can
            // follow only one path.
            IQueryable<TblUserTenant> userTenantQuery = Context.TblUserTenants
				.Where(x => x.TenantId == TenantId)
				.Include(x => x.User)
				.ThenInclude(u => u.Role)
				.Include(x => x.User)
				.ThenInclude(u => u.HomeTenant);

			// The filter is applied to the membership query, so a disabled user is dropped even
			// though the membership row exists.
			if (!includeDisabled)
			{
				userTenantQuery = userTenantQuery.Where(x => x.User.Disabled == false);
			}

			return userTenantQuery.Select(x => x.User).ToArray();
		}

		public IEnumerable<TblUser> GetAllUsersWithProject(Guid projectId)
		{
			// An unknown project gives an empty array, not an exception. Disabled users are always
			// left out here.
			TblProject project = Context.TblProjects.FirstOrDefault(x => x.ProjectId == projectId);
            if (project != null)
            {
                return GetAllUsersWithTenant(project.TenantId, false);
            }
			return Array.Empty<TblUser>();
		}

		public async Task<bool> HasAdminUsers()
		{
			// RoleId 5 is Admin and 10 is TenantAdmin, the same pair used in the service-account
			// eligibility checks below.
			return await Context.TblUsers.AnyAsync(x => (x.RoleId == 5 || x.RoleId == 10));
		}

		public IEnumerable<TblUser> GetAllDisabledUsers()
		{
			ArgumentNullException.ThrowIfNull(Permissions, nameof(Permissions));
			// RoleName is matched case-sensitively against exact literals. Any other spelling
			// falls to the access-denied branch.
			switch (Permissions.RoleName)
			{
				case "ADMINISTRATOR":
				case "TENANTADMIN":
                    // This returns an unexecuted IQueryable. It runs only when enumerated, so the
                    // context must still be alive at that point.
                    return Context.TblUsers
					.Where(x => x.Disabled == true)
					.Include(x => x.Role)
					.Include(x => x.TblUserTenants);
				case "ITADMIN":
					throw new NotImplementedException();
				default:
					throw new AccessViolationException("You don't have access to see users");
			}
		}

		public IEnumerable<TblUser> GetAll()
		{
			ArgumentNullException.ThrowIfNull(Permissions, nameof(Permissions));
			switch (Permissions.RoleName)
			{
				case "ADMINISTRATOR":
				case "TENANTADMIN":
                    // The result stays an IQueryable so GetAllWithTenantsAsync can cast it back
                    // and add further Includes.
                    return Context.TblUsers
					.Where(x => x.Disabled == false)
					.Include(x => x.Role)
					.Include(x => x.TblUserTenants);
				case "ITADMIN":
					throw new NotImplementedException();
				default:
					throw new AccessViolationException("You don't have access to see users");
			}
		}

		public IEnumerable<TblUser> GetUsersFromTenant(Guid tenantId)
		{
			var query = Context.TblUserTenants
				.Where(x => x.TenantId == tenantId);

			// The query is only built above; nothing runs before the permission check.
			ArgumentNullException.ThrowIfNull(Permissions, nameof(Permissions));
			switch (Permissions.RoleName)
			{
				case "ADMINISTRATOR":
				case "TENANTADMIN":
					return query
						.Include(x => x.User)
						.ThenInclude(x => x.Role)
						.Select(x => x.User);
				default:
					// Every role other than ADMINISTRATOR and TENANTADMIN gets the tenant's users
					// with administrator-level accounts filtered out.
					return query.Include(x => x.User)
						.ThenInclude(x => x.Role)
						.Where(x => x.User.Role.NormalizedName != "ADMINISTRATOR" && x.User.Role.NormalizedName != "TENANTADMIN")
						.Select(x => x.User);
			}
		}

		/// <summary>
		/// Gets user emails (returns UserEmail objects with Email and DisplayName) of the active users of a specific tenant
		/// </summary>
		/// <param name="tenantId">The tenant ID to filter users</param>
		/// <returns>List of UserEmail objects from the tenant</returns>
		public IEnumerable<UserEmail> GetUserEmailsFromTenant(Guid tenantId)
		{
			// A user appears once per matching membership row, so the result has as many entries
			// as memberships for that tenant.
			return Context.TblUsers
				.Join(Context.TblUserTenants,
					u => u.UserId,
					ut => ut.UserId,
					(u, ut) => new { u, ut })
				.Where(joined => joined.ut.TenantId == tenantId && joined.u.Disabled == false)
				.Select(joined => new UserEmail(joined.u.Emails, joined.u.DisplayName))
				.ToArray();
		}

        /// <summary>
        /// Gets user display names (returns UserDisplayName objects with UserId and DisplayName) of the active users of a specific tenant
        /// </summary>
        /// <param name="tenantId">The tenant ID to filter users</param>
        /// <returns>List of UserDisplayName objects from the tenant</returns>
        public IEnumerable<UserDisplayName> GetUserDisplayFromTenant(Guid tenantId)
        {
            return Context.TblUsers
                .Join(Context.TblUserTenants,
                    u => u.UserId,
                    ut => ut.UserId,
                    (u, ut) => new { u, ut })
                .Where(joined => joined.ut.TenantId == tenantId && joined.u.Disabled == false)
                .Select(joined => new UserDisplayName(joined.u.UserId, joined.u.DisplayName))
                .ToArray();
        }

        public async Task<IEnumerable<TblUser>> GetAllAsync(bool includeDisabled = false)
		{
			ArgumentNullException.ThrowIfNull(Permissions, nameof(Permissions));
			// An administrator is allowed whatever ValdetorRole.IsAdministrator accepts, which is
			// not necessarily the same set as the string cases used in GetAll.
			if (ValdetorRole.IsAdministrator(Permissions.RoleName))
			{
				if (includeDisabled)
				{
					return await Context.TblUsers.Include(x => x.Role).Include(x => x.TblUserTenants).ToListAsync();
				}
				return await Context.TblUsers.Where(x => x.Disabled == false).Include(x => x.Role).Include(x => x.TblUserTenants).ToListAsync();
			}
			if (Permissions.RoleName == "ITADMIN")
			{
				throw new NotImplementedException();
			}
			else
			{
				throw new AccessViolationException("You don't have access to see users");
			}
		}

		/// <summary>
		/// This overload has no permission check and includes disabled users.
		/// </summary>
		public async Task<IEnumerable<TblUser>> GetAllAsync()
		{
			return await Context.TblUsers.Include(x => x.Role).ToListAsync();
		}

		public async Task<IEnumerable<TblUser>> GetAllDisabledUsersAsync()
		{
			ArgumentNullException.ThrowIfNull(Permissions, nameof(Permissions));
			if (ValdetorRole.IsAdministrator(Permissions.RoleName))
			{
				return await Context.TblUsers.Where(x => x.Disabled == true).Include(x => x.Role).Include(x => x.TblUserTenants).ToListAsync();
			}
			if (Permissions.RoleName == "ITADMIN")
			{
				throw new NotImplementedException();
			}
			else
			{
				throw new AccessViolationException("You don't have access to see users");
			}
		}

		public async Task<IEnumerable<TblUser>> GetAllWithTenantsAsync()
		{
			// For an allowed role, GetAll returns an EF IQueryable, so the cast succeeds. Denied
			// roles throw inside GetAll before the cast is reached.
			IQueryable<TblUser>? users = GetAll() as IQueryable<TblUser>;
			if (users is null)
			{
				return Array.Empty<TblUser>();
			}
			return await users
				.Include(u => u.TblUserTenants)
				.ThenInclude(ut => ut.Tenant)
				.ToListAsync();
		}

		public async Task<IEnumerable<TblUser>> GetAllDisabledUsersWithTenantsAsync()
		{
			IQueryable<TblUser>? users = GetAllDisabledUsers() as IQueryable<TblUser>;
			if (users is null)
			{
				return Array.Empty<TblUser>();
			}
			return await users
				.Include(u => u.TblUserTenants)
				.ThenInclude(ut => ut.Tenant)
				.ToListAsync();
		}

		public TblUser GetUser(Guid userAdB2CKey)
		{
			ArgumentNullException.ThrowIfNull(Permissions, nameof(Permissions));
			if (ValdetorRole.IsAdministrator(Permissions.RoleName))
			{
				// Returns null when no user has that key, despite the non-nullable return type.
				return Context.TblUsers.Where(p => p.UserAdb2cKey == userAdB2CKey).Include(x => x.Role).Include(x => x.TblUserTenants).FirstOrDefault();
			}
			if (Permissions.RoleName == "ITADMIN")
			{
				throw new NotImplementedException();
			}
			else
			{
				throw new AccessViolationException("You don't have access to see users");
			}
		}

		public TblUser GetValdetorSupportUser()
		{
			// Lookup is by exact email, and the result is null when no such row exists.
			return Context.TblUsers.Where(x => x.Emails == "support@vendor.example").FirstOrDefault();
		}

		/// <summary>
		/// Gets or creates a system user for automated operations.
		/// The system user is created as a service account.
		/// </summary>
		/// <returns>System user with ~~SYSTEM~~ DisplayName</returns>
		public TblUser GetOrCreateSystemUser()
		{
			// Try to get existing system user
			var systemUser = Context.TblUsers.FirstOrDefault(x => x.DisplayName == "~~SYSTEM~~");
			if (systemUser != null)
			{
				return systemUser;
			}

			// Create system user if it doesn't exist
			var newSystemUser = new TblUser
			{
				UserId = Guid.Parse("00000000-0000-0000-0000-000000000002"),
				UserAdb2cKey = Guid.Parse("00000000-0000-0000-0000-000000000002"),
				RoleId = 5,
				DisplayName = "~~SYSTEM~~",
				Emails = "~~system~~@vendor.example",
				DateCreated = DateTime.UtcNow,
				Disabled = false,
				AcceptTerms = true,
				LastLogin = DateTime.UtcNow,
				IsServiceAccount = true,
				HomeTenantId = null
			};

			Context.TblUsers.Add(newSystemUser);
			Context.SaveChanges();
			return newSystemUser;
		}

		public TblUser? GetUserByValdetorId(Guid userValdetorId)
		{
			ArgumentNullException.ThrowIfNull(Permissions, nameof(Permissions));
			// Administrators may read any user. Other callers may read only their own row.
			if (ValdetorRole.IsAdministrator(Permissions.RoleName))
			{
				return Context.TblUsers.Where(p => p.UserId == userValdetorId).Include(x => x.Role).Include(x => x.TblUserTenants).FirstOrDefault();
			}
			else if (Permissions.UserId == userValdetorId)
			{
				return Context.TblUsers.Where(p => p.UserId == userValdetorId).Include(x => x.Role).Include(x => x.TblUserTenants).FirstOrDefault();
			}
			else if (Permissions.RoleName == "ITADMIN")
			{
				throw new NotImplementedException();
			}
			else
			{
				throw new AccessViolationException("You don't have access to see users");
			}
		}

		/// <summary>
		/// This method has no permission check. It returns null when no user has the key.
		/// </summary>
		public TblUser GetUserByADB2CKey(Guid adb2cKey)
		{
			return Context.TblUsers.Include(x => x.Role).Where(x => x.UserAdb2cKey == adb2cKey).FirstOrDefault();
		}

		public IEnumerable<TblUser> FindAll(Expression<Func<TblUser, bool>> predicate)
		{
			ArgumentNullException.ThrowIfNull(Permissions, nameof(Permissions));
			if (ValdetorRole.IsAdministrator(Permissions.RoleName))
			{
				// The predicate is applied in SQL, so it must be translatable by EF.
				return Context.TblUsers.Include(x => x.Role).Include(x => x.TblUserTenants).Where(predicate);
			}
			else if (Permissions.RoleName == "ITADMIN")
			{
				throw new NotImplementedException();
			}
			else
			{
				throw new AccessViolationException("You don't have access to see users");
			}
		}

		public void Remove(TblUser user)
		{
			ArgumentNullException.ThrowIfNull(Permissions, nameof(Permissions));
			if (!ValdetorRole.IsAdministrator(Permissions.RoleName))
			{
				throw new AccessViolationException("You don't have access to create a user");
			}
			// SaveChanges runs immediately, so the removal cannot be batched with other changes.
			Context.Remove(user);
			Context.SaveChanges();
		}

		public TblUser UpdateUser(TblUser user)
		{
			try
			{
				ArgumentNullException.ThrowIfNull(Permissions, nameof(Permissions));
				if (!ValdetorRole.IsAdministrator(Permissions.RoleName))
				{
					throw new AccessViolationException("You don't have access to create a user");
				}
				ArgumentNullException.ThrowIfNull(Context, nameof(Context));
				ArgumentNullException.ThrowIfNull(Context.TblRoles, nameof(Context.TblRoles));

				// The role is resolved before Update, so a bad RoleId fails without saving. Update
				// marks every column modified, so every property of the passed entity is written.
				var role = Context.TblRoles.Find(user.RoleId);
				if (role == null)
				{
					throw new ArgumentException($"Role with id: {user.RoleId} doesn't exist");
				}
				user.Role = role;
				Context.TblUsers.Update(user);
				Context.SaveChanges();
				return user;
			}
			catch (Exception e)
			{
				string message = e.Message;
				throw;
			}
		}

		public async Task<TblUser> UpdateUserDisabledStatus(Guid userId, bool isDisabled)
		{
			ArgumentNullException.ThrowIfNull(Permissions, nameof(Permissions));
			if (!ValdetorRole.IsAdministrator(Permissions.RoleName))
			{
				throw new AccessViolationException("You don't have access to update a user");
			}

			// FirstAsync throws InvalidOperationException when no user matches, rather than
			// returning null.
			var user = await Context.TblUsers.FirstAsync(u => u.UserId == userId);
			// Nothing is written when the status already matches, so repeated calls are cheap.
			if (user != null && user.Disabled != isDisabled)
			{
				user.Disabled = isDisabled;
				Context.TblUsers.Update(user);
				await Context.SaveChangesAsync();
			}
			return user;
		}

		public TblUser UpdateUserIfChanges(TblUser user)
		{
			try
			{
				ArgumentNullException.ThrowIfNull(Permissions, nameof(Permissions));
				if (!ValdetorRole.IsAdministrator(Permissions.RoleName))
				{
					throw new AccessViolationException("You don't have access to create a user");
				}

				// GetUserByValdetorId makes its own permission check. An administrator always takes
				// its branch that loads Role and tenants.
				var existingUser = GetUserByValdetorId(user.UserId);
				if (existingUser == null)
				{
					 throw new ArgumentException($"User with id: {user.UserId} doesn't exist");
				}

				// Only Emails, RoleId, DisplayName and Disabled are compared and copied. Any other
				// property on the passed user is ignored.
				bool userChanged = false;
				if (existingUser.Emails != user.Emails)
				{
					userChanged = true;
					existingUser.Emails = user.Emails;
				}

				// RoleId is copied without checking that the role exists. The save depends on the
				// database to reject an unknown id.
				if (existingUser.RoleId != user.RoleId)
				{
					userChanged = true;
					existingUser.RoleId = user.RoleId;
				}

				if (existingUser.DisplayName != user.DisplayName)
				{
					userChanged = true;
					existingUser.DisplayName = user.DisplayName;
				}

				if (existingUser.Disabled != user.Disabled)
				{
					userChanged = true;
					existingUser.Disabled = user.Disabled;
				}

				if (userChanged)
				{
					Context.TblUsers.Update(existingUser);
					Context.SaveChanges();
				}

				return existingUser;
			} catch (Exception ex)
			{
				 string message = ex.Message;
				 throw;
			}
		}

		public async Task<TblUser> UpdateUserAcceptanceTerms(Guid userId, bool isTermsAccepted)
		{
			// FirstAsync throws when no user matches. The value is written even when it is
			// unchanged.
			var user = await Context.TblUsers.FirstAsync(u => u.UserId == userId);
			if (user != null)
			{
				user.AcceptTerms = isTermsAccepted;
				Context.TblUsers.Update(user);
				await Context.SaveChangesAsync();
			}
			return user;
		}

		/// <summary>
		/// Updates the email address for the specified user
		/// </summary>
		/// <param name="userId">The user ID to update</param>
		/// <param name="email">The new email address</param>
		/// <exception cref="ArgumentException">Thrown when user is not found</exception>
		public void UpdateUserEmail(Guid userId, string email)
		{
			var user = Context.TblUsers.FirstOrDefault(u => u.UserId == userId);
			if (user == null)
			{
				throw new ArgumentException($"User with id {userId} not found");
			}

			// The entity is tracked, so SaveChanges detects the change without calling Update.
			user.Emails = email;
			Context.SaveChanges();
		}

		public TblUser UpdateUser(Guid userAdb2cKey, int roleId, string displayName, string emails, bool disabled)
		{
			ArgumentNullException.ThrowIfNull(Permissions, nameof(Permissions));
			if (!ValdetorRole.IsAdministrator(Permissions.RoleName))
			{
				throw new AccessViolationException("You don't have access to create a user");
			}

			// When no user has the key, the ThrowIfNull after the block throws
			// ArgumentNullException.
			TblUser user = Context.TblUsers.FirstOrDefault(x => x.UserAdb2cKey == userAdb2cKey);
			if (user != null)
			{
				user.RoleId = roleId;
				user.DisplayName = displayName;
				user.Emails = emails;
				user.Disabled = disabled;
			}
			ArgumentNullException.ThrowIfNull(user, nameof(user));

			var role = Context.TblRoles.Find(user.RoleId);
			if (role == null)
			{
				throw new ArgumentException($"Role with id: {user.RoleId} doesn't exist");
			}
			user.Role = role;
			Context.TblUsers.Update(user);
			Context.SaveChanges();
			return user;
		}

		public void SetLastLogin(Guid? userId)
		{
			// A null id is treated as a no-op, as is an unknown one. Neither throws.
			if (userId is null)
			{
				return;
			}

			TblUser? user = Context.TblUsers.FirstOrDefault(p => p.UserId == userId);
			if (user != null)
			{
				user.LastLogin = DateTime.UtcNow;
				Context.TblUsers.Update(user);
				Context.SaveChanges();
			}
		}

		public TblUser FindUserByEmail(string email)
		{
			return Context.TblUsers.Include(x => x.Role).FirstOrDefault(x => x.Emails == email);
		}

		public int GetAllActiveUserCount()
		{
			// Only RoleId 1 users are counted.
			return Context.TblUsers.Count(x => x.Disabled == false && x.RoleId == 1);
		}

		/// <summary>
		/// Checks whether any non-seed user is a member of at least one tenant.
		/// </summary>
		public bool HasTenantMemberOutsideInstallerSeed()
		{
			// True when any membership row belongs to a user other than
			// DesktopSeedIdentity.UserId.
			return Context.TblUserTenants.Any(userTenant => userTenant.UserId != DesktopSeedIdentity.UserId);
		}

		/// <summary>
		/// Gets the count of active users whose role is neither 1 nor 0
		/// </summary>
		/// <returns>The count of active analyst users</returns>
		public int GetAllActiveAnalystCount()
		{
			// Count users who are active and have a role other than 1 or 0
			return Context.TblUsers.Count(x => x.Disabled == false && x.RoleId != 1 && x.RoleId != 0);
		}

		public TblUser[] GetUsersFromIds(Guid[] userValdetorIds)
		{
			// EF translates Contains to an IN list. An empty array yields an empty result without
			// error.
			return Context.TblUsers.Where(p => userValdetorIds.Contains(p.UserId)).ToArray();
		}

		public TblUser GetUserById(Guid id)
		{
			return Context.TblUsers.Where(x => x.UserId == id).Include(x => x.Role).FirstOrDefault();
		}

		public async Task<bool> UpdateIdentityUserNamesAsync(Guid userId, string? firstName, string? lastName)
		{
			ArgumentNullException.ThrowIfNull(Permissions, nameof(Permissions));
			if (!ValdetorRole.IsAdministrator(Permissions.RoleName))
			{
				throw new AccessViolationException("You don't have access to update user names");
			}

			// The user's names live on the AspNetUsers row linked through ValdetorUserId, not on
			// the user table.
			var aspNetUser = await Context.AspNetUsers.FirstOrDefaultAsync(x => x.ValdetorUserId == userId);
			if (aspNetUser == null)
			{
				return false;
			}

			bool changed = false;
			// A null argument means keep the current value, while an empty string overwrites it.
			if (firstName != null && aspNetUser.FirstName != firstName)
			{
				aspNetUser.FirstName = firstName;
				changed = true;
			}
			if (lastName != null && aspNetUser.LastName != lastName)
			{
				aspNetUser.LastName = lastName;
				changed = true;
			}

			if (changed)
			{
				Context.AspNetUsers.Update(aspNetUser);
				await Context.SaveChangesAsync();
			}

			// True means the identity row was found, whether or not anything changed.
			return true;
		}

		/// <summary>
		/// Gets all tenants assigned to a specific user
		/// </summary>
		/// <param name="userId">The user ID to get tenants for</param>
		/// <returns>List of UserTenant entities with tenant information</returns>
		public IEnumerable<TblUserTenant> GetAssignedTenants(Guid userId)
		{
			return Context.TblUserTenants
				.Where(x => x.UserId == userId)
				.Include(x => x.Tenant)
				.ToList();
		}

		/// <summary>
		/// Adds a user to a tenant (creates UserTenant relationship)
		/// Admin-only operation
		/// </summary>
		/// <param name="userId">The user ID to add to the tenant</param>
		/// <param name="tenantId">The tenant ID to add the user to</param>
		/// <returns>True if added successfully, false if already exists</returns>
		public async Task<bool> AddUserToTenant(Guid userId, Guid tenantId)
		{
			ArgumentNullException.ThrowIfNull(Permissions, nameof(Permissions));

			// Check if user has admin permissions
			if (!ValdetorRole.IsAdministrator(Permissions.RoleName))
			{
				throw new AccessViolationException("You don't have access to add users to tenants");
			}

			// Check if relationship already exists
			var existing = await Context.TblUserTenants
				.FirstOrDefaultAsync(ut => ut.UserId == userId && ut.TenantId == tenantId);

			// Repeated calls are idempotent. A duplicate membership is reported as false rather
			// than thrown.
			if (existing != null)
			{
				return false; // Already exists
			}

			// Create new relationship
			var userTenant = new TblUserTenant
			{
				UserId = userId,
				TenantId = tenantId
			};

			// The user and tenant ids are not checked here, so an unknown id fails only when the
			// database rejects the save.
			Context.TblUserTenants.Add(userTenant);
			await Context.SaveChangesAsync();
			return true;
		}

		/// <summary>
		/// Removes a user from a tenant (deletes UserTenant relationship)
		/// Admin-only operation
		/// </summary>
		/// <param name="userId">The user ID to remove from the tenant</param>
		/// <param name="tenantId">The tenant ID to remove the user from</param>
		/// <returns>True if removed successfully, false if doesn't exist</returns>
		public async Task<bool> RemoveUserFromTenant(Guid userId, Guid tenantId)
		{
			ArgumentNullException.ThrowIfNull(Permissions, nameof(Permissions));

			// Check if user has admin permissions
			if (!ValdetorRole.IsAdministrator(Permissions.RoleName))
			{
				throw new AccessViolationException("You don't have access to remove users from tenants");
			}

			var userTenant = await Context.TblUserTenants
				.FirstOrDefaultAsync(ut => ut.UserId == userId && ut.TenantId == tenantId);

			if (userTenant == null)
			{
				return false; // Doesn't exist
			}

			Context.TblUserTenants.Remove(userTenant);
			await Context.SaveChangesAsync();
			return true;
		}

		/// <summary>
		/// Gets all service accounts (IsServiceAccount = true)
		/// </summary>
		public async Task<IEnumerable<TblUser>> GetServiceAccountsAsync()
		{
			ArgumentNullException.ThrowIfNull(Permissions, nameof(Permissions));
			if (!ValdetorRole.IsAdministrator(Permissions.RoleName))
			{
				throw new AccessViolationException("You don't have access to view service accounts");
			}
			return await Context.TblUsers
				.Where(u => u.IsServiceAccount)
				.Include(u => u.Role)
				.Include(u => u.HomeTenant)
				.ToListAsync();
		}

		/// <summary>
		/// Gets all users eligible to become service accounts (Admin or TenantAdmin, not already service accounts)
		/// </summary>
		public async Task<IEnumerable<TblUser>> GetEligibleUsersForServiceAccountAsync()
		{
			ArgumentNullException.ThrowIfNull(Permissions, nameof(Permissions));
			if (!ValdetorRole.IsAdministrator(Permissions.RoleName))
			{
				throw new AccessViolationException("You don't have access to view eligible users for service account");
			}
			return await Context.TblUsers
				.Where(u => !u.IsServiceAccount &&
						   !u.Disabled &&
						   (u.RoleId == 5 || u.RoleId == 10))
				.Include(u => u.Role)
				.ToListAsync();
		}

		/// <summary>
		/// Promotes a user to service account status
		/// </summary>
		public async Task<bool> PromoteToServiceAccountAsync(Guid userId, Guid homeTenantId)
		{
			ArgumentNullException.ThrowIfNull(Permissions, nameof(Permissions));
			if (!ValdetorRole.IsAdministrator(Permissions.RoleName))
			{
				throw new AccessViolationException("You don't have permission to promote users to service accounts");
			}

			// FindAsync looks up by primary key, so userId must be the UserId, not the ADB2C key.
			var user = await Context.TblUsers.FindAsync(userId);
			if (user == null)
			{
				return false;
			}

			// Validate role eligibility: must be Admin (5) or TenantAdmin (10)
			if (user.RoleId != 5 && user.RoleId != 10)
			{
				return false;
			}

			// Validate home tenant exists
			var tenant = await Context.TblTenants.FindAsync(homeTenantId);
			if (tenant == null)
			{
				return false;
			}

			user.IsServiceAccount = true;
			user.HomeTenantId = homeTenantId;
			Context.TblUsers.Update(user);
			await Context.SaveChangesAsync();
			return true;
		}

		/// <summary>
		/// Demotes a user from service account status
		/// </summary>
		public async Task<bool> DemoteFromServiceAccountAsync(Guid userId)
		{
			ArgumentNullException.ThrowIfNull(Permissions, nameof(Permissions));
			if (!ValdetorRole.IsAdministrator(Permissions.RoleName))
			{
				throw new AccessViolationException("You don't have permission to demote service accounts");
			}

			var user = await Context.TblUsers.FindAsync(userId);
			if (user == null)
			{
				return false;
			}

			// This succeeds even when the user was not a service account, and always clears
			// HomeTenantId.
			user.IsServiceAccount = false;
			user.HomeTenantId = null;
			Context.TblUsers.Update(user);
			await Context.SaveChangesAsync();
			return true;
		}

		/// <summary>
		/// Updates the home tenant for a service account
		/// </summary>
		public async Task<bool> UpdateHomeTenantAsync(Guid userId, Guid newHomeTenantId)
		{
			ArgumentNullException.ThrowIfNull(Permissions, nameof(Permissions));
			if (!ValdetorRole.IsAdministrator(Permissions.RoleName))
			{
				throw new AccessViolationException("You don't have permission to update service account home tenant");
			}

			var user = await Context.TblUsers.FindAsync(userId);
			// Only existing service accounts may have a home tenant changed.
			if (user == null || !user.IsServiceAccount)
			{
				return false;
			}

			var tenant = await Context.TblTenants.FindAsync(newHomeTenantId);
			if (tenant == null)
			{
				return false;
			}

			user.HomeTenantId = newHomeTenantId;
			Context.TblUsers.Update(user);
			await Context.SaveChangesAsync();
			return true;
		}

		/// <summary>
		/// Checks if a user is configured as a service account
		/// </summary>
		public async Task<bool> IsServiceAccountAsync(Guid userId)
		{
			var user = await Context.TblUsers.FindAsync(userId);
			return user != null && user.IsServiceAccount;
		}

		/// <summary>
		/// Checks if a user is a currently eligible candidate
		/// </summary>
		public async Task<bool> IsEligibleForServiceAccountAsync(Guid userId)
		{
			var user = await Context.TblUsers.FindAsync(userId);
			if (user == null)
			{
				return false;
			}
			// Disabled users count as eligible here, unlike in
			// GetEligibleUsersForServiceAccountAsync.
			return (user.RoleId == 5 || user.RoleId == 10) && !user.IsServiceAccount;
		}

		/// <summary>
		/// Batch promotes multiple users to service account status
		/// </summary>
		/// <param name="userIds">List of user IDs to promote</param>
		/// <param name="homeTenantId">The tenant ID to set as home tenant for all users</param>
		/// <returns>Result containing list of successfully promoted users</returns>
		public async Task<List<TblUser>> PromoteMultipleToServiceAccountAsync(List<Guid> userIds, Guid homeTenantId)
		{
			ArgumentNullException.ThrowIfNull(Permissions, nameof(Permissions));
			if (!ValdetorRole.IsAdministrator(Permissions.RoleName))
			{
				throw new AccessViolationException("You don't have permission to promote users to service accounts");
			}

			List<TblUser> successfulPromotions = new List<TblUser>();

			// An unknown tenant returns an empty list before any user is read.
			var tenant = await Context.TblTenants.FindAsync(homeTenantId);
			if (tenant == null)
			{
				return successfulPromotions; // Home tenant is invalid
			}

			// If an id is repeated, the second pass sees the tracked user already flagged and
			// skips it, so each user appears once in the result.
			foreach (var userId in userIds)
			{
				var user = await Context.TblUsers.FindAsync(userId);

				if (user == null)
				{
					continue;
				}

				// Validate role eligibility
				if (user.RoleId != 5 && user.RoleId != 10)
				{
					continue;
				}

				// Skip if already a service account
				if (user.IsServiceAccount)
				{
					continue;
				}

				user.IsServiceAccount = true;
				user.HomeTenantId = homeTenantId;
				Context.TblUsers.Update(user);
				successfulPromotions.Add(user);
			}

			// All promotions are saved in one SaveChanges. If it throws, none of them are
			// persisted, but the tracked entities keep the flags.
			if (successfulPromotions.Any())
			{
				await Context.SaveChangesAsync();
			}

			return successfulPromotions;
		}

		/// <summary>
		/// Gets all users with computed fields (roleName, tenantCount) for the User Management grid.
		/// </summary>
		public IEnumerable<(Guid UserId, string Email, string DisplayName, string RoleName, int RoleId, int TenantCount, bool Disabled, DateTime? LastLogin, string TenantNames, bool IsServiceAccount, Guid? HomeTenantId)>
			GetAllUsersAcrossTenantsData(bool includeDisabled = false)
		{
			var query = Context.TblUsers
				.Where(user => includeDisabled || !user.Disabled)
				.Join(Context.TblRoles,
					user => user.RoleId,
					role => role.RoleId,
					(user, role) => new
					{
						user.UserId,
						Email = user.Emails,
						user.DisplayName,
						RoleName = role.Name,
						user.RoleId,
						TenantCount = Queryable.Count(Context.TblUserTenants, ut => ut.UserId == user.UserId),
						user.Disabled,
						user.LastLogin,
						user.IsServiceAccount,
						user.HomeTenantId
					});

			// Execute query and materialize results
			var results = query.ToList();

			// Fetch tenant names for each user (up to 3 tenant names per user)
			return results.Select(r =>
			{
				var userTenants = Context.TblUserTenants
					.Where(ut => ut.UserId == r.UserId)
					.Include(ut => ut.Tenant)
					.Take(3) // Get first 3 tenant names
					.Select(ut => ut.Tenant.DisplayName ?? "Unknown")
					.ToList();

				var tenantNames = string.Join(", ", userTenants);

				return (
					r.UserId,
					r.Email ?? string.Empty,
					r.DisplayName ?? string.Empty,
					r.RoleName ?? "Unknown",
					r.RoleId,
					r.TenantCount,
					r.Disabled,
					(DateTime?)r.LastLogin, tenantNames, r.IsServiceAccount, r.HomeTenantId
				);
			});
		}
	}
}

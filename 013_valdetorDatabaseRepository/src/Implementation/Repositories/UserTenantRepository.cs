/*
 * Manages the user–tenant links stored in TblUserTenants. Every public method first throws
 * ArgumentNullException when Permissions is null, then AccessViolationException unless
 * ValdetorRole.IsAdministrator accepts its RoleName. Writes persist at once, with SaveChanges in
 * synchronous methods and SaveChangesAsync in async ones. The by-id removals look the link up and
 * then delegate to the entity-based removal, which runs the check again.
 */
using valdetor.DatabaseRepository.Models;
using valdetor.Roles;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace valdetor.DatabaseRepository.Implementation.Repositories
{
    public class UserTenantRepository : RepositoryPermissioned<TblUserTenant>
    {
        public UserTenantRepository(ValdetorContext context, PermissionProfile permissions) : base(context, permissions)
        {
        }

        /// <summary>
        /// Adds the given entity as passed; none of its fields are checked here.
        /// </summary>
        public void AddTenantToUser(TblUserTenant userTenant)
        {
            ArgumentNullException.ThrowIfNull(Permissions, "Permissions");
            if (ValdetorRole.IsAdministrator(Permissions.RoleName) == false)
            {
                throw new AccessViolationException("You don't have access to add tenants to a user");
            }
            else
            {
                Context.TblUserTenants.Add(userTenant);
                Context.SaveChanges();
            }
        }

        /// <summary>
        /// Argument order here, and in both RemoveTenantFromUserById methods, is tenant then user,
        /// but GetUserTenantById takes user then tenant. Swapped Guids still compile and target the
        /// wrong pair.
        /// </summary>
        public void AddTenantToUser(System.Guid tenantId, System.Guid userId)
        {
            ArgumentNullException.ThrowIfNull(Permissions, "Permissions");
            if (ValdetorRole.IsAdministrator(Permissions.RoleName) == false)
            {
                throw new AccessViolationException("You don't have access to add tenants to a user");
            }
            else
            {
                TblUserTenant userTenant = new TblUserTenant()
                {
                    TenantId = tenantId,
                    UserId = userId
                };

                Context.TblUserTenants.Add(userTenant);
                Context.SaveChanges();
            }
        }

        /// <summary>
        /// All links are added first and then persisted in one SaveChangesAsync call, not one save
        /// per link.
        /// </summary>
        public async Task AddMultipleTenantToUserAsync(IEnumerable<TblUserTenant> userTenants)
        {
            ArgumentNullException.ThrowIfNull(Permissions, "Permissions");
            if (ValdetorRole.IsAdministrator(Permissions.RoleName) == false)
            {
                throw new AccessViolationException("You don't have access to add tenants to a user");
            }
            else
            {
                Context.TblUserTenants.AddRange(userTenants);
                await Context.SaveChangesAsync();
            }
        }


        /// <summary>
        /// Loads every row of the table into memory with no filter.
        /// </summary>
        public ICollection<TblUserTenant> GetAllTenantToUser()
        {
            ArgumentNullException.ThrowIfNull(Permissions, "Permissions");
            if (ValdetorRole.IsAdministrator(Permissions.RoleName) == false)
            {
                throw new AccessViolationException("You don't have access to add tenants to a user");
            }
            else
            {
                var allUserTenants = Context.TblUserTenants.ToList();
                return allUserTenants;
            }
        }

        /// <summary>
        /// Compares userTenantId against TenantId, so it returns the first link for that tenant,
        /// whatever its user, or null when none exists.
        /// </summary>
        public TblUserTenant GetTenantToUserById(System.Guid userTenantId)
        {
            ArgumentNullException.ThrowIfNull(Permissions, "Permissions");
            if (ValdetorRole.IsAdministrator(Permissions.RoleName) == false)
            {
                throw new AccessViolationException("You don't have access to add tenants to a user");
            }
            else
            {
                var tenantUserById = Context.TblUserTenants.Where(x => x.TenantId == userTenantId).FirstOrDefault();
                return tenantUserById;
            }
        }

        /// <summary>
        /// Returns the link for this exact user and tenant pair, or null when they are not linked.
        /// </summary>
        public TblUserTenant GetUserTenantById(System.Guid userId, System.Guid tenantId)
        {
            ArgumentNullException.ThrowIfNull(Permissions, "Permissions");
            if (ValdetorRole.IsAdministrator(Permissions.RoleName) == false)
            {
                throw new AccessViolationException("You don't have access to add tenants to a user");
            }
            else
            {
                var userTenant = Context.TblUserTenants.Where(x => x.UserId == userId && x.TenantId == tenantId).FirstOrDefault();
                return userTenant;
            }
        }

        /// <summary>
        /// Marks the entity for deletion with Context.Remove and saves immediately.
        /// </summary>
        public void RemoveTenantFromUser(TblUserTenant userTenant)
        {
            ArgumentNullException.ThrowIfNull(Permissions, "Permissions");
            if (ValdetorRole.IsAdministrator(Permissions.RoleName) == false)
            {
                throw new AccessViolationException("You don't have access to add tenants to a user");
            }
            else
            {
                Context.Remove(userTenant);
                Context.SaveChanges();
            }
        }

        public async Task RemoveTenantFromUserAsync(TblUserTenant userTenant)
        {
            ArgumentNullException.ThrowIfNull(Permissions, "Permissions");
            if (ValdetorRole.IsAdministrator(Permissions.RoleName) == false)
            {
                throw new AccessViolationException("You don't have access to add tenants to a user");
            }
            else
            {
                Context.Remove(userTenant);
                await Context.SaveChangesAsync();
            }
        }

        /// <summary>
        /// A missing link throws ArgumentNullException with parameter name "userTenant" rather than
        /// returning quietly.
        /// </summary>
        public void RemoveTenantFromUserById(System.Guid tenantId, System.Guid userId)
        {
            ArgumentNullException.ThrowIfNull(Permissions, "Permissions");
            if (ValdetorRole.IsAdministrator(Permissions.RoleName) == false)
            {
                throw new AccessViolationException("You don't have access to add tenants to a user");
            }
            else
            {
                var tenantUser = Context.TblUserTenants.Where(x => x.TenantId == tenantId && x.UserId == userId).FirstOrDefault();
                System.ArgumentNullException.ThrowIfNull(tenantUser, "userTenant");
                RemoveTenantFromUser(tenantUser);
            }
        }
        /// <summary>
        /// Any is translated to an existence test in the database, so no link rows are loaded.
        /// </summary>
        public bool UserHasTenants(Guid userId)
        {
            ArgumentNullException.ThrowIfNull(Permissions, "Permissions");
            if (ValdetorRole.IsAdministrator(Permissions.RoleName) == false)
            {
                throw new AccessViolationException("You don't have access to query user tenants.");
            }

            return Context.TblUserTenants
                .Any(x => x.UserId == userId);
        }

        /// <summary>
        /// Same lookup and not-found exception as RemoveTenantFromUserById, with the save awaited
        /// through RemoveTenantFromUserAsync.
        /// </summary>
        public async Task RemoveTenantFromUserByIdAsync(System.Guid tenantId, System.Guid userId)
        {
            ArgumentNullException.ThrowIfNull(Permissions, "Permissions");
            if (ValdetorRole.IsAdministrator(Permissions.RoleName) == false)
            {
                throw new AccessViolationException("You don't have access to add tenants to a user");
            }
            else
            {
                var tenantUser = Context.TblUserTenants.Where(x => x.TenantId == tenantId && x.UserId == userId).FirstOrDefault();
                System.ArgumentNullException.ThrowIfNull(tenantUser, "userTenant");
                await RemoveTenantFromUserAsync(tenantUser);
            }
        }

        /// <summary>
        /// Marks all given links for deletion and persists them in a single SaveChangesAsync call.
        /// </summary>
        public async Task RemoveMultipleUserTenantsAsync(IEnumerable<TblUserTenant> userTenants)
        {
            ArgumentNullException.ThrowIfNull(Permissions, "Permissions");
            if (ValdetorRole.IsAdministrator(Permissions.RoleName) == false)
            {
                throw new AccessViolationException("You don't have access to add tenants to a user");
            }
            else
            {
                Context.RemoveRange(userTenants);
                await Context.SaveChangesAsync();
            }
        }


        /// <summary>
        /// Returns a query that has not yet run. The predicate is translated and executed only when
        /// the result is enumerated, so it must be enumerated while the context is still alive.
        /// </summary>
        public IEnumerable<TblUserTenant> FindAll(System.Linq.Expressions.Expression<Func<TblUserTenant, bool>> predicate)
        {
            ArgumentNullException.ThrowIfNull(Permissions, "Permissions");

            if (ValdetorRole.IsAdministrator(Permissions.RoleName) == true)
            {
                return Context.TblUserTenants.Where(predicate);
            }
            else
            {
                throw new AccessViolationException("You don't have access to see users");
            }
        }
    }
}

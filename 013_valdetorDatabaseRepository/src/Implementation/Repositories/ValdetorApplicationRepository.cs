using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using valdetor.DatabaseRepository.Models;
using valdetor.Roles;
using valdetor.SuperLogging;
using Microsoft.EntityFrameworkCore;

namespace valdetor.DatabaseRepository.Implementation.Repositories
{
    /// <summary>
    /// Contains all query methods for the "ValdetorApp" database table
    /// </summary>
    public class ValdetorApplicationRepository(ValdetorContext context, PermissionProfile permissions) : RepositoryPermissioned<TblApp>(context, permissions)
    {
        /// <summary>
        /// Gets the app with the specified ID
        /// </summary>
        /// <param name="appId">The ID of the app to retrieve</param>
        /// <returns>The tblApp object with the specified ID</returns>
        public TblApp? GetById(Guid appId)
        {
            // Find checks the context's tracked entities before querying, so an app already loaded
            // in this context comes back as is, with no permission filter and no related rows
            // loaded.
            return Context.TblApps.Find(appId);
        }

        /// <summary>
        /// Gets the app with the specified ID
        /// </summary>
        /// <param name="appId">The ID of the app to retrieve</param>
        public async Task<TblApp?> GetAppWithMenuByIdAsync(Guid appId)
        {
            return await AppsWithPermissionAndMenuIncludes.FirstOrDefaultAsync(x => x.AppId == appId);
        }

        /// <summary>
        /// Gets the app with the specified ID
        /// </summary>
        /// <param name="appId">The ID of the app to retrieve</param>
        public TblApp? GetAppWithMenuById(Guid appId)
        {
            return AppsWithPermissionAndMenuIncludes.FirstOrDefault(x => x.AppId == appId);
        }

        /// <summary>
        /// Only permission rows of users that are not disabled are loaded, so a disabled user's
        /// grant never appears in the loaded TblAppPermissions collection.
        /// </summary>
        private IQueryable<TblApp> AppsWithPermissionIncludes =>
            Context.TblApps
                .Include(d => d.CreatedByNavigation)
                .Include(d => d.ModifiedByNavigation)
                .Include(d => d.TblAppPermissions.Where(p => !p.User.Disabled))
                .ThenInclude(p => p.User);
        /// <summary>
        /// Same as AppsWithPermissionIncludes, plus the items and categories that make up the app's
        /// menu.
        /// </summary>
        private IQueryable<TblApp> AppsWithPermissionAndMenuIncludes =>
            Context.TblApps.Include(d => d.TblAppItems)
                .Include(d => d.TblAppItemCategories)
                .Include(d => d.CreatedByNavigation)
                .Include(d => d.ModifiedByNavigation)
                .Include(d => d.TblAppPermissions.Where(p => !p.User.Disabled))
                .ThenInclude(p => p.User);

        /// <summary>
        /// Gets multiple apps according to the parameters specified
        /// </summary>
        /// <param name="tenantId">The tenant for which apps should be found</param>
        /// <returns>The set of apps that meet the criteria</returns>
        public TblApp[] GetTenantApps(Guid tenantId)
        {
            try
            {
                // No check against the caller's permissions here: every app in the tenant is
                // returned, whoever asks.
                return AppsWithPermissionIncludes.Where(tenant => tenant.TenantId == tenantId).ToArray();
            }
            catch (Exception e)
            {
                Log.Error(e, $"{GetType().Name}::{System.Reflection.MethodBase.GetCurrentMethod()}");
                throw;
            }
        }

        /// <summary>
        /// Gets multiple apps according to the parameters specified
        /// </summary>
        /// <param name="tenantId">The tenant for which apps should be found</param>
        /// <returns>The set of apps that meet the criteria</returns>
        public IEnumerable<TblApp> GetMyTenantApps(Guid tenantId)
        {
            try
            {
                // Throws when there is no permission profile or it carries no user ID, so the
                // filter below never compares against null.
                ArgumentNullException.ThrowIfNull(Permissions?.ValdetorUserId);
                // The Any is translated to SQL and is not limited by the filtered Include, so a
                // grant to a disabled user still counts here.
                return AppsWithPermissionIncludes.Where(app =>
                        app.TenantId == tenantId &&
                        app.TblAppPermissions.Any(p => p.UserId == Permissions.ValdetorUserId))
                    .ToArray();
            }
            catch (Exception e)
            {
                Log.Error(e, $"{GetType().Name}::{System.Reflection.MethodBase.GetCurrentMethod()}");
                throw;
            }
        }

        /// <summary>
        /// Gets multiple apps according to the parameters specified
        /// </summary>
        /// <param name="tenantId">The tenant for which apps should be found</param>
        /// <param name="includeCategories"></param>
        /// <returns>The set of apps that meet the criteria</returns>
        public async Task<IEnumerable<TblApp>> GetMyTenantAppsAsync(Guid tenantId, bool includeCategories = false)
        {
            try
            {
                ArgumentNullException.ThrowIfNull(Permissions?.ValdetorUserId);
                // Loading items and categories for every app costs extra joins, so they are
                // fetched only on request.
                if (includeCategories)
                {
                    return await AppsWithPermissionAndMenuIncludes.Where(app =>
                        app.TenantId == tenantId &&
                        app.TblAppPermissions.Any(permission => permission.UserId == Permissions.ValdetorUserId))
                        .ToArrayAsync();
                }

                return await AppsWithPermissionIncludes.Where(app =>
                        app.TenantId == tenantId &&
                        app.TblAppPermissions.Any(permission => permission.UserId == Permissions.ValdetorUserId))
                    .ToArrayAsync();
            }
            catch (Exception e)
            {
                Log.Error(e, $"{GetType().Name}::{System.Reflection.MethodBase.GetCurrentMethod()}");
                throw;
            }
        }

        /// <summary>
        /// Gets multiple apps according to the parameters specified
        /// </summary>
        /// <param name="userId">
        /// The user ID for which the apps should be retrieved;
        /// this parameter is not used internally but is included for clarity
        /// </param>
        /// <returns>The set of apps that meet the criteria</returns>
        public async Task<IEnumerable<TblApp>> GetMyAppsAsync(Guid userId)
        {
            try
            {
                // The userId argument is ignored; visibility follows the current permission
                // profile only, across all tenants.
                ArgumentNullException.ThrowIfNull(Permissions?.ValdetorUserId);
                return await AppsWithPermissionIncludes
                    .Where(app => app.TblAppPermissions.Any(permission => permission.UserId == Permissions.ValdetorUserId))
                    .ToArrayAsync();
            }
            catch (Exception e)
            {
                Log.Error(e, $"{GetType().Name}::{System.Reflection.MethodBase.GetCurrentMethod()}");
                throw;
            }
        }

        /// <summary>
        /// Checks if the current user has permission to view the specified application
        /// </summary>
        public bool HasAppPermission(Guid tenantId, Guid appId)
        {
            // Loads every visible app in the tenant with its includes just to test one ID; errors
            // from that query are logged and rethrown there.
            var ownedApplications = GetMyTenantApps(tenantId);
            return ownedApplications.Any(app => app.AppId == appId);
        }

        /// <summary>
        /// Gets all apps in the tenant based on permission to view
        /// </summary>
        /// <returns></returns>
        public async Task<TblApp[]> GetAllTenantAppsAsync(Guid tenantId)
        {
            try
            {
                ArgumentNullException.ThrowIfNull(Permissions?.ValdetorUserId);
                ArgumentNullException.ThrowIfNull(Permissions?.UserAndRoleData);

                // Only role IDs 5 and 10 may list every app in the tenant; any other role gets an
                // InvalidOperationException, which is logged and rethrown below.
                if (Permissions.UserAndRoleData.RoleId == 5 ||
                    Permissions.UserAndRoleData.RoleId == 10)
                {
                    return await AppsWithPermissionIncludes.Where(project => project.TenantId == tenantId).ToArrayAsync();
                }
                throw new InvalidOperationException("User does not have permission to view all projects.");
            }
            catch (Exception e)
            {
                Log.Error(e, $"{GetType().Name}::{System.Reflection.MethodBase.GetCurrentMethod()}");
                throw;
            }
        }

        /// <summary>
        /// Asynchronously deletes the app with the specified ID
        /// </summary>
        /// <param name="appId">The ID of the app to delete</param>
        /// <returns>No response is returned from this method</returns>
        public async Task DeleteAsync(Guid appId)
        {
            // A missing app is skipped without error, so deleting twice is harmless.
            var tblApp = GetById(appId);
            if (tblApp != null)
            {
                Context.TblApps.Remove(tblApp);
                await Context.SaveChangesAsync();
            }
        }

        /// <summary>
        /// Update the thumbnail for a tblApp entity
        /// </summary>
        /// <param name="appId"></param>
        /// <param name="thumbnail"></param>
        public async Task UpdateThumbnail(Guid appId, string? thumbnail)
        {
            ArgumentNullException.ThrowIfNull(Permissions);
            var existingApp = Context.TblApps.FirstOrDefault(app => app.AppId == appId);
            // An unknown appId throws ArgumentNullException rather than returning quietly.
            ArgumentNullException.ThrowIfNull(existingApp);
            existingApp.Thumbnail = thumbnail;
            Context.TblApps.Update(existingApp);
            await Context.SaveChangesAsync();
        }

        /// <summary>
        /// Synchronously adds a new app with the specified parameters to the database
        /// </summary>
        /// <param name="tenantId">The tenant for which the app should be added</param>
        /// <param name="name">The name of the app to add</param>
        /// <param name="description">The description of the app to add</param>
        /// <param name="thumbnail">The thumbnail of the app to add</param>
        /// <returns>Returns the tblApp that was added to the database</returns>
        public TblApp AddApp(Guid tenantId, string? name, string? description, string? thumbnail = null)
        {
            ArgumentNullException.ThrowIfNull(Permissions);
            var app = new TblApp()
            {
                AppId = Guid.NewGuid(),
                TenantId = tenantId,
                Name = name,
                Description = description,
                CreatedBy = Permissions.ValdetorUserId,
                Thumbnail = thumbnail,
            };

            // The private overload sets CreatedBy again and stamps DateCreated, so the value set
            // above is overwritten with the same user ID.
            return AddApp(app);
        }

        /// <summary>
        /// Asynchronously adds a new App Item with the specified parameters to the database
        /// </summary>
        /// <param name="appId"></param>
        /// <param name="categoryId"></param>
        /// <param name="title"></param>
        /// <param name="description"></param>
        /// <param name="entityId"></param>
        /// <param name="entityType"></param>
        /// <param name="order"></param>
        /// <returns>Returns the tblApp item that was added to the database</returns>
        public async Task<TblAppItem> AddAppItemAsync(Guid appId, Guid? categoryId, string title, string? description, Guid entityId, byte entityType, decimal order)
        {
            ArgumentNullException.ThrowIfNull(Permissions);
            var newAppItem = new TblAppItem()
            {
                AppItemId = Guid.NewGuid(),
                AppId = appId,
                Title = title,
                Description = description,
                AppItemCategoryId = categoryId,
                DateCreated = DateTime.UtcNow,
                EntityId = entityId,
                EntityType = entityType,
                ItemOrder = order,
            };

            // Nothing here checks that the app or the category exists or that the category belongs
            // to appId; a mismatch surfaces only as a database error, if at all.
            await Context.TblAppItems.AddAsync(newAppItem);
            await Context.SaveChangesAsync();
            return newAppItem;
        }

        /// <summary>
        /// Synchronously updates an Application
        /// </summary>
        public void UpdateApp(Guid appId, string? name, string? description)
        {
            var app = GetById(appId);
            if (app != null)
            {
                app.Name = name;
                app.Description = description;
                Context.TblApps.Update(app);
                Context.SaveChanges();
            }
        }

        /// <summary>
        /// Asynchronously adds an Application category
        /// </summary>
        /// <param name="appId"></param>
        /// <param name="title"></param>
        /// <param name="description"></param>
        /// <param name="order"></param>
        /// <returns></returns>
        public async Task<TblAppItemCategory> AddAppCategoryAsync(Guid appId, string title, string? description, decimal order)
        {
            ArgumentNullException.ThrowIfNull(Permissions);
            var appCategory = new TblAppItemCategory()
            {
                AppId = appId,
                AppItemCategoryId = Guid.NewGuid(),
                Title = title,
                Description = description,
                CategoryOrder = order,
                DateCreated = DateTime.UtcNow,
            };

            await Context.TblAppItemCategories.AddAsync(appCategory);
            await Context.SaveChangesAsync();
            return appCategory;
        }

        /// <summary>
        /// Synchronously updates an Application category
        /// </summary>
        public void UpdateAppCategory(Guid categoryId, string title, string description, decimal order)
        {
            var category = Context.TblAppItemCategories.Find(categoryId);
            if (category != null)
            {
                category.Title = title;
                category.Description = description;
                category.CategoryOrder = order;
                Context.TblAppItemCategories.Update(category);
                Context.SaveChanges();
            }
        }

        /// <summary>
        /// Internal method to add an app
        /// </summary>
        /// <param name="tblApp"></param>
        /// <returns></returns>
        TblApp AddApp(TblApp tblApp)
        {
            ArgumentNullException.ThrowIfNull(Permissions);
            // Creator and creation time are always set here, so every app records who made it and
            // when, in UTC.
            tblApp.CreatedBy = Permissions.ValdetorUserId;
            tblApp.DateCreated = DateTime.UtcNow;

            Context.TblApps.Add(tblApp);
            // The app must be saved before the permission row is added, since that row refers to
            // the new AppId.
            Context.SaveChanges();

            var appPermissionRepository = new AppPermissionRepository(Context, Permissions);
            // The creator is given a permission on the new app; without it the GetMy* queries
            // would never show the app to them.
            appPermissionRepository.AddPermission(tblApp.AppId, Permissions.ValdetorUserId, true);

            // Re-read through Find; the entity is still tracked, so this returns the same instance
            // without a round trip.
            var app = GetById(tblApp.AppId);
            ArgumentNullException.ThrowIfNull(app);
            return app;
        }

        /// <summary>
        /// Delete App Category
        /// </summary>
        /// <param name="categoryId"></param>
        /// <param name="includeItems"></param>
        public async Task DeleteCategoryAsync(Guid categoryId, bool includeItems = false)
        {
            var category = Context.TblAppItemCategories.Find(categoryId);
            if (category != null)
            {
                Context.TblAppItemCategories.Remove(category);
                // Without includeItems, the items of the category are left to whatever the
                // database does on delete for that relationship.
                if (includeItems)
                {
                    var appItemsInCategory = Context.TblAppItems.Where(x => x.AppItemCategoryId == categoryId);
                    // The Any issues its own query; RemoveRange then runs the query again to load
                    // the items.
                    if (appItemsInCategory.Any())
                    {
                        Context.TblAppItems.RemoveRange(appItemsInCategory);
                    }
                }
                await Context.SaveChangesAsync();
            }
        }

        public async Task DeleteAppItemAsync(Guid itemId)
        {
            var item = Context.TblAppItems.Find(itemId);
            if (item != null)
            {
                Context.TblAppItems.Remove(item);
                await Context.SaveChangesAsync();
            }
        }

        /// <summary>
        /// Update App Item
        /// </summary>
        /// <param name="itemId"></param>
        /// <param name="categoryId"></param>
        /// <param name="title"></param>
        /// <param name="description"></param>
        /// <param name="order"></param>
        public void UpdateAppItem(Guid itemId, Guid? categoryId, string title, string? description, decimal order)
        {
            var item = Context.TblAppItems.Find(itemId);
            if (item != null)
            {
                item.AppItemCategoryId = categoryId;
                // A null title is stored as an empty string rather than null.
                item.Title = title ?? "";
                item.Description = description;
                item.ItemOrder = order;
            }

            // Runs even when the item was not found; any other pending changes in the context are
            // saved too.
            Context.SaveChanges();
        }

        /// <summary>
        /// Returns a deferred query: it runs when enumerated, with no permission or tenant filter
        /// applied.
        /// </summary>
        public IEnumerable<TblAppItem> GetAppsItemsByEntityId(Guid entityId)
        {
            return Context.TblAppItems
                .Include(x => x.App)
                .Where(x => x.EntityId == entityId);
        }

        /// <summary>
        /// Check if User has access for a entity via app
        /// </summary>
        public bool UserHasAppAccessToEntity(Guid userId, EntityType entityType, Guid entityId, Guid tenantId)
        {
            // The enum is cast to byte to match how EntityType is stored on items.
            var entityTypeValue = (byte)entityType;
            // Any permission row grants access, including that of a disabled user, since no
            // Disabled check is made.
            return Context.TblAppItems
                .Any(item =>
                    item.EntityId == entityId &&
                    item.EntityType == entityTypeValue &&
                    item.App.TenantId == tenantId &&
                    item.App.TblAppPermissions.Any(permission => permission.UserId == userId));
        }

        /// <summary>
        /// Get AppItem by appItemId and userId
        /// </summary>
        public TblAppItem? GetAppItemById(Guid appItemId, Guid userId)
        {
            // The item is returned only when userId holds a permission on its app; otherwise null,
            // as for an unknown ID.
            return Context.TblAppItems
                .Include(i => i.App)
                    .ThenInclude(a => a.TblAppItems)
                .Include(i => i.App)
                    .ThenInclude(a => a.TblAppItemCategories)
                .Include(i => i.App)
                    .ThenInclude(a => a.TblAppPermissions)
                .Where(i => i.AppItemId == appItemId && i.App.TblAppPermissions.Any(p => p.UserId == userId))
                .FirstOrDefault();
        }
    }
}

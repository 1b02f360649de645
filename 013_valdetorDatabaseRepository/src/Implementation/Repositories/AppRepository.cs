using System;
using System.Collections.Generic;
using System.Linq;
using valdetor.DatabaseRepository.Models;
using valdetor.Api.Dto;

namespace valdetor.DatabaseRepository.Implementation.Repositories
{
    /// <summary>
    /// Repository for managing applications and their menu items
    /// </summary>
    public class AppRepository : RepositoryPermissioned<TblAction>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="AppRepository"/> class.
        /// </summary>
        /// <param name="context">The context.</param>
        /// <param name="permissions">The permissions.</param>
        /// <exception cref="System.ArgumentNullException">context</exception>
        public AppRepository(ValdetorContext context, PermissionProfile permissions)
            : base(context, permissions)
        {
            ArgumentNullException.ThrowIfNull(context, nameof(context));
        }

        /// <summary>
        /// Gets the app.
        /// </summary>
        /// <param name="tenantId">The tenant identifier.</param>
        /// <param name="appId">The application identifier.</param>
        /// <returns></returns>
        public TblApp GetApp(Guid tenantId, Guid appId)
        {
            return Context.TblApps.FirstOrDefault(p => p.TenantId == tenantId && p.AppId == appId);
        }

        /// <summary>
        /// Gets the ordered application items.
        /// </summary>
        /// <param name="appId">The application identifier.</param>
        /// <returns>Array of <see cref="TblAppItem" />.</returns>
        public TblAppItem[] GetOrderedAppItems(Guid appId)
        {
            // AsEnumerable ends the database query, so the ordering by ItemOrder runs in memory
            // after all items of the app are loaded; items with equal ItemOrder keep their loaded
            // order because OrderBy is stable.
            return Context.TblAppItems.Where(p => p.AppId == appId).AsEnumerable().OrderBy(p => p.ItemOrder).ToArray();
        }

        /// <summary>
        /// Gets the application item categories.
        /// </summary>
        /// <param name="appId">The application identifier.</param>
        /// <returns>Array of <see cref="TblAppItemCategory" />.</returns>
        public TblAppItemCategory[] GetAppItemCategories(Guid appId)
        {
            return Context.TblAppItemCategories.Where(p => p.AppId == appId).AsEnumerable().OrderBy(p => p.CategoryOrder).ToArray();
        }

        /// <summary>
        /// Loads the application menu.
        /// </summary>
        /// <param name="tenantId">The tenant identifier.</param>
        /// <param name="appId">The application identifier.</param>
        /// <returns></returns>
        public ApplicationMenu LoadAppMenu(Guid tenantId, Guid appId)
        {
            var tblApp = GetApp(tenantId, appId);

            // A null result means no app with this id exists under the given tenant.
            if (tblApp == null)
                return null;

            // The main category gets a fresh Guid on every call, so its id is never stable between
            // loads and no stored item refers to it.
            Guid mainCategoryId = Guid.NewGuid();
            var appItems = GetOrderedAppItems(appId);
            var appCategories = GetAppItemCategories(appId);

            // CategoryOrder 0 with the stable sort below keeps the main category ahead of any
            // stored category with order 0 or more; a stored category with a negative order still
            // sorts before it.
            var mainItemCategory = new AppItemCategory()
            {
                AppItemCategoryId = mainCategoryId,
                AppId = appId,
                Title = "~~Main~~",
                CategoryOrder = 0,
                DateCreated = DateTime.Now
            };
            var appItemCategoryList = new List<AppItemCategory>();

            // Copy the application items that do not have a category to the list
            var appItemList = appItems.Where(p => p.AppItemCategoryId == null);
            foreach (var tblAppItem in appItemList)
            {
                var appItem = CopyTblToAppItem(tblAppItem);
                mainItemCategory.AppItems.Add(appItem);
            }
            appItemCategoryList.Add(mainItemCategory);

            // Copy the Application Menu Category and their Application Items
            foreach (var tblAppCategory in appCategories)
            {
                var itemCategory = CopyTblToAppItemCategory(tblAppCategory);
                appItemCategoryList.Add(itemCategory);

                // Each category rescans the whole item array, so the cost grows with categories
                // times items; the items keep the ItemOrder sequence from the load.
                var tblAppItems = appItems.Where(p => p.AppItemCategoryId == tblAppCategory.AppItemCategoryId);

                foreach (var tblAppItem in tblAppItems)
                {
                    var appItem = CopyTblToAppItem(tblAppItem);
                    itemCategory.AppItems.Add(appItem);
                }
            }

            // The main category is always present, even with no uncategorised items, so the list
            // is never empty for an existing app.
            return new ApplicationMenu()
            {
                AppId = tblApp.AppId,
                AppItemCategoryList = appItemCategoryList.OrderBy(p => p.CategoryOrder).ToList()
            };
        }

        private static AppItem CopyTblToAppItem(TblAppItem tblAppItem)
        {
            return new AppItem()
            {
                AppItemId = tblAppItem.AppItemId,
                AppId = tblAppItem.AppId,
                Title = tblAppItem.Title,
                Description = tblAppItem.Description,
                ItemOrder = tblAppItem.ItemOrder,
                DateCreated = tblAppItem.DateCreated,
                EntityType = tblAppItem.EntityType,
                EntityId = tblAppItem.EntityId,
                ItemJson = tblAppItem.ItemJson
            };
        }

        private AppItemCategory CopyTblToAppItemCategory(TblAppItemCategory tblAppItemCategory)
        {
            return new AppItemCategory()
            {
                AppItemCategoryId = tblAppItemCategory.AppItemCategoryId,
                AppId = tblAppItemCategory.AppId,
                Title = tblAppItemCategory.Title,
                Description = tblAppItemCategory.Description,
                CategoryOrder = tblAppItemCategory.CategoryOrder,
                DateCreated = tblAppItemCategory.DateCreated
            };
        }

        /// <summary>
        /// Creates a trial app for the tenant with one empty menu category, and returns its id.
        /// </summary>
        public Guid CreateTrialMenu(Guid tenantId)
        {
            var app = new TblApp()
            {
                AppId = Guid.NewGuid(),
                TenantId = tenantId,
                Name = "Trial App",
                Description = "Trial app menu",
                DateCreated = DateTime.UtcNow,
                CreatedBy = Permissions?.ValdetorUserId
            };
            Context.TblApps.Add(app);
            Context.TblAppItemCategories.Add(new TblAppItemCategory()
            {
                AppItemCategoryId = Guid.NewGuid(),
                AppId = app.AppId,
                Title = "Trial",
                CategoryOrder = 1,
                DateCreated = DateTime.UtcNow
            });
            Context.SaveChanges();
            return app.AppId;
        }
    }
}

/*
 * A Blazor component that lets a user manage an app's categories and items: it lists them,
 * reorders them, moves items between categories and the top level, and marks them deleted. On
 * first render it copies the non-deleted categories and items of the inherited ValdetorApp into
 * local lists. Later edits change those objects' Order, CategoryId and IsDeleted fields. The
 * getters re-filter and re-sort by Order on every call, so the shown order always follows the
 * Order values rather than list position. Dialog flags and CurrentCategory/CurrentItem are shared
 * state: the open methods set them and the close methods clear them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using valdetor.DatabaseRepository.Implementation.Repositories;

namespace valdetor.Studio.Shared.Pages.ValdetorApps.Components
{
    public partial class AppCategoriesComponent : BaseAppComponent
    {
        public List<AppCategoryDTO> AppCategories { get; private set; } = new List<AppCategoryDTO>();
        public AppCategoryDTO CurrentCategory { get; private set; }
        public bool ShowDeleteCategoryConfirmationDialog { get; private set; }

        public List<AppItemDTO> AppItems { get; private set; } = new List<AppItemDTO>();
        public AppItemDTO CurrentItem { get; private set; }
        public bool ShowDeleteItemConfirmationDialog { get; private set; }


        public bool NewItemDialogVisible { get; private set; }
        public bool NewCategoryDialogVisible { get; private set; }

        public bool Loaded { get; private set; }
        public Guid? CurrentElementId { get; private set; }


        /// <summary>
        /// Loading runs only after the first render, so the component first draws with Loaded
        /// false, and later renders never reload over local edits.
        /// </summary>
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (firstRender)
            {
                await LoadData();
            }
        }

        /// <summary>
        /// Renders twice: once with Loaded false, and again after the lists are filled.
        /// Task.Delay(1) yields so each render can happen before the code continues.
        /// </summary>
        private async Task LoadData()
        {
            Loaded = false;

            await Task.Delay(1);
            await InvokeAsync(StateHasChanged);

            // With no app set, the lists stay empty, but Loaded still becomes true.
            if (ValdetorApp != null)
            {
                var categories = new List<AppCategoryDTO>();
                categories.AddRange(ValdetorApp.Categories.Where(x => !x.IsDeleted).OrderBy(x => x.Order));
                AppCategories = categories;

                var appItems = new List<AppItemDTO>();
                appItems.AddRange(ValdetorApp.AppItems.Where(x => !x.IsDeleted));
                AppItems = appItems;
            }

            Loaded = true;

            await Task.Delay(1);
            await InvokeAsync(StateHasChanged);
        }

        /// <summary>
        /// Returns a fresh sorted list, so reordering or removing entries in the result never
        /// changes the order of AppCategories itself; only the Order values written back matter.
        /// </summary>
        private List<AppCategoryDTO> GetCategories()
        {
            var categories = new List<AppCategoryDTO>();

            categories.AddRange(AppCategories.Where(x => !x.IsDeleted).OrderBy(x => x.Order));

            return categories;
        }

        private List<AppItemDTO> GetCategoryItems(AppCategoryDTO category)
        {
            // Items match by category id, not by reference. The result is a materialised copy, so
            // callers may change CategoryId while looping over it.
            IEnumerable<AppItemDTO> items = AppItems.Where(x => x.CategoryId == category.CategoryId && !x.IsDeleted);

            if (items.Any())
            {
                items = items.OrderBy(x => x.Order);
            }

            return items.ToList();
        }

        private void OpenCategoryDialog()
        {
            NewCategoryDialogVisible = true;
            StateHasChanged();
        }

        private async Task OpenEditCategoryDialog(AppCategoryDTO category)
        {
            CurrentCategory = category;
            NewCategoryDialogVisible = true;

            await InvokeAsync(StateHasChanged);
        }

        private async Task OpenEditItemDialog(AppItemDTO item)
        {
            if (item == null)
            {
                return;
            }

            CurrentItem = item;
            NewItemDialogVisible = true;

            await InvokeAsync(StateHasChanged);
        }

        /// <summary>
        /// The new category is appended to the local list, and the app's category collection is set
        /// to that list. Its place in the display still depends on its Order value.
        /// </summary>
        private void HandleNewCategoryAdded(AppCategoryDTO category)
        {
            AppCategories.Add(category);
            ValdetorApp.Categories = AppCategories;

            CloseCategoryDialog();
        }

        /// <summary>
        /// Makes no list change here; it only closes the dialog and clears CurrentCategory.
        /// </summary>
        private void HandleEditCategoryAdded(AppCategoryDTO category)
        {
            CloseCategoryDialog();
        }

        /// <summary>
        /// Clearing CurrentCategory means a later OpenCategoryDialog does not start with the
        /// previously edited category.
        /// </summary>
        private void CloseCategoryDialog()
        {
            CurrentCategory = null;
            NewCategoryDialogVisible = false;

            StateHasChanged();
        }

        private int GetItemsCount(AppCategoryDTO category)
        {
            if (category == null)
            {
                return 0;
            }

            return GetCategoryItems(category).Count;
        }

        /// <summary>
        /// Gives a 1-based position among visible categories; a category not in that list yields 0,
        /// because IndexOf returns -1.
        /// </summary>
        private int GetIndexOrder(AppCategoryDTO category)
        {
            return GetCategories().IndexOf(category) + 1;
        }

        private List<AppItemDTO> GetTopLevelItems()
        {
            IEnumerable<AppItemDTO> items = AppItems.Where(x => x.CategoryId == null && !x.IsDeleted);

            if (items.Any())
            {
                return items.OrderBy(x => x.Order).ToList();
            }

            return new List<AppItemDTO>();
        }

        /// <summary>
        /// Returns 1 when item is null. An item not in the category gives 0, as with GetIndexOrder.
        /// </summary>
        private int GetItemIndexOrder(AppItemDTO item, AppCategoryDTO category)
        {
            List<AppItemDTO> categoryItems = GetCategoryItems(category);

            if (categoryItems != null && item != null)
            {
                return categoryItems.IndexOf(item) + 1;
            }

            return 1;
        }

        /// <summary>
        /// Only the Dashboard and Action values map to an entity type; any other byte gives null.
        /// </summary>
        private EntityType? GetEntityType(byte entityType)
        {
            switch ((EntityType)entityType)
            {
                case EntityType.Dashboard:
                    return EntityType.Dashboard;

                case EntityType.Action:
                    return EntityType.Action;

                default:
                    return null;
            }
        }

        private int GetTopLevelItemsIndexOrder(AppItemDTO item)
        {
            List<AppItemDTO> items = GetTopLevelItems();

            if (items != null && item != null)
            {
                return items.IndexOf(item) + 1;
            }

            return 1;
        }

        private async Task MoveTopLevelItemUp(AppItemDTO item)
        {
            await MoveTopLevelItem(item, -1);
        }
        private async Task MoveTopLevelItemDown(AppItemDTO item)
        {
            await MoveTopLevelItem(item, 1);
        }

        /// <summary>
        /// Swaps the item with its neighbour, then renumbers all visible top-level items 0..n-1.
        /// Example: A(0), B(1), C(2), moving C up: index 2 becomes 1, the list is A, C, B, and the
        /// orders become A 0, C 1, B 2. Moves past either end, unknown items and lists under two
        /// entries are ignored. Renumbering also removes gaps or duplicate Order values.
        /// </summary>
        private async Task MoveTopLevelItem(AppItemDTO item, int direction)
        {
            List<AppItemDTO> items = GetTopLevelItems();

            if (items == null || item == null || items.Count < 2)
            {
                return;
            }

            int index = items.IndexOf(item);

            if (index < 0)
            {
                return;
            }

            int newIndex = index + direction;

            if (newIndex < 0 || newIndex >= items.Count)
            {
                return;
            }

            items.RemoveAt(index);
            items.Insert(newIndex, item);

            // Only non-deleted top-level items are renumbered; deleted ones keep their old Order.
            for (int i = 0; i < items.Count; i++)
            {
                items[i].Order = i;
            }

            await SaveChanges();
        }


        private async Task MoveCategoryUp(AppCategoryDTO category)
        {
            await MoveCategory(category, -1);
        }
        private async Task MoveCategoryDown(AppCategoryDTO category)
        {
            await MoveCategory(category, 1);
        }

        /// <summary>
        /// Same remove, insert and renumber steps as MoveTopLevelItem, applied to the visible
        /// categories.
        /// </summary>
        private async Task MoveCategory(AppCategoryDTO category, int direction)
        {
            List<AppCategoryDTO> items = GetCategories();

            if (items == null || category == null || items.Count < 2)
            {
                return;
            }

            int index = items.IndexOf(category);

            if (index < 0)
            {
                return;
            }

            int newIndex = index + direction;

            if (newIndex < 0 || newIndex >= items.Count)
            {
                return;
            }

            items.RemoveAt(index);
            items.Insert(newIndex, category);

            for (int i = 0; i < items.Count; i++)
            {
                items[i].Order = i;
            }

            await SaveChanges();
        }

        private async Task MoveCategoryItemUp(AppItemDTO item, AppCategoryDTO category)
        {
            await MoveCategoryItem(item, category, -1);
        }
        private async Task MoveCategoryItemDown(AppItemDTO item, AppCategoryDTO category)
        {
            await MoveCategoryItem(item, category, 1);
        }

        /// <summary>
        /// Reorders only the items of the given category; the other categories' Order values are
        /// left alone.
        /// </summary>
        private async Task MoveCategoryItem(AppItemDTO item, AppCategoryDTO category, int direction)
        {
            List<AppItemDTO> items = GetCategoryItems(category);

            if (items == null || category == null || item == null || items.Count < 2)
            {
                return;
            }

            int index = items.IndexOf(item);

            if (index < 0)
            {
                return;
            }

            int newIndex = index + direction;

            if (newIndex < 0 || newIndex >= items.Count)
            {
                return;
            }

            items.RemoveAt(index);
            items.Insert(newIndex, item);

            for (int i = 0; i < items.Count; i++)
            {
                items[i].Order = i;
            }

            await SaveChanges();
        }

        /// <summary>
        /// Only yields and requests a re-render; the changes stay on the in-memory objects.
        /// </summary>
        private async Task SaveChanges()
        {
            await Task.Delay(1);
            await InvokeAsync(StateHasChanged);
        }

        private async Task OpenRemoveItemDialog(AppItemDTO item)
        {
            CurrentItem = item;
            ShowDeleteItemConfirmationDialog = true;

            await Task.Delay(1);
            await InvokeAsync(StateHasChanged);
        }
        private async Task OpenRemoveCategoryDialog(AppCategoryDTO item)
        {
            CurrentCategory = item;
            ShowDeleteCategoryConfirmationDialog = true;

            await Task.Delay(1);
            await InvokeAsync(StateHasChanged);
        }

        /// <summary>
        /// Deletion only sets IsDeleted; the item stays in AppItems but is filtered out by every
        /// getter.
        /// </summary>
        private async Task HandleRemoveItem()
        {
            if (CurrentItem != null)
            {
                CurrentItem.IsDeleted = true;
            }

            await CloseRemoveItemDialog();
        }

        private async Task CloseRemoveItemDialog()
        {
            CurrentItem = null;
            ShowDeleteItemConfirmationDialog = false;

            await Task.Delay(1);
            await InvokeAsync(StateHasChanged);
        }

        /// <summary>
        /// The category is always marked deleted. With includeItems, its items are marked deleted
        /// too. Otherwise each item is moved to the end of the top level, keeping its relative
        /// order.
        /// </summary>
        private async Task HandleRemoveCategory(bool includeItems = false)
        {
            if (CurrentCategory != null)
            {
                CurrentCategory.IsDeleted = true;

                if (includeItems)
                {
                    var categoryItems = GetCategoryItems(CurrentCategory);
                    if (categoryItems != null)
                    {
                        foreach (var item in categoryItems)
                        {
                            item.IsDeleted = true;
                        }
                    }
                }
                else
                {
                    // Each MoveItemToTopLevel call re-reads the top level, so orders keep
                    // increasing. Example: with top-level orders 0, 1 and 2, the two moved items
                    // get 3 and 4.
                    foreach (var item in GetCategoryItems(CurrentCategory))
                    {
                        await MoveItemToTopLevel(item);
                    }
                }
            }


            await CloseRemoveCategoryDialog();
        }

        private async Task CloseRemoveCategoryDialog()
        {
            CurrentCategory = null;
            ShowDeleteCategoryConfirmationDialog = false;

            await Task.Delay(1);
            await InvokeAsync(StateHasChanged);
        }

        /// <summary>
        /// Appends the item after the category's highest Order (the last entry, since the list is
        /// sorted), or uses 1 when the category is empty. Example: orders 0, 1, 2 give the item 3.
        /// </summary>
        private async Task MoveItemToCategory(AppItemDTO item, AppCategoryDTO category)
        {
            if (category != null && item != null)
            {
                List<AppItemDTO> categoryItems = GetCategoryItems(category);
                decimal order = 1;

                if (categoryItems.Any())
                {
                    order = categoryItems.Last().Order + 1;
                }

                item.Order = order;
                item.CategoryId = category.CategoryId;

                await SaveChanges();
            }
        }

        /// <summary>
        /// Same appending rule as MoveItemToCategory, applied to items with no category. Setting
        /// CategoryId to null is what makes GetTopLevelItems include the item.
        /// </summary>
        private async Task MoveItemToTopLevel(AppItemDTO item)
        {
            if (item != null)
            {
                List<AppItemDTO> categoryItems = GetTopLevelItems();
                decimal order = 1;

                if (categoryItems.Any())
                {
                    order = categoryItems.Last().Order + 1;
                }

                item.Order = order;
                item.CategoryId = null;

                await SaveChanges();
            }
        }
    }
}

/*
 * Hosts AppEditorComponent in a large dialog, both for creating a new app and for editing an
 * existing one. After the first render it builds an AppDTO. If AppId is given and the app is
 * found, the DTO is filled from the record and EditMode is set; otherwise it stays empty in create
 * mode. Ready switches the dialog from a loading indicator to the editor, which receives the same
 * CurrentApp instance. When the editor saves, HandleSaveApp either updates the app, its categories
 * and its items, or creates a new app with its categories. It then raises OnUpdate, and failures
 * are reported through MessageService.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;
using valdetor.DatabaseRepository;
using valdetor.DatabaseRepository.Models;
using valdetor.Studio.Shared.Resources;
using valdetor.Super.Components.Dialog;
using valdetor.Super.Components.Status;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace valdetor.Studio.Shared.Pages.ValdetorApps
{
    /// <summary>
    /// Dialog for creating/editing an app.
    /// </summary>
    public class ValdetorAppEditor : ComponentBase
    {
        /// <summary>
        /// Supplies the current tenant id when a new app is created.
        /// </summary>
        [CascadingParameter]
        public required ValdetorApplicationState ApplicationState { get; set; }

        [Inject]
        public required IStringLocalizer<valdetor.Studio.Shared.Resources.SharedResources> L { get; set; }

        #region Parameters

        /// <summary>
        /// Id of the valdetorApp that is to be edited.
        /// </summary>
        [Parameter]
        public Guid? AppId { get; set; }

        /// <summary>
        /// Event that should be called when the dialog has been closed.
        /// </summary>
        [Parameter]
        public EventCallback OnClose { get; set; }

        /// <summary>
        /// Event that should be called when the valdetorApp is updated.
        /// </summary>
        [Parameter]
        public EventCallback OnUpdate { get; set; }

        #endregion

        #region Injected Services

        [Inject]
        public required ValdetorDbService DbService { get; set; }

        [Inject]
        public required valdetor.Shared.Services.MessageService MessageService { get; set; }

        #endregion

        #region Fields

        /// <summary>
        /// Are we editing an valdetorApp that already exists? Or creating a new one?
        /// </summary>
        public bool EditMode { get; private set; }

        /// <summary>
        /// The valdetorApp being editted.
        /// </summary>
        public AppDTO? CurrentApp { get; private set; }


        /// <summary>
        /// gets a reference to the editor component
        /// </summary>
        public AppEditorComponent? AppEditorComponentRef { get; set; }

        /// <summary>
        /// Stays false if the first-render load throws, so the loading indicator remains in that
        /// case.
        /// </summary>
        public bool Ready { get; private set; } = false;
        #endregion

        #region Initialisation

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (firstRender)
            {
                try
                {
                    // Created before the lookup, so both create mode and an AppId with no matching
                    // app start from an empty DTO.
                    CurrentApp = new AppDTO();

                    if (AppId.HasValue)
                    {
                        var app = await DbService.Database.MindizeApps.GetAppWithMenuByIdAsync(AppId.Value);

                        // If no app is found, EditMode stays false, and a later save creates a new
                        // app instead of updating one.
                        if (app is not null)
                        {
                            CurrentApp.ConvertToDTO(app);
                            EditMode = true;
                        }
                    }

                    Ready = true;
                    // Yields once, then asks for a render through InvokeAsync, which runs
                    // StateHasChanged on the renderer's dispatcher.
                    await Task.Delay(1);
                    await InvokeAsync(StateHasChanged);
                }
                catch (Exception ex)
                {
                    MessageService.ShowError("Unable to get app.", ex);
                }

            }
        }


        #endregion

        #region Callbacks

        /// <summary>
        /// Called when the app has been deleted from the editor.
        /// </summary>
        private async Task HandleDeleteApp(AppDTO appDto)
        {
            try
            {

                // No database work happens here. Only OnUpdate is raised, and an exception from
                // the parent's handler is reported as a removal failure.
                await OnUpdate.InvokeAsync();
            }
            catch (Exception ex)
            {
                MessageService.ShowError("Unable to remove app.", ex);
            }

        }

        /// <summary>
        /// Called when the user clicks the save button.
        /// </summary>
        private async Task HandleSaveApp(AppDTO valdetorApp)
        {
            try
            {
                // The reference is set by the reference capture in RenderContainerContent, so
                // saving needs the editor to have rendered.
                if (AppEditorComponentRef is null)
                {
                    MessageService.ShowInformation("Editor is null.");
                    return;
                }

                // Checks CurrentApp, not the valdetorApp argument. The two are assumed to be the
                // same object, because CurrentApp is what gets passed to the editor.
                if (string.IsNullOrWhiteSpace(CurrentApp?.Title))
                {
                    MessageService.ShowInformation("A name for this app is required.");
                    return;
                }



                // In edit mode the app row, its categories and its existing items are updated in
                // the order written below.
                if (EditMode == true)
                {
                    DbService.Database.MindizeApps.UpdateApp(valdetorApp.AppId, valdetorApp.Title, valdetorApp.Description);

                    // Maps each category id from the DTO to the database row created for it during
                    // this save. Items that point at a just-added category can then be given its
                    // real id.
                    var newCategories = new Dictionary<Guid, TblAppItemCategory>();

                    // Update Categories
                    if (valdetorApp.Categories != null)
                    {
                        foreach (var category in valdetorApp.Categories)
                        {
                            // A null TblAppCategory means the category has no database row yet. It
                            // is inserted unless marked deleted, so a category both added and
                            // deleted before saving is never written.
                            if (category.TblAppCategory is null)
                            {
                                if (!category.IsDeleted)
                                {
                                    var newCat = await DbService.Database.MindizeApps.AddAppCategoryAsync(valdetorApp.AppId, category.Title, category.Description, category.Order);
                                    // TryAdd keeps the first entry if two new categories share a
                                    // CategoryId.
                                    newCategories.TryAdd(category.CategoryId, newCat);
                                }
                            }
                            else
                            {
                                // Categories that already have a row are either deleted or updated
                                // in place.
                                if (category.IsDeleted)
                                {
                                    await DbService.Database.MindizeApps.DeleteCategoryAsync(category.CategoryId);
                                }
                                else
                                {
                                    DbService.Database.MindizeApps.UpdateAppCategory(category.CategoryId, category.Title, category.Description, category.Order);
                                }
                            }
                        }
                    }

                    // update Items
                    if (valdetorApp.AppItems != null)
                    {
                        foreach (var item in valdetorApp.AppItems)
                        {
                            // Only items backed by a database row are deleted or updated here.
                            // Items without a row are not inserted.
                            if (item.TblAppItem != null)
                            {
                                if (item.IsDeleted)
                                {
                                    await DbService.Database.MindizeApps.DeleteAppItemAsync(item.ItemId);
                                }
                                else
                                {
                                    // Example: an item whose CategoryId is the DTO id of a
                                    // category added above gets that new row's AppItemCategoryId.
                                    // An item pointing at an existing category keeps its id, and a
                                    // null CategoryId stays null.
                                    Guid? newCatId = item.CategoryId;
                                    if (item.CategoryId != null)
                                    {
                                        if (newCategories.ContainsKey(item.CategoryId.Value))
                                        {
                                            if (newCategories.TryGetValue(item.CategoryId.Value, out TblAppItemCategory? cat))
                                            {
                                                if (cat is not null)
                                                {
                                                    newCatId = cat.AppItemCategoryId;
                                                }
                                            }
                                        }
                                    }
                                    DbService.Database.MindizeApps.UpdateAppItem(item.ItemId, newCatId, item.Title, item.Description, item.Order);
                                }
                            }
                        }
                    }
                }
                else
                {
                    // In create mode only the app and its categories are written. Items in the DTO
                    // are not saved, and categories marked deleted are skipped.
                    var tenantId = ApplicationState.GetCurrentTenantId();
                    // The returned record's AppId is the parent id for the categories inserted
                    // below.
                    var tblValdetorApp = DbService.Database.MindizeApps.AddApp(tenantId, valdetorApp.Title, valdetorApp.Description);

                    // This check runs after valdetorApp has already been dereferenced, so it cannot
                    // catch a null argument there.
                    ArgumentNullException.ThrowIfNull(valdetorApp, nameof(valdetorApp));

                    // Update Categories
                    if (valdetorApp.Categories != null)
                    {
                        foreach (var category in valdetorApp.Categories)
                        {
                            if (!category.IsDeleted)
                            {
                                // Categories are inserted in DTO order, each carrying its own
                                // Order value.
                                await DbService.Database.MindizeApps.AddAppCategoryAsync(tblValdetorApp.AppId, category.Title, category.Description, category.Order);
                            }
                        }
                    }
                }

                // Reached only when every write in the chosen branch has succeeded.
                await OnUpdate.InvokeAsync();
            }
            catch (valdetor.AutomatedActions.Models.DuplicateActionNameException)
            {
                // This exception is shown as a non-unique app name, and the dialog is left open
                // with the editor's current state.
                MessageService.ShowInformation("App name must be unique.");
                return;
            }
            catch (Exception ex)
            {
                // Any other failure closes the dialog first and then shows the error.
                await OnClose.InvokeAsync();
                MessageService.ShowError("Unable to save app.", ex);
            }
        }


        #endregion

        #region Rendering

        /// <summary>
        /// The built-in close button is hidden, so closing happens through the editor's OnClose or
        /// the dialog's OnCloseDialog. Both forward to this component's OnClose.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<SuperDialog>(0);
            builder.AddComponentParameter(1, "HideCloseButton", true);
            builder.AddComponentParameter(2, "IsDialogShown", true);
            builder.AddComponentParameter(3, "ContainerMode", true);
            builder.AddComponentParameter(4, "Width", "90%");
            builder.AddComponentParameter(5, "Height", "90%");
            builder.AddComponentParameter(6, "OnCloseDialog", EventCallback.Factory.Create(this, async () => await OnClose.InvokeAsync()));
            builder.AddAttribute(7, "ContainerContent", (RenderFragment)RenderContainerContent);
            builder.CloseComponent();
        }

        private void RenderContainerContent(RenderTreeBuilder builder)
        {
            builder.OpenElement(8, "div");
            builder.AddAttribute(9, "class", "tw-w-full tw-h-full tw-overflow-hidden tw-rounded-lg");

            // Shows the loading indicator until the first-render load has set Ready.
            if (!Ready)
            {
                builder.OpenElement(10, "div");
                builder.AddAttribute(11, "class", "tw-w-full tw-h-full tw-flex tw-items-center tw-justify-center");
                builder.OpenComponent<SuperLoadingComponent>(12);
                builder.AddComponentParameter(13, "Text", L["Status.Loading"].Value);
                builder.CloseComponent();
                builder.CloseElement();
            }
            else
            {
                builder.OpenComponent<AppEditorComponent>(14);
                builder.AddComponentParameter(15, "OnClose", EventCallback.Factory.Create(this, async () => await OnClose.InvokeAsync()));
                builder.AddComponentParameter(16, "OnSave", EventCallback.Factory.Create<AppDTO>(this, HandleSaveApp));
                builder.AddComponentParameter(17, "OnDelete", EventCallback.Factory.Create<AppDTO>(this, HandleDeleteApp));
                // EditMode tells the editor whether it is creating or editing, and CurrentApp is
                // the instance that HandleSaveApp later validates.
                builder.AddComponentParameter(18, "EditMode", EditMode);
                builder.AddComponentParameter(19, "ValdetorApp", CurrentApp);
                // Stores the rendered editor instance; HandleSaveApp refuses to save while this is
                // still null.
                builder.AddComponentReferenceCapture(20, component => AppEditorComponentRef = (AppEditorComponent)component);
                builder.CloseComponent();
            }

            builder.CloseElement();
        }

        #endregion
    }
}

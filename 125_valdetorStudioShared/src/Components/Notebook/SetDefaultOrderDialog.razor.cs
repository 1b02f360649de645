/*
 * A Blazor dialog that lets a user pick which notebook templates are auto-added for one tenant,
 * and in what order. On init it subscribes to SortableJSEvent on the session bus, then loads two
 * lists from the database: the tenant's auto-added templates and the "Templates" category entries
 * whose order is 0. Drag events, add and remove change only these in-memory lists and renumber
 * NewSortOrder from 1. Nothing is written until SaveChanges stores each listed template's order
 * and resets dropped ones to 0. After a render that shows the list, the drag service is attached
 * to the "sortable-list" element. DisposeAsync drops the bus subscriptions.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;
using valdetor.Api.Dto;
using valdetor.ComponentBus;
using valdetor.DatabaseRepository;
using valdetor.Studio.Shared.Resources;
using valdetor.Shared.Services;
using valdetor.Shared.Services.Sortable;
using valdetor.Super.Components.Button;
using valdetor.Super.Components.Dialog;
using valdetor.Super.Components.Status;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace valdetor.Studio.Shared.Components.Notebook
{
    /// <summary>
    /// Dialog for managing the default order and auto-add status of notebook templates
    /// </summary>
    public class SetDefaultOrderDialog : ComponentBase, IAsyncDisposable
    {
        /// <summary>
        /// Injected services: L supplies every visible string through localization keys, DbService
        /// is read on load, remove and save, and ReorderService and SessionBus carry drag
        /// reordering from the browser back into HandleReorder.
        /// </summary>
        [Inject] public required IStringLocalizer<SharedResources> L { get; set; }
        [Inject] public required ILogger<SetDefaultOrderDialog> Log { get; set; }
        [Inject] public required ValdetorDbService DbService { get; set; }
        [Inject] public required MessageService MessageService { get; set; }
        [Inject] public required IJSRuntime JSRuntime { get; set; }
        [Inject] public required DragReorderService ReorderService { get; set; }
        [Inject] public required ISessionBus SessionBus { get; set; }

        /// <summary>
        /// OnClose is raised by CloseDialog, and OnSaved only after a successful save; TenantId
        /// scopes which templates count as auto-added.
        /// </summary>
        [Parameter] public required EventCallback OnClose { get; set; }
        [Parameter] public required EventCallback OnSaved { get; set; }
        [Parameter] public required Guid TenantId { get; set; }

        /// <summary>
        /// Edited auto-add list in display order; its position order, not the stored values,
        /// decides what SaveChanges writes.
        /// </summary>
        private List<AutoAddTemplateItem> AutoAddTemplates { get; set; } = new();
        /// <summary>
        /// Templates offered in the add dropdown; kept sorted by name and free of duplicates of
        /// listed items by AddTemplate and RemoveTemplate.
        /// </summary>
        private List<ValdetorGlobalTemplateInfo> AvailableTemplates { get; set; } = new();
        private bool IsLoading { get; set; } = true;
        private bool IsSaving { get; set; }
        /// <summary>
        /// Set by every edit and cleared only by a successful save; it enables the Save button and
        /// shows the warning banner.
        /// </summary>
        private bool HasUnsavedChanges { get; set; }
        private bool ShowAddTemplateDropdown { get; set; }
        /// <summary>
        /// Holds the selected option's value, a template Guid as a string, or null or empty for the
        /// placeholder.
        /// </summary>
        private string? SelectedTemplateToAdd { get; set; }
        /// <summary>
        /// Ids returned by SessionBus.Subscribe, kept so DisposeAsync can unsubscribe them.
        /// </summary>
        private List<Guid>? SubscriptionIds { get; set; }
        /// <summary>
        /// True once the drag service has been attached, so later renders don't attach it again.
        /// </summary>
        private bool _sortableInitialized = false;

        /// <summary>
        /// Subscribes before loading so drag events can reach HandleReorder as soon as the list is
        /// on screen.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            // Subscribe to drag reorder events
            if (SessionBus != null)
            {
                // The lambda forwards every SortableJSEvent on the bus; HandleReorder ignores
                // events whose id is not in this list.
                SubscriptionIds = new List<Guid>
                {
                    SessionBus.Subscribe<SortableJSEvent>(async (args) => await HandleReorder(args))
                };
            }

            // Loads both lists; the first render that shows items then triggers sortable setup in
            // OnAfterRenderAsync.
            await LoadTemplates();
        }

        /// <summary>
        /// Runs after every render, not just the first, because the sortable container only exists
        /// once loading has finished and at least one template is listed.
        /// </summary>
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            // These checks mirror RenderBody: the element with id "sortable-list" is rendered only
            // when not loading and the list is non-empty. If the list starts empty, setup waits
            // until a template is added.
            if (!IsLoading && AutoAddTemplates.Count > 0 && !_sortableInitialized)
            {
                // The flag is set before the await so renders that happen during the call don't
                // start a second Create; a failure clears it so the next render retries.
                try
                {
                    // Mark as initialized first to prevent re-trying immediately if it fails
                    _sortableInitialized = true;
                    // The id must match the one given to the list container in RenderBody.
                    await ReorderService.Create("sortable-list");
                }
                catch (Exception ex)
                {
                    // Logged only; the dialog stays usable without drag reordering.
                    Log?.LogError(ex, "Failed to initialize drag reorder service");
                    // Reset flag on error so we can try again later
                    _sortableInitialized = false;
                }
            }
        }

        /// <summary>
        /// Fills both lists from the database. On success or failure it always ends with IsLoading
        /// false, so the body leaves the spinner state either way.
        /// </summary>
        private async Task LoadTemplates()
        {
            try
            {
                // Switches RenderBody to the loading spinner while the queries run.
                IsLoading = true;
                StateHasChanged();

                // Load auto-addable templates (sort order > 0) for this tenant
                var autoAddTemplates = DbService.Database.NotebookTemplates.GetAutoAddedTemplates(TenantId);
                // Both OriginalSortOrder and NewSortOrder start at the stored value, and rows keep
                // the order the repository returns. Renumbering happens only on the first edit, so
                // stored orders 2, 5, 9 show as 2, 5, 9 until a change makes them 1, 2, 3.
                AutoAddTemplates = autoAddTemplates.Select(t => new AutoAddTemplateItem
                {
                    NotebookTemplateId = t.NotebookTemplateId,
                    Name = t.Name ?? "Unnamed Template",
                    OriginalSortOrder = t.AutoAddedDefaultSortOrder,
                    NewSortOrder = t.AutoAddedDefaultSortOrder,
                    ThumbnailUrl = GetImageUrl(t.NotebookTemplateId),
                    Description = t.Description ?? string.Empty
                }).ToList();

                // Load available templates from Templates category (sort order = 0)
                var allTemplates = DbService.Database.NotebookTemplates.GetTemplatesByCategory("Templates");
                // Only category templates with order 0 are offered, sorted by name; the same
                // ordering is restored in RemoveTemplate.
                AvailableTemplates = allTemplates
                    .Where(t => t.AutoAddedDefaultSortOrder == 0)
                    .OrderBy(t => t.Name)
                    .ToList();

                // Clearing the flag and rendering shows the lists and lets OnAfterRenderAsync
                // attach the drag service.
                IsLoading = false;
                StateHasChanged();
            }
            catch (Exception ex)
            {
                // On failure the lists keep whatever was assigned before the exception, which on
                // first load means empty lists and the empty state.
                Log?.LogError(ex, "Failed to load templates for default order dialog");
                MessageService?.ShowError("Failed to load templates. Please try again.");
                IsLoading = false;
                StateHasChanged();
            }
        }

        /// <summary>
        /// Bus callbacks can arrive outside the renderer's context. InvokeAsync runs the update on
        /// the component's dispatcher, which StateHasChanged requires.
        /// </summary>
        private async Task HandleReorder(SortableJSEvent args)
        {
            await InvokeAsync(() =>
            {
                try
                {
                    // Find the item that was moved
                    var movedItem = AutoAddTemplates.FirstOrDefault(x => x.NotebookTemplateId.ToString() == args.DataId);
                    // Events for ids not in this list change nothing.
                    if (movedItem == null) return;

                    // Find old index
                    int oldIndex = AutoAddTemplates.IndexOf(movedItem);
                    // NewIndex is the dropped position in the list after the move and is used
                    // directly as an insert index.
                    int newIndex = args.NewIndex;

                    // Validate indices
                    if (oldIndex >= 0 && oldIndex < AutoAddTemplates.Count &&
                        newIndex >= 0 && newIndex < AutoAddTemplates.Count &&
                        oldIndex != newIndex)
                    {
                        // Remove and re-insert at new position
                        AutoAddTemplates.RemoveAt(oldIndex);
                        // The insert happens after RemoveAt, so the index counts the shortened
                        // list. Moving A from 0 to 2 in A,B,C,D gives B,C,D and then B,C,A,D.
                        // Because newIndex must be below the original Count, it never exceeds the
                        // shortened count, so Insert stays in range.
                        AutoAddTemplates.Insert(newIndex, movedItem);

                        // Recalculate sort orders
                        RecalculateSortOrders();
                        // Marks the edit so Save becomes enabled and the banner appears.
                        HasUnsavedChanges = true;
                        StateHasChanged();
                    }
                }
                catch (Exception ex)
                {
                    // The raw event values are logged so a mismatched id or index can be traced;
                    // the list is left unchanged.
                    Log?.LogError(ex, "Error updating sort order: DataId={DataId}, NewIndex={NewIndex}", args.DataId, args.NewIndex);
                }
            });
        }

        /// <summary>
        /// Renumbers by position starting at 1, so three items become 1, 2, 3. This keeps orders
        /// contiguous and never 0, because SaveChanges treats 0 as not auto-added.
        /// </summary>
        private void RecalculateSortOrders()
        {
            for (int i = 0; i < AutoAddTemplates.Count; i++)
            {
                AutoAddTemplates[i].NewSortOrder = i + 1;
            }
        }

        /// <summary>
        /// Removal changes only memory. The database row keeps its stored order until SaveChanges
        /// finds the id missing from the list and sets it to 0.
        /// </summary>
        private void RemoveTemplate(AutoAddTemplateItem item)
        {
            // Remove from auto-add list
            AutoAddTemplates.Remove(item);

            // Recalculate sort orders
            RecalculateSortOrders();
            // Later items move up one place, so removing the first of 1, 2, 3 leaves 1, 2.
            HasUnsavedChanges = true;

            // Add back to available templates
            var availableTemplate = DbService.Database.NotebookTemplates.GetTemplatesByCategory("Templates")
                .FirstOrDefault(t => t.NotebookTemplateId == item.NotebookTemplateId);

            // The template is offered again only if the database still lists it in the category
            // and it isn't already offered, which prevents duplicate dropdown options.
            if (availableTemplate != null && !AvailableTemplates.Any(t => t.NotebookTemplateId == item.NotebookTemplateId))
            {
                AvailableTemplates.Add(availableTemplate);
                // Re-sorting by name keeps the dropdown in the same order as after load.
                AvailableTemplates = AvailableTemplates.OrderBy(t => t.Name).ToList();
            }

            StateHasChanged();
        }

        private void ShowAddTemplate()
        {
            // Both the add button and the dropdown's Cancel call this toggle, and the selection is
            // cleared either way so the dropdown reopens on the placeholder.
            ShowAddTemplateDropdown = !ShowAddTemplateDropdown;
            SelectedTemplateToAdd = null;
            StateHasChanged();
        }

        private void AddTemplate()
        {
            // The placeholder option has an empty value, so choosing it, or any non-Guid value,
            // makes this method do nothing.
            if (!string.IsNullOrEmpty(SelectedTemplateToAdd) &&
                Guid.TryParse(SelectedTemplateToAdd, out var templateId))
            {
                // The id is looked up in the offered list, so only templates shown in the dropdown
                // can be added.
                var templateToAdd = AvailableTemplates.FirstOrDefault(t => t.NotebookTemplateId == templateId);
                // The new item is appended and gets the next position after renumbering; with
                // three listed it gets 4. An OriginalSortOrder of 0 records that it was not
                // auto-added when loaded.
                if (templateToAdd != null)
                {
                    // Add to auto-add list with next sort order
                    AutoAddTemplates.Add(new AutoAddTemplateItem
                    {
                        NotebookTemplateId = templateToAdd.NotebookTemplateId,
                        Name = templateToAdd.Name ?? "Unnamed Template",
                        OriginalSortOrder = 0,
                        NewSortOrder = 0, // Will be recalculated
                        ThumbnailUrl = GetImageUrl(templateToAdd.NotebookTemplateId),
                        Description = templateToAdd.Description ?? string.Empty
                    });

                    // Remove from available list
                    AvailableTemplates.Remove(templateToAdd);

                    // Recalculate sort orders
                    RecalculateSortOrders();
                    // The dropdown closes and its selection resets only after a successful add.
                    HasUnsavedChanges = true;

                    // Hide dropdown
                    ShowAddTemplateDropdown = false;
                    SelectedTemplateToAdd = null;
                    StateHasChanged();
                }
            }
        }

        /// <summary>
        /// Writes the edited state. The ids that are auto-added in the database are read first, so
        /// anything no longer in the list can be detected and reset. Each template goes through its
        /// own Update call, so an exception partway through comes after earlier Update calls have
        /// already been made.
        /// </summary>
        private async Task SaveChanges()
        {
            try
            {
                IsSaving = true;
                StateHasChanged();

                // Get all currently auto-added template IDs from the database
                var previouslyAutoAddedIds = DbService.Database.NotebookTemplates
                    .GetAutoAddedTemplates(TenantId)
                    .Select(t => t.NotebookTemplateId)
                    .ToHashSet();

                // Update each template's AutoAddedDefaultSortOrder in the edited list
                foreach (var templateItem in AutoAddTemplates)
                {
                    // Each template is re-read by id and changed on that entity. Ids the database
                    // no longer returns are skipped without notice.
                    var template = DbService.Database.NotebookTemplates.GetTemplateById(templateItem.NotebookTemplateId);
                    if (template != null)
                    {
                        // Writes the renumbered position, 1 through Count.
                        template.AutoAddedDefaultSortOrder = templateItem.NewSortOrder;
                        template.DateModified = DateTime.UtcNow;
                        DbService.Database.NotebookTemplates.Update(template);
                    }
                }

                // Set sort order to 0 for previously auto-added templates that were removed (tenant-scoped)
                var currentIds = AutoAddTemplates.Select(t => t.NotebookTemplateId).ToHashSet();
                // With {A,B,C} stored and {B,D} listed, removedIds is {A,C}. Those are set to 0,
                // while B and D were updated above.
                var removedIds = previouslyAutoAddedIds.Except(currentIds);

                foreach (var removedId in removedIds)
                {
                    var template = DbService.Database.NotebookTemplates.GetTemplateById(removedId);
                    if (template != null)
                    {
                        // Zero marks a template as not auto-added, which also makes it appear
                        // among the offered templates on the next load.
                        template.AutoAddedDefaultSortOrder = 0;
                        template.DateModified = DateTime.UtcNow;
                        DbService.Database.NotebookTemplates.Update(template);
                    }
                }

                // Show success message
                MessageService?.ShowSuccess($"Default template order updated successfully. {AutoAddTemplates.Count} templates will be auto-added to new investigations.");

                // The flags are cleared before the callbacks, so the component is in a saved state
                // when the parent reacts.
                HasUnsavedChanges = false;
                IsSaving = false;

                // Notify parent and close
                await OnSaved.InvokeAsync();
                // OnSaved is raised before OnClose.
                await CloseDialog();
            }
            catch (Exception ex)
            {
                // On failure the dialog stays open with the edited lists and HasUnsavedChanges
                // untouched, so Save can be pressed again.
                Log?.LogError(ex, "Failed to save default template order");
                MessageService?.ShowError("Failed to save changes. Please try again.");
                IsSaving = false;
                StateHasChanged();
            }
        }

        /// <summary>
        /// Only raises OnClose. Edits held in the lists are not written, and no confirmation is
        /// asked when changes are unsaved.
        /// </summary>
        private async Task CloseDialog()
        {
            await OnClose.InvokeAsync();
        }

        /// <summary>
        /// Gets the image URL for a template using the server-side API endpoint.
        /// </summary>
        private string GetImageUrl(Guid templateId)
        {
            // The thumbnail's presence is checked on the local file system. If it is missing, a
            // fixed placeholder path is used instead of the API route.
            var filename = NotebookTemplatesHelper.GetThumbnailFilename(templateId);

            if (!System.IO.File.Exists(filename))
            {
                return "/images/placeholder-template.png";
            }

            // Adding the current tick count gives a different URL on each call, so the browser
            // fetches the image again instead of using a cached copy.
            return $"/api/templates/thumbnail/{templateId}?t={DateTime.UtcNow.Ticks}";
        }

        /// <summary>
        /// Unsubscribes every stored id. Exceptions are swallowed so disposal never throws.
        /// </summary>
        public async ValueTask DisposeAsync()
        {
            try
            {
                // Unsubscribe from bus events
                if (SubscriptionIds != null && SessionBus != null)
                {
                    foreach (var subscriptionId in SubscriptionIds)
                    {
                        SessionBus.Unsubscribe(subscriptionId);
                    }
                }
            }
            catch
            {
                // Ignore disposal errors
            }
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // The dialog is always shown while this component is rendered, and its own close
            // action goes through CloseDialog. Header, body and footer are separate fragments,
            // each with its own builder, so their sequence numbers each restart at 0.
            builder.OpenComponent<SuperDialog>(0);
            builder.AddComponentParameter(1, "IsDialogShown", true);
            builder.AddComponentParameter(2, "Width", "900px");
            builder.AddComponentParameter(3, "MaxHeight", "90vh");
            builder.AddComponentParameter(4, "HideCloseButton", true);
            builder.AddComponentParameter(5, "OnCloseDialog", EventCallback.Factory.Create(this, CloseDialog));
            builder.AddAttribute(6, "Header", (RenderFragment)RenderHeader);
            builder.AddAttribute(7, "Body", (RenderFragment)RenderBody);
            builder.AddAttribute(8, "Footer", (RenderFragment)RenderFooter);
            builder.CloseComponent();
        }

        /// <summary>
        /// Static header with localized title and subtitle; it does not depend on component state.
        /// </summary>
        private void RenderHeader(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "tw-flex tw-items-center tw-space-x-3");
            builder.AddMarkupContent(2, "<div class=\"tw-bg-gradient-to-br tw-from-purple-500 tw-to-purple-600 tw-rounded-lg tw-p-2.5 tw-shadow-md\"><svg xmlns=\"http://www.w3.org/2000/svg\" class=\"tw-w-6 tw-h-6 tw-text-white\" fill=\"none\" viewBox=\"0 0 24 24\" stroke=\"currentColor\" stroke-width=\"2\"><path stroke-linecap=\"round\" stroke-linejoin=\"round\" d=\"M4 6h16M4 10h16M4 14h16M4 18h16\"></path></svg></div>");
            builder.OpenElement(3, "div");

            builder.OpenElement(4, "h2");
            builder.AddAttribute(5, "class", "tw-text-2xl tw-font-semibold tw-text-gray-900");
            builder.AddContent(6, L["Notebook.SetDefaultOrder"].Value);
            builder.CloseElement();

            builder.OpenElement(7, "p");
            builder.AddAttribute(8, "class", "tw-text-sm tw-text-gray-500 tw-mt-0.5");
            builder.AddContent(9, L["Notebook.ManageAutoAddedTemplates"].Value);
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Shows either a loading spinner or, once loaded, a toolbar, the sortable list or an empty
        /// state, and the unsaved-changes banner. The sequence numbers are fixed literals per
        /// source position, which Blazor's diffing relies on; gaps between them are allowed.
        /// </summary>
        private void RenderBody(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "tw-flex tw-flex-col tw-h-full tw-w-full tw-space-y-4 tw-p-6 tw-bg-gray-50");

            if (IsLoading)
            {
                builder.OpenElement(2, "div");
                builder.AddAttribute(3, "class", "tw-flex tw-items-center tw-justify-center tw-h-64");
                builder.OpenComponent<SuperLoadingComponent>(4);
                builder.AddComponentParameter(5, "Text", L["Notebook.LoadingTemplates"].Value);
                builder.CloseComponent();
                builder.CloseElement();
            }
            else
            {
                // Toolbar with count and add button
                builder.OpenElement(10, "div");
                builder.AddAttribute(11, "class", "tw-flex tw-items-center tw-justify-between");

                builder.OpenElement(12, "div");
                builder.AddAttribute(13, "class", "tw-text-sm tw-font-medium tw-text-gray-700");
                // The count is read at render time, so it follows every add and remove.
                builder.AddContent(14, AutoAddTemplates.Count);
                builder.AddContent(15, " ");
                builder.AddContent(16, L["Notebook.TemplatesWillBeAutoAdded"].Value);
                builder.CloseElement();

                // The add button and dropdown are left out when no template is offered.
                if (AvailableTemplates.Count > 0)
                {
                    builder.OpenElement(20, "div");
                    builder.AddAttribute(21, "class", "tw-relative");

                    builder.OpenElement(22, "button");
                    builder.AddAttribute(23, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ShowAddTemplate));
                    builder.AddAttribute(24, "class", "tw-px-4 tw-py-2 tw-bg-purple-600 tw-text-white tw-rounded-lg tw-font-medium tw-text-sm hover:tw-bg-purple-700 tw-transition-colors tw-shadow-sm tw-flex tw-items-center tw-gap-2");
                    builder.AddMarkupContent(25, "<svg xmlns=\"http://www.w3.org/2000/svg\" class=\"tw-w-4 tw-h-4\" fill=\"none\" viewBox=\"0 0 24 24\" stroke=\"currentColor\" stroke-width=\"2\"><path stroke-linecap=\"round\" stroke-linejoin=\"round\" d=\"M12 4v16m8-8H4\"></path></svg>");
                    builder.AddContent(26, L["Notebook.AddTemplate"].Value);
                    builder.CloseElement();

                    if (ShowAddTemplateDropdown)
                    {
                        builder.OpenElement(30, "div");
                        builder.AddAttribute(31, "class", "tw-absolute tw-right-0 tw-mt-2 tw-w-80 tw-bg-white tw-rounded-lg tw-shadow-lg tw-border tw-border-gray-200 tw-z-50");
                        builder.OpenElement(32, "div");
                        builder.AddAttribute(33, "class", "tw-p-4 tw-space-y-3");

                        builder.OpenElement(34, "div");
                        builder.AddAttribute(35, "class", "tw-font-medium tw-text-sm tw-text-gray-900");
                        builder.AddContent(36, L["Notebook.SelectTemplateToAdd"].Value);
                        builder.CloseElement();

                        builder.OpenElement(40, "select");
                        builder.AddAttribute(41, "class", "tw-w-full tw-px-3 tw-py-2 tw-border tw-border-gray-300 tw-rounded-lg tw-text-sm focus:tw-ring-2 focus:tw-ring-purple-500 focus:tw-border-purple-500");
                        // The select is bound two ways: value renders the current selection, and
                        // the change binder writes the chosen option back into
                        // SelectedTemplateToAdd.
                        builder.AddAttribute(42, "value", BindConverter.FormatValue(SelectedTemplateToAdd));
                        builder.AddAttribute(43, "onchange", EventCallback.Factory.CreateBinder(this, (string? value) => SelectedTemplateToAdd = value, SelectedTemplateToAdd));
                        // Tells the renderer that the browser itself updates "value", so diffing
                        // doesn't overwrite the user's choice.
                        builder.SetUpdatesAttributeName("value");

                        builder.OpenElement(44, "option");
                        // The empty-value placeholder maps to an empty selection, which keeps the
                        // Add button disabled.
                        builder.AddAttribute(45, "value");
                        builder.AddContent(46, L["Notebook.SelectATemplate"].Value);
                        builder.CloseElement();

                        foreach (var template in AvailableTemplates)
                        {
                            builder.OpenElement(47, "option");
                            // The option value is the template Guid, which AddTemplate parses back
                            // with Guid.TryParse.
                            builder.AddAttribute(48, "value", template.NotebookTemplateId);
                            builder.AddContent(49, template.Name);
                            builder.CloseElement();
                        }

                        builder.CloseElement();

                        builder.OpenElement(50, "div");
                        builder.AddAttribute(51, "class", "tw-flex tw-justify-end tw-gap-2");

                        builder.OpenElement(52, "button");
                        builder.AddAttribute(53, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ShowAddTemplate));
                        builder.AddAttribute(54, "class", "tw-px-3 tw-py-1.5 tw-bg-gray-100 tw-text-gray-700 tw-rounded tw-text-sm hover:tw-bg-gray-200 tw-transition-colors");
                        builder.AddContent(55, L["Action.Cancel"].Value);
                        builder.CloseElement();

                        builder.OpenElement(56, "button");
                        builder.AddAttribute(57, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, AddTemplate));
                        // Add stays disabled until a real option is chosen.
                        builder.AddAttribute(58, "disabled", string.IsNullOrEmpty(SelectedTemplateToAdd));
                        builder.AddAttribute(59, "class", "tw-px-3 tw-py-1.5 tw-bg-purple-600 tw-text-white tw-rounded tw-text-sm hover:tw-bg-purple-700 tw-transition-colors disabled:tw-opacity-50 disabled:tw-cursor-not-allowed");
                        builder.AddContent(60, L["Action.Add"].Value);
                        builder.CloseElement();

                        builder.CloseElement();
                        builder.CloseElement();
                        builder.CloseElement();
                    }

                    builder.CloseElement();
                }

                builder.CloseElement();

                // Template list
                builder.OpenElement(70, "div");
                builder.AddAttribute(71, "class", "tw-flex-1 tw-bg-white tw-rounded-lg tw-border tw-border-gray-200 tw-shadow-sm tw-overflow-hidden");

                // With no items the sortable container isn't rendered at all, which is why
                // OnAfterRenderAsync waits for a non-empty list.
                if (AutoAddTemplates.Count == 0)
                {
                    builder.OpenElement(72, "div");
                    builder.AddAttribute(73, "class", "tw-flex tw-flex-col tw-items-center tw-justify-center tw-h-64 tw-text-gray-400");
                    builder.AddMarkupContent(74, "<svg xmlns=\"http://www.w3.org/2000/svg\" class=\"tw-w-16 tw-h-16 tw-mb-3\" fill=\"none\" viewBox=\"0 0 24 24\" stroke=\"currentColor\"><path stroke-linecap=\"round\" stroke-linejoin=\"round\" stroke-width=\"2\" d=\"M9 12h6m-6 4h6m2 5H7a2 2 0 01-2-2V5a2 2 0 012-2h5.586a1 1 0 01.707.293l5.414 5.414a1 1 0 01.293.707V19a2 2 0 01-2 2z\"></path></svg>");

                    builder.OpenElement(75, "p");
                    builder.AddAttribute(76, "class", "tw-text-sm tw-font-medium");
                    builder.AddContent(77, L["Notebook.NoTemplatesConfigured"].Value);
                    builder.CloseElement();

                    builder.OpenElement(78, "p");
                    builder.AddAttribute(79, "class", "tw-text-xs tw-mt-1");
                    builder.AddContent(80, L["Notebook.ClickAddTemplateToStart"].Value);
                    builder.CloseElement();

                    builder.CloseElement();
                }
                else
                {
                    builder.OpenElement(81, "div");
                    // This id is the one passed to ReorderService.Create.
                    builder.AddAttribute(82, "id", "sortable-list");
                    builder.AddAttribute(83, "class", "tw-overflow-y-auto tw-max-h-[600px]");

                    foreach (var item in AutoAddTemplates)
                    {
                        builder.OpenElement(84, "div");
                        builder.AddAttribute(85, "class", "sortable-item tw-flex tw-items-center tw-p-4 tw-border-b tw-border-gray-100 hover:tw-bg-gray-50 tw-transition-colors tw-group");
                        // data-id returns from the browser as SortableJSEvent.DataId.
                        builder.AddAttribute(86, "data-id", item.NotebookTemplateId);
                        // Keying rows by template id makes Blazor move existing row elements when
                        // the order changes, rather than rewrite rows in place.
                        builder.SetKey(item.NotebookTemplateId);

                        builder.AddMarkupContent(87, "<div class=\"tw-cursor-move block-drag-handle tw-mr-4 tw-text-gray-400 group-hover:tw-text-gray-600\" draggable=\"true\"><svg xmlns=\"http://www.w3.org/2000/svg\" class=\"tw-w-6 tw-h-6\" fill=\"none\" viewBox=\"0 0 24 24\" stroke=\"currentColor\"><path stroke-linecap=\"round\" stroke-linejoin=\"round\" stroke-width=\"2\" d=\"M4 8h16M4 16h16\"></path></svg></div>");

                        builder.OpenElement(88, "div");
                        builder.AddAttribute(89, "class", "tw-flex-shrink-0 tw-w-12 tw-text-base tw-font-semibold tw-text-gray-700 tw-mr-4");
                        // Shows NewSortOrder, which is the stored value until the first edit
                        // renumbers it.
                        builder.AddContent(90, item.NewSortOrder);
                        builder.CloseElement();

                        builder.OpenElement(91, "div");
                        builder.AddAttribute(92, "class", "tw-flex-1 tw-min-w-0");
                        builder.OpenElement(93, "div");
                        builder.AddAttribute(94, "class", "tw-font-medium tw-text-sm tw-text-gray-900 tw-truncate");
                        builder.AddContent(95, item.Name);
                        builder.CloseElement();
                        if (!string.IsNullOrEmpty(item.Description))
                        {
                            builder.OpenElement(96, "div");
                            builder.AddAttribute(97, "class", "tw-text-xs tw-text-gray-500 tw-truncate tw-mt-0.5");
                            builder.AddContent(98, item.Description);
                            builder.CloseElement();
                        }
                        builder.CloseElement();

                        builder.OpenElement(99, "button");
                        // Each loop pass has its own item variable, so each row's button removes
                        // that row.
                        builder.AddAttribute(100, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => RemoveTemplate(item)));
                        // Stops the click from reaching the row element.
                        builder.AddEventStopPropagationAttribute(101, "onclick", true);
                        builder.AddAttribute(102, "class", "tw-flex-shrink-0 tw-ml-4 tw-p-2 tw-rounded-full tw-text-gray-400 hover:tw-text-red-600 hover:tw-bg-red-50 tw-transition-colors");
                        builder.AddAttribute(103, "title", L["Notebook.RemoveFromAutoAddList"].Value);
                        builder.AddMarkupContent(104, "<svg xmlns=\"http://www.w3.org/2000/svg\" class=\"tw-w-5 tw-h-5\" fill=\"none\" viewBox=\"0 0 24 24\" stroke=\"currentColor\" stroke-width=\"2\"><path stroke-linecap=\"round\" stroke-linejoin=\"round\" d=\"M6 18L18 6M6 6l12 12\"></path></svg>");
                        builder.CloseElement();

                        builder.CloseElement();
                    }

                    builder.CloseElement();
                }

                builder.CloseElement();

                // Shown only after an edit and until a save succeeds.
                if (HasUnsavedChanges)
                {
                    builder.OpenElement(110, "div");
                    builder.AddAttribute(111, "class", "tw-bg-yellow-50 tw-border tw-border-yellow-200 tw-rounded-lg tw-p-3 tw-flex tw-items-center tw-gap-2");
                    builder.AddMarkupContent(112, "<svg xmlns=\"http://www.w3.org/2000/svg\" class=\"tw-w-5 tw-h-5 tw-text-yellow-600\" fill=\"none\" viewBox=\"0 0 24 24\" stroke=\"currentColor\"><path stroke-linecap=\"round\" stroke-linejoin=\"round\" stroke-width=\"2\" d=\"M12 9v2m0 4h.01m-6.938 4h13.856c1.54 0 2.502-1.667 1.732-3L13.732 4c-.77-1.333-2.694-1.333-3.464 0L3.34 16c-.77 1.333.192 3 1.732 3z\"></path></svg>");
                    builder.OpenElement(113, "span");
                    builder.AddAttribute(114, "class", "tw-text-sm tw-text-yellow-800 tw-font-medium");
                    builder.AddContent(115, L["Notebook.UnsavedChanges"].Value);
                    builder.CloseElement();
                    builder.CloseElement();
                }
            }

            builder.CloseElement();
        }

        /// <summary>
        /// Both buttons are disabled while saving. Save is also disabled when nothing has changed
        /// since load or the last save.
        /// </summary>
        private void RenderFooter(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "tw-flex tw-justify-end tw-w-full tw-space-x-3");

            builder.OpenComponent<SuperButton>(2);
            builder.AddComponentParameter(3, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseDialog));
            builder.AddComponentParameter(4, "ButtonStyle", ButtonStyle.Secondary);
            builder.AddComponentParameter(5, "Disabled", IsSaving);
            builder.AddAttribute(6, "ChildContent", (RenderFragment)(content =>
            {
                content.AddContent(0, L["Action.Cancel"].Value);
            }));
            builder.CloseComponent();

            builder.OpenComponent<SuperButton>(7);
            builder.AddComponentParameter(8, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SaveChanges));
            builder.AddComponentParameter(9, "ButtonStyle", ButtonStyle.Primary);
            builder.AddComponentParameter(10, "Disabled", IsSaving || !HasUnsavedChanges);
            builder.AddAttribute(11, "ChildContent", (RenderFragment)(content =>
            {
                // While saving, the label changes and returns early. The two branches use
                // different sequence numbers so the renderer treats them as distinct content.
                if (IsSaving)
                {
                    content.OpenElement(0, "span");
                    content.AddContent(1, L["Common.Saving"].Value);
                    content.CloseElement();
                    return;
                }

                content.OpenElement(2, "span");
                content.AddContent(3, L["Action.SaveChanges"].Value);
                content.CloseElement();
            }));
            builder.CloseComponent();

            builder.CloseElement();
        }
    }
}

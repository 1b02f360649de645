/*
 * Shows a Blazor dialog that creates a new investigation folder in the current project or edits an
 * existing one. When a CurrentFolder is supplied at initialization, the dialog switches to edit
 * mode and prefills the name and description. After the first render it loads the project's
 * folders and investigations and clears the loading flag. SaveFolder checks the name against the
 * loaded folders and, when SuperListOrdering asks for it, renumbers every row of the supplied
 * InvestigationGrid. It then adds or updates the folder, invokes OnSubmitClick and finally
 * OnDialogClose.
 */
using valdetor.DatabaseRepository;
using valdetor.DatabaseRepository.Models;
using valdetor.Engine.Helpers;
using valdetor.Shared.Services;
using valdetor.Studio.ApplicationState;
using valdetor.Studio.Shared.Resources;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using valdetor.Super.Components.Button;
using valdetor.Super.Components.Dialog;
using valdetor.Super.Components.Status;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using valdetor.Blazor.SimpleComponents.Inputs;

namespace valdetor.Studio.Shared.Pages.Investigations
{
    /// <summary>
    /// The render tree is built by hand in BuildRenderTree instead of from markup, so every visual
    /// change to the dialog is made there.
    /// </summary>
    public class InvestigationFolderDialog : ComponentBase
    {
        #region Cascading Parameters

        [CascadingParameter]
        public ValdetorApplicationState ApplicationState { get; set; }
        #endregion Cascading Parameters

        #region Parameters

        [Parameter]
        public EventCallback OnDialogClose { get; set; }

        /// <summary>
        /// Receives the edited folder's id, or null after a new folder is created, because
        /// CurrentFolder is null in that case.
        /// </summary>
        [Parameter] public EventCallback<Guid?> OnSubmitClick { get; set; }
        /// <summary>
        /// When this is set at initialization, SaveFolder changes this same instance through
        /// SetFolderValues and passes it to Update.
        /// </summary>
        [Parameter]
        public TblInvestigationFolder CurrentFolder { get; set; }

        #endregion Parameters

        #region Injects
        [Inject] public ValdetorDbService DbService { get; set; }
        [Inject] public required IStringLocalizer<SharedResources> L { get; set; }
        [Inject] protected MessageService MessageService { get; set; }
        /// <summary>
        /// The grid's row Order values decide where a new folder is placed and which rows get
        /// renumbered; a null grid is handled as an empty list of orders.
        /// </summary>
        [Parameter] public InvestigationGrid InvestigationGrid { get; set; }

        #endregion Injects

        #region Private Properties
        /// <summary>
        /// Starts empty and is filled after the first render; FolderNameExists searches only this
        /// list, so duplicate checks depend on it having loaded.
        /// </summary>
        private List<TblInvestigationFolder> Folders { get; set; }
        /// <summary>
        /// Stays null until the first render completes; ResetOrder skips its renumbering loop while
        /// this is null.
        /// </summary>
        public TblInvestigation[] TblInvestigations { get; private set; }
        private List<string> Errors { get; set; }
        private string SelectedFolderId { get; set; }
        private string NewFolderName { get; set; }
        private string NewFolderDescription { get; set; }
        public bool EditMode { get; private set; }
        /// <summary>
        /// Starts true so the body shows the loading spinner instead of the inputs until
        /// OnAfterRender has fetched the data.
        /// </summary>
        private bool IsLoading { get; set; } = true;

        #endregion Private Properties

        #region Lifecycle Events

        /// <summary>
        /// NewFolderDescription stays null for a new folder, while NewFolderName starts as an empty
        /// string so the name input never receives null.
        /// </summary>
        protected override void OnInitialized()
        {
            Folders = new List<TblInvestigationFolder>();
            Errors = new List<string>();
            IsLoading = true;

            NewFolderName = string.Empty;
            if (CurrentFolder != null)
            {
                NewFolderName = CurrentFolder.FolderName;
                NewFolderDescription = CurrentFolder.FolderDescription;
                EditMode = true;
            }
        }

        /// <summary>
        /// Loading only on firstRender lets the spinner appear first, and StateHasChanged is needed
        /// because changing state inside OnAfterRender does not trigger another render by itself.
        /// </summary>
        protected override void OnAfterRender(bool firstRender)
        {
            if (firstRender)
            {
                var projectId = ApplicationState.GetCurrentProjectId();
                Folders = DbService.Database.InvestigationFolders.GetAllByProjectId(projectId);
                TblInvestigations = DbService?.Database.Investigations.GetAllInvestigations(projectId);
                IsLoading = false;
                StateHasChanged();
            }
        }

        #endregion Lifecycle Events

        #region Rendering

        /// <summary>
        /// Sequence numbers are fixed literals per call site so Blazor's diffing can match frames
        /// between renders; each must stay unique within this method.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<SuperDialog>(0);
            // Because HideCloseButton is true, the dialog can only be dismissed through this
            // callback or the Cancel button, and both route to HandleOnCloseDialog.
            builder.AddComponentParameter(1, "OnCloseDialog", EventCallback.Factory.Create(this, HandleOnCloseDialog));
            builder.AddComponentParameter(2, "IsDialogShown", true);
            builder.AddComponentParameter(3, "HideCloseButton", true);
            builder.AddComponentParameter(4, "Width", "45%");
            builder.AddAttribute(5, "Header", (RenderFragment)(header =>
            {
                if (EditMode)
                {
                    header.OpenElement(6, "div");
                    header.AddAttribute(7, "class", "tw-font-Poppins tw-font-semibold tw-text-xl");
                    header.AddContent(8, L["Investigation.EditFolder"].Value);
                    header.CloseElement();
                }
                else
                {
                    header.OpenElement(9, "div");
                    header.AddAttribute(10, "class", "tw-font-Poppins tw-font-semibold tw-text-xl");
                    header.AddContent(11, L["Investigation.NewFolder"].Value);
                    header.CloseElement();
                }
            }));
            builder.AddAttribute(12, "Body", (RenderFragment)(body =>
            {
                // Returning early skips the inputs entirely, so no value is bound to them until
                // the project data has loaded.
                if (IsLoading)
                {
                    body.OpenElement(13, "div");
                    body.AddAttribute(14, "class", "tw-flex tw-justify-center tw-w-full tw-h-48");
                    body.OpenComponent<SuperLoadingComponent>(15);
                    body.AddComponentParameter(16, "Text", L["Status.Loading"].Value);
                    body.CloseComponent();
                    body.CloseElement();
                    return;
                }

                body.OpenElement(17, "div");
                body.AddAttribute(18, "class", "tw-flex tw-flex-col tw-h-full tw-w-full tw-space-y-3");

                body.OpenComponent<ValdetorSimpleInputText>(19);
                body.AddComponentParameter(20, "LabelText", L["Label.Name"].Value);
                body.AddComponentParameter(21, "PlaceHolderText", L["Investigation.EnterFolderName"].Value);
                body.AddComponentParameter(22, "Value", NewFolderName);
                // Value and ValueChanged form a two-way binding, and creating the callback with
                // this as receiver re-renders this dialog after each change.
                body.AddComponentParameter(23, "ValueChanged", EventCallback.Factory.Create<string>(this, value => NewFolderName = value));
                body.CloseComponent();

                body.AddMarkupContent(24, "\r\n                ");

                body.OpenComponent<ValdetorSimpleInputTextArea>(25);
                body.AddComponentParameter(26, "LabelText", L["Label.Description"].Value);
                body.AddComponentParameter(27, "Rows", (int?)10);
                body.AddComponentParameter(28, "PlaceHolderText", L["Investigation.EnterFolderDescription"].Value);
                body.AddComponentParameter(29, "Value", NewFolderDescription);
                body.AddComponentParameter(30, "ValueChanged", EventCallback.Factory.Create<string>(this, value => NewFolderDescription = value));
                body.CloseComponent();

                body.CloseElement();
            }));
            builder.AddAttribute(31, "Footer", (RenderFragment)(footer =>
            {
                footer.OpenElement(32, "div");
                footer.AddAttribute(33, "class", "tw-flex tw-justify-end tw-w-full tw-space-x-2");

                footer.OpenComponent<SuperButton>(34);
                // Cancel only raises OnDialogClose; nothing is written and no validation runs.
                footer.AddComponentParameter(35, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleOnCloseDialog));
                footer.AddComponentParameter(36, "ButtonStyle", ButtonStyle.Outline);
                footer.AddComponentParameter(37, "ButtonClassColor", "danger");
                footer.AddAttribute(38, "ChildContent", (RenderFragment)(content =>
                {
                    content.AddContent(39, L["Action.Cancel"].Value);
                }));
                footer.CloseComponent();

                footer.AddMarkupContent(40, "\r\n\r\n\r\n            ");

                footer.OpenComponent<SuperButton>(41);
                footer.AddComponentParameter(42, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SaveFolder));
                footer.AddAttribute(43, "ChildContent", (RenderFragment)(content =>
                {
                    if (EditMode)
                    {
                        content.OpenElement(44, "span");
                        content.AddContent(45, L["Action.Update"].Value);
                        content.CloseElement();
                    }
                    else
                    {
                        content.OpenElement(46, "span");
                        content.AddContent(47, L["Action.Create"].Value);
                        content.CloseElement();
                    }
                }));
                footer.CloseComponent();

                footer.CloseElement();
            }));
            builder.CloseComponent();
        }

        #endregion Rendering

        #region Private Methods

        /// <summary>
        /// Both checks always run, so one click can report several errors. All errors are shown
        /// together and the method returns before any write. The order of steps matters:
        /// renumbering happens before the folder is saved, so a new folder's order is computed from
        /// the renumbered grid.
        /// </summary>
        private async Task SaveFolder()
        {
            Errors?.Clear();

            if (string.IsNullOrEmpty(NewFolderName))
            {
                Errors?.Add("A name for the folder is required.");
            }

            // Clearing the name after a duplicate empties the input on the next render, so the
            // user has to type a new name.
            if (FolderNameExists(NewFolderName))
            {
                Errors?.Add($"Folder with name, \"{NewFolderName}\" already exists");
                NewFolderName = string.Empty;
            }

            if (Errors?.Any() == true)
            {
                MessageService?.ShowErrors(Errors);
                return;
            }

            // If InvestigationGrid or its GridRows is null, the null-conditional chain yields
            // null, and the next lines replace it with an empty list.
            var existingListEntries = InvestigationGrid?.GridRows?.Select(x => x.Order).ToList();
            if (existingListEntries == null)
            {
                existingListEntries = new List<decimal>();
            }
            // After ResetOrder has written the new orders, the folders and investigations are
            // reloaded so the in-memory lists match what is now stored.
            if (SuperListOrdering.ShouldListBeReset(existingListEntries))
            {
                ResetOrder();
                var projectId = ApplicationState.GetCurrentProjectId();
                Folders = DbService?.Database.InvestigationFolders.GetAllByProjectId(projectId);
                TblInvestigations = DbService?.Database.Investigations.GetAllInvestigations(projectId);
            }

            // Edit mode updates the existing record in place; otherwise a new record with a fresh
            // Guid is added.
            if (CurrentFolder != null)
            {
               DbService?.Database.InvestigationFolders.Update(SetFolderValues(CurrentFolder));
            }
            else
            {
               DbService?.Database.InvestigationFolders.Add(SetFolderValues());
            }

            await OnSubmitClick.InvokeAsync(CurrentFolder?.InvestigationFolderId);
            // The parent is notified of the save before the dialog asks to be closed.
            await HandleOnCloseDialog();
        }

        /// <summary>
        /// Uses exact, case-sensitive string equality. A match counts as a duplicate unless it is
        /// the folder being edited, so saving an edited folder under its own unchanged name passes.
        /// </summary>
        private bool FolderNameExists(string folderName)
        {
            var folder = Folders?.FirstOrDefault(f => f.FolderName == NewFolderName);
            return folder != null && (CurrentFolder == null || CurrentFolder.InvestigationFolderId != folder.InvestigationFolderId);
        }

        private void HandleOnSelectedFolderChange(string args)
        {
            SelectedFolderId = args;
        }

        /// <summary>
        /// Without an argument, builds a new folder stamped with the current project, user and UTC
        /// creation time. With a folder, it overwrites only the name, description and modified
        /// fields on that instance, leaving the id, order and creation fields as they were.
        /// </summary>
        private TblInvestigationFolder SetFolderValues(TblInvestigationFolder folder = null)
        {
            if (folder == null)
            {
                var gridOrderIds = InvestigationGrid?.GridRows.Select(x => x.Order).ToList();
                if (gridOrderIds == null)
                {
                    gridOrderIds = new List<decimal>();
                }

                // The new folder's FolderOrder comes from SuperListOrdering.AddLast applied to the
                // orders of the grid's current rows.
                var newOrder = SuperListOrdering.AddLast(gridOrderIds);
                return new TblInvestigationFolder()
                {
                    InvestigationFolderId = Guid.NewGuid(),
                    FolderName = NewFolderName,
                    FolderDescription = NewFolderDescription,
                    ProjectId = ApplicationState.GetCurrentProjectId(),
                    DateCreated = DateTime.UtcNow,
                    FolderOrder = newOrder,
                    CreatedBy = ApplicationState.GetCurrentUserId(),
                };
            }

            folder.FolderName = NewFolderName;
            folder.FolderDescription = NewFolderDescription;
            folder.DateModified = DateTime.UtcNow;
            folder.ModifiedBy = ApplicationState.GetCurrentUserId();
            return folder;
        }

        private async Task HandleOnCloseDialog()
        {
             await OnDialogClose.InvokeAsync();
        }

        /// <summary>
        /// Assigns fresh order values in the grid's current row sequence. Folder rows get the value
        /// on their folder, and investigation rows get it on the stored record and on the list
        /// item. Every row's Order is updated as well. For example, rows folder, investigation,
        /// folder receive newOrder[0], newOrder[1] and newOrder[2] in that order. On any exception,
        /// the message is shown and an empty list is returned.
        /// </summary>
        private List<decimal> ResetOrder()
        {
            try
            {
                if (InvestigationGrid?.GridRows == null)
                {
                    return new List<decimal>();
                }

                var newOrder = SuperListOrdering.CreateListItems(InvestigationGrid.GridRows.Count);
                int i = 0;
                var investigationsToUpdate = new List<TblInvestigation>();
                var investigationsListToUpdate = new List<TblInvestigationFolder>();


                // When the investigations were never loaded, the loop is skipped and the two
                // UpdateRange calls below receive empty lists.
                if (TblInvestigations != null)
                {
                    foreach (var item in InvestigationGrid.GridRows)
                    {
                        // A row without a Folder is a top-level investigation, so its order lives
                        // on the investigation record rather than on a folder.
                        if (item.Folder == null)
                        {
                            if (item.Investigation?.InvestigationId != null)
                            {
                                // The stored investigation is fetched by id so that UpdateRange
                                // receives the database record, not the grid's list item.
                                var currentResult = DbService?.Database.Investigations.Find(item.Investigation.InvestigationId);
                                if (currentResult != null && item.Investigation != null)
                                {
                                    currentResult.InvestigationOrder = newOrder[i];
                                    item.Investigation.InvestigationOrder = newOrder[i];
                                    investigationsToUpdate.Add(currentResult);
                                }
                            }
                        }
                        else
                        {
                            item.Folder.FolderOrder = newOrder[i];
                            investigationsListToUpdate.Add(item.Folder);
                        }

                        item.Order = newOrder[i];
                        // The index advances for every row, including investigations that were not
                        // found, so newOrder[i] always matches the row's position in the grid.
                        i++;
                    }
                }

                DbService?.Database.Investigations.UpdateRange(investigationsToUpdate);
                DbService?.Database.InvestigationFolders.UpdateRange(investigationsListToUpdate);

                return newOrder.ToList();
            }
            catch (Exception e)
            {
                MessageService?.ShowError(e.Message);
                return new List<decimal>();
            }
        }

        #endregion Private Methods
    }
}

/*
 * Renders a modal dialog that collects a name, description, dataset and folder for a new
 * investigation, then creates it through the cascading application state. The render tree is built
 * by hand: a main SuperDialog whose body and footer come from two builder methods, plus a nested
 * dataset-selection dialog drawn only while DatasetDialogVisible is true. Picking a dataset stores
 * its name, copies it into an empty investigation name and rebuilds the tenant's group lists.
 * Folders load after the first render from the current project. Submitting validates the form,
 * creates the investigation, closes the dialog through OnCloseDialog and navigates to the new
 * investigation's page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using valdetor.Blazor.Configuration;
using valdetor.Api.Dto;
using valdetor.DatabaseRepository;
using valdetor.DatabaseRepository.Models;
using valdetor.Shared.Services;
using valdetor.Studio.Shared.Layout;
using Microsoft.Extensions.Logging;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using valdetor.Studio.Shared.Resources;
using valdetor.Studio.Shared.Components.UserGroup;
using valdetor.Studio.Shared.Pages.DataSets.DatasetSelection;
using valdetor.Super.Components.Button;
using valdetor.Super.Components.Dialog;
using valdetor.Blazor.SimpleComponents.Inputs;
using valdetor.Blazor.SimpleComponents.Label;
using valdetor.Blazor.SimpleComponents.Dropdown.Generic;
using Microsoft.AspNetCore.Authorization;

namespace valdetor.Studio.Shared.Pages.Investigations
{
    /// <summary>
    /// Access is tied to the InvestigationManagePolicy authorization policy, and ValdetorLayout is
    /// named as the layout.
    /// </summary>
    [Authorize(Policy = "InvestigationManagePolicy")]
    [Layout(typeof(ValdetorLayout))]
    public class CreateInvestigationDialog : ComponentBase
    {
        #region Structural methods

        /// <summary>
        /// Supplies the current project, tenant and user, and performs the actual creation in
        /// HandleFormSubmit.
        /// </summary>
        [CascadingParameter] public required ValdetorApplicationState ApplicationState { get; set; }

        [Inject] public required NavigationManager Navigator { get; set; }
        [Inject] public required ILogger<CreateInvestigationDialog> Log { get; set; }
        [Inject] public required MessageService MessageService { get; set; }
        [Inject] public required valdetor.Actions.ActionLogScopedService ActionLogScoped { get; set; }

        /// <summary>
        /// Resolves the localized header, label, placeholder and button texts by key.
        /// </summary>
        [Inject] public required IStringLocalizer<SharedResources> L { get; set; }

        /// <summary>
        /// Passed straight to the main dialog's IsDialogShown, so the parent decides visibility;
        /// this component only asks to close by invoking OnCloseDialog with false.
        /// </summary>
        [Parameter] public bool ShowNewInvestigationDialog { get; set; }
        [Parameter] public EventCallback<bool> OnCloseDialog { get; set; }
        /// <summary>
        /// Preselects a folder after the first render, and is overwritten on submit by the folder
        /// chosen in the dropdown.
        /// </summary>
        [Parameter] public Guid? InvestigationFolderId { get; set; }
        [Inject] public required ValdetorDbService DbService { get; set; }
        /// <summary>
        /// Collects validation messages for one submit attempt; it is cleared at the start of each
        /// attempt.
        /// </summary>
        public List<string> Errors { get; set; }
        public string DatasetName { get; set; }
        public string InvestigationName { get; set; }
        public string InvestigationDescription { get; set; }
        public bool DatasetDialogVisible { get; set; }

        /// <summary>
        /// Passed as the fourth argument to AddInvestigation.
        /// </summary>
        private bool ValdetorOnlyInvestigation { get; set; }

        private bool ValdetorOnlyChecked { get; set; }
        /// <summary>
        /// The group properties below are rebuilt by GetGroups each time a dataset is picked.
        /// </summary>
        public List<string> ExistingGroups { get; private set; }
        public List<TblGroup>? Groups { get; private set; }
        public string[]? SelectedGroups { get; set; }
        public List<UserGroup>? UserGroups { get; private set; }

        /// <summary>
        /// Starts every text field as an empty string so the bound inputs and the IsNullOrEmpty
        /// checks never see null, and logs the start of an add action as a success.
        /// </summary>
        protected override void OnInitialized ()
        {
            var actionLogItem = ActionLogScoped.StartLogAction("AddBegin", "New.OnInitialized", "Investigation");
            DatasetName = string.Empty;
            InvestigationName = string.Empty;
            InvestigationDescription = string.Empty;
            Errors = new List<string>();
            ActionLogScoped.OutcomeSuccess(actionLogItem);
        }

        protected override void OnAfterRender (bool firstRender)
        {
            // Folders are fetched only once, on the first render, so that render shows an empty
            // dropdown; StateHasChanged then draws a second render with the list and any
            // preselected folder.
            if (firstRender)
            {
                Folders = DbService?.Database.InvestigationFolders.GetAllByProjectId(ApplicationState.GetCurrentProjectId());
                if (InvestigationFolderId != null)
                {
                    // If no folder has a matching id, CurrentFolder stays null and nothing is
                    // preselected.
                    CurrentFolder = Folders?.FirstOrDefault(x => x.InvestigationFolderId == InvestigationFolderId);
                }
                StateHasChanged();
            }
        }

        public void HandleOnCloseDatasetDialog ()
        {
            DatasetDialogVisible = false;
        }

        public async Task HandleFormSubmit ()
        {
            // Validates the form, creates the investigation and moves to it, logging the action as
            // success or error; the Create button shows a loading state while
            // CreatingInvestigation is true.
            var actionLogItem = ActionLogScoped.StartLogAction("Add", nameof(HandleFormSubmit), "Investigation");
            try
            {
                CreatingInvestigation = true;
                Errors?.Clear();

                // All three checks run before any early return, so the user sees every problem at
                // once; for example, an empty name plus no dataset yields two messages.
                if (string.IsNullOrEmpty(InvestigationName))
                {
                    Errors.Add("An investigation name is required.");
                }

                if (string.IsNullOrEmpty(DatasetName))
                {
                    Errors.Add("Please select a dataset.");
                }

                // A duplicate name is reported and then blanked, so the next dataset pick will
                // fill the name from the dataset again.
                if (ApplicationState.GetCurrentProject().DoesNameExist(InvestigationName))
                {
                    Errors.Add("Investigation with name, \"" + InvestigationName + "\" already exists");
                    InvestigationName = string.Empty;
                }

                // Resetting CreatingInvestigation before returning stops the Create button from
                // staying in its loading state.
                if (Errors.Any())
                {
                    MessageService?.ShowErrors(Errors);
                    CreatingInvestigation = false;
                    return;
                }
                ArgumentNullException.ThrowIfNull(DatasetName);

                // A folder chosen in the dropdown wins over the parameter; with no selection the
                // parameter value, possibly null, is passed on.
                if (CurrentFolder != null) InvestigationFolderId = CurrentFolder.InvestigationFolderId;

                var investigation = await ApplicationState.AddInvestigation(DatasetName, InvestigationName, InvestigationDescription, ValdetorOnlyInvestigation, false, InvestigationFolderId);
                // The created investigation's id and name are recorded on the log entry before it
                // is marked successful.
                actionLogItem.EntityId = investigation.InvestigationId;
                actionLogItem.EntityName = investigation.Name;

                ActionLogScoped?.OutcomeSuccess(actionLogItem);

                CreatingInvestigation = false;
                // The parent is told to close the dialog before navigation to the new
                // investigation's route.
                await OnCloseDialog.InvokeAsync(false);
                Navigator?.NavigateTo($"/investigations/{investigation.InvestigationId}", false);
            }
            catch (Exception ex)
            {
                // Any exception from validation, creation or navigation lands here: the loading
                // state is cleared, the error is shown and the action is logged as failed.
                CreatingInvestigation = false;
                MessageService?.ShowError(ex);
                ActionLogScoped?.OutcomeError(actionLogItem, ex);
            }
        }

        /// <summary>
        /// Rebuilds the tenant's group lists for a picked dataset, making sure a group named after
        /// the dataset's process name appears, then projects the groups for display and preselects
        /// the matching one.
        /// </summary>
        private void GetGroups (TblDataset dataset)
        {
            try
            {
                ArgumentNullException.ThrowIfNull(dataset);

                // The lists are emptied first so a failed lookup leaves no groups from an earlier
                // pick.
                SelectedGroups = [];
                Groups = [];
                ExistingGroups = [];

                Groups = DbService?.Database?.Groups?.GetAllGroups(ApplicationState.GetCurrentTenantId())?.ToList();

                // Matching ignores case: a process name "Sales" finds an existing group "sales",
                // so NewGroup is set to null and no group is added.
                var newGroup = Groups?.FirstOrDefault(x => string.Equals(x.Name, dataset.ProcessName, StringComparison.OrdinalIgnoreCase));

                if (newGroup == null)
                {
                    // With no match, an in-memory group is built with the current user as its only
                    // member and appended to Groups; nothing in this method stores it in the
                    // database.
                    NewGroup = new TblGroup
                    {
                        GroupId = Guid.NewGuid(),
                        TenantId = ApplicationState.GetCurrentTenantId(),
                        Name = dataset.ProcessName,
                        Description = "",
                        CreatedBy = ApplicationState.GetCurrentUserId(),
                        DefaultGroup = false,
                    };
                    if (NewGroup != null)
                    {
                        NewGroup.TblGroupUsers.Add(new TblGroupUser
                        {
                            User = ApplicationState.GetCurrentUser(),
                            UserId = ApplicationState.GetCurrentUserId(),
                            Group = NewGroup,
                            GroupId = NewGroup.GroupId,
                        });
                        Groups?.Add(NewGroup);
                    }
                }
                else
                {
                    NewGroup = null;
                }

                if (Groups != null)
                {
                    // Only the first group whose name contains '~' is removed.
                    var generated = Groups.FirstOrDefault(x => x != null && !string.IsNullOrEmpty(x.Name) && x.Name.Contains('~'));
                    if (generated != null)
                    {
                        Groups.Remove(generated);
                    }

                    // Default groups sort first, then by name: default Z plus non-default B and A
                    // become Z, A, B.
                    Groups = Groups.OrderByDescending(e => e.DefaultGroup).ThenBy(e => e.Name).ToList();
                }

                // Each group becomes a UserGroup whose members carry the user's emails, id and
                // display name.
                UserGroups = Groups?.Select(x => new UserGroup()
                {
                    DefaultGroup = x.DefaultGroup,
                    Id = x.GroupId,
                    Name = x.Name,
                    Users = x.TblGroupUsers.Select(u => new UserGroupItem ()
                    {
                        UserEmail = u.User.Emails,
                        UserId = u.User.UserId,
                        UserName = u.User.DisplayName
                    }).ToList()
                }).ToList();

                // Preselection takes ExistingGroups when it has entries; otherwise it selects the
                // ids of groups named like the process, which includes NewGroup when one was
                // appended.
                if (ExistingGroups != null && ExistingGroups.Any())
                {
                    SelectedGroups = ExistingGroups.ToArray();
                }
                else if (dataset != null)
                {
                    SelectedGroups = Groups?
                        .Where(x => string.Equals(x.Name, dataset.ProcessName, StringComparison.OrdinalIgnoreCase))
                        .Select(g => g.GroupId.ToString())
                        .ToArray();
                }
            }
            catch (Exception ex)
            {
                // Errors are shown rather than thrown, leaving the group properties as far as they
                // were assigned.
                MessageService?.ShowError(ex);
            }
        }

        /// <summary>
        /// Handles a pick in the dataset-selection list.
        /// </summary>
        private void HandleDatasetItemClick(TblDataset dataset)
        {
            DatasetName = dataset.DatasetName;
            // The dataset name is copied into the investigation name only when the user has not
            // typed one, so a typed name is kept; an empty name plus dataset "Claims" gives both
            // fields "Claims".
            if (string.IsNullOrEmpty(InvestigationName))
            {
                char[] charArray = new char[DatasetName.Length];
                DatasetName.CopyTo(0, charArray, 0, charArray.Length);
                InvestigationName = new string(charArray);
            }
            // The selection dialog is closed before groups are loaded, and StateHasChanged redraws
            // the form with the new values.
            DatasetDialogVisible = false;
            GetGroups(dataset);
            StateHasChanged();
        }

        /// <summary>
        /// Closing is delegated to the parent through OnCloseDialog; ShowNewInvestigationDialog
        /// changes only when the parent passes a new value.
        /// </summary>
        private void HandleOnCloseNewDialog ()
        {
            OnCloseDialog.InvokeAsync(false);
        }

        #endregion Structural methods

        /// <summary>
        /// Set by GetGroups to the in-memory group added for the dataset's process name, or null
        /// when one already exists.
        /// </summary>
        public TblGroup? NewGroup { get; private set; }
        /// <summary>
        /// Drives the Loading state of the Create button.
        /// </summary>
        public bool CreatingInvestigation { get; private set; }
        public List<TblInvestigationFolder>? Folders { get; private set; }

        /// <summary>
        /// Two-way bound to the folder dropdown's SelectedItem and read on submit.
        /// </summary>
        public TblInvestigationFolder? CurrentFolder
        {
            get; set;
        }

        /// <summary>
        /// Sequence numbers are fixed constants so Blazor's diffing can match frames between
        /// renders; the body uses 10 to 68, the footer 69 to 83 and the selection dialog 84 onward,
        /// keeping the hand-split fragments in separate ranges.
        /// </summary>
        protected override void BuildRenderTree (RenderTreeBuilder builder)
        {
            builder.OpenComponent<SuperDialog>(0);
            builder.AddComponentParameter(1, "Width", "45%");
            builder.AddComponentParameter(2, "IsDialogShown", ShowNewInvestigationDialog);
            builder.AddComponentParameter(3, "HideCloseButton", true);
            builder.AddComponentParameter(4, "OnCloseDialog", EventCallback.Factory.Create(this, HandleOnCloseNewDialog));
            builder.AddAttribute(5, "Header", (RenderFragment)(header =>
            {
                header.OpenElement(6, "div");
                header.AddAttribute(7, "class", "tw-font-Poppins tw-font-semibold tw-text-xl");
                header.AddContent(8, L["Investigation.AddInvestigation"].Value);
                header.CloseElement();
            }));
            builder.AddAttribute(9, "Body", (RenderFragment)BuildNewInvestigationBody);
            builder.AddAttribute(69, "Footer", (RenderFragment)BuildNewInvestigationFooter);
            builder.CloseComponent();

            // Because the nested dialog is only added while visible, the selection list component
            // is created fresh each time it opens and removed when it closes.
            if (DatasetDialogVisible)
            {
                builder.OpenComponent<SuperDialog>(84);
                builder.AddComponentParameter(85, "IsDialogShown", DatasetDialogVisible);
                builder.AddComponentParameter(86, "OnCloseDialog", EventCallback.Factory.Create(this, HandleOnCloseDatasetDialog));
                builder.AddComponentParameter(87, "Width", "70%");
                builder.AddComponentParameter(88, "Height", "60%");
                builder.AddAttribute(89, "Header", (RenderFragment)(header =>
                {
                    header.OpenElement(90, "div");
                    header.AddAttribute(91, "class", "tw-font-Poppins tw-font-semibold tw-text-xl");
                    header.AddContent(92, L["Investigation.SelectDataset"].Value);
                    header.CloseElement();
                }));
                builder.AddAttribute(93, "Body", (RenderFragment)(body =>
                {
                    body.OpenComponent<DatasetSelectionListComponent>(94);
                    // The selection list reports the clicked dataset to HandleDatasetItemClick and
                    // is asked to hide original datasets.
                    body.AddComponentParameter(95, "OnDatasetClick", EventCallback.Factory.Create<TblDataset>(this, HandleDatasetItemClick));
                    body.AddComponentParameter(96, "HideOriginalDataset", true);
                    body.CloseComponent();
                }));
                builder.CloseComponent();
            }
        }

        /// <summary>
        /// Lays out the name input, the description area, the dataset picker and the folder picker
        /// in one vertical column.
        /// </summary>
        private void BuildNewInvestigationBody (RenderTreeBuilder body)
        {
            body.OpenElement(10, "div");
            body.AddAttribute(11, "class", "tw-flex tw-flex-col tw-h-full tw-w-full tw-space-y-3");

            body.OpenComponent<ValdetorSimpleInputText>(12);
            body.AddComponentParameter(13, "LabelText", L["Label.Name"].Value);
            body.AddComponentParameter(14, "PlaceHolderText", L["Investigation.EnterInvestigationName"].Value);
            body.AddComponentParameter(15, "Value", InvestigationName);
            // Each ValueChanged callback writes the edited text back into the matching property,
            // which is the value HandleFormSubmit validates.
            body.AddComponentParameter(16, "ValueChanged", EventCallback.Factory.Create<string>(this, value => InvestigationName = value));
            body.CloseComponent();

            body.OpenComponent<ValdetorSimpleInputTextArea>(18);
            body.AddComponentParameter(19, "LabelText", L["Label.Description"].Value);
            body.AddComponentParameter(20, "Rows", (int?)10);
            body.AddComponentParameter(21, "PlaceHolderText", L["Investigation.EnterInvestigationDescription"].Value);
            body.AddComponentParameter(22, "Value", InvestigationDescription);
            body.AddComponentParameter(23, "ValueChanged", EventCallback.Factory.Create<string>(this, value => InvestigationDescription = value));
            body.CloseComponent();

            body.OpenElement(25, "div");
            body.AddAttribute(26, "class", "tw-w-full tw-space-y-1");
            body.OpenComponent<ValdetorLabel>(27);
            body.AddComponentParameter(28, "LabelText", L["Label.Dataset"].Value);
            body.CloseComponent();
            body.OpenElement(30, "div");
            body.AddAttribute(31, "class", "tw-w-full tw-flex tw-space-x-2");
            body.OpenComponent<ValdetorSimpleInputText>(32);
            // The dataset box is marked readonly and, like the button beside it, opens the
            // selection dialog when clicked.
            body.AddComponentParameter(33, "readonly", true);
            body.AddComponentParameter(34, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { DatasetDialogVisible = true; }));
            body.AddComponentParameter(35, "Value", DatasetName);
            body.AddComponentParameter(36, "ValueChanged", EventCallback.Factory.Create<string>(this, value => DatasetName = value));
            body.CloseComponent();
            body.OpenComponent<SuperButton>(38);
            body.AddComponentParameter(39, "ButtonStyle", ButtonStyle.Outline);
            body.AddComponentParameter(40, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { DatasetDialogVisible = true; }));
            body.AddAttribute(41, "ChildContent", (RenderFragment)(content => content.AddContent(42, L["Investigation.SelectDataset"].Value)));
            body.CloseComponent();
            body.CloseElement();
            body.CloseElement();

            body.OpenElement(44, "div");
            body.AddAttribute(45, "class", "tw-w-full tw-space-y-1");
            body.OpenComponent<ValdetorLabel>(46);
            body.AddComponentParameter(47, "LabelText", L["Label.Folder"].Value);
            body.CloseComponent();
            body.OpenElement(49, "div");
            body.AddAttribute(50, "class", "tw-w-full tw-flex tw-space-x-2");
            body.OpenElement(51, "div");
            body.AddAttribute(52, "class", "tw-grow");
            body.OpenComponent<ValdetorDropdownObjectSingle<TblInvestigationFolder>>(53);
            // The dropdown shows each folder's FolderName and writes the chosen folder into
            // CurrentFolder.
            body.AddComponentParameter(54, "DisplayNameFieldSelector", new Func<TblInvestigationFolder, string?>(x => x?.FolderName));
            body.AddComponentParameter(55, "Items", Folders);
            body.AddComponentParameter(56, "ItemsChanged", EventCallback.Factory.Create<List<TblInvestigationFolder>>(this, value => Folders = value));
            body.AddComponentParameter(57, "SelectedItem", CurrentFolder);
            body.AddComponentParameter(58, "SelectedItemChanged", EventCallback.Factory.Create<TblInvestigationFolder>(this, value => CurrentFolder = value));
            body.CloseComponent();
            body.CloseElement();

            // The add-folder button appears only for users meeting ManageTenantsPolicy, and it is
            // rendered disabled.
            body.OpenComponent<AuthorizeView>(60);
            body.AddComponentParameter(61, "Policy", "ManageTenantsPolicy");
            body.AddAttribute(62, "Authorized", (RenderFragment<AuthenticationState>)(context => authorized =>
            {
                authorized.OpenComponent<SuperButton>(63);
                authorized.AddComponentParameter(64, "Disabled", true);
                authorized.AddComponentParameter(65, "ButtonStyle", ButtonStyle.Outline);
                authorized.AddComponentParameter(66, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { DatasetDialogVisible = true; }));
                authorized.AddAttribute(67, "ChildContent", (RenderFragment)(content => content.AddContent(68, L["Investigation.AddNewFolder"].Value)));
                authorized.CloseComponent();
            }));
            body.CloseComponent();
            body.CloseElement();
            body.CloseElement();

            body.CloseElement();
        }

        /// <summary>
        /// Cancel uses the same close path as the dialog itself; Create runs HandleFormSubmit and
        /// shows loading while CreatingInvestigation is true.
        /// </summary>
        private void BuildNewInvestigationFooter (RenderTreeBuilder footer)
        {
            footer.OpenElement(70, "div");
            footer.AddAttribute(71, "class", "tw-w-full tw-flex tw-space-x-2 tw-justify-end");

            footer.OpenComponent<SuperButton>(72);
            footer.AddComponentParameter(73, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleOnCloseNewDialog));
            footer.AddComponentParameter(74, "ButtonStyle", ButtonStyle.Outline);
            footer.AddComponentParameter(75, "ButtonClassColor", "danger");
            footer.AddAttribute(76, "ChildContent", (RenderFragment)(content => content.AddContent(77, L["Action.Cancel"].Value)));
            footer.CloseComponent();

            footer.OpenComponent<SuperButton>(79);
            footer.AddComponentParameter(80, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleFormSubmit));
            footer.AddComponentParameter(81, "Loading", CreatingInvestigation);
            footer.AddAttribute(82, "ChildContent", (RenderFragment)(content => content.AddContent(83, L["Action.Create"].Value)));
            footer.CloseComponent();

            footer.CloseElement();
        }
    }
}

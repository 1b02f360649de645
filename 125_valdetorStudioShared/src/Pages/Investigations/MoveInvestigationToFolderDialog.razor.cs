/*
 * Renders a dialog that moves the current investigation into an existing folder, into a newly
 * created folder, or back out of any folder. After the first render it loads the current project's
 * folders and clears the loading flag, and the body then shows one of three states. While loading
 * it shows a spinner. If folders exist it shows a folder picker. If there are none it shows name
 * and description inputs for a new folder. Save runs MoveToFolder, which writes the
 * investigation's folder id, notifies the parent through OnSubmitClick and then raises
 * OnDialogClose.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using valdetor.DatabaseRepository;
using valdetor.DatabaseRepository.Models;
using valdetor.Engine.Blocks;
using valdetor.Studio.Shared.Resources;
using valdetor.Super.Components.Button;
using valdetor.Super.Components.Dialog;
using valdetor.Super.Components.Select;
using valdetor.Super.Components.Status;

namespace valdetor.Studio.Shared.Pages.Investigations
{
    public class MoveInvestigationToFolderDialog : ComponentBase
    {
        /// <summary>
        /// Shared by the new-folder text input and the description textarea; the textarea appends a
        /// resize class.
        /// </summary>
        private const string InputClass = "tw-bg-background tw-text-bodytext tw-rounded-lg focus:tw-ring-0 focus:tw-border-containerwrapper  tw-w-full tw-p-2 placeholder:tw-text-bodytext/50";
        private const string LabelClass = "tw-font-Poppins tw-font-medium tw-text-sm tw-text-secondary";

        [CascadingParameter]
        public ValdetorApplicationState ApplicationState { get; set; }

        [Parameter]
        public EventCallback OnDialogClose { get; set; }

        [Parameter]
        public EventCallback OnSubmitClick { get; set; }

        [Parameter]
        public String Width { get; set; }

        /// <summary>
        /// Only its InvestigationId is read; the record that gets updated is re-read from the
        /// database in MoveToFolder.
        /// </summary>
        [Parameter]
        public ValdetorInvestigation CurrentInvestigation { get; set; }

        [Inject] public required ValdetorDbService DbService { get; set; }

        [Inject]
        public required IStringLocalizer<SharedResources> L { get; set; }

        private List<TblInvestigationFolder> Folders { get; set; }

        /// <summary>
        /// Holds the picker's raw string value; an empty string stands for the "main page" option.
        /// </summary>
        private string SelectedFolderId { get; set; }

        /// <summary>
        /// Initialized to an empty string; any non-empty value here makes MoveToFolder create a new
        /// folder instead of using SelectedFolderId.
        /// </summary>
        private string NewFolderName { get; set; }

        private string NewFolderDescription { get; set; }

        private bool IsLoading { get; set; }

        protected override void OnInitialized()
        {
            Folders = new List<TblInvestigationFolder>();
            // Starts true so the first render shows the spinner until OnAfterRender has loaded the
            // folders.
            IsLoading = true;
            NewFolderName = string.Empty;
            SelectedFolderId = string.Empty;
        }

        /// <summary>
        /// The folders are fetched synchronously after the first render, and StateHasChanged is
        /// required because OnAfterRender does not trigger another render by itself.
        /// </summary>
        protected override void OnAfterRender(bool firstRender)
        {
            if (firstRender)
            {
                var projectId = ApplicationState.GetCurrentProjectId();
                Folders = DbService.Database.InvestigationFolders.GetAllByProjectId(projectId);
                IsLoading = false;
                StateHasChanged();
            }
        }

        /// <summary>
        /// Picks the target folder, persists the change, and then notifies the parent before
        /// closing, so OnSubmitClick runs before OnDialogClose.
        /// </summary>
        private async Task MoveToFolder()
        {
            // Stays null when no folder is chosen, and a null folder clears the investigation's
            // folder id.
            TblInvestigationFolder? folder = null;

            // A typed folder name takes priority over the picker. The name input is only rendered
            // when the project has no folders, so with existing folders this branch is not
            // reached.
            if (!String.IsNullOrEmpty(NewFolderName))
            {
                folder = DbService.Database.InvestigationFolders.Add(CreateFolder());
            }
            else
            {
                // The "main page" option posts an empty string, which fails TryParse; the folder
                // therefore stays null and the investigation ends up outside any folder.
                // Guid.Empty is treated the same way.
                if (Guid.TryParse(SelectedFolderId, out Guid folderId) && folderId != Guid.Empty)
                {
                    folder = DbService.Database.InvestigationFolders.GetById(folderId);
                }
            }
            var investigation = DbService.Database.Investigations.Find(CurrentInvestigation.InvestigationId);
            if (folder != null)
            {
                investigation.InvestigationFolderId = folder.InvestigationFolderId;
            }
            else
            {
                investigation.InvestigationFolderId = null;
            }
            // Writes the folder change back through the repository; assigning the property alone
            // does not persist it.
            DbService.Database.Investigations.Update(investigation);

            await OnSubmitClick.InvokeAsync();
           await HandleOnCloseDialog();

        }

        private void HandleOnSelectedFolderChange(String args)
        {
            SelectedFolderId = args;
        }

        /// <summary>
        /// Builds the folder in memory with a fresh Guid, the current project and user ids, and a
        /// UTC timestamp; the caller persists it with InvestigationFolders.Add.
        /// </summary>
        private TblInvestigationFolder CreateFolder()
        {
            var folder = new TblInvestigationFolder
            {
                InvestigationFolderId = Guid.NewGuid(),
                FolderName = NewFolderName,
                FolderDescription = NewFolderDescription,
                ProjectId = ApplicationState.GetCurrentProjectId(),
                DateCreated = DateTime.UtcNow,
                CreatedBy = ApplicationState.GetCurrentUserId()
            };
            return folder;
        }

        private async Task HandleOnCloseDialog()
        {
            await OnDialogClose.InvokeAsync();
        }

        /// <summary>
        /// Header, Body and Footer are handed to SuperDialog as delegates over this component's
        /// methods, so each render of them reads the current field values. Sequence numbers are
        /// kept distinct across all three fragments.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<SuperDialog>(0);
            builder.AddComponentParameter(1, "OnCloseDialog", EventCallback.Factory.Create(this, HandleOnCloseDialog));
            builder.AddComponentParameter(2, "IsDialogShown", true);
            builder.AddComponentParameter(3, "Width", Width);
            builder.AddAttribute(4, "Header", (RenderFragment)RenderHeader);
            builder.AddAttribute(8, "Body", (RenderFragment)RenderBody);
            builder.AddAttribute(64, "Footer", (RenderFragment)RenderFooter);
            builder.CloseComponent();
        }

        private void RenderHeader(RenderTreeBuilder builder)
        {
            builder.OpenElement(5, "div");
            builder.AddAttribute(6, "class", "tw-font-Poppins tw-font-semibold tw-text-xl");
            builder.AddContent(7, L["Investigation.MoveInvestigation"].Value);
            builder.CloseElement();
        }

        private void RenderBody(RenderTreeBuilder builder)
        {
            // While loading, only the spinner is rendered and the picker and inputs are skipped.
            if (IsLoading)
            {
                builder.OpenElement(9, "div");
                builder.AddAttribute(10, "class", "tw-flex tw-justify-center tw-w-full tw-h-24");
                builder.OpenComponent<SuperLoadingComponent>(11);
                builder.AddComponentParameter(12, "Text", L["Status.Loading"].Value);
                builder.CloseComponent();
                builder.CloseElement();
                return;
            }

            // With at least one folder, only the picker is rendered, and the early return keeps
            // the new-folder inputs out of the tree.
            if (Folders.Any())
            {
                builder.OpenElement(13, "div");
                builder.AddAttribute(14, "class", "tw-flex tw-flex-col tw-h-full");
                builder.OpenElement(15, "div");
                builder.AddAttribute(16, "class", "form-group tw-w-full");
                builder.OpenElement(17, "label");
                builder.AddAttribute(18, "class", LabelClass);
                builder.AddAttribute(19, "for", "folderName");
                builder.AddContent(20, L["Label.Folder"].Value);
                builder.CloseElement();

                builder.OpenComponent<SuperSelect<Guid>>(22);
                builder.AddComponentParameter(23, "ValueField", "value");
                builder.AddComponentParameter(24, "Value", SelectedFolderId);
                builder.AddComponentParameter(25, "ValueChanged", EventCallback.Factory.Create<string>(this, HandleOnSelectedFolderChange));
                builder.AddAttribute(26, "ChildContent", (RenderFragment)RenderFolderOptions);
                builder.CloseComponent();

                builder.CloseElement();
                builder.CloseElement();
                return;
            }

            // With no folders at all, the user can only type a new folder, and saving with an
            // empty name moves the investigation out of any folder.
            builder.OpenElement(33, "div");
            builder.AddAttribute(34, "class", "tw-flex tw-flex-col tw-h-full");
            builder.OpenElement(35, "div");
            builder.AddAttribute(36, "class", "form-group tw-w-full");
            builder.OpenElement(37, "label");
            builder.AddAttribute(38, "class", LabelClass);
            builder.AddAttribute(39, "for", "folderName");
            builder.AddContent(40, L["Label.Folder"].Value);
            builder.CloseElement();
            builder.OpenElement(42, "input");
            builder.AddAttribute(43, "type", "text");
            builder.AddAttribute(44, "class", InputClass);
            builder.AddAttribute(45, "placeholder", L["Investigation.EnterTextHere"].Value);
            builder.AddAttribute(46, "value", BindConverter.FormatValue(NewFolderName));
            // The binder assigns NewFolderName on the DOM change event, which fires when the field
            // loses focus after an edit, not on every keystroke.
            builder.AddAttribute(47, "onchange", EventCallback.Factory.CreateBinder(this, (string value) => NewFolderName = value, NewFolderName));
            // Tells the renderer that the onchange handler updates the value attribute, so the
            // two-way binding is not overwritten by a stale value.
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(49, "div");
            builder.AddAttribute(50, "class", "tw-flex tw-flex-col tw-h-72");
            builder.OpenElement(51, "label");
            builder.AddAttribute(52, "class", "tw-font-Poppins tw-font-medium tw-text-sm");
            builder.AddAttribute(53, "for", "investigationDescription");
            builder.AddContent(54, L["Investigation.FolderDescription"].Value);
            builder.CloseElement();
            builder.OpenElement(56, "textarea");
            builder.AddAttribute(57, "type", "text");
            builder.AddAttribute(58, "class", InputClass + " tw-resize-none");
            builder.AddAttribute(59, "id", "folderDescription");
            builder.AddAttribute(60, "placeholder", L["Investigation.EnterInvestigationDescription"].Value);
            builder.AddAttribute(61, "rows", "12");
            builder.AddAttribute(62, "value", BindConverter.FormatValue(NewFolderDescription));
            builder.AddAttribute(63, "onchange", EventCallback.Factory.CreateBinder(this, (string value) => NewFolderDescription = value, NewFolderDescription));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// The first option has an empty value and maps to no folder in MoveToFolder. Each folder
        /// option carries its id formatted as a hyphenated Guid string, which Guid.TryParse
        /// accepts.
        /// </summary>
        private void RenderFolderOptions(RenderTreeBuilder builder)
        {
            builder.OpenElement(27, "option");
            builder.AddAttribute(28, "value", string.Empty);
            builder.AddContent(29, L["Investigation.MainPage"].Value);
            builder.CloseElement();

            foreach (var folder in Folders)
            {
                builder.OpenElement(30, "option");
                builder.AddAttribute(31, "value", $"{folder.InvestigationFolderId}");
                builder.AddContent(32, folder.FolderName);
                builder.CloseElement();
            }
        }

        private void RenderFooter(RenderTreeBuilder builder)
        {
            builder.OpenElement(65, "div");
            builder.AddAttribute(66, "class", "tw-flex tw-justify-end tw-w-full tw-space-x-2");

            builder.OpenComponent<SuperButton>(67);
            // Cancel only raises OnDialogClose, so nothing is saved and OnSubmitClick is not
            // invoked.
            builder.AddComponentParameter(68, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleOnCloseDialog));
            builder.AddComponentParameter(69, "ButtonStyle", ButtonStyle.Outline);
            builder.AddComponentParameter(70, "ButtonClassColor", "danger");
            builder.AddAttribute(71, "ChildContent", (RenderFragment)(content => content.AddContent(72, L["Action.Cancel"].Value)));
            builder.CloseComponent();

            builder.OpenComponent<SuperButton>(74);
            builder.AddComponentParameter(75, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, MoveToFolder));
            builder.AddAttribute(76, "ChildContent", (RenderFragment)(content => content.AddContent(77, L["Action.Save"].Value)));
            builder.CloseComponent();

            builder.CloseElement();
        }
    }
}

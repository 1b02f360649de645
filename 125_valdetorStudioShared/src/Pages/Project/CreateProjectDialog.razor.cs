/*
 * A Blazor dialog, built in code rather than markup, that either creates a project or edits an
 * existing one. When ProjectId is supplied, OnInitialized loads that project, fills the name and
 * description, and switches to edit mode; otherwise the dialog creates. A submit from the footer
 * button or the Enter key goes to HandleEditProject or HandleCreateProject. These raise
 * CreatingProject, which swaps the form for a spinner, then check the name, call ProjectService
 * and show any failure through MessageService. On success the parent gets the project through
 * OnSubmit, and cancel or close goes to OnClose.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using valdetor.Blazor.SimpleComponents.Inputs;
using valdetor.DatabaseRepository;
using valdetor.DatabaseRepository.Models;
using valdetor.Shared.Services;
using valdetor.Studio.Shared.Components.AIProjectWizard.Models;
using valdetor.Studio.Shared.Services;
using valdetor.Studio.Shared.Resources;
using Microsoft.Extensions.Localization;
using valdetor.Studio.TenantCache;
using valdetor.Super.Components.Button;
using valdetor.Super.Components.Dialog;

namespace valdetor.Studio.Shared.Pages.Project
{
    public class CreateProjectDialog : ComponentBase
    {
        /// <summary>
        /// CSS classes for the dialog's header div, whose text depends on EditMode.
        /// </summary>
        private const string HeaderClass = "tw-font-Poppins tw-font-semibold tw-text-xl";

        /// <summary>
        /// Raw SVG markup shown while CreatingProject is true. AddMarkupContent inserts it
        /// unescaped, so it must stay well-formed markup.
        /// </summary>
        private const string SpinnerMarkup = "<svg xmlns=\"http://www.w3.org/2000/svg\" class=\"tw-fill-current tw-text-primary tw-h-12 tw-w-12 tw-animate-spin\" viewBox=\"0 0 24 24\"><path d=\"M13.75 22c0 .966-.783 1.75-1.75 1.75s-1.75-.784-1.75-1.75.783-1.75 1.75-1.75 1.75.784 1.75 1.75zm-1.75-22c-1.104 0-2 .896-2 2s.896 2 2 2 2-.896 2-2-.896-2-2-2zm10 10.75c.689 0 1.249.561 1.249 1.25 0 .69-.56 1.25-1.249 1.25-.69 0-1.249-.559-1.249-1.25 0-.689.559-1.25 1.249-1.25zm-22 1.25c0 1.105.896 2 2 2s2-.895 2-2c0-1.104-.896-2-2-2s-2 .896-2 2zm19-8c.551 0 1 .449 1 1 0 .553-.449 1.002-1 1-.551 0-1-.447-1-.998 0-.553.449-1.002 1-1.002zm0 13.5c.828 0 1.5.672 1.5 1.5s-.672 1.501-1.502 1.5c-.826 0-1.498-.671-1.498-1.499 0-.829.672-1.501 1.5-1.501zm-14-14.5c1.104 0 2 .896 2 2s-.896 2-2.001 2c-1.103 0-1.999-.895-1.999-2s.896-2 2-2zm0 14c1.104 0 2 .896 2 2s-.896 2-2.001 2c-1.103 0-1.999-.895-1.999-2s.896-2 2-2z\"></path></svg>";

        /// <summary>
        /// Supplied by an ancestor cascading value. The handlers use it for the current user id and
        /// email, the tenant id, cache updates and activity logging.
        /// </summary>
        [CascadingParameter]
        public required ValdetorApplicationState ApplicationState { get; set; }

        /// <summary>
        /// Invoked by the Cancel button, by the dialog's own close callback and by
        /// HandleAIWizardClose. The parent decides what closing means.
        /// </summary>
        [Parameter]
        public EventCallback OnClose { get; set; }
        
        /// <summary>
        /// Receives the created or updated project. After a success the dialog leaves
        /// CreatingProject true, so the spinner stays until the parent reacts.
        /// </summary>
        [Parameter]
        public EventCallback<TblProject> OnSubmit { get; set; }

        /// <summary>
        /// The id of the project to edit.
        /// </summary>
        [Parameter]
        public Guid? ProjectId { get; set; }

        /// <summary>
        /// Used for direct reads by id, both when loading the project to edit and when fetching a
        /// wizard-created project.
        /// </summary>
        [Inject]
        public required ValdetorDbService DbService { get; set; }

        [Inject]
        public required ProjectService ProjectService { get; set; }

        [Inject]
        public required MessageService MessageService { get; set; }

        /// <summary>
        /// Supplies the header, label, placeholder and button texts through keys such as
        /// Project.CreateProject.
        /// </summary>
        [Inject]
        public required IStringLocalizer<SharedResources> L { get; set; }

        /// <summary>
        /// Two-way bound to the name input. Before saving, the only check is that it is not null,
        /// empty or whitespace.
        /// </summary>
        public string ProjectName { get; set; }

        public string ProjectDescription { get; set; }

        /// <summary>
        /// Gates the UI. When true, the body shows the spinner, Cancel is disabled, the submit
        /// button shows Loading and HandleKeyDown ignores Enter.
        /// </summary>
        public bool CreatingProject { get; set; }

        /// <summary>
        /// The project being edited.
        /// </summary>
        public TblProject? ProjectToEdit {get; private set;}

        /// <summary>
        /// True if we are editing a project rather than creating one.
        /// </summary>
        public bool EditMode { get; set; }

        /// <summary>
        /// Only HandleCreateProject sets this, so during an edit the spinner's status line shows
        /// whatever value it already held.
        /// </summary>
        public string CurrentLoadingStatus { get; set; }

        /// <summary>
        /// True if we're using the AI Project Wizard instead of manual creation
        /// </summary>
        public bool IsAIProjectMode { get; set; }

        /// <summary>
        /// True if we should show the AI Project Wizard
        /// </summary>
        public bool ShowAIProjectWizard { get; set; }

        /// <summary>
        /// Check if current user is a valdetor.com user (for AI Project visibility)
        /// </summary>
        private bool IsValdetorUser
        {
            get
            {
                // A null email falls through the null-conditional call to the ?? and yields false.
                var userEmail = ApplicationState.GetCurrentUserEmail();
                // The suffix match ignores case, so an address differing from the suffix only in
                // letter case still counts.
                return userEmail?.EndsWith("@valdetor.com", StringComparison.OrdinalIgnoreCase) ?? false;
            }
        }

        protected override void OnInitialized()
        {
            // Load errors are shown rather than rethrown, so the dialog still renders. Example:
            // ProjectId is set but GetById returns null, so ThrowIfNull throws and the error is
            // shown. EditMode stays false and the empty form then creates a new project.
            try
            {
                if (ProjectId != null)
                {
                    var projectToEdit = DbService.Database.Projects.GetById(ProjectId.Value);

                    // Turns a missing row into an exception so the catch block reports it.
                    ArgumentNullException.ThrowIfNull(projectToEdit);
                    ProjectToEdit = projectToEdit;
                    ProjectName = projectToEdit.Name;
                    ProjectDescription = projectToEdit.Description;
                    // Set last, so any failure above leaves the dialog in create mode with nothing
                    // prefilled.
                    EditMode = true;
                }
            }
            catch (Exception ex)
            {
                MessageService.ShowError(ex);
            }
        }

        public async Task HandleClose()
        {
            // An EventCallback the parent never assigned completes without doing anything.
            await OnClose.InvokeAsync();
        }

        public async Task HandleEditProject()
        {
            try
            {
                // Needs OnInitialized to have loaded the project. If it did not, the exception
                // lands in the catch block below.
                ArgumentNullException.ThrowIfNull(ProjectToEdit, nameof(ProjectToEdit));
                
                // The flag goes up before validation, so every early exit below must lower it
                // again and re-render, or the form would stay hidden behind the spinner.
                CreatingProject = true;
                StateHasChanged();

                // Validate input before calling service
                if (string.IsNullOrWhiteSpace(ProjectName))
                {
                    // The name is checked here as well as in the service, so a blank name never
                    // reaches the update call.
                    MessageService.ShowError("A valid project name is required.");
                    CreatingProject = false;
                    StateHasChanged();
                    return;
                }

                // Use service-based update pattern with result object
                var updateResult = ProjectService.UpdateProjectWithResult(
                    projectId: ProjectToEdit.ProjectId,
                    name: ProjectName,
                    description: ProjectDescription,
                    updatedBy: ApplicationState.GetCurrentUserId()
                );

                if (!updateResult.Success)
                {
                    // The result's ErrorMessage may be null, hence the fixed fallback text.
                    MessageService.ShowError(updateResult.ErrorMessage ?? "Failed to update project");
                    CreatingProject = false;
                    StateHasChanged();
                    return;
                }

                TblProject updatedProject = updateResult.Project;

                // Update cache if project is loaded (preserves existing cache update logic)
                if (ValdetorCache.IsProjectInCache(updatedProject.ProjectId))
                {
                    await ApplicationState.UpdateProjectValuesInCache(updatedProject.ProjectId, updatedProject.Name,
                        updatedProject.Description);
                }

                // On this success path CreatingProject is not reset.
                await OnSubmit.InvokeAsync(updatedProject);
            }
            catch (Exception ex)
            {
                // Any exception, including a null ProjectToEdit, is shown. The flag is then
                // lowered so the user can retry.
                MessageService.ShowError(ex);
                CreatingProject = false;
                StateHasChanged();
            }
        }

        public async Task HandleCreateProject()
        {
            try
            {
                CreatingProject = true;
                // Shown under the spinner as the second line of status text.
                CurrentLoadingStatus = "Creating Project...";
                StateHasChanged();

                // Validate input before calling service
                if (string.IsNullOrWhiteSpace(ProjectName))
                {
                    MessageService.ShowError("A valid project name is required.");
                    CreatingProject = false;
                    StateHasChanged();
                    return;
                }

                // Use service-based creation pattern with result object
                var creationResult = ProjectService.CreateProjectWithResult(
                    tenantId: ApplicationState.GetCurrentTenantId(),
                    name: ProjectName,
                    description: ProjectDescription,
                    createdBy: ApplicationState.GetCurrentUserId()
                );

                if (!creationResult.Success)
                {
                    // Same fallback as in the edit path when the service gives no message.
                    MessageService.ShowError(creationResult.ErrorMessage ?? "Failed to create project");
                    CreatingProject = false;
                    StateHasChanged();
                    return;
                }

                TblProject newProject = creationResult.Project;

                // Logged only after creation succeeded, using the name as the user typed it in
                // ProjectName.
                ApplicationState.SendEntityGlobalLogSession("AddProject", "Project", "Added project: " + ProjectName);
                
                await OnSubmit.InvokeAsync(newProject);
            }
            catch (Exception ex)
            {
                MessageService.ShowError(ex);
                CreatingProject = false;
                StateHasChanged();
            }
        }

        /// <summary>
        /// Code names the physical key, so both the main and the numpad Enter keys submit. Presses
        /// are ignored while a save is running, and EditMode decides which handler runs.
        /// </summary>
        private async Task HandleKeyDown(KeyboardEventArgs args)
        {
            if (!CreatingProject)
            {
                if (args.Code == "Enter" || args.Code == "NumpadEnter")
                {
                    if (EditMode)
                    {
                        await HandleEditProject();
                    }
                    else
                    {
                        await HandleCreateProject();
                    }
                }
            }
        }

        /// <summary>
        /// Starts the AI Project Wizard
        /// </summary>
        private void StartAIProjectWizard()
        {
            ShowAIProjectWizard = true;
        }

        /// <summary>
        /// Handles closing the AI Project Wizard
        /// </summary>
        private async Task HandleAIWizardClose()
        {
            // Hides the wizard and then closes the whole dialog through the same OnClose callback
            // as Cancel.
            ShowAIProjectWizard = false;
            await OnClose.InvokeAsync();
        }

        /// <summary>
        /// Handles successful AI project creation
        /// </summary>
        /// <param name="result">The AI project creation result</param>
        private async Task HandleAIProjectCreated(AIProjectCreationResult result)
        {
            // A failed result, a missing ProjectId or a project that cannot be found all end here
            // silently, with nothing logged and OnSubmit not called. Only a project re-read from
            // the database is passed on.
            if (result.Success)
            {
                // Get the created project and call OnSubmit
                if (result.ProjectId.HasValue)
                {
                    var project = DbService.Database.Projects.GetById(result.ProjectId.Value);
                    if (project != null)
                    {
                        ApplicationState.SendEntityGlobalLogSession("AddProject", "Project", "Added AI project: " + result.ProjectName);
                        await OnSubmit.InvokeAsync(project);
                    }
                }
            }
        }

        /// <summary>
        /// Sequence numbers are fixed literals tied to source positions, so Blazor's diff can match
        /// frames between renders. The content at a given number must stay the same kind on every
        /// render. Each RenderFragment gets its own builder, yet the numbers here stay distinct
        /// throughout.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<SuperDialog>(0);
            builder.AddComponentParameter(1, "Width", "45%");
            // Fixed at true, so the dialog is open whenever this component is rendered, and the
            // parent controls visibility by rendering it or not.
            builder.AddComponentParameter(2, "IsDialogShown", true);
            builder.AddComponentParameter(3, "HideCloseButton", true);
            // Closing the dialog runs the same handler as the Cancel button.
            builder.AddComponentParameter(4, "OnCloseDialog", EventCallback.Factory.Create(this, HandleClose));

            // The fragment reads EditMode when it runs, so the title follows the mode on each
            // render.
            RenderFragment header = headerBuilder =>
            {
                headerBuilder.OpenElement(6, "div");
                headerBuilder.AddAttribute(7, "class", HeaderClass);
                headerBuilder.AddContent(8, EditMode ? L["Project.EditProject"].Value : L["Project.CreateProject"].Value);
                headerBuilder.CloseElement();
            };
            builder.AddComponentParameter(5, "Header", header);

            RenderFragment body = bodyBuilder =>
            {
                bodyBuilder.OpenElement(13, "div");
                bodyBuilder.AddAttribute(14, "class", "tw-flex tw-flex-col tw-h-full tw-w-full tw-space-y-3");

                // The spinner and the input form are mutually exclusive, so field values are not
                // shown while a save is running. They stay in ProjectName and ProjectDescription.
                if (CreatingProject)
                {
                    bodyBuilder.OpenElement(15, "div");
                    bodyBuilder.AddAttribute(16, "class", "tw-w-full tw-h-full tw-flex tw-flex-col tw-items-center tw-justify-center tw-space-y-3 tw-font-Roboto");
                    bodyBuilder.AddMarkupContent(17, SpinnerMarkup);

                    bodyBuilder.OpenElement(18, "div");
                    bodyBuilder.AddAttribute(19, "class", "tw-flex tw-flex-col tw-items-center tw-justify-center tw-space-y-5");

                    bodyBuilder.OpenElement(20, "span");
                    bodyBuilder.AddAttribute(21, "class", "tw-font-Poppins tw-font-semibold tw-text-lg tw-text-primary");
                    bodyBuilder.AddContent(22, L["Project.WorkInProgress"].Value);
                    bodyBuilder.CloseElement();

                    bodyBuilder.OpenElement(24, "span");
                    bodyBuilder.AddAttribute(25, "class", "tw-font-Poppins tw-font-semibold tw-text-md tw-text-headertext tw-text-center");
                    bodyBuilder.AddContent(26, CurrentLoadingStatus);
                    bodyBuilder.CloseElement();

                    bodyBuilder.CloseElement();
                    bodyBuilder.CloseElement();
                }
                else
                {
                    bodyBuilder.OpenComponent<ValdetorSimpleInputText>(27);
                    bodyBuilder.AddComponentParameter(28, "LabelText", L["Label.Name"].Value);
                    bodyBuilder.AddComponentParameter(29, "InvokeCallbackOnChange", true);
                    bodyBuilder.AddComponentParameter(30, "PlaceHolderText", L["Project.EnterProjectName"].Value);
                    bodyBuilder.AddComponentParameter(31, "FocusOnRender", true);
                    // Enter handling is attached to the name input only, so Enter in the
                    // description area still inserts a newline.
                    bodyBuilder.AddComponentParameter(32, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, HandleKeyDown));
                    bodyBuilder.AddComponentParameter(33, "Value", ProjectName);
                    // ValueChanged writes straight back into ProjectName. With
                    // InvokeCallbackOnChange set, the property follows the user's edits, which is
                    // what the Enter shortcut reads when it submits.
                    bodyBuilder.AddComponentParameter(34, "ValueChanged", EventCallback.Factory.Create<string>(this, value => ProjectName = value));
                    bodyBuilder.CloseComponent();

                    bodyBuilder.OpenComponent<ValdetorSimpleInputTextArea>(36);
                    bodyBuilder.AddComponentParameter(37, "LabelText", L["Label.Description"].Value);
                    bodyBuilder.AddComponentParameter(38, "Rows", (int?)10);
                    bodyBuilder.AddComponentParameter(39, "PlaceHolderText", L["Project.EnterProjectDescription"].Value);
                    bodyBuilder.AddComponentParameter(40, "Value", ProjectDescription);
                    // Same two-way binding for the description, which has no validation and may
                    // stay null.
                    bodyBuilder.AddComponentParameter(41, "ValueChanged", EventCallback.Factory.Create<string>(this, value => ProjectDescription = value));
                    bodyBuilder.CloseComponent();
                }

                bodyBuilder.CloseElement();
            };
            builder.AddComponentParameter(12, "Body", body);

            RenderFragment footer = footerBuilder =>
            {
                footerBuilder.OpenElement(43, "div");
                footerBuilder.AddAttribute(44, "class", "tw-w-full tw-flex tw-space-x-2 tw-justify-end");

                footerBuilder.OpenComponent<SuperButton>(45);
                footerBuilder.AddComponentParameter(46, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleClose));
                footerBuilder.AddComponentParameter(47, "ButtonStyle", ButtonStyle.Outline);
                // Cancel is disabled during a save, so OnClose cannot fire while a service call is
                // running.
                footerBuilder.AddComponentParameter(48, "Disabled", CreatingProject);
                footerBuilder.AddComponentParameter(49, "ButtonClassColor", "danger");
                footerBuilder.AddComponentParameter(50, "ChildContent", (RenderFragment)(content => content.AddContent(51, L["Action.Cancel"].Value)));
                footerBuilder.CloseComponent();

                // The label and the handler of the primary button follow EditMode, which
                // OnInitialized settles before the first render.
                if (EditMode)
                {
                    footerBuilder.OpenComponent<SuperButton>(52);
                    footerBuilder.AddComponentParameter(53, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleEditProject));
                    footerBuilder.AddComponentParameter(54, "Loading", CreatingProject);
                    footerBuilder.AddComponentParameter(55, "ChildContent", (RenderFragment)(content => content.AddContent(56, L["Action.Update"].Value)));
                    footerBuilder.CloseComponent();
                }
                else
                {
                    footerBuilder.OpenComponent<SuperButton>(57);
                    footerBuilder.AddComponentParameter(58, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleCreateProject));
                    footerBuilder.AddComponentParameter(59, "Loading", CreatingProject);
                    footerBuilder.AddComponentParameter(60, "ChildContent", (RenderFragment)(content => content.AddContent(61, L["Action.Create"].Value)));
                    footerBuilder.CloseComponent();
                }

                footerBuilder.CloseElement();
            };
            // Header, Body and Footer are all fragments given to SuperDialog, which decides where
            // each is placed.
            builder.AddComponentParameter(42, "Footer", footer);

            builder.CloseComponent();
        }
    }
}

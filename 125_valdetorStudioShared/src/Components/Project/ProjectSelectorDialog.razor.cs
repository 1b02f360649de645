/*
 * A modal component, built by hand in BuildRenderTree, that lets the user pick one of the current
 * tenant's projects other than the current one. It can also create a new project through a nested
 * CreateProjectDialog. After the first render it loads the tenant's projects, sorts them by name,
 * drops the current project and sets Ready so the dropdown appears. A project created in the
 * nested dialog is appended to the list and preselected. Submit passes the selection to OnSubmit;
 * Cancel and the dialog's own close both raise OnClose.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using valdetor.Blazor.SimpleComponents.Dropdown.Generic;
using valdetor.DatabaseRepository;
using valdetor.DatabaseRepository.Models;
using valdetor.Shared.Services;
using valdetor.Studio.Shared.Pages.Project;
using valdetor.Studio.Shared.Resources;
using valdetor.Super.Components.Button;
using valdetor.Super.Components.Dialog;

namespace valdetor.Studio.Shared.Components.Project;

public class ProjectSelectorDialog : ComponentBase
{
    /// <summary>
    /// Raw SVG for the add-project icon, written into the body with AddMarkupContent.
    /// </summary>
    private const string AddProjectIconMarkup = "<svg fill=\"currentColor\" class=\"tw-w-5 tw-h-5\" clip-rule=\"evenodd\" fill-rule=\"evenodd\" stroke-linejoin=\"round\" stroke-miterlimit=\"2\" viewBox=\"0 0 24 24\" xmlns=\"http://www.w3.org/2000/svg\"><path d=\"m12.002 2c5.518 0 9.998 4.48 9.998 9.998 0 5.517-4.48 9.997-9.998 9.997-5.517 0-9.997-4.48-9.997-9.997 0-5.518 4.48-9.998 9.997-9.998zm-.747 9.25h-3.5c-.414 0-.75.336-.75.75s.336.75.75.75h3.5v3.5c0 .414.336.75.75.75s.75-.336.75-.75v-3.5h3.5c.414 0 .75-.336.75-.75s-.336-.75-.75-.75h-3.5v-3.5c0-.414-.336-.75-.75-.75s-.75.336-.75.75z\" fill-rule=\"nonzero\"></path></svg>";

    [Inject]
    public required IStringLocalizer<SharedResources> L { get; set; }

    [Inject]
    public required ValdetorDbService DbService { get; set; }

    [Inject]
    public required MessageService MessageService { get; set; }

    [CascadingParameter]
    public required ValdetorApplicationState ApplicationState { get; set; }

    [Parameter]
    public EventCallback<TblProject> OnSubmit { get; set; }

    [Parameter]
    public EventCallback OnClose { get; set; }

    /// <summary>
    /// Filled once after the first render and extended by HandleProjectCreated; never contains the
    /// current project as loaded.
    /// </summary>
    public List<TblProject> Projects { get; private set; } = new List<TblProject>();

    public TblProject? SelectedProject { get; set; } = null;

    public bool RefreshDropdown { get; private set; }

    /// <summary>
    /// Gates rendering of the dropdown; HandleProjectCreated turns it off and on to rebuild that
    /// component.
    /// </summary>
    public bool Ready { get; private set; } = false;

    public bool CreateProjectDialogVisible { get; private set; }

    /// <summary>
    /// Loading runs after the first render, so the dialog shell appears before the database call
    /// finishes. OnAfterRenderAsync does not re-render by itself, which is why StateHasChanged is
    /// called explicitly.
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (firstRender)
        {
            try
            {
                var tenantProject = await this.DbService.Database.Projects.GetMyTenantProjectsAsync(this.ApplicationState.GetCurrentTenantId());
                // A null result is treated as no projects, so the dropdown still renders, just
                // empty.
                if (tenantProject == null)
                {
                    this.Projects = new List<TblProject>();
                }
                else
                {
                    // Copies the sorted sequence into a mutable list so that RemoveAll here and
                    // Add later can change it.
                    var projects = new List<TblProject>();
                    projects.AddRange(tenantProject.OrderBy(x => x.Name));
                    this.Projects = projects;
                }
                var currentProject = ApplicationState.GetCurrentProjectId();
                // Hides the project the user is already in: with A, B, C and current B, the
                // dropdown offers A and C. If there is no match, nothing is removed.
                this.Projects.RemoveAll(x => x.ProjectId == currentProject);
                this.Ready = true;
                this.StateHasChanged();
            }
            catch (Exception ex)
            {
                // On failure Ready stays false, so the dropdown never appears, while the header,
                // add link and buttons still render.
                this.MessageService.ShowError(ex);
            }
        }
    }

    private async Task HandleClose()
    {
        await OnClose.InvokeAsync();
    }

    private async Task HandleSubmit()
    {
        // Submitting with nothing selected shows a localized error and does not raise OnSubmit.
        if (SelectedProject == null)
        {
            this.MessageService.ShowError(L["Project.PleaseSelectProject"], null);
            return;
        }
        await OnSubmit.InvokeAsync(SelectedProject);
    }

    private async Task OpenProjectCreateDialog()
    {
        CreateProjectDialogVisible = true;
        // Yields once, then requests a render through InvokeAsync so the visibility change shows
        // the nested dialog.
        await Task.Delay(1);
        await InvokeAsync(StateHasChanged);
    }

    private async Task CloseProjectCreateDialog()
    {
        CreateProjectDialogVisible = false;
        await Task.Delay(1);
        await InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// The new project goes to the end of the list rather than into name order, and becomes the
    /// selection. Ready is rendered false and then true, so the dropdown is removed and recreated
    /// with the new Items and SelectedItem instead of being updated in place.
    /// </summary>
    private async Task HandleProjectCreated(TblProject project)
    {
        try
        {
            await CloseProjectCreateDialog();
            Projects.Add(project);
            SelectedProject = project;
            Ready = false;
            await Task.Delay(1);
            await InvokeAsync(this.StateHasChanged);
            Ready = true;
            await Task.Delay(1);
            await InvokeAsync(this.StateHasChanged);
        }
        catch (Exception ex)
        {
            this.MessageService.ShowError(ex);
        }
    }

    /// <summary>
    /// Sequence numbers are fixed per source position, as Blazor's diffing relies on; any inserted
    /// node needs its own unused number.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<SuperDialog>(0);
        builder.AddComponentParameter(1, "Width", "35%");
        builder.AddComponentParameter(2, "MinWidth", "350px");
        // Always true, so this dialog is visible whenever it is rendered at all; closing only
        // raises OnClose.
        builder.AddComponentParameter(3, "IsDialogShown", true);
        builder.AddComponentParameter(4, "HideCloseButton", true);
        builder.AddComponentParameter(5, "OnCloseDialog", EventCallback.Factory.Create(this, HandleClose));
        builder.AddAttribute(6, "Header", (RenderFragment)(header =>
        {
            header.OpenElement(7, "div");
            header.AddAttribute(8, "class", "tw-font-Poppins tw-font-semibold tw-text-xl");
            header.AddContent(9, (string)L["Project.SelectProject"]);
            header.CloseElement();
        }));
        builder.AddAttribute(10, "Body", (RenderFragment)(body =>
        {
            body.OpenElement(11, "div");
            body.AddAttribute(12, "class", "tw-flex tw-flex-col tw-h-full tw-w-full tw-space-y-3");
            body.OpenElement(13, "div");
            // Clicking anywhere on the icon-and-label row opens the nested create dialog.
            body.AddAttribute(14, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OpenProjectCreateDialog));
            body.AddAttribute(15, "class", "tw-flex tw-items-center tw-space-x-2");
            body.OpenElement(16, "div");
            body.AddAttribute(17, "class", "tw-flex tw-items-center tw-space-x-1 tw-cursor-pointer tw-group hover:tw-text-primary");
            body.AddMarkupContent(18, AddProjectIconMarkup);
            body.OpenElement(19, "div");
            body.AddAttribute(20, "class", "tw-text-sm tw-font-bold");
            body.AddContent(21, (string)L["Project.AddNewProject"]);
            body.CloseElement();
            body.CloseElement();
            body.CloseElement();
            if (Ready)
            {
                body.OpenComponent<ValdetorDropdownObjectSingle<TblProject>>(22);
                body.AddComponentParameter(23, "Items", Projects);
                body.AddComponentParameter(24, "DisplayNameFieldSelector", new Func<TblProject, string>(x => x.Name));
                body.AddComponentParameter(25, "SelectedItem", SelectedProject);
                // Only the field is set here; because the callback's receiver is this component,
                // Blazor re-renders it after the handler runs.
                body.AddComponentParameter(26, "SelectedItemChanged", EventCallback.Factory.Create<TblProject>(this, value =>
                {
                    SelectedProject = value;
                }));
                body.CloseComponent();
            }
            body.CloseElement();
        }));
        builder.AddAttribute(27, "Footer", (RenderFragment)(footer =>
        {
            footer.OpenElement(28, "div");
            footer.AddAttribute(29, "class", "tw-w-full tw-flex tw-space-x-2 tw-justify-end");
            footer.OpenComponent<SuperButton>(30);
            // Cancel reuses HandleClose, so it behaves the same as closing the dialog.
            footer.AddComponentParameter(31, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleClose));
            footer.AddComponentParameter(32, "ButtonStyle", ButtonStyle.Outline);
            footer.AddComponentParameter(33, "ButtonClassColor", "danger");
            footer.AddAttribute(34, "ChildContent", (RenderFragment)(content =>
            {
                content.AddContent(35, (string)L["Action.Cancel"]);
            }));
            footer.CloseComponent();
            footer.AddMarkupContent(36, " ");
            footer.OpenComponent<SuperButton>(37);
            // Goes through HandleSubmit, which checks that a project has been selected.
            footer.AddComponentParameter(38, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleSubmit));
            footer.AddAttribute(39, "ChildContent", (RenderFragment)(content =>
            {
                content.AddContent(40, (string)L["Action.Submit"]);
            }));
            footer.CloseComponent();
            footer.CloseElement();
        }));
        builder.CloseComponent();
        // The create dialog renders as a sibling after SuperDialog, not inside it. Its close and
        // submit callbacks lead back to CloseProjectCreateDialog and HandleProjectCreated.
        if (CreateProjectDialogVisible)
        {
            builder.OpenComponent<CreateProjectDialog>(41);
            builder.AddComponentParameter(42, "OnClose", EventCallback.Factory.Create(this, CloseProjectCreateDialog));
            builder.AddComponentParameter(43, "OnSubmit", EventCallback.Factory.Create<TblProject>(this, HandleProjectCreated));
            builder.CloseComponent();
        }
    }
}

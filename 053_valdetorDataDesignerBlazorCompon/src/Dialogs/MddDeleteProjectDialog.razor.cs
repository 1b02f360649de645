/*
 * Renders a confirmation modal through MddDialog that names ProjectName and warns that deletion is
 * permanent, with Cancel and Delete buttons. Delete asks ProjectState to delete the named project,
 * raises OnDeleted, then OnClose; Cancel and the dialog's own close only raise OnClose. The
 * component keeps no fields of its own, so everything shown comes from the parameters on each
 * render.
 */
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using valdetor.DataDesigner.Blazor.Components.Shared;
using valdetor.DataDesigner.Blazor.Services;

namespace valdetor.DataDesigner.Blazor.Components.Dialogs;

/// <summary>
/// Dialog for confirming project deletion.
/// </summary>
public class MddDeleteProjectDialog : ComponentBase
{
    [Inject]
    private MddProjectState ProjectState { get; set; } = null!;

    [Parameter]
    public bool IsOpen { get; set; }

    [Parameter]
    public string? ProjectName { get; set; }

    [Parameter]
    public EventCallback OnClose { get; set; }

    [Parameter]
    public EventCallback OnDeleted { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MddDialog>(0);
        builder.AddComponentParameter(1, "IsOpen", IsOpen);
        builder.AddComponentParameter(2, "Title", "Delete Project");
        builder.AddComponentParameter(3, "OnClose", EventCallback.Factory.Create(this, Cancel));
        builder.AddAttribute(4, "ChildContent", (RenderFragment)BuildContent);
        // Sequence 15 continues after the 5 to 14 used inside BuildContent, keeping numbers unique
        // within this source for Blazor's diffing.
        builder.AddAttribute(15, "Footer", (RenderFragment)BuildFooter);
        builder.CloseComponent();
    }

    private void BuildContent(RenderTreeBuilder content)
    {
        content.OpenElement(5, "div");
        content.AddAttribute(6, "class", "tw-flex tw-flex-col tw-gap-3");

        content.OpenElement(7, "p");
        content.AddAttribute(8, "class", "tw-text-neutral-200 tw-text-sm");
        content.AddMarkupContent(9, "\r\n                Are you sure you want to delete project ");
        content.OpenElement(10, "strong");
        // AddContent renders ProjectName as text, so markup characters in a name are escaped
        // rather than parsed; a null name leaves the strong element empty.
        content.AddContent(11, ProjectName);
        content.CloseElement();
        content.AddMarkupContent(12, "?\r\n            ");
        content.CloseElement();

        content.AddMarkupContent(13, "\r\n            ");
        content.AddMarkupContent(14, "<p class=\"tw-text-red-400 tw-text-xs\">\r\n                This will permanently delete the project directory and all its files. This action cannot be undone.\r\n            </p>");

        content.CloseElement();
    }

    private void BuildFooter(RenderTreeBuilder footer)
    {
        footer.OpenComponent<MddButton>(16);
        footer.AddComponentParameter(17, "Appearance", MddButtonAppearance.Neutral);
        footer.AddComponentParameter(18, "OnClick", EventCallback.Factory.Create(this, Cancel));
        footer.AddAttribute(19, "ChildContent", (RenderFragment)(label => label.AddContent(20, "Cancel")));
        footer.CloseComponent();

        footer.AddMarkupContent(21, "\r\n        ");

        footer.OpenComponent<MddButton>(22);
        footer.AddComponentParameter(23, "Appearance", MddButtonAppearance.Accent);
        footer.AddComponentParameter(24, "OnClick", EventCallback.Factory.Create(this, Delete));
        footer.AddComponentParameter(25, "CssClass", "tw-bg-red-600 hover:tw-bg-red-700");
        footer.AddAttribute(26, "ChildContent", (RenderFragment)(label => label.AddContent(27, "Delete")));
        footer.CloseComponent();
    }

    /// <summary>
    /// With a null or empty ProjectName nothing is deleted and OnDeleted is not raised, but OnClose
    /// is raised in both cases.
    /// </summary>
    private async Task Delete()
    {
        if (!string.IsNullOrEmpty(ProjectName))
        {
            // OnDeleted fires only after DeleteProject returns; if DeleteProject throws, neither
            // OnDeleted nor OnClose is raised.
            ProjectState.DeleteProject(ProjectName);
            await OnDeleted.InvokeAsync();
        }
        await OnClose.InvokeAsync();
    }

    private async Task Cancel()
    {
        await OnClose.InvokeAsync();
    }
}

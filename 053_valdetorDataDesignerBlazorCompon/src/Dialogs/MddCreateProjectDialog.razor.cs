/*
 * Renders a modal for naming a new project through the shared MddDialog, with a text input in the
 * body and Cancel and Create buttons in the footer. The typed name lives in _projectName. Create
 * trims it, then rejects characters not allowed in file names and names already in ProjectState's
 * project list. If the name passes, it asks ProjectState to create the project and raises
 * OnProjectCreated, then OnClose. Rejections are stored in _errorMessage and shown under the
 * input. The dialog never changes IsOpen itself; closing happens only by raising OnClose to the
 * parent.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using valdetor.DataDesigner.Blazor.Components.Shared;
using valdetor.DataDesigner.Blazor.Services;

namespace valdetor.DataDesigner.Blazor.Components.Dialogs;

/// <summary>
/// Dialog for creating a new empty project.
/// </summary>
public class MddCreateProjectDialog : ComponentBase
{
    [Inject]
    private MddProjectState ProjectState { get; set; } = null!;

    [Parameter]
    public bool IsOpen { get; set; }

    [Parameter]
    public EventCallback OnClose { get; set; }

    [Parameter]
    public EventCallback<string> OnProjectCreated { get; set; }

    private string _projectName = "";
    private string? _errorMessage = null;

    /// <summary>
    /// Sequence numbers are fixed per call site so Blazor's diff can match frames across renders.
    /// The Footer attribute uses 18 because 5 to 17 are taken inside the content fragment in this
    /// same source.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MddDialog>(0);
        builder.AddComponentParameter(1, "IsOpen", IsOpen);
        builder.AddComponentParameter(2, "Title", "Create New Project");
        builder.AddComponentParameter(3, "OnClose", EventCallback.Factory.Create(this, Cancel));
        builder.AddAttribute(4, "ChildContent", (RenderFragment)BuildContent);
        builder.AddAttribute(18, "Footer", (RenderFragment)BuildFooter);
        builder.CloseComponent();
    }

    private void BuildContent(RenderTreeBuilder content)
    {
        content.OpenElement(5, "div");
        content.AddAttribute(6, "class", "tw-flex tw-flex-col tw-gap-3");

        content.OpenElement(7, "div");
        content.AddMarkupContent(8, "<label class=\"tw-block tw-text-neutral-400 tw-text-xs tw-mb-1\">Project Name</label>\r\n                ");
        content.OpenElement(9, "input");
        content.AddAttribute(10, "type", "text");
        content.AddAttribute(11, "class", "tw-w-full tw-bg-neutral-900 tw-border tw-border-neutral-600 tw-rounded tw-px-3 tw-py-2 tw-text-neutral-200 tw-text-sm focus:tw-border-accent focus:tw-outline-none");
        content.AddAttribute(12, "placeholder", "Enter project name...");
        content.AddAttribute(13, "value", BindConverter.FormatValue(_projectName));
        // CreateBinder on oninput updates _projectName on every keystroke rather than on change,
        // which keeps the Create button's Disabled state current while typing.
        content.AddAttribute(14, "oninput", EventCallback.Factory.CreateBinder(this, (string value) => { _projectName = value; }, _projectName));
        content.SetUpdatesAttributeName("value");
        content.CloseElement();
        content.CloseElement();

        // Shown only after a rejected Create; a successful Create does not clear it, only a
        // parameter update while open does.
        if (!string.IsNullOrEmpty(_errorMessage))
        {
            content.OpenElement(15, "p");
            content.AddAttribute(16, "class", "tw-text-red-400 tw-text-xs");
            content.AddContent(17, _errorMessage);
            content.CloseElement();
        }

        content.CloseElement();
    }

    private void BuildFooter(RenderTreeBuilder footer)
    {
        footer.OpenComponent<MddButton>(19);
        footer.AddComponentParameter(20, "Appearance", MddButtonAppearance.Neutral);
        footer.AddComponentParameter(21, "OnClick", EventCallback.Factory.Create(this, Cancel));
        footer.AddAttribute(22, "ChildContent", (RenderFragment)(label => label.AddContent(23, "Cancel")));
        footer.CloseComponent();

        footer.AddMarkupContent(24, "\r\n        ");

        footer.OpenComponent<MddButton>(25);
        footer.AddComponentParameter(26, "Appearance", MddButtonAppearance.Accent);
        footer.AddComponentParameter(27, "OnClick", EventCallback.Factory.Create(this, Create));
        // A name made only of spaces keeps the button disabled; Create repeats the same check and
        // returns without doing anything.
        footer.AddComponentParameter(28, "Disabled", string.IsNullOrWhiteSpace(_projectName));
        footer.AddAttribute(29, "ChildContent", (RenderFragment)(label => label.AddContent(30, "Create")));
        footer.CloseComponent();
    }

    /// <summary>
    /// Runs on every parameter update, not just on opening, so while IsOpen is true any parent
    /// re-render also clears the typed name and the error.
    /// </summary>
    protected override void OnParametersSet()
    {
        if (IsOpen)
        {
            _projectName = "";
            _errorMessage = null;
        }
    }

    private async Task Create()
    {
        if (string.IsNullOrWhiteSpace(_projectName))
            return;

        // The trimmed text is both validated and passed on, so '  Sales ' is checked and created
        // as 'Sales'.
        var trimmed = _projectName.Trim();

        // Validate name for illegal characters (common across Windows/Linux/macOS)
        var invalidChars = Path.GetInvalidFileNameChars();
        if (trimmed.IndexOfAny(invalidChars) >= 0)
        {
            _errorMessage = "Project name contains invalid characters.";
            return;
        }

        // Check for duplicate names (case-insensitive)
        var existing = ProjectState.GetProjectList();
        // Case-insensitive, so 'sales' is rejected when 'Sales' is already listed.
        if (existing.Any(p => p.Equals(trimmed, StringComparison.OrdinalIgnoreCase)))
        {
            _errorMessage = $"Project '{trimmed}' already exists.";
            return;
        }

        // OnProjectCreated is raised only after CreateProject returns, and OnClose after that, so
        // the parent gets the trimmed name before being asked to close.
        ProjectState.CreateProject(trimmed);
        await OnProjectCreated.InvokeAsync(trimmed);
        await OnClose.InvokeAsync();
    }

    private async Task Cancel()
    {
        await OnClose.InvokeAsync();
    }
}

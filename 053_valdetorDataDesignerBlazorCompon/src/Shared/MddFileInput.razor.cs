/*
 * Wraps the framework's file input in a styled drop zone, with the real input stretched invisibly
 * over the zone so a click anywhere in it opens the picker. On change, the chosen file's name is
 * stored and the file object is handed to the parent through the selection callback. The stored
 * name then switches the zone from the upload prompt to a file-name display. A parent holding a
 * reference to the component can call the public reset method to bring the prompt back.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;

namespace valdetor.DataDesigner.Blazor.Components.Shared;

/// <summary>
/// Styled file input component that shows the selected file name and
/// passes the selected file to the parent component.
/// </summary>
public class MddFileInput : ComponentBase
{
    /// <summary>
    /// File type filter (e.g., ".pi2ds", ".json", "*.*").
    /// </summary>
    [Parameter]
    public string Accept { get; set; } = "*/*";

    /// <summary>
    /// Maximum file size in bytes. Default 500MB.
    /// </summary>
    [Parameter]
    public long MaxFileSize { get; set; } = 500 * 1024 * 1024;

    /// <summary>Label displayed above the file input.</summary>
    [Parameter]
    public string? Label { get; set; }

    /// <summary>Called when a file is selected, passing the IBrowserFile.</summary>
    [Parameter]
    public EventCallback<IBrowserFile> OnFileSelected { get; set; }

    /// <summary>
    /// Null means nothing is selected, and the render branch on it chooses between the prompt and
    /// the name display.
    /// </summary>
    private string? _selectedFileName;

    /// <summary>
    /// Reset the file input selection (for retry scenarios).
    /// </summary>
    public void ClearSelection()
    {
        // StateHasChanged is needed because this is called from outside the component's own event
        // handling, so no re-render would follow otherwise. Only the displayed name is cleared;
        // the InputFile element itself is not touched here.
        _selectedFileName = null;
        StateHasChanged();
    }

    private async Task HandleFileSelected(InputFileChangeEventArgs e)
    {
        // e.File is the first selected file. Its name is recorded before the parent is awaited, so
        // the display can update while the parent is still handling the file.
        var file = e.File;
        _selectedFileName = file.Name;
        await OnFileSelected.InvokeAsync(file);
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "tw-flex tw-flex-col tw-gap-2");
        if (!string.IsNullOrEmpty(Label))
        {
            builder.OpenElement(2, "label");
            builder.AddAttribute(3, "class", "tw-text-neutral-300 tw-text-xs tw-font-medium");
            builder.AddContent(4, Label);
            builder.CloseElement();
        }

        builder.OpenElement(5, "div");
        builder.AddAttribute(6, "class", "tw-relative tw-border tw-border-dashed tw-border-neutral-600 tw-rounded tw-p-4 tw-text-center tw-cursor-pointer hover:tw-border-neutral-400 tw-transition-colors");
        builder.OpenComponent<InputFile>(7);
        // The handler is bound to this component, so when HandleFileSelected finishes this
        // component re-renders and shows the new name.
        builder.AddComponentParameter(8, nameof(InputFile.OnChange), EventCallback.Factory.Create<InputFileChangeEventArgs>(this, HandleFileSelected));
        // accept, class and style are not InputFile parameters; they are captured as extra
        // attributes and end up on the underlying input element.
        builder.AddComponentParameter(9, "accept", Accept);
        // Absolute inset-0 with opacity 0 and z-index 1 lays the real input transparently over the
        // whole zone, above the status content rendered after it, so that content never takes the
        // click.
        builder.AddComponentParameter(10, "class", "tw-absolute tw-inset-0 tw-opacity-0 tw-cursor-pointer");
        builder.AddComponentParameter(11, "style", "z-index: 1;");
        builder.CloseComponent();

        if (_selectedFileName != null)
        {
            builder.OpenElement(12, "div");
            builder.AddAttribute(13, "class", "tw-flex tw-items-center tw-justify-center tw-gap-2");
            builder.AddMarkupContent(14, "<i class=\"fas fa-file tw-text-accent tw-text-sm\"></i>");
            builder.OpenElement(15, "span");
            builder.AddAttribute(16, "class", "tw-text-neutral-200 tw-text-sm");
            builder.AddContent(17, _selectedFileName);
            builder.CloseElement();
            builder.CloseElement();
        }
        else
        {
            builder.OpenElement(18, "div");
            builder.AddAttribute(19, "class", "tw-flex tw-flex-col tw-items-center tw-gap-1");
            builder.AddMarkupContent(20, "<i class=\"fas fa-cloud-upload-alt tw-text-neutral-500 tw-text-lg\"></i>");
            builder.AddMarkupContent(21, "<span class=\"tw-text-neutral-400 tw-text-xs\">Click to select a file</span>");
            if (!string.IsNullOrEmpty(Accept))
            {
                builder.OpenElement(22, "span");
                builder.AddAttribute(23, "class", "tw-text-neutral-600 tw-text-xs");
                builder.AddContent(24, Accept);
                builder.CloseElement();
            }
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();
    }
}

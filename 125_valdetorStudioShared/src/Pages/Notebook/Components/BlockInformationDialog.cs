using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using valdetor.Engine.Blocks;
using valdetor.Studio.Types;
using valdetor.Super.Components.Dialog;

namespace valdetor.Studio.Shared.Pages.Notebook.Components
{
    /// <summary>
    /// Shows a block's details (title, type, notebook, who created and changed it, its last
    /// execution time and its error or warning) in a dialog opened from the block's header.
    /// </summary>
    public class BlockInformationDialog : ComponentBase
    {
        [Parameter] public BaseBlock? Block { get; set; }
        [Parameter] public EBlockType BlockType { get; set; }
        [Parameter] public ValdetorNotebook? ParentNotebook { get; set; }
        [Parameter] public bool HasError { get; set; }
        [Parameter] public bool IsWarning { get; set; }
        [Parameter] public string? ErrorMessage { get; set; }
        [Parameter] public string? ExecutionTime { get; set; }
        [Parameter] public EventCallback OnClose { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<SuperDialog>(0);
            builder.AddComponentParameter(1, "IsDialogShown", true);
            builder.AddComponentParameter(2, "OnCloseDialog", OnClose);
            builder.AddAttribute(3, "Header", (RenderFragment)(header => header.AddContent(4, Block?.Title)));
            builder.AddAttribute(5, "Body", (RenderFragment)RenderBody);
            builder.CloseComponent();
        }

        private void RenderBody(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "table");
            builder.AddAttribute(1, "class", "tw-w-full tw-text-sm");
            AddRow(builder, "Type", BlockType.ToString());
            AddRow(builder, "Notebook", ParentNotebook?.Name);
            AddRow(builder, "Created", $"{Block?.DateCreated} {Block?.CreatedByUserDisplayName}");
            AddRow(builder, "Modified", $"{Block?.DateModified} {Block?.ModifiedByUserDisplayName}");
            AddRow(builder, "Execution time", ExecutionTime);
            if (HasError || IsWarning)
            {
                AddRow(builder, IsWarning ? "Warning" : "Error", ErrorMessage);
            }
            builder.CloseElement();
        }

        private static void AddRow(RenderTreeBuilder builder, string label, string? value)
        {
            builder.OpenElement(2, "tr");
            builder.OpenElement(3, "td");
            builder.AddAttribute(4, "class", "tw-font-semibold tw-pr-3");
            builder.AddContent(5, label);
            builder.CloseElement();
            builder.OpenElement(6, "td");
            builder.AddContent(7, value);
            builder.CloseElement();
            builder.CloseElement();
        }
    }
}

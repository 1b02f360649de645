/*
 * Renders a dialog in which the user edits the name and description of the given notebook, then
 * confirms with Create or leaves with Cancel. The two fields write straight into the Notebook
 * instance as they change, so Cancel leaves those edits on the object. Create sets Loading, forces
 * a render, passes the same Notebook to OnCreate and then closes the dialog. Every close path sets
 * Visible to false and raises OnClose. Notebook must be set before the first render because the
 * render tree reads its properties.
 */
using valdetor.Studio.Shared.Resources;
using System.Text.Json;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using valdetor.Engine.EnrichmentAPI;
using valdetor.Super.Components;
using valdetor.Super.Components.Button;
using valdetor.Super.Components.Dialog;

namespace valdetor.Studio.Shared.Components.Copy;

public class PreviewEnrichmentNotebookCopyDialog : ComponentBase
{
    /// <summary>
    /// The input and the textarea share this style string, so a change here restyles both fields.
    /// </summary>
    private const string InputClass = "tw-bg-background tw-text-bodytext tw-rounded-lg focus:tw-ring-0 focus:tw-border-containerwrapper  tw-w-full tw-p-2 placeholder:tw-text-bodytext/50";

    [Parameter]
    public ValdetorEnrichmentNotebook Notebook { get; set; }
    [Parameter]
    public bool Visible { get; set; } = false;
    [Parameter]
    public EventCallback<ValdetorEnrichmentNotebook> OnCreate { get; set; }
    [Parameter]
    public EventCallback OnClose { get; set; }
    
    [Inject]
    public required Microsoft.Extensions.Localization.IStringLocalizer<SharedResources> L { get; set; }
    
    /// <summary>
    /// Goes to the Create button's Loading parameter.
    /// </summary>
    private bool Loading { get; set; } = false;

    private async Task HandleOnClose()
    {
        // Hides the dialog locally first, so it closes even if the parent's OnClose handler leaves
        // its own flag unchanged.
        Visible = false;
        await OnClose.InvokeAsync();
    }

    private async Task HandleOnCreate()
    {
        Loading = true;
        // Yielding here lets the render with Loading set to true reach the screen before OnCreate
        // starts its possibly long work.
        await Task.Delay(1);
        await InvokeAsync(StateHasChanged);

        // The finally block clears Loading even when OnCreate throws; in that case HandleOnClose
        // is skipped and the dialog stays open.
        try
        {
            await OnCreate.InvokeAsync(Notebook);
            await HandleOnClose();
        }
        finally
        {
            Loading = false;
        }
    }

    /// <summary>
    /// The sequence numbers are fixed literals tied to each position in the code, which Blazor
    /// needs to diff renders correctly. Keep them unique and unchanged when editing.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<SuperDialog>(0);
        builder.AddComponentParameter(1, "IsDialogShown", Visible);
        builder.AddComponentParameter(2, "Width", "70%");
        builder.AddComponentParameter(3, "OnCloseDialog", EventCallback.Factory.Create(this, HandleOnClose));
        builder.AddAttribute(4, "Body", (RenderFragment)(body =>
        {
            body.OpenElement(5, "div");
            body.AddAttribute(6, "class", "tw-flex tw-w-full tw-space-x-8");
            body.OpenElement(7, "div");
            body.AddAttribute(8, "class", "form-group tw-flex-1");
            body.OpenElement(9, "label");
            body.AddAttribute(10, "for", "notebookTitle");
            body.AddContent(11, L["Label.Title"].Value);
            body.CloseElement();
            body.OpenElement(12, "input");
            body.AddAttribute(13, "type", "text");
            body.AddAttribute(14, "class", InputClass);
            body.AddAttribute(15, "id", "notebookTitle");
            body.AddAttribute(16, "placeholder", L["Copy.EnterEnrichmentNotebookTitle"].Value);
            body.AddAttribute(17, "value", BindConverter.FormatValue(Notebook.Name));
            // The binder assigns the new text to Notebook.Name on the change event, so the value
            // updates when the field commits rather than on every keystroke.
            body.AddAttribute(18, "onchange", EventCallback.Factory.CreateBinder(this, value => Notebook.Name = value, Notebook.Name));
            // This marks onchange as the handler that updates "value", which keeps the rendered
            // value in step with the field's current text.
            body.SetUpdatesAttributeName("value");
            body.CloseElement();
            body.CloseElement();
            body.CloseElement();

            body.OpenElement(19, "div");
            body.OpenElement(20, "label");
            body.AddAttribute(21, "for", "notebookDescription");
            body.AddContent(22, L["Label.Description"].Value);
            body.CloseElement();
            body.OpenElement(23, "textarea");
            body.AddAttribute(24, "type", "text");
            body.AddAttribute(25, "class", InputClass);
            body.AddAttribute(26, "id", "notebookDescription");
            body.AddAttribute(27, "rows", "3");
            body.AddAttribute(28, "placeholder", L["Copy.EnterEnrichmentNotebookDescription"].Value);
            body.AddAttribute(29, "value", BindConverter.FormatValue(Notebook.Description));
            // Same binding pattern as the title, targeting Notebook.Description.
            body.AddAttribute(30, "onchange", EventCallback.Factory.CreateBinder(this, value => Notebook.Description = value, Notebook.Description));
            body.SetUpdatesAttributeName("value");
            body.CloseElement();
            body.CloseElement();

            body.AddMarkupContent(31, "<div class=\"tw-h-96 tw-overflow-y-auto tw-bg-containerwrapper-alternate tw-rounded-lg tw-p-3\"></div>");
        }));
        builder.AddAttribute(32, "Footer", (RenderFragment)(footer =>
        {
            footer.OpenElement(33, "div");
            footer.AddAttribute(34, "class", "tw-flex tw-justify-end tw-w-full tw-space-x-2");

            footer.OpenComponent<SuperButton>(35);
            footer.AddComponentParameter(36, "Loading", Loading);
            // Enabled when the dialog renders. HandleOnCreate then drives the button's loading
            // state.
            footer.AddComponentParameter(37, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleOnCreate));
            footer.AddAttribute(38, "ChildContent", (RenderFragment)(content =>
            {
                content.AddContent(39, L["Action.Create"].Value);
            }));
            footer.CloseComponent();

            footer.OpenComponent<SuperButton>(40);
            // Cancel uses the same close path as the dialog's own close callback.
            footer.AddComponentParameter(41, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleOnClose));
            footer.AddComponentParameter(42, "ButtonStyle", ButtonStyle.Secondary);
            footer.AddComponentParameter(43, "ButtonClassColor", "danger");
            footer.AddAttribute(44, "ChildContent", (RenderFragment)(content =>
            {
                content.AddContent(45, L["Action.Cancel"].Value);
            }));
            footer.CloseComponent();

            footer.CloseElement();
        }));
        builder.CloseComponent();
    }
}

using System;
using System.Reflection;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

namespace valdetor.Super.Components.Dialog;

public partial class SuperDialogTest : ComponentBase
{
    [Inject]
    public required IJSRuntime JSRuntime { get; set; }

    [Parameter]
    public bool IsDialogShown { get; set; }

    [Parameter]
    public bool ContainerMode { get; set; } = false;

    [Parameter]
    public RenderFragment? ContainerContent { get; set; }

    [Parameter]
    public RenderFragment? EmptyContainerContent { get; set; }

    [Parameter]
    public RenderFragment? Body { get; set; }

    [Parameter]
    public RenderFragment? Header { get; set; }

    [Parameter]
    public RenderFragment? Footer { get; set; }

    [Parameter]
    public string Width { get; set; } = "auto" ;

    [Parameter]
    public string Height { get; set; } = "auto";

    [Parameter]
    public bool HideCloseButton { get; set; }

    [Parameter]
    public EventCallback OnCloseDialog { get; set; }

    [Parameter]
    public EventCallback OnOpenDialog { get; set; }

    [Parameter]
    public EventCallback<Exception> OnException { get; set; }

    /// <summary>
    /// Takes precedence over ContainerMode. Neither mode shows the header or the close icon.
    /// </summary>
    [Parameter]
    public bool EmptyPopupMode { get; set; } = false;

    /// <summary>
    /// The DialogElement is the main Dialog HTML reference.  This is set when we render this
    /// HTML obgect for laster reference.
    /// </summary>
    private ElementReference DialogElement { get; set; }

    /// <summary>
    /// The Module is the JavaScript function reference.  We use this to call the functions on the client side
    /// inside of our JavaScript library.
    /// </summary>
    private IJSObjectReference? Module { get; set; }

    /// <summary>
    /// The ElementID id the name of the DialogElement for HTML lookup
    /// </summary>
    public string ElementID { get; set; } = "";

    public string HiddenClass { get; private set; } = "";

    /// <summary>
    /// We create the element ID used to find the DialogElement in the HTML.  We use a GUID for a unique number
    /// which will make sure this dialog can be found on the page.
    /// </summary>
    protected override void OnInitialized ()
    {
        // Set before the first render so the id is in the markup. The GUID keeps several dialogs
        // on one page apart.
        ElementID = $"dialog_{Guid.NewGuid()}";
    }

    /// <summary>
    /// The main render is where we load our JavaScript function library and create the HTML box 
    /// that is displayed on the user's page.
    /// </summary>
    protected override async Task OnAfterRenderAsync (bool firstRender)
    {
        // Runs once per instance, so later renders never reopen the dialog.
        if (firstRender)
        {
            try
            {
                Module = await JSRuntime.InvokeAsync<IJSObjectReference>("import", "./_content/valdetor/Super.Components/js/components.js");

                if (Module != null)
                {
                    // DialogElement is only bound by @ref after rendering, which is why the dialog
                    // is opened here rather than in OnInitialized.
                    await Module.InvokeVoidAsync("OpenSuperDialog", DialogElement);
                    await OnOpenDialog.InvokeAsync();
                }
            }
            catch (Exception ex)
            {
                // Import or open failures go to the host instead of escaping the render, and
                // OnOpenDialog is then skipped.
                await OnException.InvokeAsync(ex);
            }
        }
    }

    public async Task HandleOnCloseDialog ()
    {
        // Only notifies the host. This component does not close the dialog element itself.
        await OnCloseDialog.InvokeAsync();
    }
}

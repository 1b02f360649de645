/*
 * Holds the open flag and close callback for an about dialog; Close only tells the parent through
 * OnClose.
 */
using Microsoft.AspNetCore.Components;

namespace valdetor.DataDesigner.Blazor.Components.Dialogs;

public partial class MddAboutDialog : ComponentBase
{
    [Parameter]
    public bool IsOpen { get; set; }

    [Parameter]
    public EventCallback OnClose { get; set; }

    private async Task Close()
    {
        await OnClose.InvokeAsync();
    }
}

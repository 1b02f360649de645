/*
 * Lets a user paste copied entity settings as text, parse them with
 * CopyEntitySettings.LoadFromString, check that their type fits ExpectedType, and pass them to the
 * parent through OnPaste. Pasting and ErrorMessage drive the dialog's busy and error display. A
 * failure while parsing or in the callback shows a generic invalid-text message and is forwarded
 * through OnException.
 */
using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;
using valdetor.Shared.Services.Copy;
using valdetor.Studio.Shared.Resources;

namespace valdetor.Studio.Shared.Components.Copy;

public partial class PasteEntitySettingsDialog : ComponentBase
{
    [Inject]
    public required IStringLocalizer<SharedResources> L { get; set; }

    [Parameter]
    public EventCallback<CopyEntitySettings> OnPaste { get; set; }

    [Parameter]
    public EventCallback OnClose { get; set; }

    [Parameter]
    public string Title { get; set; }

    [Parameter]
    public bool Visible { get; set; }

    [Parameter]
    public EventCallback<Exception> OnException { get; set; }

    [Parameter]
    public CopyEntity ExpectedType { get; set; }

    [Parameter]
    public bool HasNextStep { get; set; }

    private string PastedSettings { get; set; }

    private bool Pasting { get; set; }

    private string ErrorMessage { get; set; }

    private async Task HandleOnPaste()
    {
        try
        {
            ErrorMessage = string.Empty;
            if (!string.IsNullOrEmpty(PastedSettings))
            {
                // Pasting is set and a render is forced before parsing so the busy state appears.
                // On success it is left set, so the parent decides what happens next.
                Pasting = true;
                await Task.Delay(1);
                await InvokeAsync(StateHasChanged);

                // paste logic
                var settings = CopyEntitySettings.LoadFromString(PastedSettings);
                if (!ValidateSettings(settings, out var message))
                {
                    Pasting = false;
                    ErrorMessage = message;
                }
                else
                {
                    await OnPaste.InvokeAsync(settings);
                }
            }
        }
        catch (Exception ex)
        {
            Pasting = false;
            ErrorMessage = L["Copy.InvalidJsonText"];
            await OnException.InvokeAsync(ex);
        }
        await Task.Delay(1);
        await InvokeAsync(StateHasChanged);
    }

    private bool ValidateSettings(CopyEntitySettings settings, out string message)
    {
        if (settings == null)
        {
            message = L["Copy.UnableToParseJsonText"];
            return false;
        }
        // Passes only when every bit of settings.Type is also set in ExpectedType. With
        // ExpectedType A|B, a Type of A gives A and passes, while a Type of C gives 0 and fails. A
        // Type of 0 always passes.
        if ((settings.Type & ExpectedType) != settings.Type)
        {
            message = L["Copy.PastedJsonNotForType", ExpectedType];
            return false;
        }
        message = string.Empty;
        return true;
    }

    private async Task HandleOnClose()
    {
        // Visible is reset locally before the parent is notified, and a later render by the parent
        // can set it again.
        Visible = false;
        await OnClose.InvokeAsync();
    }
}

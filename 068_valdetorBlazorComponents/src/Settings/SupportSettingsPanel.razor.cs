/*
 * Hosts a Support section with one BooleanSettingEditor for the SupportChat key and a Save Changes
 * button. The editor is rendered only when DataSource is set, and it is captured by reference so
 * the save handler can call its SaveAsync and read its value. The panel itself never loads or
 * holds the setting. Results go up through OnSaveSuccess or OnSaveError with a message, and
 * reverts from the editor are forwarded unchanged.
 */
using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using valdetor.Studio.SettingService.Settings;

namespace valdetor.Blazor.Components.Settings;

/// <summary>
/// Reusable settings panel for product-feature support configuration.
/// Works with both server and tenant pages via ISettingsDataSource.
/// </summary>
public class SupportSettingsPanel : ComponentBase
{
    /// <summary>
    /// The settings data source (server or tenant).
    /// </summary>
    [Parameter]
    public ISettingsDataSource DataSource { get; set; }

    /// <summary>
    /// Callback when save succeeds.
    /// </summary>
    [Parameter]
    public EventCallback<string> OnSaveSuccess { get; set; }

    /// <summary>
    /// Callback when save fails.
    /// </summary>
    [Parameter]
    public EventCallback<string> OnSaveError { get; set; }

    /// <summary>
    /// Callback when setting is reverted to default.
    /// </summary>
    [Parameter]
    public EventCallback OnRevertedToDefault { get; set; }

    /// <summary>
    /// Stays null until the reference capture runs after the editor renders, and is never set while
    /// DataSource is null. In that case saving does nothing.
    /// </summary>
    private BooleanSettingEditor ChatEnabledEditor;
    /// <summary>
    /// True while a save is running. It disables the button and switches its label, so a second
    /// click cannot start another save.
    /// </summary>
    private bool IsSaving { get; set; } = false;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "tw-h-4/5");
        builder.AddMarkupContent(2, "<div class=\"tw-py-4 tw-flex tw-flex-shrink-0\"><h2 class=\"tw-font-Poppins tw-font-semibold tw-text-2xl tw-text-headertext\">Support</h2></div>");

        if (DataSource != null)
        {
            builder.OpenComponent<BooleanSettingEditor>(3);
            builder.AddAttribute(4, "DataSource", DataSource);
            builder.AddAttribute(5, "SettingKey", "SupportChat");
            builder.AddAttribute(6, "Label", "Enable Chat Support");
            builder.AddAttribute(7, "EnabledText", "Enabled");
            builder.AddAttribute(8, "DisabledText", "Disabled");
            builder.AddAttribute(9, "Category", "ProductFeature");
            builder.AddAttribute(10, "Description", "valdetor Settings for support chat.");
            builder.AddAttribute(11, "OnRevertedToDefault", EventCallback.Factory.Create(this, HandleRevertedToDefault));
            builder.AddComponentReferenceCapture(12, value => ChatEnabledEditor = (BooleanSettingEditor)value);
            builder.CloseComponent();
        }

        builder.CloseElement();

        builder.OpenElement(13, "div");
        builder.AddAttribute(14, "class", "tw-flex tw-justify-end tw-space-x-4 tw-mt-6");

        builder.OpenElement(15, "button");
        builder.AddAttribute(16, "type", "button");
        builder.AddAttribute(17, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleSaveChanges));
        builder.AddAttribute(18, "disabled", IsSaving);
        builder.AddAttribute(19, "class", "tw-border-2 tw-border-primary tw-bg-primary tw-text-white tw-capitalize tw-tracking-wide tw-py-2 tw-px-8 tw-rounded-lg tw-font-Roboto tw-text-sm hover:tw-bg-primary/75 hover:tw-border-primary/75 focus:tw-outline-none disabled:tw-opacity-50");

        if (IsSaving)
        {
            builder.AddMarkupContent(20, "<span>Saving...</span>");
        }
        else
        {
            builder.AddMarkupContent(21, "<span>Save Changes</span>");
        }

        builder.CloseElement();
        builder.CloseElement();
    }

    private async Task HandleSaveChanges()
    {
        if (ChatEnabledEditor == null)
        {
            return;
        }

        // Calling StateHasChanged before the await makes the disabled "Saving..." state appear at
        // once, instead of only after the save finishes.
        IsSaving = true;
        StateHasChanged();

        try
        {
            await ChatEnabledEditor.SaveAsync();

            // The message follows the value just saved. For example, a CurrentValue of "True"
            // (bool.TrueString) gives the enabled text, and anything else gives the disabled text.
            string successMessage = ChatEnabledEditor.GetCurrentBoolValue()
                ? "You have successfully enabled valdetor chat support."
                : "You have successfully disabled valdetor chat support.";

            await OnSaveSuccess.InvokeAsync(successMessage);
        }
        catch (Exception ex)
        {
            await OnSaveError.InvokeAsync($"Failed to save support settings: {ex.Message}");
        }
        finally
        {
            // Runs in finally, so the button is re-enabled and re-rendered even when the save
            // fails.
            IsSaving = false;
            StateHasChanged();
        }
    }

    /// <summary>
    /// Passes the editor's revert notification on to this panel's own parent.
    /// </summary>
    private async Task HandleRevertedToDefault()
    {
        await OnRevertedToDefault.InvokeAsync();
    }
}

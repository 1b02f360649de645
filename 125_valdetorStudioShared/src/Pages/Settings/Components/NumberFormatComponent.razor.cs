/*
 * Lets a user pick the culture that controls how numbers are formatted for the current tenant,
 * shows sample values in that culture, and saves the choice as the tenant's "NumberFormat"
 * setting. On first render it loads the culture list and the stored setting, and it creates and
 * persists an en-US default when none exists. Changing the dropdown only recomputes the previews.
 * Save publishes a confirmation request on the session bus, and the write happens later, in the
 * handler subscribed in OnInitialized, when a confirmed event arrives. AwaitingConfirmation is the
 * state shared between those two steps.
 */
using valdetor.ComponentBus;
using valdetor.Shared;
using valdetor.Studio.SettingService.Settings;
using valdetor.Studio.Helpers;
using valdetor.Shared.Helpers;
using valdetor.Super.Components.Button;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Primitives;
using valdetor.Shared.Events;

namespace valdetor.Studio.Shared.Pages.Settings.Components;

public class NumberFormatComponent : ComponentBase, IDisposable
{
    [CascadingParameter]
    public ValdetorApplicationState ApplicationState { get; set; } = null!;

    [Inject]
    public required ISessionBus SessionBus { get; set; } = null;

    /// <summary>
    /// Filled by LoadCultureCodes and rendered as the dropdown's options; a culture that fails to
    /// resolve has no entry.
    /// </summary>
    private List<CultureOption> CultureOptions { get; set; } = new();
    /// <summary>
    /// Holds the code picked in the dropdown, which HandleApplyChanges writes to the setting; it
    /// stays en-US until the stored value is loaded.
    /// </summary>
    private string? SelectedCultureCode { get; set; } = "en-US";
    private TenantSetting? TenantSetting { get; set; }
    private string? Description { get; set; }
    private Guid Subscription { get; set; }
    /// <summary>
    /// Set by the Save click and cleared by HandleApplyChanges, so each click lets through at most
    /// one confirmed event.
    /// </summary>
    private bool AwaitingConfirmation { get; set; }
    private Guid TenantId { get; set; }

    // Preview values
    private string? PreviewLargeNumber { get; set; } = "1,234,567.89";
    private string? PreviewDecimal { get; set; } = "0.99";
    private string? PreviewPercentage { get; set; } = "45.67%";

    protected override void OnInitialized()
    {
        // A confirmed confirmation dialog on the session bus triggers a save here only after this
        // screen showed it. The returned id must be kept so Dispose can unsubscribe; otherwise the
        // handler outlives the component and saves again on later confirms.
        Subscription = SessionBus.Subscribe<ConfirmationDialogOnConfirmedEvent>(async x => await HandleApplyChanges(x));
    }

    /// <summary>
    /// Loading happens after the first render, not in OnInitialized, so the page first paints with
    /// the default previews and an empty list and then fills in.
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (firstRender)
        {
            LoadCultureCodes();

            // Kept in a property because HandleApplyChanges uses it again to clear the tenant's
            // format cache after a save.
            TenantId = ApplicationState.GetCurrentTenantId();

            TenantSetting = await TenantSettingsHelper.GetTenantSettingAsync(TenantId, "NumberFormat");

            // A tenant with no stored number format gets a default record written at once, so
            // HandleApplyChanges has an existing setting to update.
            if (TenantSetting == null)
            {
                TenantSetting = new TenantSetting
                {
                    TenantId = TenantId,
                    SettingKey = "NumberFormat",
                    SettingName = "Number Format",
                    SettingDescription = "Number formatting preferences for displaying numbers, decimals, and thousands separators",
                    Category = "Formatting",
                    IsEncrypted = false,
                    DateCreated = DateTime.UtcNow,
                    DateModified = DateTime.UtcNow,
                    ModifiedBy = ApplicationState.GetCurrentUserId()
                };

                TenantSetting.SetValueAsString("en-US");
                await TenantSettingsHelper.AddTenantSettingAsync(TenantId, TenantSetting);
            }

            // The stored value is read as a culture code. A null value falls back to en-US, and
            // this code also decides which option renders as selected.
            SelectedCultureCode = TenantSetting?.SettingValue ?? "en-US";
            Description = TenantSetting?.SettingDescription;

            UpdatePreviews();

            // Needed because changes made in OnAfterRenderAsync do not trigger a render by
            // themselves; without it the loaded list and previews stay hidden until the next
            // event.
            StateHasChanged();
        }
    }

    /// <summary>
    /// Builds the dropdown entries, each labelled with 1234.56 formatted in its culture: en-US
    /// gives "English (United States) - 1,234.56" and de-DE gives "German (Germany) - 1.234,56".
    /// </summary>
    private void LoadCultureCodes()
    {
        // Comprehensive list of commonly used number formatting cultures
        var commonCultures = new[]
        {
            ("en-US", "English (United States)"),
            ("en-GB", "English (United Kingdom)"),
            ("de-DE", "German (Germany)"),
            ("fr-FR", "French (France)"),
            ("es-ES", "Spanish (Spain)"),
            ("it-IT", "Italian (Italy)"),
            ("nl-NL", "Dutch (Netherlands)"),
            ("sv-SE", "Swedish (Sweden)"),
            ("da-DK", "Danish (Denmark)"),
            ("nb-NO", "Norwegian (Norway)"),
            ("fi-FI", "Finnish (Finland)"),
            ("pl-PL", "Polish (Poland)"),
            ("pt-PT", "Portuguese (Portugal)"),
            ("pt-BR", "Portuguese (Brazil)"),
            ("ja-JP", "Japanese (Japan)"),
            ("zh-CN", "Chinese (China)"),
            ("ko-KR", "Korean (Korea)"),
            ("ru-RU", "Russian (Russia)"),
            ("tr-TR", "Turkish (Turkey)"),
            ("ar-SA", "Arabic (Saudi Arabia)"),
        };

        // The list is replaced rather than appended to, so calling this method again does not
        // duplicate entries.
        CultureOptions = new List<CultureOption>();

        foreach (var (code, displayName) in commonCultures)
        {
            try
            {
                // GetCultureInfo throws CultureNotFoundException for a name the runtime cannot
                // resolve, and the catch below turns that into a skipped entry.
                var culture = CultureInfo.GetCultureInfo(code);
                var example = (1234.56).ToString("N2", culture);

                CultureOptions.Add(new CultureOption
                {
                    Code = code,
                    DisplayText = $"{displayName} - {example}",
                    Example = example
                });
            }
            catch
            {
                // Skip if culture not available on this system
            }
        }
    }

    private void OnCultureChanged(ChangeEventArgs e)
    {
        // The event value is the chosen option's value attribute, which is the culture code.
        // Nothing is saved until the user confirms.
        SelectedCultureCode = e.Value?.ToString();
        UpdatePreviews();
        StateHasChanged();
    }

    /// <summary>
    /// Recomputes the three preview strings from SelectedCultureCode; the render tree reads these
    /// properties and does no formatting itself.
    /// </summary>
    private void UpdatePreviews()
    {
        PreviewLargeNumber = GetFormattedValue(1234567.89);
        PreviewDecimal = GetFormattedDecimalPreview(0.99);
        PreviewPercentage = GetFormattedPercentagePreview(45.67);
    }

    /// <summary>
    /// Only raises the dialog. The flag set here is what lets the later confirmed event through
    /// HandleApplyChanges.
    /// </summary>
    private void HandleOnSaveChangesClicked()
    {
        AwaitingConfirmation = true;
        SessionBus.Publish(new ConfirmationDialogOnShowEvent
        {
            Title = "Number Format",
            Body = "Are you sure you want to apply these changes?"
        });
    }

    private async Task HandleApplyChanges(ConfirmationDialogOnConfirmedEvent args)
    {
        // Confirmations for dialogs opened by other components also reach this handler, and they
        // stop here.
        if (!AwaitingConfirmation)
        {
            return;
        }
        // Cleared before the awaited save, so a second confirmed event that arrives during the
        // save returns at the check above.
        AwaitingConfirmation = false;
        // Relies on the setting that was loaded or created on first render.
        TenantSetting!.SettingValue = SelectedCultureCode;
        await TenantSettingsHelper.UpdateTenantSettingAsync(TenantSetting);

        // Clear the number format cache so new requests will pick up the changes
        GetFormatHelper.ClearTenantCultureCache(TenantId);

        // Turns the saved code into a readable culture name for the success message.
        var displayName = CultureInfo.GetCultureInfo(SelectedCultureCode!).DisplayName;
        SessionBus.Publish(new ConfirmationDialogOnSucceedEvent
        {
            Message = $"You have successfully changed the number format to {displayName}."
        });
    }

    // Preview methods
    private string GetFormattedValue(double value)
    {
        // An unknown culture code makes GetCultureInfo throw. The catch then formats with the
        // thread's current culture, so the preview still shows a value.
        try
        {
            var culture = CultureInfo.GetCultureInfo(SelectedCultureCode ?? "en-US");
            return value.ToString("N2", culture);
        }
        catch
        {
            return value.ToString("N2");
        }
    }

    /// <summary>
    /// Uses the same formatting as GetFormattedValue, two decimals with the culture's separators:
    /// 0.99 becomes "0,99" under de-DE.
    /// </summary>
    private string GetFormattedDecimalPreview(double value)
    {
        try
        {
            var culture = CultureInfo.GetCultureInfo(SelectedCultureCode ?? "en-US");
            return value.ToString("N2", culture);
        }
        catch
        {
            return value.ToString("N2");
        }
    }

    /// <summary>
    /// Formats the number unchanged and appends a percent sign: 45.67 becomes "45.67%" under en-US
    /// and "45,67%" under de-DE. The "P" format is not used, so the value is not multiplied by 100
    /// and the culture's percent pattern does not apply.
    /// </summary>
    private string GetFormattedPercentagePreview(double value)
    {
        try
        {
            var culture = CultureInfo.GetCultureInfo(SelectedCultureCode ?? "en-US");
            return value.ToString("N2", culture) + "%";
        }
        catch
        {
            return value.ToString("N2") + "%";
        }
    }

    /// <summary>
    /// Blazor calls this when the component leaves the render tree, because the class implements
    /// IDisposable.
    /// </summary>
    public void Dispose()
    {
        SessionBus.Unsubscribe(Subscription);
    }

    /// <summary>
    /// The tree is built by hand. Each call's sequence number must stay fixed for its source
    /// position so that Blazor's diff can match elements across renders.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "tw-h-full tw-overflow-y-auto tw-pr-2");
        builder.AddMarkupContent(2, "<div class=\"tw-py-4 tw-flex tw-flex-shrink-0\"><h2 class=\"tw-font-Poppins tw-font-semibold tw-text-2xl tw-text-headertext\">Number Format</h2></div>");

        // About section
        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "tw-w-full tw-rounded-lg tw-border tw-border-gray-200 tw-p-8 tw-mb-6");
        builder.AddAttribute(5, "style", "background-color: #E6E8F7;");
        builder.AddMarkupContent(6,
            "<div class=\"tw-flex tw-items-center tw-space-x-3 tw-mb-3\">" +
            "<svg xmlns=\"http://www.w3.org/2000/svg\" class=\"tw-w-6 tw-h-6 tw-text-primary\" viewBox=\"0 0 24 24\" fill=\"currentColor\">" +
            "<path fill-rule=\"evenodd\" d=\"M5.625 1.5c-1.036 0-1.875.84-1.875 1.875v17.25c0 1.035.84 1.875 1.875 1.875h12.75c1.035 0 1.875-.84 1.875-1.875V12.75A3.75 3.75 0 0016.5 9h-1.875a1.875 1.875 0 01-1.875-1.875V5.25A3.75 3.75 0 009 1.5H5.625zM7.5 15a.75.75 0 01.75-.75h7.5a.75.75 0 010 1.5h-7.5A.75.75 0 017.5 15zm.75 2.25a.75.75 0 000 1.5H12a.75.75 0 000-1.5H8.25z\" clip-rule=\"evenodd\"></path>" +
            "<path d=\"M12.971 1.816A5.23 5.23 0 0114.25 5.25v1.875c0 .207.168.375.375.375H16.5a5.23 5.23 0 013.434 1.279 9.768 9.768 0 00-6.963-6.963z\"></path></svg>" +
            "<h3 class=\"tw-text-xl tw-font-semibold\">About Number Format</h3></div>");
        builder.AddMarkupContent(7, "<p class=\"tw-text-sm tw-text-gray-700 tw-leading-relaxed tw-mb-2\">The number format setting determines how numbers, decimals, and percentages are displayed throughout the application for all users in your organization.</p>");
        builder.OpenElement(8, "p");
        builder.AddAttribute(9, "class", "tw-text-sm tw-text-gray-700 tw-leading-relaxed");
        // Shows the loaded setting's description. It is null before the first-render load, so the
        // paragraph starts empty.
        builder.AddContent(10, Description);
        builder.CloseElement();
        builder.CloseElement();

        // Selection section
        builder.OpenElement(12, "div");
        builder.AddAttribute(13, "class", "tw-flex tw-flex-col tw-space-y-6 tw-pb-6");
        builder.OpenElement(14, "div");
        builder.AddAttribute(15, "class", "tw-bg-white tw-rounded-lg tw-border tw-border-gray-200 tw-p-6");
        builder.AddMarkupContent(16, "<h3 class=\"tw-text-lg tw-font-semibold tw-text-headertext tw-mb-4\">Number Format Selection</h3>");
        builder.AddMarkupContent(17, "<p class=\"tw-text-sm tw-text-bodytext tw-mb-4\">Select the number formatting culture for your organization.</p>");
        builder.OpenElement(18, "div");
        builder.AddAttribute(19, "class", "tw-space-y-4");

        builder.OpenElement(20, "div");
        builder.AddAttribute(21, "class", "tw-flex tw-flex-col");
        builder.AddMarkupContent(22, "<label class=\"tw-text-sm tw-font-Poppins tw-font-medium tw-text-headertext tw-mb-2\">Number Format</label>");
        builder.OpenElement(23, "select");
        builder.AddAttribute(24, "id", "numberFormatSelect");
        builder.AddAttribute(25, "class", "tw-font-Poppins tw-text-headertext tw-rounded-lg tw-p-2 tw-border tw-border-gray-300");
        // Selecting an option calls OnCultureChanged, which refreshes the previews and re-renders.
        builder.AddAttribute(26, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, OnCultureChanged));
        foreach (var option in CultureOptions)
        {
            // Every option reuses sequence numbers 27 to 31, and Blazor matches the loop's items
            // by their position.
            builder.OpenElement(27, "option");
            builder.AddAttribute(28, "class", "tw-px-2 tw-py-4");
            builder.AddAttribute(29, "value", option.Code);
            // A bool attribute is written only when it is true, so only the option that matches
            // SelectedCultureCode carries selected.
            builder.AddAttribute(30, "selected", option.Code == SelectedCultureCode);
            builder.AddContent(31, option.DisplayText);
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();

        // Preview section
        builder.OpenElement(33, "div");
        builder.AddAttribute(34, "class", "tw-mt-4 tw-p-4 tw-bg-gray-50 tw-rounded-lg tw-border tw-border-gray-200");
        builder.AddMarkupContent(35, "<h4 class=\"tw-font-Poppins tw-font-medium tw-text-sm tw-text-headertext tw-mb-3\">Preview</h4>");
        builder.OpenElement(36, "div");
        builder.AddAttribute(37, "class", "tw-space-y-2 tw-font-Roboto tw-text-sm");

        builder.OpenElement(38, "div");
        builder.AddAttribute(39, "class", "tw-flex tw-justify-between");
        builder.AddMarkupContent(40, "<span class=\"tw-text-bodytext\">Large number:</span>");
        builder.OpenElement(41, "span");
        builder.AddAttribute(42, "class", "tw-font-medium tw-text-secondary");
        builder.AddContent(43, PreviewLargeNumber);
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(45, "div");
        builder.AddAttribute(46, "class", "tw-flex tw-justify-between");
        builder.AddMarkupContent(47, "<span class=\"tw-text-bodytext\">Decimal:</span>");
        builder.OpenElement(48, "span");
        builder.AddAttribute(49, "class", "tw-font-medium tw-text-secondary");
        builder.AddContent(50, PreviewDecimal);
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(52, "div");
        builder.AddAttribute(53, "class", "tw-flex tw-justify-between");
        builder.AddMarkupContent(54, "<span class=\"tw-text-bodytext\">Percentage:</span>");
        builder.OpenElement(55, "span");
        builder.AddAttribute(56, "class", "tw-font-medium tw-text-secondary");
        builder.AddContent(57, PreviewPercentage);
        builder.CloseElement();
        builder.CloseElement();

        // These six calls close, in order, the preview list, the preview box, the space-y-4
        // wrapper, the white card, the selection section and the root div opened at sequence 0.
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        // Actions
        builder.OpenElement(59, "div");
        builder.AddAttribute(60, "class", "tw-flex tw-justify-end tw-space-x-4 tw-mt-6");
        builder.OpenComponent<SuperButton>(61);
        // A click goes to HandleOnSaveChangesClicked, which only starts the confirmation flow.
        builder.AddComponentParameter(62, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleOnSaveChangesClicked));
        builder.AddAttribute(63, "ChildContent", (RenderFragment)(content => content.AddMarkupContent(64, "Save Changes")));
        builder.CloseComponent();
        builder.CloseElement();
    }

    /// <summary>
    /// One dropdown entry per culture that resolved; Code becomes the option value and DisplayText
    /// its label.
    /// </summary>
    private class CultureOption
    {
        public string? Code { get; set; }
        public string? DisplayText { get; set; }
        public string? Example { get; set; }
    }
}

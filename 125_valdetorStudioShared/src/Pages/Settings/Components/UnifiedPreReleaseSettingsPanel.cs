/*
 * Shows a tenant settings panel with two checkboxes, one for the tenant's pre-release flag and one
 * for a "BpmnOnlyMode" setting, and saves only the ones that changed. On init the pre-release flag
 * is read from the tenant record and the mode from the data source. The pair of `_initial*` fields
 * records what was loaded, and the Save button is enabled only while a checkbox differs from it.
 * Saving writes the pre-release flag through the tenant service, then the mode through the data
 * source. It then reloads application state and the panel itself, so the loaded values become the
 * new baseline.
 */
namespace valdetor.Studio.Shared.Pages.Settings.Components;

using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Logging;
using valdetor.Blazor.Components.Settings;
using valdetor.Blazor.SimpleComponents.Inputs;
using valdetor.DatabaseRepository;
using valdetor.Studio.Shared.Services;
using valdetor.Super.Components.Button;

/// <summary>
/// Unified UI panel for the Pre-Release Features settings of the current tenant.
///
///   - Reads the pre-release flag from the tenant and the BPMN Studio only flag
///     from <see cref="DataSource"/> on init.
///   - Offers a single "Save Changes" button that writes the changed settings.
/// </summary>
public class UnifiedPreReleaseSettingsPanel : ComponentBase
{
    /// <summary>
    /// Static header markup added as raw markup, so it is not HTML-encoded.
    /// </summary>
    private const string HeaderMarkup =
        "<div class=\"tw-py-4 tw-flex tw-flex-shrink-0 tw-items-center tw-space-x-3\">" +
        "<h2 class=\"tw-font-Poppins tw-font-semibold tw-text-2xl tw-text-headertext\">Pre-Release Features</h2>" +
        "<span class=\"tw-px-3 tw-py-1 tw-text-xs tw-font-semibold tw-rounded-full tw-bg-blue-100 tw-text-blue-800 tw-border tw-border-blue-200\">Tenant Setting</span>" +
        "</div>";

    private const string AboutMarkup =
        "<div class=\"tw-w-full tw-rounded-lg tw-border tw-border-gray-200 tw-p-8 tw-mb-6\" style=\"background-color: #E6E8F7;\">" +
        "<div class=\"tw-flex tw-items-center tw-space-x-3 tw-mb-3\">" +
        "<svg xmlns=\"http://www.w3.org/2000/svg\" viewBox=\"0 0 24 24\" fill=\"currentColor\" class=\"tw-w-6 tw-h-6 tw-text-primary\">" +
        "<path d=\"M12 2l1.6 4.6L18 8l-4.4 1.4L12 14l-1.6-4.6L6 8l4.4-1.4L12 2zm6 10l1 2.4L21 15l-2 .6-1 2.4-1-2.4L15 15l2-.6L18 12zM5 14l.8 2L8 16.6l-2.2.6L5 19l-.8-1.8L2 16.6l2.2-.6L5 14z\"></path>" +
        "</svg>" +
        "<h3 class=\"tw-text-xl tw-font-semibold\">About Pre-Release Features</h3>" +
        "</div>" +
        "<p class=\"tw-text-sm tw-text-gray-700 tw-leading-relaxed tw-mb-2\">" +
        "When enabled, users in this tenant can see and use Alpha-stage features as soon as they ship. These features " +
        "are intentionally exposed early so we can collect feedback before they reach general availability." +
        "</p>" +
        "<p class=\"tw-text-sm tw-text-gray-700 tw-leading-relaxed\">" +
        "Pre-release features may be incomplete, change without notice, or be removed. Do not rely on them for " +
        "production work." +
        "</p>" +
        "</div>";

    /// <summary>
    /// Baseline values from the last load. `IsDirty` compares against them, and a successful save
    /// resets them through `LoadFromTenantAsync`.
    /// </summary>
    private bool _initialPreRelease;
    private bool _initialBpmnOnly;
    /// <summary>
    /// Stays `Guid.Empty` when no tenant is present, which makes `HandleSaveAsync` do nothing. It
    /// is set before the tenant lookup, so it can be non-empty even if that lookup returns null.
    /// </summary>
    private Guid _tenantId;

    [CascadingParameter]
    public ValdetorApplicationState ApplicationState { get; set; }

    [Parameter]
    public ISettingsDataSource DataSource { get; set; }

    [Inject]
    public required ValdetorDbService DbService { get; set; }

    [Inject]
    public required TenantService TenantService { get; set; }

    [Inject]
    public required valdetor.Shared.Services.MessageService MessageService { get; set; }

    [Inject]
    public required ILogger<UnifiedPreReleaseSettingsPanel> Log { get; set; }

    public bool EnablePreRelease { get; set; }
    public bool EnableBpmnOnly { get; set; }
    public bool Saving { get; private set; }
    public string ErrorMessage { get; private set; }
    public string SuccessMessage { get; private set; }
    public string TenantDisplayName { get; private set; }

    /// <summary>
    /// Example: loaded with pre-release false and mode true, ticking pre-release makes this true
    /// and enables Save; unticking it again makes it false.
    /// </summary>
    private bool IsDirty => EnablePreRelease != _initialPreRelease || EnableBpmnOnly != _initialBpmnOnly;

    protected override async Task OnInitializedAsync()
    {
        await LoadFromTenantAsync();
    }

    /// <summary>
    /// Fills the bound properties and their baselines together, so right after a load nothing is
    /// dirty. It also runs after each successful save, and then overwrites whatever the checkboxes
    /// held with the stored values.
    /// </summary>
    private async Task LoadFromTenantAsync()
    {
        // With no cascaded state or no current tenant, every field keeps its default and the panel
        // shows "this tenant" with both boxes unticked.
        if (ApplicationState == null || !ApplicationState.HasTenant())
            return;

        _tenantId = ApplicationState.GetCurrentTenantId();
        var tenant = DbService.Database.Tenants.AdminGetTenantById(_tenantId);
        if (tenant == null)
            return;

        TenantDisplayName = tenant.DisplayName;
        EnablePreRelease = tenant.PreRelease;
        _initialPreRelease = tenant.PreRelease;

        // Read after the tenant fields, so both baselines come from the same load.
        EnableBpmnOnly = await ReadBpmnOnlyAsync();
        _initialBpmnOnly = EnableBpmnOnly;
    }

    private async Task<bool> ReadBpmnOnlyAsync()
    {
        if (DataSource == null)
            return false;

        var setting = await DataSource.GetSettingInfoAsync("BpmnOnlyMode");
        // `bool.TryParse` ignores case, so "True" and "true" give true; a missing setting, a null
        // value or any other text gives false.
        return bool.TryParse(setting?.Value, out var parsed) && parsed;
    }

    private async Task HandleSaveAsync()
    {
        // Guards against saving when no tenant was loaded.
        if (_tenantId == Guid.Empty)
            return;

        ErrorMessage = null;
        SuccessMessage = null;
        Saving = true;

        // Yields once and re-renders, so the button can show its loading state before the update
        // calls run.
        await Task.Delay(1);
        await InvokeAsync(StateHasChanged);

        try
        {
            // The tenant is updated only when the flag changed, so a mode-only change makes no
            // tenant call.
            if (EnablePreRelease != _initialPreRelease)
            {
                var result = await TenantService.UpdateTenant(_tenantId, preRelease: EnablePreRelease);
                if (!result.IsSuccess)
                {
                    ErrorMessage = result.ErrorMessage ?? "Failed to update pre-release setting.";
                    // This return skips the mode save, the reload and the success message, but
                    // `finally` still clears `Saving`. Because the baselines are unchanged, Save
                    // stays enabled for a retry.
                    return;
                }
            }

            // With no data source a changed mode is not written, and the reload below then sets it
            // back to false.
            if (EnableBpmnOnly != _initialBpmnOnly && DataSource != null)
            {
                await DataSource.SaveSettingAsync(
                    settingKey: "BpmnOnlyMode",
                    value: EnableBpmnOnly ? "true" : "false",
                    category: "Advanced",
                    description: "When true, this tenant is restricted to valdetorBpmnStudio.",
                    isEncrypted: false);
            }

            // Refreshes the shared tenant state so other components see the new flag before this
            // panel reloads.
            if (ApplicationState != null)
                await ApplicationState.LoadTenant(_tenantId);

            // Re-reads both values, so the baselines match what was stored and Save becomes
            // disabled again.
            await LoadFromTenantAsync();
            SuccessMessage = "Settings saved for this tenant.";
        }
        catch (Exception ex)
        {
            // Any exception lands here; it is logged, shown inline and also reported through the
            // message service.
            Log.LogError(ex, "Error saving Pre-Release Features panel");
            ErrorMessage = "Unexpected error saving settings.";
            MessageService.ShowError("Unable to update pre-release settings. Please try again.", ex);
        }
        finally
        {
            // Runs on success, failure and early return, so the button never stays in its loading
            // state.
            Saving = false;
            await Task.Delay(1);
            await InvokeAsync(StateHasChanged);
        }
    }

    /// <summary>
    /// Builds the panel by hand: a scroll container, header and about box, a card with the two
    /// checkboxes and their notes, optional error or success banners, then the Save button row.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "tw-h-full tw-overflow-y-auto tw-pr-2");
        builder.AddMarkupContent(2, HeaderMarkup);
        builder.AddMarkupContent(3, AboutMarkup);

        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "tw-flex tw-flex-col tw-space-y-6 tw-pb-6");

        builder.OpenElement(6, "div");
        builder.AddAttribute(7, "class", "tw-bg-white tw-rounded-lg tw-border tw-border-gray-200 tw-p-6");
        builder.AddMarkupContent(8, "<h3 class=\"tw-text-lg tw-font-semibold tw-text-headertext tw-mb-4\">Tenant Toggle</h3>");

        builder.OpenElement(9, "p");
        builder.AddAttribute(10, "class", "tw-text-sm tw-text-bodytext tw-mb-4");
        builder.AddMarkupContent(11, "Enables Alpha-stage features for everyone in ");
        builder.OpenElement(12, "strong");
        // Falls back to "this tenant" until a tenant name is loaded.
        builder.AddContent(13, TenantDisplayName ?? "this tenant");
        builder.CloseElement();
        builder.AddMarkupContent(14, ".");
        builder.CloseElement();

        builder.OpenElement(16, "div");
        builder.AddAttribute(17, "class", "tw-space-y-4");

        builder.OpenComponent<ValdetorSimpleInputCheckbox>(18);
        builder.AddComponentParameter(19, "LabelText", "Enable pre-release features (*)");
        builder.AddComponentParameter(20, "Value", EnablePreRelease);
        // Two-way binding: the checkbox reports changes through this callback, which only updates
        // the property; nothing is saved until the button is pressed.
        builder.AddComponentParameter(21, "ValueChanged",
            EventCallback.Factory.Create<bool>(this, value => EnablePreRelease = value));
        builder.CloseComponent();

        builder.OpenElement(23, "div");
        builder.OpenComponent<ValdetorSimpleInputCheckbox>(24);
        builder.AddComponentParameter(25, "LabelText", "Enable BPMN Studio only mode (*)");
        builder.AddComponentParameter(26, "Value", EnableBpmnOnly);
        builder.AddComponentParameter(27, "ValueChanged",
            EventCallback.Factory.Create<bool>(this, value => EnableBpmnOnly = value));
        builder.CloseComponent();

        builder.OpenElement(29, "p");
        builder.AddAttribute(30, "class", "tw-text-xs tw-text-bodytext tw-ml-7 tw-mt-1");
        builder.AddMarkupContent(31, "Restricts ");
        builder.OpenElement(32, "strong");
        builder.AddContent(33, TenantDisplayName ?? "this tenant");
        builder.CloseElement();
        builder.AddMarkupContent(34,
            " to valdetorBpmnStudio. " +
            "Users land directly on the BPMN repository after sign-in; the rest of cyraNex " +
            "(process mining, dashboards, data designer) is hidden. Experimental - may change or be removed.");
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        // The banners render only after a save attempt, because `HandleSaveAsync` clears both
        // messages at its start.
        if (!string.IsNullOrEmpty(ErrorMessage))
        {
            builder.OpenElement(35, "div");
            builder.AddAttribute(36, "class", "tw-mt-4 tw-p-3 tw-rounded-lg tw-bg-danger/10 tw-border tw-border-danger/30 tw-text-danger tw-text-sm");
            builder.AddContent(37, ErrorMessage);
            builder.CloseElement();
        }

        if (!string.IsNullOrEmpty(SuccessMessage))
        {
            builder.OpenElement(38, "div");
            builder.AddAttribute(39, "class", "tw-mt-4 tw-p-3 tw-rounded-lg tw-bg-green-100 tw-border tw-border-green-200 tw-text-green-800 tw-text-sm");
            builder.AddContent(40, SuccessMessage);
            builder.CloseElement();
        }

        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(42, "div");
        builder.AddAttribute(43, "class", "tw-flex tw-justify-end tw-space-x-4 tw-mt-6");
        builder.OpenComponent<SuperButton>(44);
        // Binds the click to `HandleSaveAsync`; the event callback re-renders the component when
        // the handler finishes.
        builder.AddComponentParameter(45, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleSaveAsync));
        builder.AddComponentParameter(46, "Loading", Saving);
        // Disabled when nothing differs from the baseline or while a save is running, which keeps
        // a second save from starting until the first finishes.
        builder.AddComponentParameter(47, "Disabled", !IsDirty || Saving);
        builder.AddAttribute(48, "ChildContent", (RenderFragment)(content => content.AddMarkupContent(49, "Save Changes")));
        builder.CloseComponent();
        builder.CloseElement();
    }
}

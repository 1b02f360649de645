/*
 * Shows the application theme colours and chart colours for either the global server level or the
 * current tenant, and lets the user clear the stored values so they fall back to the next level.
 * The mode comes from the runtime type of DataSource. OnInitializedAsync loads both server
 * collections and, in tenant mode only, the tenant collections into private fields. The Display*
 * properties pick tenant, then server, then built-in defaults, and BuildRenderTree draws the
 * swatches from them. The reset handlers delete the stored setting, clear the matching field,
 * refresh the live theme, announce the result on the session bus and through the callbacks, and
 * re-render.
 */
using valdetor.Blazor.Components.Settings;
using valdetor.Shared.Events;
using valdetor.Shared.Services;
using valdetor.Studio.ApplicationThemeManager;
using valdetor.Studio.Helpers;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using valdetor.Super.Components.Button;
using Microsoft.AspNetCore.Components.Web;
using valdetor.Studio.Shared.Resources;
using valdetor.ComponentBus;

namespace valdetor.Studio.Shared.Pages.Settings.Components
{
    /// <summary>
    /// Unified theme settings component that works for both tenant and server settings
    /// Detects mode from ISettingsDataSource and adjusts behavior accordingly
    /// </summary>
    public class UnifiedThemeSettingsPanel : ComponentBase
    {
        /// <summary>
        /// Emitted with AddMarkupContent, so it is rendered as raw markup rather than as escaped
        /// text.
        /// </summary>
        private const string ThemeIconSvg =
            "<svg xmlns=\"http://www.w3.org/2000/svg\" class=\"tw-w-6 tw-h-6 tw-text-primary\" viewBox=\"0 0 24 24\" fill=\"currentColor\"><path fill-rule=\"evenodd\" d=\"M20.599 1.5c-.376 0-.743.111-1.055.32l-5.08 3.385a18.747 18.747 0 00-3.471 2.987 10.04 10.04 0 014.815 4.815 18.748 18.748 0 002.987-3.472l3.386-5.079A1.902 1.902 0 0020.599 1.5zm-8.3 14.025a18.76 18.76 0 001.896-1.207 8.026 8.026 0 00-4.513-4.513A18.75 18.75 0 008.475 11.7l-.278.5a5.26 5.26 0 013.601 3.602l.502-.278zM6.75 13.5A3.75 3.75 0 003 17.25a1.5 1.5 0 01-1.601 1.497.75.75 0 00-.7 1.123 5.25 5.25 0 009.8-2.62 3.75 3.75 0 00-3.75-3.75z\" clip-rule=\"evenodd\"></path></svg>";

        /// <summary>
        /// May be null; OpenThemeEditor then does nothing, and the reset handlers skip the theme
        /// refresh and the action log.
        /// </summary>
        [CascadingParameter]
        public ValdetorApplicationState? ApplicationState { get; set; }

        [Inject]
        public required IStringLocalizer<SharedResources> L { get; set; }

        [Parameter]
        public ISettingsDataSource? DataSource { get; set; }

        /// <summary>
        /// Receives the same message that is published on the session bus after a reset. An
        /// unassigned EventCallback makes InvokeAsync a no-op, so parents need not bind it.
        /// </summary>
        [Parameter]
        public EventCallback<string> OnSaveSuccess { get; set; }

        /// <summary>
        /// Receives "Error resetting ..." followed by the exception message when a reset throws.
        /// </summary>
        [Parameter]
        public EventCallback<string> OnSaveError { get; set; }

        [Inject]
        public required ILogger<UnifiedThemeSettingsPanel> Log { get; set; }

        [Inject]
        public required MessageService MessageService { get; set; }

        [Inject]
        public required ISessionBus SessionBus { get; set; }

        [Inject]
        public required ServerSettingsHelper ServerSettingsHelper { get; set; }

        /// <summary>
        /// Determines if this is running in server mode (super-admin managing global settings)
        /// </summary>
        private bool IsServerMode => DataSource is ServerSettingsDataSource;

        /// <summary>
        /// Determines if inheritance indicator should be shown
        /// </summary>
        private bool ShowInheritanceIndicator => DataSource?.ShowInheritanceIndicator ?? false;

        // State
        private Guid TenantId { get; set; }
        /// <summary>
        /// An empty collection means no setting is stored at that level. The Display* and
        /// HasCustom* properties test emptiness with Any(), never null, so these fields must never
        /// be set to null.
        /// </summary>
        private Dictionary<string, string> ServerColors { get; set; } = new();
        private Dictionary<string, string> TenantColors { get; set; } = new();
        private List<string> ServerChartColors { get; set; } = new();
        private List<string> TenantChartColors { get; set; } = new();

        // Computed display colors based on mode and effective values
        private Dictionary<string, string> DisplayColors =>
            IsServerMode ? (ServerColors.Any() ? ServerColors : GetDefaultColorsDictionary()) : (TenantColors.Any() ? TenantColors : ServerColors.Any() ? ServerColors : GetDefaultColorsDictionary());

        /// <summary>
        /// Follows the same precedence as DisplayColors. In tenant mode an empty tenant list falls
        /// through to the server list, and then to ApplicationTheme's default chart colours.
        /// </summary>
        private List<string> DisplayChartColors =>
            IsServerMode ? (ServerChartColors.Any() ? ServerChartColors : ApplicationTheme.GetDefaultChartColors()) : (TenantChartColors.Any() ? TenantChartColors : ServerChartColors.Any() ? ServerChartColors : ApplicationTheme.GetDefaultChartColors());

        /// <summary>
        /// Looks only at the active level's own setting, so a tenant that inherits custom server
        /// colours still reports false and shows the inherited label and no reset button.
        /// </summary>
        private bool HasCustomColors => IsServerMode ? ServerColors.Any() : TenantColors.Any();
        private bool HasCustomChartColors => IsServerMode ? ServerChartColors.Any() : TenantChartColors.Any();

        /// <summary>
        /// Runs once, before the first meaningful render. If loading throws, the error is logged
        /// and shown, and the panel still renders from whatever collections were filled, falling
        /// back to the defaults for any that stayed empty.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            try
            {
                await LoadThemeState();
            }
            catch (Exception ex)
            {
                Log.LogError(ex, "Error initializing UnifiedThemeSettingsPanel");
                MessageService?.ShowError("Unable to update theme colors. Please try again.", ex);
            }
        }

        /// <summary>
        /// Server values come from the synchronous helper. Tenant values come from the async helper
        /// and are loaded only in tenant mode with a known tenant. In server mode the tenant fields
        /// keep their previous contents.
        /// </summary>
        private async Task LoadThemeState()
        {
            // Guid.Empty stands for no tenant and suppresses the tenant load below.
            TenantId = ApplicationState?.GetCurrentTenantId() ?? Guid.Empty;

            // Load server colors using helper
            ServerColors = new Dictionary<string, string>();
            // A null result leaves ServerColors empty, which the panel treats as no custom server
            // colours.
            var serverColorsDict = ServerSettingsHelper.GetApplicationColorsSetting();
            if (serverColorsDict != null)
            {
                // Extract only valid theme colors from the stored settings
                var validColorNames = ApplicationTheme.GetAllThemeColorNames();
                var defaultColors = ApplicationTheme.GetDefaultColors();

                // First, copy valid stored colors
                foreach (var kvp in serverColorsDict)
                {
                    // Stored keys that are not theme colour names are dropped. For example, with
                    // valid names A and B and stored {A:#111, Z:#222}, only A survives this loop.
                    if (validColorNames.Contains(kvp.Key))
                    {
                        ServerColors.Add(kvp.Key, kvp.Value);
                    }
                }

                // Then add any missing theme colors from defaults
                foreach (var colorName in validColorNames)
                {
                    // Fills gaps so a stored server setting always lists every valid name that has
                    // a default. Continuing the example, B is added with its default hex. A valid
                    // name without a matching default entry stays absent.
                    if (!ServerColors.ContainsKey(colorName))
                    {
                        // string.Equals with two strings compares ordinally and is case-sensitive,
                        // so a default whose name differs only in case is not matched.
                        var defaultColor = defaultColors.FirstOrDefault(x => string.Equals(x.Name, colorName))?.GetHexColor();
                        if (defaultColor != null)
                        {
                            ServerColors.Add(colorName, defaultColor);
                        }
                    }
                }
            }

            // Load server chart colors using helper
            ServerChartColors = new List<string>();
            var serverChartColorsList = ServerSettingsHelper.GetChartColorsSetting();
            if (serverChartColorsList != null)
            {
                ServerChartColors.AddRange(serverChartColorsList);
            }

            // Load tenant colors using helper (only in tenant mode)
            if (!IsServerMode && TenantId != Guid.Empty)
            {
                TenantColors = new Dictionary<string, string>();
                // Unlike the server values, tenant colours are copied without filtering by valid
                // names or filling gaps, so the tenant display shows exactly the stored keys.
                var tenantColorsDict = await TenantSettingsHelper.LoadApplicationColorsSettingAsync(TenantId);
                if (tenantColorsDict != null)
                {
                    TenantColors = new Dictionary<string, string>(tenantColorsDict);
                }

                // Load tenant chart colors using helper
                TenantChartColors = new List<string>();
                var tenantChartColors = await TenantSettingsHelper.LoadChartColorsSetting(TenantId);
                if (tenantChartColors != null)
                {
                    TenantChartColors.AddRange(tenantChartColors);
                }
            }
        }

        /// <summary>
        /// Rebuilt on every read of DisplayColors that needs it. The indexer assignment means a
        /// repeated default name keeps its last value instead of throwing.
        /// </summary>
        private Dictionary<string, string> GetDefaultColorsDictionary()
        {
            // Build dictionary with only valid theme colors
            var dict = new Dictionary<string, string>();
            foreach (var color in ApplicationTheme.GetDefaultColors())
            {
                dict[color.Name] = color.GetHexColor();
            }
            return dict;
        }

        /// <summary>
        /// The two class strings give the mode badge different colours for the server and tenant
        /// levels.
        /// </summary>
        private string GetHeaderBadgeClass()
        {
            return IsServerMode
                ? "tw-bg-purple-100 tw-text-purple-800 tw-border tw-border-purple-200"
                : "tw-bg-blue-100 tw-text-blue-800 tw-border tw-border-blue-200";
        }

        /// <summary>
        /// Only asks the application state to open the editor flyout. The panel's own collections
        /// are not reloaded here, so the swatches keep the values loaded at initialisation.
        /// </summary>
        private async Task OpenThemeEditor()
        {
            if (ApplicationState != null)
            {
                // Open theme editor flyout
                await ApplicationState.TriggerThemeFlyout(new OpenThemeEditorFlyoutEvent
                {
                    TargetSetting = "X"
                });

                // The one-millisecond delay makes the method yield before the re-render is queued
                // through InvokeAsync on the component's dispatcher.
                await Task.Delay(1);
                await InvokeAsync(StateHasChanged);
            }
        }

        /// <summary>
        /// The order is: delete the stored setting, clear the local field so HasCustomColors turns
        /// false, refresh the running theme, then report success. If a later step throws, the
        /// deletion and the cleared field stay in place while the error path runs.
        /// </summary>
        private async Task ResetApplicationColors()
        {
            try
            {
                if (IsServerMode)
                {
                    // Delete server setting
                    ServerSettingsHelper.DeleteApplicationColorsSetting();
                    // After this, DisplayColors falls back to the built-in defaults in server
                    // mode.
                    ServerColors = new Dictionary<string, string>();
                }
                else
                {
                    // Delete tenant setting to inherit from server
                    await TenantSettingsHelper.DeleteSettingAsync(TenantId, "ApplicationColors");
                    // After this, DisplayColors falls back to the server colours, or to the
                    // defaults if none are stored.
                    TenantColors = new Dictionary<string, string>();
                }

                // Reload theme
                if (ApplicationState != null)
                {
                    // Reapplies the theme so the rest of the application reflects the deleted
                    // setting without a reload.
                    await ApplicationState.SetAndRefreshApplicationTheme();
                }

                var succeedMessage = IsServerMode
                    ? "Server application colors have been reset to default."
                    : "Tenant application colors have been reverted to server default.";

                // Publishes the same text that is later passed to OnSaveSuccess.
                SessionBus.Publish(new ConfirmationDialogOnSucceedEvent { Message = succeedMessage });

                // Log action
                ApplicationState?.ActionLogScoped.LogSimpleAction(
                    "Delete",
                    string.Empty,
                    IsServerMode ? "server application colors" : "tenant application colors");

                // The success callback runs before the re-render that hides the reset button.
                await OnSaveSuccess.InvokeAsync(succeedMessage);
                await InvokeAsync(StateHasChanged);
            }
            catch (Exception ex)
            {
                // Every failure in the try block ends here, including failures from the theme
                // refresh or the success callback, and the parent is notified through OnSaveError.
                Log.LogError(ex, "Error resetting application colors");
                MessageService?.ShowError("Unable to update theme colors. Please try again.", ex);
                await OnSaveError.InvokeAsync($"Error resetting colors: {ex.Message}");
            }
        }

        /// <summary>
        /// Mirrors ResetApplicationColors step for step, but for the chart colour setting and the
        /// chart lists.
        /// </summary>
        private async Task ResetChartColors()
        {
            try
            {
                if (IsServerMode)
                {
                    // Delete server setting
                    ServerSettingsHelper.DeleteApplicationChartColorsSetting();
                    // Empty means DisplayChartColors now falls back to the defaults from
                    // ApplicationTheme.
                    ServerChartColors = new List<string>();
                }
                else
                {
                    // Delete tenant setting to inherit from server
                    await TenantSettingsHelper.DeleteSettingAsync(TenantId, "ChartColors");
                    // The tenant view now falls back to the server chart colours, or to the
                    // defaults if there are none.
                    TenantChartColors = new List<string>();
                }

                // Reload theme
                if (ApplicationState != null)
                {
                    await ApplicationState.SetAndRefreshApplicationTheme();
                }

                var succeedMessage = IsServerMode
                    ? "Server chart colors have been reset to default."
                    : "Tenant chart colors have been reverted to server default.";

                SessionBus.Publish(new ConfirmationDialogOnSucceedEvent { Message = succeedMessage });

                // Log action
                ApplicationState?.ActionLogScoped.LogSimpleAction(
                    "Delete",
                    string.Empty,
                    IsServerMode ? "server chart colors" : "tenant chart colors");

                await OnSaveSuccess.InvokeAsync(succeedMessage);
                await InvokeAsync(StateHasChanged);
            }
            catch (Exception ex)
            {
                Log.LogError(ex, "Error resetting chart colors");
                MessageService?.ShowError("Unable to update theme colors. Please try again.", ex);
                await OnSaveError.InvokeAsync($"Error resetting chart colors: {ex.Message}");
            }
        }

        /// <summary>
        /// Written by hand with fixed sequence numbers. Blazor diffs renders by these numbers, so
        /// each source position must keep its own constant value. Elements inside the loops reuse
        /// the same numbers on every iteration.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "tw-h-full tw-overflow-y-auto tw-pr-2");

            // Header with title and mode badges
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "tw-py-4 tw-flex tw-flex-shrink-0 tw-items-center tw-space-x-3");
            builder.OpenElement(4, "h2");
            builder.AddAttribute(5, "class", "tw-font-Poppins tw-font-semibold tw-text-2xl tw-text-headertext");
            builder.AddContent(6, L["Settings.Theme.Title"].Value);
            builder.CloseElement();
            builder.OpenElement(8, "span");
            builder.AddAttribute(9, "class", "tw-px-3 tw-py-1 tw-text-xs tw-font-semibold tw-rounded-full " + GetHeaderBadgeClass());
            builder.AddContent(10, (IsServerMode ? L["Settings.ServerSetting"] : L["Settings.TenantSetting"]).Value);
            builder.CloseElement();
            // The server default badge depends only on application colours; a tenant with custom
            // chart colours but no application colours still shows it.
            if (!IsServerMode && ShowInheritanceIndicator && !HasCustomColors)
            {
                builder.OpenElement(11, "span");
                builder.AddAttribute(12, "class", "tw-px-3 tw-py-1 tw-text-xs tw-font-semibold tw-rounded-full tw-bg-green-100 tw-text-green-800 tw-border tw-border-green-200");
                builder.AddContent(13, L["Settings.ServerDefault"].Value);
                builder.CloseElement();
            }
            builder.CloseElement();

            // About section
            builder.OpenElement(15, "div");
            builder.AddAttribute(16, "class", "tw-w-full tw-rounded-lg tw-border tw-border-gray-200 tw-p-8 tw-mb-6");
            builder.AddAttribute(17, "style", "background-color: #E6E8F7;");
            builder.OpenElement(18, "div");
            builder.AddAttribute(19, "class", "tw-flex tw-items-center tw-space-x-3 tw-mb-3");
            builder.AddMarkupContent(20, ThemeIconSvg);
            builder.OpenElement(21, "h3");
            builder.AddAttribute(22, "class", "tw-text-xl tw-font-semibold");
            builder.AddContent(23, L["Settings.Theme.AboutTitle"].Value);
            builder.CloseElement();
            builder.CloseElement();
            builder.OpenElement(25, "p");
            builder.AddAttribute(26, "class", "tw-text-sm tw-text-gray-700 tw-leading-relaxed tw-mb-2");
            // Separate sequence numbers for the two branches let the diff tell the server and
            // tenant descriptions apart.
            if (IsServerMode)
            {
                builder.AddContent(27, L["Settings.Theme.ServerModeDesc"].Value);
            }
            else
            {
                builder.AddContent(28, L["Settings.Theme.TenantModeDesc"].Value);
            }
            builder.CloseElement();
            builder.OpenElement(30, "p");
            builder.AddAttribute(31, "class", "tw-text-sm tw-text-gray-700 tw-leading-relaxed");
            builder.AddContent(32, L["Settings.Theme.DefaultColorsNote"].Value);
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(34, "div");
            builder.AddAttribute(35, "class", "tw-flex tw-flex-col tw-space-y-6 tw-pb-6");

            // Application colors card
            builder.OpenElement(36, "div");
            builder.AddAttribute(37, "class", "tw-bg-white tw-rounded-lg tw-border tw-border-gray-200 tw-p-6");
            builder.OpenElement(38, "div");
            builder.AddAttribute(39, "class", "tw-flex tw-justify-between tw-items-center tw-mb-4");
            builder.OpenElement(40, "div");
            builder.OpenElement(41, "h3");
            builder.AddAttribute(42, "class", "tw-text-lg tw-font-semibold tw-text-headertext");
            builder.AddContent(43, L["Theme.ApplicationColors"].Value);
            builder.CloseElement();
            builder.OpenElement(45, "p");
            builder.AddAttribute(46, "class", "tw-text-sm tw-text-bodytext");
            // The subtitle states whether the active level has its own colours or shows inherited
            // defaults, using the same test as the reset button below.
            builder.AddContent(47, (HasCustomColors ? L["Theme.CustomColorsConfigured"] : L["Theme.UsingInheritedDefaults"]).Value);
            builder.CloseElement();
            builder.CloseElement();
            builder.OpenElement(49, "div");
            builder.AddAttribute(50, "class", "tw-flex tw-items-center tw-space-x-2");
            // The reset button appears only when the active level has its own stored colours, so
            // clicking it always has a setting to delete.
            if (HasCustomColors)
            {
                builder.OpenComponent<SuperButton>(51);
                builder.AddComponentParameter(52, "ButtonStyle", ButtonStyle.Outline);
                builder.AddComponentParameter(53, "ButtonClassColor", "danger");
                // Binding the callback to this component makes Blazor re-render the panel after
                // the async handler completes.
                builder.AddComponentParameter(54, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ResetApplicationColors));
                builder.AddAttribute(55, "ChildContent", (RenderFragment)(childBuilder =>
                {
                    // Server mode offers a reset to the built-in defaults, and tenant mode a
                    // revert to the server values, matching the success messages in the handler.
                    childBuilder.AddContent(56, (IsServerMode ? L["Settings.ResetToDefault"] : L["Settings.RevertToDefault"]).Value);
                }));
                builder.CloseComponent();
            }
            builder.OpenComponent<SuperButton>(57);
            // The edit button is always shown, whether or not custom colours exist.
            builder.AddComponentParameter(58, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OpenThemeEditor));
            builder.AddAttribute(59, "ChildContent", (RenderFragment)(childBuilder =>
            {
                childBuilder.AddContent(60, L["Action.Edit"].Value);
            }));
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();
            builder.OpenElement(62, "div");
            builder.AddAttribute(63, "class", "tw-grid tw-grid-cols-1 md:tw-grid-cols-2 lg:tw-grid-cols-3 tw-gap-3");
            // One swatch and label per entry, in the dictionary's enumeration order, using
            // whichever source DisplayColors selected.
            foreach (var color in DisplayColors)
            {
                builder.OpenElement(64, "div");
                builder.AddAttribute(65, "class", "tw-flex tw-items-center tw-space-x-4 tw-p-2 tw-rounded hover:tw-bg-gray-50");
                builder.OpenElement(66, "span");
                builder.AddAttribute(67, "class", "tw-w-8 tw-h-8 tw-border tw-border-gray-300 tw-rounded tw-shadow-sm");
                // The value goes into the inline style exactly as stored, so it must already be a
                // CSS colour such as the hex string from GetHexColor.
                builder.AddAttribute(68, "style", "background-color:" + color.Value + ";");
                builder.CloseElement();
                builder.OpenElement(70, "span");
                builder.AddAttribute(71, "class", "tw-text-sm tw-font-medium tw-text-gray-700");
                builder.AddContent(72, color.Key);
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();

            // Chart colors card
            builder.OpenElement(74, "div");
            builder.AddAttribute(75, "class", "tw-bg-white tw-rounded-lg tw-border tw-border-gray-200 tw-p-6");
            builder.OpenElement(76, "div");
            builder.AddAttribute(77, "class", "tw-flex tw-justify-between tw-items-center tw-mb-4");
            builder.OpenElement(78, "div");
            builder.OpenElement(79, "h3");
            builder.AddAttribute(80, "class", "tw-text-lg tw-font-semibold tw-text-headertext");
            builder.AddContent(81, L["Theme.ChartColors"].Value);
            builder.CloseElement();
            builder.OpenElement(83, "p");
            builder.AddAttribute(84, "class", "tw-text-sm tw-text-bodytext");
            // The chart card reuses the inherited-defaults label when the active level has no
            // chart colours of its own.
            builder.AddContent(85, (HasCustomChartColors ? L["Theme.CustomChartColorsConfigured"] : L["Theme.UsingInheritedDefaults"]).Value);
            builder.CloseElement();
            builder.CloseElement();
            // Same rule as for application colours: a reset is offered only when the active level
            // stores its own chart colours.
            if (HasCustomChartColors)
            {
                builder.OpenComponent<SuperButton>(86);
                builder.AddComponentParameter(87, "ButtonStyle", ButtonStyle.Outline);
                builder.AddComponentParameter(88, "ButtonClassColor", "danger");
                builder.AddComponentParameter(89, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ResetChartColors));
                builder.AddAttribute(90, "ChildContent", (RenderFragment)(childBuilder =>
                {
                    childBuilder.AddContent(91, (IsServerMode ? L["Settings.ResetToDefault"] : L["Settings.RevertToDefault"]).Value);
                }));
                builder.CloseComponent();
            }
            builder.CloseElement();
            builder.OpenElement(93, "div");
            builder.AddAttribute(94, "class", "tw-flex tw-flex-wrap tw-gap-3");
            // Chart colours are drawn in list order as unlabelled swatches, so their position is
            // the only cue to their order in charts.
            foreach (var chartColor in DisplayChartColors)
            {
                builder.OpenElement(95, "div");
                builder.AddAttribute(96, "class", "tw-w-12 tw-h-12 tw-border tw-border-gray-300 tw-rounded tw-shadow-sm");
                builder.AddAttribute(97, "style", "background-color:" + chartColor);
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();

            // Closes the container for the two cards and then the outer scrolling div, balancing
            // the elements opened at the top of the method.
            builder.CloseElement();
            builder.CloseElement();
        }
    }
}

/*
 * Shows a tenant's theme settings page with two sections: application colors and chart colors. On
 * initialization it loads the tenant's own overrides and the server-wide values, and the server
 * colors are cut down to the theme's known color names and topped up from the theme defaults.
 * Rendering shows the tenant overrides when any exist and otherwise the server or default values.
 * Each reset action deletes one tenant setting, refreshes the application theme, clears the local
 * copy and re-renders. It then publishes a confirmation on the session bus and writes an
 * action-log entry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using valdetor.Studio.ApplicationThemeManager;
using valdetor.Studio.Helpers;
using valdetor.Shared.Events;
using valdetor.Studio.Shared.Resources;
using valdetor.Super.Components.Button;
using Microsoft.Extensions.Localization;

namespace valdetor.Studio.Shared.Pages.Settings.Components
{
    /// <summary>
    /// Blazor component written as a hand-built render tree. The four public collections are filled
    /// once in OnInitializedAsync, and only the reset handlers change the two tenant collections
    /// after that.
    /// </summary>
    public class TenantThemeComponent : ComponentBase
    {
        [Inject]
        public required valdetor.Shared.Services.MessageService MessageService { get; set; }

        [Inject]
        public required valdetor.ComponentBus.ISessionBus SessionBus { get; set; }

        [Inject]
        public required ServerSettingsHelper ServerSettingsHelper { get; set; }

        [CascadingParameter]
        public required ValdetorApplicationState ApplicationState { get; set; }

        [Inject]
        public required IStringLocalizer<SharedResources> L { get; set; }

        /// <summary>
        /// Server-level application colors keyed by theme color name. After initialization it holds
        /// one entry for every known theme color name, or the full default set when the server has
        /// no setting.
        /// </summary>
        public Dictionary<string, string> ServerColors { get; private set; } = new Dictionary<string, string>();
        /// <summary>
        /// Tenant overrides of the application colors. A non-empty dictionary switches the
        /// rendering to tenant mode and shows the reset button.
        /// </summary>
        public Dictionary<string, string> TenantColors { get; private set; } = new Dictionary<string, string>();
        /// <summary>
        /// Server-level chart colors, or the theme's default chart colors when the server has none.
        /// They are only displayed when the tenant has no chart colors of its own.
        /// </summary>
        public List<string> ChartColors { get; private set; } = new List<string>();
        /// <summary>
        /// Tenant overrides of the chart colors, in stored order. When the list is empty, the
        /// section shows ChartColors and reports that inherited defaults are in use.
        /// </summary>
        public List<string> TenantChartColors { get; private set; } = new List<string>();

        /// <summary>
        /// Loads tenant data before server data for each color kind. Any exception is caught and
        /// reported, so collections filled before the failure stay filled and the rest keep their
        /// empty values.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            try
            {
                // Starts both dictionaries empty so that every Add below works on fresh
                // collections.
                ServerColors = new Dictionary<string, string>();
                TenantColors = new Dictionary<string, string>();

                // Copies the tenant's color map into a new dictionary. When the helper returns
                // null, TenantColors stays empty and the page falls back to server colors.
                var tenantSettingApplicationColors = await TenantSettingsHelper.LoadApplicationColorsSettingAsync(ApplicationState.GetCurrentTenantId());
                if (tenantSettingApplicationColors != null)
                {
                    TenantColors = new Dictionary<string, string>(tenantSettingApplicationColors);
                }

                // Records which theme color names the server setting supplied, so the second loop
                // can find the names that still need a default.
                var colorNames = new Dictionary<string, string>();

                var defaultColors = valdetor.Studio.ApplicationThemeManager.ApplicationTheme.GetDefaultColors();
                var serverApplicationColors = ServerSettingsHelper.GetApplicationColorsSetting();

                // When the server setting exists, keys unknown to the current theme are dropped
                // and the known names it lacks are filled from the defaults.
                if (serverApplicationColors != null)
                {
                    // ensure that only current color set is displayed
                    var availableColorNames = valdetor.Studio.ApplicationThemeManager.ApplicationTheme.GetAllThemeColorNames();

                    // Example: server {Primary:#111, Legacy:#222} with theme names [Primary,
                    // Secondary] keeps Primary:#111 and skips Legacy.
                    foreach (var color in serverApplicationColors)
                    {
                        if (availableColorNames.Contains<string>(color.Key))
                        {
                            colorNames.Add(color.Key, color.Value);
                            ServerColors.Add(color.Key, color.Value);
                        }
                    }

                    // Continuing the example, Secondary is not in colorNames, so it gets its
                    // default hex value. If the theme name list held a name twice, the second Add
                    // would throw and the catch below would report it.
                    foreach (var setting in availableColorNames)
                    {
                        if (!colorNames.ContainsKey(setting))
                        {
                            // Matches names case-sensitively. When no default color has this name,
                            // the value is null and the entry is still added, which gives a swatch
                            // with an empty background color.
                            var colorSetting = defaultColors.FirstOrDefault(x => string.Equals(x.Name, setting))?.GetHexColor();
                            ServerColors.Add(setting, colorSetting);
                        }
                    }
                }
                else
                {
                    // default colors
                    foreach (var color in valdetor.Studio.ApplicationThemeManager.ApplicationTheme.GetDefaultColors())
                    {
                        // Without a server setting, every default theme color is shown under its
                        // own name.
                        ServerColors.Add(color.Name, color.GetHexColor());
                    }
                }

                TenantChartColors = new List<string>();

                // Tenant chart colors are appended in stored order. A null result leaves the list
                // empty, so the inherited colors are shown.
                var tenantSettingChartColors = await TenantSettingsHelper.LoadChartColorsSetting(ApplicationState.GetCurrentTenantId());
                if (tenantSettingChartColors != null)
                {
                    TenantChartColors.AddRange(tenantSettingChartColors);
                }

                ChartColors = new List<string>();

                // Uses the server chart colors when present and otherwise the theme's default
                // chart colors.
                var serverChartColors = ServerSettingsHelper.GetChartColorsSetting();
                if (serverChartColors != null)
                {
                    ChartColors.AddRange(serverChartColors);
                }
                else
                {
                    // if settings are missing
                    ChartColors = valdetor.Studio.ApplicationThemeManager.ApplicationTheme.GetDefaultChartColors();
                }
            }
            catch (Exception ex)
            {
                // Errors go to the message service instead of being rethrown, so the page still
                // renders with whatever was loaded.
                MessageService.ShowError(ex);
            }
        }

        /// <summary>
        /// Handler for the application-colors reset button. It has no try/catch, so if the delete
        /// or the theme refresh throws, the later steps are skipped and no confirmation is
        /// published.
        /// </summary>
        private async Task ResetTenantApplicationColors()
        {
            // Removes the tenant's "ApplicationColors" setting, which is the source
            // LoadApplicationColorsSettingAsync reads on the next initialization.
            await TenantSettingsHelper.DeleteSettingAsync(ApplicationState.GetCurrentTenantId(), "ApplicationColors");

            // Refreshes the application theme after the delete has finished.
            await ApplicationState.SetAndRefreshApplicationTheme();

            // Clears the local copy so that the next render takes the server-colors branch and
            // hides the reset button.
            TenantColors = new Dictionary<string, string>();

            // Yields once before asking for a re-render through the component's dispatcher.
            await Task.Delay(1);
            await InvokeAsync(StateHasChanged);

            // Confirmation text is a fixed English string, unlike the page labels, which are
            // looked up by key.
            SessionBus.Publish(new ConfirmationDialogOnSucceedEvent()
            {
                Message = "You have successfully reset tenant application colors to default."
            });

            // Logs a "Delete" action with an empty second argument and a description naming what
            // was reset.
            ApplicationState.ActionLogScoped.LogSimpleAction("Delete", string.Empty, "tenant application colors");
        }

        /// <summary>
        /// Same sequence as the application-colors reset, applied to the tenant's "ChartColors"
        /// setting and to TenantChartColors.
        /// </summary>
        private async Task ResetApplicationChartColors()
        {
            await TenantSettingsHelper.DeleteSettingAsync(ApplicationState.GetCurrentTenantId(), "ChartColors");

            await ApplicationState.SetAndRefreshApplicationTheme();

            TenantChartColors = new List<string>();

            await Task.Delay(1);
            await InvokeAsync(StateHasChanged);

            SessionBus.Publish(new ConfirmationDialogOnSucceedEvent()
            {
                Message = "You have successfully reset tenant chart colors to default."
            });

            ApplicationState.ActionLogScoped.LogSimpleAction("Delete", string.Empty, "tenant chart colors");
        }

        /// <summary>
        /// Handler for the Edit button. It asks the application state to open the theme flyout with
        /// TargetSetting "X" and then re-renders. Nothing here reloads the colors after editing.
        /// </summary>
        private async Task OpenThemeEditor()
        {
            await ApplicationState.TriggerThemeFlyout(new OpenThemeEditorFlyoutEvent() { TargetSetting = "X" });
            
            await Task.Delay(1);
            await InvokeAsync(StateHasChanged);
        }

        /// <summary>
        /// Sequence numbers are fixed constants per source position, as Blazor's diffing requires.
        /// Gaps between them do not matter, but each must stay tied to its position if markup is
        /// added.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "tw-h-full tw-overflow-y-auto tw-pr-2");

            // page header
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "tw-py-4 tw-flex tw-flex-shrink-0");
            builder.OpenElement(4, "h2");
            builder.AddAttribute(5, "class", "tw-font-Poppins tw-font-semibold tw-text-2xl tw-text-headertext");
            builder.AddContent(6, L["Theme.TenantTheme"].Value);
            builder.CloseElement();
            builder.CloseElement();

            // information panel
            builder.OpenElement(8, "div");
            builder.AddAttribute(9, "class", "tw-w-full tw-rounded-lg tw-border tw-border-gray-200 tw-p-8 tw-mb-6");
            builder.AddAttribute(10, "style", "background-color: #E6E8F7;");
            builder.OpenElement(11, "div");
            builder.AddAttribute(12, "class", "tw-flex tw-items-center tw-space-x-3 tw-mb-3");
            builder.AddMarkupContent(13, "<svg xmlns=\"http://www.w3.org/2000/svg\" class=\"tw-w-6 tw-h-6 tw-text-primary\" viewBox=\"0 0 24 24\" fill=\"currentColor\"><path fill-rule=\"evenodd\" d=\"M20.599 1.5c-.376 0-.743.111-1.055.32l-5.08 3.385a18.747 18.747 0 00-3.471 2.987 10.04 10.04 0 014.815 4.815 18.748 18.748 0 002.987-3.472l3.386-5.079A1.902 1.902 0 0020.599 1.5zm-8.3 14.025a18.76 18.76 0 001.896-1.207 8.026 8.026 0 00-4.513-4.513A18.75 18.75 0 008.475 11.7l-.278.5a5.26 5.26 0 013.601 3.602l.502-.278zM6.75 13.5A3.750 3.750 0 003 17.25a1.5 1.5 0 01-1.601 1.497.75.75 0 00-.7 1.123 5.25 5.25 0 009.8-2.62 3.75 3.75 0 00-3.75-3.75z\" clip-rule=\"evenodd\"></path></svg>");
            builder.OpenElement(14, "h3");
            builder.AddAttribute(15, "class", "tw-text-xl tw-font-semibold");
            builder.AddContent(16, L["Theme.AboutThemeCustomization"].Value);
            builder.CloseElement();
            builder.CloseElement();
            builder.OpenElement(18, "p");
            builder.AddAttribute(19, "class", "tw-text-sm tw-text-gray-700 tw-leading-relaxed tw-mb-2");
            builder.AddContent(20, L["Theme.CustomizeDescription"].Value);
            builder.CloseElement();
            builder.OpenElement(22, "p");
            builder.AddAttribute(23, "class", "tw-text-sm tw-text-gray-700 tw-leading-relaxed");
            builder.AddContent(24, L["Theme.DefaultColorsDescription"].Value);
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(26, "div");
            builder.AddAttribute(27, "class", "tw-flex tw-flex-col tw-space-y-6 tw-pb-6");

            // application colors
            builder.OpenElement(28, "div");
            builder.AddAttribute(29, "class", "tw-bg-white tw-rounded-lg tw-border tw-border-gray-200 tw-p-6");
            builder.OpenElement(30, "div");
            builder.AddAttribute(31, "class", "tw-flex tw-justify-between tw-items-center tw-mb-4");
            builder.OpenElement(32, "div");
            builder.OpenElement(33, "h3");
            builder.AddAttribute(34, "class", "tw-text-lg tw-font-semibold tw-text-headertext");
            builder.AddContent(35, L["Theme.ApplicationColors"].Value);
            builder.CloseElement();
            builder.OpenElement(37, "p");
            builder.AddAttribute(38, "class", "tw-text-sm tw-text-bodytext");
            // The status line depends only on whether TenantColors has any entries. The same test
            // picks the reset button and the swatch branch below.
            builder.AddContent(39, (TenantColors.Any() ? L["Theme.CustomColorsConfigured"] : L["Theme.UsingInheritedDefaults"]).Value);
            builder.CloseElement();
            builder.CloseElement();
            builder.OpenElement(41, "div");
            builder.AddAttribute(42, "class", "tw-flex tw-items-center tw-space-x-2");
            // The reset button appears only when the tenant has overrides, so there is nothing to
            // reset otherwise.
            if (TenantColors.Any())
            {
                builder.OpenComponent<SuperButton>(43);
                builder.AddComponentParameter(44, "ButtonStyle", ButtonStyle.Outline);
                builder.AddComponentParameter(45, "ButtonClassColor", "secondary");
                builder.AddComponentParameter(46, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ResetTenantApplicationColors));
                builder.AddAttribute(47, "ChildContent", (RenderFragment)(childBuilder => childBuilder.AddContent(48, L["Theme.Reset"].Value)));
                builder.CloseComponent();
            }
            // The Edit button is rendered whether or not overrides exist. The chart section below
            // has no edit button.
            builder.OpenComponent<SuperButton>(49);
            builder.AddComponentParameter(50, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OpenThemeEditor));
            builder.AddAttribute(51, "ChildContent", (RenderFragment)(childBuilder => childBuilder.AddContent(52, L["Action.Edit"].Value)));
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(54, "div");
            builder.AddAttribute(55, "class", "tw-grid tw-grid-cols-1 md:tw-grid-cols-2 lg:tw-grid-cols-3 tw-gap-3");
            // Tenant and server colors are never merged. Example: a tenant that overrides one
            // color sees one swatch, not the full server set with one value replaced.
            if (TenantColors.Any())
            {
                foreach (var color in TenantColors)
                {
                    // Each loop pass reuses the same sequence numbers and sets no keys, so the
                    // diff matches swatches by position. The tenant and server branches use
                    // different numbers, so switching between them replaces the elements.
                    builder.OpenElement(56, "div");
                    builder.AddAttribute(57, "class", "tw-flex tw-items-center tw-space-x-4 tw-p-2 tw-rounded hover:tw-bg-gray-50");
                    builder.OpenElement(58, "span");
                    builder.AddAttribute(59, "class", "tw-w-8 tw-h-8 tw-border tw-border-gray-300 tw-rounded tw-shadow-sm");
                    // The color string is placed straight into the inline style. A null value from
                    // the defaults produces "background-color:;".
                    builder.AddAttribute(60, "style", "background-color:" + color.Value + ";");
                    builder.CloseElement();
                    builder.OpenElement(62, "span");
                    builder.AddAttribute(63, "class", "tw-text-sm tw-font-medium tw-text-gray-700");
                    builder.AddContent(64, color.Key);
                    builder.CloseElement();
                    builder.CloseElement();
                }
            }
            else
            {
                // Server or default colors, shown only when the tenant has no overrides.
                foreach (var color in ServerColors)
                {
                    builder.OpenElement(65, "div");
                    builder.AddAttribute(66, "class", "tw-flex tw-items-center tw-space-x-4 tw-p-2 tw-rounded hover:tw-bg-gray-50");
                    builder.OpenElement(67, "span");
                    builder.AddAttribute(68, "class", "tw-w-8 tw-h-8 tw-border tw-border-gray-300 tw-rounded tw-shadow-sm");
                    builder.AddAttribute(69, "style", "background-color:" + color.Value + ";");
                    builder.CloseElement();
                    builder.OpenElement(71, "span");
                    builder.AddAttribute(72, "class", "tw-text-sm tw-font-medium tw-text-gray-700");
                    builder.AddContent(73, color.Key);
                    builder.CloseElement();
                    builder.CloseElement();
                }
            }
            builder.CloseElement();
            builder.CloseElement();

            // chart colors
            builder.OpenElement(75, "div");
            builder.AddAttribute(76, "class", "tw-bg-white tw-rounded-lg tw-border tw-border-gray-200 tw-p-6");
            builder.OpenElement(77, "div");
            builder.AddAttribute(78, "class", "tw-flex tw-justify-between tw-items-center tw-mb-4");
            builder.OpenElement(79, "div");
            builder.OpenElement(80, "h3");
            builder.AddAttribute(81, "class", "tw-text-lg tw-font-semibold tw-text-headertext");
            builder.AddContent(82, L["Theme.ChartColors"].Value);
            builder.CloseElement();
            builder.OpenElement(84, "p");
            builder.AddAttribute(85, "class", "tw-text-sm tw-text-bodytext");
            builder.AddContent(86, (TenantChartColors.Any() ? L["Theme.CustomChartColorsConfigured"] : L["Theme.UsingInheritedDefaults"]).Value);
            builder.CloseElement();
            builder.CloseElement();
            // The chart reset button follows the same rule as the application colors: it appears
            // only when the tenant has its own chart colors.
            if (TenantChartColors.Any())
            {
                builder.OpenComponent<SuperButton>(87);
                builder.AddComponentParameter(88, "ButtonStyle", ButtonStyle.Outline);
                builder.AddComponentParameter(89, "ButtonClassColor", "secondary");
                builder.AddComponentParameter(90, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ResetApplicationChartColors));
                builder.AddAttribute(91, "ChildContent", (RenderFragment)(childBuilder => childBuilder.AddContent(92, L["Theme.Reset"].Value)));
                builder.CloseComponent();
            }
            builder.CloseElement();

            builder.OpenElement(94, "div");
            builder.AddAttribute(95, "class", "tw-flex tw-flex-wrap tw-gap-3");
            // Shows tenant chart colors when present and otherwise the server or default list,
            // again without merging the two.
            if (TenantChartColors.Any())
            {
                foreach (var color in TenantChartColors)
                {
                    builder.OpenElement(96, "div");
                    builder.AddAttribute(97, "class", "tw-w-12 tw-h-12 tw-border tw-border-gray-300 tw-rounded tw-shadow-sm");
                    // Unlike the application swatches, this style has no trailing semicolon. That
                    // makes no difference because it is the only declaration.
                    builder.AddAttribute(98, "style", "background-color:" + color);
                    builder.CloseElement();
                }
            }
            else
            {
                foreach (var color in ChartColors)
                {
                    builder.OpenElement(99, "div");
                    builder.AddAttribute(100, "class", "tw-w-12 tw-h-12 tw-border tw-border-gray-300 tw-rounded tw-shadow-sm");
                    builder.AddAttribute(101, "style", "background-color:" + color);
                    builder.CloseElement();
                }
            }
            builder.CloseElement();
            builder.CloseElement();

            // Closes the column container and then the outer scrolling div. Every OpenElement
            // above is paired with exactly one CloseElement in order.
            builder.CloseElement();
            builder.CloseElement();
        }
    }
}

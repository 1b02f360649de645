/*
 * Shows the server-wide application colors and chart colors, lets the user clear either saved set,
 * and opens the theme editor flyout. OnInitialized reads both settings once into ServerColors and
 * ChartColors. The render methods read only those two properties, and fall back to the built-in
 * ApplicationTheme defaults whenever a property is empty. Each reset handler deletes its stored
 * setting, awaits a theme refresh on ApplicationState, empties the matching property and
 * re-renders, so its card switches to defaults without reading settings again. The render tree is
 * built by hand, and each helper opens its own region so its sequence numbers can start at zero.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using valdetor.ComponentBus;
using valdetor.Shared.Events;
using valdetor.Shared.Services;
using valdetor.Super.Components.Button;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using valdetor.Studio.ApplicationThemeManager;
using valdetor.Studio.Helpers;

namespace valdetor.Studio.Shared.Pages.Theme.Components
{
    public class ApplicationThemeComponent : ComponentBase
    {
        private const string CardClass = "tw-bg-white tw-rounded-lg tw-border tw-border-gray-200 tw-p-6";
        private const string SectionHeaderClass = "tw-flex tw-justify-between tw-items-center tw-mb-4";
        /// <summary>
        /// Status line under a card heading when the card's property is empty; in that case the
        /// swatches come from ApplicationTheme defaults rather than stored values.
        /// </summary>
        private const string InheritedDefaultsText = "Using inherited defaults";

        private const string HeaderMarkup =
            "<div class=\"tw-py-4 tw-flex tw-flex-shrink-0\"><h2 class=\"tw-font-Poppins tw-font-semibold tw-text-2xl tw-text-headertext\">Server Theme</h2></div>";

        private const string AboutMarkup =
            "<div class=\"tw-w-full tw-rounded-lg tw-border tw-border-gray-200 tw-p-8 tw-mb-6\" style=\"background-color: #E6E8F7;\">" +
            "<div class=\"tw-flex tw-items-center tw-space-x-3 tw-mb-3\">" +
            "<svg xmlns=\"http://www.w3.org/2000/svg\" class=\"tw-w-6 tw-h-6 tw-text-primary\" viewBox=\"0 0 24 24\" fill=\"currentColor\">" +
            "<path fill-rule=\"evenodd\" d=\"M20.599 1.5c-.376 0-.743.111-1.055.32l-5.08 3.385a18.747 18.747 0 00-3.471 2.987 10.04 10.04 0 014.815 4.815 18.748 18.748 0 002.987-3.472l3.386-5.079A1.902 1.902 0 0020.599 1.5zm-8.3 14.025a18.76 18.76 0 001.896-1.207 8.026 8.026 0 00-4.513-4.513A18.75 18.75 0 008.475 11.7l-.278.5a5.26 5.26 0 013.601 3.602l.502-.278zM6.75 13.5A3.75 3.75 0 003 17.25a1.5 1.5 0 01-1.601 1.497.75.75 0 00-.7 1.123 5.25 5.25 0 009.8-2.62 3.75 3.75 0 00-3.75-3.75z\" clip-rule=\"evenodd\"></path></svg>" +
            "<h3 class=\"tw-text-xl tw-font-semibold\">About Server Theme Configuration</h3></div>" +
            "<p class=\"tw-text-sm tw-text-gray-700 tw-leading-relaxed tw-mb-2\">Configure the default visual theme for the entire application server. These settings define the base colors that all tenants will inherit unless they specify custom tenant-level themes.</p>" +
            "<p class=\"tw-text-sm tw-text-gray-700 tw-leading-relaxed\">If no custom server colors are configured, the system will use the built-in default color scheme. You can reset to system defaults at any time.</p>" +
            "</div>";

        [Inject]
        public required MessageService MessageService { get; set; }

        [Inject]
        public required ISessionBus SessionBus { get; set; }

        [Inject]
        public required ServerSettingsHelper ServerSettingsHelper { get; set; }

        [CascadingParameter]
        public required ValdetorApplicationState ApplicationState { get; set; }

        /// <summary>
        /// Maps theme color name to hex value as loaded in OnInitialized. Empty means nothing was
        /// stored or a reset ran, and the card then renders the defaults instead.
        /// </summary>
        public Dictionary<string, string> ServerColors { get; private set; } = new Dictionary<string, string>();
        /// <summary>
        /// Stored chart colors in their saved order; each entry goes as given into a CSS
        /// background-color value.
        /// </summary>
        public List<string> ChartColors { get; private set; } = new List<string>();

        protected override void OnInitialized()
        {
            try
            {
                ServerColors = new Dictionary<string, string>();
                var settings = new Dictionary<string, string>();
                var defaultColors = ApplicationTheme.GetDefaultColors();
                // When no setting is stored this is null and ServerColors stays empty, which the
                // card reads as inherited defaults. Any non-null setting leads to one entry per
                // theme color name below, so the card then reports custom colors even if no saved
                // key matched.
                var serverColorsSettings = ServerSettingsHelper.GetApplicationColorsSetting();
                if (serverColorsSettings != null)
                {
                    var colorNames = ApplicationTheme.GetAllThemeColorNames();
                    foreach (var setting in serverColorsSettings)
                    {
                        // Saved keys that are not theme color names are dropped, so unknown keys
                        // never reach the swatch list.
                        if (colorNames.Contains(setting.Key))
                        {
                            settings.Add(setting.Key, setting.Value);
                            ServerColors.Add(setting.Key, setting.Value);
                        }
                    }
                    // Every theme color name the saved setting lacks is filled from the defaults.
                    // Example: with saved keys A and Z and theme names A and B, ServerColors gets
                    // A with its saved value and B with its default hex, and Z is dropped. A name
                    // with no matching default entry gets a null value.
                    foreach (var setting in colorNames)
                    {
                        if (!(settings.ContainsKey(setting)))
                        {
                            var color = defaultColors.FirstOrDefault(x => string.Equals(x.Name, setting))?.GetHexColor();
                            ServerColors.Add(setting, color);
                        }
                    }
                }
                // Chart colors are loaded even when the application colors setting is null.
                ChartColors = new List<string>();
                var chartColorsSettings = ServerSettingsHelper.GetChartColorsSetting();
                if (chartColorsSettings != null)
                {
                    ChartColors.AddRange(chartColorsSettings);
                }
            }
            catch (Exception ex)
            {
                // Any failure, including Add throwing on a key already present, is shown to the
                // user and leaves the properties filled only as far as the loop got; rendering
                // then works from whatever they hold.
                MessageService.ShowError(ex);
            }
        }

        /// <summary>
        /// The stored setting is deleted before SetAndRefreshApplicationTheme is awaited, so the
        /// refresh runs after the deletion. ServerColors is then emptied so the next render shows
        /// defaults and hides the Reset button.
        /// </summary>
        private async Task ResetApplicationColors()
        {
            ApplicationTheme.GetDefaultColors();
            ServerSettingsHelper.DeleteApplicationColorsSetting();
            await ApplicationState.SetAndRefreshApplicationTheme();
            ServerColors = new Dictionary<string, string>();
            // Yields once, then queues a re-render through InvokeAsync, which runs StateHasChanged
            // on the component's dispatcher.
            await Task.Delay(1);
            await InvokeAsync(StateHasChanged);
            // The success message and the action log entry come only after the delete, the refresh
            // and the re-render have all been awaited.
            SessionBus.Publish(new ConfirmationDialogOnSucceedEvent()
            {
                Message = "You have successfully reset server application colors to default."
            });
            ApplicationState.ActionLogScoped.LogSimpleAction("Delete", string.Empty, "server application colors");
        }

        /// <summary>
        /// Same steps as ResetApplicationColors, for the chart setting; emptying ChartColors makes
        /// the chart card render ApplicationTheme.GetDefaultChartColors().
        /// </summary>
        private async Task ResetApplicationChartColors()
        {
            ApplicationTheme.GetDefaultColors();
            ServerSettingsHelper.DeleteApplicationChartColorsSetting();
            await ApplicationState.SetAndRefreshApplicationTheme();
            ChartColors = new List<string>();
            await Task.Delay(1);
            await InvokeAsync(StateHasChanged);
            SessionBus.Publish(new ConfirmationDialogOnSucceedEvent()
            {
                Message = "You have successfully reset server chart colors to default."
            });
            ApplicationState.ActionLogScoped.LogSimpleAction("Delete", string.Empty, "server chart colors");
        }

        /// <summary>
        /// Raises the theme flyout through ApplicationState with TargetSetting "X". ServerColors is
        /// not read again here, so values saved from the flyout show up on this page only once
        /// OnInitialized runs again.
        /// </summary>
        private async Task OpenThemeEditor()
        {
            await ApplicationState.TriggerThemeFlyout(new OpenThemeEditorFlyoutEvent() { TargetSetting = "X" });
            await Task.Delay(1);
            await InvokeAsync(StateHasChanged);
        }

        /// <summary>
        /// Header and about text go in as raw markup, followed by a column that holds the two
        /// cards. Each card helper receives one sequence number from this method and opens a region
        /// with it, so the numbers inside the helpers cannot clash with 0 to 7 here.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "tw-h-full tw-overflow-y-auto tw-pr-2");
            builder.AddMarkupContent(2, HeaderMarkup);
            builder.AddMarkupContent(3, AboutMarkup);

            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "tw-flex tw-flex-col tw-space-y-6 tw-pb-6");
            RenderApplicationColorsCard(builder, 6);
            RenderChartColorsCard(builder, 7);
            builder.CloseElement();

            builder.CloseElement();
        }

        private void RenderApplicationColorsCard(RenderTreeBuilder builder, int sequence)
        {
            // Computed once so the status text, the Reset button and the swatch source all agree
            // within one render.
            var hasServerColors = ServerColors.Any();

            builder.OpenRegion(sequence);
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", CardClass);

            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", SectionHeaderClass);
            RenderSectionHeading(builder, 4, "Application Colors", hasServerColors ? "Custom server colors configured" : InheritedDefaultsText);
            builder.OpenElement(5, "div");
            builder.AddAttribute(6, "class", "tw-flex tw-items-center tw-space-x-2");
            // Reset is offered only when something is stored, because the reset handler just
            // deletes the setting and empties ServerColors.
            if (hasServerColors)
            {
                RenderResetButton(builder, 7, ResetApplicationColors);
            }
            // Edit is always shown, whether or not custom colors exist.
            builder.OpenComponent<SuperButton>(8);
            builder.AddComponentParameter(9, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OpenThemeEditor));
            builder.AddAttribute(10, "ChildContent", (RenderFragment)(content => content.AddContent(0, "Edit")));
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(11, "div");
            builder.AddAttribute(12, "class", "tw-grid tw-grid-cols-1 md:tw-grid-cols-2 lg:tw-grid-cols-3 tw-gap-3");
            if (hasServerColors)
            {
                // Each swatch reuses sequence 13, as Blazor expects for loop bodies, and
                // RenderNamedSwatch opens a region so its inner numbers stay separate.
                foreach (var serverColor in ServerColors)
                {
                    RenderNamedSwatch(builder, 13, serverColor.Key, serverColor.Value);
                }
            }
            else
            {
                // Defaults are read again on every render while nothing is stored.
                foreach (var defaultColor in ApplicationTheme.GetDefaultColors())
                {
                    RenderNamedSwatch(builder, 14, defaultColor.Name, defaultColor.GetHexColor());
                }
            }
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseRegion();
        }

        private void RenderChartColorsCard(RenderTreeBuilder builder, int sequence)
        {
            var hasChartColors = ChartColors.Any();

            builder.OpenRegion(sequence);
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", CardClass);

            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", SectionHeaderClass);
            RenderSectionHeading(builder, 4, "Chart Colors", hasChartColors ? "Custom chart colors configured" : InheritedDefaultsText);
            // Here the Reset button sits directly in the header row, not in a button group,
            // because this card has no Edit button.
            if (hasChartColors)
            {
                RenderResetButton(builder, 5, ResetApplicationChartColors);
            }
            builder.CloseElement();

            builder.OpenElement(6, "div");
            builder.AddAttribute(7, "class", "tw-flex tw-flex-wrap tw-gap-3");
            // Stored chart colors win over defaults whenever at least one exists.
            var colors = hasChartColors ? ChartColors : ApplicationTheme.GetDefaultChartColors();
            foreach (var chartColor in colors)
            {
                builder.OpenElement(8, "div");
                builder.AddAttribute(9, "class", "tw-w-12 tw-h-12 tw-border tw-border-gray-300 tw-rounded tw-shadow-sm");
                builder.AddAttribute(10, "style", "background-color:" + chartColor);
                builder.CloseElement();
            }
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseRegion();
        }

        /// <summary>
        /// Heading block with a title and a status line, wrapped in a region so callers pass a
        /// single sequence number.
        /// </summary>
        private static void RenderSectionHeading(RenderTreeBuilder builder, int sequence, string title, string status)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "div");
            builder.OpenElement(1, "h3");
            builder.AddAttribute(2, "class", "tw-text-lg tw-font-semibold tw-text-headertext");
            builder.AddContent(3, title);
            builder.CloseElement();
            builder.OpenElement(4, "p");
            builder.AddAttribute(5, "class", "tw-text-sm tw-text-bodytext");
            builder.AddContent(6, status);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseRegion();
        }

        /// <summary>
        /// onReset is wrapped in an EventCallback bound to this component, so Blazor re-renders the
        /// component after the returned task completes. That render comes in addition to the
        /// explicit StateHasChanged inside the reset handlers.
        /// </summary>
        private void RenderResetButton(RenderTreeBuilder builder, int sequence, Func<Task> onReset)
        {
            builder.OpenRegion(sequence);
            builder.OpenComponent<SuperButton>(0);
            builder.AddComponentParameter(1, "ButtonStyle", ButtonStyle.Outline);
            builder.AddComponentParameter(2, "ButtonClassColor", "secondary");
            builder.AddComponentParameter(3, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, onReset));
            builder.AddAttribute(4, "ChildContent", (RenderFragment)(content => content.AddContent(0, "Reset")));
            builder.CloseComponent();
            builder.CloseRegion();
        }

        /// <summary>
        /// hexColor is put verbatim into the style attribute; a null value yields
        /// "background-color:;", which sets no background.
        /// </summary>
        private static void RenderNamedSwatch(RenderTreeBuilder builder, int sequence, string name, string hexColor)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "tw-flex tw-items-center tw-space-x-4 tw-p-2 tw-rounded hover:tw-bg-gray-50");
            builder.OpenElement(2, "span");
            builder.AddAttribute(3, "class", "tw-w-8 tw-h-8 tw-border tw-border-gray-300 tw-rounded tw-shadow-sm");
            builder.AddAttribute(4, "style", "background-color:" + hexColor + ";");
            builder.CloseElement();
            builder.OpenElement(5, "span");
            builder.AddAttribute(6, "class", "tw-text-sm tw-font-medium tw-text-gray-700");
            builder.AddContent(7, name);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseRegion();
        }
    }
}

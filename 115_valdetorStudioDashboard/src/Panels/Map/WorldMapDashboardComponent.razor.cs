/*
 * Renders a dashboard panel that draws a world map from the panel's extra-options dictionary.
 * Update copies DashboardPanel.ExtraOptions into Data, then LoadComponentParameters turns that
 * dictionary into a WorldMapOptions by serializing it to JSON and deserializing it back. Failures
 * there are recorded in ErrorMessage and ErrorState rather than thrown. Initialization and
 * RefreshPanel both run Update, and UpdatePanel just delegates to RefreshPanel. BuildRenderTree
 * then shows exactly one view, checking refresh, pending execution, missing data, missing options
 * and error state in that order before drawing the map.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Logging;
using valdetor.Studio.Blazor.SimpleComponents.Error;
using valdetor.Studio.Blazor.SimpleComponents.Status;
using valdetor.SuperCharts;
using System;
using System.Collections.Generic;
using System.Text.Json;
using System.Threading.Tasks;

namespace valdetor.Studio.Dashboard.Panels.Map
{
    public class WorldMapDashboardComponent : DashboardPanelComponentBase
    {
        [Inject]
        public required ILogger<WorldMapDashboardComponent> Log { get; set; }

        /// <summary>
        /// Raw options taken from the panel; null when there is no panel or it has no extra
        /// options, and then the render shows a Data N/A warning.
        /// </summary>
        public Dictionary<string, object> Data { get; set; }
        public WorldMapOptions Options { get; set; }

        public string ErrorMessage { get; private set; }

        public bool ErrorState { get; private set; }

        protected override void OnInitialized()
        {
            try
            {
                Update();
                base.OnInitialized();
            }
            catch (Exception ex)
            {
                ErrorState = true;
                // ErrorMessage is not assigned here, so the error view shows the Panel: prefix
                // plus only whatever message an earlier step stored.
                MessageService.LogError("Unable to load panel.", ex);
            }
        }

        public override void LoadComponentParameters()
        {
            try {
                // The round trip maps dictionary keys onto WorldMapOptions properties by default
                // case-sensitive name matching, so a key must be spelled MapType exactly; keys
                // with no matching property are skipped and unmatched properties stay null, while
                // a value of the wrong JSON kind for a string property throws JsonException,
                // caught below.
                Options = JsonSerializer.Deserialize<WorldMapOptions>(JsonSerializer.Serialize(Data));
                // Null Data serializes to the JSON literal null, which deserializes back to null,
                // so this fallback supplies the world map type; the render still shows Data N/A
                // first in that case.
                if (Options == null) {
                    Options = new WorldMapOptions() { MapType = "world" };
                }
            }
            catch (Exception exception)
            {
                // Options keeps its previous value when deserialization throws; on first load that
                // is null, so the render reports Options N/A ahead of this message.
                ErrorMessage = exception.Message;
                ErrorState = true;
            }
        }

        private void Update()
        {
            Data = DashboardPanel?.ExtraOptions;
            LoadComponentParameters();
        }

        public override async Task RefreshPanel()
        {
            Update();
            // Setting RefreshingPanel around two renders shows the Refreshing status for one
            // render before the map view returns; InvokeAsync runs each StateHasChanged on the
            // renderer's dispatcher.
            RefreshingPanel = true;
            await InvokeAsync(() => StateHasChanged());
            RefreshingPanel = false;
            await InvokeAsync(() => StateHasChanged());
        }

        public override async Task UpdatePanel()
        {
            await RefreshPanel();
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "id", PanelInstanceId);
            builder.AddAttribute(2, "class", "tw-relative tw-h-full " + DefaultCSS);
            builder.AddAttribute(3, "style", StyleText);
            builder.AddAttribute(4, "title", Title);

            // Branch order sets precedence: a refresh or pending execution hides data problems,
            // and missing Data or Options is reported before ErrorState.
            if (RefreshingPanel)
            {
                builder.OpenComponent<GeneralStatusComponent>(5);
                builder.AddComponentParameter(6, "StatusMessage", "Refreshing...");
                builder.CloseComponent();
            }
            else if (!HasExecuted)
            {
                builder.OpenComponent<GeneralStatusComponent>(33);
                builder.AddComponentParameter(34, "StatusMessage", "Pending Execution");
                builder.CloseComponent();
            }
            else if (Data == null)
            {
                builder.OpenComponent<GeneralErrorComponent>(7);
                builder.AddComponentParameter(8, "IsWarning", true);
                builder.AddComponentParameter(9, "AdditionalMessage", "Data N/A");
                builder.CloseComponent();
            }
            else if (Options == null)
            {
                builder.OpenComponent<GeneralErrorComponent>(10);
                builder.AddComponentParameter(11, "IsWarning", true);
                builder.AddComponentParameter(12, "AdditionalMessage", "Options N/A");
                builder.CloseComponent();
            }
            else if (ErrorState)
            {
                builder.OpenComponent<GeneralErrorComponent>(13);
                builder.AddComponentParameter(14, "CssClass", DefaultCSS);
                builder.AddComponentParameter(15, "Style", StyleText);
                builder.AddComponentParameter(16, "AdditionalMessage", "Panel:" + ErrorMessage);
                builder.CloseComponent();
            }
            else
            {
                // Overlay stacked above the map with z-index 9 that darkens and shows Click to
                // expand on hover.
                builder.AddMarkupContent(17, "<div class=\"tw-absolute tw-group top-0 left-0 tw-w-full tw-h-full tw-transition tw-duration-500 tw-ease-in-out tw-flex tw-items-center tw-justify-center tw-cursor-pointer hover:tw-bg-black hover:tw-bg-opacity-50\" style=\"z-index:9;\"><span class=\"tw-text-white tw-font-semibold tw-opacity-0 tw-text-sm tw-font-Poppins group-hover:tw-opacity-100\">Click to expand</span></div>\r\n                        ");

                builder.OpenElement(18, "div");
                builder.AddAttribute(19, "class", "tw-h-full tw-w-full tw-flex tw-flex-col tw-space-y-2");
                if (!DisableTitle)
                {
                    builder.OpenElement(20, "div");
                    builder.AddAttribute(21, "class", "tw-pt-2 tw-px-4 tw-flex-1");
                    builder.OpenElement(22, "div");
                    builder.AddAttribute(23, "class", "tw-text-lg tw-truncate");
                    builder.AddAttribute(24, "style", "color:" + PanelTitleColor);
                    builder.AddContent(25, Title);
                    builder.CloseElement();
                    builder.CloseElement();
                }

                builder.OpenElement(26, "div");
                builder.AddAttribute(27, "class", "tw-h-full tw-w-full");
                builder.OpenComponent<ValdetorWorldMap>(28);
                builder.AddComponentParameter(29, "Height", "100%");
                builder.AddComponentParameter(30, "Width", "100%");
                // Only MapType from the options reaches the map; its colors come from the panel's
                // theme.
                builder.AddComponentParameter(31, "MapType", Options.MapType);
                builder.AddComponentParameter(32, "Colors", ThemeColors);
                builder.CloseComponent();
                builder.CloseElement();

                builder.CloseElement();
            }

            builder.CloseElement();
        }
    }
}

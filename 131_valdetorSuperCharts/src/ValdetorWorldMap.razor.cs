/*
 * Holds the parameters of a world map chart and, when first initialised, fills any missing colour
 * settings from the application theme.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.Components;
using valdetor.AMCharts.Components;
using valdetor.Studio.ApplicationThemeManager;

namespace valdetor.SuperCharts
{
    public partial class ValdetorWorldMap : ComponentBase
    {
        [Parameter]
        public string Height { get; set; }

        [Parameter]
        public string Width { get; set; }

        [Parameter]
        public string MapType { get; set; }

        [Parameter]
        public string TooltipAttribute { get; set; }

        [Parameter]
        public List<GPSLocationData> Data { get; set; }

        /// <summary>
        /// Defaults to an empty Colors object, so the theme fill-in in OnInitialized also runs when
        /// the parent passes nothing.
        /// </summary>
        [Parameter]
        public valdetor.AMCharts.Components.Colors ChartColors { get; set; } = new valdetor.AMCharts.Components.Colors();

        protected override void OnInitialized()
        {
            // Only a parent that explicitly passes null gets a fresh object built wholly from
            // theme colours.
            if (this.ChartColors == null)
            {
                this.ChartColors = new valdetor.AMCharts.Components.Colors()
                {
                    List = ApplicationTheme.GetChartColors(),
                    HeaderTextColor = ApplicationTheme.GetHexColorFromName("headertext"),
                    BackgroundColor = ApplicationTheme.GetHexColorFromName("containerwrapper-alternate"),
                    TextColor = ApplicationTheme.GetHexColorFromName("bodytext")
                };
            }
            else
            {
                // Otherwise only an empty list or blank strings are replaced; these writes go into
                // the object the parent passed, so the parent sees the theme values too.
                if (!this.ChartColors.List.Any())
                {
                    this.ChartColors.List = ApplicationTheme.GetChartColors();
                }
                if (string.IsNullOrWhiteSpace(this.ChartColors.HeaderTextColor))
                {
                    this.ChartColors.HeaderTextColor = ApplicationTheme.GetHexColorFromName("headertext");
                }
                if (string.IsNullOrWhiteSpace(this.ChartColors.TextColor))
                {
                    this.ChartColors.TextColor = ApplicationTheme.GetHexColorFromName("bodytext");
                }
                if (string.IsNullOrWhiteSpace(this.ChartColors.BackgroundColor))
                {
                    this.ChartColors.BackgroundColor = ApplicationTheme.GetHexColorFromName("containerwrapper-alternate");
                }
            }
        }
    }
}

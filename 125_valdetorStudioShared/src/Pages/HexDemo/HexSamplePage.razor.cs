/*
 * A demo page, open to anonymous users and rendered in the blank layout, that loads sample bed
 * records from ExampleData/sampleBedData.json under the web root. It groups the records by zone
 * into ChairUsageData. It also offers count thresholds with theme colors, and maps each status to
 * a theme color.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Hosting;
using valdetor.Studio.ApplicationThemeManager;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace valdetor.Studio.Shared.Pages.HexDemo
{
    [AllowAnonymous]
    [Layout(typeof(Layout.BlankLayout))]
    [Route("/hexdemo")]
    public partial class HexSamplePage : ComponentBase
    {
        [Inject]
        public required IWebHostEnvironment HostEnvironment { get; set; }

        protected override void OnInitialized()
        {
            var filePath = Path.Combine(HostEnvironment.WebRootPath, "ExampleData", "sampleBedData.json");

            if (Path.Exists(filePath))
            {
                var jsonString = File.ReadAllText(filePath);
                var jsonData = JsonSerializer.Deserialize<List<BedData>>(jsonString);

                if (jsonData != null)
                {
                    // GroupBy keeps zones in order of first appearance, so records with zones A,
                    // B, A give two groups, A with two items and B with one.
                    ChairUsageData = jsonData.GroupBy(x => x.Zone).ToList();
                }
            }
            //Initialize as empty list if file cannot be found or no proper data is provided.
            else
            {
                ChairUsageData = new List<IGrouping<string, BedData>>();
            }
        }

        /// <summary>
        /// Default count thresholds run 14, 8, 3 from high to low, and each is a settable property.
        /// </summary>
        public int HighThreshold { get; set; } = 14;
        public int NormalThreshold { get; set; } = 8;
        public int LowThreshold { get; set; } = 3;

        /// <summary>
        /// Colors are resolved from the application theme by name when the page instance is
        /// created.
        /// </summary>
        public string HighThresholdColor { get; set; } = ApplicationTheme.GetHexColorFromName("danger");
        public string NormalThresholdColor { get; set; } = ApplicationTheme.GetHexColorFromName("info");
        public string LowThresholdColor { get; set; } = ApplicationTheme.GetHexColorFromName("warning");
        /// <summary>
        /// NoCountColor is a public field, not a property, and holds a fixed gray.
        /// </summary>
        public string NoCountColor = "#CCCCCC";

        public List<IGrouping<string, BedData>> ChairUsageData { get; private set; } = new List<IGrouping<string, BedData>>();

        public string GetItemColor(string status)
        {
            // Status matching is exact and case-sensitive, so "on time" or any unknown status
            // falls through to "transparent".
            return status switch
            {
                "On Time" => ApplicationTheme.GetHexColorFromName("success"),
                "Delayed" => ApplicationTheme.GetHexColorFromName("danger"),
                "Empty" => ApplicationTheme.GetHexColorFromName("warning"),
                "Delay Predicted" => ApplicationTheme.GetHexColorFromName("secondary"),
                _ => "transparent"
            };
        }
    }
}

/*
 * Groups the settings for links, the active link and the background of a navigation bar.
 */
using Microsoft.AspNetCore.Components.Forms;
using Newtonsoft.Json;

namespace valdetor.AMCharts.Components
{
    [JsonObject(NamingStrategyType = typeof(Newtonsoft.Json.Serialization.CamelCaseNamingStrategy))]
    public class NavigationBar
    {
        public Links Links { get; set; }

        /// <summary>
        /// Uses the same Links type as Links above, so the active link takes the same settings.
        /// </summary>
        public Links ActiveLink { get; set; }

        public Background Background { get; set; }
     
    }
}

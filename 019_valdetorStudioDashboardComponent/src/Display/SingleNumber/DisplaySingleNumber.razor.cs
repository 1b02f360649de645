/*
 * Renders one formatted value on a dashboard panel. After the first render it publishes a
 * ChartLoadedEvent carrying PanelId on SessionBus. GetFormattedString chooses how Data is
 * formatted: string data goes to GetFormatHelper directly, and other data uses an optional
 * FormatText entry from ExtraOptions together with TenantId. The overrides report
 * DisplaySingleNumberOptions and DisplaySingleNumber as the options and component types.
 */
using System;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using valdetor.Engine.Model;
using valdetor.Shared.Helpers;
using valdetor.Studio.Blazor.SimpleComponents;

namespace valdetor.Studio.DashboardComponents.Display.SingleNumber
{
    public partial class DisplaySingleNumber : DisplayDashboardComponentBase
    {
        [Parameter]
        public DisplaySingleNumberOptions Options { get; set; }

        [Parameter]
        public int Value { get; set; } = 100;
        protected override void OnAfterRender(bool firstRender)
        {
            // Checking firstRender publishes the loaded event once per component instance, not
            // again on each re-render.
            if (firstRender)
            {
                SessionBus.Publish(new valdetor.Shared.Events.ChartLoadedEvent() { PanelId = PanelId });
            }
        }


        private string GetFormattedString()
        {
            if (Data != null)
            {
                // String data uses the one-argument formatter, so FormatText and TenantId are not
                // applied to it.
                if (Data is string)
                {
                    if (Data == "N/A")
                        return "N/A";

                    return GetFormatHelper.GetFormattedValue(Data);
                }

                // A null ExtraOptions, a missing key or a null stored value all fall through to
                // formatting with a null format string.
                if ((ExtraOptions?.ContainsKey("FormatText") ?? false) && ExtraOptions["FormatText"] != null)
                {
                    return GetFormatHelper.GetFormattedValue(Data, ExtraOptions["FormatText"].ToString(), TenantId);
                }

                return GetFormatHelper.GetFormattedValue(Data, null, TenantId);
            }

            // Null Data renders as an empty string.
            return string.Empty;
        }

        public override Type GetComponentOptionsType()
        {
            return typeof(DisplaySingleNumberOptions);
        }

        public override Type GetComponentType()
        {
            return typeof(DisplaySingleNumber);
        }

        /// <summary>
        /// This may return null if the parent never sets the Options parameter.
        /// </summary>
        public override object GetOptions()
        {
            return Options;
        }

        /// <summary>
        /// Left empty, so a size change triggers no recalculation here.
        /// </summary>
        public override void UpdateSize()
        {
        }
    }
}

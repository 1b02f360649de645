using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.JSInterop;

namespace valdetor.AMCharts.Components
{
    /// <summary>
    /// Draws a world map with location markers through the same JS module as AmChart. It is created
    /// only on the first render, so later changes to Data or Colors are not applied.
    /// </summary>
    public class AmWorldMap: ComponentBase
    {
        /// <summary>
        /// Javascript module for World Map interop
        /// </summary>
        public IJSObjectReference Module {get; set;}
        
        [Inject]
        public required IJSRuntime JSRuntime { get; set; } = default!;

        /// <summary>
        /// Width of the WorldMap
        /// </summary>
        [Parameter]
        public string Width { get; set; }

        /// <summary>
        /// Height of the WorldMap
        /// </summary>
        [Parameter]
        public string Height { get; set; }
        
        /// <summary>
        /// Config to Color World Map 
        /// </summary>
        [Parameter]
        public Colors Colors { get; set; } = new Colors();

        /// <summary>
        /// WorldMapLow is the world map with all countries, states.
        /// WorldData is the world map outline only
        /// WorldLow is the world map only with outline of countries
        /// </summary>
        [Parameter]
        public string MapName { get; set; }
        
        /// <summary>
        /// Marker tooltip name
        /// </summary>
        [Parameter]
        public string TooltipName { get; set; }
        
        /// <summary>
        /// Data used to populate marker. 
        /// </summary>
        [Parameter] public List<GPSLocationData> Data { get; set; }

        /// <summary>
        /// reference to the container/component that the world map will be rendered. 
        /// </summary>
        public  ElementReference  ChartContainer { get; set; }
        /// <summary>
        /// ID of the container/component that the world map will be rendered. 
        /// </summary>
        public string ChartId { get; set; }

        /// <summary>
        /// The Guid suffix keeps div ids unique when several maps share a page.
        /// </summary>
        protected override void OnInitialized()
        {
            ChartId = $"worldMap_{Guid.NewGuid()}";
        }

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            try
            {
                //In first time.
                if (firstRender)
                {
                    // AmChart is passed as the type argument to load the same module used by the
                    // charts.
                    Module = await this.JSRuntime.ComponentModule<AmChart>();
                    if (Module != null)
                    {
                        // The tooltip field defaults to "name" and is lower-cased, so "Name" and
                        // "name" both select the same marker field.
                        if (string.IsNullOrWhiteSpace(TooltipName))
                        {
                            TooltipName = "name";
                        }
                        await Module.InvokeVoidAsync("createValdetorWorldMapMulti", ChartId, this.ChartContainer,
                            MapName, Data, TooltipName.ToLower(), this.Colors?.HeaderTextColor, this.Colors?.TextColor,
                            this.Colors?.BackgroundColor);
                    }
                }
               
            }
            catch (Exception e)
            {
                Console.WriteLine("Error rendering chart after first render. " + e.Message);
            }
        }

        /// <summary>
        /// Height and Width go straight into the style with no "100%" default, so unset values
        /// produce empty CSS values.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "id", ChartId);
            builder.AddAttribute(2, "style", "height:" + Height + ";width:" + Width + ";");
            builder.AddElementReferenceCapture(3, value => ChartContainer = value);
            builder.CloseElement();
        }
    }
}

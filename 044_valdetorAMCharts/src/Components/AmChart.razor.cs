/*
 * Hosts an amCharts chart inside a Blazor component. It renders an empty sized div, and after the
 * first render it loads a JavaScript module, serializes the Chart configuration to JSON and asks
 * the module to build the chart in that div. The div reference captured in BuildRenderTree is the
 * handle passed to every later script call, including data, color and visibility updates and
 * disposal. A DotNetObjectReference to the component goes with the create call, and the two
 * JSInvokable methods turn selection payloads from the script into dictionaries raised through
 * OnDataSelected. Calls made before the first render finishes do nothing, because Module is still
 * null, and most script failures are caught and written to the console.
 */
using System;
using System.Collections.Generic;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.JSInterop;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using System.Linq;
using System.Threading.Tasks;

namespace valdetor.AMCharts.Components
{
    public class AmChart : ComponentBase, IAsyncDisposable
    {
        /// <summary>
        /// Created once on the first render and passed to the script with the create call;
        /// DisposeAsync disposes it last, after the module.
        /// </summary>
        private DotNetObjectReference<AmChart> ObjectReference;

        /// <summary>
        /// Height of the container in px, % or em.
        /// </summary>
        [Parameter]
        public string Height { get; set; }

        /// <summary>
        /// Width of the container in px, % or em.
        /// </summary>
        [Parameter]
        public string Width { get; set; }

        /// <summary>
        /// Configuration for your chart, it has all properties
        /// documented on amCharts JS API documentation.
        /// </summary>
        [Parameter]
        public required Chart Chart { get; set; }

        /// <summary>
        /// If you want to setup a ChartConfig component without
        /// giving it wrapper component, you should set what type of
        /// Chart you are using to avoid any errors if there is
        /// required properties from wrapper componenets (ex. Treemap).
        /// </summary>
        [Parameter]
        public ChartType ChartType { get; set; }
        /// <summary>
        /// By setting EnableExport param to true, you enable
        /// export functionality in your amchart component.
        /// </summary>
        [Parameter]
        public bool EnableExport { get; set; }

        [Parameter] public bool EnableAnnotation { get; set; }

        /// <summary>
        /// On Data selected event callback.
        /// </summary>
        [Parameter]
        public EventCallback<Dictionary<string, object>> OnDataSelected { get; set; }
        /// <summary>
        /// Help us detect if parameters are changed (Ex. Update chart data after first render)
        /// </summary>
        public bool ForceRender { get; set; } = true;

        /// <summary>
        /// These two hold the div size resolved once in OnInitialized, where an empty Height or
        /// Width becomes 100%. A Height or Width changed after initialization does not resize the
        /// div.
        /// </summary>
        private string ContainerHeight { get; set; }
        private string ContainerWidth { get; set; }
        public IJSObjectReference Module {get; set;}

        [Inject]
        public required IJSRuntime JSRuntime { get; set; } = default!;

        /// <summary>
        /// Last JSON produced by RenderChart; it stays null until a render runs with a non-null
        /// Chart.
        /// </summary>
        public string Config { get; private set; }

        public ElementReference  ChartContainer { get; set; }

        /// <summary>
        /// Set on the first render once the module and object reference exist; DisposeAsync checks
        /// it so that disposeChart is skipped for a chart that was never set up.
        /// </summary>
        public bool ChartReady { get; set; }

        

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            try
            {
                //In first time.
                if (firstRender)
                {
                    // By this point the div has been rendered and its reference captured, so the
                    // module can be loaded and the chart built in the same pass.
                    Module = await this.JSRuntime.ComponentModule<AmChart>();
                    this.ObjectReference =  DotNetObjectReference.Create(this);
                    this.ChartReady = true;
                }
                // ForceRender starts true and RenderChart clears it, so only the first pass builds
                // the chart. A later render builds it again only if ForceRender is set back to
                // true beforehand.
                if (this.ChartReady && this.ForceRender)
                {
                    await RenderChart();
                }
            }
            catch (Exception e)
            {
                // Errors are only logged; the component keeps running without a chart.
                Console.WriteLine("Error rendering chart after first render. " + e.Message);
            }
        }

        public async Task UpdateRawData(object data)
        {
            try
            {
               // Null properties are left out of the JSON, and the data is sent as a string
               // together with the div reference to updateRawData.
               var json = JsonConvert.SerializeObject(data, new JsonSerializerSettings()
                {
                    NullValueHandling = NullValueHandling.Ignore,
                });
               // Module is null until the first render, so calls made earlier are ignored without
               // an error.
               if(Module!=null)
                   await Module.InvokeVoidAsync("updateRawData", this.ChartContainer, json);
            }
            catch (Exception e)
            {
                Console.WriteLine("Error updating chart data. " + e.Message);
            }
        }

        public async Task UpdateSeriesColor(Guid seriesId, string colorValue)
        {
            try
            {
                if(Module!=null)
                    await Module.InvokeVoidAsync("updateSeriesColor", this.ChartContainer, seriesId, colorValue);
            }
            catch (Exception e)
            {
                Console.WriteLine("Error updating series color. " + e.Message);
            }
        }

        public async Task UpdateAxisRangeColor(String axisId, Guid rangeId, string colorValue)
        {
            try
            {
                if(Module!=null)
                    await Module.InvokeVoidAsync("updateAxisRangeColor", this.ChartContainer, axisId, rangeId, colorValue);
            }
            catch (Exception e)
            {
                Console.WriteLine("Error updating range color. " + e.Message);
            }
        }

        /// <summary>
        /// Unlike the other update methods, this one has no try/catch, so a script failure reaches
        /// the caller.
        /// </summary>
        public async Task ToggleSeriesVisibilty(Guid seriesId, bool visible)
        {
            if(Module!=null)
                await Module.InvokeVoidAsync("toggleSeriesVisiblity", this.ChartContainer, seriesId, visible);
        }

        public async Task RenderChart()
        {
            try
            {
                // Cleared before the null check, so a null Chart is not retried on every later
                // render either.
                this.ForceRender = false;
                if (this.Chart == null)
                {
                    return;
                }
                // Any Exporting already set on Chart is replaced by one holding an empty Menu.
                if (EnableExport)
                {
                    Chart.Exporting = new Exporting()
                    {
                        Menu = new Menu()
                    };
                }

                // Theme colors are pushed into the config only when both Colors and Legend are
                // set; without a Legend the axes are left unstyled too. Example: a HeaderTextColor
                // of "#333" becomes the fill of legend labels, axis labels and axis titles, and
                // BackgroundColor becomes the stroke of the axis grid.
                if (Chart.Colors != null && Chart.Legend != null)
                {
                    if (Chart.Legend.Labels != null)
                    {
                        Chart.Legend.Labels.Fill = Chart.Colors.HeaderTextColor;
                    }
                    else
                    {
                        Chart.Legend.Labels = new Labels()
                        {
                            Fill = Chart.Colors.HeaderTextColor
                        };
                    }

                    if (Chart.XAxes != null)
                    {
                        foreach (var axis in Chart.XAxes)
                        {
                            if (axis != null)
                            {
                                Axis modAxis = axis;
                                // Missing Renderer, Labels and Grid objects are created so that
                                // the fills below never hit null; the Chart passed in is modified
                                // in place.
                                if (modAxis.Renderer == null)
                                    modAxis.Renderer = new Renderer();

                                if (axis.Renderer.Labels == null)
                                    axis.Renderer.Labels = new Labels();
                                axis.Renderer.Labels.Fill = Chart.Colors.HeaderTextColor;

                                if (axis.Renderer.Grid == null)
                                    axis.Renderer.Grid = new Grid();
                                axis.Renderer.Grid.Stroke = Chart.Colors .BackgroundColor;
                                if (axis.Title != null)
                                    axis.Title.Fill = Chart.Colors.HeaderTextColor;
                            }
                        }
                    }

                    //Set up default colors settings for side axis
                    if (Chart.YAxes != null)
                    {
                        // Same styling as the XAxes loop above, applied to the Y axes.
                        foreach (var axis in Chart.YAxes)
                        {
                            if (axis != null)
                            {
                                Axis modAxis = axis;
                                if (modAxis.Renderer == null)
                                    modAxis.Renderer = new Renderer();

                                if (axis.Renderer.Labels == null)
                                    axis.Renderer.Labels = new Labels();
                                axis.Renderer.Labels.Fill = Chart.Colors.HeaderTextColor;

                                if (axis.Renderer.Grid == null)
                                    axis.Renderer.Grid = new Grid();
                                axis.Renderer.Grid.Stroke = Chart.Colors.BackgroundColor;
                                if (axis.Title != null)
                                    axis.Title.Fill = Chart.Colors.HeaderTextColor;
                            }
                        }
                    }
                 }
                // Serialized after the color adjustments so that they are included; null
                // properties are omitted from the JSON.
                Config = JsonConvert.SerializeObject(Chart, new JsonSerializerSettings()
                {
                    NullValueHandling = NullValueHandling.Ignore,
                });
                // The script function name comes from ChartType, so ChartType.PieChart gives
                // createPieChart. The three colors are also sent as separate arguments, and each
                // is null when Chart.Colors is null.
                if(Module!=null)
                    await Module.InvokeVoidAsync($"create{this.ChartType}", this.ChartContainer,
                        Config, ObjectReference, Chart?.Colors?.HeaderTextColor, Chart?.Colors?.TextColor,
                        Chart?.Colors?.BackgroundColor);
                
            }
            catch (Exception e)
            {
                Console.WriteLine("Error rendering chart. " + e.Message);
            }
        }


        async ValueTask IAsyncDisposable.DisposeAsync()
        {
            try
            {
              // disposeChart runs only for a chart that was set up (ChartReady) and has an Id, and
              // it has to run before the module itself is disposed.
              if (Module != null && Chart?.Id != null  && ChartReady)
                    await Module.InvokeVoidAsync("disposeChart", ChartContainer);

                if (Module != null)
                    await Module.DisposeAsync();
 
                ObjectReference?.Dispose();
            }
            catch (Exception e)
            {
                Console.WriteLine("Error disposing chart. " + e.Message);
            }
        }

        protected override void OnInitialized()
        {
            // A null or empty Height or Width falls back to 100%.
            this.ContainerHeight = string.IsNullOrEmpty(this.Height) ? "100%" : this.Height;
            this.ContainerWidth = string.IsNullOrEmpty(this.Width) ? "100%" : this.Width;
        }

        [JSInvokable]
        public async Task OnChartDataSelected(string data)
        {
            // The script's JSON string becomes a key/value dictionary that goes straight to the
            // OnDataSelected callback.
            var convertedData = JsonConvert.DeserializeObject<Dictionary<string, object>>(data);
            await OnDataSelected.InvokeAsync(convertedData);
        }
        [JSInvokable]
        public async Task OnTreeMapDataSelected(string target, string parent = null)
        {
            // Builds a dictionary with a "target" entry and, when parent is given, a "parent"
            // entry; either entry is left out if its JSON deserializes to null.
            var convertedData = new Dictionary<string, object>();
            var targetDict = JsonConvert.DeserializeObject<Dictionary<string, object>>(target);
            if (targetDict != null)
            {
                convertedData.Add("target", targetDict);
            }

            if (parent != null)
            {
                var parentDict = JsonConvert.DeserializeObject<Dictionary<string, object>>(parent);
                if (parentDict != null)
                {
                    // Only the first key in the parent's key enumeration survives. The keys are
                    // copied to a list first so the dictionary can be changed while they are
                    // walked. Example: a parent with keys name, value and color keeps only name.
                    if (parentDict.Keys.Count > 1)
                    {
                        var parentKeys = parentDict.Keys.Select(x => x).ToList();
                        for (var i = 0; i < parentKeys.Count; i++)
                        {
                            if (i != 0)
                            {
                                parentDict.Remove(parentKeys.ElementAt(i));
                            }
                        }
                    }

                    convertedData.Add("parent", parentDict);
                }
            }

            await OnDataSelected.InvokeAsync(convertedData);
        }

        /// <summary>
        /// Renders one div whose id is Chart.Id and whose size comes from the resolved container
        /// values; its reference is captured into ChartContainer for the script calls.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            // Chart must be non-null here, because its Id is read directly.
            builder.AddAttribute(1, "id", Chart.Id);
            builder.AddAttribute(2, "style", "height:" + ContainerHeight + ";width:" + ContainerWidth + ";");
            builder.AddElementReferenceCapture(3, value => ChartContainer = value);
            builder.CloseElement();
        }
    }
}

/*
 * Builds a treemap configuration from parameters and renders it through an AmChart component with
 * ChartType.TreeMap. OnInitialized creates the Chart once, setting title, data, formatters,
 * legend, data fields, level limit, navigation bar, colors, font size, home text and optional
 * padding. Parameter changes after that point are not reflected in the chart. Selections coming
 * back from AmChart are passed on through this component's OnDataSelected.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Newtonsoft.Json;

namespace valdetor.AMCharts.Components
{
    public class AmTreeMap : ComponentBase
    {
        [Parameter]
       public object Data { get; set; }

       /// <summary>
       /// Copied into the chart's MaxLevels; when it is left unset the value is 0.
       /// </summary>
       [Parameter]
       public int MaxLevels { get; set; }
       /// <summary>
       /// Height of the container in px, % or em.
       /// </summary>
       [Parameter]
       public string Height { get; set; }


       [Parameter]
       public string Width { get; set; }

       /// <summary>
       /// Title of the treeMap
       /// </summary>
       [Parameter]
       public string Title { get; set; }

       /// <summary>
       /// AmChart config for tree map.
       /// </summary>
       public Chart TreeChart { get; private set; }
       
       /// <summary>
       /// DataFields are required for every data set
       /// </summary>
       [Parameter]
       public DataFields DataFields { get; set; }

       [Parameter] public Legend Legend { get; set; }
       /// <summary>
       /// By setting EnableExport param to true, you enable
       /// export functionality in your amchart component.
       /// </summary>
       [Parameter]
       public bool EnableExport { get; set; }
       
       [Parameter] public bool ShowTitle { get; set; }

       [Parameter] public bool EnableAnnotation { get; set; }

       /// <summary>
       /// Show Navigation Bar
       /// </summary>
       [Parameter]
       public NavigationBar NavigationBar { get; set; }

       [Parameter] public Colors Colors { get; set; }

       [Parameter] public int? FontSize { get; set; }

       /// <summary>
       /// Text that will show on the "home" button as a navigation back option
       /// </summary>
       [Parameter]
       public string HomeText { get; set; }

       /// <summary>
       /// OnResults Selected event callback.
       /// </summary>
       [Parameter]
       public EventCallback<Dictionary<string, object>> OnDataSelected { get; set; }

       [Parameter] public string NumberFormat { get; set; }

       [Parameter] public string DateFormat { get; set; }

       [Parameter] public string DurationFormat { get; set; }

       [Parameter] public TimeUnit BaseUnit { get; set; }
       [Parameter] public ChartPadding PaddingSettings { get; set; }
       
       protected override void OnInitialized()
        {
           // Unlike the pie chart, Data is passed through as any object and no series are
           // adjusted. An empty NumberFormat or DateFormat falls back to "#.##" or "MMM d, yyyy".
           // DurationFormatter stays null unless DurationFormat is given, and its base unit is the
           // TimeUnit name in lower case.
           this.TreeChart = new Chart()
            {
                Titles = new valdetor.AMCharts.Components.Titles()
                {
                    Values = new[]{new Value()
                        {
                            // The title is one label that carries Title as both text and HTML, and
                            // it is shown only when ShowTitle is true.
                            Text = this.Title,
                            Html = this.Title,
                            Visible = ShowTitle,
                            Type = "Label"
                        }} 
                },
                Data = this.Data,
                NumberFormatter = new NumberFormatter()
                {
                    NumberFormat = string.IsNullOrEmpty(NumberFormat)? "#.##": NumberFormat
                },
                DateFormatter = new DateFormatter()
                {
                    DateFormat = string.IsNullOrEmpty(DateFormat) ? "MMM d, yyyy" : DateFormat
                },
                DurationFormatter = string.IsNullOrEmpty(DurationFormat) ? null : new DurationFormatter()
                {
                    BaseUnit = BaseUnit.ToString().ToLower() ?? string.Empty,
                    DurationFormat = DurationFormat,
                },
                Legend = this.Legend,
                Type = $"{ChartType.TreeMap}",
                DataFields = this.DataFields,
                MaxLevels = MaxLevels,
                NavigationBar = this.NavigationBar,
                Colors = this.Colors,
                FontSize = FontSize,
                HomeText = this.HomeText,
            };
            
            // Padding is copied only when PaddingSettings is supplied; otherwise the chart's
            // padding fields stay unset.
            if(PaddingSettings!=  null)
            {
                TreeChart.PaddingBottom = PaddingSettings.PaddingBottom;
                TreeChart.PaddingTop = PaddingSettings.PaddingTop;
                TreeChart.PaddingLeft = PaddingSettings.PaddingLeft;
                TreeChart.PaddingRight = PaddingSettings.PaddingRight;
            }
        }
        /// <summary>
        /// Forwards selection dictionaries from AmChart to this component's callback without
        /// changing them.
        /// </summary>
        private async Task HandleDataSelected(Dictionary<string, object> data)
        {
            await OnDataSelected.InvokeAsync(data);
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<AmChart>(0);
            builder.AddComponentParameter(1, "Chart", TreeChart);
            builder.AddComponentParameter(2, "Height", Height);
            builder.AddComponentParameter(3, "Width", Width);
            // AmChart builds the script call name from this type, which gives createTreeMap.
            builder.AddComponentParameter(4, "ChartType", ChartType.TreeMap);
            builder.AddComponentParameter(5, "EnableAnnotation", EnableAnnotation);
            builder.AddComponentParameter(6, "EnableExport", EnableExport);
            builder.AddComponentParameter(7, "OnDataSelected",
                EventCallback.Factory.Create<Dictionary<string, object>>(this, HandleDataSelected));
            builder.CloseComponent();
        }
    }
}

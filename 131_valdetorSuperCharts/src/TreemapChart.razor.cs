/*
 * Wraps an AmTreeMap chart in a Blazor component, building its data list, legend, colors,
 * navigation bar and time formatting from the parameters, or showing an error text instead.
 * OnInitialized does all the setup and runs again whenever a later parameter set differs. Once the
 * first render has happened, SetParametersAsync compares each incoming parameter with the current
 * property value through JSON and counts the differences. OnParametersSetAsync then rebuilds and
 * briefly hides the chart so that it is created anew.
 */
using valdetor.AMCharts.Components;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using valdetor.Studio.ApplicationThemeManager;
using valdetor.Types;
using static valdetor.SuperCharts.Extensions.Extension;

namespace valdetor.SuperCharts
{
    public class TreemapChart : ComponentBase
    {
        [Parameter]
        public TreeList Data { get; set; }

        [Parameter]
        public string Width { get; set; }

        [Parameter]
        public string Height { get; set; }

        [Parameter]
        public string ChartTitle { get; set; }

        [Parameter]
        public string CategoryAxisTitle { get; set; }

        [Parameter]
        public string ValueAxisTitle { get; set; }

        [Parameter]
        public string CategoryColumnName { get; set; }

        [Parameter]
        public string ChildColumnName { get; set; }

        [Parameter]
        public string ValueColumnName { get; set; }

        [Parameter]
        public bool ShowLegend { get; set; }

        [Parameter]
        public bool EnableExport { get; set; }

        [Parameter]
        public bool EnableAnnotation { get; set; }

        [Parameter]
        public bool ShowTitle { get; set; }

        [Parameter]
        public int MaxLevels { get; set; } = 1;
        public int Padding { get; set; } = 12;
        public int CornerRadius { get; set; } = 10;


        /// <summary>
        /// Gets or sets the breadcrumb home text.
        /// </summary>
        /// <value>
        /// The breadcrumb home text.
        /// </value>
        [Parameter]
        public string BreadcrumbHomeText { get; set; }

        [Parameter]
        public EventCallback<Dictionary<string, object>> OnDataSelected { get; set; }

        [Parameter]
        public TimeUnit BaseTimeUnit { get; set; }

        [Parameter]
        public TimeUnit ResultingTimeUnit { get; set; }

        /// <summary>
        /// Set by OnInitialized or SetParametersAsync on failure; while true, BuildRenderTree shows
        /// only ErrorMessage.
        /// </summary>
        private bool ErrorState { get; set; }
        private string ErrorMessage { get; set; }

        /// <summary>
        /// Becomes true after the first render and never goes back; until then SetParametersAsync
        /// skips the comparison.
        /// </summary>
        public bool IsReady { get; private set; }
        /// <summary>
        /// Count of incoming parameters whose JSON differs from the current value; reset to 0 after
        /// each OnParametersSetAsync.
        /// </summary>
        public int ParametersChanged { get; set; }
        public bool ParametersChanging { get; set; }

        public List<object> ConvertedChartData { get; set; }
        public DataFields DataFields { get; private set; }
        public Legend ChartLegend { get; set; }

        [Parameter]
        public Colors ChartColors { get; set; }

        public NavigationBar NavBar { get; private set; }

        private AMCharts.TimeUnit TreeMapBaseUnit { get; set; }
        private string DurationFormat { get; set; }

        protected override void OnInitialized()
        {
            try
            {
                ErrorState = false;

                // With no data the component shows only the error text, and the chart is not
                // rendered.
                if (Data == null)
                {
                    ErrorMessage = "Invalid data.";
                    ErrorState = true;
                    return;
                }

                // Field names for value, name and children that AmTreeMap receives.
                DataFields = new DataFields
                {
                    Value = "Value",
                    Name = "Name",
                    Children = "Children"
                };

                // A fresh list on every run, so a rebuild replaces the items rather than adding to
                // them.
                ConvertedChartData = new List<object>();
                ConvertedChartData.AddRange(Data.ToArray());

                // Position and alignment come from the enum names lowercased, giving "bottom" and
                // "right".
                ChartLegend = new Legend
                {
                    Visible = ShowLegend,
                    Position = $"{SuperLegendPosition.Bottom}".ToLower(),
                    ContentAlign = $"{SuperLegendAlignment.Right}".ToLower()
                };

                // Without colors from the caller, the whole set comes from the theme; otherwise
                // only an empty list or blank strings are filled in, on the caller's own object.
                if (ChartColors == null)
                {
                    ChartColors = new Colors()
                    {
                        List = ApplicationTheme.GetChartColors(),
                        HeaderTextColor = ApplicationTheme.GetHexColorFromName("headertext"),
                        BackgroundColor = ApplicationTheme.GetHexColorFromName("containerwrapper-alternate"),
                        TextColor = ApplicationTheme.GetHexColorFromName("bodytext")
                    };
                }
                else
                {
                    if (!ChartColors.List.Any())
                    {
                        ChartColors.List = ApplicationTheme.GetChartColors();
                    }

                    if (string.IsNullOrWhiteSpace(ChartColors.HeaderTextColor))
                    {
                        ChartColors.HeaderTextColor = ApplicationTheme.GetHexColorFromName("headertext");
                    }

                    if (string.IsNullOrWhiteSpace(ChartColors.TextColor))
                    {
                        ChartColors.TextColor = ApplicationTheme.GetHexColorFromName("bodytext");
                    }

                    if (string.IsNullOrWhiteSpace(ChartColors.BackgroundColor))
                    {
                        ChartColors.BackgroundColor = ApplicationTheme.GetHexColorFromName("containerwrapper-alternate");
                    }
                }

                // Links use the theme's secondary color while the active link has a fixed color;
                // both share the same font settings.
                NavBar = new NavigationBar()
                {
                    Links = new Links()
                    {
                        Fill = ApplicationTheme.GetHexColorFromName("secondary"),
                        FontFamily = "Poppins",
                        FontSize = 20,
                        FontWeight = "600",
                    },
                    ActiveLink = new Links
                    {
                        Fill = "#5F2EEA",
                        FontFamily = "Poppins",
                        FontSize = 20,
                        FontWeight = "600",
                    }
                };

                SetDurationFormat();
            }
            catch (Exception ex)
            {
                // Any setup failure becomes the generic error text and its message is written to
                // the console; fields set before the failure keep their new values.
                ErrorMessage = "Unable to load chart.";
                ErrorState = true;
                Console.WriteLine(ex.Message);
            }
        }

        protected override void OnAfterRender(bool firstRender)
        {
            if (firstRender)
            {
                IsReady = true;
            }
        }

        public override Task SetParametersAsync(ParameterView parameters)
        {
            try
            {
                // Before the first render nothing is compared, so ParametersChanged stays 0 and
                // OnParametersSetAsync does no rebuild; initial setup comes from the normal
                // OnInitialized call.
                if (IsReady)
                {
                    ParametersChanged = 0;
                    IReadOnlyDictionary<string, object> dict = parameters.ToDictionary();

                    foreach (KeyValuePair<string, object> item in dict)
                    {
                        // Parameters are matched to properties by name; an entry with no public
                        // property of that name is ignored.
                        System.Reflection.PropertyInfo prop = GetType().GetProperty(item.Key);
                        if (!(prop is null))
                        {
                            // This runs before base.SetParametersAsync assigns the new values, so
                            // the property still holds the old one; moving the comparison after
                            // that call would find no differences.
                            object compareWith = prop.GetValue(this, null);

                            if (!item.Value.IsEqualTo(compareWith))
                            {
                                ParametersChanged++;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // On failure the error text is shown, but the parameters are still applied by the
                // base call.
                ErrorMessage = "Unable to load chart.";
                ErrorState = true;
                Serilog.Log.Error(ex, "Failed to set parameters in {Component}", nameof(TreemapChart));
                return base.SetParametersAsync(parameters);
            }

            return base.SetParametersAsync(parameters);
        }

        protected override async Task OnParametersSetAsync()
        {
            if (IsReady && ParametersChanged > 0)
            {
                // OnInitialized rebuilds every derived setting from the new values. Because this
                // method awaits, Blazor renders once while ParametersChanging is true, which
                // removes the AmTreeMap from the tree; once the flag is cleared, the render that
                // follows completion creates the chart again.
                ParametersChanging = true;
                OnInitialized();
                await Task.Delay(1); //required to make it refresh chart  
                StateHasChanged();
                ParametersChanging = false;
            }

            ParametersChanged = 0;
        }

        private void SetDurationFormat()
        {
            // Applies only when both units are set: e.g. Minutes and Hours give base unit Minute
            // and format "h:mm 'hours'". If either is None, both values keep what they held
            // before, even after a later parameter change.
            if (BaseTimeUnit != TimeUnit.None && ResultingTimeUnit != TimeUnit.None)
            {
                TreeMapBaseUnit = BaseTimeUnit.ToAMChartTimeUnit();
                DurationFormat = ResultingTimeUnit.AsDurationFormat();
            }
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // An error replaces the chart entirely with a div holding the message.
            if (ErrorState)
            {
                builder.OpenElement(0, "div");
                builder.AddContent(1, ErrorMessage);
                builder.CloseElement();
                return;
            }

            // Sequence numbers are constant literals, as Blazor's diffing expects; the font size
            // is fixed at 11, and the selection callback forwards each selection to the parent's
            // OnDataSelected.
            if (!ParametersChanging)
            {
                builder.OpenComponent<AmTreeMap>(2);
                builder.AddAttribute(3, "Title", ChartTitle);
                builder.AddAttribute(4, "Height", Height);
                builder.AddAttribute(5, "Width", Width);
                builder.AddAttribute(6, "ShowTitle", ShowTitle);
                builder.AddAttribute(7, "Data", (object)ConvertedChartData);
                builder.AddAttribute(8, "DataFields", DataFields);
                builder.AddAttribute(9, "Legend", ChartLegend);
                builder.AddAttribute(10, "MaxLevels", MaxLevels);
                builder.AddAttribute(11, "Colors", ChartColors);
                builder.AddAttribute(12, "FontSize", (int?)11);
                builder.AddAttribute(13, "NavigationBar", NavBar);
                builder.AddAttribute(14, "HomeText", BreadcrumbHomeText);
                builder.AddAttribute(15, "OnDataSelected", EventCallback.Factory.Create<Dictionary<string, object>>(this, x => OnDataSelected.InvokeAsync(x)));
                builder.AddAttribute(16, "BaseUnit", TreeMapBaseUnit);
                builder.AddAttribute(17, "DurationFormat", DurationFormat);
                builder.CloseComponent();
            }
        }
    }
}

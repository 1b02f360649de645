/*
 * Renders a pie chart panel from the DataTable produced by its dashboard block, using the first
 * column as categories and the second as values. Update casts the block output to Data and builds
 * Options with those column names and the title. It then applies colors and decides from the panel
 * width whether to condense the chart. BuildRenderTree shows a pending status until HasExecuted is
 * true, then shows a warning, an error with ErrorMessage, or the chart. Errors raised by the chart
 * itself come back through HandleLoadError.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using valdetor.SuperCharts;
using Newtonsoft.Json;
using System;
using System.Data;
using System.Text.Json;
using System.Threading.Tasks;

namespace valdetor.Studio.Dashboard.Panels.PieChart
{
    public class PieChartDashboardComponent : DashboardPanelComponentBase
    {
        /// <summary>
        /// Set from the block output by Update. It is null when there is no block, no output or a
        /// null output value.
        /// </summary>
        public DataTable Data { get; set; }
        public PieChartOptions Options { get; set; }
        public bool ErrorState { get; set; }

        public string ErrorMessage { get; private set; }

        public bool IsReady { get; private set; }

        /// <summary>
        /// True when the panel is no wider than its default width; passed to the chart on each
        /// render.
        /// </summary>
        private bool CondensePieChart { get; set; }

        /// <summary>
        /// Holds the last value of CondensePieChart that Update computed.
        /// </summary>
        private bool PreviousCondensePieChartValue { get; set; }

        /// <summary>
        /// Update catches its own exceptions, so this catch handles failures from the base call,
        /// recording and logging them.
        /// </summary>
        protected override void OnInitialized()
        {
            try
            {
                Update();
                base.OnInitialized();
            }
            catch (Exception ex)
            {
                ErrorMessage = ex.Message;
                ErrorState = true;
                MessageService.LogError("Unable to load panel.", ex);
            }
        }

        private void Update()
        {
            try
            {
                // The direct cast throws when the output is some other type, and the catch below
                // turns that into ErrorState with the cast's message. Data is set first because
                // LoadComponentParameters reads its columns.
                Data = (DataTable)DashboardBlock?.Output?.OutputValue;

                LoadComponentParameters();

                SetColors();

                CondensePieChart = IsPanelSmall();

                if (CondensePieChart != PreviousCondensePieChartValue)
                {
                    PreviousCondensePieChartValue = CondensePieChart;
                }
            }
            catch (Exception ex)
            {
                ErrorMessage = ex.Message;
                ErrorState = true;
            }
        }

        public override async Task UpdatePanel()
        {
            await RefreshPanel();
        }

        /// <summary>
        /// Bound to the chart's OnLoadError. The callback is created with this component as
        /// receiver, so Blazor re-renders it afterward and the error view replaces the chart.
        /// </summary>
        public void HandleLoadError(string errorMessage)
        {
            ErrorMessage = errorMessage;
            ErrorState = true;
        }

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (firstRender)
            {
                IsReady = true;
                await InvokeAsync(StateHasChanged);
            }
        }

        /// <summary>
        /// Rebuilds Options from scratch on each call, so the column names always match the current
        /// Data. When Data is present the error flags are cleared first, which also drops an
        /// earlier error such as one from HandleLoadError. For a table with columns (Region,
        /// Sales), CategoryColumnName is Region and ValueColumnName is Sales. A table with fewer
        /// than two columns makes the column indexer throw, and the catch records that message.
        /// </summary>
        public override void LoadComponentParameters()
        {
            try
            {
                if (DashboardPanel != null)
                {
                    Title = DashboardPanel.Title;
                }
                else
                {
                    Title = string.Empty;
                }

                Options = new PieChartOptions();

                if (Data != null)
                {
                    ErrorMessage = string.Empty;
                    ErrorState = false;

                    if (Data.Columns[0] != null)
                    {
                        Options.CategoryColumnName = Data.Columns[0].ColumnName;
                    }
                    else
                    {
                        ErrorMessage = "Error finding category column name.";
                        ErrorState = true;

                        return;
                    }

                    if (Data.Columns[1] != null)
                    {
                        Options.ValueColumnName = Data.Columns[1].ColumnName;
                    }
                    else
                    {
                        ErrorMessage = "Error finding value column name.";
                        ErrorState = true;

                        return;
                    }
                }
                else
                {
                    // Options stays a fresh empty instance here. The render still shows the Data
                    // N/A warning, because that check comes before the error branch.
                    ErrorMessage = "Error data cannot be null.";
                    ErrorState = true;
                }
            }
            catch (Exception ex)
            {
                ErrorMessage = ex.Message;
                ErrorState = true;
            }
        }

        /// <summary>
        /// Update runs before the refreshing flag is raised, so the render after the flag is reset
        /// uses the new data and condense setting.
        /// </summary>
        public override async Task RefreshPanel()
        {
            Update();
            RefreshingPanel = true;
            await InvokeAsync(StateHasChanged);
            RefreshingPanel = false;
            await InvokeAsync(StateHasChanged);
        }

        /// <summary>
        /// Checks to see if the panel is no wider than its default width, if so we condense the pie chart (otherwise the legend will be cutoff).
        /// </summary>
        private bool IsPanelSmall()
        {
            try
            {
                if (DashboardPanel == null)
                    return false;

                // Example: with DefaultSizeX 4, a SizeX of 4 or less condenses the chart and 5 or
                // more does not. Without a panel the chart is never condensed.
                if (DashboardPanel.SizeX > DashboardPanel.DefaultSizeX)
                {
                    return false;
                }

                return true;
            }
            catch (Exception)
            {
                ErrorMessage = "Error in calculating panel size";
                ErrorState = true;

                return false;
            }
        }

        /// <summary>
        /// Sequence numbers are fixed per call site for Blazor's diffing. Checks run in order:
        /// refreshing, then HasExecuted, then Data, then Options, then ErrorState. Before execution
        /// only the Pending Execution status is shown.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            __builder.OpenElement(0, "div");
            __builder.AddAttribute(1, "id", PanelInstanceId);
            __builder.AddAttribute(2, "class", "tw-w-full tw-h-full tw-flex tw-flex-col tw-space-y-2 " + DefaultCSS);
            __builder.AddAttribute(3, "style", StyleText);
            __builder.AddAttribute(4, "title", Title);
            if (RefreshingPanel == true)
            {
                __builder.OpenComponent<valdetor.Studio.Blazor.SimpleComponents.Status.GeneralStatusComponent>(5);
                __builder.AddComponentParameter(6, "StatusMessage", (object)"Refreshing...");
                __builder.CloseComponent();
            }
            else if (HasExecuted == true)
            {
                if (Data == null)
                {
                    __builder.OpenComponent<valdetor.Studio.Blazor.SimpleComponents.Error.GeneralErrorComponent>(7);
                    __builder.AddComponentParameter(8, "IsWarning", (object)true);
                    __builder.AddComponentParameter(9, "AdditionalMessage", (object)"Data N/A");
                    __builder.CloseComponent();
                }
                else if (Options == null)
                {
                    __builder.OpenComponent<valdetor.Studio.Blazor.SimpleComponents.Error.GeneralErrorComponent>(10);
                    __builder.AddComponentParameter(11, "IsWarning", (object)true);
                    __builder.AddComponentParameter(12, "AdditionalMessage", (object)"Options N/A");
                    __builder.CloseComponent();
                }
                else if (Options != null && Data != null)

                {
                    if (ErrorState == true)
                    {
                        __builder.OpenComponent<valdetor.Studio.Blazor.SimpleComponents.Error.GeneralErrorComponent>(13);
                        // Shows the actual ErrorMessage after the "Panel:" prefix.
                        __builder.AddComponentParameter(14, "AdditionalMessage", (string)"Panel:" + ErrorMessage);
                        __builder.CloseComponent();
                    }
                    else
                    {
                        __builder.OpenElement(15, "div");
                        // The title row element is emitted even when DisableTitle is true; only
                        // its inner title text is skipped.
                        __builder.AddAttribute(16, "class", "tw-font-Poppins tw-text-base tw-font-light tw-truncate tw-pb-2 tw-flex-shrink-0 tw-flex tw-space-x-2 tw-items-center tw-p-4");
                        __builder.AddAttribute(17, "style", "color:" + PanelTitleColor + ";");
                        if (DisableTitle == false)
                        {
                            __builder.OpenElement(18, "div");
                            __builder.AddAttribute(19, "class", "tw-text-lg tw-truncate");
                            __builder.AddContent(20, this.Title);
                            __builder.CloseElement();
                        }
                        __builder.CloseElement();
                        if (RefreshingPanel == false)
                        {
                            __builder.OpenElement(21, "div");
                            __builder.AddAttribute(22, "class", "tw-grow tw-overflow-hidden tw-p-4");
                            __builder.OpenComponent<valdetor.SuperCharts.SingleSeriesChart>(23);
                            __builder.AddComponentParameter(24, "Data", (object)Data);
                            __builder.AddComponentParameter(25, "CategoryColumnName", (object)Options.CategoryColumnName);
                            __builder.AddComponentParameter(26, "ValueColumnName", (object)Options.ValueColumnName);
                            __builder.AddComponentParameter(27, "ChartType", (object)ValdetorChartType.Pie);
                            __builder.AddComponentParameter(28, "DisablePieChartLabel", (object)false);
                            __builder.AddComponentParameter(29, "CondensePieChart", (object)CondensePieChart); // Condensed when the panel is no wider than its default
                            // The legend is off, the radius is fixed at 85, and the slice colors
                            // come from the theme.
                            __builder.AddComponentParameter(30, "ShowLegend", (object)false);
                            __builder.AddComponentParameter(31, "ChartColors", (object)ThemeColors);
                            __builder.AddComponentParameter(32, "PieChartRadius", (int?)85);
                            __builder.AddComponentParameter(33, "OnLoadError", EventCallback.Factory.Create<string>(this, HandleLoadError));
                            // Keying by panel id ties the chart instance to this panel, so Blazor
                            // recreates the chart rather than reusing it if the id changes.
                            __builder.SetKey((object)DashboardPanel?.Id);
                            __builder.CloseComponent();
                            __builder.CloseElement();
                        }
                    }
                }
            }

            else
            {
                __builder.OpenComponent<valdetor.Studio.Blazor.SimpleComponents.Status.GeneralStatusComponent>(34);
                __builder.AddComponentParameter(35, "StatusMessage", (object)"Pending Execution");
                __builder.CloseComponent();
            }
            __builder.CloseElement();
        }
    }
}

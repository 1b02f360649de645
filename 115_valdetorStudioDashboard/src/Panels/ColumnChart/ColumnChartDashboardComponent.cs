using System;
using System.Data;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using valdetor.Engine.Blocks;
using valdetor.Studio.Blazor.SimpleComponents.Error;
using valdetor.Studio.Blazor.SimpleComponents.Status;
using System.Linq;
using valdetor.AMCharts.Components;
using valdetor.SuperCharts;

namespace valdetor.Studio.Dashboard.Panels.ColumnChart
{
    /// <summary>
    /// Represents a panel component in a dashboard system that visualizes data in a column chart format, providing customizable options for display.
    /// </summary>
    public class ColumnChartDashboardComponent : DashboardPanelComponentBase
    {
        /// <summary>
        /// Gets or sets the data to be displayed in the column chart. The data should be provided as a DataTable,
        /// where the first column typically represents the categories (x-axis labels) and the second column represents the values (y-axis data points).
        /// </summary>
        public DataTable? Data { get; set; }

        /// <summary>
        /// Gets or sets the configuration options for the column chart, encapsulated in the ColumnChartOptions class.
        /// These options control various display aspects of the chart, including data sorting and regression line settings.
        /// </summary>
        public ColumnChartOptions? Options { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the component has encountered an error, typically triggered by data loading or processing issues.
        /// </summary>
        public bool ErrorState { get; set; }

        /// <summary>
        /// Gets the error message providing details about any error that occurred during data loading or component initialization.
        /// The message is empty if no error has occurred.
        /// </summary>
        public string ErrorMessage { get; private set; }

        /// <summary>
        /// Gets a value indicating whether the component has completed its first render.
        /// </summary>
        public bool IsReady { get; private set; }

        /// <summary>
        /// Gets a value indicating whether any relevant component parameters have been altered, thereby necessitating a refresh or re-render of the component.
        /// </summary>
        public bool ParametersChanged { get; private set; }

        /// <summary>
        /// Provides string-based formatting guidelines for numerical values displayed in the chart.
        /// </summary>
        private string ChartNumberFormat {
            get;
            set;
        }

        private SingleSeriesChart? ChartRef;

        private int? AxisMinValue = null;

        /// <summary>
        /// The color of the chart.
        /// </summary>
        public string ChartColor {
            get;
            private set;
        }

        protected override void OnInitialized()
        {
            // Exceptions are logged and not rethrown, so the panel still renders with whatever
            // state Update left behind.
            try
            {
                Update();
                base.OnInitialized();
            }
            catch (Exception exc)
            {
                MessageService.LogError("Unable to load panel.", exc);
            }
        }

        private void Update()
        {
            // The cast requires the block output to be a DataTable or null; any other output type
            // throws, which OnInitialized catches and logs.
            Data = (DataTable?)DashboardBlock?.Output?.OutputValue;
            // Options must be built before SetColors runs, and LoadComponentParameters reads the
            // Data assigned just above.
            LoadComponentParameters();
            SetColors();
        }

        /// <summary>
        /// Asynchronously updates the panel, typically when changes to colors are detected.
        /// </summary>
        /// <returns>A task that represents the asynchronous update operation.</returns>
        public override async Task UpdatePanel()
        {
            // Only colours are reapplied here; data and options stay as loaded until RefreshPanel
            // or initialization calls Update.
            SetColors();
            await Task.CompletedTask;
        }

        /// <summary>
        /// Handles errors that occur during data loading by storing the error message and setting the component to an error state.
        /// </summary>
        /// <param name="errorMessage">The error message received from the child component or a callback for the function. This message describes the error that occurred during the data load process.</param>
        public void HandleLoadError(string errorMessage)
        {
            // No explicit re-render is needed when the chart invokes this: the callback is created
            // with this component as receiver, so Blazor re-renders the panel afterwards.
            ErrorMessage = errorMessage;
            ErrorState = true;
        }

        /// <summary>
        /// An overide of the on after render async method that marks the component as ready after the first render.
        /// </summary>
        /// <param name="firstRender">Boolean value of if it first render or not.</param>
        /// <returns></returns>
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            // Only the first render sets IsReady and re-renders, so this cannot loop.
            if (firstRender)
            {
                IsReady = true;
                await InvokeAsync(StateHasChanged);
            }
        }

        /// <summary>
        /// Loads component parameters from its configuration, including determining the sorting properties based on available data settings.
        /// This method is crucial for setting up the chart according to user-defined settings that affect data presentation.
        /// </summary>
        public override void LoadComponentParameters()
        {
            if (DashboardPanel != null)
            {
                Title = DashboardPanel.Title;
            }
            else
            {
                Title = string.Empty;
            }

            // A fresh instance on every load keeps settings from an earlier load from carrying
            // over when a key has since been removed.
            Options = new ColumnChartOptions();

            // The error state is cleared only when data is present; with null data the error
            // branch below sets it again.
            if (Data != null)
            {
                // Reset the error state
                ErrorMessage = string.Empty;
                ErrorState = false;

                // Check what the names are for the column headers
                if (Data.Columns.Count > 0)
                {
                    Options.CategoryColumnName = Data.Columns[0].ColumnName;
                }
                else
                {
                    ErrorMessage = "Error finding category column name.";
                    ErrorState = true;
                    return;
                }

                if (Data.Columns.Count > 1)
                {
                    Options.ValueColumnName = Data.Columns[1].ColumnName;
                }
                else
                {
                    ErrorMessage = "Error finding value column name.";
                    ErrorState = true;
                    return;
                }

                if (BlockSettings != null)
                {
                    if (BlockSettings.TryGetValue("SortAscending", out var sortAscendingObj))
                    {
                        if (sortAscendingObj != null)
                        {
                            if (bool.TryParse(sortAscendingObj.ToString(), out var sort))
                            {
                                Options.SortOrder = sort ? SortOrder.Ascending : SortOrder.Descending;
                            }
                            else
                            {
                                Options.SortOrder = SortOrder.Descending;
                            }
                        }
                    }

                    // The sort column must exist in the table. Any existing column other than the
                    // category column sorts by value, and without a match SortBy keeps its default
                    // of Value.
                    if (BlockSettings.TryGetValue("SortColumnName", out var sortColumnName))
                    {
                        if (!String.IsNullOrEmpty(sortColumnName as string))
                        {
                            if (Data.Columns.Contains(sortColumnName as string ?? String.Empty))
                            {
                                if (sortColumnName.Equals(Options.CategoryColumnName))
                                {
                                    Options.SortBy = SortBy.Category;
                                }
                                else
                                {
                                    Options.SortBy = SortBy.Value;
                                }
                            }
                        }
                    }
                }

                // Defaults apply only when a key is present with a null value or ExtraOptions is
                // missing. An absent key leaves the ColumnChartOptions default, so
                // RegressionLineType then stays null rather than "Linear".
                if (DashboardPanel != null && DashboardPanel.ExtraOptions != null)
                {
                    if (DashboardPanel.ExtraOptions.TryGetValue("ChartColor", out var chartColorObj))
                    {
                        if (chartColorObj != null)
                        {
                            if (!String.IsNullOrEmpty($"{chartColorObj}"))
                            {
                                // The stored value must be a string; any other non-null type makes
                                // this cast throw.
                                Options.ChartColor = (string?)chartColorObj;
                            }
                            else
                            {
                                // Use the default colors
                                Options.ChartColor = null;
                            }
                        }
                        else
                        {
                            Options.ChartColor = null;
                        }
                    }

                    if (DashboardPanel.ExtraOptions.TryGetValue("RegressionLineEnabled", out var regEnabledObj))
                    {
                        if (regEnabledObj != null)
                        {
                            // The stored value must be a boxed bool; any other type makes the
                            // unboxing cast throw.
                            Options.RegressionLineEnabled = (bool)regEnabledObj;
                        }
                        else
                        {
                            Options.RegressionLineEnabled = false;
                        }
                    }

                    if (DashboardPanel.ExtraOptions.TryGetValue("RegressionLineType", out var regTypeObj))
                    {
                        if (regTypeObj != null)
                        {
                            Options.RegressionLineType = $"{regTypeObj}";
                        }
                        else
                        {
                            Options.RegressionLineType = "Linear";
                        }
                    }
                }
                else
                {
                    // Else use defaults
                    Options.RegressionLineEnabled = false;
                    Options.RegressionLineType = "Linear";
                    Options.ChartColor = null;
                }

                // Runs after ValueColumnName is set, since the range scan reads that column.
                SetMinMaxAxisRange();
            }
            else
            {
                ErrorMessage = "Error data cannot be null.";
                ErrorState = true;
                return;
            }
        }

        /// <summary>
        /// Refreshes the panel asynchronously.
        /// </summary>
        /// <returns>A task that represents the asynchronous refresh operation.</returns>
        public override async Task RefreshPanel()
        {
            // Data and options are reloaded before the two renders, so the chart drawn after the
            // "Refreshing..." status uses the new values.
            Update();

            RefreshingPanel = true;
            await InvokeAsync(StateHasChanged);

            // The flag is cleared before returning so the next render shows the chart or error
            // branch again.
            RefreshingPanel = false;
            await InvokeAsync(StateHasChanged);
        }

        private void SetMinMaxAxisRange()
        {
            double numericMin = double.MaxValue;
            double numericMax = double.MinValue;

            // The format is reset on every call so a finer format from earlier small values does
            // not stick once larger values arrive.
            ChartNumberFormat = "#.##";

            if (Data != null && Options?.ValueColumnName != null)
            {
                foreach (DataRow row in Data.Rows)
                {
                    // Cells that do not parse as double, including DBNull, are skipped and do not
                    // affect the range.
                    if (double.TryParse(row[Options.ValueColumnName].ToString(), out double currentValue))
                    {
                        if (currentValue < numericMin)
                        {
                            numericMin = currentValue;
                        }

                        if (currentValue > numericMax)
                        {
                            numericMax = currentValue;
                        }
                    }
                }

                // Example: values 0.002 to 0.35 give "#.####", while 0.5 to 3 keep "#.##". If no
                // cell parses, min stays double.MaxValue and max double.MinValue, so an empty
                // table also gets "#.####".
                if (numericMin > -1d && numericMax < 1d)
                {
                    // Make the number format more detailed or it wont display correctly
                    ChartNumberFormat = "#.####";
                }

                // Example: values 3 to 40 pin the axis at 0, while -5 to 20 leave it null so the
                // axis can extend below zero. A table with no parsable values also pins it at 0.
                if (numericMin >= 0d)
                {
                    AxisMinValue = 0;
                }
                else
                {
                    AxisMinValue = null;
                }
            }
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Sequence numbers are fixed per source position so the render diff can match frames
            // between renders; new frames need new unique numbers.
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "id", PanelInstanceId);
            builder.AddAttribute(2, "class", "tw-w-full tw-h-full tw-flex tw-flex-col tw-space-y-2 " + DefaultCSS);
            builder.AddAttribute(3, "style", StyleText);
            builder.AddAttribute(4, "title", Title);

            // The refresh status takes precedence over every other state, and "Pending Execution"
            // shows until the block has executed.
            if (RefreshingPanel)
            {
                builder.OpenComponent<GeneralStatusComponent>(5);
                builder.AddComponentParameter(6, "StatusMessage", "Refreshing...");
                builder.CloseComponent();
            }
            else if (HasExecuted)
            {
                // Null data shows a warning with a fixed text instead of ErrorMessage.
                if (Data == null)
                {
                    builder.OpenComponent<GeneralErrorComponent>(7);
                    builder.AddComponentParameter(8, "CssClass", DefaultCSS);
                    builder.AddComponentParameter(9, "Style", StyleText);
                    builder.AddComponentParameter(10, "IsWarning", true);
                    builder.AddComponentParameter(11, "AdditionalMessage", "Data N/A");
                    builder.CloseComponent();
                }
                else if (Options == null)
                {
                    builder.OpenComponent<GeneralErrorComponent>(12);
                    builder.AddComponentParameter(13, "CssClass", DefaultCSS);
                    builder.AddComponentParameter(14, "Style", StyleText);
                    builder.AddComponentParameter(15, "IsWarning", true);
                    builder.AddComponentParameter(16, "AdditionalMessage", "Options N/A");
                    builder.CloseComponent();
                }
                else if (Options != null && Data != null)
                {
                    // Errors from LoadComponentParameters and from the chart's OnLoadError both
                    // land here and replace the chart.
                    if (ErrorState)
                    {
                        builder.OpenComponent<GeneralErrorComponent>(17);
                        builder.AddComponentParameter(18, "CssClass", DefaultCSS);
                        builder.AddComponentParameter(19, "Style", StyleText);
                        builder.AddComponentParameter(20, "AdditionalMessage", "Panel:" + ErrorMessage);
                        builder.CloseComponent();
                    }
                    else if (!RefreshingPanel)
                    {
                        builder.OpenElement(21, "div");
                        builder.AddAttribute(22, "class", "tw-font-Poppins tw-text-base tw-font-light tw-truncate tw-pb-2 tw-flex-shrink-0 tw-flex tw-space-x-2 tw-items-center tw-p-4");
                        builder.AddAttribute(23, "style", "color:" + PanelTitleColor + ";");
                        if (!DisableTitle)
                        {
                            builder.OpenElement(24, "div");
                            builder.AddAttribute(25, "class", "tw-text-lg tw-truncate");
                            builder.AddContent(26, Title);
                            builder.CloseElement();
                        }
                        builder.CloseElement();

                        builder.OpenElement(28, "div");
                        builder.AddAttribute(29, "class", "tw-grow tw-overflow-hidden tw-p-4");
                        builder.OpenComponent<SingleSeriesChart>(30);
                        builder.AddComponentParameter(31, "Data", Data);
                        builder.AddComponentParameter(32, "CategoryColumnName", Options.CategoryColumnName);
                        builder.AddComponentParameter(33, "ValueColumnName", Options.ValueColumnName);
                        builder.AddComponentParameter(34, "ChartType", ValdetorChartType.Column);
                        builder.AddComponentParameter(35, "ChartNumberFormat", ChartNumberFormat);
                        builder.AddComponentParameter(36, "SortBy", Options.SortBy);
                        builder.AddComponentParameter(37, "XAxisLabelRotation", (int?)-90);
                        builder.AddComponentParameter(38, "MinGridDistance", (int?)15);
                        builder.AddComponentParameter(39, "AxisMinValue", AxisMinValue);
                        builder.AddComponentParameter(40, "SortOrder", Options.SortOrder);
                        builder.AddComponentParameter(41, "OnLoadError", EventCallback.Factory.Create<string>(this, HandleLoadError));
                        builder.AddComponentParameter(42, "ShowLegend", true);
                        builder.AddComponentParameter(43, "ChartColors", ThemeColors);
                        builder.AddComponentParameter(44, "EnableRegressionLine", Options.RegressionLineEnabled);
                        builder.AddComponentParameter(45, "RegressionLineType", Options.RegressionLineType);
                        builder.AddComponentParameter(46, "SuperLegendPosition", (SuperLegendPosition?)SuperLegendPosition.Bottom);
                        builder.AddComponentParameter(47, "SuperLegendAlignment", (SuperLegendAlignment?)SuperLegendAlignment.Center);
                        // Keying by panel id makes a different panel id create a new chart
                        // instance instead of reusing the existing one.
                        builder.SetKey(DashboardPanel?.Id);
                        builder.AddComponentReferenceCapture(48, value => ChartRef = (SingleSeriesChart)value);
                        builder.CloseComponent();
                        builder.CloseElement();
                    }
                }
            }
            else
            {
                builder.OpenComponent<GeneralStatusComponent>(49);
                builder.AddComponentParameter(50, "StatusMessage", "Pending Execution");
                builder.CloseComponent();
            }

            builder.CloseElement();
        }
    }
}

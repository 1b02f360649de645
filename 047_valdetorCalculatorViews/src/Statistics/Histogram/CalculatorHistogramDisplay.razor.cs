/*
 * Renders a histogram calculator block's output as a chart and, when a bar is selected, publishes
 * the cases that fall in that bar's range so a data dialog can show them. OnInitialized subscribes
 * to the block's executed event, and each execution reruns SetData. SetData reads the bin table
 * (index 0) and statistics table (index 1) from the block output and rebuilds the chart options,
 * labelling the axis with the column's display name from GetColumnDisplayName. BuildRenderTree
 * renders nothing until the bin table is set, then passes both tables, the options and a selection
 * callback to the chart. Dispose removes the event subscription.
 */
using System;
using System.Collections.Generic;
using System.Data;
using valdetor.AMCharts.Components;
using valdetor.Studio.DashboardComponents.ValdetorHistogram;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using valdetor.BlockViews;
using valdetor.Engine.Blocks;
using valdetor.Engine.FilterAndCalculator.Calculators.Statistics;
using valdetor.Engine.SuperMath;
using valdetor.Shared.Events;
using valdetor.Studio.DashboardComponents.ValdetorGenericGrid;
using valdetor.Engine.Model.Super;

namespace valdetor.CalculatorViews.Statistics.Histogram
{
    public class CalculatorHistogramDisplay : ValdetorViewBase, ICalculatorDashboardPanel, IDisposable
    {
        #region Fields

        private const string HISTOGRAM = "Histogram";

        /// <summary>
        /// Grid settings keyed by the block id; built once in OnInitialized and not rebuilt when
        /// the block re-executes.
        /// </summary>
        private ValdetorGenericGridOptions Options { get; set; }

        /// <summary>
        /// Bin table with FromValue, ToValue and Count columns; null means the render is empty, and
        /// OnDataSelected reads its first row's FromValue.
        /// </summary>
        private DataTable Data { get; set; }

        /// <summary>
        /// Statistics table, passed to the chart under the parameter name "Data".
        /// </summary>
        public DataTable Stats { get; private set; }

        public CalculatorHistogram Calculator { get; set; }

        /// <summary>
        /// Set by SetData through an "as" cast, so it is null when the output is not a histogram
        /// output.
        /// </summary>
        private CalculatorOutputHistogram HistogramOutput { get; set; }

        /// <summary>
        /// Set to true only by HandleHistogramClick.
        /// </summary>
        private bool ShowHistogram { get; set; }
        #endregion

        #region Fields to Pass Options to ValdetorHistogramComponent
        public string HistogramTitle { get; private set; } = string.Empty;

        public string HistogramCategoryLabel { get; private set; } = string.Empty;

        /// <summary>
        /// Replaced with a new instance on every SetData call; it is also the chart's render key.
        /// </summary>
        public ValdetorHistogramComponentOptions HistogramOptions{ get; private set; }

        /// <summary>
        /// Filled only by HandleHistogramClick, from the first table of the block output.
        /// </summary>
        public DataTable DialogData { get; private set; }

        public ValdetorHistogramComponentOptions HistogramDialogOptions { get; private set; }

        #endregion

        /// <summary>
        /// Cases in the last selected bar; null when the selection lacked usable FromValue and
        /// ToValue entries.
        /// </summary>
        public SuperCaseView FilteredData { get; set; }

        public string CalculatorType { get; private set; } = string.Empty;

        #region Overrides and Methods

        /// <summary>
        /// This method is called when the component is initialized and sets up the necessary data and configuration.
        /// </summary>
        protected override void OnInitialized()
        {
            try
            {
                // Without a block nothing is set up, so Data stays null and the component renders
                // empty.
                if (ExistingBlock != null)
                {
                    Options = new ValdetorGenericGridOptions
                    {
                        Id = $"CalculatorHistogram_{ExistingBlock.BlockId}",
                        AutoFit = false,
                        TooltipVisible = true,
                        Height = "250px",
                        AllowPaging = false,
                        ExportExcel = true
                    };
                    CalculatorType = "CalculatorHistogram";

                    // Hook into the block's event
                    ExistingBlock.ExecutedEvent += OnBlockExecuted;

                    // Runs after subscribing so the current output is shown right away, not only
                    // after the next execution.
                    SetData();
                }
            }
            catch (Exception e)
            {
                RaiseException(e, "Components/valdetor.CalculatorViews/Statistics/Histogram/CalculatorHistogramDisplay.razor.cs", "OnInitialized");
            }
        }

        /// <summary>
        /// Ignores the block argument and reloads everything from ExistingBlock.
        /// </summary>
        private void OnBlockExecuted(BaseBlock block) => SetData();

        public void Dispose()
        {
            // Mirrors OnInitialized, which subscribes only when a block exists.
            if (ExistingBlock != null)
                ExistingBlock.ExecutedEvent -= OnBlockExecuted;
        }

        /// <summary>
        /// This method retrieves and sets up the data for the component.
        /// </summary>
        private void SetData()
        {
            try
            {
                // Clearing Data first means a missing or failed output leaves nothing rendered
                // rather than the previous bins.
                Data = null;
                // If the block is not a CalculatorBlock this is null, the next line throws, and
                // the catch below reports it.
                var calculatorBlock = ExistingBlock as CalculatorBlock;

                Calculator = calculatorBlock.Calculator;
                // OnDataSelected reads this output for the duration type.
                HistogramOutput = calculatorBlock.OutputData as CalculatorOutputHistogram;
                // Each missing level raises an error, but execution continues and the options
                // below are still built.
                if (calculatorBlock.OutputData != null)
                {
                    if (calculatorBlock.OutputData.Tables != null)
                    {
                        Data = calculatorBlock.OutputData.GetTable(0); // Histogram Data that includes FromValue, ToValue, and Count
                        Stats = calculatorBlock.OutputData.GetTable(1); // Statistics Table

                        if (Data == null)
                        {
                            RaiseError("Output 'Data' table cannot be null.", "Components/valdetor.CalculatorViews/Statistics/Histogram/CalculatorHistogramDisplay.razor.cs", "SetData");
                        }
                        if (Stats == null)
                        {
                            RaiseError("Output 'Stats' table cannot be null.", "Components/valdetor.CalculatorViews/Statistics/Histogram/CalculatorHistogramDisplay.razor.cs", "SetData");
                        }
                    } else
                    {
                        RaiseError("Output 'Tables' cannot be null.", "Components/valdetor.CalculatorViews/Statistics/Histogram/CalculatorHistogramDisplay.razor.cs", "SetData");

                    }
                }   else
                {
                    RaiseError("Output data cannot be null.", "Components/valdetor.CalculatorViews/Statistics/Histogram/CalculatorHistogramDisplay.razor.cs", "SetData");
                }  

                // Get the HistogramTitle and HistogramCategoryLabel from the column names
                HistogramTitle = GetColumnDisplayName(calculatorBlock);
                HistogramCategoryLabel = GetColumnDisplayName(calculatorBlock);

                // Height follows the same rule as GetHeight: fill the container on dashboards and
                // in export, otherwise 50vh.
                HistogramOptions = new ValdetorHistogramComponentOptions
                {
                    Id = $"CalculatorHistogram_{ExistingBlock.BlockId}",
                    Height = IsDisplayingOnDashboard || IsExportMode ? "100%" : "50vh",
                    XName = GetColumnDisplayName(calculatorBlock),
                    YName = "Count",
                    XAxisTitle = GetColumnDisplayName(calculatorBlock),
                    XAxisTitleSize = "2em",
                };
            }
            catch (Exception e)
            {
                RaiseException(e, "Components/valdetor.CalculatorViews/Statistics/Histogram/CalculatorHistogramDisplay.razor.cs", "SetData");
            }
        }

        /// <summary>
        /// This method handles the click event for the histogram.
        /// </summary>
        private void HandleHistogramClick()
        {
            DialogData = null;

            CalculatorBlock calculatorBlock = ExistingBlock as CalculatorBlock;
            // Reads the first table straight from the block output rather than from Data, with no
            // null checks.
            DialogData = calculatorBlock.OutputData.Tables[0];

            // The "Dialog" id prefix keeps this chart's id distinct from the inline chart of the
            // same block; the axis title is larger here.
            HistogramDialogOptions = new ValdetorHistogramComponentOptions
            {
                Id = $"CalculatorHistogramDialog_{ExistingBlock.BlockId}",
                Height = "50vh",
                XName = GetColumnDisplayName(calculatorBlock),
                YName = "Count",
                XAxisTitle = GetColumnDisplayName(calculatorBlock),
                XAxisTitleSize = "3em"
            };
            ShowHistogram = true;
        }
        /// <summary>
        /// This method gets the column display name from the case view.
        /// </summary>
        private string GetColumnDisplayName(CalculatorBlock calculatorBlock)
        {
            try
            {
                SuperCaseView caseView = calculatorBlock.OutputCaseView;
                // Starts from the calculator's raw column name, or null when the calculator is not
                // a CalculatorHistogram.
                string result = (calculatorBlock.Calculator as CalculatorHistogram)?.ColumnName;

                CalculatorOutputHistogram histogram = calculatorBlock.OutputData as CalculatorOutputHistogram;

                // A label is returned only for a successful histogram result. A failed result
                // reports its message, and a non-histogram output falls through to an empty
                // string.
                if (histogram != null && histogram.Result.IsOk)
                {
                    var durationType = histogram.XDurationType;

                    // The case table is checked before the event table of its log; if neither has
                    // the column, the raw name is kept.
                    if (caseView.CaseTable.HasColumn(result))
                    {
                        result = caseView.CaseTable.GetColumn(result)?.DisplayName;
                    }
                    else if (caseView.CaseTable.Log.EventTable.HasColumn(result))
                    {
                        result = caseView.CaseTable.Log.EventTable.GetColumn(result)?.DisplayName;
                    }

                    // For any duration type other than Unknown the enum member name is appended,
                    // giving "<display name> in <member name>".
                    if (durationType != TimeSpanDurationTypeEnum.Unknown)
                    {
                        result += $" in {durationType}";
                    }

                    return result;
                }
                else if (histogram != null)
                {
                    RaiseError(histogram.Result.GetFullMessage(), "Components/valdetor.CalculatorViews/Statistics/Histogram/CalculatorHistogramDisplay.razor.cs", "GetColumnDisplayName");
                }
            }
            catch (Exception e)
            {
                RaiseException(e, "Components/valdetor.CalculatorViews/Statistics/Histogram/CalculatorHistogramDisplay.razor.cs", "GetColumnDisplayName");
            }

            return string.Empty;
        }

        /// <summary>
        /// This method handles the data selection event for the histogram. It filters the data based on the selected 
        /// range and displays the filtered data in a dialog.
        /// </summary>
        private void OnDataSelected(Dictionary<string, object> categoryData)
        {
            // Export output is static, so selections are ignored there.
            if (IsExportMode)
            {
                return;
            }

            if (categoryData == null)
            {
                return;
            }

            try
            {
                FilteredData = null;
                // If either key is missing, FilteredData stays null and the event below is still
                // published with a null case view.
                if (categoryData.ContainsKey("FromValue") && categoryData.ContainsKey("ToValue"))
                {
                    if(categoryData["FromValue"] != null && categoryData["ToValue"] != null) 
                    {
                        // Values are converted with ToString and parsed as doubles under the
                        // current culture.
                        if(double.TryParse(categoryData["FromValue"].ToString(), out double fromValue) && double.TryParse(categoryData["ToValue"].ToString(), out double toValue)) 
                        {
                            // object.Equals on the boxed cell is true only when it holds a double
                            // equal to toValue. For example, a first-row FromValue of 5.0 and a
                            // selected ToValue of 5.0 gives true, which asks for cases matching
                            // the upper bound exactly.
                            var exactToValueOnly = Data.Rows[0]["FromValue"].Equals(toValue);
                            // Filters the parent block's output cases, not this block's, and
                            // passes the histogram's duration type so the range is read in the
                            // same unit as the axis.
                            FilteredData = Calculator.GetCasesSelectedByFromAndToValue(fromValue, toValue, ExistingBlock.ParentBlock.OutputCaseView, HistogramOutput.XDurationType, exactToValueOnly);
                        }
                        else
                        {
                            RaiseError("FromValue or ToValue isn't parsable.", "Components/valdetor.CalculatorViews/Statistics/Histogram/CalculatorHistogramDisplay.razor.cs", "OnDataSelected");
                        }
                    }
                    else
                    {
                        RaiseError("PeriodName is null.", "Components/valdetor.CalculatorViews/Statistics/Histogram/CalculatorHistogramDisplay.razor.cs", "OnDataSelected");
                    }
                }

                // The dialog itself is shown by whoever handles this event on the session bus.
                SessionBus.Publish(new ShowDataDialogEvent() { CaseView = FilteredData, InvestigationId = InvestigationId });
            }
            catch (Exception e)
            {
                RaiseException(e, "Components/valdetor.CalculatorViews/Statistics/Histogram/CalculatorHistogramDisplay.razor.cs", "OnDataSelected");
            }

        }

        /// <summary>
        /// This method returns the height of the chart container.
        /// </summary>
        private string GetHeight()
        {
            // Export and dashboard both fill the container; the standalone view uses a fixed share
            // of the viewport.
            if (IsExportMode)
            {
                return "100%";
            }

            if (IsDisplayingOnDashboard)
            {
                return "100%";
            }

            return "50vh";
        }

        /// <summary>
        /// This method renders the block description and the histogram chart.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Nothing is drawn until SetData has produced a bin table.
            if (Data == null)
            {
                return;
            }

            // The block description appears only in the normal standalone view.
            if (!IsDisplayingOnDashboard && !IsExportMode)
            {
                builder.OpenComponent<BlockDescription>(0);
                builder.AddComponentParameter(1, "Description", ExistingBlock.Description);
                builder.CloseComponent();
            }

            // Sequence numbers are fixed literals, so Blazor's diffing stays stable whether or not
            // the optional description above is emitted.
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "tw-flex-1");
            builder.AddAttribute(4, "id", $"block-display-{ExistingBlock.BlockId}");
            builder.AddAttribute(5, "style", $"height: {GetHeight()};");

            builder.OpenComponent<CalculatorHistogramChart>(6);
            builder.AddComponentParameter(7, "Options", HistogramOptions);
            builder.AddComponentParameter(8, "HistogramData", Data);
            // The bin table goes to "HistogramData" and the statistics table to "Data".
            builder.AddComponentParameter(9, "Data", Stats);
            builder.AddComponentParameter(10, "ChartColors", Colors);
            // Creating the callback with this component as receiver makes Blazor re-render this
            // component after OnDataSelected runs.
            builder.AddComponentParameter(11, "OnDataSelected", EventCallback.Factory.Create<Dictionary<string, object>>(this, OnDataSelected));
            // Keying on the options object means each SetData call, which creates a new options
            // instance, makes Blazor discard and recreate the chart instead of updating it in
            // place.
            builder.SetKey(HistogramOptions);
            builder.CloseComponent();

            builder.CloseElement();
        }
        #endregion
        #region ICalculatorDashboardPanel

        /// <summary>
        /// The histogram offers no alternative dashboard display types, and its current type and
        /// settings are empty strings.
        /// </summary>
        public List<string> GetDashboardPanelDisplayTypes()
        {
            return new List<string>();
        }

        public string GetCurrentDisplayType()
        {
            return string.Empty;
        }

        public string GetCurrentDisplaySettings()
        {
            return string.Empty;
        }

        #endregion
    }
}

/*
 * Shows a calculator block's output table as a bubble chart or a grid, keeping the chosen display
 * type and time format on the block and, on a dashboard, publishing them. OnInitialized sets
 * defaults and subscribes to the block's ExecutedEvent. SetData runs after the first render and
 * again on every execution: it picks a duration format from the calculator, applies any saved
 * settings, binds the axis columns by fixed names and rebuilds the column formatters. The
 * display-type and format handlers rebuild the settings, store them as JSON on the block and
 * rebuild the formatters. Bubble and link clicks find the clicked row's case data and publish a
 * dialog event.
 */
using Microsoft.AspNetCore.Components;
using valdetor.BlockViews;
using valdetor.Engine.Blocks;
using valdetor.Engine.SuperMath;
using valdetor.Shared.Events;
using valdetor.Super.Components.Grid.SuperDataTable;
using valdetor.Types.Formatters;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using valdetor.SuperCharts;
using valdetor.Super.Components.Error;

namespace valdetor.CalculatorViews.Performance.ResourcePerformanceVsConformance
{
    public partial class CalculatorResourcePerformanceVsConformanceDisplay : ValdetorViewBase, ICalculatorDashboardPanel, IDisposable
    {
        /// <summary>
        /// Sets defaults before the first render so the markup has non-null settings and an empty
        /// formatter list. The block's executions are then tied to SetData; Dispose removes that
        /// link.
        /// </summary>
        protected override void OnInitialized()
        {
            MinColor = "#FFBE63";
            MaxColor = "#E71D36";
            DisplaySettings = new CalculatorResourcePerformanceVsConformanceDisplaySettings();
            ColumnFormatters = new List<SuperDataTableColumnFormatter>();
            IsExportEnabled = true;
            if (ExistingBlock != null)
            {
                ExistingBlock.ExecutedEvent += OnBlockExecuted;
            }
        }

        /// <summary>
        /// A named method rather than a lambda, so Dispose can remove the same delegate. Each
        /// execution of the block reruns the whole SetData pipeline.
        /// </summary>
        private void OnBlockExecuted(BaseBlock block) => SetData();

        /// <summary>
        /// Unsubscribing stops the block from calling SetData on this component after it has left
        /// the page.
        /// </summary>
        public void Dispose()
        {
            if (ExistingBlock != null)
                ExistingBlock.ExecutedEvent -= OnBlockExecuted;
        }

        /// <summary>
        /// Loading waits for the first render. Ready becomes true only after that first load, so
        /// settings saved before then are written to the block but not published.
        /// </summary>
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (firstRender)
            {
                try
                {
                    this.SetData();
                    SetFormatters();
                    Ready = true;
                    // The short delay yields once before the re-render is requested, so the markup
                    // picks up the loaded data and the Ready state.
                    await Task.Delay(1);
                    await InvokeAsync(StateHasChanged);
                }
                catch (Exception exception)
                {
                    RaiseException(exception);
                }
            }
        }

        /// <summary>
        /// Reset is raised first so the view drops its old content. It is cleared only when
        /// ExistingBlock is set and no exception occurs; otherwise it stays true.
        /// </summary>
        private void SetData()
        {
            try
            {
                Reset = true;
                // This render request is not awaited, so the rest of the method runs straight on.
                InvokeAsync(StateHasChanged);
                CalculatorBlock currentBlock = ExistingBlock as CalculatorBlock;
                // D_HHMM is the fallback when the block is not a CalculatorBlock or has no
                // calculator. Otherwise the aggregate duration type picks the format: for example,
                // Minute gives HHHMM and Week gives W_D.
                SelectedTimeSpanFormat = DisplayFormat.D_HHMM;
                if (currentBlock != null)
                {
                    Calculator = currentBlock.Calculator;
                    if (Calculator != null)
                    {
                        SelectedTimeSpanFormat = Calculator.TimespanAggregateDurationType switch
                        {
                            TimeSpanDurationTypeEnum.Millisecond => DisplayFormat.MilliSeconds,
                            TimeSpanDurationTypeEnum.Second => DisplayFormat.HHHMMSS,
                            TimeSpanDurationTypeEnum.Minute => DisplayFormat.HHHMM,
                            TimeSpanDurationTypeEnum.Hour => DisplayFormat.D_HHMM,
                            TimeSpanDurationTypeEnum.Day => DisplayFormat.W_D_HHMM,
                            TimeSpanDurationTypeEnum.Week => DisplayFormat.W_D,
                            TimeSpanDurationTypeEnum.Month => DisplayFormat.M_W_D_HHMM,
                            _ => DisplayFormat.D_HHMM
                        };
                    }
                }
                // On a dashboard the selector's JSON supplies the settings; elsewhere the block's
                // own stored JSON does. A saved Format then overrides the format just derived, so
                // this step has to come after the switch above.
                if (IsDisplayingOnDashboard)
                {
                    SetDisplaySettings(FullCalculatorSelector.JsonText);
                }
                else
                {
                    SetDisplaySettings(ExistingBlock?.DisplaySettings);
                }
                if (ExistingBlock != null)
                {
                    // The grid and its formatters are bound only when the output reports a single
                    // table. The two checks below report a missing output and a missing table as
                    // separate errors.
                    if (currentBlock.OutputData != null && currentBlock.OutputData.HasSingleTable())
                    {
                        SetCurrentGrid(currentBlock);
                        SetFormatters();
                    }
                    if (currentBlock.OutputData == null)
                    {
                        base.RaiseError("OutputData cannot be null");
                    }
                    else if (!currentBlock.OutputData.HasSingleTable())
                    {
                        base.RaiseError($"{currentBlock.GetOperatorTypeName()} OutputData doesn't have a table");
                    }
                    Reset = false;
                }
            }
            catch (Exception ex)
            {
                base.RaiseException(ex);
            }
        }

        /// <summary>
        /// Non-empty JSON replaces the settings and sets CurrentDisplay from them. Only a saved
        /// Format that is not null replaces the derived format. Null or empty input falls back to
        /// "bubblechart" with the current format; that fallback is not written back to the block
        /// here.
        /// </summary>
        private void SetDisplaySettings(string jsonSettings)
        {
            if (!string.IsNullOrEmpty(jsonSettings))
            {
                DisplaySettings = System.Text.Json.JsonSerializer.Deserialize<CalculatorResourcePerformanceVsConformanceDisplaySettings>(jsonSettings);
                CurrentDisplay = DisplaySettings.DisplayType;
                if (DisplaySettings?.Format is DisplayFormat savedFormat)
                {
                    SelectedTimeSpanFormat = savedFormat;
                }
            }
            else
            {
                CurrentDisplay = "bubblechart";
                DisplaySettings = new CalculatorResourcePerformanceVsConformanceDisplaySettings() { DisplayType = CurrentDisplay, Format = this.SelectedTimeSpanFormat };
            }
        }

        /// <summary>
        /// The columns are looked up by fixed names. The DataColumnCollection string indexer
        /// returns null for a name it lacks, so a missing column leaves both its axis property and
        /// its name null.
        /// </summary>
        private void SetCurrentGrid(CalculatorBlock block)
        {
            CurrentGrid = block.OutputData.GetFirstTable();
            // setting the column data
            if (CurrentGrid != null)
            {
                XAxisColumn = CurrentGrid.Columns["Performance"];
                YAxisColumn = CurrentGrid.Columns["ConformancePercent"];
                ValueAxisColumn = CurrentGrid.Columns["CaseCount"];
                TitleAxisColumn = CurrentGrid.Columns["Resource"];
                XAxisColumnName = XAxisColumn?.ColumnName;
                YAxisColumnName = YAxisColumn?.ColumnName;
                ValueColumnName = ValueAxisColumn?.ColumnName;
                TitleColumnName = TitleAxisColumn?.ColumnName;
            }
        }

        /// <summary>
        /// Reset is set and a render is awaited before anything changes, so the old chart or grid
        /// is torn down first. The selected value is stringified, for example "grid", and combined
        /// with the current time format. The result is stored on the block, the formatters are
        /// rebuilt, and a second render brings the view back.
        /// </summary>
        public async Task HandleChangeDisplayType(ChangeEventArgs args)
        {
            try
            {
                Reset = true;
                await Task.Delay(1);
                await InvokeAsync(StateHasChanged);
                this.CurrentDisplay = $"{args.Value}";
                this.DisplaySettings = new CalculatorResourcePerformanceVsConformanceDisplaySettings()
                {
                    DisplayType = this.CurrentDisplay,
                    Format = SelectedTimeSpanFormat
                };
                UpdateBlockDisplaySettings();
                SetFormatters();
                Reset = false;
                await Task.Delay(1);
                await InvokeAsync(StateHasChanged);
            }
            catch (Exception ex)
            {
                base.RaiseException(ex);
            }
        }

        /// <summary>
        /// Records the bubble chart's load failure for the markup to show. Nothing in this class
        /// clears the flag or the message.
        /// </summary>
        private async Task HandleLoadError(string message)
        {
            BubbleChartErrorMessage = message;
            BubbleChartError = true;
            await Task.Delay(1);
            await InvokeAsync(StateHasChanged);
        }

        /// <summary>
        /// Rebuilds the list from scratch each time. Every TimeSpan column gets the selected time
        /// format. Every column whose name contains "percent" in any case, such as
        /// "ConformancePercent", gets Percentage. With no grid, both queries are null and the list
        /// stays empty.
        /// </summary>
        private void SetFormatters()
        {
            ColumnFormatters = new List<SuperDataTableColumnFormatter>();
            var timespanColumns = CurrentGrid?.Columns?.OfType<DataColumn>().Where(x => x.DataType == typeof(TimeSpan)).Select(x => x.ColumnName);
            if (timespanColumns is not null)
            {
                foreach (var column in timespanColumns)
                {
                    ColumnFormatters.Add(new SuperDataTableColumnFormatter()
                    {
                        ColumnName = column ?? "",
                        Format = SelectedTimeSpanFormat
                    });
                }
            }
            var percentColumns = CurrentGrid?.Columns?.OfType<DataColumn>().Where(x => x.ColumnName.Contains("percent", StringComparison.OrdinalIgnoreCase)).Select(x => x.ColumnName);
            if (percentColumns is not null)
            {
                foreach (var column in percentColumns)
                {
                    ColumnFormatters.Add(new SuperDataTableColumnFormatter()
                    {
                        ColumnName = column ?? "",
                        Format = DisplayFormat.Percentage
                    });
                }
            }
        }

        private void HandleOnException(Exception ex)
        {
            base.RaiseException(ex);
        }

        /// <summary>
        /// Serializes the settings onto ExistingBlock.DisplaySettings. If the settings are null, it
        /// first rebuilds them from CurrentDisplay and the selected format. Publishing is skipped
        /// until Ready, so only changes made after the first load reach the dashboard.
        /// </summary>
        private void UpdateBlockDisplaySettings()
        {
            try
            {
                if (DisplaySettings != null)
                {
                    string newSettings = System.Text.Json.JsonSerializer.Serialize(DisplaySettings);
                    ExistingBlock.DisplaySettings = newSettings;
                    if (Ready)
                    {
                        PublishDisplaySettings();
                    }
                }
                else
                {
                    DisplaySettings = new CalculatorResourcePerformanceVsConformanceDisplaySettings() { DisplayType = CurrentDisplay, Format = SelectedTimeSpanFormat };
                    ExistingBlock.DisplaySettings = System.Text.Json.JsonSerializer.Serialize(DisplaySettings);
                    if (Ready)
                    {
                        PublishDisplaySettings();
                    }
                }
            }
            catch (Exception ex)
            {
                base.RaiseException(ex);
            }
        }

        /// <summary>
        /// Follows the same Reset and render sequence as HandleChangeDisplayType. The value must
        /// match a DisplayFormat name exactly; if it does not, Enum.Parse throws before any
        /// settings change and the exception goes to RaiseException.
        /// </summary>
        public async Task HandleChangeFormat(ChangeEventArgs args)
        {
            try
            {
                Reset = true;
                await Task.Delay(1);
                await InvokeAsync(StateHasChanged);
                SelectedTimeSpanFormat = Enum.Parse<DisplayFormat>($"{args.Value}");
                DisplaySettings = new CalculatorResourcePerformanceVsConformanceDisplaySettings() { DisplayType = CurrentDisplay, Format = SelectedTimeSpanFormat };
                UpdateBlockDisplaySettings();
                SetFormatters();
                Reset = false;
                await Task.Delay(1);
                await InvokeAsync(StateHasChanged);
            }
            catch (Exception ex)
            {
                base.RaiseException(ex);
            }
        }

        /// <summary>
        /// Maps each time display format to the matching duration format. Any other value gets the
        /// same day-hour-minute default that SetData uses.
        /// </summary>
        private DurationFormat GetDurationFormat()
        {
            return SelectedTimeSpanFormat switch
            {
                DisplayFormat.MilliSeconds => DurationFormat.XMillisecondYmillisecond,
                DisplayFormat.HHHMMSS => DurationFormat.XhourYminuteZsecond,
                DisplayFormat.HHHMM => DurationFormat.XhourYminute,
                DisplayFormat.D_HHMM => DurationFormat.XdayYhourZminute,
                DisplayFormat.W_D_HHMM => DurationFormat.XweekYdayZhour,
                DisplayFormat.W_D => DurationFormat.XweekYday,
                DisplayFormat.M_W_D_HHMM => DurationFormat.XmonthYweekZday,
                _ => DurationFormat.XdayYhourZminute
            };
        }

        /// <summary>
        /// The click data is keyed by column name. The Resource value picks the first row whose
        /// title cell equals it as a string. A dialog opens only when the table has a CaseView
        /// column. Its title reads "{resource} : {X caption} - {formatted X value}".
        /// </summary>
        void HandleClick(Dictionary<string, object> clickEvent)
        {
            if (clickEvent != null && TitleAxisColumn != null)
            {
                var targetColumn = clickEvent.GetValueOrDefault(TitleAxisColumn.ColumnName);
                if (targetColumn is not null)
                {
                    var targetRow = CurrentGrid.Rows.OfType<DataRow>().FirstOrDefault(x => x.Field<string>(TitleAxisColumn.ColumnName) == (string)targetColumn);
                    if (CurrentGrid.Columns.Contains("CaseView") && targetRow is not null)
                    {
                        var titleValue = targetRow[XAxisColumn.ColumnName];
                        var titleSubValue = string.Empty;
                        // Only a TimeSpan X value is formatted. Any other value leaves the suffix
                        // empty.
                        if (titleValue is TimeSpan titleSpan)
                        {
                            titleSubValue = GenerateTitleValue(titleSpan);
                        }
                        string dialogTitle = $"{targetColumn} : {XAxisColumn.Caption} - {titleSubValue}";
                        SelectedCaseView = targetRow.Field<Engine.Model.Super.SuperCaseView>("CaseView");
                        SessionBus.Publish(new ShowDataDialogEvent()
                        {
                            CaseView = this.SelectedCaseView,
                            InvestigationId = this.InvestigationId,
                            Title = dialogTitle,
                        });
                    }
                }
            }
        }

        /// <summary>
        /// Reuses the formatter registered for the X-axis column, so the title matches how the grid
        /// shows that value. The browser locale supplies the culture. Returns null when the X
        /// column has no formatter.
        /// </summary>
        private string GenerateTitleValue(TimeSpan titleValue)
        {
            var columnFormatter = ColumnFormatters.FirstOrDefault(x => x.ColumnName == XAxisColumn.ColumnName);
            if (columnFormatter is not null)
            {
                var format = columnFormatter.Format;
                DisplayFormatterOption options = new DisplayFormatterOption();
                options.Culture = new System.Globalization.CultureInfo(ComponentData.BrowserLocal);
                var formatter = (IDisplayFormatter<object>)DisplayFormatterFactory.CreateFormatter(format, options);
                return formatter?.Format(titleValue);
            }
            return null;
        }

        /// <summary>
        /// A CaseRow column takes precedence and shows the case row in place when one is present.
        /// Otherwise a CaseView column opens the data dialog, titled with the table name. With
        /// neither column, nothing happens.
        /// </summary>
        void HandleOnLinkClicked(GridSelectionResult selectionResult)
        {
            try
            {
                if (selectionResult.Row != null && selectionResult.Column != null)
                {
                    if (CurrentGrid.Columns.Contains("CaseRow"))
                    {
                        SelectedCaseRow = selectionResult.Row.Field<Engine.Model.Super.SuperCaseRow>("CaseRow");
                        ShowCaseRow = SelectedCaseRow != null;
                    }
                    else if (CurrentGrid.Columns.Contains("CaseView"))
                    {
                        SelectedCaseView = selectionResult.Row.Field<Engine.Model.Super.SuperCaseView>("CaseView");
                        SessionBus.Publish(new ShowDataDialogEvent()
                        {
                            CaseView = this.SelectedCaseView,
                            InvestigationId = this.InvestigationId,
                            Title = CurrentGrid.TableName,
                        });
                    }
                }
            }
            catch (Exception ex)
            {
                base.RaiseException(ex);
            }
        }

        // interface methods

        public List<string> GetDashboardPanelDisplayTypes()
        {
            // These strings are the same values CurrentDisplay and SetDisplaySettings use.
            return ["bubblechart", "grid"];
        }

        public string GetCurrentDisplayType()
        {
            // Returns an empty string when no display type has been stored.
            return DisplaySettings.DisplayType ?? "";
        }

        /// <summary>
        /// Produces the same JSON form that is stored on the block, or null when there are no
        /// settings.
        /// </summary>
        public string? GetCurrentDisplaySettings()
        {
            if (DisplaySettings != null)
            {
                return System.Text.Json.JsonSerializer.Serialize(DisplaySettings);
            }
            return null;
        }

        /// <summary>
        /// The chart is 650px tall when the calculator names a conformance column and 350px when it
        /// does not. On a dashboard the value is a max-height, so the chart may be shorter;
        /// elsewhere it is a fixed height.
        /// </summary>
        private string GetHeatMapHeight()
        {
            var heatMapHeight = "650px";
            if (string.IsNullOrEmpty(Calculator?.ConformanceColumnName))
            {
                heatMapHeight = "350px";
            }
            if (IsDisplayingOnDashboard)
            {
                return $"max-height: {heatMapHeight};";
            }
            return $"height: {heatMapHeight};";
        }

        /// <summary>
        /// Returns CSS class names rather than a style string. On a dashboard the grid fills its
        /// panel; elsewhere it has a fixed class height.
        /// </summary>
        private string GetGridHeight()
        {
            if (IsDisplayingOnDashboard)
            {
                return $"tw-h-full";
            }
            return $"tw-h-96";
        }

        // properties
        private DataTable? CurrentGrid { get; set; }
        /// <summary>
        /// Holds the current display type and time format. It is the object serialized onto the
        /// block and returned to the dashboard.
        /// </summary>
        private CalculatorResourcePerformanceVsConformanceDisplaySettings DisplaySettings { get; set; }
        private bool ShowCaseRow { get; set; }
        private Engine.Model.Super.SuperCaseRow? SelectedCaseRow { get; set; }
        private Engine.Model.Super.SuperCaseView? SelectedCaseView { get; set; }
        private bool IsExportEnabled { get; set; }
        public GridSortResult? SortOrder { get; private set; }
        public bool IsLoading { get; private set; }
        /// <summary>
        /// Stays false until the first-render load finishes. It gates PublishDisplaySettings.
        /// </summary>
        public bool Ready { get; private set; }
        /// <summary>
        /// True while data or settings are being swapped, between the render before a change and
        /// the render after it.
        /// </summary>
        public bool Reset { get; private set; }
        /// <summary>
        /// Used for every TimeSpan column formatter and, through those formatters, for the click
        /// dialog's title.
        /// </summary>
        public DisplayFormat SelectedTimeSpanFormat { get; private set; }
        public string CurrentDisplay { get; set; }
        public List<SuperDataTableColumnFormatter> ColumnFormatters { get; private set; }
        public string XAxisColumnName { get; private set; }
        public string YAxisColumnName { get; private set; }
        public string ValueColumnName { get; private set; }
        public string TitleColumnName { get; private set; }
        public bool BubbleChartError { get; private set; }
        public string? BubbleChartErrorMessage { get; private set; }
        public string MinColor { get; set; }
        public string MaxColor { get; set; }
        /// <summary>
        /// Bound by fixed column names in SetCurrentGrid. Each is null when its column is absent.
        /// </summary>
        public DataColumn? XAxisColumn { get; private set; }
        public DataColumn? YAxisColumn { get; private set; }
        public DataColumn? ValueAxisColumn { get; private set; }
        public DataColumn? TitleAxisColumn { get; private set; }
        /// <summary>
        /// Taken from the block in SetData. Its duration type sets the default time format, and its
        /// conformance column name sets the chart height.
        /// </summary>
        public Engine.FilterAndCalculator.Calculator.Performance.CalculatorResourcePerformanceVsConformance? Calculator { get; set; }
    }
}

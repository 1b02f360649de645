/*
 * Shows a what-if rework calculator block as a Blazor panel built in code. The panel has a chart
 * comparing rework before and after a chosen reduction, a slider for that reduction, header and
 * side statistics, and a footer for change time and salary. After the first render the component
 * reads the tenant currency, fixes the panel size, subscribes to the block's execution event and
 * runs a full calculation. That calculation fills the formatted stat strings and the chart table.
 * Slider moves and footer submits write values into the calculator, rerun only the "after" side
 * and push the new rows straight into the active chart reference. The same templates render a
 * dashboard view, a full view and a fullscreen dialog, which differ mainly in text sizes and in
 * which controls appear.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using valdetor.BlockViews;
using valdetor.Engine.FilterAndCalculator.Calculators.WhatIf;
using valdetor.SuperCharts;
using System.Data;
using System.Globalization;
using valdetor.Engine.Blocks;
using valdetor.Shared.Events;
using valdetor.Shared.Helpers;
using System.Text.Json;
using System.Text.Json.Serialization;
using valdetor.Super.Components.Dialog;
using valdetor.Super.Components.Status;
using valdetor.Studio.ApplicationThemeManager;
using valdetor.Studio.Helpers;
using valdetor.Shared.Components.Slider;

namespace valdetor.CalculatorViews.WhatIf.Rework
{
    /// <summary>
    /// Renders entirely through BuildRenderTree. Statistics are kept as preformatted strings, so
    /// the render methods only pass them through to child components.
    /// </summary>
    public class CalculatorWhatIfReworkDisplay : ValdetorViewBase, ICalculatorDashboardPanel, IDisposable
    {
		

        /// <summary>
        /// Panel grid size enforced by SetDisplaySettings; a stored size other than 6 by 5 is
        /// overwritten with these values.
        /// </summary>
        private const int DEFAULT_PANEL_SIZE_X = 6;
        private const int DEFAULT_PANEL_SIZE_Y = 5;

        public CalculatorWhatIfRework Calculator { get; set; }
        /// <summary>
        /// Taken from the block's stored output in OnInitialized; the calculations below work on
        /// OutputData instead.
        /// </summary>
        public CalculatorReworkWhatIfOutput ReworkOutput { get; private set; }
        public string CalculatorType { get; private set; }        
        /// <summary>
        /// The Current* strings hold "before" statistics and are filled only by InitialCalculate.
        /// The After*, savings and man-hour strings are also refreshed by Recalculate on every
        /// slider change.
        /// </summary>
        public string CurrentAverageReworkCount { get; private set; }
        public string CurrentEstimatedReworkCost { get; private set; }
        public string CurrentAnnualEstimatedReworkCost { get; private set; }
        public string CurrentReworkPercent { get; private set; }
        public string CurrentTotalReworkCount { get; private set; }
        public string CurrentTotalReworkPerPO { get; private set; }
        public string CurrentTotalPOsWithReworkCount { get; private set; }
        public string AfterAverageReworkCount { get; private set; }
        public string AfterEstimatedReworkCost { get; private set; }
        public string AfterAnnualEstimatedReworkCost { get; private set; }
        public string AfterReworkPercent { get; private set; }
        public string TotalPurchaseOrderCount { get; private set; }
        public string Savings { get; private set; }
        public string SavingsPercent { get; private set; }
        public string AnnualSavings { get; private set; }
        public string AnnualManHoursSaved { get; private set; }
        /// <summary>
        /// Starts as "0" rather than null, so it is a valid string before the first calculation
        /// with a reduction above zero.
        /// </summary>
        public string ManHoursSaved { get; private set; } = "0";
        /// <summary>
        /// Reduction as a fraction from 0 to 1 with the slider's 0.01 step, so 0.25 means a quarter
        /// fewer reworks.
        /// </summary>
        public double ReductionPercent { get; private set; } = 0;
        public CalculatorReworkWhatIfOutput OutputData { get; private set; }
        /// <summary>
        /// Set by the reference callbacks passed to RenderCompareChart: ChartRef is the inline
        /// chart and DialogChartRef the fullscreen one, so a recalculation can push data to the
        /// chart the user is working with.
        /// </summary>
        public ValdetorTwoSeriesCompareChart ChartRef { get; private set; }
        public ValdetorTwoSeriesCompareChart DialogChartRef { get; private set; }

        /// <summary>
        /// Held in minutes and converted to and from the calculator's TimeSpan in SetData,
        /// UpdateChartData and FullRecalculate.
        /// </summary>
        public double AverageChangeTime { get; private set; }
        public double AverageSalary { get; private set; }

        /// <summary>
        /// Currency code passed to every currency format call; replaced by the tenant's
        /// BaseCurrency setting when one exists.
        /// </summary>
        private string Currency { get; set; } = "USD";
        /// <summary>
        /// While null, BuildRenderTree skips the main template. SetData clears it and
        /// InitialCalculate sets it to the output's first table.
        /// </summary>
        private DataTable ChartData { get; set; } = null;
        /// <summary>
        /// Column name, chart type and colour for each series handed to the chart; the names must
        /// match the output table's columns.
        /// </summary>
        private List<(string, ValdetorChartType, string)> ValueColumnSettings { get; set; } = new ();
        private ISliderRangeValueFormatter Formatter { get; set; } = null;

        /// <summary>
        /// ShowDialog and ShowChart are separate so the fullscreen chart can be removed one render
        /// before the dialog itself closes; see CloseFullscreen.
        /// </summary>
        public bool ShowDialog { get; private set; } = false;
        public bool ShowChart { get; private set; } = false;
        /// <summary>
        /// True only while the calculator's reduction is above zero; it gates the "after" header
        /// cards and the Take Action button.
        /// </summary>
        private bool DynamicComponentsVisible { get; set; }
        public bool IsLoading { get; private set; } = false;


        /// <summary>
        /// Only records the calculator type and stored output; the full setup waits until after the
        /// first render.
        /// </summary>
        protected override void OnInitialized()
        {
            try
            {
                if (ExistingBlock != null)
                {
                    CalculatorType = "CalculatorWhatIfRework";
                    // The as casts give null instead of throwing when the block is not a
                    // CalculatorBlock or its output is another type.
                    ReworkOutput = (ExistingBlock as CalculatorBlock)?.OutputData as CalculatorReworkWhatIfOutput;
                }
            }
            catch (Exception error)
            {
                RaiseException(error);
            }
        }

        /// <summary>
        /// On the first render this loads settings and data and subscribes to block executions. On
        /// later renders it only clears a pending loading flag.
        /// </summary>
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (firstRender)
            {
                // Awaited first so the currency is known before SetData formats any cost.
                await GetDefaultCurrencyAsync();
                SetDisplaySettings();
                // Subscribed once per component instance; Dispose removes the same handler.
                ExistingBlock.ExecutedEvent += OnBlockExecuted;
                SetData();
                IsLoading = false;

                // Yields once, then requests a render that reflects the new data and the cleared
                // loading flag.
                await Task.Delay(1);
                await InvokeAsync(StateHasChanged);
            }

            // Covers later renders. When SetData, run from a block execution, has set IsLoading,
            // the next render shows the spinner; this branch then clears the flag and renders
            // again.
            if (IsLoading)
            {
                IsLoading = false;
                await Task.Delay(1);
                await InvokeAsync(StateHasChanged);
            }
        }

        /// <summary>
        /// Raised when the block executes again; recomputes everything from the block's new state.
        /// </summary>
        private void OnBlockExecuted(BaseBlock block)
        {
            SetData();
        }

        /// <summary>
        /// Copies the calculator's inputs into the component's fields, then runs the full
        /// calculation. Failures go to RaiseException instead of propagating.
        /// </summary>
        private void SetData()
        {
            try
            {
                IsLoading = true;
                // Cleared so that the main template stays hidden if the calculation below fails
                // before a new table is assigned.
                ChartData = null;

                Calculator = (ExistingBlock as CalculatorBlock).Calculator;
                Formatter = new DefaultPercentSliderRangeValueFormatter();
                // Converts the TimeSpan to minutes, e.g. 1.5 hours becomes 90.
                AverageChangeTime = Calculator.AverageChangeTime.TotalMinutes;
                AverageSalary = Calculator.AverageSalary;
                ReductionPercent = Calculator.ReductionPercent;
                DynamicComponentsVisible = Calculator.ReductionPercent > 0.0;
                
                InitialCalculate();
            }
            catch (Exception error)
            {
                RaiseException(error);
            }
        }

        /// <summary>
        /// Runs the full calculation from the block's case view and formats every "before"
        /// statistic. When a reduction is set it also runs the "after" step and its statistics, and
        /// finally resets the chart series settings.
        /// </summary>
        private void InitialCalculate()
        {
            try
            {
                ArgumentNullException.ThrowIfNull(ExistingBlock);
                ArgumentNullException.ThrowIfNull(ExistingBlock.OutputCaseView);
                ArgumentNullException.ThrowIfNull(Calculator);

                // Culture from the tenant's culture code; it is used here only for currency
                // strings.
                var tenantCulture = CultureInfo.GetCultureInfo(GetFormatHelper.GetTenantCultureCode(TenantId ?? Guid.Empty));

                // Replaces OutputData; Recalculate later updates this same object through
                // CalculateAfter.
                OutputData = Calculator.Calculate(ExistingBlock.OutputCaseView);

                ChartData = OutputData.GetFirstTable();
                UpdateDataTableCaption(ChartData);

                var beforeStats = OutputData.BeforeStats;
                CurrentAverageReworkCount = GetFormatHelper.GetFormattedValue(beforeStats.AverageReworkCount, "F");
                CurrentEstimatedReworkCost = GetFormatHelper.GetFormattedCurrency(Currency, beforeStats.EstimatedReworkCost, tenantCulture);
                // Annual figures are the monthly estimate times 12, e.g. 1,500 a month gives
                // 18,000 a year.
                CurrentAnnualEstimatedReworkCost = GetFormatHelper.GetFormattedCurrency(Currency, beforeStats.EstimatedReworkCost * 12, tenantCulture);
                CurrentReworkPercent = GetFormatHelper.GetFormattedPercentage(beforeStats.ReworkPercent, false, 2, false);
                CurrentTotalReworkPerPO = GetFormatHelper.GetFormattedValue(beforeStats.ReworksPerPO, "F");
                // Plain counts use ToString without the tenant culture.
                CurrentTotalPOsWithReworkCount = beforeStats.POsWithReworkCount.ToString();
                CurrentTotalReworkCount = beforeStats.TotalReworkCount.ToString();
                TotalPurchaseOrderCount = beforeStats.TotalPurchaseOrderCount.ToString();
                // Set before the branch as well as inside it, so the savings strings are filled
                // even when no reduction is chosen.
                Savings = GetFormatHelper.GetFormattedCurrency(Currency, OutputData.Savings, tenantCulture);
                SavingsPercent = GetFormatHelper.GetFormattedPercentage(OutputData.SavingsPercent, false, 2, false);

                // With a zero reduction the After* and annual savings strings keep their earlier
                // values. DynamicComponentsVisible is false in that case, so the header does not
                // show them.
                if (Calculator.ReductionPercent > 0.0)
                {
                    // Fills AfterStats and the "after" columns of OutputData in place.
                    Calculator.CalculateAfter(OutputData);
                    
                    UpdateDataTableCaption(OutputData.GetFirstTable());

                    var afterStats = OutputData.AfterStats;
                    AfterAverageReworkCount = GetFormatHelper.GetFormattedValue(afterStats.AverageReworkCount, "F");
                    AfterEstimatedReworkCost = GetFormatHelper.GetFormattedCurrency(Currency, afterStats.EstimatedReworkCost, tenantCulture);
                    AfterAnnualEstimatedReworkCost = GetFormatHelper.GetFormattedCurrency(Currency, afterStats.EstimatedReworkCost * 12, tenantCulture);
                    AfterReworkPercent = GetFormatHelper.GetFormattedPercentage(afterStats.ReworkPercent, false, 2, false);
                    Savings = GetFormatHelper.GetFormattedCurrency(Currency, OutputData.Savings, tenantCulture);
                    SavingsPercent = GetFormatHelper.GetFormattedPercentage(OutputData.SavingsPercent, false, 2, false);
                    AnnualSavings = GetFormatHelper.GetFormattedCurrency(Currency, OutputData.Savings * 12, tenantCulture);
                    // Monthly hours saved = average monthly rework count × reduction fraction ×
                    // minutes per change ÷ 60, e.g. 40 × 0.25 × 30 ÷ 60 = 5 hours. The count is
                    // read back from its formatted string, so it enters the formula as displayed.
                    ManHoursSaved = GetFormatHelper.GetFormattedValue(double.Parse(CurrentAverageReworkCount) * ReductionPercent * AverageChangeTime / 60, "F");
                    // Annual hours come from the formatted monthly value times 12, e.g. 5 becomes
                    // 60.
                    AnnualManHoursSaved = GetFormatHelper.GetFormattedValue(double.Parse(ManHoursSaved) * 12, "F");
                }

                
                // Counts draw as lines and averages as areas. Only AverageCountBefore takes the
                // secondary theme colour; the other three series use primary.
                ValueColumnSettings = new() 
                {
                    ("ReworkCountBefore", ValdetorChartType.Line, ApplicationTheme.GetHexColorFromName("primary")),
                    ("ReworkCountAfter", ValdetorChartType.Line, ApplicationTheme.GetHexColorFromName("primary")),
                    ("AverageCountBefore", ValdetorChartType.Area, ApplicationTheme.GetHexColorFromName("secondary")),
                    ("AverageCountAfter", ValdetorChartType.Area, ApplicationTheme.GetHexColorFromName("primary"))
                };

            }
            catch (Exception error)
            {
                RaiseException(error);
            }
        }

        /// <summary>
        /// Forces the panel to the default 6 by 5 size. If the stored JSON already holds that size
        /// nothing happens; otherwise the defaults are serialized, stored on the block and
        /// published.
        /// </summary>
        private void SetDisplaySettings()
        {
            try
            {
                var expectedSettings = new PanelSettings
                {
                    PanelSizeX = DEFAULT_PANEL_SIZE_X,
                    PanelSizeY = DEFAULT_PANEL_SIZE_Y
                };

                if (!string.IsNullOrEmpty(ExistingBlock.DisplaySettings))
                {
                    // Invalid JSON throws here and is passed to RaiseException, leaving the stored
                    // settings as they were.
                    var existingSettings = JsonSerializer.Deserialize<PanelSettings>(ExistingBlock.DisplaySettings);
                    if (existingSettings != null
                        && expectedSettings.PanelSizeX == existingSettings.PanelSizeX
                        && expectedSettings.PanelSizeY == existingSettings.PanelSizeY)
                    {
                        return;
                    }
                }

                var serializedDisplaySettings = JsonSerializer.Serialize(expectedSettings);
                if (!string.IsNullOrEmpty(serializedDisplaySettings))
                {
                    ExistingBlock.DisplaySettings = serializedDisplaySettings;
                    // Published only when the stored settings change, so a panel that already has
                    // the right size sends nothing.
                    PublishDisplaySettings();
                }
            }
            catch (Exception error)
            {
                RaiseException(error);
            }
        }

        /// <summary>
        /// Slider handler for the inline chart.
        /// </summary>
        private async Task UpdateChart(double args)
        {
            await UpdateChartData(args, ChartRef);
        }

        /// <summary>
        /// Slider handler for the fullscreen dialog's chart.
        /// </summary>
        private async Task UpdateDialogChart(double args)
        {
            await UpdateChartData(args, DialogChartRef);
        }

        /// <summary>
        /// Writes the slider value, together with the locally held change time and salary, into the
        /// calculator before the "after" recalculation. Pending footer edits therefore also take
        /// effect when the slider moves.
        /// </summary>
        private async Task UpdateChartData(double args, ValdetorTwoSeriesCompareChart chart)
        {
            ArgumentNullException.ThrowIfNull(Calculator);

            ReductionPercent = args;
            Calculator.ReductionPercent = ReductionPercent;
            Calculator.AverageChangeTime = TimeSpan.FromMinutes(AverageChangeTime);
            Calculator.AverageSalary = AverageSalary;
            await Recalculate(chart);
        }

        /// <summary>
        /// Reruns only the "after" side on the existing OutputData, pushes the table to the given
        /// chart and reformats the after, savings and man-hour strings. The "before" strings and
        /// ChartData are left as they were.
        /// </summary>
        private async Task Recalculate(ValdetorTwoSeriesCompareChart chart)
        {
            try
            {
                ArgumentNullException.ThrowIfNull(Calculator);
                // Requires InitialCalculate to have produced OutputData first; otherwise this
                // throws into the catch.
                ArgumentNullException.ThrowIfNull(OutputData);
                ArgumentNullException.ThrowIfNull(chart);

                var tenantCultureCode = GetFormatHelper.GetTenantCultureCode(TenantId ?? Guid.Empty);                
                var tenantCulture = CultureInfo.GetCultureInfo(tenantCultureCode);

                Calculator.CalculateAfter(OutputData);
                var dataTable = OutputData.GetFirstTable();
                UpdateDataTableCaption(dataTable);

                if (dataTable != null)
                {
                    // The chart is updated through its own reference rather than by re-rendering,
                    // because ChartData is not reassigned here.
                    await chart.AmXYChartRef.AmChartRef.UpdateRawData(dataTable);
                }

                // Recomputed so that moving the slider back to 0 hides the "after" cards and Take
                // Action.
                DynamicComponentsVisible = Calculator.ReductionPercent > 0.0;
                var afterStats = OutputData.AfterStats;
                AfterAverageReworkCount = GetFormatHelper.GetFormattedValue(afterStats.AverageReworkCount, "F");
                AfterEstimatedReworkCost = GetFormatHelper.GetFormattedCurrency(Currency, afterStats.EstimatedReworkCost, tenantCulture);
                AfterAnnualEstimatedReworkCost = GetFormatHelper.GetFormattedCurrency(Currency, afterStats.EstimatedReworkCost * 12, tenantCulture);
                AfterReworkPercent = GetFormatHelper.GetFormattedPercentage(afterStats.ReworkPercent, false, 2, false);
                Savings = GetFormatHelper.GetFormattedCurrency(Currency, OutputData.Savings, tenantCulture);
                SavingsPercent = GetFormatHelper.GetFormattedPercentage(OutputData.SavingsPercent, false, 2, false);
                AnnualSavings = GetFormatHelper.GetFormattedCurrency(Currency, OutputData.Savings * 12, tenantCulture);
                // Same formula as in InitialCalculate, so the man hours scale linearly with the
                // slider, e.g. raising it from 0.25 to 0.5 doubles them.
                ManHoursSaved = GetFormatHelper.GetFormattedValue(double.Parse(CurrentAverageReworkCount) * ReductionPercent * AverageChangeTime / 60, "F");
                AnnualManHoursSaved = GetFormatHelper.GetFormattedValue(double.Parse(ManHoursSaved) * 12, "F");
            }
            catch (Exception error)
            {
                RaiseException(error);
            }
        }

        /// <summary>
        /// Footer submit. It writes all inputs to the calculator and reruns the full calculation,
        /// which rereads the case view and the "before" statistics. It then runs the "after" step
        /// and updates the chart.
        /// </summary>
        private async Task FullRecalculate(ValdetorTwoSeriesCompareChart chart)
        {
            try
            {
                ArgumentNullException.ThrowIfNull(Calculator);

                Calculator.ReductionPercent = ReductionPercent;
                Calculator.AverageChangeTime = TimeSpan.FromMinutes(AverageChangeTime);
                Calculator.AverageSalary = AverageSalary;

                // InitialCalculate does not touch the chart reference, so Recalculate follows to
                // give the live chart the new table.
                InitialCalculate();
                await Recalculate(chart);
            }
            catch (Exception error)
            {
                RaiseException(error);
            }
        }

        /// <summary>
        /// Footer edits are only stored; the calculator receives them on the next submit or slider
        /// move.
        /// </summary>
        private void UpdateChangeTime(double args)
        {
            AverageChangeTime = args;
        }

        private void UpdateSalary(double args)
        {
            AverageSalary = args;
        }

        /// <summary>
        /// Both flags are set together, so the dialog and its chart appear in the same render.
        /// </summary>
        private void OpenFullscreen()
        {
            ShowDialog = true;
            ShowChart = true;
        }

        /// <summary>
        /// The await lets one render run with the dialog still open but its chart removed, before
        /// the dialog itself goes away. The inline chart is then refreshed with the current
        /// reduction, because the dialog's slider may have changed it.
        /// </summary>
        private async Task CloseFullscreen()
        {
            ShowChart = false;
            await Task.Delay(1);
            ShowDialog = false;
            await UpdateChart(Calculator.ReductionPercent);
        }

        /// <summary>
        /// Rewrites each column caption as spaced words for the chart legend and labels.
        /// </summary>
        private void UpdateDataTableCaption(DataTable dataTable)
        {
            foreach (DataColumn column in dataTable.Columns)
            {
                column.Caption = ToReadableString(column.ColumnName);
            }
        }

        /// <summary>
        /// Inserts a space before each upper-case letter and trims the leading space, e.g.
        /// "ReworkCountBefore" becomes "Rework Count Before" and "POCount" becomes "P O Count". A
        /// null text throws inside Select, is reported, and gives an empty string.
        /// </summary>
        private string ToReadableString(string text)
        {
            try
            {
                return string.Concat(text.Select(t => char.IsUpper(t) ? $" {t}" : t.ToString())).Trim();
            }
            catch (Exception error)
            {
                RaiseException(error);
            }

            return string.Empty;
        }

        /// <summary>
        /// Publishes a take-action event for the block's investigation; nothing is sent when the
        /// block or its investigation is null.
        /// </summary>
        private void TakeAction()
        {
            if (ExistingBlock != null && ExistingBlock.Investigation != null)
            {
                SessionBus.Publish(new CreateAnalysisTakeActionEvent()
                {
                    InvestigationId = ExistingBlock.Investigation.InvestigationId,
                });
            }
        }

        /// <summary>
        /// Closes the dialog first, so the inline chart is refreshed before the event is published.
        /// </summary>
        private async Task TakeActionFromExpanded()
        {
            await CloseFullscreen();
            TakeAction();
        }

        /// <summary>
        /// An empty or missing BaseCurrency setting falls back to USD. An exception keeps the
        /// current value, which starts as USD.
        /// </summary>
        private async Task GetDefaultCurrencyAsync()
        {
            try
            {
                var currencySetting = await TenantSettingsHelper.GetTenantSettingAsync(TenantId ?? Guid.Empty, "BaseCurrency");

                if (!string.IsNullOrEmpty(currencySetting?.SettingValue))
                {
                    Currency = currencySetting?.SettingValue;
                }
                else
                {
                    Currency = "USD";
                }
            }
            catch (Exception error)
            {
                RaiseException(error);
            }
        }

        /// <summary>
        /// Interface members: the panel offers no alternative display types or settings, so each
        /// returns an empty value.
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

        /// <summary>
        /// Hidden on the dashboard even when a reduction is set; the dialog uses
        /// DynamicComponentsVisible alone.
        /// </summary>
        private bool IsTakeActionVisible()
        {
            return DynamicComponentsVisible && !IsDisplayingOnDashboard;
        }

        /// <summary>
        /// These size helpers return smaller values when the panel is embedded in a dashboard and
        /// larger ones in the full view.
        /// </summary>
        private string GetChartHeight()
        {
            return IsDisplayingOnDashboard ? "100%" : "400px";
        }

        private string GetChartWidth()
        {
            // Fractions such as "2/3" are passed through to the template unchanged.
            return IsDisplayingOnDashboard ? "2/3" : "3/4";
        }

        private string GetHeaderTextSize()
        {
            return IsDisplayingOnDashboard ? "xl" : "2xl";
        }

        private string GetSubHeaderTextSize()
        {
            return IsDisplayingOnDashboard ? "xs" : "sm";
        }

        private string GetSideStatsTextSize()
        {
            return IsDisplayingOnDashboard ? "2xl" : "4xl";
        }

        private string GetSecondaryStatsTextSize()
        {
            return IsDisplayingOnDashboard ? "lg" : "xl";
        }

        private string GetSecondaryTitleSize()
        {
            return IsDisplayingOnDashboard ? "xs" : "sm";
        }
        private string GetSideStatsTitleSize()
        {
            return IsDisplayingOnDashboard ? "sm" : "base";
        }

        /// <summary>
        /// Removes the handler added on the first render, so later block executions no longer call
        /// into this component.
        /// </summary>
        public void Dispose()
        {
            if (ExistingBlock != null)
            {
                ExistingBlock.ExecutedEvent -= OnBlockExecuted;
            }
        }

        /// <summary>
        /// While loading, only a centred spinner is drawn. Otherwise the main template appears once
        /// ChartData is set, and the dialog is added after it when open. Sequence numbers are fixed
        /// literals so the renderer can match elements between renders.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            if (IsLoading)
            {
                builder.OpenElement(0, "div");
                builder.AddAttribute(1, "class", "tw-w-full tw-h-full tw-flex tw-justify-center tw-items-center");
                builder.OpenComponent<SuperLoadingComponent>(2);
                builder.CloseComponent();
                builder.CloseElement();
                return;
            }

            if (ChartData != null)
            {
                if (!IsDisplayingOnDashboard)
                {
                    // The block description appears only in the full view.
                    builder.OpenComponent<BlockDescription>(3);
                    builder.AddComponentParameter(4, "Description", ExistingBlock.Description);
                    builder.CloseComponent();
                }

                builder.OpenComponent<WhatIfTemplate>(5);
                builder.AddComponentParameter(6, "id", $"block-display-{ExistingBlock.BlockId}");
                builder.AddComponentParameter(7, "OnTakeActionClicked", EventCallback.Factory.Create(this, TakeAction));
                builder.AddComponentParameter(8, "TakeActionVisible", IsTakeActionVisible());
                builder.AddComponentParameter(9, "Height", "100%");
                builder.AddComponentParameter(10, "Width", "100%");
                builder.AddComponentParameter(11, "ChartWidth", GetChartWidth());
                // The menu with its fullscreen button, and the footer, are rendered only outside
                // the dashboard.
                builder.AddComponentParameter(12, "MenuTemplate", (RenderFragment)(menuBuilder =>
                {
                    if (!IsDisplayingOnDashboard)
                    {
                        menuBuilder.OpenComponent<WhatIfMenu>(0);
                        menuBuilder.AddComponentParameter(1, "OpenFullscreen", (Action)OpenFullscreen);
                        menuBuilder.CloseComponent();
                    }
                }));
                builder.AddComponentParameter(13, "HeaderTemplate", (RenderFragment)(headerBuilder =>
                    RenderHeaderStatsGroup(headerBuilder, GetHeaderTextSize(), GetSubHeaderTextSize())));
                // The reference capture keeps ChartRef pointing at the inline chart for slider and
                // submit updates.
                builder.AddComponentParameter(14, "ChartTemplate", (RenderFragment)(chartBuilder =>
                    RenderCompareChart(chartBuilder, GetChartHeight(), value => ChartRef = (ValdetorTwoSeriesCompareChart)value)));
                builder.AddComponentParameter(15, "SliderTemplate", (RenderFragment)(sliderBuilder =>
                    RenderReductionSlider(sliderBuilder, UpdateChart)));
                builder.AddComponentParameter(16, "SideStatsTemplate", (RenderFragment)(sideBuilder =>
                {
                    sideBuilder.OpenComponent<WhatIfSideStats>(0);
                    sideBuilder.AddComponentParameter(1, "SideStatsTitle", "Rework Statistics");
                    sideBuilder.AddComponentParameter(2, "PrimarySideStats", (RenderFragment)(primaryBuilder =>
                    {
                        RenderPrimarySideStats(primaryBuilder, 0, "Total Purchase Orders", TotalPurchaseOrderCount, "Created in 12 months", GetSideStatsTextSize(), GetSideStatsTitleSize(), null);
                        RenderPrimarySideStats(primaryBuilder, 1, "Average Count", CurrentAverageReworkCount, "Average Rework Count Each Month", GetSideStatsTextSize(), GetSideStatsTitleSize(), null);
                    }));
                    sideBuilder.AddComponentParameter(3, "SecondarySideStats", (RenderFragment)(secondaryBuilder =>
                    {
                        RenderSecondarySideStats(secondaryBuilder, 0, "Purchase Orders with Rework", CurrentTotalPOsWithReworkCount, GetSecondaryStatsTextSize(), GetSecondaryTitleSize());
                        RenderSecondarySideStats(secondaryBuilder, 1, "Average Rework (per PurchaseOrder)", CurrentTotalReworkPerPO, GetSecondaryStatsTextSize(), GetSecondaryTitleSize());
                        RenderSecondarySideStats(secondaryBuilder, 2, "Total Rework Changes", CurrentTotalReworkCount, GetSecondaryStatsTextSize(), GetSecondaryTitleSize());
                        RenderSecondarySideStats(secondaryBuilder, 3, "Rework Percent", CurrentReworkPercent, GetSecondaryStatsTextSize(), GetSecondaryTitleSize());
                    }));
                    sideBuilder.CloseComponent();
                }));
                builder.AddComponentParameter(17, "FooterTemplate", (RenderFragment)(footerBuilder =>
                {
                    if (!IsDisplayingOnDashboard)
                    {
                        // Submitting from the inline footer refreshes the inline chart through
                        // ChartRef.
                        RenderFooter(footerBuilder, () => FullRecalculate(ChartRef));
                    }
                }));
                builder.CloseComponent();
            }

            // The dialog is rendered in addition to the main panel, not in place of it.
            if (ShowDialog)
            {
                builder.OpenComponent<SuperDialog>(18);
                builder.AddComponentParameter(19, "Width", "100%");
                builder.AddComponentParameter(20, "Height", "100%");
                builder.AddComponentParameter(21, "IsDialogShown", true);
                builder.AddComponentParameter(22, "OnCloseDialog", EventCallback.Factory.Create(this, CloseFullscreen));
                builder.AddComponentParameter(23, "Body", (RenderFragment)RenderDialogBody);
                builder.CloseComponent();
            }
        }

        /// <summary>
        /// Uses the same templates as the main panel with fixed larger sizes. The chart and slider
        /// are drawn only while ShowChart is true, and this slider updates DialogChartRef.
        /// </summary>
        private void RenderDialogBody(RenderTreeBuilder builder)
        {
            builder.OpenComponent<WhatIfTemplate>(0);
            // Take Action from the dialog closes fullscreen first; see TakeActionFromExpanded.
            builder.AddComponentParameter(1, "OnTakeActionClicked", EventCallback.Factory.Create(this, TakeActionFromExpanded));
            builder.AddComponentParameter(2, "TakeActionVisible", DynamicComponentsVisible);
            builder.AddComponentParameter(3, "MenuTemplate", (RenderFragment)(menuBuilder =>
            {
                menuBuilder.OpenComponent<WhatIfMenu>(0);
                menuBuilder.AddComponentParameter(1, "CloseFullscreen", EventCallback.Factory.Create(this, CloseFullscreen));
                menuBuilder.CloseComponent();
            }));
            builder.AddComponentParameter(4, "HeaderTemplate", (RenderFragment)(headerBuilder =>
                RenderHeaderStatsGroup(headerBuilder, null, null)));
            builder.AddComponentParameter(5, "ChartTemplate", (RenderFragment)(chartBuilder =>
            {
                if (ShowChart)
                {
                    RenderCompareChart(chartBuilder, "50vh", value => DialogChartRef = (ValdetorTwoSeriesCompareChart)value);
                }
            }));
            builder.AddComponentParameter(6, "SliderTemplate", (RenderFragment)(sliderBuilder =>
            {
                if (ShowChart)
                {
                    RenderReductionSlider(sliderBuilder, UpdateDialogChart);
                }
            }));
            builder.AddComponentParameter(7, "SideStatsTemplate", (RenderFragment)(sideBuilder =>
            {
                sideBuilder.OpenComponent<WhatIfSideStats>(0);
                sideBuilder.AddComponentParameter(1, "SideStatsTitle", "Rework Statistics");
                sideBuilder.AddComponentParameter(2, "TitleSize", "xl");
                sideBuilder.AddComponentParameter(3, "PrimarySideStats", (RenderFragment)(primaryBuilder =>
                {
                    RenderPrimarySideStats(primaryBuilder, 0, "Total Purchase Orders", TotalPurchaseOrderCount, "Created in 12 months", null, "xl", "sm");
                    // The sub text embeds the total order count string, e.g. "Out of 120 Purchase
                    // Orders".
                    RenderPrimarySideStats(primaryBuilder, 1, "Average Rework Count of P.Os", CurrentAverageReworkCount, "Out of " + TotalPurchaseOrderCount + " Purchase Orders", null, "xl", "sm");
                }));
                sideBuilder.AddComponentParameter(4, "SecondarySideStats", (RenderFragment)(secondaryBuilder =>
                {
                    RenderSecondarySideStats(secondaryBuilder, 0, "Purchase Orders with Rework", CurrentTotalPOsWithReworkCount, "2xl", "base");
                    RenderSecondarySideStats(secondaryBuilder, 1, "Average Rework (per P.O)", CurrentTotalReworkPerPO, "2xl", "base");
                    RenderSecondarySideStats(secondaryBuilder, 2, "Total Rework Changes", CurrentTotalReworkCount, "2xl", "base");
                    RenderSecondarySideStats(secondaryBuilder, 3, "Rework Percent", CurrentReworkPercent, "2xl", "base");
                }));
                sideBuilder.CloseComponent();
            }));
            builder.AddComponentParameter(8, "FooterTemplate", (RenderFragment)(footerBuilder =>
                RenderFooter(footerBuilder, () => FullRecalculate(DialogChartRef))));
            builder.CloseComponent();
        }

        /// <summary>
        /// The "Now" card is always shown. The after, savings and man-hours cards appear only when
        /// a reduction is above zero.
        /// </summary>
        private void RenderHeaderStatsGroup(RenderTreeBuilder builder, string valueTextSize, string subHeaderTextSize)
        {
            RenderHeaderStats(builder, 0, "secondary", "interface", "20", "Now", "Estimated Annual Rework Cost",
                CurrentAnnualEstimatedReworkCost, CurrentEstimatedReworkCost + " Monthly ReWork Cost", valueTextSize, subHeaderTextSize);

            if (DynamicComponentsVisible)
            {
                RenderHeaderStats(builder, 1, "primary", "primary", "5", "After", "Estimated Annual Rework Cost",
                    AfterAnnualEstimatedReworkCost, AfterEstimatedReworkCost + " Monthly ReWork Cost", valueTextSize, subHeaderTextSize);
                RenderHeaderStats(builder, 2, "success", "success", "10", "Potential", "Annual Savings",
                    AnnualSavings, Savings + " Monthly Savings", valueTextSize, subHeaderTextSize);
                RenderHeaderStats(builder, 3, "success", "success", "10", "Potential", "Annual Man Hours Saved",
                    AnnualManHoursSaved + " Hours", ManHoursSaved + " Monthly Man Hours Saved", valueTextSize, subHeaderTextSize);
            }
        }

        /// <summary>
        /// Wrapped in a region so each card's inner sequence numbers restart at 0 without clashing
        /// with its siblings. The optional sizes are left out when null.
        /// </summary>
        private static void RenderHeaderStats(RenderTreeBuilder builder, int sequence, string textColor, string backgroundColor, string bgOpacity,
            string header, string subHeader, string value, string subValue, string valueTextSize, string subHeaderTextSize)
        {
            builder.OpenRegion(sequence);
            builder.OpenComponent<WhatIfHeaderStats>(0);
            builder.AddComponentParameter(1, "TextColor", textColor);
            builder.AddComponentParameter(2, "BackgroundColor", backgroundColor);
            builder.AddComponentParameter(3, "BgOpacity", bgOpacity);
            builder.AddComponentParameter(4, "Header", header);
            builder.AddComponentParameter(5, "SubHeader", subHeader);
            builder.AddComponentParameter(6, "Value", value);
            builder.AddComponentParameter(7, "SubValue", subValue);
            if (valueTextSize != null)
            {
                builder.AddComponentParameter(8, "ValueTextSize", valueTextSize);
            }
            if (subHeaderTextSize != null)
            {
                builder.AddComponentParameter(9, "SubHeaderTextSize", subHeaderTextSize);
            }
            builder.CloseComponent();
            builder.CloseRegion();
        }

        /// <summary>
        /// Region-wrapped like RenderHeaderStats; each size parameter is added only when it is not
        /// null.
        /// </summary>
        private static void RenderPrimarySideStats(RenderTreeBuilder builder, int sequence, string title, string mainText, string subText,
            string mainTextSize, string titleSize, string subTextSize)
        {
            builder.OpenRegion(sequence);
            builder.OpenComponent<WhatIfPrimarySideStats>(0);
            builder.AddComponentParameter(1, "Title", title);
            builder.AddComponentParameter(2, "MainText", mainText);
            builder.AddComponentParameter(3, "SubText", subText);
            if (mainTextSize != null)
            {
                builder.AddComponentParameter(4, "MainTextSize", mainTextSize);
            }
            if (titleSize != null)
            {
                builder.AddComponentParameter(5, "TitleSize", titleSize);
            }
            if (subTextSize != null)
            {
                builder.AddComponentParameter(6, "SubTextSize", subTextSize);
            }
            builder.CloseComponent();
            builder.CloseRegion();
        }

        /// <summary>
        /// Unlike the other stat helpers, both sizes are always passed, even when null.
        /// </summary>
        private static void RenderSecondarySideStats(RenderTreeBuilder builder, int sequence, string title, string value, string valueSize, string titleSize)
        {
            builder.OpenRegion(sequence);
            builder.OpenComponent<WhatIfSecondarySideStats>(0);
            builder.AddComponentParameter(1, "Title", title);
            builder.AddComponentParameter(2, "Value", value);
            builder.AddComponentParameter(3, "ValueSize", valueSize);
            builder.AddComponentParameter(4, "TitleSize", titleSize);
            builder.CloseComponent();
            builder.CloseRegion();
        }

        /// <summary>
        /// Binds to ChartData with Month as the category column. The caller's callback records the
        /// created chart, so later updates can call it directly.
        /// </summary>
        private void RenderCompareChart(RenderTreeBuilder builder, string height, Action<object> captureReference)
        {
            builder.OpenComponent<ValdetorTwoSeriesCompareChart>(0);
            builder.AddComponentParameter(1, "Data", ChartData);
            builder.AddComponentParameter(2, "Height", height);
            builder.AddComponentParameter(3, "CategoryColumnName", "Month");
            builder.AddComponentParameter(4, "ValueColumnSettings", ValueColumnSettings);
            builder.AddComponentParameter(5, "ShowLegend", true);
            builder.AddComponentReferenceCapture(6, captureReference);
            builder.CloseComponent();
        }

        /// <summary>
        /// The slider runs from 0 to 1 in steps of 0.01 and starts at ReductionPercent. The handler
        /// passed in decides which chart is updated.
        /// </summary>
        private void RenderReductionSlider(RenderTreeBuilder builder, Func<double, Task> onValueChanged)
        {
            builder.OpenComponent<ValdetorSlider>(0);
            builder.AddComponentParameter(1, "Id", "reduce-work-order-by");
            builder.AddComponentParameter(2, "Title", "Reduce Rework By");
            builder.AddComponentParameter(3, "MinValue", 0.0);
            builder.AddComponentParameter(4, "MaxValue", 1.0);
            builder.AddComponentParameter(5, "Step", 0.01);
            builder.AddComponentParameter(6, "Value", ReductionPercent);
            builder.AddComponentParameter(7, "ValueChanged", EventCallback.Factory.Create<double>(this, onValueChanged));
            builder.AddComponentParameter(8, "Formatter", Formatter);
            builder.CloseComponent();
        }

        /// <summary>
        /// Footer edits flow back through UpdateChangeTime and UpdateSalary; OnSubmit runs the full
        /// recalculation against the chosen chart.
        /// </summary>
        private void RenderFooter(RenderTreeBuilder builder, Func<Task> onSubmit)
        {
            builder.OpenComponent<CalculatorWhatIfReworkDisplayFooter>(0);
            builder.AddComponentParameter(1, "OnSubmit", EventCallback.Factory.Create(this, onSubmit));
            builder.AddComponentParameter(2, "Currency", Currency);
            builder.AddComponentParameter(3, "AvgChangeTime", AverageChangeTime);
            builder.AddComponentParameter(4, "AvgChangeTimeChanged", EventCallback.Factory.Create<double>(this, UpdateChangeTime));
            builder.AddComponentParameter(5, "AvgSalary", AverageSalary);
            builder.AddComponentParameter(6, "AvgSalaryChanged", EventCallback.Factory.Create<double>(this, UpdateSalary));
            builder.CloseComponent();
        }
    }
}

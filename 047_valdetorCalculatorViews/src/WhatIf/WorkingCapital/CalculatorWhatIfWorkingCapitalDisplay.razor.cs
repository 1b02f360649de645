/*
 * Renders a what-if panel that runs a block's working-capital calculator and shows the before and
 * after figures, a two-series comparison chart and a slider that shifts the average days paid
 * late. On first render it loads the tenant's base currency, stores the panel size in the block's
 * display settings, and then computes the data on a background task. The block's ExecutedEvent
 * reruns that same computation. Each slider move goes through UpdateChartData, which writes the
 * slider value into Calculator.IncreaseLateDays, recalculates the after-values into the shared
 * Output, pushes the table to a chart, and refreshes the formatted strings and colors that the
 * render methods read. The fullscreen dialog builds a second chart and slider with their own
 * reference, and both sliders share the same calculator value.
 */
using valdetor.Engine.Blocks;
using valdetor.Engine.FilterAndCalculator.Calculators.WhatIf;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using valdetor.BlockViews;
using System.Data;
using valdetor.Studio.Helpers;
using valdetor.Studio.SettingService.Settings;
using valdetor.Shared.Helpers;
using valdetor.Shared.Components.Slider;
using valdetor.Super.Components.Dialog;
using valdetor.Super.Components.Status;
using System.Linq;
using valdetor.Engine.FilterAndCalculator.Calculators;
using System.Text.Json;
using valdetor.SuperCharts;
using System.Globalization;
using valdetor.Shared.Events;
using valdetor.Studio.ApplicationThemeManager;

namespace valdetor.CalculatorViews.WhatIf.WorkingCapital;
/// <summary>
/// Implements ICalculatorDashboardPanel with empty display types and settings, and IDisposable so
/// the block's ExecutedEvent handler is removed when the component goes away.
/// </summary>
public class CalculatorWhatIfWorkingCapitalDisplay : ValdetorViewBase,
    ICalculatorDashboardPanel, IDisposable
{
    #region Params
    /// <summary>
    /// Holds both the before and after statistics. CalculateAfter rewrites it in place, so SetData
    /// must have filled it before any slider update runs.
    /// </summary>
    private CalculatorWorkingCapitalWhatIfOutput Output { get; set; }
    // Default calculate data
    private DataTable Data { get; set; }
    /// <summary>
    /// Taken from the CalculatorBlock. Its IncreaseLateDays is the single stored slider value, read
    /// back by both the panel slider and the dialog slider.
    /// </summary>
    private CalculatorWhatIfWorkingCapital Calculator { get; set; }
    private int TotalPurchaseOrderCount { get; set; }
    #endregion

    #region Chart
    /// <summary>
    /// Captured each time the panel chart renders. It stays null while Data is null, and
    /// UpdateChartData then skips pushing data to it.
    /// </summary>
    private ValdetorTwoSeriesCompareChart ChartRef { get; set; }
    /// <summary>
    /// Captured only while the dialog chart is shown. OnOpenDialog and the dialog slider update it
    /// through UpdateDialogChart.
    /// </summary>
    private ValdetorTwoSeriesCompareChart DialogChartRef { get; set; }
    /// <summary>
    /// The two "After" columns get a null custom color because UpdateChartColors recolors their
    /// series by name after every change.
    /// </summary>
    private List<(string columnName, ValdetorChartType chartType, string customColor)> ValueColumnSettings { get; set; }
    #endregion

    #region Series/Slider
    // Slider/Step
    private ISliderRangeValueFormatter Formatter { get; set; }
    // Tick valuess
    private List<double> MajorTicks { get; set; }
    #endregion

    #region Data
    // Current 
    private string CurrentAverageLateDays { get; set; } = string.Empty;
    private string CurrentAverageWorkingCapital { get; set; } = string.Empty;

    // Adjusted
    private string AdjustedAverageLateDays { get; set; } = string.Empty;
    private string AdjustedAverageWorkingCapital { get; set; } = string.Empty;

    // Change
    private string WorkingCapitalChange { get; set; } = string.Empty;
    private string WorkingCapitalChangeInPercent { get; set; } = string.Empty;
    private string WorkingCapitalChangeTextCss { get; set; } = string.Empty;
    private string WorkingCapitalChangeBackgroundCss { get; set; } = string.Empty;
    /// <summary>
    /// Signed text for the shift. A positive value such as 15 gets a leading "+" before the
    /// formatted number and appears as "(+15 Days)" in the Adjusted header.
    /// </summary>
    private string IncreasedLateDays { get; set; } = string.Empty;

    // Currency
    private string Currency { get; set; } = "USD";

    /// <summary>
    /// ShowDialogChart controls only the chart and slider inside the dialog. ShowDialog controls
    /// whether the dialog itself is rendered.
    /// </summary>
    public bool ShowDialogChart { get; private set; } = false;
    public bool ShowDialog { get; private set; } = false;

    #endregion

    #region Color
    /// <summary>
    /// Each pair is applied as the first color to the "Working Capital After" line and the second
    /// color to the "Average After" area.
    /// </summary>
    private const string GREEN1 = "#6FCF97";
    private string GREEN2 = ApplicationTheme.GetHexColorFromName("success");
    private const string RED1 = "#FF708B";
    private const string RED2 = "#BD3D3D";
    private const string NEUTRAL1 = "#a5abee";
    private const string NEUTRAL2 = "#4d42cf";
    /// <summary>
    /// Passed to the slider for its two sides. SetData swaps them for the AccountsReceivable
    /// process, so the positive side shows the danger color there.
    /// </summary>
    public string PositiveColor { get; private set; } = string.Empty;
    public string NegativeColor { get; private set; } = string.Empty;
    #endregion

    /// <summary>
    /// True only when the stored shift is nonzero. It gates the Adjusted and Impact header stats
    /// and the Take Action button.
    /// </summary>
    private bool DynamicComponentsVisible { get; set; }
    /// <summary>
    /// While true, BuildRenderTree renders nothing but the loading indicator.
    /// </summary>
    public bool IsLoading { get; private set; }

    /// <summary>
    /// Saved as PanelSizeX and PanelSizeY in the block's DisplaySettings by
    /// SetDefaultPanelSettings.
    /// </summary>
    private const int PANEL_WIDTH = 6;
    private const int PANEL_HEIGHT = 4;


    /// <summary>
    /// Subscribes only when a block exists. Dispose removes the same handler.
    /// </summary>
    protected override void OnInitialized()
    {
        if (ExistingBlock != null)
        {
            DynamicComponentsVisible = false;
            ExistingBlock.ExecutedEvent += Block_ExecutedEvent;
        }
    }

    /// <summary>
    /// Uses async void because it is an event handler. SetData catches its own exceptions, and
    /// InvokeAsync routes the re-render through the component's dispatcher whichever thread raised
    /// the event.
    /// </summary>
    async void Block_ExecutedEvent(BaseBlock block)
    {
        await SetData();
        IsLoading = false;
        await InvokeAsync(StateHasChanged);
    }

    public void Dispose()
    {
        if (ExistingBlock != null)
            ExistingBlock.ExecutedEvent -= Block_ExecutedEvent;
    }

    /// <summary>
    /// Runs only once. The currency is loaded before SetData so the currency strings use it. At
    /// this point Data is still null, so no chart exists yet; the chart is later built from the
    /// Data parameter when the re-render happens.
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (firstRender)
        {
            await GetDefaultCurrencyAsync();
            SetDefaultPanelSettings();

            // The calculation runs on a background task, and the 1 ms delay yields before the
            // re-render is requested.
            await Task.Run(async () =>
            {
                await SetData();
                IsLoading = false;
                await Task.Delay(1);
                await InvokeAsync(StateHasChanged);
            });
        }
    }

    /// <summary>
    /// Writes the fixed 6×4 size only when it differs from the saved one. A saved {6,4} returns
    /// early, while an empty value or a saved {12,4} is overwritten and published. Malformed JSON
    /// and other errors are handed to RaiseException.
    /// </summary>
    private void SetDefaultPanelSettings()
    {
        try
        {
            var currentPanelSettings = new PanelSettings()
            {
                PanelSizeX = PANEL_WIDTH,
                PanelSizeY = PANEL_HEIGHT
            };

            // Check if current panel settings is similar to saved panel size
            if (!string.IsNullOrEmpty(ExistingBlock.DisplaySettings))
            {
                var savedPanelSettings = JsonSerializer.Deserialize<PanelSettings>(ExistingBlock.DisplaySettings);
                if (savedPanelSettings is not null &&
                    currentPanelSettings.PanelSizeX == savedPanelSettings.PanelSizeX &&
                    currentPanelSettings.PanelSizeY == savedPanelSettings.PanelSizeY)
                {
                    return;
                }
            }

            // Otherwise, save the settings to the block
            var serializeValue = JsonSerializer.Serialize(currentPanelSettings);
            if (!string.IsNullOrEmpty(serializeValue))
            {
                ExistingBlock.DisplaySettings = serializeValue;
                PublishDisplaySettings();
            }
        }
        catch (Exception ex)
        {
            RaiseException(ex);
        }
    }

    /// <summary>
    /// Clears Data first, so if any step throws before the table is set, only the loading view or
    /// dialog is rendered once IsLoading is reset by the caller.
    /// </summary>
    private async Task SetData()
    {
        try
        {
            IsLoading = true;

            Data = null;

            if (ExistingBlock != null)
            {
                // For AccountsReceivable the slider's positive side takes the danger color and the
                // negative side the success color; every other process uses the reverse.
                if (ExistingBlock.OutputCaseView != null
                    && ExistingBlock.OutputCaseView.Log != null
                    && ExistingBlock.OutputCaseView.Log.ProcessName == "AccountsReceivable")
                {
                    PositiveColor = ApplicationTheme.GetHexColorFromName("danger");
                    NegativeColor = ApplicationTheme.GetHexColorFromName("success");
                }
                else
                {
                    PositiveColor = ApplicationTheme.GetHexColorFromName("success");
                    NegativeColor = ApplicationTheme.GetHexColorFromName("danger");
                }
            }

            // The block must be a CalculatorBlock. With any other block the as-cast yields null,
            // the next access throws, and the error is reported through RaiseException.
            Calculator = (ExistingBlock as CalculatorBlock).Calculator;

            Formatter = new DefaultDaysSliderRangeValueFormatter();
            // Slider ticks at -60, 0 and 60, with a days formatter for the labels.
            MajorTicks = new List<double>() { -60, 0, 60 };

            // With a zero shift both PaidLateIsBad branches produce "success", so the Impact
            // styling starts neutral-positive until the stored shift is applied below.
            UpdateWorkingCapitalCss(0);

            // Calculate builds the before statistics and the first table; the after-values are
            // produced later by CalculateAfter inside UpdateChart.
            Output = Calculator.Calculate(ExistingBlock.OutputCaseView);
            Data = Output.GetFirstTable();
            UpdateDataTableCaption(Data);

            // Before changes
            var before = Output.BeforeStats;
            // The cast truncates toward zero, so 12.8 days shows as 12.
            CurrentAverageLateDays = GetFormatHelper.GetFormattedValue((int)before.AverageLateDays);
            // Uses Guid.Empty when TenantId is null to look up the culture code.
            var culture = CultureInfo.GetCultureInfo(GetFormatHelper.GetTenantCultureCode(TenantId ?? Guid.Empty));
            CurrentAverageWorkingCapital = GetFormatHelper.GetFormattedCurrency(Currency, before.AverageWorkingCapital, culture);

            // Chart
            ValueColumnSettings = new List<(string columnName, ValdetorChartType chartType, string customColor)>()
            {
                ("WorkingCapitalBefore", ValdetorChartType.Line, ApplicationTheme.GetHexColorFromName("primary")),
                ("WorkingCapitalAfter", ValdetorChartType.Line, null),
                ("AverageBefore", ValdetorChartType.Area, ApplicationTheme.GetHexColorFromName("secondary")),
                ("AverageAfter", ValdetorChartType.Area, null),
            };

            // Reapplies the stored shift so a value chosen before a recalculation survives it, and
            // this also fills the after statistics.
            await UpdateChart(Calculator.IncreaseLateDays);
        }
        catch (Exception ex)
        {
            RaiseException(ex);
        }
    }

    /// <summary>
    /// Binds the panel slider to the panel chart. UpdateDialogChart does the same for the dialog
    /// chart.
    /// </summary>
    private async Task UpdateChart(double args)
    {
        await UpdateChartData(args, ChartRef);
    }

    private async Task UpdateDialogChart(double args)
    {
        await UpdateChartData(args, DialogChartRef);
    }

    /// <summary>
    /// Shared path for both sliders. It stores the shift, recalculates, pushes the table, rebuilds
    /// the after strings, then updates CSS and series colors. All errors go to RaiseException.
    /// </summary>
    private async Task UpdateChartData(double args, ValdetorTwoSeriesCompareChart chart)
    {
        try
        {
            var tenantId = GetFormatHelper.GetTenantCultureCode(TenantId ?? Guid.Empty);
            var culture = CultureInfo.GetCultureInfo(tenantId);

            // Convert.ToInt32 rounds to the nearest integer with ties to even, so 2.5 becomes 2
            // and 3.5 becomes 4. With a slider step of 1 the value is normally whole already.
            var increase = Convert.ToInt32(args);
            Calculator.IncreaseLateDays = increase;

            // Writes the after-values into the existing Output, so GetFirstTable below returns the
            // refreshed table.
            Calculator.CalculateAfter(
                ExistingBlock.OutputCaseView, Output);

            var table = Output.GetFirstTable();
            UpdateDataTableCaption(table);
            // When the chart hasn't been rendered yet, only the data push is skipped; the strings
            // and colors below are still updated.
            if (table != null && chart != null)
            {
                await chart.AmXYChartRef.AmChartRef.UpdateRawData(table);
            }

            DynamicComponentsVisible = Calculator.IncreaseLateDays != 0;

            var after = Output.AfterStats;

            // Add + sign 
            IncreasedLateDays = Calculator.IncreaseLateDays > 0
                ? "+" + GetFormatHelper.GetFormattedValue(Calculator.IncreaseLateDays)
                : GetFormatHelper.GetFormattedValue(Calculator.IncreaseLateDays);

            // Adjusted
            AdjustedAverageLateDays = GetFormatHelper.GetFormattedValue((int)after.AverageLateDays);
            AdjustedAverageWorkingCapital = GetFormatHelper.GetFormattedCurrency(Currency, after.AverageWorkingCapital, culture);
            // Only positive changes get a "+" prefix; zero and negative values are passed through
            // as formatted.
            WorkingCapitalChange = Output.WorkingCapitalChange > 0
                ? "+" + GetFormatHelper.GetFormattedCurrency(Currency, Output.WorkingCapitalChange, culture)
                : GetFormatHelper.GetFormattedCurrency(Currency, Output.WorkingCapitalChange, culture);
            // P0 is a percent format with no decimal places.
            WorkingCapitalChangeInPercent = GetFormatHelper.GetFormattedValue(Output.WorkingCapitalChangeInPercent, "P0");

            // Impact
            UpdateWorkingCapitalCss(Calculator.IncreaseLateDays);
            // A null chart makes UpdateChartColors return without requesting a re-render.
            await UpdateChartColors(Calculator.IncreaseLateDays, chart);
        }
        catch (Exception ex)
        {
            RaiseException(ex);
        }
    }

    /// <summary>
    /// Picks colors from the sign of the shift and PaidLateIsBad. For example, -10 with
    /// PaidLateIsBad gives greens, +10 gives reds, and 0 gives the neutral pair. Series are found
    /// by display name, so a renamed series leaves FirstOrDefault null and the Id access throws
    /// into UpdateChartData's catch.
    /// </summary>
    private async Task UpdateChartColors(int increase, ValdetorTwoSeriesCompareChart chart)
    {
        if (chart is not null)
        {
            var series = chart.AmXYChartRef.AmChartRef.Chart.Series.FirstOrDefault(x => x.Name == "Working Capital After");
            var avgSeries = chart.AmXYChartRef.AmChartRef.Chart.Series.FirstOrDefault(x => x.Name == "Average After");

            if (increase < 0)
            {
                if (Calculator.PaidLateIsBad)
                {
                    await chart.AmXYChartRef.AmChartRef.UpdateSeriesColor(series.Id, GREEN1);
                    await chart.AmXYChartRef.AmChartRef.UpdateSeriesColor(avgSeries.Id, GREEN2);
                }
                else
                {
                    await chart.AmXYChartRef.AmChartRef.UpdateSeriesColor(series.Id, RED1);
                    await chart.AmXYChartRef.AmChartRef.UpdateSeriesColor(avgSeries.Id, RED2);
                }
            }
            else if (increase > 0)
            {
                if (Calculator.PaidLateIsBad)
                {
                    await chart.AmXYChartRef.AmChartRef.UpdateSeriesColor(series.Id, RED1);
                    await chart.AmXYChartRef.AmChartRef.UpdateSeriesColor(avgSeries.Id, RED2);
                }
                else
                {
                    await chart.AmXYChartRef.AmChartRef.UpdateSeriesColor(series.Id, GREEN1);
                    await chart.AmXYChartRef.AmChartRef.UpdateSeriesColor(avgSeries.Id, GREEN2);
                }
            }
            else
            {
                await chart.AmXYChartRef.AmChartRef.UpdateSeriesColor(series.Id, NEUTRAL1);
                await chart.AmXYChartRef.AmChartRef.UpdateSeriesColor(avgSeries.Id, NEUTRAL2);
            }

            // Yields once after the color calls before requesting the re-render.
            await Task.Delay(1);

            await InvokeAsync(StateHasChanged);
        }
    }

    /// <summary>
    /// Red means the shift moves in the harmful direction: a positive shift when paying late is
    /// bad, or a negative shift otherwise. A zero shift is "success" in both cases.
    /// </summary>
    private void UpdateWorkingCapitalCss(int increase)
    {
        if (Calculator.PaidLateIsBad)
        {
            if (increase > 0)
            {
                WorkingCapitalChangeBackgroundCss = "red";
                WorkingCapitalChangeTextCss = "red";
            }
            else
            {
                WorkingCapitalChangeBackgroundCss = "success";
                WorkingCapitalChangeTextCss = "success";
            }
        }
        else
        {
            if (increase < 0)
            {
                WorkingCapitalChangeBackgroundCss = "red";
                WorkingCapitalChangeTextCss = "red";
            }
            else
            {
                WorkingCapitalChangeBackgroundCss = "success";
                WorkingCapitalChangeTextCss = "success";
            }
        }
    }

    private void OpenFullscreen()
    {
        ShowDialogChart = true;
        ShowDialog = true;
    }
    /// <summary>
    /// Clearing ShowDialogChart first and yielding before clearing ShowDialog gives the renderer a
    /// chance to remove the dialog chart and slider ahead of the dialog.
    /// </summary>
    private async Task CloseFullscreen()
    {
        ShowDialogChart = false;
        await Task.Delay(1);
        ShowDialog = false;

        // Revert back chart to original size
        await UpdateChart(Calculator.IncreaseLateDays);
    }

    /// <summary>
    /// Sets each column caption from its name. A null table throws, and the callers catch and
    /// report it.
    /// </summary>
    private void UpdateDataTableCaption(DataTable dataTable)
    {
        foreach (DataColumn column in dataTable.Columns)
        {
            column.Caption = ToReadableString(column.ColumnName);
        }
    }

    /// <summary>
    /// Puts a space before every capital letter and then trims. "WorkingCapitalBefore" becomes
    /// "Working Capital Before", and consecutive capitals split individually, so "ABC" becomes "A B
    /// C".
    /// </summary>
    private string ToReadableString(string text)
    {
        return string.Concat(text.Select(t => char.IsUpper(t) ? $" {t}" : t.ToString())).Trim();
    }

    /// <summary>
    /// Publishes the block's investigation id on the session bus; nothing is published without a
    /// block.
    /// </summary>
    private void TakeAction()
    {
        if (ExistingBlock != null)
        {
            SessionBus.Publish(new CreateAnalysisTakeActionEvent()
            {
                InvestigationId = ExistingBlock.Investigation.InvestigationId
            });
        }
    }

    /// <summary>
    /// Closes the dialog before publishing, so the take-action flow starts with the panel view
    /// restored.
    /// </summary>
    private async Task TakeActionFromExpanded()
    {
        await CloseFullscreen();
        TakeAction();
    }


    /// <summary>
    /// Keeps the "USD" default when the setting is missing or empty; lookup failures go to
    /// RaiseException.
    /// </summary>
    private async Task GetDefaultCurrencyAsync()
    {
        try
        {
            TenantSetting baseCurrency = await TenantSettingsHelper.GetTenantSettingAsync(TenantId ?? Guid.Empty, "BaseCurrency");
            if (baseCurrency is not null && !string.IsNullOrEmpty(baseCurrency.SettingValue))
                Currency = baseCurrency?.SettingValue;
        }
        catch (Exception ex)
        {
            RaiseException(ex);
        }
    }

    /// <summary>
    /// The dashboard fills its tile, while the full view uses half the viewport height. The two
    /// methods below scale text the same way.
    /// </summary>
    private string GetChartHeight()
    {
        return IsDisplayingOnDashboard
            ? "100%"
            : "50vh";
    }


    private string GetHeaderStatsValueTextSize()
    {
        return IsDisplayingOnDashboard
            ? "xl"
            : "2xl";
    }

    private string GetSideStatsMainTextSize()
    {
        return IsDisplayingOnDashboard
            ? "2xl"
            : "4xl";
    }


    /// <summary>
    /// Returns no alternate display types and, in the next two methods, no current type or
    /// settings.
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

    #region Rendering
    /// <summary>
    /// The loading state returns early. Otherwise the panel renders only once Data exists, and the
    /// dialog renders independently of Data. On the dashboard the description, menu and Take Action
    /// button are left out.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        if (IsLoading)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "tw-w-full tw-h-full tw-flex tw-justify-center tw-items-center");
            builder.OpenComponent<SuperLoadingComponent>(2);
            builder.AddComponentParameter(3, "Text", "Loading...");
            builder.CloseComponent();
            builder.CloseElement();
            return;
        }

        if (Data != null)
        {
            if (!IsDisplayingOnDashboard)
            {
                builder.OpenComponent<BlockDescription>(4);
                builder.AddComponentParameter(5, "Description", ExistingBlock.Description);
                builder.CloseComponent();
            }

            builder.OpenComponent<WhatIfTemplate>(6);
            builder.AddComponentParameter(7, "id", $"block-display-{ExistingBlock.BlockId}");
            builder.AddComponentParameter(8, "OnTakeActionClicked", EventCallback.Factory.Create(this, TakeAction));
            builder.AddComponentParameter(9, "TakeActionVisible", DynamicComponentsVisible && !IsDisplayingOnDashboard);
            builder.AddComponentParameter(10, "Height", "100%");
            builder.AddComponentParameter(11, "Width", "100%");
            // BuildPanelMenu renders nothing on the dashboard, so the fullscreen option exists
            // only in the full view.
            builder.AddAttribute(12, "MenuTemplate", (RenderFragment)BuildPanelMenu);
            builder.AddAttribute(13, "HeaderTemplate", (RenderFragment)(headerBuilder =>
                BuildHeaderStats(headerBuilder, "interface", GetHeaderStatsValueTextSize())));
            // Every render of the chart re-captures ChartRef through the reference callback.
            builder.AddAttribute(14, "ChartTemplate", (RenderFragment)(chartBuilder =>
                BuildChart(chartBuilder, GetChartHeight(), reference => ChartRef = reference)));
            builder.AddAttribute(15, "SliderTemplate", (RenderFragment)(sliderBuilder =>
                BuildSlider(sliderBuilder, "working-capital-slider", UpdateChart)));
            builder.AddAttribute(16, "SideStatsTemplate", (RenderFragment)(statsBuilder =>
                BuildSideStats(statsBuilder, GetSideStatsMainTextSize())));
            builder.CloseComponent();

            builder.AddMarkupContent(17, "<div class=\"tw-flex tw-pb-4 tw-border-b-2  tw-border-opacity-50\"></div>");
        }

        if (ShowDialog)
        {
            builder.OpenComponent<SuperDialog>(18);
            builder.AddComponentParameter(19, "Width", "100%");
            builder.AddComponentParameter(20, "Height", "100%");
            builder.AddComponentParameter(21, "IsDialogShown", ShowDialog);
            builder.AddComponentParameter(22, "OnCloseDialog", EventCallback.Factory.Create(this, CloseFullscreen));
            // Refreshes the dialog chart with the stored shift once the dialog opens and its chart
            // reference exists.
            builder.AddComponentParameter(23, "OnOpenDialog", EventCallback.Factory.Create(this,
                new Func<Task>(() => UpdateDialogChart(Calculator.IncreaseLateDays))));
            builder.AddAttribute(24, "Body", (RenderFragment)BuildDialogBody);
            builder.CloseComponent();
        }
    }

    private void BuildPanelMenu(RenderTreeBuilder builder)
    {
        if (!IsDisplayingOnDashboard)
        {
            builder.OpenComponent<WhatIfMenu>(0);
            builder.AddComponentParameter(1, "OpenFullscreen", new Action(OpenFullscreen));
            builder.CloseComponent();
        }
    }

    /// <summary>
    /// The dialog always shows Take Action when the shift is nonzero, even if the panel is on a
    /// dashboard. A null text size leaves the child components' defaults in place.
    /// </summary>
    private void BuildDialogBody(RenderTreeBuilder builder)
    {
        builder.OpenComponent<WhatIfTemplate>(0);
        builder.AddComponentParameter(1, "OnTakeActionClicked", EventCallback.Factory.Create(this, TakeActionFromExpanded));
        builder.AddComponentParameter(2, "TakeActionVisible", DynamicComponentsVisible);
        builder.AddAttribute(3, "MenuTemplate", (RenderFragment)(menuBuilder =>
        {
            menuBuilder.OpenComponent<WhatIfMenu>(0);
            menuBuilder.AddComponentParameter(1, "CloseFullscreen", EventCallback.Factory.Create(this, CloseFullscreen));
            menuBuilder.CloseComponent();
        }));
        // The Impact background follows the red or success CSS here, while the panel passes the
        // fixed "interface" value.
        builder.AddAttribute(4, "HeaderTemplate", (RenderFragment)(headerBuilder =>
            BuildHeaderStats(headerBuilder, WorkingCapitalChangeBackgroundCss, null)));
        builder.AddAttribute(5, "ChartTemplate", (RenderFragment)(chartBuilder =>
        {
            if (ShowDialogChart)
            {
                BuildChart(chartBuilder, "50vh", reference => DialogChartRef = reference);
            }
        }));
        builder.AddAttribute(6, "SliderTemplate", (RenderFragment)(sliderBuilder =>
        {
            if (ShowDialogChart)
            {
                BuildSlider(sliderBuilder, "working-capital-dialog-slider", UpdateDialogChart);
            }
        }));
        builder.AddAttribute(7, "SideStatsTemplate", (RenderFragment)(statsBuilder =>
            BuildSideStats(statsBuilder, null)));
        builder.CloseComponent();
    }

    /// <summary>
    /// The "Now" stat always renders. The Adjusted and Impact stats render only for a nonzero
    /// shift, and each uses its own fixed range of sequence numbers.
    /// </summary>
    private void BuildHeaderStats(RenderTreeBuilder builder, string impactBackgroundColor, string valueTextSize)
    {
        var basedOnText = "Based on " + CurrentAverageLateDays + " Days (Average Days Paid Late)";

        // Now
        builder.OpenComponent<WhatIfHeaderStats>(0);
        builder.AddComponentParameter(1, "Header", "Now");
        builder.AddComponentParameter(2, "SubHeader", "Working Capital");
        builder.AddComponentParameter(3, "Value", CurrentAverageWorkingCapital ?? "");
        builder.AddComponentParameter(4, "BackgroundColor", "interface");
        builder.AddComponentParameter(5, "BgOpacity", "20");
        builder.AddComponentParameter(6, "TextColor", "secondary");
        builder.AddComponentParameter(7, "SubValue", basedOnText);
        // ValueTextSize is left out when null so the component's own default applies.
        if (valueTextSize != null)
        {
            builder.AddComponentParameter(8, "ValueTextSize", valueTextSize);
        }
        builder.CloseComponent();

        if (!DynamicComponentsVisible)
        {
            return;
        }

        // Adjusted
        builder.OpenComponent<WhatIfHeaderStats>(9);
        builder.AddComponentParameter(10, "Header", "Adjusted");
        builder.AddComponentParameter(11, "SubHeader", "Average Days Paid Late");
        builder.AddComponentParameter(12, "Value", AdjustedAverageLateDays + " Days");
        builder.AddComponentParameter(13, "BackgroundColor", "primary");
        builder.AddComponentParameter(14, "BgOpacity", "5");
        builder.AddComponentParameter(15, "TextColor", "primary");
        builder.AddComponentParameter(16, "SubValue", basedOnText);
        builder.AddComponentParameter(17, "AdditionalValue", "(" + IncreasedLateDays + " Days)");
        if (valueTextSize != null)
        {
            builder.AddComponentParameter(18, "ValueTextSize", valueTextSize);
        }
        builder.CloseComponent();

        // Impact
        builder.OpenComponent<WhatIfHeaderStats>(19);
        builder.AddComponentParameter(20, "Header", "Impact");
        builder.AddComponentParameter(21, "SubHeader", "Working Capital");
        builder.AddComponentParameter(22, "Value", AdjustedAverageWorkingCapital ?? "");
        builder.AddComponentParameter(23, "SubValue", WorkingCapitalChange ?? "");
        builder.AddComponentParameter(24, "BackgroundColor", impactBackgroundColor);
        builder.AddComponentParameter(25, "BgOpacity", "20");
        builder.AddComponentParameter(26, "TextColor", WorkingCapitalChangeTextCss);
        if (valueTextSize != null)
        {
            builder.AddComponentParameter(27, "ValueTextSize", valueTextSize);
        }
        builder.CloseComponent();
    }

    /// <summary>
    /// Both charts share the same Data and column settings. captureReference decides whether the
    /// instance is stored in ChartRef or DialogChartRef.
    /// </summary>
    private void BuildChart(RenderTreeBuilder builder, string height, Action<ValdetorTwoSeriesCompareChart> captureReference)
    {
        builder.OpenComponent<ValdetorTwoSeriesCompareChart>(0);
        builder.AddComponentParameter(1, "Data", Data);
        builder.AddComponentParameter(2, "Height", height);
        builder.AddComponentParameter(3, "CategoryColumnName", "Month");
        builder.AddComponentParameter(4, "ValueColumnSettings", ValueColumnSettings);
        builder.AddComponentParameter(5, "ShowLegend", true);
        builder.AddComponentParameter(6, "ShowNegativeValues", true);
        builder.AddComponentReferenceCapture(7, reference => captureReference((ValdetorTwoSeriesCompareChart)reference));
        builder.CloseComponent();
    }

    /// <summary>
    /// The slider value is read from Calculator.IncreaseLateDays, so the panel and dialog sliders
    /// always start from the same shift.
    /// </summary>
    private void BuildSlider(RenderTreeBuilder builder, string sliderId, Func<double, Task> onValueChanged)
    {
        builder.OpenComponent<ValdetorSlider>(0);
        builder.AddComponentParameter(1, "Id", sliderId);
        builder.AddComponentParameter(2, "Title", "Average Days");
        builder.AddComponentParameter(3, "Step", 1d);
        builder.AddComponentParameter(4, "PositiveColor", PositiveColor);
        builder.AddComponentParameter(5, "NegativeColor", NegativeColor);
        builder.AddComponentParameter(6, "Value", (double)Calculator.IncreaseLateDays);
        builder.AddComponentParameter(7, "ValueChanged", EventCallback.Factory.Create<double>(this, onValueChanged));
        builder.AddComponentParameter(8, "Formatter", Formatter);
        builder.AddComponentParameter(9, "MajorTicks", (IEnumerable<double>)MajorTicks);
        builder.CloseComponent();
    }

    /// <summary>
    /// Shows the current average days paid late and the number of months the calculator bases it
    /// on.
    /// </summary>
    private void BuildSideStats(RenderTreeBuilder builder, string mainTextSize)
    {
        builder.OpenComponent<WhatIfSideStats>(0);
        builder.AddComponentParameter(1, "SideStatsTitle", "Working Capital Statistics");
        builder.AddAttribute(2, "PrimarySideStats", (RenderFragment)(primaryBuilder =>
        {
            primaryBuilder.OpenComponent<WhatIfPrimarySideStats>(0);
            primaryBuilder.AddComponentParameter(1, "Title", "Average Days Paid Late");
            primaryBuilder.AddComponentParameter(2, "MainText", CurrentAverageLateDays + " Days");
            primaryBuilder.AddComponentParameter(3, "SubText", $"based on the last {Calculator.NumberOfMonth} months");
            if (mainTextSize != null)
            {
                primaryBuilder.AddComponentParameter(4, "MainTextSize", mainTextSize);
            }
            primaryBuilder.CloseComponent();
        }));
        builder.CloseComponent();
    }
    #endregion
}

/*
 * Provides the editor for a performance categorization operator, which picks a time-span column,
 * an optional filter list and three duration thresholds (fast, normal, slow). On initialization it
 * loads the operator from the wrapper, lists the visible time-span columns and fills the
 * thresholds from the operator or from defaults computed over the filtered case view. After the
 * first render it computes a 64-bin histogram of the chosen column, with summary statistics. Each
 * input handler updates the shared Operator and then calls SaveOperator, which pushes the operator
 * and its serialized settings back to the wrapper. The three threshold numbers are shown in the
 * selected duration unit and converted to TimeSpan values on the operator.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using FluentValidation.Results;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using valdetor.BlockViews;
using valdetor.Engine.Enrichment.Operators.Performance;
using valdetor.Engine.FilterAndCalculator.Calculators.Statistics;
using valdetor.Engine.FilterAndCalculator.Filter;
using valdetor.Engine.Model.Super;
using valdetor.Engine.SuperMath;
using valdetor.Super.Components.Button;
using valdetor.Super.Components.Select;
using valdetor.SuperCharts;
using SuperFilterView = valdetor.BlockViews.CommonViews.Filter.SuperFilter;

namespace valdetor.DatasetOperatorViews.Performance.PerformanceFilterCategory;

public class PerformanceFilterCategoryEditor : ValdetorDatasetOperatorEditorBase
{
    /// <summary>
    /// Working operator, cast from the wrapper's operator or created fresh when that cast gives
    /// null; every handler mutates this instance and then saves it.
    /// </summary>
    private OperatorPerformanceFilterCategory Operator { get; set; }

    private PerformanceFilterCategoryValidator Validator { get; set; }

    /// <summary>
    /// Names of the non-hidden TimeSpan columns offered in the attribute select; stays null when
    /// the case view is null, and then the select section is not rendered.
    /// </summary>
    public List<string> ValidAttributeNames { get; private set; }

    private List<EDurationSpan> ValidDurationTypes { get; set; }

    /// <summary>
    /// Threshold shown in the input, expressed in CurrentDurationType units; the matching TimeSpan
    /// lives on Operator.FastDuration.
    /// </summary>
    public double FastDurationValue { get; private set; }

    public double NormalDurationValue { get; private set; }

    public double SlowDurationValue { get; private set; }

    /// <summary>
    /// Unit used both to display the thresholds and to convert typed numbers back to TimeSpan.
    /// </summary>
    private EDurationSpan CurrentDurationType { get; set; }

    public SuperFilterList FilterList { get; private set; }

    /// <summary>
    /// First table of the histogram calculator's output; null when no attribute is chosen, which
    /// hides the chart.
    /// </summary>
    private DataTable HistogramData { get; set; }

    /// <summary>
    /// Statistic name to value, rounded to two decimals, rendered as small cards under the
    /// histogram.
    /// </summary>
    private Dictionary<string, double> HistogramStats { get; set; }

    /// <summary>
    /// While true, BuildRenderTree skips the histogram so the chart is torn down during
    /// recalculation and rebuilt with the new data.
    /// </summary>
    private bool RefreshHisogram { get; set; }

    /// <summary>
    /// Do initialization
    /// </summary>
    protected override void OnInitialized()
    {
        try
        {
            // Starts with the histogram visible; the data itself is only computed after the first
            // render.
            RefreshHisogram = false;
            HistogramStats = new Dictionary<string, double>();
            // Exceptions here are passed to RaiseException, so Operator can stay null;
            // BuildRenderTree then renders nothing.
            SetDefaultValuesOnInitialized(DatasetOperatorEditorWrapper.CaseView);
        }
        catch (Exception ex)
        {
            RaiseException(ex);
        }
    }

    /// <summary>
    /// Do things after render
    /// </summary>
    /// <param name="firstRender"></param>
    /// <returns></returns>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        try
        {
            if (firstRender)
            {
                // The histogram is computed only after the first render, so the initial render
                // shows the editor without a chart.
                SetHistogramData();

                // The short yield lets the current render pass finish before a second render is
                // queued to show the chart.
                await Task.Delay(1);
                await InvokeAsync(StateHasChanged);
            }
        }
        catch (Exception ex)
        {
            RaiseException(ex);
        }
        finally
        {
            // Runs even when histogram calculation throws, so base after-render logic always
            // executes.
            await base.OnAfterRenderAsync(firstRender);
        }
    }

    protected override void SetDefaultValuesOnInitialized(SuperCaseView caseView)
    {
        // Must run before the select is rendered; with a null case view the list stays null.
        SetValidActivityNames(caseView);
        SetValidDurationTypes();
        FilterList = new SuperFilterList();
        Validator = new PerformanceFilterCategoryValidator();

        Operator = DatasetOperatorEditorWrapper.Operator
            as OperatorPerformanceFilterCategory;

        // set the current duration unit type
        this.CurrentDurationType = EDurationSpan.Days;

        // No matching operator on the wrapper gives a fresh one with no attribute, so no defaults
        // are computed.
        if (Operator == null)
        {
            Operator = new OperatorPerformanceFilterCategory();
        }

        // Defaults are computed only when a column is set and all three thresholds are zero;
        // stored thresholds, or zeros with no column, are shown as they are.
        if (Operator.AttributeName != null
            && Operator.FastDuration == TimeSpan.Zero
            && Operator.NormalDuration == TimeSpan.Zero
            && Operator.SlowDuration == TimeSpan.Zero)
        {
            SetDefaultDurationValues();
        }
        else
        {
            // Also writes the same values back to the operator; with Days as the unit, a stored
            // 36-hour threshold shows as 1.5.
            SetDurationValues((Operator.FastDuration, Operator.NormalDuration, Operator.SlowDuration));
        }

        if (Operator.FilterList != null)
        {
            // Restores the editor's own filter list from the operator's saved text settings.
            FilterList.LoadSettingsFromText(Operator.FilterListSettings);
        }
    }

    public override void ValidateInputSettings()
    {
        try
        {
            // Cleared on every call so messages from an earlier validation never linger.
            ValidationErrorMessages = new List<string>();
            ValidationResult validationResults = Validator.Validate(Operator);
            if (!validationResults.IsValid)
            {
                ValidationErrorMessages.AddRange(validationResults.Errors.Select(failure => failure.ErrorMessage));
            }

            // The parent is told the settings are valid only when no validator error was
            // collected.
            NotifyParent(!ValidationErrorMessages.Any());
        }
        catch (Exception ex)
        {
            RaiseException(ex);
        }
    }

    private void SetHistogramData()
    {
        // Without a chosen column the chart data is cleared, which hides the histogram section.
        if (Operator != null && !string.IsNullOrEmpty(Operator.AttributeName))
        {
            var calculator = new CalculatorHistogram();

            // use the mean calculation mode
            calculator.CalculationMode = CalculationModeEnum.Mean;

            // set the attribute name
            calculator.ColumnName = Operator.AttributeName;
            // The column's values are grouped into 64 bins.
            calculator.NumberOfBins = 64;

            var caseViewIn = DatasetOperatorEditorWrapper.CaseView;

            // The histogram follows the operator's own filter list, so it matches the data the
            // defaults are computed from.
            if (Operator.FilterList.List.Count > 0)
            {
                caseViewIn = Operator.FilterList.Execute(caseViewIn);
            }

            var histogramOutput = calculator.Calculate(caseViewIn);
            HistogramData = histogramOutput.GetFirstTable();

            // A second output table, when present, holds statistic rows: column 0 is the name and
            // column 1 the value.
            if (histogramOutput.Tables.Length > 1)
            {
                HistogramStats.Clear();
                
                foreach (DataRow dataRow in histogramOutput.Tables[1].Rows)
                {
                    // Dictionary.Add throws ArgumentException on a repeated name; every caller
                    // wraps this in a try that passes it to RaiseException.
                    HistogramStats.Add(dataRow.Field<string>(0), Math.Round(dataRow.Field<double>(1), 2));
                }
            }
        }
        else
        {
            HistogramData = null;
        }
    }

    private void SetValidActivityNames(SuperCaseView caseView)
    {
        if (caseView != null)
        {
            // Only column names are kept; the select offers them in the log's column order.
            ValidAttributeNames = GetValidColumns(caseView.Log).Select(c => c.ColumnName).ToList();
        }
    }

    public SuperColumn[] GetValidColumns(SuperLog log)
    {
        // Only visible columns whose data type is TimeSpan can be categorized by duration.
        return log.GetAllColumns().Where(column => !column.Hidden
                                                      &&
                                                      column.DataType == Engine.Model.TypeEnum.TimeSpan)
                                                      .ToArray();
    }

    private void SetValidDurationTypes()
    {
        // Enum.GetValues returns members in numeric order, so the unit select lists Days, Hours,
        // Minutes, Seconds.
        ValidDurationTypes = Enum.GetValues(typeof(EDurationSpan)).Cast<EDurationSpan>().ToList();
    }

    private void SetDefaultDurationValues()
    {
        // With no column chosen nothing changes, so the current thresholds stay.
        if (!string.IsNullOrEmpty(Operator.AttributeName))
        {
            var caseView = DatasetOperatorEditorWrapper.CaseView;

            // Reads Operator.FilterList, not the editor's FilterList, so callers must save a new
            // filter list onto the operator first.
            if (Operator.FilterList.List.Count > 0)
            {
                caseView = Operator.FilterList.Execute(caseView);
            }

            var defaultDurations =
                OperatorPerformanceFilterCategory.CalculateDefaultDurations(caseView, Operator.AttributeName);
            SetDurationValues(defaultDurations);
        }
    }

    /// <summary>
    /// Keeps the displayed numbers and the operator's TimeSpans in step; callers pass real
    /// TimeSpans, never unit numbers.
    /// </summary>
    private void SetDurationValues((TimeSpan fast, TimeSpan normal, TimeSpan slow) duration)
    {
        this.FastDurationValue = this.GetDuration(duration.fast);
        this.NormalDurationValue = this.GetDuration(duration.normal);
        this.SlowDurationValue = this.GetDuration(duration.slow);

        this.Operator.FastDuration = duration.fast;
        this.Operator.NormalDuration = duration.normal;
        this.Operator.SlowDuration = duration.slow;
    }

    private double GetDuration(TimeSpan duration)
    {
        // Days, Hours and Minutes round to one decimal; Seconds returns TotalSeconds unrounded, so
        // 90 minutes shows as 1.5 in Hours and 5400 in Seconds.
        double currentDuration = CurrentDurationType switch
        {
            EDurationSpan.Days => Math.Round(duration.TotalDays, 1),
            EDurationSpan.Hours => Math.Round(duration.TotalHours, 1),
            EDurationSpan.Minutes => Math.Round(duration.TotalMinutes, 1),
            _ => duration.TotalSeconds
        };

        return currentDuration; // return the current value
    }

    private void SaveOperator()
    {
        // Attaches the editor's filter list to the operator so it is part of the saved settings.
        Operator.FilterList = this.FilterList;

        DatasetOperatorEditorWrapper.Operator = Operator;
        // The wrapper keeps both the live operator and its serialized form; every change must pass
        // through here to persist.
        DatasetOperatorEditorWrapper.Settings = Operator.SaveSettingsToString();
    }

    /// <summary>
    /// Handle OnChange event for Inputs
    /// </summary>
    private async Task HandleOnAttributeNameChanged(string value)
    {
        try
        {
            // An empty selection is ignored and leaves the current column and thresholds in place.
            if (!string.IsNullOrEmpty(value))
            {
                // Hides the chart for the render below so the old histogram is removed before new
                // data arrives.
                RefreshHisogram = true;

                // just re-render by a bit of hack
                await Task.Delay(1);
                await InvokeAsync(StateHasChanged);

                Operator.AttributeName = value;
                // Derives the output column name from the chosen one, so choosing "Lead" gives
                // "Lead - Category" and replaces any name the user typed.
                Operator.NewAttributeName = $"{value} - Category";
                // The old column's thresholds are cleared before new defaults are computed for the
                // new column.
                Operator.FastDuration = TimeSpan.Zero;
                Operator.NormalDuration = TimeSpan.Zero;
                Operator.SlowDuration = TimeSpan.Zero;

                SetDefaultDurationValues();
                // Defaults and histogram both use the operator's current filter list and the new
                // column.
                SetHistogramData();

                // update the title
                await DatasetOperatorEditorWrapper.UpdateTitle($"Performance Categorization - {Operator.NewAttributeName}");

                // Saved only after the title update, so a failure above leaves the wrapper
                // settings unchanged.
                SaveOperator();

                // Shows the chart again; the render below builds it from the new data.
                RefreshHisogram = false;

                // just re-render by a bit of hack
                await Task.Delay(1);
                await InvokeAsync(StateHasChanged);
            }
        }
        catch (Exception ex)
        {
            RaiseException(ex);
        }
    }

    private async Task HandleOnNewAttributeNameChanged(ChangeEventArgs args)
    {
        try
        {
            // Any non-null value is taken as text, an empty string included; the thresholds stay
            // untouched.
            if (args != null && args.Value != null)
            {
                Operator.NewAttributeName = $"{args.Value}";
                SaveOperator();
                await AutoGenerateTitle();
            }
        }
        catch (Exception ex)
        {
            RaiseException(ex);
        }
    }

    private async Task HandleOnFilterListChanged(SuperFilterList filterList)
    {
        try
        {
            // The chart is hidden while the filtered data is recomputed, then shown again at the
            // end.
            RefreshHisogram = true;
            
            // just re-render by a bit of hack
            await Task.Delay(1);
            await InvokeAsync(StateHasChanged);

            FilterList = filterList;

            // The first save puts the new filter list on the operator, which
            // SetDefaultDurationValues and SetHistogramData read.
            SaveOperator();

            // A filter change always replaces user-typed thresholds with defaults for the newly
            // filtered data.
            SetDefaultDurationValues();
            SetHistogramData();

            // The second save stores the recomputed thresholds in the wrapper settings.
            SaveOperator();

            await AutoGenerateTitle();

            RefreshHisogram = false;

            // just re-render by a bit of hack
            await Task.Delay(1);
            await InvokeAsync(StateHasChanged);
        }
        catch (Exception ex)
        {
            RaiseException(ex);
        }
    }

    private async Task HandleChangeDurationType(ChangeEventArgs args)
    {
        try
        {
            // Matching ignores case, so option values such as "Hours" parse; an unparsable value
            // leaves everything as it was.
            if (Enum.TryParse($"{args.Value}", true, out EDurationSpan e))
            {
                CurrentDurationType = e;

                // The displayed numbers are kept and read in the new unit, not converted: a fast
                // value of 2 under Days becomes TimeSpan.FromHours(2) after switching to Hours.
                switch (e)
                {
                    case EDurationSpan.Days:
                        {
                            Operator.FastDuration = TimeSpan.FromDays(FastDurationValue);
                            Operator.NormalDuration = TimeSpan.FromDays(NormalDurationValue);
                            Operator.SlowDuration = TimeSpan.FromDays(SlowDurationValue);
                            break;
                        }
                    case EDurationSpan.Hours:
                        {
                            Operator.FastDuration = TimeSpan.FromHours(FastDurationValue);
                            Operator.NormalDuration = TimeSpan.FromHours(NormalDurationValue);
                            Operator.SlowDuration = TimeSpan.FromHours(SlowDurationValue);
                            break;
                        }
                    case EDurationSpan.Minutes:
                        {
                            Operator.FastDuration = TimeSpan.FromMinutes(FastDurationValue);
                            Operator.NormalDuration = TimeSpan.FromMinutes(NormalDurationValue);
                            Operator.SlowDuration = TimeSpan.FromMinutes(SlowDurationValue);
                            break;
                        }
                    case EDurationSpan.Seconds:
                        {
                            Operator.FastDuration = TimeSpan.FromSeconds(FastDurationValue);
                            Operator.NormalDuration = TimeSpan.FromSeconds(NormalDurationValue);
                            Operator.SlowDuration = TimeSpan.FromSeconds(SlowDurationValue);
                            break;
                        }
                }

                // Every unit change is persisted and the title regenerated, like other edits.
                SaveOperator();
                await AutoGenerateTitle();
            }
        }
        catch (Exception ex)
        {
            RaiseException(ex);
        }
    }

    private async Task HandleOnFastDurationChanged(ChangeEventArgs args)
    {
        try
        {
            if (args != null && args.Value != null)
            {
                // On a failed parse the previous number is kept, yet the operator is still rebuilt
                // and saved from it below.
                if (double.TryParse($"{args.Value}", out var value))
                {
                    FastDurationValue = value;
                }

                // Converts the displayed number back to a TimeSpan with the current unit; the
                // default arm uses Days.
                Operator.FastDuration = CurrentDurationType switch
                {
                    EDurationSpan.Days => TimeSpan.FromDays(FastDurationValue),
                    EDurationSpan.Hours => TimeSpan.FromHours(FastDurationValue),
                    EDurationSpan.Minutes => TimeSpan.FromMinutes(FastDurationValue),
                    EDurationSpan.Seconds => TimeSpan.FromSeconds(FastDurationValue),
                    _ => TimeSpan.FromDays(FastDurationValue)
                };

                SaveOperator();
                await AutoGenerateTitle();
            }
        }
        catch (Exception ex)
        {
            RaiseException(ex);
        }
    }

    private async Task HandleOnNormalDurationChanged(ChangeEventArgs args)
    {
        try
        {
            if (args != null && args.Value != null)
            {
                // A failed parse keeps the previous normal value, which is still converted and
                // saved.
                if (double.TryParse($"{args.Value}", out var value))
                {
                    NormalDurationValue = value;
                }

                // Same unit conversion as the fast threshold; 12 with Hours gives a 12-hour normal
                // duration.
                Operator.NormalDuration = CurrentDurationType switch
                {
                    EDurationSpan.Days => TimeSpan.FromDays(NormalDurationValue),
                    EDurationSpan.Hours => TimeSpan.FromHours(NormalDurationValue),
                    EDurationSpan.Minutes => TimeSpan.FromMinutes(NormalDurationValue),
                    EDurationSpan.Seconds => TimeSpan.FromSeconds(NormalDurationValue),
                    _ => TimeSpan.FromDays(NormalDurationValue)
                };

                SaveOperator();
                await AutoGenerateTitle();
            }
        }
        catch (Exception ex)
        {
            RaiseException(ex);
        }
    }

    private async Task HandleOnSlowDurationChanged(ChangeEventArgs args)
    {
        try
        {
            if (args != null && args.Value != null)
            {
                // A failed parse keeps the previous slow value, which is still converted and
                // saved.
                if (double.TryParse($"{args.Value}", out var value))
                {
                    SlowDurationValue = value;
                }

                // Same unit conversion as the other thresholds; the default arm uses Days.
                Operator.SlowDuration = CurrentDurationType switch
                {
                    EDurationSpan.Days => TimeSpan.FromDays(SlowDurationValue),
                    EDurationSpan.Hours => TimeSpan.FromHours(SlowDurationValue),
                    EDurationSpan.Minutes => TimeSpan.FromMinutes(SlowDurationValue),
                    EDurationSpan.Seconds => TimeSpan.FromSeconds(SlowDurationValue),
                    _ => TimeSpan.FromDays(SlowDurationValue)
                };

                SaveOperator();
                await AutoGenerateTitle();
            }
        }
        catch (Exception ex)
        {
            RaiseException(ex);
        }
    }

    private void HandleOnResetClicked()
    {
        // Recomputes defaults for the current column and operator filter list; with no column
        // chosen nothing changes, and the title is not regenerated.
        SetDefaultDurationValues();
        SaveOperator();
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Operator is null only when initialization threw; then the component renders nothing.
        if (Operator == null)
        {
            return;
        }

        // filters
        builder.OpenComponent<SuperFilterView>(0);
        // The filter view edits the editor's FilterList and reports the new list through
        // HandleOnFilterListChanged.
        builder.AddComponentParameter(1, "Filters", FilterList);
        builder.AddComponentParameter(2, "CaseView", DatasetOperatorEditorWrapper.CaseView);
        builder.AddComponentParameter(3, "OnFiltersChanged", EventCallback.Factory.Create<SuperFilterList>(this, HandleOnFilterListChanged));
        builder.CloseComponent();

        // attribute names
        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "tw-flex tw-space-x-2");
        // The attribute select and the new-name input are rendered only when valid column names
        // were found.
        if (ValidAttributeNames != null)
        {
            builder.OpenElement(6, "div");
            builder.AddAttribute(7, "class", "form-group tw-w-1/2");
            builder.AddMarkupContent(8, "<span>Attribute Name</span> ");
            builder.OpenComponent<SuperSelect<string>>(9);
            // Bound one way: the value is set from the operator and changes go through
            // HandleOnAttributeNameChanged.
            builder.AddComponentParameter(10, "Value", Operator.AttributeName);
            builder.AddComponentParameter(11, "ValueChanged", EventCallback.Factory.Create<string>(this, HandleOnAttributeNameChanged));
            builder.AddAttribute(12, "ChildContent", (RenderFragment)(optionBuilder =>
            {
                // Each option has no value attribute, so the selected value is the column name
                // shown as text.
                foreach (var attributeName in ValidAttributeNames)
                {
                    optionBuilder.OpenElement(13, "option");
                    optionBuilder.AddContent(14, attributeName);
                    optionBuilder.CloseElement();
                }
            }));
            builder.CloseComponent();
            builder.CloseElement();

            builder.OpenElement(15, "div");
            builder.AddAttribute(16, "class", "form-group tw-w-1/2");
            builder.AddMarkupContent(17, "<span for=\"newAttributeName\">New Attribute Name:</span> ");
            builder.OpenElement(18, "input");
            builder.AddAttribute(19, "type", "text");
            builder.AddAttribute(20, "class", "tw-bg-background tw-text-bodytext tw-rounded-lg focus:tw-ring-0 focus:tw-border-containerwrapper  tw-w-full tw-p-2 placeholder:tw-text-bodytext/50");
            builder.AddAttribute(21, "id", "newAttributeName");
            // Plain value attribute, so the field only picks up the operator's name on re-render,
            // as after a column change.
            builder.AddAttribute(22, "value", Operator.NewAttributeName);
            builder.AddAttribute(23, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, HandleOnNewAttributeNameChanged));
            builder.CloseElement();
            builder.CloseElement();
        }
        builder.CloseElement();

        // histogram with its statistics
        if (HistogramData != null && HistogramData.Rows.Count > 0 && !RefreshHisogram)
        {
            builder.OpenElement(24, "div");
            builder.AddAttribute(25, "class", "tw-flex tw-flex-col tw-h-72");

            builder.OpenElement(26, "div");
            builder.AddAttribute(27, "class", "tw-flex-1 tw-pt-4");
            builder.OpenComponent<ValdetorHistogram>(28);
            builder.AddComponentParameter(29, "Data", HistogramData);
            builder.AddComponentParameter(30, "Width", "100%");
            builder.AddComponentParameter(31, "Height", "100%");
            builder.AddComponentParameter(32, "ShowLegend", false);
            // The chart plots the Count column of the histogram table.
            builder.AddComponentParameter(33, "ValueColumnName", "Count");
            builder.CloseComponent();
            builder.CloseElement();

            builder.OpenElement(34, "div");
            builder.AddAttribute(35, "class", "tw-flex tw-w-full tw-items-center tw-justify-between tw-space-x-8 tw-px-8");
            // One card per statistic, in the dictionary's enumeration order, showing the rounded
            // value.
            foreach (var stat in HistogramStats)
            {
                builder.OpenElement(36, "div");
                builder.AddAttribute(37, "class", "tw-flex tw-flex-1 tw-flex-col tw-rounded-lg tw-bg-containerwrapper tw-bg-opacity-50 tw-font-Poppins tw-text-secondary tw-items-center tw-justify-center tw-py-1");
                builder.OpenElement(38, "div");
                builder.AddAttribute(39, "class", "tw-text-xs tw-font-medium tw-uppercase");
                builder.AddContent(40, stat.Key);
                builder.CloseElement();
                builder.OpenElement(41, "div");
                builder.AddAttribute(42, "class", "tw-text-sm tw-font-semibold");
                builder.AddContent(43, stat.Value);
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.CloseElement();

            builder.CloseElement();
        }

        // duration settings
        builder.OpenElement(44, "div");
        builder.AddAttribute(45, "class", "tw-flex tw-flex-col tw-space-y-2 tw-py-2");
        builder.OpenElement(46, "div");
        builder.AddAttribute(47, "class", "tw-flex tw-space-x-2");

        builder.OpenElement(48, "div");
        builder.AddAttribute(49, "class", "tw-px-8 tw-py-4 tw-grid tw-grid-cols-4 tw-gap-x-2 tw-text-sm tw-font-Poppins tw-text-secondary tw-flex-1");

        builder.OpenElement(50, "div");
        builder.AddAttribute(51, "class", "tw-flex tw-flex-col tw-space-y-2");
        builder.AddMarkupContent(52, "<div class=\"tw-font-bold\">Fast Duration:</div>");
        builder.OpenElement(53, "input");
        builder.AddAttribute(54, "type", "number");
        builder.AddAttribute(55, "class", "tw-rounded-lg tw-border tw-w-full tw-py-2 tw-px-3");
        builder.AddAttribute(56, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, HandleOnFastDurationChanged));
        // The inputs show the unit-based numbers, not the operator's TimeSpans.
        builder.AddAttribute(57, "value", FastDurationValue);
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(58, "div");
        builder.AddAttribute(59, "class", "tw-flex tw-flex-col tw-space-y-2");
        builder.AddMarkupContent(60, "<div class=\"tw-font-bold\">Normal Duration:</div>");
        builder.OpenElement(61, "input");
        builder.AddAttribute(62, "type", "number");
        builder.AddAttribute(63, "class", "tw-rounded-lg tw-border tw-w-full tw-py-2 tw-px-3");
        builder.AddAttribute(64, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, HandleOnNormalDurationChanged));
        builder.AddAttribute(65, "value", NormalDurationValue);
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(66, "div");
        builder.AddAttribute(67, "class", "tw-flex tw-flex-col tw-space-y-2");
        builder.AddMarkupContent(68, "<div class=\"tw-font-bold\">Slow Duration:</div>");
        builder.OpenElement(69, "input");
        builder.AddAttribute(70, "type", "number");
        builder.AddAttribute(71, "class", "tw-rounded-lg tw-border tw-w-full tw-py-2 tw-px-3");
        builder.AddAttribute(72, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, HandleOnSlowDurationChanged));
        builder.AddAttribute(73, "value", SlowDurationValue);
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(74, "div");
        builder.AddAttribute(75, "class", "tw-flex tw-flex-col tw-space-y-2");
        builder.AddMarkupContent(76, "<div class=\"tw-font-bold\">Duration Unit:</div>");
        builder.OpenElement(77, "select");
        builder.AddAttribute(78, "class", "tw-rounded-lg tw-border tw-w-full tw-py-2 tw-px-3");
        builder.AddAttribute(79, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, HandleChangeDurationType));
        // Selects the current unit; option values are the enum names that HandleChangeDurationType
        // parses back.
        builder.AddAttribute(80, "value", CurrentDurationType);
        foreach (var durationType in ValidDurationTypes)
        {
            builder.OpenElement(81, "option");
            builder.AddAttribute(82, "value", durationType);
            builder.AddContent(83, durationType);
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();

        builder.CloseElement();

        // reset button
        builder.OpenElement(84, "div");
        builder.AddAttribute(85, "class", "tw-flex tw-items-end tw-py-4");
        builder.OpenComponent<SuperButton>(86);
        builder.AddComponentParameter(87, "CssClass", "tw-bg-danger tw-w-24 tw-h-10 tw-rounded-lg tw-text-white tw-text-sm tw-flex tw-justify-center tw-items-center");
        builder.AddComponentParameter(88, "ButtonType", default(ButtonType));
        // The reset button restores computed default thresholds through HandleOnResetClicked.
        builder.AddComponentParameter(89, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleOnResetClicked));
        builder.AddAttribute(90, "ChildContent", (RenderFragment)(contentBuilder =>
        {
            contentBuilder.AddMarkupContent(91, "Reset");
        }));
        builder.CloseComponent();
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseElement();
    }

    private enum EValueType
    {
        Unit,
        Value
    }

    /// <summary>
    /// Member order sets the order of the unit options; Days is the unit chosen on initialization.
    /// </summary>
    private enum EDurationSpan
    {
        Days,
        Hours,
        Minutes,
        Seconds
    }
}

/*
 * Builds an outcome definition as a SuperFilterList from one of three tabs: a hosted filter
 * editor, a percentile cutoff on a numeric column, or a fixed comparison against a typed value.
 * Every input handler updates the component's own state and then calls EmitFiltersAsync. That
 * method builds the list for the current Mode, refreshes the preview by executing the list against
 * CaseView, and passes the same list to the parent. Numeric column choices come from CaseView's
 * log and are filled on initialization or on the first parameter set that has a case view. The
 * markup is written by hand into the render tree rather than from a template.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using valdetor.Engine.FilterAndCalculator.Filter;
using valdetor.Engine.FilterAndCalculator.Filter.Attribute;
using valdetor.Engine.Model.Super;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace valdetor.CalculatorViews.AI.CausalAnalysis
{
    /// <summary>
    /// OutcomeDesigner — the outcome-specification surface. Exposes three tabs (Filter / TopN / Threshold);
    /// each mode emits a SuperFilterList to the parent via OnFiltersChanged.
    /// </summary>
    public class OutcomeDesigner : ComponentBase
    {
        /// <summary>
        /// Shared by every select and number input rendered by RenderSelect and RenderNumberInput.
        /// </summary>
        private const string FieldClass = "tw-w-full tw-border tw-rounded tw-p-2";

        private const string NoNumericColumnsMarkup =
            "<p class=\"tw-text-sm tw-text-bodytext/70\">No numeric columns are available in this case view. Use the Filter tab instead.</p>";

        [Parameter]
        public SuperCaseView CaseView { get; set; }

        [Parameter]
        public SuperFilterList FilterList { get; set; } = new SuperFilterList();

        [Parameter]
        public EventCallback<SuperFilterList> OnFiltersChanged { get; set; }

        /// <summary>
        /// Starts on the Filter tab and changes only through SetMode.
        /// </summary>
        private OutcomeDesignerMode Mode { get; set; } = OutcomeDesignerMode.Filter;
        private List<string> NumericColumns { get; set; } = new List<string>();

        private string TopNColumn { get; set; }
        private string TopNDirection { get; set; } = "Top";
        /// <summary>
        /// Kept between 1 and 50 by HandleTopNPercentChanged, matching the input's min and max
        /// attributes.
        /// </summary>
        private int TopNPercent { get; set; } = 10;
        /// <summary>
        /// Written as a side effect of BuildTopNFilterList, so it only changes when a TopN list is
        /// built.
        /// </summary>
        private string TopNHint { get; set; } = string.Empty;

        private string ThresholdColumn { get; set; }
        private string ThresholdOperator { get; set; } = "GreaterThan";
        /// <summary>
        /// Null means there is no parsable value, and threshold mode then emits an empty list.
        /// </summary>
        private double? ThresholdValue { get; set; } = null;

        private string PreviewText { get; set; } = string.Empty;

        protected override void OnInitialized()
        {
            // Columns are filled first so the default TopN and threshold columns exist before the
            // preview builds a list.
            PopulateNumericColumns();
            UpdatePreview();
        }

        protected override void OnParametersSet()
        {
            // Repopulates only while the list is empty, so a later CaseView change keeps an
            // earlier non-empty column list.
            if (NumericColumns.Count == 0 && CaseView != null)
            {
                PopulateNumericColumns();
            }
            // Runs on every parameter update and rebuilds and executes the current mode's list
            // each time.
            UpdatePreview();
        }

        private void PopulateNumericColumns()
        {
            // Clears the existing list instance rather than replacing it.
            NumericColumns.Clear();
            if (CaseView == null)
            {
                return;
            }

            foreach (var column in CaseView.Log.GetAllColumns())
            {
                if (column.Hidden || column.ColumnName == null)
                {
                    continue;
                }

                // Only these four data types count as numeric; every other type is left out of
                // both column dropdowns.
                switch (column.DataType)
                {
                    case valdetor.Engine.Model.TypeEnum.Int32:
                    case valdetor.Engine.Model.TypeEnum.Single:
                    case valdetor.Engine.Model.TypeEnum.Int64:
                    case valdetor.Engine.Model.TypeEnum.Double:
                        NumericColumns.Add(column.ColumnName);
                        break;
                }
            }

            // Default to the first numeric column so the tab is usable without a second click.
            TopNColumn ??= NumericColumns.FirstOrDefault();
            // Because of ??=, a column already chosen survives repopulation; with no numeric
            // columns both stay null.
            ThresholdColumn ??= NumericColumns.FirstOrDefault();
        }

        private string ActiveClass(OutcomeDesignerMode mode)
        {
            return Mode == mode
                ? "tw-border-primary tw-bg-primary tw-text-white"
                : "tw-border-primary/30 tw-text-primary";
        }

        private async Task SetMode(OutcomeDesignerMode mode)
        {
            // Clicking the active tab does nothing, so no duplicate list is sent to the parent.
            if (Mode == mode)
            {
                return;
            }
            Mode = mode;
            // Switching tabs emits right away, so the parent holds the outcome of the visible tab,
            // not the previous one.
            await EmitFiltersAsync();
        }

        private async Task HandleFilterListChangedAsync(SuperFilterList list)
        {
            // A null list from the child editor is replaced with an empty one, so the list emitted
            // in Filter mode is not null here.
            FilterList = list ?? new SuperFilterList();
            await EmitFiltersAsync();
        }

        private async Task HandleTopNColumnChanged(ChangeEventArgs e)
        {
            TopNColumn = e.Value?.ToString();
            await EmitFiltersAsync();
        }

        private async Task HandleTopNDirectionChanged(ChangeEventArgs e)
        {
            // Any value other than "Top" is treated as Bottom, both for the percentile and for the
            // comparison direction.
            TopNDirection = e.Value?.ToString() ?? "Top";
            await EmitFiltersAsync();
        }

        private async Task HandleTopNPercentChanged(ChangeEventArgs e)
        {
            // Out-of-range numbers are clamped, for example 75 becomes 50 and 0 becomes 1; text
            // that does not parse keeps the previous percent, yet the list is still emitted.
            if (int.TryParse(e.Value?.ToString(), NumberStyles.Integer, CultureInfo.InvariantCulture, out var value))
            {
                TopNPercent = Math.Clamp(value, 1, 50);
            }
            await EmitFiltersAsync();
        }

        private async Task HandleThresholdColumnChanged(ChangeEventArgs e)
        {
            ThresholdColumn = e.Value?.ToString();
            await EmitFiltersAsync();
        }

        private async Task HandleThresholdOperatorChanged(ChangeEventArgs e)
        {
            ThresholdOperator = e.Value?.ToString() ?? "GreaterThan";
            await EmitFiltersAsync();
        }

        private async Task HandleThresholdValueChanged(ChangeEventArgs e)
        {
            // Empty or invalid text clears the value, so the emitted threshold list becomes empty
            // until a number is entered again.
            if (double.TryParse(e.Value?.ToString(), NumberStyles.Float, CultureInfo.InvariantCulture, out var value))
            {
                ThresholdValue = value;
            }
            else
            {
                ThresholdValue = null;
            }
            await EmitFiltersAsync();
        }

        private async Task EmitFiltersAsync()
        {
            // The preview and the parent receive the same list instance, so the preview count
            // describes exactly what the parent gets.
            var list = BuildFilterList();
            UpdatePreview(list);
            if (OnFiltersChanged.HasDelegate)
            {
                await OnFiltersChanged.InvokeAsync(list);
            }
        }

        private SuperFilterList BuildFilterList()
        {
            switch (Mode)
            {
                case OutcomeDesignerMode.Filter:
                    // Returns the FilterList instance itself, so the parent and this component
                    // refer to the same object in Filter mode.
                    return FilterList;

                case OutcomeDesignerMode.TopN:
                    return BuildTopNFilterList();

                case OutcomeDesignerMode.Threshold:
                    return BuildThresholdFilterList();

                default:
                    return new SuperFilterList();
            }
        }

        /// <summary>
        /// Top/Bottom-N% lowers to a single FilterAttribute with a computed cutoff value.
        /// Top 10% => column ≥ 90th percentile; Bottom 15% => column ≤ 15th percentile.
        /// </summary>
        private SuperFilterList BuildTopNFilterList()
        {
            var list = new SuperFilterList();
            // Reset at the start of each build so a failure message from an earlier column does
            // not linger.
            TopNHint = string.Empty;
            if (string.IsNullOrEmpty(TopNColumn) || CaseView == null)
            {
                return list;
            }

            var cutoff = ComputePercentileCutoff(CaseView, TopNColumn, TopNDirection, TopNPercent);
            if (!cutoff.HasValue)
            {
                TopNHint = $"Could not compute percentile on column '{TopNColumn}'.";
                return list;
            }
            TopNHint = $"Cutoff value: {cutoff.Value:G6}";

            // Inclusive comparisons keep the rows that sit exactly on the cutoff.
            var compare = (TopNDirection == "Top")
                ? CompareMethodEnum.GreaterThanOrEqual
                : CompareMethodEnum.LessThanOrEqual;

            // The cutoff is rounded for integer columns so it can be compared against whole-number
            // cells.
            var value = CoerceToColumnType(CaseView, TopNColumn, cutoff.Value);
            var attribute = new FilterAttribute
            {
                ColumnName = TopNColumn,
                CompareMethod = compare,
                CompareValue = value
            };
            list.Add(attribute);
            return list;
        }

        private SuperFilterList BuildThresholdFilterList()
        {
            var list = new SuperFilterList();
            if (string.IsNullOrEmpty(ThresholdColumn) || ThresholdValue == null || CaseView == null)
            {
                return list;
            }

            // Option values from the Operator dropdown are CompareMethodEnum names; an unknown
            // name falls back to GreaterThan.
            if (!Enum.TryParse<CompareMethodEnum>(ThresholdOperator, out var compare))
            {
                compare = CompareMethodEnum.GreaterThan;
            }

            var value = CoerceToColumnType(CaseView, ThresholdColumn, ThresholdValue.Value);
            var attribute = new FilterAttribute
            {
                ColumnName = ThresholdColumn,
                CompareMethod = compare,
                CompareValue = value
            };
            list.Add(attribute);
            return list;
        }

        /// <summary>
        /// Rounds for Int32 and Int64 columns and narrows to float precision for Single, but every
        /// branch stores the result in a double, so a boxed double is returned in all cases. For
        /// example, 12.6 on an Int32 column returns 13.0. An unknown column returns the value
        /// unchanged.
        /// </summary>
        private static object CoerceToColumnType(SuperCaseView caseView, string columnName, double value)
        {
            var superColumn = caseView.Log.GetColumn(columnName);
            if (superColumn == null)
            {
                return value;
            }

            double coerced;
            switch (superColumn.DataType)
            {
                case valdetor.Engine.Model.TypeEnum.Int32:
                    coerced = (int)Math.Round(value);
                    break;
                case valdetor.Engine.Model.TypeEnum.Int64:
                    coerced = (long)Math.Round(value);
                    break;
                case valdetor.Engine.Model.TypeEnum.Single:
                    coerced = (float)value;
                    break;
                case valdetor.Engine.Model.TypeEnum.Double:
                    coerced = value;
                    break;
                default:
                    coerced = value;
                    break;
            }
            return coerced;
        }

        /// <summary>
        /// In TopN mode this also recomputes TopNHint, because building the list sets it.
        /// </summary>
        private void UpdatePreview() => UpdatePreview(BuildFilterList());

        private void UpdatePreview(SuperFilterList filterList)
        {
            if (CaseView == null)
            {
                PreviewText = "No case view available.";
                return;
            }

            var total = CaseView.Rows.Count;
            // An empty list reports the full row count instead of running Execute.
            if (filterList == null || filterList.List.Count == 0)
            {
                PreviewText = $"{total:N0} cases (no filter applied).";
                return;
            }

            try
            {
                // Execute runs the whole filter on every preview refresh, so each keystroke-level
                // change costs one pass over the case view.
                var filtered = filterList.Execute(CaseView);
                var matched = filtered.Rows.Count;
                // Guards against dividing by zero; for example, 25 matches out of 200 rows shows
                // 12.5%.
                var pct = total == 0 ? 0 : (double)matched / total;
                PreviewText = $"{matched:N0} of {total:N0} cases match ({pct:P1}).";
            }
            catch (Exception ex)
            {
                // Any failure is turned into preview text so a bad filter does not break
                // rendering.
                PreviewText = $"Preview unavailable: {ex.Message}";
            }
        }

        /// <summary>
        /// Computes the Top/Bottom-N% percentile cutoff against the case view's column.
        /// Linear-interpolated percentile (matches "Top N%": cutoff = value at the (1 - N/100) rank).
        /// </summary>
        private static double? ComputePercentileCutoff(SuperCaseView caseView, string columnName, string direction, int percent)
        {
            // Reads every row of the case view, not only a sample.
            var n = caseView.Rows.Count;
            if (n == 0)
            {
                return null;
            }

            var values = new List<double>(n);
            for (var i = 0; i < n; i++)
            {
                // Each row is cast to SuperRow; null cells are skipped and do not count toward the
                // rank.
                var raw = ((SuperRow)caseView.Rows[i]).GetValue(columnName);
                if (raw == null)
                {
                    continue;
                }
                try
                {
                    // Strings are parsed with the invariant culture, and NaN results are dropped
                    // so sorting and interpolation stay well defined.
                    var d = Convert.ToDouble(raw, CultureInfo.InvariantCulture);
                    if (!double.IsNaN(d))
                    {
                        values.Add(d);
                    }
                }
                catch (InvalidCastException)
                {
                    // Non-numeric cell — skip.
                }
                catch (FormatException)
                {
                    // Non-numeric cell — skip.
                }
            }

            // Returns null when no cell in the column converts to a number, which
            // BuildTopNFilterList reports through TopNHint.
            if (values.Count == 0)
            {
                return null;
            }

            values.Sort();
            // Top 10 gives 0.9 and Bottom 15 gives 0.15, the fraction of the sorted range below
            // the cutoff.
            var percentile = direction == "Top" ? 1.0 - (percent / 100.0) : (percent / 100.0);
            // With five sorted values [10, 20, 30, 40, 50] and Top 10, the rank is 0.9 × 4 = 3.6,
            // so lo is 3, hi is 4 and the cutoff is 40 + 0.6 × 10 = 46. With eleven values the
            // rank is exactly 9 and values[9] is returned unchanged.
            var rankD = percentile * (values.Count - 1);
            var lo = (int)Math.Floor(rankD);
            var hi = (int)Math.Ceiling(rankD);
            if (lo == hi)
            {
                return values[lo];
            }
            var fraction = rankD - lo;
            return values[lo] + fraction * (values[hi] - values[lo]);
        }

        /// <summary>
        /// Sequence numbers are fixed per call site so the diff stays stable when the tab switches
        /// between branches.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "tw-border tw-rounded-lg tw-border-primary/30 tw-p-4 tw-mb-4");

            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "tw-flex tw-items-center tw-space-x-2 tw-mb-4");
            RenderModeButton(builder, 4, OutcomeDesignerMode.Filter, "Filter");
            RenderModeButton(builder, 5, OutcomeDesignerMode.TopN, "Top N%");
            RenderModeButton(builder, 6, OutcomeDesignerMode.Threshold, "Threshold");
            builder.CloseElement();

            if (Mode == OutcomeDesignerMode.Filter)
            {
                // The child editor receives FilterList and reports edits through
                // HandleFilterListChangedAsync, which emits them onward.
                builder.OpenComponent<valdetor.BlockViews.CommonViews.Filter.SuperFilter>(7);
                builder.AddComponentParameter(8, "Filters", FilterList);
                builder.AddComponentParameter(9, "CaseView", CaseView);
                builder.AddComponentParameter(10, "OnFiltersChanged",
                    EventCallback.Factory.Create<SuperFilterList>(this, HandleFilterListChangedAsync));
                builder.CloseComponent();
            }
            else if (Mode == OutcomeDesignerMode.TopN)
            {
                // Without numeric columns the controls are replaced by a message pointing the user
                // to the Filter tab.
                if (NumericColumns.Count == 0)
                {
                    builder.AddMarkupContent(11, NoNumericColumnsMarkup);
                }
                else
                {
                    builder.OpenElement(12, "div");
                    builder.AddAttribute(13, "class", "tw-grid tw-grid-cols-3 tw-gap-3");
                    RenderField(builder, 14, "Column",
                        b => RenderSelect(b, TopNColumn, HandleTopNColumnChanged, NumericColumns.Select(c => (c, c))));
                    RenderField(builder, 15, "Direction",
                        b => RenderSelect(b, TopNDirection, HandleTopNDirectionChanged, new[] { ("Top", "Top"), ("Bottom", "Bottom") }));
                    RenderField(builder, 16, "Percent",
                        b => RenderNumberInput(b, TopNPercent, HandleTopNPercentChanged, ("min", "1"), ("max", "50"), ("step", "1")));
                    builder.CloseElement();

                    // The hint appears only after a TopN build has run, such as after a tab switch
                    // or an input change.
                    if (!string.IsNullOrEmpty(TopNHint))
                    {
                        builder.OpenElement(17, "p");
                        builder.AddAttribute(18, "class", "tw-text-xs tw-text-bodytext/70 tw-mt-2");
                        builder.AddContent(19, TopNHint);
                        builder.CloseElement();
                    }
                }
            }
            else if (Mode == OutcomeDesignerMode.Threshold)
            {
                if (NumericColumns.Count == 0)
                {
                    builder.AddMarkupContent(20, NoNumericColumnsMarkup);
                }
                else
                {
                    builder.OpenElement(21, "div");
                    builder.AddAttribute(22, "class", "tw-grid tw-grid-cols-3 tw-gap-3");
                    RenderField(builder, 23, "Column",
                        b => RenderSelect(b, ThresholdColumn, HandleThresholdColumnChanged, NumericColumns.Select(c => (c, c))));
                    RenderField(builder, 24, "Operator",
                        b => RenderSelect(b, ThresholdOperator, HandleThresholdOperatorChanged, new[]
                        {
                            ("GreaterThan", ">"),
                            ("GreaterThanOrEqual", ">="),
                            ("LessThan", "<"),
                            ("LessThanOrEqual", "<="),
                            ("Equal", "=")
                        }));
                    RenderField(builder, 25, "Value",
                        b => RenderNumberInput(b, ThresholdValue, HandleThresholdValueChanged, ("step", "any")));
                    builder.CloseElement();
                }
            }

            builder.OpenElement(26, "div");
            builder.AddAttribute(27, "class", "tw-mt-4 tw-text-sm tw-text-bodytext");
            // The preview is shown under every tab and reflects the list last built for the
            // current mode.
            builder.AddMarkupContent(28, "<b>Preview:</b> ");
            builder.AddContent(29, PreviewText);
            builder.CloseElement();

            builder.CloseElement();
        }

        private void RenderModeButton(RenderTreeBuilder builder, int sequence, OutcomeDesignerMode mode, string text)
        {
            // The region gives each button its own sequence space, so the inner numbers starting
            // at 0 do not clash with the caller's numbers.
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "button");
            builder.AddAttribute(1, "class", "tw-px-3 tw-py-2 tw-rounded-lg tw-text-sm tw-border-2 " + ActiveClass(mode));
            // The mode is captured per button, so each click switches to its own tab.
            builder.AddAttribute(2, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SetMode(mode)));
            builder.AddContent(3, text);
            builder.CloseElement();
            builder.CloseRegion();
        }

        private static void RenderField(RenderTreeBuilder builder, int sequence, string label, Action<RenderTreeBuilder> renderControl)
        {
            // The region lets RenderSelect and RenderNumberInput use sequences from 2 upward after
            // this method's 0 and 1.
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "div");
            // The label is written as raw markup, so only fixed label strings like the ones passed
            // here belong in it.
            builder.AddMarkupContent(1, $"<label class=\"tw-text-xs tw-uppercase\">{label}</label>");
            renderControl(builder);
            builder.CloseElement();
            builder.CloseRegion();
        }

        /// <summary>
        /// Must be called inside RenderField's region, since its sequence numbers continue from
        /// that region's label.
        /// </summary>
        private void RenderSelect(RenderTreeBuilder builder, string value, Func<ChangeEventArgs, Task> onChange,
            IEnumerable<(string Value, string Text)> options)
        {
            builder.OpenElement(2, "select");
            builder.AddAttribute(3, "class", FieldClass);
            // Setting value on the select marks the option whose value matches the current state
            // as chosen.
            builder.AddAttribute(4, "value", value);
            builder.AddAttribute(5, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, onChange));
            foreach (var (optionValue, text) in options)
            {
                // Every option reuses sequences 6 to 8, which Blazor matches by position within
                // the loop.
                builder.OpenElement(6, "option");
                builder.AddAttribute(7, "value", optionValue);
                builder.AddContent(8, text);
                builder.CloseElement();
            }
            builder.CloseElement();
        }

        private void RenderNumberInput(RenderTreeBuilder builder, object value, Func<ChangeEventArgs, Task> onChange,
            params (string Name, string Value)[] limits)
        {
            builder.OpenElement(2, "input");
            builder.AddAttribute(3, "type", "number");
            // All limit attributes share sequence 4, one for each name passed in.
            foreach (var (name, limit) in limits)
            {
                builder.AddAttribute(4, name, limit);
            }
            // Takes object so the same method can render both the int percent and the nullable
            // double threshold.
            builder.AddAttribute(5, "value", value);
            builder.AddAttribute(6, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, onChange));
            builder.AddAttribute(7, "class", FieldClass);
            builder.CloseElement();
        }
    }
}

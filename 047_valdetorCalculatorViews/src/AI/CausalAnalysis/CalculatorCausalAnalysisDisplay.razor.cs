/*
 * Renders the result of a causal-analysis calculator block as a hand-built Blazor render tree.
 * LoadData pulls the block's OutputData into Output and DriversGridData. It runs once on a
 * background task after the first render, and again whenever the block raises ExecutedEvent. Each
 * load ends with StateHasChanged dispatched through InvokeAsync. BuildRenderTree draws nothing
 * until Ready is set and Output is present. It then shows a baseline summary, a headline card
 * chosen by HeadlineFinding, the other drivers with their narratives, the full driver grid and a
 * diagnostics section. Dispose detaches the handler attached in OnInitialized.
 */
using System;
using System.Globalization;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components.Rendering;
using valdetor.BlockViews;
using valdetor.Engine.Blocks;
using valdetor.Engine.FilterAndCalculator.Algorithm.Causality.SubgroupDiscovery;
using valdetor.Engine.FilterAndCalculator.Calculator.AI.CausalAnalysis;
using valdetor.Super.Components.Grid.SuperDataTable;

namespace valdetor.CalculatorViews.AI.CausalAnalysis
{
    public class CalculatorCausalAnalysisDisplay : ValdetorViewBase, IDisposable
    {
        /// <summary>
        /// Only the first-render task sets this, not HandleOnBlockExecuted. So an execution event
        /// that arrives before that task finishes loads data but still renders nothing.
        /// </summary>
        private bool Ready { get; set; } = false;
        /// <summary>
        /// Null when the block is not a CalculatorBlock or its OutputData is another type. In that
        /// case BuildRenderTree renders nothing.
        /// </summary>
        private CalculatorCausalAnalysisOutput Output { get; set; }
        private CalculatorCausalAnalysisDisplaySettings DisplaySettings { get; set; }
        /// <summary>
        /// LoadData assigns this only when Output has at least one table. Otherwise the value from
        /// an earlier load stays in place.
        /// </summary>
        private System.Data.DataTable DriversGridData { get; set; }
        /// <summary>
        /// LoadData replaces this with Output.OutcomeName whenever that name is non-empty, and
        /// resets it to this text when the name is empty.
        /// </summary>
        private string OutcomeDisplayName { get; set; } = "the selected outcome";
        // Roughly a 1.5x lift floor for the headline recommendation. Lower-lift
        // rules are still shown in the drivers table and "show all drivers"
        // section - they just aren't promoted to the top card.
        private const double HeadlineLiftFloor = 1.5;

        /// <summary>
        /// Prefers the pre-sampling count when it is positive. For example, a run sampling 10,000
        /// of 250,000 cases shows 250,000. A run with OriginalCaseCount 0 falls back to
        /// TotalCaseCount.
        /// </summary>
        private int HeadlineTotalCount
        {
            get
            {
                if (Output == null)
                    return 0;
                return Output.OriginalCaseCount > 0 ? Output.OriginalCaseCount : Output.TotalCaseCount;
            }
        }

        /// <summary>
        /// Same rule as HeadlineTotalCount, applied to outcome cases: OriginalOutcomeCaseCount when
        /// positive, else OutcomeCaseCount.
        /// </summary>
        private int HeadlineOutcomeCount
        {
            get
            {
                if (Output == null)
                    return 0;
                return Output.OriginalOutcomeCaseCount > 0 ? Output.OriginalOutcomeCaseCount : Output.OutcomeCaseCount;
            }
        }

        /// <summary>
        /// Scans AdjudicatedRules in stored order and returns the first rule with Lift of at least
        /// 1.5 and positive AvoidableCases. For example, lifts 1.2 (avoidable 40), 1.8 (avoidable
        /// 0) and 2.1 (avoidable 15) pick the third rule. The returned object is compared by
        /// reference in BuildRenderTree to skip it in the "show all drivers" list.
        /// </summary>
        private AdjudicatedRule HeadlineFinding
        {
            get
            {
                if (Output == null || Output.AdjudicatedRules.Count == 0)
                    return null;

                // Prefer the first rule with material lift. Fall back to #1
                // so users still see something even in a flat dataset.
                foreach (var adjudicated in Output.AdjudicatedRules)
                {
                    if (adjudicated.Rule.Lift >= HeadlineLiftFloor &&
                        adjudicated.Rule.AvoidableCases > 0)
                        return adjudicated;
                }

                // The fallback can return a rule with zero avoidable cases. BuildHeadlineText has
                // a separate sentence for that case.
                return Output.AdjudicatedRules[0];
            }
        }

        /// <summary>
        /// Gates the whole Diagnostics section. Each of the three parts inside it is still checked
        /// on its own before it is drawn.
        /// </summary>
        private bool HasDiagnostics
        {
            get
            {
                if (Output == null)
                    return false;
                return Output.ExcludedColumns.Count > 0 ||
                       Output.IncludedColumns.Count > 0 ||
                       Output.SuppressedDefinitionalRuleCount > 0;
            }
        }

        /// <summary>
        /// Subscribes to block execution so the view reloads when the block runs again. Dispose
        /// unsubscribes.
        /// </summary>
        protected override void OnInitialized()
        {
            try
            {
                DisplaySettings = new CalculatorCausalAnalysisDisplaySettings();

                // With no block there is no subscription, and Dispose applies the same null check
                // before unsubscribing.
                if (ExistingBlock != null)
                    ExistingBlock.ExecutedEvent += HandleOnBlockExecuted;
            }
            catch (Exception ex)
            {
                // Failures are reported through RaiseException instead of escaping component
                // initialization.
                RaiseException(ex);
            }
        }

        public void Dispose()
        {
            // Removing the handler stops the block from calling LoadData and StateHasChanged on
            // this component after it leaves the page.
            if (ExistingBlock != null)
                ExistingBlock.ExecutedEvent -= HandleOnBlockExecuted;
        }

        /// <summary>
        /// Loading is deferred to the first completed render and runs on the thread pool. The
        /// initial render therefore shows nothing until the task finishes.
        /// </summary>
        protected override void OnAfterRender(bool firstRender)
        {
            if (!firstRender)
                return;

            Task.Run(async () =>
            {
                try
                {
                    LoadData();
                    // Set after LoadData, so the render guard sees either Ready false or the
                    // loaded fields. Output can still be null here, which the guard also checks.
                    Ready = true;

                    await Task.Delay(1);
                    // The task runs off the renderer's dispatcher, so the re-render is marshalled
                    // back through InvokeAsync.
                    await InvokeAsync(StateHasChanged);
                }
                catch (Exception ex)
                {
                    // The task is not awaited, so exceptions must be caught inside it and
                    // forwarded, or they would go unobserved.
                    RaiseException(ex);
                }
            });
        }

        /// <summary>
        /// Runs on whatever thread raises ExecutedEvent. The InvokeAsync task is not awaited, so
        /// only exceptions from LoadData itself reach the catch.
        /// </summary>
        private void HandleOnBlockExecuted(BaseBlock block)
        {
            try
            {
                LoadData();
                InvokeAsync(StateHasChanged);
            }
            catch (Exception ex)
            {
                RaiseException(ex);
            }
        }

        private void LoadData()
        {
            // Both as-casts yield null for a block or output of another type instead of throwing,
            // which leaves Output null.
            CalculatorBlock calcBlock = ExistingBlock as CalculatorBlock;
            Output = calcBlock?.OutputData as CalculatorCausalAnalysisOutput;

            if (Output == null)
                return;

            OutcomeDisplayName = string.IsNullOrEmpty(Output.OutcomeName)
                ? "the selected outcome"
                : Output.OutcomeName;

            // Only the first table feeds the driver grid. Any further tables are not displayed.
            if (Output.Tables != null && Output.Tables.Length > 0)
                DriversGridData = Output.Tables[0];
        }

        /// <summary>
        /// Formats with the invariant culture. For example, AvoidableCases 41.6 rounds to 42,
        /// RateInRule 0.234 becomes "23.4 %", BaselineRate 0.1 becomes "10.0 %" and Lift 2.34
        /// becomes "2.3".
        /// </summary>
        private string BuildHeadlineText(AdjudicatedRule adj)
        {
            DriverRule r = adj.Rule;
            var inv = System.Globalization.CultureInfo.InvariantCulture;
            string outcome = OutcomeDisplayName;
            long avoidable = (long) System.Math.Round(r.AvoidableCases);
            string rateInPct = r.RateInRule.ToString("P1", inv);
            string baselinePct = r.BaselineRate.ToString("P1", inv);
            string liftStr = r.Lift.ToString("F1", inv);

            // The test is on the rounded value, so AvoidableCases of 0.4 rounds to 0 and takes the
            // shorter sentence without a preventable count.
            if (avoidable > 0)
            {
                return string.Format(inv,
                    "Cases matching this rule could account for ~{0:N0} preventable {1} occurrence(s). " +
                    "This group's rate is {2} vs. a {3} baseline ({4}x lift over {5:N0} cases).",
                    avoidable, outcome, rateInPct, baselinePct, liftStr, r.CaseCount);
            }

            return string.Format(inv,
                "Cases matching this rule have a {0} {1} rate ({2}x baseline) across {3:N0} cases.",
                rateInPct, outcome, liftStr, r.CaseCount);
        }

        /// <summary>
        /// Maps each exclusion reason to a short label for the Diagnostics list. Any reason without
        /// a case falls back to the enum member's name.
        /// </summary>
        private static string FormatExclusionReason(valdetor.Engine.FilterAndCalculator.Algorithm.Causality.ColumnSelection.ColumnExclusionReason reason)
        {
            switch (reason)
            {
                case valdetor.Engine.FilterAndCalculator.Algorithm.Causality.ColumnSelection.ColumnExclusionReason.Constant:
                    return "constant value";
                case valdetor.Engine.FilterAndCalculator.Algorithm.Causality.ColumnSelection.ColumnExclusionReason.AllNull:
                    return "all values null";
                case valdetor.Engine.FilterAndCalculator.Algorithm.Causality.ColumnSelection.ColumnExclusionReason.IdShapedName:
                    return "id-shaped name";
                case valdetor.Engine.FilterAndCalculator.Algorithm.Causality.ColumnSelection.ColumnExclusionReason.HighCardinality:
                    return "too many distinct values";
                case valdetor.Engine.FilterAndCalculator.Algorithm.Causality.ColumnSelection.ColumnExclusionReason.RawTimestamp:
                    return "raw timestamp";
                case valdetor.Engine.FilterAndCalculator.Algorithm.Causality.ColumnSelection.ColumnExclusionReason.DefinitionalMatch:
                    return "definitional match";
                case valdetor.Engine.FilterAndCalculator.Algorithm.Causality.ColumnSelection.ColumnExclusionReason.CaseIdColumn:
                    return "case-id column";
                case valdetor.Engine.FilterAndCalculator.Algorithm.Causality.ColumnSelection.ColumnExclusionReason.Hidden:
                    return "hidden";
                case valdetor.Engine.FilterAndCalculator.Algorithm.Causality.ColumnSelection.ColumnExclusionReason.UnsupportedType:
                    return "unsupported data type";
                default:
                    return reason.ToString();
            }
        }

        /// <summary>
        /// Returns Tailwind classes for the badge pill. Correlational and any unlisted badge share
        /// the same muted style.
        /// </summary>
        private static string GetBadgeClass(CausalBadge badge)
        {
            switch (badge)
            {
                case CausalBadge.Causal:
                    return "tw-bg-green-100 tw-text-green-800";
                case CausalBadge.LikelyCausal:
                    return "tw-bg-yellow-100 tw-text-yellow-800";
                case CausalBadge.Associated:
                    return "tw-bg-blue-100 tw-text-blue-800";
                case CausalBadge.Correlational:
                    return "tw-bg-headertext-inactive/20 tw-text-headertext-inactive";
                default:
                    return "tw-bg-headertext-inactive/20 tw-text-headertext-inactive";
            }
        }

        /// <summary>
        /// Badge values not listed here are labelled "Unknown".
        /// </summary>
        private static string GetBadgeLabel(CausalBadge badge)
        {
            switch (badge)
            {
                case CausalBadge.Causal:
                    return "Causal";
                case CausalBadge.LikelyCausal:
                    return "Likely Causal";
                case CausalBadge.Associated:
                    return "Associated";
                case CausalBadge.Correlational:
                    return "Correlational";
                default:
                    return "Unknown";
            }
        }

        /// <summary>
        /// Renders nothing until the block exists, the first load has finished, and the output is
        /// of the expected type.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            if (ExistingBlock == null || !Ready || Output == null)
                return;

            // Sequence numbers are literal constants per call site. Loops reuse the same numbers
            // on every iteration, as the Blazor diffing algorithm expects.
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "tw-p-4");

            // The case-count summary and sampling note are left out on dashboards and in export
            // mode. The findings and diagnostics below are still drawn.
            if (!IsDisplayingOnDashboard && !IsExportMode)
            {
                builder.OpenElement(2, "div");
                builder.AddAttribute(3, "class", "tw-mb-4");

                builder.OpenElement(4, "p");
                builder.AddAttribute(5, "class", "tw-text-sm tw-text-bodytext");
                builder.OpenElement(6, "b");
                // These counts format with the current culture's "N0", unlike BuildHeadlineText,
                // which uses the invariant culture.
                builder.AddContent(7, HeadlineOutcomeCount.ToString("N0"));
                builder.CloseElement();
                builder.AddContent(8, " of ");
                builder.OpenElement(9, "b");
                builder.AddContent(10, HeadlineTotalCount.ToString("N0"));
                builder.CloseElement();
                builder.AddContent(11, " cases have ");
                builder.AddContent(12, OutcomeDisplayName);
                builder.AddMarkupContent(13, " (");
                builder.OpenElement(14, "b");
                builder.AddContent(15, $"{Output.BaselineRate:P1}");
                builder.CloseElement();
                builder.AddMarkupContent(16, " baseline rate).");
                builder.CloseElement();

                // The sample note reports OriginalCaseCount directly, without the fallback that
                // HeadlineTotalCount applies.
                if (Output.WasSampled)
                {
                    builder.OpenElement(17, "p");
                    builder.AddAttribute(18, "class", "tw-text-xs tw-text-bodytext/70 tw-mt-1");
                    builder.AddMarkupContent(19, "Analyzed a random sample of ");
                    builder.OpenElement(20, "b");
                    builder.AddContent(21, Output.SampleSize.ToString("N0"));
                    builder.CloseElement();
                    builder.AddContent(22, " of ");
                    builder.OpenElement(23, "b");
                    builder.AddContent(24, Output.OriginalCaseCount.ToString("N0"));
                    builder.CloseElement();
                    builder.AddMarkupContent(25, " total cases.");
                    builder.CloseElement();
                }

                builder.CloseElement();
            }

            // With no rules, one of two messages is shown. IsEmptyAfterFdr selects a fixed "no
            // significant drivers" message; otherwise the result's message is used, or a generic
            // text when Result is null.
            if (Output.AdjudicatedRules.Count == 0)
            {
                builder.OpenElement(26, "div");
                builder.AddAttribute(27, "class", "tw-p-4 tw-rounded tw-border tw-border-primary/30 tw-bg-background");

                if (Output.IsEmptyAfterFdr)
                {
                    builder.AddMarkupContent(28, "<p>No drivers met the significance thresholds in this dataset.</p>");
                    builder.AddMarkupContent(29, "<p class=\"tw-text-sm tw-text-bodytext/70 tw-mt-2\">Try a broader outcome filter or include more attributes in the dataset.</p>");
                }
                else
                {
                    builder.OpenElement(30, "p");
                    builder.AddContent(31, Output.Result?.GetFullMessage() ?? "No rules available.");
                    builder.CloseElement();
                }

                builder.CloseElement();
            }
            else
            {
                AdjudicatedRule headline = HeadlineFinding;
                if (headline != null)
                {
                    builder.OpenElement(32, "div");
                    builder.AddAttribute(33, "class", "tw-mb-4 tw-rounded-lg tw-border tw-border-primary/40 tw-bg-primary/5 tw-p-5 tw-shadow-sm");

                    builder.OpenElement(34, "div");
                    builder.AddAttribute(35, "class", "tw-flex tw-items-start tw-justify-between tw-mb-2");
                    builder.AddMarkupContent(36, "<div class=\"tw-text-xs tw-font-semibold tw-uppercase tw-tracking-wide tw-text-primary/80\">Top Finding</div>");
                    builder.OpenElement(37, "span");
                    builder.AddAttribute(38, "class", "tw-px-3 tw-py-1 tw-rounded-full tw-text-xs tw-font-medium " + GetBadgeClass(headline.Badge));
                    builder.AddContent(39, GetBadgeLabel(headline.Badge));
                    builder.CloseElement();
                    builder.CloseElement();

                    builder.OpenElement(41, "h3");
                    builder.AddAttribute(42, "class", "tw-text-lg tw-font-semibold tw-text-primary tw-mb-2");
                    builder.AddContent(43, headline.Rule.Description);
                    builder.CloseElement();

                    builder.OpenElement(45, "p");
                    builder.AddAttribute(46, "class", "tw-text-sm tw-leading-relaxed tw-text-bodytext");
                    builder.AddContent(47, BuildHeadlineText(headline));
                    builder.CloseElement();

                    builder.CloseElement();
                }

                // The count shown is Count - 1 because exactly one rule, the headline, is skipped
                // in the loop below. HeadlineFinding always returns an element of this list when
                // it is non-empty.
                if (Output.AdjudicatedRules.Count > 1)
                {
                    builder.OpenElement(48, "details");
                    builder.AddAttribute(49, "class", "tw-mb-4");

                    builder.OpenElement(50, "summary");
                    builder.AddAttribute(51, "class", "tw-cursor-pointer tw-text-sm tw-font-medium tw-text-primary tw-mb-2");
                    builder.AddMarkupContent(52, "Show all drivers (");
                    builder.AddContent(53, Output.AdjudicatedRules.Count - 1);
                    builder.AddMarkupContent(54, " more)");
                    builder.CloseElement();

                    builder.OpenElement(56, "div");
                    builder.AddAttribute(57, "class", "tw-mt-2 tw-space-y-2");

                    for (int index = 0; index < Output.AdjudicatedRules.Count; index++)
                    {
                        AdjudicatedRule driver = Output.AdjudicatedRules[index];
                        if (driver == headline)
                            continue;

                        // Narratives are matched to rules by position. A rule beyond the end of
                        // Narratives gets an empty paragraph rather than an exception.
                        string narrative = index < Output.Narratives.Count ? Output.Narratives[index] : string.Empty;

                        builder.OpenElement(58, "div");
                        builder.AddAttribute(59, "class", "tw-border tw-rounded-md tw-p-3 tw-bg-background");

                        builder.OpenElement(60, "div");
                        builder.AddAttribute(61, "class", "tw-flex tw-items-center tw-justify-between tw-mb-1");
                        builder.OpenElement(62, "h4");
                        builder.AddAttribute(63, "class", "tw-text-sm tw-font-medium tw-text-primary");
                        builder.AddContent(64, driver.Rule.Description);
                        builder.CloseElement();
                        builder.OpenElement(66, "span");
                        builder.AddAttribute(67, "class", "tw-px-2 tw-py-0.5 tw-rounded-full tw-text-xs " + GetBadgeClass(driver.Badge));
                        builder.AddContent(68, GetBadgeLabel(driver.Badge));
                        builder.CloseElement();
                        builder.CloseElement();

                        builder.OpenElement(70, "p");
                        builder.AddAttribute(71, "class", "tw-text-xs tw-text-bodytext/80");
                        builder.AddContent(72, narrative);
                        builder.CloseElement();

                        builder.CloseElement();
                    }

                    builder.CloseElement();
                    builder.CloseElement();
                }

                builder.OpenElement(73, "details");
                builder.AddAttribute(74, "class", "tw-mb-4");
                builder.AddMarkupContent(75, "<summary class=\"tw-cursor-pointer tw-text-sm tw-font-medium tw-text-primary tw-mb-2\">Show full driver table</summary>");

                builder.OpenElement(76, "div");
                builder.AddAttribute(77, "class", "tw-w-full tw-h-96 tw-mt-2");
                // The fixed-height container is rendered even without grid data, so the section
                // keeps its layout when there are no tables.
                if (DriversGridData != null)
                {
                    builder.OpenComponent<SuperDataTableGrid>(78);
                    builder.AddComponentParameter(79, "GridData", DriversGridData);
                    builder.AddComponentParameter(80, "EnableSearch", true);
                    builder.AddComponentParameter(81, "EnableSort", true);
                    builder.AddComponentParameter(82, "EnableFooter", true);
                    builder.AddComponentParameter(83, "EnableExport", true);
                    builder.CloseComponent();
                }
                builder.CloseElement();

                builder.CloseElement();
            }

            if (HasDiagnostics)
            {
                builder.OpenElement(84, "details");
                builder.AddAttribute(85, "class", "tw-text-xs tw-text-bodytext/70 tw-border-t tw-border-primary/20 tw-pt-3");
                builder.AddMarkupContent(86, "<summary class=\"tw-cursor-pointer tw-font-medium\">Diagnostics</summary>");

                builder.OpenElement(87, "div");
                builder.AddAttribute(88, "class", "tw-mt-2 tw-space-y-2");

                if (Output.IncludedColumns.Count > 0)
                {
                    builder.OpenElement(89, "p");
                    builder.OpenElement(90, "b");
                    builder.AddContent(91, "Analyzed ");
                    builder.AddContent(92, Output.IncludedColumns.Count);
                    builder.AddContent(93, " attribute(s):");
                    builder.CloseElement();
                    builder.AddMarkupContent(94, " ");
                    builder.AddContent(95, string.Join(", ", Output.IncludedColumns));
                    builder.CloseElement();
                }

                if (Output.ExcludedColumns.Count > 0)
                {
                    builder.OpenElement(96, "div");

                    builder.OpenElement(97, "p");
                    builder.AddAttribute(98, "class", "tw-mb-1");
                    builder.OpenElement(99, "b");
                    builder.AddContent(100, "Excluded ");
                    builder.AddContent(101, Output.ExcludedColumns.Count);
                    builder.AddContent(102, " attribute(s):");
                    builder.CloseElement();
                    builder.CloseElement();

                    builder.OpenElement(104, "ul");
                    builder.AddAttribute(105, "class", "tw-list-disc tw-pl-5 tw-space-y-0.5");
                    foreach (var exclusion in Output.ExcludedColumns)
                    {
                        builder.OpenElement(106, "li");
                        builder.OpenElement(107, "span");
                        builder.AddAttribute(108, "class", "tw-font-medium");
                        builder.AddContent(109, exclusion.ColumnName);
                        builder.CloseElement();
                        builder.AddMarkupContent(110, " - ");
                        builder.AddContent(111, FormatExclusionReason(exclusion.Reason));
                        // The detail text is appended in parentheses only when it is non-empty.
                        if (!string.IsNullOrEmpty(exclusion.Detail))
                        {
                            builder.OpenElement(112, "span");
                            builder.AddContent(113, " (");
                            builder.AddContent(114, exclusion.Detail);
                            builder.AddContent(115, ")");
                            builder.CloseElement();
                        }
                        builder.CloseElement();
                    }
                    builder.CloseElement();

                    builder.CloseElement();
                }

                // The explanatory text describes the count as rules matching nearly every outcome
                // case and nearly no other case. This count is reported only here, not listed as
                // drivers.
                if (Output.SuppressedDefinitionalRuleCount > 0)
                {
                    builder.OpenElement(116, "p");
                    builder.OpenElement(117, "b");
                    builder.AddContent(118, "Suppressed ");
                    builder.AddContent(119, Output.SuppressedDefinitionalRuleCount);
                    builder.AddContent(120, " tautological rule(s)");
                    builder.CloseElement();
                    builder.AddMarkupContent(121, " (rules that match nearly every outcome case AND nearly no non-outcome case - definitional, not findings).");
                    builder.CloseElement();
                }

                builder.CloseElement();
                builder.CloseElement();
            }

            // Closes the outer padded div opened at the top of BuildRenderTree.
            builder.CloseElement();
        }
    }
}

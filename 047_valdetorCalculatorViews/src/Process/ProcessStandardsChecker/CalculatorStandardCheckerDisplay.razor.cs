/*
 * A Blazor panel that runs a CalculatorStandardChecker over the case view of its calculator block
 * and shows the result. On initialization it subscribes to the block's executed event and computes
 * once. Each later execution recomputes the output, and Dispose removes the subscription.
 * Rendering shows a heading, three IssueDisplay sections (mandatory, derived and recommended
 * attributes), then one line per missing activity. Exceptions from setup or recomputation are
 * passed to RaiseException rather than thrown.
 */
using valdetor.BlockViews;
using valdetor.Engine.Blocks;
using valdetor.Engine.FilterAndCalculator.Calculator.Process;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using System;
using System.Collections.Generic;
using System.Linq;

namespace valdetor.CalculatorViews.Process.ProcessStandardsChecker {
    public class CalculatorStandardCheckerDisplay : ValdetorViewBase, ICalculatorDashboardPanel, IDisposable {
        public CalculatorStandardChecker StandardsChecker { get; set; }
        /// <summary>
        /// Output last computed for this instance's block.
        /// </summary>
        public CalculatorStandardCheckerOutput StandardsCheckerOutput { get; private set; }

        protected override void OnInitialized() {
            try {
                if (ExistingBlock != null) {
                    // The handler is attached only when a block exists, and Dispose repeats the
                    // same null check, so it detaches only what could have been attached.
                    ExistingBlock.ExecutedEvent += OnBlockExecuted;

                    SetData();
                }
            }
            catch (Exception ex) {
                RaiseException(ex);
            }
        }

        /// <summary>
        /// The block argument is ignored; the output is always rebuilt from ExistingBlock.
        /// </summary>
        private void OnBlockExecuted(BaseBlock block) => SetData();

        /// <summary>
        /// Detaching the handler stops the block's event from keeping a reference to this disposed
        /// component.
        /// </summary>
        public void Dispose() {
            if (ExistingBlock != null)
                ExistingBlock.ExecutedEvent -= OnBlockExecuted;
        }

        /// <summary>
        /// A new checker is created on each run, so nothing carries over between runs. If
        /// ExistingBlock is not a CalculatorBlock, calc is null and the access throws;
        /// RaiseException gets the error and the previous output stays in place.
        /// </summary>
        private void SetData() {
            try {
                var calc = ExistingBlock as CalculatorBlock;
                StandardsChecker = new CalculatorStandardChecker();
                StandardsCheckerOutput = StandardsChecker.Calculate(calc.OutputCaseView);
            }
            catch (Exception ex) {
                RaiseException(ex);
            }
        }

        /// <summary>
        /// The scroll class is added only on the dashboard, so the panel scrolls inside its tile
        /// there.
        /// </summary>
        private string GetDisplayStyle() {
            if (!IsDisplayingOnDashboard)
                return "";
            return "tw-overflow-y-auto";
        }

        /// <summary>
        /// The panel offers no alternative display types, so the list is empty and the current type
        /// and settings are empty strings.
        /// </summary>
        public List<string> GetDashboardPanelDisplayTypes() {
            return new List<string> { };
        }

        public string GetCurrentDisplayType() {
            return string.Empty;
        }

        public string GetCurrentDisplaySettings() {
            return string.Empty;
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder) {
            // Until a calculation succeeds, only a placeholder is rendered.
            if (StandardsCheckerOutput == null) {
                builder.AddMarkupContent(0, "<div>No data</div>");
                return;
            }

            builder.OpenElement(1, "div");
            builder.AddAttribute(2, "id", $"block-display-{ExistingBlock.BlockId}");
            builder.AddAttribute(3, "class", "tw-h-full tw-flex-1 " + GetDisplayStyle());
            builder.AddMarkupContent(4, "<div class=\"tw-text-secondary tw-font-Poppins tw-font-medium tw-my-4\">Calculator Standard Output</div>");

            // Each section sits in its own region, so IssueDisplay's sequence numbers can restart
            // at 0 without clashing with this tree.
            AddIssueDisplay(builder, 5, StandardsCheckerOutput.MandatoryIssues, "Mandatory Attributes", StandardsCheckerOutput.MandatoryCount);
            AddIssueDisplay(builder, 6, StandardsCheckerOutput.DerivedIssues, "Derived Attributes", StandardsCheckerOutput.DerivedCount);
            AddIssueDisplay(builder, 7, StandardsCheckerOutput.RecommendedIssues, "Recommended Attributes", StandardsCheckerOutput.RecommendedCount);

            builder.AddMarkupContent(8, "<div class=\"tw-text-secondary tw-font-Poppins tw-my-2\">Missing Activities</div>");
            // Calculated activities also list their required attributes, joined with commas, e.g.
            // "Name: X: Calculated based on [A,B]".
            foreach (var issue in StandardsCheckerOutput.ActivityIssues) {
                builder.OpenElement(9, "div");
                if (issue.Activity.IsCalculated)
                    builder.AddContent(10, "Name: " + issue.Activity.Name + ": Calculated based on [" + string.Join(",", issue.Activity.RequiredAttributes) + "]");
                else
                    builder.AddContent(11, "Name: " + issue.Activity.Name);
                builder.CloseElement();
            }

            builder.CloseElement();
        }

        private static void AddIssueDisplay(RenderTreeBuilder builder, int sequence, ValdetorAttributeIssue[] issues, string outText, int totalCount) {
            builder.OpenRegion(sequence);
            builder.OpenComponent<IssueDisplay>(0);
            builder.AddComponentParameter(1, "Issues", issues);
            builder.AddComponentParameter(2, "OutText", outText);
            builder.AddComponentParameter(3, "TotalCount", totalCount);
            builder.CloseComponent();
            builder.CloseRegion();
        }
    }
}

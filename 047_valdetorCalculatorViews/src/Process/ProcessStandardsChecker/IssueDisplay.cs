/*
 * Renders one category of attribute issues: a single "all available" line when there are none,
 * otherwise a "Missing n of total" header followed by one line per issue.
 */
using valdetor.Engine.FilterAndCalculator.Calculator.Process;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using System;
using System.Linq;

namespace valdetor.CalculatorViews.Process.ProcessStandardsChecker {
    public class IssueDisplay : ComponentBase {
        [Parameter]
        public ValdetorAttributeIssue[] Issues { get; set; } 
        [Parameter]
        public string OutText { get; set; }
        [Parameter]
        public int TotalCount { get; set; }
        protected override void OnInitialized() {
            base.OnInitialized();
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder) {
            // Issues must not be null, because Any throws on null. An empty array takes this short
            // path and never shows the per-issue lines.
            if (!Issues.Any()) {
                builder.OpenElement(0, "div");
                builder.AddContent(1, $"--- {OutText} - All {TotalCount} attributes available");
                builder.CloseElement();
                return;
            }

            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "tw-font-Roboto tw-my-2");
            // For example, two issues with TotalCount 5 and OutText "Mandatory Attributes" give
            // "--- Mandatory Attributes - Missing 2 of 5".
            builder.AddContent(4, $"--- {OutText} - Missing {Issues.Count()} of {TotalCount}");
            builder.CloseElement();

            foreach (var issue in Issues) {
                builder.OpenElement(5, "div");
                builder.AddContent(6, $"Name: {issue.AttributeName} (Type: {issue.AttributeType}) - (Issue: {issue.IssueText})");
                builder.CloseElement();
            }
        }
    }
}

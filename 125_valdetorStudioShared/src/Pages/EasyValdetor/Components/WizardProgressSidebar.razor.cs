/*
 * Draws the wizard's side navigation: a header, one button per step definition, a footer with a
 * progress count and bar, and a switch to advanced mode. Every piece of state comes from
 * parameters: the current index and the sets of completed and skipped indexes. The component only
 * reports clicks back through OnStepClick and OnAdvancedModeClick, and the parent changes the step
 * and re-renders it. Each step's look and whether it can be clicked come from comparing its Index
 * with CurrentStep and checking whether it is in either set. Progress is measured against one
 * fewer than the number of step definitions.
 */
using System.Collections.Generic;
using System.Globalization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using valdetor.Studio.Shared.Resources;

namespace valdetor.Studio.Shared.Pages.EasyValdetor.Components
{
    public class WizardProgressSidebar : ComponentBase
    {
        [Inject]
        private IStringLocalizer<SharedResources> L { get; set; }

        /// <summary>
        /// Step definitions, drawn in list order. Each Index is compared with CurrentStep and
        /// looked up in both sets, so all of them must use the same numbering. The default is
        /// empty, which renders no step buttons and 0% progress.
        /// </summary>
        [Parameter]
        public List<EasyValdetorWizard.WizardStepDefinition> Steps { get; set; } = new();

        [Parameter]
        public int CurrentStep { get; set; }

        /// <summary>
        /// Indexes of finished steps. Its Count drives the footer text and bar, and being in this
        /// set shows the green check and makes the step reachable.
        /// </summary>
        [Parameter]
        public HashSet<int> CompletedSteps { get; set; } = new();

        /// <summary>
        /// Indexes of skipped steps, which stay reachable. A step in both sets is shown as
        /// completed, because completion is checked first.
        /// </summary>
        [Parameter]
        public HashSet<int> SkippedSteps { get; set; } = new();

        [Parameter]
        public EventCallback<int> OnStepClick { get; set; }

        [Parameter]
        public EventCallback OnAdvancedModeClick { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "tw-flex tw-flex-col tw-h-full tw-font-Poppins");

            // Header
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "tw-p-6 tw-border-b tw-border-containerwrapper");
            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "tw-flex tw-items-center tw-space-x-3");
            builder.AddMarkupContent(6, "<div class=\"tw-w-10 tw-h-10 tw-rounded-full tw-bg-primary tw-flex tw-items-center tw-justify-center\"><i class=\"fas fa-magic tw-text-white\"></i></div>\r\n            ");
            builder.OpenElement(7, "div");
            // The product title is fixed markup, while the subtitle below it is localized.
            builder.AddMarkupContent(8, "<h2 class=\"tw-font-bold tw-text-lg tw-text-headertext\">Easy valdetor</h2>\r\n                ");
            builder.OpenElement(9, "p");
            builder.AddAttribute(10, "class", "tw-text-xs tw-text-bodytext");
            builder.AddContent(11, L["EasyValdetor.Sidebar.GuidedSetup"].Value);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            // Step list
            builder.AddMarkupContent(12, "\r\n\r\n    \r\n    ");
            builder.OpenElement(13, "div");
            builder.AddAttribute(14, "class", "tw-flex-1 tw-overflow-y-auto tw-py-4");
            builder.OpenElement(15, "nav");
            builder.AddAttribute(16, "class", "tw-px-4 tw-space-y-1");

            // Each lambda below captures this iteration's step, so a click reports the correct
            // Index.
            foreach (var step in Steps)
            {
                var isCurrent = step.Index == CurrentStep;
                var isCompleted = CompletedSteps.Contains(step.Index);
                var isSkipped = SkippedSteps.Contains(step.Index);
                // A step is reachable if it is at or before the current one, or if it was
                // completed or skipped. The single | evaluates all three operands but gives the
                // same result as ||.
                var isReachable = step.Index <= CurrentStep | isCompleted | isSkipped;
                // A step is locked only when it is unreachable and at least two past the current
                // step, so the next step stays clickable. Example with CurrentStep 2: step 1 is
                // enabled, step 3 is enabled, and step 4 is disabled unless it is in either set.
                var isLocked = !isReachable && step.Index > CurrentStep + 1;

                builder.OpenElement(17, "button");
                // A click sends the step Index to the parent, which decides whether to move there.
                // A disabled button raises no click in the browser.
                builder.AddAttribute(18, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnStepClick.InvokeAsync(step.Index)));
                // Blazor leaves out a boolean attribute set to false, so unlocked buttons carry no
                // disabled attribute at all.
                builder.AddAttribute(19, "disabled", isLocked);
                // Colour depends on whether the step is current, and cursor and opacity depend on
                // whether it is locked. The current step is always reachable, so it never gets the
                // dimmed style.
                builder.AddAttribute(20, "class", "tw-w-full tw-flex tw-items-center tw-space-x-3 tw-p-3 tw-rounded-lg tw-transition-all "
                    + (isCurrent ? "tw-bg-primary tw-text-white" : "tw-text-bodytext hover:tw-bg-containerwrapper") + " "
                    + (isLocked ? "tw-opacity-50 tw-cursor-not-allowed" : "tw-cursor-pointer"));

                // Step indicator
                builder.OpenElement(21, "div");
                builder.AddAttribute(22, "class", "tw-relative tw-flex-shrink-0");
                // The indicator checks completed first, then skipped, then current, and falls back
                // to a numbered circle. A completed current step therefore shows a check mark, not
                // its own icon.
                if (isCompleted)
                {
                    builder.AddMarkupContent(23, "<div class=\"tw-w-8 tw-h-8 tw-rounded-full tw-bg-green-500 tw-flex tw-items-center tw-justify-center\"><i class=\"fas fa-check tw-text-white tw-text-sm\"></i></div>");
                }
                else if (isSkipped)
                {
                    builder.AddMarkupContent(24, "<div class=\"tw-w-8 tw-h-8 tw-rounded-full tw-bg-yellow-500 tw-flex tw-items-center tw-justify-center\"><i class=\"fas fa-forward tw-text-white tw-text-sm\"></i></div>");
                }
                else if (isCurrent)
                {
                    builder.OpenElement(25, "div");
                    builder.AddAttribute(26, "class", "tw-w-8 tw-h-8 tw-rounded-full tw-bg-white tw-flex tw-items-center tw-justify-center");
                    builder.OpenElement(27, "i");
                    // The step's own icon classes are drawn in the primary colour on a white disc,
                    // so they stand out against the highlighted button.
                    builder.AddAttribute(28, "class", step.Icon + " tw-text-primary tw-text-sm");
                    builder.CloseElement();
                    builder.CloseElement();
                }
                else
                {
                    builder.OpenElement(29, "div");
                    builder.AddAttribute(30, "class", "tw-w-8 tw-h-8 tw-rounded-full tw-border-2 tw-border-headertext/20 tw-flex tw-items-center tw-justify-center");
                    builder.OpenElement(31, "span");
                    builder.AddAttribute(32, "class", "tw-text-sm tw-font-medium");
                    // Shows the one-based position, for example Index 0 shown as 1.
                    builder.AddContent(33, step.Index + 1);
                    builder.CloseElement();
                    builder.CloseElement();
                }
                builder.CloseElement();

                // Step text
                builder.AddMarkupContent(34, "\r\n\r\n                    \r\n                    ");
                builder.OpenElement(35, "div");
                builder.AddAttribute(36, "class", "tw-flex-1 tw-text-left");
                builder.OpenElement(37, "div");
                builder.AddAttribute(38, "class", "tw-font-medium tw-text-sm " + (isCurrent ? "tw-text-white" : ""));
                builder.AddContent(39, step.Name);
                builder.CloseElement();
                // Only the current step shows its description. The other rows show just the name.
                if (isCurrent)
                {
                    builder.OpenElement(40, "div");
                    builder.AddAttribute(41, "class", "tw-text-xs tw-opacity-80");
                    builder.AddContent(42, step.Description);
                    builder.CloseElement();
                }
                builder.CloseElement();

                // The trailing label follows the same completed-before-skipped order as the
                // indicator, so the two never disagree.
                if (isCompleted)
                {
                    builder.OpenElement(43, "span");
                    builder.AddAttribute(44, "class", "tw-text-xs tw-text-green-500 tw-font-medium");
                    builder.AddContent(45, L["EasyValdetor.Sidebar.Done"].Value);
                    builder.CloseElement();
                }
                else if (isSkipped)
                {
                    builder.OpenElement(46, "span");
                    builder.AddAttribute(47, "class", "tw-text-xs tw-text-yellow-500 tw-font-medium");
                    builder.AddContent(48, L["EasyValdetor.Summary.Skipped"].Value);
                    builder.CloseElement();
                }

                builder.CloseElement();
            }

            builder.CloseElement();
            builder.CloseElement();

            // Footer
            builder.AddMarkupContent(49, "\r\n\r\n    \r\n    ");
            builder.OpenElement(50, "div");
            builder.AddAttribute(51, "class", "tw-p-4 tw-border-t tw-border-containerwrapper tw-space-y-3");

            builder.OpenElement(52, "div");
            builder.AddAttribute(53, "class", "tw-space-y-2");
            builder.OpenElement(54, "div");
            builder.AddAttribute(55, "class", "tw-flex tw-justify-between tw-text-xs tw-text-bodytext");
            builder.OpenElement(56, "span");
            builder.AddContent(57, L["EasyValdetor.Sidebar.Progress"].Value);
            builder.CloseElement();
            builder.AddMarkupContent(58, "\r\n                ");
            builder.OpenElement(59, "span");
            // Shows the completed count against Steps.Count - 1, the same total the bar uses. For
            // example, five definitions with two completed read as 2 of 4.
            builder.AddContent(60, L["EasyValdetor.Sidebar.StepsCount", CompletedSteps.Count, Steps.Count - 1].Value);
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(61, "\r\n            ");
            builder.OpenElement(62, "div");
            builder.AddAttribute(63, "class", "tw-w-full tw-bg-containerwrapper tw-rounded-full tw-h-2");
            builder.OpenElement(64, "div");
            builder.AddAttribute(65, "class", "tw-bg-primary tw-h-2 tw-rounded-full tw-transition-all");
            // Invariant culture keeps the decimal separator a dot in the CSS width, whatever the
            // user's culture. For example, 1 of 3 gives a width of 33.333...%.
            builder.AddAttribute(66, "style", "width: " + GetProgressPercentage().ToString(CultureInfo.InvariantCulture) + "%");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            builder.AddMarkupContent(67, "\r\n\r\n        \r\n        ");
            builder.OpenElement(68, "button");
            // The parent's callback is handed over directly, so no code in this component runs
            // before it.
            builder.AddAttribute(69, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnAdvancedModeClick));
            builder.AddAttribute(70, "class", "tw-w-full tw-flex tw-items-center tw-justify-center tw-space-x-2 tw-p-2 tw-text-sm tw-text-bodytext tw-border tw-border-containerwrapper tw-rounded-lg hover:tw-bg-containerwrapper tw-transition-colors");
            builder.AddMarkupContent(71, "<i class=\"fas fa-cogs\"></i>\r\n            ");
            builder.OpenElement(72, "span");
            builder.AddContent(73, L["EasyValdetor.Sidebar.SwitchToAdvancedMode"].Value);
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();

            builder.CloseElement();
        }

        /// <summary>
        /// Returns completed steps as a percentage of Steps.Count - 1. For example, five
        /// definitions with two completed give 2 / 4 * 100 = 50. With zero or one definition it
        /// returns 0 instead of dividing by zero or by a negative number.
        /// </summary>
        private double GetProgressPercentage()
        {
            if (Steps.Count <= 1) return 0;
            // Casting to double before dividing keeps the fraction. Integer division would give 0
            // until every counted step is done.
            return (double)CompletedSteps.Count / (Steps.Count - 1) * 100;
        }
    }
}

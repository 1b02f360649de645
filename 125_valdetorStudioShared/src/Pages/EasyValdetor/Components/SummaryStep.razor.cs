/*
 * Renders the last page of a setup wizard as a hand-built Blazor render tree. The page sits inside
 * a WizardStepWrapper and shows the chosen dataset, one status row for each of wizard steps 2 to
 * 5, a short list of what comes next, a note, and a progress panel. The parent passes in
 * CompletedSteps and SkippedSteps, and these choose each row's status. The Generating flag links
 * the Next button to HandleFinish: it drives the wrapper's loading state and the spinner panel
 * until OnComplete fires or an error is shown.
 */
using valdetor.DatabaseRepository.Models;
using valdetor.Studio.Shared.Resources;
using valdetor.Shared.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;

namespace valdetor.Studio.Shared.Pages.EasyValdetor.Components
{
    /// <summary>
    /// Final wizard step: shows a summary of all configurations and starts generation.
    /// </summary>
    public class SummaryStep : ComponentBase
    {
        /// <summary>
        /// The dataset being converted.
        /// </summary>
        [Parameter]
        public TblDataset? Dataset { get; set; }

        /// <summary>
        /// Invoked when generation has completed.
        /// </summary>
        [Parameter]
        public EventCallback OnComplete { get; set; }

        /// <summary>
        /// Navigate back.
        /// </summary>
        [Parameter]
        public EventCallback OnBack { get; set; }

        /// <summary>
        /// Used only in HandleFinish's catch block to show a localized error.
        /// </summary>
        [Inject] public required MessageService MessageService { get; set; }
        /// <summary>
        /// Every visible text comes from this localizer by key, and the .Value of each result is
        /// what gets rendered.
        /// </summary>
        [Inject] private IStringLocalizer<SharedResources> L { get; set; } = default!;

        /// <summary>
        /// Set of completed step indices.
        /// </summary>
        [Parameter]
        public HashSet<int> CompletedSteps { get; set; } = new();

        /// <summary>
        /// Set of skipped step indices.
        /// </summary>
        [Parameter]
        public HashSet<int> SkippedSteps { get; set; } = new();

        /// <summary>
        /// Set while HandleFinish runs. It is passed to the wrapper as IsLoading and also decides
        /// whether BuildContent adds the spinner panel.
        /// </summary>
        private bool Generating { get; set; }

        /// <summary>
        /// Builds the wrapper with Back and Next shown and Skip hidden. Back forwards to the
        /// parent's OnBack callback, and Next runs HandleFinish.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<WizardStepWrapper>(0);
            builder.AddComponentParameter(1, "Title", L["EasyValdetor.Summary.Title"].Value);
            builder.AddComponentParameter(2, "Subtitle", L["EasyValdetor.Summary.Subtitle"].Value);
            builder.AddComponentParameter(3, "ShowBack", true);
            builder.AddComponentParameter(4, "ShowSkip", false);
            builder.AddComponentParameter(5, "ShowNext", true);
            builder.AddComponentParameter(6, "NextButtonText", L["EasyValdetor.Summary.FinishAndGenerate"].Value);
            builder.AddComponentParameter(7, "IsLoading", Generating);
            // Wrapping OnBack with this component as receiver means this component re-renders
            // after the parent's handler runs.
            builder.AddComponentParameter(8, "OnBack", EventCallback.Factory.Create(this, OnBack));
            // With this component as receiver, Blazor re-renders it after HandleFinish's task
            // completes, so the Generating = false set on success is shown without an explicit
            // StateHasChanged.
            builder.AddComponentParameter(9, "OnNext", EventCallback.Factory.Create(this, HandleFinish));
            // Passing BuildContent as the ChildContent fragment gives it its own sequence-number
            // space, so its numbering restarts at 0 without clashing with the parameters above.
            builder.AddAttribute(10, "ChildContent", (RenderFragment)BuildContent);
            builder.CloseComponent();
        }

        /// <summary>
        /// Lays out the body in order: success banner, configuration summary box, next-steps list,
        /// note, and, only while Generating is true, the progress panel. Sequence numbers rise
        /// through the method because Blazor's diff matches frames by sequence.
        /// </summary>
        private void BuildContent(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "tw-space-y-6");

            // Success banner
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "tw-p-6 tw-rounded-lg tw-bg-green-50 tw-border tw-border-green-200 tw-text-center");
            builder.AddMarkupContent(4, "<div class=\"tw-w-16 tw-h-16 tw-mx-auto tw-mb-4 tw-rounded-full tw-bg-green-100 tw-flex tw-items-center tw-justify-center\"><i class=\"fas fa-check tw-text-3xl tw-text-green-600\"></i></div>");
            builder.OpenElement(5, "h2");
            builder.AddAttribute(6, "class", "tw-text-xl tw-font-bold tw-text-green-800");
            builder.AddContent(7, L["EasyValdetor.Summary.GreatJob"].Value);
            builder.CloseElement();
            builder.OpenElement(8, "p");
            builder.AddAttribute(9, "class", "tw-text-green-700 tw-mt-2");
            builder.AddContent(10, L["EasyValdetor.Summary.ClickFinish"].Value);
            builder.CloseElement();
            builder.CloseElement();

            // Configuration summary
            builder.OpenElement(11, "div");
            builder.AddAttribute(12, "class", "tw-border tw-border-containerwrapper tw-rounded-lg tw-overflow-hidden");
            builder.OpenElement(13, "div");
            builder.AddAttribute(14, "class", "tw-bg-containerwrapper-alternate tw-px-4 tw-py-3 tw-border-b tw-border-containerwrapper");
            builder.OpenElement(15, "h3");
            builder.AddAttribute(16, "class", "tw-font-semibold tw-text-headertext");
            builder.AddContent(17, L["EasyValdetor.Summary.ConfigurationSummary"].Value);
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(18, "div");
            builder.AddAttribute(19, "class", "tw-divide-y tw-divide-containerwrapper");

            // Dataset row
            builder.OpenElement(20, "div");
            builder.AddAttribute(21, "class", "tw-flex tw-items-center tw-justify-between tw-px-4 tw-py-3");
            builder.OpenElement(22, "div");
            builder.AddAttribute(23, "class", "tw-flex tw-items-center tw-space-x-3");
            builder.AddMarkupContent(24, BuildIconMarkup("tw-bg-primary/10", "fa-database tw-text-primary"));
            builder.OpenElement(25, "div");
            builder.OpenElement(26, "div");
            builder.AddAttribute(27, "class", "tw-font-medium tw-text-headertext");
            builder.AddContent(28, L["EasyValdetor.Common.Dataset"].Value);
            builder.CloseElement();
            builder.OpenElement(29, "div");
            builder.AddAttribute(30, "class", "tw-text-sm tw-text-bodytext");
            // Falls back to the NotSelected text when Dataset is null or its DatasetName is null.
            builder.AddContent(31, Dataset?.DatasetName ?? L["EasyValdetor.Summary.NotSelected"].Value);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            // The check mark depends only on Dataset being non-null, so a dataset with no name
            // still gets one next to the fallback text.
            if (Dataset != null)
            {
                builder.AddMarkupContent(32, "<div class=\"tw-text-green-600\"><i class=\"fas fa-check-circle\"></i></div>");
            }
            builder.CloseElement();

            // Each row gets its own outer sequence number (33 to 36) and a step index (2 to 5).
            // The index is looked up in CompletedSteps and SkippedSteps, so it must match the
            // indices the parent stores in those sets.
            RenderStepRow(builder, 33, "tw-bg-green-100", "fa-dollar-sign tw-text-green-600",
                "EasyValdetor.Steps.ActivityCosts", "EasyValdetor.Summary.CostPerActivity", 2);
            RenderStepRow(builder, 34, "tw-bg-blue-100", "fa-clock tw-text-blue-600",
                "EasyValdetor.Steps.Performance", "EasyValdetor.Summary.TimingThresholds", 3);
            RenderStepRow(builder, 35, "tw-bg-purple-100", "fa-check-circle tw-text-purple-600",
                "EasyValdetor.Steps.CaseClosure", "EasyValdetor.Summary.OpenVsClosed", 4);
            RenderStepRow(builder, 36, "tw-bg-orange-100", "fa-clipboard-check tw-text-orange-600",
                "EasyValdetor.Steps.Conformance", "EasyValdetor.Summary.ProcessCompliance", 5);

            builder.CloseElement();
            builder.CloseElement();

            // What happens next
            builder.OpenElement(37, "div");
            builder.AddAttribute(38, "class", "tw-border tw-border-containerwrapper tw-rounded-lg tw-p-4");
            builder.OpenElement(39, "h3");
            builder.AddAttribute(40, "class", "tw-font-semibold tw-text-headertext tw-mb-3");
            builder.AddContent(41, L["EasyValdetor.Summary.WhatHappensNext"].Value);
            builder.CloseElement();
            builder.OpenElement(42, "ul");
            builder.AddAttribute(43, "class", "tw-space-y-2 tw-text-sm tw-text-bodytext");
            RenderNextStepItem(builder, 44, "fa-cog", "EasyValdetor.Summary.WhatHappensStep1");
            RenderNextStepItem(builder, 45, "fa-play", "EasyValdetor.Summary.WhatHappensStep2");
            RenderNextStepItem(builder, 46, "fa-chart-bar", "EasyValdetor.Summary.WhatHappensStep3");
            builder.CloseElement();
            builder.CloseElement();

            // Note
            builder.OpenElement(47, "div");
            builder.AddAttribute(48, "class", "tw-p-4 tw-rounded-lg tw-bg-blue-50 tw-border tw-border-blue-200");
            builder.OpenElement(49, "div");
            builder.AddAttribute(50, "class", "tw-flex tw-items-start tw-space-x-3");
            builder.AddMarkupContent(51, "<div class=\"tw-text-blue-600 tw-mt-0.5\"><i class=\"fas fa-lightbulb\"></i></div>");
            builder.OpenElement(52, "div");
            builder.AddAttribute(53, "class", "tw-text-sm tw-text-blue-800");
            builder.AddContent(54, L["EasyValdetor.Summary.Note"].Value);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            // The panel is added only while generating. Its sequence numbers (55 to 66) are fixed,
            // so it simply appears or disappears between renders.
            if (Generating)
            {
                builder.OpenElement(55, "div");
                builder.AddAttribute(56, "class", "tw-p-6 tw-rounded-lg tw-bg-primary/5 tw-border tw-border-primary/20");
                builder.OpenElement(57, "div");
                builder.AddAttribute(58, "class", "tw-flex tw-items-center tw-justify-center tw-space-x-3");
                builder.AddMarkupContent(59, "<div class=\"tw-animate-spin\"><i class=\"fas fa-spinner tw-text-2xl tw-text-primary\"></i></div>");
                builder.OpenElement(60, "div");
                builder.OpenElement(61, "div");
                builder.AddAttribute(62, "class", "tw-font-semibold tw-text-headertext");
                builder.AddContent(63, L["EasyValdetor.Summary.Generating"].Value);
                builder.CloseElement();
                builder.OpenElement(64, "div");
                builder.AddAttribute(65, "class", "tw-text-sm tw-text-bodytext");
                builder.AddContent(66, L["EasyValdetor.Summary.MayTakeAMoment"].Value);
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            }

            builder.CloseElement();
        }

        /// <summary>
        /// Returns a raw HTML string for a round icon badge. The two class arguments are pasted in
        /// unescaped, so callers pass only fixed class names.
        /// </summary>
        private static string BuildIconMarkup(string backgroundClass, string iconClass)
        {
            return $"<div class=\"tw-w-8 tw-h-8 tw-rounded-full {backgroundClass} tw-flex tw-items-center tw-justify-center\"><i class=\"fas {iconClass} tw-text-sm\"></i></div>";
        }

        /// <summary>
        /// Opens a region at the caller's sequence number so the row can number its own frames from
        /// 0 to 17. Without it, the four calls would reuse the same numbers at one level and
        /// confuse the diff.
        /// </summary>
        private void RenderStepRow(RenderTreeBuilder builder, int sequence, string backgroundClass, string iconClass,
            string titleKey, string descriptionKey, int stepIndex)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "tw-flex tw-items-center tw-justify-between tw-px-4 tw-py-3");
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "tw-flex tw-items-center tw-space-x-3");
            builder.AddMarkupContent(4, BuildIconMarkup(backgroundClass, iconClass));
            builder.OpenElement(5, "div");
            builder.OpenElement(6, "div");
            builder.AddAttribute(7, "class", "tw-font-medium tw-text-headertext");
            builder.AddContent(8, L[titleKey].Value);
            builder.CloseElement();
            builder.OpenElement(9, "div");
            builder.AddAttribute(10, "class", "tw-text-sm tw-text-bodytext");
            builder.AddContent(11, L[descriptionKey].Value);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            string statusClass;
            string statusIcon;
            string statusKey;
            // The checks run in order, so a step found in both sets shows as Configured. For
            // example, step 3 in both CompletedSteps and SkippedSteps renders the green check, not
            // the skip icon.
            if (CompletedSteps.Contains(stepIndex))
            {
                statusClass = "tw-text-green-600";
                statusIcon = "fa-check-circle";
                statusKey = "EasyValdetor.Summary.Configured";
            }
            else if (SkippedSteps.Contains(stepIndex))
            {
                statusClass = "tw-text-yellow-600";
                statusIcon = "fa-forward";
                statusKey = "EasyValdetor.Summary.Skipped";
            }
            else
            {
                statusClass = "tw-text-gray-400";
                statusIcon = "fa-minus-circle";
                statusKey = "EasyValdetor.Summary.NotConfigured";
            }

            builder.OpenElement(12, "div");
            builder.AddAttribute(13, "class", statusClass);
            // The trailing line break and spaces inside the markup string render as whitespace
            // between the icon and the status label.
            builder.AddMarkupContent(14, $"<i class=\"fas {statusIcon}\"></i>\r\n                            ");
            builder.OpenElement(15, "span");
            builder.AddAttribute(16, "class", "tw-ml-1 tw-text-sm");
            builder.AddContent(17, L[statusKey].Value);
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseRegion();
        }

        /// <summary>
        /// Uses a region for the same reason as RenderStepRow, so each list item can number its
        /// frames 0 to 4 under the caller's sequence 44, 45 or 46.
        /// </summary>
        private void RenderNextStepItem(RenderTreeBuilder builder, int sequence, string iconClass, string textKey)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "li");
            builder.AddAttribute(1, "class", "tw-flex tw-items-start tw-space-x-2");
            builder.AddMarkupContent(2, $"<i class=\"fas {iconClass} tw-text-primary tw-mt-0.5\"></i>\r\n                    ");
            builder.OpenElement(3, "span");
            builder.AddContent(4, L[textKey].Value);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseRegion();
        }

        /// <summary>
        /// Runs when Next is clicked. It shows the loading state, waits two seconds, clears the
        /// flag, then invokes the parent's OnComplete.
        /// </summary>
        private async Task HandleFinish()
        {
            Generating = true;
            // Rendering here, before the first await, puts the loading state and spinner on screen
            // before the delay starts.
            await InvokeAsync(StateHasChanged);

            try
            {
                // Simulate generation delay (actual generation would be handled by parent)
                await Task.Delay(2000);
                // The flag is cleared before OnComplete is awaited, so the component is no longer
                // loading while the parent's handler runs.
                Generating = false;

                // Signal completion
                await OnComplete.InvokeAsync();
            }
            catch (Exception ex)
            {
                // Catches exceptions from the delay or from the parent's OnComplete handler. The
                // exception message is passed as a format argument to the localized error text,
                // then the flag is cleared and a re-render is requested so the spinner goes away.
                MessageService.ShowError(L["EasyValdetor.Summary.ErrorGenerating", ex.Message], null);
                Generating = false;
                await InvokeAsync(StateHasChanged);
            }
        }
    }
}

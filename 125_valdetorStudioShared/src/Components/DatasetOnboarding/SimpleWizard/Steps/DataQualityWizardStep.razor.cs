using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;

namespace valdetor.Studio.Shared.Components.DatasetOnboarding.SimpleWizard.Steps
{
    /// <summary>
    /// Wizard step for configuring data quality settings.
    /// This is a placeholder step for future implementation.
    /// </summary>
    public class DataQualityWizardStep : ComponentBase, IWizardStep
    {
        /// <summary>
        /// The current application state.
        /// </summary>
        [CascadingParameter]
        public required ValdetorApplicationState ApplicationState { get; set; }

        /// <summary>
        /// The dataset ID.
        /// </summary>
        [Parameter]
        public Guid DatasetId { get; set; }

        /// <summary>
        /// Step configuration information.
        /// </summary>
        [Parameter]
        public WizardStepInfo StepInfo { get; set; } = null!;

        /// <summary>
        /// Callback when wizard step is saved.
        /// </summary>
        [Parameter]
        public EventCallback OnSaved { get; set; }

        /// <summary>
        /// Logger instance.
        /// </summary>
        [Inject]
        public required ILogger<DataQualityWizardStep> Logger { get; set; }

        /// <summary>
        /// Localization service.
        /// </summary>
        [Inject]
        public required IStringLocalizer<valdetor.Studio.Shared.Resources.SharedResources> L { get; set; }

        /// <summary>
        /// Indicates if data quality step is enabled.
        /// Always returns false for now - placeholder step.
        /// </summary>
        public bool IsEnabled => false;

        /// <summary>
        /// Indicates if wizard step is configured.
        /// Always returns false for now - placeholder step.
        /// </summary>
        public bool IsConfigured => false;

        /// <summary>
        /// Indicates if current data in step is valid.
        /// </summary>
        public bool HasValidData => true;

        /// <summary>
        /// Indicates if step has unsaved changes.
        /// </summary>
        public bool HasChanges => false;

        /// <summary>
        /// Saves the current step configuration.
        /// Placeholder - no operation.
        /// </summary>
        public Task<bool> SaveAsync()
        {
            // Reporting success lets the wizard move past this step even though nothing is stored;
            // returning false would block the flow with nothing the user can change.
            return Task.FromResult(true);
        }

        /// <summary>
        /// Auto-configures this step using AI.
        /// Returns NotSupported since data quality is not yet configurable.
        /// </summary>
        public Task<AutoConfigureResult> AutoConfigureWithAiAsync()
        {
            // The summary is a fixed English string, not passed through the localizer, unlike the
            // rendered title and notice.
            return Task.FromResult(new AutoConfigureResult
            {
                NotSupported = true,
                Summary = "Data Quality is not yet available"
            });
        }

        /// <summary>
        /// Renders the centered "not available" notice.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Sequence numbers 0 to 14 are fixed literals so the diffing between renders can match
            // frames; keep them unique and increasing when adding elements, never computed at
            // runtime.
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "tw-h-full tw-flex tw-flex-col tw-overflow-hidden");

            // The flex-1 child fills the full-height outer container so the notice stays centered
            // both ways.
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "tw-flex-1 tw-flex tw-flex-col tw-items-center tw-justify-center tw-p-8");

            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "tw-max-w-lg tw-text-center tw-space-y-6");
            // Static markup is emitted as one raw block; the trailing line break and spaces
            // reproduce template whitespace and only affect inline spacing.
            builder.AddMarkupContent(6,
                "<div class=\"tw-w-20 tw-h-20 tw-rounded-full tw-bg-gray-100 tw-flex tw-items-center tw-justify-center tw-mx-auto\">" +
                "<i class=\"fas fa-clipboard-check tw-text-3xl tw-text-gray-400\"></i></div>\r\n            ");

            builder.OpenElement(7, "div");

            builder.OpenElement(8, "h2");
            builder.AddAttribute(9, "class", "tw-text-2xl tw-font-semibold tw-text-headertext tw-mb-3");
            // The localized value is added as text content, so it is HTML-encoded; a missing key
            // renders the key name itself rather than failing.
            builder.AddContent(10, L["Wizard.DataQuality.Title"].Value);
            builder.CloseElement();

            builder.AddMarkupContent(11, "\r\n                ");

            builder.OpenElement(12, "p");
            builder.AddAttribute(13, "class", "tw-text-bodytext");
            builder.AddContent(14, L["Wizard.DataQuality.NotAvailable"].Value);
            builder.CloseElement();

            // Four closes match the four opened elements (outer, centering, content, title group);
            // the h2 and p were closed inline. Adding an element needs a matching close here.
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }
    }
}

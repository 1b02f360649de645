/*
 * Keeps one AI Studio sub-section selected and in step with the URL. The optional route segment is
 * parsed into an AIStudioSection value whenever parameters arrive. NavigateToSection goes the
 * other way: it turns a value back into a slug and rewrites the URL. CurrentSection is the state
 * both paths share, and GetNavItemClass reads it to style each navigation entry. Parsing accepts
 * several spellings, but slug generation emits only one per section.
 */
using System;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using valdetor.Studio.Shared.Pages.AIStudio.Components;
using valdetor.Studio.Shared.Pages.AIStudio.Sections.Automate;
using valdetor.Studio.Shared.Pages.AIStudio.Sections.Data;
using valdetor.Studio.Shared.Pages.AIStudio.Sections.Detect;
using valdetor.Studio.Shared.Pages.AIStudio.Sections.Explain;
using valdetor.Studio.Shared.Pages.AIStudio.Sections.Models;
using valdetor.Studio.Shared.Pages.AIStudio.Sections.Predict;
using valdetor.Studio.Shared.Pages.AIStudio.Sections.Simulate;
using valdetor.Studio.Shared.Resources;

// PowerBI-style Layout - Layout is set via [Layout] attribute on this page

namespace valdetor.Studio.Shared.Pages.AIStudio
{
    /// <summary>
    /// AI Studio main page with PowerBI-style navigation and 7-section structure.
    /// Sections: Data, Automate, Models, Predict, Detect, Simulate, Explain
    /// </summary>
    [Route("/ai-studio")]
    [Route("/ai-studio/{Section}")]
    [Authorize(Policy = "DashboardViewPolicy")]
    [Layout(typeof(Layout.ValdetorLayout))]
    public partial class AIStudioPage : ComponentBase
    {
        /// <summary>
        /// Used only by NavigateToSection to rewrite the address bar after a section is picked.
        /// </summary>
        [Inject]
        public required NavigationManager Navigator { get; set; }

        [Inject]
        public required IStringLocalizer<SharedResources> L { get; set; }

        /// <summary>
        /// Bound from the "{Section}" route segment, so it has no value when the page is reached as
        /// plain "/ai-studio".
        /// </summary>
        [Parameter]
        public string Section { get; set; }

        /// <summary>
        /// Keeps the enum's default until a non-empty slug is parsed or NavigateToSection assigns a
        /// value.
        /// </summary>
        private AIStudioSection CurrentSection { get; set; }

        /// <summary>
        /// Runs on every parameter pass, including when the route segment changes while this page
        /// stays mounted.
        /// </summary>
        protected override void OnParametersSet()
        {
            // Update section based on URL parameter
            if (!string.IsNullOrEmpty(Section))
            {
                // A null or empty slug leaves CurrentSection untouched, so returning to
                // "/ai-studio" keeps whatever section was last selected.
                CurrentSection = ParseSection(Section);
            }
        }

        /// <summary>
        /// Parses URL slug to AIStudioSection enum.
        /// </summary>
        private static AIStudioSection ParseSection(string section)
        {
            // Matching ignores case, and most multi-word sections accept both a hyphenated and a
            // joined spelling. For example, "Feature-Store" lowers to "feature-store" and maps to
            // Data_FeatureStore. Any unrecognised slug silently falls back to Data_Datasets rather
            // than failing.
            return section.ToLowerInvariant() switch
            {
                // Data
                "datasets" => AIStudioSection.Data_Datasets,
                "tables" => AIStudioSection.Data_Tables,
                "featurestore" or "feature-store" => AIStudioSection.Data_FeatureStore,

                // Predict
                "outcomes" => AIStudioSection.Predict_Outcomes,
                "timing" => AIStudioSection.Predict_Timing,
                "nextsteps" or "next-steps" => AIStudioSection.Predict_NextSteps,
                "resources" => AIStudioSection.Predict_Resources,
                "costs" => AIStudioSection.Predict_Costs,
                "risks" => AIStudioSection.Predict_Risks,

                // Detect
                "anomalies" => AIStudioSection.Detect_Anomalies,
                "conformance" => AIStudioSection.Detect_Conformance,
                "drift" => AIStudioSection.Detect_Drift,

                // Simulate
                "whatif" or "what-if" => AIStudioSection.Simulate_WhatIf,
                "digital-twin" or "digitaltwin" => AIStudioSection.Simulate_DigitalTwin,
                "scenarios" => AIStudioSection.Simulate_Scenarios,

                // Explain
                "rootcause" or "root-cause" => AIStudioSection.Explain_RootCause,
                "featureimpact" or "feature-impact" => AIStudioSection.Explain_FeatureImpact,
                "processnarrative" or "process-narrative" => AIStudioSection.Explain_ProcessNarrative,

                // Automate
                "scheduledtraining" or "scheduled-training" => AIStudioSection.Automate_ScheduledTraining,
                "alertsactions" or "alerts-actions" => AIStudioSection.Automate_AlertsActions,
                "modelrefresh" or "model-refresh" => AIStudioSection.Automate_ModelRefresh,

                // Models
                "registry" or "model-registry" => AIStudioSection.Models_Registry,
                "deployments" => AIStudioSection.Models_Deployments,
                "performance" => AIStudioSection.Models_Performance,

                _ => AIStudioSection.Data_Datasets
            };
        }

        /// <summary>
        /// Gets URL slug for a section (used in NavigateToSection).
        /// </summary>
        private static string GetSectionUrlSlug(AIStudioSection section)
        {
            // Inverse of ParseSection, but it always emits the joined form, so "what-if"
            // round-trips to "whatif". Every slug produced here is accepted by ParseSection, which
            // keeps navigation stable. A value without an arm yields "datasets".
            return section switch
            {
                // Data
                AIStudioSection.Data_Datasets => "datasets",
                AIStudioSection.Data_Tables => "tables",
                AIStudioSection.Data_FeatureStore => "featurestore",

                // Predict
                AIStudioSection.Predict_Outcomes => "outcomes",
                AIStudioSection.Predict_Timing => "timing",
                AIStudioSection.Predict_NextSteps => "nextsteps",
                AIStudioSection.Predict_Resources => "resources",
                AIStudioSection.Predict_Costs => "costs",
                AIStudioSection.Predict_Risks => "risks",

                // Detect
                AIStudioSection.Detect_Anomalies => "anomalies",
                AIStudioSection.Detect_Conformance => "conformance",
                AIStudioSection.Detect_Drift => "drift",

                // Simulate
                AIStudioSection.Simulate_WhatIf => "whatif",
                AIStudioSection.Simulate_DigitalTwin => "digitaltwin",
                AIStudioSection.Simulate_Scenarios => "scenarios",

                // Explain
                AIStudioSection.Explain_RootCause => "rootcause",
                AIStudioSection.Explain_FeatureImpact => "featureimpact",
                AIStudioSection.Explain_ProcessNarrative => "processnarrative",

                // Automate
                AIStudioSection.Automate_ScheduledTraining => "scheduledtraining",
                AIStudioSection.Automate_AlertsActions => "alertsactions",
                AIStudioSection.Automate_ModelRefresh => "modelrefresh",

                // Models
                AIStudioSection.Models_Registry => "registry",
                AIStudioSection.Models_Deployments => "deployments",
                AIStudioSection.Models_Performance => "performance",

                _ => "datasets"
            };
        }

        /// <summary>
        /// Entry point for changing section from the page's navigation, keeping state and URL
        /// together.
        /// </summary>
        private void NavigateToSection(AIStudioSection section)
        {
            // Assigned before navigating so the highlighted item changes at once. When the route
            // update re-runs OnParametersSet, the slug parses back to this same value.
            CurrentSection = section;
            // Depends on GetSectionUrlSlug and ParseSection staying mirror images. Otherwise the
            // parameter pass after navigation could switch to a different section.
            var slug = GetSectionUrlSlug(section);
            // replace: true overwrites the current history entry, so switching sections adds no
            // back-button steps. forceLoad: false keeps the change inside client-side routing
            // instead of reloading the page.
            Navigator.NavigateTo($"/ai-studio/{slug}", forceLoad: false, replace: true);
        }

        /// <summary>
        /// Gets CSS class for navigation item based on current section.
        /// </summary>
        private string GetNavItemClass(AIStudioSection section)
        {
            // Layout and spacing classes shared by every navigation item. Only the state-specific
            // classes below are appended.
            var baseClass = "tw-w-full tw-flex tw-items-center tw-space-x-3 tw-px-4 tw-py-2 tw-rounded-lg tw-text-left tw-text-sm tw-transition-colors";

            // Exactly one item matches CurrentSection and gets the highlighted primary styling.
            // All others get the muted text and hover background.
            if (CurrentSection == section)
            {
                // Floating style - no borders, just background
                return $"{baseClass} tw-bg-primary/10 tw-text-primary tw-font-medium";
            }
            else
            {
                // Subtle floating hover - no borders
                return $"{baseClass} tw-text-bodytext hover:tw-bg-containerwrapper-alternate";
            }
        }
    }
}

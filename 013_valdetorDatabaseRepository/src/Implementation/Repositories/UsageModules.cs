/*
 * Maps each feature kind from UsageFeatureKinds to one of three module strings. The switch names
 * every constant UsageFeatureKinds declares, so only strings outside that set, null included,
 * reach the throwing default. The module here does not follow IsWebsiteAi: for example,
 * bpm_copilot goes to bpm_studio.
 */
using System;

namespace valdetor.DatabaseRepository.Implementation.Repositories
{
    /// <summary>
    /// The module vocabulary.
    /// </summary>
    public static class UsageModules
    {
        public const string Cube = "cube";
        public const string BpmStudio = "bpm_studio";
        public const string Website = "website";

        /// <summary>
        /// The module a feature kind belongs to. An unknown kind throws, so
        /// that adding one fails loudly here instead of being booked wrongly.
        /// </summary>
        public static string OfFeature(string featureKind)
        {
            // A string switch compares exactly and case-sensitively, so "cube_question" returns
            // "cube" while "Cube_Question" throws.
            switch (featureKind)
            {
                case UsageFeatureKinds.CubeQuestion:
                case UsageFeatureKinds.CubeAnalyst:
                case UsageFeatureKinds.CubeJob:
                case UsageFeatureKinds.CubeReview:
                case UsageFeatureKinds.CubePlaybook:
                    return Cube;
                case UsageFeatureKinds.BpmAi:
                    return BpmStudio;
                case UsageFeatureKinds.Copilot:
                case UsageFeatureKinds.AiTeammate:
                case UsageFeatureKinds.AskValdetor:
                case UsageFeatureKinds.DataDesigner:
                case UsageFeatureKinds.EnrichmentAssistant:
                case UsageFeatureKinds.DatasetWizard:
                case UsageFeatureKinds.InsightsReport:
                case UsageFeatureKinds.AiReport:
                case UsageFeatureKinds.AiInvestigation:
                case UsageFeatureKinds.KbBuilder:
                case UsageFeatureKinds.LlmProxy:
                case UsageFeatureKinds.Dictation:
                case UsageFeatureKinds.AiEnrichment:
                case UsageFeatureKinds.VariantClassification:
                    return Website;
                // The order of cases does not affect the result, because each label appears once;
                // these two sit apart from their groups but return the same module strings.
                case UsageFeatureKinds.BpmCopilot:
                    return BpmStudio;
                case UsageFeatureKinds.ModelTest:
                    return Website;
                default:
                    // A null kind also lands here, and its message shows empty quotes.
                    throw new ArgumentException($"Feature kind '{featureKind}' has no module; name it in {nameof(UsageModules)}.{nameof(OfFeature)}.", nameof(featureKind));
            }
        }
    }
}

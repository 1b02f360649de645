/*
 * Defines the snake_case strings recorded for billed AI features, together with two membership
 * tests. IsValid accepts the ten kinds named in its own body plus every kind IsWebsiteAi accepts,
 * which together cover all 22 constants. The comparisons are exact and case-sensitive, so null and
 * "Copilot" are never valid. UsageModules.OfFeature maps the same 22 strings to a module.
 */
namespace valdetor.DatabaseRepository.Implementation.Repositories
{
    /// <summary>
    /// The fixed vocabulary of what AI usage is billed for.
    /// </summary>
    public static class UsageFeatureKinds
    {
        /// <summary>
        /// The five cube_ kinds map to the cube module in UsageModules.OfFeature.
        /// </summary>
        public const string CubeQuestion = "cube_question";
        public const string CubeAnalyst = "cube_analyst";
        public const string CubeJob = "cube_job";
        public const string CubeReview = "cube_review";
        public const string CubePlaybook = "cube_playbook";
        /// <summary>
        /// BpmAi is not website AI and maps to the bpm_studio module.
        /// </summary>
        public const string BpmAi = "bpm_ai";
        public const string Copilot = "copilot";
        public const string AiTeammate = "ai_teammate";
        public const string AskValdetor = "ask_valdetor";
        public const string DataDesigner = "data_designer";
        public const string EnrichmentAssistant = "enrichment_assistant";
        public const string DatasetWizard = "dataset_wizard";
        public const string InsightsReport = "insights_report";
        public const string AiReport = "ai_report";
        public const string AiEnrichment = "ai_enrichment";
        public const string VariantClassification = "variant_classification";
        /// <summary>
        /// BpmCopilot passes IsWebsiteAi but maps to bpm_studio in UsageModules.OfFeature, so
        /// website-AI membership and module are separate groupings.
        /// </summary>
        public const string BpmCopilot = "bpm_copilot";
        public const string ModelTest = "model_test";
        /// <summary>
        /// AiInvestigation, KbBuilder, LlmProxy and Dictation are valid and map to the website
        /// module, yet IsWebsiteAi returns false for them.
        /// </summary>
        public const string AiInvestigation = "ai_investigation";
        public const string KbBuilder = "kb_builder";
        public const string LlmProxy = "llm_proxy";
        /// <summary>
        /// A new constant must be added to IsValid or IsWebsiteAi and to UsageModules.OfFeature;
        /// otherwise IsValid rejects it or OfFeature throws.
        /// </summary>
        public const string Dictation = "dictation";

        /// <summary>True for the website AI kinds.</summary>
        public static bool IsWebsiteAi(string featureKind)
            => featureKind == Copilot || featureKind == AiTeammate || featureKind == AskValdetor
                || featureKind == BpmCopilot || featureKind == DataDesigner || featureKind == AiEnrichment
                || featureKind == EnrichmentAssistant || featureKind == DatasetWizard
                || featureKind == InsightsReport || featureKind == AiReport || featureKind == VariantClassification
                || featureKind == ModelTest;

        /// <summary>
        /// Validity covers the Cube and website AI kinds, and also the
        /// other known kinds.
        /// </summary>
        public static bool IsValid(string featureKind)
            => featureKind == CubeQuestion
                || featureKind == CubePlaybook
                || featureKind == CubeAnalyst
                || featureKind == CubeJob
                || featureKind == CubeReview
                || featureKind == BpmAi
                || featureKind == AiInvestigation
                || featureKind == KbBuilder
                || featureKind == LlmProxy
                || featureKind == Dictation
                || IsWebsiteAi(featureKind);
    }
}

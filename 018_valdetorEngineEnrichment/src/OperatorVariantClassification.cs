using System;
using System.Collections.Generic;
using System.Linq;
using valdetor.Engine.EnrichmentAPI;
using valdetor.Engine.Helpers;
using valdetor.Engine.Model;
using valdetor.Engine.Model.Super;
using valdetor.Engine.Types;
using Newtonsoft.Json;

namespace valdetor.Engine.Enrichment
{
    /// <summary>
    /// Enrichment operator that classifies variants as Good or Anomaly based on
    /// auto-conformance fitness score and optional explicit user selections.
    /// </summary>
    public class OperatorVariantClassification : IEnrichmentOperator
    {
        /// <summary>
        /// Pseudo-activities that frame each case, so the first and last activities are checked
        /// against the model too.
        /// </summary>
        private const string START_NODE = "~Start";
        private const string END_NODE = "~End";

        /// <summary>
        /// Output column names; IsAlreadyCalculated checks the first two, so renaming them changes
        /// when this operator is seen as done.
        /// </summary>
        private const string IsAnomalyColumnName = "~enrich~IsVariantAnomaly";
        private const string IsAnomalyDisplayName = "Is Variant Anomaly";
        private const string ClassificationColumnName = "~enrich~VariantClassification";
        private const string ClassificationDisplayName = "Variant Classification";
        private const string FitnessScoreColumnName = "~enrich~VariantFitnessScore";
        private const string FitnessScoreDisplayName = "Variant Fitness Score";
        private const string ClassificationSourceColumnName = "~enrich~ClassificationSource";
        private const string ClassificationSourceDisplayName = "Classification Source";
        private const string DeviationReasonColumnName = "~enrich~DeviationReason";
        private const string DeviationReasonDisplayName = "Deviation Reason";

        [JsonIgnore]
        public string OperatorName => GetType().Name;

        /// <summary>
        /// Variants that have been explicitly marked as good
        /// </summary>
        public string[] GoodVariants { get; set; }

        /// <summary>
        /// Variants that have been explicitly marked as anomaly
        /// </summary>
        public string[] BadVariants { get; set; }

        /// <summary>
        /// Variants that were auto-classified as anomaly but overridden by user to good
        /// </summary>
        public string[] OverriddenGoodVariants { get; set; }

        /// <summary>
        /// Fitness threshold for auto-classification (0.0 to 1.0).
        /// Variants with fitness score below this threshold are classified as anomaly.
        /// Default is 0.8.
        /// </summary>
        public double FitnessThreshold { get; set; } = 0.8;

        /// <summary>
        /// Fast lookup set of allowed transitions (From|To format)
        /// </summary>
        [JsonIgnore]
        public HashSet<string> ModelTransitions { get; set; } = new HashSet<string>();

        /// <summary>
        /// Serialized array of transitions for JSON storage (for persistence)
        /// </summary>
        public string[] ModelTransitionsArray { get; set; }

        /// <summary>
        /// BPMN XML generated from the rules model at last conformance run.
        /// Baked into the calculation so consumers can render the model without recalculating.
        /// null when ModelSource is BpmnUpload (user already has the XML) or no model yet exists.
        /// </summary>
        public string BpmnXml { get; set; }

        /// <summary>
        /// Which model source was active when the last conformance run completed.
        /// Drives AvailableActions ("Recalculate") and is surfaced to consumers.
        /// </summary>
        public ModelSourceEnum ModelSource { get; set; }

        /// <summary>
        /// User's in-progress variant selections (good/bad sets + overrides) serialized as JSON.
        /// Mirrors UserVariantSelectionsEntity. Populated on save so the calc row alone is a
        /// complete snapshot of the report state.
        /// </summary>
        public string UserVariantSelectionsJson { get; set; }

        /// <summary>
        /// Current review view mode (Simple/Advanced).
        /// </summary>
        public string ViewMode { get; set; }

        /// <summary>
        /// Active tab within the review (DiscoveredRules/RuleSummary/SelectedVariants/BuildBpmnModel).
        /// </summary>
        public string ActiveTab { get; set; }

        /// <summary>
        /// Serialized per-filter UIFilterStateValdetor snapshot for the review's UIFilterStatesValdetor
        /// container. Used by consumers to restore per-filter user state (checkbox selections,
        /// text search, hidden flags) without having to go to the UIFilterStateEntity table.
        /// </summary>
        public string FilterStatesJson { get; set; }

        /// <summary>
        /// Per-variant analyst notes at calc time, serialized as a variant-hash -&gt; note map.
        /// Informational parity with BadVariants/OverriddenGoodVariants.
        /// </summary>
        public string VariantNotesJson { get; set; }

        /// <summary>
        /// Required activities imported from a linear Draw.io model. Consumed by
        /// the Discovered Rules flowchart visualization to render green-filled
        /// boxes with a heavier stroke on the matching activity nodes.
        /// Defaults to null for existing analyses that predate the import feature.
        /// </summary>
        public string RequiredActivitiesJson { get; set; }

        /// <summary>
        /// Forbidden activities imported from a linear Draw.io model. Consumed by
        /// the Discovered Rules flowchart visualization to render red-filled
        /// boxes on the matching activity nodes plus a red badge with the
        /// forbidden activity name(s) — so residual forbidden-activity violations
        /// (activities no discovered rule catches) are still called out.
        /// </summary>
        public string ForbiddenActivitiesJson { get; set; }

        /// <summary>
        /// Each case gets anomaly flag, classification, fitness, source and deviation reason.
        /// Precedence: explicit good, then explicit bad, then fitness against FitnessThreshold.
        /// </summary>
        public SuperLog Execute(SuperLog log, Guid enrichmentBlockId, EnrichmentExecutionSettings executionSettings)
        {
            if (log?.CaseView == null)
            {
                throw new EnrichmentErrorException("Log or CaseView is null");
            }

            // Columns are registered before the loop so every SetValue below has a target.
            EnsureColumnsExist(log);

            var goodSet = new HashSet<string>(GoodVariants ?? Array.Empty<string>());
            var badSet = new HashSet<string>(BadVariants ?? Array.Empty<string>());
            var overriddenGoodSet = new HashSet<string>(OverriddenGoodVariants ?? Array.Empty<string>());

            // Parse deviation reasons for each variant
            Dictionary<string, string> deviationReasons = null;
            // Variant notes are used as deviation reasons; invalid JSON throws here.
            if (!string.IsNullOrEmpty(VariantNotesJson))
            {
                deviationReasons = JsonConvert.DeserializeObject<Dictionary<string, string>>(VariantNotesJson);
            }

            // Deserialize ModelTransitionsArray back to HashSet if needed
            if (ModelTransitions.Count == 0 && ModelTransitionsArray != null)
            {
                foreach (var transition in ModelTransitionsArray)
                {
                    ModelTransitions.Add(transition);
                }
            }

            foreach (var caseRow in log.CaseView.Rows)
            {
                var variant = caseRow.Variant;

                bool isAnomaly;
                string classification;
                string classificationSource;
                double fitness = 0.0;

                // A variant listed in both good and bad sets counts as good because this check
                // comes first.
                if (goodSet.Contains(variant))
                {
                    // Explicitly marked good by user
                    isAnomaly = false;
                    classification = "Good";
                    // An override only changes the source label when the variant is also in
                    // GoodVariants; being in OverriddenGoodVariants alone has no effect.
                    classificationSource = overriddenGoodSet.Contains(variant) ? "UserOverride" : "Explicit";
                    // Good variants get a fixed fitness of 1.0 without being scored, while bad
                    // variants keep their computed score.
                    fitness = 1.0;
                }
                else if (badSet.Contains(variant))
                {
                    // Explicitly marked bad by user
                    isAnomaly = true;
                    classification = "Anomaly";
                    classificationSource = "Explicit";
                    fitness = CalculateVariantFitness(caseRow);
                }
                else
                {
                    // Auto-classify based on conformance fitness
                    fitness = CalculateVariantFitness(caseRow);
                    // The comparison is strict, so a score exactly at the threshold is Good.
                    isAnomaly = fitness < FitnessThreshold;
                    classification = isAnomaly ? "Anomaly" : "Good";
                    classificationSource = "AutoConformance";
                }

                caseRow.SetValue(IsAnomalyColumnName, isAnomaly);
                caseRow.SetValue(ClassificationColumnName, classification);
                caseRow.SetValue(FitnessScoreColumnName, fitness);
                caseRow.SetValue(ClassificationSourceColumnName, classificationSource);

                // Set deviation reason if available
                var reason = "";
                if (deviationReasons != null && deviationReasons.TryGetValue(variant, out var deviationReason))
                {
                    reason = deviationReason;
                }
                caseRow.SetValue(DeviationReasonColumnName, reason);
            }

            return log;
        }

        /// <summary>
        /// Adds the classification columns to the case table when they are missing
        /// </summary>
        private void EnsureColumnsExist(SuperLog log)
        {
            if (!log.CaseTable.HasColumn(IsAnomalyColumnName))
            {
                log.CaseTable.AddColumnLater(
                    IsAnomalyColumnName,
                    TypeEnum.Boolean,
                    false,
                    SuperColumnType.Calculated,
                    null,
                    null,
                    IsAnomalyDisplayName,
                    valdetor.Engine.Types.DisplayFormatEnum.YesNo);
            }

            if (!log.CaseTable.HasColumn(ClassificationColumnName))
            {
                log.CaseTable.AddColumnLater(
                    ClassificationColumnName,
                    TypeEnum.String,
                    false,
                    SuperColumnType.Calculated,
                    null,
                    null,
                    ClassificationDisplayName,
                    valdetor.Engine.Types.DisplayFormatEnum.Text);
            }

            if (!log.CaseTable.HasColumn(FitnessScoreColumnName))
            {
                log.CaseTable.AddColumnLater(
                    FitnessScoreColumnName,
                    TypeEnum.Double,
                    false,
                    SuperColumnType.Calculated,
                    null,
                    null,
                    FitnessScoreDisplayName,
                    valdetor.Engine.Types.DisplayFormatEnum.Percentage);
            }

            if (!log.CaseTable.HasColumn(ClassificationSourceColumnName))
            {
                log.CaseTable.AddColumnLater(
                    ClassificationSourceColumnName,
                    TypeEnum.String,
                    false,
                    SuperColumnType.Calculated,
                    null,
                    null,
                    ClassificationSourceDisplayName,
                    valdetor.Engine.Types.DisplayFormatEnum.Text);
            }

            if (!log.CaseTable.HasColumn(DeviationReasonColumnName))
            {
                log.CaseTable.AddColumnLater(
                    DeviationReasonColumnName,
                    TypeEnum.String,
                    false,
                    SuperColumnType.Calculated,
                    null,
                    null,
                    DeviationReasonDisplayName,
                    valdetor.Engine.Types.DisplayFormatEnum.Text);
            }
        }

        /// <summary>
        /// Calculates a fitness score (0.0 to 1.0) representing how well a case conforms to the model.
        /// Uses auto-conformance logic: counts transitions that match the model.
        /// A score of 1.0 means perfect conformance, 0.0 means no transitions match.
        /// </summary>
        private double CalculateVariantFitness(SuperCaseRow caseRow)
        {
            // With no model every unselected variant scores 0 and so becomes an anomaly for any
            // positive threshold.
            if (ModelTransitions.Count == 0)
            {
                return 0.0; // No model loaded yet
            }

            var events = caseRow.Events;
            // A case with no events scores 0 and not 1, even though it has no transitions.
            if (events.Length == 0)
            {
                return 0.0;
            }

            // A case with n events is checked on n+1 transitions: start, n-1 pairs, end. For 3
            // events with 1 mismatch: 1 - 1/4 = 0.75.
            int totalTransitions = 0;
            int validTransitions = 0;
            int invalidTransitions = 0;

            // Check START to first activity transition
            var firstActivity = events[0].Activity;
            var startTransition = CreateTransitionKey(START_NODE, firstActivity);
            totalTransitions++;
            if (ModelTransitions.Contains(startTransition))
            {
                validTransitions++;
            }
            else
            {
                invalidTransitions++;
            }

            // Check activity-to-activity transitions
            for (int i = 1; i < events.Length; i++)
            {
                var fromActivity = events[i - 1].Activity;
                var toActivity = events[i].Activity;
                var transition = CreateTransitionKey(fromActivity, toActivity);

                totalTransitions++;
                if (ModelTransitions.Contains(transition))
                {
                    validTransitions++;
                }
                else
                {
                    invalidTransitions++;
                }
            }

            // Check last activity to END transition
            var lastActivity = events[events.Length - 1].Activity;
            var endTransition = CreateTransitionKey(lastActivity, END_NODE);
            totalTransitions++;
            if (ModelTransitions.Contains(endTransition))
            {
                validTransitions++;
            }
            else
            {
                invalidTransitions++;
            }

            // Calculate fitness score as ratio of valid transitions to total transitions
            var denominator = validTransitions + invalidTransitions;
            // The denominator is always at least 2 once events exist, so the 1.0 branch is never
            // taken here.
            return denominator == 0 ? 1.0 : 1.0 - (double)invalidTransitions / denominator;
        }

        /// <summary>
        /// Keys are "From|To"; an activity name containing '|' can match the wrong key.
        /// </summary>
        private static string CreateTransitionKey(string from, string to)
        {
            return $"{from}|{to}";
        }

        public bool IsAlreadyCalculated(SuperLog log)
        {
            return log.CaseTable.HasColumn(IsAnomalyColumnName) &&
                   log.CaseTable.HasColumn(ClassificationColumnName);
        }

        /// <summary>
        /// ModelTransitions is JsonIgnore, so it is rebuilt from the array; when the array is null
        /// the existing set is kept.
        /// </summary>
        public void LoadSettingsFromText(string text)
        {
            var operatorCalculateVariantClassification = JsonConvert.DeserializeObject<OperatorVariantClassification>(text);
            if (operatorCalculateVariantClassification != null)
            {
                GoodVariants = operatorCalculateVariantClassification.GoodVariants;
                BadVariants = operatorCalculateVariantClassification.BadVariants;
                OverriddenGoodVariants = operatorCalculateVariantClassification.OverriddenGoodVariants;
                FitnessThreshold = operatorCalculateVariantClassification.FitnessThreshold;
                ModelTransitionsArray = operatorCalculateVariantClassification.ModelTransitionsArray;
                BpmnXml = operatorCalculateVariantClassification.BpmnXml;
                ModelSource = operatorCalculateVariantClassification.ModelSource;
                UserVariantSelectionsJson = operatorCalculateVariantClassification.UserVariantSelectionsJson;
                ViewMode = operatorCalculateVariantClassification.ViewMode;
                ActiveTab = operatorCalculateVariantClassification.ActiveTab;
                FilterStatesJson = operatorCalculateVariantClassification.FilterStatesJson;
                VariantNotesJson = operatorCalculateVariantClassification.VariantNotesJson;
                RequiredActivitiesJson = operatorCalculateVariantClassification.RequiredActivitiesJson;
                ForbiddenActivitiesJson = operatorCalculateVariantClassification.ForbiddenActivitiesJson;

                // Deserialize ModelTransitionsArray back to HashSet
                if (ModelTransitionsArray != null)
                {
                    ModelTransitions = new HashSet<string>(ModelTransitionsArray);
                }
            }
        }

        /// <summary>
        /// Refreshes the array from the set before saving, so the saved JSON always matches the
        /// live set.
        /// </summary>
        public string SaveSettingsToString()
        {
            // Serialize HashSet back to array for persistence
            ModelTransitionsArray = ModelTransitions.ToArray();
            return ValdetorJson.SerializeObject(this);
        }
    }
}

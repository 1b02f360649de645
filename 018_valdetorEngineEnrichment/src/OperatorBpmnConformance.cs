using valdetor.Engine.Discovery.Bpmn;
using valdetor.Engine.Discovery.PetriNet;
using valdetor.Engine.EnrichmentAPI;
using valdetor.Engine.Helpers;
using valdetor.Engine.Model;
using valdetor.Engine.Model.Super;
using Newtonsoft.Json;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using valdetor.SuperLogging;

namespace valdetor.Engine.Enrichment
{
    /// <summary>
    /// Conformance checking enrichment operator that uses a BPMN model to check if cases conform to the expected process.
    /// Adds four case attributes: IsConforming, FitnessScore, ConformanceStatus, Deviations
    /// </summary>
    public class OperatorBpmnConformance : IEnrichmentOperator
    {
        /// <summary>
        /// The BPMN XML model content (required)
        /// </summary>
        public string BpmnXml { get; set; }

        /// <summary>
        /// The name of the BPMN model (optional, for display purposes)
        /// </summary>
        public string ModelName { get; set; }

        /// <summary>
        /// Minimum fitness score for a case to be considered conforming (0.0 to 1.0)
        /// Default is 1.0 (perfect conformance required)
        /// </summary>
        public double FitnessThreshold { get; set; } = 1.0;

        /// <summary>
        /// Variants that the user has overridden to mark as conforming.
        /// </summary>
        public string[] OverriddenGoodVariants { get; set; }

        /// <summary>
        /// JSON-serialized state of user variant selections (Select to Judge).
        /// Contains enriched and rejected variant checksums, rejection reasons, and process name.
        /// </summary>
        public string UserVariantSelectionsJson { get; set; }

        /// <summary>
        /// The current view mode: "targetOnly" or "pathsOnly"
        /// </summary>
        public string ViewMode { get; set; }

        /// <summary>
        /// The active tab in the UI (e.g., "diagram", "benchmarks", "directive")
        /// </summary>
        public string ActiveTab { get; set; }

        /// <summary>
        /// JSON-serialized filter states (filter name -> enabled/disabled)
        /// </summary>
        public string FilterStatesJson { get; set; }

        /// <summary>
        /// JSON-serialized user notes for variants (checksum -> note text)
        /// </summary>
        public string VariantNotesJson { get; set; }

        /// <summary>
        /// JSON-serialized required activities list (activities that must appear in a good trace)
        /// </summary>
        public string RequiredActivitiesJson { get; set; }

        /// <summary>
        /// JSON-serialized forbidden activities list (activities that must not appear in a good trace)
        /// </summary>
        public string ForbiddenActivitiesJson { get; set; }

        /// <summary>
        /// The name of the enrichment operator used to execute it.
        /// </summary>
        [JsonIgnore]
        public string OperatorName
        {
            get
            {
                return GetType().Name;
            }
        }

        // Cached parsed Petri Net objects to avoid re-parsing on each execution
        [JsonIgnore]
        private Discovery.PetriNet.PetriNet _cachedNet;
        [JsonIgnore]
        private Discovery.PetriNet.Marking _cachedInitialMarking;
        [JsonIgnore]
        private Discovery.PetriNet.Marking _cachedFinalMarking;
        // Label -> transition map for the alignment engine's move legality and synchronous matching
        [JsonIgnore]
        private Dictionary<string, Discovery.PetriNet.Transition> _cachedLabelMap;
        [JsonIgnore]
        private Discovery.PetriNet.PetriNetReplayPlan _cachedReplayPlan;

        /// <summary>
        /// Holds one result per distinct variant, and that result is copied to every row sharing
        /// the variant.
        /// </summary>
        private readonly record struct ConformanceCaseResult(bool IsConforming, double Fitness, string Status, string Deviations);

        /// <summary>
        /// The business logic of the enrichment operator.  It takes a SuperLog as the open log, does enrichment, then returns the log for subsequent processor. 
        /// The architectural intent is not to modify the input SuperLog rather create a new log to return to keep immute semantics.  
        /// </summary>
        /// <param name="log"></param>
        /// <param name="enrichmentBlockId"></param>
        /// <param name="executionSettings"></param>
        /// <returns>A SuperLog - This can be the same instance as the one provided as input. </returns>
        public SuperLog Execute(SuperLog log, Guid enrichmentBlockId, EnrichmentExecutionSettings executionSettings)
        {
            // Both checks throw rather than return the log unchanged, so a missing model stops the
            // pipeline with a message for the user.
            if (log?.CaseView == null)
            {
                throw new EnrichmentErrorException("Log or CaseView is null");
            }

            if (string.IsNullOrWhiteSpace(BpmnXml))
            {
                throw new EnrichmentErrorException("BPMN XML is required. Please provide a BPMN model.");
            }

            // Parse BPMN XML to Petri Net (cache for subsequent executions)
            if (_cachedNet == null)
            {
                // The net, the markings, the label map and the replay plan are built together. All
                // five cached fields must stay in step, and LoadSettingsFromText clears them all
                // at once.
                var converter = new BpmnToPetriNetConverter();
                // A null result means the BPMN could not be converted, and that is reported as a
                // user-facing error.
                var result = converter.Convert(BpmnXml);

                if (result == null)
                {
                    throw new EnrichmentErrorException("Failed to convert BPMN to Petri Net. Please check the BPMN XML format.");
                }

                // The cache is checked and filled without a lock, so calls to Execute on the same
                // instance must not overlap.
                _cachedNet = result.Value.Item1;
                _cachedInitialMarking = result.Value.Item2;
                _cachedFinalMarking = result.Value.Item3;
                // Build the label map once: the map is a pure function of the immutable net
                _cachedLabelMap = PetriNetTokenReplay.BuildLabelToTransitionMap(_cachedNet);
                // Precompute the replay plan so the per-case replay does no structural work
                _cachedReplayPlan = PetriNetReplayPlan.Compile(_cachedNet, _cachedInitialMarking, _cachedFinalMarking, _cachedLabelMap);

                Log.Information($"Converted BPMN to Petri Net: {_cachedNet.Places.Count} places, {_cachedNet.Transitions.Count} transitions, {_cachedLabelMap.Count} activity labels");
            }

            // Ensure columns exist
            EnsureColumnsExist(log);

            // Group case rows by variant: replay once per distinct variant, then fan the
            // result out to all rows sharing it. The CaseView is a separate structure from
            // the Cases table, so writing attribute values to rows is safe mid-iteration.
            // This also guarantees rows with the same variant get identical results.
            var rowsByVariant = new Dictionary<string, List<SuperCaseRow>>();
            // Rows are bucketed by their variant text. If a row's Variant is null, the dictionary
            // lookup throws.
            foreach (var row in log.CaseView.Rows)
            {
                var variant = row.Variant;
                if (!rowsByVariant.TryGetValue(variant, out var rows))
                {
                    rows = new List<SuperCaseRow>();
                    rowsByVariant[variant] = rows;
                }
                rows.Add(row);
            }

            // The results array is indexed the same way as the groups, so each parallel worker
            // writes only its own slot and no lock is needed.
            var variantGroups = rowsByVariant.Values.ToArray();
            var resultsByVariant = new ConformanceCaseResult[variantGroups.Length];

            // One replay engine per worker, reused across the replays on that worker
            int truncatedSearches = 0;
            // One core is left free, but never fewer than one worker is used. For example, 8
            // processors give 7 workers and 1 processor gives 1.
            var parallelOptions = new ParallelOptions { MaxDegreeOfParallelism = Math.Max(1, Environment.ProcessorCount - 1) };
            Parallel.For(0, variantGroups.Length, parallelOptions,
                () => new PetriNetTokenReplay(),
                (index, loopState, replayEngine) =>
                {
                    // Replay the first row as representative
                    var representative = variantGroups[index][0];
                    var replayResult = replayEngine.ReplayTrace(representative, _cachedReplayPlan);
                    resultsByVariant[index] = BuildCaseResult(replayResult, FitnessThreshold);
                    return replayEngine;
                },
                replayEngine =>
                {
                    // Each worker's truncation count is added once at the end through Interlocked,
                    // because workers can finish at the same time.
                    if (replayEngine.TruncatedSearches > 0)
                    {
                        Interlocked.Add(ref truncatedSearches, replayEngine.TruncatedSearches);
                    }
                });

            int totalCases = 0;
            int conformingCases = 0;
            double fitnessSum = 0;
            // Values are written one row at a time after the parallel loop, so no SetValue call
            // ever runs on a worker thread.
            for (int group = 0; group < variantGroups.Length; group++)
            {
                var result = resultsByVariant[group];
                var rows = variantGroups[group];
                foreach (var row in rows)
                {
                    totalCases++;
                    if (result.IsConforming) conformingCases++;
                    fitnessSum += result.Fitness;

                    row.SetValue(IsConformingColumnName, result.IsConforming);
                    row.SetValue(FitnessScoreColumnName, result.Fitness);
                    row.SetValue(ConformanceStatusColumnName, result.Status);
                    row.SetValue(DeviationsColumnName, result.Deviations);
                }
            }

            // With no cases the average is 0 instead of a division by zero. Math.Max(1, ...) in
            // the percentage also guards against dividing by zero.
            var avgFitness = totalCases > 0 ? fitnessSum / totalCases : 0;
            Log.Information($"BPMN Conformance: {conformingCases}/{totalCases} cases conforming ({(conformingCases * 100.0 / Math.Max(1, totalCases)):F1}%), avg fitness: {avgFitness:F3}, replayed {variantGroups.Length} distinct variants");
            if (truncatedSearches > 0)
            {
                Log.Warning($"BPMN Conformance: the invisible-transition search hit its state limit {truncatedSearches} times across {variantGroups.Length} variants - those cases may score lower than they should");
            }

            return log;
        }

        private static ConformanceCaseResult BuildCaseResult(PetriNetTokenReplay.TraceReplayResult replayResult, double fitnessThreshold)
        {
            string status;
            // The status bands depend only on fitness and not on FitnessThreshold. For example,
            // 0.95 gives "Minor Deviations" and 0.7 gives "Moderate Deviations".
            if (replayResult.Fitness >= 1.0)
                status = "Perfect";
            else if (replayResult.Fitness >= 0.9)
                status = "Minor Deviations";
            else if (replayResult.Fitness >= 0.7)
                status = "Moderate Deviations";
            else
                status = "Major Deviations";

            // At most the first five problem transitions are listed, joined by "; ". A trace with
            // no problems gets an empty string rather than null.
            var deviations = replayResult.ProblematicTransitions.Count > 0
                ? string.Join("; ", replayResult.ProblematicTransitions.Take(5))
                : "";

            return new ConformanceCaseResult
            {
                IsConforming = replayResult.Fitness >= fitnessThreshold,
                Fitness = replayResult.Fitness,
                Status = status,
                Deviations = deviations
            };
        }

        /// <summary>
        /// These names are what IsAlreadyCalculated checks for, so renaming them changes how
        /// previously enriched logs are detected.
        /// </summary>
        private const string IsConformingColumnName = "~enrich~BpmnConforming";
        private const string IsConformingDisplayName = "BPMN Conforming";
        private const string FitnessScoreColumnName = "~enrich~BpmnFitness";
        private const string FitnessScoreDisplayName = "BPMN Fitness Score";
        private const string ConformanceStatusColumnName = "~enrich~BpmnConformanceStatus";
        private const string ConformanceStatusDisplayName = "BPMN Conformance Status";
        private const string DeviationsColumnName = "~enrich~BpmnDeviations";
        private const string DeviationsDisplayName = "BPMN Deviations";

        /// <summary>
        /// Each column is added only when it is missing, so running the step again reuses the
        /// existing columns.
        /// </summary>
        private void EnsureColumnsExist(SuperLog log)
        {
            if (!log.CaseTable.HasColumn(IsConformingColumnName))
            {
                log.CaseTable.AddColumnLater(
                    IsConformingColumnName,
                    Engine.Model.TypeEnum.Boolean,
                    false,
                    SuperColumnType.Derived,
                    null, null,
                    IsConformingDisplayName,
                    Types.DisplayFormatEnum.TrueFalse);
            }

            if (!log.CaseTable.HasColumn(FitnessScoreColumnName))
            {
                log.CaseTable.AddColumnLater(FitnessScoreColumnName, Engine.Model.TypeEnum.Double, false, SuperColumnType.Derived, null, null, FitnessScoreDisplayName, valdetor.Engine.Types.DisplayFormatEnum.Unknown);
            }

            if (!log.CaseTable.HasColumn(ConformanceStatusColumnName))
            {
                log.CaseTable.AddColumnLater(
                    ConformanceStatusColumnName,
                    Engine.Model.TypeEnum.String,
                    false,
                    SuperColumnType.Derived,
                    null, null,
                    ConformanceStatusDisplayName,
                    Types.DisplayFormatEnum.Text);
            }

            if (!log.CaseTable.HasColumn(DeviationsColumnName))
            {
                log.CaseTable.AddColumnLater(
                    DeviationsColumnName,
                    Engine.Model.TypeEnum.String,
                    false,
                    SuperColumnType.Derived,
                    null, null,
                    DeviationsDisplayName,
                    Types.DisplayFormatEnum.Text);
            }
        }

        /// <summary>
        /// Return true if the calculation is already performed on the log and would not have to be performed again.
        /// Some operators can't be run a second time and will need to return false all the time. If the operator can be used on a log that has already been 
        /// enriched to perform the operator on the previously enriched results, it must return true to prevent the operation from being executed twice. 
        /// </summary>
        /// <param name="log"></param>
        /// <returns></returns>
        public bool IsAlreadyCalculated(SuperLog log)
        {
            // This counts as done when these two columns exist, even though status and deviations
            // are not checked.
            return log.CaseTable.HasColumn(IsConformingColumnName) && log.CaseTable.HasColumn(FitnessScoreColumnName);
        }

        /// <summary>
        /// Load the information from the enrichment configuration. 
        /// </summary>
        /// <param name="text"></param>
        public void LoadSettingsFromText(string text)
        {
            var settings = JsonConvert.DeserializeObject<OperatorBpmnConformance>(text);
            if (settings != null)
            {
                // The copied fields must match what SaveSettingsToString writes. A property added
                // to this class that is not copied here is lost when settings are reloaded.
                BpmnXml = settings.BpmnXml;
                FitnessThreshold = settings.FitnessThreshold;
                ModelName = settings.ModelName;
                OverriddenGoodVariants = settings.OverriddenGoodVariants;
                UserVariantSelectionsJson = settings.UserVariantSelectionsJson;
                ViewMode = settings.ViewMode;
                ActiveTab = settings.ActiveTab;
                FilterStatesJson = settings.FilterStatesJson;
                VariantNotesJson = settings.VariantNotesJson;
                RequiredActivitiesJson = settings.RequiredActivitiesJson;
                ForbiddenActivitiesJson = settings.ForbiddenActivitiesJson;

                // Invalidate cache since new BPMN may be loaded
                _cachedNet = null;
                _cachedInitialMarking = null;
                _cachedFinalMarking = null;
                _cachedLabelMap = null;
                _cachedReplayPlan = null;
            }
        }

        /// <summary>
        /// Save the configuration specific to the enrichment operator. 
        /// </summary>
        /// <returns></returns>
        public string SaveSettingsToString()
        {
            return ValdetorJson.SerializeObject(this);
        }
    }
}

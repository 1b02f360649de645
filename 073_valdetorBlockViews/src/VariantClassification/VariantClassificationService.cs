using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using valdetor.Engine.Discovery.InductiveMinerV2;
using valdetor.Engine.Discovery.InductiveMiner;
using valdetor.Engine.Discovery.Bpmn;
using valdetor.Engine.Discovery.PetriNet;
using valdetor.Engine.Discovery.Common;
using valdetor.Engine.FilterAndCalculator.Calculators;
using valdetor.Engine.FilterAndCalculator.Filter.Variant;
using valdetor.Engine.Model.Super;
using valdetor.SuperLogging;

namespace valdetor.BlockViews.VariantClassification
{
    /// <summary>
    /// Service for variant classification - handles model building and conformance checking.
    /// </summary>
    public class VariantClassificationService
    {
        /// <summary>
        /// Boundary markers that turn the first and last activity of a case into transitions. The
        /// tilde prefix keeps them apart from ordinary activity names, as long as no activity uses
        /// the same text.
        /// </summary>
        private const string START_NODE = "~Start";
        private const string END_NODE = "~End";

        /// <summary>
        /// Gets all variants from a case view without filtering.
        /// </summary>
        public VariantInfo[] GetAllVariants(SuperCaseView caseView)
        {
            // A null or empty view yields an empty array, never null, so callers can loop over the
            // result without checking.
            if (caseView == null || caseView.Rows.Count == 0)
            {
                return Array.Empty<VariantInfo>();
            }

            return FilterSelectedVariants.GetAllVariantInfos(caseView);
        }

        /// <summary>
        /// Builds a process model from the given good variants.
        /// </summary>
        public ProcessModel BuildModel(SuperCaseView allCases, string[] selectedGoodVariants)
        {
            // The model is created first so that every early exit and every caught exception still
            // returns a usable, empty model rather than null.
            var model = new ProcessModel();

            try
            {
                // Checks both the case view and the selection count. A null selection array is not
                // caught here: the outer catch logs it and the empty model is returned.
                if (allCases == null || allCases.Rows.Count == 0 || selectedGoodVariants.Length == 0)
                {
                    return model;
                }

                // Filter to selected variants
                FilterSelectedVariants filter = new FilterSelectedVariants
                {
                    VariantNames = selectedGoodVariants
                };

                SuperCaseView goodCaseView = filter.Filter(allCases);

                // The selected names may match no rows in this view, so the filtered view is
                // checked separately from the selection count.
                if (goodCaseView.Rows.Count == 0)
                {
                    return model;
                }

                // Build transition counts
                Dictionary<string, int> transitionCounts = new Dictionary<string, int>();
                HashSet<string> activities = new HashSet<string>();

                foreach (var caseRow in goodCaseView.Rows)
                {
                    var events = caseRow.Events;
                    // Empty cases add nothing, and the index accesses below would fail on them.
                    if (events.Length == 0) continue;

                    // Start -> first activity
                    string firstActivity = events[0].Activity;
                    string startKey = CreateTransitionKey(START_NODE, firstActivity);
                    // GetValueOrDefault returns 0 for a new key, so the first sighting stores 1.
                    transitionCounts[startKey] = transitionCounts.GetValueOrDefault(startKey) + 1;
                    activities.Add(firstActivity);

                    // Activity -> Activity transitions
                    for (int i = 1; i < events.Length; i++)
                    {
                        string prevActivity = events[i - 1].Activity;
                        string currentActivity = events[i].Activity;
                        string transitionKey = CreateTransitionKey(prevActivity, currentActivity);
                        transitionCounts[transitionKey] = transitionCounts.GetValueOrDefault(transitionKey) + 1;
                        // Only the later activity is added in the loop, because the first activity
                        // was already added above. Together they cover every event.
                        activities.Add(currentActivity);
                    }

                    // Last activity -> End
                    string lastActivity = events[events.Length - 1].Activity;
                    // A single-event case "A" yields both "~Start|A" and "A|~End" and no inner
                    // transitions.
                    string endKey = CreateTransitionKey(lastActivity, END_NODE);
                    transitionCounts[endKey] = transitionCounts.GetValueOrDefault(endKey) + 1;
                }

                model.Transitions = transitionCounts.Keys.ToHashSet();
                model.TransitionCounts = transitionCounts;
                model.Activities = activities.OrderBy(a => a).ToList();
                // This counts the names the user selected, not the variants actually found. A
                // selected name with no matching cases is still counted.
                model.VariantCount = selectedGoodVariants.Length;
                model.CaseCount = goodCaseView.Rows.Count;

                // Build Process Tree and BPMN for Petri Net-based conformance (preferred method)
                try
                {
                    // Tree and BPMN discovery run in their own try, so a discovery failure keeps
                    // the transition model built above. CheckConformance then falls back to
                    // transition matching because BpmnXml stays empty.
                    model.ProcessTree = Engine.Discovery.InductiveMinerV2.InductiveMinerV2Algorithm.CalculateFromCaseView(goodCaseView);
                    // Store string version immediately to avoid stale reference issues after actions
                    model.ProcessTreeString = model.ProcessTree?.ToString();

                    if (model.ProcessTree != null)
                    {
                        tDefinitions superBpmn = model.ProcessTree.ToSuperBpmn().ToBpmn20("Variant Model", BPMNDiagramOrientation.Horizontal);
                        model.BpmnXml = superBpmn.ToXmlString();
                    }
                }
                catch (Exception ex)
                {
                    // Discovery algorithm may fail - DFG-based conformance will be used as fallback
                    Log.Error(ex, "Failed to build process tree/BPMN using InductiveMinerV2");
                    // The failure is recorded on the model for the caller rather than rethrown.
                    // Only the discovery part is lost.
                    model.ProcessTreeGenerationFailed = true;
                    model.ProcessTreeGenerationError = $"Discovery algorithm failed: {ex.Message}";
                }
            }
            catch (Exception ex)
            {
                // The outer catch returns whatever was filled in before the failure, for example
                // transitions without tree or BPMN.
                Log.Error(ex, "Error building process model");
            }

            return model;
        }

        /// <summary>
        /// Checks conformance using BPMN model against all variants.
        /// This is the preferred method - parses the exact same BPMN that's displayed to the user.
        /// </summary>
        public VariantClassificationResult CheckConformance(
            SuperCaseView allCases,
            ProcessModel model,
            double fitnessThreshold = 0.95)
        {
            var result = new VariantClassificationResult();

            try
            {
                if (allCases == null || allCases.Rows.Count == 0)
                {
                    result.ErrorMessage = "No cases available for conformance check";
                    return result;
                }

                // An empty transition set means BuildModel returned early, so there is nothing to
                // check against even if BPMN exists.
                if (model == null || model.Transitions.Count == 0)
                {
                    result.ErrorMessage = "No model available - build model first";
                    return result;
                }

                // Primary method: Use BPMN->PetriNet conformance (same model user sees)
                if (!string.IsNullOrEmpty(model.BpmnXml))
                {
                    // When BPMN is present it always takes precedence. The transition set is then
                    // used only as the emptiness check above.
                    return CheckBpmnConformance(allCases, model.BpmnXml, fitnessThreshold);
                }

                // Fallback: No BPMN available - log warning and use DFG-based (legacy)
                Log.Warning("BPMN not available for conformance check, falling back to DFG-based checking");

                result.ModelTransitions = model.Transitions;
                result.FitnessThreshold = fitnessThreshold;

                // Get all variants
                VariantInfo[] variants = GetAllVariants(allCases);

                var classifications = new List<VariantClassificationItem>();
                // Case totals come from the whole view, so good plus bad equals this total only
                // when every case belongs to a listed variant.
                int totalCases = allCases.Rows.Count;

                foreach (var variant in variants)
                {
                    var item = new VariantClassificationItem
                    {
                        Variant = variant.Variant ?? "",
                        VariantFullString = variant.SampleCase?.VariantFullString ?? "",
                        VariantName = variant.VariantName ?? "",
                        CaseCount = variant.Count,
                        Percentage = variant.Percent * 100,
                        EventCount = variant.EventCount,
                        AverageDuration = variant.AverageDuration
                    };

                    // Calculate fitness using DFG (simpler but less accurate)
                    double fitness = CalculateVariantFitness(variant, model.Transitions);
                    item.FitnessScore = fitness;
                    // The threshold is inclusive: with the default 0.95, a fitness of exactly 0.95
                    // counts as good.
                    item.IsGood = fitness >= fitnessThreshold;
                    item.Source = ClassificationSource.Conformance;

                    classifications.Add(item);
                }

                // Sorted by share of cases, most frequent variant first. Summary counts below do
                // not depend on this order.
                result.Classifications = classifications.OrderByDescending(c => c.Percentage).ToList();

                // Calculate summary statistics
                result.IsSuccess = true;
                result.TotalCaseCount = totalCases;
                result.GoodCaseCount = classifications.Where(c => c.IsGood).Sum(c => c.CaseCount);
                result.BadCaseCount = classifications.Where(c => !c.IsGood).Sum(c => c.CaseCount);
                result.GoodVariantCount = classifications.Count(c => c.IsGood);
                result.BadVariantCount = classifications.Count(c => !c.IsGood);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error during conformance check");
                result.ErrorMessage = ex.Message;
            }

            return result;
        }

        /// <summary>
        /// Checks conformance using BPMN model converted to Petri Net, replaying every variant.
        /// This method ensures the conformance check uses the exact same model that the user sees.
        /// Fitness is calculated based on consumed/produced tokens during replay.
        /// </summary>
        /// <param name="allCases">All cases to check (not just good variants)</param>
        /// <param name="bpmnXml">The BPMN XML of the good variants model</param>
        /// <param name="fitnessThreshold">Threshold for conformance (e.g., 0.95 = 95%)</param>
        /// <returns>Classification result with fitness scores</returns>
        public VariantClassificationResult CheckBpmnConformance(
            SuperCaseView allCases,
            string bpmnXml,
            double fitnessThreshold = 0.95)
        {
            var result = new VariantClassificationResult();

            try
            {
                if (allCases == null || allCases.Rows.Count == 0)
                {
                    result.ErrorMessage = "No cases available for conformance check";
                    return result;
                }

                if (string.IsNullOrWhiteSpace(bpmnXml))
                {
                    result.ErrorMessage = "No BPMN model provided";
                    return result;
                }

                // Convert BPMN to Petri Net
                var converter = new BpmnToPetriNetConverter();
                var conversionResult = converter.Convert(bpmnXml);

                // A null result stands for a conversion failure. It is reported as an error
                // message instead of an exception.
                if (conversionResult == null)
                {
                    result.ErrorMessage = "Failed to convert BPMN to Petri Net. Please check the BPMN format.";
                    return result;
                }

                var (petriNet, initialMarking, finalMarking) = conversionResult.Value;

                // Build label-to-transition map for replay
                var transitionMap = PetriNetTokenReplay.BuildLabelToTransitionMap(petriNet);

                Log.Information($"BPMN Conformance: Converted to Petri Net with {petriNet.Places.Count} places, {petriNet.Transitions.Count} transitions, {transitionMap.Count} activities");

                // Build model transitions set for UI display
                result.ModelTransitions = transitionMap.Keys.Select(label => $"Activity:{label}").ToHashSet();
                result.FitnessThreshold = fitnessThreshold;

                // Get all variants from the complete case view
                VariantInfo[] variants = GetAllVariants(allCases);

                var classifications = new List<VariantClassificationItem>();
                var replayer = new PetriNetTokenReplay();

                // Replay EVERY trace individually to calculate exact fitness
                foreach (var variant in variants)
                {
                    var item = new VariantClassificationItem
                    {
                        Variant = variant.Variant ?? "",
                        VariantFullString = variant.SampleCase?.VariantFullString ?? "",
                        VariantName = variant.VariantName ?? "",
                        CaseCount = variant.Count,
                        Percentage = variant.Percent * 100,
                        EventCount = variant.EventCount,
                        AverageDuration = variant.AverageDuration
                    };

                    // ALWAYS replay the sample trace to get exact fitness
                    var sampleCase = variant.SampleCase;
                    // Only one sample case per variant is replayed. Its fitness is applied to
                    // every case of that variant, because all those cases share the same activity
                    // sequence.
                    if (sampleCase != null && sampleCase.Events.Length > 0)
                    {
                        var replayResult = replayer.ReplayTrace(
                            sampleCase,
                            petriNet,
                            initialMarking,
                            finalMarking,
                            transitionMap);

                        // Use exact replay fitness
                        item.FitnessScore = replayResult.Fitness;
                        item.IsGood = replayResult.Fitness >= fitnessThreshold;
                        item.Source = ClassificationSource.Conformance;
                    }
                    else
                    {
                        // No events means empty trace - treat as non-conforming
                        item.FitnessScore = 0.0;
                        // A variant with no sample or no events always scores 0 and is never good,
                        // whatever the threshold.
                        item.IsGood = false;
                        item.Source = ClassificationSource.Conformance;
                    }

                    classifications.Add(item);
                }

                result.Classifications = classifications.OrderByDescending(c => c.Percentage).ToList();

                // Calculate summary statistics
                result.IsSuccess = true;
                result.TotalCaseCount = allCases.Rows.Count;
                result.GoodCaseCount = classifications.Where(c => c.IsGood).Sum(c => c.CaseCount);
                result.BadCaseCount = classifications.Where(c => !c.IsGood).Sum(c => c.CaseCount);
                result.GoodVariantCount = classifications.Count(c => c.IsGood);
                result.BadVariantCount = classifications.Count(c => !c.IsGood);

                // Math.Max keeps the divisor at least 1, so an empty variant list logs 0% instead
                // of dividing by zero. Despite its name, the value is a share of variants, not of
                // cases.
                var goodCasePercentage = (result.GoodVariantCount * 100.0 / Math.Max(1, classifications.Count));
                Log.Information($"BPMN Conformance: {result.GoodVariantCount}/{classifications.Count} variants conforming ({goodCasePercentage:F1}%)");
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error during BPMN conformance check");
                result.ErrorMessage = ex.Message;
            }

            return result;
        }

        /// <summary>
        /// Classifies all variants based on conformance to the good model.
        /// </summary>
        public VariantClassificationResult Classify(
            SuperCaseView allCases,
            string[] userSelectedGoodVariants,
            string[] userOverriddenGoodVariants,
            double fitnessThreshold = 0.95)
        {
            var result = new VariantClassificationResult();

            try
            {
                if (allCases == null || allCases.Rows.Count == 0)
                {
                    result.ErrorMessage = "No cases available for classification";
                    return result;
                }

                // Combine user selections for model building
                var allGoodVariants = userSelectedGoodVariants
                    .Concat(userOverriddenGoodVariants)
                    .Distinct()
                    .ToArray();

                // Concat and Distinct merge the two lists, so a variant present in both counts
                // once. A null array for either list throws and is reported through the catch.
                if (allGoodVariants.Length == 0)
                {
                    result.ErrorMessage = "No good variants selected";
                    return result;
                }

                // Filter to selected variants and build model
                SuperCaseView goodCaseView = new FilterSelectedVariants
                {
                    VariantNames = allGoodVariants
                }.Filter(allCases);

                if (goodCaseView.Rows.Count == 0)
                {
                    result.ErrorMessage = "No cases found for selected good variants";
                    return result;
                }

                // Build the process model from good cases
                HashSet<string> modelTransitions = BuildProcessModel(goodCaseView);
                result.ModelTransitions = modelTransitions;

                // Get all variants from the complete case view
                VariantInfo[] variants = GetAllVariants(allCases);

                // Classify each variant
                var classifications = new List<VariantClassificationItem>();
                int totalCases = allCases.Rows.Count;

                foreach (var variant in variants)
                {
                    // User choices override the computed fitness inside ClassifyVariant, so
                    // selected variants are always good regardless of the threshold.
                    var item = ClassifyVariant(
                        variant,
                        allCases,
                        modelTransitions,
                        fitnessThreshold,
                        userSelectedGoodVariants,
                        userOverriddenGoodVariants,
                        totalCases);

                    classifications.Add(item);
                }

                result.Classifications = classifications.OrderByDescending(c => c.Percentage).ToList();
                result.FitnessThreshold = fitnessThreshold;

                // Calculate summary statistics
                result.IsSuccess = true;
                result.TotalCaseCount = totalCases;
                result.GoodCaseCount = classifications.Where(c => c.IsGood).Sum(c => c.CaseCount);
                result.BadCaseCount = classifications.Where(c => !c.IsGood).Sum(c => c.CaseCount);
                result.GoodVariantCount = classifications.Count(c => c.IsGood);
                result.BadVariantCount = classifications.Count(c => !c.IsGood);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error during variant classification");
                result.ErrorMessage = ex.Message;
            }

            return result;
        }

        /// <summary>
        /// Builds a process model (set of transitions) from cases.
        /// </summary>
        private HashSet<string> BuildProcessModel(SuperCaseView caseView)
        {
            // Same transitions as BuildModel, but as a set without counts. Empty cases are skipped
            // here in the same way.
            var transitions = new HashSet<string>();

            foreach (var caseRow in caseView.Rows)
            {
                var events = caseRow.Events;
                if (events.Length == 0) continue;

                // Add transition from start to first activity
                string firstActivity = events[0].Activity;
                transitions.Add(CreateTransitionKey(START_NODE, firstActivity));

                // Add transitions between activities
                for (int i = 1; i < events.Length; i++)
                {
                    string transitionKey = CreateTransitionKey(events[i - 1].Activity, events[i].Activity);
                    transitions.Add(transitionKey);
                }

                // Add transition from last activity to end
                string lastActivity = events[events.Length - 1].Activity;
                transitions.Add(CreateTransitionKey(lastActivity, END_NODE));
            }

            return transitions;
        }

        /// <summary>
        /// Classifies a single variant based on its fitness to the process model.
        /// </summary>
        private VariantClassificationItem ClassifyVariant(
            VariantInfo variantInfo,
            SuperCaseView allCases,
            HashSet<string> modelTransitions,
            double fitnessThreshold,
            string[] userSelectedGoodVariants,
            string[] userOverriddenGoodVariants,
            int totalCaseCount)
        {
            var item = new VariantClassificationItem
            {
                Variant = variantInfo.Variant ?? "",
                VariantFullString = variantInfo.SampleCase?.VariantFullString ?? "",
                VariantName = variantInfo.VariantName ?? "",
                CaseCount = variantInfo.Count,
                Percentage = variantInfo.Percent * 100,
                EventCount = variantInfo.EventCount,
                AverageDuration = variantInfo.AverageDuration
            };

            // Matching is done on the raw Variant sequence string, so the user lists must hold
            // those strings, not display names.
            string variantKey = variantInfo.Variant ?? "";

            // Check if user selected this as good
            if (userSelectedGoodVariants.Contains(variantKey))
            {
                // User-selected variants return early with fitness fixed at 1.0, and no matching
                // is computed for them.
                item.IsGood = true;
                item.FitnessScore = 1.0;
                item.Source = ClassificationSource.UserSelected;
                return item;
            }

            // Check if user overrode to good
            if (userOverriddenGoodVariants.Contains(variantKey))
            {
                item.IsGood = true;
                // An override marks the variant good but, unlike a selection, still computes a
                // real fitness, which may fall below the threshold.
                item.Source = ClassificationSource.UserOverride;
                // Still calculate fitness for reference
            }

            // Calculate fitness score for this variant
            double fitness = CalculateVariantFitness(variantInfo, modelTransitions);
            item.FitnessScore = fitness;

            // If not overridden, use fitness threshold for classification
            if (item.Source != ClassificationSource.UserOverride)
            {
                item.IsGood = fitness >= fitnessThreshold;
                item.Source = ClassificationSource.Conformance;
            }

            return item;
        }

        /// <summary>
        /// Calculates the fitness of a variant against the process model.
        /// </summary>
        private double CalculateVariantFitness(VariantInfo variantInfo, HashSet<string> modelTransitions)
        {
            // Get the sample case to calculate transitions
            var sampleCase = variantInfo.SampleCase;
            if (sampleCase == null || sampleCase.Events.Length == 0)
            {
                // A missing sample or an empty trace scores 0, so such a variant is good only
                // through a user override.
                return 0.0;
            }

            var events = sampleCase.Events;
            int totalTransitions = 0;
            int matchingTransitions = 0;
            int mismatchingTransitions = 0;

            // Check start transition
            string firstActivity = events[0].Activity;
            string startTransition = CreateTransitionKey(START_NODE, firstActivity);
            // The start check counts toward totalTransitions, as do the inner and end checks.
            totalTransitions++;
            if (modelTransitions.Contains(startTransition))
            {
                matchingTransitions++;
            }
            else
            {
                mismatchingTransitions++;
            }

            // Check transitions between activities
            for (int i = 1; i < events.Length; i++)
            {
                string prevActivity = events[i - 1].Activity;
                string currentActivity = events[i].Activity;
                string transition = CreateTransitionKey(prevActivity, currentActivity);

                totalTransitions++;
                if (modelTransitions.Contains(transition))
                {
                    matchingTransitions++;
                }
                else
                {
                    mismatchingTransitions++;
                }
            }

            // Check end transition
            string lastActivity = events[events.Length - 1].Activity;
            string endTransition = CreateTransitionKey(lastActivity, END_NODE);
            // Like the start and inner checks, the end check counts toward totalTransitions.
            totalTransitions++;
            if (modelTransitions.Contains(endTransition))
            {
                matchingTransitions++;
            }
            else
            {
                mismatchingTransitions++;
            }

            // Calculate fitness
            int totalExpected = totalTransitions;
            if (totalExpected == 0) return 1.0;

            return 1.0 - (double)mismatchingTransitions / totalExpected;
        }

        private static string CreateTransitionKey(string from, string to)
        {
            // The key is "from|to", for example "A|B". An activity name that itself contains "|"
            // can produce the same key as a different pair.
            return $"{from}|{to}";
        }
    }
}

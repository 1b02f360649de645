using valdetor.Engine.Model.Super;

namespace valdetor.Engine.Discovery.Conformance.TokenReplay
{
    /// <summary>
    /// Token-based replay conformance checking engine.
    /// Replays the event log on the process model by simulating token flow.
    /// </summary>
    /// <remarks>
    /// This is a fast approximation of conformance based on directly-follows transitions.
    /// </remarks>
    public class TokenReplayEngine : IConformanceChecker
    {
        private const string START_NODE = "~Start";
        private const string END_NODE = "~End";

        /// <summary>
        /// Maximum number of trace result details to include (0 = none).
        /// </summary>
        public int MaxTraceDetails { get; set; } = 1000;

        /// <summary>
        /// Maximum number of missing transitions to report.
        /// </summary>
        public int MaxMissingTransitions { get; set; } = 50;

        /// <summary>
        /// Checks conformance between a Super SQL Engine CaseView and a Process Model.
        /// </summary>
        public ConformanceResult CheckConformance(
            SuperCaseView caseView,
            HashSet<string> modelTransitions)
        {
            var result = new ConformanceResult { IsSuccess = true };

            // An empty log or an empty model returns a failed result with Fitness left at 0
            // instead of computing a ratio.
            if (caseView == null || caseView.Rows.Count == 0)
            {
                result.IsSuccess = false;
                result.ErrorMessage = "No cases available for conformance checking";
                return result;
            }

            if (modelTransitions == null || modelTransitions.Count == 0)
            {
                result.IsSuccess = false;
                result.ErrorMessage = "No model transitions provided";
                return result;
            }

            var traceResults = new List<TokenReplayResult>();
            var missingTransitionCounts = new Dictionary<string, int>();

            // Process each case - calculate fitness directly
            foreach (var caseRow in caseView.Rows)
            {
                // The shared counts dictionary collects every missing transition across all cases,
                // not only the cases kept in TraceResults.
                var replayResult = ReplayTrace(caseRow, modelTransitions, missingTransitionCounts);
                traceResults.Add(replayResult);
            }

            // Calculate overall fitness:
            // fitness = 1 - ((missing + remaining) / (produced + consumed))
            result.TracesReplayed = traceResults.Count;
            result.PerfectFitTraces = traceResults.Count(r => r.IsPerfectFit);

            var totalProduced = traceResults.Sum(r => r.ProducedTokens);
            var totalConsumed = traceResults.Sum(r => r.ConsumedTokens);
            var totalMissing = traceResults.Sum(r => r.MissingTokens);
            var totalRemaining = traceResults.Sum(r => r.RemainingTokens);

            // Totals are pooled across cases before dividing, so long cases weigh more than short
            // ones. Example: if one case has produced 3, consumed 2, missing 1 and another has
            // produced 1, consumed 1, missing 0, fitness is 1 - 1/7 ≈ 0.857 rather than the mean
            // of the two per-case values.
            var totalTokens = totalProduced + totalConsumed;
            result.Fitness = totalTokens > 0
                ? 1.0 - ((double)(totalMissing + totalRemaining) / totalTokens)
                : 1.0;

            // Keep only the first N results if there are too many
            result.TraceResults = traceResults
                .Take(MaxTraceDetails)
                .Select(tr => new TraceConformanceResult
                {
                    CaseId = tr.CaseId,
                    EventCount = tr.EventCount,
                    Fitness = tr.Fitness,
                    Deviations = tr.MissingTransitions
                })
                .ToList();

            // Get top missing transitions
            result.MissingTransitions = GetTopMissingTransitions(
                missingTransitionCounts,
                MaxMissingTransitions);

            return result;
        }

        /// <summary>
        /// Builds a Directly-Follows Graph (DFG) from a Super SQL Engine CaseView.
        /// </summary>
        /// <param name="caseView">The Super CaseView</param>
        /// <returns>Set of transitions found in the log</returns>
        public static HashSet<string> BuildDfgFromLog(SuperCaseView caseView)
        {
            // Each case contributes a ~Start edge, its consecutive pairs, and an ~End edge; cases
            // with no events add nothing.
            var transitions = new HashSet<string>();

            foreach (var caseRow in caseView.Rows)
            {
                var events = caseRow.Events;
                if (events.Length == 0) continue;

                // Add START -> first event
                var firstActivity = events[0].Activity;
                transitions.Add(CreateTransitionKey(START_NODE, firstActivity));

                // Add consecutive events
                for (int i = 1; i < events.Length; i++)
                {
                    var prevActivity = events[i - 1].Activity;
                    var currActivity = events[i].Activity;
                    transitions.Add(CreateTransitionKey(prevActivity, currActivity));
                }

                // Add last event -> END
                var lastActivity = events[events.Length - 1].Activity;
                transitions.Add(CreateTransitionKey(lastActivity, END_NODE));
            }

            return transitions;
        }

        /// <summary>
        /// Calculates the fitness for a single Super CaseRow against a process model.
        /// </summary>
        public double CalculateTraceFitness(
            SuperCaseRow caseRow,
            HashSet<string> modelTransitions)
        {
            // Passing null for the counts makes IncrementMissingCount a no-op, so a single-case
            // call leaves no shared state behind.
            var result = ReplayTrace(caseRow, modelTransitions, null);
            return result.Fitness;
        }

        #region Private Methods

        /// <summary>
        /// Replays a single Super CaseRow on the process model and calculates fitness.
        /// </summary>
        private TokenReplayResult ReplayTrace(
            SuperCaseRow caseRow,
            HashSet<string> modelTransitions,
            Dictionary<string, int> missingTransitionCounts)
        {
            var result = new TokenReplayResult { CaseId = caseRow.CaseIdString };
            var events = caseRow.Events;
            result.EventCount = events.Length;

            // A case with no events counts as a perfect fit and contributes zero tokens to the
            // pooled totals.
            if (events.Length == 0)
            {
                result.Fitness = 1.0;
                return result;
            }

            int producedTokens = 0;
            int consumedTokens = 0;
            int missingTokens = 0;
            int remainingTokens = 0;

            // Start: produce 1 token at START node
            var firstActivity = events[0].Activity;
            var startKey = CreateTransitionKey(START_NODE, firstActivity);

            // Every remainingTokens increment is undone in both branches below, so remainingTokens
            // ends at 0 for every case and the fitness is driven only by missing tokens.
            producedTokens++; // Start with 1 token
            remainingTokens++; // Token needs to move from first activity

            if (modelTransitions.Contains(startKey))
            {
                consumedTokens++;
                remainingTokens--; // Token consumed, no need for missing
            }
            else
            {
                missingTokens++;
                remainingTokens--; // Token counted as missing instead
                result.MissingTransitions.Add($"~Start -> {firstActivity}");
                IncrementMissingCount(missingTransitionCounts, startKey);
            }

            // Process consecutive activities
            for (int i = 1; i < events.Length; i++)
            {
                var prevActivity = events[i - 1].Activity;
                var currActivity = events[i].Activity;
                var key = CreateTransitionKey(prevActivity, currActivity);

                producedTokens++;
                remainingTokens++;

                if (modelTransitions.Contains(key))
                {
                    consumedTokens++;
                    remainingTokens--;
                }
                else
                {
                    missingTokens++;
                    remainingTokens--;
                    result.MissingTransitions.Add($"{prevActivity} -> {currActivity}");
                    IncrementMissingCount(missingTransitionCounts, key);
                }
            }

            // End: consume token at END node
            var lastActivity = events[events.Length - 1].Activity;
            var endKey = CreateTransitionKey(lastActivity, END_NODE);

            // The end check consumes a token but produces none, so a perfectly fitting case with n
            // events has n produced and n+1 consumed tokens. Example: with 3 events and one
            // missing pair, produced 3, consumed 3, missing 1, giving fitness 1 - 1/6 ≈ 0.833.
            if (modelTransitions.Contains(endKey))
            {
                consumedTokens++;
            }
            else
            {
                missingTokens++;
                result.MissingTransitions.Add($"{lastActivity} -> ~End");
                IncrementMissingCount(missingTransitionCounts, endKey);
            }

            // Calculate remaining tokens (never negative)
            var finalRemainingTokens = Math.Max(0, remainingTokens);

            // Store results
            result.ProducedTokens = producedTokens;
            result.ConsumedTokens = consumedTokens;
            result.MissingTokens = missingTokens;
            result.RemainingTokens = finalRemainingTokens;

            // Calculate fitness:
            // fitness = 1 - ((missing + remaining) / (produced + consumed))
            var totalTokens = producedTokens + consumedTokens;
            result.Fitness = totalTokens > 0
                ? 1.0 - ((double)(missingTokens + finalRemainingTokens) / totalTokens)
                : 1.0;

            return result;
        }

        private static string CreateTransitionKey(string from, string to)
        {
            return from + "|" + to;
        }

        private static void IncrementMissingCount(Dictionary<string, int> counts, string key)
        {
            // A null dictionary means counts are not being collected, as in CalculateTraceFitness.
            if (counts == null) return;
            if (counts.ContainsKey(key))
            {
                counts[key]++;
            }
            else
            {
                counts[key] = 1;
            }
        }

        private static List<MissingTransition> GetTopMissingTransitions(
            Dictionary<string, int> missingTransitionCounts,
            int maxCount)
        {
            // Percentages are shares of all missing occurrences, including those dropped by
            // maxCount, so the returned rows can sum to less than 100.
            var totalMissing = missingTransitionCounts.Values.Sum();
            return missingTransitionCounts
                .OrderByDescending(kvp => kvp.Value)
                .Take(maxCount)
                .Select(kvp =>
                {
                    // The key is split back on '|', so an activity name containing '|' would spill
                    // into the wrong field here.
                    var parts = kvp.Key.Split('|');
                    return new MissingTransition
                    {
                        FromActivity = parts.Length > 0 ? parts[0] : "",
                        ToActivity = parts.Length > 1 ? parts[1] : "",
                        Count = kvp.Value,
                        Percentage = totalMissing > 0
                            ? (double)kvp.Value / totalMissing * 100.0
                            : 0.0
                    };
                })
                .ToList();
        }

        #endregion
    }

    /// <summary>
    /// Result of replaying a single Super CaseRow on a process model.
    /// </summary>
    internal class TokenReplayResult
    {
        public string CaseId { get; set; } = "";
        public int EventCount { get; set; }
        public int ProducedTokens { get; set; }
        public int ConsumedTokens { get; set; }
        public int MissingTokens { get; set; }
        public int RemainingTokens { get; set; }
        public double Fitness { get; set; }
        public bool IsPerfectFit => Math.Abs(Fitness - 1.0) < 0.0001;
        public List<string> MissingTransitions { get; set; } = new();
    }
}

using System.Diagnostics;
using valdetor.Engine.Model.Super;

namespace valdetor.Engine.Discovery.Conformance.AlignmentBased
{
    /// <summary>
    /// Streamlined alignment-based conformance checking engine for Super SQL Engine.
    /// Computes alignments between cases and process models by comparing directly-follows transitions.
    /// </summary>
    /// <remarks>
    /// DFG-Based Implementation:
    /// This implementation uses directly-follows relationships (u -> Activity -> v) for alignment.
    ///
    /// The algorithm compares consecutive transitions in the trace with DFG transitions:
    /// - If transition matches DFG → synchronous move
    /// - If transition not in DFG → log-only move
    ///
    /// Super SQL Engine Integration:
    /// - Uses SuperCaseView for case access
    /// - Works directly with SuperCaseRow events - no conversion needed
    /// </remarks>
    public class AlignmentEngine : IConformanceChecker
    {
        // START and END nodes for DFG representation
        private const string START_NODE = "~Start";
        private const string END_NODE = "~End";
        /// <summary>
        /// Gets or sets the cost function to use for alignment computation.
        /// Default is Standard cost function.
        /// </summary>
        public CostFunction CostFunction { get; set; } = CostFunction.Standard;

        /// <summary>
        /// Sets the maximum number of states to explore during search.
        /// Default is 100,000 states.
        /// </summary>
        public int MaxStates { get; set; } = 100_000;

        /// <summary>
        /// Sets the maximum time (in milliseconds) to spend computing a single case alignment.
        /// Default is 5,000ms (5 seconds).
        /// </summary>
        public int MaxTimePerAlignment { get; set; } = 5000;

        /// <summary>
        /// Sets the maximum number of case alignment results to return in conformance check results.
        /// Prevents OutOfMemoryException on large logs with many deviations.
        /// Default is 1,000 results.
        /// </summary>
        public int MaxDetailedResults { get; set; } = 1000;

        /// <summary>
        /// Checks conformance between a Super SQL Engine CaseView and a Process Model using DFG-based alignment.
        /// </summary>
        /// <param name="caseView">
        /// Super SQL Engine CaseView containing cases.
        /// Works directly with SuperCaseRow without conversion.
        /// </param>
        /// <param name="modelTransitions">
        /// Set of allowed transitions from the process model (DFG format).
        /// Format: "activity1|activity2" for each allowed transition.
        /// </param>
        /// <returns>Detailed conformance result with alignments and fitness score</returns>
        /// <remarks>
        /// - Compares consecutive activity pairs in each trace with DFG transitions
        /// - Synchronous move if transition exists in DFG
        /// - Log-only move if transition not in DFG
        /// - Time complexity: O(n) where n is number of events in the trace
        /// </remarks>
        public ConformanceResult CheckConformance(
            SuperCaseView caseView,
            HashSet<string> modelTransitions)
        {
            var result = new AlignmentConformanceResult { IsSuccess = true };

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

            // Build model adjacency once
            var modelAdjacency = BuildModelAdjacency(modelTransitions);

            // Process each case
            var alignmentResults = new List<AlignmentResult>();
            foreach (var caseRow in caseView.Rows)
            {
                var alignment = ComputeAlignment(caseRow, modelTransitions, modelAdjacency);
                alignmentResults.Add(alignment);
            }

            // Store detailed alignment results
            // Filter to avoid OutOfMemoryException on large logs
            result.AlignmentResults = alignmentResults
                .Take(MaxDetailedResults)
                .ToList();

            // Calculate summary statistics (use full results, not filtered)
            result.TracesReplayed = alignmentResults.Count;
            result.PerfectFitTraces = alignmentResults.Count(a => a.IsPerfectFit);
            result.TotalSynchronousMoves = alignmentResults.Sum(a => a.SynchronousMoves);
            result.TotalLogOnlyMoves = alignmentResults.Sum(a => a.LogOnlyMoves);
            result.TotalModelOnlyMoves = alignmentResults.Sum(a => a.ModelOnlyMoves);
            // Average is safe here because the empty-view check above guarantees at least one
            // result.
            result.AverageCost = alignmentResults.Average(a => a.TotalCost);

            // Calculate overall fitness (full result set)
            var totalFitness = alignmentResults.Sum(a => a.Fitness);
            // Unlike token replay, this is an unweighted mean of per-case fitness, so a short case
            // counts as much as a long one.
            result.Fitness = alignmentResults.Count > 0 ? totalFitness / alignmentResults.Count : 1.0;

            // Convert filtered alignment results to ConformanceResult format for consistency
            result.TraceResults = alignmentResults
                .Take(MaxDetailedResults)
                .Select(a => new TraceConformanceResult
                {
                    CaseId = a.CaseId,
                    EventCount = a.Alignment.Count(m => m.MoveType != AlignmentMoveType.ModelOnly),
                    Fitness = a.Fitness,
                    Deviations = a.Alignment
                        .Where(m => m.MoveType != AlignmentMoveType.Synchronous)
                        .Select(m => m.ToString())
                        .ToList()
                })
                .ToList();

            return result;
        }

        /// <summary>
        /// Computes the DFG-based alignment for a single Super SQL Engine CaseRow.
        /// </summary>
        /// <param name="caseRow">Super SQL Engine CaseRow</param>
        /// <param name="modelTransitions">Model transitions in DFG format</param>
        /// <param name="modelAdjacency">
        /// Optional pre-computed model adjacency dictionary. When iterating over many cases,
        /// passing a pre-built adjacency dictionary avoids rebuilding it for each case.
        /// </param>
        /// <returns>Alignment result with move sequence and fitness</returns>
        /// <remarks>
        /// Simplified DFG-based algorithm:
        /// - Iterates through consecutive activity pairs in the trace
        /// - Checks if each pair (u -> v) exists in the DFG model
        /// - Synchronous move if found in DFG
        /// - Log-only move if not in DFG
        /// - Time complexity: O(n) where n is number of events in the trace
        /// </remarks>
        public AlignmentResult ComputeAlignment(
            SuperCaseRow caseRow,
            HashSet<string> modelTransitions,
            Dictionary<string, HashSet<string>> modelAdjacency = null)
        {
            var stopwatch = Stopwatch.StartNew();
            var result = new AlignmentResult { CaseId = caseRow.CaseIdString, IsSuccess = true };

            // Get events from Super SQL Engine caseRow
            var events = caseRow.Events;

            // An empty case returns early with cost 0 and fitness 1, and ComputationTime stays at
            // zero because the stopwatch is never read.
            if (events.Length == 0)
            {
                result.Fitness = 1.0;
                result.TotalCost = 0;
                return result;
            }

            // Use provided adjacency or build if not provided
            if (modelAdjacency == null)
            {
                modelAdjacency = BuildModelAdjacency(modelTransitions);
            }

            // Extract activities from Super SQL Engine events
            var trace = events.Select(e => e.Activity).ToList();

            // Compute DFG alignment: compare consecutive activity pairs
            var moves = ComputeDfgAlignment(trace, modelTransitions, modelAdjacency);

            result.Alignment = moves;
            result.TotalCost = moves.Sum(m => m.Cost);

            // Calculate fitness = 1 - (cost / maxPossibleCost)
            // For a trace, max cost would be if every event is a log-only move
            var maxPossibleCost = trace.Count * CostFunction.LogOnlyCost;
            // A LogOnlyCost of 0 or less makes maxPossibleCost non-positive, and fitness then
            // falls back to 1.0.
            result.Fitness = maxPossibleCost > 0
                ? 1.0 - ((double)result.TotalCost / maxPossibleCost)
                : 1.0;

            // Clamp fitness to [0, 1] range (safeguard against edge cases)
            result.Fitness = Math.Max(0.0, Math.Min(1.0, result.Fitness));

            stopwatch.Stop();
            result.ComputationTime = stopwatch.Elapsed;

            return result;
        }

        /// <summary>
        /// Computes DFG-based alignment by comparing consecutive activity pairs with the model.
        /// </summary>
        /// <param name="trace">List of activity names from the trace</param>
        /// <param name="modelTransitions">Model transitions in DFG format</param>
        /// <param name="modelAdjacency">Pre-computed model adjacency</param>
        /// <returns>List of alignment moves</returns>
        /// <remarks>
        /// DFG-Based Algorithm:
        /// For each consecutive pair of activities (u, v) in the trace:
        /// - Check if transition "u|v" exists in DFG
        /// - If yes: synchronous move
        /// - If no: log-only move
        ///
        /// Additionally checks START and END transitions:
        /// - START -> first activity
        /// - last activity -> END
        /// </remarks>
        private List<AlignmentMove> ComputeDfgAlignment(
            List<string> trace,
            HashSet<string> modelTransitions,
            Dictionary<string, HashSet<string>> modelAdjacency)
        {
            var moves = new List<AlignmentMove>();

            if (trace.Count == 0)
            {
                return moves;
            }

            // Check transition from START to first activity
            var firstActivity = trace[0];
            var startTransitionKey = CreateTransitionKey(START_NODE, firstActivity);
            // The first activity's move depends only on the ~Start edge, so it becomes a log-only
            // move when ~Start does not lead to it, even if the activity itself appears in the
            // model.
            if (modelTransitions.Contains(startTransitionKey))
            {
                // Synchronous move
                moves.Add(new AlignmentMove
                {
                    MoveType = AlignmentMoveType.Synchronous,
                    LogActivity = firstActivity,
                    ModelActivity = firstActivity,
                    Cost = CostFunction.SynchronousCost
                });
            }
            else
            {
                // Log-only move
                moves.Add(new AlignmentMove
                {
                    MoveType = AlignmentMoveType.LogOnly,
                    LogActivity = firstActivity,
                    ModelActivity = null,
                    Cost = CostFunction.LogOnlyCost
                });
            }

            // Compare each consecutive pair: (trace[i-1], trace[i])
            for (int i = 1; i < trace.Count; i++)
            {
                var fromActivity = trace[i - 1];
                var toActivity = trace[i];
                // Each move is charged to the target activity of the pair, so one unexpected step
                // marks the following event as the deviation.
                var transitionKey = CreateTransitionKey(fromActivity, toActivity);

                if (modelTransitions.Contains(transitionKey))
                {
                    // Synchronous move
                    moves.Add(new AlignmentMove
                    {
                        MoveType = AlignmentMoveType.Synchronous,
                        LogActivity = toActivity,
                        ModelActivity = toActivity,
                        Cost = CostFunction.SynchronousCost
                    });
                }
                else
                {
                    // Log-only move
                    moves.Add(new AlignmentMove
                    {
                        MoveType = AlignmentMoveType.LogOnly,
                        LogActivity = toActivity,
                        ModelActivity = null,
                        Cost = CostFunction.LogOnlyCost
                    });
                }
            }

            // Check transition from last activity to END
            var lastActivity = trace[trace.Count - 1];
            var endTransitionKey = CreateTransitionKey(lastActivity, END_NODE);
            // A matching end edge adds no move, while a missing one adds a model-only move. As a
            // result, a trace of n events yields n moves when the end edge exists and n+1 when it
            // does not.
            if (!modelTransitions.Contains(endTransitionKey))
            {
                // Model-only move (can't match END node)
                moves.Add(new AlignmentMove
                {
                    MoveType = AlignmentMoveType.ModelOnly,
                    LogActivity = null,
                    ModelActivity = END_NODE,
                    Cost = CostFunction.ModelOnlyCost
                });
            }

            return moves;
        }

        /// <summary>
        /// Builds an adjacency dictionary from model transitions for fast successor lookup.
        /// </summary>
        private static Dictionary<string, HashSet<string>> BuildModelAdjacency(HashSet<string> modelTransitions)
        {
            var adjacency = new Dictionary<string, HashSet<string>>();

            foreach (var transition in modelTransitions)
            {
                // Transitions that do not split into exactly two parts are left out of the
                // adjacency, although they stay in modelTransitions.
                var parts = transition.Split('|');
                if (parts.Length == 2)
                {
                    var from = parts[0];
                    var to = parts[1];

                    if (!adjacency.ContainsKey(from))
                    {
                        adjacency[from] = new HashSet<string>();
                    }

                    adjacency[from].Add(to);
                }
            }

            return adjacency;
        }

        /// <summary>
        /// Creates a transition key from two nodes using the standard DFG format.
        /// </summary>
        private static string CreateTransitionKey(string from, string to)
        {
            return from + "|" + to;
        }

    }
}

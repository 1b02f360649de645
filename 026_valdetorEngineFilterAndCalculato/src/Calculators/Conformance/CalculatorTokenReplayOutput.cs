using System;
using System.Collections.Generic;
using System.Data;

namespace valdetor.Engine.FilterAndCalculator.Calculators.Conformance
{
    /// <summary>
    /// Output class for the Token Replay Calculator containing conformance metrics and detailed results.
    /// </summary>
    public class CalculatorTokenReplayOutput : CalculatorOutputBase
    {
        /// <summary>
        /// Overall fitness score between 0.0 (no conformance) and 1.0 (perfect conformance).
        /// </summary>
        public double Fitness { get; set; }

        /// <summary>
        /// Number of traces that were replayed.
        /// </summary>
        public int TracesReplayed { get; set; }

        /// <summary>
        /// Number of traces that fit perfectly (no missing or remaining tokens).
        /// </summary>
        public int PerfectFitTraces { get; set; }

        /// <summary>
        /// Percentage of traces that fit perfectly (0-100).
        /// </summary>
        public double PerfectFitPercentage => TracesReplayed > 0 ? ((double)PerfectFitTraces / TracesReplayed) * 100.0 : 0.0;

        /// <summary>
        /// Total number of tokens produced across all traces.
        /// </summary>
        public int TotalProducedTokens { get; set; }

        /// <summary>
        /// Total number of tokens consumed across all traces.
        /// </summary>
        public int TotalConsumedTokens { get; set; }

        /// <summary>
        /// Total number of missing tokens (tokens that had to be artificially created).
        /// These represent deviations where activities cannot fire without extra tokens.
        /// </summary>
        public int TotalMissingTokens { get; set; }

        /// <summary>
        /// Total number of remaining tokens (tokens left after trace execution).
        /// These represent deviations where tokens accumulate without being consumed.
        /// </summary>
        public int TotalRemainingTokens { get; set; }

        /// <summary>
        /// Number of unique activities in the process.
        /// </summary>
        public int UniqueActivities { get; set; }

        /// <summary>
        /// Number of unique transitions in the process.
        /// </summary>
        public int UniqueTransitions { get; set; }

        /// <summary>
        /// List of per-trace results with detailed statistics.
        /// </summary>
        public List<TokenReplayResult> TraceDetails { get; set; }

        /// <summary>
        /// Top transitions that are involved in missing tokens (bottlenecks).
        /// </summary>
        public List<MissingTransitionInfo> TopMissingTransitions { get; set; }

        /// <summary>
        /// Time duration of the calculation.
        /// </summary>
        public TimeSpan CalculationDuration { get; set; }

        /// <summary>
        /// Creates a summary table with key metrics.
        /// </summary>
        public DataTable CreateSummaryTable()
        {
            // Every value is stored as preformatted text, so the table is for display. Sorting or
            // summing the Value column works on strings, not numbers.
            var table = new DataTable("TokenReplaySummary");
            // Rows below are added by position as Metric, Value pairs. Reordering these two
            // columns would swap labels and values.
            table.Columns.Add("Metric", typeof(string));
            table.Columns.Add("Value", typeof(string));

            // Fitness is a 0–1 ratio, so the P format multiplies by 100 and adds the percent sign,
            // e.g. 0.8532 becomes "85.32 %". The spacing and separator follow the current culture.
            table.Rows.Add("Fitness Score", $"{Fitness:P2}");
            // ToString uses the current culture, so large counts may be formatted differently on
            // different machines.
            table.Rows.Add("Traces Replayed", TracesReplayed.ToString());
            table.Rows.Add("Perfect Fit Traces", PerfectFitTraces.ToString());
            // PerfectFitPercentage is already on a 0–100 scale, so F1 plus a literal sign is used
            // here instead of P. Applying P would show 100 times the value. It reads 0.0 when no
            // traces were replayed.
            table.Rows.Add("Perfect Fit %", $"{PerfectFitPercentage:F1}%");
            table.Rows.Add("Total Produced Tokens", TotalProducedTokens.ToString());
            table.Rows.Add("Total Consumed Tokens", TotalConsumedTokens.ToString());
            table.Rows.Add("Total Missing Tokens", TotalMissingTokens.ToString());
            table.Rows.Add("Total Remaining Tokens", TotalRemainingTokens.ToString());
            table.Rows.Add("Unique Activities", UniqueActivities.ToString());
            table.Rows.Add("Unique Transitions", UniqueTransitions.ToString());

            return table;
        }

        /// <summary>
        /// Creates a table of top missing transitions (bottlenecks).
        /// </summary>
        public DataTable CreateMissingTransitionsTable()
        {
            // Unlike the summary, Count and Percentage keep numeric types, so a grid bound to this
            // table can sort them by value.
            var table = new DataTable("MissingTransitions");
            table.Columns.Add("From Activity", typeof(string));
            table.Columns.Add("To Activity", typeof(string));
            table.Columns.Add("Count", typeof(int));
            table.Columns.Add("Percentage", typeof(double));

            // A null list yields a table with its four columns and no rows, so callers can bind
            // the result without a null check.
            if (TopMissingTransitions != null)
            {
                foreach (var transition in TopMissingTransitions)
                {
                    // Values go in by position and must follow the column order declared above.
                    // Count must be an int and Percentage a double to fit the typed columns. Null
                    // activity names are stored as empty cells.
                    table.Rows.Add(
                        transition.FromActivity,
                        transition.ToActivity,
                        transition.Count,
                        transition.Percentage
                    );
                }
            }

            return table;
        }
    }

    /// <summary>
    /// Information about a specific missing transition (potential bottleneck).
    /// </summary>
    public class MissingTransitionInfo
    {
        /// <summary>
        /// The activity where the delay originates.
        /// </summary>
        public string FromActivity { get; set; }

        /// <summary>
        /// The activity that had to wait.
        /// </summary>
        public string ToActivity { get; set; }

        /// <summary>
        /// Number of times this transition was missing (caused deviation).
        /// </summary>
        public int Count { get; set; }

        /// <summary>
        /// Percentage of total missing transitions caused by this particular transition.
        /// </summary>
        public double Percentage { get; set; }
    }

    /// <summary>
    /// Result for a single trace from token replay analysis.
    /// </summary>
    public class TokenReplayResult
    {
        /// <summary>
        /// Case identifier for this trace.
        /// </summary>
        public string CaseId { get; set; }

        /// <summary>
        /// Number of tokens produced by this trace.
        /// </summary>
        public int ProducedTokens { get; set; }

        /// <summary>
        /// Number of tokens consumed by this trace.
        /// </summary>
        public int ConsumedTokens { get; set; }

        /// <summary>
        /// Number of missing tokens in this trace.
        /// Higher values indicate more deviations from the process model.
        /// </summary>
        public int MissingTokens { get; set; }

        /// <summary>
        /// Number of remaining tokens in this trace (left after execution).
        /// Higher values indicate poor termination of the process.
        /// </summary>
        public int RemainingTokens { get; set; }

        /// <summary>
        /// Perfect fit indicator: true if no missing or remaining tokens.
        /// </summary>
        public bool IsPerfectFit => MissingTokens == 0 && RemainingTokens == 0;

        /// <summary>
        /// Individual trace fitness score (0.0 to 1.0).
        /// </summary>
        public double TraceFitness
        {
            get
            {
                // Int addition in the default unchecked context, so very large counts wrap around
                // rather than throw, and the ratio built from them is then meaningless.
                var totalTokens = ProducedTokens + ConsumedTokens;
                // Zero produced and consumed tokens yields 1.0, so an empty replay counts as a
                // perfect fit. Otherwise the score is one minus the deviations over all token
                // moves: 10 produced, 10 consumed, 2 missing and 1 remaining gives 1 - 3/20 =
                // 0.85. The result is not clamped, so deviations that outnumber the token moves
                // push it below zero.
                return totalTokens != 0 ? 1.0 - ((double)(MissingTokens + RemainingTokens) / totalTokens) : 1.0;
            }
        }

        /// <summary>
        /// Number of events in this trace (activities that were fired).
        /// </summary>
        public int EventCount { get; set; }

        /// <summary>
        /// List of transitions that had missing tokens.
        /// </summary>
        public List<string> MissingTransitions { get; set; } = new List<string>();
    }
}

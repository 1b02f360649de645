using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using valdetor.Engine.Discovery.Conformance.TokenReplay;
using valdetor.Engine.FilterAndCalculator.Filter.Variant;
using valdetor.Engine.Model.Super;

namespace valdetor.Engine.FilterAndCalculator.Calculators.Conformance
{
    /// <summary>
    /// Replays every case of a log on a model taken from the same log: the directly-follows
    /// transitions of its most frequent variant (the main path). Transitions outside that path are
    /// the missing ones; a case fits perfectly when it follows the main path's transitions only.
    /// </summary>
    public class CalculatorTokenReplayConformance
    {
        public CalculatorTokenReplayOutput Calculate(SuperCaseView caseView)
        {
            var watch = Stopwatch.StartNew();
            var output = new CalculatorTokenReplayOutput { TraceDetails = new(), TopMissingTransitions = new() };
            var mainVariant = FilterSelectedVariants.GetAllVariantInfos(caseView).OrderByDescending(v => v.Count).FirstOrDefault();
            var model = mainVariant == null ? new HashSet<string>()
                : TokenReplayEngine.BuildDfgFromLog(new FilterSelectedVariants { VariantNames = new[] { mainVariant.Variant } }.Filter(caseView));
            var result = new TokenReplayEngine { MaxTraceDetails = int.MaxValue }.CheckConformance(caseView, model);
            if (!result.IsSuccess)
            {
                output.Result.AddErrorMessage(result.ErrorMessage);
                return output;
            }

            output.Fitness = result.Fitness;
            output.TracesReplayed = result.TracesReplayed;
            output.PerfectFitTraces = result.PerfectFitTraces;
            // The engine produces one token per event and consumes one per transition it finds in
            // the model (events + 1 with the end); each transition it misses is one missing token.
            output.TraceDetails = result.TraceResults.Select(t => new TokenReplayResult
            {
                CaseId = t.CaseId,
                EventCount = t.EventCount,
                ProducedTokens = t.EventCount,
                ConsumedTokens = t.EventCount == 0 ? 0 : t.EventCount + 1 - t.Deviations.Count,
                MissingTokens = t.Deviations.Count,
                MissingTransitions = t.Deviations
            }).ToList();
            output.TotalProducedTokens = output.TraceDetails.Sum(t => t.ProducedTokens);
            output.TotalConsumedTokens = output.TraceDetails.Sum(t => t.ConsumedTokens);
            output.TotalMissingTokens = output.TraceDetails.Sum(t => t.MissingTokens);
            output.TopMissingTransitions = result.MissingTransitions.Select(m => new MissingTransitionInfo
            {
                FromActivity = m.FromActivity,
                ToActivity = m.ToActivity,
                Count = m.Count,
                Percentage = m.Percentage
            }).ToList();
            output.UniqueActivities = caseView.Rows.SelectMany(r => r.Events).Select(e => e.Activity).Distinct().Count();
            output.UniqueTransitions = TokenReplayEngine.BuildDfgFromLog(caseView).Count;
            output.CalculationDuration = watch.Elapsed;
            return output;
        }
    }
}

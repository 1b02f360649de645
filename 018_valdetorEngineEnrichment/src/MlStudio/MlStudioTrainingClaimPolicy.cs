/*
 * Decides whether a training run's heartbeat is stale and whether a claimed run should finish as
 * deployed, fail for too many claims, or run its search.
 */
using System;

namespace valdetor.Engine.Enrichment.MlStudio;

public static class MlStudioTrainingClaimPolicy
{
    public const int MaxClaimCount = 5;

    public static readonly TimeSpan StaleHeartbeat = TimeSpan.FromMinutes(3);
    public static readonly TimeSpan FutureHeartbeatTolerance = TimeSpan.FromMinutes(2);
    public static readonly TimeSpan MaxTrainingRuntime = TimeSpan.FromHours(12);

    public static bool IsHeartbeatStale(MlStudioTrainingStatus training, DateTime utcNow)
    {
        ArgumentNullException.ThrowIfNull(training);
        var activity = training.HeartbeatUtc ?? training.StartedUtc ?? training.QueuedUtc ?? DateTime.MinValue;
        // An activity time more than two minutes in the future also counts as stale.
        if (activity - utcNow > FutureHeartbeatTolerance) return true;
        DateTime? runtimeOrigin = training.StartedUtc ?? training.QueuedUtc;
        // The && binds tighter than ||. A run started 13 hours ago is stale even if its heartbeat
        // was one minute ago.
        return runtimeOrigin.HasValue && utcNow - runtimeOrigin.Value > MaxTrainingRuntime || utcNow - activity > StaleHeartbeat;
    }

    public static MlStudioClaimDecision DecideExecution(MlStudioTrainingStatus training)
    {
        ArgumentNullException.ThrowIfNull(training);
        // A deployed result wins over the claim limit.
        if (training.ResultDeployedUtc.HasValue)
            return MlStudioClaimDecision.FinishDeployedRun;
        // A count of exactly 5 still runs; only 6 or more fails.
        if (training.ClaimCount > MaxClaimCount)
            return MlStudioClaimDecision.FailTooManyClaims;
        return MlStudioClaimDecision.RunSearch;
    }
}

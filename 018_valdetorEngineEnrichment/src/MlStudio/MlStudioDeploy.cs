/*
 * Installs a finished training run into the prediction operator's settings, at most once per run
 * id. ApplyDeploy validates the run id and skips the work when IsAlreadyInstalled finds the run
 * already recorded as deployed. Otherwise it archives the current training record into a capped
 * history, copies the request's and the deployment's values into the settings, and then stamps the
 * training status. That stamp is what makes a repeat call for the same run return
 * AlreadyInstalled. The settings must carry a non-null Training state.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace valdetor.Engine.Enrichment.MlStudio
{
    /// <summary>
    /// Everything a finished run hands to the deploy: the request it answered, its record, the
    /// fitted featurization and the packed model.
    /// </summary>
    public sealed class MlStudioDeployment
    {
        /// <summary>
        /// The key that the deploy compares against the stored DeployedRunId, so ApplyDeploy
        /// rejects an empty value.
        /// </summary>
        public required Guid RunId { get; init; }
        public required MlStudioTrainingRequest Request { get; init; }
        public required MlStudioTrainingRecord Record { get; init; }
        public required MlStudioFeaturizationSpec FeaturizationSpec { get; init; }
        public required string PackedModel { get; init; }
        public int MinimumSteps { get; init; }
        public double ElapsedSeconds { get; init; }
        public MlStudioProgress? Progress { get; init; }
        public List<string> GeneratedActivities { get; init; } = new();
    }

    /// <summary>
    /// Installs a finished run into the prediction operator's settings, once per run.
    /// </summary>
    public static class MlStudioDeployPolicy
    {
        /// <summary>
        /// Size cap on the archived run summaries, which are trimmed from the front so the oldest
        /// go first.
        /// </summary>
        public const int MaxPreviousRuns = 10;

        public static bool IsAlreadyInstalled(MlStudioTrainingStatus training, Guid runId)
        {
            ArgumentNullException.ThrowIfNull(training);
            // An empty id never counts as installed, and both a deploy timestamp and a matching id
            // are needed before a run counts as installed.
            return runId != Guid.Empty
                && training.ResultDeployedUtc.HasValue
                && training.DeployedRunId == runId;
        }

        public static MlStudioDeployOutcome ApplyDeploy(
            OperatorMlStudioPrediction settings, MlStudioDeployment deployment, DateTime utcNow)
        {
            ArgumentNullException.ThrowIfNull(settings);
            ArgumentNullException.ThrowIfNull(deployment);
            if (deployment.RunId == Guid.Empty)
            {
                throw new ArgumentException(
                    "A deployment must carry a run identity - the deploy compare-and-set has nothing to match on without one.",
                    nameof(deployment));
            }

            var training = settings.Training
                ?? throw new InvalidOperationException("Owned settings lost their training state.");
            // A repeat deploy of the same run returns here without touching the settings or the
            // history.
            if (IsAlreadyInstalled(training, deployment.RunId))
            {
                return MlStudioDeployOutcome.AlreadyInstalled;
            }

            if (settings.TrainingRecord != null)
            {
                settings.PreviousRuns.Add(MlStudioTrainingRecordBuilder.SummarizeRun(settings.TrainingRecord));
                // For example, a list that already holds 10 summaries reaches 11 after the add,
                // and RemoveRange(0, 1) drops the single oldest entry.
                if (settings.PreviousRuns.Count > MaxPreviousRuns)
                {
                    settings.PreviousRuns.RemoveRange(0, settings.PreviousRuns.Count - MaxPreviousRuns);
                }
            }

            var request = deployment.Request;
            settings.TaskType = request.Task;
            settings.TargetColumnName = request.TargetColumnName;
            // For the target "value" this gives "Predicted value", and classification also gets
            // "value confidence". Regression gets no confidence column.
            settings.OutputColumnName = MlStudioPredictionColumns.OutputFor(request.TargetColumnName);
            settings.ConfidenceColumnName = request.Task == MlStudioTaskType.Regression
                ? null
                : MlStudioPredictionColumns.ConfidenceFor(request.TargetColumnName);
            settings.CutKind = request.CutKind;
            settings.MilestoneActivity = request.MilestoneActivity;
            settings.AfterNSteps = request.AfterNSteps;
            settings.MinimumSteps = deployment.MinimumSteps;
            settings.FeatureSelection = request.FeatureSelection;
            // The list is copied, so the settings do not share the deployment's list instance.
            settings.GeneratedActivities = deployment.GeneratedActivities.ToList();
            settings.FeaturizationSpec = deployment.FeaturizationSpec;
            settings.Model = deployment.PackedModel;
            settings.TrainingRecord = deployment.Record;

            training.HeartbeatUtc = utcNow;
            training.StopRequested = false;
            training.Checkpoint = null;
            training.AccumulatedSeconds = deployment.ElapsedSeconds;
            // Progress is replaced only when the deployment carries one, and otherwise the earlier
            // progress stays.
            if (deployment.Progress != null)
            {
                training.Progress = deployment.Progress;
            }
            // These two fields are the ones IsAlreadyInstalled reads.
            training.ResultDeployedUtc = utcNow;
            training.DeployedRunId = deployment.RunId;
            return MlStudioDeployOutcome.Installed;
        }
    }
}

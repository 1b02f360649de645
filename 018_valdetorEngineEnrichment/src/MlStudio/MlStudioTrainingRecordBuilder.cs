using System;
using System.Collections.Generic;
using System.Linq;

namespace valdetor.Engine.Enrichment.MlStudio;

/// <summary>
/// The non-UI feeder behind the training popup's Results and Training-history tabs, and the
/// notebook cell's stored output. MlStudioResult stays the in-flight worker output; the record is
/// the persisted artifact that must carry its own curve.
/// </summary>
public static class MlStudioTrainingRecordBuilder
{
	/// <summary>
	/// Copies the result and the config into a record. The data snapshot is the identity of the
	/// dataset that survived the pipeline, with a count breakdown. When a moment curve was
	/// measured it rides along so the cell's learning curve can plot it.
	/// </summary>
	/// <exception cref="ArgumentNullException">When result or config is null.</exception>
	/// <exception cref="ArgumentException">When trainedBy or datasetName is null or whitespace.</exception>
	public static MlStudioTrainingRecord BuildRecord(
		MlStudioResult result,
		MlStudioTrainingConfig config,
		string trainedBy,
		string datasetName,
		MlStudioMomentCurve momentCurve = null)
	{
		// All validation happens before anything is built, so a bad argument never leaves a
		// half-made record.
		ArgumentNullException.ThrowIfNull(result);
		ArgumentNullException.ThrowIfNull(config);
		ArgumentException.ThrowIfNullOrWhiteSpace(trainedBy);
		ArgumentException.ThrowIfNullOrWhiteSpace(datasetName);

		// RowCount is worked out as train plus test rows, for example 800 + 200 = 1000. TrainedUtc
		// is stamped now, when the record is built, not when training finished.
		var snapshot = new MlStudioDataSnapshot
		{
			DatasetName = datasetName,
			RowCount = result.TrainRows + result.TestRows,
			TrainRows = result.TrainRows,
			TestRows = result.TestRows,
			TrainedUtc = DateTime.UtcNow,
			TrainedBy = trainedBy
		};

		// Each entry is copied so a holdout enrichment cannot mutate the leaderboard's own winner
		// in place. Checkpoints are kept only on the entry marked as best.
		var leaderboard = result.Leaderboard
			.Take(MlStudioTrainingRecord.MaxLeaderboardEntries)
			.Select(entry => CloneModelResult(entry, entry.IsBest))
			.ToList();

		// The winner is copied too, keeping its checkpoints, so the record does not alias
		// result.Best.
		MlStudioModelResult winner = result.Best == null
			? null
			: CloneModelResult(result.Best, keepCheckpoints: true);

		// Config, Holdout, LeakageScreen and MomentCurve are assigned by reference, unlike the
		// leaderboard and winner, which are cloned. Changing one of those objects afterwards also
		// changes the record.
		var record = new MlStudioTrainingRecord
		{
			Config = config,
			DataSnapshot = snapshot,
			Leaderboard = leaderboard,
			Winner = winner,
			Holdout = result.Holdout,
			EpochHistory = CapCheckpoints(result.Best?.Checkpoints),
			FeatureImportance = result.TopDrivers.ToList(),
			WinningFeatureSetName = result.WinningFeatureSetName,
			ConfigurationsScored = result.ConfigurationsScored,
			ConfigurationsTotal = result.ConfigurationsTotal,
			CvFolds = result.CvFolds,
			ElapsedSeconds = result.ElapsedSeconds,
			BaselineScore = result.BaselineScore,
			LeakageScreen = result.LeakageScreen,
			MomentCurve = momentCurve
		};
		return record;
	}

	/// <summary>
	/// Summarises one training run from its record: who trained it, the winner and its scores.
	/// </summary>
	public static MlStudioRunSummary SummarizeRun(MlStudioTrainingRecord record)
	{
		ArgumentNullException.ThrowIfNull(record);

		// The metrics come from the holdout when there is one, otherwise from the winner. With
		// neither, the dictionary is empty and TestScore is 0. Each dictionary is copied so the
		// summary cannot edit the record.
		return new MlStudioRunSummary
		{
			TrainedUtc = record.DataSnapshot.TrainedUtc,
			TrainedBy = record.DataSnapshot.TrainedBy,
			WinnerFamily = record.Winner?.ModelFamily ?? string.Empty,
			TestScore = record.Winner?.TestScore ?? 0.0,
			HoldoutPrimaryScore = record.Holdout?.PrimaryScore,
			Metrics = record.Holdout != null ? new Dictionary<string, double>(record.Holdout.Metrics) : record.Winner == null ? new Dictionary<string, double>() : new Dictionary<string, double>(record.Winner.Metrics),
			TrainRows = record.DataSnapshot.TrainRows,
			TestRows = record.DataSnapshot.TestRows,
			Config = record.Config
		};
	}

	/// <summary>
	/// Copies a leaderboard entry; its learning curve is kept only when asked for.
	/// </summary>
	private static MlStudioModelResult CloneModelResult(MlStudioModelResult source, bool keepCheckpoints)
	{
		// The Metrics dictionary is copied. Any other reference-typed fields are shared with the
		// source.
		return new MlStudioModelResult
		{
			ModelFamily = source.ModelFamily,
			FeatureSetName = source.FeatureSetName,
			KeySettings = source.KeySettings,
			TestScore = source.TestScore,
			TestScoreStdDev = source.TestScoreStdDev,
			FoldsUsed = source.FoldsUsed,
			TrainScore = source.TrainScore,
			FeaturesUsed = source.FeaturesUsed,
			TimeSeconds = source.TimeSeconds,
			IsBest = source.IsBest,
			Checkpoints = keepCheckpoints ? CapCheckpoints(source.Checkpoints) : new List<MlStudioCheckpoint>(),
			Metrics = new Dictionary<string, double>(source.Metrics)
		};
	}

	/// <summary>
	/// Caps a curve at MaxEpochPoints rows, keeping the record itself small and predictable.
	/// </summary>
	private static List<MlStudioCheckpoint> CapCheckpoints(List<MlStudioCheckpoint> checkpoints)
	{
		// A winner that has no curve gets an empty list, so EpochHistory is never null.
		if (checkpoints == null)
		{
			return new List<MlStudioCheckpoint>();
		}

		// Keeps the first MaxEpochPoints entries, so a curve of 120 points is stored as points 1
		// to 50.
		return checkpoints.Take(MlStudioTrainingRecord.MaxEpochPoints).ToList();
	}
}

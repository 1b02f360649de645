namespace valdetor.Engine.Enrichment.MlStudio;

/// <summary>
/// The quick estimate of how well a model predicts at one featurization step, beside what doing
/// nothing (always the most common outcome) would score. A skipped evaluation carries the reason
/// instead of scores.
/// </summary>
public sealed class MlStudioQuickEvaluation
{
	/// <summary>AUC for binary, the test score for multiclass and regression.</summary>
	public double? PrimaryScore { get; set; }

	public double? Accuracy { get; set; }

	public double? BaselineAccuracy { get; set; }

	public int TrainRows { get; set; }

	public int TestRows { get; set; }

	/// <summary>How many candidate features the leakage guard removed.</summary>
	public int LeakageExclusions { get; set; }

	public bool Skipped => SkipReason != null;

	public string SkipReason { get; set; }

	public static MlStudioQuickEvaluation Skip(string reason, int leakageExclusions = 0)
		=> new MlStudioQuickEvaluation { SkipReason = reason, LeakageExclusions = leakageExclusions };
}

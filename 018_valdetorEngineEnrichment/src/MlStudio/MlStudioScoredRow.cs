namespace valdetor.Engine.Enrichment.MlStudio;

/// <summary>
/// The prediction for one row of a scored dataset: the predicted class (or, for regression, the
/// predicted value as invariant-culture text; empty when there is none) and how sure the model is.
/// </summary>
public sealed class MlStudioScoredRow
{
	public string PredictedLabel { get; set; } = string.Empty;

	/// <summary>
	/// The probability of the predicted class, 0 to 1 (1.0 where the model gives no probability);
	/// NaN for a row without a prediction.
	/// </summary>
	public double Confidence { get; set; } = double.NaN;
}

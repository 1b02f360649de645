namespace valdetor.Engine.Enrichment.MlStudio;

/// <summary>
/// The early-versus-better curve: the winning model retrained at a range of cut points, each
/// number of steps a case has run paired with the score reached when predicting there.
/// </summary>
public sealed class MlStudioMomentCurve
{
	public int[] Steps { get; set; } = [];

	public double[] Scores { get; set; } = [];
}

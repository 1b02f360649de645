namespace valdetor.Engine.Enrichment.MlStudio;

/// <summary>
/// What a worker does with a claim it has picked up: run the search, finish a run that was
/// already deployed, or fail because the claim was taken up too many times.
/// </summary>
public enum MlStudioClaimDecision
{
	/// <summary>
	/// Run the full search, finish a run that was already deployed, or give up after too many
	/// claims.
	/// </summary>
	RunSearch,
	FinishDeployedRun,
	FailTooManyClaims
}

namespace valdetor.Studio.Shared.Services.Migration;

/// <summary>
/// Aggregate migration counters across all tenants.
/// Drives the migration notification banner.
/// </summary>
public sealed record DatasetMigrationOverallStatus
{
	public int TenantsTotal { get; init; }
	public int ProjectsTotal { get; init; }
	public int ProjectsConverted { get; init; }
	public int ProjectsFailed { get; init; }
	public int DatasetsTotal { get; init; }
	public int DatasetsConverted { get; init; }
	public int DatasetsFailed { get; init; }

	/// <summary>True when banner should show: there is something to migrate and
	/// either the worker is running, the worker is in a failed state,
	/// or not all projects are converted yet.</summary>
	public bool ShouldShowBanner(DatasetMigrationWorkerState workerState)
	{
		// Checked before worker state, so with nothing to migrate no banner shows even while the
		// worker is Running or Failed.
		if (DatasetsTotal == 0 && ProjectsTotal == 0)
		{
			return false;
		}
		if (workerState == DatasetMigrationWorkerState.Running)
		{
			return true;
		}
		if (workerState == DatasetMigrationWorkerState.Failed)
		{
			return true;
		}
		// In any other worker state only project counts decide; dataset counters are ignored here.
		return ProjectsConverted < ProjectsTotal;
	}
}

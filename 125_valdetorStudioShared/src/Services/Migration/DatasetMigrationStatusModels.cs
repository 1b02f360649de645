using System;
using System.Collections.Generic;

namespace valdetor.Studio.Shared.Services.Migration
{
	/// <summary>Migration progress of one tenant, as the worker last counted it.</summary>
	public sealed record DatasetMigrationTenantStatus
	{
		public Guid TenantId { get; init; }
		public string TenantName { get; init; }
		public int ProjectsTotal { get; init; }
		public int ProjectsConverted { get; init; }
		public int ProjectsFailed { get; init; }
		public int DatasetsTotal { get; init; }
		public int DatasetsConverted { get; init; }
		public int DatasetsFailed { get; init; }
		public DatasetMigrationCurrentItem CurrentlyConverting { get; init; }
		public IReadOnlyList<DatasetMigrationFailure> Failures { get; init; } = Array.Empty<DatasetMigrationFailure>();
	}

	/// <summary>The dataset a worker is converting right now.</summary>
	public sealed record DatasetMigrationCurrentItem
	{
		public Guid ProjectId { get; init; }
		public string ProjectName { get; init; }
		public Guid DatasetId { get; init; }
		public string DatasetName { get; init; }
	}

	/// <summary>A dataset whose conversion failed in this run.</summary>
	public sealed record DatasetMigrationFailure
	{
		public Guid ProjectId { get; init; }
		public string ProjectName { get; init; }
		public Guid DatasetId { get; init; }
		public string DatasetName { get; init; }
		public string ErrorMessage { get; init; }
	}

	/// <summary>One row of the migration page's activity feed.</summary>
	public sealed record ActivityLogEntry
	{
		public DateTime TimestampUtc { get; init; }
		public ActivityLogEntryKind Kind { get; init; }
		public string TenantName { get; init; }
		public string ProjectName { get; init; }
		public Guid DatasetId { get; init; }
		public string DatasetName { get; init; }
		public string Path { get; init; }
		public long? Bytes { get; init; }
		public TimeSpan? Duration { get; init; }
		public bool Adopted { get; init; }
		public string Error { get; init; }
	}

	/// <summary>
	/// What the pre-scan found before the sweep: datasets already on the new format, legacy
	/// datasets that will convert, and legacy datasets predicted to fail with the reason.
	/// </summary>
	public sealed record DatasetMigrationPreScanReport
	{
		public int TotalScanned { get; init; }
		public int AlreadyConverted { get; init; }
		public int WillConvert { get; init; }
		public int WillFail => Failures.Count;
		/// <summary>Projects of the tenants the sweep walks (those with a legacy project), converted or not.</summary>
		public int ProjectsTotal { get; init; }
		/// <summary>Tenants the sweep walks: those with at least one legacy project.</summary>
		public int TenantsTotal { get; init; }
		public IReadOnlyList<DatasetMigrationPredictedFailure> Failures { get; init; } = Array.Empty<DatasetMigrationPredictedFailure>();
	}

	/// <summary>A legacy dataset the pre-scan expects the sweep to skip.</summary>
	public sealed record DatasetMigrationPredictedFailure
	{
		public Guid TenantId { get; init; }
		public string TenantName { get; init; }
		public Guid ProjectId { get; init; }
		public string ProjectName { get; init; }
		public Guid DatasetId { get; init; }
		public string DatasetName { get; init; }
		public PredictedFailureReason Reason { get; init; }
		public string Detail { get; init; }
	}
}

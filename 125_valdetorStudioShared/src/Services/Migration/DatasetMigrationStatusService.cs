using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace valdetor.Studio.Shared.Services.Migration
{
	/// <summary>
	/// In-memory status of the dataset migration: the hosted service writes it, the gate page and
	/// the status API read it. One instance serves both interfaces (a singleton).
	/// </summary>
	public sealed class DatasetMigrationStatusService : IDatasetMigrationStatusWriter
	{
		private const int RecentActivityLimit = 200;

		private readonly ConcurrentDictionary<Guid, DatasetMigrationTenantStatus> _tenants = new();
		private readonly object _activityLock = new();
		private readonly LinkedList<ActivityLogEntry> _recentActivity = new();
		private readonly TaskCompletionSource<bool> _proceed = new(TaskCreationOptions.RunContinuationsAsynchronously);
		private int _totalActivityCount;
		private int _currentTenantIndex;

		public DatasetMigrationWorkerState WorkerState { get; private set; } = DatasetMigrationWorkerState.NotStarted;
		public string WorkerError { get; private set; }
		public bool IsAllConverted => WorkerState == DatasetMigrationWorkerState.Completed;
		public DatasetMigrationPreScanReport PreScanReport { get; private set; }
		public bool IsProceedConfirmed => _proceed.Task.IsCompleted;
		public int TotalActivityCount => _totalActivityCount;
		public int CurrentTenantIndex => _currentTenantIndex;
		public DateTime? StartedUtc { get; private set; }
		public DateTime? FinishedUtc { get; private set; }

		public IReadOnlyList<ActivityLogEntry> RecentActivity
		{
			get
			{
				lock (_activityLock)
				{
					return _recentActivity.ToList();
				}
			}
		}

		public DatasetMigrationTenantStatus GetForTenant(Guid tenantId)
		{
			return _tenants.TryGetValue(tenantId, out var status) ? status : null;
		}

		public IReadOnlyList<DatasetMigrationTenantStatus> GetAll()
		{
			return _tenants.Values.ToList();
		}

		public DatasetMigrationOverallStatus GetOverall()
		{
			var all = _tenants.Values.ToList();
			return new DatasetMigrationOverallStatus
			{
				TenantsTotal = all.Count,
				ProjectsTotal = all.Sum(t => t.ProjectsTotal),
				ProjectsConverted = all.Sum(t => t.ProjectsConverted),
				ProjectsFailed = all.Sum(t => t.ProjectsFailed),
				DatasetsTotal = all.Sum(t => t.DatasetsTotal),
				DatasetsConverted = all.Sum(t => t.DatasetsConverted),
				DatasetsFailed = all.Sum(t => t.DatasetsFailed)
			};
		}

		public void SetWorkerState(DatasetMigrationWorkerState state, string error = null)
		{
			WorkerState = state;
			WorkerError = error;
		}

		/// <summary>Replaces the tenant's counts; the item in flight and the failures stay.</summary>
		public void SetTenantStatus(DatasetMigrationTenantStatus status)
		{
			_tenants.AddOrUpdate(status.TenantId, status,
				(_, old) => status with { CurrentlyConverting = old.CurrentlyConverting, Failures = old.Failures });
		}

		public void SetCurrentlyConverting(Guid tenantId, DatasetMigrationCurrentItem item)
		{
			_tenants.AddOrUpdate(tenantId,
				_ => new DatasetMigrationTenantStatus { TenantId = tenantId, CurrentlyConverting = item },
				(_, old) => old with { CurrentlyConverting = item });
		}

		public void RecordFailure(Guid tenantId, DatasetMigrationFailure failure)
		{
			_tenants.AddOrUpdate(tenantId,
				_ => new DatasetMigrationTenantStatus { TenantId = tenantId, Failures = new[] { failure } },
				(_, old) => old with { Failures = old.Failures.Append(failure).ToList() });
		}

		public void SetPreScanReport(DatasetMigrationPreScanReport report)
		{
			PreScanReport = report;
		}

		public void ConfirmProceed()
		{
			_proceed.TrySetResult(true);
		}

		/// <summary>True when ConfirmProceed came before the timeout, false when the time ran out.</summary>
		public async Task<bool> WaitForProceedConfirmationAsync(TimeSpan timeout, CancellationToken cancellationToken)
		{
			var finished = await Task.WhenAny(_proceed.Task, Task.Delay(timeout, cancellationToken)).ConfigureAwait(false);
			cancellationToken.ThrowIfCancellationRequested();
			return finished == _proceed.Task;
		}

		/// <summary>Newest first; only the latest entries are kept, the total counts them all.</summary>
		public void RecordActivity(ActivityLogEntry entry)
		{
			lock (_activityLock)
			{
				_recentActivity.AddFirst(entry);
				if (_recentActivity.Count > RecentActivityLimit)
				{
					_recentActivity.RemoveLast();
				}
				_totalActivityCount++;
			}
		}

		public void MarkStartedNow()
		{
			StartedUtc = DateTime.UtcNow;
			FinishedUtc = null;
		}

		public void MarkFinishedNow()
		{
			FinishedUtc = DateTime.UtcNow;
		}

		public void SetCurrentTenantIndex(int index)
		{
			Interlocked.Exchange(ref _currentTenantIndex, index);
		}
	}
}

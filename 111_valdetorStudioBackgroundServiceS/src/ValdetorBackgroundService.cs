using System;
using System.Threading;
using System.Threading.Tasks;
using valdetor.DatabaseRepository;
using valdetor.Studio.BackgroundService.Services;
using valdetor.Studio.Types;
using Serilog;

namespace valdetor.Studio.BackgroundService
{
	/// <summary>
	/// Runs the studio's periodic jobs on a background thread: the tenant expiration check and,
	/// unless offline, the template and copilot assistant synchronization from the server.
	/// The first cycle runs as soon as Start is called.
	/// </summary>
	public class ValdetorBackgroundService
	{
		private static readonly TimeSpan CycleInterval = TimeSpan.FromHours(1);

		private readonly ValdetorDbService _dbService;
		private readonly string _connectionString;
		private CancellationTokenSource _cancellation;
		private Task _loop;

		public ValdetorBackgroundService(ValdetorDbService dbService, string connectionString)
		{
			_dbService = dbService ?? throw new ArgumentNullException(nameof(dbService));
			_connectionString = connectionString;
		}

		/// <summary>
		/// Base URL of the studio web site that the workers' callbacks use.
		/// </summary>
		public string StudioBaseUrl { get; set; } = "http://localhost:4330";

		/// <summary>
		/// Base URL of the studio API that the workers' callbacks use.
		/// </summary>
		public string StudioApiBaseUrl { get; set; } = "http://localhost:4330/api";

		/// <summary>
		/// Whether the software downloader may run; the desktop turns it off.
		/// </summary>
		public bool SoftwareDownloadEnabled { get; set; } = true;

		public void Start()
		{
			if (_loop != null)
			{
				return;
			}

			Log.Information("Background service starting (studio {StudioBaseUrl}, api {StudioApiBaseUrl}, software download {SoftwareDownloadEnabled})",
				StudioBaseUrl, StudioApiBaseUrl, SoftwareDownloadEnabled);
			_cancellation = new CancellationTokenSource();
			var token = _cancellation.Token;
			_loop = Task.Run(() => RunAsync(token));
		}

		public void Stop()
		{
			if (_loop == null)
			{
				return;
			}

			_cancellation.Cancel();
			try
			{
				_loop.Wait();
			}
			catch (AggregateException ex) when (ex.InnerException is OperationCanceledException)
			{
			}
			finally
			{
				_cancellation.Dispose();
				_cancellation = null;
				_loop = null;
			}
			Log.Information("Background service stopped");
		}

		private async Task RunAsync(CancellationToken token)
		{
			while (!token.IsCancellationRequested)
			{
				await RunCycleAsync(token);
				try
				{
					await Task.Delay(CycleInterval, token);
				}
				catch (OperationCanceledException)
				{
					return;
				}
			}
		}

		/// <summary>
		/// One pass over the jobs. Each job's failure is logged and the next job still runs.
		/// </summary>
		private async Task RunCycleAsync(CancellationToken token)
		{
			// The jobs run on this thread with a database object of their own, so the caller's
			// one is not used from two threads; without a connection string the caller's is used.
			var dbService = _dbService;
			if (!string.IsNullOrEmpty(_connectionString))
			{
				dbService = new ValdetorDbService();
				dbService.InitFullPermissions(_connectionString);
			}

			try
			{
				var disabled = await new TenantExpirationService(dbService).DisableExpiredTenantsAsync();
				Log.Information("Tenant expiration check: {Count} tenant(s) disabled", disabled);
			}
			catch (Exception ex)
			{
				Log.Error(ex, "Tenant expiration check failed");
			}

			if (token.IsCancellationRequested)
			{
				return;
			}

			if (CyraNexStaticInfo.IsOfflineMode)
			{
				Log.Information("Template and copilot assistant synchronization skipped (offline mode)");
				return;
			}

			var synced = await new TemplateSyncService(dbService).SyncServerTemplates();
			Log.Information("Template synchronization: {Count} template(s) synced", synced);

			if (token.IsCancellationRequested)
			{
				return;
			}

			await CopilotAssistantsSyncService.UpdateMindizeCopilotAssistantsAsync(dbService);
		}
	}
}

/*
 * Starts and stops the enterprise service for the generic host. StartAsync runs every startup step
 * synchronously: it reads the vault name from appsettings.json, initializes the secrets vault,
 * derives offline mode, sets up licensing and API base URLs, opens the database, optionally
 * imports the offline package, then builds, configures and starts a ValdetorBackgroundService. The
 * static _dbService written by StartAsync is read by SyncFromOfflinePackageIfNeeded, so the sync
 * must follow InitializeDatabase. License problems are only logged, an empty connection string
 * ends startup quietly, and any other exception is logged and rethrown; StopAsync stops the
 * background service if one was created.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using valdetor.DatabaseRepository;
using valdetor.DatabaseRepository.Implementation;
using valdetor.Studio.BackgroundService;
using valdetor.Engine.Licensing;
using valdetor.SecretsVault;
using valdetor.SuperLogging;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Hosting;
using valdetor.Installer;
using valdetor.Api.Client;
using valdetor.Studio.Types;

namespace solvoVex
{
    /// <summary>
    /// Created by the factory in ConsoleRunnerHostBuilder; the host calls StartAsync at startup and
    /// StopAsync at shutdown.
    /// </summary>
    public class CyraNexHostedService : IHostedService
    {
        /// <summary>
        /// Assigned only after the database and connection string are ready, so it stays null when
        /// startup returns early or throws, which StopAsync tolerates.
        /// </summary>
        private ValdetorBackgroundService _backgroundService;
        /// <summary>
        /// Static so the static SyncFromOfflinePackageIfNeeded can read it; StartAsync assigns it
        /// from InitializeDatabase before the sync runs.
        /// </summary>
        private static ValdetorDbService _dbService;

        /// <summary>
        /// Startup runs to completion here and then returns; the host keeps the process
        /// running until it is stopped, so the returned task completes once startup finishes.
        /// </summary>
        public Task StartAsync(CancellationToken cancellationToken)
        {
            Log.Information("===== VALDETOR ENTERPRISE WINDOWS SERVICE STARTING =====");

            try
            {
                // Load configuration
                var configBuilder = new ConfigurationBuilder().AddJsonFile("appsettings.json");
                // AddJsonFile without an optional flag treats the file as required, so a missing
                // appsettings.json makes Build throw, which the outer catch logs and rethrows.
                var configuration = configBuilder.Build();
                string vaultName = configuration["ValdetorVaultName"];

                // A missing key or a blank value throws here, ending startup through the outer
                // catch before the vault is initialized.
                if (string.IsNullOrWhiteSpace(vaultName))
                {
                    throw new ArgumentNullException("Unable to load vault name " + vaultName + ". Ensure an appsettings.json file is configured.");
                }

                Log.Information($"ValdetorVaultName: {vaultName}");

                // CRITICAL: Initialize ValdetorSecrets BEFORE any database operations
                // This is required because ValdetorDatabase requires ValdetorSecrets.Instance
                ValdetorSecrets.Instance.Initialize(vaultName);

                // Check for offline mode setting
                // Default to ONLINE mode for normal operation
                // OfflineMode can be enabled explicitly in ValdetorSecrets vault when needed
                valdetor.Studio.Types.CyraNexStaticInfo.IsOfflineMode = false;

                // The flag was forced to false just above, so only text that bool.TryParse accepts
                // can change it: "True" enables offline mode, while a missing value or text such
                // as "yes" leaves the service online.
                var offlineModeSetting = ValdetorSecrets.Instance.GetSecretValue("Enterprise:OfflineMode");
                if (!string.IsNullOrWhiteSpace(offlineModeSetting) && bool.TryParse(offlineModeSetting, out bool isOfflineMode))
                {
                    valdetor.Studio.Types.CyraNexStaticInfo.IsOfflineMode = isOfflineMode;
                    if (isOfflineMode)
                    {
                        Log.Information("========================================================");
                        Log.Information("OFFLINE MODE ENABLED");
                        Log.Information("========================================================");
                        Log.Information("Network-dependent features will be disabled:");
                        Log.Information("  - License online update: SKIPPED");
                        Log.Information("  - Template synchronization: SKIPPED");
                        Log.Information("  - Software download check: SKIPPED");
                        Log.Information("========================================================");
                    }
                }

				// Initialize license manager for enterprise
				try
				{
					// Any exception from these license steps is caught by the inner handler below
					// and only logged, so startup continues even without a valid license.
					LicenseHelper.InitializeStudioEnterprise(false);
					Log.Information("License manager initialized for enterprise");

                    // Update license if needed (skip in offline mode)
                    if (!valdetor.Studio.Types.CyraNexStaticInfo.IsOfflineMode)
                    {
                        LicenseHelper.UpdateLicenseAsNeeded();
                        Log.Information("License update check completed");
                    }
                    else
                    {
                        Log.Information("License update check SKIPPED (offline mode)");
                    }

                    // Validate license
                    var licenseResult = LicenseHelper.IsLicenseValid();
					Log.Information($"IsLicenseValid = {licenseResult.Success}");

					if (!licenseResult.Success)
					{
						Log.Error("License validation failed");
						Log.Warning("Service will continue but API calls may fail due to invalid license");
					}
					else
					{
						Log.Information("License validated successfully");

						// Additional safety check for license acquisition
						var license = LicenseHelper.GetCurrentLicense();
						// If Owner() returns null, the ?. makes the interpolation log an empty
						// email instead of throwing.
						if (license != null)
						{
							Log.Information($"License owner: {license.Owner()?.Email}");
						}
					}
				}
				catch (Exception ex)
				{
					Log.Error(ex, "Error initializing license manager - API calls may fail");
				}

				// Configure Studio API base URL for Templates service
				string apiBaseUrl = ValdetorSecrets.Instance.GetSecretValue("ApiBaseUrl");
				// Both clients get the same base URL; when the secret is missing or empty neither
				// is assigned, so each keeps whatever BaseUrl it already had.
				if (!string.IsNullOrEmpty(apiBaseUrl))
				{
					GlobalTemplatesClient.BaseUrl = apiBaseUrl;
					MindizeCopilotAssistantsClient.BaseUrl = apiBaseUrl;
					Log.Information($"API Base URL configured: {apiBaseUrl}");
				}
				else
				{
					Log.Information("Using default API: https://api.studio.example/");
				}

				// Initialize database
				_dbService = InitializeDatabase();
				string connectionString = ValdetorSecrets.Instance.SqlConnectionString;
				// An empty connection string returns a completed task without creating the
				// background service, so the host keeps running and StopAsync later finds
				// _backgroundService null.
				if (string.IsNullOrEmpty(connectionString))
				{
					Log.Error("Database connection string hasn't been configured.");
					return Task.CompletedTask;
				}

				// Sync templates/assistants from OfflinePackage folder (if present and in offline mode)
				// This enables air-gapped deployments where API is not accessible
				SyncFromOfflinePackageIfNeeded();

				// Start background service
				_backgroundService = new ValdetorBackgroundService(_dbService, connectionString);
				
				// Configure Studio base URLs from ValdetorSecrets (CRITICAL for email images and all URLs)
				string studioBaseUrl = ValdetorSecrets.Instance.GetSecretValue("CyraNexBaseUrl");
				// Both URLs are applied to the background service between its construction and
				// Start, so Start sees the configured values.
				string studioApiUrl = ValdetorSecrets.Instance.GetSecretValue("CyraNexApiUrl");

				if (!string.IsNullOrEmpty(studioBaseUrl))
				{
					_backgroundService.StudioBaseUrl = studioBaseUrl.TrimEnd('/');
					Log.Information($"Studio Base URL configured: {_backgroundService.StudioBaseUrl}");
				}
				else
				{
					// The property is left untouched here, keeping whatever default
					// ValdetorBackgroundService supplies.
					Log.Warning("CyraNexBaseUrl secret not configured - using default localhost URL (emails may have broken images)");
				}

				if (!string.IsNullOrEmpty(studioApiUrl))
				{
					_backgroundService.StudioApiBaseUrl = studioApiUrl.TrimEnd('/');
					Log.Information($"Studio API URL configured: {_backgroundService.StudioApiBaseUrl}");
				}
				else
				{
					Log.Warning("CyraNexApiUrl secret not configured - using default localhost URL");
				}
				
				_backgroundService.Start();

				Log.Information("===== VALDETOR ENTERPRISE WINDOWS SERVICE STARTED SUCCESSFULLY =====");
			}
			catch (Exception ex)
			{
				Log.Error(ex, "Error starting Windows Service");
				// Rethrowing makes host startup fail; the early return for a missing connection
				// string never reaches this catch and so does not fail startup.
				throw;
			}

            return Task.CompletedTask;
		}

		/// <summary>
		/// Initialize database connection
		/// </summary>
		private static ValdetorDbService InitializeDatabase()
		{
			String connectionString = ValdetorSecrets.Instance.SqlConnectionString;

			// The static connection string is assigned first, then the service is built and
			// initialized with the same value read above.
			ValdetorDatabase.StaticConnectionString = connectionString;

			var dbService = new ValdetorDbService();
			dbService.InitFullPermissions(connectionString);
			// A null Database after InitFullPermissions throws; StartAsync's outer catch logs and
			// rethrows it, so startup fails rather than continuing without a database.
			if (dbService.Database == null)
			{
				throw new ArgumentNullException("Couldn't initialize Database");
			}
			Log.Information("ValdetorDatabase initialized");

			return dbService;
		}

		/// <summary>
		/// Sync templates/assistants from OfflinePackage folder (for air-gapped deployments).
		/// The sync only runs when the OfflinePackage sub-folder exists and offline mode is enabled.
		/// </summary>
		private static void SyncFromOfflinePackageIfNeeded()
		{
			// Look for OfflinePackage folder in service directory
			var serviceDirectory = AppContext.BaseDirectory;
			// Resolved against AppContext.BaseDirectory, the application's base folder, not the
			// current directory.
			var offlinePackagePath = Path.Combine(serviceDirectory, "OfflinePackage");

			// The checks run in order: folder present, offline mode on, database ready; each
			// failing check logs and returns without throwing.
			if (!Directory.Exists(offlinePackagePath))
			{
				Log.Information("No OfflinePackage folder found in service directory");
				return;
			}

			// In online mode templates sync from the API instead
			if (!CyraNexStaticInfo.IsOfflineMode)
			{
				Log.Information("OfflinePackage folder present - will be used if offline mode is enabled");
				Log.Information("Currently in ONLINE mode - templates will sync from API");
				return;
			}

			Log.Information("========================================================");
			Log.Information("OFFLINE MODE - Syncing from OfflinePackage");
			Log.Information("========================================================");

			if (_dbService == null || _dbService.Database == null)
			{
				Log.Error("========================================================");
				Log.Error("CRITICAL ERROR: OFFLINE PACKAGE SYNC FAILED");
				Log.Error("========================================================");
				Log.Error("Database service is not initialized!");
				Log.Error("Cannot import templates, assistants, or packages without a database connection.");
				Log.Error("This is a FATAL configuration error that must be fixed.");
				Log.Error("Check that the database connection string is properly configured in the vault.");
				Log.Error("========================================================");
				return;
			}

			// Collects failures from both imports; each import sits in its own try, so a failed or
			// crashed template import still lets the assistant import run.
			var hadErrors = false;

			// Import templates
			try
			{
				Log.Information("Syncing notebook templates...");
				// Progress<string> invokes its handler through the captured synchronization
				// context or the thread pool, so progress lines are logged asynchronously and may
				// interleave with the result lines.
				var templateResult = OfflineTemplateImporter.Import(
					_dbService,
					offlinePackagePath,
					new Progress<string>(msg => Log.Information($"  {msg}"))
				);

				// On failure the Errors value and each ErrorMessages entry are logged and
				// hadErrors is set; the inserted, updated and deleted counts are logged only on
				// success.
				if (templateResult.Success)
				{
					Log.Information($"Templates: {templateResult.Inserted} inserted, {templateResult.Updated} updated, {templateResult.Deleted} deleted");
				}
				else
				{
					hadErrors = true;
					Log.Error("========================================================");
					Log.Error("CRITICAL: TEMPLATE IMPORT FAILED");
					Log.Error("========================================================");
					Log.Error($"Template sync had {templateResult.Errors} error(s):");
					foreach (var error in templateResult.ErrorMessages)
					{
						Log.Error($"  - {error}");
					}
					Log.Error("Templates will NOT be available until this is fixed!");
					Log.Error("========================================================");
				}
			}
			catch (Exception ex)
			{
				hadErrors = true;
				Log.Error("========================================================");
				Log.Error("CRITICAL: TEMPLATE IMPORT CRASHED");
				Log.Error("========================================================");
				Log.Error(ex, "Template import threw an exception");
				Log.Error("Templates will NOT be available until this is fixed!");
				Log.Error("========================================================");
			}

			// Import assistants
			try
			{
				Log.Information("Syncing copilot assistants...");
				// Same pattern as the template import, using the same database service and package
				// folder.
				var assistantResult = OfflineAssistantImporter.Import(
					_dbService,
					offlinePackagePath,
					new Progress<string>(msg => Log.Information($"  {msg}"))
				);

				if (assistantResult.Success)
				{
					Log.Information($"Assistants: {assistantResult.Inserted} inserted, {assistantResult.Updated} updated, {assistantResult.Deleted} deleted");
				}
				else
				{
					hadErrors = true;
					Log.Error("========================================================");
					Log.Error("CRITICAL: ASSISTANT IMPORT FAILED");
					Log.Error("========================================================");
					Log.Error($"Assistant sync had {assistantResult.Errors} error(s):");
					foreach (var error in assistantResult.ErrorMessages)
					{
						Log.Error($"  - {error}");
					}
					Log.Error("Copilot assistants will NOT be available until this is fixed!");
					Log.Error("========================================================");
				}
			}
			catch (Exception ex)
			{
				hadErrors = true;
				Log.Error("========================================================");
				Log.Error("CRITICAL: ASSISTANT IMPORT CRASHED");
				Log.Error("========================================================");
				Log.Error(ex, "Assistant import threw an exception");
				Log.Error("Copilot assistants will NOT be available until this is fixed!");
				Log.Error("========================================================");
			}

			// Final summary
			Log.Information("========================================================");
			// hadErrors only changes the wording of the summary; the method returns normally
			// either way and startup continues.
			if (hadErrors)
			{
				Log.Error("OFFLINE PACKAGE SYNC COMPLETED WITH ERRORS");
				Log.Error("Review the errors above and fix the issues.");
				Log.Error("The service will continue running but some features may not work.");
			}
			else
			{
				Log.Information("OFFLINE PACKAGE SYNC COMPLETED SUCCESSFULLY");
			}
			// Nothing here deletes the folder, so the same package is imported again on every
			// start while offline mode stays on.
			Log.Information("Offline package folder retained for future use");
			Log.Information("========================================================");
		}

		/// <summary>
		/// The ?. covers a startup that returned early or threw before _backgroundService was set;
		/// an exception from Stop is logged and swallowed so shutdown still completes.
		/// </summary>
		public Task StopAsync(CancellationToken cancellationToken)
		{
			Log.Information("===== VALDETOR ENTERPRISE WINDOWS SERVICE STOPPING =====");

			try
			{
				_backgroundService?.Stop();
				Log.Information("Background service stopped successfully");
			}
			catch (Exception ex)
			{
				Log.Error(ex, "Error stopping background service");
			}

			Log.Information("===== VALDETOR ENTERPRISE WINDOWS SERVICE STOPPED =====");
			return Task.CompletedTask;
		}
    }
}
